/*
 * Stamps a ValidatingMessage's hash, serializes it to JSON and passes that to SimpleEncryption as
 * a string or bytes. Static helpers decrypt strings back into typed objects, logging and returning
 * null when decryption or JSON parsing yields nothing.
 */
using UnityEngine;

using JsonFx.Json;

public class EncryptedMessage : ValidatingMessage
{
	public EncryptedMessage()
	{
	}

	public string GetEncryptedMessage()
	{
		// Runs before serialization so the fresh hash is written into the JSON.
		this.SetHash();

		var json = JsonWriter.Serialize(this);
		return SimpleEncryption.Encrypt(json);
	}

	public byte[] GetEncryptedMessageBytes()
	{
		this.SetHash();

		var json = JsonWriter.Serialize(this);
		return SimpleEncryption.EncryptBytes(json);
	}

	static public string StaticGetDecryptedMessage(string msg)
	{
		string decrypted =  SimpleEncryption.Decrypt(msg, false);
		return decrypted;
	}

	static public T DecryptMessage<T>(string msg, bool utf8 = false) where T : class
	{
		var json = SimpleEncryption.Decrypt(msg, utf8);

		if (!string.IsNullOrEmpty(json))
		{
			var t = HelperMethods.ParseJson<T>(json);
			if (t == null)
			{
				FC.Debug.Log("ValidatingMessage Decrypt: decrypt success but json parse failed");
				return null;
			}
			return t;
		}
		else
		{
			FC.Debug.Log("ValidatingMessage Decrypt: decrypt failed. " + msg);
		}
		return null;
	}
}
