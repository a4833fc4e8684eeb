/*
 * Implements IFolder as a flat folder that keeps only its Guid, Name, Parent and Settings, while
 * every structural member answers empty or false, so it reports no messages, subfolders,
 * descendants, root or special status, whatever Parent holds.
 */
using System;
using System.Collections.Generic;

namespace TalnoMex.iHunter
{
    public class LocalFolder : IFolder
    {
        #region Constructors and Destructor
        public LocalFolder()
        {
        }
        #endregion  // Constructors and Destructor


        #region IFolder Members

        public bool IsAncestorOf(IFolder folder)
        {
            return false;
        }

        #endregion

        #region IBaseFolder Members

        public System.Guid Guid { get; set; }
        public string Name { get; set; }
        public IFolder Parent { get; set; }
        public string Settings { get; set; }

        #endregion

        #region IFolder Members

        ICollection<IMessage> IFolder.MessageHeaders
        {
            // A new zero-length array comes back on each get; being an array, the collection
            // rejects Add with NotSupportedException.
            get { return new IMessage[0]; }
        }

        ICollection<IFolder> IFolder.SubFolders
        {
            get { return new IFolder[0]; }
        }
        
        bool IFolder.IsRoot
        {
            get { return false; }
        }
        bool IFolder.IsSpecialFolder
        {
            get { return false; }
        }

        #endregion
    }
}
