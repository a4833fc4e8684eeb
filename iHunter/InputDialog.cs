/*
 * Shows a modal prompt with a text box prefilled with value. Ask trims the typed text and turns
 * both cancelling and blank input into null.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// Asks for one line of text, such as a folder name.
	/// </summary>
	public class InputDialog : Form
	{
		private Label label_Prompt;
		private TextBox textBox_Value;
		private Button button_OK;
		private Button button_Cancel;

		public InputDialog(string title, string prompt, string value)
		{
			InitializeComponent();
			this.Text = title;
			this.label_Prompt.Text = prompt;
			this.textBox_Value.Text = value;
		}

		/// <summary>
		/// The text entered, or null when the dialog is cancelled or left empty.
		/// </summary>
		public static string Ask(IWin32Window owner, string title, string prompt, string value)
		{
			using (InputDialog dialog = new InputDialog(title, prompt, value))
			{
				// Cancel maps to the empty string so that the single length test below covers it
				// too; "  " entered with OK also trims to "" and gives null.
				string text = dialog.ShowDialog(owner) == DialogResult.OK ? dialog.textBox_Value.Text.Trim() : string.Empty;
				return text.Length == 0 ? null : text;
			}
		}

		private void InitializeComponent()
		{
			this.label_Prompt = new Label();
			this.textBox_Value = new TextBox();
			this.button_OK = new Button();
			this.button_Cancel = new Button();
			// 
			// label_Prompt
			// 
			this.label_Prompt.AutoSize = true;
			this.label_Prompt.Location = new Point(10, 12);
			this.label_Prompt.Name = "label_Prompt";
			// 
			// textBox_Value
			// 
			this.textBox_Value.Location = new Point(10, 32);
			this.textBox_Value.Name = "textBox_Value";
			this.textBox_Value.Size = new Size(280, 20);
			// 
			// button_OK
			// 
			this.button_OK.DialogResult = DialogResult.OK;
			this.button_OK.Location = new Point(134, 64);
			this.button_OK.Name = "button_OK";
			this.button_OK.Text = "OK";
			// 
			// button_Cancel
			// 
			this.button_Cancel.DialogResult = DialogResult.Cancel;
			this.button_Cancel.Location = new Point(215, 64);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Text = "Cancel";
			// 
			// InputDialog
			// 
			this.AcceptButton = this.button_OK;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new Size(300, 98);
			this.Controls.Add(this.label_Prompt);
			this.Controls.Add(this.textBox_Value);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.button_Cancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputDialog";
			this.StartPosition = FormStartPosition.CenterParent;
		}
	}
}
