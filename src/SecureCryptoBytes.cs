/*
 * Encrypts bytes with AES-GCM under a key derived from a password by scrypt, and packs everything
 * into one array that Decrypt splits apart again. The layout is a 16-byte salt, a 12-byte nonce, 4
 * bytes copied from salt[8..12] that pad the header to 32, then the ciphertext, then a 16-byte
 * tag.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using Org.BouncyCastle.Crypto.Generators;

internal class SecureCryptoBytes
{
	private const int SaltSize = 16;
	private const int KeySize = 32;
	private const int NonceSize = 12;
	private const int TagSize = 16;
	public static byte[] Encrypt(byte[] inputData, string password, out byte[] aesKey)
	{
		aesKey = null;
		ArgumentNullException.ThrowIfNull(inputData, "inputData");
		ArgumentNullException.ThrowIfNull(password, "password");
		byte[] salt = new byte[SaltSize];
		RandomNumberGenerator.Fill(salt);
		byte[] nonce = new byte[NonceSize];
		RandomNumberGenerator.Fill(nonce);
		// The derived key is handed back so callers can reuse it without running scrypt again.
		aesKey = GetAesKey(password, salt);
		using (MemoryStream memoryStream = new MemoryStream())
		{
			memoryStream.Write(salt, 0, salt.Length);
			memoryStream.Write(nonce, 0, nonce.Length);
			memoryStream.Write(salt, 8, 4);
			byte[] tag = new byte[TagSize];
			byte[] cipherText = new byte[inputData.Length];
			using (AesGcm aesGcm = new AesGcm(aesKey, TagSize))
			{
				aesGcm.Encrypt(nonce, inputData, cipherText, tag);
				memoryStream.Write(cipherText);
			}
			memoryStream.Write(tag);
			memoryStream.Flush();
			return memoryStream.ToArray();
		}
	}

	public static byte[] Decrypt(byte[] inputData, string password, out byte[] aesKey, byte[] setAesKey = null)
	{
		aesKey = null;
		ArgumentNullException.ThrowIfNull(inputData, "inputData");
		ArgumentNullException.ThrowIfNull(password, "password");
		// 48 is the 32-byte header plus the tag, so an empty ciphertext is still accepted.
		if (inputData.Length < 48)
		{
			return null;
		}
		byte[] salt = inputData[..SaltSize];
		byte[] nonce = inputData[SaltSize..(SaltSize + NonceSize)];
		byte[] cipherText = inputData[32..(inputData.Length - TagSize)];
		byte[] tag = inputData[(inputData.Length - TagSize)..];
		// When setAesKey is supplied, scrypt is skipped and aesKey stays null.
		byte[] key = setAesKey;
		if (key == null)
		{
			key = GetAesKey(password, salt);
			aesKey = key;
		}
		try
		{
			byte[] plainText = new byte[cipherText.Length];
			using AesGcm aesGcm = new AesGcm(key, TagSize);
			aesGcm.Decrypt(nonce, cipherText, tag, plainText);
			return plainText;
		}
		catch (CryptographicException)
		{
			// A tag mismatch or wrong key yields null instead of throwing.
			return null;
		}
	}

	private static byte[] GetAesKey(string password, byte[] salt)
	{
		// Cost 65536, block size 8 and parallelism 1 produce a 32-byte key for AES-256.
		int iterationCount = 65536;
		int blockSize = 8;
		int parallelism = 1;
		byte[] bytes = Encoding.UTF8.GetBytes(password);
		return SCrypt.Generate(bytes, salt, iterationCount, blockSize, parallelism, KeySize);
	}
}
