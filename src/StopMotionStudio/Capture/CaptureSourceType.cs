/*
 * Lists the kinds of source a capture can come from, with None for no source; values count up from
 * zero in the order written.
 */
using calvirix.stopmotionstudio.log;
using Windows.Graphics.Display;
using calvirix.stopmotionstudio.util;
using calvirix.stopmotionstudio;
using Windows.Media.Capture.Frames;
using WinRT;
using Windows.Storage;

namespace StopMotionStudio.Capture
{
    public enum CaptureSourceType
    {
        None,
        LocalCamera,
        RemoteCamera,
        Screen,
        IPCamera,
        Folder,
    }
}
