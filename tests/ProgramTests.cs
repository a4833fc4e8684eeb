/*
 * Drives the program's forms and viewers against a fresh client and checks what they show or
 * store. Each test gets its own client from TestClient.Create and a TaskRunner built on it, and
 * Dispose closes the client afterwards. Some tests start a FeedServer or add a channel through
 * RssReaderTests helpers, so a form's action can be traced into the client's folders. A test that
 * adds a channel does so once, because AddChannel reads back the single channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TalnoMex.iHunter.UI;
using Xunit;

namespace TalnoMex.iHunter.Tests
{
	/// <summary>
	/// The program's windows on a client started as Program.Main starts it.
	/// </summary>
	public class ProgramTests : IDisposable
	{
		LocalClient client = TestClient.Create();
		TaskRunner runner;

		public ProgramTests()
		{
			// The HTML editor provider is registered before the runner or any form is built, so
			// the compose forms below are created with it already present.
			client.EditorProvidersDictionary[HtmlEditorProvider.Guid] = new HtmlEditorProvider();
			runner = new TaskRunner(client);
		}

		public void Dispose()
		{
			client.Dispose();
		}

		/// <summary>
		/// Searches all descendants. Single throws when no control or more than one control has the
		/// name, so a renamed or duplicated control fails the test.
		/// </summary>
		static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true).Single();
		}

		[Fact]
		public void MainWindowShowsTheSpecialFoldersOfANewDatabase()
		{
			using (MainForm form = new MainForm(client, runner))
			{
				form.Show();
				TreeNode root = Find<TreeView>(form, "treeView_Folders").Nodes.Cast<TreeNode>().Single();
				Assert.Equal("[Root]", root.Text);
				// Sequence equality is ordered, so the special folders must appear in exactly this
				// order under a single root node.
				Assert.Equal(new[] { "[Inbox]", "[Outbox]", "[Drafts]", "[Sent]", "[Deleted]" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
			}
		}

		[Fact]
		public void SettingsDialogWritesTheTimeSpanThatTheFirstDownloadUses()
		{
			using (SettingsDialog dialog = new SettingsDialog())
			{
				// The settings go through the dialog and back, so the value reaches the client
				// only as the dialog writes it.
				dialog.Settings = client.GlobalSettings;
				Find<NumericUpDown>(dialog, "numericUpDown_TimeSpan").Value = 3;
				client.GlobalSettings = dialog.Settings;
			}
			// With a span of 3 days, the item 2 days old passes and the one 5 days old is dropped.
			// Neither has a category, so the kept item lands in Inbox itself.
			FeedServer server = new FeedServer(RssReaderTests.Feed(
				RssReaderTests.Item("Recent", "http://news/1", null, DateTime.Now.AddDays(-2)),
				RssReaderTests.Item("Older", "http://news/2", null, DateTime.Now.AddDays(-5))));
			try
			{
				client.SynchronizeChannel(RssReaderTests.AddChannel(client, server.Uri));
				Assert.Equal(new[] { "Recent" }, client.GetMessageHeaders(client.Inbox.Guid).Select(m => m.Title));
			}
			finally
			{
				// Stopping in finally keeps a failed assertion from leaving the server running.
				server.Stop();
			}
		}

		[Fact]
		public void SentMessageGoesToOutboxWithItsChannelAndQueuesTheOutbox()
		{
			Guid channel = RssReaderTests.AddChannel(client, "http://127.0.0.1:1/feed.xml");
			TaskItem completed = null;
			ManualResetEvent done = new ManualResetEvent(false);
			// The handler records the item and signals, so the test can block until the runner
			// reports completion.
			runner.TaskComplete += (sender, e) => { completed = e.Item; done.Set(); };

			using (ComposeForm form = new ComposeForm(client, runner, channel, new Message { Title = "Hello", Receiver = "bob" }, null))
			{
				form.Show();
				Assert.True(form.Send());
			}
			// WaitOne returns false after 10 seconds, which fails the assert instead of hanging
			// the test.
			Assert.True(done.WaitOne(10000));
			Assert.Equal(TaskType.SynchronizeFolder, completed.Type);
			Assert.Equal(client.Outbox.Guid, completed.FolderGuid);
			IMessage sent = client.GetMessageHeaders(client.Outbox.Guid).Single();
			Assert.Equal(new object[] { "Hello", channel }, new object[] { sent.Title, sent.ChannelGuid });
		}

		[Fact]
		public void MessageTheEditorRefusesIsNotStored()
		{
			Guid channel = RssReaderTests.AddChannel(client, "http://127.0.0.1:1/feed.xml");
			// An empty title makes Send return false, and then neither a stored message nor a
			// queued task may follow.
			using (ComposeForm form = new ComposeForm(client, runner, channel, new Message { Title = "" }, null))
			{
				Assert.False(form.Send());
			}
			Assert.Empty(client.GetMessageHeaders(client.Outbox.Guid));
			Assert.Equal(0, runner.TaskCount);
		}

		[Fact]
		public void ViewersShowTheBodyAsTextUnderMono()
		{
			HtmlMessageViewer html = new HtmlMessageViewer();
			// Tags are stripped, <br/> becomes a line break and entities are decoded, while </p>
			// adds nothing.
			html.DisplayMessage(new Message { Title = "Harbour", Content = "<p>The new <b>harbour</b> opens.</p><br/>&lt;Link&gt;: x?a=1&amp;b=2" });
			Assert.Equal("The new harbour opens.\r\n<Link>: x?a=1&b=2", Find<TextBox>(html, "textBox_Content").Text);

			Control bbs = (Control)client.ViewerProvidersDictionary[new Guid("751B6808-5676-43b6-B9B7-B167CF9743F4")].CreateViewerInstance();
			Message post = new Message { Title = "Hi", Content = "<span>screen</span>" };
			((IMessageViewer)bbs).DisplayMessage(post);
			Assert.Equal("<span>screen</span>", Find<TextBox>(bbs, "textBox_Content").Text);
			post.CustomFields["PlainText"] = "screen text";
			((IMessageViewer)bbs).DisplayMessage(post);
			Assert.Equal("screen text", Find<TextBox>(bbs, "textBox_Content").Text);
		}

		static IEnumerable<Control> All(Control parent)
		{
			// Flattens the tree depth-first, each control before its descendants, so the boxes
			// come out in layout order.
			return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
		}

		[Fact]
		public void BbsMailReplyShowsTheReplyToAndTitleRowsOnly()
		{
			Message reply = new Message { ReplyGuid = Guid.NewGuid(), Title = "Lunch?", Receiver = "bob", Category = "BBS Mail" };
			using (ComposeForm form = new ComposeForm(client, runner, Guid.Empty, reply, new Guid("3F1BCDC9-F402-448E-BBE2-785F94CAD5BD")))
			{
				form.Show();
				// Visible is true only once the form is shown. The only visible field boxes other
				// than the contents box must be the receiver and then the title.
				Assert.Equal(new[] { "bob", "Lunch?" }, All(form).OfType<FieldTextBox>().Where(box => box.Visible && box.Name != "textBox_Contents").Select(box => box.Text));
			}
		}
	}
}
