/*
 * Fetches an RSS feed over HTTP and turns its items into messages for the host. The constructor
 * reads the feed address from the "Uri" child of an XML settings string. DownloadMessages then
 * sends a GET to that address and loads the reply as XML. It walks the item elements under the
 * root's "channel" element and keeps each item that has no pubDate or whose pubDate lies within
 * the requested range. When ErrorOccur has a handler and no thread abort is pending, failures are
 * reported through that event, and any messages built before the failure are still returned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;
using TalnoMex.iHunter.Core;
using TalnoMex.iHunter.Common;
using System.Xml;


namespace TalnoMex.iHunter.RssReader
{
	public class RssChannel : IChannel
	{
        /// <summary>
        /// Feed address taken from the settings; it is not checked, so a bad value only fails when
        /// a download is attempted.
        /// </summary>
        private string uri;

        public RssChannel(string settings)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(settings);
            // Throws if the settings XML is malformed or has no "Uri" child; RssChannelProvider
            // turns such failures into a null channel.
            this.uri = doc.DocumentElement["Uri"].InnerText;

        }


        #region IChannel Members
        IMessage[] IChannel.DownloadMessages(DateTime startTime, DateTime endTime, string attachmentDirectoryPath)
        {
            List<IMessage> messages = new List<IMessage>();
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            StreamReader sr = null;
            XmlDocument doc = null;
            try
            {
                request = (HttpWebRequest)HttpWebRequest.Create(this.uri);
                request.Method = "GET";
                response = (HttpWebResponse)request.GetResponse();
                sr = new StreamReader(response.GetResponseStream());
                doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the feed are not
                // fetched while it is loaded.
                doc.XmlResolver = null;
                doc.LoadXml(sr.ReadToEnd());
                // A feed whose root has no "channel" child throws here; the catch below reports it
                // and an empty array is returned.
                foreach (XmlElement itemElement in doc.DocumentElement["channel"].GetElementsByTagName("item"))
                {
                    // Both bounds are inclusive, so an item stamped exactly at startTime or
                    // endTime is kept. An item without pubDate is always kept. A pubDate that
                    // DateTime.Parse rejects throws, and that item and every item after it are
                    // dropped.
                    if (itemElement["pubDate"] == null || (DateTime.Parse(itemElement["pubDate"].InnerText)>=startTime && DateTime.Parse(itemElement["pubDate"].InnerText)<=endTime))
                    {
                        Message message = new Message();
                        if (itemElement["title"] != null)
                        {
                            message.Title = itemElement["title"].InnerText;
                        }
                        if (itemElement["author"] != null)
                        {

                            message.Author = itemElement["author"].InnerText;
                        }
                        if (itemElement["category"] != null)
                        {
                            message.Category = itemElement["category"].InnerText;
                        }
                        // Stays empty when the item has no link, so the link suffix below is
                        // skipped.
                        string link = string.Empty;
                        if (itemElement["link"] != null)
                        {
                            link = itemElement["link"].InnerText;
                        }
                        if (itemElement["description"] != null)
                        {
                            message.Content = itemElement["description"].InnerText;
                        }
                        if (link != string.Empty)
                        {
                            // Encoding keeps quotes and angle brackets in the URL from breaking
                            // the anchor markup appended to the content.
                            string encodedLink = WebUtility.HtmlEncode(link);
                            message.Content += "<br /><br />Link: <a href = \"" + encodedLink + "\">" + encodedLink + "</a>";
                        }
                        if(itemElement["pubDate"] != null)
                        {   
                            message.PublishTime = DateTime.Parse(itemElement["pubDate"].InnerText);
                            // An RSS item carries only one date, so the update time mirrors the
                            // publish time.
                            message.UpdateTime = message.PublishTime;
                        }
                        messages.Add (message);
                    }
                }
            }
            catch (Exception e)
            {
                // Reports only when a handler is attached and the thread is not being aborted, so
                // an aborted download stays silent.
                if (ErrorOccur != null && (Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) == 0)
                {
                    ErrorOccur(this, new PluginErrorEventArgs(this, e.Message));
                }
            }
            finally
            {
                if (response != null)
                {
                    // Closing the response also closes the stream the reader wraps; both are
                    // closed even when loading or parsing failed.
                    response.Close();
                }
                if (sr != null)
                {
                    sr.Close();
                }
            }
            return messages.ToArray ();
        }

        bool IChannel.UpdateMessage(IMessage message)
        {
            // The feed is read-only, so updating, sending and replying all report failure instead
            // of throwing.
            return false;
        }

        bool IChannel.SendMessage(IMessage message)
        {
            return false;
        }

        bool IChannel.ReplyMessage(IMessage original, IMessage reply)
        {
            return false;
        }

        /// <summary>
        /// The body is empty, so a GetResponse that is already running is not interrupted by this
        /// call.
        /// </summary>
        void IChannel.CancelBlockingCall()
        {
        }

        #endregion

        #region IPlugin Members

        public event PluginErrorEventHandler ErrorOccur;

        #endregion

        #region IAttachmentDownloader Members

        public bool DownloadAttachment(IAttachment attachment)
        {
            // Unlike the other unsupported operations, this throws instead of returning false.
            throw new NotSupportedException();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
