/*
 * Sets the contracts between the host and its plugins. Every plugin implements IPlugin and
 * receives the host's IPluginClient through Initialize. Channel, editor, filter and viewer
 * providers each create working instances: channels move messages to and from a remote source,
 * editors and viewers exchange commands through CommandUIEventArgs, and filters accept or reject
 * messages. IClientCore stores folders and messages and addresses them by Guid. IMessage,
 * IAttachment and IFolder form the shared data model.
 */
using System;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;

namespace TalnoMex.iHunter
{
	/// <summary>
	/// Each provider interface below extends this one, so every plugin carries a Guid, a name, a
	/// description, an error event and its own disposal.
	/// </summary>
	public interface IPlugin : IDisposable
	{
		Guid Guid { get; }
		string Name { get; }
		string Description { get; }

		void Initialize(IPluginClient client);
		UserControl GetPluginConfigureEditor();
		event PluginErrorEventHandler ErrorOccur;
	}

	public interface IChannelProvider : IPlugin
	{
		/// <summary>
		/// ChannelInfo is a struct, so the channel receives its own copy of the record.
		/// </summary>
		IChannel CreateChannelInstance(ChannelInfo info);
		UserControl GetChannelConfigureEditor();
		UserControl[] GetNewChannelWizardPages();

        Guid NewMesssageEditorGuid { get; }
    }
	public interface IChannel : IDisposable
	{
        /// <summary>
        /// Returns IEnumerable rather than the arrays that IClientCore's lookups return.
        /// </summary>
        IEnumerable<IMessage> DownloadMessages(DateTime startTime, DateTime endTime, string attachmentDirectoryPath);
        IEnumerable<IMessage> UpdateMessage(IMessage message);
		bool DownloadAttachment(IAttachment attachment);
		bool SendMessage(IMessage message);
		bool ReplyMessage(IMessage original, IMessage reply);
		/// <summary>
		/// IClientCore declares a method of the same name, so both a channel and the core expose a
		/// cancellation entry point.
		/// </summary>
		void CancelBlockingCall();
		event PluginErrorEventHandler ErrorOccur;
	}
	/// <summary>
	/// NewFolder, CopyFolder, NewMessage and CopyMessage return the Guid of the item they create,
	/// while the move and delete methods return nothing.
	/// </summary>
	public interface IClientCore : IDisposable
	{
		/*
		 * 目录相关接口
		 */
		IFolder RootFolder { get;}
		IFolder FindFolderByGuid(Guid guid);
		IFolder FindFolderByName(string name, Guid parentGuid);
		IFolder[] GetSubFolders(Guid parentGuid);

		Guid NewFolder(IFolder folder, Guid parentGuid);
		bool StoreFolder(IFolder folder);
		void DeleteFolder(Guid guid);
		void MoveFolder(Guid folderGuid, Guid newParentGuid);
		Guid CopyFolder(Guid folderGuid, Guid newParentGuid);

		/*
		 * 邮件相关接口
		 */
		Guid NewMessage(IMessage message, Guid folderGuid);
		IMessage FindMessageByGuid(Guid guid);
		IMessage[] GetMessageHeaders(Guid folderGuid);
		void MoveMessage(Guid guid, Guid folderGuid);
		Guid CopyMessage(Guid guid, Guid folderGuid);
		void StoreMessage(IMessage message);
		void DeleteMessage(Guid guid);
		/// <summary>
		/// The recursive flag selects whether subfolders of folderGuid are also counted.
		/// </summary>
		int GetUnreadMessageCount(Guid folderGuid, bool recursive);
		void MarkAllMessages(Guid folderGuid, bool read);
		void StoreMessageHeader(IMessage message);

		void SynchronizeAll();
		void SynchronizeFolder(Guid guid);
		void SynchronizeMessage(Guid guid);

		void CreateMasterDatabase();
		void Initailize();

		/*
		 * 配置
		 */
		string GlobalSettings { get;set; }
		IDatabaseManager DatabaseManager { get; }

		/*
		 * 事件
		 */
		event PluginErrorEventHandler ErrorOccur;
		void CancelBlockingCall();

		/*
		 * 搜索
		 */
		IMessage[] Search(string title, string author, bool unreadOnly);
		/// <summary>
		/// Both events use the delegates declared in EventHandlers, so a handler receives the
		/// changed message or folder wrapped in its event arguments.
		/// </summary>
		event MessageEventHandler MessageChanged;
		event FolderEventHandler FolderChanged;
	}

	/// <summary>
	/// Creation, deletion and an existence check are its only three members.
	/// </summary>
	public interface IDatabaseManager
	{
		void CreateDataBase();
		void DeleteDataBase();
		bool IsDatabaseExist();
	}

	public interface IEditorProvider : IPlugin
	{
		IMessageEditor CreateEditorInstance();
	}
	/// <summary>
	/// GetMessage and GetDraft both return IMessage. ExcuteCommand takes the same
	/// CommandUIEventArgs type that UpdateCommandUI raises, so one record describes a command in
	/// both directions.
	/// </summary>
	public interface IMessageEditor
	{
		IMessage GetMessage();
		IMessage GetDraft();
		bool ImportMessage(IMessage source);
		bool MessageModified { get;set; }
		bool MessageValid { get; }

		XPathNavigator ContextualCommands { get;}
		void ExcuteCommand(CommandUIEventArgs uiElement);
		event CommandUIEventHandler UpdateCommandUI;
	}

	public interface IFilterProvider : IPlugin
	{
		IFilter CreateFilterInstance(FilterInfo info);
		UserControl GetFilterConfigureEditor();
		UserControl[] GetNewFilterWizardPages();
	}
	public interface IFilter
	{
		// true for OK-To-Recieve, false for Not-OK-To-Recieve
		bool FilterMessage(IMessage message);
		// true for OK-To-Recieve, false for Not-OK-To-Recieve
		void Train(IMessage message, bool result);
	}
	/// <summary>
	/// The flags combine; for example, MoveToFolder | MarkAsRead is 1 + 2 = 3. FilterInfo.Action
	/// holds this type.
	/// </summary>
	[Flags]
	public enum FilterAction
	{
		None = 0,
		MoveToFolder = 1,
		MarkAsRead = 2,
		Delete = 4,
		MarkAsSpam = 8,
		MarkAsNonspam = 16
	}

	public interface IPluginClient
	{
		/// <summary>
		/// A plugin's storage is an ADO.NET DataSet, and StorePluginDatabase reports success as a
		/// bool.
		/// </summary>
		DataSet GetPluginDatabase();
		string GetPluginSettings();
		void ShowNotifyMessage(string message);
		bool StorePluginDatabase();
	}

	public interface IViewerProvider : IPlugin
	{
		IMessageViewer CreateViewerInstance();
	}
	public interface IMessageViewer
	{
		void DisplayMessage(IMessage message);

		XPathNavigator ContextualCommands { get;}
		void ExcuteCommand(CommandUIEventArgs uiElement);
		event CommandUIEventHandler UpdateCommandUI;
	}

	/// <summary>
	/// Guid, ReplyGuid and ChannelGuid have no setters, so callers can read them but cannot change
	/// them through this interface.
	/// </summary>
	public interface IMessage
	{
		/*
		 * 邮件基本属性
		 */
		Guid Guid { get; }
		Guid ReplyGuid { get; }
		string Title { get;set; }
		Guid ChannelGuid { get;}
        bool Read { get; set; }

		DateTime PublishTime { get;set; }
		DateTime UpdateTime { get; set; }

		string Author { get;set; }
		string Receiver { get;set; }
		string Category { get; set; }

		string Content { get;set; }
        /// <summary>
        /// Only the dictionary reference is read-only, and its entries can still be changed through
        /// IDictionary.
        /// </summary>
        IDictionary<string, string> CustomFields { get;}
		/*
		 * 邮件所在目录,只在邮件属于某一目录时提供此目录的信息,否则为空
		 */
		
		IFolder Folder { get;}
		/*
		 * 附件
		 */
		ICollection<IAttachment> Attachments { get;}
		/*
		 * 邮件状态标记
		 */
        Guid ViewerGuid { get; set; }
        Guid EditorGuid { get; set; }

        /// <summary>
        /// This is a property separate from object.GetHashCode.
        /// </summary>
        int HashCode { get;}
        Guid OriginalFolderGuid { get; set; }
    }

	/// <summary>
	/// Guid is read-only, while both RemoteUrl and LocalPath are settable and can hold a remote and
	/// a local location side by side.
	/// </summary>
	public interface IAttachment
	{
		/*
		 * 附件关联标记,主要用于在把邮件转换成XML文档后保证附件替换引用的正确
		 */
		Guid Guid { get; }
		/*
		 * 附件基本属性
		 */
		string FileName { get; set; }
		long Size { get; set; }
		/*
		 * 附件状态
		 */
		string RemoteUrl { get; set; }
		string LocalPath { get; set; }
		/*
		 * 描述
		 */
		string Description { get; set; }
	}
	public interface IFolder
	{
		/*
		 * 基本属性
		 */
		Guid Guid
		{
			get;
		}
		string Name
		{
			get;
			set;
		}
		string Settings // 基于数据库的文本存储
		{
			get;
			set;
		}
		/*
		 * 额外信息
		 */

		// 父目录
		IFolder Parent
		{
			get;
		}
		// 已同步的邮件
		ICollection<IMessage> MessageHeaders
		{
			get;
		}
		ICollection<IFolder> SubFolders
		{
			get;
		}
		/*
		 * 状态
		 */
		bool IsRoot
		{
			get;
		}
		bool IsSpecialFolder
		{
			get;
		}
		/// <summary>
		/// Takes another folder and answers with a bool, unlike the Parent property, which gives
		/// only the direct parent.
		/// </summary>
		bool IsAncestorOf(IFolder item);
	}
}
