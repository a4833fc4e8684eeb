using System;
using System.IO;

namespace TalnoMex.iHunter.Tests
{
	/// <summary>
	/// Starts LocalClient as the program does: a new data directory, a new database, and the
	/// plugins of the Plugins folder beside the tests.
	/// </summary>
	static class TestClient
	{
		public static LocalClient Create()
		{
			string dataDirectory = Path.Combine(Path.GetTempPath(), "ihunter-tests", Guid.NewGuid().ToString("N"));
			AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
			LocalClient client = new LocalClient();
			client.CreateMasterDatabase();
			client.Initailize();
			return client;
		}

		/// <summary>
		/// Closes the client, which saves the data set, and opens the same database again.
		/// </summary>
		public static LocalClient Reopen(LocalClient client)
		{
			client.Dispose();
			LocalClient reopened = new LocalClient();
			reopened.Initailize();
			return reopened;
		}

		public static string Settings(int timeSpanDays, bool checkExists, bool downloadAttachments)
		{
			return string.Format("<GlobalSettings><TimeSpan>{0}</TimeSpan><CheckExists>{1}</CheckExists><DownloadAttachments>{2}</DownloadAttachments></GlobalSettings>",
				timeSpanDays, checkExists.ToString().ToLower(), downloadAttachments.ToString().ToLower());
		}
	}
}
