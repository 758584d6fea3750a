/*
 * Adds one reverb with room size 50, decay time 2.0 and wet-dry mix 0.4, and changes nothing else
 * on the node.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.Filter
{
    using Windows.Media.Audio;

    internal class CAAudioFilterEffectReverb : CAAudioFilterEffect
    {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node)
        {
            var reverb = new ReverbEffectDefinition(graph);
            reverb.RoomSize = 50;
            reverb.DecayTime = 2.0;
            reverb.WetDryMix = 0.4;

            node.EffectDefinitions.Add(reverb);
        }
    }
}
