/*
 * Shows the folder tree without unread counts in a fixed modal dialog. Each node's Tag holds its
 * folder Guid, which AfterSelect copies into selectedGuid for Ask to return after OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// Picks a folder from the folder tree, as the target of a move or a copy.
	/// </summary>
	public class FolderDialog : Form
	{
		private TreeView treeView_Folders;
		private Button button_OK;
		private Button button_Cancel;
		/// <summary>
		/// This is set on every tree selection, so it holds the last node clicked; Ask reads it
		/// only when the dialog closes with OK.
		/// </summary>
		private Guid selectedGuid;

		public FolderDialog(LocalClient client, string title)
		{
			InitializeComponent();
			this.Text = title;
			MainForm.FillFolderTree(this.treeView_Folders, client, false);
		}

		/// <summary>
		/// The chosen folder's Guid, or Guid.Empty when the dialog is cancelled.
		/// </summary>
		public static Guid Ask(IWin32Window owner, LocalClient client, string title)
		{
			using (FolderDialog dialog = new FolderDialog(client, title))
			{
				return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.selectedGuid : Guid.Empty;
			}
		}

		private void InitializeComponent()
		{
			this.treeView_Folders = new TreeView();
			this.button_OK = new Button();
			this.button_Cancel = new Button();
			// 
			// treeView_Folders
			// 
			this.treeView_Folders.HideSelection = false;
			this.treeView_Folders.Location = new Point(10, 10);
			this.treeView_Folders.Name = "treeView_Folders";
			this.treeView_Folders.Size = new Size(280, 250);
			this.treeView_Folders.AfterSelect += delegate(object sender, TreeViewEventArgs e) { this.selectedGuid = (Guid)e.Node.Tag; };
			// 
			// button_OK
			// 
			this.button_OK.DialogResult = DialogResult.OK;
			this.button_OK.Location = new Point(134, 270);
			this.button_OK.Name = "button_OK";
			this.button_OK.Text = "OK";
			// 
			// button_Cancel
			// 
			this.button_Cancel.DialogResult = DialogResult.Cancel;
			this.button_Cancel.Location = new Point(215, 270);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Text = "Cancel";
			// 
			// FolderDialog
			// 
			this.AcceptButton = this.button_OK;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new Size(300, 304);
			this.Controls.Add(this.treeView_Folders);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.button_Cancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FolderDialog";
			this.StartPosition = FormStartPosition.CenterParent;
		}
	}
}
