/*
 * Colors the sound with an equalizer, then a reverb with room size 45 and decay 1.8, then a 120 ms
 * echo with low feedback, appended in that order.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.Filter
{
    using Windows.Media.Audio;

    internal class CAAudioFilterEffectTunnel : CAAudioFilterEffect
    {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node)
        {
            var equalizer = new EqualizerEffectDefinition(graph);
            for (int f = 0; f < equalizer.Bands.Count; ++f)
            {
                // Indexes 3 and 4 get 4, indexes above 6 get 0.2 and indexes below 2 get 0.5.
                // Indexes 2, 5 and 6 are never assigned and keep the equalizer's own gain.
                if (f == 3 || f == 4)
                    equalizer.Bands[f].Gain = 4; // Aggressive boost to create squelchy presence
                else if (f > 6)
                    equalizer.Bands[f].Gain = 0.2;
                else if (f < 2)
                    equalizer.Bands[f].Gain = 0.5;
            }
            node.EffectDefinitions.Add(equalizer);

            var reverb = new ReverbEffectDefinition(graph);
            reverb.RoomSize = 45;
            reverb.DecayTime = 1.8;
            reverb.HighEQCutoff = 5;
            reverb.WetDryMix = 0.45;
            node.EffectDefinitions.Add(reverb);

            var pulseEcho = new EchoEffectDefinition(graph);
            pulseEcho.Delay = 120;
            pulseEcho.Feedback = 0.2;
            pulseEcho.WetDryMix = 0.2;
            node.EffectDefinitions.Add(pulseEcho);
        }
    }
}
