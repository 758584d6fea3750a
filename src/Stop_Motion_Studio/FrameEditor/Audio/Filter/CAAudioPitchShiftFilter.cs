/*
 * Resamples the whole buffer by linear interpolation. Output sample i reads input position i times
 * factor, and the output is input length divided by factor long.
 */
using System.Threading;

namespace Stop_Motion_Studio.FrameEditor.Audio.Filter;

class CAAudioPitchShiftFilter : CAAudioFilter
{
    private float factor;
    private float[] outputBuffer;

    public CAAudioPitchShiftFilter(float factor)
    {
        this.factor = factor;
        outputBuffer = new float[0];
    }

    protected override float[] Process(float[] inputBuffer, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // For example, 100 samples at factor 2 give 50 outputs, and at factor 0.5 they give 200.
        int lSampleLength = (int)(inputBuffer.Length / factor);
        float[] lOut = new float[lSampleLength];
        for (int i = 0; i < lSampleLength; i++)
        {
            // Every 32000 output samples, cancellation is checked and the completed percentage is
            // reported.
            if (i % 32000 == 0)
            {
                ct.ThrowIfCancellationRequested();
                UpdateProgress((int)(i / (float)lSampleLength * 100));
            }

            float lPointerToIStart = i * factor;
            int leftNeighbor = (int)lPointerToIStart;
            // The last input sample has no right neighbour, so it is copied as is. Positions past
            // the end stay zero.
            if (leftNeighbor >= inputBuffer.Length - 1)
            {
                if (leftNeighbor < inputBuffer.Length)
                {
                    lOut[i] = inputBuffer[leftNeighbor];
                }
                continue;
            }

            int rightNeighbor = leftNeighbor + 1;
            // For example, at factor 0.5, i = 3 reads position 1.5 and averages input samples 1
            // and 2.
            float x = lPointerToIStart - leftNeighbor;
            lOut[i] = (1.0f - x) * inputBuffer[leftNeighbor] + x * inputBuffer[rightNeighbor];
        }
        return lOut;
    }
}
