/*
 * Builds the capture-rotation picker over any CACaptureRotationDelegate, not only a camera
 * controller. It offers six fixed orientations: none, horizontal and vertical flips, 180°, and 90°
 * clockwise and counter-clockwise. Each is identified by its CAImageOrientation value and given a
 * localised name and icon. The delegate's GetOrientation result is preselected, and each new
 * choice is written straight back through SetOrientation. PrepareForCaptureSource must run before
 * use, because both the preselection and the change callback read the delegate it stores.
 */
namespace StopMotionStudio.Capture
{
    using System.Collections.Generic;
    using Microsoft.UI;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Documents;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Navigation;
    using StopMotionStudio.Configuration;
    using calvirix.stopmotionstudio;
    using StopMotionStudio.Util;
    using StopMotionStudio.Project;
    using calvirix.stopmotionstudio.project;

    // To learn more about WinUI, the WinUI project structure,
    // and more about our project templates, see: http://aka.ms/winui-project-info.

    public partial class CACameraRotationSelectionView : CASelectionViewControl
    {
        /// <summary>
        /// Typed as the delegate interface, so any implementation of GetOrientation and
        /// SetOrientation can be plugged in.
        /// </summary>
        private CACaptureRotationDelegate mCaptureSource;

        public CACameraRotationSelectionView()
        {
            this.InitializeComponent();

            Title = CALocalize.Localize("Rotate");
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Rotate;
        }

        public void PrepareForCaptureSource(CACaptureRotationDelegate captureSource)
        {
            mCaptureSource = captureSource;

            var selectionItems = new List<CASelectionItem>();
            selectionItems.Add(new StopMotionStudio.Configuration.CASelectionItem(CAImageOrientation.CAImageTransformNone, CALocalize.LocalizedString("None"), Stop_Motion_Studio.Util.CAIconProvider.CAIcon.TextAlignmentVerticalNone));
            selectionItems.Add(new StopMotionStudio.Configuration.CASelectionItem(CAImageOrientation.CAImageTransformFlipHorizontal, CALocalize.LocalizedString("Flip Horizontal"), Stop_Motion_Studio.Util.CAIconProvider.CAIcon.MirrorHorizontal));
            selectionItems.Add(new StopMotionStudio.Configuration.CASelectionItem(CAImageOrientation.CAImageTransformFlipVertical, CALocalize.LocalizedString("Flip Vertical"), Stop_Motion_Studio.Util.CAIconProvider.CAIcon.MirrorVertical));
            selectionItems.Add(new StopMotionStudio.Configuration.CASelectionItem(CAImageOrientation.CAImageTransformRotate180, CALocalize.LocalizedString("180˚ Rotated"), Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Rotate180));
            selectionItems.Add(new StopMotionStudio.Configuration.CASelectionItem(CAImageOrientation.CAImageTransformRotate90, CALocalize.LocalizedString("90˚ Clockwise"), Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Rotate90Clockwise));
            selectionItems.Add(new StopMotionStudio.Configuration.CASelectionItem(CAImageOrientation.CAImageTransformRotate90CounterClockwise, CALocalize.LocalizedString("90˚ Counter Clockwise"), Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Rotate90Counterclockwise));
            SetItems(selectionItems);
            // The current orientation is matched against the six identifiers; an orientation
            // outside them matches no item.
            SetSelectedIdentifier(mCaptureSource.GetOrientation());

            // Each change is applied immediately by casting the identifier back to
            // CAImageOrientation, with no confirmation step.
            DidChangeBlock = (item) =>
            {
                CAImageOrientation orientation = (CAImageOrientation)item.Identifier;
                mCaptureSource.SetOrientation(orientation);
            };
        }
    }
}
