using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;

namespace TalnoMex.iHunter.Database.MasterDataSetTableAdapters
{
	/// <summary>
	/// Reads a typed table from its database table and writes its changed rows back, one
	/// statement per row, with the row's values as parameters. The SQL is built from the typed
	/// table's columns, so MessageHeaders writes only the header columns of Messages.
	/// </summary>
	public abstract class TableAdapterBase : Component
	{
		private readonly string tableName;

		protected TableAdapterBase(string tableName)
		{
			this.tableName = tableName;
		}

		internal SqlCeConnection Connection
		{
			get { return TableAdapterManager.Instance.Connection; }
		}

		/// <summary>
		/// Runs work on the shared connection, opened for it when it is closed.
		/// </summary>
		internal T Run<T>(Func<T> work)
		{
			lock (Connection)
			{
				bool open = Connection.State == ConnectionState.Open;
				if (!open)
				{
					Connection.Open();
				}
				try
				{
					return work();
				}
				finally
				{
					if (!open)
					{
						Connection.Close();
					}
				}
			}
		}

		protected int Fill(DataTable table, string where, Guid guid)
		{
			return Run(delegate
			{
				SqlCeCommand command = Connection.CreateCommand();
				command.CommandText = string.Format("SELECT {0} FROM [{1}] {2}", ColumnList(table, string.Empty), tableName, where);
				command.Parameters.AddWithValue("@Guid", guid);
				int count = 0;
				using (IDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						DataRow row = table.NewRow();
						for (int i = 0; i < table.Columns.Count; i++)
						{
							row[i] = reader.GetValue(i);
						}
						table.Rows.Add(row);
						row.AcceptChanges();
						count++;
					}
				}
				return count;
			});
		}

		public int Fill(DataTable table)
		{
			return Fill(table, string.Empty, Guid.Empty);
		}

		public int Update(DataSet dataSet)
		{
			return Update(dataSet.Tables[TableName]);
		}

		public int Update(DataTable table)
		{
			return Update(RowsIn(table, DataRowState.Added | DataRowState.Modified | DataRowState.Deleted));
		}

		public int Update(DataRow row)
		{
			return Update(new DataRow[] { row });
		}

		/// <summary>
		/// Inserts, updates or deletes each row by its state, then accepts it. A failed row keeps
		/// its error text in RowError and the exception is thrown on.
		/// </summary>
		public int Update(DataRow[] rows)
		{
			return Run(delegate
			{
				int count = 0;
				foreach (DataRow row in rows)
				{
					SqlCeCommand command = Connection.CreateCommand();
					DataColumnCollection columns = row.Table.Columns;
					switch (row.RowState)
					{
						case DataRowState.Added:
							command.CommandText = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", tableName, ColumnList(row.Table, string.Empty), ColumnList(row.Table, "@"));
							break;
						case DataRowState.Modified:
							command.CommandText = string.Format("UPDATE [{0}] SET {1} WHERE Guid = @Original_Guid", tableName,
								string.Join(", ", columns.Cast<DataColumn>().Select(c => string.Format("[{0}] = @{0}", c.ColumnName))));
							command.Parameters.AddWithValue("@Original_Guid", row["Guid", DataRowVersion.Original]);
							break;
						case DataRowState.Deleted:
							command.CommandText = string.Format("DELETE FROM [{0}] WHERE Guid = @Original_Guid", tableName);
							command.Parameters.AddWithValue("@Original_Guid", row["Guid", DataRowVersion.Original]);
							break;
						default:
							continue;
					}
					if (row.RowState != DataRowState.Deleted)
					{
						foreach (DataColumn column in columns)
						{
							command.Parameters.AddWithValue("@" + column.ColumnName, row[column]);
						}
					}
					try
					{
						if (command.ExecuteNonQuery() == 0 && row.RowState != DataRowState.Added)
						{
							throw new DBConcurrencyException(string.Format("Concurrency violation: the row is no longer in {0}.", tableName));
						}
					}
					catch (Exception e)
					{
						row.RowError = e.Message;
						throw;
					}
					row.AcceptChanges();
					count++;
				}
				return count;
			});
		}

		protected abstract string TableName { get; }

		/// <summary>
		/// The rows in one of the given states, in the order of the table.
		/// </summary>
		internal static DataRow[] RowsIn(DataTable table, DataRowState states)
		{
			return table.Rows.Cast<DataRow>().Where(r => (r.RowState & states) != 0).ToArray();
		}

		private static string ColumnList(DataTable table, string prefix)
		{
			return string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => prefix.Length == 0 ? "[" + c.ColumnName + "]" : prefix + c.ColumnName));
		}
	}

	public class AttachmentsTableAdapter : TableAdapterBase
	{
		public AttachmentsTableAdapter() : base("Attachments") { }
		protected override string TableName { get { return "Attachments"; } }
	}

	public class ChannelsTableAdapter : TableAdapterBase
	{
		public ChannelsTableAdapter() : base("Channels") { }
		protected override string TableName { get { return "Channels"; } }
	}

	public class FiltersTableAdapter : TableAdapterBase
	{
		public FiltersTableAdapter() : base("Filters") { }
		protected override string TableName { get { return "Filters"; } }
	}

	public class FoldersTableAdapter : TableAdapterBase
	{
		public FoldersTableAdapter() : base("Folders") { }
		protected override string TableName { get { return "Folders"; } }
	}

	public class GlobalSettingsTableAdapter : TableAdapterBase
	{
		public GlobalSettingsTableAdapter() : base("GlobalSettings") { }
		protected override string TableName { get { return "GlobalSettings"; } }
	}

	public class PluginsTableAdapter : TableAdapterBase
	{
		public PluginsTableAdapter() : base("Plugins") { }
		protected override string TableName { get { return "Plugins"; } }
	}

	/// <summary>
	/// The messages without their bodies: the header columns of the Messages table.
	/// </summary>
	public class MessageHeadersTableAdapter : TableAdapterBase
	{
		public MessageHeadersTableAdapter() : base("Messages") { }
		protected override string TableName { get { return "MessageHeaders"; } }
	}

	public class MessagesTableAdapter : TableAdapterBase
	{
		public MessagesTableAdapter() : base("Messages") { }
		protected override string TableName { get { return "Messages"; } }

		/// <summary>
		/// Reads one full message, body and custom fields included, into a table of its own.
		/// </summary>
		public MasterDataSet.MessagesDataTable GetDataByGuid(Guid guid)
		{
			MasterDataSet.MessagesDataTable table = new MasterDataSet.MessagesDataTable();
			Fill(table, "WHERE Guid = @Guid", guid);
			return table;
		}

		public int Insert(Guid Guid, Guid FolderGuid, Guid ChannelGuid, bool Read, string Title, DateTime PublishTime, DateTime UpdateTime, string Author, string Category, string Content, string CustomFields, Guid ReplyGuid, string Receiver, Guid ViewerGuid, Guid EditorGuid, int HashCode, Guid OriginalFolderGuid)
		{
			MasterDataSet.MessagesDataTable table = new MasterDataSet.MessagesDataTable();
			DataRow row = table.NewRow();
			row.ItemArray = new object[] { Guid, FolderGuid, ChannelGuid, Read, Title, PublishTime, UpdateTime, Author, Category,
				Content, CustomFields, ReplyGuid, Receiver, ViewerGuid, EditorGuid, HashCode, OriginalFolderGuid };
			table.Rows.Add(row);
			return Update(row);
		}
	}

	/// <summary>
	/// Holds the connection to Master.sdf that every adapter shares, and writes a whole data set
	/// in the order its foreign keys need.
	/// </summary>
	public class TableAdapterManager : Component
	{
		private static readonly TableAdapterManager instance = new TableAdapterManager();

		public static TableAdapterManager Instance
		{
			get { return instance; }
		}

		public TableAdapterManager()
		{
			Connection = new SqlCeConnection(@"Data Source=|DataDirectory|\Master.sdf");
			AttachmentsTableAdapter = new AttachmentsTableAdapter();
			ChannelsTableAdapter = new ChannelsTableAdapter();
			FiltersTableAdapter = new FiltersTableAdapter();
			FoldersTableAdapter = new FoldersTableAdapter();
			GlobalSettingsTableAdapter = new GlobalSettingsTableAdapter();
			MessageHeadersTableAdapter = new MessageHeadersTableAdapter();
			MessagesTableAdapter = new MessagesTableAdapter();
			PluginsTableAdapter = new PluginsTableAdapter();
		}

		public SqlCeConnection Connection { get; private set; }
		public AttachmentsTableAdapter AttachmentsTableAdapter { get; private set; }
		public ChannelsTableAdapter ChannelsTableAdapter { get; private set; }
		public FiltersTableAdapter FiltersTableAdapter { get; private set; }
		public FoldersTableAdapter FoldersTableAdapter { get; private set; }
		public GlobalSettingsTableAdapter GlobalSettingsTableAdapter { get; private set; }
		public MessageHeadersTableAdapter MessageHeadersTableAdapter { get; private set; }
		public MessagesTableAdapter MessagesTableAdapter { get; private set; }
		public PluginsTableAdapter PluginsTableAdapter { get; private set; }

		/// <summary>
		/// Writes new and changed rows parents first, then deleted rows children first, so no
		/// foreign key is broken on the way; subfolders are added after and deleted before their
		/// parents in the order of the Folders table.
		/// </summary>
		public int UpdateAll(MasterDataSet dataSet)
		{
			TableAdapterBase[] adapters = new TableAdapterBase[] { GlobalSettingsTableAdapter, PluginsTableAdapter, FiltersTableAdapter,
				FoldersTableAdapter, ChannelsTableAdapter, MessageHeadersTableAdapter, MessagesTableAdapter, AttachmentsTableAdapter };
			DataTable[] tables = new DataTable[] { dataSet.GlobalSettings, dataSet.Plugins, dataSet.Filters,
				dataSet.Folders, dataSet.Channels, dataSet.MessageHeaders, dataSet.Messages, dataSet.Attachments };
			return adapters[0].Run(delegate
			{
				int count = 0;
				for (int i = 0; i < tables.Length; i++)
				{
					count += adapters[i].Update(TableAdapterBase.RowsIn(tables[i], DataRowState.Added));
					count += adapters[i].Update(TableAdapterBase.RowsIn(tables[i], DataRowState.Modified));
				}
				for (int i = tables.Length - 1; i >= 0; i--)
				{
					count += adapters[i].Update(TableAdapterBase.RowsIn(tables[i], DataRowState.Deleted).Reverse().ToArray());
				}
				return count;
			});
		}
	}
}
