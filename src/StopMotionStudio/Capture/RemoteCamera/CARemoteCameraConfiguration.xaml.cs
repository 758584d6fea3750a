/*
 * A dialog that edits the remote camera address stored under "remote_camera_url". The constructor
 * localizes the labels, loads the stored value and validates it, and shows the converted ID form
 * only when conversion succeeds. Every text change validates again and turns the Connect button on
 * or off. Connect converts the text back to URL form, stores it and closes the dialog.
 */
using calvirix.stopmotionstudio.util;
using CommunityToolkit.WinUI;
using Stop_Motion_Studio.Util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using StopMotionStudio.Util;


namespace StopMotionStudio.Capture.RemoteCamera;


public sealed partial class CARemoteCameraConfiguration : ContentDialog
{
	public CARemoteCameraConfiguration()
	{
		this.InitializeComponent();
		this.Title = CALocalize.Localize("Remote Camera");
		CALocalize.Localize(ConnectButton);
		CALocalize.Localize(HelpButton);
		CALocalize.Localize(CancelButton);
		this.remotecamera_configuration_url.Header = CALocalize.Localize("Enter address as shown in the remote camera app");
		var url = CADataManager.StringValueForKey("remote_camera_url", "192.168.0.1");
		// Validating here also sets the error text and the button state before the user types, so
		// a bad stored value opens with Connect disabled.
		var validIP = CheckInput(url);
		// An invalid stored value is shown raw so the user can correct it.
		this.remotecamera_configuration_url.Text = (validIP ? CAUtil.ConvertRemoteURLtoID(url) : url);
	}

	private void HelpButton_Click(object sender, RoutedEventArgs e)
	{
		CAHelpUtil.ShowHelpLink("remote_camera_help");
	}

	private void CancelButton_Click(object sender, RoutedEventArgs e)
	{
		this.Hide();
	}

	private void ConnectButton_Click(object sender, RoutedEventArgs args)
	{
		// Connect is only enabled after CheckInput got a non-null conversion of the current text.
		var url = CAUtil.ConvertRemoteIDtoURL(this.remotecamera_configuration_url.Text);
		CADataManager.SetObject(url, "remote_camera_url");

		this.Hide();
	}

	// Takes an IP address as an argument, returns true if valid IP format
	// and enables and disables the ConnectButton accordingly
	// Also returns an appropriate error message on the dialog if the
	// IP is invalid
	private bool CheckInput(string ipAddress)
	{
		// Validity rests only on whether the conversion returns non-null.
		if (CAUtil.ConvertRemoteIDtoURL(ipAddress) != null)
		{
			this.remotecamera_configuration_url.Description = null;
			this.ConnectButton.IsEnabled = true;
			return true;
		}

		this.remotecamera_configuration_url.Description =
			CALocalize.Localize("The URL entered is either badly formed or contains invalid characters.");
		this.ConnectButton.IsEnabled = false;
		return false;
	}

	private void remotecamera_configuration_url_TextChanged(object sender, TextChangedEventArgs e)
	{
		// The return value is ignored because only the side effects on the error text and button
		// matter here.
		this.CheckInput(this.remotecamera_configuration_url.Text);
	}
}
