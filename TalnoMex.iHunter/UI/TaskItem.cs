using System;
using System.Collections.Generic;

namespace TalnoMex.iHunter.UI
{
	/// <summary>
	/// One queued job for the TaskRunner. Type says which of the other members it reads: the
	/// channel, the folder, the first message or the first attachment.
	/// </summary>
	public class TaskItem
	{
		public TaskItem(TaskType type)
		{
			Type = type;
			Messages = new List<IMessage>();
			Attachments = new List<IAttachment>();
		}

		public TaskType Type { get; private set; }
		public Guid ChannelGuid { get; set; }
		public Guid FolderGuid { get; set; }
		public IList<IMessage> Messages { get; private set; }
		public IList<IAttachment> Attachments { get; private set; }
	}
}
