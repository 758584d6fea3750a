/*
 * Sets one camera property by requesting the path "property?value". Its key includes the property
 * name, so commands for different properties keep distinct keys.
 */
using System;



namespace StopMotionStudio.Capture.RemoteCamera.Commands;

// Class for setting a specific camera setting
internal class CARemoteCameraSetPropertyCommand : CARemoteCameraCommand
{
	private string mProperty;
	private string mValue;
	public CARemoteCameraSetPropertyCommand(CARemoteCamera camera, string remoteCameraURL, string property, string value, Action<string> completionHandler)
		: base(camera, remoteCameraURL, completionHandler)
	{
		mProperty = property;
		mValue = value;
	}

	protected override string EncodeCommand()
	{
		// For example, property "iso" with value "200" encodes to "iso?200".
		return string.Format("{0}?{1}", mProperty, mValue);
	}

	public override string CommandKey => "Set Property:" + mProperty;
}
