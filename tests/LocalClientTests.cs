/*
 * Each test starts from a new client in a field, changes it, and often replaces the field with the
 * result of TestClient.Reopen before asserting, so Dispose releases whichever client is current.
 * Channel synchronization is driven in two ways: directly through SynchronizeChannel with a
 * provider in this class that cancels once, and through TaskRunner, whose worker thread reports
 * each finished item by TaskComplete. The runner tests coordinate through ManualResetEvents with
 * bounded waits, so a worker that never reports fails the test instead of blocking it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TalnoMex.iHunter.UI;
using Xunit;

namespace TalnoMex.iHunter.Tests
{
	/// <summary>
	/// LocalClient's jobs on a real database file, checked again after the client is closed and
	/// the database reopened.
	/// </summary>
	public class LocalClientTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so this initializer gives every test its own
		/// database.
		/// </summary>
		LocalClient client = TestClient.Create();

		public void Dispose()
		{
			client.Dispose();
		}

		/// <summary>
		/// NewFolder returns Guid.Empty when a folder of that name already exists under the parent,
		/// as one test asserts.
		/// </summary>
		Guid NewFolder(string name, Guid parent)
		{
			return client.NewFolder(new LocalFolder { Name = name }, parent);
		}

		/// <summary>
		/// Content, the Link field and the attachment are all derived from the title, so a test can
		/// check after a reopen that each one survived.
		/// </summary>
		static Message NewMessage(string title, string author)
		{
			Message message = new Message { Title = title, Author = author, Content = "<p>" + title + "</p>" };
			message.CustomFields["Link"] = "http://example/" + title;
			message.Attachments.Add(new Attachment(title + ".txt", "txt", 5, "http://example/" + title + ".txt", "file"));
			return message;
		}

		[Fact]
		public void NewDatabaseHasTheSpecialFoldersAndReopens()
		{
			string[] names = { "[Inbox]", "[Outbox]", "[Drafts]", "[Sent]", "[Deleted]" };
			Guid inbox = client.Inbox.Guid;
			// Assert.Equal on sequences checks order as well, so the special folders must come
			// back under the root in exactly this order.
			Assert.Equal(names, client.GetSubFolders(client.RootFolder.Guid).Select(f => f.Name));

			client = TestClient.Reopen(client);
			Assert.Equal(names, client.GetSubFolders(client.RootFolder.Guid).Select(f => f.Name));
			Assert.Equal(inbox, client.Inbox.Guid);
			Assert.True(client.Inbox.IsSpecialFolder && client.RootFolder.IsRoot);
		}

		[Fact]
		public void FoldersAreCreatedRenamedMovedCopiedAndDeleted()
		{
			Guid a = NewFolder("A", client.Inbox.Guid);
			Guid b = NewFolder("B", client.Inbox.Guid);
			// A second folder with the same name under the same parent is refused with Guid.Empty.
			Assert.Equal(Guid.Empty, NewFolder("A", client.Inbox.Guid));

			// Renaming B to A returns false because A is already taken under Inbox; the rename to
			// C then succeeds.
			Assert.False(client.StoreFolder(new LocalFolder { Guid = b, Name = "A", Parent = client.Inbox }));
			Assert.True(client.StoreFolder(new LocalFolder { Guid = b, Name = "C", Parent = client.Inbox }));
			// After these steps C sits inside A and holds message m; A is then copied under Drafts
			// and deleted, so only the copy, with its own Guid, should remain.
			client.MoveFolder(b, a);
			client.NewMessage(NewMessage("m", "x"), b);
			Guid copy = client.CopyFolder(a, client.Drafts.Guid);
			client.DeleteFolder(a);

			client = TestClient.Reopen(client);
			Assert.Null(client.FindFolderByGuid(a));
			Assert.Null(client.FindFolderByGuid(b));
			IFolder copiedC = client.FindFolderByName("C", copy);
			// The copy keeps the name A and its nested C with the message, while both a and b are
			// gone along with the deleted tree.
			Assert.Equal("A", client.FindFolderByGuid(copy).Name);
			Assert.Equal(new[] { "m" }, client.GetMessageHeaders(copiedC.Guid).Select(m => m.Title));
			Assert.Equal(new[] { "[Drafts]", "A", "C" }, new[] { client.FindFolderByGuid(copy).Parent.Name, copiedC.Parent.Name, copiedC.Name });
		}

		[Fact]
		public void MessagesKeepFieldsAndAttachmentsThroughStoreMoveCopyAndDelete()
		{
			Guid folder = NewFolder("News", client.Inbox.Guid);
			Guid first = client.NewMessage(NewMessage("first", "ann"), folder);
			Guid second = client.NewMessage(NewMessage("second", "bob"), client.Inbox.Guid);
			// With true the count includes subfolders, giving 2 (first in News and second in
			// Inbox); with false it counts Inbox alone, giving 1.
			Assert.Equal(2, client.GetUnreadMessageCount(client.Inbox.Guid, true));
			Assert.Equal(1, client.GetUnreadMessageCount(client.Inbox.Guid, false));

			// Building from the stored message keeps its Guid and its other fields, so
			// StoreMessage overwrites the first message in place.
			Message changed = new Message(first, client.FindMessageByGuid(first)) { Title = "first!", Content = "new body" };
			changed.CustomFields["Link"] = "http://example/changed";
			client.StoreMessage(changed);
			client.MoveMessage(first, client.Drafts.Guid);
			// The copy is made from Drafts after the move and outlives the deletion of the
			// original, so it must carry the stored title, body, link and attachment.
			Guid copy = client.CopyMessage(first, client.SentItems.Guid);
			client.DeleteMessage(first);
			// Marking Inbox read must reach second, leaving 0 unread when subfolders are counted.
			client.MarkAllMessages(client.Inbox.Guid, true);

			client = TestClient.Reopen(client);
			Assert.Null(client.FindMessageByGuid(first));
			Assert.Empty(client.GetMessageHeaders(client.Drafts.Guid));
			IMessage copied = client.FindMessageByGuid(copy);
			Assert.Equal(new[] { "first!", "new body", "http://example/changed", "[Sent]" },
				new[] { copied.Title, copied.Content, copied.CustomFields["Link"], copied.Folder.Name });
			Assert.Equal(new[] { "first.txt" }, copied.Attachments.Select(a => a.FileName));
			Assert.Equal(0, client.GetUnreadMessageCount(client.Inbox.Guid, true));
			Assert.True(client.FindMessageByGuid(second).Read);
		}

		[Fact]
		public void SearchMatchesTitleAuthorAndUnread()
		{
			client.NewMessage(NewMessage("Weekly news", "ann"), client.Inbox.Guid);
			Guid read = client.NewMessage(NewMessage("Daily news", "bob"), client.Inbox.Guid);
			client.NewMessage(NewMessage("Report", "bob"), client.Inbox.Guid);
			// All three messages start unread, and only Daily news is then marked read through its
			// header object.
			client.MarkAllMessages(client.Inbox.Guid, false);
			// The unread-only search below returns Report alone only if this change to the header
			// reaches the client's store.
			client.FindMessageHeaderByGuid(read).Read = true;

			// The first argument matches titles, the second matches authors, and true limits
			// results to unread messages; results are sorted here because Search order is not
			// asserted.
			Assert.Equal(new[] { "Daily news", "Weekly news" }, client.Search("news", null, false).Select(m => m.Title).OrderBy(t => t));
			Assert.Equal(new[] { "Daily news", "Report" }, client.Search(null, "bob", false).Select(m => m.Title).OrderBy(t => t));
			Assert.Equal(new[] { "Report" }, client.Search(null, "bob", true).Select(m => m.Title));
		}

		[Fact]
		public void ChannelsAreAddedChangedAndRemoved()
		{
			Guid folder = NewFolder("Feeds", client.Inbox.Guid);
			client.AddChannle(new ChannelInfo { Name = "one", ProviderGuid = Guid.NewGuid(), FolderGuid = folder, Settings = "<s/>", RefreshExists = true });
			// This channel names a folder Guid that doesn't exist, and after the reopen it is
			// expected to point to Inbox.
			client.AddChannle(new ChannelInfo { Name = "lost", ProviderGuid = Guid.NewGuid(), FolderGuid = Guid.NewGuid() });
			ChannelInfo one = client.GetChannelInfos().Single(c => c.Name == "one");
			one.Name = "renamed";
			// RefreshExists is nullable, and null must survive storing and reopening rather than
			// turning into false.
			one.RefreshExists = null;
			client.SetChannelInfo(one);

			client = TestClient.Reopen(client);
			ChannelInfo stored = client.GetChannelInfo(one.Guid);
			Assert.Equal(new object[] { "renamed", folder, "<s/>", null }, new object[] { stored.Name, stored.FolderGuid, stored.Settings, stored.RefreshExists });
			Assert.Equal(client.Inbox.Guid, client.GetChannelInfos().Single(c => c.Name == "lost").FolderGuid);
			// The removal is checked after another reopen, so only lost must come back from the
			// database.
			client.RemoveChannel(one.Guid);
			client = TestClient.Reopen(client);
			Assert.Equal(new[] { "lost" }, client.GetChannelInfos().Select(c => c.Name));
		}

		[Fact]
		public void GlobalSettingsAreKeptAcrossAReopen()
		{
			client.GlobalSettings = TestClient.Settings(3, true, false);
			client = TestClient.Reopen(client);
			Assert.Equal(TestClient.Settings(3, true, false), client.GlobalSettings);
		}

		[Fact]
		public void FolderIsNotCopiedIntoItselfOrItsSubfolder()
		{
			Guid a = NewFolder("A", client.Inbox.Guid);
			Guid b = NewFolder("B", a);

			Assert.Equal(Guid.Empty, client.CopyFolder(a, a));
			Assert.Equal(Guid.Empty, client.CopyFolder(a, b));
			Assert.Equal(new[] { "B" }, client.GetSubFolders(a).Select(f => f.Name));
			Assert.Empty(client.GetSubFolders(b));
		}

		/// <summary>
		/// A channel of three messages whose user cancels, once, while the second is downloaded.
		/// </summary>
		class CancelledChannel : IChannelProvider, IChannel
		{
			public static readonly Guid Id = new Guid("0C7A1D2E-3F40-4B5C-8D6E-7F8091A2B3C4");
			/// <summary>
			/// Set by the test so the provider can cancel the synchronization that is reading from
			/// it.
			/// </summary>
			public LocalClient Client;
			/// <summary>
			/// Cleared the first time it is used, so the second SynchronizeChannel goes through all
			/// three messages.
			/// </summary>
			public bool Cancel = true;

			public IEnumerable<IMessage> DownloadMessages(DateTime startTime, DateTime endTime, string attachmentDirectoryPath)
			{
				for (int i = 1; i <= 3; i++)
				{
					// Cancelling before m2 is yielded leaves m1 as the only message stored by the
					// first run.
					if (i == 2 && Cancel)
					{
						Cancel = false;
						Client.CancelBlockingCall();
					}
					// The second run yields m1 again with the same HashCode, yet the test expects
					// m1 to be stored only once.
					yield return new Message { Title = "m" + i, HashCode = i, PublishTime = DateTime.Now };
				}
			}

			public Guid Guid { get { return Id; } }
			public string Name { get { return "Cancelled"; } }
			public string Description { get { return ""; } }
			public Guid NewMesssageEditorGuid { get { return Guid.Empty; } }
			public void Initialize(IPluginClient client) { }
			public System.Windows.Forms.UserControl GetPluginConfigureEditor() { return null; }
			public System.Windows.Forms.UserControl GetChannelConfigureEditor() { return null; }
			public System.Windows.Forms.UserControl[] GetNewChannelWizardPages() { return null; }
			/// <summary>
			/// Returns itself, so the provider and the channel share the Cancel flag and Client.
			/// </summary>
			public IChannel CreateChannelInstance(ChannelInfo info) { return this; }
			public IEnumerable<IMessage> UpdateMessage(IMessage message) { return new IMessage[0]; }
			public bool DownloadAttachment(IAttachment attachment) { return false; }
			public bool SendMessage(IMessage message) { return false; }
			public bool ReplyMessage(IMessage original, IMessage reply) { return false; }
			/// <summary>
			/// This hook does nothing; cancelling goes through the client's CancelBlockingCall
			/// inside DownloadMessages.
			/// </summary>
			public void CancelBlockingCall() { }
			public event PluginErrorEventHandler ErrorOccur;
			public void Dispose() { }
		}

		[Fact]
		public void CancelStopsTheDownloadKeepsTheUpdateTimeAndTheNextRunGoesOn()
		{
			// Registered straight in the dictionary, so AddChannle can resolve the provider by Id
			// without a plugin install.
			client.ChannelProvidersDictionary[CancelledChannel.Id] = new CancelledChannel { Client = client };
			client.AddChannle(new ChannelInfo { Name = "c", ProviderGuid = CancelledChannel.Id, FolderGuid = client.Inbox.Guid });
			Guid channel = client.GetChannelInfos().Single().Guid;
			// A cancelled run must leave this value unchanged, while a complete run moves it
			// later.
			DateTime never = client.GetChannelInfo(channel).UpdateTime;

			client.SynchronizeChannel(channel);
			Assert.Equal(new[] { "m1" }, client.GetMessageHeaders(client.Inbox.Guid).Select(m => m.Title));
			Assert.Equal(never, client.GetChannelInfo(channel).UpdateTime);

			client.SynchronizeChannel(channel);
			Assert.Equal(new[] { "m1", "m2", "m3" }, client.GetMessageHeaders(client.Inbox.Guid).Select(m => m.Title).OrderBy(t => t));
			Assert.True(client.GetChannelInfo(channel).UpdateTime > never);
		}

		[Fact]
		public void TaskRunnerDispatchesAQueuedItemAndRaisesTaskComplete()
		{
			Guid folder = NewFolder("Sync", client.Inbox.Guid);
			TaskRunner runner = new TaskRunner(client);
			List<TaskItem> completed = new List<TaskItem>();
			ManualResetEvent done = new ManualResetEvent(false);
			// The handler runs on the worker thread, and the event lets the test thread wait for
			// it.
			runner.TaskComplete += (sender, e) => { completed.Add(e.Item); done.Set(); };
			TaskItem item = new TaskItem(TaskType.SynchronizeFolder) { FolderGuid = folder };

			runner.EnqueueItem(item);
			// The bounded wait makes a worker that never reports fail the test instead of hanging
			// it.
			Assert.True(done.WaitOne(10000));
			Assert.Same(item, completed.Single());
			Assert.Equal(0, runner.TaskCount);

			// An idle worker ends on CancelAll at once, and the next item gets a new one.
			Stopwatch watch = Stopwatch.StartNew();
			runner.CancelAll();
			Assert.True(watch.ElapsedMilliseconds < 2000);
			done.Reset();
			runner.EnqueueItem(item);
			Assert.True(done.WaitOne(10000));
			// CancelAll reports one completion with a null item, which falls between the two real
			// runs.
			Assert.Equal(new[] { item, null, item }, completed);
		}

		[Fact]
		public void TaskRunnerGoesOnAfterTasksThatFail()
		{
			Guid folder = NewFolder("Sync", client.Inbox.Guid);
			TaskRunner runner = new TaskRunner(client);
			TaskItem first = new TaskItem(TaskType.SynchronizeFolder) { FolderGuid = client.Outbox.Guid };
			TaskItem gone = new TaskItem(TaskType.SynchronizeFolder) { FolderGuid = folder };
			TaskItem noFile = new TaskItem(TaskType.DownloadAttachment);
			List<TaskItem> completed = new List<TaskItem>();
			ManualResetEvent started = new ManualResetEvent(false), release = new ManualResetEvent(false), done = new ManualResetEvent(false);
			// The worker waits in the first item's report, so the others are still queued below.
			runner.TaskComplete += (sender, e) => { completed.Add(e.Item); if (e.Item == first) { started.Set(); release.WaitOne(10000); } if (e.Item == noFile) done.Set(); };
			runner.EnqueueItem(first);
			Assert.True(started.WaitOne(10000));

			// The folder goes before its synchronization runs, and a download item has no
			// attachment to describe.
			runner.EnqueueItem(gone);
			client.DeleteFolder(folder);
			runner.EnqueueItem(noFile);
			// While the deleted folder's item and the download item without an attachment are
			// queued, GetTaskInfos throws ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => runner.GetTaskInfos());
			release.Set();
			Assert.True(done.WaitOne(10000));
			// Both failing items still reach TaskComplete in queue order, and the queue drains to
			// zero.
			Assert.Equal(new[] { first, gone, noFile }, completed);
			Assert.Equal(0, runner.TaskCount);
		}

		[Fact]
		public void CancelAllStopsAHangingSynchronizationAndTheRunnerGoesOn()
		{
			// Port 0 lets the system pick a free port, and the listener never accepts or answers,
			// so the channel's request waits until it is cancelled.
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			Guid channel = RssReaderTests.AddChannel(client, "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/feed.xml");
			TaskRunner runner = new TaskRunner(client);
			TaskItem next = new TaskItem(TaskType.SynchronizeFolder) { FolderGuid = client.Outbox.Guid };
			List<TaskItem> completed = new List<TaskItem>();
			ManualResetEvent done = new ManualResetEvent(false);
			// The worker and CancelAll report at the same moment, from two threads.
			runner.TaskComplete += (sender, e) => { lock (completed) completed.Add(e.Item); if (e.Item == next) done.Set(); };
			object unhandled = null;
			// Any exception that escapes a thread during the cancel is captured here and must be
			// null at the end.
			UnhandledExceptionEventHandler watch = (sender, e) => unhandled = e.ExceptionObject;
			AppDomain.CurrentDomain.UnhandledException += watch;
			int errors = 0;
			client.ErrorOccur += (sender, e) => errors++;
			runner.EnqueueItem(new TaskItem(TaskType.SynchronizeChannel) { ChannelGuid = channel });
			// The pause gives the worker time to start the hanging request before CancelAll.
			Thread.Sleep(1000);

			runner.CancelAll();
			// The second pause lets the cancelled worker unwind before the next item is queued.
			Thread.Sleep(1000);
			runner.EnqueueItem(next);
			Assert.True(done.WaitOne(10000));
			AppDomain.CurrentDomain.UnhandledException -= watch;
			silent.Stop();
			Assert.Null(unhandled);
			Assert.Contains(null, completed);
			// A cancelled synchronization must not be reported through ErrorOccur.
			Assert.Equal(0, errors);
		}
	}
}
