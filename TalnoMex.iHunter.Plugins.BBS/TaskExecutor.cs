/*
 * Automates a session on a text-mode BBS by reading a virtual terminal screen and typing
 * keystrokes back. ExecuteTask queues tasks such as posting, replying, downloading posts or mails,
 * sending or replying to mail, setting options and logging out. After a fresh start or a
 * disconnect it puts the message and mailbox option tasks first, then connects or acts from the
 * main menu. Each received packet is written to the Terminal, and CheckState hands it to the
 * handler for CurState, which matches screen rows with regular expressions and answers through
 * Send; Send also arms a 60-second receive timeout. A task ends in FinishCurrentTask, which
 * dequeues it, raises TaskCompletedHandler and lets the next task start once the main menu is seen
 * again, while OnError disconnects and empties the whole queue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Net;
using TalnoMex.iHunter.Plugins.BBS;

namespace TalnoMex.iHunter.Plugins.BBS
{
    /// <summary>
    /// One instance owns one connection to Host and works through its queue one task at a time; the
    /// task at the front of tasks is the one the state handlers act on.
    /// </summary>
    public class TaskExecutor
    {
        /// <summary>
        /// Host-type-specific key sequences and screen patterns (menu navigation commands, mailbox
        /// entry pattern, extra login questions), chosen once in the constructor from
        /// Host.HostType.
        /// </summary>
        private HostConfigure configure;
        private Communicator communicator;
        /// <summary>
        /// FIFO of pending tasks whose front is the active task; every read or change is done under
        /// Monitor on the queue itself, because ExecuteTask, the receive path and the timeout
        /// callback may touch it from different threads.
        /// </summary>
        private readonly Queue<Task> tasks;
        public delegate void ItemDownloadedEvent(object sender, ItemDownloadedEventArgs arg);
        public delegate void TaskCompletedEventHandler(object sender, TaskCompletedEventArgs args);
        public event TaskCompletedEventHandler TaskCompletedHandler;
        public event ItemDownloadedEvent ItemDownloadedEventHandler;
        private List<TaskResult> results;
        /// <summary>
        /// Row offsets that must be redrawn after the last Send before CheckState runs a handler;
        /// negative values count up from the bottom, so -1 is the status bar and -2 the row above
        /// it. Null means no wait, and CheckState sets it back to null once all listed rows are
        /// updated.
        /// </summary>
        private int[] needUpdate;
        /// <summary>
        /// Each value except NotConnected, MainMenu and Board selects a screen handler in
        /// CheckState; data that arrives in those three states is written to the terminal but
        /// triggers nothing.
        /// </summary>
        private enum State
        {
            NotConnected,
            Login,//登陆过程中
            MainMenu,//在主选单
            Board,//在讨论区内

            EnteringBoard,//正在进入讨论区
            ToMainMenu,//正在回主选单

            PreCreatePost,//准备发表新文章
            EnteringHelpPage,//进入说明页面
            EnteringSearchMode,//进入查找模式
            SearchMode,//查找模式
            ReadPost,//阅读文章
            ToBoardAfterWrongPost,
            ContinueReadPost,//阅读以下文章
            PreReplyPost,//准备回复文章

            PreSendMail,//准备发信
            EnteringMailbox,//进入信箱
            ReadMail,//阅读信件
            ContinueReadMail,//阅读以下
            BackToMailbox,//回信箱
            PreReplyMail,//准备回信

            SetMessageOption,
            SetMailboxOption
        }
        /// <summary>
        /// Parses the timestamp in post and mail headers after the weekday has been cut off by
        /// regex_Post_Time: abbreviated month, day, time and four-digit year.
        /// </summary>
        private static string dateTimeFormat = "MMM d HH:mm:ss yyyy";
        /// <summary>
        /// The mailbox list shows only the abbreviated month and day, so OnStateBackToMailbox has
        /// to choose the year itself.
        /// </summary>
        private static string mailTimeFormat = "MMM d";
        /// <summary>
        /// Fixed to en-US so that English month abbreviations parse the same way whatever the
        /// machine's culture is.
        /// </summary>
        private static System.Globalization.CultureInfo formatProviderForDateTime
                                = new System.Globalization.CultureInfo("en-US");
        /// <summary>
        /// Shared read-only offset sets assigned to needUpdate; they are static and shared by all
        /// instances, so they must never be changed in place.
        /// </summary>
        private static int[] needUpdateLastLine = new int[]{-1};
        private static int[] needUpdateAboveLast = new int[] { -2 };
        private static int[] needUpdateLastTwoLines = new int[] { -1,-2 };
        /// <summary>
        /// Matches the bottom status bar shown on menus and lists; group 1 is the user name, which
        /// OnStateLogin stores in id.
        /// </summary>
        private static Regex regex_StatusBar = new Regex("时间\\[.*\\].*使用者\\[(.*)\\].*停留\\[.*\\]");//在状态栏
        private static Regex regex_ReadMode = new Regex("\\[阅读文章\\].*\\^X或p");//在阅读模式
        private static Regex regex_SameThreadMode = new Regex("\\[主题阅读\\]");//在连续模式
        /// <summary>
        /// Group 1 is the percentage already shown; the length of the whole match is the column the
        /// cursor must reach before the bar counts as fully drawn.
        /// </summary>
        private static Regex regex_ToBeContinued = new Regex("下面还有喔 \\((\\d+)%\\).+开头末尾\\|");//文末还有下文
        private static Regex regex_EnterContinue = new Regex("请按.*Enter.*继续");
        private static Regex regex_Post_Author = new Regex("发信人: (\\w+) \\(.*\\), 信区: (\\w+)");
        private static Regex regex_Post_Title = new Regex("标  题: (.*)");
        /// <summary>
        /// Group 1 is the station name and group 2 the timestamp without its leading weekday, which
        /// is the part ParseExact reads with dateTimeFormat.
        /// </summary>
        private static Regex regex_Post_Time = new Regex("发信站: ([\\w ]+) \\(\\w{3} (\\w{3} [ 0-9]{2} \\d{2}:\\d{2}:\\d{2} \\d{4})\\)");
        /// <summary>
        /// Captures the number after the '&gt;' selection marker on a list row, used to tell
        /// whether the first entry (number 1) has been reached.
        /// </summary>
        private static Regex regex_CurrentPostThumbnail = new Regex(">\\s*(\\d+)");//定位条序号
        private static Regex regex_Reply = new Regex("T改标题");
        private static Regex regex_MessageBoard = new Regex("W\\. 进站时观看留言版\\s+(\\w+)");
        /// <summary>
        /// The prompt at the end of a mail in the reader; its match length serves as the cursor
        /// column threshold, as with the continuation bar.
        /// </summary>
        private static Regex regex_MailOperationBar = new Regex("\\(R\\)回信, \\(D\\)删除, \\(G\\)继续\\? \\[\\w\\]:");
        private static Regex regex_Mail_Sender = new Regex("寄信人: (\\w+)");
        /// <summary>
        /// On a mailbox list row, group 1 is the entry number, group 2 the sender, group 3 the
        /// month and day, and group 4 the rest of the row taken as the title; four characters
        /// between number and sender are skipped.
        /// </summary>
        private static Regex regex_MailInfo = new Regex(">\\s*(\\d+).{4}(\\w+)\\s+(\\w{3} [\\d ]\\d)\\s+(.*)");
        private static Regex regex_AcceptMsgsFromAll = new Regex("P\\. 接受所有人的讯息\\s+(\\w+)");
        private static Regex regex_AcceptMsgsFromAFriends = new Regex("Q\\. 接受好友的讯息\\s+(\\w+)");
        private static Regex regex_SaveSentMailsToOutbox = new Regex("A\\. 发信时保存信件到发件箱\\s+(\\w+)");
        
        /// <summary>
        /// Terminal key sequences computed once and reused; cmd_EndPost (Ctrl+W) ends an editor and
        /// cmd_Post (Ctrl+P) opens a new post on a board.
        /// </summary>
        private static string cmd_End = Character.GetControlString(Keys.End, Keys.None);
        private static string cmd_Down = Character.GetControlString(Keys.Down, Keys.None);
        private static string cmd_Up = Character.GetControlString(Keys.Up, Keys.None);
        private static string cmd_Home= Character.GetControlString(Keys.Home, Keys.None);
        private static string cmd_EndPost = Character.GetControlString(Keys.W, Keys.Control);
        private static string cmd_Post = Character.GetControlString(Keys.P, Keys.Control);
        private static string cmd_Right = Character.GetControlString(Keys.Right, Keys.None);
        private static string cmd_Left = Character.GetControlString(Keys.Left, Keys.None);

        /// <summary>
        /// Static instances shared by every TaskExecutor; ExecuteTask puts these exact objects into
        /// the queue, and FinishCurrentTask recognises setMsgOptTask by comparing against this
        /// instance.
        /// </summary>
        private static SetMessageOptionTask setMsgOptTask = new SetMessageOptionTask(false);
        private static SetMailboxOptionTask setMailOptTask = new SetMailboxOptionTask();
        private static Exception bugFound = new Exception("Bug in BBSClient");
        public BbsHost Host
        {
            get;
            private set;
        }
        public Terminal Term
        {
            get;
            private set;
        }
        private State CurState { get; set; }
        /// <summary>
        /// Returns the front task without removing it, or null when the queue is empty; handlers
        /// call it repeatedly, and every call sees whatever is at the front at that moment.
        /// </summary>
        private Task ActiveTask//读任务不会改变tasks
        {
            get
            {
                Monitor.Enter(tasks);
                Task ret = null;
                if (tasks.Count > 0)
                {
                    ret = tasks.Peek();
                }
                Monitor.Exit(tasks);
                return ret;
            }
        }
        /// <summary>
        /// Board name from the active task, compared with the end of the screen title once the
        /// board opens.
        /// </summary>
        private string boardToEnter;
        /// <summary>
        /// False until a search returned results, so that the second visit to the help page lists
        /// the results instead of searching again.
        /// </summary>
        private bool searchModeEntered;
        /// <summary>
        /// Row index of the status bar, RowNum - 1, set once in the constructor from the Terminal's
        /// size.
        /// </summary>
        private int lastLine;
                
		//抓取结果
        private List<Post> postsDownloaded;
		/// <summary>
		/// Rebuilt by IsPostValid on each header check and set to null when the header does not
		/// match; the reading handlers fill its text and add it to postsDownloaded.
		/// </summary>
		private Post curPost;
        /// <summary>
        /// Created anew by OperateOnMainMenu for each mailbox download and handed out as the task
        /// result.
        /// </summary>
        private List<Mail> mailsDownloaded;
		private Mail curMail;
		/// <summary>
		/// Stays false for the first mail opened after entering the mailbox, so the top-of-list
		/// check in OnStateReadMail does not fire before any mail was read.
		/// </summary>
		private bool haveReadMail;

        //是否已设置信息选项
        private bool isMessageOptionSet;
        /// <summary>
        /// Starts as the configured user name and is replaced at login by the name shown in the
        /// status bar; it becomes the Receiver of every downloaded mail.
        /// </summary>
        private string id;
        /// <summary>
        /// Only sets up objects and subscriptions; nothing is sent until ExecuteTask is called, and
        /// the link is opened there.
        /// </summary>
        public TaskExecutor(BbsHost host)
        {
            Host = host;
            configure = HostConfigureFactory.GetHostConfigure(host.HostType);

            CurState = State.NotConnected;
            tasks = new Queue<Task>();
            results = new List<TaskResult>();
            needUpdate = null;
            boardToEnter = "";
            id = host.Username;

            communicator = new Communicator(Host.HostAddress, Host.Username, Host.Password, Host.ConnectionType, Host.Port);
            Term = new Terminal();
            // Depends on Term, so it has to follow its creation.
            lastLine = Term.RowNum - 1;
            communicator.DataReceivedHandler += new Communicator.DataReceivedEventHandler(OnReceiveData);
            communicator.ErrorHandler += new Communicator.ErrorEventHandler(OnError);
            isMessageOptionSet = false;

            // The constructor with only a callback leaves the timer disabled; it first runs when
            // Send sets a due time.
            receiveExpireTimer = new System.Threading.Timer(new TimerCallback(OnReceiveTimeout));
            lastIgnoredScreen = string.Empty;
            onError = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread 60 seconds after the last Send if no data came in between,
        /// and treats the silence as a network error.
        /// </summary>
        void OnReceiveTimeout(object argNotUsed)
        {
            OnError(this,new WebException("Receive timeout"));
        }
        /// <summary>
        /// Stops the timeout, closes the link and empties the queue. onError is held during this so
        /// that packets arriving meanwhile are ignored.
        /// </summary>
        private void OnError(object sender,Exception exception)
        {
            onError = true;
            // Stopping the timer first keeps a second timeout from starting another teardown while
            // this one runs.
            receiveExpireTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.Disconnect();
            CurState = State.NotConnected;
            // Every queued task is removed, including ones never started, so callers must queue
            // them again after a failure.
            ClearTaskQueue(exception);
            onError = false;            
        }
        /// <summary>
        /// Removes all tasks under the lock. Posting and mail-sending tasks are reported with
        /// result false; download tasks are reported with the list of the latest post or mail
        /// download, which can be partial, or null if none was ever started. Other types, such as
        /// the option tasks and logout, are dropped with no event. Every report carries the
        /// exception and retry set to true.
        /// </summary>
        private void ClearTaskQueue(Exception exp)
        {
            Monitor.Enter(tasks);
            while (tasks.Count > 0)
            {
                Task task = tasks.Dequeue();
                if (TaskCompletedHandler != null)
                {
                    object result = null;
                    switch (task.TaskType)
                    {
                        case Task.Type.CreateThread:
                        case Task.Type.ReplyPost:
                            result = false;
                            break;
                        case Task.Type.DownloadPosts:
                            result = postsDownloaded;
                            break;
                        case Task.Type.DownloadMails:
                            result = mailsDownloaded;
                            break;
                        case Task.Type.SendMail:
                        case Task.Type.ReplyMail:
                            result = false;
                            break;
                        default:
                            continue;
                    }
                    // The event is raised while the queue lock is held, so a handler on another
                    // thread that calls ExecuteTask waits until the whole queue is cleared.
                    TaskCompletedHandler(this, new TaskCompletedEventArgs(task, false, exp, result,true));
                }
            }
            Monitor.Exit(tasks);
        }

        /// <summary>
        /// Can be called from outside, or from OnError. It leaves onError set, so packets are
        /// ignored until the next login in ExecuteTask clears it.
        /// </summary>
        public void Disconnect()
        {
            // Clearing isMessageOptionSet makes the next ExecuteTask queue the two option tasks
            // again before its own task.
            onError = true;
            isMessageOptionSet = false;
            // The communicator lock keeps this from overlapping a Send on another thread.
            Monitor.Enter(communicator);
            if (CurState != State.NotConnected)
            {
                CurState = State.NotConnected;
                communicator.Disconnect();
            }
            Monitor.Exit(communicator);
        }
        public Communicator GetCommunicator()
        {
            return communicator;
        }

        string lastSent = "";
        string lastReceived = "";
        /// <summary>
        /// Adds a task and, when the session is idle, starts it; in any other state the task waits
        /// until the running work returns to the main menu and OperateOnMainMenu picks it up.
        /// </summary>
        public void ExecuteTask(Task task)
        {
            Monitor.Enter(tasks);
            //在启动任务或刚断开时将tasks设为以下任务开头
            if (!isMessageOptionSet && !tasks.Contains(setMsgOptTask))
            {
                // Rebuilds the queue with the option tasks in front. For example, a queue holding
                // A receiving B becomes setMsgOptTask, setMailOptTask, A, B; the Contains check
                // keeps a second call from inserting them twice.
                Queue<Task> tmpTasks = new Queue<Task>();
                tmpTasks.Enqueue(setMsgOptTask);
                tmpTasks.Enqueue(setMailOptTask);
                while (tasks.Count > 0)
                {
                    tmpTasks.Enqueue(tasks.Dequeue());
                }
                tasks.Clear();
                foreach (Task tmpTask in tmpTasks)
                {
                    tasks.Enqueue(tmpTask);
                }
            }
            tasks.Enqueue(task);
            Monitor.Exit(tasks);
            // CurState is set to Login before Connect so that the first packets from the server go
            // to OnStateLogin.
            if (CurState == State.NotConnected)//第一次或刚断开需要登陆
            {
                CurState = State.Login;
                // A new login reads what arrives, and may meet the same extra question again.
                onError = false;
                lastIgnoredScreen = string.Empty;
                // Blocks the calling thread for three seconds before opening the connection.
                Thread.Sleep(3000);
                communicator.Connect();
            }
            else if (CurState == State.MainMenu)//已连接
            {
                OperateOnMainMenu();
            }
        }
        //收到数据后更新当前位置及停留位置
        System.Threading.Timer receiveExpireTimer;
        bool onError;
        string lastIgnoredScreen;
        /// <summary>
        /// Called by the communicator for each incoming packet; it is the only entry point into the
        /// screen state machine apart from ExecuteTask and the timeout.
        /// </summary>
        private void OnReceiveData(object sender, DataReceivedEventArgs args)
        {
            // Any packet stops the timeout; the next Send starts it again.
            receiveExpireTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // While onError is set, incoming data is dropped without touching the terminal.
            // OnError resets the flag when it finishes; after Disconnect it stays set until the
            // next login starts in ExecuteTask.
            if(onError)
                return;

            // The GB2312 text is kept only in lastReceived; the Terminal receives the raw bytes
            // and does its own decoding.
            lastReceived = Encoding.GetEncoding("gb2312").GetString(args.Data, 0, args.Data.Length);
            Term.Write(args.Data);

            CheckState();
        }

        ///<summary>
        ///在主选单发出命令后改变状态
        ///</summary>
        private void OperateOnMainMenu()
        {
            // With an empty queue the session stays at the main menu until ExecuteTask is called
            // again.
            Task active = ActiveTask;
            if (active == null)
                return;
            switch (active.TaskType)
            {
                case Task.Type.CreateThread:
                    {
                        CreateThreadTask task = (CreateThreadTask)active;						
                        CurState = State.EnteringBoard;
                        // Waits for the row above the status bar, where the board list is drawn,
                        // before OnStateEnteringBoard checks the title.
                        needUpdate = needUpdateAboveLast;
                        boardToEnter = task.Board;
                        // Board-bound tasks all send the same sequence: the host's board-select
                        // command, the board name and Enter, then End, Down, Down, End;
                        // OnStateEnteringBoard decides from the screen whether it worked.
                        Send(configure.MainMenuToBoard + task.Board + '\r' + cmd_End + cmd_Down + cmd_Down + cmd_End);
                    }
                    break;
                case Task.Type.DownloadPosts:
                    {
                        DownloadPostsTask task = (DownloadPostsTask)active;
                        CurState = State.EnteringBoard;
                        // For a guest login the handler runs on the first packet, without waiting
                        // for any row.
                        if (!Host.Username.ToLower().Trim().Equals("guest"))
                            needUpdate = needUpdateAboveLast;
                        else
                            needUpdate = null;
                        boardToEnter = task.Board;						
                        Send(configure.MainMenuToBoard + task.Board + '\r' + cmd_End + cmd_Down + cmd_Down + cmd_End);
                    }
                    break;
                case Task.Type.ReplyPost:
                    {
                        ReplyPostTask task = active as ReplyPostTask;
                        CurState = State.EnteringBoard;
                        needUpdate = needUpdateAboveLast;
                        boardToEnter = task.Board;
                        Send(configure.MainMenuToBoard + task.Board + '\r' + cmd_End + cmd_Down + cmd_Down + cmd_End);
                    }
                    break;
                case Task.Type.SendMail:
                    // Scans the whole current screen for the host's mailbox entry, so it is only
                    // meaningful while the main menu is displayed.
                    if (HaveMailbox())
                    {
                        CurState = State.PreSendMail;
                        Send(configure.PreSendMailCommand + (active as SendMailTask).Receiver + '\r');
                    }
                    else
                        FinishCurrentTask(false, new InvalidOperationException("You do not have a mailbox"),false);
                    break;
                case Task.Type.DownloadMails:
                    if (HaveMailbox())
                    {
                        // A fresh list per download, so the result handed to TaskCompletedHandler
                        // holds only this task's mails.
                        mailsDownloaded = new List<Mail>();
                        CurState = State.EnteringMailbox;
                        DownloadMailsTask task = ActiveTask as DownloadMailsTask;
                        if (task.Folder == DownloadMailsTask.MailFolder.Outbox)
                            Send(configure.MainMenuToSentMailbox + cmd_End);
                        else
                            Send(configure.MainMenuToMailbox + cmd_End);
                    }
                    // An account without a mailbox (a guest) has no mails; its boards are still
                    // read.
                    else
                        FinishCurrentTask(true);
                    break;
                case Task.Type.ReplyMail:
                    if (HaveMailbox())
                    {
                        ReplyMailTask task = (active as ReplyMailTask);
                        // Mails judged as Message have no reply command; the task fails at once
                        // with retry false and nothing is sent.
                        if (task.MailToReply.Type == MailType.Message)
                        {
                            FinishCurrentTask(false, new InvalidOperationException("Can not reply a mail of this type"),false);
                            return;
                        }
                        CurState = State.EnteringMailbox;
                        Send(configure.MainMenuToMailbox + cmd_End);
                    }
                    else
                        FinishCurrentTask(false, new InvalidOperationException("You do not have a mailbox"),false);
                    break;
                case Task.Type.SetMessageOption:
                    // A guest has no personal settings, so both option tasks count as done without
                    // sending anything.
                    if (Host.Username.ToLower().Trim().Equals("guest"))
                    {
                        FinishCurrentTask(true);
                        return;
                    }
                    CurState = State.SetMessageOption;
                    // The keys sent here lead to the option screen that OnStateSetMessageOption
                    // reads by fixed row numbers.
                    Send("i\ru\r");
                    break;
                case Task.Type.SetMailboxOption:
                    if (Host.Username.ToLower().Trim().Equals("guest"))
                    {
                        FinishCurrentTask(true);
                        return;
                    }
                    CurState = State.SetMailboxOption;
                    Send("m\rx\r");
                    break;
                // Logout succeeds as soon as the keys are sent; FinishCurrentTask then clears
                // isMessageOptionSet, so the next ExecuteTask logs in again and queues the option
                // tasks again.
                case Task.Type.Logout:
                    Send("g\r\r\r");
                    CurState = State.NotConnected;
                    FinishCurrentTask(true);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Used only from OperateOnMainMenu, because it tests the screen currently shown.
        /// </summary>
        bool HaveMailbox()
        {
            string[] lines = Term.GetLines();
            foreach (string line in lines)
            {
                if (configure.MailboxEntry.Match(line).Success)
                    return true;
            }
            return false;
        }

        ///<summary>
        ///在板发出命令后改变状态
        ///</summary>
        private void OperateOnBoard()
        { 
            // Called only from OnStateEnteringBoard after the title matched boardToEnter, so a
            // task of a board type is expected at the front.
            Task active = ActiveTask;
            switch (active.TaskType)
            {
                case Task.Type.CreateThread:
                    {
                        CurState = State.PreCreatePost;
                        needUpdate = needUpdateLastLine;
                        // Ctrl+P opens the post editor; OnStatePreCreatePost waits for the last
                        // row to learn whether posting is allowed.
                        Send(cmd_Post);
                    }
                    break;
                case Task.Type.ReplyPost:
                case Task.Type.DownloadPosts:
                    {
                        // Replies and downloads first open the help page, where
                        // OnStateEnteringHelpPage waits for the page to finish drawing and then
                        // starts the search.
                        CurState = State.EnteringHelpPage;
                        needUpdate = needUpdateLastLine;
                        searchModeEntered = false;
						postsDownloaded = new List<Post>();
                        Send("h");
                    }
                    break;
                default:
                    return;
            }
        }
        /// <summary>
        /// Removes the front task and reports it. Posting and mail tasks report success as a bool,
        /// downloads report their list or null, and other types raise no event. The next task
        /// starts here only if CurState is already MainMenu; callers usually set ToMainMenu or keep
        /// a reading state, so the next task then starts from OnStateToMainMenu.
        /// </summary>
        private void FinishCurrentTask(bool success,Exception err=null,bool retry=false)
        {
            if (success)
            {
                // A reference comparison with the shared instance, so only the task ExecuteTask
                // inserted marks the message options as set.
                if (ActiveTask == setMsgOptTask)//不会出错
                {
                    isMessageOptionSet = true;
                }
                if (ActiveTask.TaskType == Task.Type.Logout)
                {
                    isMessageOptionSet = false;
                }
            }
            // Only the dequeue is locked; the event is raised after the lock is released.
            Monitor.Enter(tasks);
            Task finishedTask = tasks.Dequeue();
            Monitor.Exit(tasks);
            if (TaskCompletedHandler != null)
            {
                object result = null;
                bool notify = true;
                switch (finishedTask.TaskType)
                {
                    case Task.Type.CreateThread:
                    case Task.Type.ReplyPost:
                    case Task.Type.SendMail:
                    case Task.Type.ReplyMail:
                        result = success;
                        break;
                    case Task.Type.DownloadPosts:
                        if (success)
                            result = postsDownloaded;
                        else
                            result = null;
                        break;
                    case Task.Type.DownloadMails:
                        if (success)
                            result = mailsDownloaded;
                        else
                            result = null;
                        break;
                    default:
                        notify = false;
                        break;
                }
                if (notify)
                    TaskCompletedHandler(this, new TaskCompletedEventArgs(finishedTask, success, err, result, retry));
            }
            // Lets a task that finishes without leaving the main menu, such as the guest skips or
            // a mailbox refusal, hand over to the next task immediately.
            if (CurState == State.MainMenu)
                OperateOnMainMenu();
        }
        /// <summary>
        /// Runs on every packet during login. It succeeds when the status bar is shown, the title
        /// row contains the main menu and the cursor is on row 1. Otherwise it reads the row under
        /// the cursor and answers the user-name prompt, the password prompt, or one of the host's
        /// extra questions.
        /// </summary>
        private void OnStateLogin()
        {
            // Term.CurrentCursor.X is the row and Y the column throughout this class.
            string statusBar = Term.GetLine(Term.RowNum - 1);
            Match res = regex_StatusBar.Match(statusBar);
            // Term.CurrentCursor.X is the row and Y is the column throughout this class.
            int cursorRow = Term.CurrentCursor.X;
            string firstLine;
            if (res.Success)
            {
                firstLine = Term.GetLine(0);
                if (firstLine.Contains("主选单") && Term.CurrentCursor.X == 1)
                {
                    id = res.Groups[1].Value;
                    CurState = State.MainMenu;
                    OperateOnMainMenu();
                    return;
                }
                else if (firstLine.StartsWith("[好朋友列表]"))
                {
                    // A friends-list screen can appear after login; the key sent here leaves it,
                    // and the following packets are checked again.
                    Send("e");
                    return;
                }
            }
            string promptLine = Term.GetLines(cursorRow, cursorRow)[0];
            if (promptLine.StartsWith("请输入代号: "))
            {
                // A failed attempt leaves its message two rows above the new name prompt; both
                // messages end the session through OnError, which fails every queued task.
                string errorLine = Term.GetLine(cursorRow - 2);
                if (errorLine.Contains("错误的使用者代号"))
                    OnError(this, new InvalidOperationException("Username does not exist"));
                else if (errorLine.Contains("密码输入错误"))
                    OnError(this, new InvalidOperationException("Incorrect password"));
                else
                    Send(Host.Username + '\r');
                return;
            }
            else if (promptLine.StartsWith("请输入密码: "))
            {
                Send(Host.Password + '\r');
                return;
            }
            foreach (ExceptionalQuestion eq in configure.Questions)
            {
                if (eq.Question.Match(promptLine).Success)
                {
                    // The text above the cursor identifies the question screen. With the cursor on
                    // row 0 only row 0 is used; on row 5 rows 0 to 4 are used.
                    string curScreen;
                    if (Term.CurrentCursor.X == 0)
                        curScreen = Term.GetLine(0);
                    else
                        curScreen = Term.ToText(0, Term.CurrentCursor.X - 1);
                    // A redraw of the same question screen does not send the answer again;
                    // ExecuteTask resets lastIgnoredScreen at each new login.
                    if (lastIgnoredScreen.Equals(curScreen))
                        return;
                    lastIgnoredScreen = curScreen;
                    Send(eq.Operation);
                    return;
                }
            }
        }
        private void OnStateEnteringBoard()
        {
            // Row 2 carries the message for an unknown board; Enter and q dismiss it before the
            // way back to the main menu.
            string line = Term.GetLine(2);
            if (line.Contains("不正确的讨论区") || line.Contains("错误的讨论区"))
            {
                CurState = State.ToMainMenu;
                FinishCurrentTask(false, new InvalidOperationException("Incorrect board"));
                Send("\rq");
                return;
            }
            // The title row must end with the board name in brackets, ignoring case, so board
            // "Test" matches a title ending "[test]".
            line = Term.GetLine(0);
            if (!line.ToLower().EndsWith("[" + boardToEnter.ToLower()+"]"))
            {
                CurState = State.ToMainMenu;
                FinishCurrentTask(false, new InvalidOperationException("Incorrect board"));
                Send(configure.BoardToMainMenu);
                return;
            }
            CurState = State.Board;
            OperateOnBoard();
        }
        /// <summary>
        /// Runs once the last row has been redrawn after Ctrl+P.
        /// </summary>
        private void OnStatePreCreatePost()
        {
            string lastLine = Term.GetLine(Term.RowNum - 1);
            // A press-Enter prompt in place of the editor means the board refused the post.
            if (regex_EnterContinue.Match(lastLine).Success)
            {
                CurState = State.ToMainMenu;
                FinishCurrentTask(false, new InvalidOperationException("Unable to post"));
                Send('\r' + configure.BoardToMainMenu);
                return;
            }
            CurState = State.ToMainMenu;
            CreateThreadTask activeTask = (CreateThreadTask)ActiveTask;
            // Title, two Enters, the content, Ctrl+W and Enter, then the way back to the main
            // menu, all sent in one string; success is reported as soon as it is sent, not after a
            // reply from the server.
            string cmd = activeTask.Title + "\r\r" + activeTask.Content + cmd_EndPost + '\r' + configure.BoardToMainMenu;
            Send(cmd);
            FinishCurrentTask(true);
        }

        /// <summary>
        /// Waits until the cursor sits on the status bar row and the "more below" bar matches,
        /// which means the help page is fully drawn.
        /// </summary>
        private void OnStateEnteringHelpPage()
        {
            if(Term.CurrentCursor.X != lastLine)
                return;
            if (!regex_ToBeContinued.Match(Term.GetLine(lastLine)).Success)
                return;
            Task task = ActiveTask;
            if (task == null)
                OnError(this, new InvalidOperationException("Bug found in BBS Client"));
            string searchCommand = "";
            // postTime is the lower bound of the walk: a download keeps posts no older than
            // StartFrom, and a reply looks for its post no earlier than the post's own time.
            if (task.TaskType == Task.Type.DownloadPosts)
            {
                DownloadPostsTask dlTask = task as DownloadPostsTask;
                searchCommand = dlTask.SearchCommand;
                postTime = dlTask.StartFrom;
            }
            else if (task.TaskType == Task.Type.ReplyPost)
            {
                ReplyPostTask replyTask = task as ReplyPostTask;
                searchCommand = replyTask.SearchCommand;
                postTime = replyTask.PostToReply.PostTime;
            }
            else
                OnError(this, new InvalidOperationException("Bug found in BBS Client"));
            // On the first visit the keys leave help and start a search with the task's
            // SearchCommand; OnStateEnteringSearchMode reads the outcome.
            if (!searchModeEntered)
            {
                CurState = State.EnteringSearchMode;
                needUpdate = needUpdateLastLine;
                string cmd = string.Format("qq{0}7\r{1}\r", Character.GetControlString(Keys.G,Keys.Control), searchCommand);
                Send(cmd);
            }
            else
            {
                // On the second visit End moves to the last entry of the results, and reading then
                // goes upward with Up towards older posts.
                CurState = State.SearchMode;
                needUpdate = needUpdateLastLine;
                Send("qq" + cmd_End);
            }
        }
        
        private void OnStateEnteringSearchMode()
        {
            // Row 3 shows the search outcome: an expression error ends the session, no results
            // ends the task, and anything else means results exist.
            string resultLine = Term.GetLine(3);
            if (resultLine.StartsWith("表达式错误"))
            {
                OnError(this, new InvalidOperationException("Bug found in BBS Client"));
                return;
            }
            if (resultLine.StartsWith("一个都没有找到"))
            {
                CurState = State.ToMainMenu;
                // As at the top of the list, a download that finds nothing ends with no posts.
                if (ActiveTask.TaskType == Task.Type.DownloadPosts)
                    FinishCurrentTask(true);
                else
                    FinishCurrentTask(false, new InvalidOperationException("Unable to find required posts"));
                Send(configure.BoardToMainMenu);
            }
            else
            {
                // Going back through the help page lets OnStateEnteringHelpPage send the listing
                // keys, now that searchModeEntered is true.
                searchModeEntered = true;
                CurState = State.EnteringHelpPage;
                needUpdate = needUpdateLastLine;
                Send("h");
            }
        }
		/// <summary>
		/// Set in OnStateEnteringHelpPage from the active task; a post with an earlier time ends
		/// the walk through OnReachPostListTop.
		/// </summary>
		private DateTime postTime=new DateTime();
        DateTime mailTime=new DateTime();
        
        /// <summary>
        /// Runs after leaving a screen whose header is not a post header, and waits for the list to
        /// be back with the cursor on an entry row between row 3 and the status bar.
        /// </summary>
        private void OnStateToBoardAfterWrongPost()
        {
            if (!Term.Updated[lastLine] || Term.CurrentCursor.X < 3 || Term.CurrentCursor.X >= lastLine)
                return;
            string statusBar = Term.GetLine(lastLine);
            if (!regex_StatusBar.Match(statusBar).Success)
                return;
            string position = Term.GetLine(Term.CurrentCursor.X);
            Match match = regex_CurrentPostThumbnail.Match(position);
            // With the cursor on entry 12, Up and Enter open entry 11 in ReadPost; at entry 1 the
            // walk has reached the top.
            if (match.Success && int.Parse(match.Groups[1].Value) > 1)
            {
                CurState = State.ReadPost;
                Send(cmd_Up + '\r');
            }
            else
                OnReachPostListTop();
        }
        /// <summary>
        /// Handles a post opened from the list. It first checks whether the list shows entry 1 at
        /// row 3, then waits for the bottom bar. If the post fits one screen it is taken whole; if
        /// not, the first screen is taken and ContinueReadPost scrolls the rest.
        /// </summary>
        private void OnStateReadPost()
        {
            // A status bar here means the list is shown rather than a post, and entry 1 at row 3
            // means nothing older is left.
            string statusBar = Term.GetLine(lastLine);
            if (regex_StatusBar.Match(statusBar).Success)
            {
                string position = Term.GetLine(3);
                Match match = regex_CurrentPostThumbnail.Match(position);
                if (match.Success && int.Parse(match.Groups[1].Value) <= 1)
                    OnReachPostListTop();
            }
            // The bottom row must have been redrawn after the last Send and hold the cursor, or
            // the screen may still be half drawn.
            if (!Term.Updated[lastLine])
                return;
            if (Term.CurrentCursor.X != lastLine)
                return;
            // A continuation is either the full "more below" bar, with its length as the column
            // threshold, or a bar cut off at the right edge with the cursor in the last column.
            bool hasContination = false;
            int validRangeEndX = 0;
            Match resToBeCon = regex_ToBeContinued.Match(statusBar);
            bool succToBeCon = resToBeCon.Success;
            if (succToBeCon)
            {
                validRangeEndX = Character.GetStringLengthInTerm(resToBeCon.Groups[0].Value);
                hasContination = true;
            }
            else if (statusBar.StartsWith("下面还有喔") && Term.CurrentCursor.Y >= Term.ColNum - 1)
            {
                hasContination = true;
            }
            // When both bars match, the read-mode bar's length is the threshold; the cursor must
            // have reached that column before the screen is used.
            Match resReadMode = regex_ReadMode.Match(statusBar);
            bool succReadMode = resReadMode.Success;
            if(succReadMode)
            {
                validRangeEndX = Character.GetStringLengthInTerm(resReadMode.Groups[0].Value);
            }
            if (!(hasContination || succReadMode) || Term.CurrentCursor.Y < validRangeEndX)
                return;

            // Download: a whole post is stored and Up moves to the previous one; a long post
            // stores its first screen and continues with Down; a screen without a post header goes
            // back to the list.
            if (ActiveTask.TaskType == Task.Type.DownloadPosts)
            {
                if (succReadMode)
                {
                    if (IsPostValid())
                    {
                        // Equal times are kept; only a strictly earlier time ends the download.
                        if (curPost.PostTime.CompareTo(postTime) < 0)
                        {
                            OnReachPostListTop();
                            return;
                        }
                        // Rows 0 to lastLine - 1 are the post body; the status bar is left out.
                        curPost.HtmlText = Term.ToHtml(0, lastLine-1);
                        curPost.PlainText = Term.ToText(0, lastLine-1);
						postsDownloaded.Add(curPost);
                        if(ItemDownloadedEventHandler != null)
                            ItemDownloadedEventHandler(this,new ItemDownloadedEventArgs(curPost));
                        CurState = State.ReadPost;
                        Send(cmd_Up);
                    }
                    else
                    {
                        // Leaving a screen that is not a post: one q from a whole screen, two from
                        // a partly read one.
                        CurState = State.ToBoardAfterWrongPost;
                        needUpdate = needUpdateLastLine;
                        Send("q");
                    }
                }
                else if (hasContination)
                {
                    if (IsPostValid())
                    {
                        if (curPost.PostTime.CompareTo(postTime) < 0)
                        {
                            OnReachPostListTop();
                            return;
                        }
                        curPost.HtmlText = Term.ToHtml(0, lastLine - 1);
                        curPost.PlainText = Term.ToText(0, lastLine - 1);
                        CurState = State.ContinueReadPost;
                        Send(cmd_Down);
                    }
                    else
                    {
                        CurState = State.ToBoardAfterWrongPost;
                        needUpdate = needUpdateLastLine;
                        Send("qq");
                    }
                }
                else
                    OnError(this, new InvalidOperationException("Bug found in BBS Client"));
            }
            else if (ActiveTask.TaskType == Task.Type.ReplyPost)
            {
                // Reply: a post matches only when its time and author both equal the stored post;
                // otherwise Up is sent to try the previous post, as the download loop does.
                if (succReadMode)
                {
                    if (IsPostValid())
                    {
                        if (curPost.PostTime.CompareTo(postTime) < 0)
                        {
                            OnReachPostListTop();
                            return;
                        }
                        ReplyPostTask reply = ActiveTask as ReplyPostTask;
                        if (curPost.PostTime.CompareTo(reply.PostToReply.PostTime) == 0 &&
                            reply.PostToReply.Author.Equals(curPost.Author))
                        {
                            CurState = State.PreReplyPost;
                            // When the post continues, the key sequence carries one more Left than
                            // this one; OnStatePreReplyPost then waits for the reply prompt on the
                            // last row.
                            Send(cmd_Left + 'q' + cmd_Right + 'r');

                        }
                        else
                            Send(cmd_Up);
                    }
                    else
                    {
                        CurState = State.ToBoardAfterWrongPost;
                        needUpdate = needUpdateLastLine;
                        Send("q");
                    }
                }
                else if (hasContination)
                {
                    if (IsPostValid())
                    {
                        if (curPost.PostTime.CompareTo(postTime) < 0)
                        {
                            OnReachPostListTop();
                            return;
                        }
                        ReplyPostTask reply = ActiveTask as ReplyPostTask;
                        if (curPost.PostTime.CompareTo(reply.PostToReply.PostTime) == 0 &&
                            reply.PostToReply.Author.Equals(curPost.Author))
                        {
                            CurState = State.PreReplyPost;
                            Send(cmd_Left + cmd_Left + 'q' + cmd_Right + 'r');
                        }
                        else
                            Send(cmd_Up);
                    }
                    else
                    {
                        CurState = State.ToBoardAfterWrongPost;
                        needUpdate = needUpdateLastLine;
                        Send("qq");
                    }
                }
                else
                    OnError(this, new InvalidOperationException("Bug found in BBS Client"));
            }
            else
                OnError(this, new InvalidOperationException("Bug found in BBS Client"));
        }
        
		/// <summary>
		/// Waits for the result list with the cursor on an entry row (below row 2 and above the
		/// status bar), then Enter opens the selected post.
		/// </summary>
		private void OnStateSearchMode()
        {
            if (Term.CurrentCursor.X <= 2 || Term.CurrentCursor.X >= lastLine ||
                !regex_StatusBar.Match(Term.GetLine(lastLine)).Success)
                return;
            CurState = State.ReadPost;
            needUpdate = needUpdateLastLine;
            Send('\r'.ToString());
        }

        /// <summary>
        /// Scrolls a long post one row at a time and appends each new row.
        /// </summary>
        private void OnStateContinueReadPost()
        {
            // Both bottom rows must be redrawn: Down brings one new body row into row lastLine - 1
            // and redraws the bar. With RowNum 24, each Down appends row 22.
            if (!Term.Updated[lastLine] || !Term.Updated[lastLine-1])
                return;
            if(Term.CurrentCursor.X != lastLine)
                return;
            bool hasContinuation = false;
            int validRangeEndX = 0;
            String line = Term.GetLine(lastLine);
            Match resToBeCon = regex_ToBeContinued.Match(line);
            bool succToBeCon = resToBeCon.Success;
            if (succToBeCon)
            {
                validRangeEndX = Character.GetStringLengthInTerm(resToBeCon.Groups[0].Value);
                hasContinuation = true;
            }
            else if (line.StartsWith("下面还有喔") && Term.CurrentCursor.Y >= Term.ColNum - 1)
            {
                hasContinuation = true;
            }
            Match resReadMode = regex_ReadMode.Match(line);
            bool succReadMode=resReadMode.Success;
            if (succReadMode)
            {
                validRangeEndX = Character.GetStringLengthInTerm(resReadMode.Groups[0].Value);
            }
            if (!(hasContinuation || succReadMode) || Term.CurrentCursor.Y < validRangeEndX)
                return;

            // Only the new bottom body row is appended, so the text grows by one row per Down.
            curPost.HtmlText += Term.ToHtml(lastLine - 1,lastLine-1);
            curPost.PlainText += Term.ToText(lastLine - 1,lastLine-1);
            if (hasContinuation)
            {
                Send(cmd_Down);
            }
            else if(succReadMode)
            {
				postsDownloaded.Add(curPost);
                if (ItemDownloadedEventHandler != null)
                    ItemDownloadedEventHandler(this, new ItemDownloadedEventArgs(curPost));
                CurState = State.ReadPost;
                Send(cmd_Up);
            }
        }
        
        /// <summary>
        /// Runs after the reply keys; the bottom row shows either a press-Enter refusal or the
        /// reply prompt matched by regex_Reply.
        /// </summary>
        private void OnStatePreReplyPost()
        {
            if (Term.CurrentCursor.X != lastLine)
                return;
            string line = Term.GetLine(lastLine);
            if (regex_EnterContinue.Match(line).Success)
            {
                CurState = State.ToMainMenu;
                FinishCurrentTask(false, new InvalidOperationException("Unable to post"));
                Send("\rq" + configure.BoardToMainMenu);
                return;
            }
            // The task's ReplyCommand and the way back to the main menu go out together; success
            // is reported once they are sent.
            if (regex_Reply.Match(line).Success)
            {
                CurState = State.ToMainMenu;
                string cmd = (ActiveTask as ReplyPostTask).ReplyCommand + configure.BoardToMainMenu;
                Send(cmd);
                FinishCurrentTask(true);
            }
        }
        /// <summary>
        /// Waits for the row above the status bar, then decides from the title row whether the
        /// receiver was refused.
        /// </summary>
        private void OnStatePreSendMail()
        {
            if (!Term.Updated[lastLine-1])
                return;
            string line = Term.GetLine(0);
            // A mail menu heading in place of the editor is taken as a refused receiver; the
            // host's post-send command leaves that screen.
            if (line.StartsWith("[处理信笺选单]"))
            {
                CurState = State.ToMainMenu;
                FinishCurrentTask(false, new InvalidOperationException("Unable to send, maybe the receiver does not exist"));
                Send(configure.PostSendMailCommand);
            }
            else if (line.StartsWith("收信者不正确"))
            {
                CurState = State.ToMainMenu;
                FinishCurrentTask(false, new InvalidOperationException("The receiver does not exist"));
                Send('\r' + configure.PostSendMailCommand);
            }
            else
            {
                // The title prompt on the bottom row with the cursor at column 6 or beyond means
                // the editor is ready for the title.
                if (Term.GetLine(lastLine).StartsWith("标题:") && Term.CurrentCursor.X == lastLine && Term.CurrentCursor.Y >= 6)
                {
                    CurState = State.ToMainMenu;
                    SendMailTask task = ActiveTask as SendMailTask;
                    // Title, two Enters, content, Ctrl+W, three Enters and the host's post-send
                    // command, sent in one string; success is reported once it is sent.
                    string cmd = task.Title + "\r\r" + task.Content+cmd_EndPost+"\r\r\r" + configure.PostSendMailCommand;
                    Send(cmd);
                    FinishCurrentTask(true);
                }
            }
        }
        
        /// <summary>
        /// 定位条必须位于拐角处
        /// </summary>
		private void OnStateEnteringMailbox()
        {
            // The mailbox list is used only when the row above the status bar has been redrawn.
            if (!Term.Updated[lastLine - 1])
                return;
            // The cursor must be on an entry row in column 1.
            if (Term.CurrentCursor.X <= 2 || Term.CurrentCursor.X >= lastLine || Term.CurrentCursor.Y != 1)
                return;
            // A row at the cursor without the '>' marker means there is no entry to open, which is
            // handled as reaching the top.
            if (Term.GetLine(Term.CurrentCursor.X)[0] != '>')
                OnReachMailboxTop();
            else
            {
                CurState = State.ReadMail;
                haveReadMail = false;
                Send('\r'.ToString());
            }
        }
        /// <summary>
        /// Handles a mail opened from the list. After one mail was read, the list with the cursor
        /// at row 3 column 1 means the first entry was passed. Otherwise it waits for the bottom
        /// bar and acts by task type and by what JudgeMailType found.
        /// </summary>
        private void OnStateReadMail()
        {
            if (haveReadMail)
            {
                string statusBar = Term.GetLine(lastLine);
                if (regex_StatusBar.Match(statusBar).Success && Term.CurrentCursor.X == 3 && Term.CurrentCursor.Y == 1)
                    OnReachMailboxTop();
            }
            // Waits until the cursor is on the bottom row and that row has been redrawn since the
            // last Send.
            if(Term.CurrentCursor.X != lastLine || !Term.Updated[lastLine])
                return;
            bool hasContinuation = false;
            int validRangeEndX = 0;
            Match resToBeCon = regex_ToBeContinued.Match(Term.GetLine(lastLine));
            bool succToBeCon = resToBeCon.Success;
            if (succToBeCon)
            {
                validRangeEndX = Character.GetStringLengthInTerm(resToBeCon.Groups[0].Value);
                hasContinuation = true;
            }
            // The mail prompt marks the last screen; when both bars match its length is the cursor
            // threshold.
            Match resMailOp=regex_MailOperationBar.Match(Term.GetLine(lastLine));
            bool succMailOp = resMailOp.Success;
            if (succMailOp)
            {
                validRangeEndX = Character.GetStringLengthInTerm(resMailOp.Groups[0].Value);
            }
            if (!(hasContinuation || succMailOp) || Term.CurrentCursor.Y < validRangeEndX)
                return;
            haveReadMail = true;

            // SendMail does nothing here, and other types leave the screen unchanged.
            Task.Type taskType = ActiveTask.TaskType;
            switch (taskType)
            {
                case Task.Type.DownloadMails:
                    JudgeMailType();
                    curMail.HtmlText = Term.ToHtml(0, lastLine-1);
                    curMail.PlainText = Term.ToText(0, lastLine - 1);
                    // On the last screen a normal mail older than StartFrom ends the download;
                    // otherwise it is kept and Up opens the previous mail. Forwarded posts and
                    // messages go back to the list so OnStateBackToMailbox can read sender, title
                    // and date there.
                    if (succMailOp)
                    {
                        if (curMail.Type == MailType.NormalMail)
                        {
                            // Equal times are kept; only a strictly earlier SendTime ends the
                            // walk.
                            if (curMail.SendTime.CompareTo((ActiveTask as DownloadMailsTask).StartFrom) < 0)
                            {
                                OnReachMailboxTop();
                                return;
                            }
                            mailsDownloaded.Add(curMail);
                            if (ItemDownloadedEventHandler != null)
                                ItemDownloadedEventHandler(this, new ItemDownloadedEventArgs(curMail));
                            Send(cmd_Up);
                        }
                        else
                        {
                            CurState = State.BackToMailbox;
                            Send(cmd_Left);
                        }
                    }
                    else if (hasContinuation)
                    {
                        CurState = State.ContinueReadMail;
                        Send(cmd_Down);
                    }
                    else
                        OnError(this, new InvalidOperationException("Bug found in BBS Client"));
                    break;
                // Reply: a normal mail matches on SendTime, Sender and Title; an earlier time
                // means the target is not in the mailbox. When the mail continues, each key is
                // doubled, such as "rr" or two Ups.
                case Task.Type.ReplyMail:
                    JudgeMailType();
                    ReplyMailTask replyMailTask = ActiveTask as ReplyMailTask;
                    if (curMail.Type == MailType.NormalMail)
                    {
                        int comparison = curMail.SendTime.CompareTo(replyMailTask.MailToReply.SendTime);
                        if (comparison < 0)
                        {
                            OnReachMailboxTop();
                            return;
                        }
                        else if (comparison == 0 && curMail.Sender == replyMailTask.MailToReply.Sender &&
                            curMail.Title == replyMailTask.MailToReply.Title)
                        {
                            CurState = State.PreReplyMail;
                            if(hasContinuation)
                                Send("rr");
                            else
                                Send("r");
                        }
                        else
                        {
                            if(hasContinuation)
                                Send(cmd_Up+cmd_Up);
                            else
                                Send(cmd_Up);
                        }
                    }
                    else
                    {
                        // Mails without a parsed header are compared by their first three rows
                        // against the stored PlainText split on newlines; a mismatch goes back to
                        // the list, and OnStateBackToMailbox opens the previous entry.
                        string[] storedLines = replyMailTask.MailToReply.PlainText.Split('\n');
                        if(storedLines[0]==Term.GetLine(0) && storedLines[1]==Term.GetLine(1) &&storedLines[2]==Term.GetLine(2))
                         {
                            CurState = State.PreReplyMail;
                            if(hasContinuation)
                                Send("rr");
                            else
                                Send("r");
                        }
                        else
                        {
                            CurState = State.BackToMailbox;
                            if(hasContinuation)
                                Send(cmd_Left+cmd_Left);
                            else
                                Send(cmd_Left);
                        }
                    }
                    break;
                case Task.Type.SendMail:
                    break;
                default:
                    return;
            }
        }
        /// <summary>
        /// Waits for the mailbox list with the cursor in column 1, reads the entry under the
        /// cursor, then opens the previous entry or ends at entry 1.
        /// </summary>
        private void OnStateBackToMailbox()
        {
            String statusBar = Term.GetLine(lastLine);
            String lineCursor = Term.GetLine(Term.CurrentCursor.X);
            if (!regex_StatusBar.Match(statusBar).Success)
                return;
            if(Term.CurrentCursor.Y != 1)
                return;

            //添加mailbox信息
            Match resMailInfo = regex_MailInfo.Match(lineCursor);

            // The list row supplies sender, title and date for mails whose header could not be
            // parsed.
            curMail.Sender = resMailInfo.Groups[2].Value;
            curMail.Title = resMailInfo.Groups[4].Value.TrimEnd();
            // A blank title becomes a single space, the same rule IsPostValid and JudgeMailType
            // apply.
            if (curMail.Title == "")
                curMail.Title = " ";
            // The list shows only month and day, so the parsed date is at midnight in the current
            // year, or in the year before when that would be still to come. AllowInnerWhite
            // accepts the padded day, as in "Mar  5".
            curMail.SendTime = DateTime.ParseExact(resMailInfo.Groups[3].Value,
                                        mailTimeFormat,
                                        formatProviderForDateTime,
                                        System.Globalization.DateTimeStyles.AllowInnerWhite);
            if (curMail.SendTime > DateTime.Now)
                curMail.SendTime = curMail.SendTime.AddYears(-1);
            if (ActiveTask.TaskType == Task.Type.DownloadMails)
            {
				DownloadMailsTask downloadMailTask = ActiveTask as DownloadMailsTask;
                // The list date is midnight, so one day is added before the comparison. A mail
                // listed on the StartFrom day gives the next midnight, which is not before
                // StartFrom, so it is kept at any StartFrom hour.
                if (curMail.SendTime.AddDays(1).CompareTo(downloadMailTask.StartFrom) >= 0)
                {
                    mailsDownloaded.Add(curMail);
                    if (ItemDownloadedEventHandler != null)
                        ItemDownloadedEventHandler(this, new ItemDownloadedEventArgs(curMail));
                }
            }

            // Entry 1 is the top of the list; any other entry moves up one and opens it in
            // ReadMail.
            int listIndex = int.Parse(resMailInfo.Groups[1].Value);
            if (listIndex == 1)
                OnReachMailboxTop();
            else
            {
                CurState = State.ReadMail;
                Send(cmd_Up + "\r");
            }
        }
        /// <summary>
        /// Mail version of the row-by-row scroll: each Down adds row lastLine - 1, and the mail
        /// prompt adds the final row before the mail is handled.
        /// </summary>
        private void OnStateContinueReadMail()
        {
            if (!Term.Updated[lastLine] || !Term.Updated[lastLine-1])
                return;
            if (Term.CurrentCursor.X != lastLine)
                return;
            bool hasContinuation = false;
            int validRangeEndX = 0;
            Match resToBeCon = regex_ToBeContinued.Match(Term.GetLine(lastLine));
            bool succToBeCon = resToBeCon.Success;
            if (succToBeCon)
            {
                validRangeEndX = Character.GetStringLengthInTerm(resToBeCon.Groups[0].Value);
                hasContinuation = true;
            }
            Match resMailOp = regex_MailOperationBar.Match(Term.GetLine(lastLine));
            bool succMailOp = resMailOp.Success;
            if (succMailOp)
            {
                validRangeEndX = Character.GetStringLengthInTerm(resMailOp.Groups[0].Value);
            }
            if (!(hasContinuation || succMailOp) || Term.CurrentCursor.Y < validRangeEndX)
                return;

            if (hasContinuation)
            {
                curMail.HtmlText += Term.ToHtml(lastLine - 1,lastLine - 1);
                curMail.PlainText += Term.ToText(lastLine - 1,lastLine - 1);
                Send(cmd_Down);
            }
            else if (succMailOp)
            {
                curMail.HtmlText += Term.ToHtml(lastLine - 1, lastLine - 1);
                curMail.PlainText += Term.ToText(lastLine - 1, lastLine - 1);
                // Normal mails are stored here; other kinds go back to the list to take their
                // header data from the entry row.
                if (curMail.Type == MailType.NormalMail)
                {
                    mailsDownloaded.Add(curMail);
                    if (ItemDownloadedEventHandler != null)
                        ItemDownloadedEventHandler(this, new ItemDownloadedEventArgs(curMail));

                    CurState = State.ReadMail;
                    Send(cmd_Up);
                }
                else
                {
                    CurState = State.BackToMailbox;
                    Send(cmd_Left);
                }
            }
        }
        /// <summary>
        /// Waits for the bottom row after the reply keys: a press-Enter prompt means the reply is
        /// refused, and the reply prompt means ReplyCommand can be sent.
        /// </summary>
        private void OnStatePreReplyMail()
        {
            if (!Term.Updated[lastLine] || Term.CurrentCursor.X != lastLine)
                return;
            string line = Term.GetLine(lastLine);
            // The task is failed while CurState is still PreReplyMail, so FinishCurrentTask does
            // not start the next task; OnStateToMainMenu does once the menu appears.
            if (regex_EnterContinue.Match(line).Success)
            {
                FinishCurrentTask(false, new InvalidOperationException("Unable to send mail"));
                CurState = State.ToMainMenu;
                Send('\r'+"qq" + configure.MailboxToMainMenu);
                return;
            }
            // Success is reported once the reply command and the way back to the main menu have
            // been sent.
            if (regex_Reply.Match(line).Success)
            {
                CurState = State.ToMainMenu;
                string cmd = (ActiveTask as ReplyMailTask).ReplyCommand + "qq" + configure.MailboxToMainMenu;
                Send(cmd);
                FinishCurrentTask(true);
            }
        }
        /// <summary>
        /// Shared by every path back to the menu: when the menu is recognised, CurState becomes
        /// MainMenu and the next queued task starts.
        /// </summary>
        private void OnStateToMainMenu()
        {
            string lastLine = Term.GetLine(Term.RowNum - 1);
            if (regex_StatusBar.Match(lastLine).Success)
            {
                // The extra check on row RowNum - 2 requires a menu redrawn after the last Send,
                // so a menu still on screen from before the commands is not taken as the arrival.
                string firstLine = Term.GetLine(0);
                if (firstLine.Contains("主选单") && Term.CurrentCursor.X == 1 &&
                    Term.Updated[Term.RowNum - 2])
                {
                    CurState = State.MainMenu;
                    OperateOnMainMenu();
                }
            }
        }

        /// <summary>
        /// Reads the option screen from fixed rows: lastLine - 2 for messages from everyone, row 6
        /// for friends, row 12 for the message board option.
        /// </summary>
        private void OnStateSetMessageOption()
        {
            // All three bottom rows must be redrawn before the rows are read.
            if (!Term.Updated[lastLine]
               || !Term.Updated[lastLine - 2]
               || !Term.Updated[lastLine - 1])
                return;
            Match resAll = regex_AcceptMsgsFromAll.Match(Term.GetLine(lastLine - 2));
            Match resAFriends = regex_AcceptMsgsFromAFriends.Match(Term.GetLine(6));
            string cmd = "";
            // A failed match gives an empty group, which counts as on because only "OFF" counts as
            // off.
            bool curAll = resAll.Groups[1].Value != "OFF";
            bool curFriends = resAFriends.Groups[1].Value != "OFF";
            SetMessageOptionTask task = ActiveTask as SetMessageOptionTask;
            // A toggle key is added only for a value that differs from AcceptMessages. With
            // AcceptMessages false, P ON and Q OFF, only "p\r" is added.
            if (curAll != task.AcceptMessages)
                cmd += "p\r";
            if (curFriends != task.AcceptMessages)
                cmd += "q\r";
            // The message board option is switched off whenever it shows ON.
            Match resMB = regex_MessageBoard.Match(Term.GetLine(12));
            if (resMB.Success&&"ON".Equals(resMB.Groups[1].Value))
                cmd += "w\r";
            // The keys that leave the option screen go last; success is reported once everything
            // is sent.
            cmd += "`\r\re\r";
            CurState = State.ToMainMenu;
            Send(cmd);
            FinishCurrentTask(true);
        }

        /// <summary>
        /// Waits until row 2 shows the save-to-outbox option, turns it on if it is not ON, and
        /// leaves the screen.
        /// </summary>
        private void OnStateSetMailboxOption()
        {
            if (!Term.Updated[lastLine] || !Term.Updated[2])
                return;
            // An unmatched row only means the screen is not drawn yet; the handler runs again on
            // the next packet.
            Match res = regex_SaveSentMailsToOutbox.Match(Term.GetLine(2));
            if (!res.Success)
                return;
            string cmd = "";
            if ("ON" != res.Groups[1].Value)
                cmd += "a\r";
            cmd += "d\re";
            CurState = State.ToMainMenu;
            Send(cmd);
            FinishCurrentTask(true);
        }
        
        ///<summary>
        ///依据正则表达式判断是否为转贴文
        ///</summary>
        private void JudgeMailType()
        {
            // Header rows 0 to 2 decide the type: sender, title and time lines make a NormalMail
            // with those fields parsed; a post header makes a ForwardedPost; anything else is a
            // Message.
            Match senderMatch = regex_Mail_Sender.Match(Term.GetLine(0));
            Match titleMatch = regex_Post_Title.Match(Term.GetLine(1));
            Match timeMatch = regex_Post_Time.Match(Term.GetLine(2));
            if (senderMatch.Success && titleMatch.Success && timeMatch.Success)
            {
                curMail = new Mail(MailType.NormalMail);
                curMail.Host = Host;
                curMail.Sender = senderMatch.Groups[1].Value;
                curMail.Title = titleMatch.Groups[1].Value.TrimEnd();
                if (curMail.Title == "")
                    curMail.Title = " ";
                curMail.SendTime = DateTime.ParseExact(timeMatch.Groups[2].Value,
                                                        dateTimeFormat,
                                                        formatProviderForDateTime,
                                                        System.Globalization.DateTimeStyles.AllowInnerWhite);
            }
            else if (IsPostValid())
            {
                // IsPostValid, called in the condition above, also replaces curPost as a side
                // effect.
                curMail = new Mail(MailType.ForwardedPost);
                curMail.Host = Host;
            }
            else
            {
                curMail = new Mail(MailType.Message);
                curMail.Host = Host;
            }
            // Every mail kind gets the logged-in name as receiver.
            curMail.Receiver = id;
        }
        /// <summary>
        /// 为了提高灵活性，每时每刻均需要判断当前状态
        /// </summary>
        private void CheckState()
        {
            //如果Term需要更新的位置都已经更新
            if (needUpdate != null)
            {
                // A negative offset is added to RowNum, so -1 is the status bar and -2 the row
                // above it. Any row not yet redrawn stops the check, and needUpdate stays set for
                // the next packet.
                foreach (int i in needUpdate)
                {
                    int row = i;
                    if (i < 0)
                        row += Term.RowNum;
                    if (!Term.Updated[row])
                        return;
                }
                // Cleared only after all rows passed, so the wait applies once per command.
                needUpdate = null;
            }
            // Handlers run on every packet and read the whole screen each time, so they must do
            // nothing until the screen they expect is complete.
            switch (CurState)
            {
                case State.Login:
                    OnStateLogin();
                    break;
                case State.EnteringBoard:
                    OnStateEnteringBoard();
                    break;
                case State.PreCreatePost:
                    OnStatePreCreatePost();
                    break;
                case State.EnteringHelpPage:
                    OnStateEnteringHelpPage();
                    break;
                case State.EnteringSearchMode:
                    OnStateEnteringSearchMode();
                    break;
                case State.SearchMode:
                    OnStateSearchMode();
                    break;
                case State.ReadPost:
                    OnStateReadPost();
                    break;
                case State.ToBoardAfterWrongPost:
                    OnStateToBoardAfterWrongPost();
                    break;
                case State.ContinueReadPost:
                    OnStateContinueReadPost();
                    break;
                case State.PreReplyPost:
                    OnStatePreReplyPost();
                    break;
                case State.PreSendMail:
                    OnStatePreSendMail();
                    break;
                case State.EnteringMailbox:
                    OnStateEnteringMailbox();
                    break;
                case State.ReadMail:
                    OnStateReadMail();
                    break;
                case State.ContinueReadMail:
                    OnStateContinueReadMail();
                    break;
                case State.BackToMailbox:
                    OnStateBackToMailbox();
                    break;
                case State.PreReplyMail:
                    OnStatePreReplyMail();
                    break;
                case State.ToMainMenu:
                    OnStateToMainMenu();
                    break;
                case State.SetMessageOption:
                    OnStateSetMessageOption();
                    break;
                case State.SetMailboxOption:
                    OnStateSetMailboxOption();
                    break;
            }
        }
        
        /// <summary>
        /// Reaching the first mail ends a download with success and a reply with failure, then
        /// returns to the main menu. The task is finished before CurState changes, so
        /// FinishCurrentTask does not start the next one early.
        /// </summary>
        private void OnReachMailboxTop()
        {
            if (ActiveTask.TaskType == Task.Type.DownloadMails)
            {
                FinishCurrentTask(true);
                CurState = State.ToMainMenu;
                Send("qq" + configure.MailboxToMainMenu);
            }
            else if (ActiveTask.TaskType == Task.Type.ReplyMail)
            {
                FinishCurrentTask(false, new InvalidOperationException("The mail you replied does not exist"));
                CurState = State.ToMainMenu;
                Send("qq" + configure.MailboxToMainMenu);
            }
            else
                OnError(this, new InvalidOperationException("Bug found in BBS Client"));
        }
        
        /// <summary>
        /// Post counterpart: a download ends with success and a reply fails; three q presses leave
        /// the post, the search list and the board view before the host's board-to-menu command.
        /// </summary>
        private void OnReachPostListTop()
        {
            if (ActiveTask.TaskType == Task.Type.DownloadPosts)
            {
                FinishCurrentTask(true);
                CurState = State.ToMainMenu;
                Send("qqq" + configure.BoardToMainMenu);
            }
            else if (ActiveTask.TaskType == Task.Type.ReplyPost)
            {
                FinishCurrentTask(false, new InvalidOperationException("The post to reply does not exist, or has been retitled"));
                CurState = State.ToMainMenu;
                Send("qqq" + configure.BoardToMainMenu);
            }
            else
                OnError(this, new InvalidOperationException("Bug found in BBS Client"));
        }
        ///<summary>
        ///判断当前帖子是否符合任务要求
        ///</summary>
        private bool IsPostValid()
        {
            // Builds curPost from header rows 0 to 2 (author and board, title, time) and leaves
            // curPost null if any row does not match.
            curPost = new Post();
			curPost.Host=Host;
            // Row 0 holds the author and the board, groups 1 and 2 of regex_Post_Author.
            string line = Term.GetLine(0);
            Match res = regex_Post_Author.Match(line);
            if (!res.Success)
            {
                curPost = null;
                return false;
            }
            curPost.Author = res.Groups[1].Value;
            curPost.Board = res.Groups[2].Value;
            line = Term.GetLine(1);
            res = regex_Post_Title.Match(line);
            if (!res.Success)
            {
                curPost = null;
                return false;
            }
            curPost.Title = res.Groups[1].Value.TrimEnd();
            if (curPost.Title == "")
                curPost.Title = " ";
            // Row 2 holds the time; only the part after the weekday is parsed, with
            // AllowInnerWhite accepting a space-padded day.
            line = Term.GetLine(2);
            res = regex_Post_Time.Match(line);
            if (!res.Success)
            {
                curPost = null;
                return false;
            }
            curPost.PostTime = DateTime.ParseExact(res.Groups[2].Value,
                                                    dateTimeFormat,
                                                    formatProviderForDateTime,
                                                    System.Globalization.DateTimeStyles.AllowInnerWhite);

            return true;
        }
        /// <summary>
        /// Every keystroke goes out through here, so each command restarts the timeout and resets
        /// the Terminal's update flags.
        /// </summary>
        private void Send(string content)
        {
            // A one-shot 60-second deadline; OnReceiveData stops it when the next packet arrives.
            receiveExpireTimer.Change(60000, Timeout.Infinite);
            lastSent = content;
            //需要更新未更新标志的提前更新，防止反应不过来 
            Term.ClearUpdateFlag();
            // Locked on the communicator so a Send cannot overlap Disconnect.
            Monitor.Enter(communicator);
            communicator.Send(content);
            Monitor.Exit(communicator);
        }
    }
}
