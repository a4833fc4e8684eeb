using System;
using System.ComponentModel;
using System.Windows.Forms;
using TalnoMex.iHunter.UI;
// ReSharper disable PossiblyMistakenUseOfParamsMethod
namespace TalnoMex.iHunter.Plugins
{
    /// <summary>
    /// Editor For THU Learning.
    /// </summary>
    public class ThuLearningEditor : HtmlMessageEditorBase
    {
        private IContainer components;
        #region Constructor and Destructor

        public ThuLearningEditor()
        {
            InitializeComponent();
        }
        #endregion
        protected override string[] GetFields()
        {
            return new string[] { "Title" };
        }

        /// <summary>
        /// Reading this property is not side-effect free: a failed check shows a message to the
        /// user on every read.
        /// </summary>
        public override bool MessageValid
        {
            get
            {
                // "Title" matches the names returned by GetFields and ReadonlyFieldsOnReply;
                // renaming it means changing all three.
                FieldTextBox txt = txtBoxes["Title"];
                // A null, empty or whitespace-only title fails first, so the attachment count is
                // checked only once a title exists, and each read reports one reason.
                if (txt.Text == null || txt.Text.Trim().Length == 0)
                {
                    ShowMessageInvalidReason("Title", "Title can not be empty");
                    return false;
                }
                // Zero or one attachment passes; two or more fail.
                if (attachmentNum > 1)
                {
                    MessageBox.Show(
                        "Message to be sent to THU online learning only allow at most one attachment");
                    return false;
                }
                return true;
            }
        }

        protected override string[] ReadonlyFieldsOnReply()
        {
            return new string[] { "Title" };
        }

        /// <summary>
        /// Releases the resources used by this <see cref="T:System.Windows.Forms.Form"/>.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        /// <filterpriority>1</filterpriority><PermissionSet><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="UnmanagedCode, ControlEvidence"/></PermissionSet>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
