/*
 * Builds a new ChannelInfo or edits an existing one. The constructor fills the folder list from
 * Inbox down, then either lists every provider or locks the box to the channel's own provider and
 * loads its configure editor with the stored settings. Choosing a provider swaps in that
 * provider's wizard pages. Info reads the provider, trimmed name, folder and settings off the
 * controls each time it is read, and OK closes the dialog only once a provider and a non-blank
 * name are given.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// Adds a channel (a provider, its new-channel wizard pages, a name and a folder under Inbox)
	/// or edits one (its provider's configure editor). The pages and editors hand their settings
	/// XML over through their public Settings property.
	/// </summary>
	public class ChannelDialog : Form
	{
		private LocalClient client;
		private ChannelInfo info;
		private UserControl[] pages = new UserControl[0];

		public ChannelDialog(LocalClient client, ChannelInfo? existing)
		{
			this.client = client;
			InitializeComponent();
			// Inbox is added first, so index 0 of the folder box is always Inbox.
			AddFolders(client.Inbox, string.Empty);

			if (existing == null)
			{
				foreach (IChannelProvider provider in client.ChannelProvidersDictionary.Values)
					this.comboBox_Provider.Items.Add(new ProviderItem(provider));
				// Setting the index while the box is enabled raises SelectedIndexChanged, which
				// shows the first provider's wizard pages.
				this.comboBox_Provider.SelectedIndex = this.comboBox_Provider.Items.Count > 0 ? 0 : -1;
				this.comboBox_Folder.SelectedIndex = 0;
				this.Text = "Add channel";
			}
			else
			{
				info = existing.Value;
				IChannelProvider provider;
				// Disabled before the item is selected, so the selection handler skips the wizard
				// pages and the configure editor shown below is used instead.
				this.comboBox_Provider.Enabled = false;
				// If the provider is no longer loaded, no page is shown and Info keeps the stored
				// settings unchanged.
				if (client.ChannelProvidersDictionary.TryGetValue(info.ProviderGuid, out provider))
				{
					this.comboBox_Provider.Items.Add(new ProviderItem(provider));
					this.comboBox_Provider.SelectedIndex = 0;
					ShowPages(new UserControl[] { provider.GetChannelConfigureEditor() });
					foreach (UserControl page in pages)
						SettingsProperty(page).SetValue(page, info.Settings, null);
				}
				this.textBox_Name.Text = info.Name;
				foreach (FolderItem item in this.comboBox_Folder.Items)
					if (item.Guid == info.FolderGuid)
						this.comboBox_Folder.SelectedItem = item;
				this.Text = "Edit channel";
			}
		}

		/// <summary>
		/// The channel as the dialog leaves it: the settings of the last page that has any.
		/// </summary>
		public ChannelInfo Info
		{
			get
			{
				if (this.comboBox_Provider.SelectedItem != null)
					info.ProviderGuid = ((ProviderItem)this.comboBox_Provider.SelectedItem).Provider.Guid;
				info.Name = this.textBox_Name.Text.Trim();
				info.FolderGuid = ((FolderItem)this.comboBox_Folder.SelectedItem).Guid;
				foreach (UserControl page in pages)
					info.Settings = (string)SettingsProperty(page).GetValue(page, null);
				return info;
			}
		}

		private static PropertyInfo SettingsProperty(UserControl page)
		{
			return page.GetType().GetProperty("Settings", typeof(string));
		}

		/// <summary>
		/// Each level adds four spaces, so a folder two levels under Inbox is listed with eight
		/// spaces before its name.
		/// </summary>
		private void AddFolders(IFolder folder, string indent)
		{
			this.comboBox_Folder.Items.Add(new FolderItem(folder.Guid, indent + folder.Name));
			foreach (IFolder sub in client.GetSubFolders(folder.Guid))
				AddFolders(sub, indent + "    ");
		}

		private void ShowPages(UserControl[] newPages)
		{
			this.panel_Pages.Controls.Clear();
			// Keeps only pages that expose a string Settings property, so the reflection calls in
			// Info and the constructor find it on every kept page.
			pages = Array.FindAll(newPages ?? new UserControl[0], page => page != null && SettingsProperty(page) != null);
			foreach (UserControl page in pages)
				this.panel_Pages.Controls.Add(page);
		}

		private void comboBox_Provider_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Skipped in edit mode, where the box is disabled.
			if (this.comboBox_Provider.Enabled)
				ShowPages(((ProviderItem)this.comboBox_Provider.SelectedItem).Provider.GetNewChannelWizardPages());
		}

		private void button_OK_Click(object sender, EventArgs e)
		{
			// Leaving DialogResult unset keeps the dialog open.
			if (this.comboBox_Provider.SelectedItem == null || this.textBox_Name.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "Choose a provider and give the channel a name.", this.Text);
				return;
			}
			this.DialogResult = DialogResult.OK;
		}

		private class ProviderItem
		{
			public ProviderItem(IChannelProvider provider)
			{
				Provider = provider;
			}

			public IChannelProvider Provider { get; private set; }

			public override string ToString()
			{
				return Provider.Name;
			}
		}

		private class FolderItem
		{
			public FolderItem(Guid guid, string text)
			{
				Guid = guid;
				Text = text;
			}

			public Guid Guid { get; private set; }
			public string Text { get; private set; }

			public override string ToString()
			{
				return Text;
			}
		}

		#region Windows Form Designer generated code

		private ComboBox comboBox_Provider;
		private FlowLayoutPanel panel_Pages;
		private TextBox textBox_Name;
		private ComboBox comboBox_Folder;
		private Button button_OK;
		private Button button_Cancel;

		private void InitializeComponent()
		{
			this.comboBox_Provider = new ComboBox();
			this.panel_Pages = new FlowLayoutPanel();
			this.textBox_Name = new TextBox();
			this.comboBox_Folder = new ComboBox();
			this.button_OK = new Button();
			this.button_Cancel = new Button();
			this.SuspendLayout();
			// 
			// comboBox_Provider
			// 
			this.comboBox_Provider.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox_Provider.Location = new Point(90, 10);
			this.comboBox_Provider.Name = "comboBox_Provider";
			this.comboBox_Provider.Width = 300;
			this.comboBox_Provider.SelectedIndexChanged += new EventHandler(this.comboBox_Provider_SelectedIndexChanged);
			// 
			// panel_Pages
			// 
			this.panel_Pages.AutoScroll = true;
			this.panel_Pages.FlowDirection = FlowDirection.TopDown;
			this.panel_Pages.Location = new Point(10, 40);
			this.panel_Pages.Name = "panel_Pages";
			this.panel_Pages.Size = new Size(500, 260);
			this.panel_Pages.WrapContents = false;
			// 
			// textBox_Name
			// 
			this.textBox_Name.Location = new Point(90, 310);
			this.textBox_Name.Name = "textBox_Name";
			this.textBox_Name.Width = 300;
			// 
			// comboBox_Folder
			// 
			this.comboBox_Folder.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox_Folder.Location = new Point(90, 340);
			this.comboBox_Folder.Name = "comboBox_Folder";
			this.comboBox_Folder.Width = 300;
			// 
			// button_OK
			// 
			this.button_OK.Location = new Point(350, 375);
			this.button_OK.Name = "button_OK";
			this.button_OK.Text = "OK";
			this.button_OK.Click += new EventHandler(this.button_OK_Click);
			// 
			// button_Cancel
			// 
			this.button_Cancel.DialogResult = DialogResult.Cancel;
			this.button_Cancel.Location = new Point(435, 375);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Text = "Cancel";
			// 
			// ChannelDialog
			// 
			this.AcceptButton = this.button_OK;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new Size(520, 410);
			this.Controls.Add(new Label { Text = "Provider", AutoSize = true, Location = new Point(10, 13) });
			this.Controls.Add(this.comboBox_Provider);
			this.Controls.Add(this.panel_Pages);
			this.Controls.Add(new Label { Text = "Name", AutoSize = true, Location = new Point(10, 313) });
			this.Controls.Add(this.textBox_Name);
			this.Controls.Add(new Label { Text = "Folder", AutoSize = true, Location = new Point(10, 343) });
			this.Controls.Add(this.comboBox_Folder);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.button_Cancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChannelDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
