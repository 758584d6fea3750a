namespace StopMotionStudio.Util
{
    /// <summary>
    /// A run of indexes: location is the first index, length the count.
    /// </summary>
    public struct NSRange
    {
        public int location;
        public int length;

        public NSRange(int location, int length)
        {
            this.location = location;
            this.length = length;
        }
    }
}
