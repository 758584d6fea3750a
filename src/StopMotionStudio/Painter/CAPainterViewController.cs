using calvirix.stopmotionstudio.log;
using Microsoft.UI.Input;
using Windows.UI.Core;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Storage;
using WinUI = Microsoft.UI;
using Canvas = Microsoft.Graphics.Canvas;

namespace StopMotionStudio.Painter
{
    public enum CAPainterViewControllerMode
    {
        Paint,
        Mask,
        AnimationGuide,
        // Paint mode draws an animation sequence: its layers are kept per frame and can be
        // copied on to the next frame.
        Draw = Paint,
        AnimationSequence = Paint
    }

    /// <summary>
    /// Left is fixed at 0, and the later members follow in order.
    /// </summary>
    public enum CATextAlignment
    {
        Left = 0,
        Center,
        Right,
    }
}
