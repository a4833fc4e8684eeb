/*
 * Wraps a viewer provider plugin so that an exception while creating a viewer is reported through
 * the inherited ErrorOccur event, and null is returned instead of throwing.
 */
using System;
using System.Windows.Forms;


namespace TalnoMex.iHunter
{
    class ViewerProviderWrapper : PluginWrapper, IViewerProvider
    {
        private IViewerProvider viewerProvider = null;

        public ViewerProviderWrapper(IViewerProvider viewerProvider)
            : base(viewerProvider)
        {
            this.viewerProvider = viewerProvider;
        }

        #region IViewerProvider 成员

        public IMessageViewer CreateViewerInstance()
        {
            try
            {
                return viewerProvider.CreateViewerInstance();
            }
            catch (Exception e)
            {
                OnPluginError(e);
                // Callers must check for null before using the viewer.
                return null;
            }
        }

        #endregion
    }
}
