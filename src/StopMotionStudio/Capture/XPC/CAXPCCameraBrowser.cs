/*
 * Watches devices of every class and, when one whose ID contains VID_04A9 is added, updated or
 * removed, rescans all devices and tells the listener whether a camera source is present or gone.
 * The source always carries the same fixed ID, so repeated events re-announce one source rather
 * than adding more, and removal is reported by that ID.
 */
using calvirix.stopmotionstudio.log;
using StopMotionStudio.Capture.EDS_Camera;
using System;
using System.Linq;
using Windows.Devices.Enumeration;

namespace StopMotionStudio.Capture.XPC
{
    class CAXPCCameraBrowser : CACaptureBrowser
    {
        private DeviceWatcher mDeviceWatcher;

        public override void StartBrowser()
        {
            this.mDeviceWatcher = DeviceInformation.CreateWatcher(DeviceClass.All);
            this.mDeviceWatcher.Added += this.MDeviceWatcher_Added;
            this.mDeviceWatcher.Removed += this.MDeviceWatcher_Removed;
            this.mDeviceWatcher.Updated += this.MDeviceWatcher_Updated;
            this.mDeviceWatcher.Start();
        }

        private void MDeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            // Only enabled matching devices trigger a rescan on add, while updates and removals
            // rescan whatever the enabled state.
            if (args.Id.Contains("VID_04A9") && args.IsEnabled)
            {
                UpdateDevices();
            }
        }

        /// <summary>
        /// The first enabled match supplies the name; with two matching cameras only the first
        /// one's name is used and a single source is announced. If no enabled match remains,
        /// removal is reported, even after an update event.
        /// </summary>
        private async void UpdateDevices()
        {
            DeviceInformationCollection devices = await DeviceInformation.FindAllAsync(DeviceClass.All);
            bool connected = false;

            string deviceID = "CanonEOS";
            string deviceName = "Unknown";
            foreach (DeviceInformation info in devices)
            {
                if (info.Id.Contains("VID_04A9") && info.IsEnabled)
                {
                    DLog.Debug(info.Name + " " + info.Id);
                    deviceName = info.Name;
                    connected = true;
                    break;
                }
            }

            if (connected == true)
            {
                CACaptureSource capSource = new CAXPCCameraCaptureSource(deviceID, deviceName);
                this.mCaptureBrowserListener.DidDiscoverNewCaptureDevice(capSource);
            }
            else
            {
                this.mCaptureBrowserListener.DidRemoveCaptureDevice(deviceID);
            }
        }

        private void MDeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            if (args.Id.Contains("VID_04A9"))
            {
                UpdateDevices();
            }
        }

        private void MDeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            if (args.Id.Contains("VID_04A9"))
            {
                UpdateDevices();
            }
        }

        public override void StopBrowser()
        {
            // Requires StartBrowser to have run, since the watcher is only created there; the
            // event handlers stay attached.
            this.mDeviceWatcher.Stop();
        }
    }
}
