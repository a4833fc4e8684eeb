using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.XPath;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// The built-in viewer: shows a message's title, author, time and HTML body. The program uses
	/// it for a message whose ViewerGuid names no loaded viewer.
	/// </summary>
	public class HtmlMessageViewer : UserControl, IMessageViewer
	{
		private Label label_Header;
		private WebBrowser webBrowser_Content;
		private TextBox textBox_Content;

		public HtmlMessageViewer()
		{
			InitializeComponent();
		}

		public void DisplayMessage(IMessage message)
		{
			this.label_Header.Text = string.Format("{0}\r\nFrom: {1}    {2}", message.Title, message.Author, message.PublishTime);
			if (this.webBrowser_Content != null)
				this.webBrowser_Content.DocumentText = message.Content ?? string.Empty;
			else
				this.textBox_Content.Text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(message.Content ?? string.Empty, @"<br\s*/?>", "\r\n", RegexOptions.IgnoreCase), "<[^>]*>", string.Empty));
		}

		public XPathNavigator ContextualCommands
		{
			get { return null; }
		}

		public void ExcuteCommand(CommandUIEventArgs uiElement)
		{
		}

		public event CommandUIEventHandler UpdateCommandUI;

		private void InitializeComponent()
		{
			// Mono's WebBrowser has no engine: there the body is shown as text.
			this.label_Header = new Label();
			if (Type.GetType("Mono.Runtime") != null)
				this.textBox_Content = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Name = "textBox_Content" };
			else
				this.webBrowser_Content = new WebBrowser { Dock = DockStyle.Fill, AllowNavigation = false, ScriptErrorsSuppressed = true, Name = "webBrowser_Content" };
			this.SuspendLayout();
			// 
			// label_Header
			// 
			this.label_Header.Dock = DockStyle.Top;
			this.label_Header.Height = 36;
			this.label_Header.Name = "label_Header";
			// 
			// HtmlMessageViewer
			// 
			this.Controls.Add((Control)this.textBox_Content ?? this.webBrowser_Content);
			this.Controls.Add(this.label_Header);
			this.Name = "HtmlMessageViewer";
			this.ResumeLayout(false);
		}
	}
}
