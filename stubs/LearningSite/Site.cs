// Stand-in of the online-learning course site (not the real site): a small HTTP server on
// 127.0.0.1 that serves the one Course it keeps, as the pages and endpoints ThuLearningChannel
// requests: log-in with a session cookie, notes, course files, homework (detail, review,
// submission with or without an uploaded file) and discussions (topics, replies, new topics).
// It also answers requests in proxy form (absolute address in the request line), so a client
// whose proxy points here reaches it under the site's own addresses.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace LearningSite
{
	public class Site
	{
		// Forms and queries come URL-encoded in GB2312, as the channel sends them. Pages go out in
		// the machine's default encoding, which is what the channel reads them with.
		static readonly Encoding FormEncoding = Encoding.GetEncoding("GB2312");
		static readonly Encoding PageEncoding = Encoding.Default;
		const string Download = "/uploadFile/downloadFile_student.jsp?file_id=";

		public readonly Course Course = Course.Sample();
		readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
		readonly Dictionary<string, int> uploads = new Dictionary<string, int>();
		TcpListener listener;

		public void Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		/// <summary>
		/// The port it listens on, the one the system chose when Start was given 0.
		/// </summary>
		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		void Accept()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Serve(client.GetStream());
				}
				catch (IOException)
				{
				}
				finally
				{
					client.Close();
				}
			}
		}

		void Serve(NetworkStream stream)
		{
			stream.ReadTimeout = 10000;
			MemoryStream head = new MemoryStream();
			while (head.Length < 4 || Encoding.ASCII.GetString(head.ToArray(), (int)head.Length - 4, 4) != "\r\n\r\n")
			{
				int b = stream.ReadByte();
				if (b < 0)
					return;
				head.WriteByte((byte)b);
			}
			string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			string[] requestLine = lines[0].Split(' ');
			Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				headers[lines[i].Substring(0, colon)] = lines[i].Substring(colon + 1).Trim();
			}
			string value;
			if (headers.TryGetValue("Expect", out value) && value.ToLower() == "100-continue")
				Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
			byte[] body = new byte[headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0];
			for (int read = 0; read < body.Length; )
			{
				int n = stream.Read(body, read, body.Length - read);
				if (n == 0)
					return;
				read += n;
			}

			string target = requestLine[1];
			if (target.StartsWith("http://"))
				target = new Uri(target).PathAndQuery;
			int question = target.IndexOf('?');
			string path = question < 0 ? target : target.Substring(0, question);
			NameValueCollection query = HttpUtility.ParseQueryString(question < 0 ? "" : target.Substring(question + 1), FormEncoding);
			string session = null;
			if (headers.TryGetValue("Cookie", out value))
				foreach (string cookie in value.Split(';'))
					if (cookie.Trim().StartsWith("JSESSIONID="))
						session = cookie.Trim().Substring("JSESSIONID=".Length);
			headers.TryGetValue("Content-Type", out value);

			Response response;
			lock (this)
				response = Handle(requestLine[0], path, query, session, value, body);

			StringBuilder responseHead = new StringBuilder("HTTP/1.1 " + response.Status + "\r\n");
			responseHead.Append("Content-Type: " + response.ContentType + "\r\n");
			responseHead.Append("Content-Length: " + response.Body.Length + "\r\n");
			if (response.SetCookie != null)
				responseHead.Append("Set-Cookie: JSESSIONID=" + response.SetCookie + "; Path=/\r\n");
			responseHead.Append("Connection: close\r\n\r\n");
			Write(stream, Encoding.ASCII.GetBytes(responseHead.ToString()));
			Write(stream, response.Body);
		}

		static void Write(Stream stream, byte[] data)
		{
			stream.Write(data, 0, data.Length);
		}

		class Response
		{
			public string Status = "200 OK", ContentType = "text/html; charset=" + PageEncoding.WebName, SetCookie;
			public byte[] Body;
		}

		static Response Page(string html)
		{
			return new Response { Body = PageEncoding.GetBytes("<html><body>\r\n" + html + "\r\n</body></html>") };
		}

		static Response Status(string status)
		{
			return new Response { Status = status, Body = Encoding.ASCII.GetBytes(status) };
		}

		static string Day(DateTime date)
		{
			return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		static string Time(DateTime time)
		{
			return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
		}

		static string Encode(string text)
		{
			return HttpUtility.HtmlEncode(text);
		}

		string Link(int fileId)
		{
			if (fileId == 0)
				return "";
			return "<a target=\"_top\" href=\"" + Download + fileId + "\">" + Course.Files[fileId].Name + "</a>";
		}

		Response Handle(string method, string path, NameValueCollection query, string session, string contentType, byte[] body)
		{
			if (method == "POST" && path == "/use_go.jsp")
				return Login(HttpUtility.ParseQueryString(Encoding.ASCII.GetString(body), FormEncoding));
			string user;
			if (session == null || !sessions.TryGetValue(session, out user))
				return Status("403 Forbidden");
			if (query["course_id"] != null && query["course_id"] != Course.Id)
				return Status("404 Not Found");
			int id;
			int.TryParse(query["id"] ?? query["file_id"], out id);
			NameValueCollection form = method == "POST" && (contentType ?? "").StartsWith("application/x-www-form-urlencoded")
				? HttpUtility.ParseQueryString(Encoding.ASCII.GetString(body), FormEncoding) : null;
			switch (method + " " + path)
			{
				case "GET /public/bbs/getnoteid_student.jsp":
					return NoteList();
				case "GET /public/bbs/note_reply.jsp":
					return Course.Notes.Exists(n => n.Id == id) ? NotePage(Course.Notes.Find(n => n.Id == id)) : Status("404 Not Found");
				case "GET /lesson/student/download.jsp":
					return FileList();
				case "GET /uploadFile/downloadFile_student.jsp":
					if (!Course.Files.ContainsKey(id))
						return Status("404 Not Found");
					return new Response { ContentType = "application/octet-stream", Body = Course.Files[id].Data };
				case "GET /lesson/student/hom_wk_brw.jsp":
					return HomeworkList();
				case "GET /lesson/student/hom_wk_detail.jsp":
				case "GET /lesson/student/hom_wk_view.jsp":
				case "GET /lesson/student/hom_wk_submit.jsp":
					Homework homework = Course.Homeworks.Find(h => h.Id == id);
					if (homework == null)
						return Status("404 Not Found");
					return path.EndsWith("detail.jsp") ? HomeworkPage(homework) : path.EndsWith("view.jsp") ? ReviewPage(homework) : SubmitPage(homework);
				case "POST /lesson/student/hom_wk_handin.jsp":
					return HandIn(form);
				case "POST /uploadFile/uploadFile.jsp":
					return Upload(contentType, body);
				case "GET /public/bbs/gettalkid_student.jsp":
					return TopicList();
				case "GET /public/bbs/bbs_talk_detail.jsp":
				case "GET /public/bbs/bbs_talk_reply.jsp":
					Topic topic = Course.Topics.Find(t => t.Id == id);
					if (topic == null)
						return Status("404 Not Found");
					return path.EndsWith("detail.jsp") ? TopicPage(topic) : ReplyPage(topic);
				case "GET /public/bbs/bbs_talk_new.jsp":
					return Page("<form action=\"bbs_talk_submit.jsp\" method=\"post\">\r\n"
						+ "<input type=\"hidden\" name=\"course_id\" value=\"" + Course.Id + "\">\r\n"
						+ "<input type=\"hidden\" name=\"post_file_link\" value=\"\">\r\n"
						+ "标题 <input name=\"post_title\"> 内容 <textarea name=\"post_detail\"></textarea> <input type=\"file\" name=\"upfile\">\r\n</form>");
				case "POST /public/bbs/bbs_talk_submit.jsp":
				case "POST /public/bbs/bbs_talk_reply_submit.jsp":
					return Talk(form, user, path.EndsWith("reply_submit.jsp"));
			}
			return Status("404 Not Found");
		}

		Response Login(NameValueCollection form)
		{
			if (form["userid"] != Course.Username || form["userpass"] != Course.Password)
				return Page("<script>alert(\"用户名或密码错误，登录失败！\");window.location=\"/index.jsp\";</script>");
			string session = Guid.NewGuid().ToString("N");
			sessions[session] = form["userid"];
			Response response = Page("<script>window.location=\"/lesson/teacher/main.jsp\";</script>");
			response.SetCookie = session;
			return response;
		}

		Response NoteList()
		{
			StringBuilder html = new StringBuilder("<table>\r\n<tr><td>标题</td><td>发布人</td><td>发布时间</td></tr>\r\n");
			foreach (Note note in Course.Notes)
				html.Append("<tr><td><a href='note_reply.jsp?bbs_type=%bf%ce%b3%cc%b9%ab%b8%e6&id=" + note.Id + "&course_id=" + Course.Id + "'>"
					+ Encode(note.Title) + "</a></td>\r\n<td>" + note.Author + "</td><td>" + Day(note.Date) + "</td></tr>\r\n");
			return Page(html + "</table>");
		}

		Response NotePage(Note note)
		{
			if (note.Failing)
				return Status("500 Internal Server Error");
			return Page("<table>\r\n<tr><td class=\"tableTR\" >标 题</td><td class=\"tr_l2\"><font color=\"#000000\">" + Encode(note.Title) + "</font></td></tr>\r\n"
				+ "<tr><td class=\"tableTR\" >正 文</td><td class=\"tr_l2\">" + note.Content + "</td></tr>\r\n"
				+ "<tr><td class=\"textTD\" colspan=\"2\">" + note.Author + " " + Day(note.Date) + "</td></tr>\r\n</table>");
		}

		Response FileList()
		{
			StringBuilder html = new StringBuilder("<table>\r\n");
			foreach (CourseFile file in Course.CourseFiles)
			{
				int size = Course.Files[file.FileId].Data.Length;
				html.Append("<tr>\r\n<!--<td><a href=\"#\" onclick=\"window.open('/uploadFile/downloadFile_student.jsp?module_id=322&getfilelink=" + file.StoredName
					+ "&id=" + file.FileId + "','_blank')\">" + Encode(file.Title) + "</a></td>-->\r\n"
					+ "<td><a target=\"_top\" href=\"" + Download + file.FileId + "\"><font color=\"#000000\">" + Encode(file.Title) + "</font></a></td>\r\n"
					+ "<td>" + file.Description + "</td><td>" + (size / 1024.0).ToString("0.0", CultureInfo.InvariantCulture) + "K</td><td>" + Day(file.Date) + "</td>\r\n</tr>\r\n");
			}
			return Page(html + "</table>");
		}

		Response HomeworkList()
		{
			StringBuilder html = new StringBuilder("<table>\r\n");
			foreach (Homework homework in Course.Homeworks)
				html.Append("<tr><td><a href=\"hom_wk_detail.jsp?id=" + homework.Id + "&course_id=" + Course.Id + "\">" + Encode(homework.Title) + "</a></td>\r\n"
					+ "<td>" + Day(homework.PubDate) + "</td><td>" + Day(homework.DueDate) + "</td>\r\n"
					+ "<td>" + (homework.Submitted ? "已经提交" : "尚未提交") + "</td><td>" + (homework.Score ?? "") + "</td>\r\n"
					+ "<td><input id=\"submit_hw\" name=\"submit_hw\" value=\"提交作业\" type=\"button\" onclick=\"location.href='hom_wk_submit.jsp?id=" + homework.Id + "&course_id=" + Course.Id + "'\" />"
					+ "<input id=\"lookinfo\" name=\"lookinfo\" value=\"查看批阅\"" + (homework.Score == null ? " disabled=\"true\"" : "")
					+ " type=\"button\" onclick=\"location.href='hom_wk_view.jsp?id=" + homework.Id + "&course_id=" + Course.Id + "'\" /></td></tr>\r\n");
			return Page(html + "</table>");
		}

		Response HomeworkPage(Homework homework)
		{
			return Page("<table>\r\n<tr><td class=\"title\">作业标题</td><td class=\"tr_2\">" + Encode(homework.Title) + "</td></tr>\r\n"
				+ "<tr><td class=\"title\">作业说明</td><td class=\"tr_2\"><textarea cols=55 rows=7 readonly>" + Encode(homework.Description) + "</textarea></td></tr>\r\n"
				+ "<tr><td class=\"title\">作业附件</td><td class=\"textTD\">" + Link(homework.FileId) + "</td></tr>\r\n"
				+ "<tr><td class=\"title\">上交作业内容</td><td class=\"tr_2\"><textarea cols=55 rows=7 readonly>" + Encode(homework.SubmittedText) + "</textarea></td></tr>\r\n"
				+ "<tr><td class=\"title\">上交作业附件</td><td class=\"textTD\">" + Link(homework.SubmittedFileId) + "</td></tr>\r\n</table>");
		}

		/// <summary>
		/// The review; without a comment file it has no comment-attachment row.
		/// </summary>
		Response ReviewPage(Homework homework)
		{
			if (homework.Score == null)
				return Page("尚未批阅");
			return Page("<table>\r\n<tr><td class=\"title\">批阅老师</td><td class=\"tr_2\">" + (homework.Teacher ?? "&nbsp;") + "\r\n</td></tr>\r\n"
				+ "<tr><td class=\"title\">批阅时间</td><td class=\"textTD\">" + Day(homework.ReviewDate) + "</td></tr>\r\n"
				+ "<tr><td class=\"title\">得分</td><td class=\"textTD\">" + homework.Score + "</td></tr>\r\n"
				+ "<tr><td class=\"title\">评语</td><td class=\"textTD\">" + Encode(homework.Comment) + "</td></tr>\r\n"
				+ (homework.CommentFileId == 0 ? "" : "<tr><td class=\"title\">评语附件</td><td class=\"textTD\">" + Link(homework.CommentFileId) + "</td></tr>\r\n") + "</table>");
		}

		Response SubmitPage(Homework homework)
		{
			return Page("<form action=\"hom_wk_handin.jsp\" method=\"post\">\r\n"
				+ "<input type=\"hidden\" name=\"post_id\" id=\"post_id\" value=\"" + homework.Id + "\">\r\n"
				+ "<input type=\"hidden\" name=\"course_id\" value=\"" + Course.Id + "\">\r\n"
				+ "<input type=\"hidden\" name=\"newfilename\" value=\"" + Course.Username + "_\">\r\n"
				+ "<input type=\"hidden\" name=\"post_homewk_link\" value=\"\">\r\n"
				+ "<textarea name=\"post_rec_homewk_detail\">" + Encode(homework.SubmittedText) + "</textarea> <input type=\"file\" name=\"upfile\">\r\n</form>");
		}

		Response HandIn(NameValueCollection form)
		{
			int id;
			int.TryParse(form["post_id"], out id);
			Homework homework = Course.Homeworks.Find(h => h.Id == id);
			if (homework == null)
				return Page("作业不存在");
			homework.Submitted = true;
			homework.SubmittedText = form["post_rec_homewk_detail"] ?? "";
			uploads.TryGetValue(form["post_homewk_link"] ?? "", out homework.SubmittedFileId);
			return Page("提交成功");
		}

		/// <summary>
		/// Keeps an uploaded file under the name the form gives it in "filename"; the form posted
		/// next names it again to join it to a submission, a topic or a reply.
		/// </summary>
		Response Upload(string contentType, byte[] body)
		{
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + contentType.Substring(contentType.IndexOf("boundary=") + "boundary=".Length));
			Dictionary<string, string> fields = new Dictionary<string, string>();
			string fileName = null;
			byte[] data = null;
			int position = IndexOf(body, delimiter, 0);
			while (position >= 0 && body.Length > position + delimiter.Length + 1 && body[position + delimiter.Length] != '-')
			{
				int start = position + delimiter.Length + 2;
				int next = IndexOf(body, delimiter, start);
				int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
				if (next < 0 || headEnd < 0)
					break;
				string head = FormEncoding.GetString(body, start, headEnd - start);
				string name = Quoted(head, "name=\"");
				byte[] content = new byte[next - 2 - (headEnd + 4)];
				Array.Copy(body, headEnd + 4, content, 0, content.Length);
				if (head.Contains("filename=\""))
				{
					fileName = Quoted(head, "filename=\"");
					fileName = fileName.Substring(fileName.LastIndexOfAny(new[] { '/', '\\' }) + 1);
					data = content;
				}
				else
					fields[name] = FormEncoding.GetString(content);
				position = next;
			}
			if (data == null || !fields.ContainsKey("filename"))
				return Page("上传失败");
			uploads[fields["filename"]] = Course.AddFile(fileName, data);
			return Page("上传成功");
		}

		static string Quoted(string text, string start)
		{
			int index = text.IndexOf(start) + start.Length;
			return text.Substring(index, text.IndexOf('"', index) - index);
		}

		static int IndexOf(byte[] data, byte[] part, int start)
		{
			for (int i = start; i <= data.Length - part.Length; i++)
			{
				int j = 0;
				while (j < part.Length && data[i + j] == part[j])
					j++;
				if (j == part.Length)
					return i;
			}
			return -1;
		}

		Response TopicList()
		{
			StringBuilder html = new StringBuilder("<a id=new_url href=\"bbs_talk_new.jsp?course_id=" + Course.Id + "\">发表新话题</a>\r\n<table>\r\n"
				+ "<tr><td>主题</td><td>发表人</td><td>回复数</td><td>最后更新</td></tr>\r\n");
			foreach (Topic topic in Course.Topics)
				html.Append("<tr><td class=\"tr_l\"><a href='bbs_talk_detail.jsp?id=" + topic.Id + "&course_id=" + Course.Id + "'>" + Encode(topic.Title) + "</a></td>\r\n"
					+ "<td>" + topic.Author + "</td><td>" + topic.Replies.Count + "</td><td>" + Time(topic.LastTime) + "</td></tr>\r\n");
			return Page(html + "</table>");
		}

		Response TopicPage(Topic topic)
		{
			StringBuilder html = new StringBuilder("<input type=\"button\" value=\"回复\" onclick=\"location.href='bbs_talk_reply.jsp?id=" + topic.Id + "&course_id=" + Course.Id + "'\">\r\n<table>\r\n"
				+ "<tr><td class=\"title\">讨论主题</td><td class=\"tr_l2\"><p>" + Encode(topic.Title) + "</p></td></tr>\r\n"
				+ "<tr><td class=\"title\">发表人</td><td class=\"tr_l2\"><p>" + topic.Author + "</p></td><td class=\"title\">发表时间</td><td class=\"tr_l2\"><p>" + Time(topic.Time) + "</p></td></tr>\r\n"
				+ "<tr><td class=\"title\">内容</td><td class=\"tr_l2\"><p>" + topic.Content + "</p></td></tr>\r\n"
				+ "<tr><td class=\"title\">附件</td><td class=\"tr_l2\"><p>" + (topic.FileId == 0 ? "无附件" : Link(topic.FileId)) + "</p></td></tr>\r\n</table>\r\n");
			foreach (Post reply in topic.Replies)
				html.Append("<table>\r\n<tr><td class=\"title\">回复人</td><td class=\"tr_l2\">" + reply.Author + "</td><td class=\"title\">回复时间</td><td class=\"tr_l2\">" + Time(reply.Time) + "</td>"
					+ "<td class=\"title\">回复内容</td></tr>\r\n<tr><td colspan=\"5\"><p>" + reply.Content + "</p></td></tr>\r\n"
					+ "<tr><td class=\"title\">附件</td><td colspan=\"4\">" + (reply.FileId == 0 ? "无附件" : Link(reply.FileId)) + "</td></tr>\r\n</table>\r\n");
			return Page(html.ToString());
		}

		Response ReplyPage(Topic topic)
		{
			return Page("<form action=\"bbs_talk_reply_submit.jsp\" method=\"post\">\r\n"
				+ "<input type=\"hidden\" name=\"post_id\" id=\"post_id\" value=\"" + topic.Id + "\">\r\n"
				+ "<input type=\"hidden\" name=\"course_id\" value=\"" + Course.Id + "\">\r\n"
				+ "<input type=\"hidden\" name=\"post_file_link\" value=\"\">\r\n"
				+ "回复 " + Encode(topic.Title) + " <textarea name=\"post_detail\"></textarea> <input type=\"file\" name=\"upfile\">\r\n</form>");
		}

		/// <summary>
		/// Stores a new topic, or a reply to the topic named by post_id.
		/// </summary>
		Response Talk(NameValueCollection form, string user, bool reply)
		{
			Post post = reply ? new Post() : new Topic { Id = Course.Topics.Count + 1, Title = form["post_title"] ?? "" };
			post.Author = user;
			post.Time = DateTime.Now;
			post.Content = form["post_detail"] ?? "";
			uploads.TryGetValue(form["post_file_link"] ?? "", out post.FileId);
			if (!reply)
			{
				Course.Topics.Add((Topic)post);
				return Page("发表成功");
			}
			int id;
			int.TryParse(form["post_id"], out id);
			Topic topic = Course.Topics.Find(t => t.Id == id);
			if (topic == null)
				return Page("话题不存在");
			topic.Replies.Add(post);
			return Page("回复成功");
		}
	}
}
