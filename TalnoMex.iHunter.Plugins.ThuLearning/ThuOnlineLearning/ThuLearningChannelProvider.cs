/*
 * Plugin that creates channels for the THU Online Learning site from stored channel settings. It
 * offers a ThuLearningConfigDialog both for editing an existing channel and as the only
 * new-channel wizard page, and it names ThuLearningEditorProvider's Guid as the editor for new
 * messages.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace TalnoMex.iHunter.Plugins.ThuOnlineLearning
{
	class ThuLearningChannelProvider : IChannelProvider
	{
		#region IChannelProvider Members

		public IChannel CreateChannelInstance(ChannelInfo info)
		{
			// Any exception while building the channel from info.Settings, including one from a
			// null info, is swallowed and null is returned instead.
			try
			{
				return new ThuLearningChannel(info.Settings);
			}
			catch
			{
				return null;
			}
		}

		public System.Windows.Forms.UserControl GetChannelConfigureEditor()
		{
			return new ThuLearningConfigDialog();
		}

		public System.Windows.Forms.UserControl[] GetNewChannelWizardPages()
		{
			// This is a fresh dialog, separate from the one GetChannelConfigureEditor returns.
			return new UserControl[] { new ThuLearningConfigDialog() };
		}

		public Guid NewMesssageEditorGuid
		{
			get { return ThuLearningEditorProvider.Guid; }
		}

		#endregion

		#region IPlugin Members

		public Guid Guid
		{
			// A new Guid is parsed on each read, but always from the same string, so the value
			// never changes.
			get { return new Guid("3B07E46D-484C-42e7-922C-E5101D0FD621"); }
		}

		public string Name
		{
			get { return "THU Online Learning"; }
		}

		public string Description
		{
			get { return "A plugin for accessing information on THU Online Learning Website."; }
		}

		public void Initialize(IPluginClient client)
		{
		}

		public UserControl GetPluginConfigureEditor()
		{
			return null;
		}

		public event PluginErrorEventHandler ErrorOccur;

		#endregion

		#region IDisposable Members
		public void Dispose()
		{
		}

		#endregion
	}
}
