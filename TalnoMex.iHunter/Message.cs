using System;
using System.Collections.Generic;

namespace TalnoMex.iHunter
{
	/// <summary>
	/// A message held in memory, apart from the database: what channels download and editors
	/// produce, and the copy LocalClient makes before storing or sending one.
	/// </summary>
	public class Message : IMessage
	{
		public Message()
		{
			Title = string.Empty;
			Author = string.Empty;
			Receiver = string.Empty;
			Category = string.Empty;
			Content = string.Empty;
			CustomFields = new Dictionary<string, string>();
			Attachments = new List<IAttachment>();
		}

		public Message(Guid guid, int hashCode)
			: this()
		{
			Guid = guid;
			HashCode = hashCode;
		}

		/// <summary>
		/// Copies every field of source, its custom fields, its attachments and its folder, under
		/// the given guid.
		/// </summary>
		public Message(Guid guid, IMessage source)
		{
			Guid = guid;
			ReplyGuid = source.ReplyGuid;
			Title = source.Title;
			ChannelGuid = source.ChannelGuid;
			Read = source.Read;
			PublishTime = source.PublishTime;
			UpdateTime = source.UpdateTime;
			Author = source.Author;
			Receiver = source.Receiver;
			Category = source.Category;
			Content = source.Content;
			CustomFields = new Dictionary<string, string>(source.CustomFields);
			Folder = source.Folder;
			Attachments = new List<IAttachment>();
			foreach (IAttachment attachment in source.Attachments)
			{
				Attachments.Add(new Attachment(attachment.Guid, attachment));
			}
			ViewerGuid = source.ViewerGuid;
			EditorGuid = source.EditorGuid;
			HashCode = source.HashCode;
			OriginalFolderGuid = source.OriginalFolderGuid;
		}

		public Guid Guid { get; set; }
		public Guid ReplyGuid { get; set; }
		public string Title { get; set; }
		public Guid ChannelGuid { get; set; }
		public bool Read { get; set; }
		public DateTime PublishTime { get; set; }
		public DateTime UpdateTime { get; set; }
		public string Author { get; set; }
		public string Receiver { get; set; }
		public string Category { get; set; }
		public string Content { get; set; }
		public IDictionary<string, string> CustomFields { get; private set; }
		public IFolder Folder { get; set; }
		public ICollection<IAttachment> Attachments { get; private set; }
		public Guid ViewerGuid { get; set; }
		public Guid EditorGuid { get; set; }
		public int HashCode { get; set; }
		public Guid OriginalFolderGuid { get; set; }
	}
}
