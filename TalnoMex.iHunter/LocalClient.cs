/*
 * Keeps a local message store in the shared MasterDataSet and moves messages between it and the
 * channels that plugins supply. Folder, channel and header rows are edited in memory and saved
 * later through the table adapters, while full messages with content are fetched from and written
 * to the database on each call. Synchronization downloads each channel's messages since its last
 * update into its folder, refreshes stored messages when the channel or global settings ask for
 * it, and sends whatever sits under the Outbox. A cancelling flag and the active channel, both
 * guarded by activeChannelLock, let CancelBlockingCall stop a run in progress: public sync methods
 * clear the flag, private ones return once it is set. Initailize must run before use; after it,
 * disposing the client saves the dataset and every plugin database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml;
using TalnoMex.iHunter.Database;
using MasterDataSetTableAdapters = TalnoMex.iHunter.Database.MasterDataSetTableAdapters;


namespace TalnoMex.iHunter
{
	#region LocalClient class

	/// <summary>
	/// Implements IClientCore over the shared MasterDataSet; as a Component it can be added to a
	/// container, which then disposes it.
	/// </summary>
	public class LocalClient : Component, IClientCore
	{
		#region Private Field & Property

		/// <summary>
		/// The channel the current synchronization downloads from, written only under
		/// activeChannelLock so CancelBlockingCall can abort it; apart from InitFields, only
		/// CancelBlockingCall sets it back to null.
		/// </summary>
		private IChannel activeChannel = null;
		
		/// <summary>
		/// Set by CancelBlockingCall; checked under activeChannelLock by the private sync methods
		/// and by the download and refresh loops, which stop when it is true; each public sync
		/// method resets it to false first.
		/// </summary>
		private bool cancelling = false;
		/// <summary>
		/// Monitor lock for cancelling and activeChannel; the sync methods always release it before
		/// calling into a channel, so CancelBlockingCall can take it while a download is blocked.
		/// </summary>
		private object activeChannelLock;

		private IContainer components;
		private PluginManager pluginManager;
		/// <summary>
		/// Saves the MessageHeaders table every 60 seconds once Initailize enables it; as a
		/// System.Timers.Timer without a synchronizing object, its Elapsed runs on a thread-pool
		/// thread, alongside any synchronization.
		/// </summary>
		private System.Timers.Timer updateTimer;
		
		/// <summary>
		/// Floor for stored dates: earlier UpdateTime or PublishTime values are raised to it, and a
		/// channel UpdateTime at or below it means the channel has never been synchronized.
		/// </summary>
		private static DateTime miniTime = new DateTime(1800, 1, 1);

		#region DataSet

		/// <summary>
		/// Every member reads and writes this one shared instance, so changes made here are seen by
		/// anything else holding it.
		/// </summary>
		internal MasterDataSet MasterDataSet
		{
			get
			{
				return MasterDataSet.Instance;
			}
		}
		
		#endregion

		#region Maps

		/// <summary>
		/// Provider maps keyed by Guid; channel providers are looked up by a channel row's
		/// ProviderGuid, and a channel whose provider is not in the map cannot be synchronized and
		/// is skipped by the refresh passes.
		/// </summary>
		public IDictionary<Guid, IFilterProvider> FilterProvidersDictionary
		{
			get;
			private set;
		}

		public IDictionary<Guid, IViewerProvider> ViewerProvidersDictionary
		{
			get;
			private set;
		}

		public IDictionary<Guid, IEditorProvider> EditorProvidersDictionary
		{
			get;
			private set;
		}

		public IDictionary<Guid, IChannelProvider> ChannelProvidersDictionary
		{
			get;
			private set;
		}

		/// <summary>
		/// Each client in here has StorePluginDatabase called whenever the dataset is saved.
		/// </summary>
		internal Dictionary<Guid, IPluginClient> PluginClientsDictionary
		{
			get;
			private set;
		}

		#endregion


		// 初始化属性和域
		private void InitFields()
		{
			// Initailize calls this again, so anything put into the maps before it is dropped.
			ChannelProvidersDictionary = new Dictionary<Guid, IChannelProvider>();
			FilterProvidersDictionary = new Dictionary<Guid, IFilterProvider>();
			PluginClientsDictionary = new Dictionary<Guid, IPluginClient>();
			ViewerProvidersDictionary = new Dictionary<Guid, IViewerProvider>();
			EditorProvidersDictionary = new Dictionary<Guid, IEditorProvider>();
			
			// Any leftover cancel and active channel are cleared along with the maps.
			activeChannel = null;
			activeChannelLock = new object();
			cancelling = false;
		}

		#endregion

		#region Maps Initializing

		// 通知频道提供者创建一个新的服务通道
		private IChannel CreateChannelInstance(Guid guid)
		{
			// Builds a channel for a stored channel row: finds the row, finds its provider by
			// ProviderGuid and asks the provider for an instance from a ChannelInfo copy of the
			// row. Each failure returns null; a missing row or provider also raises ErrorOccur, a
			// provider returning null does not.
			MasterDataSet .ChannelsRow channelRow = MasterDataSet.Channels.FindByGuid(guid);
			if (channelRow == null || channelRow.RowState == DataRowState.Deleted)
			{
				OnErrorOccur(this, "Channel not found");
				return null;
			}

			IChannelProvider iProvider;
			if (!ChannelProvidersDictionary.TryGetValue(channelRow.ProviderGuid, out iProvider))
			{
				OnErrorOccur(this, string.Format("Cannot find associated plugin for channel {0}", channelRow.Name));
				return null;
			}

			ChannelInfo info = GetChannelInfoFromRow(channelRow);

			IChannel iChannel = iProvider.CreateChannelInstance(info);
			if (iChannel == null)
			{
				return null;
			}

			// The wrapper forwards the channel's errors to this client's ErrorOccur, so callers
			// see plugin errors through one event.
			ChannelWrapper wrap = new ChannelWrapper(iChannel);
			wrap.ErrorOccur += (sender, args) =>
					{
						OnErrorOccur(this, args.ErrorMessage);
					};
			return wrap;
		}

		#endregion

		#region Synchronization

		// 通知频道客户端执行同步
		private void SynchronizeChannel(MasterDataSet.ChannelsRow channelRow)
		{
			// Downloads one channel into its folder: returns at once if a cancel is pending,
			// otherwise resolves the target folder, creates the channel and makes it active, reads
			// the global settings, ensures the attachment directory, downloads from the last
			// update time to now and stores each message. Only a finished, uncancelled download
			// advances the channel's UpdateTime.
			Monitor.Enter(this.activeChannelLock);
			
			if (this.cancelling)
			{
				Monitor.Exit(this.activeChannelLock);
				return;
			}
			
			this.cancelling = false;
			Monitor.Exit(this.activeChannelLock);

			// check the folder
			IFolder folder = null;
			MasterDataSet .FoldersRow folderRow = MasterDataSet.Folders.FindByGuid(channelRow.FolderGuid);
			// Falls back to Inbox when the channel's folder is gone or sits directly under Deleted
			// Items; a folder nested deeper below Deleted Items is used as it is.
			if (folderRow == null || folderRow.RowState == DataRowState.Deleted || folderRow.ParentGuid == DeletedItems.Guid)
			{
				folder = MasterDataSet.Folders.Inbox;
			}
			else
			{
				folder = folderRow;
			}

			IChannel channel = CreateChannelInstance(channelRow.Guid);
			if (channel == null)
			{
				return;
			}

			// Made active under the lock so CancelBlockingCall can abort this channel while
			// DownloadMessages or the store loop blocks.
			Monitor.Enter(this.activeChannelLock);
			this.activeChannel = channel;
			Monitor.Exit(this.activeChannelLock);

			// Attachments go under a directory built from the folder path, e.g. folder B under A
			// under the root gives DataDirectory\A\B.
			string dir = GetDefaultAttachmentDirectory(folder);
			// Starts from the last successful update; the settings below replace it only for a
			// channel that has never been synchronized.
			DateTime latestTime = channelRow.UpdateTime;
			bool downloadAttachments = false;

			XmlDocument xmlDocument = new XmlDocument();
			XPathNavigator navigator = xmlDocument.CreateNavigator();
			
			try
			{
				// load settings
				xmlDocument.LoadXml(this.GlobalSettings);
				// TimeSpan counts days. Example: with 7 and a channel UpdateTime of 1800-01-01,
				// the floor AddChannle stores for an unset time, the download starts seven days
				// before now.
				int timespan = navigator.SelectSingleNode("/GlobalSettings/TimeSpan").ValueAsInt;
				TimeSpan span = new TimeSpan(timespan, 0, 0, 0);
				if (latestTime <= miniTime)
				{
					latestTime = DateTime.Now - span;
				}
				
				bool checkExist = navigator.SelectSingleNode("/GlobalSettings/CheckExists").ValueAsBoolean;
				// A missing node makes SelectSingleNode return null and the read throw; the empty
				// catch then leaves every value not yet assigned at its default, so a missing
				// TimeSpan also leaves this flag false.
				downloadAttachments = navigator.SelectSingleNode("/GlobalSettings/DownloadAttachments").ValueAsBoolean;
			}
			catch
			{
			}

			try
			{
				// If the attachment directory cannot be created the sync stops before any download
				// and UpdateTime stays as it was.
				Directory.CreateDirectory(dir);
			}
			catch
			{
				this.OnErrorOccur(this, string.Format("Cannot create directory {0}", dir));
				return;
			}

			// Socket, web, invalid-operation and any other exceptions from the download are
			// swallowed; UpdateTime is then not advanced, so the next run asks for the same range
			// again.
			try
			{
				// Taken before the download starts, so the saved UpdateTime never lies past the
				// range that was asked for.
				DateTime endTime = DateTime.Now;
				IEnumerable<IMessage> messages = channel.DownloadMessages(latestTime, endTime, dir);
				// createCategoryFolder is true here, so each message's category becomes a
				// subfolder of the target folder.
				EnumerateDownloadedMessages(channelRow.Guid, folder, channel, downloadAttachments, messages, true);

				// A cancelled download keeps the old UpdateTime too, so the messages it did not
				// store are asked for again.
				Monitor.Enter(this.activeChannelLock);
				bool cancelled = this.cancelling;
				Monitor.Exit(this.activeChannelLock);
				if (cancelled)
				{
					return;
				}
				
				// Update Channel's latest time: the end of the range asked for, so what was
				// published while the download ran falls into the next range.
				ChannelInfo channelInfo = this.GetChannelInfo(channelRow.Guid);
				channelInfo.UpdateTime = endTime;
				// This also repoints a channel whose folder was missing or under Deleted Items to
				// the Inbox it was just synchronized into.
				channelInfo.FolderGuid = folder.Guid;
				this.SetChannelInfo(channelInfo);
			}
			catch (System.Net.Sockets.SocketException )
			{
			}
			catch (System.Net.WebException )
			{
			}
			catch (System.InvalidOperationException )
			{
			}
			catch
			{
			}
		}

		/// <summary>
		/// Stores each downloaded message, checking for a cancel before each one; on cancel it
		/// aborts the channel's blocking call and stops, keeping the messages already stored.
		/// MessageChanged is raised for every stored message.
		/// </summary>
		private void EnumerateDownloadedMessages(Guid channelGuid, IFolder folder, IChannel channel, bool downloadAttachments, IEnumerable<IMessage> downloadedMessagesEnumerable, bool createCategoryFolder)
		{
			foreach (IMessage message in downloadedMessagesEnumerable)
			{
				Monitor.Enter(activeChannelLock);
				if (cancelling)
				{
					Monitor.Exit(activeChannelLock);
					channel.CancelBlockingCall();
					break;
				}
				Monitor.Exit(activeChannelLock);

				IFolder realParentFolder = null;

				// mapping category to folder
				if (createCategoryFolder && message.Category.Trim().Length > 0)
				{
					realParentFolder = FindFolderByName(message.Category, folder.Guid);
					if (realParentFolder == null)
					{
						// The folder is looked up again rather than taken from NewFolder's return
						// value, which is Guid.Empty when a sibling with that name already exists.
						this.NewFolder(new LocalFolder() { Name = message.Category, Settings = null }, folder.Guid);
						realParentFolder = FindFolderByName(message.Category, folder.Guid);
					}
				}
				else
				{
					realParentFolder = folder;
				}

				Message msg = null;

				Guid newMessageGuid = Guid.Empty;
				// receiver do not recognize hashcode
				if (message.HashCode == 0)
				{
					// A hash of 0 skips the duplicate check, so the message is always added as
					// new.
					msg = new Message(Guid.Empty, message);
					msg.ChannelGuid = channelGuid;
					msg.Read = false;
					newMessageGuid = NewMessage(msg, realParentFolder.Guid);
				}
				else
				{
					// if exists, updates header
					DataRow[] rows = MasterDataSet.MessageHeaders.Select(string.Format("HashCode = {0} AND ChannelGuid = '{1}'", message.HashCode, channelGuid));
					IMessage exist = rows.Length == 0 ? null : rows[0] as IMessage;
					
					if (exist == null)
					{
						msg = new Message(Guid.Empty, message);
						msg.Read = false;
						msg.ChannelGuid = channelGuid;
						newMessageGuid = NewMessage(msg, realParentFolder.Guid);
					}
					else
					{
						newMessageGuid = exist.Guid;
						// Keeping the existing Guid makes StoreMessage overwrite that message in
						// place instead of adding another.
						msg = new Message(exist.Guid, message);
						msg.ChannelGuid = channelGuid;
						// A stored message that is unread stays unread after the update; a read
						// one takes Read from the new Message.
						if (exist.Read == false)
						{
							msg.Read = false;
						}
						
						StoreMessage(msg);
					}
				}

				if (downloadAttachments)
				{
					// The header is looked up after storing because StoreMessage replaces
					// attachment rows with new Guids, so only the current rows are found here.
					IMessage attacheMsg = this.FindMessageHeaderByGuid(newMessageGuid);
					foreach (IAttachment att in attacheMsg.Attachments)
					{
						this.DownloadAttachment(att.Guid);
					}
				}
				
				// fire event
				OnMessageChanged(msg);
			}
		}

		// 获取一个文件夹及其父文件夹(除根文件夹)的名称联接起来的路径, 用作附件的默认存储目录
		private static string GetDefaultAttachmentDirectory(IFolder folder)
		{
			// Walks from the folder up to, but not including, the root, then pops the names so the
			// outermost folder comes first; each name passes through ToPathSegment so it stays one
			// directory level.
			Stack<string> nameStack = new Stack<string>();
			IFolder current;	for (current = folder; !current.IsRoot; current = current.Parent)
			{
				nameStack.Push(current.Name);
			}

			// The AppDomain's DataDirectory value is the base, the same one GetAttachmentLocalPath
			// uses.
			string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;

			while (nameStack.Count > 0)
			{
				dir = Path.Combine(dir, ToPathSegment(nameStack.Pop()));
			}

			return dir;
		}

		// 将名称转换为单个路径段(不含驱动器号、分隔符或仅由点组成的名称)
		private static string ToPathSegment(string name)
		{
			// Drive colons and both separator characters become spaces, so "a/b:c" turns into "a b
			// c" and cannot add levels or a drive to the path.
			string segment = name.Replace(':', ' ')
				.Replace(Path.DirectorySeparatorChar, ' ')
				.Replace(Path.AltDirectorySeparatorChar, ' ');
			// A name made only of dots and spaces, such as "..", would name the current or parent
			// directory, so its dots become spaces, giving two spaces; other dots stay, so "v1.2"
			// is unchanged.
			if (segment.Trim(' ', '.').Length == 0)
			{
				segment = segment.Replace('.', ' ');
			}
			return segment;
		}

		// 判断路径是否位于指定目录之内
		private static bool IsInsideDirectory(string path, string baseDir)
		{
			// Both sides go through GetFullPath, so ".." segments are judged by where they end up,
			// and the base gets exactly one trailing separator: with base C:\data, C:\data\x
			// passes but C:\data2\x fails. Case is ignored, and a null or empty base means the
			// current directory.
			string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region Download Attachment

		// 下载附件到指定目录
		public void DownloadAttachment(Guid attachmentGuid)
		{
			// Does nothing for an unknown attachment or one whose header cannot be found;
			// otherwise the attachment row itself is passed on as the IAttachment.
			MasterDataSet.AttachmentsRow atRow = this.MasterDataSet.Attachments.FindByGuid(attachmentGuid);
			if (atRow == null)
			{
				return;
			}
			IMessage iMsg = FindMessageHeaderByGuid(atRow.MessageGuid);
			if (iMsg == null)
			{
				return;
			}

			DownloadAttachment(iMsg, atRow );
		}

		// 下载附件
		private void DownloadAttachment(IMessage message, IAttachment attachment)
		{
			// A blank LocalPath gets a computed path first, while a path already set is reused;
			// every failure resets LocalPath to empty, so the next attempt computes a new path.
			if (attachment.LocalPath.Trim().Length == 0)
			{
				attachment.LocalPath = GetAttachmentLocalPath(message, attachment);
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(attachment.LocalPath));
				}
				catch
				{
					OnErrorOccur( this, "Cannot create directory");
					attachment.LocalPath = "";
					return;
				}
			}

			// A new channel instance is made for each attachment and is not made active, so
			// CancelBlockingCall does not reach it.
			IChannel iChannel = this.CreateChannelInstance(message.ChannelGuid);
			if (iChannel == null)
			{
				attachment.LocalPath = "";
				return;
			}

			if (!iChannel.DownloadAttachment(attachment))
			{
				attachment.LocalPath = "";
				// Download failures are reported with the channel as target, the other failures
				// with this client.
				OnErrorOccur(iChannel , "Failed to download attachment.");
			}
		}

		#endregion
		
		// 将一个将频道数据库中的一行转换为值类型
		private ChannelInfo GetChannelInfoFromRow(MasterDataSet.ChannelsRow row)
		{
			// RefreshExists is stored as 1 for true, 2 for false and 0 for unset; any other number
			// also reads back as null.
			ChannelInfo info = new ChannelInfo();
			
			info.Guid = row.Guid;
			info.ProviderGuid = row.ProviderGuid;
			info.FolderGuid = row.FolderGuid;
			info.Settings = row.Settings;
			info.Name = row.Name;
			info.UpdateTime = row.UpdateTime;
			switch (row.RefreshExists)
			{
				case 1:
					info.RefreshExists = true;
					break;
				case 2:
					info.RefreshExists = false;
					break;
				case 0:
				default:
					info.RefreshExists = null;
					break;
			}
			return info;
		}

		#region IClientCore Members

		public IAttachment FindAttachmentByGuid(Guid guid)
		{
			// Returns the live attachment row, or null, so edits through the interface become
			// pending dataset changes.
			return this.MasterDataSet.Attachments.FindByGuid(guid);
		}

		#endregion

		#region Public Property

		#region IClientCore Members

		public LocalClient()
		{
			// Constructors only build the timer, the plugin manager and empty maps; the database
			// is opened by Initailize.
			InitializeComponent();
			InitFields();
		}

		public LocalClient(IContainer container)
		{
			// Once added, the container disposes this client, which saves the dataset if
			// Initailize has hooked Disposed.
			container.Add(this);
			InitializeComponent();
			InitFields();
		}

		public IDatabaseManager DatabaseManager
		{
			get
			{
				// The shared dataset also serves as the database manager.
				return this.MasterDataSet;
			}
		}

		public PluginManager PluginManager
		{
			get
			{
				return pluginManager;
			}
		}

		public IFolder Root
		{
			get
			{
				// The well-known folders are read from the Folders table on every access rather
				// than cached.
				return MasterDataSet.Folders.Root;
			}
		}

		public IFolder Inbox
		{
			get
			{
				return MasterDataSet.Folders.Inbox;
			}
		}

		public IFolder Outbox
		{
			get
			{
				return MasterDataSet.Folders.Outbox;
			}
		}

		public IFolder Drafts
		{
			get
			{
				return MasterDataSet.Folders.Drafts;
			}
		}

		public IFolder SentItems
		{
			get
			{
				return MasterDataSet.Folders.SentItems;
			}
		}

		public IFolder DeletedItems
		{
			get
			{
				return MasterDataSet.Folders.DeletedItems;
			}
		}

		#endregion

		#endregion

		#region Public Method

		#region Channel Method

		public ChannelInfo[] GetChannelInfos()
		{
			// Returns new ChannelInfo values for every channel row not marked deleted; editing
			// them changes nothing until one is passed to SetChannelInfo.
			List<ChannelInfo> infos = new List<ChannelInfo>();
			ChannelInfo info;
			foreach (MasterDataSet.ChannelsRow row in this.MasterDataSet.Channels)
			{
				if (row.RowState != DataRowState.Deleted)
				{
					info = GetChannelInfoFromRow(row);
					infos.Add(info);
				}
			}
			return infos.ToArray();
		}

		public ChannelInfo GetChannelInfo(Guid guid)
		{
			// Never returns null: an unknown or deleted channel gives an info whose Guid is
			// Guid.Empty and whose other fields keep their defaults.
			MasterDataSet.ChannelsRow row = this.MasterDataSet.Channels.FindByGuid(guid);
			ChannelInfo info = new ChannelInfo();
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				info.Guid = Guid.Empty;
			}
			else
			{
				info.Guid = row.Guid; 
				info.ProviderGuid = row.ProviderGuid;
				info.FolderGuid = row.FolderGuid;
				info.Settings = row.Settings;
				info.Name = row.Name;
				switch (row.RefreshExists)
				{
					case 1:
						info.RefreshExists = true;
						break;
					case 2:
						info.RefreshExists = false;
						break;
					case 0:
					default:
						info.RefreshExists = null;
						break;
				}
				info.UpdateTime = row.UpdateTime;
			}
			return info;
		}

		public void AddChannle(ChannelInfo channelInfo)
		{
			// A fresh Guid is always assigned, so any Guid in channelInfo is ignored, and a
			// missing or deleted target folder becomes Inbox. RefreshExists true, false and null
			// are stored as 1, 2 and 0, and an UpdateTime at or before 1800-01-01 is stored as
			// that floor, which makes the first sync use the TimeSpan window.
			MasterDataSet.FoldersRow folderRow = this.MasterDataSet.Folders.FindByGuid(channelInfo.FolderGuid);
			if (folderRow == null || folderRow.RowState == DataRowState.Deleted)
			{
				channelInfo.FolderGuid = this.MasterDataSet.Folders.Inbox.Guid;
			}
			MasterDataSet.ChannelsRow row = this.MasterDataSet.Channels.NewChannelsRow();
			row.Guid = Guid.NewGuid();
			row.Name = channelInfo.Name;
			row.ProviderGuid = channelInfo.ProviderGuid;
			row.FolderGuid = channelInfo.FolderGuid;
			if (channelInfo.RefreshExists == null)
			{
				row.RefreshExists = 0;
			}
			else
			{
				row.RefreshExists = channelInfo.RefreshExists.Value ? 1 : 2;
			}
			row.Settings = channelInfo.Settings;
			row.UpdateTime = channelInfo.UpdateTime > miniTime ? channelInfo.UpdateTime : miniTime;
			this.MasterDataSet.Channels.AddChannelsRow(row);
		}

		public void RemoveChannel(Guid guid)
		{
			// Throws ArgumentException for an unknown or already deleted channel; the row is only
			// marked deleted until the next save, and messages keep their ChannelGuid.
			MasterDataSet.ChannelsRow row = this.MasterDataSet.Channels.FindByGuid(guid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				throw new ArgumentException("Invalid Guid");
			}
			row.Delete();
		}

		public void SetChannelInfo(ChannelInfo channelInfo)
		{
			// Overwrites every field but the Guid, using the same RefreshExists encoding and date
			// floor as AddChannle; a missing folder is not replaced by Inbox here.
			MasterDataSet.ChannelsRow row = this.MasterDataSet.Channels.FindByGuid(channelInfo.Guid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				throw new ArgumentException("Invalid Guid");
			}

			row.Name = channelInfo.Name;
			row.ProviderGuid = channelInfo.ProviderGuid;
			row.FolderGuid = channelInfo.FolderGuid;
			if (channelInfo.RefreshExists == null)
			{
				row.RefreshExists = 0;
			}
			else
			{
				row.RefreshExists = channelInfo.RefreshExists.Value ? 1 : 2;
			}
			row.Settings = channelInfo.Settings;
			row.UpdateTime = channelInfo.UpdateTime > miniTime ? channelInfo.UpdateTime : miniTime;
		}

		public bool StorePluginSettings(Guid pluginGuid, string settings)
		{
			// Returns false for an unknown or deleted plugin row; otherwise the settings wait in
			// the dataset for the next save.
			MasterDataSet.PluginsRow row = this.MasterDataSet.Plugins.FindByGuid(pluginGuid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return false;
			}

			row.Settings = settings;
			return true;
		}

		// 和频道同步. 频道数据将下载到收件箱文件夹.
		public void SynchronizeChannel(Guid channelGuid)
		{
			// Each synchronization starts uncancelled: a cancel stops only the run it came in,
			// and its flag is cleared when the next one starts.
			Monitor.Enter(this.activeChannelLock);
			this.cancelling = false;
			Monitor.Exit(this.activeChannelLock);

			MasterDataSet.ChannelsRow row = this.MasterDataSet.Channels.FindByGuid(channelGuid);
			// An unknown or deleted channel raises ErrorOccur instead of throwing.
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				OnErrorOccur(this, "Channel not found");
				return;
			}

			SynchronizeChannel(row);
		}
		
		#endregion

		// 更新和保存数据
		public void UpdateDataset()
		{
			// The dataset is written first, then each plugin's own database; an exception from
			// UpdateAll skips the plugins.
			MasterDataSetTableAdapters.TableAdapterManager.Instance.UpdateAll(this.MasterDataSet);
			foreach (IPluginClient client in this.PluginClientsDictionary.Values)
			{
				client.StorePluginDatabase();
			}
		}

		#region IClientCore Members

		public IFolder RootFolder
		{
			get
			{
				// The same row as Root.
				return this.MasterDataSet.Folders.Root;
			}
		}

		public IFolder FindFolderByGuid(Guid guid)
		{
			return this.MasterDataSet.Folders.FindByGuid(guid);
		}

		public IMessage FindMessageByGuid(Guid guid)
		{
			// Two steps: the in-memory header must exist and not be deleted, then the full message
			// with content is fetched from the database into a new table; either missing gives
			// null. The returned row belongs to that new table, so it is saved through
			// MessagesTableAdapter.Update.
			MasterDataSet .MessageHeadersRow header = this.MasterDataSet.MessageHeaders.FindByGuid(guid);
			if (header == null || header.RowState == DataRowState.Deleted)
			{
				return null;
			}

			MasterDataSet.MessagesDataTable msgs = MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.GetDataByGuid(guid);
			if (msgs.Count == 0)
			{
				return null;
			}

			return msgs[0];
		}

		public IMessage FindMessageHeaderByGuid(Guid guid)
		{
			// Header row only; no content is fetched from the database.
			return this.MasterDataSet.MessageHeaders.FindByGuid(guid);
		}

		public bool StoreFolder(IFolder folder)
		{
			// Only Name and Settings are written; parent changes go through MoveFolder. Returns
			// false when a sibling not marked deleted already has the name, or the folder row is
			// unknown or deleted. folder.Parent is read, so the folder needs a parent.
			DataRow[] sameNameRows = MasterDataSet.Folders.Select(string.Format("NAME = '{0}' AND PARENTGUID = '{1}' AND GUID <> '{2}'", EscapeFilterValue(folder.Name), folder.Parent.Guid, folder.Guid));
			if (this.NumOfInUseRows(sameNameRows) != 0)
			{
				return false;
			}

			MasterDataSet.FoldersRow row = this.MasterDataSet.Folders.FindByGuid(folder.Guid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return false;
			}

			row.Name = folder.Name;
			row.Settings = folder.Settings;

			this.OnFolderChanged(folder);

			return true;
		}

		private int NumOfInUseRows(DataRow[] rows)
		{
			// Rows marked Deleted are not counted, so a deleted folder does not block reuse of its
			// name.
			int count = 0;
			foreach (DataRow row in rows)
			{
				if (row.RowState != DataRowState.Deleted)
				{
					count++;
				}
			}
			return count;
		}

		// 转义过滤表达式中的单引号
		private static string EscapeFilterValue(string value)
		{
			// Doubles single quotes for a DataTable filter literal, e.g. O'Brien becomes O''Brien;
			// null stays null and formats as an empty string.
			return value == null ? null : value.Replace("'", "''");
		}

		#endregion

		#region Folder Methods

		// 利用一个文件夹的数据行来进行和频道的同步
		// <para>只同步该文件夹下的Channel</para>
		private void SynchronizeFolder(MasterDataSet.FoldersRow folderRow, bool recursive)
		{
			// Works depth first, finishing subfolders before this folder; under Inbox it downloads
			// the folder's channels and then refreshes its stored headers, under Outbox it sends
			// each stored message, and elsewhere it does nothing. A pending cancel makes each
			// level return at entry.
			Monitor.Enter(this.activeChannelLock);
			
			if (this.cancelling)
			{
				Monitor.Exit(this.activeChannelLock);
				return;
			}

			this.cancelling = false;
			Monitor.Exit(this.activeChannelLock);
			
			if (recursive)
			{
				foreach (MasterDataSet.FoldersRow sub in folderRow.SubFolders)
				{
					if (sub.RowState != DataRowState.Deleted)
					{
						this.SynchronizeFolder(sub, recursive);
					}
				}
			}
			
			// Channels are matched by exact FolderGuid, so only those pointing at this folder run
			// here; subfolders' channels already ran in the recursion above.
			if (this.MasterDataSet.Folders.Inbox.IsAncestorOf(folderRow))
			{
				for (int i = 0; i < this.MasterDataSet.Channels.Count; i++)
				{
					MasterDataSet.ChannelsRow row = this.MasterDataSet.Channels[i];
					if (row.RowState != DataRowState.Deleted)
					{
						if (row.FolderGuid == folderRow.Guid)
						{
							this.SynchronizeChannel(row);
						}
					}
				}

				// 	CheckExist
				bool checkExist = false;
				XmlDocument xmlDocument = new XmlDocument();
				XPathNavigator navigator = xmlDocument.CreateNavigator();
				try
				{
					xmlDocument.LoadXml(this.GlobalSettings);
					checkExist = navigator.SelectSingleNode("/GlobalSettings/CheckExists").ValueAsBoolean;
				}
				catch
				{
				}

				// Refresh rule per header: a set RefreshExists decides (true refreshes, false
				// never does), and null defers to the global CheckExists. Example: null with
				// CheckExists true refreshes, false with CheckExists true does not. Headers whose
				// channel's provider is not loaded are skipped.
				foreach (IMessage hd in this.GetMessageHeaders(folderRow.Guid))
				{
					Monitor.Enter(this.activeChannelLock);
					
					if (this.cancelling)
					{
						Monitor.Exit(this.activeChannelLock);
						return;
					}

					Monitor.Exit(this.activeChannelLock);
					
					ChannelInfo info = this.GetChannelInfo(hd.ChannelGuid);

					if (this.ChannelProvidersDictionary.ContainsKey(info.ProviderGuid))
					{
						if ((info.RefreshExists != null && info.RefreshExists.Value) || (info.RefreshExists == null && checkExist))
						{
							this.SynchronizeMessage(hd.Guid);
						}
					}
				}
			}
			else if (this.MasterDataSet.Folders.Outbox.IsAncestorOf(folderRow))
			{
				// Every header row of an Outbox folder is handed to SynchronizeMessage, which
				// chooses send or reply and moves successes to Sent Items.
				foreach (MasterDataSet .MessageHeadersRow row in folderRow.MessageHeaders)
				{
					this.SynchronizeMessage(row.Guid);
				}
			}
		}

		#endregion

		#endregion
		
		// 创建一个新的空数据库. 原有的数据库将被清空.
		public void CreateMasterDatabase()
		{
			// Deletes and then recreates the database, so every stored folder, channel and message
			// is lost.
			MasterDataSet.DeleteDataBase();
			MasterDataSet.CreateDataBase();
		}
		
		// 初始化状态
		public void Initailize()
		{
			// Order matters: the maps are reset before the plugin manager starts, and the database
			// must exist, or FileNotFoundException is thrown, and be initialised before the plugin
			// manager runs.
			this.InitFields();
			
			// open master database
			if (!this.MasterDataSet.IsDatabaseExist())
			{
				throw new FileNotFoundException();
			}
			MasterDataSet.Initialize();

			// 装载插件. 装载插件将从数据库取列表, 然后初始化通道.
			this.pluginManager.Initialize(this);
			// The handler is attached after Initialize returns, so plugin errors raised while it
			// runs do not reach it.
			this.pluginManager.PluginInternalException += new PluginErrorEventHandler(this.pluginManager_PluginInternalException);

			// 自动清除
			Disposed += new EventHandler(this.LocalClient_Disposed);

			// Unsaved header changes, such as read marks, are written every minute from now on.
			this.updateTimer.Enabled = true;
		}

		// 当释放时自动清除
		private void LocalClient_Disposed(object sender, EventArgs e)
		{
			// Runs when Component raises Disposed, after Dispose(bool) has already disposed the
			// timer and plugin manager.
			SaveDatabase();
		}
		
		private void SaveDatabase()
		{
			// Attachments are written on their own before UpdateAll, then each plugin stores its
			// database; any exception propagates out of Dispose.
			MasterDataSetTableAdapters.TableAdapterManager.Instance.AttachmentsTableAdapter.Update(this.MasterDataSet);
			MasterDataSetTableAdapters.TableAdapterManager.Instance.UpdateAll(this.MasterDataSet);
			foreach (IPluginClient client in this.PluginClientsDictionary.Values)
			{
				client.StorePluginDatabase();
			}
			
		}

		private void updateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Writes only MessageHeaders, where read marks and other header edits from
			// MarkAllMessages or StoreMessageHeader wait; folder, channel and attachment changes
			// stay pending until a full save.
			MasterDataSetTableAdapters.TableAdapterManager.Instance.MessageHeadersTableAdapter.Update(this.MasterDataSet.MessageHeaders);
		}

		private void pluginManager_PluginInternalException(object sender, PluginErrorEventArgs e)
		{
			// Disables the failing plugin before reporting. If Target is not an IPlugin, plug is
			// null, reading plug.Guid throws inside the try and is swallowed, and the error is
			// still reported with a null target; the text is "Plugin Error" directly followed by
			// the message.
			IPlugin plug = e.Target as IPlugin;
			try
			{
				pluginManager.DisablePlugin(plug.Guid);
			}
			catch
			{
			}
			OnErrorOccur(plug, "Plugin Error" + e.ErrorMessage);
		}

		#region Synchronization

		// 和频道进行同步
		public void SynchronizeAll()
		{
			// Three passes in order: download every channel, refresh stored headers by the
			// RefreshExists and CheckExists rule, then send everything under Outbox; a cancel is
			// checked before each channel and each header.
			Monitor.Enter(this.activeChannelLock);
			this.cancelling = false;
			Monitor.Exit(this.activeChannelLock);

			foreach (ChannelInfo info in this.GetChannelInfos())
			{
				Monitor.Enter(this.activeChannelLock);
				
				if (this.cancelling)
				{
					Monitor.Exit(this.activeChannelLock);
					return;
				}

				Monitor.Exit(this.activeChannelLock);
				
				// The public overload resets the cancel flag for each channel and reports an
				// unknown channel through ErrorOccur.
				this.SynchronizeChannel(info.Guid);
			}

			// 	CheckExist
			bool checkExist = false;
			XmlDocument xmlDocument = new XmlDocument();
			XPathNavigator navigator = xmlDocument.CreateNavigator();
			try
			{
				xmlDocument.LoadXml(this.GlobalSettings);
				checkExist = navigator.SelectSingleNode("/GlobalSettings/CheckExists").ValueAsBoolean;
			}
			catch
			{
			}

			// This pass goes over every stored header regardless of folder; SynchronizeMessage
			// then acts only on Inbox and Outbox descendants.
			foreach (MasterDataSet .MessageHeadersRow mr in this.MasterDataSet.MessageHeaders)
			{
				Monitor.Enter(this.activeChannelLock);
				
				if (this.cancelling)
				{
					Monitor.Exit(this.activeChannelLock);
					return;
				}
				
				Monitor.Exit(this.activeChannelLock);
				
				if (mr.RowState != DataRowState.Deleted)
				{
					ChannelInfo info = this.GetChannelInfo(mr.ChannelGuid);

					if (this.ChannelProvidersDictionary.ContainsKey(info.ProviderGuid))
					{
						if ((info.RefreshExists != null && info.RefreshExists.Value) || (info.RefreshExists == null && checkExist))
						{
							this.SynchronizeMessage(mr.Guid);
						}
					}
				}
			}

			// Through the row, as the public overload would clear a cancel that came meanwhile.
			this.SynchronizeFolder(this.MasterDataSet.Folders.FindByGuid(this.Outbox.Guid), true);
		}

		public void SynchronizeFolder(Guid guid)
		{
			// Clears a pending cancel and synchronizes the folder with all its subfolders; the
			// guid must name an existing folder row.
			Monitor.Enter(this.activeChannelLock);
			this.cancelling = false;
			Monitor.Exit(this.activeChannelLock);

			MasterDataSet.FoldersRow folderRow = this.MasterDataSet.Folders.FindByGuid(guid);
			this.SynchronizeFolder(folderRow, true);
		}

		// 和一个消息进行同步
		// <para>同步处理的对象为: "发件箱"或"收件箱"及它们的子文件夹</para>
		private void SynchronizeMessage(MasterDataSet.MessagesRow msg)
		{
			// Returns early on a pending cancel or when no channel can be built. Outbox messages
			// are sent or replied to, Inbox messages are fetched again through UpdateMessage and
			// merged like a download, and messages in other folders are left alone.
			Monitor.Enter(this.activeChannelLock);
			
			if (this.cancelling)
			{
				Monitor.Exit(this.activeChannelLock);
				return;
			}

			this.cancelling = false;
			Monitor.Exit(this.activeChannelLock);
			
			IChannel channel = CreateChannelInstance(msg.ChannelGuid);
			if (channel == null)
			{
				return;
			}

			Message message = new Message(msg.Guid, msg);

			if (MasterDataSet.Folders.Outbox.IsAncestorOf(message.Folder))
			{
				// 由于DownloadMessage无法取得所有附加信息, 所以先更新数据库
				MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.Update(msg);

				// 回复或是发送?
				IMessage replyTo = FindMessageByGuid(message.ReplyGuid);
				bool sendFlag = false;
				// A ReplyGuid that resolves to a stored full message makes this a reply; otherwise
				// the message is sent as new.
				if (replyTo == null)
				{
					sendFlag = channel.SendMessage(message);
				}
				else
				{
					sendFlag = channel.ReplyMessage(replyTo, message);
				}

				// On success the message is marked read, stored and moved to Sent Items; on
				// failure the row's pending changes are rejected and it stays in Outbox.
				if (sendFlag)
				{
					message.Read = true;
					this.StoreMessage(message);
					
					this.MoveMessage(msg.Guid, MasterDataSet.Folders.SentItems.Guid);
				}
				else
				{
					msg.RejectChanges();
				}
			}
			else if (MasterDataSet.Folders.Inbox.IsAncestorOf(message.Folder))
			{
				// The updates are merged into the message's own folder with attachments downloaded
				// and no category subfolders; the Message built above is then stored as well.
				this.EnumerateDownloadedMessages(msg.ChannelGuid, msg.Folder, channel, true, channel.UpdateMessage(message), false);
				this.StoreMessage(message);
			}
		}

		public void SynchronizeMessage(Guid guid)
		{
			// Loads the full message with content from the database, not the in-memory header; a
			// missing message raises ErrorOccur.
			Monitor.Enter(this.activeChannelLock);
			this.cancelling = false;
			Monitor.Exit(this.activeChannelLock);

			MasterDataSet.MessagesDataTable table = MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.GetDataByGuid(guid);
			if (table.Count == 0)
			{
				this.OnErrorOccur(this, "Message not found!");
				return;
			}
			this.SynchronizeMessage(table[0]);
		}

		// 全局设置
		public string GlobalSettings
		{
			get
			{
				// Backed by the Settings column of the first GlobalSettings row; the sync code
				// parses it as XML with TimeSpan, CheckExists and DownloadAttachments under a
				// GlobalSettings element. Setting it changes only the dataset until the next save.
				return this.MasterDataSet.GlobalSettings[0].Settings; 
			}
			set
			{
				this.MasterDataSet.GlobalSettings[0].Settings = value;
			}
		}

		#endregion

		#region Events

		// 发生错误时发出的事件
		public event PluginErrorEventHandler ErrorOccur;
		
		/// <summary>
		/// The sender is always this client; target names where the error came from, such as a
		/// channel or plugin.
		/// </summary>
		protected internal virtual void OnErrorOccur(object target, string message)
		{
			if (this.ErrorOccur != null)
			{
				this.ErrorOccur(this, new PluginErrorEventArgs(target, message));
			}
		}

		// 取消阻塞调用
		public void CancelBlockingCall()
		{
			// Cancellation flags the current run and aborts the active channel under the same lock
			// the sync loops use. The active channel is cleared whether or not the abort throws;
			// the flag stays set until the next synchronization starts.
			Monitor.Enter(this.activeChannelLock);
			try
			{
				this.cancelling = true;
				if (this.activeChannel == null)
				{
					return;
				}
				this.activeChannel.CancelBlockingCall();
			}
			catch
			{
				throw;
			}
			finally
			{
				this.activeChannel = null;
				Monitor.Exit(this.activeChannelLock);
			}
		}

		public event MessageEventHandler MessageChanged;

		/// <summary>
		/// Raised when messages are added, stored, moved or deleted and for each downloaded
		/// message; for a deletion the argument is the deleted row, whose current values can no
		/// longer be read.
		/// </summary>
		protected virtual void OnMessageChanged(IMessage msg)
		{
			if (this.MessageChanged != null)
			{
				this.MessageChanged(this, new MessageEventArgs(msg));
			}
		}

		public event FolderEventHandler FolderChanged;

		/// <summary>
		/// Raised by StoreFolder, NewFolder, DeleteFolder and MoveFolder; folders created by
		/// CopyFolder appear without this event.
		/// </summary>
		protected virtual void OnFolderChanged(IFolder folder)
		{
			if (this.FolderChanged != null)
			{
				this.FolderChanged(this, new FolderEventArgs(folder));
			}
		}
		
		#endregion

		#region IClientCore Members

		#region Folder Methods

		public IFolder[] GetSubFolders(Guid parentGuid)
		{
			// Returns a copied array, so later folder changes do not alter it; an unknown or
			// deleted parent gives an empty array.
			MasterDataSet.FoldersRow row = this.MasterDataSet.Folders.FindByGuid(parentGuid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return new IFolder[] { };
			}

			List<IFolder> ifolders = new List<IFolder>(row.SubFolders);

			return ifolders.ToArray();
		}

		public Guid NewFolder(IFolder folder, Guid parentGuid)
		{
			// Returns Guid.Empty when a sibling not marked deleted already uses the name; the
			// parent Guid is taken as given.
			DataRow[] sameNameRows = MasterDataSet.Folders.Select(string.Format("NAME = '{0}' AND PARENTGUID = '{1}'", EscapeFilterValue(folder.Name), parentGuid));
			if (this.NumOfInUseRows(sameNameRows) != 0)
			{
				return Guid.Empty;
			}

			MasterDataSet.FoldersRow row = this.MasterDataSet.Folders.NewFoldersRow();
			row.Guid = Guid.NewGuid();
			row.ParentGuid = parentGuid;
			row.Name = folder.Name;
			row.Settings = folder.Settings;
			this.MasterDataSet.Folders.AddFoldersRow(row);

			this.OnFolderChanged(row);

			return row.Guid;
		}

		public void DeleteFolder(Guid guid)
		{
			// Marks only this row deleted; its subfolders and messages are not touched here.
			MasterDataSet.FoldersRow row = this.MasterDataSet.Folders.FindByGuid(guid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return;
			}
			row.Delete();
			this.OnFolderChanged(row);
		}

		public void MoveFolder(Guid folderGuid, Guid newParentGuid)
		{
			// Moving into Deleted Items repoints this folder's own channels to Inbox; channels of
			// its subfolders keep their folder.
			MasterDataSet.FoldersRow row = this.MasterDataSet.Folders.FindByGuid(folderGuid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return;
			}

			if (newParentGuid == this.DeletedItems.Guid)
			{
				MasterDataSet.ChannelsRow[] rows = row.GetChannelsRows();
				for (int i = 0; i < rows.Length; i++)
				{
					if (rows[i].RowState != DataRowState.Deleted)
					{
						rows[i].FolderGuid = this.Inbox.Guid;
					}
				}
			}
			
			row.ParentGuid = newParentGuid;
			
			this.OnFolderChanged(row);
		}

		public Guid CopyFolder(Guid folderGuid, Guid newParentGuid)
		{
			// On failure every pending change in the Folders and Messages tables is rejected, not
			// only the ones made by this copy. A folder is not copied into itself or below itself,
			// where the copy would be copied again without end.
			MasterDataSet.FoldersRow row = this.MasterDataSet.Folders.FindByGuid(folderGuid);
			if (row != null && row.RowState != DataRowState.Deleted && row.IsAncestorOf(this.FindFolderByGuid(newParentGuid)))
			{
				return Guid.Empty;
			}
			// CopyFolderRecursive calls back into this method for each subfolder, so the ancestor
			// check and the rollback run at every level.
			Guid newGuid = this.CopyFolderRecursive(folderGuid, newParentGuid);
			if (newGuid == Guid.Empty)
			{
				this.MasterDataSet.Folders.RejectChanges();
				this.MasterDataSet.Messages.RejectChanges();
				return Guid.Empty;
			}
			return newGuid;
		}

		// 复制一个文件夹. 返回新文件夹的指南
		private Guid CopyFolderRecursive(Guid folderGuid, Guid newParentGuid)
		{
			// Adds the new folder row first so subfolders and messages can be placed under its
			// Guid; messages are copied through CopyMessage, which writes them to the database at
			// once. Returns Guid.Empty as soon as any child copy fails.
			MasterDataSet.FoldersRow row = this.MasterDataSet.Folders.FindByGuid(folderGuid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return Guid.Empty;
			}

			MasterDataSet.FoldersRow newRow = this.MasterDataSet.Folders.NewFoldersRow();
			newRow.Guid = Guid.NewGuid();
			newRow.Name = row.Name;
			newRow.ParentGuid = newParentGuid;
			newRow.Settings = row.Settings;
			this.MasterDataSet.Folders.AddFoldersRow(newRow);

			foreach (IFolder subFolder in row.SubFolders)
			{
				if (this.CopyFolder(subFolder.Guid, newRow.Guid) == Guid.Empty)
				{
					return Guid.Empty;
				}
			}
			foreach (IMessage msg in row.MessageHeaders)
			{
				if (this.CopyMessage(msg.Guid, newRow.Guid) == Guid.Empty)
				{
					return Guid.Empty;
				}
			}
			return newRow.Guid;
		}

		// 得到一个消息/文件夹最上层父文件夹(根文件夹下的那一层)的Guid
		private Guid GetOriginalFolderGuid(Guid folderGuid)
		{
			// Climbs parents until the one directly under Root. Example: C in Root > A > B > C
			// yields A's Guid, and A itself yields A; an unknown or deleted folder gives
			// Guid.Empty.
			MasterDataSet.FoldersRow folder = this.MasterDataSet.Folders.FindByGuid(folderGuid);
			if (folder == null || folder.RowState == DataRowState.Deleted)
			{
				return Guid.Empty;
			}

			IFolder cur = folder;
			while (cur.Parent != this.Root)
			{
				cur = cur.Parent;
			}
			return cur.Guid;
		}

		#endregion

		#region Message Methods

		// 加入新消息. 传入参数的Guid会被忽略
		// <param name="message">消息来源. message包含的所有数据会被复制. 传入参数的Guid会被忽略</param>
		// <param name="folderGuid">消息存储的目标文件夹的Guid</param>
		public Guid NewMessage(IMessage message, Guid folderGuid)
		{
			// Fails with Guid.Empty for an unknown or deleted folder. Steps in order: add the
			// header row, insert the full message through the adapter, read it back, copy custom
			// fields and attachments, then save the full message again.
			MasterDataSet.FoldersRow row = this.MasterDataSet.Folders.FindByGuid(folderGuid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return Guid.Empty;
			}

			Guid newGuid = Guid.NewGuid();   // 新的GUID
			// Dates before 1800-01-01, an unset DateTime among them, are stored as 1800-01-01.
			DateTime updateDT = message.UpdateTime > miniTime ? message.UpdateTime : miniTime;
			DateTime publishDT = message.PublishTime > miniTime ? message.PublishTime : miniTime;

			// 表头行
			MasterDataSet.MessageHeadersRow rowMHeader = this.MasterDataSet.MessageHeaders.NewMessageHeadersRow();
			rowMHeader.Guid = newGuid;
			rowMHeader.FolderGuid = folderGuid;
			rowMHeader.Read = message.Read;
			rowMHeader.Title = message.Title;
			rowMHeader.PublishTime = publishDT;
			rowMHeader.ChannelGuid = message.ChannelGuid;
			rowMHeader.UpdateTime = updateDT;
			rowMHeader.Author = message.Author;
			rowMHeader.Category = message.Category;
			rowMHeader.ReplyGuid = message.ReplyGuid;
			rowMHeader.Receiver = message.Receiver;
			rowMHeader.HashCode = message.HashCode;
			Guid originalFolderGuid = this.GetOriginalFolderGuid(folderGuid);
			// Records the top-level folder, directly under Root, above the target folder.
			rowMHeader.OriginalFolderGuid = originalFolderGuid;

			this.MasterDataSet.MessageHeaders.AddMessageHeadersRow(rowMHeader);
			// Marking the header Unchanged keeps the UpdateAll below from writing this header row;
			// the message is written by the Insert that follows, with every header field plus
			// content.
			rowMHeader.AcceptChanges();

			// 消息内容行. 先取得它以得到其中的附件列表
			MasterDataSetTableAdapters.TableAdapterManager.Instance.UpdateAll(this.MasterDataSet);
			int result = MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.Insert(newGuid, folderGuid, message.ChannelGuid, message.Read, message.Title, publishDT, updateDT, message.Author, message.Category, message.Content, null, message.ReplyGuid, message.Receiver, message.ViewerGuid, message.EditorGuid, message.HashCode, originalFolderGuid);
			// If the insert or the read-back fails, the header row is removed so the dataset shows
			// no message without a stored body.
			if (result == 0)
			{
				this.MasterDataSet.MessageHeaders.Rows.Remove(rowMHeader);
				return Guid.Empty;
			}

			MasterDataSet.MessagesDataTable msgTable = MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.GetDataByGuid(newGuid);
			if (msgTable.Count == 0)
			{
				this.MasterDataSet.MessageHeaders.Rows.Remove(rowMHeader);
				return Guid.Empty;
			}

			MasterDataSet.MessagesRow msgRow = msgTable[0];
			// 复制自定义域
			foreach (KeyValuePair<string, string> pair in message.CustomFields)
			{
				msgRow.CustomFields.Add(pair);
			}
			// 复制附件
			foreach (IAttachment att in message.Attachments)
			{
				// Attachments get fresh Guids and point at the new header; they are added after
				// UpdateAll, so they stay pending until the next full save.
				this.MasterDataSet.Attachments.AddAttachmentsRow(Guid.NewGuid(), rowMHeader,
					att.FileName, att.Size, att.RemoteUrl, att.LocalPath, att.Description);
			}
			MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.Update(msgRow);
			// Accepted again so the header save on the timer sees no change for this row.
			rowMHeader.AcceptChanges();

			this.OnMessageChanged(msgRow);

			return newGuid;
		}

		// 得到一个文件夹下的所有消息表头. 如果文件夹不存在则返回空数组
		public IMessage[] GetMessageHeaders(Guid folderGuid)
		{
			MasterDataSet.FoldersRow row = this.MasterDataSet.Folders.FindByGuid(folderGuid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return new IMessage[] { };
			}

			List<IMessage> iMessages = new List<IMessage>(row.MessageHeaders);

			return iMessages.ToArray();
		}

		public void MoveMessage(Guid guid, Guid folderGuid)
		{
			// Moves both the header and the stored full message; if the full message cannot be
			// loaded, every pending change on the header is rejected, not only the folder.
			// OriginalFolderGuid stays as it was.
			MasterDataSet.MessageHeadersRow row = this.MasterDataSet.MessageHeaders.FindByGuid(guid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return;
			}
			row.FolderGuid = folderGuid;

			MasterDataSet.MessagesDataTable msgTable = MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.GetDataByGuid(guid);
			if (msgTable.Count == 0)
			{
				row.RejectChanges();
				return;
			}

			MasterDataSet .MessagesRow msgRow = msgTable[0];
			msgRow.FolderGuid = folderGuid;

			// UpdateAll also writes every other pending change in the dataset.
			MasterDataSetTableAdapters.TableAdapterManager.Instance.UpdateAll(this.MasterDataSet);
			MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.Update(msgRow);
			row.AcceptChanges();
			this.OnMessageChanged(msgRow);
		}

		public Guid CopyMessage(Guid guid, Guid folderGuid)
		{
			// Copies through NewMessage from the full database row, so the copy gets a new Guid,
			// an OriginalFolderGuid from the target folder and new attachment rows.
			MasterDataSet.MessageHeadersRow row = this.MasterDataSet.MessageHeaders.FindByGuid(guid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return Guid.Empty;
			}

			MasterDataSet.MessagesDataTable msgTable = MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.GetDataByGuid(guid);
			if (msgTable.Count == 0)
			{
				return Guid.Empty;
			}

			return this.NewMessage(msgTable[0], folderGuid);
		}

		// 存储一条消息
		public void StoreMessage(IMessage message)
		{
			// Overwrites header and full message from the given IMessage, matched by its Guid; an
			// unknown header makes this a no-op, and a missing full message undoes the header
			// edits.
			MasterDataSet.MessageHeadersRow row = this.MasterDataSet.MessageHeaders.FindByGuid(message.Guid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return;
			}
			
			DateTime updateDT = message.UpdateTime > miniTime ? message.UpdateTime : miniTime;
			DateTime publishDT = message.PublishTime > miniTime ? message.PublishTime : miniTime;

			row.Read = message.Read;
			row.Title = message.Title;
			row.PublishTime = publishDT;
			row.UpdateTime = updateDT;
			row.Author = message.Author;
			row.Category = message.Category;
			row.ReplyGuid = message.ReplyGuid;
			row.Receiver = message.Receiver;
			row.HashCode = message.HashCode;

			MasterDataSet.MessagesDataTable msgTable = MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.GetDataByGuid(message.Guid);
			if (msgTable.Count == 0)
			{
				row.RejectChanges();
				return;
			}
			MasterDataSet.MessagesRow msgRow = msgTable[0];

			msgRow.Read = message.Read;
			msgRow.Title = message.Title;
			msgRow.PublishTime = publishDT;
			msgRow.UpdateTime = updateDT;
			msgRow.Author = message.Author;
			msgRow.Category = message.Category;
			msgRow.ReplyGuid = message.ReplyGuid;
			msgRow.Receiver = message.Receiver;
			msgRow.HashCode = message.HashCode;
			msgRow.ChannelGuid = message.ChannelGuid;
			msgRow.Content = message.Content;
			msgRow.ViewerGuid = message.ViewerGuid;
			msgRow.EditorGuid = message.EditorGuid;
			
			// 更新自定义域
			msgRow.CustomFields.Clear();
			// Custom fields are replaced wholesale, not merged.
			foreach (KeyValuePair<string, string> pair in message.CustomFields)
			{
				msgRow.CustomFields.Add(pair);
			}
			
			// 更新附件
			foreach (MasterDataSet .AttachmentsRow attRow in row.Attachments)
			{
				// Every attachment row is deleted and re-added with a new Guid, so attachment
				// Guids held before this call no longer resolve; LocalPath comes from the incoming
				// attachments.
				attRow.Delete();
			}
			foreach (IAttachment att in message.Attachments)
			{
				this.MasterDataSet.Attachments.AddAttachmentsRow(Guid.NewGuid(), row,
					att.FileName, att.Size, att.RemoteUrl, att.LocalPath, att.Description);
			}

			// Writes every pending dataset change, then the full message, then marks the header
			// unchanged.
			MasterDataSetTableAdapters.TableAdapterManager.Instance.UpdateAll(this.MasterDataSet);
			MasterDataSetTableAdapters.TableAdapterManager.Instance.MessagesTableAdapter.Update(msgRow);
			row.AcceptChanges();

			this.OnMessageChanged(msgRow);
		}

		public void DeleteMessage(Guid guid)
		{
			// Marks only the header deleted; attachment rows and the stored full message are not
			// touched here, and the deletion reaches the database at the next header or full save.
			MasterDataSet.MessageHeadersRow row = this.MasterDataSet.MessageHeaders.FindByGuid(guid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return;
			}
			row.Delete();
			
			// 事件
			this.OnMessageChanged(row);
		}

		public int GetUnreadMessageCount(Guid folderGuid, bool recursive)
		{
			// Example: 2 unread here and 3 in a subfolder give 2 without recursion and 5 with it;
			// an unknown or deleted folder counts 0.
			MasterDataSet.FoldersRow folder = this.MasterDataSet.Folders.FindByGuid(folderGuid);
			if (folder == null || folder.RowState == DataRowState.Deleted)
			{
				return 0;
			}

			ICollection<IMessage> collection = folder.MessageHeaders;
			int unreadCount = 0;

			foreach (IMessage msg in collection)
			{
				if (!msg.Read)
				{
					unreadCount++;
				}
			}

			if (recursive)
			{
				foreach (IFolder sub in folder.SubFolders)
				{
					unreadCount += this.GetUnreadMessageCount(sub.Guid, true);
				}
			}
			
			return unreadCount;
		}

		public void MarkAllMessages(Guid folderGuid, bool read)
		{
			// Always recurses into subfolders; only header rows change, and the one-minute header
			// save writes them.
			MasterDataSet.FoldersRow folder = this.MasterDataSet.Folders.FindByGuid(folderGuid);
			if (folder == null || folder.RowState == DataRowState.Deleted)
			{
				return;
			}

			// 先遍历本级
			foreach (IMessage msg in folder.MessageHeaders)
			{
				msg.Read = read;
			}

			// 再遍历下级
			foreach (IFolder sub in folder.SubFolders)
			{
				this.MarkAllMessages(sub.Guid, read);
			}
		}

		public void StoreMessageHeader(IMessage message)
		{
			// Updates the header row in memory only: no database write, no change to the full
			// message and no MessageChanged event.
			MasterDataSet.MessageHeadersRow row = this.MasterDataSet.MessageHeaders.FindByGuid(message.Guid);
			if (row == null || row.RowState == DataRowState.Deleted)
			{
				return;
			}
			
			// 表头行
			DateTime updateDT = message.UpdateTime > miniTime ? message.UpdateTime : miniTime;
			DateTime publishDT = message.PublishTime > miniTime ? message.PublishTime : miniTime;
			row.Read = message.Read;
			row.Title = message.Title;
			row.PublishTime = publishDT;
			row.UpdateTime = updateDT;
			row.Author = message.Author;
			row.Category = message.Category;
			row.ReplyGuid = message.ReplyGuid;
			row.Receiver = message.Receiver;
			row.HashCode = message.HashCode;
		}

		#endregion

		#region Search

		public IFolder FindFolderByName(string name, Guid parentGuid)
		{
			// Exact, case-sensitive name match with the first hit winning; null when the parent is
			// unknown or deleted or no child matches.
			MasterDataSet.FoldersRow parent = this.MasterDataSet.Folders.FindByGuid(parentGuid);
			if (parent == null || parent.RowState == DataRowState.Deleted)
			{
				return null;
			}

			foreach (IFolder item in parent.SubFolders)
			{
				if (item.Name == name)
				{
					return item;
				}
			}
			return null;
		}

		public IMessage[] Search(string title, string author, bool unreadOnly)
		{
			// Joins the given criteria with AND, skipping a null title or author. Example: title
			// "net" with unreadOnly gives [Title] LIKE '%net%' AND [Read] = 'FALSE'. With no
			// criteria the filter is empty and every current header is returned; only CurrentRows
			// are searched, so deleted headers are left out.
			StringBuilder builder = new StringBuilder();
			bool empty = true;
			
			if (title != null)
			{
				if (!empty)
				{
					builder.Append(" AND ");
				}
				builder.Append(string.Format("[Title] LIKE '%{0}%'", EscapeFilterValue(title)));
				empty = false;
			}
			
			if (author != null)
			{
				if (!empty)
				{
					builder.Append(" AND ");
				}
				builder.Append(string.Format("[Author] LIKE '%{0}%'", EscapeFilterValue(author)));
				empty = false;
			}

			if (unreadOnly)
			{
				if (!empty)
				{
					builder.Append(" AND ");
				}
				builder.Append("[Read] = 'FALSE'");
				empty = false;
			}

			DataRow[] rows = this.MasterDataSet.MessageHeaders.Select(builder.ToString(), "", DataViewRowState.CurrentRows);

			IMessage[] msgs = new IMessage[rows.Length];

			for (int i = 0; i < rows.Length; i++)
			{
				msgs[i] = (IMessage)rows[i];
			}

			return msgs;
		}

		public string GetAttachmentLocalPath(IMessage ownerMessage, IAttachment attachment)
		{
			// Attachments are not downloaded yet.
			if (attachment.LocalPath.Trim().Length == 0)
			{
				// path with name
				Stack<string> nameStack = new Stack<string>();
				// The path is DataDirectory, then each folder from below the root down, then the
				// message title, each made one segment; e.g. message "Report" in A > B gives
				// DataDirectory\A\B\Report.
				IFolder current; for (current = ownerMessage.Folder; !current.IsRoot; current = current.Parent)
				{
					nameStack.Push(current.Name);
				}

				string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;

				while (nameStack.Count > 0)
				{
					dir = Path.Combine(dir, ToPathSegment(nameStack.Pop()));
				}

				dir = Path.Combine(dir, ToPathSegment(ownerMessage.Title));

				// filename
				int j = 1;
				string attachmentName = ToPathSegment(attachment.FileName);
				string fileName = Path.Combine(dir, attachmentName);
				// Existing files are not reused: with a.txt taken the name becomes a (1).txt, then
				// a (2).txt, and so on.
				while (File.Exists(fileName))
				{
					fileName = Path.Combine(dir, Path.GetFileNameWithoutExtension(attachmentName) +
					string.Format(" ({0})", j) + Path.GetExtension(attachmentName));
					j++;
				}
				dir = fileName;

				string baseDir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
				// A result with invalid path characters, or one resolving outside DataDirectory,
				// is replaced by DataDirectory plus the attachment's Guid as the file name.
				if (dir.IndexOfAny(Path.GetInvalidPathChars()) != -1 || !IsInsideDirectory(dir, baseDir))
				{
					dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
					dir = Path.Combine(dir, attachment.Guid.ToString());
				}

				return dir;
			}

			// A path already set is returned as it is, without these checks.
			return attachment.LocalPath;
		}

		#endregion

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// The timer and plugin manager are disposed before base.Dispose raises Disposed, so
			// the save in LocalClient_Disposed runs after the timer has stopped.
			if(disposing && components != null)
				components.Dispose();
			
			base.Dispose(disposing);
		}

		#endregion

		#region 组件设计器生成的代码
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pluginManager = new PluginManager(this.components);
			this.updateTimer = new System.Timers.Timer();
			this.components.Add(this.updateTimer);
			// 
			// updateTimer
			// 
			this.updateTimer.Interval = 60000D;
			this.updateTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.updateTimer_Elapsed);
		}
		
		#endregion
	}

	#endregion
}
