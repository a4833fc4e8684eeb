using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Runtime.CompilerServices;
namespace TalnoMex.iHunter.Plugins.BBS
{
	public class Communicator
	{
		// Define a callback delegate to handle received data on the port
		public delegate void DataReceivedEventHandler (object sender, DataReceivedEventArgs args);
		public delegate void ErrorEventHandler (object sender, Exception exception);
	 
		// A communications status object for async receives over the socket
		private class CommsStateObject
		{
			public Socket Socket;
			public byte[] Buffer;
		
			public CommsStateObject() {
				// One 64 KB buffer per connection, reused for every receive; at most that many
				// bytes arrive per callback.
				Buffer = new byte[65536];
			}
		}

		private class Reader : Tallelio.SSHC.ISSHConnectionEventReceiver, Tallelio.SSHC.ISSHChannelEventReceiver
		{
			// Internal object reader
			// Used to wrap the SSH channel and control input from an SSH dialog
			private Communicator owner = null;
			public Tallelio.SSHC.SSHConnection _conn;
			public bool _ready = false;
			public Tallelio.SSHC.SSHChannel _channel;
		
			public Reader(Communicator wrapper) {
				owner = wrapper;
			}
		
			#region Public Methods

			public void Disconnect() {
				if (_ready)
					_conn.Disconnect("");
			}
			#endregion
		
			#region ISSHConnectionEventReceiver interfaces
			public void OnData(byte[] data, int offset, int length) {
				// Copies only the [offset, offset+length) slice, since the SSH library's buffer
				// may hold other bytes and may be reused after this returns.
				byte[] payload = new byte[length];
				for (int i = 0; i < length; i++)
					payload[i] = data[offset + i];
			
				owner.OnReceivedData(payload);
			}
			public void OnDebugMessage(bool always_display, byte[] data) {}
			public void OnIgnoreMessage(byte[] data) {}
			public void OnAuthenticationPrompt(string[] msg) {}
			public void OnError(Exception error, string msg) {
				owner.OnError(error);
			}
			/// <summary>
			/// Closing the shell channel tears down the whole SSH connection, since only one
			/// channel is used.
			/// </summary>
			public void OnChannelClosed() {
				_conn.Disconnect("");
			}
			public void OnChannelEOF() {
				_channel.Close();
			}
			public void OnExtendedData(int type, byte[] data) {}
			public void OnConnectionClosed() {
				// Cleared before reporting so that a later Disconnect call does not try to
				// disconnect a closed connection.
				_ready = false;
				owner.OnError(new Exception("Connection closed"));
			}
			public void OnUnknownMessage(byte type, byte[] data) {}
			/// <summary>
			/// Disconnect only acts once the channel has reported ready; before that, Disconnect is
			/// a no-op.
			/// </summary>
			public void OnChannelReady() {
				_ready = true;
			}
			public void OnChannelError(Exception error, string msg) {}
			public void OnMiscPacket(byte type, byte[] data, int offset, int length) {}
			#endregion
			#region ISSHChannelEventReceiver Members

			public Tallelio.SSHC.PortForwardingCheckResult CheckPortForwardingRequest(string host, int port, string originator_host, int originator_port) {
				Tallelio.SSHC.PortForwardingCheckResult result = new Tallelio.SSHC.PortForwardingCheckResult();
				// Every forwarding request is accepted and its events are routed to this same
				// reader.
				result.allowed = true;
				result.channel = this;
				return result;
			}
			public void EstablishPortforwarding(Tallelio.SSHC.ISSHChannelEventReceiver rec, Tallelio.SSHC.SSHChannel channel) {
				_channel = channel;
			}
			#endregion
		}
		// Events to expose when data is received or when an error occurs
		DataReceivedEventHandler DataReceived;
		ErrorEventHandler ErrorReceived;
		public event DataReceivedEventHandler DataReceivedHandler
		{
			// Synchronized accessors lock the instance while subscribers change, because handlers
			// may be added from the UI while socket callbacks raise events.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {DataReceived += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {DataReceived -= value;}
		}
		public event ErrorEventHandler ErrorHandler
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {ErrorReceived += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {ErrorReceived -= value;}
		}
		// Set up properties
		private ConnectionType connectionType;
		private string hostName;
		private int port;
		private string userId;
		private string password;
		// Internal variables
		private AsyncCallback callbackProc = null;
		private AsyncCallback callbackEndDispatch = null;
		private Socket CurSocket;
		private Reader reader;
		public Communicator(string host,
			string id,
			string pwd,
			ConnectionType conType,
			int portNum) {
                        hostName = host;
                        userId = id;
                        password = pwd;
                        connectionType = conType;
                        port = portNum;
                }
		#region Public Methods
		// Connect to the socket
                public void Connect() {
                        // SSH2 is accepted but opens nothing, so Send will later fail on a null
                        // reader and report it through OnError.
                        switch (this.connectionType) {
                                case ConnectionType.Telnet :
                                        ConnectTelnet();
                                        break;
                                case ConnectionType.SSH1:
                                        ConnectSSH1();
                                        break;
                                case ConnectionType.SSH2:
                                        break;
                                default:
                                        return;
                        }
		}
		// Send data
		public void Send(string str) {
			try {
				#region string to byte[]
				// Outgoing text is always encoded as GB2312; characters outside that code page are
				// substituted by the encoder rather than rejected.
				Encoding encoding = Encoding.GetEncoding("gb2312");
				byte[] data = encoding.GetBytes(str);
				#endregion
				
				if (callbackEndDispatch == null) {
					callbackEndDispatch = new AsyncCallback (EndDispatchMessage);
				}
				
				#region end of SSH
				// CurSocket is only assigned by the telnet path, so a null socket means an SSH1
				// session and data goes to the shell channel; if Connect was never called, reader
				// is null and the exception goes to OnError.
				if (this.CurSocket == null) {
					reader._channel.Transmit(data);
					return;
				}
				#endregion
				
				#region
				if (!CurSocket.Connected) {
					throw new Exception("Connection is closed");
				}
				#endregion
				
				CurSocket.BeginSend (data, 0, data.Length, SocketFlags.None,
					callbackEndDispatch, CurSocket);
			} catch (Exception ex) {
				OnError(ex);
			}
		}
		// Raise a data event
		public void OnReceivedData(byte[] data) {
			// Raised on the socket or SSH library thread, not the caller's; listeners must marshal
			// to the UI themselves. The handler is read once, as it may be removed meanwhile.
			DataReceivedEventHandler dataReceived = DataReceived;
			if (dataReceived != null)
			{
				dataReceived (this, new DataReceivedEventArgs(data));
			}
		}
		// Raise an error event
		public void OnError(Exception exception) {
			ErrorEventHandler errorReceived = ErrorReceived;
			if (errorReceived != null)
				errorReceived (this, exception);
		}
		// Disconnect from the current socket
		public void Disconnect() {
			if (connectionType == ConnectionType.Telnet) {
				// The Connected check avoids Shutdown throwing on a socket that never connected or
				// already closed; such a socket is still closed.
				if (CurSocket != null) {
					if (CurSocket.Connected)
						CurSocket.Shutdown(SocketShutdown.Both);
					CurSocket.Close();
				}
			} else if (connectionType == ConnectionType.SSH1) {
				reader.Disconnect();
			}
		}
		#endregion
		#region Private Methods
		private void ConnectTelnet() {
			try {
				// Determine the Ip Address from the hostname
				IPHostEntry hostEntry = Dns.GetHostEntry(hostName);
				// IpPHostEntry->IpAddress
				IPAddress[] aryIPAddress = hostEntry.AddressList;
				int i;
				// Stops at the first IPv4 address; if the host has none, the index runs past the
				// array and the resulting exception is reported through OnError.
				for (i = 0; "InterNetwork" != aryIPAddress[i].AddressFamily.ToString(); i++);
				// Create a socket connection
               	CurSocket = new Socket(AddressFamily.InterNetwork,
					SocketType.Stream, ProtocolType.Tcp);
				// Create the IP end point
				IPEndPoint ep = new IPEndPoint (aryIPAddress[i], port);
				// Operate in asynchronous mode
				CurSocket.Blocking = false;
				// Completion, including a failed connect, is handled in ConnectCallback; only
				// errors thrown while starting are caught here.
				CurSocket.BeginConnect(ep, new AsyncCallback (ConnectCallback), CurSocket);
			} catch (Exception ex) {
				OnError(ex);
			}
		}
		private void ConnectSSH1() {
			try {
				Tallelio.SSHC.SSHConnectionParameter param = new Tallelio.SSHC.SSHConnectionParameter();
				param.UserName = this.userId;
				param.Password = this.password;
				param.Protocol = Tallelio.SSHC.SSHProtocol.SSH1;
				param.AuthenticationType = Tallelio.SSHC.AuthenticationType.Password;
				param.WindowSize = 4096;
			
				reader = new Reader(this);
				Socket soc = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			
				// Resolve the first IPv4 address of the host
				IPAddress[] aryIPAddress = Dns.GetHostEntry(this.hostName).AddressList;
				int i;
				for (i = 0; "InterNetwork" != aryIPAddress[i].AddressFamily.ToString(); i++);
				IPAddress hostIpAddress = aryIPAddress[i];
				// A blocking connect, so ConnectSSH1 waits for the TCP handshake and the SSH login
				// before returning.
				soc.Connect(new IPEndPoint(hostIpAddress, this.port));
			
				Tallelio.SSHC.SSHConnection con = Tallelio.SSHC.SSHConnection.Connect(param, reader, soc);
			
				reader._conn = con;
				// reader._conn must be set before opening the shell, because channel events such
				// as OnChannelClosed use it.
				Tallelio.SSHC.SSHChannel channel = con.OpenShell(reader);
			
				reader._channel = channel;
			} catch (Exception ex) {
				OnError(ex);
			}
		}
		#endregion
		#region Callbacks
		private void ConnectCallback(IAsyncResult ar) {
			try {
				Socket response = (Socket) ar.AsyncState;
				// A failed connect throws here and is reported through OnError.
				response.EndConnect(ar);
				// Check if we were sucessful
				if (response.Connected) {
					CommsStateObject cso = new CommsStateObject();
					cso.Socket = response;
					// Register receive callback
					callbackProc = new AsyncCallback (OnReceivedData);
					response.BeginReceive (cso.Buffer,0,cso.Buffer.Length,
						SocketFlags.None, callbackProc, cso);
				}
			} catch (Exception ex) {
				OnError(ex);
			}
		}
		private void DoNothing(IAsyncResult ar) {
		}
		private void OnReceivedData(IAsyncResult ar) {
			try {
				CommsStateObject cso = (CommsStateObject) ar.AsyncState;
				int bytesRead = cso.Socket.EndReceive (ar);
				if (bytesRead > 0) {
					// Get the data
					byte[] data = new byte [bytesRead];
					// Only the bytesRead prefix of the shared 64 KB buffer is valid; copying it
					// out lets listeners keep the array after the buffer is reused by the next
					// receive.
					for (int i = 0; i < bytesRead; i++) {
						data[i] = cso.Buffer[i];
					}
					// Raise an event and pass the data back to the main process
					this.OnReceivedData(data);
					// Keep listening for more data
					cso.Socket.BeginReceive (cso.Buffer,0,cso.Buffer.Length,
						SocketFlags.None, new AsyncCallback (OnReceivedData), cso);
				} else {
					// A zero-byte read means the remote side closed; the socket is shut down
					// without raising an error event and no further receive is posted.
					cso.Socket.Shutdown (SocketShutdown.Both);
					cso.Socket.Close();
				}
			} catch (Exception ex) {
				OnError(ex);
			}
		}
		private void EndDispatchMessage(IAsyncResult ar) {
			try {
				Socket sender = (Socket) ar.AsyncState;
				// EndSend completes the send started in Send; a send failure shows up here as an
				// exception and is reported.
				sender.EndSend(ar);
			} catch (Exception ex) {
				OnError(ex);
			}
		}
		#endregion
	}
}
