/*
 * Exception thrown when a project folder uses a newer format than this app can open, with a fixed
 * user-facing message.
 */
using System;

namespace calvirix.stopmotionstudio.project;

public class CAProjectNewerFormatException : Exception
{

    public CAProjectNewerFormatException()
        : base("This movie was made with a newer version of Stop Motion Studio. This version can't open it yet. Support for it is coming in a later update.")
    {
    }
}
