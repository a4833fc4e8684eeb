using System;
using System.IO;
using System.Data;

using TalnoMex.iHunter.Database;

namespace TalnoMex.iHunter
{
    /// <summary>
    /// Per-plugin host services, keyed by the plugin's Guid in LocalClient.PluginClientsDictionary.
    /// </summary>
    class PluginClient : IPluginClient
    {
        LocalClient localClient;
        Guid pluginGuid;

        MessageEventHandler messageSelected;

        /// <summary>
        /// Cached after the first successful GetPluginDatabase call, and null until then.
        /// </summary>
        DataSet pluginDatabase;

        /// <summary>
        /// Constructor
        /// </summary>
        public PluginClient(LocalClient client, Guid guid)
        {
            localClient = client;
            pluginGuid = guid;
            pluginDatabase = null;

            // Replaces any client already registered for this guid.
            localClient.PluginClientsDictionary[guid] = this;
        }

        /// <summary>
        /// Get the private storage of plugin settings.
        /// </summary>
        /// <returns>A DataSet stored any data of plugin.</returns>
        public DataSet GetPluginDatabase()
        {
            // Later calls return the same cached DataSet and never re-read the file.
            if (pluginDatabase == null)
            {
                MasterDataSet.PluginsRow plugin = localClient.MasterDataSet.Plugins.FindByGuid(pluginGuid);

                if (plugin == null)
                {
                    // An unregistered plugin gets null, and nothing is cached, so a later call
                    // looks it up again.
                    return null;
                }
                else
                {
                    // database not created yet
                    if (plugin.DataStorePath == null)
                    {
                        // The first use creates an empty store and writes it out at once, so
                        // DataStorePath always points at an existing file.
                        pluginDatabase = new DataSet();

                        // get path of database
                        string databaseFolder = Path.Combine(
                            Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "Plugins"),
                            pluginGuid.ToString());

                        if (!Directory.Exists(databaseFolder))
                        {
                            Directory.CreateDirectory(databaseFolder);
                        }
                        string databaseFile = Path.Combine(databaseFolder, "data.xml");

                        // save database to file
                        pluginDatabase.WriteXml(databaseFile, XmlWriteMode.WriteSchema);

                        // This only updates the in-memory row, and saving the master data set is
                        // left to its owner.
                        plugin.DataStorePath = databaseFile;

                        return pluginDatabase;
                    }
                    else // database exists
                    {
                        string databaseFile = plugin.DataStorePath;

                        pluginDatabase = new DataSet();
                        // This reads whatever file DataStorePath names.
                        pluginDatabase.ReadXml(databaseFile);

                        return pluginDatabase;
                    }
                }
            }
            else
            {
                return pluginDatabase;
            }
        }

        /// <summary>
        /// Update the private storage of plugin settings.
        /// </summary>
        /// <returns>Success/failure</returns>
        public bool StorePluginDatabase()
        {
            MasterDataSet.PluginsRow plugin = localClient.MasterDataSet.Plugins.FindByGuid(pluginGuid);

            if (plugin == null)
            {
                // plugin not registered
                return false;
            }
            else
            {
                if (plugin.DataStorePath == null)
                {
                    // There is nothing to save until GetPluginDatabase has created the store.
                    return false;
                }

                // The stored path is already absolute, so Path.Combine returns it unchanged and
                // PluginPath is ignored.
                string databaseFile = Path.Combine(plugin.PluginPath, plugin.DataStorePath);

                try
                {
                    // save database to file
                    pluginDatabase.WriteXml(databaseFile, XmlWriteMode.WriteSchema);
                }
                catch (Exception)
                {
                    // Write failures are reported only as false, and the exception is dropped.
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Get the plugin settings.
        /// </summary>
        /// <returns>Plugin settings.</returns>
        public string GetPluginSettings()
        {
            MasterDataSet.PluginsRow plugin = localClient.MasterDataSet.Plugins.FindByGuid(pluginGuid);

            if (plugin == null)
            {
                // Unlike the database methods, a missing plugin here throws instead of returning
                // null.
                throw new InvalidOperationException(string.Format("Plugin {0} Not Found", pluginGuid));
            }
            else
            {
                return plugin.Settings;
            }
        }

        /// <summary>
        /// Show nofity message.
        /// </summary>
        /// <param name="message">Message to show</param>
        public void ShowNotifyMessage(string message)
        {
            // The text goes out through the client's ErrorOccur, the one way the program shows a
            // text; the target is this plugin client, so a listener can tell it from an error.
            localClient.OnErrorOccur(this, message);
        }

        /// <summary>
        /// Event handler for MessageSelected
        /// </summary>
        public event MessageEventHandler MessageSelected
        {
            add { messageSelected += value; }
            remove { messageSelected -= value; }
        }
    }
}
