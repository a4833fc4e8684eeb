/*
 * Plugin entry point that builds RSS channels from settings strings and supplies their user
 * interface. The same configuration dialog type is used both to edit a channel and as the single
 * page of the new-channel wizard. Messages are shown with the HTML viewer. No editors for new
 * messages or replies are offered, which fits channels that can only download.
 */
using System;

using TalnoMex.iHunter.Common;
using TalnoMex.iHunter.UI;
using TalnoMex.iHunter.Core;
using System.Windows.Forms;
using System.Xml.XPath;

namespace TalnoMex.iHunter.RssReader
{
	internal class RssChannelProvider : IChannelProvider
	{
        #region IChannelProvider members

        /// <summary>
        /// Any exception from parsing the settings, such as malformed XML or a missing Uri element,
        /// yields null rather than propagating to the caller.
        /// </summary>
        public IChannel CreateChannelInstance(string settings)
        {
            IChannel channel = null;
            try
            {
                channel = new RssChannel (settings);
            }
            catch
            {
                return null;
            }
            return channel;
        }

        public UserControl GetInstanceConfigureEditor()
        {
            return new RssConfigDialog ();
        }

        public UserControl[] GetNewInstanceWizardPages()
        {
            return new UserControl[]{new RssConfigDialog()};
        }

        public Type MessageViewerType
        {
            get{ return typeof(HtmlMessageViewer);}
        }

        public Type NewMessageEditorType
        {
            get{return null;}
        }

        public Type ReplyMessageEditorType
        {
            get{ return null;}
        }

        public XPathNavigator ContextualCommands
        {
            get { return null; }
        }

        #endregion //IChannelProvider members

        #region IPlugin members

        public Guid Guid
        {
            // Every call builds the same fixed value, so the host always sees one stable identity
            // for this plugin.
            get { return new Guid("3B07E46D-484C-42e7-922C-E5101D0FD620"); }

        }

        public void Initialize(IPluginClient client)
        {
 
        }

        public UserControl GetPluginConfigureEditor()
        {
            return null;
        }

        /// <summary>
        /// Declared to satisfy the plugin interface; nothing in this class raises it.
        /// </summary>
        public event PluginErrorEventHandler ErrorOccur;

        public void Dispose()
        {
        }

        #endregion //IPlugin members
    }
}
