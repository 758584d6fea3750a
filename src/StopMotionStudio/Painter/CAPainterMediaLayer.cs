/*
 * Declares a layer subclass that adds nothing to CAPainterLayer, so it keeps the base defaults,
 * such as the Drawing type and icon.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using System.Numerics;
using System.Runtime.CompilerServices;
using Windows.Foundation;
using Windows.Graphics.Effects;

namespace StopMotionStudio.Painter
{
    class CAPainterMediaLayer : CAPainterLayer
    {
        public CAPainterMediaLayer(CASize size) : base(size)
        {

        }
    }
}
