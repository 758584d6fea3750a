using System;
using System.CodeDom.Compiler;
namespace Stop_Motion_Studio.Stop_Motion_Studio_2_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        private int LookupTypeIndexByName(String typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if (String.CompareOrdinal(_typeNameTable[i], typeName) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }
        object Activate_0_CANullToVisibilityConverter() { return new global::Stop_Motion_Studio.UI.CANullToVisibilityConverter(); }
        object Activate_2_CABooleanToVisibilityConverter() { return new global::Stop_Motion_Studio.UI.CABooleanToVisibilityConverter(); }
        object Activate_3_CADurationToMinutesSecondsConverter() { return new global::Stop_Motion_Studio.UI.CADurationToMinutesSecondsConverter(); }
        object Activate_4_CANegatedBooleanToVisibilityConverter() { return new global::Stop_Motion_Studio.UI.CANegatedBooleanToVisibilityConverter(); }
        object Activate_5_XamlControlsResources() { return new global::Microsoft.UI.Xaml.Controls.XamlControlsResources(); }
        object Activate_8_CircularProgressBar() { return new global::DesignInControl.CircularProgressBar(); }
        object Activate_13_CACaptureButton() { return new global::StopMotionStudio.Capture.CACaptureButton(); }
        object Activate_14_CACaptureHud() { return new global::Stop_Motion_Studio.Capture.CACaptureHud(); }
        object Activate_15_CAProgressView() { return new global::Stop_Motion_Studio.UI.CAProgressView(); }
        object Activate_16_CAFocusOverlay() { return new global::StopMotionStudio.Capture.CAFocusOverlay(); }
        object Activate_17_CACaptureView() { return new global::StopMotionStudio.Capture.CACaptureView(); }
        object Activate_18_CARemoteCameraConfiguration() { return new global::StopMotionStudio.Capture.RemoteCamera.CARemoteCameraConfiguration(); }
        object Activate_21_CanvasControl() { return new global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl(); }
        object Activate_24_CanvasDevice() { return new global::Microsoft.Graphics.Canvas.CanvasDevice(); }
        object Activate_27_CAAudioFadeView() { return new global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CAAudioFadeView(); }
        object Activate_28_CAMarkerMiddleView() { return new global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CAMarkerMiddleView(); }
        object Activate_29_CAMarkerView() { return new global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CAMarkerView(); }
        object Activate_30_CAAudioWaveformView() { return new global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CAAudioWaveformView(); }
        object Activate_31_CATrimView() { return new global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CATrimView(); }
        object Activate_32_CAConfigurationPanel() { return new global::Stop_Motion_Studio.UI.Configuration.CAConfigurationPanel(); }
        object Activate_35_CATrimViewController() { return new global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CATrimViewController(); }
        object Activate_36_CAEmptyFolderViewController() { return new global::Stop_Motion_Studio.UI.CAEmptyFolderViewController(); }
        object Activate_37_CAAudioChooserViewBase() { return new global::Stop_Motion_Studio.FrameEditor.Audio.Audiopicker.CAAudioChooserViewBase(); }
        object Activate_39_CAAudioWaveformFastView() { return new global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CAAudioWaveformFastView(); }
        object Activate_43_CAAnimationGuideView() { return new global::calvirix.stopmotion.frameeditor.CAAnimationGuideView(); }
        object Activate_44_CAUniversalComparisonConverter() { return new global::Stop_Motion_Studio.UI.CAUniversalComparisonConverter(); }
        object Activate_45_CAColorToBrushConverter() { return new global::Stop_Motion_Studio.UI.CAColorToBrushConverter(); }
        object Activate_47_CAFrameByFrameView() { return new global::StopMotionStudio.FrameEditor.CAFrameByFrameView(); }
        object Activate_48_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::calvirix.stopmotionstudio.project.CAFrame>(); }
        object Activate_49_Collection() { return new global::System.Collections.ObjectModel.Collection<global::calvirix.stopmotionstudio.project.CAFrame>(); }
        object Activate_54_CAAudioClip() { return new global::StopMotionStudio.FrameEditor.CAAudioClip(); }
        object Activate_55_CASymbolIcon() { return new global::Stop_Motion_Studio.UI.CASymbolIcon(); }
        object Activate_57_CATimelineControl() { return new global::StopMotionStudio.FrameEditor.CATimelineControl(); }
        object Activate_58_CAOnionskinController() { return new global::calvirix.stopmotion.frameeditor.CAOnionskinController(); }
        object Activate_59_CAFullScreenPlayerViewController() { return new global::StopMotionStudio.FrameEditor.CAFullScreenPlayerViewController(); }
        object Activate_60_CAPreviewView() { return new global::calvirix.stopmotion.frameeditor.CAPreviewView(); }
        object Activate_61_CAPreviewForegroundView() { return new global::calvirix.stopmotion.frameeditor.CAPreviewForegroundView(); }
        object Activate_62_CAPreviewFadeView() { return new global::calvirix.stopmotion.frameeditor.CAPreviewFadeView(); }
        object Activate_63_CAFrameEditorPage() { return new global::StopMotionStudio.FrameEditor.CAFrameEditorPage(); }
        object Activate_66_ImplicitAnimationSet() { return new global::CommunityToolkit.WinUI.Animations.ImplicitAnimationSet(); }
        object Activate_70_OpacityAnimation() { return new global::CommunityToolkit.WinUI.Animations.OpacityAnimation(); }
        object Activate_85_TranslationAnimation() { return new global::CommunityToolkit.WinUI.Animations.TranslationAnimation(); }
        object Activate_90_CAHelpManager() { return new global::StopMotionStudio.FrameEditor.CAHelpManager(); }
        object Activate_92_CAPreviewMaskView() { return new global::calvirix.stopmotion.frameeditor.CAPreviewMaskView(); }
        object Activate_94_CAZoomController() { return new global::calvirix.stopmotion.frameeditor.CAZoomController(); }
        object Activate_95_ProgressBar() { return new global::Microsoft.UI.Xaml.Controls.ProgressBar(); }
        object Activate_98_MainPage() { return new global::StopMotionStudio.MainPage(); }
        object Activate_99_MainWindow() { return new global::MainWindow(); }
        object Activate_102_CAMoviePlayerPage() { return new global::StopMotionStudio.MoviePlayer.CAMoviePlayerPage(); }
        object Activate_103_CAPainterAnimationGuideMenuViewCollectionView() { return new global::Stop_Motion_Studio.Painter.Animation_Guides.CAPainterAnimationGuideMenuViewCollectionView(); }
        object Activate_104_CASelectionViewControl() { return new global::StopMotionStudio.Configuration.CASelectionViewControl(); }
        object Activate_106_ColorPicker() { return new global::Microsoft.UI.Xaml.Controls.ColorPicker(); }
        object Activate_112_CAColorPickerDialog() { return new global::StopMotionStudio.Painter.CAColorPickerDialog(); }
        object Activate_113_CAColorPipetteControl() { return new global::StopMotionStudio.Painter.CAColorPipetteControl(); }
        object Activate_114_CAPainterBrushButton() { return new global::StopMotionStudio.Painter.CAPainterBrushButton(); }
        object Activate_115_CAPainterBrushControl() { return new global::StopMotionStudio.Painter.CAPainterBrushControl(); }
        object Activate_116_CAPainterBrushPreview() { return new global::StopMotionStudio.Painter.CAPainterBrushPreview(); }
        object Activate_117_CAPainterCanvasViewModel() { return new global::StopMotionStudio.Painter.CAPainterCanvasViewModel(); }
        object Activate_121_CAVisibilityToIconConverter() { return new global::Stop_Motion_Studio.UI.XAMLConverter.CAVisibilityToIconConverter(); }
        object Activate_122_CAToolTypeToCheckedConverter() { return new global::Stop_Motion_Studio.UI.XAMLConverter.CAToolTypeToCheckedConverter(); }
        object Activate_123_AlignmentGrid() { return new global::CommunityToolkit.WinUI.DeveloperTools.AlignmentGrid(); }
        object Activate_124_CAPainterUserResizableView() { return new global::StopMotionStudio.Painter.CAPainterUserResizableView(); }
        object Activate_125_CAPainterPage() { return new global::StopMotionStudio.Painter.CAPainterPage(); }
        object Activate_126_CAPainterTextEditControl() { return new global::Stop_Motion_Studio.Painter.CAPainterTextEditControl(); }
        object Activate_130_CAFPSPlayerView() { return new global::Stop_Motion_Studio.ProjectExplorer.CAFPSPlayerView(); }
        object Activate_133_CAProjectLearnHeaderView() { return new global::StopMotionStudio.ProjectExplorer.CAProjectLearnHeaderView(); }
        object Activate_134_CAProjectExplorerPage() { return new global::StopMotionStudio.ProjectExplorer.CAProjectExplorerPage(); }
        object Activate_135_CAProjectLearnView() { return new global::StopMotionStudio.ProjectExplorer.CAProjectLearnView(); }
        object Activate_137_WebView2() { return new global::Microsoft.UI.Xaml.Controls.WebView2(); }
        object Activate_141_CAWebViewPage() { return new global::StopMotionStudio.ProjectExplorer.CAWebViewPage(); }
        object Activate_142_CAWelcomePage() { return new global::StopMotionStudio.ProjectExplorer.CAWelcomePage(); }
        object Activate_143_CASettingsItemsViewPage() { return new global::Stop_Motion_Studio.Settings.CASettingsItemsViewPage(); }
        object Activate_144_CAShareFormatTypeSelectionView() { return new global::Stop_Motion_Studio.Share.CAShareFormatTypeSelectionView(); }
        object Activate_146_ProgressRing() { return new global::Microsoft.UI.Xaml.Controls.ProgressRing(); }
        object Activate_148_CAActivateViewController() { return new global::StopMotionStudio.Store.CAActivateViewController(); }
        object Activate_149_CAActivateWelcomeViewController() { return new global::StopMotionStudio.Store.CAActivateWelcomeViewController(); }
        object Activate_152_CAGroupedTableView() { return new global::Stop_Motion_Studio.UI.CAGroupedTableView(); }
        object Activate_155_AttachedCardShadow() { return new global::CommunityToolkit.WinUI.Media.AttachedCardShadow(); }
        object Activate_157_CANavigationView() { return new global::Stop_Motion_Studio.UI.CANavigationView(); }
        object Activate_159_CABooleanToOpacityConverter() { return new global::Stop_Motion_Studio.UI.CABooleanToOpacityConverter(); }
        object Activate_162_CASideBarMenuViewController() { return new global::StopMotionStudio.UI.CASideBarMenuViewController(); }
        object Activate_163_CATableCellView() { return new global::Stop_Motion_Studio.UI.CATableCellView(); }
        object Activate_166_CancellationTokenSource() { return new global::System.Threading.CancellationTokenSource(); }
        object Activate_167_CAWhatsNewView() { return new global::Stop_Motion_Studio.UI.CAWhatsNewView(); }
        object Activate_168_CAConfigurationViewControl() { return new global::StopMotionStudio.Configuration.CAConfigurationViewControl(); }
        object Activate_169_CASliderCaruselCell() { return new global::Stop_Motion_Studio.Configuration.CASliderCaruselCell(); }
        object Activate_170_StringFormatConverter() { return new global::CommunityToolkit.WinUI.Converters.StringFormatConverter(); }
        object Activate_171_CASliderSelectionViewControl() { return new global::StopMotionStudio.Configuration.CASliderSelectionViewControl(); }
        object Activate_172_TreeViewNode() { return new global::Microsoft.UI.Xaml.Controls.TreeViewNode(); }
        void StaticInitializer_0_CANullToVisibilityConverter() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.UI.CANullToVisibilityConverter).TypeHandle); }
        void StaticInitializer_2_CABooleanToVisibilityConverter() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.UI.CABooleanToVisibilityConverter).TypeHandle); }
        void StaticInitializer_3_CADurationToMinutesSecondsConverter() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.UI.CADurationToMinutesSecondsConverter).TypeHandle); }
        void StaticInitializer_4_CANegatedBooleanToVisibilityConverter() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.UI.CANegatedBooleanToVisibilityConverter).TypeHandle); }
        void StaticInitializer_5_XamlControlsResources() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle); }
        void StaticInitializer_8_CircularProgressBar() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DesignInControl.CircularProgressBar).TypeHandle); }
        void StaticInitializer_13_CACaptureButton() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.Capture.CACaptureButton).TypeHandle); }
        void StaticInitializer_14_CACaptureHud() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.Capture.CACaptureHud).TypeHandle); }
        void StaticInitializer_15_CAProgressView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.UI.CAProgressView).TypeHandle); }
        void StaticInitializer_16_CAFocusOverlay() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.Capture.CAFocusOverlay).TypeHandle); }
        void StaticInitializer_17_CACaptureView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.Capture.CACaptureView).TypeHandle); }
        void StaticInitializer_18_CARemoteCameraConfiguration() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.Capture.RemoteCamera.CARemoteCameraConfiguration).TypeHandle); }
        void StaticInitializer_21_CanvasControl() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl).TypeHandle); }
        void StaticInitializer_22_Color() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle); }
        void StaticInitializer_23_ValueType() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle); }
        void StaticInitializer_24_CanvasDevice() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Graphics.Canvas.CanvasDevice).TypeHandle); }
        void StaticInitializer_27_CAAudioFadeView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CAAudioFadeView).TypeHandle); }
        void StaticInitializer_28_CAMarkerMiddleView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CAMarkerMiddleView).TypeHandle); }
        void StaticInitializer_29_CAMarkerView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CAMarkerView).TypeHandle); }
        void StaticInitializer_30_CAAudioWaveformView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CAAudioWaveformView).TypeHandle); }
        void StaticInitializer_31_CATrimView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CATrimView).TypeHandle); }
        void StaticInitializer_32_CAConfigurationPanel() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.UI.Configuration.CAConfigurationPanel).TypeHandle); }
        void StaticInitializer_35_CATrimViewController() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CATrimViewController).TypeHandle); }
        void StaticInitializer_36_CAEmptyFolderViewController() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.UI.CAEmptyFolderViewController).TypeHandle); }
        void StaticInitializer_37_CAAudioChooserViewBase() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.FrameEditor.Audio.Audiopicker.CAAudioChooserViewBase).TypeHandle); }
        void StaticInitializer_38_CAAudioRecorderControl() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.FrameEditor.CAAudioRecorderControl).TypeHandle); }
        void StaticInitializer_39_CAAudioWaveformFastView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.CAAudioWaveformFastView).TypeHandle); }
        void StaticInitializer_41_Array() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Array).TypeHandle); }
        void StaticInitializer_43_CAAnimationGuideView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::calvirix.stopmotion.frameeditor.CAAnimationGuideView).TypeHandle); }
        void StaticInitializer_44_CAUniversalComparisonConverter() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.UI.CAUniversalComparisonConverter).TypeHandle); }
        void StaticInitializer_45_CAColorToBrushConverter() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.UI.CAColorToBrushConverter).TypeHandle); }
        void StaticInitializer_47_CAFrameByFrameView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.FrameEditor.CAFrameByFrameView).TypeHandle); }
        void StaticInitializer_48_ObservableCollection() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::calvirix.stopmotionstudio.project.CAFrame>).TypeHandle); }
        void StaticInitializer_49_Collection() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::calvirix.stopmotionstudio.project.CAFrame>).TypeHandle); }
        void StaticInitializer_50_CAFrame() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::calvirix.stopmotionstudio.project.CAFrame).TypeHandle); }
        void StaticInitializer_52_FrameType() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::calvirix.stopmotionstudio.project.CAFrame.FrameType).TypeHandle); }
        void StaticInitializer_53_Enum() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle); }
        void StaticInitializer_54_CAAudioClip() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.FrameEditor.CAAudioClip).TypeHandle); }
        void StaticInitializer_55_CASymbolIcon() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.UI.CASymbolIcon).TypeHandle); }
        void StaticInitializer_56_CAIcon() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.Util.CAIconProvider.CAIcon).TypeHandle); }
        void StaticInitializer_57_CATimelineControl() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.FrameEditor.CATimelineControl).TypeHandle); }
        void StaticInitializer_58_CAOnionskinController() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::calvirix.stopmotion.frameeditor.CAOnionskinController).TypeHandle); }
        void StaticInitializer_59_CAFullScreenPlayerViewController() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.FrameEditor.CAFullScreenPlayerViewController).TypeHandle); }
        void StaticInitializer_60_CAPreviewView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::calvirix.stopmotion.frameeditor.CAPreviewView).TypeHandle); }
        void StaticInitializer_61_CAPreviewForegroundView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::calvirix.stopmotion.frameeditor.CAPreviewForegroundView).TypeHandle); }
        void StaticInitializer_62_CAPreviewFadeView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::calvirix.stopmotion.frameeditor.CAPreviewFadeView).TypeHandle); }
        void StaticInitializer_63_CAFrameEditorPage() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.FrameEditor.CAFrameEditorPage).TypeHandle); }
        void StaticInitializer_65_Implicit() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.Implicit).TypeHandle); }
        void StaticInitializer_66_ImplicitAnimationSet() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.ImplicitAnimationSet).TypeHandle); }
        void StaticInitializer_70_OpacityAnimation() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.OpacityAnimation).TypeHandle); }
        void StaticInitializer_71_ImplicitAnimation() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.ImplicitAnimation<global::System.Nullable<double>, double>).TypeHandle); }
        void StaticInitializer_72_Animation() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.Animation<global::System.Nullable<double>, double>).TypeHandle); }
        void StaticInitializer_73_Animation() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.Animation).TypeHandle); }
        void StaticInitializer_74_IList() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::CommunityToolkit.WinUI.Animations.IKeyFrame<double>>).TypeHandle); }
        void StaticInitializer_75_IKeyFrame() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.IKeyFrame<double>).TypeHandle); }
        void StaticInitializer_76_Nullable() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::System.TimeSpan>).TypeHandle); }
        void StaticInitializer_77_TimeSpan() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.TimeSpan).TypeHandle); }
        void StaticInitializer_78_Nullable() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<double>).TypeHandle); }
        void StaticInitializer_79_Nullable() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::CommunityToolkit.WinUI.Animations.EasingType>).TypeHandle); }
        void StaticInitializer_80_EasingType() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.EasingType).TypeHandle); }
        void StaticInitializer_81_Nullable() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::Microsoft.UI.Xaml.Media.Animation.EasingMode>).TypeHandle); }
        void StaticInitializer_83_RepeatOption() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.RepeatOption).TypeHandle); }
        void StaticInitializer_84_AnimationDelayBehavior() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Composition.AnimationDelayBehavior).TypeHandle); }
        void StaticInitializer_85_TranslationAnimation() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.TranslationAnimation).TypeHandle); }
        void StaticInitializer_86_ImplicitAnimation() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.ImplicitAnimation<string, global::System.Numerics.Vector3>).TypeHandle); }
        void StaticInitializer_87_Animation() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.Animation<string, global::System.Numerics.Vector3>).TypeHandle); }
        void StaticInitializer_88_IList() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::CommunityToolkit.WinUI.Animations.IKeyFrame<global::System.Numerics.Vector3>>).TypeHandle); }
        void StaticInitializer_89_IKeyFrame() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Animations.IKeyFrame<global::System.Numerics.Vector3>).TypeHandle); }
        void StaticInitializer_90_CAHelpManager() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.FrameEditor.CAHelpManager).TypeHandle); }
        void StaticInitializer_91_CAImageCroppingViewController() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.FrameEditor.CAImageCroppingViewController).TypeHandle); }
        void StaticInitializer_92_CAPreviewMaskView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::calvirix.stopmotion.frameeditor.CAPreviewMaskView).TypeHandle); }
        void StaticInitializer_94_CAZoomController() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::calvirix.stopmotion.frameeditor.CAZoomController).TypeHandle); }
        void StaticInitializer_95_ProgressBar() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle); }
        void StaticInitializer_97_ProgressBarTemplateSettings() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle); }
        void StaticInitializer_98_MainPage() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.MainPage).TypeHandle); }
        void StaticInitializer_99_MainWindow() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MainWindow).TypeHandle); }
        void StaticInitializer_102_CAMoviePlayerPage() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::StopMotionStudio.MoviePlayer.CAMoviePlayerPage).TypeHandle); }
        void StaticInitializer_103_CAPainterAnimationGuideMenuViewCollectionView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Stop_Motion_Studio.Painter.Animation_Guides.CAPainterAnimationGuideMenuViewCollectionView).TypeHandle); }
    }
}
