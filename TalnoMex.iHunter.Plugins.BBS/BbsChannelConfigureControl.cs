/*
 * Edits a BBS channel's settings through form fields and turns them to and from the settings XML.
 * The Settings getter builds a BbsChannel root with one child per field plus a Boards element
 * holding one Board per non-empty line. The setter parses XML of that shape and fills the fields
 * back, so a string from the getter round-trips. The constructor selects the first combo items, so
 * a fresh control reads as host type "Net9" and connection "Telnet".
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace TalnoMex.iHunter.Plugins.BBS
{
    /// <summary>
    /// The configure control of a BBS channel: the host, the account and the boards to read.
    /// Settings is the channel's settings XML, as BbsChannel reads it.
    /// </summary>
    public class BbsChannelConfigureControl : UserControl
    {
        private Label label_HostType;
        private ComboBox comboBox_HostType;
        private Label label_Address;
        private TextBox textBox_Address;
        private Label label_Port;
        private NumericUpDown numericUpDown_Port;
        private Label label_ConnectionType;
        private ComboBox comboBox_ConnectionType;
        private Label label_Username;
        private TextBox textBox_Username;
        private Label label_Password;
        private TextBox textBox_Password;
        private Label label_Boards;
        private TextBox textBox_Boards;

        public BbsChannelConfigureControl()
        {
            InitializeComponent();
            // Without these selections the combo text would be empty, and BbsChannel's Enum.Parse
            // of an empty HostType or ConnectionType throws.
            this.comboBox_HostType.SelectedIndex = 0;
            this.comboBox_ConnectionType.SelectedIndex = 0;
        }

        /// <summary>
        /// Boards are typed one on a line; empty lines are left out.
        /// </summary>
        public string Settings
        {
            get
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("BbsChannel"));
                // The item text is stored as is and BbsChannel parses it with Enum.Parse, so each
                // combo item must spell an enum member name.
                root.AppendChild(doc.CreateElement("HostType")).InnerText = this.comboBox_HostType.Text;
                root.AppendChild(doc.CreateElement("HostAddress")).InnerText = this.textBox_Address.Text.Trim();
                // The value is limited to 1 through 65535 and has no decimal places, so ToString
                // gives a whole number such as "23" that int.Parse reads back.
                root.AppendChild(doc.CreateElement("Port")).InnerText = this.numericUpDown_Port.Value.ToString();
                root.AppendChild(doc.CreateElement("ConnectionType")).InnerText = this.comboBox_ConnectionType.Text;
                root.AppendChild(doc.CreateElement("Username")).InnerText = this.textBox_Username.Text.Trim();
                // The password is not trimmed, so leading and trailing spaces are kept, unlike the
                // address and user name.
                root.AppendChild(doc.CreateElement("Password")).InnerText = this.textBox_Password.Text;
                XmlElement boards = (XmlElement)root.AppendChild(doc.CreateElement("Boards"));
                foreach (string board in this.textBox_Boards.Lines)
                {
                    // Example: the lines "Test", "   " and " Linux " give two Board elements,
                    // "Test" and "Linux".
                    if (board.Trim().Length > 0)
                    {
                        boards.AppendChild(doc.CreateElement("Board")).InnerText = board.Trim();
                    }
                }
                return doc.OuterXml;
            }
            set
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(value);
                XmlElement root = doc.DocumentElement;
                this.comboBox_HostType.SelectedItem = root["HostType"].InnerText;
                this.textBox_Address.Text = root["HostAddress"].InnerText;
                // A port outside 1 to 65535 makes NumericUpDown throw ArgumentOutOfRangeException,
                // and non-numeric text makes int.Parse throw FormatException.
                this.numericUpDown_Port.Value = int.Parse(root["Port"].InnerText);
                this.comboBox_ConnectionType.SelectedItem = root["ConnectionType"].InnerText;
                this.textBox_Username.Text = root["Username"].InnerText;
                this.textBox_Password.Text = root["Password"].InnerText;
                // GetElementsByTagName searches all descendants of Boards. Boards are listed in
                // document order, one per line.
                XmlNodeList boards = root["Boards"].GetElementsByTagName("Board");
                string[] lines = new string[boards.Count];
                for (int i = 0; i < boards.Count; i++)
                {
                    lines[i] = boards[i].InnerText;
                }
                this.textBox_Boards.Lines = lines;
            }
        }

        private void InitializeComponent()
        {
            this.label_HostType = new System.Windows.Forms.Label();
            this.comboBox_HostType = new System.Windows.Forms.ComboBox();
            this.label_Address = new System.Windows.Forms.Label();
            this.textBox_Address = new System.Windows.Forms.TextBox();
            this.label_Port = new System.Windows.Forms.Label();
            this.numericUpDown_Port = new System.Windows.Forms.NumericUpDown();
            this.label_ConnectionType = new System.Windows.Forms.Label();
            this.comboBox_ConnectionType = new System.Windows.Forms.ComboBox();
            this.label_Username = new System.Windows.Forms.Label();
            this.textBox_Username = new System.Windows.Forms.TextBox();
            this.label_Password = new System.Windows.Forms.Label();
            this.textBox_Password = new System.Windows.Forms.TextBox();
            this.label_Boards = new System.Windows.Forms.Label();
            this.textBox_Boards = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Port)).BeginInit();
            this.SuspendLayout();
            // 
            // label_HostType
            // 
            this.label_HostType.AutoSize = true;
            this.label_HostType.Location = new System.Drawing.Point(8, 12);
            this.label_HostType.Name = "label_HostType";
            this.label_HostType.Text = "Host type :";
            // 
            // comboBox_HostType
            // 
            this.comboBox_HostType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_HostType.Items.AddRange(new object[] {
            "Net9",
            "SMTH"});
            this.comboBox_HostType.Location = new System.Drawing.Point(110, 9);
            this.comboBox_HostType.Name = "comboBox_HostType";
            this.comboBox_HostType.Size = new System.Drawing.Size(120, 20);
            this.comboBox_HostType.TabIndex = 0;
            // 
            // label_Address
            // 
            this.label_Address.AutoSize = true;
            this.label_Address.Location = new System.Drawing.Point(8, 40);
            this.label_Address.Name = "label_Address";
            this.label_Address.Text = "Address :";
            // 
            // textBox_Address
            // 
            this.textBox_Address.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Address.Location = new System.Drawing.Point(110, 37);
            this.textBox_Address.Name = "textBox_Address";
            this.textBox_Address.Size = new System.Drawing.Size(280, 20);
            this.textBox_Address.TabIndex = 1;
            // 
            // label_Port
            // 
            this.label_Port.AutoSize = true;
            this.label_Port.Location = new System.Drawing.Point(8, 68);
            this.label_Port.Name = "label_Port";
            this.label_Port.Text = "Port :";
            // 
            // numericUpDown_Port
            // 
            this.numericUpDown_Port.Location = new System.Drawing.Point(110, 65);
            this.numericUpDown_Port.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDown_Port.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_Port.Name = "numericUpDown_Port";
            this.numericUpDown_Port.Size = new System.Drawing.Size(80, 20);
            this.numericUpDown_Port.TabIndex = 2;
            this.numericUpDown_Port.Value = new decimal(new int[] {
            23,
            0,
            0,
            0});
            // 
            // label_ConnectionType
            // 
            this.label_ConnectionType.AutoSize = true;
            this.label_ConnectionType.Location = new System.Drawing.Point(8, 96);
            this.label_ConnectionType.Name = "label_ConnectionType";
            this.label_ConnectionType.Text = "Connection :";
            // 
            // comboBox_ConnectionType
            // 
            this.comboBox_ConnectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_ConnectionType.Items.AddRange(new object[] {
            "Telnet",
            "SSH1"});
            this.comboBox_ConnectionType.Location = new System.Drawing.Point(110, 93);
            this.comboBox_ConnectionType.Name = "comboBox_ConnectionType";
            this.comboBox_ConnectionType.Size = new System.Drawing.Size(120, 20);
            this.comboBox_ConnectionType.TabIndex = 3;
            // 
            // label_Username
            // 
            this.label_Username.AutoSize = true;
            this.label_Username.Location = new System.Drawing.Point(8, 124);
            this.label_Username.Name = "label_Username";
            this.label_Username.Text = "User name :";
            // 
            // textBox_Username
            // 
            this.textBox_Username.Location = new System.Drawing.Point(110, 121);
            this.textBox_Username.Name = "textBox_Username";
            this.textBox_Username.Size = new System.Drawing.Size(160, 20);
            this.textBox_Username.TabIndex = 4;
            // 
            // label_Password
            // 
            this.label_Password.AutoSize = true;
            this.label_Password.Location = new System.Drawing.Point(8, 152);
            this.label_Password.Name = "label_Password";
            this.label_Password.Text = "Password :";
            // 
            // textBox_Password
            // 
            this.textBox_Password.Location = new System.Drawing.Point(110, 149);
            this.textBox_Password.Name = "textBox_Password";
            this.textBox_Password.PasswordChar = '*';
            this.textBox_Password.Size = new System.Drawing.Size(160, 20);
            this.textBox_Password.TabIndex = 5;
            // 
            // label_Boards
            // 
            this.label_Boards.AutoSize = true;
            this.label_Boards.Location = new System.Drawing.Point(8, 180);
            this.label_Boards.Name = "label_Boards";
            this.label_Boards.Text = "Boards :";
            // 
            // textBox_Boards
            // 
            this.textBox_Boards.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Boards.Location = new System.Drawing.Point(110, 177);
            this.textBox_Boards.AcceptsReturn = true;
            this.textBox_Boards.Multiline = true;
            this.textBox_Boards.Name = "textBox_Boards";
            this.textBox_Boards.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox_Boards.Size = new System.Drawing.Size(280, 80);
            this.textBox_Boards.TabIndex = 6;
            // 
            // BbsChannelConfigureControl
            // 
            this.Controls.Add(this.label_HostType);
            this.Controls.Add(this.comboBox_HostType);
            this.Controls.Add(this.label_Address);
            this.Controls.Add(this.textBox_Address);
            this.Controls.Add(this.label_Port);
            this.Controls.Add(this.numericUpDown_Port);
            this.Controls.Add(this.label_ConnectionType);
            this.Controls.Add(this.comboBox_ConnectionType);
            this.Controls.Add(this.label_Username);
            this.Controls.Add(this.textBox_Username);
            this.Controls.Add(this.label_Password);
            this.Controls.Add(this.textBox_Password);
            this.Controls.Add(this.label_Boards);
            this.Controls.Add(this.textBox_Boards);
            this.Name = "BbsChannelConfigureControl";
            this.Size = new System.Drawing.Size(400, 268);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Port)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
