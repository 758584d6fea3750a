/*
 * Code-behind for a XAML user control that adds no logic of its own; construction only loads its
 * markup.
 */
using Stop_Motion_Studio.Painter;
using StopMotionStudio.Painter;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Stop_Motion_Studio.Painter
{
    public sealed partial class CAPainterTextEditControl : UserControl
    {
        public CAPainterTextEditControl()
        {
            // InitializeComponent must run first so the elements declared in the XAML exist before
            // anything touches them.
            this.InitializeComponent();
        }
    }
}
