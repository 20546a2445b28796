// Stand-in for the Windows shell's Shell32 COM library, written from the callers in src/:
// BrowseForFolder hands on to FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Shell32
{
	public enum ShellSpecialFolderConstants { ssfDRIVES = 17 }

	public class FolderItem
	{
		public string Path { get; internal set; }
	}

	public class Folder2
	{
		public FolderItem Self { get; internal set; }
	}

	public class ShellClass
	{
		// Gives null when the user cancels.
		public Folder2 BrowseForFolder(int Hwnd, string Title, int Options, object RootFolder)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				dlg.Description = Title;
				if (RootFolder is ShellSpecialFolderConstants) dlg.RootFolder = Environment.SpecialFolder.MyComputer;
				if (dlg.ShowDialog(Control.FromHandle(new IntPtr(Hwnd))) != DialogResult.OK) return null;
				return new Folder2 { Self = new FolderItem { Path = dlg.SelectedPath } };
			}
		}
	}
}
