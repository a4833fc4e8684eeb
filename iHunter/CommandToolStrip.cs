using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.XPath;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// A toolbar of a viewer's or editor's contextual commands (Command elements with Name, Text
	/// and Type: Button, Check, List with Item children, or Color). A click raises Command with
	/// the element's state; UpdateCommandUI events are applied through Apply.
	/// </summary>
	public class CommandToolStrip : ToolStrip
	{
		public event CommandUIEventHandler Command;

		// Set while Apply changes an item, so the change is not sent back as a command.
		private bool applying;

		public void LoadCommands(XPathNavigator commands)
		{
			this.Items.Clear();
			if (commands == null)
			{
				return;
			}
			foreach (XPathNavigator command in commands.Select("//Command"))
			{
				string name = command.GetAttribute("Name", string.Empty);
				string text = command.GetAttribute("Text", string.Empty);
				ToolStripItem item;
				switch (command.GetAttribute("Type", string.Empty))
				{
					case "List":
						ToolStripComboBox comboBox = new ToolStripComboBox();
						comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
						comboBox.ToolTipText = text;
						foreach (XPathNavigator choice in command.Select("Item"))
						{
							comboBox.Items.Add(choice.Value);
						}
						comboBox.SelectedIndexChanged += delegate { Raise(name, false, comboBox.SelectedItem); };
						item = comboBox;
						break;
					case "Color":
						item = new ToolStripButton(text, null, delegate
						{
							using (ColorDialog dialog = new ColorDialog())
							{
								if (dialog.ShowDialog(this) == DialogResult.OK)
								{
									Raise(name, false, dialog.Color);
								}
							}
						});
						break;
					default:
						ToolStripButton button = new ToolStripButton(text);
						button.Click += delegate { Raise(name, button.Checked, null); };
						item = button;
						break;
				}
				item.Name = name;
				this.Items.Add(item);
			}
		}

		private void Raise(string name, bool isChecked, object value)
		{
			if (Command != null && !applying)
			{
				Command(this, new CommandUIEventArgs { Name = name, Checked = isChecked, Value = value });
			}
		}

		/// <summary>
		/// Applies the fields that e.Mask names to the command e.Name.
		/// </summary>
		public void Apply(CommandUIEventArgs e)
		{
			ToolStripItem item = this.Items[e.Name];
			if (item == null)
			{
				return;
			}
			applying = true;
			if ((e.Mask & CommandUIMask.Enabled) != 0)
				item.Enabled = e.Enabled;
			if ((e.Mask & CommandUIMask.Checked) != 0 && item is ToolStripButton)
				((ToolStripButton)item).Checked = e.Checked;
			if ((e.Mask & CommandUIMask.Text) != 0)
				item.Text = e.Text;
			if ((e.Mask & CommandUIMask.Tooltip) != 0)
				item.ToolTipText = e.Tooltip;
			if ((e.Mask & CommandUIMask.SmallImage) != 0)
				item.Image = e.SmallImage;
			if ((e.Mask & CommandUIMask.Value) != 0 && item is ToolStripComboBox)
				((ToolStripComboBox)item).Text = Convert.ToString(e.Value);
			applying = false;
		}
	}
}
