/*
 * Presets that configure an AudioFileInputNode inside a Windows AudioGraph. The abstract base
 * declares one method, and each subclass sets some mix of playback speed, outgoing gain and effect
 * definitions such as echo, reverb, equalizer and limiter. Definitions are appended to
 * node.EffectDefinitions, so anything already on the node stays, and applying a preset twice adds
 * its definitions twice.
 */
using Windows.Media.Audio;

namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor.Filter {
    /// <summary>
    /// The caller owns the graph and the node; an implementation only changes node settings and
    /// constructs definitions bound to the given graph.
    /// </summary>
    internal abstract class CAAudioFilterEffect {
        internal abstract void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node);
    }
    /// <summary>
    /// Speeds playback up by half, stacks a short echo and a longer one with a lightly mixed
    /// reverb, and doubles the outgoing gain.
    /// </summary>
    class CAAudioFilterEffectAlien : CAAudioFilterEffect {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node) {
            // A factor of 1.5 plays the file 50 percent faster, which also shortens its duration.
            node.PlaybackSpeedFactor = 1.5;
            var echo1 = new EchoEffectDefinition(graph);
            echo1.Delay = 8;
            echo1.Feedback = 0.5;
            echo1.WetDryMix = 0.8;
            node.EffectDefinitions.Add(echo1);
            var echo2 = new EchoEffectDefinition(graph);
            echo2.Delay = 60;
            echo2.Feedback = 0.3;
            echo2.WetDryMix = 0.6;
            node.EffectDefinitions.Add(echo2);
            var reverb = new ReverbEffectDefinition(graph);
            reverb.RoomSize = 20;
            reverb.WetDryMix = 0.2;
            node.EffectDefinitions.Add(reverb);
            node.OutgoingGain = 2;
        }
    }
    /// <summary>
    /// Plays slightly slower through two short echoes, an equalizer that boosts only the bands at
    /// index 5 and 6, and a limiter, then doubles the outgoing gain.
    /// </summary>
    class CAAudioFilterEffectAndroid : CAAudioFilterEffect {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node) {
            node.PlaybackSpeedFactor = 0.9;
            var echo3 = new EchoEffectDefinition(graph);
            echo3.Delay = 25;
            echo3.Feedback = 0.8;
            echo3.WetDryMix = 0.7;
            node.EffectDefinitions.Add(echo3);
            var echo4 = new EchoEffectDefinition(graph);
            echo4.Delay = 5;
            echo4.Feedback = 0.6;
            echo4.WetDryMix = 0.4;
            node.EffectDefinitions.Add(echo4);
            var unNice = new EqualizerEffectDefinition(graph);
            // 7.94 is the boost value and 0.126 the cut value used throughout these presets.
            for (int i = 0; i < unNice.Bands.Count; ++i) {
                if (i == 5 || i == 6) {
                    unNice.Bands[i].Gain = 7.94;
                } else {
                    unNice.Bands[i].Gain = 0.126;
                }
            }
            node.EffectDefinitions.Add(unNice);
            var randomEffect = new LimiterEffectDefinition(graph);
            randomEffect.Release = 5;
            node.EffectDefinitions.Add(randomEffect);
            node.OutgoingGain = 2;
        }
    }
    /// <summary>
    /// Adds two long echoes only; playback speed and outgoing gain stay as the node has them.
    /// </summary>
    class CAAudioFilterEffectBounce : CAAudioFilterEffect {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node) {
            var echo3 = new EchoEffectDefinition(graph);
            echo3.Delay = 250;
            echo3.Feedback = 0.4;
            echo3.WetDryMix = 0.5;
            node.EffectDefinitions.Add(echo3);
            var echo4 = new EchoEffectDefinition(graph);
            echo4.Delay = 150;
            echo4.Feedback = 0.3;
            echo4.WetDryMix = 0.4;
            node.EffectDefinitions.Add(echo4);
        }
    }
    /// <summary>
    /// Applies an equalizer shaped by band index, a short high-feedback echo, a long echo and a
    /// reverb with a large room size and a DecayTime of 6, then raises the outgoing gain to 4.
    /// </summary>
    class CAAudioFilterEffectBroken : CAAudioFilterEffect {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node) {
            var eq = new EqualizerEffectDefinition(graph);
            // Indices below 4 are cut, 4 through 7 are left at gain 1, and 8 and above are
            // boosted.
            for (var i = 0; i < eq.Bands.Count; ++i) {
                if (i < 8) {
                    if (i < 4) {
                        eq.Bands[i].Gain = 0.126;
                    } else {
                        eq.Bands[i].Gain = 1;
                    }
                } else {
                    eq.Bands[i].Gain = 7.94;
                }
            }
            node.EffectDefinitions.Add(eq);
            var echo = new EchoEffectDefinition(graph);
            echo.Delay = 17;
            echo.Feedback = 0.7;
            echo.WetDryMix = 0.5;
            node.EffectDefinitions.Add(echo);
            var echo2 = new EchoEffectDefinition(graph);
            echo2.Delay = 600;
            echo2.Feedback = 0.3;
            echo2.WetDryMix = 0.4;
            node.EffectDefinitions.Add(echo2);
            var reverb = new ReverbEffectDefinition(graph);
            reverb.RoomSize = 100;
            reverb.DecayTime = 6;
            reverb.WetDryMix = 0.3;
            node.EffectDefinitions.Add(reverb);
            node.OutgoingGain = 4;
        }
    }
    /// <summary>
    /// Builds an alternating equalizer, a limiter and a long echo, and halves the outgoing gain.
    /// </summary>
    class CAAudioFilterEffectChoppy : CAAudioFilterEffect {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node) {
            var echo = new EchoEffectDefinition(graph);
            echo.Delay = 3;
            echo.Feedback = 0.85;
            echo.WetDryMix = 0.7;
            var unNice = new EqualizerEffectDefinition(graph);
            for (int i = 0; i < unNice.Bands.Count; ++i) {
                // Even indices are boosted and odd ones cut, so neighbouring bands alternate.
                if ((i % 2) == 0) {
                    unNice.Bands[i].Gain = 7.94;
                } else {
                    unNice.Bands[i].Gain = 0.126;
                }
            }
            node.EffectDefinitions.Add(unNice);
            var randomEffect = new LimiterEffectDefinition(graph);
            randomEffect.Release = 1;
            node.EffectDefinitions.Add(randomEffect);
            var echo2 = new EchoEffectDefinition(graph);
            echo2.Delay = 180;
            echo2.Feedback = 0.4;
            echo2.WetDryMix = 0.3;
            node.EffectDefinitions.Add(echo2);
            node.OutgoingGain = 0.5;
        }
    }
    /// <summary>
    /// Applies a strong echo, a limiter with a high Loudness setting and an equalizer favouring low
    /// indices, then cuts the outgoing gain to a quarter.
    /// </summary>
    class CAAudioFilterEffectDistorted : CAAudioFilterEffect {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node) {
            var echo = new EchoEffectDefinition(graph);
            echo.Delay = 120;
            echo.Feedback = 0.6;
            echo.WetDryMix = 0.8;
            node.EffectDefinitions.Add(echo);
            var randomEffect = new LimiterEffectDefinition(graph);
            randomEffect.Release = 10;
            randomEffect.Loudness = 1000;
            node.EffectDefinitions.Add(randomEffect);
            var unNice = new EqualizerEffectDefinition(graph);
            for (int i = 0; i < unNice.Bands.Count; ++i) {
                // Indices above 7 are cut and indices below 3 are set to 4; indices 3 through 7
                // keep the gain the definition was created with.
                if (i > 7) {
                    unNice.Bands[i].Gain = 0.126;
                } else if (i < 3) {
                    unNice.Bands[i].Gain = 4;
                }
            }
            node.EffectDefinitions.Add(unNice);
            node.OutgoingGain = 0.25;
        }
    }
    /// <summary>
    /// Adds a single mild echo with low feedback; nothing else on the node changes.
    /// </summary>
    class CAAudioFilterEffectEcho : CAAudioFilterEffect {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node) {
            var echo = new EchoEffectDefinition(graph);
            echo.Delay = 160;
            echo.Feedback = 0.15;
            echo.WetDryMix = 0.3;
            node.EffectDefinitions.Add(echo);
        }
    }
    /// <summary>
    /// Plays at three quarters speed through a short, high-feedback echo and the same alternating
    /// equalizer as Choppy, at half the outgoing gain.
    /// </summary>
    class CAAudioFilterEffectElectricity : CAAudioFilterEffect {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node) {
            node.PlaybackSpeedFactor = 0.75;
            var echo2 = new EchoEffectDefinition(graph);
            echo2.Delay = 15;
            echo2.Feedback = 0.8;
            echo2.WetDryMix = 0.9;
            node.EffectDefinitions.Add(echo2);
            var unNice = new EqualizerEffectDefinition(graph);
            for (int i = 0; i < unNice.Bands.Count; ++i) {
                if ((i % 2) == 0) {
                    unNice.Bands[i].Gain = 7.94;
                } else {
                    unNice.Bands[i].Gain = 0.126;
                }
            }
            node.EffectDefinitions.Add(unNice);
            node.OutgoingGain = 0.5;
        }
    }
    /// <summary>
    /// Plays at three quarters speed with a very short echo, a medium echo and a limiter, and
    /// doubles the outgoing gain.
    /// </summary>
    class CAAudioFilterEffectEvil : CAAudioFilterEffect {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node) {
            node.PlaybackSpeedFactor = 0.75;
            var echo1 = new EchoEffectDefinition(graph);
            echo1.Delay = 2.4;
            echo1.Feedback = 0.8;
            echo1.WetDryMix = 0.5;
            node.EffectDefinitions.Add(echo1);
            var eq1 = new EqualizerEffectDefinition(graph);
            for (int i = 0; i < eq1.Bands.Count; ++i) {
                // Indices 2, 5 and 8 get the boost value, and every other index gets the cut
                // value.
                switch (i) {
                    case 2:
                    case 5:
                    case 8:
                        eq1.Bands[i].Gain = 7.94;
                        break;
                    default:
                        eq1.Bands[i].Gain = 0.126;
                        break;
                }
            }
            var echo2 = new EchoEffectDefinition(graph);
            echo2.Delay = 85;
            echo2.Feedback = 0.5;
            echo2.WetDryMix = 0.3;
            node.EffectDefinitions.Add(echo2);
            node.OutgoingGain = 2;
            var randomEffect = new LimiterEffectDefinition(graph);
            randomEffect.Release = 1;
            node.EffectDefinitions.Add(randomEffect);
        }
    }
    /// <summary>
    /// Adds a medium echo, then an equalizer that cuts every band from index 5 upward and leaves
    /// lower bands at their initial gain.
    /// </summary>
    class CAAudioFilterEffectFrog : CAAudioFilterEffect {
        internal override void ApplyEffectPresets(AudioGraph graph, AudioFileInputNode node) {
            var echo1 = new EchoEffectDefinition(graph);
            echo1.Delay = 40;
            echo1.Feedback = 0.7;
            echo1.WetDryMix = 0.6;
            node.EffectDefinitions.Add(echo1);
            var eq = new EqualizerEffectDefinition(graph);
            for (int i = 5; i < eq.Bands.Count; ++i) {
                eq.Bands[i].Gain = 0.126;
            }
            node.EffectDefinitions.Add(eq);
        }
    }
}
