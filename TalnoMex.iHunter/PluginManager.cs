/*
 * Finds, installs, loads, enables, disables and removes plugin assemblies for a LocalClient, and
 * keeps one Plugins row per assembly GUID in the client's MasterDataSet. Initialize must run
 * first: it takes the data set, creates the in-memory map and calls LoadPlugins. LoadPlugins
 * either scans the application's Plugins folder when the table is empty, or reloads enabled rows
 * and finishes pending uninstalls. The first scan and installs read the GUID, name and description
 * from assembly attributes, while later loads use the stored row. Every path then creates IPlugin
 * instances by reflection and passes each to InitPlugin, which registers wrappers both in the map
 * and in the client's provider dictionaries; DisablePlugin undoes that registration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using TalnoMex.iHunter.Database;
using MasterDataSetTableAdapters = TalnoMex.iHunter.Database.MasterDataSetTableAdapters;

namespace TalnoMex.iHunter
{
    /// <summary>
    /// Managemnet class for plugins
    /// </summary>
    public class PluginManager : Component
    {
        private IContainer components = null;

        /// <summary>
        /// Client passed to Initialize; every PluginClient is built from it, and its provider
        /// dictionaries receive the wrappers registered by InitPlugin.
        /// </summary>
        private LocalClient localClient;
        /// <summary>
        /// The client's data set; its Plugins table is the lasting record of installed plugins and
        /// their state, written back through TableAdapterManager.UpdateAll.
        /// </summary>
        private MasterDataSet masterDataSet;

        /// <summary>
        /// Maps an assembly GUID to the wrappers created for it. A key is present only while that
        /// assembly is loaded, so EnablePlugin, DisablePlugin, UninstallPlugin and InstallPlugin
        /// use ContainsKey to mean "currently enabled".
        /// </summary>
        private Dictionary<Guid, List<IPlugin>> pluginDict;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public PluginManager()
        {
            // The map and data set are not set up here; Initialize has to be called before any
            // other public method, or those methods will dereference null fields.
            InitializeComponent();
        }

        private void InitFields()
        {
            // Called only from Initialize, so a second Initialize call starts with an empty map
            // even if wrappers from the first call are still registered in the client.
            pluginDict = new Dictionary<Guid, List<IPlugin>>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container"></param>
        public PluginManager(IContainer container)
        {
            // Adding to the container lets the container dispose this component along with its
            // other components.
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// Initializes PluginManager
        /// </summary>
        /// <param name="client">LocalClient</param>
        public void Initialize(LocalClient client)
        {
            // Order matters: masterDataSet and pluginDict must be set before LoadPlugins, which
            // reads both.
            localClient = client;
            masterDataSet = localClient.MasterDataSet;
            InitFields();
            LoadPlugins();
        }

        /// <summary>
        /// Loads all plugins
        /// </summary>
        public void LoadPlugins()
        {
            // An empty Plugins table is taken as the first run, in which every file in the
            // application's Plugins folder is discovered and recorded; otherwise only the rows
            // already stored are acted on.
            if (masterDataSet.Plugins.Count == 0)
            {
                // First load
                string pluginFolder;
                // Get plugin path
                pluginFolder = Path.Combine(AppDomain.CurrentDomain.
                    SetupInformation.ApplicationBase, "Plugins");

                // If plugin folder doesn't exist, there is nothing to load.
                if (!Directory.Exists(pluginFolder))
                {
                    // This return skips the UpdateAll at the end of the method, which is harmless
                    // because nothing has been changed yet.
                    return;
                }

                // Only files directly in the folder are scanned, not subfolders, and a file of any
                // extension is tried; a file that is not an assembly fails at Assembly.Load and is
                // reported and skipped.
                string[] pluginFiles = Directory.GetFiles(pluginFolder);

                foreach (string pluginFile in pluginFiles)
                {
                    Guid guid;
                    string name;
                    string description;

                    try
                    {
                        // The attributes are read from a copy loaded from bytes; the instances
                        // themselves come later from LoadPluginsFromFile, which loads the file by
                        // path.
                        byte[] bytes = File.ReadAllBytes(pluginFile);
                        Assembly assembly = Assembly.Load(bytes);
                        // Get GUID from assembly
                        guid = GetAssemblyGuid(assembly);
                        // Get name from assemcly
                        name = GetAssemblyName(assembly);
                        // Get description from assembly
                        description = GetAssemblyDescription(assembly);
                    }
                    catch (Exception)
                    {
                        OnPluginError(null, "Load dll failed");
                        continue;
                    }

                    // One PluginClient is shared by every plugin type found in the same file, all
                    // identified by the assembly GUID.
                    PluginClient pluginClient = new PluginClient(localClient, guid);

                    // Initialize Plugin
                    IPlugin[] plugins = LoadPluginsFromFile(pluginFile);
                    // An assembly with no creatable IPlugin types gets no row, so it is tried
                    // again on the next run only while the table stays empty.
                    if (plugins.Length == 0)
                    {
                        OnPluginError(null, "Not a valid plugin");
                        continue;
                    }
                    else
                    {
                        // The map entry is created before InitPlugin so the GUID counts as loaded
                        // even when every wrapper fails; InitWrapper adds to this list.
                        pluginDict.Add(guid, new List<IPlugin>());

                        // Create DataRow In Database;
                        TalnoMex.iHunter.Database.MasterDataSet.PluginsRow newRow =
                            masterDataSet.Plugins.NewPluginsRow();
                        newRow.Guid = guid;
                        newRow.Name = name;
                        // The row stores the Plugins folder itself as its path, which is exactly
                        // what IsSystemPlugin compares against, so every plugin found by this scan
                        // counts as a system plugin and cannot be uninstalled.
                        newRow.PluginPath = pluginFolder;
                        newRow.BinaryPath = Path.GetFileName(pluginFile);
                        newRow.DataStorePath = null;
                        // Fields set to null here, and the BinaryType value, are left for other
                        // code; this class only reads PluginPath, BinaryPath, State, Name,
                        // Description and Settings.
                        newRow.BinaryType = (int)Database.PluginBinaryType.Assembly;
                        newRow.Description = description;
                        newRow.Settings = null;
                        newRow.State = (int)PluginState.Enabled;
                        masterDataSet.Plugins.AddPluginsRow(newRow);
                        // Init Plugins
                        foreach (IPlugin plugin in plugins)
                        {
                            InitPlugin(plugin, guid, pluginClient);
                        }

                    }

                }



            }
            else
            {
                // Later Load
                // Load from database
                MasterDataSet.PluginsRow row = null;
                // Rows are walked by index. A row loaded from the database and then deleted stays
                // in the table marked Deleted until UpdateAll, so the index sequence is not
                // shifted by the deletions below.
                for (int i = 0; i < masterDataSet.Plugins.Count; i++)
                {
                    row = masterDataSet.Plugins[i];
                    // Rows in the Disabled state are left untouched, so they are neither loaded
                    // nor removed on startup.
                    if (row.State == (int)PluginState.Enabled)
                    {
                        // Load Enabled Plugins
                        string pluginFile = Path.Combine(row.PluginPath, row.BinaryPath);
                        PluginClient pluginClient = new PluginClient(localClient, row.Guid);
                        // Initialize Plugin
                        IPlugin[] plugins = LoadPluginsFromFile(pluginFile);

                        if (plugins.Length == 0)
                        {
                            OnPluginError(null, "Load plugin failed");
                            // A failed load leaves the row Enabled and puts no entry in the map,
                            // so EnablePlugin would try it again later.
                            continue;
                        }
                        foreach (IPlugin plugin in plugins)
                        {
                            InitPlugin(plugin, row.Guid, pluginClient);
                        }
                    }
                    else if (row.State == (int)PluginState.Uninstalling)
                    {
                        // Remove Uninstalled Plugins
                        // Delete Plugin Path
                        // Delete Row in Database
                        string pluginFolder = row.PluginPath;
                        try
                        {
                            if (Directory.Exists(pluginFolder))
                            {
                                Directory.Delete(pluginFolder, true);
                            }

                            row.Delete();
                        }
                        catch (Exception)
                        {
                            // If deleting the folder throws, the row keeps its Uninstalling state
                            // and removal is tried again on the next start.
                            row.RejectChanges();
                        }
                    }
                }

            }

            // Saves the rows added in the first-run branch and the deletions from the later-load
            // branch in one call.
            MasterDataSetTableAdapters.TableAdapterManager.Instance.UpdateAll(masterDataSet);
        }

        /// <summary>
        /// Installs a plugin into and prepares it for loading.
        /// </summary>
        /// <param name="srcPluginFile">Full path to the source plugin file</param>
        public void InstallPlugin(string srcPluginFile,bool isRoot)
        {
            // Plugins are installed from a single assembly file; a missing file is reported
            // through the event rather than thrown.
            if (!File.Exists(srcPluginFile))
            {
                OnPluginError(null, string.Format("File {0} Not Found", srcPluginFile));
                return;
            }

            Assembly pluginAssembly;
            string pluginName;
            Guid assemblyGuid;
            string pluginDescription;
            byte[] pluginFileBytes;
            try
            {

                pluginFileBytes = File.ReadAllBytes(srcPluginFile);
                // As in LoadPlugins, this byte-loaded copy is used only to read the GUID, title
                // and description attributes.
                pluginAssembly = Assembly.Load(pluginFileBytes);
                // Get GUID from assembly
                assemblyGuid = GetAssemblyGuid(pluginAssembly);
                // Get name from assemcly
                pluginName = GetAssemblyName(pluginAssembly);
                // Get description from assembly
                pluginDescription = GetAssemblyDescription(pluginAssembly);
            }
            catch (Exception)
            {
                OnPluginError(null, "Load dll failed");
                return;
            }

            // Check whether a plugin with same guid has installed;
            if (masterDataSet.Plugins.Select(String.Format("Guid='{0}'", assemblyGuid)).Length != 0)
            {
                // A duplicate GUID returns quietly without raising the error event.
                return;
            }

            if (pluginDict.ContainsKey(assemblyGuid))
            {
                return;
            }

            // Build a new installed plugin dir
            // Append plugin folder to current path
			// Get full path to the plugin directory
            string pluginFolder;
            // isRoot places the copy under the application folder; otherwise it goes under the
            // AppDomain's DataDirectory value. Both get a subfolder named after the GUID, e.g.
            // "…\Plugins\<guid>\X.dll".
            if (isRoot)
            {
                pluginFolder = Path.Combine(Path.Combine(AppDomain.CurrentDomain.SetupInformation.
                    ApplicationBase, "Plugins"), assemblyGuid.ToString());
            }
            else
            {
                pluginFolder = Path.Combine(Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"),"Plugins"), 
                    assemblyGuid.ToString());
            }
            // Create directory
            Directory.CreateDirectory(pluginFolder);
            string destPluginFile = Path.Combine(pluginFolder, Path.GetFileName(srcPluginFile));

            // Copy plugin file
            File.Copy(srcPluginFile, destPluginFile, true);

            PluginClient pluginClient = new PluginClient(localClient, assemblyGuid);

            // Initialize Plugin
            IPlugin[] plugins = LoadPluginsFromFile(destPluginFile);
            if (plugins.Length == 0)
            {
                OnPluginError(null, "Not a valid plugin");
                // This return leaves the created folder and the copied file in place, and adds no
                // row.
                return;
            }
            else
            {
                pluginDict.Add(assemblyGuid, new List<IPlugin>());

                // Create DataRow In Database;
                TalnoMex.iHunter.Database.MasterDataSet.PluginsRow newRow = 
                    masterDataSet.Plugins.NewPluginsRow();
                newRow.Guid = assemblyGuid;
                newRow.Name = pluginName;
                newRow.PluginPath = pluginFolder;
                newRow.BinaryPath = Path.GetFileName(destPluginFile);
                newRow.DataStorePath = null;
                newRow.BinaryType = (int)Database.PluginBinaryType.Assembly;
                newRow.Description = pluginDescription;
                newRow.Settings = null;
                newRow.State = (int)PluginState.Enabled;
                // Unlike LoadPlugins and UninstallPlugin, this method does not call UpdateAll, so
                // the new row stays in memory until some later save.
                masterDataSet.Plugins.AddPluginsRow(newRow);

                // Init Plugins
                foreach (IPlugin plugin in plugins)
                {
                    InitPlugin(plugin, assemblyGuid, pluginClient);
                }

            }
        }

        /// <summary>
        /// Installs Plugin
        /// </summary>
        /// <param name="srcPluginFile"></param>
        public void InstallPlugin(string srcPluginFile)
        {
            // The one-argument form always installs under the data directory.
            InstallPlugin(srcPluginFile, false);
        }

        /// <summary>
        /// Checks whether a plugin is System Plugin
        /// </summary>
        /// <param name="guid">Plugin guid</param>
        /// <returns>Check Result</returns>
        public bool IsSystemPlugin(Guid guid)
        {
            // FindByGuid can return a row that is deleted but not yet saved, so the RowState test
            // treats such a row as absent.
            MasterDataSet.PluginsRow row = masterDataSet.Plugins.FindByGuid(guid);
            if (row == null || row.RowState == DataRowState.Deleted)
            {
                return false;
            }
            // Only an exact string match counts: a row whose path is the Plugins folder itself, as
            // written by the first-run scan. A folder such as "…\Plugins\<guid>" made by
            // InstallPlugin with isRoot does not match.
            if (row.PluginPath == Path.Combine(AppDomain.CurrentDomain.SetupInformation.
                ApplicationBase, "Plugins"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same path test as the public overload, for callers that already hold a row and have
        /// checked it themselves.
        /// </summary>
        private bool IsSystemPlugin(MasterDataSet.PluginsRow row)
        {
            if (row.PluginPath == Path.Combine(AppDomain.CurrentDomain.SetupInformation.
                ApplicationBase, "Plugins"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uninstall a plugin.
        /// </summary>
        /// <param name="guid">Plugin's guid</param>
        /// <returns>The result</returns>
        public bool UninstallPlugin(Guid guid)
        {
            MasterDataSet.PluginsRow row = masterDataSet.Plugins.FindByGuid(guid);
            if (row == null || row.RowState == DataRowState.Deleted)
            {
                return false;
            }

            // A plugin already waiting for removal is refused, so a second call returns false
            // instead of repeating work.
            if (row.State == (int)PluginState.Uninstalling)
            {
                return false;
            }

            if (IsSystemPlugin(row))
            {
                return false;
            }

            // A loaded plugin may have its files in use, so it is only disabled and marked;
            // LoadPlugins deletes the folder and row on the next start. The order is needed
            // because DisablePlugin refuses rows already in the Uninstalling state.
            if (pluginDict.ContainsKey(guid))
            {
                DisablePlugin(guid);
                // This state change is not saved here; it reaches the database on the next
                // UpdateAll.
                row.State = (int)PluginState.Uninstalling;
                return true;
            }

            // Delete Plugin Path
            // Delete Row in Database
            string pluginFolder = row.PluginPath;
            try
            {
                if (Directory.Exists(pluginFolder))
                {
                    Directory.Delete(pluginFolder, true);
                }

                row.Delete();

                // Saved at once, unlike the deferred case above, so the deletion lasts even if
                // LoadPlugins is never called again.
                MasterDataSetTableAdapters.TableAdapterManager.Instance.UpdateAll(masterDataSet);
            }
            catch (Exception)
            {
                // RejectChanges undoes the Delete so the row stays usable; if the folder was
                // partly deleted before the error, the files are not restored.
                row.RejectChanges();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Enable a plugins.
        /// </summary>
        /// <param name="guid">Plugin's guid</param>
        public void EnablePlugin(Guid guid)
        {
            // Presence in the map means the assembly is already loaded, so a repeated enable does
            // nothing.
            if (pluginDict.ContainsKey(guid))
            {
                // Plugin is already enabled.
                return;
            }

            MasterDataSet.PluginsRow row = masterDataSet.Plugins.FindByGuid(guid);
            if (row == null || row.RowState == DataRowState.Deleted)
            {
                OnPluginError(null,"No Such Plugin");
                return;
            }
            // A plugin waiting for uninstall cannot be enabled again, so DisablePlugin's earlier
            // work is not undone before LoadPlugins removes it.
            if (row.State == (int)PluginState.Uninstalling)
            {
                return;
            }

            string pluginFile = Path.Combine(row.PluginPath, row.BinaryPath);
            PluginClient pluginClient = new PluginClient(localClient, row.Guid);
            // Initialize Plugin
            IPlugin[] plugins = LoadPluginsFromFile(pluginFile);

            if (plugins.Length == 0)
            {
                OnPluginError(null, "Enable plugin failed");
                return;
            }
            // As in LoadPlugins, the map entry is added before InitPlugin so the GUID counts as
            // enabled even if each wrapper fails to initialize.
            pluginDict.Add(guid, new List<IPlugin>());
            foreach (IPlugin plugin in plugins)
            {
                if (plugin == null)
                {
                    OnPluginError(null, "Load Plugin Failed");
                    continue;
                }
                InitPlugin(plugin, row.Guid, pluginClient);
            }
            // The new state lives only in the data set until a later UpdateAll.
            row.State = (int)PluginState.Enabled;
        }

        /// <summary>
        /// Disable a Plugin
        /// </summary>
        /// <param name="guid">Plugin.s guid</param>
        /// <returns>The result</returns>
        public bool DisablePlugin(Guid guid)
        {
            // If plugin is already disabled.
            if (pluginDict.ContainsKey(guid) == false)
            {
                // Only loaded plugins can be disabled; the map, not the row's State, decides that.
                return false;
            }

            MasterDataSet.PluginsRow row = masterDataSet.Plugins.FindByGuid(guid);
            if (row == null || row.RowState == DataRowState.Deleted)
            {
                return false;
            }
            if (row.State == (int)PluginState.Uninstalling)
            {
                return false;
            }
            // The list holds the wrappers added by InitWrapper, one per provider interface the
            // plugin implements.
            List<IPlugin> plugins = pluginDict[row.Guid];
            for (int i = 0; i < plugins.Count; i++)
            {
                IPlugin plugin = plugins[i];
                // Each wrapper is disposed before it is unregistered, then removed from the
                // client's general dictionary and from each provider dictionary whose interface it
                // implements, keyed by its own Guid.
                plugin.Dispose();

                localClient.PluginClientsDictionary.Remove(plugin.Guid);

                if (plugin is IChannelProvider)
                {
                    localClient.ChannelProvidersDictionary.Remove(plugin.Guid);
                }
                if (plugin is IFilterProvider)
                {
                    localClient.FilterProvidersDictionary.Remove(plugin.Guid);
                }
                if (plugin is IViewerProvider)
                {
                    localClient.ViewerProvidersDictionary.Remove(plugin.Guid);
                }
                if (plugin is IEditorProvider)
                {
                    localClient.EditorProvidersDictionary.Remove(plugin.Guid);
                }
            }
            // Removing the key is what makes EnablePlugin willing to load the assembly again.
            pluginDict.Remove(row.Guid);

            // Not saved here; UninstallPlugin overwrites this with Uninstalling right after
            // calling this method.
            row.State = (int)PluginState.Disabled;

            return true;
        }


        /// <summary>
        /// Gets info for all plugins.
        /// </summary>
        /// <returns>The plugin infos</returns>
        public PluginInfo[] GetPluginInfos()
        {
            List<PluginInfo> infos = new List<PluginInfo>();
            PluginInfo info;
            foreach(MasterDataSet.PluginsRow row in masterDataSet.Plugins)
            {
                // Rows deleted but not yet saved are still in the table and are skipped, so they
                // never show up to callers.
                if(row.RowState!=DataRowState.Deleted)
                {
                    info = new PluginInfo();
                    info.Guid = row.Guid;
                    info.Name = row.Name;
                    info.Description = row.Description;
                    info.Settings = row.Settings;
                    // The stored integer is cast straight to PluginState without a range check.
                    info.State = (PluginState)row.State;
                    infos.Add(info);
                }
            }
            return infos.ToArray();
        }

        /// <summary>
        /// Never returns null: when no live row exists, Guid is Guid.Empty and the other fields
        /// keep their defaults, so callers test Guid to tell a missing plugin.
        /// </summary>
        public PluginInfo GetPluginInfo(Guid guid)
        {
            PluginInfo info = new PluginInfo();
            MasterDataSet.PluginsRow row = masterDataSet.Plugins.FindByGuid(guid);
            if (row == null || row.RowState == DataRowState.Deleted)
            {
                info.Guid = Guid.Empty;
            }
            else
            {
                info.Guid = row.Guid;
                info.Name = row.Name;
                info.Description = row.Description;
                info.Settings = row.Settings;
                info.State = (PluginState)row.State;
            }
            return info;
        }

        /// <summary>
        /// Same "row exists and is not pending deletion" test used at the top of IsSystemPlugin,
        /// UninstallPlugin and EnablePlugin.
        /// </summary>
        private bool IsInstalled(Guid guid)
        {
            MasterDataSet.PluginsRow row = masterDataSet.Plugins.FindByGuid(guid);
            if (row == null || row.RowState == DataRowState.Deleted)
            {
                return false;
            }
            return true;
        }

        private IPlugin[] LoadPluginsFromFile(string filename)
        {
            List<IPlugin> plugins = new List<IPlugin>();
            try
            {
                // Any exception ends the whole scan, including a type that fails to load or a
                // constructor that throws, and is reported. Instances created before it are still
                // returned. An empty array tells callers that nothing usable was found. Abstract
                // types are passed over, as they cannot be created.
                Assembly assembly = Assembly.LoadFrom(filename);
                // get all modules in the assembly
                foreach (Module module in assembly.GetModules())
                {
                    // get all types in the module
                    foreach (Type type in module.GetTypes())
                    {
                        // find all types that implement the IPlugin interface
                        foreach (Type iface in type.GetInterfaces())
                        {
                            // A type qualifies only if IPlugin is among its interfaces; since a
                            // type lists each interface once, each concrete type is tried once.
                            if (iface == typeof(IPlugin) && !type.IsAbstract)
                            {
                                // get all constructors in the type
                                foreach (ConstructorInfo ctor in type.GetConstructors())
                                {
                                    // get valid constructors (dont require arguments)
                                    if (ctor.GetParameters().Length == 0 && ctor.IsStatic == false
                                        & ctor.IsPublic == true)
                                    {
                                        // invoke constructor and add plugin to the list
                                        IPlugin plugin = ctor.Invoke(new object[] { }) as IPlugin;
                                        if (plugin != null)
                                        {
                                            plugins.Add(plugin);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // e.Message goes into the event text; plugins created before the failure are still
                // returned below.
                OnPluginError(null, string.Format("Loading plugins from {0} failed: {1}", filename, e.Message));
            }

            return plugins.ToArray();
        }


        private void InitPlugin(IPlugin plugin, Guid assemblyGuid, PluginClient pluginClient)
        {
            // A plugin whose Guid is empty is rejected, because that Guid is the key for its
            // wrappers in the client dictionaries.
            if (plugin == null || plugin.Guid == Guid.Empty)
            {
                OnPluginError(plugin, "Init plugin failed");
                return;
            }
            // The checks are not exclusive: a plugin that implements, say, both IChannelProvider
            // and IViewerProvider gets two wrappers, each initialized, added to the map and
            // registered in its own dictionary.
            if (plugin is IChannelProvider)
            {
                ChannelProviderWrapper wrapper = new ChannelProviderWrapper(plugin as IChannelProvider);
                InitWrapper(wrapper, assemblyGuid, pluginClient);

                // Registration comes after InitWrapper, so a wrapper whose Initialize throws is
                // never put into the client dictionary; the exception is not caught here.
                localClient.ChannelProvidersDictionary.Add(wrapper.Guid, wrapper);

            }
            if (plugin is IFilterProvider)
            {
                FilterProviderWrapper wrapper = new FilterProviderWrapper(plugin as IFilterProvider);
                InitWrapper(wrapper, assemblyGuid, pluginClient);

                localClient.FilterProvidersDictionary.Add(wrapper.Guid, wrapper);

            }
            if (plugin is IViewerProvider)
            {
                ViewerProviderWrapper wrapper = new ViewerProviderWrapper(plugin as IViewerProvider);
                InitWrapper(wrapper, assemblyGuid, pluginClient);

                localClient.ViewerProvidersDictionary.Add(wrapper.Guid, wrapper);

            }
            if (plugin is IEditorProvider)
            {
                EditorProviderWrapper wrapper = new EditorProviderWrapper(plugin as IEditorProvider);
                InitWrapper(wrapper, assemblyGuid, pluginClient);

                localClient.EditorProvidersDictionary.Add(wrapper.Guid, wrapper);

            }
        }

        /// <summary>
        /// Initializes the wrapper with the shared client, records it under the assembly GUID for
        /// DisablePlugin, and forwards its errors to the PluginInternalException event.
        /// </summary>
        private void InitWrapper(PluginWrapper wrapper, Guid assemblyGuid, PluginClient pluginClient)
        {

            wrapper.Initialize(pluginClient);

            // Callers in this class add the key before InitPlugin, so this branch only creates a
            // missing list.
            if (!pluginDict.ContainsKey(assemblyGuid))
            {
                pluginDict.Add(assemblyGuid, new List<IPlugin>());
            }
            pluginDict[assemblyGuid].Add(wrapper);

            // Errors are reported with wrapper.Plugin as the source rather than the wrapper, so
            // handlers see the plugin object itself. The handler is never detached in this class.
            wrapper.ErrorOccur += delegate(object sender, PluginErrorEventArgs args)
            {
                OnPluginError(wrapper.Plugin, args.ErrorMessage);
            };
        }

        /// <summary>
        /// Uses the assembly's GuidAttribute when present. Without it, a new random GUID is made on
        /// every call, so the same file gets a different identity each time it is read.
        /// </summary>
        private Guid GetAssemblyGuid(Assembly assembly)
        {
            Guid guid = Guid.Empty;
            object[] attr = assembly.GetCustomAttributes(typeof(
                System.Runtime.InteropServices.GuidAttribute), true);
            if (attr.Length > 0)
            {
                // The Guid constructor throws on a malformed attribute string; callers catch that
                // and report "Load dll failed".
                guid = new Guid(((System.Runtime.InteropServices.GuidAttribute)attr[0]).Value);
            }
            else
            {
                guid = Guid.NewGuid();
            }
            return guid;
        }

        /// <summary>
        /// Prefers AssemblyTitleAttribute over the simple name: an assembly named "X" with title
        /// "Y" yields "Y", and without a title it yields "X".
        /// </summary>
        private string GetAssemblyName(Assembly assembly)
        {
            string title = assembly.GetName().Name;
            object[] attr = assembly.GetCustomAttributes(typeof(
                System.Reflection.AssemblyTitleAttribute), true);
            if (attr.Length > 0)
            {
                // An empty title string still replaces the simple name, since only whether the
                // attribute exists is checked.
                title = ((AssemblyTitleAttribute)attr[0]).Title;
            }
            return title;
        }

        /// <summary>
        /// Uses only an AssemblyDescriptionAttribute on the assembly itself (inherit is false) and
        /// returns an empty string when there is none, so the stored Description is not null for
        /// this reason.
        /// </summary>
        private string GetAssemblyDescription(Assembly assembly)
        {
            string description = string.Empty;
            object[] attr = assembly.GetCustomAttributes(typeof(
                System.Reflection.AssemblyDescriptionAttribute), false);
            if (attr.Length > 0)
            {
                description = ((AssemblyDescriptionAttribute)attr[0]).Description;
            }
            return description;
        }

        /// <summary>
        /// Raised when PluginInternalException is occured.
        /// </summary>
        public event PluginErrorEventHandler PluginInternalException;

        /// <summary>
        /// Trigger the PluginInternalException event
        /// </summary>
        /// <param name="plugin">Plugin, null if error can't be ensured to be triggered by plugin.</param>
        /// <param name="errorMessage">Error message.</param>
        protected void OnPluginError(IPlugin plugin, string errorMessage)
        {
            // With no subscribers the error is silently dropped; with subscribers the handlers run
            // at once on the caller's thread, before the failing method returns.
            if (PluginInternalException != null)
            {
                PluginInternalException(this, new PluginErrorEventArgs(plugin, errorMessage));
            }
        }
    }
}
