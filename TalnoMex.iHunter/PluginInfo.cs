using System;

using TalnoMex.iHunter.Database;

namespace TalnoMex.iHunter
{
    /// <summary>
    /// Structure for storing plugin information.
    /// </summary>
    public struct PluginInfo
    {
        public Guid Guid;
        public string Name;
        public string Description;
        /// <summary>
        /// The plugin's settings string, the same value that IPluginClient.GetPluginSettings
        /// returns.
        /// </summary>
        public string Settings;

        public PluginState State;
    }

    /// <summary>
    /// The states of plugin
    /// </summary>
    public enum PluginState
    {
        Enabled,        //plugin is enabled
        Disabled,       //plugin is disabled
        /// <summary>
        /// Uninstallation is deferred to the next startup rather than done right away.
        /// </summary>
        Uninstalling    //plugin will be uninstalled the next time startup
    }
}
