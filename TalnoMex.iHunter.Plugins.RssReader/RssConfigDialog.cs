using System;
using System.Windows.Forms;
using System.Xml;

namespace TalnoMex.iHunter.Plugins.RssReader {
	/// <summary>
	/// The configure control of an RSS channel: the address of its feed. Settings is the channel's
	/// settings XML, a root element with an Uri child, as RssChannel reads it.
	/// </summary>
	public class RssConfigDialog : UserControl {
		private Label label_Uri;
		private TextBox textBox_Uri;

		public RssConfigDialog() {
			InitializeComponent();
		}

		public string Settings {
			get {
				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateElement("RssChannel"));
				doc.DocumentElement.AppendChild(doc.CreateElement("Uri")).InnerText = textBox_Uri.Text.Trim();
				return doc.OuterXml;
			}
			set {
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(value);
				textBox_Uri.Text = doc.DocumentElement["Uri"].InnerText;
			}
		}

		private void InitializeComponent() {
			this.label_Uri = new Label();
			this.textBox_Uri = new TextBox();
			this.SuspendLayout();
			// 
			// label_Uri
			// 
			this.label_Uri.AutoSize = true;
			this.label_Uri.Location = new System.Drawing.Point(8, 12);
			this.label_Uri.Name = "label_Uri";
			this.label_Uri.Text = "Feed address :";
			// 
			// textBox_Uri
			// 
			this.textBox_Uri.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_Uri.Location = new System.Drawing.Point(110, 9);
			this.textBox_Uri.Name = "textBox_Uri";
			this.textBox_Uri.Size = new System.Drawing.Size(280, 20);
			// 
			// RssConfigDialog
			// 
			this.Controls.Add(this.textBox_Uri);
			this.Controls.Add(this.label_Uri);
			this.Name = "RssConfigDialog";
			this.Size = new System.Drawing.Size(400, 60);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
