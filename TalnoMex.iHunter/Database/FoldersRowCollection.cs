using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using TalnoMex.iHunter.Database.MasterDataSetTableAdapters;

namespace TalnoMex.iHunter.Database
{
    #region Rows collection for table Folders
    /// <summary>
    /// Represents the rows collection of MasterDataSet.Folders table
    /// </summary>
    internal class FoldersRowCollection : ICollection<IFolder>
    {
        private MasterDataSet.FoldersRow owner;
        private MasterDataSet.FoldersDataTable foldersTable;
        /// <summary>
        /// Initializes a new instance of FoldersRowCollection class
        /// </summary>
        public FoldersRowCollection(MasterDataSet.FoldersRow owner, MasterDataSet.FoldersDataTable foldersTable)
        {
            this.owner = owner;
            this.foldersTable = foldersTable;
        }
        /// <summary>
        /// Adds a folder to the data table and save it to database
        /// </summary>
        public void Add(IFolder item)
        {
            // Names that both start with "[" and end with "]" are reserved for special folders and
            // are rejected before anything is stored. A null Name throws here instead.
            if (item.Name.StartsWith("[") && item.Name.EndsWith("]"))
            {
                throw new ArgumentException("Cannot insert special folder.");
            }
            // The new folder gets a fresh Guid and becomes a child of the owner row given to the
            // constructor.
            MasterDataSet.FoldersRow foldersRow = foldersTable.AddFoldersRow(Guid.NewGuid(), owner, item.Name, item.Settings);
            // The row is saved immediately, so an added folder persists without any further save
            // call.
            TableAdapterManager.Instance.FoldersTableAdapter.Update(foldersRow);
        }
        /// <summary>
        /// Removes all folders from the data table and save it to database
        /// </summary>
        public void Clear()
        {
            // Deletions are marked first and then written together by the single table Update.
            foreach (MasterDataSet.FoldersRow row in this)
            {
                row.Delete();
            }
            TableAdapterManager.Instance.FoldersTableAdapter.Update(foldersTable);
        }
        /// <summary>
        /// Determines whether the collection contains a specific folder
        /// </summary>
        public bool Contains(IFolder item)
        {
            return foldersTable.FindByGuid(item.Guid) != null;
        }
        /// <summary>
        /// Copies all folders to an array, starting from particular index in the array
        /// </summary>
        public void CopyTo(IFolder[] array, int arrayIndex)
        {
            foreach (IFolder folder in this)
            {
                array[arrayIndex++] = folder;
            }
        }
        /// <summary>
        /// Gets the number of folders in the collection
        /// </summary>
        public int Count
        {
            get { return owner.GetChildRows("FK_Folders_Folders").Length; }
        }
        /// <summary>
        /// Determines whether the collection is read-only
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }
        /// <summary>
        /// Removes a folder from the data table and save it to database
        /// </summary>
        public bool Remove(IFolder item)
        {
            // A folder that is not present returns false without touching the database.
            MasterDataSet.FoldersRow foldersRow = foldersTable.FindByGuid(item.Guid);
            if (foldersRow == null)
            {
                return false;
            }
            // Update must follow Delete. Until it does, the folder is gone from memory but still
            // stored.
            foldersRow.Delete();
            TableAdapterManager.Instance.FoldersTableAdapter.Update(foldersRow);
            return true;
        }
        /// <summary>
        /// Returns an enumerator that iterates through all folders
        /// </summary>
        public IEnumerator<IFolder> GetEnumerator()
        {
            // The owner's current subfolders are yielded as IFolder directly, so edits made through
            // them affect the live table rows.
            foreach (IFolder foldersRow in owner.GetChildRows("FK_Folders_Folders"))
            {
                yield return foldersRow;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    #endregion
}
