/*
 * Holds one notification registration: the observing object, the callback that receives a sender
 * and a user-data dictionary, and an optional flag for async use.
 */
using System;
using System.Collections.Generic;
using calvirix.stopmotionstudio.log;

namespace StopMotionStudio.Util
{
    /// <summary>
    /// Structural observer pattern.
    /// </summary>
    internal sealed class CANotificationObserver
    {
        internal CANotificationObserver(
            object observer,
            System.Action<object, Dictionary<string, object>> action,
            bool? isAsyncCompatible)
        {
            Observer = observer;
            Action = action;
            IsAsyncCompatible = isAsyncCompatible;
        }

        internal object Observer { get; private set; }
        internal System.Action<object, Dictionary<string, object>> Action { get; private set; }
        /// <summary>
        /// The flag is nullable, so null means unspecified. Unlike the other two properties, it can
        /// still be changed after construction.
        /// </summary>
        internal bool? IsAsyncCompatible { get; set; }
    }
}
