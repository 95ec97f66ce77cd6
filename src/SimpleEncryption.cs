using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encryption of the protocol's messages: AES-256-CBC with PKCS7 padding, the key being the
/// SHA-256 of the shared key string (setting GAME_MESSAGE_KEY). A message is a random 16-byte IV
/// followed by the cipher text; the text form is that in Base64. The plain text is the message's
/// UTF-16 (little-endian) bytes, or UTF-8 where the caller says so.
/// </summary>
public static class SimpleEncryption
{
	private const string KEY_SETTING = "GAME_MESSAGE_KEY";
	private const string DEFAULT_KEY = "local-slots-message-key";

	private static byte[] _key;

	private static byte[] Key
	{
		get
		{
			if (_key == null)
			{
				string keyText = Environment.GetEnvironmentVariable(KEY_SETTING);
				_key = SHA256.HashData(Encoding.UTF8.GetBytes(string.IsNullOrEmpty(keyText) ? DEFAULT_KEY : keyText));
			}
			return _key;
		}
	}

	public static string Encrypt(string text)
	{
		return Convert.ToBase64String(EncryptBytes(text));
	}

	public static byte[] EncryptBytes(string text)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = Key;
			aes.GenerateIV();
			byte[] cipher = aes.EncryptCbc(Encoding.Unicode.GetBytes(text ?? string.Empty), aes.IV, PaddingMode.PKCS7);
			byte[] message = new byte[aes.IV.Length + cipher.Length];
			Buffer.BlockCopy(aes.IV, 0, message, 0, aes.IV.Length);
			Buffer.BlockCopy(cipher, 0, message, aes.IV.Length, cipher.Length);
			return message;
		}
	}

	/// <summary>
	/// Returns null when the text is not a message made with this key.
	/// </summary>
	public static string Decrypt(string message, bool utf8)
	{
		try
		{
			byte[] bytes = Convert.FromBase64String(message);
			if (bytes.Length < 32)
			{
				return null;
			}
			using (Aes aes = Aes.Create())
			{
				aes.Key = Key;
				byte[] iv = new byte[16];
				Buffer.BlockCopy(bytes, 0, iv, 0, 16);
				byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(bytes, 16, bytes.Length - 16), iv, PaddingMode.PKCS7);
				return utf8 ? Encoding.UTF8.GetString(plain) : Encoding.Unicode.GetString(plain);
			}
		}
		catch (Exception e)
		{
			FC.Debug.LogWarning("SimpleEncryption.Decrypt: " + e.Message);
			return null;
		}
	}
}
