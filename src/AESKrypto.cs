/*
 * Encrypts and decrypts strings and byte arrays with a Rijndael cipher built from the static key
 * and vector. The string methods encode text as UTF-8 and wrap ciphertext in Base64, so
 * Decrypt(string) expects output of Encrypt(string). Every call ends in Transform, which pushes
 * the whole buffer through a CryptoStream into a MemoryStream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class AESKrypto
{
	private static byte[] key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
	private static byte[] vector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
	private ICryptoTransform encryptor, decryptor;
	private UTF8Encoding encoder;
	
	public AESKrypto()
	{
		RijndaelManaged rm = new RijndaelManaged();
		// The encryptor and decryptor are created once per instance and reused by every Transform
		// call.
		encryptor = rm.CreateEncryptor(key, vector);
		decryptor = rm.CreateDecryptor(key, vector);
		encoder = new UTF8Encoding();
	}
	
	public string Encrypt(string unencrypted)
	{
		return Convert.ToBase64String(Encrypt(encoder.GetBytes(unencrypted)));
	}
	
	public string Decrypt(string encrypted)
	{
		return encoder.GetString(Decrypt(Convert.FromBase64String(encrypted)));
	}
	
	public byte[] Encrypt(byte[] buffer)
	{
		return Transform(buffer, encryptor);
	}
	
	public byte[] Decrypt(byte[] buffer)
	{
		return Transform(buffer, decryptor);
	}
	
	protected byte[] Transform(byte[] buffer, ICryptoTransform transform)
	{
		MemoryStream stream = new MemoryStream();
		using (CryptoStream cs = new CryptoStream(stream, transform, CryptoStreamMode.Write))
		{
			cs.Write(buffer, 0, buffer.Length);
		}
		// ToArray is read only after the using block has disposed the CryptoStream, which flushes
		// the final padded block into the MemoryStream.
		return stream.ToArray();
	}
}
