/*
 * Encrypts text with a passphrase and reverses it. Encrypt draws a fresh 32-byte salt and a fresh
 * 32-byte IV, and stretches the passphrase into a 32-byte key with PBKDF2 over that salt. It then
 * encrypts with Rijndael in CBC mode with 256-bit blocks and returns Base64 of salt, IV and
 * ciphertext joined in that order. Decrypt reads the same layout back, so both methods must keep
 * the same sizes, iteration count and cipher settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;


public static class GALRINIA_Cypher
{


	private const int Keysize = 256;

	/// <summary>
	/// PBKDF2 iteration count. Changing it derives different keys, so text encrypted earlier would
	/// no longer decrypt.
	/// </summary>
	private const int DerivationIterations = 1000;

	public static string Encrypt(string plainText, string passPhrase)
	{
		byte[] saltBytes = Generate256BitsOfRandomEntropy();
		byte[] ivBytes = Generate256BitsOfRandomEntropy();
		byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
		Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(passPhrase, saltBytes, DerivationIterations);
		byte[] keyBytes = password.GetBytes(32);
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			// Keysize sets the block size to 256 bits, or 32 bytes, which is why the IV is 32
			// bytes. PKCS7 pads to that size, so 10 plaintext bytes become 32 cipher bytes, and
			// the Base64 output encodes 32 + 32 + 32 = 96 bytes as 128 characters.
			rijndaelManaged.BlockSize = Keysize;
			rijndaelManaged.Mode = CipherMode.CBC;
			rijndaelManaged.Padding = PaddingMode.PKCS7;
			using (ICryptoTransform transform = rijndaelManaged.CreateEncryptor(keyBytes, ivBytes))
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
					{
						cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
						cryptoStream.FlushFinalBlock();
						byte[] cipherTextBytes = saltBytes;
						cipherTextBytes = cipherTextBytes.Concat(ivBytes).ToArray<byte>();
						cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray<byte>();
						memoryStream.Close();
						cryptoStream.Close();
						return Convert.ToBase64String(cipherTextBytes);
					}
				}
			}
		}
	}

	public static string Decrypt(string cipherText, string passPhrase)
	{
		byte[] cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
		// These offsets mirror Encrypt: bytes 0 to 31 are the salt, 32 to 63 the IV, and
		// everything after is ciphertext.
		byte[] saltBytes = cipherTextBytesWithSaltAndIv.Take(32).ToArray<byte>();
		byte[] ivBytes = cipherTextBytesWithSaltAndIv.Skip(32).Take(32).ToArray<byte>();
		byte[] cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip(64).Take(cipherTextBytesWithSaltAndIv.Length - 64).ToArray<byte>();
		Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(passPhrase, saltBytes, DerivationIterations);
		byte[] keyBytes = password.GetBytes(32);
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			rijndaelManaged.BlockSize = Keysize;
			rijndaelManaged.Mode = CipherMode.CBC;
			rijndaelManaged.Padding = PaddingMode.PKCS7;
			using (ICryptoTransform transform = rijndaelManaged.CreateDecryptor(keyBytes, ivBytes))
			{
				using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
					{
						// PKCS7 always adds at least one byte, so the ciphertext is longer than
						// its plaintext and a buffer of ciphertext length is large enough. count
						// trims the result to the real length.
						byte[] plainTextBytes = new byte[cipherTextBytes.Length];
						int count = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
						memoryStream.Close();
						cryptoStream.Close();
						return Encoding.UTF8.GetString(plainTextBytes, 0, count);
					}
				}
			}
		}
	}

	private static byte[] Generate256BitsOfRandomEntropy()
	{
		// Gives 32 bytes from the cryptographic random generator, used for both the salt and the
		// IV.
		byte[] randomBytes = new byte[32];
		RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
		rng.GetBytes(randomBytes);
		return randomBytes;
	}


}
