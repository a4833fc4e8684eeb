/*
 * Checks the Message constructor that takes a Guid and a source message, and the built-in editor
 * made by HtmlEditorProvider, without any database. The copy test compares all listed fields as
 * two arrays in one assertion. The editor tests put the editor, cast to Control, inside a Form and
 * dispose the form at the end.
 */
using System;
using System.Windows.Forms;
using TalnoMex.iHunter;
using TalnoMex.iHunter.UI;
using Xunit;

namespace TalnoMex.iHunter.Tests
{
	public class CoreTypesTests
	{
		[Fact]
		public void MessageCopiedFromASourceKeepsEveryFieldAndItsFolder()
		{
			LocalFolder folder = new LocalFolder { Guid = Guid.NewGuid(), Name = "News" };
			Message source = new Message(Guid.NewGuid(), 42)
			{
				Title = "t", Author = "a", Receiver = "r", Category = "c", Content = "<p>x</p>",
				ReplyGuid = Guid.NewGuid(), ChannelGuid = Guid.NewGuid(), Read = true,
				PublishTime = new DateTime(2020, 1, 2), UpdateTime = new DateTime(2020, 1, 3),
				ViewerGuid = Guid.NewGuid(), EditorGuid = Guid.NewGuid(), OriginalFolderGuid = Guid.NewGuid(), Folder = folder
			};
			source.CustomFields["Link"] = "http://x/";
			source.Attachments.Add(new Attachment("a.txt", "txt", 3, "http://x/a.txt", "file"));

			Guid guid = Guid.NewGuid();
			// The Guid is passed separately from the source, so the copy takes that identity while
			// every other field is expected to come from source.
			Message copy = new Message(guid, source);

			Assert.Equal(guid, copy.Guid);
			// Same rather than Equal: the copy must point to the very folder object, not to an
			// equal one.
			Assert.Same(folder, copy.Folder);
			Assert.Equal(new object[] { source.Title, source.Author, source.Receiver, source.Category, source.Content, source.ReplyGuid, source.ChannelGuid, source.Read, source.PublishTime, source.UpdateTime, source.ViewerGuid, source.EditorGuid, source.HashCode, source.OriginalFolderGuid },
				new object[] { copy.Title, copy.Author, copy.Receiver, copy.Category, copy.Content, copy.ReplyGuid, copy.ChannelGuid, copy.Read, copy.PublishTime, copy.UpdateTime, copy.ViewerGuid, copy.EditorGuid, copy.HashCode, copy.OriginalFolderGuid });
			Assert.Equal("http://x/", copy.CustomFields["Link"]);
			// Assert.Equal on two sequences compares item by item, so the attachments must be
			// equal and in the same order.
			Assert.Equal(source.Attachments, copy.Attachments);
		}

		[Fact]
		public void BuiltInEditorRefusesAnEmptyTitleAndReturnsItsFields()
		{
			IMessageEditor editor = new HtmlEditorProvider().CreateEditorInstance();
			Form form = new Form();
			form.Controls.Add((Control)editor);
			Message draft = new Message { Receiver = "bob", Title = "", Category = "news" };
			// An empty Title makes ImportMessage return false, and after that refusal GetMessage
			// yields null rather than a message built from the other fields.
			Assert.False(editor.ImportMessage(draft));
			Assert.Null(editor.GetMessage());

			// The HTML box's page has not loaded yet (under Mono it never does): the body is kept.
			draft.Title = "Hello";
			draft.Content = "<p>Hi</p>";
			Assert.True(editor.ImportMessage(draft));
			IMessage message = editor.GetMessage();
			Assert.Equal(new[] { "bob", "Hello", "news", "<p>Hi</p>" }, new[] { message.Receiver, message.Title, message.Category, message.Content });
			form.Dispose();
		}

		[Fact]
		public void BuiltInEditorInPlainTextModeKeepsTheBodyInTheTextBox()
		{
			IMessageEditor editor = new HtmlEditorProvider().CreateEditorInstance();
			Form form = new Form();
			form.Controls.Add((Control)editor);
			// The command switches the editor to plain text before the import, so the imported
			// content lands in the text box searched for below.
			editor.ExcuteCommand(new CommandUIEventArgs { Name = "Edit.PlainText" });
			editor.ImportMessage(new Message { Title = "Hello", Content = "draft body" });
			// Passing true searches nested controls too, and [0] expects at least one match.
			TextBox body = (TextBox)((Control)editor).Controls.Find("textBox_Text", true)[0];
			Assert.Equal("draft body", body.Text);
			// Setting the box directly acts as typing, so GetMessage and GetDraft must both read
			// the body from the box, not from the imported content.
			body.Text = "typed body";

			Assert.Equal("typed body", editor.GetMessage().Content);
			Assert.Equal("typed body", editor.GetDraft().Content);
			form.Dispose();
		}
	}
}
