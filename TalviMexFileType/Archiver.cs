using System;
using System.IO;
using System.IO.Compression;

namespace TalviMexFileType
{
	/// <summary>
	/// A zip archive over a stream that stays open: password areas keep their regions in an entry
	/// named by the password.
	/// </summary>
	internal class Archiver : IDisposable
	{
		/// <summary>
		/// An entry listed in the archive's central directory.
		/// </summary>
		public class FileEntry
		{
			public string FileName { get; private set; }

			internal FileEntry(string fileName)
			{
				FileName = fileName;
			}
		}

		private ZipArchive archive;

		private Archiver(Stream stream, ZipArchiveMode mode)
		{
			archive = new ZipArchive(stream, mode, true);
		}

		/// <summary>
		/// Opens the archive held in the stream: to read it, to write a new one, or to change it.
		/// </summary>
		public static Archiver Open(Stream stream, FileAccess access)
		{
			return new Archiver(stream, access == FileAccess.Read ? ZipArchiveMode.Read :
				access == FileAccess.Write ? ZipArchiveMode.Create : ZipArchiveMode.Update);
		}

		/// <summary>
		/// Starts a new archive in the stream. The comment is not stored.
		/// </summary>
		public static Archiver Create(Stream stream, string comment)
		{
			return new Archiver(stream, ZipArchiveMode.Create);
		}

		/// <summary>
		/// The entries in the order they are stored.
		/// </summary>
		public FileEntry[] ReadCentralDir()
		{
			FileEntry[] entries = new FileEntry[archive.Entries.Count];
			for (int i = 0; i < entries.Length; i++)
				entries[i] = new FileEntry(archive.Entries[i].FullName);
			return entries;
		}

		/// <summary>
		/// The entry's content, uncompressed; the returned stream is left at its end.
		/// </summary>
		public MemoryStream ExtractFile(FileEntry entry)
		{
			MemoryStream result = new MemoryStream();
			using (Stream source = archive.GetEntry(entry.FileName).Open())
				source.CopyTo(result);
			return result;
		}

		/// <summary>
		/// Adds the rest of the stream as an entry. The comment is not stored.
		/// </summary>
		public void AddStream(string fileName, Stream source, DateTime modified, string comment)
		{
			ZipArchiveEntry entry = archive.CreateEntry(fileName);
			entry.LastWriteTime = new DateTimeOffset(modified);
			using (Stream target = entry.Open())
				source.CopyTo(target);
		}

		/// <summary>
		/// Writes the central directory, completing the archive in the stream; nothing can be
		/// added afterwards.
		/// </summary>
		public void Flush()
		{
			archive.Dispose();
		}

		public void Dispose()
		{
			archive.Dispose();
		}
	}
}
