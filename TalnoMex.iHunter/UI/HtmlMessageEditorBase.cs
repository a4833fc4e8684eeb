/*
 * Implements an abstract message editor control: a row of labelled field boxes, whose names a
 * subclass supplies, sits above a content area that switches between a rich HTML editor and a
 * plain multiline text box. GetMessage, GetDraft and ImportMessage copy values between those
 * boxes, the active content editor and an IMessage. Toolbar and menu commands come in through
 * ExcuteCommand and go to whichever control lastControlFocused records. Button states go back out
 * through the UpdateCommandUI event. After edits, a restartable one-shot timer queries script
 * functions in the HTML document, so the buttons refresh only once activity pauses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.InteropServices;
using TalnoMex.iHunter.Properties;
using System.Xml.XPath;

namespace TalnoMex.iHunter.UI
{
    public abstract class HtmlMessageEditorBase : UserControl, IFieldTextBoxOwner, IMessageEditor
    {
        /// <summary>
        /// Dirty flag. Edits, key presses and commands routed through ToUpdateUI set it,
        /// ImportMessage clears it, and MessageModified exposes it.
        /// </summary>
        protected bool modified;

        /// <summary>
        /// Target for clipboard and undo commands: the HTML editor, the plain text box, or a field
        /// box passed to EnterFieldTextBox.
        /// </summary>
        protected Control lastControlFocused;

        /// <summary>
        /// False means HTML mode, which matches the designer starting with the plain text panel
        /// collapsed. Only SetPlainTextMode changes it.
        /// </summary>
        protected bool plainTextMode;

        /// <summary>
        /// Field names in row order, fixed once the constructor runs.
        /// </summary>
        protected readonly string[] fields;

        /// <summary>
        /// Field names that ImportMessage locks when the imported message is a reply.
        /// </summary>
        protected readonly string[] readonlyFieldsOnReply;

        /// <summary>
        /// One box per field name. If GetFields returns a duplicate name, both rows are created but
        /// only the later box is kept here.
        /// </summary>
        protected readonly Dictionary<string, FieldTextBox> txtBoxes;

        /// <summary>
        /// True only during the MessageValid call inside GetMessage, so validation tips appear only
        /// when a message is explicitly requested.
        /// </summary>
        protected bool needNotifyMsgInvalidReason;

        /// <summary>
        /// Attachment count of the last imported message. It is protected so subclasses can read
        /// it.
        /// </summary>
        protected int attachmentNum;

        /// <summary>
        /// Names that the switch statements in GetMessage, GetDraft and ImportMessage map to
        /// dedicated Message properties instead of CustomFields.
        /// </summary>
        protected static readonly string[] predefinedFields = new string[] { "Receiver", "Title", "Category" };

        private IContainer components;

        private SplitContainer splitContainer_Edit;

        private HtmlTextBox htmlTextBox_Edit;

        /// <summary>
        /// Used as a one-shot debounce: ToUpdateUI restarts it and the tick handler stops it before
        /// refreshing button states.
        /// </summary>
        private Timer timer_Update;

        private TextBox textBox_Text;

        private Panel panel1;

        private TableLayoutPanel tableLayoutPanel_Fields;

        private ToolTip toolTip_ContentEditor;

        /// <summary>
        /// Subclasses decide validity. They may call ShowMessageInvalidReason, which only shows
        /// anything while GetMessage is asking.
        /// </summary>
        public abstract bool MessageValid { get; }

        public HtmlMessageEditorBase()
        {
            this.InitializeComponent();

            // These abstract calls run before the derived class's constructor body, so overrides
            // must not depend on fields that the derived constructor sets.
            this.fields = this.GetFields();
            this.readonlyFieldsOnReply = this.ReadonlyFieldsOnReply();
            this.txtBoxes = new Dictionary<string, FieldTextBox>();
            this.needNotifyMsgInvalidReason = false;
            this.attachmentNum = 0;

            this.htmlTextBox_Edit.HtmlEditorMouseUp += new EventHandler(this.OnBrowserMouseUp);
            this.htmlTextBox_Edit.HtmlEditorEnter += new EventHandler(this.OnBrowserEnterd);

            // The designer's placeholder rows are discarded and one auto-sized row is built per
            // field. The label goes in column 1 and the box in column 2, while columns 0 and 3 are
            // fixed 8 and 21 pixel margins.
            this.tableLayoutPanel_Fields.Controls.Clear();
            this.tableLayoutPanel_Fields.RowStyles.Clear();
            this.tableLayoutPanel_Fields.RowCount = this.fields.Length;
            for (int i = 0; i < this.fields.Length; i++)
            {
                this.tableLayoutPanel_Fields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                string field = this.fields[i];
                Label lbl = new Label();
                lbl.Text = field + " : ";
                lbl.Dock = DockStyle.Fill;
                lbl.BackColor = Color.Transparent;
                lbl.TextAlign = ContentAlignment.MiddleLeft;
                this.tableLayoutPanel_Fields.Controls.Add(lbl, 1, i);

                FieldTextBox fldTxtBox = new FieldTextBox(this, field);
                fldTxtBox.Dock = DockStyle.Fill;
                this.txtBoxes[field] = fldTxtBox;
                this.tableLayoutPanel_Fields.Controls.Add(fldTxtBox, 2, i);
            }
            // Performs the pending layout so the auto-sized field table has its real height before
            // the split container is placed under it.
            this.ResumeLayout(true);
            // Places the editor 3 pixels below the field table and sizes it to fill the rest. For
            // example, with the 650x377 designer size and an 80-pixel table, the editor starts at
            // y 83 and measures 625 by 287.
            this.splitContainer_Edit.Location = new Point(10, this.tableLayoutPanel_Fields.Location.Y + this.tableLayoutPanel_Fields.Height + 3);
            this.splitContainer_Edit.Size = new Size(
                this.Size.Width - 25,
                this.Size.Height - this.tableLayoutPanel_Fields.Height - 10);

        }

        protected abstract string[] GetFields();

        protected abstract string[] ReadonlyFieldsOnReply();

        /// <summary>
        /// The field must be one of the names from GetFields, otherwise the dictionary lookup
        /// throws KeyNotFoundException even when no tip would be shown.
        /// </summary>
        protected void ShowMessageInvalidReason(string field, string reason)
        {
            if (this.needNotifyMsgInvalidReason)
            {
                this.txtBoxes[field].ShowTip(reason);
            }
        }

        #region IMessageEditor

        /// <summary>
        /// Validates with tips turned on, then builds a Message from every field box and the active
        /// editor's content. It returns null when MessageValid is false.
        /// </summary>
        public IMessage GetMessage()
        {
            // The flag is reset right after the check, so later MessageValid calls, such as the
            // one in ImportMessage, stay silent.
            this.needNotifyMsgInvalidReason = true;
            bool valid = this.MessageValid;
            this.needNotifyMsgInvalidReason = false;

            if (valid)
            {
                Message message = new Message();
                foreach (string field in this.fields)
                {
                    // A null box text becomes an empty string, so every configured field is always
                    // present in the result.
                    string text = txtBoxes[field].Text;
                    if (text == null)
                        text = string.Empty;

                    switch (field)
                    {
                        case "Receiver":
                            message.Receiver = text;
                            break;
                        case "Title":
                            message.Title = text;
                            break;
                        case "Category":
                            message.Category = text;
                            break;
                        default:
                            message.CustomFields[field] = text;
                            break;
                    }
                }
                // Content comes only from the visible editor: raw text in plain mode, HTML markup
                // otherwise.
                message.Content = this.PlainTextMode ? this.textBox_Text.Text : htmlTextBox_Edit.HtmlText;
                return message;
            }

            return null;
        }

        /// <summary>
        /// Builds the same Message as GetMessage but skips validation, so an incomplete message can
        /// still be saved.
        /// </summary>
        public IMessage GetDraft()
        {
            Message draft = new Message();
            foreach (string field in this.fields)
            {
                string text = txtBoxes[field].Text;
                if (text == null)
                    text = string.Empty;

                switch (field)
                {
                    case "Receiver":
                        draft.Receiver = text;
                        break;
                    case "Title":
                        draft.Title = text;
                        break;
                    case "Category":
                        draft.Category = text;
                        break;
                    default:
                        draft.CustomFields[field] = text;
                        break;
                }
            }
            draft.Content = this.PlainTextMode ? this.textBox_Text.Text : htmlTextBox_Edit.HtmlText;
            return draft;
        }

        /// <summary>
        /// Fills the field boxes and the active editor from source, locks reply fields, clears the
        /// dirty flag and returns whether the loaded message is valid.
        /// </summary>
        public bool ImportMessage(IMessage source)
        {
            this.attachmentNum = source.Attachments.Count;

            foreach (string field in this.fields)
            {
                string fieldValue;
                switch (field)
                {
                    case "Receiver":
                        fieldValue = source.Receiver;
                        break;
                    case "Title":
                        fieldValue = source.Title;
                        break;
                    case "Category":
                        fieldValue = source.Category;
                        break;
                    default:
                        // A custom field missing from the source is shown as empty, not left
                        // holding its previous text.
                        if (source.CustomFields.ContainsKey(field))
                            fieldValue = source.CustomFields[field];
                        else
                            fieldValue = string.Empty;
                        break;
                }

                this.txtBoxes[field].Text = fieldValue;
            }

            // Content goes only into the editor for the current mode; the hidden editor is left
            // unchanged.
            if (this.PlainTextMode)
                this.textBox_Text.Text = source.Content;
            else
                htmlTextBox_Edit.HtmlText = source.Content;

            // A non-empty ReplyGuid marks a reply. A read-only name that is not among the fields
            // never matches, so it cannot cause a failed lookup. Locked boxes are not unlocked
            // here by a later non-reply import.
            if (source.ReplyGuid != Guid.Empty)
            {
                foreach (string field in this.fields)
                {
                    foreach (string readonlyField in this.readonlyFieldsOnReply)
                    {
                        if (readonlyField.Equals(field))
                        {
                            this.txtBoxes[field].ReadOnly = true;
                        }
                    }
                }
            }

            // Cleared last because filling the boxes and editor can set the flag through change
            // handlers.
            this.modified = false;
            // Called with the notify flag false, so invalid fields get no tips during import.
            return this.MessageValid;
        }

        #endregion

        #region IHyperlinkContainerControl

        public bool MessageModified
        {
            get
            {
                return this.modified;
            }
            set
            {
                this.modified = value;
            }
        }

        public XPathNavigator ContextualCommands
        {
            get
            {
                // The XML resource is parsed again on every access, so each caller gets a fresh
                // navigator. A malformed resource makes LoadXml throw.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Resources.HtmlMessageEditorUI);
                return doc.CreateNavigator();
            }
        }

        /// <summary>
        /// Applies one UI command, then refreshes button states. Any exception, such as a bad font
        /// size string or a non-Color value, is caught so the command source never sees it.
        /// </summary>
        public void ExcuteCommand(CommandUIEventArgs uiElement)
        {
            try
            {
                switch (uiElement.Name)
                {
                    case "Edit.Paste":
                        // Clipboard and undo commands go to the control that last had focus. Any
                        // TextBox there is used directly; the HTML editor is used only when it was
                        // the last focused control.
                        if ((lastControlFocused as TextBox) != null)
                            (lastControlFocused as TextBox).Paste();
                        else if (this.lastControlFocused == this.htmlTextBox_Edit)
                        {
                            this.htmlTextBox_Edit.Paste();
                        }
                        break;
                    case "Edit.Copy":
                        if ((lastControlFocused as TextBox) != null)
                            (lastControlFocused as TextBox).Copy();
                        else if (this.lastControlFocused == this.htmlTextBox_Edit)
                        {
                            this.htmlTextBox_Edit.Copy();
                        }
                        break;
                    case "Edit.Cut":
                        if ((lastControlFocused as TextBox) != null)
                            (lastControlFocused as TextBox).Cut();
                        else if (this.lastControlFocused == this.htmlTextBox_Edit)
                        {
                            this.htmlTextBox_Edit.Cut();
                        }
                        break;
                    case "Edit.Undo":
                        if ((lastControlFocused as TextBox) != null)
                            (lastControlFocused as TextBox).Undo();
                        else if (this.lastControlFocused == this.htmlTextBox_Edit)
                        {
                            this.htmlTextBox_Edit.Undo();
                        }
                        break;
                    case "Edit.Redo":
                        // Redo always goes to the HTML editor, whatever has focus.
                        this.htmlTextBox_Edit.Redo();
                        break;
                    case "Font.Family":
                        string fontName = uiElement.Value as string;
                        if (fontName != null)
                            this.htmlTextBox_Edit.SetFont(fontName);
                        break;
                    case "Font.HtmlFontSize":
                        // The value must be a numeric string. int.Parse throws otherwise, and the
                        // catch below drops the command.
                        this.htmlTextBox_Edit.SetFontSize(int.Parse((uiElement.Value as string)));
                        break;
                    case "Font.ForeColor":
                        // An unboxing cast, so the value must be a boxed Color. Only its red,
                        // green and blue parts are passed on.
                        Color foreColor = (Color)uiElement.Value;
                        this.htmlTextBox_Edit.SetForeColor(
                            foreColor.R, foreColor.G, foreColor.B);
                        break;
                    case "Font.BackColor":
                        Color backColor = (Color)uiElement.Value;
                        this.htmlTextBox_Edit.SetBackColor(
                            backColor.R, backColor.G, backColor.B);
                        break;
                    case "Font.Bold":
                        this.htmlTextBox_Edit.Bold();
                        break;
                    case "Font.Italic":
                        this.htmlTextBox_Edit.Italic();
                        break;
                    case "Font.Underline":
                        this.htmlTextBox_Edit.Underline();
                        break;
                    case "Font.Strikethrough":
                        this.htmlTextBox_Edit.StrikeThrough();
                        break;
                    case "Font.ClearFormat":
                        this.htmlTextBox_Edit.ClearFormat();
                        break;
                    case "Font.Superscript":
                        this.htmlTextBox_Edit.Superscript();
                        break;
                    case "Font.Subscript":
                        this.htmlTextBox_Edit.Subscript();
                        break;
                    case "Paragraph.LeftAlign":
                        // Checked means this alignment is already active, so choosing it again
                        // clears the alignment instead of reapplying it.
                        if (uiElement.Checked)
                            htmlTextBox_Edit.JustifyNone();
                        else
                            htmlTextBox_Edit.JustifyLeft();
                        break;
                    case "Paragraph.RightAlign":
                        if (uiElement.Checked)
                            htmlTextBox_Edit.JustifyNone();
                        else
                            htmlTextBox_Edit.JustifyRight();
                        break;
                    case "Paragraph.CenterAlign":
                        if (uiElement.Checked)
                            htmlTextBox_Edit.JustifyNone();
                        else
                            htmlTextBox_Edit.JustifyCenter();
                        break;
                    case "Paragraph.Numbers":
                        htmlTextBox_Edit.InsertOrderedList();
                        break;
                    case "Paragraph.Bullets":
                        htmlTextBox_Edit.InsertUnOrderedList();
                        break;
                    case "Paragraph.Indent":
                        htmlTextBox_Edit.Indent();
                        break;
                    case "Paragraph.Unindent":
                        htmlTextBox_Edit.Outdent();
                        break;
                    case "Edit.Html":
                        // Both mode commands return early in SetPlainTextMode when the editor is
                        // already in that mode.
                        this.SetPlainTextMode(false);
                        break;
                    case "Edit.PlainText":
                        this.SetPlainTextMode(true);
                        break;
                }
                // When the HTML editor has focus, a refresh is scheduled in 200 ms. ToUpdateUI
                // also sets the dirty flag, so even a copy marks the message modified. A focused
                // TextBox gets its clipboard buttons refreshed immediately.
                if (this.lastControlFocused == this.htmlTextBox_Edit)
                    ToUpdateUI(200);
                else if (lastControlFocused is TextBox)
                    this.EnableEditButtons(lastControlFocused as TextBox);
            }
            catch { }
        }

        public event CommandUIEventHandler UpdateCommandUI;

        #endregion

        #region Help
        /// <summary>
        /// Enables or disables all 18 formatting and paragraph commands, which apply only to the
        /// HTML editor. Clipboard and mode commands are handled by other helpers. Nothing is sent
        /// when no handler is attached.
        /// </summary>
        private void EnableAll(bool enable)
        {
            if (this.UpdateCommandUI != null)
            {
                string[] names = new string[] { "Font.Family", "Font.HtmlFontSize",
                                                    "Font.Bold", "Font.Italic", "Font.Underline", "Font.Strikethrough", 
                                                    "Font.ClearFormat", "Font.Superscript", "Font.Subscript",
                                                    "Font.ForeColor", "Font.BackColor",
                                                    "Paragraph.LeftAlign", "Paragraph.RightAlign", "Paragraph.CenterAlign", "Paragraph.Numbers", "Paragraph.Bullets", "Paragraph.Indent", "Paragraph.Unindent"};
                foreach (string name in names)
                {
                    CommandUIEventArgs e = new CommandUIEventArgs();
                    e.Name = name;
                    e.Enabled = enable;
                    e.Mask = CommandUIMask.Enabled;
                    UpdateCommandUI(this, e);
                }
            }
        }
        #endregion

        #region HtmlTextBox events

        /// <summary>
        /// Entering the HTML editor makes it the clipboard target, turns formatting commands on and
        /// schedules a state refresh.
        /// </summary>
        private void OnBrowserEnterd(object sender, EventArgs args)
        {
            this.lastControlFocused = this.htmlTextBox_Edit;
            this.EnableAll(true);
            this.ToUpdateUI(200);
        }

        private void OnBrowserLeave(object sender, EventArgs args)
        {
            this.DisableEditButtons();
        }

        /// <summary>
        /// A shorter delay than typing so selection-dependent buttons catch up quickly after a
        /// click.
        /// </summary>
        private void OnBrowserMouseUp(object sender, EventArgs args)
        {
            this.ToUpdateUI(100);
        }

        /// <summary>
        /// Reads the selection and formatting state from script functions in the editor's document
        /// and reports each value through UpdateCommandUI. The document must define these
        /// functions, and the ones cast to bool must return booleans.
        /// </summary>
        private void UpdateButtonStates()
        {
            if (this.UpdateCommandUI != null)
            {
                //update enable-status of edit menu, editbar, and html-text menu

                bool isTextSelected = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsTextSelected");
                bool canUndo = (bool)this.htmlTextBox_Edit.Document.InvokeScript("CanUndo");
                bool canRedo = (bool)this.htmlTextBox_Edit.Document.InvokeScript("CanRedo");
                EnableClipboardButtons(isTextSelected, canUndo, canRedo);

                //update checked-status of font family
                CommandUIEventArgs fontArgs = new CommandUIEventArgs();
                fontArgs.Name = "Font.Family";
                fontArgs.Mask = CommandUIMask.Value;
                // A null font result becomes an empty string, so an empty Value is reported rather
                // than none.
                fontArgs.Value = (htmlTextBox_Edit.Document.InvokeScript("GetFont") ?? string.Empty).ToString();
                UpdateCommandUI(this, fontArgs);

                //update checked-status of font size
                fontArgs.Name = "Font.HtmlFontSize";
                fontArgs.Value = htmlTextBox_Edit.Document.InvokeScript("GetFontSize").ToString();
                UpdateCommandUI(this, fontArgs);

                // From here a fresh arguments object is used for each command, with only the
                // Checked state masked.
                CommandUIEventArgs e = new CommandUIEventArgs();

                e.Mask = CommandUIMask.Checked;

                e.Name = "Font.Bold";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsBold");
                UpdateCommandUI(this, e);

                e = new CommandUIEventArgs();
                e.Mask = CommandUIMask.Checked;
                e.Name = "Font.Italic";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsItalic");
                UpdateCommandUI(this, e);

                e = new CommandUIEventArgs();
                e.Mask = CommandUIMask.Checked;
                e.Name = "Font.Underline";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsUnderline");
                UpdateCommandUI(this, e);

                e = new CommandUIEventArgs();
                e.Mask = CommandUIMask.Checked;
                e.Name = "Font.Strikethrough";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsStrikethrough");
                UpdateCommandUI(this, e);

                e = new CommandUIEventArgs();
                e.Mask = CommandUIMask.Checked;
                e.Name = "Font.Superscript";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsSuperscript");
                UpdateCommandUI(this, e);

                e = new CommandUIEventArgs();
                e.Mask = CommandUIMask.Checked;
                e.Name = "Font.Subscript";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsSubscript");
                UpdateCommandUI(this, e);

                e = new CommandUIEventArgs();
                e.Mask = CommandUIMask.Checked;
                e.Name = "Paragraph.LeftAlign";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsJustifyLeft");
                UpdateCommandUI(this, e);

                e = new CommandUIEventArgs();
                e.Mask = CommandUIMask.Checked;
                e.Name = "Paragraph.RightAlign";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsJustifyRight");
                UpdateCommandUI(this, e);

                e = new CommandUIEventArgs();
                e.Mask = CommandUIMask.Checked;
                e.Name = "Paragraph.CenterAlign";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsJustifyCenter");
                UpdateCommandUI(this, e);

                e = new CommandUIEventArgs();
                e.Mask = CommandUIMask.Checked;
                e.Name = "Paragraph.Numbers";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsOrderedList");
                UpdateCommandUI(this, e);

                e = new CommandUIEventArgs();
                e.Mask = CommandUIMask.Checked;
                e.Name = "Paragraph.Bullets";
                e.Checked = (bool)this.htmlTextBox_Edit.Document.InvokeScript("IsBulletList");
                UpdateCommandUI(this, e);
            }
        }
        #endregion

        #region Help functions

        /// <summary>
        /// Restarting the timer debounces refreshes. With keys arriving every 100 ms and a 300 ms
        /// interval, the tick fires only after typing pauses for 300 ms. Every caller also marks
        /// the message modified.
        /// </summary>
        private void ToUpdateUI(int interval)
        {
            this.timer_Update.Stop();
            this.timer_Update.Interval = interval;
            this.timer_Update.Start();
            modified = true;
        }

        private void htmlTextBox_Edit_PreviewKeyDown(object sender,
            PreviewKeyDownEventArgs e)
        {
            // The Delete key is handled here by calling the editor's Delete method.
            if (e.KeyCode == Keys.Delete)
            {
                htmlTextBox_Edit.Delete();
            }
            ToUpdateUI(300);
        }

        private void timer_Update_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per ToUpdateUI call instead of repeating.
            timer_Update.Stop();
            UpdateButtonStates();
        }

        /// <summary>
        /// Keeps the HTML and PlainText commands mutually exclusive: exactly one is reported as
        /// checked.
        /// </summary>
        private void EnableTextModeButtons(bool isPlainText)
        {
            if (UpdateCommandUI != null)
            {
                CommandUIEventArgs e = new CommandUIEventArgs();
                e.Name = "Edit.Html";
                e.Mask = CommandUIMask.Checked;
                e.Checked = !isPlainText;
                UpdateCommandUI(this, e);

                e.Name = "Edit.PlainText";
                e.Checked = isPlainText;
                UpdateCommandUI(this, e);
            }
        }

        /// <summary>
        /// Swaps the visible editor and carries the content across through the system clipboard.
        /// The user's previous clipboard text is saved first and put back afterwards.
        /// </summary>
        private void SetPlainTextMode(bool isPlainText)
        {
            if (PlainTextMode == isPlainText)
                return;

            // Set before the transfer so the mode-dependent helpers called below see the new mode.
            plainTextMode = isPlainText;
            if (!isPlainText)
            {
                //enter HTML mode
                this.splitContainer_Edit.Panel2Collapsed = true;
                this.splitContainer_Edit.Panel1Collapsed = false;

                // The HTML editor is emptied first so the pasted plain text replaces its old
                // content instead of being added to it.
                this.htmlTextBox_Edit.HtmlText = "";
                if (this.textBox_Text.Text != null && this.textBox_Text.Text.Length > 0)
                {
                    //to transfer into HTML mode
                    string clipboardText = Clipboard.GetText();
                    this.textBox_Text.SelectAll();
                    this.textBox_Text.Copy();
                    this.htmlTextBox_Edit.Paste();
                    if (clipboardText != null)
                        Clipboard.SetText(clipboardText);
                }

                // Reuses the enter handler to make the HTML editor the clipboard target, enable
                // formatting and schedule a refresh.
                OnBrowserEnterd(this, EventArgs.Empty);
                EnableTextModeButtons(isPlainText);
            }
            else
            {
                //enter plain text mode
                bool hasContent = !(htmlTextBox_Edit.HtmlText.Length == 0);
                // Stopping a pending refresh keeps the tick from querying the hidden HTML document
                // and re-enabling formatting buttons.
                this.timer_Update.Stop();
                this.splitContainer_Edit.Panel1Collapsed = true;
                // Mono does not show the other panel by itself when one collapses.
                this.splitContainer_Edit.Panel2Collapsed = false;
                textBox_Text.Text = "";

                if (hasContent)
                {
                    //to transfer into plain text mode
                    string clipboardText = Clipboard.GetText();
                    // The TextBox paste takes only the text from the copied selection, so HTML
                    // formatting is dropped in plain mode.
                    this.htmlTextBox_Edit.SelectAll();
                    this.htmlTextBox_Edit.Copy();
                    this.textBox_Text.Paste();
                    if (clipboardText != null)
                        Clipboard.SetText(clipboardText);
                }

                this.lastControlFocused = this.textBox_Text;
                this.textBox_Text.Focus();
                // Puts the caret at the end of the transferred text.
                if (this.textBox_Text.Text != null)
                    this.textBox_Text.SelectionStart = this.textBox_Text.Text.Length;
                // A TextBox has no redo, so Redo is always reported disabled. Formatting commands
                // are turned off because they act only on the HTML editor.
                EnableClipboardButtons(textBox_Text.SelectionLength > 0,
                    textBox_Text.CanUndo,
                    false);
                EnableAll(false);
                EnableTextModeButtons(isPlainText);
            }
        }

        private bool PlainTextMode
        {
            get
            {
                return plainTextMode;
            }
        }

        /// <summary>
        /// Any change to the plain text marks the message modified, including the clearing and
        /// pasting done by SetPlainTextMode.
        /// </summary>
        private void textBox_Text_TextChanged(object sender, EventArgs e)
        {
            this.modified = true;
        }

        /// <summary>
        /// Key presses and clicks can change the selection or the undo state, so the clipboard
        /// buttons are recomputed after each one.
        /// </summary>
        private void textBox_Text_KeyUp(object sender, KeyEventArgs e)
        {
            EnableClipboardButtons(textBox_Text.SelectionLength > 0,
                textBox_Text.CanUndo,
                false);

        }

        private void textBox_Text_Enter(object sender, EventArgs e)
        {
            this.lastControlFocused = this.textBox_Text;
        }

        private void textBox_Text_Click(object sender, EventArgs e)
        {
            EnableClipboardButtons(textBox_Text.SelectionLength > 0,
                textBox_Text.CanUndo,
                false);
        }

        #endregion

        /// <summary>
        /// Disables all five clipboard and undo commands. One arguments object is reused, with only
        /// its Name changing.
        /// </summary>
        private void DisableEditButtons()
        {
            if (UpdateCommandUI != null)
            {
                CommandUIEventArgs e = new CommandUIEventArgs();
                e.Name = "Edit.Cut";
                e.Enabled = false;
                e.Mask = CommandUIMask.Enabled;
                UpdateCommandUI(this, e);

                e.Name = "Edit.Copy";
                UpdateCommandUI(this, e);

                e.Name = "Edit.Paste";
                e.Enabled = false;
                UpdateCommandUI(this, e);

                e.Name = "Edit.Undo";
                e.Enabled = false;
                UpdateCommandUI(this, e);

                e.Name = "Edit.Redo";
                e.Enabled = false;
                UpdateCommandUI(this, e);


            }
        }

        public void EnableEditButtons(TextBox txtBox)
        {
            // Copy availability follows Cut through the selection check, and Redo is always off
            // for a TextBox.
            this.EnableClipboardButtons(txtBox.SelectionLength > 0, txtBox.CanUndo, false);
        }

        /// <summary>
        /// The cut flag drives both Cut and Copy. Paste depends only on whether the clipboard holds
        /// text, not on the arguments.
        /// </summary>
        public void EnableClipboardButtons(bool cut, bool undo, bool redo)
        {
            if (UpdateCommandUI != null)
            {
                CommandUIEventArgs e = new CommandUIEventArgs();
                e.Name = "Edit.Cut";
                e.Enabled = cut;
                e.Mask = CommandUIMask.Enabled;
                UpdateCommandUI(this, e);

                e.Name = "Edit.Copy";
                UpdateCommandUI(this, e);

                e.Name = "Edit.Paste";
                e.Enabled = Clipboard.ContainsText();
                UpdateCommandUI(this, e);

                e.Name = "Edit.Undo";
                e.Enabled = undo;
                UpdateCommandUI(this, e);

                e.Name = "Edit.Redo";
                e.Enabled = redo;
                UpdateCommandUI(this, e);
            }
        }

        #region IFieldTextBoxOwner メンバ

        /// <summary>
        /// Makes the field box the clipboard target. In HTML mode it cancels any pending refresh,
        /// which could re-enable formatting, and disables formatting since it cannot apply to a
        /// field box. In plain mode formatting is already off.
        /// </summary>
        public void EnterFieldTextBox(FieldTextBox txtBox)
        {
            lastControlFocused = txtBox;
            if (!this.PlainTextMode)
            {
                this.timer_Update.Stop();
                this.EnableAll(false);
            }
        }

        #endregion

        #region IHyperlinkContainerControl メンバ


        public void MarkMessageModified()
        {
            this.modified = true;
        }

        #endregion

        private void HtmlMessageEditorBase_Load(object sender, EventArgs e)
        {
            
        }

        private void HtmlMessageEditorBase_VisibleChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When the control is placed in a new parent while visible, the command UI is reset:
        /// formatting and clipboard commands are off, and HTML mode is shown as checked whatever
        /// plainTextMode holds.
        /// </summary>
        private void HtmlMessageEditorBase_ParentChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                this.EnableAll(false);
                this.DisableEditButtons();
                this.EnableTextModeButtons(false);
            }
        }

        private void textBox_Text_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape is swallowed so the plain text box does not act on it.
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                return;
            }
            // Return inserts a platform line break at the caret, replacing any selection, and is
            // marked handled so the control does not also process the key.
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                this.textBox_Text.SelectedText = Environment.NewLine;
                return;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: an auto-sizing top panel holds the field table, and a horizontal
        /// split container holds the HTML editor in its top panel and the plain text box in its
        /// collapsed bottom panel. The timer's interval is set later by ToUpdateUI.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.splitContainer_Edit = new SplitContainer();
            this.htmlTextBox_Edit = new HtmlTextBox();
            this.textBox_Text = new TextBox();
            this.timer_Update = new Timer(this.components);
            this.panel1 = new Panel();
            this.tableLayoutPanel_Fields = new TableLayoutPanel();
            this.toolTip_ContentEditor = new ToolTip(this.components);
            this.splitContainer_Edit.Panel1.SuspendLayout();
            this.splitContainer_Edit.Panel2.SuspendLayout();
            this.splitContainer_Edit.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer_Edit
            // 
            this.splitContainer_Edit.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.splitContainer_Edit.BorderStyle = BorderStyle.FixedSingle;
            this.splitContainer_Edit.Location = new Point(10, 16);
            this.splitContainer_Edit.Name = "splitContainer_Edit";
            this.splitContainer_Edit.Orientation = Orientation.Horizontal;
            this.splitContainer_Edit.Panel1.Controls.Add(this.htmlTextBox_Edit);
            this.splitContainer_Edit.Panel2.Controls.Add(this.textBox_Text);
            this.splitContainer_Edit.Panel2Collapsed = true;
            this.splitContainer_Edit.Size = new Size(631, 352);
            this.splitContainer_Edit.SplitterDistance = 190;
            this.splitContainer_Edit.TabIndex = 5;
            // 
            // htmlTextBox_Edit
            // 
            this.htmlTextBox_Edit.AllowNavigation = false;
            this.htmlTextBox_Edit.Dock = DockStyle.Fill;
            this.htmlTextBox_Edit.HtmlText = "";
            this.htmlTextBox_Edit.Location = new Point(0, 0);
            this.htmlTextBox_Edit.MinimumSize = new Size(20, 20);
            this.htmlTextBox_Edit.Name = "htmlTextBox_Edit";
            this.htmlTextBox_Edit.ScriptErrorsSuppressed = true;
            this.htmlTextBox_Edit.Size = new Size(629, 350);
            this.htmlTextBox_Edit.TabIndex = 4;
            this.toolTip_ContentEditor.SetToolTip(this.htmlTextBox_Edit, "Press ENTER to start a new paragraph, \r\nSHIFT+ENTER a new line within the same paragraph");
            this.htmlTextBox_Edit.WebBrowserShortcutsEnabled = false;
            this.htmlTextBox_Edit.PreviewKeyDown += new PreviewKeyDownEventHandler(this.htmlTextBox_Edit_PreviewKeyDown);
            // 
            // textBox_Text
            // 
            this.textBox_Text.BorderStyle = BorderStyle.None;
            this.textBox_Text.Dock = DockStyle.Fill;
            this.textBox_Text.Location = new Point(0, 0);
            this.textBox_Text.Multiline = true;
            this.textBox_Text.Name = "textBox_Text";
            this.textBox_Text.ScrollBars = ScrollBars.Both;
            this.textBox_Text.Size = new Size(148, 44);
            this.textBox_Text.TabIndex = 0;
            this.toolTip_ContentEditor.SetToolTip(this.textBox_Text, "PlainText");
            this.textBox_Text.TextChanged += new EventHandler(this.textBox_Text_TextChanged);
            this.textBox_Text.Click += new EventHandler(this.textBox_Text_Click);
            this.textBox_Text.KeyDown += new KeyEventHandler(this.textBox_Text_KeyDown);
            this.textBox_Text.KeyUp += new KeyEventHandler(this.textBox_Text_KeyUp);
            this.textBox_Text.Enter += new EventHandler(this.textBox_Text_Enter);
            // 
            // timer_Update
            // 
            this.timer_Update.Tick += new EventHandler(this.timer_Update_Tick);
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel1.BackColor = Color.Transparent;
            this.panel1.Controls.Add(this.tableLayoutPanel_Fields);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(650, 10);
            this.panel1.TabIndex = 6;
            // 
            // tableLayoutPanel_Fields
            // 
            this.tableLayoutPanel_Fields.AutoSize = true;
            this.tableLayoutPanel_Fields.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel_Fields.BackColor = Color.Transparent;
            this.tableLayoutPanel_Fields.ColumnCount = 4;
            this.tableLayoutPanel_Fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 8F));
            this.tableLayoutPanel_Fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 75F));
            this.tableLayoutPanel_Fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel_Fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 21F));
            this.tableLayoutPanel_Fields.Dock = DockStyle.Fill;
            this.tableLayoutPanel_Fields.Location = new Point(0, 0);
            this.tableLayoutPanel_Fields.Name = "tableLayoutPanel_Fields";
            this.tableLayoutPanel_Fields.Padding = new Padding(0, 5, 0, 5);
            this.tableLayoutPanel_Fields.RowCount = 2;
            this.tableLayoutPanel_Fields.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel_Fields.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel_Fields.Size = new Size(650, 10);
            this.tableLayoutPanel_Fields.TabIndex = 0;
            // 
            // toolTip_ContentEditor
            // 
            this.toolTip_ContentEditor.IsBalloon = true;
            // 
            // HtmlMessageEditorBase
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitContainer_Edit);
            this.Name = "HtmlMessageEditorBase";
            this.Size = new Size(650, 377);
            this.Load += new EventHandler(this.HtmlMessageEditorBase_Load);
            this.VisibleChanged += new EventHandler(this.HtmlMessageEditorBase_VisibleChanged);
            this.ParentChanged += new EventHandler(this.HtmlMessageEditorBase_ParentChanged);
            this.splitContainer_Edit.Panel1.ResumeLayout(false);
            this.splitContainer_Edit.Panel2.ResumeLayout(false);
            this.splitContainer_Edit.Panel2.PerformLayout();
            this.splitContainer_Edit.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
