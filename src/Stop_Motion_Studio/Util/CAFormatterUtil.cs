using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage;
using Windows.UI.Notifications;

namespace Stop_Motion_Studio.Util
{
    class CAFormatterUtil
    {
        /// <summary>
        /// Get a formatted minute second duration string with the letter 'm' or 's' appended to the returned string based on time returned
        /// </summary>
        /// <param name="timeInSeconds"></param>
        /// <returns></returns>
        public static string GetFormatedMinuteSecondDuration(double timeInSeconds)
        {
            // Negative input clamps to 0. Math.Round uses banker's rounding, so 2.5 gives 2 and
            // 3.5 gives 4.
            int totalSeconds = Math.Max(0, (int)Math.Round(timeInSeconds)); //< Ensure positive and round to nearest second

            // At 5 minutes and above the output is whole minutes only: 359 seconds gives "5m" with
            // localized suffix. Below that it is seconds, so 299 gives "299s".
            if (totalSeconds >= 300) // 300 seconds = 5 minutes
            {
                // Calculate the whole number of minutes
                int minutes = totalSeconds / 60;
                return $"{minutes}{StopMotionStudio.Util.CALocalize.Localize("m")}";
            }
            else
            {
                return $"{totalSeconds}{StopMotionStudio.Util.CALocalize.Localize("s")}";
            }
        }
        /// <summary>
        /// Get a formatted mintue second duration string with the letter 'm' or 's' appended to the returned string based on time returned
        /// </summary>
        /// <param name="miliseconds"></param>
        /// <returns></returns>
        public static string GetFormatedMinuteSecondDurationFromMiliseconds(int miliseconds)
        {
            // Example: 1500 ms becomes 1.5 seconds, which rounds to 2 and gives "2s".
            return GetFormatedMinuteSecondDuration(miliseconds * 0.001);
        }
    }
}
