// Stand-in for a terminal BBS, which cannot be reached from here: a telnet server on 127.0.0.1
// that keeps users, boards with posts and mailboxes in memory (seeded below) and draws, in
// GB2312, the 80x24 screens that the BBS plugin's TaskExecutor reads, for either host type
// ("Net9" or "SMTH", as in Hosts.cs). Session.cs draws the screens and answers the keys.
// Start: mono BbsServer.exe [port, default 2323] [Net9|SMTH], or new BbsServer(type).Start(port).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BbsStandIn
{
    class User
    {
        public string Id, Password, Nick;
        public List<Mail> Inbox = new List<Mail>(), Sent = new List<Mail>();
        // The user's settings by their letter on the option pages: p, q, w (messages), a (mailbox).
        public Dictionary<char, bool> Options = new Dictionary<char, bool> { { 'p', true }, { 'q', true }, { 'w', true }, { 'a', false } };
        public int BadLogins, Logins;
        public DateTime LastLogin = DateTime.Now;
    }

    class Board
    {
        public string Name, Title;
        public List<Post> Posts = new List<Post>();
    }

    class Post
    {
        public string Author, Nick, Title, Body;
        public DateTime Time;
        public char Mark = ' ';
        public HashSet<string> ReadBy = new HashSet<string>();
    }

    class Mail
    {
        public string Sender, Nick, Receiver, Title, Body;
        public DateTime Time;
        // A raw mail (a notice) is shown without the sender/title/station header.
        public bool Raw, Read;

        public Mail Copy()
        {
            return (Mail)MemberwiseClone();
        }
    }

    public class BbsServer
    {
        internal readonly bool Smth;
        internal readonly Dictionary<string, User> Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<Board> Boards = new List<Board>();
        private TcpListener listener;
        private readonly List<Socket> clients = new List<Socket>();

        public int Port { get; private set; }

        public BbsServer(string hostType)
        {
            Smth = "SMTH".Equals(hostType, StringComparison.OrdinalIgnoreCase);
            Seed();
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
                foreach (Socket s in clients)
                    s.Close();
        }

        private void Accept()
        {
            while (true)
            {
                Socket s;
                try
                {
                    s = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients)
                    clients.Add(s);
                new Thread(() =>
                {
                    new Session(this, s).Run();
                    lock (clients)
                        clients.Remove(s);
                    s.Close();
                }) { IsBackground = true }.Start();
            }
        }

        private User AddUser(string id, string password, string nick)
        {
            User u = new User { Id = id, Password = password, Nick = nick };
            Users[id] = u;
            return u;
        }

        private void AddMail(User from, User to, DateTime time, string title, string body, bool raw = false)
        {
            Mail m = new Mail { Sender = from.Id, Nick = from.Nick, Receiver = to.Id, Title = title, Body = body, Time = time, Raw = raw };
            to.Inbox.Add(m);
            from.Sent.Add(m.Copy());
        }

        private void Seed()
        {
            User sysop = AddUser("SYSOP", "sysop", "站长");
            User alice = AddUser("alice", "alice123", "Alice");
            User bob = AddUser("bob", "bob123", "Bob");
            string longText = string.Join("\n", Enumerable.Range(1, 30).Select(i => "第 " + i + " 行: 这是一篇需要翻页才能读完的长文章。"));

            Board test = new Board { Name = "Test", Title = "测试" };
            test.Posts.Add(new Post { Author = "alice", Nick = "Alice", Title = "你好", Time = new DateTime(2024, 3, 1, 9, 0, 0), Body = "大家好!\n这是测试版的第一篇文章。" });
            test.Posts.Add(new Post { Author = "bob", Nick = "Bob", Title = "Re: 你好", Time = new DateTime(2024, 3, 2, 10, 30, 0), Body = "欢迎欢迎。\n\n【 在 alice (Alice) 的大作中提到: 】\n: 大家好!" });
            test.Posts.Add(new Post { Author = "alice", Nick = "Alice", Title = "A long post", Time = new DateTime(2024, 3, 5, 20, 15, 0), Body = longText, Mark = 'm' });
            Boards.Add(test);
            Board chat = new Board { Name = "Chat", Title = "闲聊" };
            chat.Posts.Add(new Post { Author = "bob", Nick = "Bob", Title = "Tea time", Time = new DateTime(2024, 3, 3, 15, 0, 0), Body = "\x1b[1;32m下午茶\x1b[m 有人一起吗?" });
            Boards.Add(chat);

            AddMail(sysop, alice, new DateTime(2024, 3, 1, 8, 0, 0), "欢迎注册", "欢迎来到本站。\n本信是站务通知, 没有信头。", true);
            AddMail(bob, alice, new DateTime(2024, 3, 2, 12, 0, 0), "Lunch?", "中午一起吃饭吗?");
            AddMail(bob, alice, new DateTime(2024, 3, 4, 18, 0, 0), "会议记录", longText);
            AddMail(alice, bob, new DateTime(2024, 3, 3, 9, 30, 0), "Hi Bob", "收到请回信。");
        }

        static void Main(string[] args)
        {
            BbsServer server = new BbsServer(args.Length > 1 ? args[1] : "Net9");
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 2323);
            Console.WriteLine("BBS stand-in ({0}) listening on 127.0.0.1:{1}; Ctrl-C stops it.", server.Smth ? "SMTH" : "Net9", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
