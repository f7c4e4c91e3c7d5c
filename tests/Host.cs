using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TenClipsShell.Tests
{
	/// <summary>
	/// Explorer's part for the tests: hands the extension a folder or items, gets its menu and
	/// clicks an item, answering the dialog the click opens.
	/// </summary>
	internal static class Host
	{
		public static ContextMenuStrip Menu(string folderPath, params string[] selectedItemPaths)
		{
			var extension = new TenClipsShellExtension();
			extension.Initialize(folderPath, selectedItemPaths);
			return extension.QueryContextMenu();
		}

		public static ToolStripItem Find(ContextMenuStrip menu, params string[] texts)
		{
			ToolStripItemCollection items = menu.Items;
			ToolStripItem item = null;
			foreach (var text in texts)
			{
				item = items.Cast<ToolStripItem>().Single(i => i.Text == text);
				items = (item as ToolStripMenuItem)?.DropDownItems;
			}
			return item;
		}

		/// <summary>
		/// Clicks the item; a message box that opens is answered with the button named answer, a
		/// save dialog with the file name saveAs. Returns the message shown, or null.
		/// </summary>
		public static string Click(ToolStripItem item, string answer = "OK", string saveAs = null)
		{
			string message = null;
			using (var timer = new Timer { Interval = 100 })
			{
				timer.Tick += (sender, args) =>
				{
					foreach (Form form in Application.OpenForms)
					{
						var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
						if (text != null)
						{
							message = (string)text.GetValue(form);
							Press(form, answer);
							return;
						}
						if (saveAs != null && form.Visible)
						{
							Controls(form).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = saveAs;
							Press(form, "Save");
							return;
						}
					}
				};
				timer.Start();
				item.PerformClick();
			}
			return message;
		}

		private static void Press(Form form, string button)
		{
			Controls(form).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
		}

		private static Control[] Controls(Control parent)
		{
			return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c))).ToArray();
		}

		public static void CopyFiles(params string[] paths)
		{
			var list = new StringCollection();
			list.AddRange(paths);
			Clipboard.SetFileDropList(list);
		}

		public static string NewFolder()
		{
			var path = Path.Combine(Path.GetTempPath(), "tenclips-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
