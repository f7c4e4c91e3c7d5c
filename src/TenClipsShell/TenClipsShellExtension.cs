using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using MsdnMag;
using Path = System.IO.Path;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using System.Linq;

namespace TenClipsShell
{
	/// <summary>
	/// Registered for folder backgrounds, every file and folder items. The menu it builds depends
	/// on both the selection and the current clipboard contents.
	/// </summary>
	[ComVisible(true)]
	[COMServerAssociation(AssociationType.Class, "Directory\\Background")]
	[COMServerAssociation(AssociationType.AllFiles)]
	[COMServerAssociation(AssociationType.Class, "Folder")]
	public class TenClipsShellExtension : SharpContextMenu
	{
		/// <summary>
		/// Each branch here must match one of the blocks in CreateMenu. Otherwise Explorer shows a
		/// menu holding only the separator.
		/// </summary>
		protected override bool CanShowMenu()
		{
			//  We can show the menu if we have one file selected.
			if ((SelectedItemPaths.Count() == 1) && (File.Exists( SelectedItemPaths.ToList()[0])))
			{
				return true;
			}
			else if ((!String.IsNullOrEmpty(FolderPath) && (!SelectedItemPaths.Any()) && Clipboard.ContainsText()))
			{
				return true;
			}
			else if (!String.IsNullOrEmpty(FolderPath) && Clipboard.ContainsFileDropList())
			{
				return true;
			}

			//  By default, return false.
			return false;
		}

		//  Files

		private static string ApplicationCaption = "TenClips Shell Extension";

		protected override ContextMenuStrip CreateMenu()
		{
			//  Create the menu strip.
			var menu = new ContextMenuStrip();

			//  Add a separator.
			menu.Items.Add(new ToolStripSeparator());

			if (SelectedItemPaths.Count() == 1 && File.Exists( SelectedItemPaths.ToList()[0]))
			{

				//  Create a 'copy' menu item.
				var itemCopyTxtFileToClipboard = new ToolStripMenuItem
				{
					Text = "Copy text file to clipboard"
				};
				itemCopyTxtFileToClipboard.Click += (sender, args) => FileToClip();

				var itemPasteClipToTxtFile = new ToolStripMenuItem
				{
					Text = "Paste clipboard to text file"
				};

				var itemLockFile = new ToolStripMenuItem
				{
					Text = "Lock file (unlock using TenClips)"
				};
				itemLockFile.Click += (sender, args) => LockFile();

				//  Create menu items to add to the menu.
				menu.Items.AddRange(new ToolStripItem[]
					{
						itemCopyTxtFileToClipboard,
						itemPasteClipToTxtFile,
						itemLockFile
					});

				var itemPasteClipToTxtFileOverwrite = new ToolStripMenuItem
				{
					Text = "Overwrite"
				};
				itemPasteClipToTxtFileOverwrite.Click += (sender, args) => ClipToFile(false);

				var itemPasteClipToTxtFileAppend = new ToolStripMenuItem
				{
					Text = "Append"
				};
				itemPasteClipToTxtFileAppend.Click += (sender, args) => ClipToFile(true);

				itemPasteClipToTxtFile.DropDownItems.AddRange(new ToolStripItem[]
					{
						itemPasteClipToTxtFileOverwrite,
						itemPasteClipToTxtFileAppend
					});

			} // if file is selected in Explorer

			if (!String.IsNullOrEmpty(FolderPath) && (!SelectedItemPaths.Any()) && Clipboard.ContainsText())
			{
				var itemPasteClipToNewTxtFile = new ToolStripMenuItem
				{
					Text = "Paste clipboard to new text file"
				};
				itemPasteClipToNewTxtFile.Click += (sender, args) => ClipToNewFile();

				menu.Items.Add(itemPasteClipToNewTxtFile);

			} // paste clipboard (text)

			if (!String.IsNullOrEmpty(FolderPath) && Clipboard.ContainsFileDropList())
			{
				// only called when right clicking the background of an opened Explorer window

				var itemPasteFilesInDir = new ToolStripMenuItem
				{
					Text = "Paste file(s)"
				};

				var itemPasteDirsOnly = new ToolStripMenuItem
				{
					Text = "Paste directories only"
				};
				itemPasteDirsOnly.Click += (sender, args) => PasteDirectoriesOnly(FolderPath);

				menu.Items.AddRange(new ToolStripItem[]
					{
						itemPasteFilesInDir,
						itemPasteDirsOnly
					});

				var level = new List<ToolStripItem>();

				// Only the first dropped item's parent chain drives the "In ..." entries, even
				// when the clipboard holds items from several folders.
				var firstFile = Clipboard.GetFileDropList()[0];
				//  The walk below splits on backslashes; Mono hands back '/' separators.
				var dirName = Path.GetDirectoryName(firstFile)?.Replace(Path.DirectorySeparatorChar, '\\');

				if (dirName != null)
				{
					// Drops a trailing backslash so the LastIndexOf walk below sees only
					// separators between folder names, e.g. "C:\" becomes "C:".
					if (dirName.EndsWith(@"\")) dirName = dirName.Remove(dirName.Length - 1);

					// add "Here"
					var pastepath = FolderPath;
					var itemPasteFilesHere = new ToolStripMenuItem
					{
						Text = "Here"
					};
					itemPasteFilesHere.Click += (sender, args) => PasteFilesIn(pastepath);
					level.Add(itemPasteFilesHere);

					// Offers at most 10 ancestor levels besides "Here".
					var n = 10;

					var relativePath = "";

					// Walks up one folder per pass and never offers the drive itself. For example,
					// "C:\a\b" yields "In .\b\" (FolderPath\b), then "In .\a\b\" (FolderPath\a\b),
					// then stops at "C:".
					while (n-- > 0 && dirName.LastIndexOf('\\') > 0) // stop at top-level
					{
						relativePath = @"\" + dirName.Substring(dirName.LastIndexOf('\\') + 1) + relativePath;

						var itemPasteFilesInHere = new ToolStripMenuItem
						{
							Text = "In ." + relativePath + @"\"
						};
						// The leading backslash is stripped because Path.Combine returns a rooted
						// second argument unchanged, which would drop FolderPath.
						var pastepath2 = Path.Combine(FolderPath, relativePath.Substring(1));
						// pastepath2 is declared inside the loop, so each handler captures its own
						// path rather than the last one.
						itemPasteFilesInHere.Click += (sender, args) => PasteFilesIn(pastepath2);

						level.Add(itemPasteFilesInHere);

						dirName = dirName.Remove(dirName.LastIndexOf('\\'));
					}

					// add items to submenu itemPasteFilesInDir
					itemPasteFilesInDir.DropDownItems.AddRange(level.ToArray());
				}
			} // paste files at time of right-click


			//  Return the menu.
			return menu;

		}

		/// <summary>
		/// Recreates only the folder trees on the clipboard (recursive, no files) under
		/// pasteInPath. Dropped files are ignored, and existing destination folders are reused.
		/// </summary>
		private static void PasteDirectoriesOnly(string pasteInPath)
		{
			try
			{
				foreach (var dir in 
					from p 
					in Clipboard.GetFileDropList().Cast<string>() 
					where Directory.Exists(p) 
					select p)
				{
					DirectoryCopy(dir, Path.Combine(pasteInPath, Path.GetFileName(dir)), true, false);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, ApplicationCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
		}

		private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool includefiles = false )
		{
			// Get the subdirectories for the specified directory.
			DirectoryInfo dir = new DirectoryInfo(sourceDirName);
			DirectoryInfo[] dirs = dir.GetDirectories();

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

			// If the destination directory doesn't exist, create it.
			if (!Directory.Exists(destDirName))
			{
				Directory.CreateDirectory(destDirName);
			}

			// Get the files in the directory and copy them to the new location.
			if (includefiles)
			{
				var files = dir.GetFiles();
				foreach (var file in files)
				{
					var temppath = Path.Combine(destDirName, file.Name);
					// Overwrite is false, so an existing target file throws IOException and aborts
					// the rest of the copy.
					file.CopyTo(temppath, false);
				}
			}

		 	// If copying subdirectories, copy them and their contents to new location.
			if (copySubDirs)
			{
				foreach (var subdir in dirs)
				{
					var temppath = Path.Combine(destDirName, subdir.Name);
					DirectoryCopy(subdir.FullName, temppath, copySubDirs, includefiles);
				}
			}
		}

		/// <summary>
		/// Creates the target folder first, since the "In ..." entries point at subfolders that may
		/// not exist yet. The copies are then queued and run as one FileOperation batch.
		/// </summary>
		private static void PasteFilesIn(string pasteInPath)
		{
			try
			{
				if (!Directory.Exists(pasteInPath)) Directory.CreateDirectory(pasteInPath);

				using (var op = new FileOperation())
				{
					var bPerform = false;
					foreach (var dropItem in Clipboard.GetFileDropList())
					{
						// Skips items already in the target folder so nothing is copied onto
						// itself. The comparison is an exact, case-sensitive string match.
						if (!Path.GetDirectoryName(dropItem).Equals(pasteInPath))
						{
							bPerform = true;
							op.CopyItem(dropItem, pasteInPath);
						}
					}
					// Runs the operation only when at least one item was queued.
					if (bPerform) op.PerformOperations();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, ApplicationCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
		}

		//  End Files

		private void FileToClip()
		{
			if (SelectedItemPaths.Count() != 1) return; 

			try
			{
				//  Let's use the 1st selected path for the command
				var path = SelectedItemPaths.ToList()[0];

				//  This should be redundant because of the same check in the 'if' check above
				if (!File.Exists(path)) throw new Exception("File not found.");

				//  Refuse files larger than 1 MB
				var fi = new FileInfo(path);
				// 1048576 bytes is 1 MB. Larger files are rejected before any text is read.
				if (fi.Length > (1048576)) throw new Exception("File too large.");

				//  Determine text file encoding
				var text = TenClips.FileEncoding.TryLoadFile(path, "");

				//  If FileEncoding hasn't loaded text, load it with the default encoding
				if (string.IsNullOrEmpty(text)) text = File.ReadAllText(path);

				if (string.IsNullOrEmpty(text)) throw new Exception("No text in file.");

				Clipboard.SetText(text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, ApplicationCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void ClipToFile( bool bAppend)
		{
			//  This shouldn't be true ever -- if bad here, don't call this function
			if (SelectedItemPaths.Count() != 1) return; 

			try
			{
				//  ---- get the text from the clipboard ----
				var text = Clipboard.GetText();
				//	return error if clipboard is empty (a case that could have been avoided earlier)
				if (string.IsNullOrEmpty(text)) throw new Exception("No text in clipboard.");

				//  ---- get the file path ----

				//  We should have only 1 selected item
				var path = SelectedItemPaths.ToList()[0];

				if (!File.Exists(path)) throw new Exception("File not found.");

				if (MessageBox.Show($"This will {(bAppend ? "append text to" : "overwrite file")} {Path.GetFileName(path)}. Continue?", ApplicationCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No) return;

				//  Determine text file encoding

				var enc = Encoding.UTF8;

				// Any failure in detection keeps the Encoding.UTF8 set above, so writing still
				// goes ahead.
				try
				{

					var detector = new TenClips.FileEncoding();
					// The detection stream is closed before the write below reopens the file.
					using (var fs = new FileStream(path, FileMode.Open))
					{
						detector.Detect(fs);
					}
					enc = detector.Complete();
					if (enc == null) enc = Encoding.UTF8;

					//  Encoding.UTF8 writes a BOM
					//	We'll decide to not use BOM unless one was detected

					else if (enc.Equals(Encoding.UTF8) && (detector.HasByteOrderMark == false))
						enc = new UTF8Encoding(false, false);

				} catch { }

				if (bAppend)
				{
					File.AppendAllText(path, text, enc);
				}
				else
				{
					File.WriteAllText(path, text, enc);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, ApplicationCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void ClipToNewFile()
		{
			//  The Context menu code wouldn't let there to be both text on the clipboard AND a selected file

			//  Use the SharpShell methods for getting files

			if (SelectedItemPaths.Any() || string.IsNullOrEmpty(FolderPath))
			{
				return;
			}

			try
			{
				//  Get the clipboard text
				var text = Clipboard.GetText();

				//  Inform the user if we had no text to save
				if (string.IsNullOrEmpty(text)) throw new Exception("No text in clipboard.");

				// FilterIndex is 1-based, so 2 preselects "All files". AddExtension still appends
				// ".txt" when the name has no extension.
				var saveFileDialog1 = new SaveFileDialog
				{
					InitialDirectory = FolderPath,
					CheckPathExists = true,
					CheckFileExists = false,
					DefaultExt = "txt",
					Title = "Clipboard to new text file",
					Filter = "Text (*.txt)|*.txt|All files (*.*)|*.*",
					FilterIndex = 2,
					OverwritePrompt = true,
					AddExtension = true
				};
				try
				{
					if (saveFileDialog1.ShowDialog() == DialogResult.OK)
					{
						// Encoding.UTF8 makes WriteAllText emit a byte order mark at the start of
						// the new file.
						File.WriteAllText(saveFileDialog1.FileName, text, Encoding.UTF8);

					}
				}
				finally
				{
					saveFileDialog1?.Dispose();
				}
			}
			catch (Exception ex)
			{
				//	Could be thrown for Unauthorized if cannot save file in the folder
				MessageBox.Show(ex.Message, ApplicationCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Hands the path to the running TenClips window through WM_COPYDATA. The window is found
		/// by its exact caption.
		/// </summary>
		private void LockFile()
		{
			if (SelectedItemPaths.Count() != 1) return;

			try
			{
				//  Let's use the 1st selected path for the command
				var path = SelectedItemPaths.ToList()[0];

				//  This should be redundant because of the same check in the 'if' check above
				if (!File.Exists(path)) throw new Exception("File not found.");

				// Find the target window  
				var mainwin =  NativeMethods.FindWindowByCaption(IntPtr.Zero, "TenClips Main");

				if( mainwin == IntPtr.Zero )
				{
					throw new Exception("TenClips not running or not found.");
				}
				else
				{
					// Fill the struct  
					NativeMethods.COPYDATASTRUCT cds;
					cds.dwData = 1;
					cds.lpData = Marshal.StringToHGlobalUni(path);
					// Byte count includes the terminating null. For example, "C:\a.txt" gives (8 +
					// 1) * 2 = 18 bytes with 2-byte characters.
					cds.cbData = (path.Length + 1) * sizeof(char);

					// Send it  
					IntPtr retVal;
					// Waits at most 1000 ms, and returns at once if the target is hung. In either
					// case retVal does not carry the expected reply, so the lock is reported as
					// failed.
					NativeMethods.SendMessageTimeout(mainwin, NativeMethods.WM_COPYDATA, IntPtr.Zero, ref cds,
						NativeMethods.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out retVal);

					// Safe to free here only because the send is synchronous. The receiver must
					// copy the string while handling the message.
					Marshal.FreeHGlobal(cds.lpData);

					// Check if the IPC went OK  
					if (retVal == (IntPtr) 73)
					{
						// It did \o/  
						MessageBox.Show("File locked.", ApplicationCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
					else
					{
						throw new Exception("Problem when locking file.");
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, ApplicationCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

	}
}
