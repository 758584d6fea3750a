/*
 * Runs as a module initializer, so the runtime is loaded before other code in this assembly first
 * uses its types.
 */
using System.Runtime.CompilerServices;
using Windows.ApplicationModel;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    class AutoInitialize
    {
        [ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
