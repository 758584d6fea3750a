/*
 * One-pole smoothing that starts from 0: each output is alpha × input + (1 − alpha) × previous
 * output, so with alpha 0.7 a constant input of 1 yields 0.7, 0.91, then 0.973.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.Filter
{
    class CAAudioLowPassFilter : CAAudioFilter
    {
        private double mValue;
        private double mAlpha;

        public CAAudioLowPassFilter(double mAlpha)
        {
            this.mAlpha = mAlpha;

        }

        protected override float Next(float lSample)
        {
            mValue = mAlpha * lSample + (1 - mAlpha) * mValue;
            return (float)mValue;
        }
    }
}
