// Stands in for the cssys library's SFiles, which no registry serves: only the members CodeEncryptor calls.
using System;
using System.IO;

namespace cssys
{
	public static class SFiles
	{
		// The file's bytes, or null when it can't be read.
		public static byte[] ReadBinaryFile(string path)
		{
			try
			{
				return File.ReadAllBytes(path);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return null;
			}
		}

		// True once written, false when the file can't be written.
		public static bool WriteBinaryFile(string path, byte[] data)
		{
			try
			{
				File.WriteAllBytes(path, data);
				return true;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return false;
			}
		}
	}
}
