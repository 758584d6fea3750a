using Microsoft.UI.Xaml;
using Windows.Graphics.DirectX;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Windows.System.Profile;
using Windows.UI.Core;

namespace Stop_Motion_Studio.Util
{
    /// <summary>
    /// CADevice only class that we use to access system information
    /// </summary>
    class CADevice
    {
        /// <summary>
        /// Get the operating system name and version - os device is used for
        /// </summary>
        /// <returns></returns>
        public static string GetSystemVersion()
        {
            string osName = new EasClientDeviceInformation().OperatingSystem;
            // DeviceFamilyVersion is a decimal string that packs four 16-bit fields into one
            // 64-bit number, split by the masks below.
            ulong version = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
            // Example: 2814750460870656 = 0x000A000055F00000 gives 10.0.22000.0.
            ulong major = (version & 0xFFFF000000000000) >> 48;
            ulong minor = (version & 0x0000FFFF00000000) >> 32;
            ulong build = (version & 0x00000000FFFF0000) >> 16;
            ulong revision = (version & 0x000000000000FFFF);
            string versionString = $"{major}.{minor}.{build}.{revision}";
            return osName + " - " + versionString;
        }
        /// <summary>
        /// Get the Device Name app is runnign on
        /// </summary>
        /// <returns></returns>
        public static string GetDeviceName()
        {
            EasClientDeviceInformation myDeviceInfo = new EasClientDeviceInformation();
            string deviceName = myDeviceInfo.SystemProductName;
            return myDeviceInfo.SystemManufacturer + " - " + deviceName;
        }
        /// <summary>
        /// Get App name
        /// </summary>
        /// <returns></returns>
        public static string GetAppName()
        {
            var assembly = typeof(App).Assembly;
            var appName = assembly.GetName().Name;
            return appName;
        }

        /// <summary>
        /// get a string of the version number of the app
        /// </summary>
        /// <returns></returns>
        public static string GetAppVersionInfo()
        {
            // Package.Current throws in an unpackaged process, so the package version is read only
            // after IsPackaged confirms there is one.
            if(calvirix.stopmotionstudio.util.CAFileManager.IsPackaged())
            {
                Windows.ApplicationModel.PackageVersion version = Windows.ApplicationModel.Package.Current.Id.Version;
                return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            }
            else
            {
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                if(version != null)
                {
                    return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
                }
                // Fallback used when the assembly carries no version.
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// Returns true if any Wi-Fi adapter is up. This reports link state only, not internet
        /// reachability.
        /// </summary>
        public static bool IsWifiConnected()
        {
            // Get all network interfaces
            foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // Check if the network interface is a Wi-Fi interface  
                if (networkInterface.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211
                    && networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    return true; // Wi-Fi is connected    
                }
            }
            return false; // No Wi-Fi connection found
        }

        public static string GetDeviceInfo()
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            // The leading blank lines separate this block from text placed before it, such as a
            // message body.
            b.Append("\n\n");
            b.Append("Version: ");
            b.Append(CADevice.GetAppVersionInfo());
            b.Append("\n");
            b.Append("Device: ");
            b.Append(CADevice.GetDeviceName());
            b.Append("\n");
            b.Append("OS Version: ");
            b.Append(CADevice.GetSystemVersion());
            b.Append("\n");
            return b.ToString();
        }
    }
}
