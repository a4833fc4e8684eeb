using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace TalnoMex.iHunter.Plugins.BBS
{
    /// <summary>
    /// One account on one board host, reached through a BbsClient. Its settings are the XML that
    /// BbsChannelConfigureControl writes (see the constructor).
    /// </summary>
    public class BbsChannel : IChannel
    {
        private DataSet dataSet;
        private BbsHost host;
        private List<string> boards;
        private BbsClient client;

        // <BbsChannel><HostType>SMTH</HostType><HostAddress>127.0.0.1</HostAddress><Port>23</Port>
        //   <ConnectionType>Telnet</ConnectionType><Username>a</Username><Password>b</Password>
        //   <Boards><Board>Test</Board>...</Boards></BbsChannel>
        // HostType and ConnectionType are named as in their enums.
        public BbsChannel(string settings, DataSet dataSet)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(settings);
            XmlElement root = doc.DocumentElement;
            this.host = new BbsHost();
            this.host.HostType = (HostType)Enum.Parse(typeof(HostType), root["HostType"].InnerText);
            this.host.HostAddress = root["HostAddress"].InnerText;
            this.host.Port = int.Parse(root["Port"].InnerText);
            this.host.ConnectionType = (ConnectionType)Enum.Parse(typeof(ConnectionType), root["ConnectionType"].InnerText);
            this.host.Username = root["Username"].InnerText;
            this.host.Password = root["Password"].InnerText;
            this.boards = new List<string>();
            foreach (XmlElement board in root["Boards"].GetElementsByTagName("Board"))
            {
                this.boards.Add(board.InnerText);
            }
            this.dataSet = dataSet;
            this.client = new BbsClient(this.host);
            this.client.ErrorHandler += new PluginErrorEventHandler(this.client_ErrorHandler);
        }

        private void client_ErrorHandler(object sender, PluginErrorEventArgs e)
        {
            if (ErrorOccur != null)
            {
                ErrorOccur(this, e);
            }
        }

        #region IChannel Members

        /// <summary>
        /// The inbox mails, then the posts of each board, from startTime on. The board is read up
        /// to now, so endTime is not used.
        /// </summary>
        public IEnumerable<IMessage> DownloadMessages(DateTime startTime, DateTime endTime, string attachmentDirectoryPath)
        {
            foreach (Mail mail in this.client.DownloadMails(new DownloadMailsTask(startTime, DownloadMailsTask.MailFolder.Inbox)))
            {
                yield return mail.ToMessage();
            }
            foreach (string board in this.boards)
            {
                foreach (Post post in this.client.DownloadPosts(new DownloadPostsTask(board, startTime)))
                {
                    yield return post.ToMessage();
                }
            }
        }

        /// <summary>
        /// A single post or mail cannot be read again on its own, so nothing new comes back.
        /// </summary>
        public IEnumerable<IMessage> UpdateMessage(IMessage message)
        {
            return new IMessage[0];
        }

        public bool DownloadAttachment(IAttachment attachment)
        {
            return false;
        }

        /// <summary>
        /// A message in the mail category goes to its receiver as a mail; any other starts a thread
        /// on the board its category names.
        /// </summary>
        public bool SendMessage(IMessage message)
        {
            if (Mail.MailCategory.Equals(message.Category))
            {
                return this.client.SendMail(new SendMailTask(message.Receiver, message.Title, message.Content));
            }
            return this.client.CreateThread(new CreateThreadTask(message.Category, message.Title, message.Content));
        }

        public bool ReplyMessage(IMessage original, IMessage reply)
        {
            if (Mail.MailCategory.Equals(original.Category))
            {
                return this.client.ReplyMail(new ReplyMailTask(new Mail(original), reply.Title, reply.Content));
            }
            return this.client.ReplyPost(new ReplyPostTask(original.Category, new Post(original), reply.Title, reply.Content));
        }

        public void CancelBlockingCall()
        {
            this.client.CancelAllTasks();
        }

        public event PluginErrorEventHandler ErrorOccur;

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.client.Dispose();
        }

        #endregion
    }
}
