/*
 * Drives a local USB camera's exposure, focus, zoom and white balance through a DirectShow
 * property controller when one can be found for the device, and otherwise falls back to the base
 * class or to software image filters. StartStreamingAsync looks up the device, creates the
 * controller and keeps a snapshot of the four properties. The getters read those snapshots, while
 * the setters convert the UI scales into device units and pass them to SetCameraPropValue. Each
 * feature first defers to the base class when that class's support flag for it is set. White
 * balance uses integer codes: 1 is auto, 0 is locked, and 3000–8000 are presets.
 * StopCaptureDeviceAsync disposes the controller and clears the snapshots.
 */
using Stop_Motion_Studio.Capture.Legacy_Camera;
using Stop_Motion_Studio.Capture.Local_Camera;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace StopMotionStudio.Capture.LocalCamera
{
    class CACaptureLocalUSBCamera : CALocalCamera
    {
        /// <summary>
        /// Null when no DirectShow device matched, or after StopCaptureDeviceAsync. Every hardware
        /// path checks it or the property snapshots before use.
        /// </summary>
        CADirectShowPropertyController? mPropertyController = null;

        /// <summary>
        /// Snapshots of the device properties. In this class they are reassigned only in
        /// StartStreamingAsync and PullCameraInformation, so after a set they can lag the device
        /// until those run again.
        /// </summary>
        CALegacyCameraProperty? mExposureProperty = null;
        CALegacyCameraProperty? mFocusProperty = null;
        CALegacyCameraProperty? mZoomProperty = null;
        CALegacyCameraProperty? mWhiteBalanceProperty = null;
        /// <summary>
        /// Software white-balance state used only when no hardware white-balance property exists.
        /// Code 0 in SetWhiteBalanceValue sets it to true, and any other code sets it to false.
        /// </summary>
        bool mIsAutoWhitebalance = true;

        /// <summary>
        /// Maps white-balance codes to software filter gains. Keys 0 and 1 are the mode codes with
        /// a gain of 0, and the remaining keys are the preset temperatures returned by
        /// GetWhiteBalanceValues.
        /// </summary>
        Dictionary<int, float> wbvalues = new Dictionary<int, float>
        {
            { 0, 0 },
            { 1, 0 },
            { 3000, -0.7f },    // Incandescent
            { 4000, -0.5f },	// Sunrise 
            { 5000, -0.25f },	// Fluorescent
            { 6000, 0 },	    // Daylight
            { 7000, 0.5f },	    // Overcast
            { 8000, 0.75f }     // Cloudy
        };
        public CACaptureLocalUSBCamera(CACaptureSource captureSource) : base(captureSource)
        {

        }

        public async override Task StartStreamingAsync()
        {
            await base.StartStreamingAsync();

            string source_id = this.GetCaptureSourceID();
            string source_name = this.GetCaptureSourceName();
            // The WinRT id and name are matched to a DirectShow device index. A negative result
            // means no match, so the controller stays null and every feature uses its fallback.
            int camIndex = DirectShowHelper.FindIndexForWinRTDevice(source_id, source_name);

            if (camIndex >= 0)
            {
                // The snapshots are taken right after creation so that the getters have ranges and
                // flags before the first call to PullCameraInformation.
                mPropertyController = CADirectShowPropertyController.Create(camIndex);
                mExposureProperty = mPropertyController.GetExposure();
                mZoomProperty = mPropertyController.GetZoom();
                mFocusProperty = mPropertyController.GetFocus();
                mWhiteBalanceProperty = mPropertyController.GetWhiteBalance();
            }
            OnCameraInitializedAsync();
        }

        public async override void StopCaptureDeviceAsync()
        {
            // The controller is disposed and all four snapshots are cleared, so every getter and
            // setter afterwards takes its non-hardware branch.
            base.StopCaptureDeviceAsync();
            mPropertyController?.Dispose();
            mPropertyController = null;

            mExposureProperty = null;
            mFocusProperty = null;
            mZoomProperty = null;
            mWhiteBalanceProperty = null;
        }

        public async Task OnCameraInitializedAsync()
        {

            // Waits one second before checking IsReadyToCapture, then focuses at the point (0.5,
            // 0.5) only if capture is ready.
            await Task.Delay(1000);
            if (this.IsReadyToCapture())
            {
                this.FocusAtPoint(new CAPoint(0.5, 0.5));
            }
        }
        protected override void PullCameraInformation()
        {
            // When the controller exists, the four snapshots are refreshed from it and the base
            // implementation is skipped entirely. Otherwise the base gathers the information
            // instead.
            if (mPropertyController != null)
            {
                mExposureProperty = mPropertyController.GetExposure();
                mZoomProperty = mPropertyController.GetZoom();
                mFocusProperty = mPropertyController.GetFocus();
                mWhiteBalanceProperty = mPropertyController.GetWhiteBalance();
                return;
            }
            base.PullCameraInformation();
        }
        /// <summary>
        /// Linear rescale from one range to another. For example, value -7 in [-13, -1] mapped to
        /// [0, 15] gives 0 + (6 * 15) / 12 = 7.5. An empty old range returns newMin.
        /// </summary>
        public double MapRange(double value, double oldMin, double oldMax, double newMin, double newMax)
        {
            if (oldMax - oldMin == 0) return newMin; // prevent division by zero
            return newMin + ((value - oldMin) * (newMax - newMin)) / (oldMax - oldMin);
        }
        /// <summary>
        /// Sets a specific camera property (like Exposure) to a value and control flag (Auto or Manual).
        /// </summary>
        /// <param name="property">The property identifier (Exposure, Focus, WhiteBalance, etc.).</param>
        /// <param name="flags">Auto (for auto mode) or Manual (for manual mode).</param>
        /// <param name="value">The target value.</param>
        private void SetCameraPropValue(CALegacyCameraPropertyType property, CALegacyCameraControlFlags flags, int value)
        {
            // Each call rereads the live property from the controller instead of using the
            // snapshots, so min, max, step and the current state reflect the device at this
            // moment.
            if (mPropertyController == null) return;

            CALegacyCameraProperty? currentData = null;

            switch (property)
            {
                case CALegacyCameraPropertyType.Exposure:
                    currentData = mPropertyController.GetExposure();
                    break;
                case CALegacyCameraPropertyType.Focus:
                    currentData = mPropertyController.GetFocus();
                    break;
                case CALegacyCameraPropertyType.Zoom:
                    currentData = mPropertyController.GetZoom();
                    break;
                case CALegacyCameraPropertyType.WhiteBalance:
                    currentData = mPropertyController.GetWhiteBalance();
                    break;
                default:
                    DLog.Debug("Unknown property.");
                    return;
            }

            // A property that is missing or reported unavailable is silently ignored, and nothing
            // is written.
            if (currentData == null || !currentData.Available) return;

            // --- DYNAMIC CORRECTION LOGIC ---

            // Get Current Values
            int currentVal = currentData.CurrentValue; // Actual sensor state
            int min = currentData.Min;
            int max = currentData.Max;
            int step = currentData.Step;

            int targetValue = value;
            // CORRECTION 1: Snap to Step (The USB Camera Fix)
            if (step > 0)
            {
                // Rounds the offset from min to a whole number of steps. For example, min 2800,
                // step 10 and value 4004 give 120.4, which rounds to 120, for a result of 4000.
                // Math.Round rounds halves to even, so 120.5 also gives 120.
                targetValue = min + (int)Math.Round((targetValue - min) / (double)step) * step;
            }

            // CORRECTION 2: Clamp to strict Min/Max bounds
            targetValue = Math.Min(targetValue, max);
            // Clamping runs after snapping, so a value snapped above max or below min still ends
            // up inside the range.
            targetValue = Math.Max(targetValue, min);

            // Check if we actually need to change anything (Value OR Mode mismatch)
            if (currentVal == targetValue && flags == currentData.CurrentFlags)
            {
                // Skips the write only when both the snapped value and the auto/manual mode
                // already match the device. A mode change alone still writes.
                return;
            }
            DLog.Debug($"Set Value: {property} -> {targetValue} max:{max} min:{min}");
            // Determine Flags based on input
            bool isAuto = flags == CALegacyCameraControlFlags.Auto;
            // Call the Controller
            switch (property)
            {
                case CALegacyCameraPropertyType.Exposure:
                    mPropertyController.SetExposure(targetValue, isAuto);
                    break;
                case CALegacyCameraPropertyType.Focus:
                    mPropertyController.SetFocus(targetValue, isAuto);
                    break;
                case CALegacyCameraPropertyType.Zoom:
                    mPropertyController.SetZoom(targetValue, isAuto);
                    break;
                case CALegacyCameraPropertyType.WhiteBalance:
                    mPropertyController.SetWhiteBalance(targetValue, isAuto);
                    break;
                default:
                    DLog.Debug("Unknown property.");
                    break;
            }
        }
        /// <summary>
        /// The compensation scale is 0..15 when a hardware exposure property exists, and -10..10
        /// when the software filter is used instead.
        /// </summary>
        public override int GetMinExposureCompensation()
        {
            if (ecsupported)
            {
                return base.GetMinExposureCompensation();
            }

            // Use the safely captured property
            if (mExposureProperty != null && mExposureProperty.Available)
            {
                return 0;
            }

            // Fallback default if not initialized
            return -10;
        }

        public override int GetMaxExposureCompensation()
        {
            if (ecsupported)
            {
                return base.GetMaxExposureCompensation();
            }

            if (mExposureProperty != null && mExposureProperty.Available)
            {
                return 15;
            }

            return 10;
        }
        public override float GetCurrentExposureCompensation()
        {
            if (ecsupported)
            {
                return base.GetCurrentExposureCompensation();
            }

            if (mExposureProperty != null && mExposureProperty.Available)
            {
                int val = mExposureProperty.CurrentValue;
                // Converts device exposure units to the 0..15 scale. With Min -13 and Max -1, a
                // value of -7 reports 7.5.
                return (float)this.MapRange(val, mExposureProperty.Min, mExposureProperty.Max, 0, 15);
            }
            // The software filter value is scaled by 10 here, and SetExposureCompensation divides
            // by 10, so the two calls round-trip.
            return this.GetExposureFilterExposure() * 10;
        }

        public override void SetExposureCompensation(float value)
        {
            if (ecsupported)
            {
                base.SetExposureCompensation(value);
                return;
            }
            if (mExposureProperty != null && mExposureProperty.Available)
            {
                // The inverse of the mapping in GetCurrentExposureCompensation. With Min -13 and
                // Max -1, a value of 7.5 gives -13 + 7.5 * 12 / 15 = -7, rounded to the nearest
                // integer.
                int targetVal = (int)Math.Round(mExposureProperty.Min + (value - 0) * (mExposureProperty.Max - mExposureProperty.Min) / (15.0 - 0));
                mPropertyController!.SetExposure(targetVal, false);
                SetCameraPropValue(CALegacyCameraPropertyType.Exposure, CALegacyCameraControlFlags.Manual, targetVal);
            }
            else
            {
                this.SetExposureFilterExposure((value * .1f));
            }
        }

        public override List<CAExposureMode> GetSupportedExposureModes()
        {
            if (mExposureProperty != null && mExposureProperty.Available)
            {
                List<CAExposureMode> modes = new List<CAExposureMode>();
                // The list offers Locked and AutoExposure. GetCurrentExposureMode reports
                // ContinuousAutoExposure for hardware auto, and SetExposureMode accepts both auto
                // values.
                if (mExposureProperty.CanManual) modes.Add(CAExposureMode.Locked);
                if (mExposureProperty.CanAuto) modes.Add(CAExposureMode.AutoExposure);
                return modes;
            }
            return base.GetSupportedExposureModes();
        }

        public override CAExposureMode GetCurrentExposureMode()
        {
            if (mExposureProperty != null && mExposureProperty.Available)
            {
                return mExposureProperty.IsAuto ? CAExposureMode.ContinuousAutoExposure : CAExposureMode.Locked;
            }
            return mCurrentExposureMode;
        }

        public override void SetExposureMode(CAExposureMode mode)
        {
            if (mExposureProperty == null || !mExposureProperty.Available)
            {
                base.SetExposureMode(mode);
                return;
            }

            switch (mode)
            {
                case CAExposureMode.AutoExposure:
                case CAExposureMode.ContinuousAutoExposure:
                    // Switching to auto writes the device default as the value, together with the
                    // Auto flag.
                    if (mExposureProperty.CanAuto) SetCameraPropValue(CALegacyCameraPropertyType.Exposure, CALegacyCameraControlFlags.Auto, mExposureProperty.Default);
                    break;
                case CAExposureMode.Locked:
                    // We use the current sensor value as the starting point for manual lock
                    if (mExposureProperty.CanManual) SetCameraPropValue(CALegacyCameraPropertyType.Exposure, CALegacyCameraControlFlags.Manual, mExposureProperty.CurrentValue);
                    break;
            }
        }
        // --- White Balance ---

        // White Balance
        public override int GetWhiteBalanceValue()
        {
            if (wbsupported)
            {
                return base.GetWhiteBalanceValue();
            }

            if (mWhiteBalanceProperty != null && mWhiteBalanceProperty.Available)
            {
                int targetVal = mWhiteBalanceProperty.CurrentValue;

                // A device in auto mode reports code 1, whatever temperature it currently holds.
                if (mWhiteBalanceProperty.IsAuto) return 1;

                int closestKey = 3000;

                // Picks the key nearest the device value among the keys from
                // GetWhiteBalanceValues, which on this path can include codes 0 and 1. For
                // example, 4600 ends at 5000 (distance 400 versus 600 for 4000). Strict < means
                // ties keep the key met first, and the start value 3000 wins if no key is closer.
                foreach (int key in GetWhiteBalanceValues().Keys)
                {
                    if (Math.Abs(targetVal - key) < Math.Abs(closestKey - targetVal))
                    {
                        closestKey = key;
                    }
                }
                return closestKey;
            }
            else
            {
                if (mIsAutoWhitebalance)
                {
                    return 0;
                }
                else
                {
                    float factor = GetWhitebalanceFilterGains();
                    // Looks for a preset whose gain exactly equals the current filter gain,
                    // skipping the mode codes. Gain 0 therefore maps to 6000. If nothing matches,
                    // FirstOrDefault yields key 0, and the search below leaves 3000.
                    var targetTemp = wbvalues.Where(x => x.Key > 1).FirstOrDefault(x => x.Value == factor).Key;

                    int closestKey = 3000;

                    foreach (int key in GetWhiteBalanceValues().Keys)
                    {
                        if (Math.Abs(targetTemp - key) < Math.Abs(closestKey - targetTemp))
                        {
                            closestKey = key;
                        }
                    }
                    return closestKey;
                }

            }
        }

        public override void SetWhiteBalanceValue(int value)
        {
            if (wbsupported)
            {
                base.SetWhiteBalanceValue(value);
                return;
            }
            if (mWhiteBalanceProperty != null && mWhiteBalanceProperty.Available)
            {
                int currentVal = mWhiteBalanceProperty.CurrentValue;
                int min = mWhiteBalanceProperty.Min;
                int max = mWhiteBalanceProperty.Max;
                int def = mWhiteBalanceProperty.Default;
                int step = mWhiteBalanceProperty.Step;

                // On the hardware path, code 1 requests auto and code 0 requests manual at the
                // current value. Any other code is sent as a manual temperature, which
                // SetCameraPropValue snaps and clamps. If the device cannot enter the requested
                // mode, codes 0 and 1 also fall through to that last branch.
                if (value == 1 && mWhiteBalanceProperty.CanAuto)
                {
                    SetCameraPropValue(CALegacyCameraPropertyType.WhiteBalance, CALegacyCameraControlFlags.Auto, currentVal);
                }
                else if (value == 0 && mWhiteBalanceProperty.CanManual)
                {
                    // turn off Auto WB and set to CurrentValue
                    SetCameraPropValue(CALegacyCameraPropertyType.WhiteBalance, CALegacyCameraControlFlags.Manual, currentVal);
                }
                else
                {
                    SetCameraPropValue(CALegacyCameraPropertyType.WhiteBalance, CALegacyCameraControlFlags.Manual, value);
                }
            }
            else
            {
                // Indexing the dictionary throws KeyNotFoundException for any code that is not one
                // of its keys.
                mIsAutoWhitebalance = (value == 0);
                SetWhitebalanceFilterGains(wbvalues[value]);
            }
        }

        public override Dictionary<int, string> GetWhiteBalanceValues()
        {

            if (wbsupported)
            {
                return base.GetWhiteBalanceValues();
            }

            // These are the presets used when no hardware property exists. The hardware path
            // filters them by the device's range.
            Dictionary<int, string> providedOptions = new Dictionary<int, string>
            {
                {3000, "Incandescent" },
                {4000, "Sunrise" },
                {5000, "Fluorescent" },
                {6000, "Daylight" },
                {7000, "Overcast" },
                {8000, "Cloudy" }
            };
            if (mWhiteBalanceProperty != null && mWhiteBalanceProperty.Available)
            {
                int min = mWhiteBalanceProperty.Min;
                int max = mWhiteBalanceProperty.Max;

                Dictionary<int, string> availableStaticOptions = providedOptions;

                Dictionary<int, string> availableOptions = new Dictionary<int, string>();
                if (mWhiteBalanceProperty.CanAuto)
                {
                    // Code 1 is listed only if the device supports auto. Code 0 and the presets
                    // are listed only if it supports manual mode, so a device without manual mode
                    // gets at most the single AWB entry.
                    availableOptions.Add(1, "AWB");
                }
                if (mWhiteBalanceProperty.CanManual)
                {
                    availableOptions.Add(0, "Locked");
                    foreach (int cameraKey in availableStaticOptions.Keys)
                    {
                        string v = availableStaticOptions[cameraKey];
                        // Keeps presets inside the device range. For example, a range of
                        // 2800..6500 keeps 3000, 4000, 5000 and 6000.
                        if (cameraKey >= min && cameraKey <= max)
                        {
                            availableOptions.Add(cameraKey, v);
                        }
                    }
                }
                else
                {
                    DLog.Debug("No support for Manual mode.");
                    return availableOptions;
                }



                return availableOptions;
            }
            return providedOptions;

        }

        public override List<CAWhiteBalanceMode> GetSupportedWhiteBalanceModes()
        {
            if (mWhiteBalanceProperty != null && mWhiteBalanceProperty.Available)
            {
                List<CAWhiteBalanceMode> modes = new List<CAWhiteBalanceMode>();
                if (mWhiteBalanceProperty.CanManual) modes.Add(CAWhiteBalanceMode.Locked);
                if (mWhiteBalanceProperty.CanAuto) modes.Add(CAWhiteBalanceMode.AutoWhiteBalance);
                return modes;
            }
            return base.GetSupportedWhiteBalanceModes();
        }

        public override CAWhiteBalanceMode GetCurrentWhiteBalanceMode()
        {
            if (mWhiteBalanceProperty != null && mWhiteBalanceProperty.Available)
            {
                return mWhiteBalanceProperty.IsAuto ? CAWhiteBalanceMode.AutoWhiteBalance : CAWhiteBalanceMode.Locked;
            }
            return mCurrentWhiteBalanceMode;
        }


        public override void SetWhiteBalanceMode(CAWhiteBalanceMode mode)
        {
            // Mode changes reuse the value codes, so they follow the same hardware and software
            // branches as SetWhiteBalanceValue. Any other mode does nothing.
            switch (mode)
            {
                case CAWhiteBalanceMode.AutoWhiteBalance:
                case CAWhiteBalanceMode.ContinuousAutoWhiteBalance:
                    SetWhiteBalanceValue(1);
                    break;
                case CAWhiteBalanceMode.Locked:
                    SetWhiteBalanceValue(0);
                    break;
            }
        }

        public override float GetMinZoomFactor()
        {
            return 1;
        }

        public override float GetMaxZoomFactor()
        {
            if (zoomSupported)
            {
                return base.GetMaxZoomFactor();
            }

            if (mZoomProperty != null && mZoomProperty.Available)
            {
                // An empty or inverted device range reports 1x. Otherwise, the device range is
                // presented as a fixed 1..10 scale.
                if (mZoomProperty.Max <= mZoomProperty.Min) return 1; // 1x means no zoom
                return 10;
            }
            return base.GetMaxZoomFactor();
        }

        public override float GetCurrentZoomFactor()
        {
            if (zoomSupported)
            {
                return base.GetCurrentZoomFactor();
            }

            if (mZoomProperty != null && mZoomProperty.Available)
            {
                int val = mZoomProperty.CurrentValue;
                int max = mZoomProperty.Max;
                int min = mZoomProperty.Min;
                // MapRange returns 1 for an empty range, which matches the 1x maximum reported
                // above.
                return (float)this.MapRange(val, min, max, 1, 10);
            }
            return base.GetCurrentZoomFactor();
        }

        public override void SetZoomFactor(float value)
        {
            if (zoomSupported)
            {
                base.SetZoomFactor(value);
                return;
            }
            if (mZoomProperty == null || !mZoomProperty.Available)
            {
                return;
            }
            int min = mZoomProperty.Min;
            int max = mZoomProperty.Max;
            // Maps the 1..10 factor onto device units, then truncates. For example, a factor of
            // 5.5 with range 100..500 gives 100 + 4.5 * 400 / 9 = 300.
            int val = (int)(min + (value - 1) * (max - min) / (10 - 1));
            int clampedValue = Math.Clamp(val, min, max);

            SetCameraPropValue(CALegacyCameraPropertyType.Zoom, CALegacyCameraControlFlags.Manual, (clampedValue));
        }

        public override float GetMinLensPosition()
        {
            if (fssupported)
            {
                return base.GetMinLensPosition();
            }

            if (mFocusProperty != null && mFocusProperty.Available)
            {
                int min = mFocusProperty.Min;
                // A 1..20 lens scale is reported only when manual focus works and the range is
                // non-empty. Otherwise the base range is used.
                if (!mFocusProperty.CanManual)
                {
                    DLog.Debug("No support for Manual mode.");
                    return base.GetMinLensPosition();
                }
                if (mFocusProperty.CanAuto)
                {
                    DLog.Debug("Support for Auto mode.");
                }
                if (mFocusProperty.Max > mFocusProperty.Min)
                {
                    return 1;
                }
            }
            return base.GetMinLensPosition();
        }

        public override float GetMaxLensPosition()
        {
            if (fssupported)
            {
                return base.GetMaxLensPosition();
            }

            if (mFocusProperty != null && mFocusProperty.Available)
            {
                int max = mFocusProperty.Max;
                if (!mFocusProperty.CanManual)
                {
                    DLog.Debug("No support for Manual mode.");
                    return base.GetMaxLensPosition();
                }
                if (mFocusProperty.CanAuto)
                {
                    DLog.Debug("Support for Auto mode.");
                }
                if (mFocusProperty.Max > mFocusProperty.Min)
                {
                    return 20;
                }
            }
            return base.GetMaxLensPosition();
        }

        public override float GetCurrentLensPosition()
        {
            if (fssupported)
            {
                return base.GetCurrentLensPosition();
            }

            if (mFocusProperty != null && mFocusProperty.Available)
            {
                double val = mFocusProperty.CurrentValue;
                // The device focus range is reported on the same 1..20 scale returned by
                // GetMinLensPosition and GetMaxLensPosition.
                return (float)this.MapRange(val, mFocusProperty.Min, mFocusProperty.Max, 1, 20);
            }
            return base.GetCurrentLensPosition();
        }

        public override void SetLensPosition(float value)
        {
            if (fssupported)
            {
                base.SetLensPosition(value);
                return;
            }
            
            if (mFocusProperty == null || !mFocusProperty.Available)
            {
                return;
            }
            // The inverse of the 1..20 mapping, truncated to an integer. For example, 10.5 with
            // range 0..250 gives 9.5 * 250 / 19 = 125.
            double normalized = mFocusProperty.Min + (value - 1) * (mFocusProperty.Max - mFocusProperty.Min) / 19f;
            SetCameraPropValue(CALegacyCameraPropertyType.Focus, CALegacyCameraControlFlags.Manual, (int)normalized);
        }

        public override bool FocusAtPoint(CAPoint point)
        {
            // The base implementation is tried first. The hardware path runs only when the base
            // reports no focus.
            bool focused = base.FocusAtPoint(point);
            if (focused)
            {
                return focused;
            }
            if (mFocusProperty != null && mFocusProperty.Available && mFocusProperty.CanAuto)
            {
                focused = true;
                // Focusing at a point here only switches hardware focus to auto at its default
                // value. The point itself is not used on this path.
                SetCameraPropValue(CALegacyCameraPropertyType.Focus, CALegacyCameraControlFlags.Auto, mFocusProperty.Default);
            }
            return true;
        }

        // Focus LIst
        public override List<CAFocusMode> GetSupportedFocusModes()
        {
            if (mFocusProperty != null && mFocusProperty.Available)
            {
                List<CAFocusMode> modes = new List<CAFocusMode>();
                // The list offers Locked and AutoFocus, while GetCurrentFocusMode reports
                // ContinuousAutoFocus for hardware auto.
                if (mFocusProperty.CanManual) modes.Add(CAFocusMode.Locked);
                if (mFocusProperty.CanAuto) modes.Add(CAFocusMode.AutoFocus);
                return modes;
            }
            return base.GetSupportedFocusModes();
        }
        // Focus Current
        public override CAFocusMode GetCurrentFocusMode()
        {
            if (mFocusProperty != null && mFocusProperty.Available)
            {
                // Hardware auto focus reports as ContinuousAutoFocus, which SetFocusMode accepts
                // along with AutoFocus.
                return mFocusProperty.IsAuto ? CAFocusMode.ContinuousAutoFocus : CAFocusMode.Locked;
            }
            return mCurrentFocusMode;
        }

        public override void SetFocusMode(CAFocusMode mode)
        {
            if (mFocusProperty == null || !mFocusProperty.Available)
            {
                base.SetFocusMode(mode);
                return;
            }

            switch (mode)
            {
                case CAFocusMode.ContinuousAutoFocus:
                // AutoFocus and ContinuousAutoFocus both turn on hardware auto.
                case CAFocusMode.AutoFocus:
                    if (mFocusProperty.CanAuto) SetCameraPropValue(CALegacyCameraPropertyType.Focus, CALegacyCameraControlFlags.Auto, mFocusProperty.Default);
                    break;
                case CAFocusMode.Locked:
                    // Locked keeps the cached current focus value and only switches the device to
                    // manual mode.
                    if (mFocusProperty.CanManual) SetCameraPropValue(CALegacyCameraPropertyType.Focus, CALegacyCameraControlFlags.Manual, mFocusProperty.CurrentValue);
                    break;
            }
        }

    }
}
