/*
 * Feedback comb filter: each output is the input plus decay times the output numDelaySamples
 * earlier, kept in a circular buffer.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.Filter;

class CAAudioReverbFilter : CAAudioFilter
{
    private float[] delayBuffer;
    private float decay;
    private int delayBufferPos;

    public CAAudioReverbFilter(float decay, int numDelaySamples)
    {
        this.decay = decay;
        // numDelaySamples must be at least 1, since the first Next reads index 0.
        delayBuffer = new float[numDelaySamples];
    }

    protected override float Next(float lInSample)
    {
        // For example, with delay 3, decay 0.5 and a single 1 in silence, the outputs run 1, 0, 0,
        // 0.5, 0, 0, 0.25.
        float lIn = lInSample + decay * delayBuffer[delayBufferPos];
        delayBuffer[delayBufferPos] = lIn;

        delayBufferPos++;
        if (delayBufferPos == delayBuffer.Length)
        {
            delayBufferPos = 0;
        }

        return lIn;
    }
}
