/*
 * Wraps one plaintext buffer and one encrypted buffer around SecureCryptoBytes, and adds a keyed
 * byte-scrambling pass over the ciphertext region. Callers set a key with SetKey, load bytes
 * through a setter or file method, then call Encrypt, Decrypt or a file variant, and read results
 * back through the getters. Every setter and loader calls Clear first, so only the newly supplied
 * buffer is present until a conversion fills the other. EncryptCore and DecryptCore mirror each
 * other: the scramble is applied after GCM encryption and undone before GCM decryption, using key
 * bytes from the inner layer.
 */
using cssys;
using System;
using System.Text;
using System.IO.Compression;

namespace CsCodeEncryptor
{
	public class CodeEncryptor{
		public const short Version = 250;

		/// <summary>
		/// Password string passed to SecureCryptoBytes; it stays null until SetKey, and the inner
		/// calls throw on a null password.
		/// </summary>
		string _key;
		byte[] _data;
		byte[] _encData;

		public CodeEncryptor() { }

		public void Clear()
		{
			_data = null;
			_encData = null;
		}

		public void SetKey(string keyString)
		{
			this._key = keyString;
		}

		/// <summary>
		/// Returns the stored array itself, so a caller's changes alter this object's plaintext;
		/// GetCopiedData returns an independent copy.
		/// </summary>
		public byte[] GetData()
		{
			return this._data;
		}

		public byte[] GetCopiedData()
		{
			if(this._data != null)
			{
				byte[] data = new byte[this._data.Length];
				System.Buffer.BlockCopy(this._data,0, data,0,this._data.Length);
				return data;
			}
			return null;
		}

		/// <summary>
		/// A null encoding name means UTF-8, which matches SetData(string).
		/// </summary>
		public string GetDataString(string encodeing = null)
		{
            if (this._data != null)
            {
                return Encoding.GetEncoding(encodeing == null ? "UTF-8" : encodeing).GetString(this._data);
            }
            return null;
        }

		public byte[] GetEncryptData()
		{
			return this._encData;
		}

        public byte[] GetCopiedEncryptData()
        {
            if (this._encData != null)
            {
                byte[] data = new byte[this._encData.Length];
                System.Buffer.BlockCopy(this._encData, 0, data, 0, this._encData.Length);
                return data;
            }
            return null;
        }

        public string GetEncryptDataBase64()
		{
			if(this._encData != null)
			{
				return Convert.ToBase64String(this._encData);
			}
			return null;
		}

		public void SetData(byte[] data)
		{
			Clear();
			this._data = data;
		}

		public void SetData(string data)
		{
			Clear();
			this._data = Encoding.UTF8.GetBytes(data);
		}

		public void SetEncryptData(byte[] encryptData)
		{
			Clear();
			this._encData = encryptData;
		}

		public void SetEncryptDataBase64(string encryptBase64)
		{
			Clear();
			this._encData = Convert.FromBase64String(encryptBase64);
		}

		/// <summary>
		/// When the read yields null, both current buffers are left untouched.
		/// </summary>
		public bool LoadRawFile(string path)
		{
			byte[] data = SFiles.ReadBinaryFile(path);
			if(data != null)
			{
                Clear();
                this._data = data;
                return true;
            }
			return false;
		}

		public bool SaveRawFile(string path)
		{
			return this._data != null && SFiles.WriteBinaryFile(path,this._data);
		}

		public bool LoadEncryptFile(string path)
		{
            byte[] data = SFiles.ReadBinaryFile(path);
            if (data != null)
            {
                Clear();
                this._encData = data;
                return true;
            }
            return false;
        }

        public bool SaveEncryptFile(string path)
        {
			return this._encData != null && SFiles.WriteBinaryFile(path, this._encData);
        }

		/// <summary>
		/// Encrypts the file's compressed bytes straight into _encData; the plaintext buffer is not
		/// changed.
		/// </summary>
		public bool EncryptFromFile(string path)
		{
            byte[] compData = SZip.GZipCompressFromFile(path);
            if (compData == null) return false;
            return this.EncryptCore(compData);
        }

		/// <summary>
		/// The decrypted bytes go only to the file through SZip; _data is not updated.
		/// </summary>
		public bool DecryptToFile(string path)
		{
            byte[] deData = this.DecryptCore();
			if (deData == null) return false;
			return SZip.GZipDecompressToFile(deData, path);
        }

		public bool Encrypt()
		{
			return this._data != null && this.EncryptCore(this._data);
        }

		/// <summary>
		/// On failure _data keeps its previous value.
		/// </summary>
		public bool Decrypt()
		{
			byte[] deData = this.DecryptCore();
			if(deData == null) return false;
			else this._data = deData;
            return true;
        }

		public static string DecodeKey(string encodedKey)
		{
            StringBuilder decKey = new StringBuilder();
            int n = encodedKey.Length;
            // The first n characters act as per-position offsets and the last n as values, and the
            // middle character is skipped; for length 7, n is 3 and index 3 is ignored.
            n = (n - 1) / 2;
            for (int ip = 0; ip < n; ip++)
            {
                int c = encodedKey[ip + n + 1];
                // The offset is the offset character minus 97 minus the position mod 16; if
                // encodedKey[0] is 'a', the first output char equals encodedKey[n+1] unchanged.
                c -= (encodedKey[ip] - 97 - (ip & 15));
                decKey.Append((char)c);
            }
            return decKey.ToString();
        }

		public static string EncodePassword(string key, string input)
		{
			// Each char is summed as a signed byte, so chars above 127 wrap; key "ab" gives
			// 97+98=195 and keyString "ab195".
			int keyBias = 0;
            foreach (char c in key)
            {
                keyBias += (sbyte)c;
            }
            string keyString = key + keyBias.ToString();

            CodeEncryptor encryptor = new CodeEncryptor();
            encryptor.SetKey(keyString);
            encryptor.SetData(input);
			// Returns an empty string rather than null on failure, as DecodePassword does.
			if (!encryptor.Encrypt()) return string.Empty;
            return encryptor.GetEncryptDataBase64();
        }

        public static string DecodePassword(string key, string base64)
        {
            int keyBias = 0;
            foreach (char c in key)
            {
                keyBias += (sbyte)c;
            }
            string keyString = key + keyBias.ToString();

            CodeEncryptor encryptor = new CodeEncryptor();
            encryptor.SetKey(keyString);
            encryptor.SetEncryptDataBase64(base64);
            if (!encryptor.Decrypt()) return string.Empty;
            return encryptor.GetDataString();
        }

        public bool EncryptCore(byte[] data)
		{
			if(data == null)
			{
				return false;
            }
            byte[] aesKey;
            data = SecureCryptoBytes.Encrypt(data, this._key, out aesKey);


			// A starts from key byte 16 and B from key byte 0, both read as signed bytes;
			// aesKey[16]=0x05 and aesKey[0]=0xFF give A=12_595_020 and B=-1.
			int A = 12_595_025 - (sbyte)aesKey[16];
			int B = (sbyte)aesKey[0];
			// Only the ciphertext is scrambled, from index 32 up to Length-16, so the salt and
			// nonce stay readable for key derivation. B's multiplication wraps in the default
			// unchecked context, and only its low byte is used.
			for (int i = 0; i < data.Length - 48; i++)
			{
				B *= A;
				data[32 + i] ^= (byte)B;
				// A absorbs the scrambled byte, so each later keystream byte depends on earlier
				// output; DecryptCore must therefore read each byte before restoring it.
				A ^= (sbyte)data[32 + i];
			}
			this._encData = data;
			return true;
		}

		public byte[] DecryptCore()
		{
			if(this._encData == null)
			{
				return null;
            }
			byte[] aesKey;
            // This call is used only to recover the scrypt key, and its plaintext result is
            // discarded. aesKey is assigned before authentication, so it stays null only when the
            // data is shorter than 48 bytes.
            SecureCryptoBytes.Decrypt(this._encData, this._key, out aesKey);
			if (aesKey == null) return null;


            int A = 12_595_025 - (sbyte)aesKey[16];
			int B = (sbyte)aesKey[0];
			
			// Works on a copy, so _encData stays scrambled and Decrypt can be repeated.
			byte[] encData = this.GetCopiedEncryptData();
			for (int i = 0; i < encData.Length - 48; i++)
			{
				B *= A;
				A ^= (sbyte)encData[32 + i];
				encData[32 + i] ^= (byte)B;
			}
            // Passing aesKey skips a second scrypt derivation.
            return SecureCryptoBytes.Decrypt(encData, this._key, out _, aesKey);
        }
	}
}
