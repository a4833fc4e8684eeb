using System;
using System.Windows.Forms;

using TalnoMex.iHunter.UI;

namespace TalnoMex.iHunter
{
    /// <summary>
    /// Wraps a channel plugin so that its exceptions go to OnPluginError and the caller gets a
    /// fallback value instead of the exception.
    /// </summary>
    class ChannelProviderWrapper : PluginWrapper, IChannelProvider
    {
        private IChannelProvider channelProvider;

        public ChannelProviderWrapper(IChannelProvider channelProvider)
            : base(channelProvider)
        {
            this.channelProvider = channelProvider;
        }

        /// <summary>
        /// Create a channel instance for specified channel info
        /// </summary>
        /// <param name="channelInfo">Channel info</param>
        /// <returns>Channel instance. Null if plugin error.</returns>
        public IChannel CreateChannelInstance(ChannelInfo channelInfo)
        {
            try
            {
                return channelProvider.CreateChannelInstance(channelInfo);
            }
            catch (Exception e)
            {
                // plugin generates an exception
                this.OnPluginError(e);
                // Callers must handle null, since this is the value returned after any plugin
                // exception.
                return null;
            }
        }

        /// <summary>
        /// Get channel configuration editor UI
        /// </summary>
        /// <returns>UI instance</returns>
        public UserControl GetChannelConfigureEditor()
        {
            try
            {
                return channelProvider.GetChannelConfigureEditor();
            }
            catch (Exception e)
            {
                // plugin generates an exception
                this.OnPluginError(e);
                // Null here means the plugin threw, not only that it has no editor.
                return null;
            }
        }

        /// <summary>
        /// Get new channel wizard UI pages
        /// </summary>
        /// <returns>List of UI instances</returns>
        public UserControl[] GetNewChannelWizardPages()
        {
            try
            {
                return channelProvider.GetNewChannelWizardPages();
            }
            catch (Exception e)
            {
                // plugin generates an exception
                this.OnPluginError(e);
                // The array itself is null after a plugin exception, not empty.
                return null;
            }
        }

        /// <summary>
        /// Get the guid of message editor to be used for sending new message.
        /// </summary>
        public Guid NewMesssageEditorGuid
        {
            get
            {
                try
                {
                    return channelProvider.NewMesssageEditorGuid;
                }
                catch (Exception e)
                {
                    // plugin generates an exception
                    this.OnPluginError(e);
                    // Falls back to the built-in HTML editor so that sending a new message still
                    // has an editor.
                    return HtmlEditorProvider.Guid;
                }
            }
        }
    }
}
