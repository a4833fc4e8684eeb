/*
 * Connects a LocalClient and a TaskRunner to one window: folders, channels and messages are read
 * from the client into the tree, list box and list view, and commands either call the client
 * directly or queue TaskItems on the runner. Client and runner events arrive on worker threads and
 * are posted to the UI thread with BeginInvoke. Folder and message changes are merged into one
 * ReloadAll, which rebuilds every view and keeps the selected folder, channel and message by Guid.
 * Selecting a message swaps in a viewer control chosen by its ViewerGuid and marks it read, and
 * the settings XML drives an auto-update timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// The main window: the folder tree and the channels on the left, the message list, its search
	/// bar and the message view on the right, the running tasks in the status bar.
	/// </summary>
	public class MainForm : Form
	{
		private LocalClient client;
		private TaskRunner runner;
		/// <summary>
		/// The viewer control currently in panel_Viewer, or null; ShowMessage unhooks and disposes
		/// it before putting in the next one.
		/// </summary>
		private IMessageViewer viewer;
		/// <summary>
		/// The full message fetched for the current view; Reply and Edit draft act on it rather
		/// than on the list selection.
		/// </summary>
		private IMessage shownMessage;
		/// <summary>
		/// True from when ReloadLater posts a reload until ReloadAll starts, so a burst of change
		/// events posts one reload.
		/// </summary>
		private bool reloadPending;

		public MainForm(LocalClient client, TaskRunner runner)
		{
			this.client = client;
			this.runner = runner;
			InitializeComponent();

			// The client and the runner raise these on worker threads.
			client.FolderChanged += client_FolderChanged;
			client.MessageChanged += client_MessageChanged;
			client.ErrorOccur += client_ErrorOccur;
			runner.TaskComplete += runner_TaskComplete;

			// ReloadAll fills the views first; selecting the root node then fires AfterSelect,
			// which loads that folder's messages. An empty tree leaves the selection null.
			ReloadAll();
			this.treeView_Folders.SelectedNode = this.treeView_Folders.Nodes.Count > 0 ? this.treeView_Folders.Nodes[0] : null;
			ApplyAutoUpdate();
		}

		private void client_FolderChanged(object sender, FolderEventArgs e)
		{
			ReloadLater();
		}

		private void client_MessageChanged(object sender, MessageEventArgs e)
		{
			ReloadLater();
		}

		private void client_ErrorOccur(object sender, PluginErrorEventArgs e)
		{
			// A plugin's notification comes with its plugin client as the target.
			bool notice = e.Target is IPluginClient;
			// The message box must be shown on the UI thread, so it is posted; a plugin-client
			// target gives an information box titled Notice instead of an error box.
			BeginInvoke(new MethodInvoker(delegate { MessageBox.Show(this, e.ErrorMessage, notice ? "Notice" : "Error", MessageBoxButtons.OK, notice ? MessageBoxIcon.Information : MessageBoxIcon.Error); }));
		}

		private void runner_TaskComplete(object sender, TaskCompleteEventArgs e)
		{
			// A null Item is reported as Cancelled, but ShowTasks only shows that text once no
			// tasks remain.
			BeginInvoke(new MethodInvoker(delegate
			{
				ReloadAll();
				ShowTasks(e.Item == null ? "Cancelled" : "Done: " + e.Item.Type);
			}));
		}

		/// <summary>
		/// The window stops listening when it closes, before the program disposes the runner and
		/// the client.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Unhooking here stops events raised later from posting BeginInvoke calls to a closed
			// window.
			client.FolderChanged -= client_FolderChanged;
			client.MessageChanged -= client_MessageChanged;
			client.ErrorOccur -= client_ErrorOccur;
			runner.TaskComplete -= runner_TaskComplete;
			base.OnFormClosed(e);
		}

		#region Folder tree, channels and message list

		/// <summary>
		/// Fills tree with the folders from Root down, each tagged with its Guid and, when counts
		/// is set, named with its unread count.
		/// </summary>
		internal static void FillFolderTree(TreeView tree, LocalClient client, bool counts)
		{
			// The tree is rebuilt from scratch between BeginUpdate and EndUpdate, and ExpandAll
			// opens every level.
			tree.BeginUpdate();
			tree.Nodes.Clear();
			tree.Nodes.Add(FolderNode(client, client.RootFolder, counts));
			tree.ExpandAll();
			tree.EndUpdate();
		}

		private static TreeNode FolderNode(LocalClient client, IFolder folder, bool counts)
		{
			// Counts are queried only when wanted: a folder with 3 unread shows as "Name (3)",
			// with none just "Name". The recursion below adds each subfolder under its parent's
			// node.
			int unread = counts ? client.GetUnreadMessageCount(folder.Guid, false) : 0;
			TreeNode node = new TreeNode(unread > 0 ? string.Format("{0} ({1})", folder.Name, unread) : folder.Name);
			node.Tag = folder.Guid;
			foreach (IFolder sub in client.GetSubFolders(folder.Guid))
			{
				node.Nodes.Add(FolderNode(client, sub, counts));
			}
			return node;
		}

		private static TreeNode FindNode(TreeNodeCollection nodes, Guid guid)
		{
			// Depth-first search on the Guid Tags that returns the first match or null; null
			// clears the selection when the folder is gone.
			foreach (TreeNode node in nodes)
			{
				TreeNode found = (Guid)node.Tag == guid ? node : FindNode(node.Nodes, guid);
				if (found != null)
					return found;
			}
			return null;
		}

		private IFolder SelectedFolder
		{
			// Each read resolves the node's Guid through the client, so the result follows the
			// client's current data; SelectedMessage and SelectedChannel work the same way for
			// their lists.
			get { return this.treeView_Folders.SelectedNode == null ? null : client.FindFolderByGuid((Guid)this.treeView_Folders.SelectedNode.Tag); }
		}

		private IMessage SelectedMessage
		{
			get { return this.listView_Messages.SelectedItems.Count == 0 ? null : client.FindMessageHeaderByGuid((Guid)this.listView_Messages.SelectedItems[0].Tag); }
		}

		private ChannelInfo? SelectedChannel
		{
			get { return this.listBox_Channels.SelectedItem == null ? (ChannelInfo?)null : ((ChannelItem)this.listBox_Channels.SelectedItem).Info; }
		}

		/// <summary>
		/// Reloads once on the UI thread however many changes the client reports meanwhile.
		/// </summary>
		private void ReloadLater()
		{
			// BeginInvoke needs the window handle, so changes reported before the handle exists
			// post nothing.
			if (reloadPending || !IsHandleCreated)
				return;
			reloadPending = true;
			BeginInvoke(new MethodInvoker(ReloadAll));
		}

		private void ReloadAll()
		{
			// The flag is cleared first, so a change reported during this reload posts another
			// reload instead of being dropped.
			reloadPending = false;
			// The selection is taken before FillFolderTree clears the nodes, then restored by
			// Guid.
			Guid selected = SelectedFolder == null ? Guid.Empty : SelectedFolder.Guid;
			FillFolderTree(this.treeView_Folders, client, true);
			this.treeView_Folders.SelectedNode = FindNode(this.treeView_Folders.Nodes, selected);

			// The old ChannelItem is kept and matched by Guid against the fresh list to restore
			// the selection.
			object channel = this.listBox_Channels.SelectedItem;
			this.listBox_Channels.Items.Clear();
			foreach (ChannelInfo info in client.GetChannelInfos())
			{
				this.listBox_Channels.Items.Add(new ChannelItem(info));
				if (channel != null && ((ChannelItem)channel).Info.Guid == info.Guid)
					this.listBox_Channels.SelectedIndex = this.listBox_Channels.Items.Count - 1;
			}
			ReloadMessages();
			ShowTasks(null);
		}

		private void ReloadMessages()
		{
			IMessage[] messages;
			// Search mode queries the client, passing blank boxes as null; otherwise the selected
			// folder's headers are shown, or none at all.
			if (this.searching)
				messages = client.Search(TextOrNull(this.textBox_SearchTitle), TextOrNull(this.textBox_SearchAuthor), this.checkBox_SearchUnread.Checked);
			else if (SelectedFolder != null)
				messages = client.GetMessageHeaders(SelectedFolder.Guid);
			else
				messages = new IMessage[0];

			// This is read before Items.Clear, which empties the selection that SelectedMessage
			// relies on.
			Guid selected = SelectedMessage == null ? Guid.Empty : SelectedMessage.Guid;
			this.listView_Messages.BeginUpdate();
			this.listView_Messages.Items.Clear();
			// Newest first; unread rows get a bold font and "unread" in the Read column.
			foreach (IMessage message in messages.OrderByDescending(m => m.PublishTime))
			{
				ListViewItem item = new ListViewItem(new string[] { message.Title, message.Author, message.PublishTime.ToString("g"), message.Read ? "" : "unread" });
				item.Tag = message.Guid;
				if (!message.Read)
					item.Font = new Font(this.listView_Messages.Font, FontStyle.Bold);
				this.listView_Messages.Items.Add(item);
				// Reselecting the same message lets listView_Messages_SelectedIndexChanged return
				// early instead of rebuilding the viewer.
				item.Selected = message.Guid == selected;
			}
			this.listView_Messages.EndUpdate();
		}

		private static string TextOrNull(TextBox textBox)
		{
			// Whitespace-only input counts as no filter, so "  " gives null.
			return textBox.Text.Trim().Length == 0 ? null : textBox.Text.Trim();
		}

		private void treeView_Folders_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Picking a folder leaves search mode, the Search button enters it, and ReloadAll
			// keeps whichever mode is on.
			this.searching = false;
			ReloadMessages();
		}

		private bool searching;

		private void button_Search_Click(object sender, EventArgs e)
		{
			this.searching = true;
			ReloadMessages();
		}

		/// <summary>
		/// Wraps a ChannelInfo so the ListBox shows its Name through ToString while the Guid stays
		/// available for reselection.
		/// </summary>
		private class ChannelItem
		{
			public ChannelItem(ChannelInfo info)
			{
				Info = info;
			}

			public ChannelInfo Info { get; private set; }

			public override string ToString()
			{
				return Info.Name;
			}
		}

		#endregion

		#region Message view

		private void listView_Messages_SelectedIndexChanged(object sender, EventArgs e)
		{
			IMessage header = SelectedMessage;
			// Rebuilding is skipped while the selection is still the shown message, as happens
			// after ReloadAll reselects it.
			if (header == null || (shownMessage != null && shownMessage.Guid == header.Guid))
				return;
			ShowMessage(header);
		}

		/// <summary>
		/// Shows the full message with the viewer its ViewerGuid names, else the built-in HTML
		/// viewer, and marks it read.
		/// </summary>
		private void ShowMessage(IMessage header)
		{
			// The list holds only headers; the full message, with its attachments, is fetched here
			// and may be null.
			shownMessage = client.FindMessageByGuid(header.Guid);
			if (viewer != null)
			{
				viewer.UpdateCommandUI -= viewer_UpdateCommandUI;
				((Control)viewer).Dispose();
				viewer = null;
			}
			this.listView_Attachments.Items.Clear();
			// The toolbar and attachments are cleared before the null check, so a message that
			// cannot be found leaves an empty view.
			this.toolStrip_Viewer.LoadCommands(null);
			if (shownMessage == null)
				return;

			IViewerProvider provider;
			// A provider registered under the message's ViewerGuid supplies the control; no
			// provider, or a null instance, falls back to HtmlMessageViewer.
			if (client.ViewerProvidersDictionary.TryGetValue(shownMessage.ViewerGuid, out provider))
				viewer = provider.CreateViewerInstance();
			if (viewer == null)
				viewer = new HtmlMessageViewer();
			Control control = (Control)viewer;
			control.Dock = DockStyle.Fill;
			this.panel_Viewer.Controls.Add(control);
			// Toolbar buttons come from the viewer's ContextualCommands. The viewer reports their
			// state through UpdateCommandUI, and clicks go back to it through ExcuteCommand.
			this.toolStrip_Viewer.LoadCommands(viewer.ContextualCommands);
			viewer.UpdateCommandUI += viewer_UpdateCommandUI;
			viewer.DisplayMessage(shownMessage);

			foreach (IAttachment attachment in shownMessage.Attachments)
			{
				ListViewItem item = new ListViewItem(new string[] { attachment.FileName, attachment.Size.ToString(), attachment.LocalPath });
				item.Tag = attachment;
				this.listView_Attachments.Items.Add(item);
			}

			// Read is set on the header, and the reload updates the bold row and the folder's
			// unread count; its reselection does not reopen the message.
			if (!header.Read)
			{
				header.Read = true;
				ReloadAll();
			}
		}

		private void viewer_UpdateCommandUI(object sender, CommandUIEventArgs e)
		{
			this.toolStrip_Viewer.Apply(e);
		}

		private void toolStrip_Viewer_Command(object sender, CommandUIEventArgs e)
		{
			if (viewer != null)
				viewer.ExcuteCommand(e);
		}

		private IAttachment SelectedAttachment
		{
			get { return this.listView_Attachments.SelectedItems.Count == 0 ? null : (IAttachment)this.listView_Attachments.SelectedItems[0].Tag; }
		}

		private void menuItem_DownloadAttachment_Click(object sender, EventArgs e)
		{
			if (SelectedAttachment == null)
				return;
			TaskItem item = new TaskItem(TaskType.DownloadAttachment);
			item.Attachments.Add(SelectedAttachment);
			Enqueue(item);
		}

		private void menuItem_OpenAttachment_Click(object sender, EventArgs e)
		{
			IAttachment attachment = SelectedAttachment;
			if (attachment == null)
				return;
			// Opening needs the downloaded copy at LocalPath, and downloading is queued separately
			// as a DownloadAttachment task.
			if (!File.Exists(attachment.LocalPath))
			{
				MessageBox.Show(this, "Download the attachment first.", "Open attachment");
				return;
			}
			// Mono opens no document by itself on Unix; the desktop's opener does it there.
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				Process.Start("xdg-open", "\"" + attachment.LocalPath + "\"");
			else
				Process.Start(new ProcessStartInfo(attachment.LocalPath) { UseShellExecute = true });
		}

		#endregion

		#region Tasks and settings

		/// <summary>
		/// The status bar is refreshed at once so the queued task shows before it finishes.
		/// </summary>
		private void Enqueue(TaskItem item)
		{
			runner.EnqueueItem(item);
			ShowTasks(null);
		}

		public void ShowError(Exception error)
		{
			Console.Error.WriteLine(error);
			this.label_Status.Text = "Error: " + error.Message;
		}

		private void ShowTasks(string last)
		{
			string[] tasks = runner.GetTaskInfos();
			// Queued tasks are joined with "; ", so two tasks give "A; B"; when none remain, last
			// is shown, or "Ready" if it is null.
			this.label_Status.Text = tasks.Length > 0 ? string.Join("; ", tasks) : (last ?? "Ready");
		}

		private void menuItem_SynchronizeAll_Click(object sender, EventArgs e)
		{
			Enqueue(new TaskItem(TaskType.SynchronizeAll));
		}

		private void menuItem_Cancel_Click(object sender, EventArgs e)
		{
			runner.CancelAll();
		}

		private void menuItem_Settings_Click(object sender, EventArgs e)
		{
			using (SettingsDialog dialog = new SettingsDialog())
			{
				dialog.Settings = client.GlobalSettings;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// The settings are stored back on the client before ApplyAutoUpdate parses
					// them.
					client.GlobalSettings = dialog.Settings;
					ApplyAutoUpdate();
				}
			}
		}

		/// <summary>
		/// Synchronizes all every UpdateInterval minutes while AutoUpdate is set.
		/// </summary>
		private void ApplyAutoUpdate()
		{
			XmlDocument document = new XmlDocument();
			try
			{
				document.LoadXml(client.GlobalSettings);
			}
			catch (XmlException)
			{
				// Settings that are not well-formed XML leave the timer as it was.
				return;
			}
			// UpdateInterval is in minutes and clamped to at least 1: 30 gives 1,800,000 ms, and 0
			// or less gives 60,000 ms.
			this.timer_AutoUpdate.Interval = Math.Max(1, SettingsDialog.Read(document.CreateNavigator(), "UpdateInterval", 30)) * 60000;
			this.timer_AutoUpdate.Enabled = SettingsDialog.Read(document.CreateNavigator(), "AutoUpdate", false);
		}

		private void menuItem_Plugins_Click(object sender, EventArgs e)
		{
			using (PluginsDialog dialog = new PluginsDialog(client))
			{
				dialog.ShowDialog(this);
			}
			// The reload runs after the dialog closes, whichever way it was closed.
			ReloadAll();
		}

		#endregion

		#region Folder commands

		private void menuItem_NewFolder_Click(object sender, EventArgs e)
		{
			IFolder parent = SelectedFolder;
			// With no folder selected no name is asked, and the null name short-circuits the test
			// below before parent.Guid is read.
			string name = parent == null ? null : InputDialog.Ask(this, "New folder", "Name of the new folder:", string.Empty);
			// A Guid.Empty result from NewFolder is reported as a name clash.
			if (name != null && client.NewFolder(new LocalFolder { Name = name }, parent.Guid) == Guid.Empty)
				MessageBox.Show(this, "A folder of that name is already there.", "New folder");
		}

		private void menuItem_RenameFolder_Click(object sender, EventArgs e)
		{
			IFolder folder = SelectedFolder;
			if (folder == null || folder.IsSpecialFolder)
				return;
			string name = InputDialog.Ask(this, "Rename folder", "New name:", folder.Name);
			// A copy of the folder is stored with only Name changed, keeping Guid, Settings and
			// Parent. A false return is reported as a name clash.
			if (name != null && !client.StoreFolder(new LocalFolder { Guid = folder.Guid, Name = name, Settings = folder.Settings, Parent = folder.Parent }))
				MessageBox.Show(this, "A folder of that name is already there.", "Rename folder");
		}

		private void menuItem_MoveFolder_Click(object sender, EventArgs e)
		{
			IFolder folder = SelectedFolder;
			if (folder == null || folder.IsSpecialFolder)
				return;
			Guid target = FolderDialog.Ask(this, client, "Move folder to");
			// Targets the folder IsAncestorOf are skipped, which keeps a folder out of its own
			// subtree; a cancelled picker returns Guid.Empty and nothing happens.
			if (target != Guid.Empty && !folder.IsAncestorOf(client.FindFolderByGuid(target)))
				client.MoveFolder(folder.Guid, target);
		}

		private void menuItem_CopyFolder_Click(object sender, EventArgs e)
		{
			IFolder folder = SelectedFolder;
			if (folder == null || folder.IsSpecialFolder)
				return;
			Guid target = FolderDialog.Ask(this, client, "Copy folder to");
			if (target != Guid.Empty && !folder.IsAncestorOf(client.FindFolderByGuid(target)))
				client.CopyFolder(folder.Guid, target);
			ReloadAll();
		}

		private void menuItem_DeleteFolder_Click(object sender, EventArgs e)
		{
			IFolder folder = SelectedFolder;
			// Special folders are excluded here, as in rename, move and copy.
			if (folder != null && !folder.IsSpecialFolder)
				client.DeleteFolder(folder.Guid);
		}

		private void menuItem_MarkAllRead_Click(object sender, EventArgs e)
		{
			if (SelectedFolder == null)
				return;
			client.MarkAllMessages(SelectedFolder.Guid, true);
			ReloadAll();
		}

		private void menuItem_SynchronizeFolder_Click(object sender, EventArgs e)
		{
			if (SelectedFolder != null)
				Enqueue(new TaskItem(TaskType.SynchronizeFolder) { FolderGuid = SelectedFolder.Guid });
		}

		#endregion

		#region Message commands

		private void MarkSelected(bool read)
		{
			if (SelectedMessage == null)
				return;
			// Read is set on the header object from the client, then the reload updates bold rows
			// and counts.
			SelectedMessage.Read = read;
			ReloadAll();
		}

		private void menuItem_MarkRead_Click(object sender, EventArgs e)
		{
			MarkSelected(true);
		}

		private void menuItem_MarkUnread_Click(object sender, EventArgs e)
		{
			MarkSelected(false);
		}

		private void menuItem_MoveMessage_Click(object sender, EventArgs e)
		{
			IMessage message = SelectedMessage;
			// The folder picker opens only when a message is selected.
			Guid target = message == null ? Guid.Empty : FolderDialog.Ask(this, client, "Move message to");
			if (target != Guid.Empty)
				client.MoveMessage(message.Guid, target);
		}

		private void menuItem_CopyMessage_Click(object sender, EventArgs e)
		{
			IMessage message = SelectedMessage;
			Guid target = message == null ? Guid.Empty : FolderDialog.Ask(this, client, "Copy message to");
			if (target != Guid.Empty)
				client.CopyMessage(message.Guid, target);
		}

		private void menuItem_DeleteMessage_Click(object sender, EventArgs e)
		{
			if (SelectedMessage != null)
				client.DeleteMessage(SelectedMessage.Guid);
		}

		private void menuItem_SynchronizeMessage_Click(object sender, EventArgs e)
		{
			if (SelectedMessage == null)
				return;
			TaskItem item = new TaskItem(TaskType.SynchronizeMessages);
			item.Messages.Add(SelectedMessage);
			Enqueue(item);
		}

		private void menuItem_NewMessage_Click(object sender, EventArgs e)
		{
			if (SelectedChannel == null)
			{
				MessageBox.Show(this, "Select the channel to write for.", "New message");
				return;
			}
			// A new message needs a channel; the compose window opens without a message or an
			// editor Guid and does not block this window.
			new ComposeForm(client, runner, SelectedChannel.Value.Guid, null, null).Show(this);
		}

		private void menuItem_Reply_Click(object sender, EventArgs e)
		{
			if (shownMessage == null)
				return;
			// The reply is prefilled with the title, the category and the author as receiver, and
			// keeps the channel and editor of the shown message.
			Message reply = new Message { ReplyGuid = shownMessage.Guid, Title = shownMessage.Title, Receiver = shownMessage.Author, Category = shownMessage.Category };
			new ComposeForm(client, runner, shownMessage.ChannelGuid, reply, shownMessage.EditorGuid).Show(this);
		}

		private void menuItem_EditDraft_Click(object sender, EventArgs e)
		{
			// Editing is offered only for a shown message inside the Drafts folder tree, which is
			// reopened with its own editor.
			if (shownMessage != null && client.Drafts.IsAncestorOf(shownMessage.Folder))
				new ComposeForm(client, runner, shownMessage.ChannelGuid, shownMessage, shownMessage.EditorGuid).Show(this);
		}

		#endregion

		#region Channel commands

		private void menuItem_AddChannel_Click(object sender, EventArgs e)
		{
			using (ChannelDialog dialog = new ChannelDialog(client, null))
			{
				// The channel is added only on OK, but the list is reloaded either way.
				if (dialog.ShowDialog(this) == DialogResult.OK)
					client.AddChannle(dialog.Info);
			}
			ReloadAll();
		}

		private void menuItem_EditChannel_Click(object sender, EventArgs e)
		{
			if (SelectedChannel == null)
				return;
			using (ChannelDialog dialog = new ChannelDialog(client, SelectedChannel))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
					client.SetChannelInfo(dialog.Info);
			}
			ReloadAll();
		}

		private void menuItem_RemoveChannel_Click(object sender, EventArgs e)
		{
			if (SelectedChannel == null)
				return;
			client.RemoveChannel(SelectedChannel.Value.Guid);
			ReloadAll();
		}

		private void menuItem_SynchronizeChannel_Click(object sender, EventArgs e)
		{
			if (SelectedChannel != null)
				Enqueue(new TaskItem(TaskType.SynchronizeChannel) { ChannelGuid = SelectedChannel.Value.Guid });
		}

		#endregion

		#region Windows Form Designer generated code

		private MenuStrip menuStrip_Main;
		private SplitContainer splitContainer_Main;
		private SplitContainer splitContainer_Left;
		private SplitContainer splitContainer_Right;
		private TreeView treeView_Folders;
		private ListBox listBox_Channels;
		private Panel panel_Search;
		private TextBox textBox_SearchTitle;
		private TextBox textBox_SearchAuthor;
		private CheckBox checkBox_SearchUnread;
		private Button button_Search;
		private ListView listView_Messages;
		/// <summary>
		/// Its buttons are loaded for each viewer in ShowMessage, and its Command event passes
		/// clicks to the current viewer.
		/// </summary>
		private CommandToolStrip toolStrip_Viewer;
		private Panel panel_Viewer;
		private ListView listView_Attachments;
		private StatusStrip statusStrip_Main;
		private ToolStripStatusLabel label_Status;
		/// <summary>
		/// Its Tick runs the same handler as Synchronize all; ApplyAutoUpdate sets its interval and
		/// whether it runs.
		/// </summary>
		private Timer timer_AutoUpdate;

		/// <summary>
		/// Builds a top-level menu from its entries; Item below binds one entry to its click
		/// handler for the menu bar built in InitializeComponent.
		/// </summary>
		private static ToolStripMenuItem Menu(string text, params ToolStripItem[] items)
		{
			ToolStripMenuItem menu = new ToolStripMenuItem(text);
			menu.DropDownItems.AddRange(items);
			return menu;
		}

		private static ToolStripMenuItem Item(string text, EventHandler click)
		{
			return new ToolStripMenuItem(text, null, click);
		}

		/// <summary>
		/// Places the folders above the channels on the left, and the search bar, message list,
		/// viewer toolbar, viewer and attachment list on the right. Every menu entry and the
		/// timer's Tick are wired to the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			this.menuStrip_Main = new MenuStrip();
			this.splitContainer_Main = new SplitContainer();
			this.splitContainer_Left = new SplitContainer();
			this.splitContainer_Right = new SplitContainer();
			this.treeView_Folders = new TreeView();
			this.listBox_Channels = new ListBox();
			this.panel_Search = new Panel();
			this.textBox_SearchTitle = new TextBox();
			this.textBox_SearchAuthor = new TextBox();
			this.checkBox_SearchUnread = new CheckBox();
			this.button_Search = new Button();
			this.listView_Messages = new ListView();
			this.toolStrip_Viewer = new CommandToolStrip();
			this.panel_Viewer = new Panel();
			this.listView_Attachments = new ListView();
			this.statusStrip_Main = new StatusStrip();
			this.label_Status = new ToolStripStatusLabel();
			this.timer_AutoUpdate = new Timer();
			this.SuspendLayout();
			// 
			// menuStrip_Main
			// 
			this.menuStrip_Main.Items.AddRange(new ToolStripItem[] {
				Menu("&File",
					Item("&Settings...", this.menuItem_Settings_Click),
					Item("&Plugins...", this.menuItem_Plugins_Click),
					Item("E&xit", delegate { this.Close(); })),
				Menu("F&older",
					Item("&New...", this.menuItem_NewFolder_Click),
					Item("&Rename...", this.menuItem_RenameFolder_Click),
					Item("&Move to...", this.menuItem_MoveFolder_Click),
					Item("&Copy to...", this.menuItem_CopyFolder_Click),
					Item("&Delete", this.menuItem_DeleteFolder_Click),
					Item("Mark all r&ead", this.menuItem_MarkAllRead_Click),
					Item("&Synchronize", this.menuItem_SynchronizeFolder_Click)),
				Menu("&Message",
					Item("&New...", this.menuItem_NewMessage_Click),
					Item("&Reply...", this.menuItem_Reply_Click),
					Item("&Edit draft...", this.menuItem_EditDraft_Click),
					Item("Mark r&ead", this.menuItem_MarkRead_Click),
					Item("Mark &unread", this.menuItem_MarkUnread_Click),
					Item("&Move to...", this.menuItem_MoveMessage_Click),
					Item("&Copy to...", this.menuItem_CopyMessage_Click),
					Item("&Delete", this.menuItem_DeleteMessage_Click),
					Item("&Synchronize", this.menuItem_SynchronizeMessage_Click),
					Item("Download &attachment", this.menuItem_DownloadAttachment_Click),
					Item("&Open attachment", this.menuItem_OpenAttachment_Click)),
				Menu("&Channel",
					Item("&Add...", this.menuItem_AddChannel_Click),
					Item("&Edit...", this.menuItem_EditChannel_Click),
					Item("&Remove", this.menuItem_RemoveChannel_Click),
					Item("&Synchronize", this.menuItem_SynchronizeChannel_Click)),
				Menu("&Tools",
					Item("Synchronize &all", this.menuItem_SynchronizeAll_Click),
					Item("&Cancel tasks", this.menuItem_Cancel_Click))});
			this.menuStrip_Main.Name = "menuStrip_Main";
			// 
			// splitContainer_Main
			// 
			this.splitContainer_Main.Dock = DockStyle.Fill;
			this.splitContainer_Main.Name = "splitContainer_Main";
			this.splitContainer_Main.Panel1.Controls.Add(this.splitContainer_Left);
			this.splitContainer_Main.Panel2.Controls.Add(this.splitContainer_Right);
			this.splitContainer_Main.Size = new Size(1000, 652);
			this.splitContainer_Main.SplitterDistance = 220;
			// 
			// splitContainer_Left
			// 
			this.splitContainer_Left.Dock = DockStyle.Fill;
			this.splitContainer_Left.Name = "splitContainer_Left";
			this.splitContainer_Left.Orientation = Orientation.Horizontal;
			this.splitContainer_Left.Panel1.Controls.Add(this.treeView_Folders);
			this.splitContainer_Left.Panel2.Controls.Add(this.listBox_Channels);
			this.splitContainer_Left.Size = new Size(220, 652);
			this.splitContainer_Left.SplitterDistance = 420;
			// 
			// treeView_Folders
			// 
			this.treeView_Folders.Dock = DockStyle.Fill;
			this.treeView_Folders.HideSelection = false;
			this.treeView_Folders.Name = "treeView_Folders";
			this.treeView_Folders.AfterSelect += new TreeViewEventHandler(this.treeView_Folders_AfterSelect);
			// 
			// listBox_Channels
			// 
			this.listBox_Channels.Dock = DockStyle.Fill;
			this.listBox_Channels.Name = "listBox_Channels";
			// 
			// splitContainer_Right
			// 
			this.splitContainer_Right.Dock = DockStyle.Fill;
			this.splitContainer_Right.Name = "splitContainer_Right";
			this.splitContainer_Right.Orientation = Orientation.Horizontal;
			this.splitContainer_Right.Panel1.Controls.Add(this.listView_Messages);
			this.splitContainer_Right.Panel1.Controls.Add(this.panel_Search);
			this.splitContainer_Right.Panel2.Controls.Add(this.panel_Viewer);
			this.splitContainer_Right.Panel2.Controls.Add(this.toolStrip_Viewer);
			this.splitContainer_Right.Panel2.Controls.Add(this.listView_Attachments);
			this.splitContainer_Right.Size = new Size(776, 652);
			this.splitContainer_Right.SplitterDistance = 250;
			// 
			// panel_Search
			// 
			this.panel_Search.Controls.Add(new Label { Text = "Title", AutoSize = true, Location = new Point(4, 7) });
			this.panel_Search.Controls.Add(this.textBox_SearchTitle);
			this.panel_Search.Controls.Add(new Label { Text = "Author", AutoSize = true, Location = new Point(180, 7) });
			this.panel_Search.Controls.Add(this.textBox_SearchAuthor);
			this.panel_Search.Controls.Add(this.checkBox_SearchUnread);
			this.panel_Search.Controls.Add(this.button_Search);
			this.panel_Search.Dock = DockStyle.Top;
			this.panel_Search.Height = 30;
			this.panel_Search.Name = "panel_Search";
			this.textBox_SearchTitle.Location = new Point(40, 4);
			this.textBox_SearchTitle.Name = "textBox_SearchTitle";
			this.textBox_SearchTitle.Width = 130;
			this.textBox_SearchAuthor.Location = new Point(230, 4);
			this.textBox_SearchAuthor.Name = "textBox_SearchAuthor";
			this.textBox_SearchAuthor.Width = 110;
			this.checkBox_SearchUnread.Location = new Point(350, 4);
			this.checkBox_SearchUnread.Name = "checkBox_SearchUnread";
			this.checkBox_SearchUnread.Text = "Unread only";
			this.button_Search.Location = new Point(460, 3);
			this.button_Search.Name = "button_Search";
			this.button_Search.Text = "&Search";
			this.button_Search.Click += new EventHandler(this.button_Search_Click);
			// 
			// listView_Messages
			// 
			this.listView_Messages.Columns.Add("Title", 300);
			this.listView_Messages.Columns.Add("Author", 120);
			this.listView_Messages.Columns.Add("Time", 130);
			this.listView_Messages.Columns.Add("Read", 60);
			this.listView_Messages.Dock = DockStyle.Fill;
			this.listView_Messages.FullRowSelect = true;
			this.listView_Messages.HideSelection = false;
			this.listView_Messages.MultiSelect = false;
			this.listView_Messages.Name = "listView_Messages";
			this.listView_Messages.View = View.Details;
			this.listView_Messages.SelectedIndexChanged += new EventHandler(this.listView_Messages_SelectedIndexChanged);
			// 
			// toolStrip_Viewer
			// 
			this.toolStrip_Viewer.Name = "toolStrip_Viewer";
			this.toolStrip_Viewer.Command += new CommandUIEventHandler(this.toolStrip_Viewer_Command);
			// 
			// panel_Viewer
			// 
			this.panel_Viewer.Dock = DockStyle.Fill;
			this.panel_Viewer.Name = "panel_Viewer";
			// 
			// listView_Attachments
			// 
			this.listView_Attachments.Columns.Add("Attachment", 250);
			this.listView_Attachments.Columns.Add("Size", 80);
			this.listView_Attachments.Columns.Add("Local file", 300);
			this.listView_Attachments.Dock = DockStyle.Bottom;
			this.listView_Attachments.FullRowSelect = true;
			this.listView_Attachments.Height = 70;
			this.listView_Attachments.MultiSelect = false;
			this.listView_Attachments.Name = "listView_Attachments";
			this.listView_Attachments.View = View.Details;
			// 
			// statusStrip_Main
			// 
			this.statusStrip_Main.Items.Add(this.label_Status);
			this.statusStrip_Main.Name = "statusStrip_Main";
			this.label_Status.Name = "label_Status";
			// 
			// timer_AutoUpdate
			// 
			this.timer_AutoUpdate.Tick += new EventHandler(this.menuItem_SynchronizeAll_Click);
			// 
			// MainForm
			// 
			this.ClientSize = new Size(1000, 700);
			this.Controls.Add(this.splitContainer_Main);
			this.Controls.Add(this.statusStrip_Main);
			this.Controls.Add(this.menuStrip_Main);
			this.MainMenuStrip = this.menuStrip_Main;
			this.Name = "MainForm";
			this.Text = "iHunter";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
