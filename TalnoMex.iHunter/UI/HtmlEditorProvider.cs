using System;
using System.Windows.Forms;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// The built-in editor: the plain HtmlMessageEditorBase with the predefined fields. It is the
	/// editor of a channel that names none, and the program registers it when it starts.
	/// </summary>
	public class HtmlEditorProvider : IEditorProvider
	{
		public static readonly Guid Guid = new Guid("8D3A6F1E-2B4C-4E7A-9C1D-5F0B3E2A7C61");

		public IMessageEditor CreateEditorInstance()
		{
			return new HtmlMessageEditor();
		}

		Guid IPlugin.Guid
		{
			get { return HtmlEditorProvider.Guid; }
		}

		public string Name
		{
			get { return "HTML Message Editor"; }
		}

		public string Description
		{
			get { return "Writes a message with a receiver, a title, a category and an HTML body."; }
		}

		public void Initialize(IPluginClient client)
		{
		}

		public UserControl GetPluginConfigureEditor()
		{
			return null;
		}

		public event PluginErrorEventHandler ErrorOccur;

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// The editor of HtmlEditorProvider: a message needs a title; the receiver and title stay as
	/// they are on a reply.
	/// </summary>
	public class HtmlMessageEditor : HtmlMessageEditorBase
	{
		protected override string[] GetFields()
		{
			return predefinedFields;
		}

		protected override string[] ReadonlyFieldsOnReply()
		{
			return new string[] { "Receiver", "Title" };
		}

		public override bool MessageValid
		{
			get
			{
				string title = txtBoxes["Title"].Text;
				if (title == null || title.Trim().Length == 0)
				{
					ShowMessageInvalidReason("Title", "Title can not be empty");
					return false;
				}
				return true;
			}
		}
	}
}
