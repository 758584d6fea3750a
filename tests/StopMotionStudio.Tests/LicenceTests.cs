/*
 * Tests the licence check against a local server that refuses what it is sent. Activation fails. A
 * recent stored check-in answers without contacting the server. An overdue one sends a heartbeat
 * and stores the reply. With no server, the result depends on whether a check-in was stored. The
 * constructor points the service at the server and clears both check-in keys, and Dispose clears
 * them again, so no test sees another's values.
 */
using LicenseServer;
using Stop_Motion_Studio.Store;
using StopMotionStudio.Store;
using StopMotionStudio.Util;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The licence check against the refusing licence-server stand-in on 127.0.0.1, in the tests'
	/// own settings folder (StartTests' module initializer), with the check-in keys removed afterwards.
	/// </summary>
	public class LicenceTests : IDisposable
	{
		private readonly RefusingLicenseServer server = new RefusingLicenseServer();

		public LicenceTests()
		{
			CALicenseCheckInService.CheckInUrl = server.Url;
			CADataManager.RemoveObjectForKey("LastCheckIn");
			CADataManager.RemoveObjectForKey("LastCheckInStatus");
		}

		public void Dispose()
		{
			server.Dispose();
			CADataManager.RemoveObjectForKey("LastCheckIn");
			CADataManager.RemoveObjectForKey("LastCheckInStatus");
		}

		private static void LastCheckIn(double daysAgo, string status)
		{
			// Stored as a round-trip ("o") UTC timestamp, which the heartbeat test parses back
			// with RoundtripKind.
			CADataManager.SetObject(DateTime.UtcNow.AddDays(-daysAgo).ToString("o"), "LastCheckIn");
			CADataManager.SetObject(status, "LastCheckInStatus");
		}

		[Fact]
		public async Task ActivationIsRefusedAndTheProgramStaysLocked()
		{
			Assert.False(await CAActivateViewController.ActivateAsync("TEST-KEY-0001"));
			Assert.Contains("\"check_type\":\"install\"", server.LastRequest);
			Assert.Contains("TEST-KEY-0001", server.LastRequest);
			Assert.False(await CAActivateViewController.CheckIfActivatedAsync());
		}

		[Fact]
		public async Task RecentCheckInAnswersFromTheCacheWithoutCallingTheServer()
		{
			LastCheckIn(1, "Expired");
			Assert.Equal(LicenseStatus.Expired, await CALicenseCheckInService.ValidateOnLaunchAsync());
			// One day old counts as recent: the stored Expired status is returned and the server
			// records no request.
			Assert.Null(server.LastRequest);
		}

		[Fact]
		public async Task DueHeartbeatStoresTheServersAnswer()
		{
			LastCheckIn(31, "Valid");
			// At 31 days a heartbeat is due; the server's answer, Revoked, replaces the stored
			// Valid and the timestamp is renewed.
			Assert.Equal(LicenseStatus.Revoked, await CALicenseCheckInService.ValidateOnLaunchAsync());
			Assert.Contains("\"check_type\":\"heartbeat\"", server.LastRequest);
			Assert.Equal("Revoked", CADataManager.StringValueForKey("LastCheckInStatus", null));
			Assert.True(DateTime.UtcNow - DateTime.Parse(CADataManager.StringValueForKey("LastCheckIn", null), null, System.Globalization.DateTimeStyles.RoundtripKind) < TimeSpan.FromMinutes(1));
		}

		[Fact]
		public async Task UnreachableServerGivesGraceOnlyToNewInstallations()
		{
			// With the server stopped the request cannot connect: with no stored check-in this
			// gives GracePeriod, and with one 40 days old it gives Offline.
			server.Dispose();
			Assert.Equal(LicenseStatus.GracePeriod, await CALicenseCheckInService.ValidateOnLaunchAsync());
			LastCheckIn(40, "Valid");
			Assert.Equal(LicenseStatus.Offline, await CALicenseCheckInService.ValidateOnLaunchAsync());
		}
	}
}
