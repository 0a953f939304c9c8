/*
 * xUnit tests that drive CodeEncryptor through text, byte, Base64, file and raw-file round trips,
 * its static password and key decoding, and its failure paths. Each test gets its own temp
 * directory, which Dispose deletes with its contents. Encryptors and decryptors are built
 * separately with WithKey, so each round trip crosses between objects only through the encrypted
 * bytes or files.
 */
using System;
using System.IO;
using System.Text;
using CsCodeEncryptor;
using Xunit;

namespace CsCodeEncryptor.Tests
{
	// Every Encrypt or Decrypt runs scrypt (64 MB, a fraction of a second), so the tests make few of them.
	public class CodeEncryptorTests : IDisposable
	{
		readonly string _dir = Directory.CreateTempSubdirectory("codeencryptor").FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		static CodeEncryptor WithKey(string key)
		{
			CodeEncryptor encryptor = new CodeEncryptor();
			encryptor.SetKey(key);
			return encryptor;
		}

		[Fact]
		public void TextAndBytesRoundTrip()
		{
			CodeEncryptor encryptor = WithKey("secret");
			encryptor.SetData("Hello, wörld");
			Assert.True(encryptor.Encrypt());
			// Ciphertext is the UTF-8 plaintext plus 48 bytes. "Hello, wörld" is 13 bytes because
			// ö takes two, so 61 bytes are expected.
			Assert.Equal(Encoding.UTF8.GetByteCount("Hello, wörld") + 48, encryptor.GetEncryptData().Length);
			CodeEncryptor decryptor = WithKey("secret");
			decryptor.SetEncryptDataBase64(encryptor.GetEncryptDataBase64());
			Assert.True(decryptor.Decrypt());
			Assert.Equal("Hello, wörld", decryptor.GetDataString());

			byte[] bytes = { 0, 1, 2, 250, 255 };
			// Reusing both instances checks that a second SetData and SetEncryptData yield the new
			// bytes, not the earlier text.
			encryptor.SetData(bytes);
			Assert.True(encryptor.Encrypt());
			decryptor.SetEncryptData(encryptor.GetEncryptData());
			Assert.True(decryptor.Decrypt());
			Assert.Equal(bytes, decryptor.GetData());
		}

		[Fact]
		public void FileRoundTrip()
		{
			string file = Path.Combine(_dir, "plain.txt");
			File.WriteAllText(file, "file content, file content, file content");
			CodeEncryptor encryptor = WithKey("secret");
			Assert.True(encryptor.EncryptFromFile(file));
			Assert.True(encryptor.SaveEncryptFile(file + ".enc"));

			CodeEncryptor decryptor = WithKey("secret");
			Assert.True(decryptor.LoadEncryptFile(file + ".enc"));
			Assert.True(decryptor.DecryptToFile(file + ".dec"));
			Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(file + ".dec"));
		}

		[Fact]
		public void RawFileRoundTrip()
		{
			string file = Path.Combine(_dir, "raw.bin");
			File.WriteAllBytes(file, new byte[] { 9, 8, 7, 0, 255 });
			CodeEncryptor encryptor = WithKey("secret");
			// Unlike FileRoundTrip, here encryption and decryption are separate calls made between
			// loading and saving the raw bytes.
			Assert.True(encryptor.LoadRawFile(file));
			Assert.True(encryptor.Encrypt());
			Assert.True(encryptor.SaveEncryptFile(file + ".enc"));

			CodeEncryptor decryptor = WithKey("secret");
			Assert.True(decryptor.LoadEncryptFile(file + ".enc"));
			Assert.True(decryptor.Decrypt());
			Assert.True(decryptor.SaveRawFile(file + ".out"));
			Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(file + ".out"));
		}

		[Fact]
		public void PasswordRoundTripAndWrongKey()
		{
			string encoded = CodeEncryptor.EncodePassword("ab", "some text");
			Assert.Equal("some text", CodeEncryptor.DecodePassword("ab", encoded));
			// The same characters in another order decode to an empty string, not to the text and
			// not to an exception.
			Assert.Equal("", CodeEncryptor.DecodePassword("ba", encoded));
		}

		[Fact]
		public void DecodeKeyReadsOffsetsThenValues()
		{
			// Longer than 16 characters, so the position wraps mod 16.
			string key = "Key-0123456789abcdefXYZ";
			StringBuilder offsets = new StringBuilder();
			StringBuilder values = new StringBuilder();
			for (int i = 0; i < key.Length; i++)
			{
				// For example, i = 0 gives offset 1, offsets char 'b' and value 'L' from 'K'. i =
				// 16 gives offset 2 and offsets char 'c', since 16 % 16 is 0.
				int offset = i % 5 + 1;
				offsets.Append((char)('a' + (i % 16) + offset));
				values.Append((char)(key[i] + offset));
			}
			Assert.Equal(key, CodeEncryptor.DecodeKey(offsets + "|" + values));
		}

		[Fact]
		public void DecryptRejectsWrongKeyShortAndTamperedData()
		{
			// Both passwords are non-ASCII and of the same length, so each character must count.
			CodeEncryptor encryptor = WithKey("пароль");
			encryptor.SetData("tamper me");
			Assert.True(encryptor.Encrypt());
			string encrypted = encryptor.GetEncryptDataBase64();
			CodeEncryptor decryptor = WithKey("секрет");
			decryptor.SetEncryptDataBase64(encrypted);
			Assert.False(decryptor.Decrypt());
			// The failed try leaves the loaded data as it was.
			decryptor.SetKey("пароль");
			Assert.True(decryptor.Decrypt());
			// The retry with the right key succeeds, and the loaded data's Base64 still equals
			// what was set.
			Assert.Equal(encrypted, decryptor.GetEncryptDataBase64());

			byte[] tampered = encryptor.GetCopiedEncryptData();
			// Flipping one bit of byte 33 must make Decrypt fail rather than return altered text.
			tampered[33] ^= 1;
			decryptor.SetEncryptData(tampered);
			Assert.False(decryptor.Decrypt());

			// 47 bytes is one short of the 48 bytes that even empty plaintext would carry.
			decryptor.SetEncryptData(new byte[47]);
			Assert.False(decryptor.Decrypt());
		}

		[Fact]
		public void MissingInputsFail()
		{
			CodeEncryptor encryptor = WithKey("secret");
			string missing = Path.Combine(_dir, "missing");
			// A fresh instance with no data fails Encrypt and DecryptToFile. The missing path
			// makes each load return false.
			Assert.False(encryptor.Encrypt());
			Assert.False(encryptor.DecryptToFile(missing + ".dec"));
			Assert.False(encryptor.LoadRawFile(missing));
			Assert.False(encryptor.LoadEncryptFile(missing));
			Assert.False(encryptor.EncryptFromFile(missing));
		}
	}
}
