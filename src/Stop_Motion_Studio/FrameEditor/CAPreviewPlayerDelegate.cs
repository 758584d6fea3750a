/*
 * Interface for a preview player that can play, stop, and get or set its time index.
 */
using Windows.Foundation;

namespace Stop_Motion_Studio.FrameEditor
{
    public interface CAPreviewPlayerDelegate
    {
        int GetCurrentTimeIndex();
        void SetCurrentTimeIndex(int ms);
        void Play();
        void Stop();
    }
}
