// Stand-in of the online-learning course site (not the real site): the one course it keeps in
// memory, with its account, notes, course files, homework (with their reviews and submissions),
// discussions with replies, and every file that can be downloaded from it. Site serves it.
using System;
using System.Collections.Generic;
using System.Text;

namespace LearningSite
{
	public class SiteFile
	{
		public string Name;
		public byte[] Data;
	}

	/// <summary>
	/// A note; the site lists it but fails (500) on its page while Failing is set.
	/// </summary>
	public class Note
	{
		public int Id;
		public string Title, Author, Content;
		public DateTime Date;
		public bool Failing;
	}

	public class CourseFile
	{
		public int FileId;
		public string Title, Description, StoredName;
		public DateTime Date;
	}

	/// <summary>
	/// A homework; FileId, SubmittedFileId and CommentFileId are keys of Course.Files (0: none).
	/// It has been reviewed once Score is set.
	/// </summary>
	public class Homework
	{
		public int Id, FileId, SubmittedFileId, CommentFileId;
		public string Title, Description, SubmittedText = "", Teacher, Score, Comment;
		public DateTime PubDate, DueDate, ReviewDate;
		public bool Submitted;
	}

	public class Post
	{
		public string Author, Content;
		public DateTime Time;
		public int FileId;
	}

	public class Topic : Post
	{
		public int Id;
		public string Title;
		public List<Post> Replies = new List<Post>();

		/// <summary>
		/// The time of the last post in the topic, shown in the topic list.
		/// </summary>
		public DateTime LastTime
		{
			get { return Replies.Count == 0 ? Time : Replies[Replies.Count - 1].Time; }
		}
	}

	public class Course
	{
		public string Id = "20261", Username = "student", Password = "secret";
		public List<Note> Notes = new List<Note>();
		public List<CourseFile> CourseFiles = new List<CourseFile>();
		public List<Homework> Homeworks = new List<Homework>();
		public List<Topic> Topics = new List<Topic>();
		public Dictionary<int, SiteFile> Files = new Dictionary<int, SiteFile>();

		public int AddFile(string name, byte[] data)
		{
			int id = Files.Count + 1;
			Files[id] = new SiteFile { Name = name, Data = data };
			return id;
		}

		int AddFile(string name, string text)
		{
			return AddFile(name, Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// The course the site starts with, dated in the last days so that a first download finds it.
		/// </summary>
		public static Course Sample()
		{
			DateTime today = DateTime.Today;
			Course course = new Course();
			course.Notes.Add(new Note { Id = 1, Title = "期中考试安排", Author = "李老师", Date = today.AddDays(-2),
				Content = "期中考试在第八周周三上午进行，地点另行通知。" });
			course.Notes.Add(new Note { Id = 2, Title = "Office hours", Author = "TA Wang", Date = today.AddDays(-1),
				Content = "Office hours move to Thursday afternoon." });
			course.CourseFiles.Add(new CourseFile { Title = "第一讲 课件", Description = "第一讲的幻灯片", Date = today.AddDays(-3),
				StoredName = "lecture1_1765000000.txt", FileId = course.AddFile("lecture1.txt", "Lecture 1: introduction.\n") });
			course.Homeworks.Add(new Homework { Id = 1, Title = "作业一", Description = "完成第一章习题。\r\n写明步骤。",
				PubDate = today.AddDays(-5), DueDate = today.AddDays(-1), FileId = course.AddFile("hw1.txt", "Chapter 1: 1, 3, 5.\n"),
				Submitted = true, SubmittedText = "第一章答案见附件。", SubmittedFileId = course.AddFile("answers1.txt", "1) 42\n"),
				Teacher = "李老师", ReviewDate = today.AddDays(-1), Score = "95", Comment = "做得很好。",
				CommentFileId = course.AddFile("remarks1.txt", "See the remarks on 3).\n") });
			course.Homeworks.Add(new Homework { Id = 2, Title = "作业二", Description = "完成第二章习题。",
				PubDate = today.AddDays(-1), DueDate = today.AddDays(7) });
			Topic topic = new Topic { Id = 1, Title = "关于作业一的问题", Author = "zhang", Time = today.AddDays(-2).AddHours(10),
				Content = "第三题的条件是否有误？", FileId = course.AddFile("question.txt", "Problem 3, second line.\n") };
			topic.Replies.Add(new Post { Author = "李老师", Time = today.AddDays(-2).AddHours(15), Content = "条件无误，请再读题。" });
			course.Topics.Add(topic);
			return course;
		}
	}
}
