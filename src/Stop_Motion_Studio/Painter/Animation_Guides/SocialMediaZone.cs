using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Windows.UI;
using static Microsoft.Graphics.Canvas.Geometry.CanvasPathBuilder;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    /// <summary>
    /// Zonas seguras por plataforma. Proporciones relativas al área dada (W x H).
    /// </summary>
    internal struct SocialMediaZone
    {
        public string Label;
        public double Left, Top, Right, Bottom; // fracciones del área

        /// <summary>
        /// Each fraction is an inset from that edge. Example: Left 0.1 and Right 0.2 on a 1000-wide
        /// area at X 0 give X 100 and width 700.
        /// </summary>
        public Rect ToRect(Rect r)
        {
            return new Rect(
                r.X + Left * r.Width,
                r.Y + Top * r.Height,
                (1 - Left - Right) * r.Width,
                (1 - Top - Bottom) * r.Height);
        }
    }
}
