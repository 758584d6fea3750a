/*
 * Holds an icon and a color together as one plain object with settable properties, so both can be
 * passed around or bound as a pair.
 */
using Microsoft.UI.Xaml.Data;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Stop_Motion_Studio.Util
{
    public class CAColorIcon
    {
        public CAIconProvider.CAIcon Icon { get; set; }
        public Windows.UI.Color color { get; set; }
    }
}
