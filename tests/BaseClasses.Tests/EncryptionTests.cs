/*
 * Checks that EncryptString's output differs from the plain text, and that DecryptString restores
 * the text only with the same key.
 */
using Obvoto.BaseClasses;
using Xunit;

namespace BaseClasses.Tests
{
	public class EncryptionTests
	{
		[Fact]
		public void EncryptString_RoundTrips_OnlyWithTheSameKey()
		{
			string encrypted = Encryption.EncryptString("key:secret äö", "first key");
			Assert.NotEqual("key:secret äö", encrypted);
			Assert.Equal("key:secret äö", Encryption.DecryptString(encrypted, "first key"));
			// A wrong key must not give back the plain text; no other particular result is
			// required.
			Assert.NotEqual("key:secret äö", Encryption.DecryptString(encrypted, "other key"));
			// text that is no Base64 cipher text gives no plain text
			Assert.Equal("", Encryption.DecryptString("not base64!", "first key"));
		}
	}
}
