/*
 * Fetches a single preview image with a 500 ms timeout, decodes the bytes into a SoftwareBitmap
 * and hands it to the callback. Every preview command shares the constant key "Preview".
 */
using calvirix.stopmotionstudio.log;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Windows.Graphics.Imaging;

namespace StopMotionStudio.Capture.RemoteCamera.Commands;

internal class CARemoteCameraGetPreviewCommand : CARemoteCameraCommand
{
	private Action<SoftwareBitmap> mPreviewAction;
	public CARemoteCameraGetPreviewCommand(CARemoteCamera camera, string remoteCameraURL, Action<SoftwareBitmap> action)
		: base(camera, remoteCameraURL, null)
	{
		mPreviewAction = action;
	}

	public override string CommandKey => "Preview";

	public async override Task<bool> ExecuteAsync()
	{
		try
		{
			using HttpClient httpClient = new HttpClient();
			// When the timeout is hit, HttpClient raises TaskCanceledException, which derives from
			// OperationCanceledException and is caught below.
			TimeSpan timeout = TimeSpan.FromMilliseconds(500);
			httpClient.Timeout = timeout;

			Uri r = new Uri(("http://" + this.mRemoteCameraURL + "/preview"), UriKind.Absolute);
			byte[] response = await httpClient.GetByteArrayAsync(r);

			InMemoryRandomAccessStream ras = new InMemoryRandomAccessStream();
			DataWriter dataWriter = new DataWriter(ras);
			dataWriter.WriteBytes(response);
			await dataWriter.StoreAsync();
			// Writing leaves the stream position at the end, so it must be rewound before the
			// decoder reads the stream.
			ras.Seek(0);
			BitmapDecoder d = await BitmapDecoder.CreateAsync(ras);
			SoftwareBitmap l = await d.GetSoftwareBitmapAsync();
			mPreviewAction(l);
			ras = null;
		}


		catch (OperationCanceledException)
		{
			// Expected behavior
			// Do nothing
		}
		catch (Exception e)
		{
			DLog.Debug(e.Message);
			return false;
		}
		// A timed-out request also reaches this line, so it returns true although no bitmap was
		// delivered.
		return true;
	}
}
