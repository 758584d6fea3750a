using System;

namespace Stop_Motion_Studio.Util
{
    /// <summary>
    /// An error users are expected to meet (no camera found, camera in use, microphone denied);
    /// its message is meant to be shown as is. The code, when given, is kept as the HResult.
    /// </summary>
    public class CAExpectedException : Exception
    {
        public CAExpectedException(string message)
            : base(message)
        {
        }

        public CAExpectedException(string message, int code)
            : base(message)
        {
            HResult = code;
        }
    }
}
