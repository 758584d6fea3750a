/*
 * Plays the file at 0.9 speed and stacks a 15 ms echo with feedback 0.8 and a 5 ms echo with
 * feedback 0.6, whose fast repeats give a ringing tone. An equalizer then strongly boosts only
 * bands 5 and 6, and a limiter comes last, acting on the boosted signal.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.Filter
{
    using Windows.Media.Audio;
    internal class CAAudioFilterEffectRobot : CAAudioFilterEffect
    {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node)
        {
            node.PlaybackSpeedFactor = 0.9;
            var halfDelay = new EchoEffectDefinition(graph);
            halfDelay.Delay = 15; halfDelay.Feedback = 0.8; halfDelay.WetDryMix = 0.7;
            node.EffectDefinitions.Add(halfDelay);
            
            var echo = new EchoEffectDefinition(graph);
            echo.Delay = 5.0; echo.Feedback = 0.6; echo.WetDryMix = 0.4;
            node.EffectDefinitions.Add(echo);
            
            var robotEq = new EqualizerEffectDefinition(graph);
            // A gain of 7.94 is about +18 dB and 0.126 is about −18 dB.
            for(int f=0; f<robotEq.Bands.Count; f++) robotEq.Bands[f].Gain = (f==5 || f==6) ? 7.94 : 0.126;
            node.EffectDefinitions.Add(robotEq);
            
            var robotLimit = new LimiterEffectDefinition(graph);
            robotLimit.Release = 5;
            node.EffectDefinitions.Add(robotLimit);
        }
    }
}
