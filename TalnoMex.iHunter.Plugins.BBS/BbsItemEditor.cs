/*
 * A Windows Forms control for writing BBS posts and BBS mail. A type selector, receiver, reply-to,
 * board and title fields sit above a multiline body, and rows are shown or hidden according to
 * post versus mail and new versus reply. ImportMessage sets isReply before switching mode, so the
 * right rows appear. GetMessage validates with tips turned on and builds a message, while GetDraft
 * builds one without checks. Edit and formatting buttons are driven by raising UpdateCommandUI,
 * and ExcuteCommand applies clipboard commands to whichever text box had focus last.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using TalnoMex.iHunter.UI;
using TalnoMex.iHunter.Plugins.BBS.Properties;

namespace TalnoMex.iHunter.Plugins.BBS
{
	public class BbsItemEditor : UserControl,IFieldTextBoxOwner,IMessageEditor
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panel_Fields;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel_Fields;
		private System.Windows.Forms.Label label_Type;
		private System.Windows.Forms.Label label_Receiver;
		private System.Windows.Forms.Label label_ReplyTo;
		private System.Windows.Forms.Label label_Board;
		private System.Windows.Forms.Label label_Title;
		private System.Windows.Forms.ComboBox comboBox_Type;
		private TalnoMex.iHunter.UI.FieldTextBox textBox_Contents;

		#region Constructor and destructor

		public BbsItemEditor()
		{
			InitializeComponent();
			// Init must follow InitializeComponent because it places its text boxes in the
			// designer-built table, and its SelectedIndex assignment reaches ShowFieldRows, which
			// reads those boxes.
			Init();
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region Init struct

		/// <summary>
		/// Lays out a table of 4 columns: 8px margin, 75px label column, a fill column for inputs,
		/// and 8px margin. Rows 0 to 4 are type, receiver, reply-to, board and title, and Init adds
		/// the field boxes into column 2.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel_Fields = new System.Windows.Forms.Panel();
			this.tableLayoutPanel_Fields = new System.Windows.Forms.TableLayoutPanel();
			this.label_Type = new System.Windows.Forms.Label();
			this.label_Receiver = new System.Windows.Forms.Label();
			this.label_ReplyTo = new System.Windows.Forms.Label();
			this.label_Board = new System.Windows.Forms.Label();
			this.label_Title = new System.Windows.Forms.Label();
			this.comboBox_Type = new System.Windows.Forms.ComboBox();
			this.textBox_Contents = new TalnoMex.iHunter.UI.FieldTextBox();
			this.panel_Fields.SuspendLayout();
			this.tableLayoutPanel_Fields.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel_Fields
			// 
			this.panel_Fields.AutoSize = true;
			this.panel_Fields.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel_Fields.Controls.Add(this.tableLayoutPanel_Fields);
			this.panel_Fields.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel_Fields.Location = new System.Drawing.Point(0, 0);
			this.panel_Fields.Name = "panel_Fields";
			this.panel_Fields.Size = new System.Drawing.Size(614, 84);
			this.panel_Fields.TabIndex = 0;
			// 
			// tableLayoutPanel_Fields
			// 
			this.tableLayoutPanel_Fields.AutoSize = true;
			this.tableLayoutPanel_Fields.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel_Fields.ColumnCount = 4;
			this.tableLayoutPanel_Fields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
			this.tableLayoutPanel_Fields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 75F));
			this.tableLayoutPanel_Fields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel_Fields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
			this.tableLayoutPanel_Fields.Controls.Add(this.label_Type, 1, 0);
			this.tableLayoutPanel_Fields.Controls.Add(this.label_Receiver, 1, 1);
			this.tableLayoutPanel_Fields.Controls.Add(this.label_ReplyTo, 1, 2);
			this.tableLayoutPanel_Fields.Controls.Add(this.label_Board, 1, 3);
			this.tableLayoutPanel_Fields.Controls.Add(this.label_Title, 1, 4);
			this.tableLayoutPanel_Fields.Controls.Add(this.comboBox_Type, 2, 0);
			this.tableLayoutPanel_Fields.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel_Fields.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel_Fields.Name = "tableLayoutPanel_Fields";
			this.tableLayoutPanel_Fields.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
			this.tableLayoutPanel_Fields.RowCount = 5;
			this.tableLayoutPanel_Fields.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel_Fields.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel_Fields.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel_Fields.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel_Fields.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel_Fields.Size = new System.Drawing.Size(614, 84);
			this.tableLayoutPanel_Fields.TabIndex = 0;
			// 
			// label_Type
			// 
			this.label_Type.AutoSize = true;
			this.label_Type.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label_Type.Location = new System.Drawing.Point(11, 5);
			this.label_Type.Name = "label_Type";
			this.label_Type.Size = new System.Drawing.Size(69, 26);
			this.label_Type.TabIndex = 0;
			this.label_Type.Text = "Type :";
			this.label_Type.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label_Receiver
			// 
			this.label_Receiver.AutoSize = true;
			this.label_Receiver.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label_Receiver.Location = new System.Drawing.Point(11, 31);
			this.label_Receiver.Name = "label_Receiver";
			this.label_Receiver.Size = new System.Drawing.Size(69, 12);
			this.label_Receiver.TabIndex = 1;
			this.label_Receiver.Text = "Receiver : ";
			this.label_Receiver.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label_ReplyTo
			// 
			this.label_ReplyTo.AutoSize = true;
			this.label_ReplyTo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label_ReplyTo.Location = new System.Drawing.Point(11, 43);
			this.label_ReplyTo.Name = "label_ReplyTo";
			this.label_ReplyTo.Size = new System.Drawing.Size(69, 12);
			this.label_ReplyTo.TabIndex = 2;
			this.label_ReplyTo.Text = "Reply To :";
			this.label_ReplyTo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label_Board
			// 
			this.label_Board.AutoSize = true;
			this.label_Board.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label_Board.Location = new System.Drawing.Point(11, 55);
			this.label_Board.Name = "label_Board";
			this.label_Board.Size = new System.Drawing.Size(69, 12);
			this.label_Board.TabIndex = 3;
			this.label_Board.Text = "Board :";
			this.label_Board.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label_Title
			// 
			this.label_Title.AutoSize = true;
			this.label_Title.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label_Title.Location = new System.Drawing.Point(11, 67);
			this.label_Title.Name = "label_Title";
			this.label_Title.Size = new System.Drawing.Size(69, 12);
			this.label_Title.TabIndex = 4;
			this.label_Title.Text = "Title :";
			this.label_Title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboBox_Type
			// 
			this.comboBox_Type.Dock = System.Windows.Forms.DockStyle.Left;
			this.comboBox_Type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox_Type.FormattingEnabled = true;
			this.comboBox_Type.Items.AddRange(new object[] {
            "BBS Post",
            "BBS Mail"});
			this.comboBox_Type.Location = new System.Drawing.Point(86, 8);
			this.comboBox_Type.Name = "comboBox_Type";
			this.comboBox_Type.Size = new System.Drawing.Size(73, 20);
			this.comboBox_Type.TabIndex = 5;
			this.comboBox_Type.SelectedIndexChanged += new System.EventHandler(this.comboBox_Type_SelectedIndexChanged);
			this.comboBox_Type.Enter += new System.EventHandler(this.comboBox_Type_Enter);
			// 
			// textBox_Contents
			// 
			this.textBox_Contents.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_Contents.Location = new System.Drawing.Point(7, 90);
			this.textBox_Contents.Multiline = true;
			this.textBox_Contents.Name = "textBox_Contents";
			this.textBox_Contents.Size = new System.Drawing.Size(600, 276);
			this.textBox_Contents.TabIndex = 1;
			this.textBox_Contents.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_Contents_KeyDown);
			// 
			// BbsItemEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.textBox_Contents);
			this.Controls.Add(this.panel_Fields);
			this.Name = "BbsItemEditor";
			this.Size = new System.Drawing.Size(614, 372);
			this.Load += new System.EventHandler(this.BbsItemEditor_Load);
			this.ParentChanged += new System.EventHandler(this.BbsItemEditor_ParentChanged);
			this.panel_Fields.ResumeLayout(false);
			this.panel_Fields.PerformLayout();
			this.tableLayoutPanel_Fields.ResumeLayout(false);
			this.tableLayoutPanel_Fields.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void Init()
		{
			textBox_Receiver = new FieldTextBox(this,"Receiver");
			textBox_Title = new FieldTextBox(this,"Title");
			// The reply-to box is made read-only below; ImportMessage fills it from the source
			// message's Receiver.
			textBox_ReplyTo = new FieldTextBox(this,"ReplyTo");
			textBox_Board = new FieldTextBox(this,"Board");
			this.textBox_Receiver.Dock = DockStyle.Fill;
			this.textBox_ReplyTo.Dock = DockStyle.Fill;
			this.textBox_Title.Dock = DockStyle.Fill;
			this.textBox_Board.Dock = DockStyle.Fill;
			this.textBox_Contents.SetOwner(this,"Press ESC to insert control char");
			this.textBox_Contents.EnableTip = true;
			this.textBox_ReplyTo.ReadOnly = true;
			tableLayoutPanel_Fields.Controls.Add(textBox_Receiver, 2, 1);
			tableLayoutPanel_Fields.Controls.Add(textBox_ReplyTo, 2, 2);
			tableLayoutPanel_Fields.Controls.Add(textBox_Board, 2, 3);
			tableLayoutPanel_Fields.Controls.Add(textBox_Title, 2, 4);
			isMail = false;
			// Setting index 0 raises SelectedIndexChanged, which runs SetMailMode(false) to show
			// only the board row and also sets modified to true; the next line clears it so a
			// fresh editor starts unmodified.
			comboBox_Type.SelectedIndex = 0;
			this.modified = false;
		}

		#endregion

		#region IFieldTextBoxOwner Members

		/// <summary>
		/// Reuses one args object for five commands, and nothing is raised without subscribers.
		/// Copy takes the cut flag, and Paste depends only on whether the clipboard holds text, not
		/// on any parameter.
		/// </summary>
		public void EnableClipboardButtons(bool cut,bool undo,bool redo)
		{
			if(UpdateCommandUI!=null)
			{
				CommandUIEventArgs uie = new CommandUIEventArgs();
				uie.Name = "Edit.Cut";
				uie.Enabled = cut;
				uie.Mask = CommandUIMask.Enabled;
				UpdateCommandUI(this,uie);
				uie.Name = "Edit.Copy";
				UpdateCommandUI(this,uie);
				uie.Name = "Edit.Paste";
				uie.Enabled = Clipboard.ContainsText();
				UpdateCommandUI(this,uie);
				uie.Name = "Edit.Undo";
				uie.Enabled = undo;
				UpdateCommandUI(this,uie);
				uie.Name = "Edit.Redo";
				uie.Enabled = redo;
				UpdateCommandUI(this,uie);
			}
		}

		public void DisableClipboardButtons()
		{
			if(UpdateCommandUI != null)
			{
				CommandUIEventArgs uie = new CommandUIEventArgs();
				uie.Name = "Edit.Cut";
				uie.Enabled = false;
				uie.Mask = CommandUIMask.Enabled;
				UpdateCommandUI(this,uie);
				uie.Name = "Edit.Copy";
				UpdateCommandUI(this,uie);
				uie.Name = "Edit.Paste";
				uie.Enabled = false;
				UpdateCommandUI(this,uie);
				uie.Name = "Edit.Undo";
				uie.Enabled = false;
				UpdateCommandUI(this,uie);
				uie.Name = "Edit.Redo";
				uie.Enabled = false;
				UpdateCommandUI(this,uie);
			}
		}

		/// <summary>
		/// Remembered so ExcuteCommand knows which text box to act on.
		/// </summary>
		public void EnterFieldTextBox(FieldTextBox txtBox)
		{
			lastControlFocused = txtBox;
		}

		public void MarkMessageModified()
		{
			modified = true;
		}

		#region fields
		private Control lastControlFocused;
		/// <summary>
		/// True only while GetMessage is validating, so MessageValid shows tips then and stays
		/// silent when ImportMessage calls it.
		/// </summary>
		private bool needNotifyMsgInvalidReason;
		/// <summary>
		/// Mirrors the type selector: false for a post, true for mail.
		/// </summary>
		private bool isMail;
		private string errorReason;
		private bool modified;
		/// <summary>
		/// Set by ImportMessage; a reply skips receiver and board checks and takes its recipient
		/// from the reply-to box.
		/// </summary>
		private bool isReply;
		private FieldTextBox textBox_Receiver;
		private FieldTextBox textBox_Title;
		private FieldTextBox textBox_Board;
		private FieldTextBox textBox_ReplyTo;
		#endregion

		/// <summary>
		/// Show message invalid reason, if necessary
		/// It will the tip only when you want to submit message.
		/// </summary>
		/// <param name="txtBox">The textbox you want to tip around</param>
		/// <param name="reason">the tip text</param>
		private void ShowMessageInvalidReason(FieldTextBox txtBox,string reason)
		{
			if(needNotifyMsgInvalidReason)
				txtBox.ShowTip(reason);
		}
		#endregion

		#region IMessageEditor Members

		public IMessage GetMessage()
		{
			// The flag is reset right after the check, so any later MessageValid read shows no
			// tip. An invalid message yields null.
			needNotifyMsgInvalidReason = true;
			bool isValid = MessageValid;
			needNotifyMsgInvalidReason = false;
			if(isValid)
			{
				IMessage iMsg = new Message();
				// Reply mail sends to the reply-to box's text and new mail to the receiver box. A
				// post leaves Receiver unset and uses the board name as Category, while mail uses
				// Mail.MailCategory.
				if(isReply)
				{
					if(isMail)
					{
						iMsg.Receiver = this.textBox_ReplyTo.Text;
						iMsg.Category = Mail.MailCategory;
					}
					else
					{
						iMsg.Category = this.textBox_Board.Text;
					}
				}
				else
				{
					if(isMail)
					{
						iMsg.Receiver = this.textBox_Receiver.Text;
						iMsg.Category = Mail.MailCategory;
					}
					else
					{
						iMsg.Category = this.textBox_Board.Text;
					}
				}
				iMsg.Title = this.textBox_Title.Text;
				// Each ESC character typed into the body is replaced with Character.DoubleESC
				// here, but GetDraft keeps the raw body text.
				iMsg.Content = this.textBox_Contents.Text.Replace("\u001B",Character.DoubleESC);
				iMsg.ViewerGuid = new Guid("751B6808-5676-43b6-B9B7-B167CF9743F4");
				iMsg.EditorGuid= BbsItemEditorProvider.Guid;
				return iMsg;
			}
			return null;
		}

		/// <summary>
		/// Uses the same field routing as GetMessage but runs no validation and never returns null.
		/// </summary>
		public IMessage GetDraft()
		{
			IMessage draft = new Message();
			if(isReply)
			{
				if(isMail)
				{
					draft.Receiver = this.textBox_ReplyTo.Text;
					draft.Category = Mail.MailCategory;
				}
				else
				{
					draft.Category = this.textBox_Board.Text;
				}
			}
			else
			{
				if(isMail)
				{
					draft.Receiver = this.textBox_Receiver.Text;
					draft.Category = Mail.MailCategory;
				}
				else
				{
					draft.Category = this.textBox_Board.Text;
				}
			}
			draft.Title = this.textBox_Title.Text;
			draft.Content = this.textBox_Contents.Text;
			draft.ViewerGuid = new Guid("751B6808-5676-43b6-B9B7-B167CF9743F4");
			draft.EditorGuid= BbsItemEditorProvider.Guid;
			return draft;
		}

		public bool ImportMessage(IMessage source)
		{
			// A message with no ReplyGuid, or whose title starts with "Fw: " including the space,
			// is treated as new, so a forward gets an editable type and board.
			if(source.ReplyGuid == Guid.Empty || source.Title.StartsWith("Fw: ")) //new message
			{
				isReply = false;
				bool enableMailMode;
				if(Mail.MailCategory.Equals(source.Category))
				{
					// Changing SelectedIndex fires the handler that calls SetMailMode before this
					// branch finishes; the explicit SetMailMode call below still applies the mode
					// when the index is unchanged and no event fires.
					this.comboBox_Type.SelectedIndex = 1;
					this.textBox_Receiver.Text = source.Receiver;
					enableMailMode = true;
				}
				else
				{
					this.textBox_Board.Text = source.Category;
					this.comboBox_Type.SelectedIndex = 0;
					enableMailMode = false;
				}
				SetMailMode(enableMailMode);
				this.comboBox_Type.Enabled = true;
				this.textBox_Board.ReadOnly = false;
			}
			else //reply message
			{
				isReply = true;
				bool enableMailMode;
				if(Mail.MailCategory.Equals(source.Category))
				{
					this.comboBox_Type.SelectedIndex = 1;
					this.textBox_ReplyTo.Text = source.Receiver;
					enableMailMode = true;
				}
				else
				{
					this.textBox_ReplyTo.Text = source.Receiver;
					this.textBox_Board.Text = source.Category;
					this.comboBox_Type.SelectedIndex = 0;
					enableMailMode = false;
				}
				SetMailMode(enableMailMode);
				// A reply locks the post/mail choice and the board.
				this.comboBox_Type.Enabled = false;
				this.textBox_Board.ReadOnly = true;
			}
			this.textBox_Title.Text = source.Title;
			// This check uses "Fw:" without a space. When a PlainText field exists, its "\n"
			// breaks become Environment.NewLine so the multiline box shows them, e.g. "a\nb"
			// becomes "a\r\nb" on Windows.
			if(source.Title.StartsWith("Fw:") && source.CustomFields.ContainsKey("PlainText"))
			{
				this.textBox_Contents.Text = source.CustomFields["PlainText"].Replace("\n",Environment.NewLine);
			}
			else
			{
				this.textBox_Contents.Text = source.Content;
			}
			// Cleared last, because SetMailMode and the text assignments above marked the message
			// modified. Validation runs silently here since the tip flag is off.
			modified = false;
			return MessageValid;
		}

		public bool MessageModified
		{
			get
			{
				return this.modified;
			}
			set
			{
				modified = value;
			}
		}

		/// <summary>
		/// Checks stop at the first failure and record its text in errorReason. New mail needs a
		/// non-blank receiver of at most 20 characters, so 20 passes and 21 fails. A new post needs
		/// a non-blank board of at most 40. Every message then needs a non-blank title whose
		/// Character.GetStringLengthInTerm count is below 80, so 79 passes and 80 fails.
		/// </summary>
		public bool MessageValid
		{
			get
			{
				if(!isReply)
				{
					if(isMail)
					{
						if(this.textBox_Receiver.Text == null || this.textBox_Receiver.Text.Trim() == string.Empty)
						{
							errorReason = "Receiver can not be empty";
							this.ShowMessageInvalidReason(this.textBox_Receiver,errorReason);
							return false;
						}
						if(this.textBox_Receiver.Text.Length > 20)
						{
							errorReason = "Receiver should be a string whose length no larger than 20";
							this.ShowMessageInvalidReason(this.textBox_Receiver,errorReason);
							return false;
						}
					}
					else 
					{
						if(this.textBox_Board.Text == null || this.textBox_Board.Text.Trim() == string.Empty)
						{
							errorReason = "Board can not be empty";
							this.ShowMessageInvalidReason(this.textBox_Board,errorReason);
							return false;
						}
						if(this.textBox_Board.Text.Length > 40)
						{
							errorReason = "Board name should be a string whose length no larger than 40";
							this.ShowMessageInvalidReason(this.textBox_Board,errorReason);
							return false;
						}
					}
				}
				
				if(this.textBox_Title.Text == null || this.textBox_Title.Text.Trim() == string.Empty)
				{
					errorReason = "Title can not be empty";
					this.ShowMessageInvalidReason(this.textBox_Title,errorReason);
					return false;
				}
				if(Character.GetStringLengthInTerm(this.textBox_Title.Text) >= 80)
				{
					errorReason = "Title length should be less than 80 (Chinese character counts as two chars)";
					this.ShowMessageInvalidReason(this.textBox_Title,errorReason);
					return false;
				}
				
				return true;
			}
		}

		#region Command UI

		public event CommandUIEventHandler UpdateCommandUI;

		/// <summary>
		/// Each read parses the BbsEditorUI resource into a new XmlDocument.
		/// </summary>
		public XPathNavigator ContextualCommands
		{
			get
			{
				XmlDocument document = new XmlDocument();
				document.LoadXml(Resources.BbsEditorUI);
				return document.CreateNavigator();
			}
		}

		/// <summary>
		/// Acts only when the last focused control is a TextBox, so after the type selector takes
		/// focus commands do nothing. Redo and unknown names return without refreshing buttons.
		/// Afterwards Cut and Copy follow the current selection, Undo follows CanUndo, and Redo
		/// stays off.
		/// </summary>
		public void ExcuteCommand(CommandUIEventArgs uiElement)
		{
			if(lastControlFocused is TextBox)
			{
				TextBox textBox = lastControlFocused as TextBox;
				switch (uiElement.Name)
				{
					case "Edit.Cut":
						textBox.Cut();
						break;
					case "Edit.Copy":
						textBox.Copy();
						break;
					case "Edit.Paste":
						textBox.Paste();
						break;
					case "Edit.Undo":
						textBox.Undo();
						break;
					default:
						return;
				}
				this.EnableClipboardButtons(textBox.SelectionLength > 0,textBox.CanUndo,false);
			}
		}

		#endregion

		#region Opening UI

		/// <summary>
		/// Rows 1, 2 and 3 hold receiver, reply-to and board. A hidden row gets absolute height 0
		/// so it takes no space, and a shown row goes back to AutoSize. Rows 0 and 4, type and
		/// title, are never touched.
		/// </summary>
		private void ShowFieldRows(bool receiver,bool board,bool replyTo)
		{
			if(!receiver)
			{
				tableLayoutPanel_Fields.RowStyles[1].SizeType = SizeType.Absolute;
				tableLayoutPanel_Fields.RowStyles[1].Height = 0;
			}
			else
			{
				tableLayoutPanel_Fields.RowStyles[1].SizeType = SizeType.AutoSize;
			}

			if(!board)
			{
				tableLayoutPanel_Fields.RowStyles[3].SizeType = SizeType.Absolute;
				tableLayoutPanel_Fields.RowStyles[3].Height = 0;
			}
			else
			{
				tableLayoutPanel_Fields.RowStyles[3].SizeType = SizeType.AutoSize;
			}

			if(!replyTo)
			{
				tableLayoutPanel_Fields.RowStyles[2].SizeType = SizeType.Absolute;
				tableLayoutPanel_Fields.RowStyles[2].Height = 0;
			}
			else
			{
				tableLayoutPanel_Fields.RowStyles[2].SizeType = SizeType.AutoSize;
			}

			// Label and box are switched together, and only when visibility actually differs.
			if(textBox_Receiver.Visible != receiver)
			{
				label_Receiver.Visible = textBox_Receiver.Visible = receiver;
			}
			if(textBox_ReplyTo.Visible != replyTo)
			{
				label_ReplyTo.Visible = textBox_ReplyTo.Visible = replyTo;
			}
			if(textBox_Board.Visible != board)
			{
				label_Board.Visible = textBox_Board.Visible = board;
			}
			this.PerformLayout();
		}

		#endregion

		#region Send Type

		/// <summary>
		/// Posts show the board row, and a reply to a post ReplyTo as well. Reply mail shows only
		/// ReplyTo, and new mail shows only Receiver. Any call marks the message modified.
		/// </summary>
		private void SetMailMode(bool isMailMode)
		{
			if(!isMailMode)
			{
				isMail = false;
				if(isReply)
				{
					ShowFieldRows(false,true,true);
				}
				else
				{
					ShowFieldRows(false,true,false);
				}
			}
			else
			{
				isMail = true;
				if(isReply)
				{
					ShowFieldRows(false,false,true);
				}
				else
				{
					ShowFieldRows(true,false,false);
				}
			}
			// ImportMessage and Init clear this flag again after calling here.
			this.modified = true;
		}

		private void comboBox_Type_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 0 is "BBS Post" and index 1 is "BBS Mail".
			if(this.comboBox_Type.SelectedIndex == 0)
			{
				SetMailMode(false);
			}
			else
			{
				SetMailMode(true);
			}
		}
		#endregion
		#endregion

		#region Editor's components

		#region Menu and Toolbar Command Handlers

		/// <summary>
		/// The selector has no text to cut or paste, so all edit buttons go off. Because it is not
		/// a TextBox, ExcuteCommand then ignores commands.
		/// </summary>
		private void comboBox_Type_Enter(object sender, EventArgs e)
		{
			lastControlFocused = comboBox_Type;
			DisableClipboardButtons();
		}

		#endregion

		#region UI Input Event

		private void textBox_Contents_KeyDown(object sender, KeyEventArgs e)
		{
			// ESC inserts a literal ESC character over the current selection instead of reaching
			// the box's default handling; GetMessage later replaces it with Character.DoubleESC.
			if(e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				textBox_Contents.SelectedText = new string(new char[] { Character.ESC });
				textBox_Contents.SelectionStart+=textBox_Contents.SelectionLength;
				return;
			}
			// Return is swallowed and a platform newline is written over the selection instead.
			if(e.KeyCode == Keys.Return)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				textBox_Contents.SelectedText = Environment.NewLine; 
			}

		}

		private void BbsItemEditor_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Sends one enable or disable notice per formatting and attachment command, each with its
		/// own args object, and does nothing without subscribers.
		/// </summary>
		private void EnableAll(bool enable)
		{
			if(UpdateCommandUI!=null)
			{
				string[] commandAffected = new string[]{
														"Font.Family",
														"Font.HtmlFontSize",
														"Font.Bold",
														"Font.Italic",
														"Font.Underline",
														"Font.Strikethrough",
														"Font.ClearFormat",
														"Font.Superscript",
														"Font.Subscript",
														"Font.ForeColor",
														"Font.BackColor",
														"Edit.InsertAttachment",
														"Paragraph.LeftAlign",
														"Paragraph.RightAlign",
														"Paragraph.CenterAlign",
														"Paragraph.Numbers",
														"Paragraph.Bullets",
														"Paragraph.Indent",
														"Paragraph.Unindent",
													   };
				foreach(string commandName in commandAffected)
				{
					CommandUIEventArgs ce = new CommandUIEventArgs();
					ce.Name = commandName;
					ce.Enabled = enable;
					ce.Mask = CommandUIMask.Enabled;
					UpdateCommandUI(this,ce);
				}
			}
		}

		private void BbsItemEditor_ParentChanged(object sender, System.EventArgs e)
		{
			// When the control is moved under a new parent while visible, the formatting commands
			// and every edit button are switched off.
			if(this.Visible)
			{
				EnableAll(false);
				DisableClipboardButtons();
			}
		}

		#endregion
		#endregion
	}
}
