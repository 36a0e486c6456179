using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;


/// <summary>
/// Encrypts and decrypts text with a key derived from a pass phrase; the output layout is 32 bytes
/// salt, 32 bytes IV, then the ciphertext, all Base64-encoded.
/// </summary>
public static class GALRINIA_Cypher
{


	private const int Keysize = 256;

	private const int DerivationIterations = 1000;

	public static string Encrypt(string plainText, string passPhrase)
	{
		byte[] array = Generate256BitsOfRandomEntropy();
		byte[] array2 = Generate256BitsOfRandomEntropy();
		byte[] bytes = Encoding.UTF8.GetBytes(plainText);
		// A fresh random salt per call means the same text and pass phrase give a different output
		// each time; Decrypt reads the salt back from the first 32 bytes.
		Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(passPhrase, array, 1000);
		byte[] bytes2 = rfc2898DeriveBytes.GetBytes(32);
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			// Block size 256 makes the IV 32 bytes, matching the second random block; Decrypt must
			// use the same block size or the IV length will not fit.
			rijndaelManaged.BlockSize = 256;
			rijndaelManaged.Mode = CipherMode.CBC;
			rijndaelManaged.Padding = PaddingMode.PKCS7;
			using (ICryptoTransform transform = rijndaelManaged.CreateEncryptor(bytes2, array2))
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
					{
						cryptoStream.Write(bytes, 0, bytes.Length);
						cryptoStream.FlushFinalBlock();
						byte[] array3 = array;
						// The order salt, IV, ciphertext must match the offsets Decrypt uses (0,
						// 32, 64).
						array3 = array3.Concat(array2).ToArray<byte>();
						array3 = array3.Concat(memoryStream.ToArray()).ToArray<byte>();
						memoryStream.Close();
						cryptoStream.Close();
						return Convert.ToBase64String(array3);
					}
				}
			}
		}
	}

	public static string Decrypt(string cipherText, string passPhrase)
	{
		// Throws on text that is not Base64, and the cipher throws on a wrong pass phrase or bad
		// padding; the file loaders rely on this to fall back to plain XML.
		byte[] array = Convert.FromBase64String(cipherText);
		byte[] array2 = array.Take(32).ToArray<byte>();
		byte[] array3 = array.Skip(32).Take(32).ToArray<byte>();
		byte[] array4 = array.Skip(64).Take(array.Length - 64).ToArray<byte>();
		Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(passPhrase, array2, 1000);
		byte[] bytes = rfc2898DeriveBytes.GetBytes(32);
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			rijndaelManaged.BlockSize = 256;
			rijndaelManaged.Mode = CipherMode.CBC;
			rijndaelManaged.Padding = PaddingMode.PKCS7;
			using (ICryptoTransform transform = rijndaelManaged.CreateDecryptor(bytes, array3))
			{
				using (MemoryStream memoryStream = new MemoryStream(array4))
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
					{
						// The plaintext is never longer than the ciphertext, so a buffer of the
						// ciphertext length is large enough; only the bytes actually read are
						// decoded.
						byte[] array5 = new byte[array4.Length];
						int count = cryptoStream.Read(array5, 0, array5.Length);
						memoryStream.Close();
						cryptoStream.Close();
						return Encoding.UTF8.GetString(array5, 0, count);
					}
				}
			}
		}
	}

	private static byte[] Generate256BitsOfRandomEntropy()
	{
		byte[] array = new byte[32];
		RNGCryptoServiceProvider rngcryptoServiceProvider = new RNGCryptoServiceProvider();
		rngcryptoServiceProvider.GetBytes(array);
		return array;
	}


}
