/*
 * Typed tables and rows for MasterDataSet. Each table except Filters derives from TypedTable,
 * defines its columns in InitClass and creates its own row class in NewRowFromBuilder, so NewRow
 * and Rows.Find return that class. Row properties cast the stored value directly; nullable columns
 * map DBNull to null on read and null to DBNull on write. Folders form a tree through ParentGuid,
 * with the special folders found by name under Root. MessageHeaders and Messages share one column
 * list: header rows leave out the body, and full rows keep their custom fields as XML.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TalnoMex.iHunter.Database
{
	public partial class MasterDataSet
	{
		public delegate void AttachmentsRowChangeEventHandler(object sender, AttachmentsRowChangeEvent e);

		public delegate void FiltersRowChangeEventHandler(object sender, FiltersRowChangeEvent e);

		/// <summary>
		/// Carries the affected row and the DataRowAction for the typed row events.
		/// </summary>
		public class AttachmentsRowChangeEvent : EventArgs
		{
			public AttachmentsRowChangeEvent(AttachmentsRow row, DataRowAction action)
			{
				this.Row = row;
				this.Action = action;
			}

			public AttachmentsRow Row { get; private set; }
			public DataRowAction Action { get; private set; }
		}

		public class FiltersRowChangeEvent : EventArgs
		{
			public FiltersRowChangeEvent(FiltersRow row, DataRowAction action)
			{
				this.Row = row;
				this.Action = action;
			}

			public FiltersRow Row { get; private set; }
			public DataRowAction Action { get; private set; }
		}

		/// <summary>
		/// Each getter casts the value directly, so reading a column that holds DBNull throws
		/// InvalidCastException.
		/// </summary>
		public class AttachmentsRow : DataRow, IAttachment
		{
			internal AttachmentsRow(DataRowBuilder rb)
				: base(rb)
			{
			}

			public Guid Guid
			{
				get { return (Guid)this["Guid"]; }
				set { this["Guid"] = value; }
			}

			public Guid MessageGuid
			{
				get { return (Guid)this["MessageGuid"]; }
				set { this["MessageGuid"] = value; }
			}

			public string FileName
			{
				get { return (string)this["FileName"]; }
				set { this["FileName"] = value; }
			}

			public long Size
			{
				get { return (long)this["Size"]; }
				set { this["Size"] = value; }
			}

			public string RemoteUrl
			{
				get { return (string)this["RemoteUrl"]; }
				set { this["RemoteUrl"] = value; }
			}

			public string LocalPath
			{
				get { return (string)this["LocalPath"]; }
				set { this["LocalPath"] = value; }
			}

			public string Description
			{
				get { return (string)this["Description"]; }
				set { this["Description"] = value; }
			}
		}

		public class ChannelsDataTable : TypedTable<ChannelsRow>
		{
			public ChannelsDataTable()
				: base("Channels")
			{
			}

			/// <summary>
			/// The order here is the column order that TableAdapterBase uses in its SELECT and
			/// INSERT lists and when it copies reader values by index.
			/// </summary>
			protected override void InitClass()
			{
				AddColumn("Guid", typeof(Guid), false);
				AddColumn("ProviderGuid", typeof(Guid), false);
				AddColumn("FolderGuid", typeof(Guid), false);
				AddColumn("Name", typeof(string), false);
				AddColumn("UpdateTime", typeof(DateTime), false);
				AddColumn("RefreshExists", typeof(int), false);
				AddColumn("Settings", typeof(string), true);
			}

			public ChannelsRow NewChannelsRow()
			{
				return NewTypedRow();
			}

			public void AddChannelsRow(ChannelsRow row)
			{
				this.Rows.Add(row);
			}

			/// <summary>
			/// DataTable.NewRow calls this, which is why NewTypedRow and the casts to ChannelsRow
			/// succeed.
			/// </summary>
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ChannelsRow(builder);
			}
		}

		public class ChannelsRow : DataRow
		{
			internal ChannelsRow(DataRowBuilder rb)
				: base(rb)
			{
			}

			public Guid Guid
			{
				get { return (Guid)this["Guid"]; }
				set { this["Guid"] = value; }
			}

			public Guid ProviderGuid
			{
				get { return (Guid)this["ProviderGuid"]; }
				set { this["ProviderGuid"] = value; }
			}

			public Guid FolderGuid
			{
				get { return (Guid)this["FolderGuid"]; }
				set { this["FolderGuid"] = value; }
			}

			public string Name
			{
				get { return (string)this["Name"]; }
				set { this["Name"] = value; }
			}

			public DateTime UpdateTime
			{
				get { return (DateTime)this["UpdateTime"]; }
				set { this["UpdateTime"] = value; }
			}

			public int RefreshExists
			{
				get { return (int)this["RefreshExists"]; }
				set { this["RefreshExists"] = value; }
			}

			public string Settings
			{
				// The cast to object in the setter is needed because string and DBNull have no
				// common type for ??.
				get { return this.IsNull("Settings") ? null : (string)this["Settings"]; }
				set { this["Settings"] = (object)value ?? DBNull.Value; }
			}
		}

		public partial class FiltersDataTable
		{
			/// <summary>
			/// The base handlers run first; the typed event is raised only when a handler is
			/// attached, and the cast holds because NewRowFromBuilder creates FiltersRow.
			/// </summary>
			protected override void OnRowChanged(DataRowChangeEventArgs e)
			{
				base.OnRowChanged(e);
				if (this.FiltersRowChanged != null)
				{
					this.FiltersRowChanged(this, new FiltersRowChangeEvent((FiltersRow)e.Row, e.Action));
				}
			}

			protected override void OnRowChanging(DataRowChangeEventArgs e)
			{
				base.OnRowChanging(e);
				if (this.FiltersRowChanging != null)
				{
					this.FiltersRowChanging(this, new FiltersRowChangeEvent((FiltersRow)e.Row, e.Action));
				}
			}

			protected override void OnRowDeleted(DataRowChangeEventArgs e)
			{
				base.OnRowDeleted(e);
				if (this.FiltersRowDeleted != null)
				{
					this.FiltersRowDeleted(this, new FiltersRowChangeEvent((FiltersRow)e.Row, e.Action));
				}
			}

			protected override void OnRowDeleting(DataRowChangeEventArgs e)
			{
				base.OnRowDeleting(e);
				if (this.FiltersRowDeleting != null)
				{
					this.FiltersRowDeleting(this, new FiltersRowChangeEvent((FiltersRow)e.Row, e.Action));
				}
			}

			/// <summary>
			/// Columns are built by hand here; the last argument of the UniqueConstraint makes Guid
			/// the primary key, and Settings keeps the default that allows DBNull.
			/// </summary>
			private void InitClass()
			{
				this.columnGuid = new DataColumn("Guid", typeof(Guid), null, MappingType.Element);
				this.columnProviderGuid = new DataColumn("ProviderGuid", typeof(Guid), null, MappingType.Element);
				this.columnEnabled = new DataColumn("Enabled", typeof(bool), null, MappingType.Element);
				this.columnSettings = new DataColumn("Settings", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnGuid);
				this.Columns.Add(this.columnProviderGuid);
				this.Columns.Add(this.columnEnabled);
				this.Columns.Add(this.columnSettings);
				this.Constraints.Add(new UniqueConstraint("Constraint1", new DataColumn[] { this.columnGuid }, true));
				this.columnProviderGuid.AllowDBNull = false;
				this.columnEnabled.AllowDBNull = false;
			}

			public int Count
			{
				get { return this.Rows.Count; }
			}

			public virtual System.Collections.IEnumerator GetEnumerator()
			{
				return this.Rows.GetEnumerator();
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new FiltersRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(FiltersRow);
			}
		}

		/// <summary>
		/// Has no typed properties, so its values are read through the DataRow indexer by column
		/// name.
		/// </summary>
		public class FiltersRow : DataRow
		{
			internal FiltersRow(DataRowBuilder rb)
				: base(rb)
			{
			}
		}

		public class FoldersDataTable : TypedTable<FoldersRow>
		{
			public FoldersDataTable()
				: base("Folders")
			{
			}

			protected override void InitClass()
			{
				AddColumn("Guid", typeof(Guid), false);
				// A null ParentGuid marks Root.
				AddColumn("ParentGuid", typeof(Guid), true);
				AddColumn("Name", typeof(string), false);
				AddColumn("Settings", typeof(string), true);
			}

			public FoldersRow NewFoldersRow()
			{
				return NewTypedRow();
			}

			public void AddFoldersRow(FoldersRow row)
			{
				this.Rows.Add(row);
			}

			/// <summary>
			/// parentFoldersRowByFK_Folders_Folders is dereferenced, so it must not be null; this
			/// overload cannot add Root, which needs SetParentGuidNull and the other AddFoldersRow.
			/// </summary>
			public FoldersRow AddFoldersRow(Guid Guid, FoldersRow parentFoldersRowByFK_Folders_Folders, string Name, string Settings)
			{
				FoldersRow row = NewFoldersRow();
				row.Guid = Guid;
				row.ParentGuid = parentFoldersRowByFK_Folders_Folders.Guid;
				row.Name = Name;
				row.Settings = Settings;
				this.Rows.Add(row);
				return row;
			}

			/// <summary>
			/// The one folder without a parent.
			/// </summary>
			public FoldersRow Root
			{
				get
				{
					// Deleted rows are skipped before IsParentGuidNull because reading a deleted
					// row's value throws; the && short-circuits on them. The first match in table
					// order is returned, null if none.
					foreach (FoldersRow row in this)
					{
						if (row.RowState != DataRowState.Deleted && row.IsParentGuidNull())
						{
							return row;
						}
					}
					return null;
				}
			}

			public FoldersRow Inbox
			{
				get { return GetSpecialFolder("[Inbox]"); }
			}

			public FoldersRow Outbox
			{
				get { return GetSpecialFolder("[Outbox]"); }
			}

			public FoldersRow Drafts
			{
				get { return GetSpecialFolder("[Drafts]"); }
			}

			public FoldersRow SentItems
			{
				get { return GetSpecialFolder("[Sent]"); }
			}

			public FoldersRow DeletedItems
			{
				get { return GetSpecialFolder("[Deleted]"); }
			}

			// The special folders are the children of Root that CreateDataBase names.
			private FoldersRow GetSpecialFolder(string name)
			{
				// Root must exist, or this throws NullReferenceException. Names compare exactly,
				// so "[inbox]" does not match "[Inbox]".
				foreach (FoldersRow row in Root.GetChildRows("FK_Folders_Folders"))
				{
					if (row.Name == name)
					{
						return row;
					}
				}
				return null;
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new FoldersRow(builder);
			}
		}

		public class FoldersRow : DataRow, IFolder
		{
			internal FoldersRow(DataRowBuilder rb)
				: base(rb)
			{
			}

			public Guid Guid
			{
				get { return (Guid)this["Guid"]; }
				set { this["Guid"] = value; }
			}

			/// <summary>
			/// Throws InvalidCastException on Root; check IsParentGuidNull first, as Parent does.
			/// </summary>
			public Guid ParentGuid
			{
				get { return (Guid)this["ParentGuid"]; }
				set { this["ParentGuid"] = value; }
			}

			public string Name
			{
				get { return (string)this["Name"]; }
				set { this["Name"] = value; }
			}

			public string Settings
			{
				get { return this.IsNull("Settings") ? null : (string)this["Settings"]; }
				set { this["Settings"] = (object)value ?? DBNull.Value; }
			}

			public bool IsParentGuidNull()
			{
				return this.IsNull("ParentGuid");
			}

			public void SetParentGuidNull()
			{
				this["ParentGuid"] = DBNull.Value;
			}

			public ChannelsRow[] GetChannelsRows()
			{
				// The array cast holds because TypedTable.GetRowType reports ChannelsRow, so
				// GetChildRows creates an array of that type.
				return (ChannelsRow[])this.GetChildRows("FK_Folders_Channels");
			}

			public IFolder Parent
			{
				// Null for Root, and also null when no row in this table has the parent's Guid.
				get { return IsParentGuidNull() ? null : ((FoldersDataTable)this.Table).FindByGuid(ParentGuid); }
			}

			public ICollection<IMessage> MessageHeaders
			{
				// The array converts to ICollection<IMessage> through array covariance; it is a
				// fixed-size snapshot, so Add throws NotSupportedException.
				get { return (MessageHeadersRow[])this.GetChildRows("FK_Folders_Messages"); }
			}

			public ICollection<IFolder> SubFolders
			{
				get { return new FoldersRowCollection(this, (FoldersDataTable)this.Table); }
			}

			public bool IsRoot
			{
				get { return IsParentGuidNull(); }
			}

			/// <summary>
			/// Root and the folders whose names are in brackets, as CreateDataBase names them.
			/// </summary>
			public bool IsSpecialFolder
			{
				// "[Inbox]" is special and "Inbox" is not.
				get { return Name.StartsWith("[") && Name.EndsWith("]"); }
			}

			/// <summary>
			/// True when item is this folder or lies below it, so that a message right in Outbox
			/// is sent and a channel right in Inbox downloads.
			/// </summary>
			public bool IsAncestorOf(IFolder item)
			{
				// Walks up from item itself, so a folder counts as its own ancestor.
				// Outbox.IsAncestorOf(Inbox) visits Inbox, then Root, then null and returns false;
				// a folder below Outbox reaches Outbox and returns true.
				for (IFolder folder = item; folder != null; folder = folder.Parent)
				{
					if (folder.Guid == this.Guid)
					{
						return true;
					}
				}
				return false;
			}
		}

		public class GlobalSettingsDataTable : TypedTable<GlobalSettingsRow>
		{
			public GlobalSettingsDataTable()
				: base("GlobalSettings")
			{
			}

			protected override void InitClass()
			{
				AddColumn("Guid", typeof(Guid), false);
				AddColumn("Settings", typeof(string), true);
			}

			public GlobalSettingsRow NewGlobalSettingsRow()
			{
				return NewTypedRow();
			}

			public void AddGlobalSettingsRow(GlobalSettingsRow row)
			{
				this.Rows.Add(row);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new GlobalSettingsRow(builder);
			}
		}

		public class GlobalSettingsRow : DataRow
		{
			internal GlobalSettingsRow(DataRowBuilder rb)
				: base(rb)
			{
			}

			public Guid Guid
			{
				get { return (Guid)this["Guid"]; }
				set { this["Guid"] = value; }
			}

			public string Settings
			{
				get { return this.IsNull("Settings") ? null : (string)this["Settings"]; }
				set { this["Settings"] = (object)value ?? DBNull.Value; }
			}
		}

		/// <summary>
		/// The columns of the Messages table that MessageHeaders and Messages share.
		/// </summary>
		private static void AddMessageColumns(Func<string, Type, bool, DataColumn> add, bool withBody)
		{
			// Fill, Update and MessagesTableAdapter.Insert all rely on this order. With the body
			// the table has 17 columns; without it Content, CustomFields, ViewerGuid and
			// EditorGuid are left out, giving the 13 header columns.
			add("Guid", typeof(Guid), false);
			add("FolderGuid", typeof(Guid), false);
			add("ChannelGuid", typeof(Guid), false);
			add("Read", typeof(bool), false);
			add("Title", typeof(string), false);
			add("PublishTime", typeof(DateTime), false);
			add("UpdateTime", typeof(DateTime), false);
			add("Author", typeof(string), false);
			add("Category", typeof(string), false);
			if (withBody)
			{
				add("Content", typeof(string), true);
				add("CustomFields", typeof(string), true);
			}
			add("ReplyGuid", typeof(Guid), false);
			add("Receiver", typeof(string), true);
			if (withBody)
			{
				add("ViewerGuid", typeof(Guid), false);
				add("EditorGuid", typeof(Guid), false);
			}
			add("HashCode", typeof(int), false);
			add("OriginalFolderGuid", typeof(Guid), false);
		}

		public class MessageHeadersDataTable : TypedTable<MessageHeadersRow>
		{
			public MessageHeadersDataTable()
				: base("MessageHeaders")
			{
			}

			protected override void InitClass()
			{
				// AddColumn is passed as the Func, so each add call creates a column on this
				// table.
				AddMessageColumns(AddColumn, false);
			}

			public MessageHeadersRow NewMessageHeadersRow()
			{
				return NewTypedRow();
			}

			public void AddMessageHeadersRow(MessageHeadersRow row)
			{
				this.Rows.Add(row);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new MessageHeadersRow(builder);
			}
		}

		public class MessagesDataTable : TypedTable<MessagesRow>
		{
			public MessagesDataTable()
				: base("Messages")
			{
			}

			protected override void InitClass()
			{
				AddMessageColumns(AddColumn, true);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new MessagesRow(builder);
			}
		}

		/// <summary>
		/// A stored message; MessageHeadersRow and MessagesRow read it from the same table.
		/// </summary>
		public abstract class MessageRowBase : DataRow, IMessage
		{
			protected MessageRowBase(DataRowBuilder rb)
				: base(rb)
			{
			}

			public Guid Guid
			{
				get { return (Guid)this["Guid"]; }
				set { this["Guid"] = value; }
			}

			public Guid FolderGuid
			{
				get { return (Guid)this["FolderGuid"]; }
				set { this["FolderGuid"] = value; }
			}

			public Guid ChannelGuid
			{
				get { return (Guid)this["ChannelGuid"]; }
				set { this["ChannelGuid"] = value; }
			}

			public bool Read
			{
				get { return (bool)this["Read"]; }
				set { this["Read"] = value; }
			}

			public string Title
			{
				get { return (string)this["Title"]; }
				set { this["Title"] = value; }
			}

			public DateTime PublishTime
			{
				get { return (DateTime)this["PublishTime"]; }
				set { this["PublishTime"] = value; }
			}

			public DateTime UpdateTime
			{
				get { return (DateTime)this["UpdateTime"]; }
				set { this["UpdateTime"] = value; }
			}

			public string Author
			{
				get { return (string)this["Author"]; }
				set { this["Author"] = value; }
			}

			public string Category
			{
				get { return (string)this["Category"]; }
				set { this["Category"] = value; }
			}

			public Guid ReplyGuid
			{
				get { return (Guid)this["ReplyGuid"]; }
				set { this["ReplyGuid"] = value; }
			}

			public string Receiver
			{
				get { return this.IsNull("Receiver") ? null : (string)this["Receiver"]; }
				set { this["Receiver"] = (object)value ?? DBNull.Value; }
			}

			public int HashCode
			{
				get { return (int)this["HashCode"]; }
				set { this["HashCode"] = value; }
			}

			public Guid OriginalFolderGuid
			{
				get { return (Guid)this["OriginalFolderGuid"]; }
				set { this["OriginalFolderGuid"] = value; }
			}

			public IFolder Folder
			{
				// Looks the folder up in the shared Instance, not in this row's own data set, so a
				// message read into a standalone table by GetDataByGuid still finds its folder.
				get { return MasterDataSet.Instance.Folders.FindByGuid(FolderGuid); }
			}

			public abstract string Content { get; set; }

			public abstract IDictionary<string, string> CustomFields { get; }

			public abstract ICollection<IAttachment> Attachments { get; }

			public abstract Guid ViewerGuid { get; set; }

			public abstract Guid EditorGuid { get; set; }
		}

		/// <summary>
		/// A message without its body: Content is null, CustomFields empty, and the viewer and
		/// editor are read with the full message.
		/// </summary>
		public class MessageHeadersRow : MessageRowBase
		{
			internal MessageHeadersRow(DataRowBuilder rb)
				: base(rb)
			{
			}

			/// <summary>
			/// The setter discards the value.
			/// </summary>
			public override string Content
			{
				get { return null; }
				set { }
			}

			public override IDictionary<string, string> CustomFields
			{
				// A new empty dictionary on every read, so anything added to it is lost.
				get { return new Dictionary<string, string>(); }
			}

			public override ICollection<IAttachment> Attachments
			{
				// Uses the FK_Messages_Attachments relation, whose parent is the MessageHeaders
				// table; MessagesRow has no such relation and builds a collection instead.
				get { return (AttachmentsRow[])this.GetChildRows("FK_Messages_Attachments"); }
			}

			public override Guid ViewerGuid
			{
				get { return Guid.Empty; }
				set { }
			}

			public override Guid EditorGuid
			{
				get { return Guid.Empty; }
				set { }
			}
		}

		public class MessagesRow : MessageRowBase
		{
			internal MessagesRow(DataRowBuilder rb)
				: base(rb)
			{
			}

			public override string Content
			{
				get { return this.IsNull("Content") ? null : (string)this["Content"]; }
				set { this["Content"] = (object)value ?? DBNull.Value; }
			}

			/// <summary>
			/// Kept as XML in the CustomFields column; every change is written back to it.
			/// </summary>
			public override IDictionary<string, string> CustomFields
			{
				// Each read parses the column again into a new dictionary. Two dictionaries taken
				// from one row do not see each other's changes, and the last one to save decides
				// the column.
				get { return new CustomFieldsDictionary(this); }
			}

			/// <summary>
			/// The attachments of this message in MasterDataSet.Instance.
			/// </summary>
			public override ICollection<IAttachment> Attachments
			{
				get { return new AttachmentsRowCollection(this, MasterDataSet.Instance.Attachments); }
			}

			public override Guid ViewerGuid
			{
				get { return (Guid)this["ViewerGuid"]; }
				set { this["ViewerGuid"] = value; }
			}

			public override Guid EditorGuid
			{
				get { return (Guid)this["EditorGuid"]; }
				set { this["EditorGuid"] = value; }
			}

			/// <summary>
			/// The raw XML that CustomFieldsDictionary reads and writes; null and DBNull map to
			/// each other.
			/// </summary>
			internal string CustomFieldsXml
			{
				get { return this.IsNull("CustomFields") ? null : (string)this["CustomFields"]; }
				set { this["CustomFields"] = (object)value ?? DBNull.Value; }
			}
		}

		public class PluginsDataTable : TypedTable<PluginsRow>
		{
			public PluginsDataTable()
				: base("Plugins")
			{
			}

			protected override void InitClass()
			{
				AddColumn("Guid", typeof(Guid), false);
				AddColumn("Name", typeof(string), false);
				AddColumn("PluginPath", typeof(string), false);
				AddColumn("BinaryPath", typeof(string), false);
				AddColumn("DataStorePath", typeof(string), true);
				AddColumn("BinaryType", typeof(int), false);
				AddColumn("Description", typeof(string), true);
				AddColumn("Settings", typeof(string), true);
				AddColumn("State", typeof(int), false);
			}

			public PluginsRow NewPluginsRow()
			{
				return NewTypedRow();
			}

			public void AddPluginsRow(PluginsRow row)
			{
				this.Rows.Add(row);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new PluginsRow(builder);
			}
		}

		public class PluginsRow : DataRow
		{
			internal PluginsRow(DataRowBuilder rb)
				: base(rb)
			{
			}

			public Guid Guid
			{
				get { return (Guid)this["Guid"]; }
				set { this["Guid"] = value; }
			}

			public string Name
			{
				get { return (string)this["Name"]; }
				set { this["Name"] = value; }
			}

			public string PluginPath
			{
				get { return (string)this["PluginPath"]; }
				set { this["PluginPath"] = value; }
			}

			public string BinaryPath
			{
				get { return (string)this["BinaryPath"]; }
				set { this["BinaryPath"] = value; }
			}

			public string DataStorePath
			{
				get { return this.IsNull("DataStorePath") ? null : (string)this["DataStorePath"]; }
				set { this["DataStorePath"] = (object)value ?? DBNull.Value; }
			}

			public int BinaryType
			{
				get { return (int)this["BinaryType"]; }
				set { this["BinaryType"] = value; }
			}

			public string Description
			{
				get { return this.IsNull("Description") ? null : (string)this["Description"]; }
				set { this["Description"] = (object)value ?? DBNull.Value; }
			}

			public string Settings
			{
				get { return this.IsNull("Settings") ? null : (string)this["Settings"]; }
				set { this["Settings"] = (object)value ?? DBNull.Value; }
			}

			public int State
			{
				get { return (int)this["State"]; }
				set { this["State"] = value; }
			}
		}
	}

	/// <summary>
	/// How a plugin's binary is loaded; every plugin is a .NET assembly.
	/// </summary>
	public enum PluginBinaryType
	{
		/// <summary>
		/// The first member and, with no initializer, value 0.
		/// </summary>
		Assembly
	}
}
