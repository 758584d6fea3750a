using System;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio;
using Stop_Motion_Studio.Store;
using Stop_Motion_Studio.UI;
using StopMotionStudio.Util;

namespace StopMotionStudio.Store
{
	/// <summary>
	/// The activation panel. It stays open, and the program locked, until the licence server has
	/// accepted a key; only then is the key stored.
	/// </summary>
	public sealed partial class CAActivateViewController : UserControl
	{
		/// <summary>
		/// The secure-storage key of the accepted licence key.
		/// </summary>
		public static readonly string identifier = "stopmotionstudio_product_key";

		private const string BrandIdentifier = "stopmotion_brand_id";

		private CANavigationView mNavigationView;

		public CAActivateViewController()
		{
			this.InitializeComponent();
			CALocalize.Localize(LabelTitle);
			CALocalize.Localize(LabelDescription);
			CALocalize.Localize(KeyTextBox);
			CALocalize.Localize(ActivateButton);
		}

		public void SetNavigationView(CANavigationView navigationView)
		{
			mNavigationView = navigationView;
			navigationView.canClose = false;
			navigationView.TitlebarVisibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Activated means a key the server accepted is stored and its last check-in did not
		/// revoke it. A key handed out by device management is sent to the server first.
		/// </summary>
		public static async Task<bool> CheckIfActivatedAsync()
		{
			string key = await new CASecureDataManager().GetSecureStringForKey(identifier);
			if (string.IsNullOrEmpty(key))
			{
				string managedKey = CAMDMLicenseManager.GetActivationKey();
				return managedKey != null && await ActivateAsync(managedKey);
			}
			string status = CADataManager.StringValueForKey("LastCheckInStatus", null);
			return status != LicenseStatus.Revoked.ToString() && status != LicenseStatus.Expired.ToString();
		}

		/// <summary>
		/// Sends the key to the licence server and stores it only when the server answers Valid.
		/// </summary>
		public static async Task<bool> ActivateAsync(string key)
		{
			try
			{
				if (await CALicenseCheckInService.ValidateInstallAsync(key) == LicenseStatus.Valid)
				{
					await new CASecureDataManager().SetSecureStringForKey(key, identifier);
					return true;
				}
			}
			catch (Exception ex)
			{
				DLog.Exception(ex);
			}
			return false;
		}

		/// <summary>
		/// The partner brand of this installation, or null for the standard program.
		/// </summary>
		public static string GetBrandID()
		{
			return GetBrandIDAsync().GetAwaiter().GetResult();
		}

		public static Task<string> GetBrandIDAsync()
		{
			return new CASecureDataManager().GetSecureStringForKey(BrandIdentifier);
		}

		private async void ActivateButton_Click(object sender, RoutedEventArgs e)
		{
			string key = KeyTextBox.Text.Trim();
			if (key.Length == 0)
			{
				return;
			}
			ActivateButton.IsEnabled = false;
			ActivateProgress.IsActive = true;
			bool activated = await ActivateAsync(key);
			ActivateProgress.IsActive = false;
			ActivateButton.IsEnabled = true;
			if (!activated)
			{
				LabelStatus.Text = CALocalize.Localize("The activation key could not be verified.");
				return;
			}
			mNavigationView.canClose = true;
			await mNavigationView.CloseAsync();
			CAActivateWelcomeViewController welcome = new CAActivateWelcomeViewController();
			welcome.XamlRoot = App.Window.Content.XamlRoot;
			await welcome.ShowAsync();
		}
	}
}
