// Small stand-in for the WindowsAPICodePack package (its Dialogs part), which no package registry serves.
// Written from the client's calls (TestWindow.xaml.cs, OnPathSelectB): a folder picker handed on to
// Windows Forms' FolderBrowserDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult
	{
		Ok,
		Cancel
	}

	public class CommonOpenFileDialog
	{
		/// <summary>
		/// Shown as the FolderBrowserDialog description.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Folder selected when the dialog opens; DefaultDirectory is used when this is empty.
		/// </summary>
		public string InitialDirectory { get; set; }

		public string DefaultDirectory { get; set; }

		/// <summary>
		/// When false the dialog offers a button to create a new folder.
		/// </summary>
		public bool EnsurePathExists { get; set; }

		// FolderBrowserDialog has no equivalent for these: it always picks one file system
		// folder, shows its own tree and does not touch the recent list.
		public bool IsFolderPicker { get; set; }
		public bool AddToMostRecentlyUsedList { get; set; }
		public bool AllowNonFileSystemItems { get; set; }
		public bool EnsureValidNames { get; set; }
		public bool Multiselect { get; set; }
		public bool ShowPlacesList { get; set; }

		/// <summary>
		/// The selected folder after ShowDialog returned Ok.
		/// </summary>
		public string FileName { get; private set; }

		public CommonFileDialogResult ShowDialog()
		{
			using (var dialog = new FolderBrowserDialog
			{
				Description = Title,
				SelectedPath = string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory : InitialDirectory,
				ShowNewFolderButton = !EnsurePathExists
			})
			{
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return CommonFileDialogResult.Cancel;
				}
				FileName = dialog.SelectedPath;
				return CommonFileDialogResult.Ok;
			}
		}
	}
}
