/*
 * Provides a base camera controller that wraps a capture source. It exposes white balance, focus,
 * exposure, ISO, aperture, lens and zoom controls as virtual methods whose defaults report no
 * hardware capability, plus fixed lookup tables of ISO, shutter and white-balance values. Shared
 * state lives in protected fields: the supported-mode lists, the current modes and the ready flag.
 * CameraMode reconciles a persisted user choice with GetCameraModeValues, which derives Auto and
 * Manual availability from those lists and tables. UpdateCameraInformation works only once
 * IsReadyToCapture is true; it refreshes through PullCameraInformation and turns current values
 * into display strings using the same tables.
 */
namespace StopMotionStudio.Capture
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.UI.Xaml.Controls;
    using StopMotionStudio.Util;
    using global::Windows.Graphics.Imaging;

    using calvirix.stopmotionstudio;
    using calvirix.stopmotionstudio.log;
    using calvirix.stopmotionstudio.project;
    using StopMotionStudio.Project;
    using calvirix.stopmotionstudio.util;
    public class CACameraController
    {
        /// <summary>
        /// Set once in the constructor and dereferenced by the ID, name and type getters and by the
        /// finalizer's log line, so a null source throws NullReferenceException there.
        /// </summary>
        protected CACaptureSource mCaptureSource;

        /// <summary>
        /// Holds the project passed to PrepareForProject and stays null until that call.
        /// </summary>
        protected CAProject mProject;

        /// <summary>
        /// The supported-mode lists start empty, and the GetSupported getters return these same
        /// instances. GetCameraModeValues reads them, so with nothing added no camera mode is
        /// offered.
        /// </summary>
        protected List<CAWhiteBalanceMode> mWhiteBalanceModes = new List<CAWhiteBalanceMode>();

        protected List<CAFocusMode> mFocusModes = new List<CAFocusMode>();

        protected List<CAExposureMode> mExposureModes = new List<CAExposureMode>();

        protected bool mIsAutoWhiteBalanceLockSupported;

        protected bool mIsAutoFocusLockSupported;

        protected bool mIsAutoExposureLockSupported;

        /// <summary>
        /// Read by IsReadyToCapture, which gates UpdateCameraInformation; it is false until
        /// something in the class hierarchy sets it.
        /// </summary>
        protected bool mIsReadyToCapture;

        /// <summary>
        /// Returned by the current-mode getters and compared in UpdateCameraInformation to build
        /// the AE, AF and AWB labels.
        /// </summary>
        protected CAWhiteBalanceMode mCurrentWhiteBalanceMode;

        protected CAFocusMode mCurrentFocusMode;

        protected CAExposureMode mCurrentExposureMode;

        public int imagesTakenThisSession;

        /// <summary>
        /// UpdateCameraInformation turns this into the quality label and leaves quality empty while
        /// it is null.
        /// </summary>
        public CASize sizeLastCapturedImage;

        public bool requestedRAWImageToCapture = false;

        /// <summary>
        /// Starts as the 1080p movie size assigned in the constructor.
        /// </summary>
        public CASize RequestedImageSizeToCapture;

        protected CACameraControllerListener mCameraControllerListener;

        public CACameraController(CACaptureSource captureSource)
        {
            RequestedImageSizeToCapture = CAConstants.MOVIE_SIZE_1080p();
            mCaptureSource = captureSource;
        }

        /// <summary>
        /// The finalizer only logs the source name; it runs on the finalizer thread at a time
        /// chosen by the garbage collector.
        /// </summary>
        ~CACameraController()
        {
            DLog.Debug("Dealloc - " + mCaptureSource.GetName());
        }

        public virtual void PrepareForProject(CAProject project)
        {
            mProject = project;
        }

        public virtual string GetCaptureSourceID()
        {
            return mCaptureSource.GetID();
        }

        public virtual string GetCaptureSourceName()
        {
            return mCaptureSource.GetName();
        }

        public virtual CaptureSourceType GetCaptureSourceType()
        {
            return mCaptureSource.GetSourceType();
        }

        public void SetCACameraControllerListener(CACameraControllerListener listener)
        {
            mCameraControllerListener = listener;
        }

        /// <summary>
        /// The lifecycle hooks (init with a host Grid, stop, pause, resume, capture) have empty
        /// bodies here, so calling them on a plain CACameraController does nothing.
        /// </summary>
        public virtual void InitCaptureDeviceAsync( Grid view)
        {

        }

        public virtual void StopCaptureDeviceAsync()
        {

        }

        public virtual void PauseCaptureDevice()
        {

        }

        public virtual void ResumeCaptureDevice()
        {

        }

        public virtual bool IsReadyToCapture()
        {
            return mIsReadyToCapture;
        }

        public virtual void CaptureImage()
        {

        }
    //Device related.

        public virtual int GetNumberOfCameras()
        {
            // The device-enumeration defaults describe zero cameras, device index 0 and a null
            // device name.
            return 0;
        }

        public virtual void SetCurrentDevice(int device)
        {

        }

        public virtual int GetCurrentDevice()
        {
            return 0;
        }

        public virtual string GetDeviceName(int device)
        {
            return null;
        }
    //Whitebalance related.

        public virtual List<CAWhiteBalanceMode> GetSupportedWhiteBalanceModes()
        {
            // Returns the field itself, not a copy, so a caller that changes the list also changes
            // later capability checks in GetCameraModeValues.
            return mWhiteBalanceModes;
        }

        public virtual void SetWhiteBalanceMode(CAWhiteBalanceMode mode)
        {

        }

        public virtual CAWhiteBalanceMode GetCurrentWhiteBalanceMode()
        {
            return mCurrentWhiteBalanceMode;
        }

        public virtual int GetWhiteBalanceValue()
        {
            // The default 0 is not a key of GetWhiteBalanceValues, so UpdateCameraInformation
            // shows an empty white balance unless the mode is automatic.
            return 0;
        }

        public virtual void SetWhiteBalanceValue(int id)
        {

        }

        public virtual Dictionary<int, string> GetWhiteBalanceValues()
        {
            // A new dictionary is built on every call, so callers can modify the result without
            // touching the table. UpdateCameraInformation looks up the label for
            // GetWhiteBalanceValue here.
            return new Dictionary<int, string>
            {
                { 3000, "Incandescent" },
                { 4000, "Sunrise" },
                { 5000, "Fluorescent" },
                { 6000, "Daylight" },
                { 7000, "Overcast" },
                { 8000, "Cloudy" }
            };
        }
    //Exposure related.
        public virtual int GetMinExposureCompensation()
        {
            // The exposure-compensation defaults give a range of 0 to 0 with current value 0, so
            // the exposure slider built from them has a single item named 0.
            return 0;
        }

        public virtual int GetMaxExposureCompensation()
        {
            return 0;
        }

        public virtual float GetCurrentExposureCompensation()
        {
            return 0;
        }

        public virtual void SetExposureCompensation(float exposureCompensation)
        {

        }

        public virtual int GetISOValue()
        {
            return 0;
        }

        public virtual void SetISOValue(int id)
        {

        }

        public virtual Dictionary<int, string> GetISOValues()
        {
            // A fresh table of 26 ISO steps whose labels equal their keys. The default GetISOValue
            // of 0 is not a key, so the ISO label stays empty.
            return new Dictionary<int, string> {
                { 10, "10" },
                { 25, "25" },
                { 50, "50" },
                { 100, "100" },
                { 125, "125" },
                { 160, "160" },
                { 200, "200" },
                { 250, "250" },
                { 320, "320" },
                { 400, "400" },
                { 500, "500" },
                { 640, "640" },
                { 800, "800" },
                { 1000, "1000" },
                { 1250, "1250" },
                { 1600, "1600" },
                { 2000, "2000" },
                { 2500, "2500" },
                { 3200, "3200" },
                { 4000, "4000" },
                { 5000, "5000" },
                { 6400, "6400" },
                { 8000, "8000" },
                { 10000, "10000" },
                { 12800, "12800" },
                { 25600, "25600" }
              };
        }

        public virtual Dictionary<int, string> GetApertureValues()
        {
            // There are no aperture steps by default, so the aperture label in
            // UpdateCameraInformation stays empty until this is overridden.
            return new Dictionary<int, string>();
        }

        public virtual int GetApertureValue()
        {
            return 0;
        }

        public virtual void SetApertureValue(int value)
        {

        }

        public virtual List<CAExposureMode> GetSupportedExposureModes()
        {
            return mExposureModes;
        }

        public virtual void SetExposureMode(CAExposureMode mode)
        {

        }

        public virtual CAExposureMode GetCurrentExposureMode()
        {
            return mCurrentExposureMode;
        }

        public virtual int GetExposureValue()
        {
            return 0;
        }

        public virtual void SetExposureValue(int value)
        {

        }

        public virtual Dictionary<int,string> GetExposureValues()
        {
            // The shutter table is written longest first, then ordered by ascending key, so 120
            // comes first and 30000000 last. The result is a new dictionary filled in that order,
            // and the shutter picker lists its items in it.
            var sortedDict = new Dictionary<int, string> {
              { 30000000, "30''"} ,
              { 25000000, "25''"} ,
              { 20000000, "20''"} ,
              { 15000000, "15''"} ,
              { 13000000, "13''"} ,
              { 10000000, "10''"} ,
              { 8000000, "8''"} ,
              { 6000000, "6''"} ,
              { 5000000, "5''"} ,
              { 4000000, "4''"} ,
              { 3200000, "3''2"} ,
              { 3000000, "3''"} ,
              { 2500000, "2''5"} ,
              { 2000000, "2''"} ,
              { 1600000, "1''6"} ,
              { 1500000, "1''5"} ,
              { 1300000, "1''3"} ,
              { 1000000, "1''"} ,
              { 800000, "0''8" },
              { 700000, "0''7" },
              { 600000, "0''6" },
              { 500000, "0''5" },
              { 400000, "0''4" },
              { 300000, "0''3" },
              { 250000, "¹/4" },
              { 200000, "¹/5" },
              { 166000, "¹/6" },
              { 125000, "¹/8" },
              { 100000, "¹/10" },
              { 75000, "¹/13" },
              { 65000, "¹/15" },
              { 50000, "¹/20" },
              { 40000, "¹/25" },
              { 33000, "¹/30" },
              { 25000, "¹/40" },
              { 22000, "¹/45" },
              { 20000, "¹/50" },
              { 17000, "¹/60" },
              { 12000, "¹/80" },
              { 11000, "¹/90" },
              { 10000, "¹/100" },
              { 8000, "¹/125" },
              { 6250, "¹/160" },
              { 5500, "¹/180" },
              { 5000, "¹/200" },
              { 4000, "¹/250" },
              { 3120, "¹/320" },
              { 2850, "¹/350" },
              { 2500, "¹/400" },
              { 2000, "¹/500" },
              { 1500, "¹/640" },
              { 1330, "¹/750" },
              { 1250, "¹/800" },
              { 1000, "¹/1000" } ,
              { 800, "¹/1250" } ,
              { 660, "¹/1500" } ,
              { 620, "¹/1600" } ,
              { 500, "¹/2000" } ,
              { 400, "¹/2500" } ,
              { 330, "¹/3000" } ,
              { 310, "¹/3200" } ,
              { 250, "¹/4000" } ,
              { 200, "¹/5000" } ,
              { 160, "¹/6000" } ,
              { 150, "¹/6400" } ,
              { 120, "¹/8000" }
            }.OrderBy(x => x.Key);

            return sortedDict.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Changes the focus point of the capture device to the point provided with focus mode locked. 
        /// </summary>
        /// <param name="point">Screen point.</param>
        public virtual bool FocusAtPoint(CAPoint point)
        {
            // Returning false reports that no point focus took place.
            return false;
        }
        public virtual void SetFocusMode(CAFocusMode mode)
        {

        }

        public virtual List<CAFocusMode> GetSupportedFocusModes()
        {
            return mFocusModes;
        }

        public virtual CAFocusMode GetCurrentFocusMode()
        {
            return mCurrentFocusMode;
        }
    //LensPosition
        public virtual float GetMinLensPosition()
        {
            return 0;
        }

        public virtual float GetMaxLensPosition()
        {
            return 0;
        }

        public virtual float GetCurrentLensPosition()
        {
            return 0;
        }

        public virtual void SetLensPosition(float value)
        {

        }
    //ZoomFactor
        public virtual float GetMinZoomFactor()
        {
            // The zoom defaults describe a fixed 1x zoom with no usable range.
            return 1;
        }

        public virtual float GetMaxZoomFactor()
        {
            return 1;
        }

        public virtual float GetCurrentZoomFactor()
        {
            return 1;
        }

        public virtual void SetZoomFactor(float value)
        {

        }
    //VirtualCamera Zoom over Wideangle
        public virtual List<double> GetVirtualDeviceSwitchOverVideoZoomFactors()
        {
            // The default switch-over factors are 1, 2 and 4, whatever the device.
            return new List<double> { 1, 2, 4 };
        }

        // The users wanted camera mode.
        public CACameraMode CameraMode
        {
            set
            {
                // The choice is persisted as an int under the key "CameraMode" through the static
                // CADataManager, not in this instance.
                CADataManager.SetObject((int)value, "CameraMode");
            }

            get
            {
                // Reads the stored value (0 when absent) and keeps it only if this controller
                // currently offers that mode. Otherwise it returns the first offered mode, or
                // Manual when none is offered. Example: a stored Manual on a device offering only
                // Auto yields Auto.
                CACameraMode mode = (CACameraMode)CADataManager.IntValueForKey("CameraMode", 0);
                if (GetCameraModeValues().Contains(mode))
                {
                    return mode;
                }
                return GetCameraModeValues().FirstOrDefault(CACameraMode.Manual);
            }
        }

        public virtual List<CACameraMode> GetCameraModeValues()
        {
            // The list order is Auto then Manual, and the list may be empty when all
            // supported-mode lists are empty.
            var retList = new List<CACameraMode>();

            // Auto is available when any automatic mode is supported.
            if (GetSupportedWhiteBalanceModes().Contains(CAWhiteBalanceMode.AutoWhiteBalance)
                ||
                GetSupportedFocusModes().Contains(CAFocusMode.AutoFocus)
                ||
                GetSupportedExposureModes().Contains(CAExposureMode.AutoExposure)
            )
            {
                retList.Add(CACameraMode.Auto);
            };


            if (GetSupportedWhiteBalanceModes().Contains(CAWhiteBalanceMode.Locked)
                ||
                GetSupportedFocusModes().Contains(CAFocusMode.Locked)
                ||
                GetSupportedExposureModes().Contains(CAExposureMode.Custom)
            )
            {
                // Manual also needs more than one ISO value and more than one shutter value. The
                // default tables have 26 and 66 entries, so this holds unless they are overridden
                // with fewer.
                if (
                    (GetISOValues().Count() > 1 && GetExposureValues().Count() > 1)
                )
                {
                    retList.Add(CACameraMode.Manual);
                }
            }

            return retList;
        }

        /// <summary>
        /// Called by UpdateCameraInformation before any value is read, so an override can refresh
        /// the current values first; the body here is empty.
        /// </summary>
        protected virtual void PullCameraInformation()
        {

        }

        public Dictionary<string, object> UpdateCameraInformation()
        {
            // Returns null rather than an empty dictionary while not ready, so callers must check
            // for null.
            if (!IsReadyToCapture())
            {
                return null;
            }

            PullCameraInformation();

            string mode = "";
            // "AE" is set for auto exposure and " AF" is appended for auto focus. The result is
            // "AE AF", "AE", " AF" with a leading space, or empty.
            if (GetCurrentExposureMode() == CAExposureMode.AutoExposure || GetCurrentExposureMode() == CAExposureMode.ContinuousAutoExposure)
            {
                mode = "AE";
            }
            if (GetCurrentFocusMode() == CAFocusMode.AutoFocus || GetCurrentFocusMode() == CAFocusMode.ContinuousAutoFocus)
            {
                mode += " AF";
            }

            //ExposureCompensation
            string exposureCompensation = "";
            // The value is always signed with one decimal: 0 gives "+0.0", 1 gives "+1.0" and -1.5
            // gives "-1.5", the minus coming from the number format. Formatting follows the
            // current culture, so the decimal separator may differ.
            exposureCompensation = $"{(GetCurrentExposureCompensation() >= 0 ? "+" : "")}{GetCurrentExposureCompensation():F1}";

            string shutterSpeed = "";
            // Each label is looked up only when the current value is a key of its table; otherwise
            // it stays empty instead of throwing KeyNotFoundException.
            if (GetExposureValues().ContainsKey(GetExposureValue()))
            {
                shutterSpeed = GetExposureValues()[GetExposureValue()];
            }

            string aperture = "";
            if (GetApertureValues().ContainsKey(GetApertureValue()))
            {
                aperture = GetApertureValues()[GetApertureValue()];
            }

            string iso = "";
            if (GetISOValues().ContainsKey(GetISOValue()))
            {
                iso = "ISO " + GetISOValues()[GetISOValue()];
            }

            string wb = "";
            if (GetWhiteBalanceValues().ContainsKey(GetWhiteBalanceValue()))
            {
                wb = GetWhiteBalanceValues()[GetWhiteBalanceValue()];
            }

            // Automatic white balance replaces any looked-up name with "AWB".
            if (GetCurrentWhiteBalanceMode() == CAWhiteBalanceMode.AutoWhiteBalance || GetCurrentWhiteBalanceMode() == CAWhiteBalanceMode.ContinuousAutoWhiteBalance)
            {
                wb = "AWB";
            }

            string quality = "";
            if (sizeLastCapturedImage != null)
            {
                // Width and height are truncated to int before labelling.
                quality = GetResolutionLabel((int)sizeLastCapturedImage.Width, (int)sizeLastCapturedImage.Height);
            }

            // Every value is a string, and these seven keys are what callers read.
            var info = new Dictionary<string, object>
            {
                ["iso"] = iso,
                ["wb"] = wb,
                ["mode"] = mode,
                ["shutter"] = shutterSpeed,
                ["aperture"] = aperture,
                ["quality"] = quality,
                ["exposureCompensation"] = exposureCompensation
            };
            return info;
        }

        /// <summary>
        /// Returns a human-readable resolution name (friendly name) given the width and height in pixels.
        /// </summary>
        public static string GetResolutionLabel(int width, int height)
        {
            // Comparing short and long sides makes the label independent of orientation, and the
            // first tier whose two minimums are both met wins. For example, 1080×1920 gives "Full
            // HD", 4032×3024 gives "4K UHD", 800×600 gives "SD" and 300×200 gives "Low Res
            // (300×200)".
            var shortSide = Math.Min(width, height);
            var longSide = Math.Max(width, height);

            if (longSide >= 7680 && shortSide >= 4320) return "8K";
            if (longSide >= 5120 && shortSide >= 2880) return "5K";
            if (longSide >= 3840 && shortSide >= 2160) return "4K UHD";
            if (longSide >= 2560 && shortSide >= 1440) return "2K QHD";
            if (longSide >= 1920 && shortSide >= 1080) return "Full HD";
            if (longSide >= 1280 && shortSide >= 720) return "HD";
            if (longSide >= 960 && shortSide >= 540) return "qHD";
            if (longSide >= 720 && shortSide >= 480) return "SD";
            if (longSide >= 640 && shortSide >= 480) return "VGA";
            if (longSide >= 352 && shortSide >= 288) return "CIF";
            if (longSide >= 320 && shortSide >= 240) return "QVGA";

            return $"Low Res ({width}×{height})";
        }

        //16x9       
        //	    480    	    720x480	 	                                853x480
        //	    576	        720×576	 	                                1024x576
        //	    720	        1280x720	1280x1080		                1280x800		1502x844
        //	    1080	    1920x1080	1920x832	2048x858 1920x1080      2350x1080       2096x1178
        //	    1440	    2560x1080	2731x1097
        //	    2160	    3840×2160	3840x1600	4096x1716
        //	    2880        5120×2880
        //	    4320        7680×4320
        //4x3
        //      240         320x240	 
        //      288         352x288
        //      480         640×480
        //      960         1280x960
        //	    960	        1280x960
        //      2880        3840x2880
        //4x5
        //       960         1200x960
        //

        protected int FindClosestMatch(int value, List<int> items)
        {
            if (items == null || items.Count == 0)
            {
                // A null or empty list yields int.MaxValue as the no-match result.
                return int.MaxValue;
            }

            // Starts from the first item and replaces it only on a strictly smaller distance, so
            // ties keep the earlier item: value 150 in {100, 200} gives 100. Distances are
            // computed in float.
            int closest = items[0];
            foreach (int item in items)
            {
                float result = 0;
                float item1 = item;
                result = closest;
                if (Math.Abs(item1 - value) < Math.Abs(result - value))
                {
                    closest = item;
                }
            }
            return closest;
        }

#pragma warning restore  // 108, 114
        /// <summary>
        /// Callbacks to the controller's owner report that the device initialised at a position,
        /// that an image was taken (with metadata and an error slot), or that initialisation
        /// failed.
        /// </summary>
        public interface CACameraControllerListener
        {
            void DidInitCaptureDeviceWithPositon(int position);
            void DidTakeImage(SoftwareBitmap image, Dictionary<string, object> metadata, Exception error);
            void DidFailInitWithError(Exception e);
        };

        public virtual void UndoUpdateNotification()
        {
            // Has no effect on this class.
            return;
        }
    }
}
