//  Stand-in for the wrapper of the Windows shell's IFileOperation, which needs COM: copies are
//  queued by CopyItem and done by PerformOperations with System.IO. A name already in the
//  destination fails with an IOException.
using System;
using System.Collections.Generic;
using System.IO;

namespace MsdnMag
{
	public class FileOperation : IDisposable
	{
		private readonly List<KeyValuePair<string, string>> _copies = new List<KeyValuePair<string, string>>();

		public void CopyItem(string source, string destinationFolder)
		{
			_copies.Add(new KeyValuePair<string, string>(source, destinationFolder));
		}

		public void PerformOperations()
		{
			foreach (var copy in _copies)
			{
				Copy(copy.Key, Path.Combine(copy.Value, Path.GetFileName(copy.Key)));
			}
			_copies.Clear();
		}

		private static void Copy(string source, string target)
		{
			if (!Directory.Exists(source))
			{
				File.Copy(source, target, false);
				return;
			}
			if (Directory.Exists(target) || File.Exists(target)) throw new IOException("The destination already holds " + target + ".");
			Directory.CreateDirectory(target);
			foreach (var entry in Directory.GetFileSystemEntries(source))
			{
				Copy(entry, Path.Combine(target, Path.GetFileName(entry)));
			}
		}

		public void Dispose()
		{
			_copies.Clear();
		}
	}
}
