using System;
using System.IO.MemoryMappedFiles;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;

namespace StopMotionStudio.Capture.XPC.Commands {

	// Command for retrieving the frame preview from Viewfinder
	class CAXPCCameraGetPreviewCommand : CAXPCCameraCommand {

		/// <summary>
		/// Receives each decoded preview frame, or null when reading or decoding throws.
		/// </summary>
		private Action<SoftwareBitmap> mBitmapAction;

		// ZERO-COPY SHARED MEMORY FLAGS
		const byte STATUS_IDLE = 0;
		const byte STATUS_REQUEST = 1;
		const byte STATUS_WRITING = 2;
		const byte STATUS_READY = 3;

		public CAXPCCameraGetPreviewCommand(Action<SoftwareBitmap> action) : base("Preview", 0, null) {
			mBitmapAction = action;
		}


		/// <summary>
		/// Size of the shared block: a one-byte status flag at offset 0, an Int32 length at offset
		/// 1 and the image bytes from offset 5.
		/// </summary>
		static int MAX_SIZE = 6220812;

		/// <summary>
		/// Created once per process and shared by every preview command, so all of them read the
		/// same named block.
		/// </summary>
		private static readonly MemoryMappedFile _mmf = MemoryMappedFile.CreateOrOpen("Local\\StopMotionStudio_CanonEOSBridge_SharedPreview", MAX_SIZE);


		public override async Task<bool> ExecuteAsync() {
			try {
				using (MemoryMappedViewAccessor accessor = _mmf.CreateViewAccessor(0, MAX_SIZE)) {
					// 1. Signal the bridge to start capturing
					accessor.Write(0, STATUS_REQUEST);

					// 2. Poll for ultra-fast 1ms response
					int timeout = 0;
					while (accessor.ReadByte(0) != STATUS_READY) {
						await Task.Delay(1);
						// About 30 polls of at least 1ms each; returning false without resetting
						// the flag leaves the request byte set for the bridge.
						if (timeout++ > 30) return false; // 30ms timeout
					}

					// 3. Read exact image size dynamically
					int imgSize = accessor.ReadInt32(1);
					// A length that does not fit after the 5-byte header is skipped without
					// calling the action, and the status flag stays READY.
					if (imgSize <= 0 || imgSize > MAX_SIZE - 5) return true;

					// 4. Copy exactly once into a clean byte array
					byte[] imgBuffer = new byte[imgSize];
					// The image starts right after the flag byte and the Int32 length.
					accessor.ReadArray(5, imgBuffer, 0, imgSize);

					// Flag the frame memory as free again
					accessor.Write(0, STATUS_IDLE);

					// 5. Decode to SoftwareBitmap
					using (InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream()) {
						await stream.WriteAsync(imgBuffer.AsBuffer());
						// The decoder reads from the current position, so the stream is rewound
						// after writing.
						stream.Seek(0);

						var decoder = await BitmapDecoder.CreateAsync(stream);
						// Bgra8 with premultiplied alpha is the pixel layout the preview consumer
						// receives.
						SoftwareBitmap previewImage = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);

						mBitmapAction?.Invoke(previewImage);
					}
				}
			} catch (Exception ex) {
				calvirix.stopmotionstudio.log.DLog.Debug("Preview Decoding Error: " + ex.Message);
				mBitmapAction?.Invoke(null); // Fallback on failure
			}
			// Decode failures still return true; only a timeout returns false.
			return true;
		}
	}
}
