namespace Obvoto.BaseClasses
{
	public static partial class Common
	{
		/// <summary>
		/// The sign-in of one account at a service: its name and its key and secret, which are
		/// kept encrypted with the caller's encryption key. Public fields, so that settings can
		/// store it as XML.
		/// </summary>
		public class AccessToken
		{
			public string name = "";
			public string displayName = "";
			public string encryptedkey = "";
			public string encryptedsecret = "";

			public AccessToken()
			{
			}

			public AccessToken(string key, string secret, string name, string displayName, string encryptionKey)
			{
				UpdateAccessToken(key, secret, name, displayName, encryptionKey);
			}

			public void UpdateAccessToken(string key, string secret, string name, string displayName, string encryptionKey)
			{
				encryptedkey = key == null ? "" : Encryption.EncryptString(key, encryptionKey);
				encryptedsecret = secret == null ? "" : Encryption.EncryptString(secret, encryptionKey);
				this.name = name;
				this.displayName = displayName;
			}

			public string DecryptKey(string encryptionKey)
			{
				return Encryption.DecryptString(encryptedkey, encryptionKey);
			}

			public string DecryptSecrect(string encryptionKey)
			{
				return Encryption.DecryptString(encryptedsecret, encryptionKey);
			}
		}
	}
}
