/*
 * Defines the argument and record types passed between the client core and its plugins. Folder,
 * message and plugin-error arguments are read-only wrappers set once in their constructors.
 * CommandUIEventArgs is a mutable record carrying a flag mask with one bit per UI field.
 * FilterInfo and ChannelInfo are plain records that tie a filter or channel to its own Guid, a
 * provider Guid and a folder Guid.
 */
using System;
using System.Drawing;

namespace TalnoMex.iHunter
{
	public class FolderEventArgs : EventArgs
	{
		IFolder folder;

		public IFolder Folder
		{
			get
			{
				return folder;
			}
		}

		public FolderEventArgs(IFolder folder)
		{
			this.folder = folder;
		}
	}
	/// <summary>
	/// Each member is a separate bit, so masks combine with the | operator; for example, Text |
	/// Tooltip is 4 + 64 = 68.
	/// </summary>
	[Flags]
	public enum CommandUIMask
	{
		None = 0,
		Enabled = 1,
		Checked = 2,
		Text = 4,
		Value = 8,
		LargeImage = 16,
		SmallImage = 32,
		Tooltip = 64
	}
	/// <summary>
	/// Every settable field except Name has a CommandUIMask flag of the same name.
	/// </summary>
	public class CommandUIEventArgs : EventArgs
	{
		public CommandUIMask Mask { get; set; }

		public string Name { get; set; }
		public bool Enabled { get;set; }
		public bool Checked { get;set; }

		public string Text { get;set; }
		public object Value { get;set; }

		public Image LargeImage { get; set; }
		public Image SmallImage { get; set; }
		public string Tooltip { get;set; }
	}
	public class PluginErrorEventArgs : EventArgs
	{
		private string errorMessage;
		private object target;

		public string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
		}

		public object Target
		{
			get
			{
				return target;
			}
		}

		public PluginErrorEventArgs(object target, string errorMessage)
		{
			this.target = target;
			this.errorMessage = errorMessage;
		}
	}
	/// <summary>
	/// FilterInfo is a class, so assigning it shares one instance, whereas the ChannelInfo struct
	/// is copied on assignment.
	/// </summary>
	public class FilterInfo
	{
		public Guid Guid;
		public Guid ProviderGuid;
		public Guid FolderGuid;
		
		public string Settings;
		public string Name;
		
		public FilterAction Action;
	}
	public class MessageEventArgs : EventArgs
	{
		private IMessage message;

		public IMessage Message
		{
			get
			{
				return message;
			}
		}
		public MessageEventArgs(IMessage message)
		{
			this.message = message;
		}
	}

    public struct ChannelInfo
    {
        public Guid Guid;
        public Guid ProviderGuid;
        public Guid FolderGuid;

        public string Settings;
        public string Name;
        public DateTime UpdateTime;
        /// <summary>
        /// Nullable, so it has a third state, null, besides true and false.
        /// </summary>
        public bool? RefreshExists;
    }
}
