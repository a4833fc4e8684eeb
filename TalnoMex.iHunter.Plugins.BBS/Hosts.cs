/*
 * Holds per-host scripts for driving a text BBS. Each script has keystroke strings that move
 * between the main menu, boards and mailboxes or wrap the sending of a mail, a regex that
 * recognises the mailbox entry screen, and a list of prompts paired with the keys that answer
 * them. Each host type has a subclass that sets every property in its constructor, and the factory
 * picks the subclass from a HostType. The properties can't be set from outside the hierarchy, but
 * anyone holding the Questions list can still change its contents.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TalnoMex.iHunter.Plugins.BBS
{
    public enum HostType
    {
        Net9, SMTH
    }

    /// <summary>
    /// Pairs a prompt pattern with the text to send when that prompt appears. The constructor
    /// compiles the pattern, so an invalid pattern throws there.
    /// </summary>
    public class ExceptionalQuestion
    {
        public Regex Question
        {
            get;
            private set;
        }

        public string Operation
        {
            get;
            private set;
        }

        public ExceptionalQuestion(string pattern, string operation)
        {
            this.Question = new Regex(pattern);
            this.Operation = operation;
        }
    }

    /// <summary>
    /// Base for host scripts; its properties stay null until a subclass constructor sets them.
    /// </summary>
    abstract class HostConfigure
    {
        public List<ExceptionalQuestion> Questions
        {
            get;
            protected set;
        }

        public string MainMenuToBoard
        {
            get;
            protected set;
        }

        public string BoardToMainMenu
        {
            get;
            protected set;
        }

        public string MainMenuToMailbox
        {
            get;
            protected set;
        }

        public string MainMenuToSentMailbox
        {
            get;
            protected set;
        }

        public string MailboxToMainMenu
        {
            get;
            protected set;
        }

        public string PreSendMailCommand
        {
            get;
            protected set;
        }

        public string PostSendMailCommand
        {
            get;
            protected set;
        }

        public Regex MailboxEntry
        {
            get;
            protected set;
        }

    }

    class SmthHostConfigure : HostConfigure
    {
        public SmthHostConfigure()
        {
            // \r stands for Enter between keystrokes, so "m\rr\r" sends m, Enter, r, Enter.
            this.MainMenuToMailbox = "m\rr\r";
            this.MainMenuToSentMailbox = "m\rp\r";
            this.BoardToMainMenu = "qq";
            this.MailboxToMainMenu = "qe";
            this.MainMenuToBoard = "x\rs";
            this.PreSendMailCommand = "m\rs\r";
            this.PostSendMailCommand = "e";
            this.MailboxEntry = new Regex("M\\)\\s+信件处理");

            this.Questions = new List<ExceptionalQuestion>();
            this.Questions.Add(new ExceptionalQuestion("请输入编号，回车忽略:", "1\r"));
            this.Questions.Add(new ExceptionalQuestion("如何处理以上密码输入错误记录", "y\r"));
            // The pattern has no anchors, and .* lets any text sit between its two fixed parts.
            this.Questions.Add(new ExceptionalQuestion("下面还有喔.*开头末尾", "q"));
            this.Questions.Add(new ExceptionalQuestion("按.*RETURN.*继续", "\r"));
            this.Questions.Add(new ExceptionalQuestion("上次连线时间为", "\r"));
            this.Questions.Add(new ExceptionalQuestion("按任何键继续", "\r"));
            this.Questions.Add(new ExceptionalQuestion("按任意键继续", "\r"));
        }
    }

    class Net9HostConfigure : HostConfigure
    {
        public Net9HostConfigure()
        {
            // Uses the same command strings as the SMTH host except MainMenuToBoard, which starts
            // with b instead of x.
            this.MainMenuToMailbox = "m\rr\r";
            this.MainMenuToSentMailbox = "m\rp\r";
            this.BoardToMainMenu = "qq";
            this.MailboxToMainMenu = "qe";
            this.MainMenuToBoard = "b\rs";
            this.PreSendMailCommand = "m\rs\r";
            this.PostSendMailCommand = "e";
            // This is a verbatim string, so the backslashes reach the regex and match a literal
            // parenthesis on each side of M.
            this.MailboxEntry = new Regex(@"\(M\)ail\s*处理信笺");

            this.Questions = new List<ExceptionalQuestion>();
            // Only the first two questions differ from the SMTH host; the last five patterns and
            // their answers are the same.
            this.Questions.Add(new ExceptionalQuestion("你同时上线的窗口数过多，是否踢出本ID其它窗口", "y\r"));
            this.Questions.Add(new ExceptionalQuestion("您要删除以上密码输入错误的记录吗", "y\r"));
            this.Questions.Add(new ExceptionalQuestion("下面还有喔.*开头末尾", "q"));
            this.Questions.Add(new ExceptionalQuestion("按.*RETURN.*继续", "\r"));
            this.Questions.Add(new ExceptionalQuestion("上次连线时间为", "\r"));
            this.Questions.Add(new ExceptionalQuestion("按任何键继续", "\r"));
            this.Questions.Add(new ExceptionalQuestion("按任意键继续", "\r"));

        }
    }

    static class HostConfigureFactory
    {
        public static HostConfigure GetHostConfigure(HostType type)
        {
            switch (type)
            {
                case HostType.Net9:
                    
                    return new Net9HostConfigure();
                case HostType.SMTH:
                // Any value other than Net9, including an out-of-range cast, gets the SMTH
                // configuration.
                default:
                    return new SmthHostConfigure();
            }
        }
    }

}
