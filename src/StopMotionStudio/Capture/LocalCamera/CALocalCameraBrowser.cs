/*
 * Watches for video capture devices, reports each one whose name passes a brand check to the
 * browser listener as a new local camera source, and reports removals by device id. StartBrowser
 * creates the watcher and wires its events, the event handlers then drive the listener, and
 * StopBrowser detaches and stops it. FirstEnumeration lets callers wait for the initial device
 * sweep to finish.
 */
using System;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using StopMotionStudio.Capture;
using Windows.Devices.Enumeration;
using Windows.Devices.Portable;
using Windows.Foundation;

namespace StopMotionStudio.Capture.LocalCamera
{
    internal class CALocalCameraBrowser : CACaptureBrowser
    {
        private DeviceWatcher watcher;
        /// <summary>
        /// Completes once: whichever of EnumerationCompleted, Stopped or failed creation runs first
        /// sets it, later TrySetResult calls do nothing, and a later StartBrowser does not reset
        /// it.
        /// </summary>
        private readonly TaskCompletionSource<bool> mFirstEnumeration = new TaskCompletionSource<bool>( TaskCreationOptions.RunContinuationsAsynchronously );
        public Task FirstEnumeration => mFirstEnumeration.Task;

        public override void StartBrowser()
        {
            try
            {
                watcher = DeviceInformation.CreateWatcher( DeviceClass.VideoCapture );
                // Handlers are attached before Start so devices found in the initial sweep are not
                // missed.
                watcher.Added += Watcher_Added;
                watcher.Removed += Watcher_Removed;
                watcher.Stopped += Watcher_Stopped;
                watcher.Updated += Watcher_Updated;
                watcher.EnumerationCompleted += ( s, a ) =>
                {
                    mFirstEnumeration.TrySetResult( true );
                };
                watcher.Start();
            }
            catch ( ArgumentException )
            {
                DLog.Debug( "Caught ArgumentException. Failed to create watcher." );
                // Completing with false keeps callers awaiting FirstEnumeration from waiting
                // forever.
                mFirstEnumeration.TrySetResult( false );
            }
        }

        public override void StopBrowser()
        {
            // Only a watcher that is started or has completed enumeration gets stopped.
            if ( watcher != null && ( watcher.Status == DeviceWatcherStatus.Started || watcher.Status == DeviceWatcherStatus.EnumerationCompleted ) )
            {
                // Stopped stays attached, so stopping before the first sweep ends completes
                // FirstEnumeration with false.
                watcher.Added -= Watcher_Added;
                watcher.Removed -= Watcher_Removed;
                watcher.Stop();
                watcher = null;
            }
            try
            {
                if ( watcher != null && watcher.Status == DeviceWatcherStatus.Started )
                {
                    watcher.Stop();
                    watcher = null;
                }
            }
            catch ( ArgumentException )
            {
            }
        }

        private void Watcher_Updated( DeviceWatcher sender, DeviceInformationUpdate args )
        {
        }

        private void Watcher_Stopped( DeviceWatcher sender, object args )
        {
            mFirstEnumeration.TrySetResult( false );
        }

        private void Watcher_Removed( DeviceWatcher sender, DeviceInformationUpdate device )
        {
            DLog.Debug( $"Device removed. {device}" );
            mCaptureBrowserListener.DidRemoveCaptureDevice( device.Id );
        }

        private void Watcher_Added( DeviceWatcher sender, DeviceInformation device )
        {
            DLog.Debug( $"Device connected. {device}" );

            String brand = Store.CAActivateViewController.GetBrandID();
            // A null brand admits every device; otherwise the name must start with the brand
            // ignoring case: brand "cam" admits "Cam 1" but not "Web Cam".
            if ( brand != null && ! device.Name.ToUpper().StartsWith(brand.ToUpper()) )
            {
                DLog.Debug( "Camera does not qualify for brand." );
                return;
            }

            CACaptureSource newCameraSource = new CACaptureLocalCameraCaptureSource( device.Id, device.Name );
            mCaptureBrowserListener.DidDiscoverNewCaptureDevice( newCameraSource );
        }
    }
}
