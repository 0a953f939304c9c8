/*
 * Runs a round trip from the command line: it encrypts FILE with KEY into FILE.enc, decrypts that
 * with a second instance into FILE.dec, then encodes and decodes a sample text with the same key.
 */
using System;
using CsCodeEncryptor;

namespace Example
{
	// Usage: dotnet run --project example -- KEY FILE
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.WriteLine("usage: dotnet run --project example -- KEY FILE");
				return 1;
			}
			string key = args[0], file = args[1];

			CodeEncryptor encryptor = new CodeEncryptor();
			encryptor.SetKey(key);
			// The && skips saving when encryption fails, so either failed step shows as false.
			bool encrypted = encryptor.EncryptFromFile(file) && encryptor.SaveEncryptFile(file + ".enc");
			Console.WriteLine("encrypted " + file + " to " + file + ".enc: " + encrypted);

			// A fresh instance with only the key set reads FILE.enc, so nothing passes between the
			// two objects but the file.
			CodeEncryptor decryptor = new CodeEncryptor();
			decryptor.SetKey(key);
			bool decrypted = decryptor.LoadEncryptFile(file + ".enc") && decryptor.DecryptToFile(file + ".dec");
			Console.WriteLine("decrypted " + file + ".enc to " + file + ".dec: " + decrypted);

			string encoded = CodeEncryptor.EncodePassword(key, "a short text");
			Console.WriteLine("EncodePassword: " + encoded);
			Console.WriteLine("DecodePassword: " + CodeEncryptor.DecodePassword(key, encoded));
			// The exit code is 0 only when both file round trips succeeded; the password lines
			// don't affect it.
			return encrypted && decrypted ? 0 : 1;
		}
	}
}
