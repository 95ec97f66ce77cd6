/*
 * Hashes a message string that subclasses define, appending rid after a comma when rid is
 * non-zero, and SetHash stores the result. ValidateMessage recomputes the hash and compares it,
 * also checks rid when an expected id is given, and logs details on a mismatch.
 */
using UnityEngine;
using System.Text;

using JsonFx.Json;

// Hash / digest to validate messages
public class ValidatingMessage
{
	public ValidatingMessage()
	{
	}

	public string hash { get; set; }
	public int rid { get; set; }

	// override this
	virtual public string GetHashMessage()
	{
		return string.Empty;
	}

	private string GetHashMessageInternal()
	{
		string message = null;
		if (rid != 0)
		{
			// For a message "a" and rid 7, the hashed text is "a,7".
			message = string.Format("{0},{1}", GetHashMessage(), rid);
		}
		else
		{
			message = GetHashMessage();
		}
		return message;
	}

	public string GetHash()
	{
		string message = GetHashMessageInternal();
		// Hashes the UTF-16 bytes, so the side that checks must hash the same string with the same
		// encoding.
		byte[] data = Encoding.Unicode.GetBytes(message);
		return SimpleHash.Hash(data);
	}

	public void SetHash()
	{
		hash = GetHash();
	}

	public bool ValidateMessage(int expectedRandomId = 0)
	{
		string validatedHash = GetHash();

		string errorFieldName = string.Empty;
		if (hash != validatedHash)
		{
			errorFieldName = "hash";
		}
		else
		{
			if (expectedRandomId != 0 && expectedRandomId != rid)
			{
				errorFieldName = "rid";
			}
			else
			{
				return true;
			}
		}

		FC.Debug.LogErrorFormat("ValidateMessage failed: type({0}), kind({1}), clientGameVersion({2}), rid({3} vs {4}), hash({5} vs {6}), internalHash({7})", GetType().Name, errorFieldName, 51, expectedRandomId, rid, hash, validatedHash, GetHashMessageInternal());
		return false;
	}
}
