/*
 * Turns a slider position between 0 and 1 into a zoom factor and hands it to whatever callback the
 * host assigns to actionZoomTo.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using System;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Microsoft.UI.Dispatching;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using calvirix.stopmotionstudio.log;
using Microsoft.UI.Input;
using StopMotionStudio.Util;





namespace calvirix.stopmotion.frameeditor
{
    public sealed partial class CAZoomController : UserControl
    {
        /// <summary>
        /// Receives each computed zoom factor; while unset, slider moves do nothing.
        /// </summary>
        public Action<double> actionZoomTo;

        public CAZoomController()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Quadratic curve rising from 0.25 at x=0 through 1.0 at x=0.5 to 2.5 at x=1, so the
        /// slider's midpoint means unscaled zoom.
        /// </summary>
        public static double ConvertRange01(double x) {
            if (x < 0 || x > 1) {
                throw new ArgumentOutOfRangeException(nameof(x), "Input must be between 0 and 1.");
            }

            return 1.5 * x * x + 0.75 * x + 0.25;
        }


        /// <summary>
        /// The slider must report values between 0 and 1, or ConvertRange01 throws.
        /// </summary>
        private void SliderOnionSkin_ValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            var v = ConvertRange01(e.NewValue);    
            actionZoomTo?.Invoke(v);
            
        }
    }

}
