using StopMotionStudio.Util;
using Xunit;

namespace StopMotionStudio.Tests
{
	public class NotificationTests
	{
		[Fact]
		public void PostedProgressReachesRegisteredObserverUntilUnregistered()
		{
			object page = new object();
			var received = new List<object>();
			CANotificationManager.RegisterObserver(page, "TestProgress", (s, info) => received.Add(info["progress"]));

			CANotificationManager.PostNotification(this, "TestProgress", new Dictionary<string, object> { { "progress", 0.5 } });
			CANotificationManager.UnregisterObserver(page, "TestProgress");
			CANotificationManager.PostNotification(this, "TestProgress", new Dictionary<string, object> { { "progress", 1.0 } });

			Assert.Equal(new object[] { 0.5 }, received);
		}
	}
}
