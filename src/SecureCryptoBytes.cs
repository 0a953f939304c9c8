using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using Org.BouncyCastle.Crypto.Generators;

internal class SecureCryptoBytes
{
	private const int SaltSize = 16;
	private const int KeySize = 32;
	private const int nonceSize = 12;
	private const int TagSize = 16;
	public static byte[] Encrypt(byte[] inputData, string password, out byte[] aesKey)
	{
		aesKey = null;
		ArgumentNullException.ThrowIfNull(inputData, "inputData");
		ArgumentNullException.ThrowIfNull(password, "password");
		byte[] array = new byte[16];
		RandomNumberGenerator.Fill(array);
		byte[] array2 = new byte[12];
		RandomNumberGenerator.Fill(array2);
		byte[] aesKey2 = GetAesKey(password, array);
		aesKey = aesKey2;
		using (MemoryStream memoryStream = new MemoryStream())
		{
			// Layout: salt(16) | nonce(12) | 4 salt bytes | ciphertext | tag(16), so the output is
			// always input length plus 48.
			memoryStream.Write(array, 0, array.Length);
			memoryStream.Write(array2, 0, array2.Length);
			// Filler so the ciphertext starts at offset 32; Decrypt skips bytes 28..31 and never
			// checks them.
			memoryStream.Write(array, 8, 4);
			byte[] array3 = new byte[16];
			byte[] array4 = new byte[inputData.Length];
			// The tag size must match the 16 used for the tag buffer and by Decrypt.
			using (AesGcm aesGcm = new AesGcm(aesKey2, 16))
			{
				aesGcm.Encrypt(array2, inputData, array4, array3);
				memoryStream.Write(array4);
			}
			memoryStream.Write(array3);
			memoryStream.Flush();
			return memoryStream.ToArray();
		}
	}

	public static byte[] Decrypt(byte[] inputData, string password, out byte[] aesKey, byte[] setAesKey = null)
	{
		aesKey = null;
		ArgumentNullException.ThrowIfNull(inputData, "inputData");
		ArgumentNullException.ThrowIfNull(password, "password");
		// 48 bytes is the fixed overhead; an empty plaintext gives exactly 48 and decrypts to an
		// empty array.
		if (inputData.Length < 48)
		{
			return null;
		}
		byte[] subArray = inputData[..16];
		byte[] subArray2 = inputData[16..28];
		byte[] subArray3 = inputData[32..(inputData.Length - 16)];
		byte[] subArray4 = inputData[(inputData.Length - 16)..];
		// A caller-supplied key skips the scrypt step, and then the aesKey out value stays null.
		byte[] array = setAesKey;
		if (array == null)
		{
			array = GetAesKey(password, subArray);
			aesKey = array;
		}
		try
		{
			byte[] array2 = new byte[subArray3.Length];
			using AesGcm aesGcm = new AesGcm(array, 16);
			aesGcm.Decrypt(subArray2, subArray3, subArray4, array2);
			return array2;
		}
		catch (CryptographicException)
		{
			return null;
		}
	}

	private static byte[] GetAesKey(string password, byte[] salt)
	{
		// scrypt N=65536, r=8, p=1 costs about 128 * 8 * 65536 bytes, roughly 64 MB of memory per
		// derivation.
		int iterationCount = 65536;
		int blockSize = 8;
		int parallelism = 1;
		byte[] bytes = Encoding.UTF8.GetBytes(password);
		return SCrypt.Generate(bytes, salt, iterationCount, blockSize, parallelism, 32);
	}
}
