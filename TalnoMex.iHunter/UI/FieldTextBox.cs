using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// The editor that holds FieldTextBoxes: it hears when one gets focus, when its text changes
	/// and when its clipboard state changes.
	/// </summary>
	public interface IFieldTextBoxOwner
	{
		void EnterFieldTextBox(FieldTextBox txtBox);
		void EnableClipboardButtons(bool cut, bool undo, bool redo);
		void MarkMessageModified();
	}

	/// <summary>
	/// A text box for one named field of a message editor; it reports to its owner and can show a
	/// tip beside itself.
	/// </summary>
	public class FieldTextBox : TextBox
	{
		private IContainer components;
		private ToolTip toolTip;
		private IFieldTextBoxOwner owner;
		private string tipText;

		public FieldTextBox()
		{
			InitializeComponent();
		}

		public FieldTextBox(IFieldTextBoxOwner owner, string name)
			: this()
		{
			this.Name = name;
			SetOwner(owner, null);
		}

		public void SetOwner(IFieldTextBoxOwner owner, string tipText)
		{
			this.owner = owner;
			this.tipText = tipText;
		}

		/// <summary>
		/// Shows the tip given to SetOwner while the mouse rests on the box.
		/// </summary>
		public bool EnableTip
		{
			get { return toolTip.GetToolTip(this).Length > 0; }
			set { toolTip.SetToolTip(this, value ? tipText : null); }
		}

		public void ShowTip(string text)
		{
			toolTip.Show(text, this, 0, this.Height, 3000);
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			if (owner != null)
			{
				owner.EnterFieldTextBox(this);
				UpdateClipboardButtons();
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if (owner != null)
				owner.MarkMessageModified();
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			UpdateClipboardButtons();
		}

		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			base.OnMouseUp(mevent);
			UpdateClipboardButtons();
		}

		private void UpdateClipboardButtons()
		{
			// A text box has no redo.
			if (owner != null)
				owner.EnableClipboardButtons(this.SelectionLength > 0, this.CanUndo, false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.toolTip = new ToolTip(this.components);
			this.toolTip.IsBalloon = true;
		}
	}
}
