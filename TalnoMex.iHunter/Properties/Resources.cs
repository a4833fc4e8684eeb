using System.IO;

namespace TalnoMex.iHunter.Properties
{
	/// <summary>
	/// The library's resources, kept as files beside this class and embedded in the assembly.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The page HtmlTextBox edits in: the element "theTextbox" and the script functions the
		/// editor calls.
		/// </summary>
		internal static string HtmlContent
		{
			get { return Read("HtmlContent.htm"); }
		}

		/// <summary>
		/// The contextual commands of HtmlMessageEditorBase.
		/// </summary>
		internal static string HtmlMessageEditorUI
		{
			get { return Read("HtmlMessageEditorUI.xml"); }
		}

		private static string Read(string name)
		{
			using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(typeof(Resources).Namespace + "." + name))
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
