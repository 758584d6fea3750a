using System;

namespace calvirix.stopmotionstudio.util
{
    public static class CAGeometry
    {
        /// <summary>
        /// The size of the given area with the given aspect ratio (width / height): an area of
        /// 19200 at 16:9 gives about 184.8 x 103.9.
        /// </summary>
        public static CASize CalculateMaxSize(double area, double aspectRatio)
        {
            double height = Math.Sqrt(area / aspectRatio);
            double width = height * aspectRatio;
            return new CASize(width, height);
        }
    }
}
