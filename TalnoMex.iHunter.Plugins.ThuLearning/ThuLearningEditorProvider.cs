/*
 * Plugin that supplies message editors: each request builds a new ThuLearningEditor, and the fixed
 * Guid below identifies this provider. ThuLearningChannelProvider reports that same Guid as its
 * new-message editor. Initialize and Dispose do nothing, and no configuration control is offered.
 */
using System;
using System.Windows.Forms;

namespace TalnoMex.iHunter.Plugins
{
    class ThuLearningEditorProvider : IEditorProvider
    {
        /// <summary>
        /// Static so the channel provider can name this editor without creating an instance.
        /// </summary>
        public static readonly Guid Guid = new Guid("3B07E46D-484C-42e7-922C-E5101D0FD622");

        #region IEditorProvider Members

        public IMessageEditor CreateEditorInstance()
        {
            return new ThuLearningEditor();
        }

        #endregion

        #region IPlugin Members

        /// <summary>
        /// The explicit implementation returns the static field, so both ways of reading the Guid
        /// give the same value.
        /// </summary>
        Guid IPlugin.Guid
        {
            get { return ThuLearningEditorProvider.Guid; }
        }



        public string Name
        {
            get { return "Thu Online Learning Message Editor"; }
        }

        public string Description
        {
            get
            {
                return "An Editor for posting/replying discussion or submiting homework on Thu Online Learning website.";
            }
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
