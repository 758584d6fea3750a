using Stop_Motion_Studio.Util;
using StopMotionStudio;
using StopMotionStudio.Store;
using StopMotionStudio.Util;
using System.Net.Http;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Stop_Motion_Studio.Store
{
    /// <summary>
    /// Decides licence status at launch. It returns the cached result between heartbeats, checks in
    /// with the server when one is due, and applies the grace period when that fails.
    /// </summary>
    public class CALicenseCheckInService
    {
        // No setting, file or environment value changes it; only the tests set another address,
        // that of the refusing licence-server stand-in.
        internal static string CheckInUrl = "https://activation.example/checkin.php";

        /// <summary>
        /// One client is shared by all calls. A 15 s timeout surfaces as an exception.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        // How often to call home (days)
        private const int HeartbeatDays = 30;

        // How long to honour cached result with no internet (days)
        private const int GracePeriodDays = 30;

        private const string LastCheckInKey  = "LastCheckIn";
        private const string LicenseStatusKey = "LastCheckInStatus";

        public static async Task<LicenseStatus> ValidateOnLaunchAsync()
        {
            string licenseKey = await new CASecureDataManager()
                .GetSecureStringForKey(CAActivateViewController.identifier);

            DateTime lastCheckIn = ReadLastCheckIn();
            // With no stored check-in, lastCheckIn is MinValue, so a heartbeat is always due.
            bool heartbeatDue    = (DateTime.UtcNow - lastCheckIn).TotalDays >= HeartbeatDays;

            // If a heartbeat isn't due yet, return the cached result without
            // hitting the server.
            if (!heartbeatDue)
                return ReadCachedStatus();

            // Heartbeat is due — attempt a network call.
            try
            {
                // Any failure, including an error status or unparsable JSON, goes to the
                // grace-period path. Nothing is saved then, so the next launch tries again.
                string payload     = CADeviceInfoPayload.Build(licenseKey);
                var response = await PostCheckInAsync(payload);
                SaveCheckIn(DateTime.UtcNow, response.Status);
                return response.Status;
            }
            catch (Exception)
            {
                // No internet / server unreachable — apply grace period logic.
                return ApplyGracePeriod(lastCheckIn);
            }
        }

        /// <summary>
        /// Unlike the launch check, exceptions reach the caller here and there is no grace
        /// fallback.
        /// </summary>
        public static async Task<LicenseStatus> ValidateInstallAsync(string licenseKey)
        {
            string payload = CADeviceInfoPayload.Build(licenseKey, checkType: "install");
            var response = await PostCheckInAsync(payload);
            SaveCheckIn(DateTime.UtcNow, response.Status);
            return response.Status;
        }
        #region Private

        private static async Task<CheckInResponse> PostCheckInAsync(string payload)
        {
            var content  = new StringContent(payload, Encoding.UTF8, "application/json");
            var httpResp = await _http.PostAsync(CheckInUrl, content);
            httpResp.EnsureSuccessStatusCode();

            string json = await httpResp.Content.ReadAsStringAsync();
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Converters = { new JsonStringEnumConverter() },  // ← maps "Valid" etc. to the enum
            };
            CheckInResponse cir = JsonSerializer.Deserialize<CheckInResponse>(json, options);
            // A JSON body of null deserialises to null and is turned into Error.
            if (cir is null) 
            { 
                cir = new CheckInResponse();
                cir.Status = LicenseStatus.Error;
            }
            return cir;
        }

        /// <summary>
        /// No internet — decide how to handle based on how long ago the last
        /// successful check-in was.
        /// 
        /// • Never checked in     → return GracePeriod.
        /// • Within grace period  → return GracePeriod.
        /// • Beyond grace period  → return Offline.
        /// </summary>
        private static LicenseStatus ApplyGracePeriod(DateTime lastCheckIn)
        {
            if (lastCheckIn == DateTime.MinValue)   // first run, no history
                return LicenseStatus.GracePeriod;

            // Example: a check-in 31 days ago gives Offline, while 30.0 days still gives
            // GracePeriod.
            double daysOffline = (DateTime.UtcNow - lastCheckIn).TotalDays;

            if (daysOffline <= GracePeriodDays)
                return LicenseStatus.GracePeriod;    // within grace

            return LicenseStatus.Offline;            // beyond grace
        }

        private static void SaveCheckIn(DateTime timestamp, LicenseStatus status)
        {
            try
            {
                // Write failures are swallowed. The cached status and timestamp then stay as they
                // were.
                CADataManager.SetObject(status.ToString(), LicenseStatusKey);
                // The "o" format makes the RoundtripKind parse in ReadLastCheckIn return a UTC
                // DateTime.
                CADataManager.SetObject(timestamp.ToString("o"), LastCheckInKey);
            }
            catch { }
        }

        private static DateTime ReadLastCheckIn()
        {
            try
            {
                string raw = CADataManager.StringValueForKey(LastCheckInKey, null);
                return DateTime.Parse(raw, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            catch { }
            return DateTime.MinValue;
        }

        private static LicenseStatus ReadCachedStatus()
        {
            try
            {
                string raw = CADataManager.StringValueForKey(LicenseStatusKey, null);
                return Enum.Parse<LicenseStatus>(raw, ignoreCase: true);
            }
            catch { }

            // A missing or unparsable cached status is read as Valid.
            return LicenseStatus.Valid;
        }

        #endregion
    }

    public class CheckInResponse
    {
        public LicenseStatus Status { get; set; }
        public string Message       { get; set; }
    }
}
