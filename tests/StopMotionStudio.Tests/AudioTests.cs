/*
 * Checks the audio code against small hand-worked inputs: the WAV header and its
 * millisecond-to-byte offsets, each sample filter, a clip's settings dictionary, the muxer's clip
 * placement and fade gain, recording names, and waveform peaks. The helpers below turn a type's
 * short name into a reflected instance and method call, so each test reads as input and expected
 * output. Only the muxer test writes files, into a fresh folder under the temp path; the others
 * work on arrays and memory streams.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.FrameEditor.Audio;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Util;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The audio classes are internal and their sample steps private or protected; the tests reach
	/// them by reflection, with the arrays ApplyFilter, the muxer and the waveform generator pass.
	/// </summary>
	public class AudioTests
	{
		/// <summary>
		/// Covers private, protected and static members alike, so Call finds a method whatever its
		/// access.
		/// </summary>
		private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		private const string Ns = "Stop_Motion_Studio.FrameEditor.Audio.";

		/// <summary>
		/// Passing true makes a missing or renamed type throw here instead of giving null.
		/// </summary>
		private static Type AppType(string name) => typeof(CANotificationManager).Assembly.GetType(Ns + name, true);

		private static object Call(object target, string method, params object[] args) =>
			target.GetType().GetMethod(method, Any).Invoke(target, args);

		/// <summary>
		/// The filter is made from its name under Filter. and the given constructor arguments, then
		/// Process runs on the samples with CancellationToken.None.
		/// </summary>
		private static float[] Filter(string name, float[] samples, params object[] ctorArgs) =>
			(float[])Call(Activator.CreateInstance(AppType("Filter." + name), ctorArgs), "Process", samples, CancellationToken.None);

		private static void Near(float[] expected, float[] actual)
		{
			Assert.Equal(expected.Length, actual.Length);
			// Four decimal places, so float rounding inside a filter does not fail a test.
			for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], actual[i], 4);
		}

		[Fact]
		public void WaveHeaderIs44kStereo16BitPcmAndDataOffsetsKeepFramesWhole()
		{
			Type wav = AppType("CAAudioWAVFile");
			var stream = new MemoryStream();
			wav.GetMethod("WriteWaveHeader").Invoke(null, new object[] { stream, 1000L, 44100, 2, 16 });

			Assert.Equal(44, stream.Length);
			var r = new BinaryReader(new MemoryStream(stream.ToArray()));
			Assert.Equal("RIFF", new string(r.ReadChars(4)));
			// The RIFF size counts the 36 header bytes after this field plus the 1000 data bytes:
			// 1036.
			Assert.Equal(1036, r.ReadInt32());
			Assert.Equal("WAVEfmt ", new string(r.ReadChars(8)));
			// Byte rate 176400 is 44100 samples × 2 channels × 2 bytes; block align 4 is one
			// stereo frame.
			Assert.Equal(new object[] { 16, (short)1, (short)2, 44100, 176400, (short)4, (short)16 },
				new object[] { r.ReadInt32(), r.ReadInt16(), r.ReadInt16(), r.ReadInt32(), r.ReadInt32(), r.ReadInt16(), r.ReadInt16() });
			Assert.Equal("data", new string(r.ReadChars(4)));
			Assert.Equal(1000, r.ReadInt32());

			// LoadAsync reads these from a StorageFile; the same values are set here.
			object file = Activator.CreateInstance(wav);
			foreach (var (p, v) in new (string, object)[] { ("NumChannels", (short)2), ("SampleRate", 44100), ("BitsPerSample", (short)16), ("DataSize", 100_000) })
				wav.GetProperty(p).SetValue(file, v);
			// At 176400 bytes a second, 500 ms is 88200 bytes; 1 ms is 176.4 bytes, expected as
			// 176, a whole 4-byte frame; a negative time gives 0 and a time past the data gives
			// DataSize.
			Assert.Equal(88200L, Call(file, "GetDataOffsetForMs", 500));
			Assert.Equal(176L, Call(file, "GetDataOffsetForMs", 1));
			Assert.Equal(0L, Call(file, "GetDataOffsetForMs", -5));
			Assert.Equal(100_000L, Call(file, "GetDataOffsetForMs", 60_000));
		}

		[Fact]
		public void AmplitudeFiltersShapeEachSample()
		{
			// Gain 2 doubles each sample; distort clips to ±0.15 and leaves -0.05, inside that
			// band, alone.
			Near(new[] { 0.5f, -1f }, Filter("CAAudioGainFilter", new[] { 0.25f, -0.5f }, 2f));
			Near(new[] { 0.15f, -0.05f, -0.15f }, Filter("CAAudioDistortFilter", new[] { 0.6f, -0.05f, -0.9f }, 0.15f));
			Near(new[] { -0.625f, 0f }, Filter("CAAudioWarmifyFilter", new[] { -0.5f, 0f }, 0.5f, 2f));
			// Noise added to silence must stay within ±0.1 and yet not be all zero.
			float[] noise = Filter("CAAudioNoiseFilter", new float[1000], 0.1f);
			Assert.All(noise, s => Assert.InRange(s, -0.1f, 0.1f));
			Assert.Contains(noise, s => s != 0f);
		}

		[Fact]
		public void DelayFiltersCarryStateFromSampleToSample()
		{
			// The impulse comes back every 2 samples at half the previous level.
			Near(new[] { 1f, 0f, 0.5f, 0f, 0.25f, 0f }, Filter("CAAudioReverbFilter", new[] { 1f, 0f, 0f, 0f, 0f, 0f }, 0.5f, 2));
			// Each output moves half the way from the previous output toward the input: 0.5, 0.75,
			// 0.875.
			Near(new[] { 0.5f, 0.75f, 0.875f }, Filter("CAAudioLowPassFilter", new[] { 1f, 1f, 1f }, 0.5));
			// On a constant input the level falls to 0 and is back at 1 after 4 samples.
			Near(new[] { 1f, 0.5f, 0f, 0.5f, 1f }, Filter("CAAudioPhaseFilter", new[] { 1f, 1f, 1f, 1f, 1f }, 4f));
			// Three samples pass, the next three are silenced, then sound resumes.
			Near(new[] { 1f, 1f, 1f, 0f, 0f, 0f, 1f }, Filter("CAAudioCutOutFilter", new[] { 1f, 1f, 1f, 1f, 1f, 1f, 1f }, 3, 2));
		}

		[Fact]
		public void PitchShiftResamplesAndChangesTheLength()
		{
			// Factor 2 keeps every second sample and halves the length; factor 0.5 doubles it with
			// midpoints, the last value repeated since nothing follows sample 2.
			Near(new[] { 0f, 2f, 4f, 6f, 8f }, Filter("CAAudioPitchShiftFilter", new[] { 0f, 1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f }, 2f));
			Near(new[] { 0f, 0.5f, 1f, 1.5f, 2f, 2f }, Filter("CAAudioPitchShiftFilter", new[] { 0f, 1f, 2f }, 0.5f));
		}

		[Fact]
		public void ReverseTurnsSamplesAndStereoFramesAround()
		{
			float[] samples = { 1f, 2f, 3f, 4f, 5f };
			// The filter reverses in place and returns the same array.
			Assert.Same(samples, Filter("CAAudioReverseFilter", samples));
			Assert.Equal(new[] { 5f, 4f, 3f, 2f, 1f }, samples);

			// Effect 20 reverses the PCM bytes one 4-byte stereo frame at a time.
			byte[] pcm = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
			Call(Activator.CreateInstance(AppType("Filter.CAAudioFilter")), "ReverseByteBuffer", pcm);
			// The three frames swap order while each frame's bytes keep theirs, so the 16-bit left
			// and right samples are not scrambled.
			Assert.Equal(new byte[] { 9, 10, 11, 12, 5, 6, 7, 8, 1, 2, 3, 4 }, pcm);
		}

			[Fact]
		public void EditedClipKeepsItsSettingsThroughTheProjectDictionary()
		{
			var clip = new CAAudioClip { Name = "Take", FileName = "record-1.m4a", Begin = 500, End = 2500, Volume = 0.4, FadeIn = 300, FadeOut = 200, Effect = 16, Pitch = 200, Type = CAAudioClip.AudioClipType.Recording };
			// Round trip through Encode and the dictionary constructor; Pitch comes back as a
			// double.
			var copy = new CAAudioClip(clip.Encode());
			Assert.Equal(new object[] { "Take", "record-1.m4a", 500, 2500, 0.4, 300, 200, 16, 200.0, CAAudioClip.AudioClipType.Recording },
				new object[] { copy.Name, copy.FileName, copy.Begin, copy.End, copy.Volume, copy.FadeIn, copy.FadeOut, copy.Effect, copy.Pitch, copy.Type });
			// The rendered name joins the source name without its extension, the effect and the
			// pitch.
			Assert.Equal("rendered_record-1_e16_p200.wav", copy.FileNameForRenderedAudio);

			var plain = new CAAudioClip(new CAAudioClip { FileName = "a.m4a" }.Encode());
			// Settings left at their defaults are not written to the dictionary.
			Assert.False(plain.Encode().ContainsKey("FADE_IN") || plain.Encode().ContainsKey("EFFECT"));
			Assert.False(plain.HasRenderedAudio);
			// A negative fade read from a dictionary becomes 0.
			Assert.Equal(0, new CAAudioClip(new Dictionary<string, object> { { "FADE_IN", -40 } }).FadeIn);
		}

		[Fact]
		public void MuxerPlacesEachClipOnceAtItsFirstFrameFlooredTo100Ms()
		{
			string path = Path.Combine(Path.GetTempPath(), "sms-audio-" + Guid.NewGuid().ToString("N"), "Mix.stopmotion");
			Directory.CreateDirectory(path);
			var frames = new CAFrameList();
			// Counted in expanded frames, frame 1 starts at index 2, frame 3 at 12 and frame 4 at
			// 13.
			int[] durations = { 2, 2, 8, 1, 1 };
			for (int i = 0; i < durations.Length; i++) frames.InsertFrame(i, new CAFrame(CAFrame.FrameType.FrameTypeImage) { duration = durations[i] });
			CAFileManager.WriteDictonaryToFile(frames.Encode(), Path.Combine(path, "frames.meta"), true);
			CAFileManager.WriteDictonaryToFile(new Dictionary<string, object> { { "RecordFPS", 12 } }, Path.Combine(path, "stopmotion.meta"), true);
			var project = new CAProject(path);
			project.LoadAsync().GetAwaiter().GetResult();
			CAFrameList list = project.GetFrameList();
			CAAudioClip a = new CAAudioClip { FileName = "a.m4a" }, b = new CAAudioClip { FileName = "b.m4a" };
			list.GetFrameAtIndex(1).Audio = a;
			list.GetFrameAtIndex(3).Audio = a;
			list.GetFrameAtIndex(4).Audio = b;

			// Expanded indices 2 and 13 at 12 fps: 167 ms and 1083 ms.
			object muxer = Activator.CreateInstance(AppType("CAAudioMuxer"));
			Call(muxer, "PrepareForProject", project);
			var clips = ((IEnumerable<CAAudioClip>)Call(muxer, "PrepareAudio")).ToList();
			// Clip a sits on frames 1 and 3 but comes out once, at frame 1, ahead of b.
			Assert.Equal(new[] { a, b }, clips);
			Assert.Equal(new[] { 100, 1000 }, clips.Select(c => c.TimeIndexInAudioTrack));
		}

		[Fact]
		public void RecordingIsListedUnderItsRecordingDate()
		{
			// GetUninitializedObject skips the view's constructor; only mProject is set before the
			// call.
			var chooser = RuntimeHelpers.GetUninitializedObject(AppType("Audiopicker.CAAudioChooserView"));
			chooser.GetType().GetField("mProject", Any).SetValue(chooser, new CAProject(Path.GetTempPath()));
			var clips = ((Task<List<CAAudioClip>>)Call(chooser, "GetAudioItemsInFolder", new List<string> { "record-2020-01-02-03-04-05.m4a" }, CAAudioClip.AudioClipType.Recording)).GetAwaiter().GetResult();
			// The date is read from the file name and shown in the current culture's short date
			// and time format.
			Assert.EndsWith(" " + new DateTime(2020, 1, 2, 3, 4, 5).ToString("g", System.Globalization.CultureInfo.CurrentCulture), Assert.Single(clips).Name);
		}

		[Fact]
		public void MixerGainRampsVolumeThroughFadeInAndFadeOut()
		{
			object muxer = Activator.CreateInstance(AppType("CAAudioMuxer"));
			object stream = Activator.CreateInstance(AppType("CAAudioMuxer+CAAudioPCMStream"), true);
			stream.GetType().GetField("audioClip").SetValue(stream, new CAAudioClip { Volume = 0.5, FadeIn = 1000, FadeOut = 500 });
			// The clip starts one second (44100 frames) into the track; Gain turns seconds into
			// the clip into a frame position at 44100 Hz.
			stream.GetType().GetProperty("StartFrame").SetValue(stream, 44100L);
			stream.GetType().GetProperty("TotalDurationMs").SetValue(stream, 3000);
			float Gain(double secondsIntoClip) => (float)Call(muxer, "CalculateCurrentGain", stream, (long)(44100 * (1 + secondsIntoClip)), 44100);
			// With volume 0.5: half way through the 1000 ms fade-in gives 0.25, full volume at 2
			// s, half way through the 500 ms fade-out that starts at 2.5 s gives 0.25, and past
			// the 3000 ms end gives 0.
			Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.25f, 0f }, new[] { Gain(0), Gain(0.5), Gain(2), Gain(2.75), Gain(3.5) });
		}

		[Fact]
		public void WaveformIsDownsampledToMagnitudesAndSlicedByTime()
		{
			var pcm = new MemoryStream();
			// Eight 16-bit samples make the 16 bytes passed as the data length.
			foreach (short s in new short[] { 0, 5, -32768, 3, -7, 8, 9, 10 }) pcm.Write(BitConverter.GetBytes(s));
			short[] Peaks(int count)
			{
				pcm.Position = 0;
				return (short[])Call(Activator.CreateInstance(AppType("CAWaveformGenerator")), "GetFromAudioDataFromStream", new BinaryReader(pcm), 16L, count);
			}
			// Each point is a sample's magnitude, and -32768 comes out as 32767; with 4 points the
			// values match samples 0, 2, 4 and 6, with 3 points samples 0, 2 and 5.
			Assert.Equal(new short[] { 0, 32767, 7, 9 }, Peaks(4));
			Assert.Equal(new short[] { 0, 32767, 8 }, Peaks(3));

			// UpdateWaveformData reads the mixed track's length from its music properties.
			var provider = new CAAudioWaveDataProvider();
			provider.SetWaveformData(new short[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });
			// Ten points over 50 ms make 5 ms a point.
			typeof(CAAudioWaveDataProvider).GetField("mDurationinMS", Any).SetValue(provider, 50);
			// 10 to 30 ms selects points 2 to 5; 40 to 90 ms runs past the end and stops at the
			// last point; an empty range gives nothing.
			Assert.Equal(new short[] { 3, 4, 5, 6 }, provider.GetWaveformData(10, 30));
			Assert.Equal(new short[] { 9, 10 }, provider.GetWaveformData(40, 90));
			Assert.Empty(provider.GetWaveformData(30, 30));
		}
	}
}
