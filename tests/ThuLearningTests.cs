/*
 * Tests a channel plugin loaded from Plugins against an in-process Site whose course data the
 * tests edit directly. The constructor starts the site and points the process-wide default web
 * proxy at its port, so the plugin's requests reach it. Dispose restores the proxy before closing
 * the client and stopping the site. A test fills the plugin's first wizard page, stores the
 * Settings it yields as a channel and synchronizes. It then reads messages by category folder and
 * compares them with the site's data, or sends through the Outbox and checks what the site
 * received.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using LearningSite;
using Xunit;

namespace TalnoMex.iHunter.Tests
{
	/// <summary>
	/// The learning-site channel, loaded from Plugins as the program loads it, against the site's
	/// stand-in. The channel keeps the site's addresses and reaches the stand-in through the proxy.
	/// </summary>
	public class ThuLearningTests : IDisposable
	{
		static readonly Guid Provider = new Guid("3B07E46D-484C-42e7-922C-E5101D0FD621");
		readonly Site site = new Site();
		/// <summary>
		/// Captured at field initialization, before the constructor replaces it, so Dispose can put
		/// it back.
		/// </summary>
		readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
		readonly LocalClient client = TestClient.Create();

		public ThuLearningTests()
		{
			site.Start(0);
			// Port is read only after Start has run.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + site.Port);
			client.GlobalSettings = TestClient.Settings(7, false, false);
		}

		public void Dispose()
		{
			WebRequest.DefaultWebProxy = proxy;
			client.Dispose();
			site.Stop();
		}

		/// <summary>
		/// Adds a channel with the settings its wizard page gives, as the program does, and
		/// downloads it.
		/// </summary>
		Guid AddChannel(string password)
		{
			// The controls are looked up by name in the page's direct children. Settings is read
			// by reflection because UserControl does not declare it.
			UserControl page = client.ChannelProvidersDictionary[Provider].GetNewChannelWizardPages()[0];
			page.Controls["textBox_CourseId"].Text = site.Course.Id;
			page.Controls["textBox_Username"].Text = site.Course.Username;
			page.Controls["textBox_Password"].Text = password;
			client.AddChannle(new ChannelInfo { Name = "Course", ProviderGuid = Provider, FolderGuid = client.Inbox.Guid,
				Settings = (string)page.GetType().GetProperty("Settings").GetValue(page) });
			Guid channel = client.GetChannelInfos().Single().Guid;
			client.SynchronizeChannel(channel);
			return channel;
		}

		IMessage[] In(string category)
		{
			// Each header is replaced by the full message, whose Content and Attachments the
			// assertions read. An unknown category makes FindFolderByName's result throw here.
			return client.GetMessageHeaders(client.FindFolderByName(category, client.Inbox.Guid).Guid)
				.Select(header => client.FindMessageByGuid(header.Guid)).ToArray();
		}

		/// <summary>
		/// The site grades the second homework, with a comment but no comment file.
		/// </summary>
		void GradeSecondHomework()
		{
			// Index 1 is the second homework. The review date, score and comment set here are what
			// a later download must report.
			Homework homework = site.Course.Homeworks[1];
			homework.Teacher = "李老师";
			homework.ReviewDate = DateTime.Today;
			homework.Score = "88";
			homework.Comment = "可以。";
		}

		void Send(Guid channel, string title, string content, Guid replyTo, string file)
		{
			Message message = new Message { Title = title, Content = content, ChannelGuid = channel, ReplyGuid = replyTo };
			if (file != null)
				message.Attachments.Add(new Attachment(Path.GetFileName(file), "txt", new FileInfo(file).Length, "", "") { LocalPath = file });
			client.NewMessage(message, client.Outbox.Guid);
			// Synchronizing the Outbox sends the message. An empty Outbox afterwards is taken as
			// every message having been delivered.
			client.SynchronizeFolder(client.Outbox.Guid);
			Assert.Empty(client.GetMessageHeaders(client.Outbox.Guid));
		}

		[Fact]
		public void DownloadBringsNotesFilesHomeworkAndDiscussionsIntoTheirFolders()
		{
			AddChannel(site.Course.Password);

			// Ordinal ordering keeps the expected order the same under any culture.
			Assert.Equal(new[] { "课程作业", "课程公告", "课程文件", "课程讨论" }, client.GetSubFolders(client.Inbox.Guid).Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal));
			Assert.Equal(site.Course.Notes.Select(n => n.Content).OrderBy(c => c), In("课程公告").Select(m => m.Content).OrderBy(c => c));
			IMessage file = In("课程文件").Single();
			Assert.Equal(new[] { "lecture1.txt" }, file.Attachments.Select(a => a.FileName));
			// The attachment size must equal the byte length of the site's stored file.
			Assert.Equal(site.Course.Files[site.Course.CourseFiles[0].FileId].Data.Length, file.Attachments.Single().Size);
			IMessage homework = In("课程作业").Single(m => m.Title == "作业一");
			Assert.Contains("作业得分:95", homework.Content);
			Assert.Equal(new[] { "hw1.txt", "answers1.txt", "remarks1.txt" }, homework.Attachments.Select(a => a.FileName));
			Assert.Equal(2, In("课程作业").Length);
			IMessage topic = In("课程讨论").Single();
			Assert.Equal("关于作业一的问题", topic.Title);
			Assert.Contains("条件无误，请再读题。", topic.Content);
			Assert.Equal("question.txt", topic.Attachments.Single().FileName);
		}

		[Fact]
		public void WrongPasswordDownloadsNothing()
		{
			AddChannel("wrong");
			Assert.Empty(client.GetSubFolders(client.Inbox.Guid));
		}

		[Fact]
		public void DownloadLogsInWithAPasswordOfFormCharactersAndGoesOnPastPagesItCannotRead()
		{
			// The password holds &, +, % and =, which form encoding treats specially. With note 0
			// failing, only the other note may arrive.
			site.Course.Password = "p&ss+w%rd=1";
			site.Course.Notes[0].Failing = true;
			GradeSecondHomework();
			AddChannel(site.Course.Password);

			Assert.Equal(new[] { "Office hours" }, In("课程公告").Select(m => m.Title));
			Assert.Contains("作业得分:88", In("课程作业").Single(m => m.Title == "作业二").Content);
			Assert.Equal("关于作业一的问题", In("课程讨论").Single().Title);
		}

		[Fact]
		public void RefreshUpdatesAChangedNoteAndAGradedHomeworkAndKeepsTheDownloadedAttachmentOfAnUnchangedTopic()
		{
			AddChannel(site.Course.Password);
			IMessage note = In("课程公告").Single(m => m.Title == "Office hours");
			// Note index 1 is the one titled "Office hours" found above. Its changes must show
			// after refreshing only that message.
			site.Course.Notes[1].Title = "Office hours (moved)";
			site.Course.Notes[1].Content = "Office hours move to Friday.";
			client.SynchronizeMessage(note.Guid);
			IMessage refreshed = client.FindMessageByGuid(note.Guid);
			Assert.Equal("Office hours (moved)", refreshed.Title);
			Assert.Equal("Office hours move to Friday.", refreshed.Content);

			IMessage homework = In("课程作业").Single(m => m.Title == "作业二");
			GradeSecondHomework();
			client.SynchronizeMessage(homework.Guid);
			Assert.Contains("作业得分:88", client.FindMessageByGuid(homework.Guid).Content);

			IMessage topic = In("课程讨论").Single();
			// The file is downloaded before the refresh. The refreshed message must still point to
			// a local file whose bytes match the site's.
			client.DownloadAttachment(topic.Attachments.Single().Guid);
			client.SynchronizeMessage(topic.Guid);
			Assert.Equal(site.Course.Files[site.Course.Topics[0].FileId].Data, File.ReadAllBytes(client.FindMessageByGuid(topic.Guid).Attachments.Single().LocalPath));
		}

		[Fact]
		public void PostedTopicWithAFileAndReplyAreSeenOnTheNextDownload()
		{
			Guid channel = AddChannel(site.Course.Password);
			string file = Path.Combine(Path.GetTempPath(), "outline.txt");
			File.WriteAllText(file, "1-5");
			Send(channel, "期末复习", "复习哪几章？", Guid.Empty, file);
			// An empty title with a ReplyGuid posts a reply to the existing topic rather than a
			// new one.
			Send(channel, "", "谢谢老师。", In("课程讨论").Single().Guid, null);
			// A new download is needed before the posted topic and reply appear among the
			// messages.
			client.SynchronizeChannel(channel);

			IMessage[] topics = In("课程讨论");
			Assert.Contains("谢谢老师。", topics.Single(m => m.Title == "关于作业一的问题").Content);
			Assert.Contains("复习哪几章？", topics.Single(m => m.Title == "期末复习").Content);
			Assert.Equal("outline.txt", topics.Single(m => m.Title == "期末复习").Attachments.Single().FileName);
		}

		[Fact]
		public void HomeworkSubmittedWithAFileReachesTheSite()
		{
			Guid channel = AddChannel(site.Course.Password);
			string file = Path.Combine(Path.GetTempPath(), "answers2.txt");
			File.WriteAllText(file, "2) 7");
			// Replying to the second homework submits it. The site then stores the text and the
			// file under SubmittedFileId.
			Send(channel, "", "第二章答案", In("课程作业").Single(m => m.Title == "作业二").Guid, file);

			Homework homework = site.Course.Homeworks[1];
			Assert.Equal("第二章答案", homework.SubmittedText);
			Assert.Equal("answers2.txt", site.Course.Files[homework.SubmittedFileId].Name);
			// The written text is plain ASCII, so its encoded bytes must match the uploaded data
			// exactly.
			Assert.Equal(Encoding.ASCII.GetBytes("2) 7"), site.Course.Files[homework.SubmittedFileId].Data);
		}
	}
}
