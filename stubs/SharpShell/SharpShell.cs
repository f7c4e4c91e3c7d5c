//  Stand-in for the SharpShell library, which NuGet does not serve here: only the members the
//  extension uses, plus Explorer's side of a context menu (Initialize, QueryContextMenu), which
//  the Explorer stand-in and the tests call. Nothing is registered with Windows.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
	public enum AssociationType
	{
		Class,
		AllFiles
	}

	/// <summary>
	/// Says which shell items the server is registered for. Registration is Windows' part, so the
	/// stand-in only carries the attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class COMServerAssociationAttribute : Attribute
	{
		public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
		{
		}
	}
}

namespace SharpShell.SharpContextMenu
{
	public abstract class SharpContextMenu
	{
		protected IEnumerable<string> SelectedItemPaths { get; private set; } = new string[0];

		protected string FolderPath { get; private set; } = "";

		protected abstract bool CanShowMenu();

		protected abstract ContextMenuStrip CreateMenu();

		/// <summary>
		/// Explorer's IShellExtInit.Initialize: a right-click on a folder's background hands the
		/// folder and no items; a right-click on items hands the items and no folder.
		/// </summary>
		public void Initialize(string folderPath, IEnumerable<string> selectedItemPaths)
		{
			FolderPath = folderPath ?? "";
			SelectedItemPaths = new List<string>(selectedItemPaths ?? new string[0]);
		}

		/// <summary>
		/// Explorer's IContextMenu.QueryContextMenu: the menu to show, or null for none.
		/// </summary>
		public ContextMenuStrip QueryContextMenu()
		{
			return CanShowMenu() ? CreateMenu() : null;
		}
	}
}
