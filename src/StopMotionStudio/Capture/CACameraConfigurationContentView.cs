/*
 * Builds the list of camera setting controls shown in the configuration panel and rebuilds it
 * whenever the selected source, camera mode or chroma keying changes. PrepareForCaptureSource
 * stores the project and controller, subscribes to the two capture source notifications and shows
 * the first list; Close removes those subscriptions. With no controller, only the source selector
 * appears. Each later control is added only when the camera reports a usable range or value list
 * and, for most of them, only when the current camera mode allows it.
 */
using calvirix.stopmotionstudio.project;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace StopMotionStudio.Capture;

internal class CACameraConfigurationContentView : CAConfigurationViewControl, CACameraModeSelectionView.CACameraModeSelectionViewListener, CAChromaKeySensitivityView.CAChromaKeySensitivityViewListener
{
    private CACameraController mCameraController;
    private CACaptureSource mCaptureSource;
    private CAProject mProject;

    public async Task PrepareForCaptureSource(CAProject project, CACameraController captureSource)
    {
        mCameraController = captureSource;
        mProject = project;

        CANotificationManager.RegisterObserver(this,
            "NotificationDidSelectCaptureSource",
            (sender, userData) =>
            {
                NotificationChangeCaptureSource(sender, userData);
            });
        CANotificationManager.RegisterObserver(this,
            "NotificationDidInitCaptureSource",
            (sender, userData) =>
            {
                NotificationDidInitCaptureSource(sender, userData);
            });

        ConfigurationID = "camera-settings";

        var configuration = GetConfigurationForCaptureSource();

        await SetConfiguration(configuration);
    }

    /// <summary>
    /// Called with a ready camera: the controller arrives in userData under CAMERACONTROLLER and
    /// replaces any chosen capture source, so the full set of controls is built.
    /// </summary>
    private async void NotificationDidInitCaptureSource(object sender, Dictionary<string, object> userData)
    {
        mCameraController = (CACameraController)userData["CAMERACONTROLLER"];
        mCaptureSource = null;
        await UpdateControls();
    }

    /// <summary>
    /// A newly selected source clears the controller, which reduces the rebuilt list to the source
    /// selector alone.
    /// </summary>
    private async void NotificationChangeCaptureSource(object sender, Dictionary<string, object> userData)
    {
        var captureSourceID = (string)userData["CAPTURESOURCE"];
        mCaptureSource = CACaptureSources.Instance.GetCaptureSourceWithID(captureSourceID);
        mCameraController = null;
        await UpdateControls();
    }

    private async Task UpdateControls()
    {
        var configuration = GetConfigurationForCaptureSource();
        await SetConfiguration(configuration);
    }

    /// <summary>
    /// Controls appear in a fixed order: source, mode, white balance, exposure, focus, ISO,
    /// shutter, aperture, zoom, chroma key sensitivity and backdrop, then rotation. Zoom, chroma
    /// key and rotation are not filtered by camera mode.
    /// </summary>
    private List<ICAConfigurationControl> GetConfigurationForCaptureSource()
    {
        var result = new List<ICAConfigurationControl>();

        var sourceSelector = new CACameraSourceSelectionView();
        sourceSelector.PrepareForCaptureSource(mCameraController, mCaptureSource);
        result.Add(sourceSelector);

        // Without a camera only the source selector is shown
        if (mCameraController == null)
        {
            return result;
        }

        // A mode selector is offered only when there is more than one mode to pick from.
        if (mCameraController.GetCameraModeValues().Count() > 1)
        {
            var selector = new CACameraModeSelectionView();
            selector.PrepareForCaptureSource(mCameraController);
            selector.SetCameraModeSelectionViewListener(this);
            result.Add(selector);
        }


        if (mCameraController.GetWhiteBalanceValues().Count > 0
            && IsOptionAvailableInCameraMode(CACameraOptions.WhiteBalance))
        {
            var selector = new CACameraWhiteBalanceSelectionView();
            selector.PrepareForCaptureSource(mCameraController);
            result.Add(selector);
        }

        // Range-based controls are shown only when the minimum and maximum differ, because equal
        // bounds leave nothing to adjust.
        if (mCameraController.GetMaxExposureCompensation() != mCameraController.GetMinExposureCompensation()
            && IsOptionAvailableInCameraMode(CACameraOptions.Exposure))
        {
            var selector = new CACameraExposureSelectionView();
            selector.PrepareForCaptureSource(mCameraController);
            result.Add(selector);
        }

        if (mCameraController.GetMinLensPosition() != mCameraController.GetMaxLensPosition()
            && IsOptionAvailableInCameraMode(CACameraOptions.Focus))
        {
            var selector = new CACameraFocusSelectionView();
            selector.PrepareForCaptureSource(mCameraController);
            result.Add(selector);
        }

        if (mCameraController.GetISOValues().Count > 0
            && IsOptionAvailableInCameraMode(CACameraOptions.Iso))
        {
            var selector = new CACameraISOSelectionView();
            selector.PrepareForCaptureSource(mCameraController);
            result.Add(selector);
        }

        if (mCameraController.GetExposureValues().Count > 0
            && IsOptionAvailableInCameraMode(CACameraOptions.Shutter))
        {
            var selector = new CACameraShutterSelectionView();
            selector.PrepareForCaptureSource(mCameraController);
            result.Add(selector);
        }

        if (mCameraController.GetApertureValues().Count > 0
            && IsOptionAvailableInCameraMode(CACameraOptions.Aperture))
        {
            var selector = new CACameraApertureSelectionView();
            selector.PrepareForCaptureSource(mCameraController);
            result.Add(selector);
        }

        if (mCameraController.GetMinZoomFactor() != mCameraController.GetMaxZoomFactor())
        {
            var selector = new CACameraZoomSelectionView();
            selector.PrepareForCaptureSource(mCameraController);
            result.Add(selector);
        }

        // Chroma key and rotation controls depend on which optional interfaces the controller
        // implements. The backdrop picker is added only while keying is on.
        if (mCameraController is CACaptureChromaKeyDelegate chroma)
        {
            var selector = new CAChromaKeySensitivityView();
            selector.PrepareForCaptureSource(chroma);
            selector.SetChromaKeySensitivityViewListener(this);
            result.Add(selector);

            if (chroma.IsChromaKeyEnabled())
            {
                var picker = new CAChromaKeyBackgroundSelectionView();
                picker.PrepareForCaptureSource(mProject, chroma);
                result.Add(picker);
            }
        }

        if (mCameraController is CACaptureRotationDelegate rotation)
        {
            var selector = new CACameraRotationSelectionView();
            selector.PrepareForCaptureSource(rotation);
            result.Add(selector);
        }

        return result;
    }

    private enum CACameraOptions
    {
        Audio,
        WhiteBalance,
        Exposure,
        Focus,
        Iso,
        Aperture,
        Shutter,
        Position,
        Source,
        Grid,
        Zoom,
        Mode,
        Chroma_Sensitivity,
        Chroma_Backdrop
    }

    /// <summary>
    /// Auto mode allows only white balance, exposure and focus, Manual allows everything except
    /// exposure, and any other mode allows none. This method reads the controller's mode, so it is
    /// only called after the null check in GetConfigurationForCaptureSource.
    /// </summary>
    private bool IsOptionAvailableInCameraMode(CACameraOptions option)
    {
        switch (mCameraController.CameraMode)
        {
            case CACameraMode.Auto:
                switch (option)
                {
                    case CACameraOptions.WhiteBalance:
                    case CACameraOptions.Exposure:
                    case CACameraOptions.Focus:
                        return true;
                    default:
                        return false;
                }
            case CACameraMode.Manual:
                if (option == CACameraOptions.Exposure)
                    return false;
                return true;

            default:
                return false;
        }
    }

    public override void Close()
    {
        base.Close();
        // Unregistering stops the notification handlers from rebuilding a closed view.
        CANotificationManager.UnregisterObserver(this);
    }

    public async Task DidSelectCameraMode(CACameraMode mode) // CACameraModeSelectionView.CACameraModeSelectionViewListener
    {
        await SetCameraModeAsync(mode);
        return;
    }

    private async Task SetCameraModeAsync(CACameraMode mode)
    {
        // Rebuilding after the mode change lets the mode-gated controls appear or disappear. For
        // example, switching from Auto to Manual hides exposure and adds ISO, shutter and aperture
        // where the camera lists values.
        mCameraController.CameraMode = mode;
        await UpdateControls();
    }

    /// <summary>
    /// The flag is not read; the rebuild queries IsChromaKeyEnabled, which adds or removes the
    /// backdrop picker.
    /// </summary>
    public async Task DidEnableChromaKeying(bool enabled)
    {
        await UpdateControls();
    }
}
