/*
 * Compiles a small channel provider plugin from source text into a temporary folder, installs it
 * through the client's PluginManager and follows its state across reopened databases.
 * PluginClientOf reaches the IPluginClient that the plugin kept in its static Client field, so
 * tests can use the plugin's database and notifications as the plugin itself would. Each test
 * disposes its client in finally, so a failed assertion doesn't leave the database open.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using Xunit;

namespace TalnoMex.iHunter.Tests
{
	public class PluginManagerTests
	{
		/// <summary>
		/// The compiled assembly carries AssemblyGuid in its Guid attribute and its provider
		/// reports ProviderGuid; PluginManager looks plugins up by the first, and
		/// ChannelProvidersDictionary keys them by the second.
		/// </summary>
		static readonly Guid AssemblyGuid = new Guid("5A0F3C2B-1D4E-4F60-8A7B-9C0D1E2F3A4B");
		static readonly Guid ProviderGuid = new Guid("5A0F3C2B-1D4E-4F60-8A7B-9C0D1E2F3A4C");

		/// <summary>
		/// Builds a channel provider plugin that keeps the client it is given where the test can
		/// reach it.
		/// </summary>
		static string BuildPlugin()
		{
			string source = @"
using System; using System.Windows.Forms; using TalnoMex.iHunter;
[assembly: System.Runtime.InteropServices.Guid(""" + AssemblyGuid + @""")]
public class TestProvider : IChannelProvider {
	public static IPluginClient Client;
	public Guid Guid { get { return new Guid(""" + ProviderGuid + @"""); } }
	public string Name { get { return ""Test""; } }
	public string Description { get { return ""A test plugin""; } }
	public void Initialize(IPluginClient client) { Client = client; }
	public UserControl GetPluginConfigureEditor() { return null; }
	public event PluginErrorEventHandler ErrorOccur;
	public void Dispose() { }
	public IChannel CreateChannelInstance(ChannelInfo info) { return null; }
	public UserControl GetChannelConfigureEditor() { return null; }
	public UserControl[] GetNewChannelWizardPages() { return null; }
	public Guid NewMesssageEditorGuid { get { return Guid.Empty; } }
}";
			// A new subfolder for each build keeps every compiled file's path unique, while the
			// file name stays TestPlugin.dll.
			string file = Path.Combine(Path.GetTempPath(), "ihunter-tests", Guid.NewGuid().ToString("N"), "TestPlugin.dll");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			// The references include the assembly that defines LocalClient, so the source can
			// implement IChannelProvider and use IPluginClient.
			CompilerParameters parameters = new CompilerParameters(new[] { "System.dll", "System.Windows.Forms.dll", typeof(LocalClient).Assembly.Location }, file);
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
			Assert.False(results.Errors.HasErrors);
			return file;
		}

		static IPluginClient PluginClientOf(LocalClient client)
		{
			object plugin = client.ChannelProvidersDictionary[ProviderGuid];
			// The dictionary entry wraps the provider, which is read from its Plugin property by
			// reflection; the static Client field is then read with a null target.
			plugin = plugin.GetType().GetProperty("Plugin").GetValue(plugin);
			return (IPluginClient)plugin.GetType().GetField("Client").GetValue(null);
		}

		[Fact]
		public void InstalledPluginIsDisabledEnabledAndUninstalledAndKeepsItsDatabase()
		{
			string file = BuildPlugin();
			LocalClient client = TestClient.Create();
			try
			{
				client.PluginManager.InstallPlugin(file);
				Assert.True(client.ChannelProvidersDictionary.ContainsKey(ProviderGuid));
				// The table added to the plugin's database is used later, after a disable, a
				// reopen and an enable, to show that its rows are kept.
				DataTable table = PluginClientOf(client).GetPluginDatabase().Tables.Add("Notes");
				table.Columns.Add("Text");
				table.Rows.Add("kept");

				client = TestClient.Reopen(client);
				Assert.Equal(PluginState.Enabled, client.PluginManager.GetPluginInfo(AssemblyGuid).State);
				Assert.True(client.PluginManager.DisablePlugin(AssemblyGuid));
				Assert.False(client.ChannelProvidersDictionary.ContainsKey(ProviderGuid));

				client = TestClient.Reopen(client);
				Assert.Equal(PluginState.Disabled, client.PluginManager.GetPluginInfo(AssemblyGuid).State);
				Assert.False(client.ChannelProvidersDictionary.ContainsKey(ProviderGuid));
				client.PluginManager.EnablePlugin(AssemblyGuid);
				Assert.True(client.ChannelProvidersDictionary.ContainsKey(ProviderGuid));
				Assert.Equal("kept", PluginClientOf(client).GetPluginDatabase().Tables["Notes"].Rows[0]["Text"]);

				// The installed copy's folder is located before uninstalling, so the test can
				// check after the reopen that the folder is gone.
				string folder = Path.GetDirectoryName(Directory.GetFiles(Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "Plugins"), "TestPlugin.dll", SearchOption.AllDirectories).Single());
				Assert.True(client.PluginManager.UninstallPlugin(AssemblyGuid));
				// Uninstall only marks the plugin as Uninstalling; removal happens on the next
				// reopen, after which GetPluginInfo returns an entry with an empty Guid.
				Assert.Equal(PluginState.Uninstalling, client.PluginManager.GetPluginInfo(AssemblyGuid).State);
				client = TestClient.Reopen(client);
				Assert.Equal(Guid.Empty, client.PluginManager.GetPluginInfo(AssemblyGuid).Guid);
				Assert.False(Directory.Exists(folder));
			}
			finally
			{
				client.Dispose();
			}
		}

		[Fact]
		public void PluginNotificationReachesTheClientWithItsText()
		{
			LocalClient client = TestClient.Create();
			try
			{
				client.PluginManager.InstallPlugin(BuildPlugin());
				List<PluginErrorEventArgs> shown = new List<PluginErrorEventArgs>();
				client.ErrorOccur += (sender, e) => shown.Add(e);
				IPluginClient pluginClient = PluginClientOf(client);

				pluginClient.ShowNotifyMessage("3 new posts");
				Assert.Equal(new[] { "3 new posts" }, shown.Select(e => e.ErrorMessage));
				// Notifications arrive through ErrorOccur, with the text in ErrorMessage and the
				// plugin's own client as Target.
				Assert.Same(pluginClient, shown[0].Target);
			}
			finally
			{
				client.Dispose();
			}
		}

		[Fact]
		public void PluginsOfTheProgramFolderAreLoadedOnTheFirstRunAndCannotBeUninstalled()
		{
			LocalClient client = TestClient.Create();
			try
			{
				PluginInfo rss = client.PluginManager.GetPluginInfos().Single(p => p.Name == "RSS Reader");
				Assert.Equal(PluginState.Enabled, rss.State);
				// A plugin loaded from the program folder is refused by UninstallPlugin, which
				// returns false.
				Assert.False(client.PluginManager.UninstallPlugin(rss.Guid));
			}
			finally
			{
				client.Dispose();
			}
		}
	}
}
