/*
 * Wraps a channel plugin so that its failures reach the host through the wrapper's own ErrorOccur
 * event, with the wrapper as sender. The constructor subscribes to the inner channel's ErrorOccur,
 * and Dispose unsubscribes before disposing the inner channel. Calls that return bool or nothing
 * turn any exception into a report plus false or a silent return. The two message calls report and
 * then throw a fresh InvalidOperationException, except that DownloadMessages passes socket, web
 * and invalid-operation exceptions straight to the caller without reporting them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Net.Sockets;
using System.Net;

namespace TalnoMex.iHunter
{
    class ChannelWrapper : IChannel
    {
        private IChannel channel = null;

        public ChannelWrapper(IChannel channel)
        {
            this.channel = channel;
            channel.ErrorOccur += new PluginErrorEventHandler(channel_ErrorOccur);
        }

        /// <summary>
        /// Forwards the inner channel's own error reports unchanged. Only the sender becomes the
        /// wrapper, so the plugin recorded inside e still names the inner channel.
        /// </summary>
        void channel_ErrorOccur(object sender, PluginErrorEventArgs e)
        {
            if (ErrorOccur != null)
            {
                ErrorOccur(this, e);
            }
        }

        public IChannel Channel
        {
            get
            {
                return channel;
            }
        }

        /// <summary>
        /// Reports only e.Message and names the inner channel, not the wrapper, so the exception
        /// type and stack are not passed to subscribers.
        /// </summary>
        protected void OnPluginError(Exception e)
        {
            if (ErrorOccur != null)
            {
                ErrorOccur(this, new PluginErrorEventArgs(channel, e.Message));
            }
        }


        #region IChannel 成员

        public IEnumerable<IMessage> DownloadMessages(DateTime startTime, DateTime endTime, string attachmentDirectoryPath)
        {
            try
            {
                // The sequence is returned as it is. If the inner channel produces it lazily,
                // exceptions thrown while the caller enumerates it escape these catch blocks.
                return channel.DownloadMessages(startTime, endTime, attachmentDirectoryPath);
            }
            catch (SocketException e)
            {
                throw e;
            }
            catch (WebException e)
            {
                throw e;
            }
            catch (InvalidOperationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // The report goes out before the throw, so subscribers get the message before the
                // caller unwinds.
                OnPluginError(e);
                // Carries no message or inner exception; the caller learns only that the call
                // failed, and the details went out through ErrorOccur.
                throw new InvalidOperationException();
            }
        }

        public IEnumerable<IMessage> UpdateMessage(IMessage message)
        {
            try
            {
                return channel.UpdateMessage(message);
            }
            catch (Exception e)
            {
                OnPluginError(e);
                throw new InvalidOperationException();
            }
        }

        public bool DownloadAttachment(IAttachment attachment)
        {
            try
            {
                return channel.DownloadAttachment(attachment);
            }
            catch (Exception e)
            {
                OnPluginError(e);
                // A failure looks the same to the caller as the inner channel returning false.
                return false;
            }
        }

        public bool SendMessage(IMessage message)
        {
            try
            {
                return channel.SendMessage(message);
            }
            catch (Exception e)
            {
                OnPluginError(e);
                return false;
            }
        }

        public bool ReplyMessage(IMessage original, IMessage reply)
        {
            try
            {
                return channel.ReplyMessage(original, reply);
            }
            catch (Exception e)
            {
                OnPluginError(e);
                return false;
            }
        }

        public void CancelBlockingCall()
        {
            try
            {
                channel.CancelBlockingCall();
            }
            catch (Exception e)
            {
                // Failures are reported but not rethrown, so callers cannot tell whether the
                // cancel took effect.
                OnPluginError(e);
            }
        }

        public event PluginErrorEventHandler ErrorOccur;

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            try
            {
                // A new delegate instance still removes the handler added in the constructor,
                // because delegates compare equal by target and method. Unsubscribing first means
                // error events the inner channel raises while disposing are no longer forwarded,
                // though exceptions it throws are still reported below.
                channel.ErrorOccur -= new PluginErrorEventHandler(channel_ErrorOccur);
                channel.Dispose();
            }
            catch (Exception e)
            {
                OnPluginError(e);
            }
        }

        #endregion
    }
}
