using System;

namespace calvirix.stopmotionstudio.util
{
    /// <summary>
    /// A width and height in pixels. Two sizes are equal when both sides are equal.
    /// </summary>
    public class CASize
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public CASize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// A new 0 x 0 size on every read, so a caller that changes it changes no other.
        /// </summary>
        public static CASize Empty
        {
            get { return new CASize(0, 0); }
        }

        /// <summary>
        /// Compares the areas: positive when b is larger than a, negative when it is smaller,
        /// 0 when they match. Compare(projectSize, imageSize) > 0 means the image is larger than
        /// the project.
        /// </summary>
        public static int Compare(CASize a, CASize b)
        {
            return (b.Width * b.Height).CompareTo(a.Width * a.Height);
        }

        public static bool operator ==(CASize a, CASize b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a is null || b is null)
            {
                return false;
            }
            return a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(CASize a, CASize b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is CASize other && this == other;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Width, Height);
        }

        public override string ToString()
        {
            return string.Format("{0}x{1}", Width, Height);
        }
    }
}
