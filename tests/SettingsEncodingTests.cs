/*
 * Round-trips JSON text through AESKrypto, checks the cipher text is Base64, and expects
 * FormatException for non-Base64 input.
 */
using System;
using Xunit;

public class SettingsEncodingTests
{
	[Fact]
	public void EncryptedTextComesBackAndNonBase64IsRefused()
	{
		AESKrypto krypto = new AESKrypto();
		string encrypted = krypto.Encrypt("{\"coins\":120}");
		Convert.FromBase64String(encrypted);
		Assert.Equal("{\"coins\":120}", krypto.Decrypt(encrypted));
		Assert.Throws<FormatException>(() => krypto.Decrypt("not base64!"));
	}
}
