/*
 * Shapes a narrow-band sound. An equalizer boosts bands 4 to 6 and cuts every other band, and then
 * a limiter, a small reverb with a decay of 0.8 and a final limiter are appended in that order.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.Filter
{
    using Windows.Media.Audio;

    internal class CAAudioFilterEffectRadio : CAAudioFilterEffect
    {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node)
        {
            var equalizer = new EqualizerEffectDefinition(graph);
            for (int f = 0; f < equalizer.Bands.Count; ++f)
            {
                // The first and last branches set the same 0.126, about −18 dB, so only indexes 4,
                // 5 and 6 differ, at 4, about +12 dB.
                if (f < 2)
                    equalizer.Bands[f].Gain = 0.126;
                else if (f >= 4 && f <= 6)
                    equalizer.Bands[f].Gain = 4;
                else
                    equalizer.Bands[f].Gain = 0.126;
            }
            node.EffectDefinitions.Add(equalizer);

            // Smacks down any remaining loud popping peaks or high spikes
            var limiter = new LimiterEffectDefinition(graph);
            limiter.Release = 5;
            node.EffectDefinitions.Add(limiter);

            var radioEcho = new EchoEffectDefinition(graph);
            radioEcho.WetDryMix = 0.15;

            // Small closet reverb
            var reverb = new ReverbEffectDefinition(graph);
            reverb.RoomSize = 15;
            reverb.DecayTime = 0.8;
            reverb.HighEQCutoff = 5;     // Shut off upper highs in the tail
            reverb.WetDryMix = 0.20;
            node.EffectDefinitions.Add(reverb);

            // Final safety limiter
            var finalLimiter = new LimiterEffectDefinition(graph);
            finalLimiter.Release = 20;
            node.EffectDefinitions.Add(finalLimiter);
        }
    }
}
