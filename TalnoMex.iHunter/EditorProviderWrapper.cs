/*
 * Wraps an editor provider plugin so that an exception while creating an editor is reported
 * through the inherited ErrorOccur event, and the caller gets null instead of an exception.
 */
using System;
using System.Windows.Forms;


namespace TalnoMex.iHunter
{
    class EditorProviderWrapper : PluginWrapper, IEditorProvider
    {
        private IEditorProvider editorProvider = null;

        public EditorProviderWrapper(IEditorProvider editorProvider)
            : base(editorProvider)
        {
            this.editorProvider = editorProvider;
        }

        #region IEditorProvider 成员

        public IMessageEditor CreateEditorInstance()
        {
            try
            {
                return editorProvider.CreateEditorInstance();
            }
            catch (Exception e)
            {
                OnPluginError(e);
                // Callers must treat null as a failed creation.
                return null;
            }
        }

        #endregion
    }
}
