using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// Writes a message for a channel with an editor plugin: the one a draft or the replied
	/// message names, else the channel's, else the built-in HTML editor. Send puts it into Outbox
	/// and queues the Outbox's synchronization; Save draft keeps it in Drafts.
	/// </summary>
	public class ComposeForm : Form
	{
		private LocalClient client;
		private TaskRunner runner;
		private Guid channelGuid;
		private Guid editorGuid;
		private Guid replyGuid;
		private Guid draftGuid;
		private IMessageEditor editor;

		/// <param name="source">A stored draft to go on with, a reply (ReplyGuid set) to write,
		/// or null for a new message.</param>
		/// <param name="preferredEditor">The editor the source names, if any.</param>
		public ComposeForm(LocalClient client, TaskRunner runner, Guid channelGuid, IMessage source, Guid? preferredEditor)
		{
			this.client = client;
			this.runner = runner;
			this.channelGuid = channelGuid;
			this.editorGuid = EditorGuidFor(client, preferredEditor ?? Guid.Empty, channelGuid);
			this.editor = client.EditorProvidersDictionary[editorGuid].CreateEditorInstance();
			InitializeComponent();

			Control control = (Control)editor;
			control.Dock = DockStyle.Fill;
			this.Controls.Add(control);
			control.BringToFront();
			this.toolStrip_Commands.LoadCommands(editor.ContextualCommands);
			editor.UpdateCommandUI += delegate(object sender, CommandUIEventArgs e) { this.toolStrip_Commands.Apply(e); };
			if (Type.GetType("Mono.Runtime") != null)
			{
				// Mono's WebBrowser has no engine, so an editor that has both modes is kept in
				// plain-text mode there.
				editor.ExcuteCommand(new CommandUIEventArgs { Name = "Edit.PlainText" });
				this.toolStrip_Commands.Apply(new CommandUIEventArgs { Name = "Edit.Html", Mask = CommandUIMask.Enabled, Enabled = false });
			}
			if (source != null)
			{
				this.replyGuid = source.ReplyGuid;
				if (client.FindMessageHeaderByGuid(source.Guid) != null)
					this.draftGuid = source.Guid;
				// Imported once the form is shown: before that every control reads Visible false,
				// and an editor that shows its rows by Visible would lay them out wrong.
				this.Shown += delegate { editor.ImportMessage(source); };
			}
		}

		private static Guid EditorGuidFor(LocalClient client, Guid preferred, Guid channelGuid)
		{
			if (client.EditorProvidersDictionary.ContainsKey(preferred))
				return preferred;
			IChannelProvider provider;
			if (client.ChannelProvidersDictionary.TryGetValue(client.GetChannelInfo(channelGuid).ProviderGuid, out provider)
				&& client.EditorProvidersDictionary.ContainsKey(provider.NewMesssageEditorGuid))
				return provider.NewMesssageEditorGuid;
			return HtmlEditorProvider.Guid;
		}

		private Message Stamp(IMessage message, Guid guid)
		{
			Message stamped = new Message(guid, message);
			stamped.ChannelGuid = channelGuid;
			stamped.EditorGuid = editorGuid;
			if (replyGuid != Guid.Empty)
				stamped.ReplyGuid = replyGuid;
			stamped.PublishTime = stamped.UpdateTime = DateTime.Now;
			return stamped;
		}

		/// <summary>
		/// Puts the message into Outbox and queues the Outbox's synchronization, which sends it.
		/// False when the editor refuses the message (it shows why).
		/// </summary>
		public bool Send()
		{
			IMessage message = editor.GetMessage();
			if (message == null)
				return false;
			client.NewMessage(Stamp(message, Guid.Empty), client.Outbox.Guid);
			if (draftGuid != Guid.Empty)
				client.DeleteMessage(draftGuid);
			runner.EnqueueItem(new TaskItem(TaskType.SynchronizeFolder) { FolderGuid = client.Outbox.Guid });
			return true;
		}

		public void SaveDraft()
		{
			Message draft = Stamp(editor.GetDraft(), draftGuid);
			if (draftGuid == Guid.Empty)
				draftGuid = client.NewMessage(draft, client.Drafts.Guid);
			else
				client.StoreMessage(draft);
			editor.MessageModified = false;
		}

		private void button_Send_Click(object sender, EventArgs e)
		{
			if (Send())
				this.Close();
		}

		private void button_SaveDraft_Click(object sender, EventArgs e)
		{
			SaveDraft();
		}

		private void toolStrip_Commands_Command(object sender, CommandUIEventArgs e)
		{
			editor.ExcuteCommand(e);
		}

		#region Windows Form Designer generated code

		private ToolStrip toolStrip_Send;
		private CommandToolStrip toolStrip_Commands;

		private void InitializeComponent()
		{
			this.toolStrip_Send = new ToolStrip();
			this.toolStrip_Commands = new CommandToolStrip();
			this.SuspendLayout();
			// 
			// toolStrip_Send
			// 
			this.toolStrip_Send.Items.Add(new ToolStripButton("&Send", null, this.button_Send_Click) { Name = "button_Send" });
			this.toolStrip_Send.Items.Add(new ToolStripButton("Save &draft", null, this.button_SaveDraft_Click) { Name = "button_SaveDraft" });
			this.toolStrip_Send.Name = "toolStrip_Send";
			// 
			// toolStrip_Commands
			// 
			this.toolStrip_Commands.Name = "toolStrip_Commands";
			this.toolStrip_Commands.Command += new CommandUIEventHandler(this.toolStrip_Commands_Command);
			// 
			// ComposeForm
			// 
			this.ClientSize = new Size(680, 480);
			this.Controls.Add(this.toolStrip_Commands);
			this.Controls.Add(this.toolStrip_Send);
			this.Name = "ComposeForm";
			this.Text = "Message";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
