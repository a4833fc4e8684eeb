/*
 * Connects the RSS reader to the plugin host. It builds an RssChannel from stored channel settings
 * and supplies RssConfigDialog both as the channel editor and as the only new-channel wizard page.
 * Its fixed Guid, Name and Description give the provider its identity.
 */
using System;
using System.Windows.Forms;

namespace TalnoMex.iHunter.Plugins.RssReader {
	class RssChannelProvider : IChannelProvider {
		/// <summary>
		/// Backing delegate for ErrorOccur; this class never raises it.
		/// </summary>
		PluginErrorEventHandler pluginErrorEvent;

		#region IChannelProvider 成员

		public IChannel CreateChannelInstance(ChannelInfo info) {
			RssChannel instance = null;

			try {
				instance = new RssChannel(info.Settings);
			}
			catch {
				// Any failure in the constructor, such as malformed settings or a missing Uri
				// element, gives null instead of an exception.
				return null;
			}
			return instance;
		}

		public UserControl GetChannelConfigureEditor() {
			return new RssConfigDialog();
		}

		public UserControl[] GetNewChannelWizardPages() {
			UserControl[] pages = new UserControl[1];
			// Each call creates a new dialog, separate from the one that GetChannelConfigureEditor
			// returns.
			pages[0] = new RssConfigDialog();
			return pages;
		}

		public Guid Guid {
			// A fixed value, so every call returns the same Guid.
			get { return new Guid("3B07E46D-484C-42e7-922C-E5101D0FD620"); }
		}

		#endregion

		#region IPlugin 成员

		public void Initialize(IPluginClient client) {
		}

		public UserControl GetPluginConfigureEditor() {
			return null;
		}

		public event PluginErrorEventHandler ErrorOccur {
			add { pluginErrorEvent += value; }
			remove { pluginErrorEvent -= value; }
		}

		#endregion

		#region IDisposable 成员

		public void Dispose() {
		}

		#endregion

		#region IProvider 成员

		public string Name {
			get { return "RSS Reader"; }
		}

		public string Description {
			get { return "An RSS reed reader"; }
		}

		public Guid NewMesssageEditorGuid {
			get { return Guid.Empty; }
		}

		#endregion
	}
}
