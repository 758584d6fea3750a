/*
 * Shapes a narrow voice: an equalizer boosts bands 4 and 5 to 7.94, about +18 dB, and cuts the
 * rest. The outgoing gain is then doubled, and a limiter appended after the equalizer acts on the
 * boosted signal.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.Filter
{
    using Windows.Media.Audio;
    internal class CAAudioFilterEffectWalkieTalkie : CAAudioFilterEffect
    {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node)
        {
            var equalizer = new EqualizerEffectDefinition(graph);
            for (int f = 0; f < equalizer.Bands.Count; ++f)
            {
                // Bands 0 and 1 get 0.5, about −6 dB, which is a milder cut than the 0.126 given
                // to the remaining bands.
                if (f == 4 || f == 5)
                    equalizer.Bands[f].Gain = 7.94;
                else if (f < 2)
                    equalizer.Bands[f].Gain = 0.5; // Remove low bass
                else
                    equalizer.Bands[f].Gain = 0.126;
            }
            node.EffectDefinitions.Add(equalizer);
            node.OutgoingGain = 2.0;
            var walkieLimiter = new LimiterEffectDefinition(graph);
            walkieLimiter.Release = 10;
            node.EffectDefinitions.Add(walkieLimiter);
        }
    }
}
