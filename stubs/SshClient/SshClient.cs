// Stand-in for the SSH client library that the BBS plugin's Communicator uses on its SSH1 path
// (SSHConnectionParameter, SSHConnection, SSHChannel, SSHConnectionInfo). It does no SSH at all:
// no key exchange, no encryption, no authentication. The shell channel's bytes go over the given
// socket as they are, so the SSH1 path talks to a plain (telnet-like) board server. It has only
// the members the plugin calls, and is compiled into the BBS plugin assembly.
using System;
using System.Net.Sockets;
using System.Threading;

namespace Tallelio.SSHC
{
	public class SSHConnectionParameter
	{
		public string UserName { get; set; }
		public string Password { get; set; }
		public SSHProtocol Protocol { get; set; }
		public AuthenticationType AuthenticationType { get; set; }
		public int WindowSize { get; set; }
	}

	/// <summary>
	/// What a real connection tells about the server; the stand-in knows nothing of it.
	/// </summary>
	public class SSHConnectionInfo
	{
	}

	public class SSHConnection
	{
		private Socket socket;
		private ISSHConnectionEventReceiver receiver;

		/// <summary>
		/// Takes over the connected socket. Nothing is sent: the board asks for the account itself.
		/// </summary>
		public static SSHConnection Connect(SSHConnectionParameter param, ISSHConnectionEventReceiver receiver, Socket socket)
		{
			SSHConnection connection = new SSHConnection();
			connection.socket = socket;
			connection.receiver = receiver;
			return connection;
		}

		/// <summary>
		/// The shell channel is the socket itself. Once it is returned, what arrives is handed to
		/// the channel's receiver on a reading thread, and the connection's receiver hears when the
		/// socket closes.
		/// </summary>
		public SSHChannel OpenShell(ISSHChannelEventReceiver channelReceiver)
		{
			SSHChannel channel = new SSHChannel(socket);
			channelReceiver.OnChannelReady();
			// As after a real channel request, the shell's first bytes come a moment after the
			// caller has the channel in hand.
			Thread reading = new Thread(() => { Thread.Sleep(100); Receive(channelReceiver); });
			reading.IsBackground = true;
			reading.Start();
			return channel;
		}

		private void Receive(ISSHChannelEventReceiver channelReceiver)
		{
			byte[] buffer = new byte[65536];
			try
			{
				int length;
				while ((length = socket.Receive(buffer)) > 0)
				{
					channelReceiver.OnData(buffer, 0, length);
				}
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			receiver.OnConnectionClosed();
		}

		public void Disconnect(string msg)
		{
			socket.Close();
		}
	}

	public class SSHChannel
	{
		private Socket socket;

		internal SSHChannel(Socket socket)
		{
			this.socket = socket;
		}

		public void Transmit(byte[] data)
		{
			socket.Send(data);
		}

		public void Close()
		{
			socket.Close();
		}
	}
}
