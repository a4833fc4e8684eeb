/*
 * Logs in to a course learning website, scrapes the course's announcement, file, homework and
 * discussion pages with regexes, and turns each row into an IMessage with attachments. Each
 * network operation calls Login first; Login fills the cookie container that all later requests
 * share and reuses that session for up to 25 minutes. Downloads are lazy iterators that read a
 * listing page, keep rows dated inside the range, then fetch detail pages. Refresh methods rebuild
 * a stored message the same way and overwrite what differs. Posting and replying copy a page's
 * hidden form fields back, uploading the first attached file beforehand when there is one.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Web;
using System.Text.RegularExpressions;
using System.Net.Mime;


namespace TalnoMex.iHunter.Plugins.ThuOnlineLearning
{
    /// <summary>
    /// One instance serves one course and one account; its cookie container and login state belong
    /// to the instance, while the compiled regexes are static and shared by all instances.
    /// </summary>
    public class ThuLearningChannel : IChannel, IDisposable
    {
        #region Channel Data

        #region File Data
        /// <summary>
        /// Course identifier from the settings XML, appended as the course_id query value to each
        /// listing page URL, so every listing this instance reads belongs to this course.
        /// </summary>
        private string courseId;
        /// <summary>
        /// Credentials from the settings XML, kept for the instance's lifetime because Login posts
        /// them again, URL-encoded as GB2312, whenever the cached session is missing or older than
        /// 25 minutes.
        /// </summary>
        private string username;
        private string password;
        #endregion

        #region Net Data

        /// <summary>
        /// Session cookies sent with every request. Login replaces it with a fresh, empty container
        /// before each login POST, so a relogin drops whatever cookies the previous session had
        /// gathered.
        /// </summary>
        private CookieContainer cookies;
        #endregion

        #region Connect Status

        /// <summary>
        /// Becomes true only after a login response contains the expected page path, and false when
        /// the login request throws; Login skips the network only while it is true and
        /// lastLoginTime is recent.
        /// </summary>
        private bool isOpened;
        #endregion

        #region Rule ID

        /// <summary>
        /// All patterns are static, built once in the static constructor and shared by every
        /// instance. Each uses ExplicitCapture, so only named groups capture and plain parentheses
        /// merely group.
        /// </summary>
        private static Regex regexNote = null;
        private static Regex regexNoteTitle = null;
        private static Regex regexFile = null;
        private static Regex regexHomework = null;
        private static Regex regexHomeworkScore = null;
        private static Regex regexDiscussTopic = null;
        private static Regex regexTopicPost = null;
        private static Regex regexRe = null;
        private static Regex regexAttach = null;
        private static Regex regexHiddenInput = null;
        private static Regex regexEscape = null;
        /// <summary>
        /// Evaluator handed to regexEscape.Replace so that bare numeric references and &amp;nbsp;
        /// are rewritten before HtmlDecode runs; see AddSemicolon for the rewrite.
        /// </summary>
        private static MatchEvaluator addSemicolon = new MatchEvaluator(AddSemicolon);

        static ThuLearningChannel()
        {
            // Matches one announcement row: the href text after its first '&' becomes LinkId, the
            // link text with font wrappers stripped becomes Title, and the next two cells give
            // Author and a yyyy-mm-dd Date. GetNotes rebuilds the detail URL by appending LinkId
            // to a fixed prefix.
            regexNote = new Regex(
                @"<a href='[^&]*&(?<LinkId>[^']*)'>(<font[^>]*>)*(?<Title>[^<]*)(</font>)*</a>\s*</td>"
                + @"\s*<td[^>]*>(?<Author>[^<]*)</td>\s*<td[^>]*>(?<Date>\d{4}-\d\d-\d\d)",
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
            // Used only by RefreshNote on the slice between the title label and the body label;
            // the first cell there, with any font tags peeled off, is taken as the title.
            regexNoteTitle = new Regex(
                @"<td[^>]*>(<font[^>]*>)*(?<Title>[^<]*)(</font>)*</td>",
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

            // Matches one course file row. FileName comes from a getfilelink parameter inside a
            // window.open call in a commented-out cell; the following cells give the download Link
            // and Title, a description (Content), a size text such as 1.5M, and a yyyy-mm-dd Date.
            regexFile = new Regex(
                @"window.open[^&]*&getfilelink=(?<FileName>[^""]*)&id=[^\n]*</a></td>-->\s*"
                + @"<td[^>]*><a\s+target=[^=]*=""(?<Link>[^""]*)""[^>]*>(<font[^>]*>)*(?<Title>[^<]*)(</font>)*"
                + @"</a></td>\s*<td[^>]*>(?<Content>[^<]*)</td>\s*<td[^>]*>(?<Size>[^<]*)</td>\s*"
                + @"<td[^>]*>(?<Date>\d{4}-\d\d-\d\d)</td>",
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

            // Matches one homework row: Link is the relative detail page and Id its number, then
            // Title, PubTime, DueTime and a Status word. Submit and Score each capture a
            // disabled="true" attribute or nothing, so an empty Score means the view button is
            // enabled; SubmitPage is the text between the first single quotes after the submit
            // button's type attribute.
            regexHomework = new Regex(
                @"(?<Link>hom_wk_detail\.jsp\?id=(?<Id>\d*)[^""]*)"">(?<Title>[^<]*)</a></td>\s*"
                + @"<td[^>]*>(?<PubTime>\d{4}-\d\d-\d\d)</td>\s*<td[^>]*>(?<DueTime>\d{4}-\d\d-\d\d)</td>\s*"
                + @"<td[^>]*>\s*(?<Status>\S*)\s*</td>\s*<td[^>]*>[^<]*</td>\s*<td[^>]*>\s*<input id=""submit_hw"" "
                + @"name=""submit_hw"" value=""[^""]*""(?<Submit>(?: disabled=""true"")?)\s*type[^']*'(?<SubmitPage>[^']*)'"
                + @"[^>]*>\s*<input id=""lookinfo"" name=""lookinfo"" value=""[^""]*""(?<Score>(?: disabled=""true"")?)\s*type",
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
            // Run on the score page cut to begin at the reviewer label. Captures in order the
            // reviewer cell text, a yyyy-mm-dd Date, a Score made only of digits and dots, and the
            // Comment up to the next tag; each [^x]*[^>]*> run skips the markup between those
            // cells.
            regexHomeworkScore = new Regex(@"<td[^>]*>(?<Teacher>[^\012\15]*)[^x]*[^>]*>(?<Date>\d{4}-\d\d-\d\d)[^x]*[^>]*>\s*(?<Score>[\d\.]*)"
                + @"[^x]*[^>]*>(?<Comment>[^<]*)", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

            // Matches one discussion list row: a single-quoted relative Link and Title in the
            // first cell, then Author, reply Amount and PubTime cells. PubTime is free text here
            // and is parsed later with DateTime.Parse.
            regexDiscussTopic = new Regex("<td[^>]*>\\s*<a href='(?<Link>[^']*)'>(?<Title>[^<]*)</a>\\s*</td>\\s*"
                + "<td[^>]*>(?<Author>[^<]*)</td>\\s*<td[^>]*>(?<Amount>[^<]*)</td>\\s*"
                + "<td[^>]*>(?<PubTime>[^<]*)</td>",
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
            // Matches a topic's first post by anchoring on the topic, poster and attachment
            // labels. Each (?(?!X)\s*.)*? piece lazily consumes text, one character per step with
            // \s* crossing line breaks that '.' alone would not, and refuses to step over X.
            // Content and Attachment keep their inner HTML unchanged.
            regexTopicPost = new Regex(@"讨论主题</td>\s*<td[^>]*><p[^>]*>(?<Title>[^<]*)(?(?!<tr>)\s*.)*?"
                + @"\s*<tr>\s*<td[^>]*>\s*发表人</td>\s*<td[^>]*><p[^>]*>(?<Author>[^<]*)</p></td>\s*<td[^>]*>[^<]*</td>\s*"
                + @"<td[^>]*><p[^>]*>(?<PubTime>[^<]*)</p></td>\s*</tr>\s*<tr>\s*<td[^>]*>[^<]*</td>\s*<td[^>]*>\s*<p[^>]*>"
                + @"(?<Content>(?(?!</td>)\s*.)*?)</p></td>\s*</tr>\s*<tr>\s*<td[^>]*>附件</td>\s*<td[^>]*><p[^>]*>"
                + @"(?<Attachment>(?(?!</p>)\s*.)*?)\s*</p>\s*</td>",
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
            // Matches each reply block after the reply-poster label: Author, PubTime, the first
            // <p> element's inner HTML as Content, and a later cell's inner HTML as Attachment,
            // using the same lazy stepping as regexTopicPost.
            regexRe = new Regex(@"<td[^>]*>\s*回复人</td>\s*<td[^>]*>(?<Author>[^<]*)</td>\s*<td[^>]*>[^<]*</td>"
                + @"\s*<td[^>]*>(?<PubTime>[^<]*)</td>\s*<td[^>]*>(?(?!<p)\s*.)*?\s*"
                + @"<p[^>]*>(?<Content>(?(?!</td>)\s*.)*?)\s*</p>\s*</td>\s*(?(?!<td)\s*.)*?\s*<td[^>]*>[^<]*</td>\s*<td[^>]*>"
                + @"(?<Attachment>(?(?!</td>)\s*.)*?)\s*</td>",
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
            // Takes the first anchor with target _top, returning its href as Link and its text as
            // FileName. FileName is \S*, so anchor text containing whitespace does not match and
            // makeAttachment then returns null.
            regexAttach = new Regex(@"<a target=""_top"" href=""(?<Link>[^""]*)"">(?<FileName>\S*)</a>",
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

            // Matches hidden inputs whose name is double-quoted, optionally followed by an id of
            // post_id or post_rec_id, with a value in single or double quotes. The value may not
            // contain either quote character, and attributes in another order do not match.
            regexHiddenInput = new Regex(@"<input type=""hidden"" name=""(?<Name>[^""]*)""( id=""post_id""| id=""post_rec_id"")?"
                + @" value=(""|')(?<Value>[^'""]*)(""|')>",
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

            // Finds numeric character references of 2 to 4 digits, and &nbsp;. With AddSemicolon,
            // a bare &#65 becomes &#65; so HtmlDecode turns it into A, and &nbsp; becomes a plain
            // space.
            regexEscape = new Regex(@"(&#\d{2,4})|(&nbsp;)", RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        }


        /// <summary>
        /// Replacement for regexEscape matches: &amp;nbsp; maps to a space, and any other match
        /// gets a ';' appended so HtmlDecode sees a complete reference.
        /// </summary>
        private static string AddSemicolon(Match m)
        {
            if (m.Value == "&nbsp;")
                return " ";
            return m.Value + ';';
        }

        /// <summary>
        /// Time of the last successful login. Login reuses the session while at most 25 minutes
        /// have passed since this moment; starting at MinValue makes the first age check fail even
        /// apart from isOpened.
        /// </summary>
        private DateTime lastLoginTime = DateTime.MinValue;
        #endregion

        #endregion

        #region IChannel Members

        /// <summary>
        /// Parses the settings XML; the root element needs CourseId, Username and Password child
        /// elements. A missing child makes the indexer return null and the InnerText read throw,
        /// and malformed XML throws from LoadXml, so construction fails instead of leaving a field
        /// unset.
        /// </summary>
        public ThuLearningChannel(string settings)
        {
            XmlDocument dom = new XmlDocument();
            dom.LoadXml(settings);
            courseId = dom.DocumentElement["CourseId"].InnerText;
            username = dom.DocumentElement["Username"].InnerText;
            password = dom.DocumentElement["Password"].InnerText;
        }

        public string CourseId
        {
            get { return courseId; }
        }

        /// <summary>
        /// Lazy: nothing, not even Login, runs until the caller starts enumerating. Otherwise it
        /// streams announcements, then files, then homework, then discussions, each filtered to
        /// startTime..endTime inclusive. A listing page that fails to load makes that source yield
        /// nothing while the later sources still run.
        /// </summary>
        public IEnumerable<IMessage> DownloadMessages(DateTime startTime, DateTime endTime, string attachmentDirectoryPath)
        {
            // A failed login ends the sequence before any source is read.
            if (!Login())
                yield break;

            foreach (IMessage message in GetNotes(startTime, endTime))
            {
                yield return message;
            }

            foreach (IMessage message in GetCourseFiles(startTime, endTime))
            {
                yield return message;
            }

            foreach (IMessage message in GetHomeworks(startTime, endTime))
            {
                yield return message;
            }

            foreach (IMessage message in GetDiscussions(startTime, endTime))
            {
                yield return message;
            }
        }

        /// <summary>
        /// An iterator that never yields; the refresh edits the passed message in place. Because it
        /// is an iterator, the Login, null and category checks and their exceptions only happen
        /// once the caller enumerates the result.
        /// </summary>
        public IEnumerable<IMessage> UpdateMessage(IMessage message)
        {
            // A failed login or a null message throws InvalidOperationException when enumeration
            // begins instead of raising ErrorOccur.
            if (!Login())
                throw new InvalidOperationException();

            if (message == null)
                throw new InvalidOperationException();

            switch (message.Category)
            {
                // Each case calls the matching Refresh method; a true result ends the iteration
                // quietly, while false breaks out of the switch so ErrorOccur is raised below.
                case "课程公告":
                    if (RefreshNote(message))
                        yield break;
                    break;
                case "课程文件":
                    if (RefreshCourseFile(message))
                        yield break;
                    break;
                case "课程作业":
                    if (RefreshHomework(message))
                        yield break;
                    break;
                case "课程讨论":
                    if (RefreshDiscussion(message))
                        yield break;
                    break;
                // A category this channel does not produce cannot be refreshed and throws.
                default:
                    throw new InvalidOperationException();
            }

            // Reached only when a Refresh method returned false; the failure is reported through
            // the event with the message title, and enumeration then ends normally.
            if (ErrorOccur != null)
                ErrorOccur(this, new PluginErrorEventArgs(this, "Failed to refresh " + message.Title));
        }

        /// <summary>
        /// Downloads the attachment's RemoteUrl with the session cookies and writes it to
        /// LocalPath. Returns false on a failed login or any exception; true means the whole
        /// response body was copied.
        /// </summary>
        public bool DownloadAttachment(IAttachment attachment)
        {
            if (!Login())
                return false;

            // Both streams are declared outside the try so the catch can close whichever one was
            // opened.
            Stream responseStream = null;
            Stream fs = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(attachment.RemoteUrl);

                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";

                request.CookieContainer = cookies;

                responseStream = request.GetResponse().GetResponseStream();

                // FileMode.Create overwrites an existing file at LocalPath, so repeated downloads
                // replace the earlier copy.
                fs = File.Open(attachment.LocalPath, FileMode.Create);

                if (fs == null)
                {
                    return false;
                }

                const int size = 1024;
                byte[] buffer = new byte[size];
                int totalSize = 0;

                // Copies in 1024-byte chunks; Read returning 0 marks the end of the response body.
                while (true)
                {
                    int readSize = responseStream.Read(buffer, 0, size);
                    if (readSize == 0)
                        break;
                    totalSize += readSize;
                    fs.Write(buffer, 0, readSize);
                }

                responseStream.Close();
                fs.Close();
            }
            catch
            {
                // Any failure, network or file system, closes whichever stream was opened and
                // reports false instead of throwing.
                if (fs != null)
                    fs.Close();
                if (responseStream != null)
                    responseStream.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Posts a new discussion topic. Returns false on a failed login, a null title or content,
        /// or when the topic-creation link cannot be found; otherwise it returns the result of the
        /// posting method.
        /// </summary>
        public bool SendMessage(IMessage message)
        {
            if (!Login())
                return false;

            string title = message.Title;
            string text = message.Content;
            string fileName = null;
            // Only the first attachment's LocalPath is kept; the loop breaks at once, so further
            // attachments are not sent.
            foreach (IAttachment attachment in message.Attachments)
            {
                fileName = attachment.LocalPath;
                break;
            }

            // A null title or content rejects the post before any request; empty strings still
            // pass.
            if (title == null || text == null)
                return false;

            string link;
            try
            {

                // Finds the topic-creation link on the discussion list. Example: for <a id=new_url
                // href="new.jsp?a=1">, the first IndexOf lands on '<', the quote search finds the
                // quote opening the href value, lastIndex finds the closing quote, and Substring
                // yields new.jsp?a=1. Without that anchor IndexOf returns -1, the next IndexOf
                // throws, and the catch returns false.
                string listPage = GetWebPage("http://learn.tsinghua.edu.cn/public/bbs/gettalkid_student.jsp?course_id=" + CourseId);
                int index = listPage.IndexOf(@"<a id=new_url href=""");
                index = listPage.IndexOf(@"""", index);
                int lastIndex = listPage.IndexOf(@"""", index + 1);
                link = @"http://learn.tsinghua.edu.cn/public/bbs/" + listPage.Substring(index + 1, lastIndex - index - 1);
            }
            catch
            {
                return false;
            }

            // Without a file the plain form POST is used; with a file the multipart upload runs
            // first and then the form POST.
            if (fileName == null)
                return PostNewTopicWithoutFile(link, title, text);
            else
                return PostNewTopicWithFile(link, title, text, fileName);
        }

        /// <summary>
        /// Only homework and discussion messages can be replied to; any other category returns
        /// false. Both branches send the reply's Content and at most its first attachment.
        /// </summary>
        public bool ReplyMessage(IMessage original, IMessage reply)
        {
            if (!Login())
                return false;

            if (original.Category == "课程作业")
            {
                string text = reply.Content;
                string fileName = null;
                foreach (IAttachment attachment in reply.Attachments)
                {
                    fileName = attachment.LocalPath;
                    break;
                }

                string link;
                try
                {
                    // CanSubmitHomework rereads the homework list and returns the submit page of
                    // the row with the same title and publish time, or an empty string when the
                    // list fails to load or no row matches.
                    link = CanSubmitHomework(original);
                    // An empty link means no matching row or an unreadable list; no request is
                    // sent.
                    if (link.Length == 0)
                        return false;
                }
                catch
                {
                    return false;
                }

                if (fileName == null)
                    return ReplyHomeworkWithoutFile(link, text);
                else
                    return ReplyHomeworkWithFile(link, text, fileName);
            }
            else if (original.Category == "课程讨论")
            {
                // Discussion replies take the reply form's address from the topic page stored in
                // the Link custom field.
                string text = reply.Content;
                string fileName = null;
                foreach (IAttachment attachment in reply.Attachments)
                {
                    fileName = attachment.LocalPath;
                    break;
                }

                string link;
                try
                {
                    // The reply form address is the text between the first pair of single quotes
                    // after the first <input type on the topic page; for text like
                    // onclick='r.jsp?id=3' it yields r.jsp?id=3. A missing marker makes IndexOf
                    // return -1, the next call throws, and false is returned.
                    string source = GetWebPage(original.CustomFields["Link"]);
                    int index = source.IndexOf(@"<input type");
                    index = source.IndexOf(@"'", index);
                    int lastIndex = source.IndexOf(@"'", index + 1);
                    link = @"http://learn.tsinghua.edu.cn/public/bbs/" + source.Substring(index + 1, lastIndex - index - 1);
                }
                catch
                {
                    return false;
                }

                // As with new topics, a file switches to the two-request upload path.
                if (fileName == null)
                    return ReplyDiscussionWithoutFile(link, text);
                else
                    return ReplyDiscussionWithFile(link, text, fileName);
            }
            else
                return false;
        }

        public void CancelBlockingCall()
        {

        }

        /// <summary>
        /// Raised by UpdateMessage when a Refresh method fails, carrying the message title in its
        /// text.
        /// </summary>
        public event PluginErrorEventHandler ErrorOccur;


        public void Dispose()
        {
        }
        #endregion

        #region Online Learning Part

        #region Login
        /// <summary>
        /// Returns true without network traffic while the previous login is recent. Otherwise posts
        /// the credentials with a fresh cookie container and counts the login as successful only if
        /// the response page contains a fixed path string; that text check, not the HTTP status,
        /// decides the result.
        /// </summary>
        private bool Login()
        {
            // Reuse window: a session at most 25 minutes old is reused without checking with the
            // server.
            if (isOpened && (DateTime.Now - lastLoginTime).TotalMinutes <= 25)
                return true;
            // Username and password are URL-encoded from GB2312 bytes; the encoded text is pure
            // ASCII, so UTF8.GetBytes gives the same bytes ASCII would. The submit value is a
            // fixed, already encoded field.
            byte[] postData = Encoding.UTF8.GetBytes("userid=" + HttpUtility.UrlEncode(username, Encoding.GetEncoding("GB2312")) + "&userpass=" + HttpUtility.UrlEncode(password, Encoding.GetEncoding("GB2312")) + "&submit1=%B5%C7%C2%BC");

            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/use_go.jsp");

            webReq.Method = "POST";
            webReq.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
            webReq.ContentType = "application/x-www-form-urlencoded";
            webReq.ContentLength = postData.Length;

            // A new container per login: the server's session cookies from this response are
            // stored here and then sent by every later request.
            cookies = new CookieContainer();
            webReq.CookieContainer = cookies;

            Stream outputStream = null;
            HttpWebResponse response = null;
            StreamReader reader = null;
            string result = null;

            try
            {
                // ContentLength was set from postData above, so exactly that many bytes are
                // written before the stream is closed.
                outputStream = webReq.GetRequestStream();
                outputStream.Write(postData, 0, postData.Length);
                outputStream.Close();

                response = (HttpWebResponse)webReq.GetResponse();

                // The response is decoded with Encoding.Default, the same choice GetWebPage makes
                // for every later page.
                reader = new StreamReader(response.GetResponseStream(), Encoding.Default);

                result = reader.ReadToEnd();

                reader.Close();
                response.Close();

                // A response without the expected path is a failed login; isOpened and
                // lastLoginTime are left as they were, so the next call still fails the reuse
                // check and logs in again.
                if (!result.Contains("/lesson/teacher/main.jsp"))
                    return false;

                isOpened = true;
                lastLoginTime = DateTime.Now;
            }
            catch
            {
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();

                // A thrown exception clears isOpened so the next call logs in again, and is
                // reported as false.
                isOpened = false;
                return false;
            }

            return true;
        }
        #endregion

        #region Utility Functions


        /// <summary>
        /// Fetches a page with GET and the session cookies and returns its text decoded with
        /// Encoding.Default. It catches nothing: network and HTTP errors reach the caller, and each
        /// call to it sits inside a try block.
        /// </summary>
        private string GetWebPage(string uri)
        {
            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(uri);

            webReq.CookieContainer = cookies;

            HttpWebResponse response = (HttpWebResponse)webReq.GetResponse();

            StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default);

            string result = reader.ReadToEnd();

            reader.Close();

            return result;
        }

        /// <summary>
        /// Issues a full GET only to read the Content-Length header, then closes the response
        /// without reading the body. HttpWebResponse reports -1 when the server sends no length;
        /// exceptions reach the callers, which fall back on failure.
        /// </summary>
        private long GetFileSize(string uri)
        {
            long size = 0;

            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create(uri);

            webReq.Method = "GET";
            webReq.ContentType = @"application/x-www-form-urlencoded";

            webReq.CookieContainer = cookies;

            HttpWebResponse response = (HttpWebResponse)webReq.GetResponse();

            size = response.ContentLength;

            response.Close();

            return size;
        }

        /// <summary>
        /// Builds an attachment from the first regexAttach match in an HTML fragment, or returns
        /// null when nothing matches. The link gets the site's host prepended, the type is the
        /// extension after the last dot, and the size comes from GetFileSize, falling back to 0
        /// when that request fails.
        /// </summary>
        private Attachment makeAttachment(string strAttach, string description)
        {
            Match match = regexAttach.Match(strAttach);
            if (match.Value == "")
                return null;
            string fileName = match.Groups["FileName"].Value;

            string fileType = null;
            long fileSize = 0;
            string urlAttach = @"http://learn.tsinghua.edu.cn" + match.Groups["Link"].Value;
            // Examples: "report.v2.pdf" gives "pdf"; "README" has no dot and "notes." ends with
            // one, so both give "File".
            if (fileName.LastIndexOf('.') != -1 && fileName[fileName.Length - 1] != '.')
                fileType = fileName.Substring(fileName.LastIndexOf('.') + 1);
            else
                fileType = "File";

            try
            {
                fileSize = GetFileSize(urlAttach);
            }
            catch
            {
                fileSize = 0;
            }

            return new Attachment(fileName, fileType, fileSize, urlAttach, description);
        }
        #endregion

        #region Notes
        /// <summary>
        /// Reads the announcement list and, for each row inside the date range, fetches its detail
        /// page and yields a message whose Content is the inner HTML of the body cell. A list that
        /// fails to load ends the sequence empty; a detail page that fails or lacks the markers
        /// skips only that announcement.
        /// </summary>
        private IEnumerable<IMessage> GetNotes(DateTime startTime, DateTime endTime)
        {
            string listPage;
            try
            {
                listPage = GetWebPage(@"http://learn.tsinghua.edu.cn/public/bbs/getnoteid_student.jsp?course_id=" + CourseId);
            }
            catch
            {
                yield break;
            }

            MatchCollection mc = regexNote.Matches(listPage);
            foreach (Match match in mc)
            {
                // List dates carry no time and parse to midnight; with this inclusive check a row
                // dated on startTime's day is dropped when startTime is later than midnight, and a
                // row on endTime's day is kept.
                if (DateTime.Parse(match.Groups["Date"].Value) < startTime || DateTime.Parse(match.Groups["Date"].Value) > endTime)
                    continue;

                // The detail URL is a fixed prefix carrying a pre-encoded bbs_type value, followed
                // by LinkId, the part of the list href after its first '&'.
                string link = @"http://learn.tsinghua.edu.cn/public/bbs/note_reply.jsp?bbs_type=%bf%ce%b3%cc%b9%ab%b8%e6&" + match.Groups["LinkId"].Value;
                // The id is the hash of the full detail URL, so rows with identical URLs get
                // identical ids; different URLs can still share a hash.
                int id = link.GetHashCode();
                Message msg = new Message(Guid.Empty, id);
                // Titles go through regexEscape with AddSemicolon, then HtmlDecode, then Trim; for
                // example "Exam&nbsp;&#65 " becomes "Exam A".
                msg.Title = HttpUtility.HtmlDecode(regexEscape.Replace(match.Groups["Title"].Value, addSemicolon)).Trim();
                msg.Author = match.Groups["Author"].Value;
                msg.CustomFields.Add("Link", link);
                msg.PublishTime = DateTime.Parse(match.Groups["Date"].Value);
                msg.Category = "课程公告";

                try
                {
                    // Body extraction: find the body-label cell, step to the next <td and its
                    // closing '>', then find the next textTD marker. Substring keeps everything
                    // after that '>' through the marker's first character, and
                    // LastIndexOf("</td>") cuts it back to the body cell's inner HTML. Example:
                    // '>' at 100 and marker at 200 keep characters 101..200.
                    string source = GetWebPage(link);
                    int start_con = source.IndexOf("class=\"tableTR\" >正 文");
                    start_con = source.IndexOf("<td", start_con);
                    start_con = source.IndexOf(">", start_con);
                    int end_con = source.IndexOf("class=\"textTD\"", start_con);
                    source = source.Substring(start_con + 1, end_con - start_con);
                    end_con = source.LastIndexOf(@"</td>");
                    msg.Content = source.Substring(0, end_con);
                }
                catch
                {
                    // A missing marker makes IndexOf or Substring throw; the catch drops only this
                    // announcement and moves on to the next row.
                    continue;
                }

                yield return msg;
            }
        }

        /// <summary>
        /// Refetches the announcement detail page and rereads title and body with the same slicing
        /// as GetNotes. A changed title or body is written to the message, which is marked unread
        /// with UpdateTime set to now. Returns true whether or not anything changed, and false on
        /// any exception, including a missing page marker.
        /// </summary>
        private bool RefreshNote(IMessage msg)
        {
            try
            {
                string source = GetWebPage(msg.CustomFields["Link"]);

                int startTitle, startCon;
                // The title is searched only between the title label and the body label, so a cell
                // further down the page cannot be taken as the title.
                int tmp = source.IndexOf("标 题");
                startTitle = startCon = source.IndexOf("class=\"tableTR\" >正 文");
                Match match = regexNoteTitle.Match(source.Substring(tmp, startTitle - tmp));
                string title = HttpUtility.HtmlDecode(regexEscape.Replace(match.Groups["Title"].Value, addSemicolon)).Trim();

                if (match != null && title != msg.Title)
                {
                    msg.Title = title;
                    msg.Read = false;
                    msg.UpdateTime = DateTime.Now;
                }

                // Same slice as GetNotes: from after the body cell's '>' through the textTD
                // marker's first character, then cut back to the last </td>.
                startCon = source.IndexOf("<td", startCon);
                startCon = source.IndexOf(">", startCon);
                tmp = source.IndexOf("class=\"textTD\"", startCon);

                source = source.Substring(startCon + 1, tmp - startCon);
                tmp = source.LastIndexOf(@"</td>");

                // The comparison is exact string equality on raw HTML, so any markup change in the
                // body counts as an update.
                if (msg.Content != source.Substring(0, tmp))
                {
                    msg.Content = source.Substring(0, tmp);
                    msg.Read = false;
                    msg.UpdateTime = DateTime.Now;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Course Files
        /// <summary>
        /// Yields one message per file row inside the date range, each with exactly one attachment
        /// for the file. The Link custom field holds the file list page rather than the file, so
        /// RefreshCourseFile rereads the whole list and finds the row by title and description.
        /// </summary>
        private IEnumerable<IMessage> GetCourseFiles(DateTime startTime, DateTime endTime)
        {
            string sourceLink = @"http://learn.tsinghua.edu.cn/lesson/student/download.jsp?course_id=" + CourseId;
            string source;

            try
            {
                source = GetWebPage(sourceLink);
            }
            catch
            {
                yield break;
            }

            MatchCollection mc = regexFile.Matches(source);
            foreach (Match match in mc)
            {
                if (DateTime.Parse(match.Groups["Date"].Value) < startTime || DateTime.Parse(match.Groups["Date"].Value) > endTime)
                    continue;
                // The id is the hash of the row's relative download link, so a row whose link
                // changes gets a different id.
                int id = match.Groups["Link"].Value.GetHashCode();
                Message msg = new Message(Guid.Empty, id);
                msg.Title = HttpUtility.HtmlDecode(regexEscape.Replace(match.Groups["Title"].Value, addSemicolon)).Trim();
                msg.CustomFields.Add("Link", sourceLink);
                msg.PublishTime = DateTime.Parse(match.Groups["Date"].Value);
                msg.Category = "课程文件";
                msg.Content = match.Groups["Content"].Value;
                msg.Read = false;

                // Strips an underscore followed by seven or more digits just before the extension:
                // "notes_1234567.pdf" becomes "notes.pdf", while "notes_123.pdf" keeps its suffix
                // because three digits are too few.
                string fileName = Regex.Replace(match.Groups["FileName"].Value, @"_\d{7,}(\.\w*)$", @"$1");
                string fileLink = @"http://learn.tsinghua.edu.cn" + match.Groups["Link"].Value;
                long fileSize = 0;
                string fileType;
                // Same extension rule as makeAttachment, except that a name without a usable
                // extension gets the lowercase type "file".
                if (fileName.LastIndexOf('.') != -1 && fileName[fileName.Length - 1] != '.')
                    fileType = fileName.Substring(fileName.LastIndexOf('.') + 1);
                else
                    fileType = "file";

                // The size is requested from the server first; if that request throws, the list's
                // size text is parsed instead.
                try
                {
                    fileSize = GetFileSize(fileLink);
                }
                catch
                {
                    // The last character picks the unit: "1.5M" parses 1.5 and multiplies by
                    // 1024*1024, giving 1572864; "200K" gives 204800; any other final character
                    // gives 0. An empty size text makes the index lookup throw inside this catch,
                    // and that exception leaves the iterator.
                    string sizeStr = match.Groups["Size"].Value;
                    switch (sizeStr[sizeStr.Length - 1])
                    {
                        case 'K':
                            fileSize = (long)(float.Parse(sizeStr.Substring(0, sizeStr.Length - 1)) * 1024);
                            break;
                        case 'M':
                            fileSize = (long)(float.Parse(sizeStr.Substring(0, sizeStr.Length - 1)) * 1024 * 1024);
                            break;
                        case 'G':
                            fileSize = (long)(float.Parse(sizeStr.Substring(0, sizeStr.Length - 1)) * 1024 * 1024 * 1024);
                            break;
                        default:
                            fileSize = 0;
                            break;
                    }
                }

                Attachment att = new Attachment(fileName, fileType, fileSize, fileLink, "附件");
                msg.Attachments.Add(att);

                yield return msg;
            }
        }

        /// <summary>
        /// Rereads the file list and, for each row whose decoded title and raw description equal
        /// the message's, recomputes name, link and size and compares them with the message's first
        /// attachment. A difference replaces the attachments with the single new one and marks the
        /// message unread. Returns true even when no row matches, and false on any exception.
        /// </summary>
        private bool RefreshCourseFile(IMessage msg)
        {
            try
            {
                string source = GetWebPage(msg.CustomFields["Link"]);
                MatchCollection mc = regexFile.Matches(source);
                // The loop does not stop at the first matching row; every matching row is compared
                // in turn.
                foreach (Match match in mc)
                {
                    if (HttpUtility.HtmlDecode(regexEscape.Replace(match.Groups["Title"].Value, addSemicolon)).Trim() == msg.Title && match.Groups["Content"].Value == msg.Content)
                    {
                        string fileName = Regex.Replace(match.Groups["FileName"].Value, @"_\d{7,}(\.\w*)$", @"$1");
                        string fileLink = @"http://learn.tsinghua.edu.cn" + match.Groups["Link"].Value;
                        long fileSize = 0;
                        string fileType;
                        if (fileName.LastIndexOf('.') != -1 && fileName[fileName.Length - 1] != '.')
                            fileType = fileName.Substring(fileName.LastIndexOf('.') + 1);
                        else
                            fileType = "file";

                        try
                        {
                            fileSize = GetFileSize(fileLink);
                        }
                        catch
                        {
                            string sizeStr = match.Groups["Size"].Value;
                            switch (sizeStr[sizeStr.Length - 1])
                            {
                                case 'K':
                                    fileSize = (long)(float.Parse(sizeStr.Substring(0, sizeStr.Length - 1)) * 1024);
                                    break;
                                case 'M':
                                    fileSize = (long)(float.Parse(sizeStr.Substring(0, sizeStr.Length - 1)) * 1024 * 1024);
                                    break;
                                case 'G':
                                    fileSize = (long)(float.Parse(sizeStr.Substring(0, sizeStr.Length - 1)) * 1024 * 1024 * 1024);
                                    break;
                                default:
                                    fileSize = 0;
                                    break;
                            }
                        }

                        // Expects at least one existing attachment of type Attachment; an empty
                        // list makes oldList[0] throw, and another type makes att null so the next
                        // line throws, both ending in the outer catch and false.
                        List<IAttachment> oldList = new List<IAttachment>(msg.Attachments);

                        Attachment att = oldList[0] as Attachment;
                        // Size takes part in the comparison, so a fallback size parsed from the
                        // list text can differ from an earlier server-reported size and mark the
                        // file as changed.
                        if (fileName != att.FileName || fileLink != att.RemoteUrl || fileSize != att.Size)
                        {
                            att = new Attachment(fileName, fileType, fileSize, fileLink, "附件");
                            msg.Attachments.Clear();
                            msg.Attachments.Add(att);
                            msg.Read = false;
                            msg.UpdateTime = DateTime.Now;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Homeworks
        /// <summary>
        /// Yields one message per homework row published inside the date range. Content is HTML
        /// built from the detail page's two textareas (assignment text and the student's
        /// submission) plus grading details from the score page when the view button is enabled;
        /// attachments come from the detail page's attachment cells and the score page.
        /// RefreshHomework rebuilds the same content to detect changes.
        /// </summary>
        private IEnumerable<IMessage> GetHomeworks(DateTime startTime, DateTime endTime)
        {
            string sourceLink = @"http://learn.tsinghua.edu.cn/lesson/student/hom_wk_brw.jsp?course_id=" + CourseId;
            string source;
            try
            {
                source = GetWebPage(sourceLink);
            }
            catch
            {
                yield break;
            }

            MatchCollection mc = regexHomework.Matches(source);
            foreach (Match match in mc)
            {
                // Filtering uses PubTime, not DueTime, with the same inclusive, midnight-based
                // comparison as the other lists.
                if (DateTime.Parse(match.Groups["PubTime"].Value) < startTime || DateTime.Parse(match.Groups["PubTime"].Value) > endTime)
                    continue;
                int id = match.Groups["Link"].Value.GetHashCode();
                Message msg = new Message(Guid.Empty, id);
                msg.Title = HttpUtility.HtmlDecode(regexEscape.Replace(match.Groups["Title"].Value, addSemicolon)).Trim();
                msg.CustomFields.Add("Link", sourceLink);
                msg.PublishTime = DateTime.Parse(match.Groups["PubTime"].Value);
                // DueTime is stored as the raw yyyy-mm-dd text; RefreshHomework compares it as a
                // string.
                msg.CustomFields.Add("DueTime", match.Groups["DueTime"].Value);
                msg.Category = "课程作业";
                msg.ReplyGuid = Guid.Empty;
                // Homework messages name ThuLearningEditorProvider.Guid as their editor, and
                // ReplyGuid is reset to empty.
                msg.EditorGuid = ThuLearningEditorProvider.Guid;

                StringBuilder content = new StringBuilder();

                string page;

                try
                {
                    // A detail page that fails to load skips this homework.
                    page = GetWebPage(@"http://learn.tsinghua.edu.cn/lesson/student/" + match.Groups["Link"].Value);
                }
                catch
                {
                    continue;
                }

                int start, end;

                // The first textarea holds the assignment text. These IndexOf calls expect the
                // markers to exist; a missing one yields -1 and the following IndexOf or Substring
                // throws out of the iterator, since this part sits outside any try.
                start = page.IndexOf("<textarea");
                start = page.IndexOf('>', start);
                end = page.IndexOf("</textarea>", start);

                string note = page.Substring(start + 1, end - start - 1);

                if (note.Trim().Length != 0)
                {
                    // &lt; and &gt; make the label show with angle brackets when Content is
                    // rendered as HTML, and CRLF pairs become <br/>. An empty assignment text gets
                    // a fixed placeholder, so this section is added in both cases.
                    content.Append("&lt;作业说明&gt;<br/>" + note.Replace("\r\n", "<br/>") + "<br/><br/>");
                }
                else
                    content.Append("&lt;作业说明&gt;<br/>无<br/><br/>");

                // The attachment cell follows the textarea. Substring skips the 19-character <td
                // class="textTD"> marker; for example start 500 and end 540 give Substring(519,
                // 21), the cell's inner HTML.
                start = page.IndexOf(@"<td class=""textTD"">", end);
                end = page.IndexOf(@"</td>", start);

                string attachmentContent = page.Substring(start + @"<td class=""textTD"">".Length, end - start - @"<td class=""textTD"">".Length);

                // makeAttachment returns null when the cell has no _top link, so a homework
                // without a file adds nothing.
                Attachment attach = makeAttachment(attachmentContent, "作业附件");
                if (attach != null)
                    msg.Attachments.Add(attach);

                // The second textarea and attachment cell, searched after the first cell's </td>,
                // hold what the student handed in; an empty submission adds no section, unlike the
                // assignment text.
                start = page.IndexOf("<textarea", end);
                start = page.IndexOf('>', start);
                end = page.IndexOf("</textarea>", start);

                note = page.Substring(start + 1, end - start - 1);

                if (note.Trim().Length != 0)
                {
                    content.Append("&lt;上交作业内容&gt;<br/>" + note.Replace("\r\n", "<br/>") + "<br/><br/>");
                }

                start = page.IndexOf(@"<td class=""textTD"">", end);
                end = page.IndexOf(@"</td>", start);

                attachmentContent = page.Substring(start + @"<td class=""textTD"">".Length, end - start - @"<td class=""textTD"">".Length);

                attach = makeAttachment(attachmentContent, "上交作业附件");
                if (attach != null)
                    msg.Attachments.Add(attach);

                // Score is empty when the view button lacks disabled="true"; only then is the
                // score page fetched.
                if (match.Groups["Score"].Value.Length == 0)
                {
                    string scorePage;
                    try
                    {
                        scorePage = GetWebPage(@"http://learn.tsinghua.edu.cn/lesson/student/hom_wk_view.jsp?id=" + match.Groups["Id"].Value + "&course_id=" + CourseId);
                    }
                    catch
                    {
                        // If the score page fails to load, the whole homework message is skipped,
                        // not just its grading part.
                        continue;
                    }
                    // Everything from the reviewer label on is kept, so regexHomeworkScore and the
                    // comment-attachment search both start there; a page without the label adds no
                    // grading section.
                    int index = scorePage.IndexOf(@"批阅老师");
                    if (index != -1)
                    {
                        scorePage = scorePage.Substring(index);
                        Match matchScore = regexHomeworkScore.Match(scorePage);
                        if (matchScore.Value.Length != 0)
                        {
                            content.Append("<br/>&lt;已批阅&gt;<br/>");
                            // A reviewer cell that is exactly &nbsp; means no name, so the
                            // reviewer line is left out.
                            if (matchScore.Groups["Teacher"].Value != "&nbsp;")
                            {
                                content.Append("批阅老师:" + matchScore.Groups["Teacher"].Value);
                            }
                            content.Append("<br/>批阅日期:" + matchScore.Groups["Date"].Value);
                            content.Append("<br/>作业得分:" + matchScore.Groups["Score"].Value);
                            content.Append("<br/>评语:<br/>  " + matchScore.Groups["Comment"].Value.Replace("\r\n", "<br/>"));
                        }

                        // The comment attachment link is the first <a target after the
                        // comment-attachment label; the slice from that link on goes to
                        // makeAttachment, which takes only the first _top anchor in it.
                        index = scorePage.IndexOf(@"评语附件");
                        int linkIndex = index == -1 ? -1 : scorePage.IndexOf("<a target", index);
                        if (linkIndex != -1)
                        {
                            attachmentContent = scorePage.Substring(linkIndex);
                            attach = makeAttachment(attachmentContent, "评语附件");
                            if (attach != null)
                                msg.Attachments.Add(attach);
                        }
                    }
                }

                // RefreshHomework compares its rebuilt string with the stored Content, so both
                // methods must append the same pieces in the same order; any difference would make
                // every refresh report a change.
                content.Append("<br/><br/><br/>");
                msg.Content = content.ToString();

                yield return msg;
            }
        }

        /// <summary>
        /// Rereads the homework list, finds the row with the same decoded title and publish time,
        /// and rebuilds content and attachments as GetHomeworks does. A changed due date or content
        /// replaces content and attachments; otherwise a different attachment count, or any pair
        /// not Equals by position, replaces the attachments. Each replacement marks the message
        /// unread. Any exception returns false; otherwise true.
        /// </summary>
        private bool RefreshHomework(IMessage msg)
        {
            try
            {
                string source = GetWebPage(msg.CustomFields["Link"]);
                bool changed = false;
                MatchCollection mc = regexHomework.Matches(source);
                foreach (Match match in mc)
                {
                    // Rows are identified by decoded title plus PubTime equal to the stored
                    // PublishTime, the same key CanSubmitHomework uses.
                    if (HttpUtility.HtmlDecode(regexEscape.Replace(match.Groups["Title"].Value, addSemicolon)).Trim() == msg.Title && DateTime.Parse(match.Groups["PubTime"].Value) == msg.PublishTime)
                    {
                        // A due date change alone is enough: changed forces the full replacement
                        // below even when the content text is identical.
                        if (msg.CustomFields["DueTime"] != match.Groups["DueTime"].Value)
                        {
                            msg.CustomFields["DueTime"] = match.Groups["DueTime"].Value;
                            changed = true;
                            msg.Read = false;
                            msg.UpdateTime = DateTime.Now;
                        }

                        // Unlike GetHomeworks, a failed detail or score page is not skipped here;
                        // it propagates to the outer catch and the refresh reports false.
                        string page = GetWebPage(@"http://learn.tsinghua.edu.cn/lesson/student/" + match.Groups["Link"].Value);

                        StringBuilder newContent = new StringBuilder();

                        int start, end;

                        start = page.IndexOf("<textarea");
                        start = page.IndexOf('>', start);
                        end = page.IndexOf("</textarea>", start);

                        string note = page.Substring(start + 1, end - start - 1);

                        if (note.Trim().Length != 0)
                        {
                            newContent.Append("&lt;作业说明&gt;<br/>" + note.Replace("\r\n", "<br/>") + "<br/><br/>");
                        }
                        else
                            newContent.Append("&lt;作业说明&gt;<br/>无<br/><br/>");

                        // Attachments are collected in the same order GetHomeworks adds them
                        // (assignment, submission, comment), so the positional comparison below
                        // lines up.
                        List<IAttachment> newAttachments = new List<IAttachment>();

                        // read and generate attachment

                        start = page.IndexOf(@"<td class=""textTD"">", end);
                        end = page.IndexOf(@"</td>", start);

                        string attachmentContent = page.Substring(start + @"<td class=""textTD"">".Length, end - start - @"<td class=""textTD"">".Length);

                        Attachment newAttach = makeAttachment(attachmentContent, "作业附件");
                        if (newAttach != null)
                            newAttachments.Add(newAttach);


                        start = page.IndexOf("<textarea", end);
                        start = page.IndexOf('>', start);
                        end = page.IndexOf("</textarea>", start);

                        note = page.Substring(start + 1, end - start - 1);

                        if (note.Trim().Length != 0)
                        {
                            newContent.Append("&lt;上交作业内容&gt;<br/>" + note.Replace("\r\n", "<br/>") + "<br/><br/>");
                        }

                        start = page.IndexOf(@"<td class=""textTD"">", end);
                        end = page.IndexOf(@"</td>", start);

                        attachmentContent = page.Substring(start + @"<td class=""textTD"">".Length, end - start - @"<td class=""textTD"">".Length);

                        newAttach = makeAttachment(attachmentContent, "上交作业附件");
                        if (newAttach != null)
                            newAttachments.Add(newAttach);

                        if (match.Groups["Score"].Value.Length == 0)
                        {
                            string scorePage = GetWebPage(@"http://learn.tsinghua.edu.cn/lesson/student/hom_wk_view.jsp?id=" + match.Groups["Id"].Value + "&course_id=" + CourseId);
                            int index = scorePage.IndexOf(@"批阅老师");
                            if (index != -1)
                            {
                                scorePage = scorePage.Substring(index);
                                Match matchScore = regexHomeworkScore.Match(scorePage);
                                if (matchScore.Value.Length != 0)
                                {
                                    newContent.Append("<br/>&lt;已批阅&gt;<br/>");
                                    if (matchScore.Groups["Teacher"].Value != "&nbsp;")
                                    {
                                        newContent.Append("批阅老师:" + matchScore.Groups["Teacher"].Value);
                                    }
                                    newContent.Append("<br/>批阅日期:" + matchScore.Groups["Date"].Value);
                                    newContent.Append("<br/>作业得分:" + matchScore.Groups["Score"].Value);
                                    newContent.Append("<br/>评语:<br/>  " + matchScore.Groups["Comment"].Value.Replace("\r\n", "<br/>"));
                                }

                                index = scorePage.IndexOf(@"评语附件");
                                int linkIndex = index == -1 ? -1 : scorePage.IndexOf("<a target", index);
                                if (linkIndex != -1)
                                {
                                    attachmentContent = scorePage.Substring(linkIndex);
                                    newAttach = makeAttachment(attachmentContent, "评语附件");
                                    if (newAttach != null)
                                        newAttachments.Add(newAttach);
                                }
                            }
                        }


                        newContent.Append("<br/><br/><br/>");
                        string newContentStr = newContent.ToString();

                        // Content or due date changed: swap in the new content and attachments,
                        // mark unread and stop scanning rows.
                        if (changed || msg.Content != newContentStr)
                        {
                            msg.Content = newContentStr;
                            msg.UpdateTime = DateTime.Now;
                            msg.Attachments.Clear();
                            foreach (Attachment att in newAttachments)
                            {
                                msg.Attachments.Add(att);
                            }

                            msg.Read = false;
                            break;
                        }

                        // Content unchanged but the attachment count differs, for example after a
                        // comment attachment appears: replace the list and stop.
                        if (msg.Attachments.Count != newAttachments.Count)
                        {
                            msg.Attachments.Clear();
                            foreach (IAttachment att in newAttachments)
                            {
                                msg.Attachments.Add(att);
                            }

                            msg.Read = false;
                            break;
                        }

                        // Counts are equal here, so indexing both lists by the same counter stays
                        // in range; the first pair that is not Equals replaces the whole list and
                        // returns.
                        List<IAttachment> oldAttachments = new List<IAttachment>(msg.Attachments);

                        {
                            int counter;
                            for (counter = 0; counter != newAttachments.Count; counter++)
                            {
                                if (!(((Attachment)oldAttachments[counter]).Equals(newAttachments[counter])))
                                {
                                    msg.Attachments.Clear();
                                    foreach (Attachment att in newAttachments)
                                    {
                                        msg.Attachments.Add(att);
                                    }
                                    msg.Read = false;
                                    return true;
                                }
                            }
                        }
                    }
                }
                // Reaching here without an exception is success, whether a change was written,
                // nothing changed, or no row matched.
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Discussions
        /// <summary>
        /// Parses a topic page: the first regexTopicPost match supplies title, publish time,
        /// author, body and attachment, then each regexRe match appends a reply. Each post becomes
        /// a &lt;p&gt; block headed by a bold [author  time] line, with an attachment line when one
        /// was found. It returns true on every path; if the topic pattern does not match, its
        /// groups are empty, so title and pubtime come back empty.
        /// </summary>
        private bool BuildDiscussionContentAndAttachment(string text, out string title, out string pubtime, out string content, out List<IAttachment> attachments)
        {
            StringBuilder builder = new StringBuilder();
            attachments = new List<IAttachment>();

            Match match = regexTopicPost.Match(text);
            title = HttpUtility.HtmlDecode(regexEscape.Replace(match.Groups["Title"].Value, addSemicolon)).Trim();
            pubtime = HttpUtility.HtmlDecode(regexEscape.Replace(match.Groups["PubTime"].Value, addSemicolon)).Trim();
            builder.Append("<p><b>[" + HttpUtility.HtmlDecode(regexEscape.Replace(match.Groups["Author"].Value, addSemicolon)).Trim()
                + "  " + pubtime + "]</b><br/>");
            // Appending a Group appends its Value, so the post body is inserted as raw HTML.
            builder.Append(match.Groups["Content"]);
            builder.Append("<br/><br/>");
            // A cell containing the no-attachment text is skipped; otherwise makeAttachment is
            // tried, and a failure or a cell without a link leaves the post without an attachment
            // instead of aborting the page.
            if (!match.Groups["Attachment"].Value.Contains("无附件"))
            {
                Attachment att;

                try
                {
                    att = makeAttachment(match.Groups["Attachment"].Value, "附件");
                }
                catch
                {
                    att = null;
                }

                if (att != null)
                {
                    attachments.Add(att);
                    builder.Append("附件: " + att.FileName + "<br/>");
                }
            }
            builder.Append("</p>\r\n");

            // Replies are appended in page order. Unlike the topic author, reply author and time
            // are only trimmed, not entity-decoded.
            MatchCollection mc = regexRe.Matches(text);
            foreach (Match replyMatch in mc)
            {
                builder.Append("<p><b>[" + replyMatch.Groups["Author"].Value.Trim() + "  "
                    + replyMatch.Groups["PubTime"].Value.Trim() + "]</b><br/>");
                builder.Append(replyMatch.Groups["Content"]);
                builder.Append("<br/><br/>");
                if (!replyMatch.Groups["Attachment"].Value.Contains("无附件"))
                {
                    Attachment att;

                    try
                    {
                        att = makeAttachment(replyMatch.Groups["Attachment"].Value, "附件");
                    }
                    catch
                    {
                        att = null;
                    }

                    if (att != null)
                    {
                        attachments.Add(att);
                        builder.Append("附件: " + att.FileName + "<br/>");
                    }
                }
                builder.Append("</p>");
            }

            builder.Append("<br/><br/><br/>");
            content = builder.ToString();

            return true;
        }
        /// <summary>
        /// Yields one message per discussion row whose list PubTime is inside the date range. Each
        /// topic page is fetched and parsed by BuildDiscussionContentAndAttachment, and PublishTime
        /// is then taken from the topic page, not the list. A topic page that fails to load or
        /// whose time cannot be parsed is skipped.
        /// </summary>
        private IEnumerable<IMessage> GetDiscussions(DateTime startTime, DateTime endTime)
        {
            string listPage;
            try
            {
                listPage = GetWebPage(@"http://learn.tsinghua.edu.cn/public/bbs/gettalkid_student.jsp?course_id=" + CourseId);
            }
            catch
            {
                yield break;
            }

            MatchCollection mc = regexDiscussTopic.Matches(listPage);
            foreach (Match match in mc)
            {
                // The list's PubTime text is parsed without a guard, so a row whose time text
                // DateTime.Parse rejects throws out of the iterator.
                if (DateTime.Parse(match.Groups["PubTime"].Value) < startTime || DateTime.Parse(match.Groups["PubTime"].Value) > endTime)
                    continue;
                string link = @"http://learn.tsinghua.edu.cn/public/bbs/" + match.Groups["Link"].Value;
                // The id is the hash of the absolute topic URL, so it stays the same as long as
                // the topic's link does.
                int id = link.GetHashCode();
                Message msg = new Message(Guid.Empty, id);
                msg.CustomFields.Add("Link", link);
                msg.Author = match.Groups["Author"].Value.Trim();
                msg.Category = "课程讨论";
                msg.ReplyGuid = Guid.Empty;
                msg.EditorGuid = ThuLearningEditorProvider.Guid;

                string body = null;
                string title = null;
                string pubtime = null;
                string content = null;
                List<IAttachment> attachments;
                try
                {
                    body = GetWebPage(msg.CustomFields["Link"]);
                }
                catch
                {
                    continue;
                }

                if (!BuildDiscussionContentAndAttachment(body, out title, out pubtime, out content, out attachments))
                {
                    continue;
                }

                msg.Title = title;
                try
                {
                    // An empty pubtime, which results when regexTopicPost finds no match, fails to
                    // parse and skips the topic.
                    msg.PublishTime = DateTime.Parse(pubtime);
                }
                catch
                {
                    continue;
                }

                msg.Content = content;
                if (attachments.Count != 0)
                {
                    foreach (Attachment attachment in attachments)
                    {
                        msg.Attachments.Add(attachment);
                    }
                }

                yield return msg;
            }
        }

        /// <summary>
        /// Rebuilds the topic from its page and compares it with the stored message. A changed
        /// title, publish time or content replaces all of them plus the attachments; otherwise a
        /// different attachment count or a positional Equals mismatch replaces only the
        /// attachments. Each replacement marks the message unread. Returns false when the page
        /// fails or any step throws.
        /// </summary>
        private bool RefreshDiscussion(IMessage msg)
        {
            try
            {
                string source = GetWebPage(msg.CustomFields["Link"]);
                string title = null;
                string pubtime = null;
                string content = null;
                List<IAttachment> attachments;
                if (!BuildDiscussionContentAndAttachment(source, out title, out pubtime, out content, out attachments))
                {
                    return false;
                }

                // DateTime.Parse(pubtime) here runs before the inner try, so an unparsable time
                // throws to the outer catch and returns false.
                if (msg.Title != title || msg.PublishTime != DateTime.Parse(pubtime) || content != msg.Content)
                {
                    msg.Title = title;
                    try
                    {
                        msg.PublishTime = DateTime.Parse(pubtime);
                    }
                    catch
                    {
                        return true;
                    }
                    msg.Content = content;
                    msg.Attachments.Clear();
                    foreach (IAttachment attachment in attachments)
                    {
                        msg.Attachments.Add(attachment);
                    }
                    msg.Read = false;
                    return true;
                }

                // Reached only when title, time and content all match.
                if (msg.Attachments.Count != attachments.Count)
                {
                    msg.Attachments.Clear();
                    foreach (Attachment attachment in attachments)
                    {
                        msg.Attachments.Add(attachment);
                    }
                    msg.Read = false;
                    return true;
                }

                // Counts are equal here, so both lists can be indexed by the same position; the
                // first pair that is not Equals replaces the list.
                List<IAttachment> oldAttachments = new List<IAttachment>(msg.Attachments);

                {
                    int i;
                    for (i = 0; i != attachments.Count; i++)
                    {
                        if (!((Attachment)oldAttachments[i]).Equals(attachments[i]))
                        {
                            msg.Attachments.Clear();
                            foreach (Attachment attachment in attachments)
                            {
                                msg.Attachments.Add(attachment);
                            }
                            msg.Read = false;
                            return true;
                        }
                    }

                    return true;
                }
            }
            catch
            {
                return false;
            }

        }
        #endregion

        #region Reply Homework

        /// <summary>
        /// Returns the absolute submit page of the list row matching the message's decoded title
        /// and publish time, or an empty string when the list fails to load or no row matches;
        /// ReplyMessage turns an empty result into false.
        /// </summary>
        private string CanSubmitHomework(IMessage msg)
        {
            string source;
            try
            {
                source = GetWebPage(msg.CustomFields["Link"]);
            }
            catch
            {
                return "";
            }
            MatchCollection mc = regexHomework.Matches(source);
            foreach (Match match in mc)
            {
                // The same key as RefreshHomework: decoded title plus PubTime equal to the stored
                // PublishTime.
                if (HttpUtility.HtmlDecode(regexEscape.Replace(match.Groups["Title"].Value, addSemicolon)).Trim() == msg.Title && DateTime.Parse(match.Groups["PubTime"].Value) == msg.PublishTime)
                {
                    return @"http://learn.tsinghua.edu.cn/lesson/student/" + match.Groups["SubmitPage"].Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Submits homework text without a file: loads the submit page, echoes each matched hidden
        /// input back as name=value, and adds an empty filename, the text and an empty upfile in
        /// one form POST to the hand-in page. Returns true once the server answers without an error
        /// status; the response body is read and discarded, so its content is not checked.
        /// </summary>
        private bool ReplyHomeworkWithoutFile(string link, string text)
        {
            try
            {
                string source = GetWebPage(link);
                StringBuilder postData = new StringBuilder();
                MatchCollection mc = regexHiddenInput.Matches(source);
                foreach (Match match in mc)
                {

                    // Hidden values are URL-encoded as GB2312, while names are appended unencoded.
                    postData.Append(match.Groups["Name"].Value);
                    postData.Append("=");
                    postData.Append(HttpUtility.UrlEncode(match.Groups["Value"].Value, Encoding.GetEncoding("GB2312")));
                    postData.Append("&");
                }

                postData.Append("filename=&");

                postData.Append("post_rec_homewk_detail=");
                postData.Append(HttpUtility.UrlEncode(text, Encoding.GetEncoding("GB2312")));
                postData.Append("&upfile=");

                // The body is already URL-encoded ASCII, so UTF8.GetBytes yields those same bytes
                // and ContentLength matches what is written.
                byte[] data = Encoding.UTF8.GetBytes(postData.ToString());

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/lesson/student/hom_wk_handin.jsp");

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;

                request.CookieContainer = cookies;

                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                // Reading the response to the end completes the exchange; its text is discarded.
                StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Submits homework with a file in two requests sharing the session: a multipart upload of
        /// the file plus the form fields, then the same fields as a URL-encoded POST to the hand-in
        /// page, with post_homewk_link naming the server file name chosen here. Returns false on
        /// any exception; response bodies are read and discarded.
        /// </summary>
        private bool ReplyHomeworkWithFile(string link, string text, string file)
        {
            FileInfo fi = new FileInfo(file);

            // FileInfo.Name is the file name without its directory; a space anywhere in it returns
            // false before any request.
            if (fi.Name.Contains(" "))
                return false;
            try
            {
                string source = GetWebPage(link);

                // Each part starts after a line holding bound. The Content-Type header below drops
                // its first two dashes, because a multipart body delimiter is "--" followed by the
                // declared boundary, and the body ends with bound plus "--".
                string bound = "---------------------------7d84e143e0330";
                StringBuilder postData = new StringBuilder(bound);
                postData.Append("\r\n");
                StringBuilder formData = new StringBuilder();

                string serverFileName = null;

                MatchCollection mc = regexHiddenInput.Matches(source);
                foreach (Match match in mc)
                {
                    // post_homewk_link is skipped here because it is added below with the
                    // generated server file name.
                    if (match.Groups["Name"].Value == @"post_homewk_link")
                        continue;

                    // The hidden newfilename value becomes the prefix of the server file name; it
                    // is still sent as its own field as well.
                    if (match.Groups["Name"].Value == @"newfilename")
                    {
                        serverFileName = match.Groups["Value"].Value;
                    }

                    // Every hidden field is written twice: as a multipart part in postData and as
                    // a URL-encoded pair in formData for the second request.
                    postData.Append("Content-Disposition: form-data; name=");
                    postData.Append("\"" + match.Groups["Name"].Value + "\"");
                    formData.Append(HttpUtility.UrlEncode(match.Groups["Name"].Value, Encoding.GetEncoding("GB2312")));
                    postData.Append("\r\n\r\n");

                    postData.Append(match.Groups["Value"].Value);
                    formData.Append("=" + HttpUtility.UrlEncode(match.Groups["Value"].Value, Encoding.GetEncoding("GB2312")));

                    postData.Append("\r\n" + bound + "\r\n");
                    formData.Append("&");
                }

                Random random = new Random();

                postData.Append("Content-Disposition: form-data; name=\"filename\"\r\n\r\n");
                // Server file name = prefix + round(10000 * r1) + "0" + round(10000 * r2) + "_" +
                // local name. Example: prefix "hw", r1 0.2, r2 0.0371 and file a.txt give
                // "hw20000371_a.txt". A missing newfilename leaves the prefix null, which string
                // concatenation treats as empty.
                serverFileName += Math.Round(10000 * random.NextDouble()).ToString() + '0' + Math.Round(10000 * random.NextDouble()).ToString() + "_" + fi.Name;
                postData.Append(serverFileName);
                postData.Append("\r\n" + bound + "\r\n");
                // The same generated name goes into both filename and post_homewk_link, so the
                // hand-in form refers to the file uploaded in the first request.
                formData.Append("filename=" + HttpUtility.UrlEncode(serverFileName, Encoding.GetEncoding("GB2312")) + "&");

                postData.Append("Content-Disposition: form-data; name=\"post_homewk_link\"\r\n\r\n");
                postData.Append(serverFileName);
                postData.Append("\r\n" + bound + "\r\n");
                formData.Append("post_homewk_link=" + HttpUtility.UrlEncode(serverFileName, Encoding.GetEncoding("GB2312")) + "&");

                postData.Append("Content-Disposition: form-data; name=\"post_rec_homewk_detail\"\r\n\r\n");
                postData.Append(text);
                postData.Append("\r\n" + bound + "\r\n");
                formData.Append("post_rec_homewk_detail=");
                formData.Append(HttpUtility.UrlEncode(text, Encoding.GetEncoding("GB2312")));
                // The trailing Submit and tj values are fixed, already percent-encoded form values
                // appended as is.
                formData.Append("&Submit=%cc%e1%bd%bb&tj=%c8%b7%b6%a8");

                // The upfile part's filename is the full local path, and the file bytes follow
                // this header unchanged.
                postData.Append("Content-Disposition: form-data; name=\"upfile\"; filename=\"");
                postData.Append(fi.FullName);
                postData.Append("\"\r\nContent-Type: application/octet-stream\r\n\r\n");

                // Part headers, hidden values and the reply text in the multipart head are encoded
                // as GB2312; the file goes between headBytes and tailBytes as raw bytes.
                byte[] headBytes = Encoding.GetEncoding("GB2312").GetBytes(postData.ToString());

                byte[] fileBytes = File.ReadAllBytes(fi.FullName);

                // The tail closes the file part, adds a Submit part with a fixed label, and ends
                // with the closing delimiter bound + "--".
                string tail = "\r\n" + bound + "\r\n";
                tail += "Content-Disposition: form-data; name=\"Submit\"\r\n\r\n提交\r\n";
                tail += bound + "--";

                byte[] tailBytes = Encoding.GetEncoding("GB2312").GetBytes(tail);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/uploadFile/uploadFile.jsp");

                request.Method = "POST";
                request.ContentType = @"multipart/form-data; boundary=" + bound.Substring(2);
                // ContentLength equals the three arrays written below, in the order head, file,
                // tail.
                request.ContentLength = headBytes.Length + fileBytes.Length + tailBytes.Length;

                request.CookieContainer = cookies;

                Stream stream = request.GetRequestStream();
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(fileBytes, 0, fileBytes.Length);
                stream.Write(tailBytes, 0, tailBytes.Length);
                stream.Close();

                StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();

                // Second request: the URL-encoded copy of the same fields, posted only after the
                // upload response has been read.
                byte[] formBytes = Encoding.UTF8.GetBytes(formData.ToString());

                request = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/lesson/student/hom_wk_handin.jsp");

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = formBytes.Length;

                request.CookieContainer = cookies;

                stream = request.GetRequestStream();
                stream.Write(formBytes, 0, formBytes.Length);
                stream.Close();

                sr = new StreamReader(request.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Discussions Part
        /// <summary>
        /// Posts a discussion reply without a file: hidden inputs from the reply form are echoed
        /// back as name=value, then an empty filename, the reply text as post_detail, an empty
        /// upfile and a fixed Submit value. True means the server answered without an error status;
        /// the response body is not checked.
        /// </summary>
        private bool ReplyDiscussionWithoutFile(string link, string text)
        {
            try
            {
                string source = GetWebPage(link);
                StringBuilder postData = new StringBuilder();

                MatchCollection mc = regexHiddenInput.Matches(source);
                foreach (Match match in mc)
                {
                    postData.Append(match.Groups["Name"].Value);
                    postData.Append("=");
                    postData.Append(HttpUtility.UrlEncode(match.Groups["Value"].Value, Encoding.GetEncoding("GB2312")));
                    postData.Append("&");
                }

                postData.Append("filename=&");

                postData.Append("post_detail=");
                postData.Append(HttpUtility.UrlEncode(text, Encoding.GetEncoding("GB2312")));
                postData.Append("&upfile=");
                postData.Append("&Submit=%CC%E1+%BD%BB");

                byte[] data = Encoding.UTF8.GetBytes(postData.ToString());

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/public/bbs/bbs_talk_reply_submit.jsp");

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;

                request.CookieContainer = cookies;

                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same two-request flow as ReplyHomeworkWithFile, aimed at the discussion reply handler.
        /// The server file name has no page-supplied prefix, only the two random numbers, a 0 and
        /// the local name, and it is sent as both filename and post_file_link. A local file name
        /// with a space returns false before any request.
        /// </summary>
        private bool ReplyDiscussionWithFile(string link, string text, string file)
        {
            FileInfo fi = new FileInfo(file);

            if (fi.Name.Contains(" "))
                return false;

            try
            {
                string source = GetWebPage(link);

                string bound = "---------------------------7d84e143e0330";
                StringBuilder postData = new StringBuilder(bound);
                postData.Append("\r\n");
                StringBuilder formData = new StringBuilder();

                string serverFileName = null;

                MatchCollection mc = regexHiddenInput.Matches(source);
                foreach (Match match in mc)
                {
                    // post_file_link is skipped here and added below with the generated server
                    // file name, so it is sent only once.
                    if (match.Groups["Name"].Value == @"post_file_link")
                        continue;
                    postData.Append("Content-Disposition: form-data; name=");
                    postData.Append("\"" + match.Groups["Name"].Value + "\"");
                    formData.Append(HttpUtility.UrlEncode(match.Groups["Name"].Value, Encoding.GetEncoding("GB2312")));
                    postData.Append("\r\n\r\n");

                    postData.Append(match.Groups["Value"].Value);
                    formData.Append("=" + HttpUtility.UrlEncode(match.Groups["Value"].Value, Encoding.GetEncoding("GB2312")));

                    postData.Append("\r\n" + bound + "\r\n");
                    formData.Append("&");
                }

                Random random = new Random();

                postData.Append("Content-Disposition: form-data; name=\"filename\"\r\n\r\n");
                // Same naming as the homework upload, minus the prefix: random r1 0.2 and r2
                // 0.0371 with a.txt give "20000371_a.txt".
                serverFileName = Math.Round(10000 * random.NextDouble()).ToString() + '0' + Math.Round(10000 * random.NextDouble()).ToString() + "_" + fi.Name;
                postData.Append(serverFileName);
                postData.Append("\r\n" + bound + "\r\n");
                formData.Append("filename=" + HttpUtility.UrlEncode(serverFileName, Encoding.GetEncoding("GB2312")) + "&");

                postData.Append("Content-Disposition: form-data; name=\"post_file_link\"\r\n\r\n");
                postData.Append(serverFileName);
                postData.Append("\r\n" + bound + "\r\n");
                formData.Append("post_file_link=" + HttpUtility.UrlEncode(serverFileName, Encoding.GetEncoding("GB2312")) + "&");

                postData.Append("Content-Disposition: form-data; name=\"post_detail\"\r\n\r\n");
                postData.Append(text);
                postData.Append("\r\n" + bound + "\r\n");
                formData.Append("post_detail=");
                formData.Append(HttpUtility.UrlEncode(text, Encoding.GetEncoding("GB2312")));
                formData.Append("&Submit=%CC%E1+%BD%BB&tj=%C8%B7%B6%A8");

                postData.Append("Content-Disposition: form-data; name=\"upfile\"; filename=\"");
                postData.Append(fi.FullName);
                postData.Append("\"\r\nContent-Type: application/octet-stream\r\n\r\n");

                byte[] headBytes = Encoding.GetEncoding("GB2312").GetBytes(postData.ToString());

                byte[] fileBytes = File.ReadAllBytes(fi.FullName);

                string tail = "\r\n" + bound + "\r\n";
                // The Submit label in this tail is a different fixed text from the homework
                // form's.
                tail += "Content-Disposition: form-data; name=\"Submit\"\r\n\r\n提 交\r\n";
                tail += bound + "--";

                byte[] tailBytes = Encoding.GetEncoding("GB2312").GetBytes(tail);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/uploadFile/uploadFile.jsp");

                request.Method = "POST";
                request.ContentType = @"multipart/form-data; boundary=" + bound.Substring(2);
                request.ContentLength = headBytes.Length + fileBytes.Length + tailBytes.Length;

                request.CookieContainer = cookies;

                Stream stream = request.GetRequestStream();
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(fileBytes, 0, fileBytes.Length);
                stream.Write(tailBytes, 0, tailBytes.Length);
                stream.Close();

                StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();

                byte[] formBytes = Encoding.UTF8.GetBytes(formData.ToString());

                // The URL-encoded form goes to the reply handler only after the multipart upload
                // has completed.
                request = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/public/bbs/bbs_talk_reply_submit.jsp");

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = formBytes.Length;

                request.CookieContainer = cookies;

                stream = request.GetRequestStream();
                stream.Write(formBytes, 0, formBytes.Length);
                stream.Close();

                sr = new StreamReader(request.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region PostNewTopic
        /// <summary>
        /// Posts a new topic without a file: hidden inputs from the creation form are echoed back,
        /// followed by an empty filename, category 1, the GB2312-encoded title and text, an empty
        /// upfile and a fixed Submit value, in one form POST to the topic submit handler.
        /// </summary>
        private bool PostNewTopicWithoutFile(string link, string title, string text)
        {
            try
            {
                string source = GetWebPage(link);
                StringBuilder postData = new StringBuilder();

                MatchCollection mc = regexHiddenInput.Matches(source);
                foreach (Match match in mc)
                {
                    postData.Append(match.Groups["Name"].Value);
                    postData.Append("=");
                    postData.Append(HttpUtility.UrlEncode(match.Groups["Value"].Value, Encoding.GetEncoding("GB2312")));
                    postData.Append("&");
                }

                postData.Append("filename=");

                // post_cate_id is fixed at 1; no parameter selects another category.
                postData.Append("&post_cate_id=1");

                postData.Append("&post_title=");
                postData.Append(HttpUtility.UrlEncode(title, Encoding.GetEncoding("GB2312")));
                postData.Append("&post_detail=");
                postData.Append(HttpUtility.UrlEncode(text, Encoding.GetEncoding("GB2312")));
                postData.Append("&upfile=");
                postData.Append("&Submit=%CC%E1+%BD%BB");

                byte[] data = Encoding.UTF8.GetBytes(postData.ToString());

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/public/bbs/bbs_talk_submit.jsp");

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;

                request.CookieContainer = cookies;

                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same two-request flow as ReplyDiscussionWithFile, adding post_cate_id 1 and post_title
        /// parts and sending the final form to the topic submit handler. A local file name
        /// containing a space returns false before any request, and any exception also returns
        /// false.
        /// </summary>
        private bool PostNewTopicWithFile(string link, string title, string text, string file)
        {
            FileInfo fi = new FileInfo(file);

            if (fi.Name.Contains(" "))
                return false;

            try
            {
                string source = GetWebPage(link);

                string bound = "---------------------------7d84e143e0330";
                StringBuilder postData = new StringBuilder(bound);
                postData.Append("\r\n");
                StringBuilder formData = new StringBuilder();

                string serverFileName = null;

                MatchCollection mc = regexHiddenInput.Matches(source);
                foreach (Match match in mc)
                {
                    // post_file_link is skipped because it is added below with the generated
                    // server file name.
                    if (match.Groups["Name"].Value == @"post_file_link")
                        continue;
                    postData.Append("Content-Disposition: form-data; name=");
                    postData.Append("\"" + match.Groups["Name"].Value + "\"");
                    formData.Append(HttpUtility.UrlEncode(match.Groups["Name"].Value, Encoding.GetEncoding("GB2312")));
                    postData.Append("\r\n\r\n");

                    postData.Append(match.Groups["Value"].Value);
                    formData.Append("=" + HttpUtility.UrlEncode(match.Groups["Value"].Value, Encoding.GetEncoding("GB2312")));

                    postData.Append("\r\n" + bound + "\r\n");
                    formData.Append("&");
                }

                Random random = new Random();

                postData.Append("Content-Disposition: form-data; name=\"filename\"\r\n\r\n");
                serverFileName = Math.Round(10000 * random.NextDouble()).ToString() + '0' + Math.Round(10000 * random.NextDouble()).ToString() + "_" + fi.Name;
                postData.Append(serverFileName);
                postData.Append("\r\n" + bound + "\r\n");
                formData.Append("filename=" + HttpUtility.UrlEncode(serverFileName, Encoding.GetEncoding("GB2312")) + "&");

                postData.Append("Content-Disposition: form-data; name=\"post_file_link\"\r\n\r\n");
                postData.Append(serverFileName);
                postData.Append("\r\n" + bound + "\r\n");
                formData.Append("post_file_link=" + HttpUtility.UrlEncode(serverFileName, Encoding.GetEncoding("GB2312")) + "&");

                // Category and title parts sit between post_file_link and post_detail, matching
                // their order in formData.
                postData.Append("Content-Disposition: form-data; name=\"post_cate_id\"\r\n\r\n");
                postData.Append("1");
                postData.Append("\r\n" + bound + "\r\n");
                formData.Append("post_cate_id=1&");

                postData.Append("Content-Disposition: form-data; name=\"post_title\"\r\n\r\n");
                postData.Append(title);
                postData.Append("\r\n" + bound + "\r\n");
                formData.Append("post_title=");
                formData.Append(HttpUtility.UrlEncode(title, Encoding.GetEncoding("GB2312")) + "&");

                postData.Append("Content-Disposition: form-data; name=\"post_detail\"\r\n\r\n");
                postData.Append(text);
                postData.Append("\r\n" + bound + "\r\n");
                formData.Append("post_detail=");
                formData.Append(HttpUtility.UrlEncode(text, Encoding.GetEncoding("GB2312")));
                formData.Append("&Submit=%CC%E1+%BD%BB&tj=%C8%B7%B6%A8");

                postData.Append("Content-Disposition: form-data; name=\"upfile\"; filename=\"");
                postData.Append(fi.FullName);
                postData.Append("\"\r\nContent-Type: application/octet-stream\r\n\r\n");

                byte[] headBytes = Encoding.GetEncoding("GB2312").GetBytes(postData.ToString());

                byte[] fileBytes = File.ReadAllBytes(fi.FullName);

                string tail = "\r\n" + bound + "\r\n";
                tail += "Content-Disposition: form-data; name=\"Submit\"\r\n\r\n提 交\r\n";
                tail += bound + "--";

                byte[] tailBytes = Encoding.GetEncoding("GB2312").GetBytes(tail);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/uploadFile/uploadFile.jsp");

                request.Method = "POST";
                request.ContentType = @"multipart/form-data; boundary=" + bound.Substring(2);
                request.ContentLength = headBytes.Length + fileBytes.Length + tailBytes.Length;

                request.CookieContainer = cookies;

                Stream stream = request.GetRequestStream();
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(fileBytes, 0, fileBytes.Length);
                stream.Write(tailBytes, 0, tailBytes.Length);
                stream.Close();

                StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();

                byte[] formBytes = Encoding.UTF8.GetBytes(formData.ToString());

                // The URL-encoded copy goes to the topic submit handler only after the upload
                // response has been read.
                request = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/public/bbs/bbs_talk_submit.jsp");

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = formBytes.Length;

                request.CookieContainer = cookies;

                stream = request.GetRequestStream();
                stream.Write(formBytes, 0, formBytes.Length);
                stream.Close();

                sr = new StreamReader(request.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #endregion
    }
}
