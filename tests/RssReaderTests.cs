/*
 * Feeds RSS documents built from strings to the RSS channel provider and checks where the
 * downloaded items are filed. The three internal helpers build item and feed XML and add one
 * channel. ProgramTests uses them as well. A test starts a FeedServer with the feed, adds a
 * channel pointing at it and synchronizes. It then reads folders and unread counts, and stops the
 * server and disposes the client in finally.
 */
using System;
using System.Linq;
using Xunit;

namespace TalnoMex.iHunter.Tests
{
	public class RssReaderTests
	{
		static readonly Guid RssProvider = new Guid("3B07E46D-484C-42e7-922C-E5101D0FD620");

		internal static string Item(string title, string link, string category, DateTime? pubDate)
		{
			// Values are concatenated without escaping, so titles and links must not hold XML
			// markup characters. A null category or date leaves its element out, and dates use the
			// "r" pattern.
			return "<item><title>" + title + "</title><link>" + link + "</link>"
				+ (category == null ? "" : "<category>" + category + "</category>")
				+ (pubDate == null ? "" : "<pubDate>" + pubDate.Value.ToString("r") + "</pubDate>")
				+ "<description>About " + title + "</description></item>";
		}

		internal static Guid AddChannel(LocalClient client, string uri)
		{
			client.AddChannle(new ChannelInfo { Name = "Feed", ProviderGuid = RssProvider, FolderGuid = client.Inbox.Guid,
				Settings = "<RssChannel><Uri>" + uri + "</Uri></RssChannel>" });
			// Single assumes the client has no other channel, so this is called at most once per
			// client.
			return client.GetChannelInfos().Single().Guid;
		}

		internal static string Feed(params string[] items)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\"><channel><title>F</title>" + string.Concat(items) + "</channel></rss>";
		}

		[Fact]
		public void FeedItemsLandInCategoryFoldersOnceAndOldItemsStayOut()
		{
			// With a 7-day span, only the 30-day-old item falls outside. The undated item carries
			// no date to compare, and the test expects it kept.
			string feed = Feed(Item("Match", "http://news/1", "Sports", DateTime.Now.AddDays(-1)),
				Item("Chip", "http://news/2", "Tech", DateTime.Now.AddDays(-2)),
				Item("Undated", "http://news/3", "Tech", null),
				Item("Old", "http://news/4", "Tech", DateTime.Now.AddDays(-30)));
			FeedServer server = new FeedServer(feed);
			LocalClient client = TestClient.Create();
			try
			{
				client.GlobalSettings = TestClient.Settings(7, false, false);
				Guid channel = AddChannel(client, server.Uri);
				client.SynchronizeChannel(channel);
				// The second pass must add nothing, which the single "Match" below checks.
				client.SynchronizeChannel(channel);

				Assert.Equal(new[] { "Sports", "Tech" }, client.GetSubFolders(client.Inbox.Guid).Select(f => f.Name).OrderBy(n => n));
				Assert.Equal(new[] { "Match" }, client.GetMessageHeaders(client.FindFolderByName("Sports", client.Inbox.Guid).Guid).Select(m => m.Title));
				Assert.Equal(new[] { "Chip", "Undated" }, client.GetMessageHeaders(client.FindFolderByName("Tech", client.Inbox.Guid).Guid).Select(m => m.Title).OrderBy(t => t));
				// The three kept items are Match, Chip and Undated, all of them in category
				// subfolders.
				Assert.Equal(3, client.GetUnreadMessageCount(client.Inbox.Guid, true));
			}
			finally
			{
				server.Stop();
				client.Dispose();
			}
		}

		[Fact]
		public void FeedThatCannotBeReachedDownloadsNothing()
		{
			LocalClient client = TestClient.Create();
			try
			{
				Guid channel = AddChannel(client, "http://127.0.0.1:1/feed.xml");
				client.SynchronizeChannel(channel);
				Assert.Equal(0, client.GetUnreadMessageCount(client.RootFolder.Guid, true));
				Assert.Empty(client.GetSubFolders(client.Inbox.Guid));
			}
			finally
			{
				client.Dispose();
			}
		}
	}
}
