using System;
using System.Collections.Generic;
using System.Numerics;

namespace calvirix.stopmotionstudio.util
{
    /// <summary>
    /// A point in pixels. Stored points are fractions of the canvas size, so they fit any canvas.
    /// </summary>
    public class CAPoint
    {
        public double X { get; }
        public double Y { get; }

        public CAPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Reads an encoded [x, y] pair of canvas fractions; on a 1000 x 800 canvas, [0.5, 0.25]
        /// gives (500, 200).
        /// </summary>
        public CAPoint(List<object> encoded, CASize canvasSize)
        {
            X = Convert.ToDouble(encoded[0]) * canvasSize.Width;
            Y = Convert.ToDouble(encoded[1]) * canvasSize.Height;
        }

        public Vector2 AsVector2
        {
            get { return new Vector2((float)X, (float)Y); }
        }

        /// <summary>
        /// The point as [x / width, y / height], the form the constructor reads back.
        /// </summary>
        public object EncodeWithCanvasSize(CASize canvasSize)
        {
            return new object[] { X / canvasSize.Width, Y / canvasSize.Height };
        }
    }
}
