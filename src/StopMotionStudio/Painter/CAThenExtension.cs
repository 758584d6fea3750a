using System;

namespace StopMotionStudio.Painter
{
    /// <summary>
    /// Runs a setup action on an object and hands the same object back, so an object can be set up
    /// inside an expression such as a list initializer.
    /// </summary>
    static class CAThenExtension
    {
        public static T Then<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }
    }
}
