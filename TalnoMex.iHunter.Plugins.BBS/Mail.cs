/*
 * Holds one BBS mail and converts it to and from the generic message model. ToMessage maps the
 * sender to the author, the HTML text to the content and the send time to both the publish and
 * update times, and it stores the plain text and the mail type as strings in custom fields. The
 * IMessage constructor reads the same fields back. The type strings written in ToMessage are the
 * ones the reading constructor matches, so the two must change together. Host is not carried
 * through either conversion.
 */
using System;

namespace TalnoMex.iHunter.Plugins.BBS
{
    public class Mail
    {
		public static string MailCategory
		{
			get { return "BBS Mail"; }
		}

        public string Sender
        {
            get;
            set;
        }

        public string Receiver
        {
            get;
            set;
        }

        public DateTime SendTime
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public MailType Type
        {
            get;
            // Outside subclasses, Type is set only through the constructors.
            protected set;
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

        #region extended properties 

        public BbsHost Host
        {
            get;
            set;
        }

        #endregion 


        public Mail(MailType type)
        {
            Type = type;
        }

        public IMessage ToMessage()
        {
            // The message id is the hash of this header text, so mails with the same sender,
            // receiver, title and time get the same id.
            string rawText = string.Format("Sender: {0}\nReceiver: {1}\nTitle: {2}\nTime: {3}", Sender, Receiver, Title, SendTime);
            Message msg = new Message(Guid.Empty, rawText.GetHashCode());
            msg.Author = Sender;
            msg.Content = HtmlText;
            msg.UpdateTime = msg.PublishTime = SendTime;
            msg.Title = Title;
            msg.Category = MailCategory;
            msg.Receiver = Receiver;            
            // custom data
            msg.CustomFields["PlainText"] = PlainText;
            // NormalMail is the fallback, so any type other than Message or ForwardedPost is
            // written as NormalMail.
            string typeString = "NormalMail";
            if (Type == MailType.Message)
            {
                typeString = "Message";
            }
            else if (Type == MailType.ForwardedPost)
            {
                typeString = "ForwardedPost";
            }
            msg.CustomFields["MailType"] = typeString;
            // viewer 
            msg.ViewerGuid = new Guid("751B6808-5676-43b6-B9B7-B167CF9743F4");
            msg.EditorGuid = BbsItemEditorProvider.Guid;
            return msg;
        }

        public Mail()
        {

        }

        public Mail(IMessage msg)
        {
            this.Sender = msg.Author;
            this.HtmlText = msg.Content;
            // PlainText stays null when the field is absent, while MailType below is read without
            // a check.
            if (msg.CustomFields.ContainsKey("PlainText"))
            {
                this.PlainText = msg.CustomFields["PlainText"];
            }
            this.SendTime = msg.PublishTime;
            this.Title = msg.Title;
            this.Receiver = msg.Receiver;
            string typeString = msg.CustomFields["MailType"];
            if (typeString.Equals("NormalMail"))
            {
                Type = MailType.NormalMail;
            }
            else if (typeString.Equals("ForwardedPost"))
            {
                Type = MailType.ForwardedPost;
            }
            else
            {
                // Any string other than NormalMail or ForwardedPost, including Message, maps to
                // Message.
                Type = MailType.Message;
            }
        }
    }
}
