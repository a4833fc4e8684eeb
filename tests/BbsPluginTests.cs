/*
 * Tests the BBS plugin's types directly: the terminal emulator, the Mail conversion, a channel
 * made from the wizard page, and a channel's handling of cancel, dispose, abandoned enumerations
 * and retried sends. Plugin types are not referenced at compile time: New loads the plugin
 * assembly from the Plugins folder and creates them by name, so their members are reached through
 * dynamic or reflection and fail only at run time. Calls that block on the network run on
 * background threads, and the test thread joins them with timeouts so that a hang shows as a
 * failed assert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TalnoMex.iHunter.Tests
{
	public class BbsPluginTests
	{
		static readonly Guid BbsProvider = new Guid("402623EE-37C1-48f8-8B65-F6AEFB17B9BE");
		/// <summary>
		/// The board's bytes are encoded and decoded as GB2312 throughout these tests.
		/// </summary>
		static readonly Encoding Gb2312 = Encoding.GetEncoding("gb2312");

		/// <summary>
		/// A plugin type, from the assembly in the Plugins folder that PluginManager loads.
		/// </summary>
		static dynamic New(string type, params object[] args)
		{
			Assembly bbs = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "TalnoMex.iHunter.Plugins.BBS.dll"));
			// Types are looked up by full name under the plugin's namespace; an unknown name gives
			// a null type, and CreateInstance then throws.
			return Activator.CreateInstance(bbs.GetType("TalnoMex.iHunter.Plugins.BBS." + type), args);
		}

		static Thread Background(ThreadStart work)
		{
			// Background threads do not keep the process alive if a blocked call never returns.
			Thread thread = new Thread(work) { IsBackground = true };
			thread.Start();
			return thread;
		}

		[Fact]
		public void TerminalDrawsAScreenCutAnywhereIntoTextAndHtml()
		{
			dynamic term = New("Terminal");
			// The packets end inside a Chinese character and inside an escape sequence.
			byte[] first = Gb2312.GetBytes("\x1b[H\x1b[J\x1b[1;31m发");
			// The first write stops one byte short, so the two GB2312 bytes of its last character
			// are split across writes.
			term.Write(first.Take(first.Length - 1).ToArray());
			// Completes the character, resets attributes and ends in a cursor-position sequence
			// cut off after its row digit; the third write adds the column, 5, then text and an
			// erase to the end of the line.
			term.Write(new[] { first[first.Length - 1] }.Concat(Gb2312.GetBytes("信人\x1b[m: SYSOP\r\n\x1b[3")).ToArray());
			term.Write(Gb2312.GetBytes(";5H<a & b>\x1b[K"));

			Assert.Equal("发信人: SYSOP", ((string)term.GetLine(0)).TrimEnd());
			Assert.Equal("    <a & b>", ((string)term.GetLine(2)).TrimEnd());
			// X holds the row and Y the column: the text starts at column 4 and is 7 characters
			// long, so the cursor stops at 4 + 7 = 11, and the erase does not move it.
			Assert.Equal(new[] { 2, 11 }, new int[] { term.CurrentCursor.X, term.CurrentCursor.Y });
			Assert.Equal(new[] { true, true, true, false }, ((bool[])term.Updated).Take(4));
			string html = term.ToHtml(0, 2);
			Assert.Contains("<font color=\"ff0000\">发信人</font><font color=\"ffffff\">:&nbsp;SYSOP&nbsp;", html);
			Assert.Contains("&nbsp;&lt;a&nbsp;&amp;&nbsp;b&gt;&nbsp;", html);
		}

		[Fact]
		public void MailStoredAsAMessageComesBackWithItsFields()
		{
			LocalClient client = TestClient.Create();
			try
			{
				Message source = new Message { Author = "alice", Receiver = "bob", Title = "Re: 你好", PublishTime = new DateTime(2020, 3, 5, 14, 2, 9), Content = "<b>hi</b>" };
				source.CustomFields["PlainText"] = "hi\n";
				source.CustomFields["MailType"] = "ForwardedPost";
				// The Mail built from a Message is turned back into an IMessage, then stored and
				// reloaded through the client, so the fields and CustomFields are checked after a
				// trip through the database.
				IMessage message = New("Mail", source).ToMessage();
				Guid guid = client.NewMessage(message, client.Inbox.Guid);
				dynamic mail = New("Mail", client.FindMessageByGuid(guid));

				Assert.Equal(new object[] { "alice", "bob", "Re: 你好", source.PublishTime, "<b>hi</b>", "hi\n", "ForwardedPost" },
					new object[] { mail.Sender, mail.Receiver, mail.Title, mail.SendTime, mail.HtmlText, mail.PlainText, mail.Type.ToString() });
				Assert.Equal("BBS Mail", message.Category);
				// ToMessage must point the viewer and the editor at providers the client has
				// registered.
				Assert.True(client.ViewerProvidersDictionary.ContainsKey(message.ViewerGuid));
				Assert.True(client.EditorProvidersDictionary.ContainsKey(message.EditorGuid));
			}
			finally
			{
				client.Dispose();
			}
		}

		[Theory]
		[InlineData("Telnet")]
		[InlineData("SSH1")]
		public void ChannelFromTheConfigureControlLogsInToItsHost(string connection)
		{
			// Port 0 lets the system pick a free port, read back from LocalEndpoint.
			TcpListener board = new TcpListener(IPAddress.Loopback, 0);
			board.Start();
			LocalClient client = TestClient.Create();
			IChannel channel = null;
			try
			{
				IChannelProvider provider = client.ChannelProvidersDictionary[BbsProvider];
				UserControl page = provider.GetNewChannelWizardPages()[0];
				// The first wizard page's Settings property is set and read back by reflection,
				// and what it returns is what the provider gets, so the trip through the page is
				// tested too.
				PropertyInfo settings = page.GetType().GetProperty("Settings");
				settings.SetValue(page, "<BbsChannel><HostType>SMTH</HostType><HostAddress>127.0.0.1</HostAddress><Port>" + ((IPEndPoint)board.LocalEndpoint).Port
					+ "</Port><ConnectionType>" + connection + "</ConnectionType><Username>alice</Username><Password>secret</Password><Boards><Board>Test</Board></Boards></BbsChannel>");
				channel = provider.CreateChannelInstance(new ChannelInfo { Settings = (string)settings.GetValue(page) });
				IEnumerator<IMessage> download = channel.DownloadMessages(DateTime.Now.AddDays(-1), DateTime.Now, Path.GetTempPath()).GetEnumerator();
				// MoveNext blocks while the login runs, so it is called on a background thread;
				// its exception is swallowed because the test ends the session early.
				Thread reader = Background(() => { try { download.MoveNext(); } catch { } });

				// Poll counts in microseconds, so this waits up to 15 seconds for the connect,
				// which is longer than the plugin's 3 second wait before it logs in.
				Assert.True(board.Server.Poll(15000000, SelectMode.SelectRead));
				using (Socket session = board.AcceptSocket())
				{
					byte[] buffer = new byte[64];
					session.ReceiveTimeout = 10000;
					session.Send(Gb2312.GetBytes("请输入代号: "));
					// For both Telnet and SSH1 the same bytes are expected: the user name and then
					// the password, each in one receive that ends in a carriage return.
					Assert.Equal("alice\r", Gb2312.GetString(buffer, 0, session.Receive(buffer)));
					session.Send(Gb2312.GetBytes("\r\n请输入密码: "));
					Assert.Equal("secret\r", Gb2312.GetString(buffer, 0, session.Receive(buffer)));
					// A mail queued behind the download waits too.
					object sent = null;
					IChannel sender = channel;
					// sent stays null until the call returns, and an exception is stored in it, so
					// the check for false below also fails on a throw.
					Thread send = Background(() => { try { sent = sender.SendMessage(new Message { Category = "BBS Mail", Receiver = "bob", Title = "Hi", Content = "Hi" }); } catch (Exception e) { sent = e; } });
					// Gives the send time to reach the channel and wait behind the download before
					// Dispose.
					Thread.Sleep(1000);
					// The channel hangs up before the board does, as a channel is closed in use:
					// both requests end, the mail as not sent.
					channel.Dispose();
					channel = null;
					// Both joins must return within 10 seconds, showing that Dispose released the
					// blocked download and the queued send.
					Assert.True(reader.Join(10000));
					Assert.True(send.Join(10000));
					Assert.Equal(false, sent);
				}
			}
			finally
			{
				// channel is set to null after the test disposes it, so it is disposed here only
				// when an earlier assert failed.
				if (channel != null)
					channel.Dispose();
				board.Stop();
				client.Dispose();
			}
		}

		[Fact]
		public void HostThatRefusesTheConnectionEndsTheSynchronizationWithAnError()
		{
			LocalClient client = TestClient.Create();
			try
			{
				int errors = 0;
				client.ErrorOccur += (sender, e) => errors++;
				// Nothing is expected to listen on port 1 on loopback, so each connect is refused.
				client.AddChannle(new ChannelInfo { Name = "Board", ProviderGuid = BbsProvider, FolderGuid = client.Inbox.Guid,
					Settings = "<BbsChannel><HostType>SMTH</HostType><HostAddress>127.0.0.1</HostAddress><Port>1</Port><ConnectionType>Telnet</ConnectionType><Username>alice</Username><Password>secret</Password><Boards /></BbsChannel>" });
				Thread sync = new Thread(() => client.SynchronizeChannel(client.GetChannelInfos().Single().Guid)) { IsBackground = true };
				sync.Start();
				// One retry after 20 seconds, each try 3 seconds after the request.
				Assert.True(sync.Join(60000));
				Assert.True(errors > 0);
				Assert.Empty(client.GetSubFolders(client.Inbox.Guid));
			}
			finally
			{
				client.Dispose();
			}
		}

		/// <summary>
		/// A channel of alice on the stand-in at the port, made by the plugin as its provider does.
		/// </summary>
		static IChannel Channel(int port, string boards)
		{
			// The settings XML and null are passed as the two arguments of the BbsChannel
			// constructor.
			return New("BbsChannel", "<BbsChannel><HostType>Net9</HostType><HostAddress>127.0.0.1</HostAddress><Port>" + port
				+ "</Port><ConnectionType>Telnet</ConnectionType><Username>alice</Username><Password>alice123</Password><Boards>" + boards + "</Boards></BbsChannel>", null);
		}

		/// <summary>
		/// Reads the channel's mails (alice has three since March 1, 2024) and posts on a thread of its
		/// own, adding each title and then taking the step; an error it ends in is added by its type.
		/// </summary>
		static Thread Download(IChannel channel, List<string> titles, Action step)
		{
			// Titles and a trailing exception type name share one list, so a test can see both how
			// far the download got and how it ended.
			return Background(() =>
			{
				try
				{
					foreach (IMessage message in channel.DownloadMessages(new DateTime(2024, 3, 1), DateTime.Now, Path.GetTempPath()))
					{
						titles.Add(message.Title);
						step();
					}
				}
				catch (Exception e)
				{
					titles.Add(e.GetType().Name);
				}
			});
		}

		[Fact]
		public void CancelEndsAWaitingSendAsNotSentAndADownloadBeingRead()
		{
			BbsStandIn.BbsServer server = new BbsStandIn.BbsServer("Net9");
			server.Start(0);
			// Two channels on one server: the sender has no boards and the reader has board Test.
			IChannel sender = Channel(server.Port, "");
			IChannel reader = Channel(server.Port, "<Board>Test</Board>");
			try
			{
				object sent = null;
				Thread send = Background(() => { try { sent = sender.SendMessage(new Message { Category = "BBS Mail", Receiver = "bob", Title = "Hi", Content = "Hi" }); } catch (Exception e) { sent = e; } });
				// The reader cancels once its first mail is in, then reads on.
				List<string> titles = new List<string>();
				// The cancel is called from inside the loop while the download is running; the
				// asserts expect the first mail to be kept and the post on Test never to be
				// reached.
				Thread read = Download(reader, titles, () => reader.CancelBlockingCall());
				// The send is still in its 3 second login.
				Thread.Sleep(1000);
				// Cancels the sender during its login wait, before any mail goes out.
				sender.CancelBlockingCall();

				Assert.True(send.Join(10000));
				// false, not an exception: a canceled send reports the mail as not sent.
				Assert.Equal(false, sent);
				Assert.True(read.Join(30000));
				Assert.Equal("会议记录", titles[0]);
				Assert.DoesNotContain("A long post", titles);
			}
			finally
			{
				sender.Dispose();
				reader.Dispose();
				server.Stop();
			}
		}

		[Fact]
		public void DownloadLeftAfterItsFirstMessageLeavesTheChannelFreeForTheNextOne()
		{
			BbsStandIn.BbsServer server = new BbsStandIn.BbsServer("Net9");
			server.Start(0);
			IChannel channel = Channel(server.Port, "");
			try
			{
				List<string> first = new List<string>();
				Thread left = Background(() =>
				{
					foreach (IMessage message in channel.DownloadMessages(new DateTime(2024, 3, 1), DateTime.Now, Path.GetTempPath()))
					{
						first.Add(message.Title);
						// Leaving foreach with break disposes the enumerator, which is how an
						// abandoned download must give the channel back.
						break;
					}
				});
				Assert.True(left.Join(30000));
				List<string> next = new List<string>();
				Assert.True(Download(channel, next, () => { }).Join(30000));

				Assert.Equal(new[] { "会议记录" }, first);
				// The second download gets all three mails since March 1, in this order, so
				// nothing is held back by the abandoned first one.
				Assert.Equal(new[] { "会议记录", "Lunch?", "欢迎注册" }, next);
			}
			finally
			{
				channel.Dispose();
				server.Stop();
			}
		}

		[Fact]
		public void DownloadQueuedBehindASendThatIsTriedAgainRunsAfterIt()
		{
			// The first connect is refused; the board opens on the port while the send waits for its
			// second try, 20 seconds after the first.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			// The listener is started and stopped only to learn a port that is free now, so the
			// first connect to it is refused.
			free.Stop();
			BbsStandIn.BbsServer server = new BbsStandIn.BbsServer("Net9");
			IChannel channel = Channel(port, "");
			try
			{
				object sent = null;
				Thread send = Background(() => { try { sent = channel.SendMessage(new Message { Category = "BBS Mail", Receiver = "bob", Title = "Hi", Content = "Hi" }); } catch (Exception e) { sent = e; } });
				// Six seconds is past the first try, 3 seconds after the request, and well before
				// the second try at about 23 seconds.
				Thread.Sleep(6000);
				server.Start(port);
				List<string> titles = new List<string>();
				// Queued while the send waits for its retry, so it must run only after the send
				// has finished.
				Thread read = Download(channel, titles, () => { });

				// Forty seconds leaves room for the 20 second retry and both logins.
				Assert.True(send.Join(40000));
				Assert.Equal(true, sent);
				Assert.True(read.Join(30000));
				Assert.Equal(new[] { "会议记录", "Lunch?", "欢迎注册" }, titles);
			}
			finally
			{
				channel.Dispose();
				server.Stop();
			}
		}

		[Fact]
		public void ExecutorDisconnectedBeforeATaskLogsInAndRunsIt()
		{
			BbsStandIn.BbsServer server = new BbsStandIn.BbsServer("Net9");
			server.Start(0);
			dynamic host = New("BbsHost");
			// HostType is an enum defined in the plugin, so the value is parsed from its type at
			// run time.
			host.HostType = (dynamic)Enum.Parse(host.HostType.GetType(), "Net9");
			host.HostAddress = "127.0.0.1";
			host.Port = server.Port;
			host.Username = "alice";
			host.Password = "alice123";
			dynamic executor = New("TaskExecutor", host);
			try
			{
				bool success = false;
				ManualResetEvent completed = new ManualResetEvent(false);
				Action<object, EventArgs> onCompleted = (sender, e) => { success = ((dynamic)e).Success; completed.Set(); };
				EventInfo taskCompleted = ((object)executor).GetType().GetEvent("TaskCompletedHandler");
				// The event's delegate type is known only at run time, so the lambda's target and
				// method are bound to it with CreateDelegate, and Success is read from the
				// EventArgs through dynamic.
				taskCompleted.AddEventHandler(executor, Delegate.CreateDelegate(taskCompleted.EventHandlerType, onCompleted.Target, onCompleted.Method));
				// Disconnecting before any task is run means ExecuteTask must log in again by
				// itself.
				executor.Disconnect();
				executor.ExecuteTask(New("DownloadPostsTask", "Test", new DateTime(2024, 3, 1)));

				Assert.True(completed.WaitOne(30000));
				Assert.True(success);
			}
			finally
			{
				// Disconnecting again here leaves no session open when the server stops.
				executor.Disconnect();
				server.Stop();
			}
		}
	}
}
