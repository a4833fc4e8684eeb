using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Xml;
using TalnoMex.iHunter.Core;
using TalnoMex.iHunter.Database.MasterDataSetTableAdapters;

namespace TalnoMex.iHunter.Database
{
    #region Rows collection for table Messages
    /// <summary>
    /// Represents the rows collection of MasterDataSet.Messages table
    /// </summary>
    internal class MessagesRowCollection : ICollection<IMessage>
    {
        private MasterDataSet.FoldersRow owner;
        private MasterDataSet.MessagesDataTable messagesTable;
        /// <summary>
        /// Initializes a new instance of MessagesRowCollection class
        /// </summary>
        public MessagesRowCollection(MasterDataSet.FoldersRow owner, MasterDataSet.MessagesDataTable messagesTable)
        {
            this.owner = owner;
            this.messagesTable = messagesTable;
        }
        /// <summary>
        /// Adds a messages to the data table and save it to database
        /// </summary>
        public void Add(IMessage item)
        {
            // Custom fields are stored as one XML string of the form
            // <CustomFields><Key>Value</Key>...</CustomFields>, so every key must be a valid XML
            // element name, or CreateElement throws before anything is saved.
            XmlDocument customFieldsDocument = new XmlDocument();
            XmlElement customFieldsElement = customFieldsDocument.CreateElement("CustomFields");
            customFieldsDocument.AppendChild(customFieldsElement);
            foreach (KeyValuePair<string, string> customField in item.CustomFields)
            {
                XmlElement customFieldElement = customFieldsDocument.CreateElement(customField.Key);
                customFieldElement.InnerText = customField.Value;
                customFieldsElement.AppendChild(customFieldElement);
            }
            // A fresh Guid is generated for each stored row; item.Guid is not copied. Contains and
            // Remove look rows up by Guid, so they match the stored row itself rather than the
            // object that was passed in.
            MasterDataSet.MessagesRow messagesRow = messagesTable.AddMessagesRow(Guid.NewGuid(), owner, item.ChannelGuid, item.Read, item.Title, item.PublishTime, item.UpdateTime, item.Author, item.Category, customFieldsDocument.OuterXml, item.ReplyGuid, item.Content, item.Receiver);
            // The message row is saved before its attachments are added, because each attachment
            // row refers to this message as its owner.
            TableAdapterManager.Instance.MessagesTableAdapter.Update(messagesRow);
            // Each attachment added through this collection is saved at once. A failure partway
            // leaves the message and the earlier attachments already stored.
            ICollection<IAttachment> attachments = messagesRow.Attachments;
            foreach (IAttachment attachment in item.Attachments)
            {
                attachments.Add(attachment);
            }
        }
        /// <summary>
        /// Removes all messages from the data table and save it to database
        /// </summary>
        public void Clear()
        {
            // Delete only marks each row. The single Update below then commits all the marked
            // deletions in one call.
            foreach (MasterDataSet.MessagesRow row in this)
            {
                row.Delete();
            }
            TableAdapterManager.Instance.MessagesTableAdapter.Update(messagesTable);
        }
        /// <summary>
        /// Determines whether the collection contains a specific message
        /// </summary>
        public bool Contains(IMessage item)
        {
            return messagesTable.FindByGuid(item.Guid) != null;
        }
        /// <summary>
        /// Copies all messages to an array, starting from particular index in the array
        /// </summary>
        public void CopyTo(IMessage[] array, int arrayIndex)
        {
            foreach (IMessage message in this)
            {
                array[arrayIndex++] = message;
            }
        }
        /// <summary>
        /// Gets the number of messages in the collection
        /// </summary>
        public int Count
        {
            get { return messagesTable.Count; }
        }
        /// <summary>
        /// Determines whether the collection is read-only
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }
        /// <summary>
        /// Removes a message from the data table and save it to database
        /// </summary>
        public bool Remove(IMessage item)
        {
            // A Guid not in the table returns false, and nothing is written to the database.
            MasterDataSet.MessagesRow messagesRow = messagesTable.FindByGuid(item.Guid);
            if (messagesRow == null)
            {
                return false;
            }
            // Delete marks the row, and Update writes the deletion. Without the Update, the row
            // would only disappear from memory.
            messagesRow.Delete();
            TableAdapterManager.Instance.MessagesTableAdapter.Update(messagesRow);
            return true;
        }
        /// <summary>
        /// Returns an enumerator that iterates through all messages
        /// </summary>
        public IEnumerator<IMessage> GetEnumerator()
        {
            // Typed rows are yielded directly as IMessage, so callers get the live rows rather
            // than copies.
            foreach (MasterDataSet.MessagesRow messagesRow in messagesTable)
            {
                yield return messagesRow;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    #endregion
}
