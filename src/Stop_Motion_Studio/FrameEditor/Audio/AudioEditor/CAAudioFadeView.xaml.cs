/*
 * Draws a translucent shade over the parts of a canvas that lie outside two fade curves. The
 * curves run from the bottom corners up to the top edge at the x positions df1 and df2. Callers
 * set these values and call Update to redraw.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Stop_Motion_Studio.Util;
using Microsoft.Graphics.Canvas.UI.Xaml;

namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor
{
    public sealed partial class CAAudioFadeView : UserControl
    {
        /// <summary>
        /// X position in pixels where the left curve meets the top edge; df2 does the same for the
        /// right curve.
        /// </summary>
        public float df1 = 0;
        public float df2 = 0;
        public Windows.UI.Color fadeForegroundColor = CAColor.FromString("#AA000000");

        public CAAudioFadeView()
        {
            this.InitializeComponent();
        }

        public void Update()
        {
            CanasFade.Invalidate();
        }

        private void CanasFade_Draw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            CanvasDrawingSession ds = args.DrawingSession;
            int width = (int)sender.ActualWidth;
            int height = (int)sender.ActualHeight;

            // The path runs along the top, down the right side, curves up to df2, runs back along
            // the top to df1 and curves down to the bottom left. This encloses the two corner
            // areas that get filled.
            var pathBuilder = new CanvasPathBuilder(ds);
            pathBuilder.BeginFigure(0, 0);
            pathBuilder.AddLine(width, 0);
            pathBuilder.AddLine(width, height);
            pathBuilder.AddQuadraticBezier(
                new System.Numerics.Vector2(width, height * 0.1f),
                new System.Numerics.Vector2(df2, 0));
            pathBuilder.AddLine(df1, 0);
            pathBuilder.AddQuadraticBezier(
                new System.Numerics.Vector2(0, height * 0.10f),
                new System.Numerics.Vector2(0, height));
            pathBuilder.AddLine(0, 0);
            pathBuilder.EndFigure(CanvasFigureLoop.Closed);

            CanvasGeometry path = CanvasGeometry.CreatePath(pathBuilder);
            ds.FillGeometry(path, 0, 0, fadeForegroundColor);
        }
    }
}
