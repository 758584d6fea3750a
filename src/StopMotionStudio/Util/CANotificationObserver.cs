/*
 * Holds one notification registration: the observer, its callback taking sender and user data, and
 * a nullable async flag. IsRemoved is volatile, so a removal marked on one thread is seen by
 * others.
 */
using System;
using System.Collections.Generic;

namespace StopMotionStudio.Util
{
	internal sealed class CANotificationObserver
	{
		internal CANotificationObserver(object observer, Action<object, Dictionary<string, object>> action, System.Nullable<bool> isAsyncCompatible)
		{
			Observer = observer;
			Action = action;
			IsAsyncCompatible = isAsyncCompatible;
		}

		internal object Observer { get; private set; }
		internal Action<object, Dictionary<string, object>> Action { get; private set; }
		internal System.Nullable<bool> IsAsyncCompatible { get; set; }
		internal volatile bool IsRemoved;
	}
}
