/*
 * Defines the base for objects that discover capture devices and report arrivals and removals to a
 * single listener. Start and stop do nothing here. Subclasses override them and call the listener
 * stored by SetCaptureBrowserListener, which replaces any earlier one.
 */
namespace StopMotionStudio.Capture
{
    internal abstract class CACaptureBrowser
    {
        public interface CACaptureBrowserListener
        {
            void DidDiscoverNewCaptureDevice(CACaptureSource source);
            void DidRemoveCaptureDevice(string id);
        }

        protected CACaptureBrowserListener mCaptureBrowserListener;

        protected CACaptureBrowser()
        {
        }

        public virtual void StartBrowser()
        {
        }

        public virtual void StopBrowser()
        {
        }

        public void SetCaptureBrowserListener(CACaptureBrowserListener listener)
        {
            mCaptureBrowserListener = listener;
        }
    }
}
