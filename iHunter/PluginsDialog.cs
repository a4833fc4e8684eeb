/*
 * Shows the plugins that the client's PluginManager reports, one row each with name, state and
 * description, and acts on the selected one. Each row keeps its plugin's Guid in Tag. The button
 * handlers read that Guid back through SelectedPlugin and call the manager, then rebuild the whole
 * list with ReloadPlugins. The State column therefore shows the manager's answer after the action,
 * not a change made in the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// Lists the installed plugins with their state; installs one from a file, enables, disables
	/// and uninstalls them.
	/// </summary>
	public class PluginsDialog : Form
	{
		private LocalClient client;

		public PluginsDialog(LocalClient client)
		{
			this.client = client;
			InitializeComponent();
			ReloadPlugins();
		}

		private void ReloadPlugins()
		{
			this.listView_Plugins.Items.Clear();
			foreach (PluginInfo info in client.PluginManager.GetPluginInfos())
			{
				ListViewItem item = new ListViewItem(new string[] { info.Name, info.State.ToString(), info.Description });
				item.Tag = info.Guid;
				this.listView_Plugins.Items.Add(item);
			}
		}

		private Guid SelectedPlugin
		{
			// Guid.Empty stands for no selection. MultiSelect is off, so item 0 is the only
			// selected item.
			get { return this.listView_Plugins.SelectedItems.Count == 0 ? Guid.Empty : (Guid)this.listView_Plugins.SelectedItems[0].Tag; }
		}

		private void button_Install_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "Plugins (*.dll)|*.dll|All files|*.*";
				if (dialog.ShowDialog(this) == DialogResult.OK)
					client.PluginManager.InstallPlugin(dialog.FileName);
			}
			ReloadPlugins();
		}

		private void button_Enable_Click(object sender, EventArgs e)
		{
			if (SelectedPlugin != Guid.Empty)
				client.PluginManager.EnablePlugin(SelectedPlugin);
			ReloadPlugins();
		}

		private void button_Disable_Click(object sender, EventArgs e)
		{
			if (SelectedPlugin != Guid.Empty)
				client.PluginManager.DisablePlugin(SelectedPlugin);
			ReloadPlugins();
		}

		private void button_Uninstall_Click(object sender, EventArgs e)
		{
			// The && skips UninstallPlugin when nothing is selected, and only a false result from
			// it brings up the message.
			if (SelectedPlugin != Guid.Empty && !client.PluginManager.UninstallPlugin(SelectedPlugin))
				MessageBox.Show(this, "This plugin cannot be uninstalled.", "Uninstall");
			ReloadPlugins();
		}

		#region Windows Form Designer generated code

		private ListView listView_Plugins;
		private FlowLayoutPanel panel_Buttons;

		private void InitializeComponent()
		{
			this.listView_Plugins = new ListView();
			this.panel_Buttons = new FlowLayoutPanel();
			this.SuspendLayout();
			// 
			// listView_Plugins
			// 
			this.listView_Plugins.Columns.Add("Name", 180);
			this.listView_Plugins.Columns.Add("State", 90);
			this.listView_Plugins.Columns.Add("Description", 300);
			this.listView_Plugins.Dock = DockStyle.Fill;
			this.listView_Plugins.FullRowSelect = true;
			this.listView_Plugins.HideSelection = false;
			this.listView_Plugins.MultiSelect = false;
			this.listView_Plugins.Name = "listView_Plugins";
			this.listView_Plugins.View = View.Details;
			// 
			// panel_Buttons
			// 
			this.panel_Buttons.Controls.Add(new Button { Text = "&Install...", Name = "button_Install" });
			this.panel_Buttons.Controls.Add(new Button { Text = "&Enable", Name = "button_Enable" });
			this.panel_Buttons.Controls.Add(new Button { Text = "&Disable", Name = "button_Disable" });
			this.panel_Buttons.Controls.Add(new Button { Text = "&Uninstall", Name = "button_Uninstall" });
			this.panel_Buttons.Controls.Add(new Button { Text = "Close", Name = "button_Close", DialogResult = DialogResult.Cancel });
			this.panel_Buttons.Controls["button_Install"].Click += new EventHandler(this.button_Install_Click);
			this.panel_Buttons.Controls["button_Enable"].Click += new EventHandler(this.button_Enable_Click);
			this.panel_Buttons.Controls["button_Disable"].Click += new EventHandler(this.button_Disable_Click);
			this.panel_Buttons.Controls["button_Uninstall"].Click += new EventHandler(this.button_Uninstall_Click);
			this.panel_Buttons.Dock = DockStyle.Bottom;
			this.panel_Buttons.Height = 34;
			this.panel_Buttons.Name = "panel_Buttons";
			// 
			// PluginsDialog
			// 
			this.CancelButton = (IButtonControl)this.panel_Buttons.Controls["button_Close"];
			this.ClientSize = new Size(600, 300);
			this.Controls.Add(this.listView_Plugins);
			this.Controls.Add(this.panel_Buttons);
			this.Name = "PluginsDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Plugins";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
