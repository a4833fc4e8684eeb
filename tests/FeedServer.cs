/*
 * Answers every request, whatever its path, with the same feed text in UTF-8 from a background
 * thread, so tests point a channel at Uri and end serving with Stop.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace TalnoMex.iHunter.Tests
{
	/// <summary>
	/// Serves one RSS document at Uri, on 127.0.0.1, until Stop.
	/// </summary>
	class FeedServer
	{
		readonly HttpListener listener = new HttpListener();

		public FeedServer(string feed)
		{
			int port = new Random().Next(20000, 40000);
			Uri = "http://127.0.0.1:" + port + "/feed.xml";
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					try
					{
						// Stop makes this blocking call throw HttpListenerException, and the catch
						// lets the loop see IsListening turn false and end.
						HttpListenerContext context = listener.GetContext();
						byte[] body = Encoding.UTF8.GetBytes(feed);
						context.Response.OutputStream.Write(body, 0, body.Length);
						context.Response.Close();
					}
					catch (HttpListenerException)
					{
					}
				}
			}) { IsBackground = true }.Start();
		}

		public string Uri { get; private set; }

		public void Stop()
		{
			listener.Stop();
		}
	}
}
