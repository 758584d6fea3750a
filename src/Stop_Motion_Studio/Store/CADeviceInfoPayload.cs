using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;
using Stop_Motion_Studio.Util;
using StopMotionStudio;
using StopMotionStudio.Util;

namespace Stop_Motion_Studio.Store
{
    internal partial class CADeviceInfoPayload
    {
        /// <summary>
        /// Builds compact JSON for the check-in POST. Keys are the anonymous-type names exactly as
        /// written, because no naming policy is set.
        /// </summary>
        public static string Build(String licenseKey, string checkType = "heartbeat")
        {
            // installation_date is the current UTC time in round-trip format on every call, not a
            // stored install time.
            var payload = new
            {
                key              = licenseKey,
                device_id        = GetDeviceFingerprint(),
                platform         = "windows",
                app_version      = CADevice.GetAppVersionInfo(),
                os_version       = GetOsVersion(),
                architecture     = GetArchitecture(),
                locale           = System.Globalization.CultureInfo.CurrentCulture.Name,
                installation_date = DateTime.UtcNow.ToString("o"),
                check_type       = checkType   // "install" or "heartbeat"
            };

            return JsonSerializer.Serialize(payload, new JsonSerializerOptions { WriteIndented = false });
        }

        #region Private

        /// <summary>
        /// The result is 64 lower-case hex characters: the SHA-256 of the machine GUID followed by
        /// the board serial. The CPU ID is added only when those two total fewer than 10
        /// characters. The stored installation ID is used only when every other source is empty.
        /// Changing the sources or their order changes the ID for every device.
        /// </summary>
        private static string GetDeviceFingerprint()
        {
            var combined = new StringBuilder();

            // MachineGuid from the registry.
            string machineGuid = GetMachineGuid();
            if (!string.IsNullOrEmpty(machineGuid))
                combined.Append(machineGuid);

            // Motherboard serial.
            // The "None" / blank guard filters out generic motherboards with no serial burned in.
            string motherboardSerial = GetWmiValue("Win32_BaseBoard", "SerialNumber");
            if (!string.IsNullOrEmpty(motherboardSerial)
                && motherboardSerial != "None"
                && motherboardSerial != "To Be Filled By O.E.M."
                && motherboardSerial != "Default string")
                combined.Append(motherboardSerial);

            // CPU ProcessorId as a further fallback if the above come up short.
#pragma warning disable CA1416
            if (combined.Length < 10)
            {
                string cpuId = GetWmiValue("Win32_Processor", "ProcessorId");
                if (!string.IsNullOrEmpty(cpuId))
                    combined.Append(cpuId);
            }
#pragma warning restore CA1416

            // Last-resort: the stored installation ID.
            // Covers VMs / environments where every WMI query returns nothing.
            if (combined.Length == 0)
                combined.Append(GetOrCreateFallbackId());

            using var sha256 = SHA256.Create();
            // ToHexString produces upper case, and ToLower fixes the form. Removing it would
            // change every ID.
            return Convert.ToHexString(sha256.ComputeHash(Encoding.UTF8.GetBytes(combined.ToString()))).ToLower();
        }

        /// <summary>
        /// Reads HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid.
        /// Returns an empty string if it cannot be read.
        /// </summary>
        private static string GetMachineGuid()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Cryptography", false);

                return key?.GetValue("MachineGuid")?.ToString() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the stored installation ID, or a new GUID if reading it fails.
        /// </summary>
        private static string GetOrCreateFallbackId()
        {
            try
            {
                // When nothing is stored, the "UNKNOWN" default is hashed, so all devices that
                // reach this point share one ID.
                return CADataManager.StringValueForKey("Installation_ID", "UNKNOWN");
            }
            catch
            {
                // A new GUID on every call, so the resulting ID changes from run to run.
                return Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Reads OS version from the registry, falling back to RuntimeInformation.OSDescription.
        /// e.g. "Windows 11 23H2 (Build 22631)"
        /// </summary>
        private static string GetOsVersion()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion");

                if (key is not null)
                {
                    string productName    = key.GetValue("ProductName")?.ToString()       ?? "Windows";
                    string displayVersion = key.GetValue("DisplayVersion")?.ToString()    ?? "";
                    string build          = key.GetValue("CurrentBuildNumber")?.ToString() ?? "";
                    // Trim only affects the ends. A missing DisplayVersion leaves a double space
                    // inside, e.g. "Windows 10 Pro  (Build 19045)".
                    return $"{productName} {displayVersion} (Build {build})".Trim();
                }
            }
            catch { /* fall through */ }

            return RuntimeInformation.OSDescription;
        }

        /// <summary>Returns a short architecture string: "x64", "arm64", "x86", "arm", or "unknown".</summary>
        private static string GetArchitecture()
        {
            // This reports the process architecture, so an x64 process emulated on Arm64 reports
            // "x64".
            return RuntimeInformation.ProcessArchitecture switch
            {
                System.Runtime.InteropServices.Architecture.X64   => "x64",
                System.Runtime.InteropServices.Architecture.X86   => "x86",
                System.Runtime.InteropServices.Architecture.Arm64 => "arm64",
                System.Runtime.InteropServices.Architecture.Arm   => "arm",
                _                                                  => "unknown"
            };
        }

        #endregion
    }
}
