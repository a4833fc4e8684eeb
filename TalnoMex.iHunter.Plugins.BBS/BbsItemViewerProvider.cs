/*
 * Plugin entry that gives the host viewers for BBS items. Each CreateViewerInstance call builds a
 * fresh BbsItemViewer. The provider keeps no state, so Initialize and Dispose do nothing and it
 * offers no configuration editor.
 */
using System;
using System.Windows.Forms;


namespace TalnoMex.iHunter.Plugins.BBS
{
    public class BbsItemViewerProvider : IViewerProvider
    {
        #region IViewerProvider Members

        public IMessageViewer CreateViewerInstance()
        {
            return new BbsItemViewer();
        }

        #endregion

        #region IPlugin Members

        public Guid Guid
        {
            // A new Guid is built on each read, but from a fixed string, so every read compares
            // equal.
            get { return new Guid("{751B6808-5676-43b6-B9B7-B167CF9743F4}"); }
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

        public string Name
        {
            get { return "BBS Post Viewer"; }
        }

        public string Description
        {
            get { return "A viewer to display Term BBS content"; }
        }
    }
}
