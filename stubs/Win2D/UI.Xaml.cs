// Stands in for Win2D's XAML types in Microsoft.Graphics.Canvas.UI.Xaml (package
// Microsoft.Graphics.Win2D, not served here). CanvasControl is a plain UserControl that raises
// Draw once it is loaded, when its size changes and after Invalidate (on the next turn of the UI
// thread); its drawing session, like a CanvasImageSource's, draws nothing.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.UI;

namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public sealed class CanvasDrawEventArgs
    {
        internal CanvasDrawEventArgs(CanvasDrawingSession drawingSession)
        {
            DrawingSession = drawingSession;
        }

        public CanvasDrawingSession DrawingSession { get; }
    }

    public sealed class CanvasControl : UserControl, ICanvasResourceCreator
    {
        private bool drawPending;

        public CanvasControl()
        {
            Loaded += (s, e) => Invalidate();
            SizeChanged += (s, e) => Invalidate();
        }

        public event TypedEventHandler<CanvasControl, CanvasDrawEventArgs> Draw;

        public CanvasDevice Device => CanvasDevice.GetSharedDevice();

        /// <summary>Asks for Draw to be raised; several requests before it runs give one Draw.</summary>
        public void Invalidate()
        {
            if (drawPending)
            {
                return;
            }
            drawPending = true;
            DispatcherQueue.TryEnqueue(() =>
            {
                drawPending = false;
                if (IsLoaded)
                {
                    using var session = new CanvasDrawingSession(Device, null);
                    Draw?.Invoke(this, new CanvasDrawEventArgs(session));
                }
            });
        }

        /// <summary>Takes the control out of the panel, border or content control that holds it.</summary>
        public void RemoveFromVisualTree()
        {
            switch (Parent)
            {
                case Panel panel:
                    panel.Children.Remove(this);
                    break;
                case Border border:
                    border.Child = null;
                    break;
                case ContentControl contentControl:
                    contentControl.Content = null;
                    break;
                case UserControl userControl:
                    userControl.Content = null;
                    break;
            }
        }
    }

    public sealed class CanvasImageSource : SurfaceImageSource, ICanvasResourceCreator
    {
        /// <summary>A source of width x height DIPs at the given DPI.</summary>
        public CanvasImageSource(ICanvasResourceCreator resourceCreator, float width, float height, float dpi)
            : base((int)Math.Round(width * dpi / 96f, MidpointRounding.AwayFromZero), (int)Math.Round(height * dpi / 96f, MidpointRounding.AwayFromZero))
        {
            Device = resourceCreator.Device;
        }

        public CanvasDevice Device { get; }

        public CanvasDrawingSession CreateDrawingSession(Color clearColor) => new CanvasDrawingSession(Device, null);
    }
}
