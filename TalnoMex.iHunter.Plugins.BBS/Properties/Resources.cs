using System.IO;

namespace TalnoMex.iHunter.Plugins.BBS.Properties
{
	/// <summary>
	/// The plugin's resources, kept as files beside this class and embedded in the assembly.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The contextual commands of BbsItemEditor.
		/// </summary>
		internal static string BbsEditorUI
		{
			get { return Read("BbsEditorUI.xml"); }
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
