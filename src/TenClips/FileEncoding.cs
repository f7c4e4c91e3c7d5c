using System;
using System.IO;
using System.Linq;
using System.Text;

namespace TenClips
{
	/// <summary>
	/// Detects a text file's encoding from its bytes: a byte order mark first, then UTF-8
	/// validity, else the system's default encoding.
	/// </summary>
	public class FileEncoding
	{
		private readonly MemoryStream _bytes = new MemoryStream();

		/// <summary>
		/// True when Complete found a byte order mark.
		/// </summary>
		public bool HasByteOrderMark { get; private set; }

		/// <summary>
		/// Returns the file's text in its detected encoding, or defaultValue when nothing is
		/// detected or the file can't be read.
		/// </summary>
		public static string TryLoadFile(string path, string defaultValue)
		{
			try
			{
				var detector = new FileEncoding();
				using (var fs = File.OpenRead(path))
				{
					detector.Detect(fs);
				}
				var enc = detector.Complete();
				return enc == null ? defaultValue : File.ReadAllText(path, enc);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Reads the stream to its end; calls add up until Complete.
		/// </summary>
		public void Detect(Stream stream)
		{
			stream.CopyTo(_bytes);
		}

		/// <summary>
		/// The encoding of all bytes read, or null when none were read.
		/// </summary>
		public Encoding Complete()
		{
			var data = _bytes.ToArray();
			if (data.Length == 0) return null;

			foreach (var enc in new[] { Encoding.UTF8, Encoding.Unicode, Encoding.BigEndianUnicode })
			{
				var mark = enc.GetPreamble();
				if (data.Take(mark.Length).SequenceEqual(mark))
				{
					HasByteOrderMark = true;
					return enc;
				}
			}

			try
			{
				new UTF8Encoding(false, true).GetString(data);
				return Encoding.UTF8;
			}
			catch (DecoderFallbackException)
			{
				return Encoding.Default;
			}
		}
	}
}
