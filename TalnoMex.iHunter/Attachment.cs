using System;

namespace TalnoMex.iHunter
{
	/// <summary>
	/// An attachment held in memory. Two attachments are equal when they describe the same remote
	/// file (name, size, address and description), whatever their Guid, type or local copy; the
	/// type is not stored, so an attachment read back from the database has none.
	/// </summary>
	public class Attachment : IAttachment
	{
		public Attachment(Guid guid, IAttachment source)
		{
			Guid = guid;
			FileName = source.FileName;
			Size = source.Size;
			RemoteUrl = source.RemoteUrl;
			LocalPath = source.LocalPath;
			Description = source.Description;
			Attachment attachment = source as Attachment;
			FileType = attachment == null ? null : attachment.FileType;
		}

		public Attachment(string fileName, string fileType, long size, string remoteUrl, string description)
		{
			Guid = Guid.NewGuid();
			FileName = fileName;
			FileType = fileType;
			Size = size;
			RemoteUrl = remoteUrl;
			LocalPath = string.Empty;
			Description = description;
		}

		public Guid Guid { get; private set; }
		public string FileName { get; set; }
		public string FileType { get; set; }
		public long Size { get; set; }
		public string RemoteUrl { get; set; }
		public string LocalPath { get; set; }
		public string Description { get; set; }

		public override bool Equals(object obj)
		{
			Attachment other = obj as Attachment;
			return other != null && FileName == other.FileName
				&& Size == other.Size && RemoteUrl == other.RemoteUrl && Description == other.Description;
		}

		public override int GetHashCode()
		{
			return (FileName + "|" + RemoteUrl).GetHashCode();
		}
	}
}
