/*
 * Runs the BBS channel end to end. Each test starts a BbsServer on a port chosen at start, makes a
 * LocalClient with TestClient.Create and adds a channel whose settings XML points at that server.
 * It then synchronizes the channel or the Outbox and checks what is stored in the category folders
 * under Inbox and in Sent Items. A send is checked by adding a second channel for the receiver and
 * downloading with it. Every test disposes the client and then stops the server in its finally
 * block.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using BbsStandIn;
using Xunit;

namespace TalnoMex.iHunter.Tests
{
	/// <summary>
	/// The BBS jobs through LocalClient and the BBS plugin loaded from Plugins, against the stand-in
	/// board started by each test. Every login waits 3 seconds in the plugin.
	/// </summary>
	public class BbsJobsTests
	{
		/// <summary>
		/// Written into ChannelInfo.ProviderGuid, so the client hands the channel to the BBS
		/// plugin's channel provider.
		/// </summary>
		static readonly Guid BbsProvider = new Guid("402623EE-37C1-48f8-8B65-F6AEFB17B9BE");
		/// <summary>
		/// Key into EditorProvidersDictionary, used by Compose to get the BBS editor.
		/// </summary>
		static readonly Guid BbsEditor = new Guid("3F1BCDC9-F402-448E-BBE2-785F94CAD5BD");

		/// <summary>
		/// The settings XML is built by plain concatenation with no escaping, so user, password and
		/// boards must already be valid XML text; boards is either ready-made Board elements or
		/// empty, which gives an empty Boards element. The channel is named after the user and
		/// found again by that name, so two channels for one user in the same client would make
		/// Single throw.
		/// </summary>
		static Guid AddChannel(LocalClient client, BbsServer server, string hostType, string connection, string user, string password, DateTime since, string boards)
		{
			// UpdateTime is the start of the download window: with since set to March 3, 2024, the
			// first test expects the March 4 mail and the March 5 post and nothing older.
			client.AddChannle(new ChannelInfo { Name = user, ProviderGuid = BbsProvider, FolderGuid = client.Inbox.Guid, UpdateTime = since,
				Settings = "<BbsChannel><HostType>" + hostType + "</HostType><HostAddress>127.0.0.1</HostAddress><Port>" + server.Port + "</Port><ConnectionType>" + connection
					+ "</ConnectionType><Username>" + user + "</Username><Password>" + password + "</Password><Boards>" + boards + "</Boards></BbsChannel>" });
			return client.GetChannelInfos().Single(c => c.Name == user).Guid;
		}

		/// <summary>
		/// As the compose window sends: the BBS editor takes the fields and gives the message, which
		/// goes into Outbox with the channel and the message it answers.
		/// </summary>
		static void Compose(LocalClient client, Guid channel, Message fields)
		{
			IMessageEditor editor = client.EditorProvidersDictionary[BbsEditor].CreateEditorInstance();
			editor.ImportMessage(fields);
			// The edited message is copied with Guid.Empty as its id; ChannelGuid tells the Outbox
			// synchronization which channel sends it, and ReplyGuid, empty for a new mail or
			// thread, links an answer to the stored message it replies to.
			Message message = new Message(Guid.Empty, editor.GetMessage());
			message.ChannelGuid = channel;
			message.ReplyGuid = fields.ReplyGuid;
			// Only queued here; nothing reaches the board until SynchronizeFolder runs on Outbox.
			client.NewMessage(message, client.Outbox.Guid);
		}

		/// <summary>
		/// The stored messages of a channel in a category folder under Inbox, by title.
		/// </summary>
		static IMessage[] Stored(LocalClient client, string folder, Guid channel)
		{
			// Each matching header is loaded in full with FindMessageByGuid, and the tests read
			// CustomFields such as PlainText from those full messages. Ordinal order on the title
			// fixes the array order, so "Dinner" comes before "Re: Lunch?" because D sorts before
			// R.
			return client.GetMessageHeaders(client.FindFolderByName(folder, client.Inbox.Guid).Guid).Where(m => m.ChannelGuid == channel)
				.OrderBy(m => m.Title, StringComparer.Ordinal).Select(m => client.FindMessageByGuid(m.Guid)).ToArray();
		}

		/// <summary>
		/// Net9 host over Telnet with boards Test and Chat; each Single below checks that exactly
		/// one item reached that folder.
		/// </summary>
		[Fact]
		public void DownloadBringsMailsAndPostsSinceTheStartTimeAndLeavesOlderOnesOut()
		{
			BbsServer server = new BbsServer("Net9");
			server.Start(0);
			LocalClient client = TestClient.Create();
			try
			{
				Guid alice = AddChannel(client, server, "Net9", "Telnet", "alice", "alice123", new DateTime(2024, 3, 3), "<Board>Test</Board><Board>Chat</Board>");
				client.SynchronizeChannel(alice);

				IMessage mail = Stored(client, "BBS Mail", alice).Single();
				// A mail from bob to alice, sent at 18:00 on March 4, which falls inside the
				// window that starts on March 3.
				Assert.Equal(new object[] { "会议记录", "bob", "alice", new DateTime(2024, 3, 4, 18, 0, 0) }, new object[] { mail.Title, mail.Author, mail.Receiver, mail.PublishTime });
				IMessage post = Stored(client, "Test", alice).Single();
				Assert.Equal(new object[] { "A long post", "alice", new DateTime(2024, 3, 5, 20, 15, 0) }, new object[] { post.Title, post.Author, post.PublishTime });
				// Both are read past their first page.
				Assert.Contains("第 30 行", mail.CustomFields["PlainText"]);
				Assert.Contains("第 30 行", post.CustomFields["PlainText"]);
				// Chat also holds just one post inside the window.
				Assert.Equal("Tea time", Stored(client, "Chat", alice).Single().Title);
			}
			finally
			{
				client.Dispose();
				server.Stop();
			}
		}

		/// <summary>
		/// SMTH host over SSH1. alice synchronizes first so that the mail "Lunch?" is stored and
		/// can be answered.
		/// </summary>
		[Fact]
		public void MailSentAndMailRepliedOverSsh1ReachTheReceiversMailbox()
		{
			BbsServer server = new BbsServer("SMTH");
			server.Start(0);
			LocalClient client = TestClient.Create();
			try
			{
				// Taken before anything is sent and later used as bob's start time, so his window
				// is expected to hold only the two mails sent in this test.
				DateTime start = DateTime.Now.AddMinutes(-1);
				Guid alice = AddChannel(client, server, "SMTH", "SSH1", "alice", "alice123", new DateTime(2024, 3, 2), "");
				client.SynchronizeChannel(alice);
				IMessage lunch = Stored(client, "BBS Mail", alice).Single(m => m.Title == "Lunch?");
				Compose(client, alice, new Message { Category = "BBS Mail", Receiver = "bob", Title = "Dinner", Content = "Tonight at 7?" });
				// The answer takes its category and receiver from the stored mail and points to it
				// through ReplyGuid.
				Compose(client, alice, new Message { ReplyGuid = lunch.Guid, Category = lunch.Category, Receiver = lunch.Author, Title = "Re: Lunch?", Content = "Yes, at noon." });
				// Sends both queued messages; once sent they leave Outbox and appear in Sent
				// Items, as the next two asserts check.
				client.SynchronizeFolder(client.Outbox.Guid);

				Assert.Empty(client.GetMessageHeaders(client.Outbox.Guid));
				Assert.Equal(2, client.GetMessageHeaders(client.SentItems.Guid).Length);
				Guid bob = AddChannel(client, server, "SMTH", "SSH1", "bob", "bob123", start, "");
				client.SynchronizeChannel(bob);
				IMessage[] mails = Stored(client, "BBS Mail", bob);
				// Ordinal title order puts "Dinner" first, so mails[0] and mails[1] line up with
				// the two bodies checked below.
				Assert.Equal(new[] { "Dinner", "Re: Lunch?" }, mails.Select(m => m.Title));
				Assert.All(mails, m => Assert.Equal("alice", m.Author));
				Assert.Contains("Tonight at 7?", mails[0].CustomFields["PlainText"]);
				Assert.Contains("Yes, at noon.", mails[1].CustomFields["PlainText"]);
			}
			finally
			{
				client.Dispose();
				server.Stop();
			}
		}

		[Fact]
		public void ThreadCreatedAndPostRepliedShowOnTheBoards()
		{
			BbsServer server = new BbsServer("Net9");
			server.Start(0);
			LocalClient client = TestClient.Create();
			try
			{
				DateTime start = DateTime.Now.AddMinutes(-1);
				Guid alice = AddChannel(client, server, "Net9", "SSH1", "alice", "alice123", new DateTime(2024, 3, 3), "<Board>Chat</Board>");
				client.SynchronizeChannel(alice);
				IMessage tea = Stored(client, "Chat", alice).Single();
				// A new thread on Test with no receiver; its two-line content lets the later
				// assert on "Second line" show that text after the first newline was posted too.
				Compose(client, alice, new Message { Category = "Test", Title = "New thread", Content = "First line\nSecond line" });
				Compose(client, alice, new Message { ReplyGuid = tea.Guid, Category = tea.Category, Receiver = tea.Author, Title = "Re: Tea time", Content = "Count me in." });
				client.SynchronizeFolder(client.Outbox.Guid);

				Assert.Equal(2, client.GetMessageHeaders(client.SentItems.Guid).Length);
				// bob reads both boards from start, so only the thread and the reply sent in this
				// test fall in his window.
				Guid bob = AddChannel(client, server, "Net9", "SSH1", "bob", "bob123", start, "<Board>Test</Board><Board>Chat</Board>");
				client.SynchronizeChannel(bob);
				IMessage thread = Stored(client, "Test", bob).Single();
				IMessage reply = Stored(client, "Chat", bob).Single();
				Assert.Equal(new[] { "New thread", "alice", "Re: Tea time", "alice" }, new[] { thread.Title, thread.Author, reply.Title, reply.Author });
				Assert.Contains("Second line", thread.CustomFields["PlainText"]);
				Assert.Contains("Count me in.", reply.CustomFields["PlainText"]);
			}
			finally
			{
				client.Dispose();
				server.Stop();
			}
		}

		[Fact]
		public void WrongPasswordEndsInAnErrorNoMessagesAndAClosedLink()
		{
			BbsServer server = new BbsServer("SMTH");
			server.Start(0);
			LocalClient client = TestClient.Create();
			try
			{
				string errors = "";
				// Each message is appended with a semicolon, so the exact match below shows that
				// only one error is raised across both tries.
				client.ErrorOccur += (sender, e) => errors += e.ErrorMessage + ";";
				Guid alice = AddChannel(client, server, "SMTH", "Telnet", "alice", "wrong", new DateTime(2024, 1, 1), "<Board>Test</Board>");
				// The login is tried again once, 20 seconds later.
				client.SynchronizeChannel(alice);

				Assert.Equal("Incorrect password;", errors);
				// No category folder under Inbox means nothing was stored.
				Assert.Empty(client.GetSubFolders(client.Inbox.Guid));
				// Both tries closed their link to the board.
				Assert.Equal(0, IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
					.Count(c => c.RemoteEndPoint.Port == server.Port && c.State == TcpState.Established));
			}
			finally
			{
				client.Dispose();
				server.Stop();
			}
		}
	}
}
