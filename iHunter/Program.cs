using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace TalnoMex.iHunter.UI
{
	static class Program
	{
		/// <summary>
		/// Starts the client on the data directory given on the command line, or on iHunter under
		/// the user's application data; the first run creates the database there.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			string dataDirectory = args.Length > 0 ? Path.GetFullPath(args[0])
				: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "iHunter");
			AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			using (LocalClient client = new LocalClient())
			{
				if (!client.DatabaseManager.IsDatabaseExist())
				{
					client.CreateMasterDatabase();
				}
				client.Initailize();
				client.EditorProvidersDictionary[HtmlEditorProvider.Guid] = new HtmlEditorProvider();
				using (TaskRunner runner = new TaskRunner(client))
				{
					MainForm form = new MainForm(client, runner);
					// An error in a window's event goes to the status bar, and the program goes on.
					Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e) { form.ShowError(e.Exception); };
					Application.Run(form);
				}
			}
		}
	}
}
