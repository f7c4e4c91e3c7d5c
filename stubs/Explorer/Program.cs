//  Stand-in for Windows Explorer, which can't run here: it does Explorer's part for the
//  extension and no more. One window per folder named on the command line, all in one process
//  (Mono hands a file drop list between windows of one process only). A right-click on items
//  hands them to a new TenClipsShellExtension, a right-click on empty space hands it the
//  window's folder, and the menu that comes back is shown. Ctrl+C copies the selected items.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TenClipsShell;

namespace Explorer
{
	internal class FolderWindow : Form
	{
		private readonly string _folder;
		private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = View.List };

		public FolderWindow(string folder)
		{
			_folder = Path.GetFullPath(folder);
			Text = _folder;
			Controls.Add(_list);
			_list.MouseUp += OnMouseUp;
			_list.KeyDown += OnKeyDown;
			FormClosed += (sender, args) => { if (Application.OpenForms.Count == 0) Application.Exit(); };
			Fill();
		}

		/// <summary>
		/// Reads the folder's folders and files into the list.
		/// </summary>
		private void Fill()
		{
			_list.Items.Clear();
			foreach (var path in Directory.GetDirectories(_folder).Concat(Directory.GetFiles(_folder)).OrderBy(p => p))
			{
				var name = Path.GetFileName(path) + (Directory.Exists(path) ? Path.DirectorySeparatorChar.ToString() : "");
				_list.Items.Add(new ListViewItem(name) { Tag = path });
			}
		}

		private string[] SelectedPaths()
		{
			return _list.SelectedItems.Cast<ListViewItem>().Select(i => (string)i.Tag).ToArray();
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.C && _list.SelectedItems.Count > 0)
			{
				var list = new StringCollection();
				list.AddRange(SelectedPaths());
				Clipboard.SetFileDropList(list);
			}
		}

		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right) return;

			var extension = new TenClipsShellExtension();
			var hit = _list.HitTest(e.Location).Item;
			if (hit == null)
			{
				extension.Initialize(_folder, new string[0]);
			}
			else
			{
				if (!hit.Selected)
				{
					_list.SelectedItems.Clear();
					hit.Selected = true;
				}
				extension.Initialize("", SelectedPaths());
			}

			var menu = extension.QueryContextMenu();
			if (menu == null) return;
			AfterCommand(menu.Items);
			menu.Show(_list, e.Location);
		}

		/// <summary>
		/// Reads every window's folder again once a command of the menu has run.
		/// </summary>
		private static void AfterCommand(ToolStripItemCollection items)
		{
			foreach (var item in items.OfType<ToolStripMenuItem>())
			{
				item.Click += (sender, args) => { foreach (var window in Application.OpenForms.OfType<FolderWindow>().ToList()) window.Fill(); };
				AfterCommand(item.DropDownItems);
			}
		}

		[STAThread]
		private static void Main(string[] folders)
		{
			Application.EnableVisualStyles();
			foreach (var folder in folders)
			{
				new FolderWindow(folder).Show();
			}
			if (folders.Length > 0) Application.Run();
		}
	}
}
