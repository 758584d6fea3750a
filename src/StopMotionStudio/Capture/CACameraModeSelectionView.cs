/*
 * Builds the camera-mode picker with two fixed choices, Smart (Auto) and Manual, each with a
 * localised description. It preselects the controller's CameraMode, which already falls back to a
 * supported mode, and shows the current mode's description as the label. A pick disables the view
 * and awaits the listener registered through SetCameraModeSelectionViewListener, so the listener
 * must be set before the user picks for the choice to take effect.
 */
namespace StopMotionStudio.Capture
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.UI;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Documents;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Navigation;
    using StopMotionStudio.Capture;
    using StopMotionStudio.Configuration;
    using global::Windows.UI.Popups;
    using global::StopMotionStudio.Util;
    using StopMotionStudio.Util;
    using calvirix.stopmotionstudio;

    // To learn more about WinUI, the WinUI project structure,
    // and more about our project templates, see: http://aka.ms/winui-project-info.

    public sealed partial class CACameraModeSelectionView : CASelectionViewControl
    {
        private CACameraModeSelectionViewListener mCameraModeSelectionViewListener;

        public CACameraModeSelectionView()
        {
            this.InitializeComponent();
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.CaptureSettings;
            Title = CALocalize.Localize("Mode");
        }

        public async void PrepareForCaptureSource(CACameraController captureSource)
        {
            var modes = captureSource.GetCameraModeValues();

            var selectionItems1 = new List<CASelectionItem>();
            var si1 = new CASelectionItem(CACameraMode.Auto, CALocalize.Localize("Smart"), Stop_Motion_Studio.Util.CAIconProvider.CAIcon.CameraModeAuto);
            si1.Description = CALocalize.Localize("Let the app manage the camera settings for flicker-free animation.");
            selectionItems1.Add(si1);

            var si2 = new CASelectionItem(CACameraMode.Manual, CALocalize.Localize("Manual"), Stop_Motion_Studio.Util.CAIconProvider.CAIcon.CaptureSettings);
            si2.Description = CALocalize.Localize("Manually set exposure, white balance, ISO, shutter speed and focus.");
            selectionItems1.Add(si2);

            SetItems(selectionItems1);
            SetSelectedIdentifier(captureSource.CameraMode);

            // Any mode other than Auto shows the Manual description.
            Label = captureSource.CameraMode == CACameraMode.Auto ? si1.Description : si2.Description;

            DidChangeBlock = async (item) =>
            {
                // The view is disabled first so no second pick can start while the listener's task
                // is awaited. Without a listener, disabling is the only effect of a pick.
                IsEnabled = false;

                CACameraMode mode = (CACameraMode)item.Identifier;
                if (mCameraModeSelectionViewListener != null)
                {
                    await mCameraModeSelectionViewListener.DidSelectCameraMode(mode);
                }
            };
        }

        public void SetCameraModeSelectionViewListener(CACameraModeSelectionViewListener listener)
        {
            mCameraModeSelectionViewListener = listener;
        }

        /// <summary>
        /// Returns a Task so the view can await the mode switch.
        /// </summary>
        public interface CACameraModeSelectionViewListener
        {
            Task DidSelectCameraMode(CACameraMode mode);
        }
    }
}
