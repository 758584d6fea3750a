namespace StopMotionStudio.Painter
{
    /// <summary>
    /// A layer's transform state kept for undo: translation X and Y, scale S, width W and height H.
    /// </summary>
    internal record k<T1, T2, T3, T4, T5>(T1 X, T2 Y, T3 S, T4 W, T5 H);
}
