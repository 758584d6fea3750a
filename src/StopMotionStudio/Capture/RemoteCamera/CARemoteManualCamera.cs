using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio;
using StopMotionStudio.Util;
using System;

namespace StopMotionStudio.Capture.RemoteCamera;

class CARemoteManualCamera : CARemoteCamera
{
	public CARemoteManualCamera(CACaptureSource captureSource)
		: base(captureSource)
	{
		// The stored value is read back through the same conversion used when saving, so both
		// forms end up as an address.
		mRemoteURL = CADataManager.StringValueForKey("remote_camera_url", "192-168-0-1");
		mRemoteURL = calvirix.stopmotionstudio.util.CAUtil.ConvertRemoteIDtoURL(mRemoteURL);
	}

	public override void InitCaptureDeviceAsync(Grid view)
	{
		// We will use this flag to know when we're ready to capture.
		// Conversley, we use this flag to check for camera errors.
		mIsReadyToCapture = false;

		// Inform the delegate that we've "finished" but there isn't a camera connected. It will need to start polling
		mCameraControllerListener.DidInitCaptureDeviceWithPositon(0);

		// Continue with normal init process
		// This will create our timer etc.
		base.InitCaptureDeviceAsync(view);

	}

	public async void ShowConfiguration()
	{
		// Without a XamlRoot the dialog cannot be shown, so nothing happens.
		if (App.Window.Content.XamlRoot != null)
		{
			CARemoteCameraConfiguration remoteCameraConfiguration = new CARemoteCameraConfiguration();
			remoteCameraConfiguration.XamlRoot = App.Window.Content.XamlRoot;
			await remoteCameraConfiguration.ShowAsync();

			// Read after the dialog closes, whether it was confirmed or cancelled; posting the
			// notification makes the capture source reselect with the new address.
			string url = CADataManager.StringValueForKey("remote_camera_url", null);
			if (url != null)
			{
				this.mRemoteURL = calvirix.stopmotionstudio.util.CAUtil.ConvertRemoteIDtoURL(url);
				CANotificationManager.PostNotification(this, "NotificationDidSelectCaptureSource", new System.Collections.Generic.Dictionary<string, object>()
				{
					{ "CAPTURESOURCE", this.mCaptureSource.GetID() }
				});
			}
		}
	}


}
