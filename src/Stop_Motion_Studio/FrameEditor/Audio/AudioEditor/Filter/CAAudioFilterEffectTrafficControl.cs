namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.Filter
{
    using Windows.Media.Audio;

    internal class CAAudioFilterEffectTrafficControl : CAAudioFilterEffect
    {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node)
        {
            var equalizer = new EqualizerEffectDefinition(graph);
            for (int f = 0; f < equalizer.Bands.Count; ++f)
            {
                // Bands 3 through 6 are boosted to 4. Every other band is halved to 0.5 (about -6
                // dB).
                if (f >= 3 && f <= 6)
                    equalizer.Bands[f].Gain = 4;
                else
                    equalizer.Bands[f].Gain = 0.5;
            }
            node.EffectDefinitions.Add(equalizer);

            // Reverb bounces the sound inside the tower walls and metal windows.
            var tempReverb = new ReverbEffectDefinition(graph);
            tempReverb.RoomSize = 65;
            tempReverb.DecayTime = 2.5;
            tempReverb.HighEQCutoff = 3; // Cut off upper frequencies in reflection
            tempReverb.WetDryMix = 0.35;
            node.EffectDefinitions.Add(tempReverb);

            // A pulse echo creates the "boom... boom... boom" wash natural to radar washes.
            var pulseEcho = new EchoEffectDefinition(graph);
            pulseEcho.Delay = 220;
            pulseEcho.Feedback = 0.15;
            pulseEcho.WetDryMix = 0.2;
            node.EffectDefinitions.Add(pulseEcho);
        }
    }
}
