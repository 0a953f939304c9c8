// Stands in for the cssys library's SZip, which no registry serves: only the members CodeEncryptor calls.
using System.IO;
using System.IO.Compression;

namespace cssys
{
	public static class SZip
	{
		// The file's content gzip-compressed, or null when the file can't be read.
		public static byte[] GZipCompressFromFile(string path)
		{
			byte[] data = SFiles.ReadBinaryFile(path);
			if (data == null) return null;
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
				{
					gzip.Write(data, 0, data.Length);
				}
				return output.ToArray();
			}
		}

		// Gunzips data into the file; false when data is not gzip or the file can't be written.
		public static bool GZipDecompressToFile(byte[] data, string path)
		{
			using (MemoryStream output = new MemoryStream())
			{
				try
				{
					using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
					{
						gzip.CopyTo(output);
					}
				}
				catch (InvalidDataException)
				{
					return false;
				}
				return SFiles.WriteBinaryFile(path, output.ToArray());
			}
		}
	}
}
