/*
 * Checks that FileEncoding tries a byte order mark first, then strict UTF-8 validity, then the
 * system default, and that TryLoadFile returns its fallback for empty or missing files.
 */
using System.IO;
using System.Text;
using TenClips;
using Xunit;

namespace TenClipsShell.Tests
{
	public class FileEncodingTests
	{
		private static void Detects(byte[] bytes, Encoding expected, bool hasByteOrderMark)
		{
			var detector = new FileEncoding();
			detector.Detect(new MemoryStream(bytes));
			Assert.Same(expected, detector.Complete());
			Assert.Equal(hasByteOrderMark, detector.HasByteOrderMark);
		}

		[Fact]
		public void DetectsByteOrderMarkThenUtf8ThenDefault()
		{
			Detects(new byte[] { 0xEF, 0xBB, 0xBF, 0x41 }, Encoding.UTF8, true);
			Detects(new byte[] { 0xFF, 0xFE, 0x41, 0x00 }, Encoding.Unicode, true);
			Detects(new byte[] { 0xFE, 0xFF, 0x00, 0x41 }, Encoding.BigEndianUnicode, true);
			// 0xC3 0xA9 is a valid two-byte UTF-8 sequence, so bytes without a mark still yield
			// UTF8.
			Detects(new byte[] { 0x41, 0xC3, 0xA9 }, Encoding.UTF8, false);
			// 0xE9 must be followed by continuation bytes, and 0x42 is not one, so strict decoding
			// throws and Default is returned.
			Detects(new byte[] { 0x41, 0xE9, 0x42 }, Encoding.Default, false);
			Detects(new byte[0], null, false);
		}

		[Fact]
		public void TryLoadFileFallsBackToDefaultValue()
		{
			var folder = Host.NewFolder();
			var empty = Path.Combine(folder, "empty.txt");
			File.WriteAllBytes(empty, new byte[0]);
			Assert.Equal("none", FileEncoding.TryLoadFile(empty, "none"));
			Assert.Equal("none", FileEncoding.TryLoadFile(Path.Combine(folder, "missing.txt"), "none"));
		}
	}
}
