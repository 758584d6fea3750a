using System;

namespace calvirix.stopmotionstudio.util
{
    public static class CAMath
    {
        private const double EPSILON = 0.001;

        /// <summary>
        /// True when a and b differ by less than 0.001, so ratios such as 16.0 / 9 and a stored
        /// 1.7777 count as the same.
        /// </summary>
        public static bool CompareNearlyEqual(double a, double b)
        {
            return Math.Abs(a - b) < EPSILON;
        }
    }
}
