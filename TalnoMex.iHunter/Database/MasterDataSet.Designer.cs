using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Win32;
using System.Data.SqlServerCe;
using System.IO;
using TalnoMex.iHunter.Database.MasterDataSetTableAdapters;

namespace TalnoMex.iHunter.Database
{
	public partial class MasterDataSet : IDatabaseManager
	{
		#region IDatabaseManager Members

		public void CreateDataBase()
		{
			string base_dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;

			Directory.CreateDirectory(base_dir);

			using (SqlCeEngine eng = new SqlCeEngine(TableAdapterManager.Instance.Connection.ConnectionString))
			{
				eng.CreateDatabase();
			}

			SqlCeConnection connection = new SqlCeConnection(TableAdapterManager.Instance.Connection.ConnectionString);
			connection.Open();

			SqlCeCommand command = connection.CreateCommand();

			command.CommandText = 
				@"CREATE TABLE Attachments (Guid			uniqueidentifier		primary key not null,
											MessageGuid		uniqueidentifier		not null,
											FileName		nvarchar(255)			not null,
											Size			bigint					not null,
											RemoteUrl		nvarchar(255)			not null,
											LocalPath		nvarchar(255)			not null,
											Description	nvarchar(200)			not null);";
			command.ExecuteNonQuery();

			command.CommandText =
				@"CREATE TABLE Channels (Guid			uniqueidentifier		primary key not null,
										 ProviderGuid	uniqueidentifier		not null,
										 FolderGuid		uniqueidentifier        not null,
										 Name			nvarchar(100)			not null,
										 UpdateTime     datetime                not null,
                                         RefreshExists  int                     not null,
										 Settings		ntext);";
			command.ExecuteNonQuery();

			command.CommandText =
				@"CREATE TABLE Filters (Guid			uniqueidentifier		primary key not null,
										 ProviderGuid	uniqueidentifier		not null,
										 Enabled		bit						not null,
										 Settings		ntext);";
			command.ExecuteNonQuery();

			command.CommandText =
				@"CREATE TABLE Folders (Guid			uniqueidentifier		primary key not null,
										ParentGuid		uniqueidentifier,
										Name			nvarchar(100)			not null,
										Settings		ntext);";
			command.ExecuteNonQuery();

			command.CommandText =
				@"CREATE TABLE GlobalSettings (Guid			uniqueidentifier		primary key not null,
											   Settings		ntext);";
			command.ExecuteNonQuery();

			command.CommandText =
				@"CREATE TABLE Messages (Guid			uniqueidentifier		primary key not null,
										 FolderGuid		uniqueidentifier		not null,
										 ChannelGuid	uniqueidentifier		not null,
										 [Read]			bit						not null,
										 Title			nvarchar(100)			not null,
										 PublishTime	datetime				not null,
										 UpdateTime		datetime				not null,
										 Author			nvarchar(100)			not null,
										 Category		nvarchar(100)			not null,
										 Content		ntext,
										 CustomFields	ntext,
                                         ReplyGuid		uniqueidentifier        not null,
                                         Receiver		nvarchar(100),
                                         ViewerGuid		uniqueidentifier        not null,
                                         EditorGuid		uniqueidentifier        not null,
                                         HashCode       int                     not null,
                                         OriginalFolderGuid uniqueidentifier	not null );";
			command.ExecuteNonQuery();

			command.CommandText =
				@"CREATE TABLE Plugins (Guid			uniqueidentifier		primary key not null,
									   Name				nvarchar(100)			not null,
									   PluginPath		nvarchar(255)			not null,
									   BinaryPath		nvarchar(255)			not null,
									   DataStorePath	nvarchar(255),
									   BinaryType		int						not null,
									   Description		nvarchar(200),
									   Settings			ntext,
									   State		    int						not null);";
			command.ExecuteNonQuery();

			command.CommandText =
				@"ALTER TABLE Attachments
                ADD CONSTRAINT FK_Messages_Attachments
                FOREIGN KEY (MessageGuid)
                REFERENCES Messages(Guid)
                ON UPDATE CASCADE
                ON DELETE CASCADE;";
			command.ExecuteNonQuery();

			command.CommandText =
				@"ALTER TABLE Channels
                ADD CONSTRAINT FK_Folders_Channels
                FOREIGN KEY (FolderGuid)
                REFERENCES Folders(Guid)
                ON UPDATE CASCADE
                ON DELETE CASCADE;";
			command.ExecuteNonQuery();

			command.CommandText =
				@"ALTER TABLE Folders
                ADD CONSTRAINT FK_Folders_Folders
                FOREIGN KEY (ParentGuid)
                REFERENCES Folders(Guid)
                ON UPDATE NO ACTION
                ON DELETE NO ACTION;";
			command.ExecuteNonQuery();

            command.CommandText =
                @"ALTER TABLE Messages
                ADD CONSTRAINT FK_Folders_Messages
                FOREIGN KEY (FolderGuid)
                REFERENCES Folders(Guid)
                ON UPDATE CASCADE
                ON DELETE CASCADE;";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Attachments_MessageGuid
                ON Attachments(MessageGuid);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Attachments_FileName
                ON Attachments(FileName);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Attachments_Size
                ON Attachments(Size);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Attachments_RemoteUrl
                ON Attachments(RemoteUrl);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Attachments_LocalPath
                ON Attachments(LocalPath);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Attachments_Description
                ON Attachments(Description);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Folders_ParentGuid
                ON Folders(ParentGuid);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Folders_Name
                ON Folders(Name);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Messages_FolderGuid
                ON Messages(FolderGuid);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Messages_ChannelGuid
                ON Messages(ChannelGuid);";
            command.ExecuteNonQuery();

			command.CommandText =
				@"CREATE NONCLUSTERED
                INDEX IX_Messages_Read
                ON Messages([Read]);";
			command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Messages_Title
                ON Messages(Title);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Messages_PublishTime
                ON Messages(PublishTime);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Messages_UpdateTime
                ON Messages(UpdateTime);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Messages_Author
                ON Messages(Author);";
            command.ExecuteNonQuery();

            command.CommandText =
                @"CREATE NONCLUSTERED
                INDEX IX_Messages_Category
                ON Messages(Category);";
            command.ExecuteNonQuery();

			command.CommandText =
				@"CREATE NONCLUSTERED
                INDEX IX_Messages_ReplyGuid
                ON Messages(ReplyGuid);";
			command.ExecuteNonQuery();

			connection.Close();

			XmlDocument doc = new XmlDocument();
			XmlElement settings = doc.CreateElement("Settings");
			doc.AppendChild(settings);
			String xml = doc.OuterXml;

			// Add the GlobalSettings
			GlobalSettingsRow settingsRow = GlobalSettings.NewGlobalSettingsRow();
			settingsRow.Guid = Guid.NewGuid();
			settingsRow.Settings = xml;
			GlobalSettings.AddGlobalSettingsRow(settingsRow);
			TableAdapterManager.Instance.GlobalSettingsTableAdapter.Update(settingsRow);

			// Add the Root folder
			Guid rootGuid = Guid.NewGuid();
			FoldersRow folderRow = Folders.NewFoldersRow();
			folderRow.Guid = rootGuid;
			folderRow.SetParentGuidNull();
			folderRow.Name = "[Root]";
			folderRow.Settings = xml;
			Folders.AddFoldersRow(folderRow);
			TableAdapterManager.Instance.FoldersTableAdapter.Update(folderRow);

			// Add a few sub folders
			folderRow = Folders.NewFoldersRow();
			folderRow.Guid = Guid.NewGuid();
			folderRow.ParentGuid = rootGuid;
			folderRow.Name = "[Inbox]";
			folderRow.Settings = xml;
			Folders.AddFoldersRow(folderRow);

			folderRow = Folders.NewFoldersRow();
			folderRow.Guid = Guid.NewGuid();
			folderRow.ParentGuid = rootGuid;
			folderRow.Name = "[Outbox]";
			folderRow.Settings = xml;
			Folders.AddFoldersRow(folderRow);

			folderRow = Folders.NewFoldersRow();
			folderRow.Guid = Guid.NewGuid();
			folderRow.ParentGuid = rootGuid;
			folderRow.Name = "[Drafts]";
			folderRow.Settings = xml;
			Folders.AddFoldersRow(folderRow);

			folderRow = Folders.NewFoldersRow();
			folderRow.Guid = Guid.NewGuid();
			folderRow.ParentGuid = rootGuid;
			folderRow.Name = "[Sent]";
			folderRow.Settings = xml;
			Folders.AddFoldersRow(folderRow);

			folderRow = Folders.NewFoldersRow();
			folderRow.Guid = Guid.NewGuid();
			folderRow.ParentGuid = rootGuid;
			folderRow.Name = "[Deleted]";
			folderRow.Settings = xml;
			Folders.AddFoldersRow(folderRow);

			TableAdapterManager.Instance.FoldersTableAdapter.Update(Folders);
			if (Folders.HasErrors)
			{
				DataRow[] rows = Folders.GetErrors();
				for (int i = 0; i < rows.Length; i++)
				{
					rows[i].RejectChanges();
				}
				throw new DataException();
			}

            TableAdapterManager.Instance.MessagesTableAdapter.Update(Messages);
            if (Messages.HasErrors)
            {
                DataRow[] rows = Messages.GetErrors();
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i].RejectChanges();
                }
                throw new DataException();
            }
		}

		public void DeleteDataBase()
		{
			string base_dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
			string filename = Path.Combine(base_dir, "Master.sdf");

			TableAdapterManager.Instance.Connection.Close();

			// Only a data directory that does not exist yet, as on the first start, is passed over;
			// a file that cannot be deleted is an error.
			try
			{
				File.Delete(filename);
			}
			catch (DirectoryNotFoundException) { }
		}

		#endregion

		[Serializable]
		[System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
		[System.Xml.Serialization.XmlSchemaProvider("GetTypedTableSchema")]
		public class AttachmentsDataTable : DataTable, IEnumerable
		{
			private DataColumn columnGuid;
			private DataColumn columnMessageGuid;
			private DataColumn columnFileName;
			private DataColumn columnSize;
			private DataColumn columnRemoteUrl;
			private DataColumn columnLocalPath;
			private DataColumn columnDescription;

			[DebuggerNonUserCode]
			public AttachmentsDataTable()
			{
				this.TableName = "Attachments";
				this.BeginInit();
				this.InitClass();
				this.EndInit();
			}

			[DebuggerNonUserCode]
			internal AttachmentsDataTable(DataTable table)
			{
				this.TableName = table.TableName;
				if (table.CaseSensitive != table.DataSet.CaseSensitive)
				{
					this.CaseSensitive = table.CaseSensitive;
				}
				if (table.Locale.ToString() != table.DataSet.Locale.ToString())
				{
					this.Locale = table.Locale;
				}
				if (table.Namespace != table.DataSet.Namespace)
				{
					this.Namespace = table.Namespace;
				}
				this.Prefix = table.Prefix;
				this.MinimumCapacity = table.MinimumCapacity;
			}

			[DebuggerNonUserCode]
			protected AttachmentsDataTable(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				this.InitVars();
			}

			[DebuggerNonUserCode]
			public DataColumn GuidColumn
			{
				get { return this.columnGuid; }
			}

			[DebuggerNonUserCode]
			public DataColumn MessageGuidColumn
			{
				get { return this.columnMessageGuid; }
			}

			[DebuggerNonUserCode]
			public DataColumn FileNameColumn
			{
				get { return this.columnFileName; }
			}

			[DebuggerNonUserCode]
			public DataColumn SizeColumn
			{
				get { return this.columnSize; }
			}

			[DebuggerNonUserCode]
			public DataColumn RemoteUrlColumn
			{
				get { return this.columnRemoteUrl; }
			}

			[DebuggerNonUserCode]
			public DataColumn LocalPathColumn
			{
				get { return this.columnLocalPath; }
			}

			[DebuggerNonUserCode]
			public DataColumn DescriptionColumn
			{
				get { return this.columnDescription; }
			}

			[DebuggerNonUserCode]
			[Browsable(false)]
			public int Count
			{
				get { return this.Rows.Count; }
			}

			[DebuggerNonUserCode]
			public AttachmentsRow this[int index]
			{
				get { return (AttachmentsRow)this.Rows[index]; }
			}

			public event AttachmentsRowChangeEventHandler AttachmentsRowChanging;

			public event AttachmentsRowChangeEventHandler AttachmentsRowChanged;

			public event AttachmentsRowChangeEventHandler AttachmentsRowDeleting;

			public event AttachmentsRowChangeEventHandler AttachmentsRowDeleted;

			[DebuggerNonUserCode]
			public void AddAttachmentsRow(AttachmentsRow row)
			{
				this.Rows.Add(row);
			}

			[DebuggerNonUserCode]
			public AttachmentsRow AddAttachmentsRow(System.Guid Guid, MessageHeadersRow parentMessageHeadersRowByFK_Messages_Attachments, string FileName, long Size, string RemoteUrl, string LocalPath, string Description)
			{
				AttachmentsRow rowAttachmentsRow = (AttachmentsRow)this.NewRow();
				object[] columnValuesArray = new object[] {
						Guid,
						null,
						FileName,
						Size,
						RemoteUrl,
						LocalPath,
						Description};
				if (parentMessageHeadersRowByFK_Messages_Attachments != null)
				{
					columnValuesArray[1] = parentMessageHeadersRowByFK_Messages_Attachments[0];
				}
				rowAttachmentsRow.ItemArray = columnValuesArray;
				this.Rows.Add(rowAttachmentsRow);
				return rowAttachmentsRow;
			}

			[DebuggerNonUserCode]
			public AttachmentsRow FindByGuid(System.Guid Guid)
			{
				return (AttachmentsRow)this.Rows.Find(new object[] { Guid });
			}

			[DebuggerNonUserCode]
			public virtual IEnumerator GetEnumerator()
			{
				return this.Rows.GetEnumerator();
			}

			[DebuggerNonUserCode]
			public override DataTable Clone()
			{
				AttachmentsDataTable cln = (AttachmentsDataTable)base.Clone();
				cln.InitVars();
				return cln;
			}

			[DebuggerNonUserCode]
			protected override DataTable CreateInstance()
			{
				return new AttachmentsDataTable();
			}

			[DebuggerNonUserCode]
			internal void InitVars()
			{
				this.columnGuid = this.Columns["Guid"];
				this.columnMessageGuid = this.Columns["MessageGuid"];
				this.columnFileName = this.Columns["FileName"];
				this.columnSize = this.Columns["Size"];
				this.columnRemoteUrl = this.Columns["RemoteUrl"];
				this.columnLocalPath = this.Columns["LocalPath"];
				this.columnDescription = this.Columns["Description"];
			}

			[DebuggerNonUserCode]
			private void InitClass()
			{
				this.columnGuid = new DataColumn("Guid", typeof(System.Guid), null, MappingType.Element);
				this.Columns.Add(this.columnGuid);
				this.columnMessageGuid = new DataColumn("MessageGuid", typeof(System.Guid), null, MappingType.Element);
				this.Columns.Add(this.columnMessageGuid);
				this.columnFileName = new DataColumn("FileName", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnFileName);
				this.columnSize = new DataColumn("Size", typeof(long), null, MappingType.Element);
				this.Columns.Add(this.columnSize);
				this.columnRemoteUrl = new DataColumn("RemoteUrl", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnRemoteUrl);
				this.columnLocalPath = new DataColumn("LocalPath", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnLocalPath);
				this.columnDescription = new DataColumn("Description", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnDescription);
				this.Constraints.Add(new UniqueConstraint("Constraint1", new DataColumn[] { this.columnGuid }, true));
				this.columnGuid.AllowDBNull = false;
				this.columnGuid.Unique = true;
				this.columnMessageGuid.AllowDBNull = false;
				this.columnFileName.AllowDBNull = false;
				this.columnFileName.MaxLength = 255;
				this.columnSize.AllowDBNull = false;
				this.columnRemoteUrl.AllowDBNull = false;
				this.columnRemoteUrl.MaxLength = 255;
				this.columnLocalPath.AllowDBNull = false;
				this.columnLocalPath.MaxLength = 255;
				this.columnDescription.AllowDBNull = false;
				this.columnDescription.MaxLength = 200;
			}

			[DebuggerNonUserCode]
			public AttachmentsRow NewAttachmentsRow()
			{
				return (AttachmentsRow)this.NewRow();
			}

			[DebuggerNonUserCode]
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new AttachmentsRow(builder);
			}

			[DebuggerNonUserCode]
			protected override Type GetRowType()
			{
				return typeof(AttachmentsRow);
			}

			[DebuggerNonUserCode]
			protected override void OnRowChanged(DataRowChangeEventArgs e)
			{
				base.OnRowChanged(e);
				if (this.AttachmentsRowChanged != null)
				{
					this.AttachmentsRowChanged(this, new AttachmentsRowChangeEvent((AttachmentsRow)e.Row, e.Action));
				}
			}

			[DebuggerNonUserCode]
			protected override void OnRowChanging(DataRowChangeEventArgs e)
			{
				base.OnRowChanging(e);
				if (this.AttachmentsRowChanging != null)
				{
					this.AttachmentsRowChanging(this, new AttachmentsRowChangeEvent((AttachmentsRow)e.Row, e.Action));
				}
			}

			[DebuggerNonUserCode]
			protected override void OnRowDeleted(DataRowChangeEventArgs e)
			{
				base.OnRowDeleted(e);
				if (this.AttachmentsRowDeleted != null)
				{
					this.AttachmentsRowDeleted(this, new AttachmentsRowChangeEvent((AttachmentsRow)e.Row, e.Action));
				}
			}

			[DebuggerNonUserCode]
			protected override void OnRowDeleting(DataRowChangeEventArgs e)
			{
				base.OnRowDeleting(e);
				if (this.AttachmentsRowDeleting != null)
				{
					this.AttachmentsRowDeleting(this, new AttachmentsRowChangeEvent((AttachmentsRow)e.Row, e.Action));
				}
			}

			[DebuggerNonUserCode]
			public void RemoveAttachmentsRow(AttachmentsRow row)
			{
				this.Rows.Remove(row);
			}

			[DebuggerNonUserCode]
			public static XmlSchemaComplexType GetTypedTableSchema(XmlSchemaSet xs)
			{
				XmlSchemaComplexType type = new XmlSchemaComplexType();
				XmlSchemaSequence sequence = new XmlSchemaSequence();
				MasterDataSet ds = new MasterDataSet();

				XmlSchemaAny any1 = new XmlSchemaAny();
				any1.Namespace = "http://www.w3.org/2001/XMLSchema";
				any1.MinOccurs = 0;
				any1.MaxOccurs = decimal.MaxValue;
				any1.ProcessContents = XmlSchemaContentProcessing.Lax;
				sequence.Items.Add(any1);

				XmlSchemaAny any2 = new XmlSchemaAny();
				any2.Namespace = "urn:schemas-microsoft-com:xml-diffgram-v1";
				any2.MinOccurs = 1;
				any2.ProcessContents = XmlSchemaContentProcessing.Lax;
				sequence.Items.Add(any2);

				XmlSchemaAttribute attribute1 = new XmlSchemaAttribute();
				attribute1.Name = "namespace";
				attribute1.FixedValue = ds.Namespace;
				type.Attributes.Add(attribute1);

				XmlSchemaAttribute attribute2 = new XmlSchemaAttribute();
				attribute2.Name = "tableTypeName";
				attribute2.FixedValue = "AttachmentsDataTable";
				type.Attributes.Add(attribute2);

				type.Particle = sequence;

				XmlSchema dsSchema = ds.GetSchemaSerializable();
				if (xs.Contains(dsSchema.TargetNamespace))
				{
					MemoryStream s1 = new MemoryStream();
					MemoryStream s2 = new MemoryStream();
					try
					{
						XmlSchema schema = null;
						dsSchema.Write(s1);
						IEnumerator schemas = xs.Schemas(dsSchema.TargetNamespace).GetEnumerator();
						while (schemas.MoveNext())
						{
							schema = (XmlSchema)schemas.Current;
							s2.SetLength(0);
							schema.Write(s2);
							if (s1.Length == s2.Length)
							{
								s1.Position = 0;
								s2.Position = 0;
								while (s1.Position != s1.Length && s1.ReadByte() == s2.ReadByte())
								{
								}
								if (s1.Position == s1.Length)
								{
									return type;
								}
							}
						}
					}
					finally
					{
						if (s1 != null)
						{
							s1.Close();
						}
						if (s2 != null)
						{
							s2.Close();
						}
					}
				}
				xs.Add(dsSchema);
				return type;
			}
		}

		[Serializable]
		[System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
		[System.Xml.Serialization.XmlSchemaProvider("GetTypedTableSchema")]
		public partial class FiltersDataTable : DataTable, IEnumerable
		{
			private DataColumn columnGuid;
			private DataColumn columnProviderGuid;
			private DataColumn columnEnabled;
			private DataColumn columnSettings;

			public event FiltersRowChangeEventHandler FiltersRowChanging;

			public event FiltersRowChangeEventHandler FiltersRowChanged;

			public event FiltersRowChangeEventHandler FiltersRowDeleting;

			public event FiltersRowChangeEventHandler FiltersRowDeleted;

			[DebuggerNonUserCode]
			public FiltersDataTable()
			{
				this.TableName = "Filters";
				this.BeginInit();
				this.InitClass();
				this.EndInit();
			}
		}
	}
}
