using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Message digests of the game's protocol: Hash is the SHA-256 of the bytes as lower-case hex
/// (what ValidatingMessage signs with and the server checks); GetHashCode folds the same digest
/// into 32 bits for seeding the shared random generator.
/// </summary>
public static class SimpleHash
{
	public static string Hash(byte[] data)
	{
		byte[] digest = SHA256.HashData(data);
		var sb = new StringBuilder(digest.Length * 2);
		for (int i = 0; i < digest.Length; i++)
		{
			sb.Append(digest[i].ToString("x2"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// The first four bytes of the SHA-256, big-endian.
	/// </summary>
	public static uint GetHashCode(byte[] data)
	{
		byte[] digest = SHA256.HashData(data);
		return ((uint)digest[0] << 24) | ((uint)digest[1] << 16) | ((uint)digest[2] << 8) | digest[3];
	}
}
