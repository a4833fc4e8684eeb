/*
 * Declares the standard (sender, e) delegate signatures for the folder, command-UI, plugin-error
 * and message events raised through the plugin and core interfaces.
 */
namespace TalnoMex.iHunter
{
	public delegate void FolderEventHandler(object sender, FolderEventArgs e);
	public delegate void CommandUIEventHandler(object sender, CommandUIEventArgs e);
	public delegate void PluginErrorEventHandler(object sender, PluginErrorEventArgs e);
	public delegate void MessageEventHandler(object sender, MessageEventArgs e);
}
