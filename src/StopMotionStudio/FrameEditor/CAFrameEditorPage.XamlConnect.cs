using calvirix.stopmotion.frameeditor;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.Geometry;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Graphics.Effects;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using StopMotionStudio.Capture;
using Path = System.IO.Path;
using StopMotionStudio.Configuration;
using Newtonsoft.Json.Linq;
using Microsoft.UI.Xaml.Shapes;
using Newtonsoft.Json;
using WinRT;

namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CAFrameEditorPage : Page, CACaptureView.CACaptureViewListener, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2604")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 1:
                this.pageRoot = target.As<global::Microsoft.UI.Xaml.Controls.Page>();
                break;
            case 2:
                this.FlyoutEdit = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyout>();
                break;
            case 3:
                this.FrameEditMenuCut = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuCut).Click += this.FrameEditMenuCut_Click;
                break;
            case 4:
                this.FrameEditMenuCopy = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuCopy).Click += this.FrameEditMenuCopy_Click;
                break;
            case 5:
                this.FrameEditMenuPaste = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuPaste).Click += this.FrameEditMenuPaste_Click;
                break;
            case 6:
                this.FrameEditMenuDuplicate = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuDuplicate).Click += this.FrameEditMenuDuplicate_Click;
                break;
            case 7:
                this.FrameEditMenuReverse = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuReverse).Click += this.FrameEditMenuReverse_Click;
                break;
            case 8:
                this.FrameEditMenuEdit = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuEdit).Click += this.FrameEditMenuEdit_Click;
                break;
            case 9:
                this.FrameEditMenuHold = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuHold).Click += this.FrameEditMenuHold_Click;
                break;
            case 10:
                this.FrameEditMenuAudio = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuAudio).Click += this.FrameEditMenuAudio_Click;
                break;
            case 11:
                this.FrameEditMenuErase = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuErase).Click += this.FrameEditMenuErase_Click;
                break;
            case 12:
                this.FrameEditMenuInsertCamera = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuInsertCamera).Click += this.FrameEditMenuInsertCamera_Click;
                break;
            case 13:
                this.FrameEditMenuDelete = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameEditMenuDelete).Click += this.FrameEditMenuDelete_Click;
                break;
            case 14:
                this.LayoutRoot = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                break;
            case 15:
                this.ModalBlockView = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                break;
            case 16:
                this.ConfigurationAnchor = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                break;
            case 17:
                this.EmbeddedFrame = target.As<global::Microsoft.UI.Xaml.Controls.Frame>();
                break;
            case 18:
                this.AppTitleBar = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                break;
            case 19:
                this.ViewUpperScreen = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                break;
            case 20:
                this.ViewLowerScreen = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                break;
            case 21:
                target.As<global::Microsoft.UI.Xaml.Controls.Grid>().SizeChanged += this.Grid_SizeChanged;
                break;
            case 22:
                this.LowerButtonBarGrid = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                break;
            case 23:
                this.GridThumbView = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                break;
            case 24:
                this.FrameByFrameView = target.As<global::calvirix.stopmotion.frameeditor.CAFrameByFrameView>();
                break;
            case 25:
                this.LeftButtonBar = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                break;
            case 26:
                this.CenterButtonBar = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                break;
            case 27:
                this.RightButtonBar = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                break;
            case 28:
                this.FullScreenPreviewButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.FullScreenPreviewButton).Click += this.FullScreenPreviewButton_Click;
                break;
            case 29:
                this.BtnCapture = target.As<global::StopMotionStudio.Capture.CACaptureButton>();
                ((global::StopMotionStudio.Capture.CACaptureButton)this.BtnCapture).CaptureButtonTapped += this.BtnCapture_CaptureButtonTapped;
                break;
            case 30:
                this.GoToLiveButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.GoToLiveButton).Click += this.GotoToLiveButton_Click;
                break;
            case 31:
                this.PlayButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.PlayButton).Click += this.PlayButton_Click;
                break;
            case 32:
                this.PlayheadFormatButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                break;
            case 33:
                target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyout>().Opened += this.PlayheadFormatFlyout_Opened;
                break;
            case 34:
                this.FrameLabelType1 = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameLabelType1).Click += this.ActionChangeLabelFormat_Click;
                break;
            case 35:
                this.FrameLabelType2 = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameLabelType2).Click += this.ActionChangeLabelFormat_Click;
                break;
            case 36:
                this.FrameLabelType3 = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameLabelType3).Click += this.ActionChangeLabelFormat_Click;
                break;
            case 37:
                this.FrameLabelType4 = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.FrameLabelType4).Click += this.ActionChangeLabelFormat_Click;
                break;
            case 38:
                this.CaptureModeButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.CaptureModeButton).Click += this.CaptureModeButton_Click;
                break;
            case 39:
                this.CameraSettingsButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.CameraSettingsButton).Click += this.CameraSettingsButton_Click;
                break;
            case 40:
                this.GoToBeginningButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.GoToBeginningButton).Click += this.GoToBeginningButton_Click;
                break;
            case 41:
                this.TimerButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.TimerButton).Click += this.TimerButton_Click;
                break;
            case 42:
                this.MultipleCaptureButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.MultipleCaptureButton).Click += this.CaptureConfigurationButton_Click;
                break;
            case 43:
                this.PreviousFrameButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.PreviousFrameButton).Click += this.PreviousFrameButton_Click;
                break;
            case 44:
                this.NextFrameButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.NextFrameButton).Click += this.NextFrameButton_Click;
                break;
            case 45:
                this.BlinkButtonButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.BlinkButtonButton).Click += this.BlinkButton_Click;
                break;
            case 46:
                this.LoopPlayButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.LoopPlayButton).Click += this.LoopPlayButton_Click;
                break;
            case 47:
                this.ShortPlayButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.ShortPlayButton).Click += this.ShortPlayButton_Click;
                break;
            case 48:
                this.AddVoiceOverButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.AddVoiceOverButton).Click += this.AddVoiceOverButton_Click;
                break;
            case 49:
                this.AddMediaButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                break;
            case 50:
                this.ProjectSettingsButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.ProjectSettingsButton).Click += this.ProjectSettingsButton_Click;
                break;
            case 51:
                this.AddMediaFlyOut = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyout>();
                break;
            case 52:
                this.AddImagesMenuItem = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.AddImagesMenuItem).Click += this.AddImagesMenuItem_Click;
                break;
            case 53:
                this.AddThemecardMenuItem = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.AddThemecardMenuItem).Click += this.AddThemecardMenuItem_Click;
                break;
            case 54:
                this.AddProjectMediaMenuItem = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.AddProjectMediaMenuItem).Click += this.MenuItemAddProjectMedia_Click;
                break;
            case 55:
                this.AddAudioMenuItem = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.AddAudioMenuItem).Click += this.MenuItemAddAudio_Click;
                break;
            case 56:
                this.AddVideoMenuItem = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.AddVideoMenuItem).Click += this.MenuItemAddVideo_Click;
                break;
            case 57:
                this.AddFileMenuItem = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.AddFileMenuItem).Click += this.MenuItemAddFromFile_Click;
                break;
            case 58:
                this.ViewPreviewContainer = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                break;
            case 59:
                this.TimelineView = target.As<global::calvirix.stopmotion.frameeditor.CATimelineControl>();
                break;
            case 60:
                this.OnionskinController = target.As<global::calvirix.stopmotion.frameeditor.CAOnionskinController>();
                break;
            case 61:
                this.FullScreenPlayer = target.As<global::calvirix.stopmotion.frameeditor.CAFullScreenPlayerViewController>();
                break;
            case 62:
                this.FramePreviewView = target.As<global::calvirix.stopmotion.frameeditor.CAPreviewView>();
                break;
            case 63:
                this.CaptureView = target.As<global::StopMotionStudio.Capture.CACaptureView>();
                break;
            case 64:
                this.ForegroundView = target.As<global::calvirix.stopmotion.frameeditor.CAPreviewForegroundView>();
                break;
            case 65:
                this.FadeView = target.As<global::calvirix.stopmotion.frameeditor.CAPreviewFadeView>();
                break;
            case 66:
                this.AnimationsGuideView = target.As<global::calvirix.stopmotion.frameeditor.CAAnimationGuideView>();
                break;
            case 67:
                this.SaveButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.SaveButton).Click += this.SaveButton_Click;
                break;
            case 68:
                this.HelpButton = target.As<global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>();
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.HelpButton).Click += this.HelpButton_Click;
                break;
            case 69:
                this.BackButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.BackButton).Click += this.Back_Click;
                break;
            case 70:
                this.UndoButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.UndoButton).Click += this.FrameEditMenuUndo_Click;
                break;
            case 71:
                this.RedoButton = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                ((global::Microsoft.UI.Xaml.Controls.Button)this.RedoButton).Click += this.FrameEditMenuRedo_Click;
                break;
            case 72:
                this.AppTitleBarLabel = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                break;
            }
            this._contentLoaded = true;
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2604")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }
    }
}
