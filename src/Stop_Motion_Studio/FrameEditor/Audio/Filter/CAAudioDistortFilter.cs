/*
 * Hard-clips each sample to ±THRESHOLD while keeping its sign: with 0.15, -0.4 becomes -0.15 and
 * 0.1 passes unchanged.
 */
using System;
using System.Linq;

namespace Stop_Motion_Studio.FrameEditor.Audio.Filter
{
    class CAAudioDistortFilter : CAAudioFilter
    {
        private float THRESHOLD;

        public CAAudioDistortFilter(float mAlpha)
        {
            this.THRESHOLD = mAlpha;
        }

        protected override float Next(float lInSample)
        {
            return System.Math.Sign(lInSample) * Math.Min(Math.Abs(lInSample), THRESHOLD);
        }

    }
}
