using System.Management;

namespace Stop_Motion_Studio.Store
{
    internal partial class CADeviceInfoPayload
    {
        /// <summary>
        /// Reads one property of the first instance of a WMI class that has it; empty if none.
        /// </summary>
        private static string GetWmiValue(string wmiClass, string property)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass);
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    string value = item[property]?.ToString()?.Trim();
                    if (!string.IsNullOrEmpty(value))
                        return value;
                }
            }
            catch { }
            return string.Empty;
        }
    }
}
