/*
 * Adds amplitude times the sample's magnitude raised to the power, keeping the sign: amplitude
 * 0.5, power 2 and sample -0.5 give -0.625.
 */
using System;

namespace Stop_Motion_Studio.FrameEditor.Audio.Filter;

class CAAudioWarmifyFilter : CAAudioFilter
{
    private float mPower;
    private float mApmitude;

    public CAAudioWarmifyFilter(float pApmitude, float pPower)
    {
        mApmitude = pApmitude;
        mPower = pPower;
    }

    protected override float Next(float lInSample)
    {
        return (float)(lInSample + mApmitude * (Math.Sign(lInSample) * Math.Pow(Math.Abs(lInSample), mPower)));
    }
}
