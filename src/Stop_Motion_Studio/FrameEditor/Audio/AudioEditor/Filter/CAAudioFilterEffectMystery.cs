/*
 * Gives a file input node a slowed, echoing sound. It plays the file at 0.9 speed, then appends in
 * this order an equalizer that alternates strong boost and cut, a limiter, echoes of 180 ms and
 * 500 ms, and a large reverb with a decay time of 4.0. The last step leaves the outgoing gain at
 * 1.0.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.Filter
{
    using Windows.Media.Audio;

    internal class CAAudioFilterEffectMystery : CAAudioFilterEffect
    {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node)
        {
            // A factor of 0.9 stretches a 10-second clip to about 11.1 seconds.
            node.PlaybackSpeedFactor = 0.9;
            var slowEcho = new EchoEffectDefinition(graph);
            slowEcho.Delay = 3; slowEcho.Feedback = 0.85; slowEcho.WetDryMix = 0.7;
            
            var eq = new EqualizerEffectDefinition(graph);
            // Even-index bands get 7.94, about +18 dB, and odd-index bands get 0.126, about −18
            // dB.
            for(int f=0; f<eq.Bands.Count; f++) eq.Bands[f].Gain = (f%2==0) ? 7.94 : 0.126;
            node.EffectDefinitions.Add(eq);
            node.OutgoingGain = 7.94;
            
            var limit = new LimiterEffectDefinition(graph);
            limit.Release = 1;
            node.EffectDefinitions.Add(limit);
            
            var echo1 = new EchoEffectDefinition(graph);
            echo1.Delay = 180; echo1.Feedback = 0.4; echo1.WetDryMix = 0.3;
            node.EffectDefinitions.Add(echo1);
            
            var echo2 = new EchoEffectDefinition(graph);
            echo2.Delay = 500; echo2.Feedback = 0.2; echo2.WetDryMix = 0.3;
            node.EffectDefinitions.Add(echo2);
            
            var reverb = new ReverbEffectDefinition(graph);
            reverb.RoomSize = 90; reverb.DecayTime = 4.0; reverb.WetDryMix = 0.5;
            node.EffectDefinitions.Add(reverb);
            
            node.OutgoingGain = 1.0;
        }
    }
}
