/*
 * Multiplies every sample by a fixed factor, so 5 turns 0.1 into 0.5; values past ±1 are clamped
 * only at the final 16-bit conversion.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.Filter
{
    class CAAudioGainFilter : CAAudioFilter
    {
        private float mApmitude;

        public CAAudioGainFilter(float apmitude)
        {
            this.mApmitude = apmitude;
        }

        protected override float Next(float lInSample)
        {
            lInSample *= this.mApmitude;
            return lInSample;
        }
    }
}
