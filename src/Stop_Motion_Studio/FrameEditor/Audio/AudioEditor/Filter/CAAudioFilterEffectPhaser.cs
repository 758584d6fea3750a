/*
 * Appends two short echoes of 4.5 ms and 5.2 ms, whose repeats overlap the dry signal within a few
 * milliseconds, then an equalizer and a light reverb, and doubles the outgoing gain.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.Filter
{
    using Windows.Media.Audio;

    internal class CAAudioFilterEffectPhaser : CAAudioFilterEffect
    {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node)
        {
            var echo1 = new EchoEffectDefinition(graph);
            echo1.Delay = 4.5; echo1.Feedback = 0.6; echo1.WetDryMix = 0.5;
            node.EffectDefinitions.Add(echo1);
            // A linear gain of 2.0 is about +6 dB.
            node.OutgoingGain = 2.000;
            var echo2 = new EchoEffectDefinition(graph);
            echo2.Delay = 5.2; echo2.Feedback = 0.5; echo2.WetDryMix = 0.5;
            node.EffectDefinitions.Add(echo2);

            var equalizer = new EqualizerEffectDefinition(graph);
            for (int f = 0; f < equalizer.Bands.Count; ++f)
            {
                // Bands 4 and 5 get 4, about +12 dB, and every other band stays at 1, which leaves
                // it unchanged.
                if (f == 4 || f == 5)
                    equalizer.Bands[f].Gain = 4;
                else
                    equalizer.Bands[f].Gain = 1;
            }
            node.EffectDefinitions.Add(equalizer);

            var reverb = new ReverbEffectDefinition(graph);
            reverb.RoomSize = 30; reverb.WetDryMix = 0.20;
            node.EffectDefinitions.Add(reverb);
        }
    }
}
