/*
 * Base for remote camera commands sent as HTTP GET requests. ExecuteAsync builds the path through
 * the overridable EncodeCommand, and SendCommand requests it from the camera's host. It passes the
 * response body as text to the optional completion handler. Subclasses override EncodeCommand, or
 * the whole ExecuteAsync, along with CommandKey.
 */
using calvirix.stopmotionstudio.log;
using System;
using System.Net.Http;


using System.Threading.Tasks;

namespace StopMotionStudio.Capture.RemoteCamera.Commands;

internal class CARemoteCameraCommand : CACameraCommand
{
	protected CARemoteCamera mCamera;
	protected string mRemoteCameraURL;
	protected Action<string> mCompletionHandler;
	/// <summary>
	/// With the three-argument constructor this stays empty, so the request goes to the root path
	/// and CommandKey is empty.
	/// </summary>
	protected string mCommand = "";
	public CARemoteCameraCommand(CARemoteCamera camera, string remoteCameraURL, Action<string> completionHandler)
	{
		mCamera = camera;
		mRemoteCameraURL = remoteCameraURL;
		mCompletionHandler = completionHandler;
	}

	public CARemoteCameraCommand(CARemoteCamera camera, string remoteCameraURL, string command, Action<string> completionHandler)
	{
		mCamera = camera;
		mRemoteCameraURL = remoteCameraURL;
		mCompletionHandler = completionHandler;
		mCommand = command;
	}

	/// <summary>
	/// A plain command is keyed by its path, so a repeated status request replaces the queued one.
	/// </summary>
	public override string CommandKey => mCommand;

	public async override Task<bool> ExecuteAsync()
	{
		var c = EncodeCommand();
		return await SendCommand(c);
	}

	protected virtual string EncodeCommand()
	{
		return mCommand;
	}

	protected async Task<bool> SendCommand(string command)
	{
		try
		{
			HttpClient httpClient = new HttpClient();
			// A malformed host makes the Uri constructor throw, and the general catch below turns
			// that into false.
			Uri r = new Uri(("http://" + this.mRemoteCameraURL + "/" + command));
			HttpResponseMessage response = await httpClient.GetAsync(r);
			string l = await response.Content.ReadAsStringAsync();
			// The status code is not checked, so the handler receives the body of error responses
			// too.
			if (mCompletionHandler != null) mCompletionHandler(l);
		}
		catch (HttpRequestException e)
		{
			DLog.Debug(e.Message);
			return false;
		}
		catch (Exception e)
		{
			DLog.Debug(e.Message);
			return false;
		}
		// True only means the request finished and the body was read.
		return true;
	}
}
