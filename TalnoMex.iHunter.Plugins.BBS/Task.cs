/*
 * Plain task objects describing operations on a BBS: posting, replying, fetching posts or mail,
 * sending mail, changing options and logging out. Each subclass constructor sets the protected
 * TaskType, so a consumer can switch on it and cast to the matching subclass to read its fields.
 * Some subclasses also build text from their fields. ReplyPostTask and DownloadPostsTask build a
 * filter expression joined with && in SearchCommand. The reply tasks build ReplyCommand, a string
 * of carriage returns and a Ctrl+W control string wrapped around the title and body.
 */
using System;

namespace TalnoMex.iHunter.Plugins.BBS
{
    /// <summary>
    /// Base for every task; the protected constructor and protected setter mean only subclasses
    /// create tasks and set their type.
    /// </summary>
    public abstract class Task
    {
        public enum Type
        {
            None,

            /// <summary>
            /// 发主题
            /// </summary>
            CreateThread,

            /// <summary>
            /// 回复主题
            /// </summary>
            ReplyPost,

            /// <summary>
            /// 抓主题
            /// </summary>
            DownloadPosts,

            /// <summary>
            /// 抓信件
            /// </summary>
            DownloadMails,

            /// <summary>
            /// 发信
            /// </summary>
            SendMail,

            /// <summary>
            /// 回复信件
            /// </summary>
            ReplyMail,

            /// <summary>
            /// 设置接收信件选项
            /// </summary>
            SetMessageOption,

            /// <summary>
            /// 设置信箱选项
            /// </summary>
            SetMailboxOption,

            /// <summary>
            /// 退出BBS
            /// </summary>
            Logout,
        };

        /// <summary>
        /// Stays at None, the enum's default, unless a subclass constructor assigns it; every
        /// subclass here does.
        /// </summary>
        public Type TaskType
        {
            get;
            protected set;
        }

        protected Task()
        {
        }
    }

    public class CreateThreadTask : Task
    {
        public String Board
        {
            get;
            set;
        }

        public String Title
        {
            get;
            set;
        }

        public String Content
        {
            get;
            set;
        }

        public CreateThreadTask(String board, String title, String content)
            : base()
        {
            TaskType = Type.CreateThread;
            Board = board;
            Title = title;
            Content = content;
        }
    }

    public class ReplyPostTask : Task
    {
        public String Board
        {
            get;
            set;
        }

        public Post PostToReply
        {
            get;
            set;
        }

        public String ReplyTitle
        {
            get;
            set;
        }

        public String ReplyContent
        {
            get;
            set;
        }

        /// <summary>
        /// Needs a non-null PostToReply with non-null Author and Title. It starts with an author
        /// equality test and adds one sub test for each title fragment. Example: author x and title
        /// He said "hi" give author=='x'&amp;&amp;sub('He said ',title)&amp;&amp;sub('hi',title).
        /// </summary>
        public String SearchCommand
        {
            get
            {
                String retVal = "";
                retVal = "author=='" + PostToReply.Author + "'";

                // Splitting on double and single quotes keeps quote characters out of the
                // single-quoted literals built below.
                String[] splitted = PostToReply.Title.Split(new char[] { '"', '\'' }, StringSplitOptions.RemoveEmptyEntries);
                // An empty title, or one made only of quotes, leaves no fragments, so only the
                // author clause is returned.
                if (splitted != null && splitted.Length > 0)
                {
                    foreach (String split in splitted)
                    {
                        retVal += String.Format("&&sub('{0}',title)", split);
                    }
                }
                return retVal;
            }
        }

        public String ReplyCommand
        {
            get
            {
                // The format indexes are out of order. The title ({2}) comes first after "T" and a
                // carriage return, then two carriage returns, then the content ({0}), the Ctrl+W
                // string ({1}) and a final carriage return.
                return String.Format("T\r{2}\r\r{0}{1}\r", ReplyContent, Character.GetControlString(System.Windows.Forms.Keys.W, System.Windows.Forms.Keys.Control), ReplyTitle);
            }
        }
        public ReplyPostTask(String board, Post post, String reTitle, String reContent)
            : base()
        {
            TaskType = Type.ReplyPost;
            Board = board;
            PostToReply = post;
            ReplyTitle = reTitle;
            ReplyContent = reContent;
        }
    }

    public class ReplyMailTask : Task
    {
        public Mail MailToReply
        {
            get;
            set;
        }

        public String ReplyTitle
        {
            get;
            set;
        }

        public String ReplyContent
        {
            get;
            set;
        }

        public String ReplyCommand
        {
            get
            {
                // Same shape as the post reply, but the arguments are in positional order and
                // three carriage returns follow the Ctrl+W string instead of one.
                return String.Format("T\r{0}\r\r{1}{2}\r\r\r", ReplyTitle, ReplyContent, Character.GetControlString(System.Windows.Forms.Keys.W, System.Windows.Forms.Keys.Control));
            }
        }
        public ReplyMailTask(Mail mail, String title, String content)
            : base()
        {
            TaskType = Type.ReplyMail;
            MailToReply = mail;
            ReplyTitle = title;
            ReplyContent = content;
        }
    }

    public class SendMailTask : Task
    {
        public String Receiver
        {
            get;
            set;
        }

        public String Title
        {
            get;
            set;
        }

        public String Content
        {
            get;
            set;
        }

        public SendMailTask(String receiver, String title, String content)
            :base()
        {
            TaskType = Type.SendMail;
            Receiver = receiver;
            Title = title;
            Content = content;
        }
    }

    public class DownloadMailsTask : Task
    {
        /// <summary>
        /// Chooses which mailbox the download reads: received mail or sent mail.
        /// </summary>
        public enum MailFolder
        {
            Inbox,
            Outbox
        }
        public DateTime StartFrom
        {
            get;
            set;
        }

        public MailFolder Folder
        {
            get;
            set;
        }

        public DownloadMailsTask(DateTime time, MailFolder folder)
        {
            TaskType = Type.DownloadMails;
            StartFrom = time;
            Folder = folder;
        }
    }

    public class DownloadPostsTask : Task
    {
        /// <summary>
        /// Three-way filter. NotCare adds no clause to SearchCommand, Yes adds the plain test and
        /// No adds its negation.
        /// </summary>
        public enum Option
        {
            /// <summary>
            /// 不关心
            /// </summary>
            NotCare,

            /// <summary>
            ///  必须
            /// </summary>
            Yes,

            /// <summary>
            ///  不能
            /// </summary>
            No
        }
        /// <summary>
        /// In SearchCommand, M, G and B become the terms m, g and b, MorG becomes (m||g), and
        /// NotCare adds nothing.
        /// </summary>
        public enum SignOption
        {
            /// <summary>
            /// 不管
            /// </summary>
            NotCare,

            /// <summary>
            /// 必须是精华区文章
            /// </summary>
            M,

            /// <summary>
            /// 必须是G优区文章
            /// </summary>
            G,

            /// <summary>
            /// 必须是保留文章
            /// </summary>
            B,

            /// <summary>
            /// 必须是精华区或G优区文章
            /// </summary>
            MorG
        }
        public String Board
        {
            get;
            set;
        }

        /// <summary>
        /// 主题要包含这个字眼
        /// </summary>
        public String Title
        {
            get;
            set;
        }

        /// <summary>
        /// 发文人必须是这个人
        /// </summary>
        public String Author
        {
            get;
            set;
        }

        /// <summary>
        /// 文章的标记
        /// </summary>
        public SignOption Sign
        {
            get;
            set;
        }

        /// <summary>
        /// 文章有没有附件
        /// </summary>
        public Option Attach
        {
            get;
            set;
        }

        /// <summary>
        /// 文章有没有被阅读
        /// </summary>
        public Option Unread
        {
            get;
            set;
        }

        /// <summary>
        /// 文章在这个时间之后到现在的文章。
        /// </summary>
        public DateTime StartFrom
        {
            get;
            set;
        }

        /// <summary>
        /// 文章是不是原始发帖
        /// </summary>
        public Option OriginalPost
        {
            get;
            set;
        }

        /// <summary>
        /// Example: empty author and title, Sign MorG, Unread Yes and the rest NotCare give
        /// len(author)&gt;0&amp;&amp;(m||g)&amp;&amp;unread.
        /// </summary>
        public String SearchCommand
        {
            get
            {
                String retVal = "";
                // A missing author still yields the len(author)>0 term. The expression therefore
                // always has a first term, so every later clause can start with &&.
                if (Author == null || Author == "")
                {
                    retVal = "len(author)>0";
                }
                else
                {
                    retVal = "author=='" + Author + "'";

                }

                if (Title != null && "" != Title)
                {
                    // Title fragments are split on quotes, as in ReplyPostTask, and each becomes
                    // its own sub test, so a post must match all of them.
                    String[] splitted = Title.Split(new char[] { '"', '\'' }, StringSplitOptions.RemoveEmptyEntries);
                    if (splitted != null && splitted.Length > 0)
                    {
                        foreach (String split in splitted)
                        {
                            retVal += String.Format("&&sub('{0}',title)", split);
                        }
                    }
                }

                // SignOption.NotCare has no case and adds nothing.
                switch (Sign)
                {
                    case SignOption.M:
                        retVal += "&&m";
                        break;
                    case SignOption.G:
                        retVal += "&&g";
                        break;
                    case SignOption.B:
                        retVal += "&&b";
                        break;
                    case SignOption.MorG:
                        retVal += "&&(m||g)";
                        break;
                }

                // Yes requires the sub test on 'Re: ' to differ from 1, and No requires it to
                // equal 1; NotCare adds no clause.
                if (OriginalPost == Option.Yes)
                {
                    retVal += "&&(sub('Re: ',title)!=1)";
                }
                else if (OriginalPost == Option.No)
                {
                    retVal += "&&(sub('Re: ',title)==1)";
                }

                if (Unread == Option.Yes)
                {
                    retVal += "&&unread";
                }
                else if (Unread == Option.No)
                {
                    retVal += "&&(!unread)";
                }

                if (Attach == Option.Yes)
                {
                    retVal += "&&attach";
                }
                else if (Attach == Option.No)
                {
                    retVal += "&&(!attach)";
                }

                return retVal;
            }
        }
        /// <summary>
        /// Shared by both constructors so each property is set in one place. StartFrom is stored
        /// here but plays no part in SearchCommand.
        /// </summary>
        private void Init(String board, DateTime start, String title, String author, Option origPost, SignOption sign, Option attach, Option unread)
        {
            TaskType = Type.DownloadPosts;
            Board = board;
            Title = title;
            Author = author;
            Sign = sign;
            OriginalPost = origPost;
            Attach = attach;
            Unread = unread;
            StartFrom = start;
        }
        /// <summary>
        /// Empty title and author and NotCare everywhere make SearchCommand return just
        /// len(author)&gt;0.
        /// </summary>
        public DownloadPostsTask(String board, DateTime startTime)
        {
            Init(board, startTime, "", "", Option.NotCare, SignOption.NotCare, Option.NotCare, Option.NotCare);
        }
        public DownloadPostsTask(String board, DateTime start, String title, String author, Option origPost, SignOption sign, Option attach, Option unread)
        {
            Init(board, start, title, author, origPost, sign, attach, unread);
        }
    }

    public class SetMessageOptionTask : Task
    {
        /// <summary>
        /// Carries the desired message setting as given; the task holds no other state.
        /// </summary>
        public Boolean AcceptMessages
        {
            get;
            set;
        }
        public SetMessageOptionTask(Boolean acceptMsg)
        {
            TaskType = Type.SetMessageOption;
            AcceptMessages = acceptMsg;
        }
    }

    public class SetMailboxOptionTask : Task
    {
        /// <summary>
        /// Has no setter and always returns true, so this task only ever asks for sent mail to be
        /// kept.
        /// </summary>
        public Boolean SaveSentItemsToOutbox
        {
            get
            {
                return true;
            }
        }
        public SetMailboxOptionTask()
        {
            TaskType = Type.SetMailboxOption;
        }
    }

    /// <summary>
    /// Carries nothing but its type.
    /// </summary>
    public class LogoutTask : Task
    {
        public LogoutTask()
        {
            TaskType = Type.Logout;
        }
    }
}
