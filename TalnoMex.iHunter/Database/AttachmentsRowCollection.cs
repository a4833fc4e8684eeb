using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using TalnoMex.iHunter.Database.MasterDataSetTableAdapters;

namespace TalnoMex.iHunter.Database
{
    #region Rows collection for table Attachments
    /// <summary>
    /// Represents the rows collection of MasterDataSet.Attachments table
    /// </summary>
    internal class AttachmentsRowCollection : ICollection<IAttachment>
    {
        private MasterDataSet.MessagesRow owner;
        private MasterDataSet.AttachmentsDataTable attachmentsTable;
        /// <summary>
        /// Initializes a new instance of AttachmentsRowCollection class
        /// </summary>
        public AttachmentsRowCollection(MasterDataSet.MessagesRow owner, MasterDataSet.AttachmentsDataTable attachmentsTable)
        {
            this.owner = owner;
            this.attachmentsTable = attachmentsTable;
        }
        /// <summary>
        /// Adds an attachment to the data table and save it to database
        /// </summary>
        public void Add(IAttachment item)
        {
            // The stored row gets a new Guid instead of item.Guid, and it is linked to the header
            // of the owner message passed to the constructor.
            MasterDataSet.AttachmentsRow attachmentsRow = attachmentsTable.AddAttachmentsRow(Guid.NewGuid(), ((MasterDataSet)attachmentsTable.DataSet).MessageHeaders.FindByGuid(owner.Guid), item.FileName, item.Size, item.RemoteUrl, item.LocalPath, item.Description);
            // Only this row is sent to the adapter, so any other pending changes in the table stay
            // unsaved.
            TableAdapterManager.Instance.AttachmentsTableAdapter.Update(attachmentsRow);
        }
        /// <summary>
        /// Removes all attachments from the data table and save it to database
        /// </summary>
        public void Clear()
        {
            // Rows are only marked as deleted here. The table-wide Update below sends every
            // pending change in the table, not just these deletions.
            foreach (MasterDataSet.AttachmentsRow row in this)
            {
                row.Delete();
            }
            TableAdapterManager.Instance.AttachmentsTableAdapter.Update(attachmentsTable);
        }
        /// <summary>
        /// Determines whether the collection contains a specific attachment
        /// </summary>
        public bool Contains(IAttachment item)
        {
            return attachmentsTable.FindByGuid(item.Guid) != null;
        }
        /// <summary>
        /// Copies all attachments to an array, starting from particular index in the array
        /// </summary>
        public void CopyTo(IAttachment[] array, int arrayIndex)
        {
            // The caller must supply an array with room from arrayIndex onward. Otherwise the
            // array indexer throws once it runs past the end, after some items are already copied.
            foreach (IAttachment attachment in this)
            {
                array[arrayIndex++] = attachment;
            }
        }
        /// <summary>
        /// Gets the number of attachments in the collection
        /// </summary>
        public int Count
        {
            get { return OwnerRows().Length; }
        }
        /// <summary>
        /// Determines whether the collection is read-only
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }
        /// <summary>
        /// Removes an attachment from the data table and save it to database
        /// </summary>
        public bool Remove(IAttachment item)
        {
            // A Guid that is not found yields false, and the database is left untouched.
            MasterDataSet.AttachmentsRow attachmentsRow = attachmentsTable.FindByGuid(item.Guid);
            if (attachmentsRow == null)
            {
                return false;
            }
            // Deletion only reaches the database through the following Update. The marked row
            // alone is not persisted.
            attachmentsRow.Delete();
            TableAdapterManager.Instance.AttachmentsTableAdapter.Update(attachmentsRow);
            return true;
        }
        /// <summary>
        /// Returns an enumerator that iterates through all attachments
        /// </summary>
        public IEnumerator<IAttachment> GetEnumerator()
        {
            // Only the owner's current rows are yielded, from a snapshot, so Clear can delete them
            // while it walks them.
            foreach (IAttachment attachmentsRow in OwnerRows())
            {
                yield return attachmentsRow;
            }
        }
        private System.Data.DataRow[] OwnerRows()
        {
            return attachmentsTable.Select(string.Format("MessageGuid = '{0}'", owner.Guid));
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    #endregion
}
