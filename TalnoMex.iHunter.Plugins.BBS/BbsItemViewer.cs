/*
 * Shows a message as a header label docked on top over a body control that fills the rest.
 * InitializeComponent creates exactly one body control: a read-only TextBox on Mono, a WebBrowser
 * elsewhere. The other stays null, and DisplayMessage uses whichever one exists.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;

namespace TalnoMex.iHunter.Plugins.BBS
{
    /// <summary>
    /// Shows a post or a mail: its title, board or mailbox, author and time above the screen
    /// text, which is HTML as Terminal.ToHtml drew it.
    /// </summary>
    public class BbsItemViewer : UserControl, IMessageViewer
    {
        private Label label_Header;
        private WebBrowser webBrowser_Content;
        private TextBox textBox_Content;

        public BbsItemViewer()
        {
            InitializeComponent();
        }

        #region IMessageViewer Members

        public void DisplayMessage(IMessage message)
        {
            // Example: title "Hi", category "Test" and author "a" give "Hi" on the first line,
            // then "Test    From: a    " and the time.
            this.label_Header.Text = string.Format("{0}\r\n{1}    From: {2}    {3}", message.Title, message.Category, message.Author, message.PublishTime);
            // The text box shows the PlainText custom field when present and falls back to the
            // HTML Content otherwise.
            if (this.webBrowser_Content != null)
                this.webBrowser_Content.DocumentText = message.Content ?? string.Empty;
            else
                this.textBox_Content.Text = message.CustomFields.TryGetValue("PlainText", out string plainText) ? plainText : message.Content;
        }

        public XPathNavigator ContextualCommands
        {
            get { return null; }
        }

        public void ExcuteCommand(CommandUIEventArgs uiElement)
        {
        }

        public event CommandUIEventHandler UpdateCommandUI;

        #endregion

        private void InitializeComponent()
        {
            // Mono's WebBrowser has no engine: there the screen text is shown as plain text.
            this.label_Header = new System.Windows.Forms.Label();
            if (Type.GetType("Mono.Runtime") != null)
                this.textBox_Content = new System.Windows.Forms.TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Name = "textBox_Content" };
            else
                this.webBrowser_Content = new System.Windows.Forms.WebBrowser { Dock = DockStyle.Fill, AllowNavigation = false, ScriptErrorsSuppressed = true, Name = "webBrowser_Content" };
            this.SuspendLayout();
            // 
            // label_Header
            // 
            this.label_Header.Dock = System.Windows.Forms.DockStyle.Top;
            this.label_Header.Height = 36;
            this.label_Header.Name = "label_Header";
            // 
            // BbsItemViewer
            // 
            this.Controls.Add((Control)this.textBox_Content ?? this.webBrowser_Content);
            this.Controls.Add(this.label_Header);
            this.Name = "BbsItemViewer";
            this.ResumeLayout(false);
        }
    }
}
