using System;
using calvirix.stopmotionstudio.log;

namespace calvirix.stopmotionstudio.util
{
    /// <summary>
    /// Records errors that the program handled but wants to know about. There is no analytics
    /// service: each error goes to the log with its source and code.
    /// </summary>
    public static class CAAnalytics
    {
        public static void TrackError(Exception error, string source = null, int code = 0)
        {
            DLog.Error("Tracked error {0}@{1}: {2}", source ?? "App", code, error);
        }
    }
}
