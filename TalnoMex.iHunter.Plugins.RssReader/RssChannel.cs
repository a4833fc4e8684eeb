/*
 * Reads an RSS feed over HTTP and turns each item of its channel element into a Message for the
 * host. The constructor takes the feed address from a settings XML string. DownloadMessages
 * fetches and parses the feed, reports failures through ErrorOccur, then lazily yields one message
 * per item in the requested time range. Sending, replying, attachments and updates do no work.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;

namespace TalnoMex.iHunter.Plugins.RssReader {
	public class RssChannel : IChannel {
		/// <summary>
		/// Feed address taken from the Uri child of the settings root; both requests in
		/// DownloadMessages use it.
		/// </summary>
		string uri;

		/// <summary>
		/// Backing delegate for ErrorOccur; null until a handler is added, so it is checked before
		/// raising.
		/// </summary>
		PluginErrorEventHandler pluginErrorEvent;

		public RssChannel(string settings) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(settings);
			// Throws on invalid XML or a missing Uri element, since the indexer then returns null;
			// RssChannelProvider turns that into a null channel.
			uri = doc.DocumentElement["Uri"].InnerText;
		}

		#region IChannel 成员

		/// <summary>
		/// As an iterator, nothing is downloaded until the caller starts enumerating;
		/// attachmentDirectoryPath is not used.
		/// </summary>
		IEnumerable<IMessage> IChannel.DownloadMessages(DateTime startTime, DateTime endTime, string attachmentDirectoryPath) {
			XmlDocument doc = new XmlDocument();
			// A null resolver stops external DTDs and entities from being fetched while the feed
			// loads.
			doc.XmlResolver = null;
			string content = string.Empty;
			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
				request.Method = "GET";
				using(HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using(StreamReader sr = new StreamReader(response.GetResponseStream())) {
					content = sr.ReadToEnd();
					doc.LoadXml(content);
				}

				// The first read decodes with the reader's default encoding; if the declaration
				// names an encoding, the feed is requested again and decoded with it.
				if(doc.FirstChild.NodeType == XmlNodeType.XmlDeclaration) {
					XmlDeclaration declaration = (XmlDeclaration)doc.FirstChild;
					string encoding = declaration.Encoding;
					if(!string.IsNullOrEmpty(encoding)) {
						request = (HttpWebRequest)WebRequest.Create(uri);
						request.Method = "GET";
						using(HttpWebResponse response = (HttpWebResponse)request.GetResponse())
						using(StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding))) {
							content = sr.ReadToEnd();
							doc.LoadXml(content);
						}
					}
				}
			}
			catch(Exception e) {
				// Errors are reported only when a handler exists and no thread abort is pending;
				// either way the sequence ends empty.
				if(pluginErrorEvent != null && (Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) == 0)
					pluginErrorEvent(this, new PluginErrorEventArgs(this, e.Message));
				yield break;
			}

			foreach(XmlElement itemelem in doc.DocumentElement["channel"].GetElementsByTagName("item")) {
				// Items without pubDate always pass; dated items outside startTime..endTime,
				// bounds included, are skipped.
				if(itemelem["pubDate"] != null && (DateTime.Parse(itemelem["pubDate"].InnerText) < startTime || DateTime.Parse(itemelem["pubDate"].InnerText) > endTime))
					continue;
				//init message attribute
				string title = string.Empty;
				string author = string.Empty;
				string link = string.Empty;
				DateTime date = DateTime.MinValue;

				if(itemelem["title"] != null)
					title = itemelem["title"].InnerText;
				if(itemelem["author"] != null)
					author = itemelem["author"].InnerText;
				if(itemelem["link"] != null)
					link = itemelem["link"].InnerText;
				if(itemelem["pubDate"] != null)
					date = DateTime.Parse(itemelem["pubDate"].InnerText);
				// Hash of the link, else of guid, else of title, author and date joined; an item
				// with only a guid gets its guid's hash.
				int messageRemoteId;
				if(link != string.Empty)
					messageRemoteId = link.GetHashCode();
				else if(itemelem["guid"] != null)
					messageRemoteId = itemelem["guid"].InnerText.GetHashCode();
				else
					messageRemoteId = (title + author + date.ToString()).GetHashCode();

				Message msg = new Message(Guid.Empty, messageRemoteId);
				msg.Title = title;
				msg.Author = author;
				msg.PublishTime = date;
				// An RSS item carries one date, so it serves as both publish and update time.
				msg.UpdateTime = date;

				if(itemelem["category"] != null)
					msg.Category = itemelem["category"].InnerText;
				if(itemelem["description"] != null)
					msg.Content = itemelem["description"].InnerText;

				if(link != string.Empty)
					msg.Content += "<br /><br />Link: <a href = \"" + WebUtility.HtmlEncode(link) + "\">" + WebUtility.HtmlEncode(link) + "</a>";

				yield return msg;
			}
		}

		/// <summary>
		/// Sending and replying always report failure; CancelBlockingCall does nothing.
		/// </summary>
		bool IChannel.SendMessage(IMessage message) {
			return false;
		}

		bool IChannel.ReplyMessage(IMessage original, IMessage reply) {
			return false;
		}

		void IChannel.CancelBlockingCall() {
		}

		#endregion

		#region IChannel 成员


		public event PluginErrorEventHandler ErrorOccur {
			add { pluginErrorEvent += value; }
			remove { pluginErrorEvent -= value; }
		}

		#endregion

		#region IChannel 成员


		public bool DownloadAttachment(IAttachment attachment) {
			// Reports success without any download.
			return true;
		}

		#endregion

		#region IDisposable 成员

		public void Dispose() {
		}

		#endregion

		#region IChannel 成员


		public IEnumerable<IMessage> UpdateMessage(IMessage message) {
			// Messages are never refreshed, so the sequence is always empty.
			yield break;
		}

		#endregion
	}
}
