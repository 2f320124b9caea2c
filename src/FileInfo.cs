/*
 * Carries a file's name, full path and raw bytes together.
 */
namespace PeldeVia
{
	public class FileInfo
	{

		public string FileName { get; set; }

		public byte[] File { get; set; }

		public string FullPath { get; set; }
	}
}
