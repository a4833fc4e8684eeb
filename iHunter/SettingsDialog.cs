/*
 * Converts the global settings between an XML string and the form's nine controls through the
 * Settings property. The getter builds a new GlobalSettings document and uses Append to add one
 * typed child per control. The setter parses the string and fills each control through Read, which
 * falls back to a default for any element the document lacks. AddRow lays the label-and-control
 * pairs out in a two-column table, in the order they are added.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// Edits the global settings. Settings is their XML: a GlobalSettings element with AutoUpdate,
	/// UpdateInterval (minutes), CheckExists, ColorScheme, TimeSpan (days), ScreenTip,
	/// PersonalName, UseSysLang and DownloadAttachments, as LocalClient reads them.
	/// </summary>
	public class SettingsDialog : Form
	{
		private CheckBox checkBox_AutoUpdate;
		private NumericUpDown numericUpDown_UpdateInterval;
		private CheckBox checkBox_CheckExists;
		private NumericUpDown numericUpDown_ColorScheme;
		private NumericUpDown numericUpDown_TimeSpan;
		private NumericUpDown numericUpDown_ScreenTip;
		private TextBox textBox_PersonalName;
		private CheckBox checkBox_UseSysLang;
		private CheckBox checkBox_DownloadAttachments;
		private Button button_OK;
		private Button button_Cancel;

		public SettingsDialog()
		{
			InitializeComponent();
		}

		public string Settings
		{
			get
			{
				XmlDocument document = new XmlDocument();
				document.AppendChild(document.CreateElement("GlobalSettings"));
				XPathNavigator navigator = document.DocumentElement.CreateNavigator();
				Append(navigator, "AutoUpdate", checkBox_AutoUpdate.Checked);
				Append(navigator, "UpdateInterval", (int)numericUpDown_UpdateInterval.Value);
				Append(navigator, "CheckExists", checkBox_CheckExists.Checked);
				Append(navigator, "ColorScheme", (int)numericUpDown_ColorScheme.Value);
				Append(navigator, "TimeSpan", (int)numericUpDown_TimeSpan.Value);
				Append(navigator, "ScreenTip", (int)numericUpDown_ScreenTip.Value);
				Append(navigator, "PersonalName", textBox_PersonalName.Text);
				Append(navigator, "UseSysLang", checkBox_UseSysLang.Checked);
				Append(navigator, "DownloadAttachments", checkBox_DownloadAttachments.Checked);
				return document.OuterXml;
			}
			set
			{
				XmlDocument document = new XmlDocument();
				// LoadXml throws on text that is not well-formed XML, before any control has been
				// changed.
				document.LoadXml(value);
				XPathNavigator navigator = document.CreateNavigator();
				checkBox_AutoUpdate.Checked = Read(navigator, "AutoUpdate", false);
				// T is inferred from the fallback, so 30 reads the element as int and false reads
				// it as bool. A stored number outside a control's range, such as an UpdateInterval
				// of 0 against its Minimum of 1, makes the Value setter throw, and the controls
				// after it keep their old values.
				numericUpDown_UpdateInterval.Value = Read(navigator, "UpdateInterval", 30);
				checkBox_CheckExists.Checked = Read(navigator, "CheckExists", false);
				numericUpDown_ColorScheme.Value = Read(navigator, "ColorScheme", 0);
				numericUpDown_TimeSpan.Value = Read(navigator, "TimeSpan", 7);
				numericUpDown_ScreenTip.Value = Read(navigator, "ScreenTip", 1);
				textBox_PersonalName.Text = Read(navigator, "PersonalName", string.Empty);
				checkBox_UseSysLang.Checked = Read(navigator, "UseSysLang", true);
				checkBox_DownloadAttachments.Checked = Read(navigator, "DownloadAttachments", false);
			}
		}

		private static void Append(XPathNavigator navigator, string name, object value)
		{
			// Creates an empty child in the root's own prefix and namespace.
			// SelectSingleNode(name) then finds that child under the root, and SetTypedValue
			// writes the value in XML Schema form, such as true as "true".
			navigator.AppendChildElement(navigator.Prefix, name, navigator.LookupNamespace(navigator.Prefix), string.Empty);
			navigator.SelectSingleNode(name).SetTypedValue(value);
		}

		/// <summary>
		/// The value of /GlobalSettings/name, or fallback where the settings have none yet.
		/// </summary>
		public static T Read<T>(XPathNavigator navigator, string name, T fallback)
		{
			// The path is absolute, so the navigator may be positioned anywhere in the document.
			XPathNavigator node = navigator.SelectSingleNode("/GlobalSettings/" + name);
			return node == null ? fallback : (T)node.ValueAs(typeof(T));
		}

		private void InitializeComponent()
		{
			this.checkBox_AutoUpdate = new CheckBox();
			this.numericUpDown_UpdateInterval = new NumericUpDown();
			this.checkBox_CheckExists = new CheckBox();
			this.numericUpDown_ColorScheme = new NumericUpDown();
			this.numericUpDown_TimeSpan = new NumericUpDown();
			this.numericUpDown_ScreenTip = new NumericUpDown();
			this.textBox_PersonalName = new TextBox();
			this.checkBox_UseSysLang = new CheckBox();
			this.checkBox_DownloadAttachments = new CheckBox();
			this.button_OK = new Button();
			this.button_Cancel = new Button();
			TableLayoutPanel table = new TableLayoutPanel();
			table.Dock = DockStyle.Top;
			table.AutoSize = true;
			table.ColumnCount = 2;
			table.Padding = new Padding(8);
			AddRow(table, "Synchronize all on a timer", this.checkBox_AutoUpdate);
			AddRow(table, "Interval (minutes)", this.numericUpDown_UpdateInterval);
			AddRow(table, "Refresh existing messages", this.checkBox_CheckExists);
			AddRow(table, "Color scheme", this.numericUpDown_ColorScheme);
			AddRow(table, "First download (days back)", this.numericUpDown_TimeSpan);
			AddRow(table, "Screen tips", this.numericUpDown_ScreenTip);
			AddRow(table, "Personal name", this.textBox_PersonalName);
			AddRow(table, "Use the system language", this.checkBox_UseSysLang);
			AddRow(table, "Download attachments", this.checkBox_DownloadAttachments);
			this.checkBox_AutoUpdate.Name = "checkBox_AutoUpdate";
			this.numericUpDown_UpdateInterval.Name = "numericUpDown_UpdateInterval";
			this.checkBox_CheckExists.Name = "checkBox_CheckExists";
			this.numericUpDown_ColorScheme.Name = "numericUpDown_ColorScheme";
			this.numericUpDown_TimeSpan.Name = "numericUpDown_TimeSpan";
			this.numericUpDown_ScreenTip.Name = "numericUpDown_ScreenTip";
			this.textBox_PersonalName.Name = "textBox_PersonalName";
			this.checkBox_UseSysLang.Name = "checkBox_UseSysLang";
			this.checkBox_DownloadAttachments.Name = "checkBox_DownloadAttachments";
			this.numericUpDown_UpdateInterval.Minimum = 1;
			this.numericUpDown_UpdateInterval.Maximum = 1440;
			this.numericUpDown_TimeSpan.Maximum = 3650;
			this.numericUpDown_ColorScheme.Maximum = 10;
			this.numericUpDown_ScreenTip.Maximum = 10;
			// 
			// button_OK
			// 
			this.button_OK.DialogResult = DialogResult.OK;
			this.button_OK.Location = new Point(150, 290);
			this.button_OK.Name = "button_OK";
			this.button_OK.Text = "OK";
			// 
			// button_Cancel
			// 
			this.button_Cancel.DialogResult = DialogResult.Cancel;
			this.button_Cancel.Location = new Point(235, 290);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Text = "Cancel";
			// 
			// SettingsDialog
			// 
			this.AcceptButton = this.button_OK;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new Size(330, 325);
			this.Controls.Add(table);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.button_Cancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Settings";
		}

		/// <summary>
		/// RowCount serves as the next free row. The label goes to column 0 and the control, set to
		/// 120 pixels wide, to column 1; then the count grows, so rows appear in call order.
		/// </summary>
		internal static void AddRow(TableLayoutPanel table, string label, Control control)
		{
			table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
			control.Width = 120;
			table.Controls.Add(control, 1, table.RowCount);
			table.RowCount++;
		}
	}
}
