/*
 * Drives TenClipsShellExtension through Host, taking Explorer's part, and checks which menu
 * entries appear and what clicking them does to files and the clipboard. Files are written as
 * exact bytes, so each encoding is known. The tests share the system clipboard, so each test sets
 * it before building a menu that depends on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace TenClipsShell.Tests
{
	public class MenuTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets a fresh temporary folder.
		/// </summary>
		private readonly string _folder = Host.NewFolder();

		private string NewFile(string name, byte[] bytes)
		{
			var path = Path.Combine(_folder, name);
			// Creates any folders the relative name holds before writing the file.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);
			return path;
		}

		private static string[] Texts(ToolStripItemCollection items)
		{
			return items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
		}

		[Fact]
		public void MenuDependsOnSelectionAndClipboard()
		{
			var file = NewFile(@"a\b\f.txt", new byte[] { 65 });

			var menu = Host.Menu("", file);
			Assert.Equal(new[] { "", "Copy text file to clipboard", "Paste clipboard to text file", "Lock file (unlock using TenClips)" }, Texts(menu.Items));
			Assert.Equal(new[] { "Overwrite", "Append" }, Texts(((ToolStripMenuItem)menu.Items[2]).DropDownItems));

			// Selecting a folder instead of a file gives no menu at all.
			Assert.Null(Host.Menu("", Path.GetDirectoryName(file)));

			Clipboard.SetText("text");
			Assert.Equal(new[] { "", "Paste clipboard to new text file" }, Texts(Host.Menu(_folder).Items));

			// A file drop list on the clipboard replaces the text entry with the two paste
			// entries.
			Host.CopyFiles(file);
			menu = Host.Menu(_folder);
			Assert.Equal(new[] { "", "Paste file(s)", "Paste directories only" }, Texts(menu.Items));
			var inEntries = Texts(((ToolStripMenuItem)menu.Items[1]).DropDownItems);
			// The copied file sits in _folder\a\b, so after Here come its parent folders, nearest
			// first: .\b\ then .\a\b\.
			Assert.Equal(new[] { "Here", @"In .\b\", @"In .\a\b\" }, inEntries.Take(3));
		}

		[Fact]
		public void CopyTextFileToClipboard()
		{
			var utf16 = NewFile("u.txt", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("héllo")).ToArray());
			Clipboard.SetText("before");
			// Click returns null when no message box opened; the UTF-16 file with its mark must
			// come back decoded as "héllo".
			Assert.Null(Host.Click(Host.Find(Host.Menu("", utf16), "Copy text file to clipboard")));
			Assert.Equal("héllo", Clipboard.GetText());

			Clipboard.SetText("before");
			var large = NewFile("large.txt", Enumerable.Repeat((byte)65, 1048577).ToArray());
			// An oversized file is refused with a message, and the clipboard keeps the text set
			// before.
			Assert.Equal("File too large.", Host.Click(Host.Find(Host.Menu("", large), "Copy text file to clipboard")));
			Assert.Equal("before", Clipboard.GetText());
		}

		[Fact]
		public void PasteClipboardToTextFileKeepsEncoding()
		{
			var utf16 = NewFile("u.txt", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("ab")).ToArray());
			var utf8 = NewFile("p.txt", Encoding.UTF8.GetBytes("old"));
			Clipboard.SetText("né");

			Host.Click(Host.Find(Host.Menu("", utf16), "Paste clipboard to text file", "Append"), "Yes");
			// Append answered Yes keeps the file's UTF-16 mark and encoding, so the bytes are the
			// mark followed by "abné" in UTF-16.
			Assert.Equal(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("abné")), File.ReadAllBytes(utf16));

			Host.Click(Host.Find(Host.Menu("", utf8), "Paste clipboard to text file", "Overwrite"), "No");
			// Answering No to the Overwrite prompt leaves the file unchanged.
			Assert.Equal("old", File.ReadAllText(utf8));

			Host.Click(Host.Find(Host.Menu("", utf8), "Paste clipboard to text file", "Overwrite"), "Yes");
			// "old" has no mark and is valid UTF-8, so the overwritten file holds "né" as UTF-8
			// without a mark.
			Assert.Equal(Encoding.UTF8.GetBytes("né"), File.ReadAllBytes(utf8));
		}

		[Fact]
		public void PasteClipboardToNewTextFile()
		{
			Clipboard.SetText("new text");
			// Host types the name into the save dialog; the file must end up in the folder whose
			// menu was used.
			Host.Click(Host.Find(Host.Menu(_folder), "Paste clipboard to new text file"), saveAs: "new.txt");
			Assert.Equal("new text", File.ReadAllText(Path.Combine(_folder, "new.txt")));
		}

		[Fact]
		public void PasteFilesHereAndInParentFolders()
		{
			var file = NewFile(@"src\a\f.txt", new byte[] { 1 });
			var tree = NewFile(@"src\a\d\g.txt", new byte[] { 2 });
			var target = Path.Combine(_folder, "target");
			Directory.CreateDirectory(target);
			var inPlace = NewFile(@"target\h.txt", new byte[] { 3 });
			// The clipboard holds a file, a folder with a file inside, and a file that is already
			// in target.
			Host.CopyFiles(file, Path.GetDirectoryName(tree), inPlace);

			// In .\a\ recreates the copied items' parent folder under target and copies all three
			// items into it, the folder with its contents.
			Assert.Null(Host.Click(Host.Find(Host.Menu(target), "Paste file(s)", @"In .\a\")));
			Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(target, "a", "f.txt")));
			Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(target, "a", "d", "g.txt")));
			Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine(target, "a", "h.txt")));

			Assert.Null(Host.Click(Host.Find(Host.Menu(target), "Paste file(s)", "Here")));
			Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(target, "f.txt")));
			Assert.True(File.Exists(Path.Combine(target, "d", "g.txt")));

			// Pasting Here again finds f.txt already in target, so a message naming it is shown.
			Assert.Contains("f.txt", Host.Click(Host.Find(Host.Menu(target), "Paste file(s)", "Here")));
		}

		[Fact]
		public void PasteDirectoriesOnly()
		{
			var file = NewFile(@"src\a\b\f.txt", new byte[] { 1 });
			var target = Path.Combine(_folder, "target");
			Directory.CreateDirectory(target);
			Host.CopyFiles(Path.Combine(_folder, "src", "a"), file);

			Assert.Null(Host.Click(Host.Find(Host.Menu(target), "Paste directories only")));
			Assert.True(Directory.Exists(Path.Combine(target, "a", "b")));
			// Only the folders a and a\b are recreated; neither the listed file nor the files
			// inside the folder are copied.
			Assert.Empty(Directory.GetFiles(target, "*", SearchOption.AllDirectories));
		}

		[Fact]
		public void LockFileHandsPathToMainWindow()
		{
			var file = NewFile("lock.txt", new byte[] { 65 });
			var main = Path.Combine(Path.GetDirectoryName(typeof(TenClipsShellExtension).Assembly.Location), "tenclips-main");
			// Path.GetTempPath reads TMPDIR on Unix and the started process inherits it, so temp
			// paths of both processes point into this test's folder.
			Environment.SetEnvironmentVariable("TMPDIR", _folder);
			try
			{
				// With tenclips-main not running, the lock command reports that it could not reach
				// it.
				Assert.Equal("TenClips not running or not found.", Host.Click(Host.Find(Host.Menu("", file), "Lock file (unlock using TenClips)")));

				using (var window = Process.Start(new ProcessStartInfo(main) { UseShellExecute = false, RedirectStandardOutput = true }))
				{
					// Blocks until the started process writes its first line, so the click comes
					// after it has begun writing output.
					window.StandardOutput.ReadLine();
					Assert.Equal("File locked.", Host.Click(Host.Find(Host.Menu("", file), "Lock file (unlock using TenClips)")));
					// The main window writes out the path it was handed.
					Assert.Equal(file, window.StandardOutput.ReadLine());
					window.Kill();
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("TMPDIR", null);
			}
		}
	}
}
