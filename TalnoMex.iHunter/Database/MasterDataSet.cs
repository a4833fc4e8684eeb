using System;
using System.Collections;
using System.Data;
using System.IO;
using TalnoMex.iHunter.Database.MasterDataSetTableAdapters;

namespace TalnoMex.iHunter.Database
{
	/// <summary>
	/// The typed data set of Master.sdf. One instance serves the whole program. MessageHeaders
	/// holds every message without its body; a full message is read on demand through
	/// MessagesTableAdapter.GetDataByGuid, so the Messages table here stays empty.
	/// </summary>
	[Serializable]
	public partial class MasterDataSet : DataSet
	{
		private static readonly MasterDataSet instance = new MasterDataSet();

		public static MasterDataSet Instance
		{
			get { return instance; }
		}

		public MasterDataSet()
		{
			this.DataSetName = "MasterDataSet";
			this.Attachments = new AttachmentsDataTable();
			this.Channels = new ChannelsDataTable();
			this.Filters = new FiltersDataTable();
			this.Folders = new FoldersDataTable();
			this.GlobalSettings = new GlobalSettingsDataTable();
			this.MessageHeaders = new MessageHeadersDataTable();
			this.Messages = new MessagesDataTable();
			this.Plugins = new PluginsDataTable();
			this.Tables.Add(this.Attachments);
			this.Tables.Add(this.Channels);
			this.Tables.Add(this.Filters);
			this.Tables.Add(this.Folders);
			this.Tables.Add(this.GlobalSettings);
			this.Tables.Add(this.MessageHeaders);
			this.Tables.Add(this.Messages);
			this.Tables.Add(this.Plugins);
			this.Attachments.InitVars();
			// The same cascades as the database's foreign keys; a folder's subfolders go with it
			// here too, and UpdateAll deletes them before their parent.
			this.Relations.Add("FK_Messages_Attachments", this.MessageHeaders.Columns["Guid"], this.Attachments.MessageGuidColumn);
			this.Relations.Add("FK_Folders_Channels", this.Folders.Columns["Guid"], this.Channels.Columns["FolderGuid"]);
			this.Relations.Add("FK_Folders_Folders", this.Folders.Columns["Guid"], this.Folders.Columns["ParentGuid"]);
			this.Relations.Add("FK_Folders_Messages", this.Folders.Columns["Guid"], this.MessageHeaders.Columns["FolderGuid"]);
		}

		public AttachmentsDataTable Attachments { get; private set; }
		public ChannelsDataTable Channels { get; private set; }
		public FiltersDataTable Filters { get; private set; }
		public FoldersDataTable Folders { get; private set; }
		public GlobalSettingsDataTable GlobalSettings { get; private set; }
		public MessageHeadersDataTable MessageHeaders { get; private set; }
		public MessagesDataTable Messages { get; private set; }
		public PluginsDataTable Plugins { get; private set; }

		public bool IsDatabaseExist()
		{
			string base_dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
			return base_dir != null && File.Exists(Path.Combine(base_dir, "Master.sdf"));
		}

		/// <summary>
		/// Loads every table but Messages from the database, in place of what is in memory.
		/// </summary>
		public void Initialize()
		{
			this.EnforceConstraints = false;
			this.Clear();
			TableAdapterManager manager = TableAdapterManager.Instance;
			manager.GlobalSettingsTableAdapter.Fill(this.GlobalSettings);
			manager.PluginsTableAdapter.Fill(this.Plugins);
			manager.FiltersTableAdapter.Fill(this.Filters);
			manager.FoldersTableAdapter.Fill(this.Folders);
			manager.ChannelsTableAdapter.Fill(this.Channels);
			manager.MessageHeadersTableAdapter.Fill(this.MessageHeaders);
			manager.AttachmentsTableAdapter.Fill(this.Attachments);
			this.EnforceConstraints = true;
		}

		/// <summary>
		/// The common part of the typed tables below: rows of one type, found by their Guid key.
		/// </summary>
		public abstract class TypedTable<TRow> : DataTable, IEnumerable where TRow : DataRow
		{
			protected TypedTable(string tableName)
			{
				this.TableName = tableName;
				this.BeginInit();
				this.InitClass();
				this.PrimaryKey = new DataColumn[] { this.Columns["Guid"] };
				this.EndInit();
			}

			protected abstract void InitClass();

			protected DataColumn AddColumn(string name, Type type, bool allowNull)
			{
				DataColumn column = new DataColumn(name, type, null, MappingType.Element);
				column.AllowDBNull = allowNull;
				this.Columns.Add(column);
				return column;
			}

			public int Count
			{
				get { return this.Rows.Count; }
			}

			public TRow this[int index]
			{
				get { return (TRow)this.Rows[index]; }
			}

			public TRow FindByGuid(Guid guid)
			{
				return (TRow)this.Rows.Find(guid);
			}

			public virtual IEnumerator GetEnumerator()
			{
				return this.Rows.GetEnumerator();
			}

			protected TRow NewTypedRow()
			{
				return (TRow)this.NewRow();
			}

			protected override Type GetRowType()
			{
				return typeof(TRow);
			}
		}
	}
}
