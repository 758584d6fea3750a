/*
 * Speeds playback to 1.2, so a 10-second clip lasts about 8.3 seconds, then appends echoes of 3, 5
 * and 30 ms with high feedback and doubles the outgoing gain.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.Filter
{
    using Windows.Media.Audio;
    internal class CAAudioFilterEffectSpace : CAAudioFilterEffect
    {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node)
        {
            node.PlaybackSpeedFactor = 1.2;
            
            var longEcho = new EchoEffectDefinition(graph);
            longEcho.Delay = 3.0; longEcho.Feedback = 0.85; longEcho.WetDryMix = 0.7;
            node.EffectDefinitions.Add(longEcho);
            
            var midEcho = new EchoEffectDefinition(graph);
            midEcho.Delay = 5.0; midEcho.Feedback = 0.8; midEcho.WetDryMix = 0.6;
            node.EffectDefinitions.Add(midEcho);
            
            var shortEcho = new EchoEffectDefinition(graph);
            shortEcho.Delay = 30; shortEcho.Feedback = 0.4; shortEcho.WetDryMix = 0.4;
            node.EffectDefinitions.Add(shortEcho);
            
            // A linear 2.0 is about +6 dB, and no limiter follows in this chain.
            node.OutgoingGain = 2.0;
        }
    }
}
