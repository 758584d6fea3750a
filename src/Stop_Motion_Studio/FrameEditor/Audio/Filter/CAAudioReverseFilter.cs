/*
 * Reverses the sample buffer in place and returns the same array, so the caller's input buffer is
 * changed too.
 */
using System.Threading;

namespace Stop_Motion_Studio.FrameEditor.Audio.Filter;

class CAAudioReverseFilter : CAAudioFilter
{
    protected override float[] Process(float[] inputBuffer, CancellationToken ct = default)
    {
        ReverseArray(inputBuffer, ct);
        return inputBuffer;
    }

    protected static void ReverseArray(float[] array, CancellationToken ct = default)
    {
        // Swaps mirrored pairs up to the midpoint. An odd-length array leaves its middle sample in
        // place.
        for (int i = 0; i < array.Length / 2; i++)
        {
            // Cancellation is checked once every 65536 swaps.
            if (i % (1024 * 64) == 0)
            {
                ct.ThrowIfCancellationRequested();
            }
            (array[array.Length - 1 - i], array[i]) = (array[i], array[array.Length - 1 - i]);
        }
    }
}
