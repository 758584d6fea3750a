/*
 * Alternately passes and silences runs of delay + 1 samples: with delay 250, samples 1–251 pass,
 * 252–502 are muted, and so on. The mute flag is read before phase resets, and the state carries
 * across calls on one instance.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.Filter
{
    class CAAudioCutOutFilter : CAAudioFilter
    {

        int phase = 0;

        int chance = 0;

        int delay = 0;
        bool isCutOut = false;

        public CAAudioCutOutFilter(int chance, int delay)
        {
            this.delay = phase = delay;
            this.chance = chance;
        }

        protected override float Next(float lInSample)
        {
            phase--;

            float mute = isCutOut ? 0 : 1;

            if (phase < 0)
            {
                phase = this.delay;

                isCutOut = !isCutOut;
            }

            lInSample = lInSample * mute;
            return lInSample;
        }

    }
}
