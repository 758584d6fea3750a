/*
 * Drives a camera reached over the network by posting commands to a command processor and parsing
 * the JSON status it returns. On connect, a switch-camera command is posted, and its reply
 * triggers a status request. The status reply fills the cached capabilities and ranges, starts the
 * live preview, marks the camera ready and notifies the listener on the UI dispatcher. Every
 * setter posts a property command whose reply is parsed again as a status, so the min, max and
 * current fields hold whatever the last reply reported. Capturing pauses the preview, posts a
 * take-picture command and restarts the preview once the image arrives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Windows.Graphics.Imaging;
using Windows.Data.Json;

using calvirix.stopmotionstudio.util;
using calvirix.stopmotionstudio.log;

using Stop_Motion_Studio;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using StopMotionStudio.Capture.RemoteCamera.Commands;

namespace StopMotionStudio.Capture.RemoteCamera {

	/// <summary>
	/// A Camera implementation for the remote camera via Wifi.
	/// </summary>
	class CARemoteCamera : CACaptureImageCaptureController {

		/// <summary>
		/// Filled from GetCaptureSourceID; when null, no connection is attempted and the HUD
		/// reports that no camera was found.
		/// </summary>
		protected string mRemoteURL;
		/// <summary>
		/// Set to null by StopCaptureDeviceAsync, and the init callbacks check for null so that
		/// replies arriving after a stop are ignored.
		/// </summary>
		private CACameraCommandProcessor mProcessor;
		/// <summary>
		/// Holds the reported AVCaptureDevicePosition, used by GetCurrentDevice only when the
		/// camera does not report a device count.
		/// </summary>
		protected int mCameraDeviceID;

		/// <summary>
		/// Each range is reset to 0 when its status keys are missing, so the value filters below
		/// then accept only an entry equal to 0.
		/// </summary>
		private double mMinISO = 0;
		private double mMaxISO = 0;
		private double mCurrentISO = 0;
		
		private double mMaxExposureDuration = 0;
		private double mMinExposureDuration = 0;
		private double mCurrentExposureDuration = 0;

		private double mMinExposureTargetBias = 0;
		private double mMaxExposureTargetBias = 0;
		private double mCurrentExposureTargetBias = 0;

		private double mMaxFocusLensPosition = 0;
		private double mMinFocusLensPosition = 0;
		private double mCurrentFocusLensPosition = 0;

		private double mCurrentZoomFactor = 0;
		/// <summary>
		/// Defaults to 1 and falls back to 1 when the camera reports no zoom, which keeps the zoom
		/// range at a single step.
		/// </summary>
		private double mMaxZoomFactor = 1;
		/// <summary>
		/// Either the list reported in zoomFactors or the base class's list when the camera sends
		/// none.
		/// </summary>
		private List<Double> mZoomfactors;

		private double mMinWhitebalanceGains = 0;
		private double mMaxWhitebalanceGains = 0;
		private double mCurrentWhitebalanceGains = 0;

		private bool mIsMultipleCaptureDevicesAvaliable = false;
		private int mAvaliableCaptureDevices = 0;
		/// <summary>
		/// Sent as the switchcamera position during connection, so calling SetCurrentDevice before
		/// init selects which camera opens.
		/// </summary>
		private int mCurrentCaptureDevice = 0;

		private List<string> mCaptureDeviceNames;

		public CARemoteCamera(CACaptureSource captureSource) : base(captureSource) {
			mRemoteURL = GetCaptureSourceID();
		}

		/// <summary>
		/// The base init runs first, then the HUD shows either a waiting message or a no-camera
		/// message depending on mRemoteURL.
		/// </summary>
		public override void InitCaptureDeviceAsync(Grid view) {
			base.InitCaptureDeviceAsync(view);

			if (mRemoteURL != null) {
				string message = CALocalize.Localize("Waiting for Connection");
				mCaptureHud.SetInfo(CAIconProvider.CAIcon.Wait, message);

				InitConnection();
			} else {
				string wrong = CALocalize.Localize("No remote camera found.");
				mCaptureHud.SetInfo(CAIconProvider.CAIcon.NoCamera, wrong);
			}
		}

		/// <summary>
		/// The processor is created and started before the URL check, so pause, resume and stop
		/// find an instance even when nothing is posted.
		/// </summary>
		protected async void InitConnection() {

			mProcessor = new CACameraCommandProcessor();
			mProcessor.Start();

			if (mRemoteURL == null)
				return;

			// Posts "position=N" with the current device index, which is 0 on a first connect; the
			// status request is chained in its reply so it only runs after the switch.
			CARemoteCameraSetPropertyCommand switchCameraCmd = new CARemoteCameraSetPropertyCommand(this, mRemoteURL, "switchcamera", string.Format(CultureInfo.InvariantCulture, "position={0}", mCurrentCaptureDevice), delegate (string result) {
				if (mProcessor == null)
					return;
				InitAfterDeviceIsSet();
			});
			mProcessor.Post(switchCameraCmd);

		}

		/// <summary>
		/// Second connection step: the status reply must be parsed before the preview starts and
		/// before the camera is reported ready.
		/// </summary>
		private void InitAfterDeviceIsSet() {
			CARemoteCameraCommand statusCommand = new CARemoteCameraCommand(this, mRemoteURL, "status", delegate (string result) {
				if (mProcessor == null)
					return;
				HandleStatus(result);
				StartEVF();
				mIsReadyToCapture = true;
				if (mCameraControllerListener != null) {
					// The HUD and listener are touched only through the main dispatcher queue, and
					// only when a listener is set.
					App.MainDispatcherQueue.TryEnqueue(() => {
						mCaptureHud.Visibility = Visibility.Collapsed;
						mCameraControllerListener.DidInitCaptureDeviceWithPositon(GetCurrentDevice());
					});
				}
			});
			mProcessor.Post(statusCommand);
		}

		/// <summary>
		/// Parses a status reply into the cached fields; the protocol version key is read without a
		/// ContainsKey check, so a reply lacking it throws before anything is updated.
		/// </summary>
		private void HandleStatus(string jsonstring) {
			JsonObject result = JsonValue.Parse(jsonstring).GetObject();
			int protocol = (int)result["REMOTE_CAMERA_PROTOCOL_VERSION"].GetNumber();

			// Check if we can lock the camera
			if (result.ContainsKey("AVCaptureFocusModeLocked") && result.ContainsKey("AVCaptureFocusModeContinuousAutoFocus")) {
				mIsAutoFocusLockSupported = result["AVCaptureFocusModeLocked"].GetBoolean() && result["AVCaptureFocusModeContinuousAutoFocus"].GetBoolean();
			}
			if (mIsAutoFocusLockSupported) {
				mFocusModes = new List<CAFocusMode>() { CAFocusMode.AutoFocus, CAFocusMode.ContinuousAutoFocus, CAFocusMode.Locked };
			}

			if (result.ContainsKey("AVCaptureExposureModeLocked") && result.ContainsKey("AVCaptureExposureModeContinuousAutoExposure")) {
				mIsAutoExposureLockSupported = result["AVCaptureExposureModeLocked"].GetBoolean() && result["AVCaptureExposureModeContinuousAutoExposure"].GetBoolean();
			}
			if (mIsAutoExposureLockSupported) {
				mExposureModes = new List<CAExposureMode>() { CAExposureMode.AutoExposure, CAExposureMode.ContinuousAutoExposure, CAExposureMode.Locked };
			}

			if (result.ContainsKey("AVCaptureWhiteBalanceModeLocked") && result.ContainsKey("AVCaptureWhiteBalanceModeContinuousAutoWhiteBalance")) {
				mIsAutoWhiteBalanceLockSupported = result["AVCaptureWhiteBalanceModeLocked"].GetBoolean() && result["AVCaptureWhiteBalanceModeContinuousAutoWhiteBalance"].GetBoolean();
			}
			if (mIsAutoWhiteBalanceLockSupported) {
				mWhiteBalanceModes = new List<CAWhiteBalanceMode>() { CAWhiteBalanceMode.AutoWhiteBalance, CAWhiteBalanceMode.ContinuousAutoWhiteBalance, CAWhiteBalanceMode.Locked };
			}

			if (result.ContainsKey("AVCaptureFocusMode")) {
				// The reported number is cast straight to the enum with no range check.
				mCurrentFocusMode = (CAFocusMode)(int)result["AVCaptureFocusMode"].GetNumber();
			}

			if (result.ContainsKey("AVCaptureExposureMode")) {
				mCurrentExposureMode = (CAExposureMode)(int)result["AVCaptureExposureMode"].GetNumber();
			}

			if (result.ContainsKey("AVCaptureWhiteBalanceMode")) {
				mCurrentWhiteBalanceMode = (CAWhiteBalanceMode)(int)result["AVCaptureWhiteBalanceMode"].GetNumber();
			}

			if (result.ContainsKey("AVCaptureDevicePosition")) {
				// Only the device position is stored here; GetCurrentDevice maps it to an index.
				mCameraDeviceID = (int)result["AVCaptureDevicePosition"].GetNumber();
			}

			if (result.ContainsKey("MULTIPLE_CAPTURE_DEVICE_AVAILABLE")) {
				mIsMultipleCaptureDevicesAvaliable = result["MULTIPLE_CAPTURE_DEVICE_AVAILABLE"].GetBoolean();
			}

			if (result.ContainsKey("numberOfAvailableCaptureDevices")) {
				mAvaliableCaptureDevices = (int)result["numberOfAvailableCaptureDevices"].GetNumber();
			}

			if (result.ContainsKey("currentCaptureDeviceNumber")) {
				mCurrentCaptureDevice = (int)result["currentCaptureDeviceNumber"].GetNumber();
			}

			// Replaces the whole name list each time it is reported; otherwise the previous list
			// is kept.
			if (result.ContainsKey("captureDeviceNames")) {
				JsonArray names = result["captureDeviceNames"].GetArray();
				List<string> deviceNames = new List<string>();
				for (uint i=0; i< names.Count; i++) {
					deviceNames.Add(names.GetStringAt(i));
				}
				mCaptureDeviceNames = deviceNames;
			}

			// The three ISO values are taken all together or not at all; a partial set resets
			// every one of them to 0.
			if (result.ContainsKey("maxISO") && result.ContainsKey("minISO") && result.ContainsKey("currentISO")) {
				mMaxISO = result["maxISO"].GetNumber();
				mMinISO = result["minISO"].GetNumber();
				mCurrentISO = result["currentISO"].GetNumber();
			} else {
				mMaxISO = 0;
				mMinISO = 0;
				mCurrentISO = 0;
			}

			if (result.ContainsKey("maxExposureDuration") && result.ContainsKey("minExposureDuration") && result.ContainsKey("currentExposureDuration")) {
				mMaxExposureDuration = result["maxExposureDuration"].GetNumber();
				mMinExposureDuration = result["minExposureDuration"].GetNumber();
				mCurrentExposureDuration = result["currentExposureDuration"].GetNumber();
			} else {
				mMaxExposureDuration = 0;
				mMinExposureDuration = 0;
				mCurrentExposureDuration = 0;
			}


			if (result.ContainsKey("minExposureTargetBias") && result.ContainsKey("maxExposureTargetBias") && result.ContainsKey("exposureTargetBias")) {
				mMinExposureTargetBias = result["minExposureTargetBias"].GetNumber();
				mMaxExposureTargetBias = result["maxExposureTargetBias"].GetNumber();
				mCurrentExposureTargetBias = result["exposureTargetBias"].GetNumber();
			} else {
				mMinExposureTargetBias = 0;
				mMaxExposureTargetBias = 0;
				mCurrentExposureTargetBias = 0;
			}

			if (result.ContainsKey("maxFocusLensPosition") && result.ContainsKey("minFocusLensPosition") && result.ContainsKey("currentFocusLensPosition")) {
				mMaxFocusLensPosition = result["maxFocusLensPosition"].GetNumber();
				mMinFocusLensPosition = result["minFocusLensPosition"].GetNumber();
				mCurrentFocusLensPosition = result["currentFocusLensPosition"].GetNumber();
			} else {
				mMaxFocusLensPosition = 0;
				mMinFocusLensPosition = 0;
				mCurrentFocusLensPosition = 0;
			}

			// Zoom needs only current and max, and falls back to 0 and 1.
			if (result.ContainsKey("currentZoomFactor") && result.ContainsKey("maxZoomFactor")) {
				mCurrentZoomFactor = result["currentZoomFactor"].GetNumber();
				mMaxZoomFactor = result["maxZoomFactor"].GetNumber();
			} else {
				mCurrentZoomFactor = 0;
				mMaxZoomFactor = 1;
			}

			if (result.ContainsKey("minWhitebalanceGains") && result.ContainsKey("maxWhitebalanceGains") && result.ContainsKey("currentWhitebalanceGains")) {
				mMinWhitebalanceGains = result["minWhitebalanceGains"].GetNumber();
				mMaxWhitebalanceGains = result["maxWhitebalanceGains"].GetNumber();
				mCurrentWhitebalanceGains = result["currentWhitebalanceGains"].GetNumber();
			} else {
				mMinWhitebalanceGains = 0;
				mMaxWhitebalanceGains = 0;
				mCurrentWhitebalanceGains = 0;
			}

			// A reported but empty array yields an empty list rather than the base fallback.
			if (result.ContainsKey("zoomFactors")) {
				JsonArray zoomFactors = result["zoomFactors"].GetArray();
				mZoomfactors = new List<double>();
				if (zoomFactors != null) {
					for (uint i = 0; i < zoomFactors.Count; i++) {
						mZoomfactors.Add(zoomFactors.GetNumberAt(i));
					}
				}
			} else {
				mZoomfactors = base.GetVirtualDeviceSwitchOverVideoZoomFactors();
			}
		}

		/// <summary>
		/// Installs a preview request as the processor's idle command, replacing any earlier one.
		/// </summary>
		private void StartEVF() {
			// Local to this call, so every restart of the preview begins counting again from 0.
			int mHeartBeatCounter = 0;
			CARemoteCameraGetPreviewCommand cmd = new CARemoteCameraGetPreviewCommand(this, mRemoteURL, delegate (SoftwareBitmap image) {
				if (image == null) {
					// A frame resets the count; after more than 50 empty frames in a row, every
					// further empty frame logs a debug line.
					if (++mHeartBeatCounter > 50) {
						DLog.Debug("No connection.");
					}
				} else {
					mHeartBeatCounter = 0;
					UpdatePreview(image);
				}
			});
			// The field is copied once, so a processor cleared by a stop is never dereferenced
			// here.
			var processor = mProcessor;
			if (processor != null)
				processor.IdleCommand = cmd;
		}

		private void StopEVF() {
			// Clearing the idle command stops further preview requests; this requires mProcessor
			// to be non-null.
			mProcessor.IdleCommand = null;
		}

		protected override void PullCameraInformation() {
			// Posting "status" without a value makes the reply refresh every cached field through
			// HandleStatus.
			SendCommand ("status", null);
		}

		/// <summary>
		/// Every reply is parsed as a status document; when there is no processor, the command is
		/// dropped without notice.
		/// </summary>
		private void SendCommand(string property, string ?value) {
			CARemoteCameraSetPropertyCommand cmd = new CARemoteCameraSetPropertyCommand(this, mRemoteURL, property, value, delegate (String result) {
				HandleStatus (result);
			});
			if (mProcessor != null) {
				mProcessor.Post(cmd);
			}
		}

		/// <summary>
		/// The processor is stopped before the field is cleared, so pending init callbacks see null
		/// and return early.
		/// </summary>
		public override async void StopCaptureDeviceAsync() {
			if (mProcessor != null) {
				mProcessor.Stop();
			}
			
			mIsReadyToCapture = false;
			mProcessor = null;
			base.StopCaptureDeviceAsync();
		}

		public override async void PauseCaptureDevice() {
			// Unlike a stop, the processor instance is kept, so ResumeCaptureDevice can restart
			// it.
			mProcessor.Stop();
		}

		public override async void ResumeCaptureDevice() {
			mProcessor.Start();
		}
		/// <summary>
		/// The preview is stopped and the ready flag cleared until the picture callback delivers
		/// the image and restarts the preview.
		/// </summary>
		public override void CaptureImage() {
			mIsReadyToCapture = false;
			StopEVF();
			CASize size = RequestedImageSizeToCapture;
			CARemoteCameraTakePictureCommand cmd = new CARemoteCameraTakePictureCommand(this, mRemoteURL, size, delegate (SoftwareBitmap image) {
				DidCaptureImage(image, null, null);
				mIsReadyToCapture = true;
				StartEVF();
			});
			mProcessor.Post(cmd);
		}

		/// <summary>
		/// A reported device count wins; otherwise the multi-device flag gives 2, or 1 when it is
		/// false.
		/// </summary>
		public override int GetNumberOfCameras() {
			if (mAvaliableCaptureDevices > 0) {
				return mAvaliableCaptureDevices;
			}
			return (mIsMultipleCaptureDevicesAvaliable) ? 2 : 1;
		}

		public override void SetCurrentDevice(int device) {
			mCurrentCaptureDevice = device;
		}

		public override int GetCurrentDevice() {
			if (mAvaliableCaptureDevices > 0) {
				return mCurrentCaptureDevice;
			}
			// Without a device count, position 1 maps to index 0 and any other position maps to
			// index 1.
			return mCameraDeviceID == 1 ? 0 : 1;
		}

		public override string GetDeviceName(int device) {
			// Returns null when no names were reported or the index is past the end of the list.
			if (mCaptureDeviceNames != null && mCaptureDeviceNames.Count > device) {
				return mCaptureDeviceNames[device];
			}
			return null;
		}

		// ISO

		public override int GetISOValue() {
			// Rounds the current ISO and snaps it to the nearest available key; for example, 199.6
			// becomes 200 and then matches a 200 entry.
			List<int> isoValues = new List<int>();
			foreach (int iso in GetISOValues().Keys) {
				isoValues.Add(iso);
			}
			return FindClosestMatch((int)Math.Round(mCurrentISO), isoValues);
		}

		public override Dictionary<int, string> GetISOValues() {
			Dictionary<int, string> result = base.GetISOValues();
			Dictionary<int, string> avaliables = new Dictionary<int, string>();
			foreach (int iso in result.Keys) {
				string noisoname = result[iso];
				// Keeps only base-table ISO values inside the inclusive range reported by the
				// camera.
				if (iso >= mMinISO && iso <= mMaxISO) {
					avaliables.Add(iso, noisoname);
				}
			}
			return avaliables;
		}

		public override void SetISOValue(int value) {
			// Two commands are posted in order: switching to custom exposure, then the ISO value.
			SetExposureMode(CAExposureMode.Custom);
			SendCommand ("setISO", string.Format(CultureInfo.InvariantCulture, "iso={0}", value));
		}

		// Zoom

		public override float GetMaxZoomFactor() {
			return (float)mMaxZoomFactor;
		}

		public override float GetCurrentZoomFactor() {
			return (float)mCurrentZoomFactor;
		}

		public override void SetZoomFactor(float value) {
			// The float is formatted with the invariant culture, so the decimal point is always
			// '.'.
			SendCommand ("setZoomFactor", string.Format(CultureInfo.InvariantCulture, "zoom={0}", value));
		}

		public override List<Double> GetVirtualDeviceSwitchOverVideoZoomFactors() {
			return mZoomfactors;
		}

		// Focus
		public override bool FocusAtPoint(CAPoint point) {
			// The view point is converted first; the converted X and Y are sent as a query-style
			// pair.
			CAPoint newPoint = GetFocusPointFromView(point);
			SendCommand ("focusatpoint", string.Format(CultureInfo.InvariantCulture, "X={0}&Y={1}", newPoint.X, newPoint.Y));
			return true;
		}

		public override void SetFocusMode(CAFocusMode mode) {
			// Locked, AutoFocus and ContinuousAutoFocus map to 0, 1 and 2; any other mode sends
			// nothing.
			switch (mode) {
				case CAFocusMode.Locked:
					SendCommand ("focusmode", string.Format(CultureInfo.InvariantCulture, "AVCaptureFocusMode={0}", 0));
					break;
				case CAFocusMode.AutoFocus:
					SendCommand ("focusmode", string.Format(CultureInfo.InvariantCulture, "AVCaptureFocusMode={0}", 1));
					break;
				case CAFocusMode.ContinuousAutoFocus:
					SendCommand ("focusmode", string.Format(CultureInfo.InvariantCulture, "AVCaptureFocusMode={0}", 2));
					break;
			}
		}

		public override float GetMinLensPosition() {
			return (float)mMinFocusLensPosition;
		}

		public override float GetMaxLensPosition() {
			return (float)mMaxFocusLensPosition;
		}

		public override float GetCurrentLensPosition() {
			return (float)mCurrentFocusLensPosition;
		}

		public override void SetLensPosition(float value) {
			SendCommand ("setLensPosition", string.Format(CultureInfo.InvariantCulture, "position={0}", value));
		}

		public override void SetExposureMode(CAExposureMode mode) {
			// The mode is sent as its enum integer value.
			SendCommand ("exposuremode", string.Format(CultureInfo.InvariantCulture, "AVCaptureExposureMode={0}", (int)mode));
		}

		public override List<CAExposureMode> GetSupportedExposureModes() {
			// Rebuilt on every call from the lock-support flag, overwriting the list set in
			// HandleStatus.
			mExposureModes = new List<CAExposureMode>();
			if (mIsAutoExposureLockSupported) {
				mExposureModes.Add(CAExposureMode.Locked);
				mExposureModes.Add(CAExposureMode.ContinuousAutoExposure);
				mExposureModes.Add(CAExposureMode.AutoExposure);
			} else {
				mExposureModes.Add(CAExposureMode.ContinuousAutoExposure);
			}
			return mExposureModes;
		}

		public override int GetExposureValue() {
			List<int> exposureValues = new List<int>();
			foreach (int expvalue in GetExposureValues().Keys) {
				exposureValues.Add(expvalue);
			}
			
			// The duration is in seconds and is scaled to millionths to match the table keys; for
			// example, 0.0333 becomes 33300 before snapping.
			return FindClosestMatch((int)Math.Round(mCurrentExposureDuration * 1000000), exposureValues);
		}
		
		public override void SetExposureValue(int value) {
			SetExposureMode(CAExposureMode.Custom);
			// The value is sent without rescaling, in the same units as the table keys.
			SendCommand ("setExposureDuration", string.Format(CultureInfo.InvariantCulture, "duration={0}", value));
		}

		public override Dictionary<int, string> GetExposureValues() {
			Dictionary<int, string> result = base.GetExposureValues();
			Dictionary<int, string> avaliables = new Dictionary<int, string>();
			foreach (int duration in result.Keys) {
				string expname = result[duration];
				// The range bounds are scaled by the same factor as in GetExposureValue.
				if (duration >= mMinExposureDuration * 1000000 && duration <= mMaxExposureDuration * 1000000) {
					avaliables.Add(duration, expname);
				}
			}
			return avaliables;
		}

		public override int GetMinExposureCompensation() {
			// The cast truncates toward zero, so a reported bias of -2.7 becomes -2.
			return (int)mMinExposureTargetBias;
		}
		public override int GetMaxExposureCompensation() {
			return (int)mMaxExposureTargetBias;
		}
		public override float GetCurrentExposureCompensation() {
			return (float)mCurrentExposureTargetBias;
		}
		public override void SetExposureCompensation(float exposureCompensation) {
			SendCommand ("changeExposureTargetBiasTo", string.Format(CultureInfo.InvariantCulture, "bias={0}", exposureCompensation));
		}

		public override int GetWhiteBalanceValue() {
			// Starts from 3000 and takes any key strictly closer to the current gain; for example,
			// with a current gain of 5200 and keys 4000 and 5500, the result is 5500. Keys 0 and 1
			// also take part in this comparison.
			int closest = 3000;
			foreach (int gain in GetWhiteBalanceValues().Keys) {
				if (Math.Abs(mCurrentWhitebalanceGains - gain) < Math.Abs(closest - mCurrentWhitebalanceGains)) {
					closest = gain;
				}
			}
			return closest;
		}

		public override void SetWhiteBalanceValue(int id) {
			// Ids 1 and 0 are the Auto and Locked entries from GetWhiteBalanceValues; any other id
			// is sent as a gain value.
			if (id == 1) {
				SetWhiteBalanceMode(CAWhiteBalanceMode.AutoWhiteBalance);
			} else if (id == 0) {
				SetWhiteBalanceMode(CAWhiteBalanceMode.Locked);
			} else {
				SendCommand ("setWhiteBalanceGains", string.Format(CultureInfo.InvariantCulture, "gains={0}", (float)id));
			}
		}

		public override Dictionary<int, string> GetWhiteBalanceValues() {
			Dictionary<int, string> result = base.GetWhiteBalanceValues();
			Dictionary<int, string> avaliables = new Dictionary<int, string>();
			// The pseudo-entries come first and exist only when white balance locking is
			// supported.
			if (mIsAutoWhiteBalanceLockSupported) {
				avaliables.Add(1,"Auto");
				avaliables.Add(0,"Locked");
			}
			foreach (int gain in result.Keys) {
				string gainname = result[gain];
				if (gain >= mMinWhitebalanceGains && gain <= mMaxWhitebalanceGains) {
					avaliables.Add(gain, gainname);
				}
			}
			return avaliables;
		}

		public override void SetWhiteBalanceMode(CAWhiteBalanceMode mode) {
			// Auto and continuous both send mode 2 and Locked sends 0; other modes send nothing.
			switch (mode) {
				case CAWhiteBalanceMode.Locked:
					SendCommand ("whitebalancemode", "AVCaptureWhiteBalanceMode=0");
					break;
				case CAWhiteBalanceMode.AutoWhiteBalance:
				case CAWhiteBalanceMode.ContinuousAutoWhiteBalance:
					SendCommand ("whitebalancemode", "AVCaptureWhiteBalanceMode=2");
					break;
			}

		}
	}


}
