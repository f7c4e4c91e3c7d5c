using System;
using TenClipsShell;
using SharpShell;

namespace MsdnMag
{
	/// <summary>
	/// Codes to determine which form of a path you want returned.
	/// </summary>
	public enum SIGDN : uint
	{
		/// <summary>
		/// the item's normal display name
		/// </summary>
		SIGDN_NORMALDISPLAY = 0,

		/// <summary>
		/// the item's parsing name relative to its parent
		/// </summary>
		SIGDN_PARENTRELATIVEPARSING = 0x80018001,

		/// <summary>
		/// the item's name relative to its parent, for the address bar
		/// </summary>
		SIGDN_PARENTRELATIVEFORADDRESSBAR = 0x8007c001,

		/// <summary>
		/// the item's parsing name relative to the desktop
		/// </summary>
		SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,

		/// <summary>
		/// the item's editing name relative to its parent
		/// </summary>
		SIGDN_PARENTRELATIVEEDITING = 0x80031001,

		/// <summary>
		/// the item's editing name relative to the desktop
		/// </summary>
		SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,

		/// <summary>
		/// Only if file system path, where FS Path. Can return NULL.
		/// </summary>
		SIGDN_FILESYSPATH = 0x80058000,

		/// <summary>
		/// Only if URL path. Can return NULL.
		/// </summary>
		SIGDN_URL = 0x80068000,
	}

	/// <summary>
	/// File Operation Flags for IFileOperation::SetOperationFlags.
	/// </summary>
	[Flags]
	enum FileOperationFlags : uint
	{
		/// <summary>
		/// Bit flags meant to be ORed together. For example, FOF_SILENT | FOF_NOCONFIRMATION is
		/// 0x0014.
		/// </summary>
		FOF_MULTIDESTFILES = 0x0001,
		FOF_CONFIRMMOUSE = 0x0002,
		/// <summary>
		/// Do not show a dialog during the process
		/// </summary>
		FOF_SILENT = 0x0004,
		/// <summary>
		/// Gives the copied item a new name when the destination already holds one with the same
		/// name.
		/// </summary>
		FOF_RENAMEONCOLLISION = 0x0008,
		/// <summary>
		/// Do not ask the user to confirm selection
		/// </summary>
		FOF_NOCONFIRMATION = 0x0010,
		FOF_WANTMAPPINGHANDLE = 0x0020,
		/// <summary>
		/// Delete the file to the recycle bin.  (Required flag to send a file to the bin
		/// </summary>
		FOF_ALLOWUNDO = 0x0040,
		FOF_FILESONLY = 0x0080,
		/// <summary>
		/// Do not show the names of the files or folders that are being processed
		/// </summary>
		FOF_SIMPLEPROGRESS = 0x0100,
		/// <summary>
		/// Do not confirm the creation of a new folder if the operation requires one to be created
		/// </summary>
		FOF_NOCONFIRMMKDIR = 0x0200,
		/// <summary>
		/// Suppresses the shell's error dialogs, so failures surface only as the operation's
		/// result.
		/// </summary>
		FOF_NOERRORUI = 0x0400,
		FOF_NOCOPYSECURITYATTRIBS = 0x0800,
		FOF_NORECURSION = 0x1000,
		FOF_NO_CONNECTED_ELEMENTS = 0x2000,
		FOF_WANTNUKEWARNING = 0x4000,
		FOF_NORECURSEREPARSE = 0x8000,
		/// <summary>
		/// Follow junctions instead of skipping them
		/// </summary>
		FOFX_NOSKIPJUNCTIONS = 0x00010000,
		/// <summary>
		/// FOFX_ values start at bit 16, above every FOF_ value, so both families share one mask
		/// without overlap.
		/// </summary>
		FOFX_PREFERHARDLINK = 0x00020000,
		FOFX_SHOWELEVATIONPROMPT = 0x00040000,
		FOFX_EARLYFAILURE = 0x00100000,
		FOFX_PRESERVEFILEEXTENSIONS = 0x00200000,
		FOFX_KEEPNEWERFILE = 0x00400000,
		FOFX_NOCOPYHOOKS = 0x00800000,
		FOFX_NOMINIMIZEBOX = 0x01000000,
		FOFX_MOVEACLSACROSSVOLUMES = 0x02000000,
		FOFX_DONTDISPLAYSOURCEPATH = 0x04000000,
		FOFX_DONTDISPLAYDESTPATH = 0x08000000
	}
}
