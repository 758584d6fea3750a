/*
 * Requests a full-size capture, decodes the returned bytes into a SoftwareBitmap and passes it to
 * the callback. Any failure, timeouts included, is logged and returns false.
 */
using System;
using System.Globalization;
using System.Net.Http;
using calvirix.stopmotionstudio.log;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.util;
using Windows.Storage.Streams;
using Windows.Graphics.Imaging;

namespace StopMotionStudio.Capture.RemoteCamera.Commands;

internal class CARemoteCameraTakePictureCommand : CARemoteCameraCommand
{
	private Action<SoftwareBitmap> mCaptureAction;
	private CASize mSize;
	public CARemoteCameraTakePictureCommand(CARemoteCamera camera, string remoteCameraURL, CASize size, Action<SoftwareBitmap> action)
		: base(camera, remoteCameraURL, null)
	{
		mCaptureAction = action;
		mSize = size;
	}

	public async override Task<bool> ExecuteAsync()
	{
		try
		{
			// No Timeout is set, so the default of 100 seconds applies, unlike the 500 ms used for
			// the preview.
			HttpClient httpClient = new HttpClient();
			// The invariant culture keeps locale separators out of the query. For example, 1920 by
			// 1080 gives "?Width=1920&Height=1080".
			String sizeRequest = string.Format(CultureInfo.InvariantCulture, "?Width={0}&Height={1}", mSize.Width, mSize.Height);
			Uri r = new Uri(("http://" + this.mRemoteCameraURL + "/capture" + sizeRequest), UriKind.Absolute);
			byte[] response = await httpClient.GetByteArrayAsync(r);
			InMemoryRandomAccessStream ras = new InMemoryRandomAccessStream();
			DataWriter dataWriter = new DataWriter(ras);
			dataWriter.WriteBytes(response);
			await dataWriter.StoreAsync();
			ras.Seek(0);
			BitmapDecoder d = await BitmapDecoder.CreateAsync(ras);
			SoftwareBitmap l = await d.GetSoftwareBitmapAsync();
			// A decode failure throws before this line, so the callback only ever receives a
			// decoded bitmap.
			mCaptureAction(l);
			ras = null;
		}
		catch (Exception e)
		{
			DLog.Debug(e.Message);
			return false;
		}
		return true;
	}

	public override string CommandKey => "Capture";
}
