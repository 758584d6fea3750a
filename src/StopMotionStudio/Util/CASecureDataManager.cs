using System;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using Windows.Security.Credentials;

namespace StopMotionStudio.Util
{
	/// <summary>
	/// Keeps secrets such as the licence key in the user's Windows credential locker, one entry
	/// per key.
	/// </summary>
	public class CASecureDataManager
	{
		private const string Resource = "StopMotionStudio";

		/// <summary>
		/// Returns null when nothing is stored under the key or the locker can't be read.
		/// </summary>
		public Task<string> GetSecureStringForKey(string key)
		{
			return Task.Run(() =>
			{
				try
				{
					PasswordCredential credential = new PasswordVault().Retrieve(Resource, key);
					credential.RetrievePassword();
					return credential.Password;
				}
				catch (Exception ex)
				{
					DLog.Debug("No secure value for " + key + ": " + ex.Message);
					return null;
				}
			});
		}

		public Task SetSecureStringForKey(string value, string key)
		{
			return Task.Run(() => new PasswordVault().Add(new PasswordCredential(Resource, key, value)));
		}
	}
}
