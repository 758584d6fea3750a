/*
 * Adds random noise to each sample: a uniform value in [-1, 1) plus the sample times a uniform
 * value in [-0.1, 0.1), both scaled by the amplitude.
 */
using calvirix.stopmotionstudio.log;

namespace Stop_Motion_Studio.FrameEditor.Audio.Filter;

class CAAudioNoiseFilter : CAAudioFilter
{
    private float mApmitude;
    System.Random random = new System.Random();

    public CAAudioNoiseFilter(float pApmitude)
    {
        mApmitude = pApmitude;
    }

    protected override float Next(float lInValue)
    {
        double lR1 = 2 * (random.NextDouble() - 0.5);
        double lR2 = 0.2 * (random.NextDouble() - 0.5);

        return (float)(lInValue + mApmitude * (lR1 + lInValue * lR2));
    }
}
