using System.Diagnostics;
using StopMotionStudio.Capture;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The camera command queue that every camera (remote, local, legacy, simulator) runs its work on.
	/// </summary>
	public class CaptureTests
	{
		private class RecordingCommand : CACameraCommand
		{
			private readonly string mKey;
			private readonly Func<Task<bool>> mRun;

			public RecordingCommand(string key, Func<Task<bool>> run)
			{
				mKey = key;
				mRun = run;
			}

			public override string CommandKey => mKey;

			public override Task<bool> ExecuteAsync() => mRun();
		}

		[Fact]
		public async Task ProcessorReplacesQueuedCommandWithSameKey()
		{
			var processor = new CACameraCommandProcessor();
			processor.Start();
			var ran = new List<string>();
			var gate = new TaskCompletionSource<bool>();
			var done = new TaskCompletionSource<bool>();

			processor.Post(new RecordingCommand("Capture", async () => { ran.Add("capture"); return await gate.Task; }));
			await Task.Delay(100);
			processor.Post(new RecordingCommand("Set Property:setISO", () => { ran.Add("iso 100"); return Task.FromResult(true); }));
			processor.Post(new RecordingCommand("Set Property:setZoomFactor", () => { ran.Add("zoom"); return Task.FromResult(true); }));
			processor.Post(new RecordingCommand("Set Property:setISO", () => { ran.Add("iso 400"); done.SetResult(true); return Task.FromResult(true); }));
			gate.SetResult(true);

			await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
			processor.Stop();
			Assert.Equal(new[] { "capture", "zoom", "iso 400" }, ran);
		}

		[Fact]
		public async Task ProcessorRunsIdleCommandOnlyWhileNoCommandRuns()
		{
			var processor = new CACameraCommandProcessor();
			int previews = 0;
			processor.IdleCommand = new RecordingCommand("Preview", () => { Interlocked.Increment(ref previews); return Task.FromResult(true); });
			processor.Start();
			await Task.Delay(300);
			Assert.True(Volatile.Read(ref previews) > 0);

			int duringCommand = -1;
			var done = new TaskCompletionSource<bool>();
			processor.Post(new RecordingCommand("Capture", async () =>
			{
				await Task.Delay(100);
				int before = Volatile.Read(ref previews);
				await Task.Delay(300);
				duringCommand = Volatile.Read(ref previews) - before;
				done.SetResult(true);
				return true;
			}));
			await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
			processor.Stop();
			Assert.Equal(0, duringCommand);
		}

		[Fact]
		public async Task ProcessorCoolsDownAfterFailedCommand()
		{
			var processor = new CACameraCommandProcessor();
			processor.Start();
			var clock = Stopwatch.StartNew();
			long failedAt = 0;
			long nextAt = 0;
			var done = new TaskCompletionSource<bool>();

			processor.Post(new RecordingCommand("status", () => { failedAt = clock.ElapsedMilliseconds; return Task.FromResult(false); }));
			processor.Post(new RecordingCommand("Capture", () => { nextAt = clock.ElapsedMilliseconds; done.SetResult(true); return Task.FromResult(true); }));

			await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
			processor.Stop();
			Assert.InRange(nextAt - failedAt, 450, 2000);
		}
	}
}
