/*
 * Tests for the camera command processor, the remote camera's HTTP requests, the USB and legacy
 * cameras' property mapping, and the XPC command. Processor tests post RecordingCommand instances
 * and check order, overlap and timing through shared counters and TaskCompletionSource signals,
 * each awaited with a timeout so a stall fails instead of hanging. Remote camera tests run a
 * loopback HTTP listener that records request paths and answers with a fixed body. Camera tests
 * use reflection to put prepared DirectShow property values into private fields, then read back
 * the modes and values the settings panels would see.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Capture.Legacy_Camera;
using StopMotionStudio.Capture;
using StopMotionStudio.Capture.LocalCamera;
using StopMotionStudio.Capture.RemoteCamera;
using StopMotionStudio.Capture.RemoteCamera.Commands;
using StopMotionStudio.Capture.XPC.Commands;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The camera command queue that every camera (remote, local, legacy, simulator) runs its work
	/// on, the remote camera's requests, and the mapping of DirectShow camera properties to the
	/// settings panels' scales.
	/// </summary>
	public class CaptureTests
	{
		/// <summary>
		/// Each test supplies the key and body, so the body can log its run, block on a gate or
		/// report failure by returning false.
		/// </summary>
		private class RecordingCommand : CACameraCommand
		{
			private readonly string mKey;
			private readonly Func<Task<bool>> mRun;

			public RecordingCommand(string key, Func<Task<bool>> run)
			{
				mKey = key;
				mRun = run;
			}

			/// <summary>
			/// The processor compares this key to find a queued command to replace, as
			/// ProcessorReplacesQueuedCommandWithSameKey shows.
			/// </summary>
			public override string CommandKey => mKey;

			public override Task<bool> ExecuteAsync() => mRun();
		}

		/// <summary>
		/// While Capture is blocked on the gate, three commands queue. The second setISO replaces
		/// the first, so "iso 100" never runs, and the expected order is capture, zoom, iso 400.
		/// </summary>
		[Fact]
		public async Task ProcessorReplacesQueuedCommandWithSameKey()
		{
			var processor = new CACameraCommandProcessor();
			processor.Start();
			var ran = new List<string>();
			var gate = new TaskCompletionSource<bool>();
			var done = new TaskCompletionSource<bool>();

			processor.Post(new RecordingCommand("Capture", async () => { ran.Add("capture"); return await gate.Task; }));
			// Gives the processor time to start Capture, so the other three are posted while it is
			// still running.
			await Task.Delay(100);
			processor.Post(new RecordingCommand("Set Property:setISO", () => { ran.Add("iso 100"); return Task.FromResult(true); }));
			processor.Post(new RecordingCommand("Set Property:setZoomFactor", () => { ran.Add("zoom"); return Task.FromResult(true); }));
			processor.Post(new RecordingCommand("Set Property:setISO", () => { ran.Add("iso 400"); done.SetResult(true); return Task.FromResult(true); }));
			// Releasing the gate ends Capture, and the processor then drains the queue.
			gate.SetResult(true);

			await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
			processor.Stop();
			Assert.Equal(new[] { "capture", "zoom", "iso 400" }, ran);
		}

		/// <summary>
		/// The idle Preview command repeats while nothing is queued. During Capture the preview
		/// count must not grow.
		/// </summary>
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
				// The first 100 ms lets any preview that began before Capture finish. Only the
				// count over the next 300 ms is measured.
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
		public async Task ProcessorWaitsForRunningIdleCommandBeforeCommand()
		{
			var processor = new CACameraCommandProcessor();
			int previewRunning = 0;
			// Without RunContinuationsAsynchronously, the awaiting test code could run inline
			// inside the preview command on the processor's thread.
			var previewStarted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			processor.IdleCommand = new RecordingCommand("Preview", async () =>
			{
				Volatile.Write(ref previewRunning, 1);
				previewStarted.TrySetResult(true);
				await Task.Delay(200);
				Volatile.Write(ref previewRunning, 0);
				return true;
			});
			processor.Start();
			await previewStarted.Task.WaitAsync(TimeSpan.FromSeconds(5));

			int overlap = -1;
			var done = new TaskCompletionSource<bool>();
			// Capture is posted while the preview is inside its 200 ms delay. Reading
			// previewRunning as 0 shows the processor waited for the preview to end.
			processor.Post(new RecordingCommand("Capture", () => { overlap = Volatile.Read(ref previewRunning); done.SetResult(true); return Task.FromResult(true); }));
			await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
			processor.Stop();
			Assert.Equal(0, overlap);
		}

		/// <summary>
		/// A command that returns false is followed by a pause. The next command must start at
		/// least 450 ms later, and 2000 ms bounds the wait.
		/// </summary>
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
			/// <summary>
		/// Answers every request on 127.0.0.1 with the given body and records the request paths.
		/// </summary>
		private static (HttpListener, string, List<string>) StartRemoteCameraStandIn(string body)
		{
			var listener = new HttpListener();
			var port = 0;
			// Binding port 0 makes the OS pick a free port. The probe is stopped so HttpListener
			// can take that port.
			using (var probe = new TcpListener(IPAddress.Loopback, 0))
			{
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			var paths = new List<string>();
			// GetContextAsync throws once the listener stops, and the catch then ends this loop.
			_ = Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = await listener.GetContextAsync(); } catch { return; }
					// The lock guards the list while this background loop adds to it.
					lock (paths) paths.Add(context.Request.RawUrl);
					var bytes = Encoding.UTF8.GetBytes(body);
					context.Response.StatusCode = 200;
					await context.Response.OutputStream.WriteAsync(bytes);
					context.Response.Close();
				}
			});
			// The address is returned in the dashed form that the tests pass through
			// CAUtil.ConvertRemoteIDtoURL.
			return (listener, $"127-0-0-1:{port}", paths);
		}

		/// <summary>
		/// Each property name becomes the request path and its argument the query string. Every
		/// callback receives the listener's body unchanged.
		/// </summary>
		[Fact]
		public async Task RemoteCameraSendsPropertyRequestsToTheEnteredAddressAndHandsBackTheStatus()
		{
			var (listener, enteredID, paths) = StartRemoteCameraStandIn("{\"REMOTE_CAMERA_PROTOCOL_VERSION\":1}");
			using (listener)
			{
				string address = CAUtil.ConvertRemoteIDtoURL(enteredID);
				var processor = new CACameraCommandProcessor();
				processor.Start();
				var replies = new List<string>();
				var done = new TaskCompletionSource<bool>();

				processor.Post(new CARemoteCameraSetPropertyCommand(null, address, "switchcamera", "position=1", r => replies.Add(r)));
				processor.Post(new CARemoteCameraSetPropertyCommand(null, address, "setISO", "iso=400", r => replies.Add(r)));
				processor.Post(new CARemoteCameraCommand(null, address, "status", r => { replies.Add(r); done.SetResult(true); }));

				await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
				processor.Stop();
				Assert.Equal(new[] { "/switchcamera?position=1", "/setISO?iso=400", "/status" }, paths);
				Assert.All(replies, r => Assert.Equal("{\"REMOTE_CAMERA_PROTOCOL_VERSION\":1}", r));
			}
		}

		[Fact]
		public async Task RemoteCameraFocusesTheCameraPointUnderATapOnAClockwiseRotatedPreview()
		{
			var (listener, enteredID, paths) = StartRemoteCameraStandIn("{\"REMOTE_CAMERA_PROTOCOL_VERSION\":1}");
			using (listener)
			{
				var camera = new CARemoteCamera(new CARemoteCameraCaptureSource(CAUtil.ConvertRemoteIDtoURL(enteredID), "Remote"));
				var processor = new CACameraCommandProcessor();
				processor.Start();
				// Reflection replaces the camera's private processor with this started one, so the
				// test can stop it afterwards.
				typeof(CARemoteCamera).GetField("mProcessor", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(camera, processor);
				camera.SetOrientation(CAImageOrientation.CAImageTransformRotate90);

				// Turned clockwise, the preview's top edge shows the camera's left edge.
				camera.FocusAtPoint(new CAPoint(0.25, 0));
				var clock = Stopwatch.StartNew();
				// The request arrives asynchronously, so the test polls the recorded paths for up
				// to 10 s.
				while (paths.Count == 0 && clock.ElapsedMilliseconds < 10000)
				{
					await Task.Delay(20);
				}
				processor.Stop();
				Assert.Equal(new[] { "/focusatpoint?X=0&Y=0.75" }, paths);
			}
		}

		[Fact]
		public async Task RemoteCameraCommandFailsWithoutCallingBackWhenNothingAnswers()
		{
			var (listener, enteredID, paths) = StartRemoteCameraStandIn("");
			string address = CAUtil.ConvertRemoteIDtoURL(enteredID);
			// With the listener stopped, nothing answers. ExecuteAsync must return false and skip
			// the callback.
			listener.Stop();
			bool called = false;

			bool result = await new CARemoteCameraCommand(null, address, "status", r => called = true).ExecuteAsync();

			Assert.False(result);
			Assert.False(called);
		}

		/// <summary>
		/// Walks up the base types until one declares the private field, so fields declared on a
		/// base class can be set too.
		/// </summary>
		private static void SetProperty(object camera, string field, CALegacyCameraProperty property)
		{
			Type type = camera.GetType();
			while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic) == null)
			{
				type = type.BaseType;
			}
			type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(camera, property);
		}

		/// <summary>
		/// Flags Auto|Manual give both exposure modes, and the current Manual flag reads as Locked.
		/// The value −1, the top of the −13..−1 range, is expected to read as 15.
		/// </summary>
		[Fact]
		public void UsbCameraTakesModesFromDirectShowFlags()
		{
			var camera = new CACaptureLocalUSBCamera(new CACaptureLocalCameraCaptureSource("usb-id", "USB Camera"));
			SetProperty(camera, "mExposureProperty", new CALegacyCameraProperty
			{
				Available = true, Min = -13, Max = -1, CurrentValue = -1, CanAuto = true,
				Flags = CALegacyCameraControlFlags.Auto | CALegacyCameraControlFlags.Manual,
				CurrentFlags = CALegacyCameraControlFlags.Manual
			});
			// Focus offers only the Auto flag.
			SetProperty(camera, "mFocusProperty", new CALegacyCameraProperty
			{
				Available = true, Min = 0, Max = 255, CurrentValue = 51, CanAuto = true,
				Flags = CALegacyCameraControlFlags.Auto, CurrentFlags = CALegacyCameraControlFlags.Auto
			});

			Assert.Equal(new[] { CAExposureMode.Locked, CAExposureMode.AutoExposure }, camera.GetSupportedExposureModes());
			Assert.Equal(CAExposureMode.Locked, camera.GetCurrentExposureMode());
			Assert.Equal(15f, camera.GetCurrentExposureCompensation());
			// Focus without manual control keeps the lens slider off and reports continuous auto.
			Assert.Equal(new[] { CAFocusMode.AutoFocus }, camera.GetSupportedFocusModes());
			Assert.Equal(CAFocusMode.ContinuousAutoFocus, camera.GetCurrentFocusMode());
			Assert.Equal(0f, camera.GetMaxLensPosition());
		}

		[Fact]
		public void UsbCameraReportsTheDaylightPresetItWasSetTo()
		{
			var camera = new CACaptureLocalUSBCamera(new CACaptureLocalCameraCaptureSource("usb-id", "USB Camera"));
			// 6000 is stored and read back unchanged.
			camera.SetWhiteBalanceValue(6000);
			Assert.Equal(6000, camera.GetWhiteBalanceValue());
		}

		[Fact]
		public void LegacyCameraReportsAutoWhiteBalanceAsTheAutoEntry()
		{
			var camera = new CALegacyCamera(new CACaptureLocalCameraCaptureSource("usb-id", "USB Camera"));
			SetProperty(camera, "mWhiteBalanceProperty", new CALegacyCameraProperty
			{
				Available = true, Min = 2800, Max = 6500, CurrentValue = 4600, CanAuto = true,
				Flags = CALegacyCameraControlFlags.Auto | CALegacyCameraControlFlags.Manual,
				CurrentFlags = CALegacyCameraControlFlags.Auto
			});
			// Key 1 is Auto and 0 Locked, as the white balance panel's icons have them.
			Assert.Equal(1, camera.GetWhiteBalanceValue());
			// Index 1 of the value list is the "Auto" label.
			Assert.Equal("Auto", camera.GetWhiteBalanceValues()[1]);
		}

		[Fact]
		public async Task XpcCommandHandsANullReplyWhenNoBridgeAnswers()
		{
			bool called = false;
			// called becomes true only if the callback receives null. With no bridge, ExecuteAsync
			// must also return false.
			var command = new CAXPCCameraCommand("Capture", 0, r => called = r == null);

			Assert.False(await command.ExecuteAsync());
			Assert.True(called);
		}
	}
}
