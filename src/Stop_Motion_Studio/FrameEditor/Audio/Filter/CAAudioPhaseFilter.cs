/*
 * Multiplies each sample by a sine gain between 0 and 1 that repeats every `delay` samples. The
 * phase resets once it reaches delay.
 */
using System;

namespace Stop_Motion_Studio.FrameEditor.Audio.Filter;

class CAAudioPhaseFilter : CAAudioFilter
{
    private int phase;
    private float delay;

    public CAAudioPhaseFilter(float delay)
    {
        this.delay = delay;
    }

    protected override float Next(float lInSample)
    {
        phase++;
        float lA = (float)(Math.Sin(phase / (double)delay * Math.PI * 2.0) * 0.5 + 0.5);
        if (phase >= delay)
        {
            phase = 0;
        }
        return lInSample * lA;
    }
}
