using System;
using System.Collections.Generic;
using System.Linq;

namespace StopMotionStudio.Util
{
	/// <summary>
	/// Delivers named notifications to the observers registered for them, on the poster's thread.
	/// </summary>
	public static class CANotificationManager
	{
		private static readonly Dictionary<string, List<CANotificationObserver>> observers = new Dictionary<string, List<CANotificationObserver>>();

		public static void RegisterObserver(object observer, string name, Action<object, Dictionary<string, object>> handler, bool? isAsyncCompatible = null)
		{
			lock (observers)
			{
				if (!observers.TryGetValue(name, out List<CANotificationObserver> list))
				{
					list = new List<CANotificationObserver>();
					observers[name] = list;
				}
				list.Add(new CANotificationObserver(observer, handler, isAsyncCompatible));
			}
		}

		/// <summary>
		/// Removes the observer from the named notification, or from every one when name is null.
		/// </summary>
		public static void UnregisterObserver(object observer, string name = null)
		{
			lock (observers)
			{
				foreach (var entry in observers.Where(e => name == null || e.Key == name))
				{
					foreach (CANotificationObserver o in entry.Value.Where(o => o.Observer == observer))
					{
						o.IsRemoved = true;
					}
					entry.Value.RemoveAll(o => o.IsRemoved);
				}
			}
		}

		/// <summary>
		/// Removes every registration of the observer, or every registration at all when it is null.
		/// </summary>
		public static void UnregisterAllObservers(object observer)
		{
			if (observer != null)
			{
				UnregisterObserver(observer);
				return;
			}
			lock (observers)
			{
				foreach (CANotificationObserver o in observers.Values.SelectMany(l => l))
				{
					o.IsRemoved = true;
				}
				observers.Clear();
			}
		}

		public static void PostNotification(object sender, string name, Dictionary<string, object> userInfo)
		{
			CANotificationObserver[] targets;
			lock (observers)
			{
				if (!observers.TryGetValue(name, out List<CANotificationObserver> list))
				{
					return;
				}
				targets = list.ToArray();
			}
			foreach (CANotificationObserver o in targets)
			{
				if (!o.IsRemoved)
				{
					o.Action(sender, userInfo);
				}
			}
		}
	}
}
