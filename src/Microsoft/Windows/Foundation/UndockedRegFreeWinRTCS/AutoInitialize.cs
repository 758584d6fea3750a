/*
 * Stores the app's base directory in a process environment variable, then asks native code to make
 * sure the runtime is loaded.
 */
using System;
using Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common;
using Windows.ApplicationModel;
using Windows.UI.Composition;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // Set first so the variable is already in the process environment when the native load
            // call runs.
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
