/*
 * Keeps one process-wide list of capture sources, which starts with a "none" entry and grows and
 * shrinks as camera browsers report devices. The private constructor seeds that list and starts
 * the local browser. Only when no brand ID is set does it also start the remote and XPC browsers
 * and add the manual remote source. Browsers call back through the listener methods, which route
 * to AddSource and RemoveSource; these change the list under a single lock and post added or
 * removed notifications once the lock is released. Lookups by ID fall back to the first list
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static StopMotionStudio.Capture.CACaptureBrowser;

namespace StopMotionStudio.Capture
{
    /**
     * 
     * A capture source is any source or camera which can be used to take / capture images.
     * We have different kind of capture sources:
     *  - local camera 
     *  - remote camera
     *  - manual camera..
     * 
     * */
    public class CACaptureSource
    {
        /// <summary>
        /// The base class acts as a placeholder device: it has a fixed ID, a no-device name and the
        /// LocalCamera type, and it builds no controller.
        /// </summary>
        public virtual String GetID()
        {
            return "4eea0ca5-1426-4e52-9483-b49998708d5b";
        }


        public virtual String GetName()
        {
            return "NO DEVICE FOUND";
        }

        public virtual CaptureSourceType GetSourceType()
        {
            return CaptureSourceType.LocalCamera;
        }

        /// <summary>
        /// The base implementation returns null, so callers get a controller only from a type that
        /// overrides this.
        /// </summary>
        public virtual CACameraController Create()
        {
            return null;
        }
    }



    /**
     * 
     * This singleton class is a container for available capture sources.
     * It registers for browser events (device found / device lost). The user interface
     * for selecting a capture source uses the instance methods to get the current capture sources.
     * */
    public sealed class CACaptureSources : CACaptureBrowserListener
    {
        //Singleton declaration:
        static readonly CACaptureSources instance = new CACaptureSources();

        //Private Capture Sources:
        object mThreadLock = new object();
        /// <summary>
        /// The constructor puts the "none" source first, and GetCaptureSourceWithID returns that
        /// first entry whenever no ID matches.
        /// </summary>
        List<CACaptureSource> mCaptureSources;
        StopMotionStudio.Capture.RemoteCamera.CARemoteCameraBrowser mRemoteCameraBrowser;
        StopMotionStudio.Capture.LocalCamera.CALocalCameraBrowser mLocalCameraBrowser;
        StopMotionStudio.Capture.XPC.CAXPCCameraBrowser mEOSCameraBrowser;

        private CACaptureSources()
        {
            mCaptureSources = new List<CACaptureSource>();
            mCaptureSources.Add(new CACaptureNoneCaptureSource());

            mLocalCameraBrowser = new StopMotionStudio.Capture.LocalCamera.CALocalCameraBrowser();
            mLocalCameraBrowser.SetCaptureBrowserListener(this);
            mLocalCameraBrowser.StartBrowser();

            // The remote browser, manual remote source and XPC browser are set up only when no
            // brand ID exists; otherwise those browser fields stay null and only local cameras and
            // the none source are listed.
            if (StopMotionStudio.Store.CAActivateViewController.GetBrandID() == null)
            {
                mRemoteCameraBrowser = new StopMotionStudio.Capture.RemoteCamera.CARemoteCameraBrowser();
                mRemoteCameraBrowser.SetCaptureBrowserListener(this);
                mRemoteCameraBrowser.StartBrowser();

                mCaptureSources.Add(new CARemoteCameraManualCaptureSource());

                mEOSCameraBrowser = new StopMotionStudio.Capture.XPC.CAXPCCameraBrowser();
                mEOSCameraBrowser.SetCaptureBrowserListener(this);
                mEOSCameraBrowser.StartBrowser();
            }

        }

        /// <summary>
        /// Completes when the local browser finishes its first enumeration or after 3000 ms,
        /// whichever comes first, and it never signals which one it was; with no local browser it
        /// completes at once.
        /// </summary>
        public async Task WaitForLocalCamerasAsync()
        {
            await Task.WhenAny(
                mLocalCameraBrowser?.FirstEnumeration ?? Task.CompletedTask,
                Task.Delay(3000));
        }

        public static CACaptureSources Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// A null ID skips the search and returns the first entry. Otherwise IDs are compared with
        /// string Equals, which is case-sensitive, so "abc" does not match "ABC" and falls back to
        /// that first entry.
        /// </summary>
        public CACaptureSource GetCaptureSourceWithID(string captureSourceId)
        {

            if (captureSourceId == null)
            {
                return mCaptureSources.First();
            }

            // Reads the shared list under mThreadLock, since AddSource and
            // RemoveSource change it under the lock.
            lock (mThreadLock)
            {
                foreach (var source in GetAvailableCaptureSources())
                {
                    if (source.GetID().Equals(captureSourceId))
                    {
                        return source;
                    }
                }

                return mCaptureSources.First(); // return none device as fallback
            }
        }

        public List<CACaptureSource> GetAvailableCaptureSources()
        {
            return mCaptureSources;
        }


        /// <summary>
        /// A source whose ID is already listed is ignored without a log entry or notification, so a
        /// browser reporting the same device twice adds it once.
        /// </summary>
        private void AddSource(CACaptureSource source)
        {
            lock (mThreadLock)
            {
                foreach (var src in GetAvailableCaptureSources())
                {
                    if (src.GetID().Equals(source.GetID()))
                    {
                        return;
                    }
                }
                mCaptureSources.Add(source);
            }
            // Logging and the notification happen after the lock is released, so observers that
            // query the list run without this method holding the lock.
            calvirix.stopmotionstudio.log.DLog.Debug("Add capture source: " + source.GetID());
            StopMotionStudio.Util.CANotificationManager.PostNotification(this, "NOTIFICATION_CAPTURESOURCE_ADDED", new Dictionary<string, object> { { "source id", source.GetID() } });
        }

        /// <summary>
        /// Removes the first entry with a matching ID; for an unknown ID nothing changes and
        /// nothing is posted.
        /// </summary>
        private void RemoveSource(string id)
        {
            CACaptureSource foundSource = null;
            lock (mThreadLock)
            {
                foreach (var src in GetAvailableCaptureSources())
                {
                    if (src.GetID().Equals(id))
                    {
                        foundSource = src;
                        break;
                    }
                }

                if (foundSource != null)
                {
                    mCaptureSources.Remove(foundSource);
                }
            }

            if (foundSource != null)
            {
                calvirix.stopmotionstudio.log.DLog.Debug("Remove capture source: " + foundSource.GetID());
                StopMotionStudio.Util.CANotificationManager.PostNotification(this, "NOTIFICATION_CAPTURESOURCE_REMOVED", new Dictionary<string, object> { { "source id", foundSource.GetID() } });
            }
        }


        #region CACaptureBrowser.CACaptureBrowserListener
        /// <summary>
        /// Browsers started in the constructor report discovered devices here and the call goes
        /// straight into AddSource's duplicate check.
        /// </summary>
        public void DidDiscoverNewCaptureDevice(CACaptureSource source)
        {
            AddSource(source);
        }

        public void DidRemoveCaptureDevice(string id)
        {
            RemoveSource(id);
        }
        #endregion


    }
}
