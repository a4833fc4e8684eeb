/*
 * Holds one board post and converts between it and the host's IMessage. The IMessage constructor
 * copies the header fields and the HTML body, and copies PlainText only when that field exists.
 * ToMessage goes the other way, using Board as the Category and a hash of the header text as the
 * message id. Host is set by neither.
 */
using System;

namespace TalnoMex.iHunter.Plugins.BBS
{
    /// <summary>
    /// A post read from a board: its header fields and the screen text. As a message its category
    /// is the board.
    /// </summary>
    public class Post
    {
        public string Author
        {
            get;
            set;
        }

        public string Board
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public DateTime PostTime
        {
            get;
            set;
        }

        public string PlainText
        {
            get;
            set;
        }

        public string HtmlText
        {
            get;
            set;
        }

        public BbsHost Host
        {
            get;
            set;
        }

        public Post()
        {
        }

        /// <summary>
        /// PlainText stays null when the message has no PlainText field.
        /// </summary>
        public Post(IMessage msg)
        {
            this.Author = msg.Author;
            this.Board = msg.Category;
            this.Title = msg.Title;
            this.PostTime = msg.PublishTime;
            this.HtmlText = msg.Content;
            if (msg.CustomFields.ContainsKey("PlainText"))
            {
                this.PlainText = msg.CustomFields["PlainText"];
            }
        }

        public IMessage ToMessage()
        {
            // As for mails, the identity is hashed from the header fields only.
            string rawText = string.Format("Author: {0}\nBoard: {1}\nTitle: {2}\nTime: {3}", Author, Board, Title, PostTime);
            // The id depends only on author, board, title and time. The same post read twice gets
            // the same id, and a changed body does not change it.
            Message msg = new Message(Guid.Empty, rawText.GetHashCode());
            msg.Author = Author;
            msg.Content = HtmlText;
            // Update time and publish time are both PostTime.
            msg.UpdateTime = msg.PublishTime = PostTime;
            msg.Title = Title;
            msg.Category = Board;
            // This is written even when null, so a message from here always has the PlainText key
            // that the IMessage constructor looks for.
            msg.CustomFields["PlainText"] = PlainText;
            msg.ViewerGuid = new Guid("751B6808-5676-43b6-B9B7-B167CF9743F4");
            msg.EditorGuid = BbsItemEditorProvider.Guid;
            return msg;
        }
    }
}
