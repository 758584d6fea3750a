using System.Reflection;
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
		private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		private const string Ns = "Stop_Motion_Studio.FrameEditor.Audio.";

		private static Type AppType(string name) => typeof(CANotificationManager).Assembly.GetType(Ns + name, true);

		private static object Call(object target, string method, params object[] args) =>
			target.GetType().GetMethod(method, Any).Invoke(target, args);

		private static float[] Filter(string name, float[] samples, params object[] ctorArgs) =>
			(float[])Call(Activator.CreateInstance(AppType("Filter." + name), ctorArgs), "Process", samples, CancellationToken.None);

		private static void Near(float[] expected, float[] actual)
		{
			Assert.Equal(expected.Length, actual.Length);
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
			Assert.Equal(1036, r.ReadInt32());
			Assert.Equal("WAVEfmt ", new string(r.ReadChars(8)));
			Assert.Equal(new object[] { 16, (short)1, (short)2, 44100, 176400, (short)4, (short)16 },
				new object[] { r.ReadInt32(), r.ReadInt16(), r.ReadInt16(), r.ReadInt32(), r.ReadInt32(), r.ReadInt16(), r.ReadInt16() });
			Assert.Equal("data", new string(r.ReadChars(4)));
			Assert.Equal(1000, r.ReadInt32());

			// LoadAsync reads these from a StorageFile; the same values are set here.
			object file = Activator.CreateInstance(wav);
			foreach (var (p, v) in new (string, object)[] { ("NumChannels", (short)2), ("SampleRate", 44100), ("BitsPerSample", (short)16), ("DataSize", 100_000) })
				wav.GetProperty(p).SetValue(file, v);
			Assert.Equal(88200L, Call(file, "GetDataOffsetForMs", 500));
			Assert.Equal(176L, Call(file, "GetDataOffsetForMs", 1));
			Assert.Equal(0L, Call(file, "GetDataOffsetForMs", -5));
			Assert.Equal(100_000L, Call(file, "GetDataOffsetForMs", 60_000));
		}

		[Fact]
		public void AmplitudeFiltersShapeEachSample()
		{
			Near(new[] { 0.5f, -1f }, Filter("CAAudioGainFilter", new[] { 0.25f, -0.5f }, 2f));
			Near(new[] { 0.15f, -0.05f, -0.15f }, Filter("CAAudioDistortFilter", new[] { 0.6f, -0.05f, -0.9f }, 0.15f));
			Near(new[] { -0.625f, 0f }, Filter("CAAudioWarmifyFilter", new[] { -0.5f, 0f }, 0.5f, 2f));
			float[] noise = Filter("CAAudioNoiseFilter", new float[1000], 0.1f);
			Assert.All(noise, s => Assert.InRange(s, -0.1f, 0.1f));
			Assert.Contains(noise, s => s != 0f);
		}

		[Fact]
		public void DelayFiltersCarryStateFromSampleToSample()
		{
			Near(new[] { 1f, 0f, 0.5f, 0f, 0.25f, 0f }, Filter("CAAudioReverbFilter", new[] { 1f, 0f, 0f, 0f, 0f, 0f }, 0.5f, 2));
			Near(new[] { 0.5f, 0.75f, 0.875f }, Filter("CAAudioLowPassFilter", new[] { 1f, 1f, 1f }, 0.5));
			Near(new[] { 1f, 0.5f, 0f, 0.5f, 1f }, Filter("CAAudioPhaseFilter", new[] { 1f, 1f, 1f, 1f, 1f }, 4f));
			Near(new[] { 1f, 1f, 1f, 0f, 0f, 0f, 1f }, Filter("CAAudioCutOutFilter", new[] { 1f, 1f, 1f, 1f, 1f, 1f, 1f }, 3, 2));
		}

		[Fact]
		public void PitchShiftResamplesAndChangesTheLength()
		{
			Near(new[] { 0f, 2f, 4f, 6f, 8f }, Filter("CAAudioPitchShiftFilter", new[] { 0f, 1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f }, 2f));
			Near(new[] { 0f, 0.5f, 1f, 1.5f, 2f, 2f }, Filter("CAAudioPitchShiftFilter", new[] { 0f, 1f, 2f }, 0.5f));
		}

		[Fact]
		public void ReverseTurnsSamplesAndStereoFramesAround()
		{
			float[] samples = { 1f, 2f, 3f, 4f, 5f };
			Assert.Same(samples, Filter("CAAudioReverseFilter", samples));
			Assert.Equal(new[] { 5f, 4f, 3f, 2f, 1f }, samples);

			// Effect 20 reverses the PCM bytes one 4-byte stereo frame at a time.
			byte[] pcm = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
			Call(Activator.CreateInstance(AppType("Filter.CAAudioFilter")), "ReverseByteBuffer", pcm);
			Assert.Equal(new byte[] { 9, 10, 11, 12, 5, 6, 7, 8, 1, 2, 3, 4 }, pcm);
		}

		[Fact]
		public void EffectChainRunsOnThePcmAsApplyFilterDoesIt()
		{
			object filter = Activator.CreateInstance(AppType("Filter.CAAudioFilter"));
			Type[] Chain(int effect) => ((System.Collections.IEnumerable)Call(filter, "GetFilterChainForEffect", effect)).Cast<object>().Select(f => f.GetType()).ToArray();
			Assert.Equal(new[] { AppType("Filter.CAAudioNoiseFilter"), AppType("Filter.CAAudioDistortFilter") }, Chain(2));
			Assert.Equal(new[] { AppType("Filter.CAAudioCutOutFilter"), AppType("Filter.CAAudioReverbFilter") }, Chain(16));
			Assert.Empty(Chain(0));
			Assert.Empty(Chain(21));

			// One stereo frame, left 16384 and right -32768, through effect 2 ("Broken": noise, then a 0.15 clip).
			object lr = Call(filter, "ConvertToStereoFloat", new byte[] { 0x00, 0x40, 0x00, 0x80 });
			var left = (float[])lr.GetType().GetField("Item1").GetValue(lr);
			var right = (float[])lr.GetType().GetField("Item2").GetValue(lr);
			Assert.Equal(new[] { 0.5f, -1f }, new[] { left[0], right[0] });
			foreach (object f in (System.Collections.IEnumerable)Call(filter, "GetFilterChainForEffect", 2))
				left = (float[])Call(f, "Process", left, CancellationToken.None);
			byte[] pcm = (byte[])Call(filter, "ConvertToByteStereo", left, new[] { -2f });
			Assert.Equal((short)4915, BitConverter.ToInt16(pcm, 0));
			Assert.Equal(short.MinValue, BitConverter.ToInt16(pcm, 2));
		}
	}
}
