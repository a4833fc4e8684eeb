/*
 * Plugin that creates BBS channels and tells the host which viewer and editor types handle BBS
 * items. Initialize creates one DataSet, and every channel built after it shares that DataSet, so
 * Initialize must run before either CreateChannelInstance overload. The two overloads differ only
 * in taking raw settings or the Settings of a ChannelInfo. Any exception from building a channel
 * is caught and returned as a null channel, so callers must check for null.
 */
using System;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Data;


namespace TalnoMex.iHunter.Plugins.BBS
{
	public class BbsPlugin : IChannelProvider
	{
		private DataSet dataSet;

		#region IChannelProvider Members

		public IChannel CreateChannelInstance(string settings)
		{
			try
			{
				return new BbsChannel(settings, dataSet);
			}
			catch
			{
				return null;
			}
		}

		public UserControl GetChannelConfigureEditor()
		{
			return new BbsChannelConfigureControl();
		}

		public UserControl[] GetNewChannelWizardPages()
		{
			// Each call builds a new configure control, separate from the one
			// GetChannelConfigureEditor returns.
			return new UserControl[]
				{
					new BbsChannelConfigureControl()
				};
		}

		#endregion

		#region Viewer and Editor Types

		public Type MessageViewerType
		{
			get
			{
				return typeof(BbsItemViewer);
			}
		}

		public Type NewMessageEditorType
		{
			get
			{
				return typeof(BbsItemEditor);
			}
		}

		/// <summary>
		/// Replies use the same editor type as new messages.
		/// </summary>
		public Type ReplyMessageEditorType
		{
			get
			{
				return typeof(BbsItemEditor);
			}
		}

		public Guid NewMesssageEditorGuid
		{
			get
			{
				return BbsItemEditorProvider.Guid;
			}
		}

		public XPathNavigator ContextualCommands
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region IPlugin Members

		public System.Guid Guid
		{
			get
			{
				return new Guid("402623EE-37C1-48f8-8B65-F6AEFB17B9BE");
			}
		}

		public void Initialize(IPluginClient client)
		{
			// Calling Initialize again replaces the DataSet, but channels created earlier still
			// hold the old one.
			this.dataSet = new System.Data.DataSet();
		}

		public System.Windows.Forms.UserControl GetPluginConfigureEditor()
		{
			return null;
		}

		public event PluginErrorEventHandler ErrorOccur;

		public string Name
		{
			get
			{
				return "BBS Client";
			}
		}

		public string Description
		{
			get
			{
				return "Getting posts and mails from Term BBS";
			}
		}

		#endregion
		#region IDisposable Members

		public void Dispose()
		{	
		}

		#endregion

		#region IChannelProvider Members

		public IChannel CreateChannelInstance(ChannelInfo info)
		{
			try
			{
				return new BbsChannel(info.Settings, dataSet);
			}
			catch
			{
				return null;
			}	
		}
		#endregion

	}
}
