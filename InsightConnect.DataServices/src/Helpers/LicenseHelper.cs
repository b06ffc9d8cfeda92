using System.Security.Cryptography;

namespace InsightConnect.DataServices.Helpers;

/// <summary>
/// Opens licence files sealed with a passphrase. Layout: salt (16 bytes), nonce (12), tag (16),
/// then the AES-256-GCM ciphertext; the key is PBKDF2-SHA256 of the passphrase and salt.
/// </summary>
public class LicenseHelper
{
	private const int SaltSize = 16;
	private const int NonceSize = 12;
	private const int TagSize = 16;
	private const int KeySize = 32;
	private const int Iterations = 100_000;
	private const int HeaderSize = SaltSize + NonceSize + TagSize;

	/// <summary>
	/// Returns the plain content. A file not sealed with this passphrase, altered or too short
	/// fails the tag check and throws a CryptographicException; nothing is returned for it.
	/// </summary>
	public byte[] DecryptFile(string filePath, string passphrase)
	{
		var content = File.ReadAllBytes(filePath);
		if (content.Length < HeaderSize)
			throw new CryptographicException("The licence file is too short to be sealed.");

		var salt = content.AsSpan(0, SaltSize);
		var nonce = content.AsSpan(SaltSize, NonceSize);
		var tag = content.AsSpan(SaltSize + NonceSize, TagSize);
		var cipherText = content.AsSpan(HeaderSize);

		var key = Rfc2898DeriveBytes.Pbkdf2(passphrase, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
		var plainText = new byte[cipherText.Length];
		using var aesGcm = new AesGcm(key, TagSize);
		aesGcm.Decrypt(nonce, cipherText, tag, plainText);

		return plainText;
	}
}
