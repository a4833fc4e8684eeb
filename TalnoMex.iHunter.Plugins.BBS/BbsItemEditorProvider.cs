/*
 * A plugin that hands out a new BbsItemEditor on each CreateEditorInstance call and identifies
 * itself by a fixed Guid. Post.ToMessage stores that Guid as a message's EditorGuid. Initialize,
 * GetPluginConfigureEditor and Dispose do nothing, since it has no settings or resources.
 */
using System;
using System.Windows.Forms;

namespace TalnoMex.iHunter.Plugins.BBS
{
    /// <summary>
    /// Gives a new BbsItemEditor on each call; posts and mails of the BBS channels name it as their
    /// editor.
    /// </summary>
    public class BbsItemEditorProvider : IEditorProvider
    {
        /// <summary>
        /// This is static so Post can use it without an instance. The explicit IPlugin.Guid returns
        /// the same field, so the two ids cannot differ.
        /// </summary>
        public static readonly Guid Guid = new Guid("3F1BCDC9-F402-448E-BBE2-785F94CAD5BD");

        #region IEditorProvider Members

        public IMessageEditor CreateEditorInstance()
        {
            return new BbsItemEditor();
        }

        #endregion

        #region IPlugin Members

        Guid IPlugin.Guid
        {
            get { return BbsItemEditorProvider.Guid; }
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
            get { return "BBS Post Editor"; }
        }

        public string Description
        {
            get { return "An editor to write Term BBS posts and mails"; }
        }
    }
}
