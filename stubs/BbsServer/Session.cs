// Stand-in BBS server: one telnet connection. It is written as a board program is, one loop per
// screen reading keys; the screen (24 rows of 80 columns, GB2312) is sent whole, each row through
// ESC[row;1H ... ESC[K, once all keys received so far are handled, then the cursor is placed.
// The keys, prompts and rows follow what TaskExecutor, Task and Hosts send and read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BbsStandIn
{
    class Session
    {
        const string Up = "\x1b[A", Down = "\x1b[B", Right = "\x1b[C", Left = "\x1b[D";
        const string Home = "\x1b[1~", End = "\x1b[4~";
        const string CtrlG = "\x07", CtrlP = "\x10", CtrlW = "\x17";
        // Other spellings of the same keys, as terminals send them.
        static readonly Dictionary<string, string> keyNames = new Dictionary<string, string>
        {
            { "\x1bOA", Up }, { "\x1bOB", Down }, { "\x1bOC", Right }, { "\x1bOD", Left },
            { "\x1b[H", Home }, { "\x1bOH", Home }, { "\x1b[7~", Home },
            { "\x1b[F", End }, { "\x1bOF", End }, { "\x1b[8~", End }, { "\n", "\r" }
        };
        static readonly Encoding gb = Encoding.GetEncoding("gb2312");
        static readonly CultureInfo en = new CultureInfo("en-US");
        static readonly string[] helpText =
        {
            "[说明]", "",
            "文章列表:",
            "  Up Down Home End             移动光标",
            "  Enter, Right                 阅读文章",
            "  Ctrl-P                       发表文章",
            "  Ctrl-G 7                     条件搜索, 如 author=='bob'&&sub('Re: ',title)==1",
            "  h                            本说明",
            "  q, Left                      离开 (搜索结果中: 回到全部文章)",
            "",
            "条件表达式:",
            "  author, title                作者, 标题",
            "  m, g, b, unread, attach      标记, 未读, 附件",
            "  len(s), sub(a,s)             长度, a 在 s 中的位置 (从 1 起, 0 为没有)",
            "  == != > < >= <= && || ! ( )",
            "",
            "阅读文章或信件:",
            "  Down                         未完时下移一行, 读完时下一篇",
            "  Up                           上一篇",
            "  r                            回复",
            "  q, Left                      回到列表",
            "",
            "发表、回复与寄信:",
            "  输入标题后 Enter; 再按 T 改标题, A 取消, Enter 开始编辑",
            "  编辑时 Ctrl-W 结束, 再按 Enter 发表或寄出",
            "",
            "信箱选单: R 读信, S 寄信, P 发件箱, X 信箱选项, E 或 q 离开",
        };

        private readonly BbsServer bbs;
        private readonly Socket socket;
        private readonly Decoder decoder = gb.GetDecoder();
        private readonly string[] rows = new string[24];
        private int cursorRow, cursorCol;
        private string input = "";
        private User user;
        private readonly DateTime since = DateTime.Now;

        public Session(BbsServer bbs, Socket socket)
        {
            this.bbs = bbs;
            this.socket = socket;
            Clear();
        }

        private string Station
        {
            get { return bbs.Smth ? "SMTH Standin" : "Net9 Standin"; }
        }

        public void Run()
        {
            // The session holds the server's data lock except while it waits for keys.
            Monitor.Enter(bbs);
            try
            {
                Login();
                if (bbs.Smth)
                    Menu("[主选单]", "", ('x', "X) 讨论区列表", BoardList), ('m', "M) 信件处理", MailMenu),
                        ('i', "I) 个人工具箱", Tools), ('g', "G) 离开本站", Goodbye));
                else
                    Menu("[主选单]", "", ('b', "(B)oards      所有讨论区", BoardList), ('m', "(M)ail        处理信笺", MailMenu),
                        ('i', "(I)nfoEdit    个人工具箱", Tools), ('g', "(G)oodbye     离开本站", Goodbye));
            }
            catch (Exception e)
            {
                if (!(e is SocketException || e is ObjectDisposedException || e is ThreadAbortException))
                    Console.WriteLine(e);
            }
            finally
            {
                Monitor.Exit(bbs);
            }
        }

        #region Screens

        private void Login()
        {
            string error = "";
            while (user == null)
            {
                Clear();
                Line(3, "          欢迎光临 " + Station);
                Line(5, "          (本站是测试用的替身, 帐号见 README)");
                // An error stands two rows above the id prompt.
                Line(19, error);
                string id = Prompt(21, "请输入代号: ");
                User u;
                if (!bbs.Users.TryGetValue(id, out u))
                {
                    error = "错误的使用者代号, 请重新输入。";
                    continue;
                }
                if (Prompt(22, "请输入密码: ", false) != u.Password)
                {
                    u.BadLogins++;
                    error = "密码输入错误...";
                    continue;
                }
                user = u;
            }
            Clear();
            Line(3, string.Format("欢迎 {0} ({1}) 第 {2} 次光临本站", user.Id, user.Nick, ++user.Logins));
            Line(5, "上次连线时间为 " + Stamp(user.LastLogin));
            user.LastLogin = DateTime.Now;
            Pause("按任何键继续 ...");
            if (user.BadLogins > 0)
            {
                Clear();
                Line(3, string.Format("上次登录以来有 {0} 次密码输入错误的记录", user.BadLogins));
                if (Prompt(23, bbs.Smth ? "如何处理以上密码输入错误记录 (Y)清除 (N)保留 [N]: " : "您要删除以上密码输入错误的记录吗 (Y/N)? [N]: ").ToLower() == "y")
                    user.BadLogins = 0;
            }
            if (user.Options['w'])
            {
                Clear();
                Line(0, "[留言版]  " + Stamp(DateTime.Now));
                // The message board here always reports that there are no notes, whereas a real
                // board shows the notes users have left.
                Line(3, "目前没有留言。");
                Pause("按任意键继续");
            }
        }

        // A letter marks its item, Enter runs the marked item; an item returning true, or one of
        // exitKeys, leaves the menu. The cursor stays on row 1.
        private void Menu(string title, string exitKeys, params (char key, string label, Func<bool> run)[] items)
        {
            int sel = 0;
            while (true)
            {
                Clear();
                Line(0, Pad(title, Station));
                for (int i = 0; i < items.Length; i++)
                    Line(4 + i, (i == sel ? "      > " : "        ") + items[i].label);
                StatusBar();
                Cursor(1, 0);
                string k = ReadKey();
                if (k.Length == 1)
                    k = k.ToLower();
                int j = Array.FindIndex(items, it => k == it.key.ToString());
                if (k.Length == 1 && exitKeys.Contains(k))
                    return;
                if (j >= 0)
                    sel = j;
                else if (k == "\r" || k == Right)
                {
                    if (items[sel].run())
                        return;
                }
                else
                    sel = Move(k, sel, items.Length);
            }
        }

        private bool BoardList()
        {
            int sel = 0;
            while (true)
            {
                Clear();
                Line(0, Pad("[讨论区列表]", Station));
                Line(1, "离开[q,Left] 选择[Up,Down] 进入[Enter,Right] 输入名称[s]");
                Line(2, "  编号  讨论区名称        中文叙述      文章数");
                for (int i = 0; i < bbs.Boards.Count; i++)
                    Line(3 + i, string.Format("{0}{1,4}  {2,-16}  {3,-12}  {4}", i == sel ? ">" : " ", i + 1, bbs.Boards[i].Name, bbs.Boards[i].Title, bbs.Boards[i].Posts.Count));
                StatusBar();
                Cursor(3 + sel, 1);
                string k = ReadKey();
                if (k == "s")
                {
                    string name = Prompt(1, "请输入讨论区名称: ");
                    int i = bbs.Boards.FindIndex(b => b.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                    if (i >= 0)
                        PostList(bbs.Boards[sel = i]);
                    else if (name != "")
                    {
                        Line(2, "错误的讨论区名称, 请按 Enter 继续");
                        Cursor(2, Width(rows[2]));
                        while (ReadKey() != "\r")
                            ;
                    }
                }
                else if (k == "q" || k == Left)
                    return false;
                else if (k == "\r" || k == Right)
                    PostList(bbs.Boards[sel]);
                else
                    sel = Move(k, sel, bbs.Boards.Count);
            }
        }

        // The post list of a board, or the posts a search found (numbered from 1 again).
        private void PostList(Board board)
        {
            List<Post> found = null;
            string expr = "", note = null;
            int cur = Math.Max(0, board.Posts.Count - 1), fcur = 0;
            while (true)
            {
                List<Post> list = found ?? board.Posts;
                int c = found == null ? cur : fcur, top = c / 20 * 20;
                Clear();
                // The row ends with the board's name in brackets.
                Line(0, Pad("版主: SYSOP", "讨论区 [" + board.Name + "]"));
                Line(1, found == null ? "离开[q,Left] 选择[Up,Down] 阅读[Enter,Right] 发表[Ctrl-P] 搜索[Ctrl-G] 求助[h]" : "[搜索结果] " + expr);
                Line(2, "  编号    刊 登 者     日  期  文章标题");
                for (int i = top; i < top + 20 && i < list.Count; i++)
                {
                    Post p = list[i];
                    char flag = p.ReadBy.Contains(user.Id) ? p.Mark : (p.Mark == ' ' ? 'N' : char.ToUpper(p.Mark));
                    Line(3 + i - top, ListRow(i == c, i, flag, p.Author, p.Time, p.Title));
                }
                // A search that found nothing, or could not be read, is told on row 3 once.
                if (note != null)
                    Line(3, note);
                note = null;
                StatusBar();
                Cursor(3 + c - top, 1);
                string k = ReadKey();
                if ((k == "\r" || k == Right) && list.Count > 0)
                    c = ReadPosts(board, list, c);
                else if (k == CtrlP)
                {
                    if (Compose(board, null))
                    {
                        found = null;
                        cur = board.Posts.Count - 1;
                        continue;
                    }
                }
                else if (k == "h")
                    Pager(helpText.ToList(), "[说明] 按任意键继续", null);
                else if (k == CtrlG)
                {
                    if (Prompt(23, "切换模式: 7)条件搜索 [Enter 取消]: ") != "7")
                        continue;
                    string e = Prompt(23, "请输入条件表达式: ");
                    List<Post> result = Filter.Find(board.Posts, e, user.Id);
                    if (result == null)
                        note = "表达式错误: " + e;
                    else if (result.Count == 0)
                        note = "一个都没有找到符合条件的文章";
                    else
                    {
                        found = result;
                        expr = e;
                        fcur = result.Count - 1;
                    }
                    continue;
                }
                else if (k == "q" || k == Left)
                {
                    if (found == null)
                        return;
                    // Leaving the search keeps the cursor on the same post.
                    cur = board.Posts.IndexOf(found[fcur]);
                    found = null;
                    continue;
                }
                else
                    c = Move(k, c, list.Count);
                if (found == null)
                    cur = c;
                else
                    fcur = c;
            }
        }

        // Reads list[i] and goes on with the post before or after it; returns where it stopped.
        private int ReadPosts(Board board, List<Post> list, int i)
        {
            while (true)
            {
                Post p = list[i];
                p.ReadBy.Add(user.Id);
                List<string> lines = new List<string>
                {
                    string.Format("发信人: {0} ({1}), 信区: {2}", p.Author, p.Nick, board.Name),
                    "标  题: " + p.Title,
                    string.Format("发信站: {0} ({1})", Station, Stamp(p.Time)), ""
                };
                lines.AddRange(Wrap(p.Body));
                string k = Pager(lines, "[阅读文章]  回信 r | 结束 q,Left | 上一篇 Up | 下一篇 Down | 同主题 ^X或p", "r");
                if (k == "r")
                {
                    Compose(board, p);
                    return i;
                }
                if (k == Up)
                {
                    if (i == 0)
                        return i;
                    i--;
                }
                else if (k == Down || k == "\r")
                {
                    if (i == list.Count - 1)
                        return i;
                    i++;
                }
                else if (k == "q" || k == Left)
                    return i;
            }
        }

        // A new post (reply == null) or a reply on the board; true when it was posted.
        private bool Compose(Board board, Post reply)
        {
            string title = reply == null ? Prompt(23, "使用标题: ") : (reply.Title.StartsWith("Re: ", StringComparison.Ordinal) ? reply.Title : "Re: " + reply.Title);
            if (title == "")
                return false;
            string text = Edit(ref title, "发表");
            if (text == null)
                return false;
            Post p = new Post { Author = user.Id, Nick = user.Nick, Title = title, Body = text, Time = Now() };
            p.ReadBy.Add(user.Id);
            board.Posts.Add(p);
            return true;
        }

        // Asks for changes to the title, then takes the text up to Ctrl-W; null when given up.
        private string Edit(ref string title, string verb)
        {
            while (true)
            {
                Line(22, "标题: " + title);
                string a = Prompt(23, "按T改标题, A取消, Enter开始编辑: ").ToUpper();
                if (a == "A")
                    return null;
                if (a != "T")
                    break;
                string t = Prompt(23, "新标题: ");
                if (t != "")
                    title = t;
            }
            StringBuilder text = new StringBuilder();
            while (true)
            {
                string[] lines = text.ToString().Split('\n');
                Clear();
                Line(0, "[编辑] " + title);
                int first = Math.Max(0, lines.Length - 22);
                for (int i = first; i < lines.Length; i++)
                    Line(1 + i - first, lines[i]);
                Line(23, "Ctrl-W 结束编辑");
                Cursor(lines.Length - first, Math.Min(79, Width(lines[lines.Length - 1])));
                string k = ReadKey();
                if (k == CtrlW)
                {
                    string a = Prompt(23, "(S)" + verb + ", (A)取消, (E)再编辑? [S]: ").ToUpper();
                    if (a == "A")
                        return null;
                    if (a != "E")
                        return text.ToString();
                }
                else if (k == "\r")
                    text.Append('\n');
                else if (k == "\b" || k == "\x7f")
                {
                    if (text.Length > 0)
                        text.Length--;
                }
                else if (k == "\x1b\x1b")
                    text.Append('\x1b');
                else if (k.Length == 1 && (k[0] >= ' ' || k[0] == '\t'))
                    text.Append(k);
            }
        }

        private bool MailMenu()
        {
            Menu("[处理信笺选单]", "eq", ('r', "R) 览阅全部信笺", () => MailList(user.Inbox, false)), ('s', "S) 寄信", SendMail),
                ('p', "P) 发件箱", () => MailList(user.Sent, true)), ('x', "X) 信箱选项", MailOptions), ('e', "E) 离开", () => true));
            return false;
        }

        private bool MailList(List<Mail> box, bool sent)
        {
            int cur = Math.Max(0, box.Count - 1);
            while (true)
            {
                int top = cur / 20 * 20;
                Clear();
                Line(0, Pad(sent ? "[发件箱]" : "[信件列表]", "信箱 [" + user.Id + "]"));
                Line(1, "离开[q,Left] 选择[Up,Down] 读信[Enter,Right]");
                Line(2, "  编号    " + (sent ? "收 信 者" : "发 信 者") + "     日  期  标题");
                for (int i = top; i < top + 20 && i < box.Count; i++)
                    Line(3 + i - top, ListRow(i == cur, i, box[i].Read ? ' ' : 'N', sent ? box[i].Receiver : box[i].Sender, box[i].Time, box[i].Title));
                if (box.Count == 0)
                    Line(3, "      << 目前没有任何信件 >>");
                StatusBar();
                Cursor(3 + cur - top, 1);
                string k = ReadKey();
                if (k == "q" || k == Left)
                    return false;
                if ((k == "\r" || k == Right) && box.Count > 0)
                    cur = ReadMails(box, cur);
                else
                    cur = Move(k, cur, box.Count);
            }
        }

        private int ReadMails(List<Mail> box, int i)
        {
            while (true)
            {
                Mail m = box[i];
                m.Read = true;
                List<string> lines = new List<string>();
                if (!m.Raw)
                    lines.AddRange(new[] { string.Format("寄信人: {0} ({1})", m.Sender, m.Nick), "标  题: " + m.Title, string.Format("发信站: {0} ({1})", Station, Stamp(m.Time)), "" });
                lines.AddRange(Wrap(m.Body));
                string k = Pager(lines, "阅读信件: (R)回信, (D)删除, (G)继续? [G]: ", null);
                if (k == "r" || k == "R")
                {
                    User to;
                    if (bbs.Users.TryGetValue(m.Sender, out to))
                        Deliver(to, m.Title.StartsWith("Re: ", StringComparison.Ordinal) ? m.Title : "Re: " + m.Title);
                    return i;
                }
                if (k == Up)
                {
                    if (i == 0)
                        return i;
                    i--;
                }
                else if (k == Down || k == "\r" || k == "g" || k == "G")
                {
                    if (i == box.Count - 1)
                        return i;
                    i++;
                }
                else if (k == "q" || k == Left)
                    return i;
            }
        }

        private bool SendMail()
        {
            Clear();
            Line(0, "[寄信]");
            string id = Prompt(1, "收信人: ");
            User to;
            if (id == "")
                return false;
            if (!bbs.Users.TryGetValue(id, out to))
            {
                Clear();
                Line(0, "收信者不正确, 请按 Enter 继续");
                Cursor(0, Width(rows[0]));
                while (ReadKey() != "\r")
                    ;
                return false;
            }
            string title = Prompt(23, "标题: ");
            if (title != "")
                Deliver(to, title);
            return false;
        }

        // Writes a mail to `to`; a copy goes to the sender's sent box when option A is on.
        private void Deliver(User to, string title)
        {
            string text = Edit(ref title, "寄出");
            if (text == null)
                return;
            Mail m = new Mail { Sender = user.Id, Nick = user.Nick, Receiver = to.Id, Title = title, Body = text, Time = Now() };
            to.Inbox.Add(m);
            Pause("信件已寄给 " + to.Id + "  按任意键继续");
            if (user.Options['a'])
            {
                Mail copy = m.Copy();
                copy.Read = true;
                user.Sent.Add(copy);
            }
            Pause(user.Options['a'] ? "信件已保存到发件箱  按任意键继续" : "信件没有保存到发件箱  按任意键继续");
        }

        private bool MailOptions()
        {
            Options("[信箱选项]", 'd', (2, 'a', "A. 发信时保存信件到发件箱"));
            return false;
        }

        private bool Tools()
        {
            Menu("[个人工具箱]", "", ('u', "U) 个人参数设定", MessageOptions), ('e', "E) 回到主选单", () => true));
            return false;
        }

        private bool MessageOptions()
        {
            Options("[个人参数设定]", '`', (6, 'q', "Q. 接受好友的讯息"), (12, 'w', "W. 进站时观看留言版"), (21, 'p', "P. 接受所有人的讯息"));
            Pause("设定已储存  按任意键继续");
            return false;
        }

        // A page of ON/OFF settings, each on its row: a letter and Enter switches one, `done` and
        // Enter leaves.
        private void Options(string title, char done, params (int row, char key, string label)[] items)
        {
            while (true)
            {
                Clear();
                Line(0, title);
                foreach (var it in items)
                    Line(it.row, it.label + "    " + (user.Options[it.key] ? "ON" : "OFF"));
                string a = Prompt(23, "按选项字母后 Enter 切换, " + done + " 后 Enter 结束: ").ToLower();
                if (a == done.ToString())
                    return;
                foreach (var it in items)
                    if (a == it.key.ToString())
                        user.Options[it.key] = !user.Options[it.key];
            }
        }

        private bool Goodbye()
        {
            if (Prompt(23, "您确定要离开本站吗 (Y/N)? [Y]: ").ToLower() == "n")
                return false;
            Clear();
            Line(10, "          再见, " + user.Id);
            Pause("按任意键离开");
            return true;
        }

        // Shows lines 23 rows at a time. While more follow, the last row says so and Down moves one
        // line; Home and End jump; `pass` is returned at once; any other key ends the paging. Once
        // ended (or all shown) endBar is shown and the next key is returned.
        private string Pager(List<string> lines, string endBar, string pass)
        {
            int top = 0;
            bool ended = false;
            while (true)
            {
                ended |= top + 23 >= lines.Count;
                Clear();
                for (int r = 0; r < 23 && top + r < lines.Count; r++)
                    Line(r, lines[top + r]);
                string k = Pause(ended ? endBar : string.Format("下面还有喔 ({0}%)  Down 下移一行 | Home,End 开头末尾| 其他键结束", (top + 23) * 100 / lines.Count));
                if (ended)
                    return k;
                if (k == Down)
                    top++;
                else if (k == Home)
                    top = 0;
                else if (k == End)
                    top = lines.Count - 23;
                else if (k == pass)
                    return k;
                else
                    ended = true;
            }
        }

        #endregion

        #region Drawing and keys

        private string Prompt(int row, string text, bool echo = true)
        {
            string s = "";
            while (true)
            {
                Line(row, text + (echo ? s : ""));
                Cursor(row, Width(rows[row]));
                string k = ReadKey();
                if (k == "\r")
                    return s;
                if (k == "\b" || k == "\x7f")
                    s = s.Length > 0 ? s.Substring(0, s.Length - 1) : s;
                else if (k.Length == 1 && k[0] >= ' ' && Width(text + s + k) < 80)
                    s += k;
            }
        }

        private string Pause(string text)
        {
            Line(23, text);
            Cursor(23, Width(rows[23]));
            return ReadKey();
        }

        private void StatusBar()
        {
            Line(23, string.Format("时间[{0:MM/dd HH:mm}]        使用者[{1}]        停留[{2}分]", DateTime.Now, user.Id, (int)(DateTime.Now - since).TotalMinutes));
        }

        // A list row; the cursor row starts with '>'. Four characters stand between the number
        // and the name.
        private static string ListRow(bool cursor, int i, char flag, string who, DateTime time, string title)
        {
            return string.Format(en, "{0}{1,4} {2}  {3,-12} {4:MMM} {5,2}  {6}", cursor ? ">" : " ", i + 1, flag, who, time, time.Day, title);
        }

        private static int Move(string k, int c, int count)
        {
            if (k == Up)
                c--;
            else if (k == Down)
                c++;
            else if (k == Home)
                c = 0;
            else if (k == End)
                c = count - 1;
            return Math.Max(0, Math.Min(c, count - 1));
        }

        private static string Stamp(DateTime t)
        {
            return string.Format(en, "{0:ddd MMM} {1,2} {0:HH:mm:ss yyyy}", t, t.Day);
        }

        private static DateTime Now()
        {
            DateTime n = DateTime.Now;
            return n.AddTicks(-(n.Ticks % TimeSpan.TicksPerSecond));
        }

        private void Clear()
        {
            for (int r = 0; r < 24; r++)
                rows[r] = "";
        }

        private void Line(int row, string text)
        {
            int width;
            rows[row] = text.Substring(0, Fit(text, 80, out width));
        }

        private void Cursor(int row, int col)
        {
            cursorRow = row;
            cursorCol = col;
        }

        private static string Pad(string left, string right)
        {
            return left + new string(' ', Math.Max(1, 80 - Width(left) - Width(right))) + right;
        }

        // How many characters of s fit in max columns, and their width: a GB2312 character takes
        // two, a colour code (ESC ... letter) none.
        private static int Fit(string s, int max, out int width)
        {
            int i = 0;
            width = 0;
            while (i < s.Length)
            {
                int n = 1, w = gb.GetByteCount(s.Substring(i, 1));
                if (s[i] == '\x1b')
                {
                    while (i + n < s.Length && !char.IsLetter(s[i + n]))
                        n++;
                    n = Math.Min(n + 1, s.Length - i);
                    w = 0;
                }
                if (width + w > max)
                    break;
                width += w;
                i += n;
            }
            return i;
        }

        private static int Width(string s)
        {
            int width;
            Fit(s, int.MaxValue, out width);
            return width;
        }

        // The lines of a text, each cut to 78 columns.
        private static IEnumerable<string> Wrap(string text)
        {
            foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
            {
                string rest = line;
                do
                {
                    int width, n = Fit(rest, 78, out width);
                    yield return rest.Substring(0, n);
                    rest = rest.Substring(n);
                }
                while (rest != "");
            }
        }

        // Sends the screen: every row, then the cursor.
        private void Flush()
        {
            StringBuilder s = new StringBuilder();
            for (int r = 0; r < 24; r++)
                s.AppendFormat("\x1b[{0};1H{1}\x1b[m\x1b[K", r + 1, rows[r]);
            s.AppendFormat("\x1b[{0};{1}H", cursorRow + 1, cursorCol + 1);
            socket.Send(gb.GetBytes(s.ToString()));
        }

        // The next key: a character, or a whole ESC sequence. When no key is left and none comes
        // within 50 ms, the screen is sent and the session waits, without the data lock.
        private string ReadKey()
        {
            byte[] buffer = new byte[4096];
            while (true)
            {
                int n = 1;
                char first = input.Length > 0 ? input[0] : ' ', second = input.Length > 1 ? input[1] : ' ';
                if (first == '\x1b' && (second == '[' || second == 'O'))
                {
                    n = 2;
                    while (n < input.Length && !char.IsLetter(input[n]) && input[n] != '~')
                        n++;
                    n++;
                }
                else if (first == '\x1b' || first == '\r' && (second == '\n' || second == '\0'))
                    n = 2;
                if (input.Length >= n)
                {
                    string k = input.Substring(0, n);
                    input = input.Substring(n);
                    if (k[0] == '\r')
                        return "\r";
                    if (k != "\0")
                        return keyNames.ContainsKey(k) ? keyNames[k] : k;
                    continue;
                }
                Monitor.Exit(bbs);
                try
                {
                    if (!socket.Poll(50000, SelectMode.SelectRead))
                        Flush();
                    int count = socket.Receive(buffer);
                    if (count == 0)
                        throw new SocketException((int)SocketError.ConnectionReset);
                    char[] chars = new char[count];
                    input += new string(chars, 0, decoder.GetChars(buffer, 0, count, chars, 0));
                }
                finally
                {
                    Monitor.Enter(bbs);
                }
            }
        }

        #endregion
    }
}
