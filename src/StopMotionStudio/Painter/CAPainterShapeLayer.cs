/*
 * Defines a painter layer that is a text layer preset to show a single character in a shape font,
 * sized from the layer's width. It reports itself as a Shape layer, with its own default name and
 * icon.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Linq;
using Windows.Foundation;

using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI;
using Windows.UI;
using Windows.Graphics.Capture;
using System.Numerics;
using Microsoft.Graphics.Canvas;
using Stop_Motion_Studio.Util;
using System.Linq.Expressions;
using System.Reflection.Metadata;
using Microsoft.UI.Xaml.Data;
using System.Reflection.PortableExecutable;

namespace StopMotionStudio.Painter
{
    internal class CAPainterShapeLayer: CAPainterTextLayer
    {

        public CAPainterShapeLayer(CASize size): base(size)
        {
            this.SetText("(");
            // The font size is a quarter of the layer width but never below 25: a width of 80
            // gives 20, which is raised to 25, while a width of 400 gives 100.
            this.SetTextFontSize(Math.Max(25, size.Width * 0.25));
            this.SetTextFont("CarrBalloons");
        }

        /// <summary>
        /// Returns true and does nothing else on a double tap.
        /// </summary>
        public override bool HandleDoubleTapped()
        {
            return true;
        }


        public override CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayerType.Shape;
        }
        public override String GetDefaultLayerName()
        {
            return "Shape";
        }
        public override Stop_Motion_Studio.Util.CAIconProvider.CAIcon GetLayerIcon()
        {
            return Stop_Motion_Studio.Util.CAIconProvider.CAIcon.ShapeChatbox;
        }
    }
}
