/*
 * Edits an online-learning channel's course id and account in three text boxes and converts them
 * to and from settings XML. The getter trims the course id and user name but keeps the password
 * exactly as typed. The setter reads each child back by name, so a string from the getter
 * round-trips.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace TalnoMex.iHunter.Plugins.ThuOnlineLearning
{
	/// <summary>
	/// The configure control of an online learning channel: the course id and the account on the
	/// site. Settings is the channel's settings XML, a root element with CourseId, Username and
	/// Password children, as ThuLearningChannel reads it.
	/// </summary>
	public class ThuLearningConfigDialog : UserControl
	{
		private Label label_CourseId;
		private TextBox textBox_CourseId;
		private Label label_Username;
		private TextBox textBox_Username;
		private Label label_Password;
		private TextBox textBox_Password;

		public ThuLearningConfigDialog()
		{
			InitializeComponent();
		}

		public string Settings
		{
			get
			{
				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateElement("ThuLearningChannel"));
				doc.DocumentElement.AppendChild(doc.CreateElement("CourseId")).InnerText = textBox_CourseId.Text.Trim();
				doc.DocumentElement.AppendChild(doc.CreateElement("Username")).InnerText = textBox_Username.Text.Trim();
				doc.DocumentElement.AppendChild(doc.CreateElement("Password")).InnerText = textBox_Password.Text;
				return doc.OuterXml;
			}
			set
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(value);
				// If a child is missing, the indexer returns null and InnerText throws
				// NullReferenceException. Malformed XML makes LoadXml throw XmlException.
				textBox_CourseId.Text = doc.DocumentElement["CourseId"].InnerText;
				textBox_Username.Text = doc.DocumentElement["Username"].InnerText;
				textBox_Password.Text = doc.DocumentElement["Password"].InnerText;
			}
		}

		/// <summary>
		/// The rows are 29 pixels apart, and the text boxes are anchored left and right, so they
		/// widen with the control. The password box masks input with the system password character.
		/// </summary>
		private void InitializeComponent()
		{
			this.label_CourseId = new Label();
			this.textBox_CourseId = new TextBox();
			this.label_Username = new Label();
			this.textBox_Username = new TextBox();
			this.label_Password = new Label();
			this.textBox_Password = new TextBox();
			this.SuspendLayout();
			// 
			// label_CourseId
			// 
			this.label_CourseId.AutoSize = true;
			this.label_CourseId.Location = new System.Drawing.Point(8, 12);
			this.label_CourseId.Name = "label_CourseId";
			this.label_CourseId.Text = "Course id :";
			// 
			// textBox_CourseId
			// 
			this.textBox_CourseId.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_CourseId.Location = new System.Drawing.Point(110, 9);
			this.textBox_CourseId.Name = "textBox_CourseId";
			this.textBox_CourseId.Size = new System.Drawing.Size(280, 20);
			// 
			// label_Username
			// 
			this.label_Username.AutoSize = true;
			this.label_Username.Location = new System.Drawing.Point(8, 41);
			this.label_Username.Name = "label_Username";
			this.label_Username.Text = "User name :";
			// 
			// textBox_Username
			// 
			this.textBox_Username.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_Username.Location = new System.Drawing.Point(110, 38);
			this.textBox_Username.Name = "textBox_Username";
			this.textBox_Username.Size = new System.Drawing.Size(280, 20);
			// 
			// label_Password
			// 
			this.label_Password.AutoSize = true;
			this.label_Password.Location = new System.Drawing.Point(8, 70);
			this.label_Password.Name = "label_Password";
			this.label_Password.Text = "Password :";
			// 
			// textBox_Password
			// 
			this.textBox_Password.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_Password.Location = new System.Drawing.Point(110, 67);
			this.textBox_Password.Name = "textBox_Password";
			this.textBox_Password.Size = new System.Drawing.Size(280, 20);
			this.textBox_Password.UseSystemPasswordChar = true;
			// 
			// ThuLearningConfigDialog
			// 
			this.Controls.Add(this.textBox_Password);
			this.Controls.Add(this.label_Password);
			this.Controls.Add(this.textBox_Username);
			this.Controls.Add(this.label_Username);
			this.Controls.Add(this.textBox_CourseId);
			this.Controls.Add(this.label_CourseId);
			this.Name = "ThuLearningConfigDialog";
			this.Size = new System.Drawing.Size(400, 100);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
