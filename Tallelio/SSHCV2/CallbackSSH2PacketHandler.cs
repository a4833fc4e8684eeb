/*
 * Passes each received packet to the connection's AsyncReceivePacket, and reports errors and
 * closure to the connection's EventReceiver.
 */
using System;

namespace Tallelio.SSHCV2
{
	internal class CallbackSSH2PacketHandler : ISSH2PacketHandler, Tallelio.SSHC.IHandlerBase
	{
		internal SSH2Connection _connection;

		internal CallbackSSH2PacketHandler(SSH2Connection con)		
		{
			_connection = con;
		}
		public void OnPacket(SSH2Packet packet)
		{
			_connection.AsyncReceivePacket(packet);
		}

		public void OnError(Exception error, string msg)
		{
			_connection.EventReceiver.OnError(error, msg);
		}

		public void OnClosed()
		{
			_connection.EventReceiver.OnConnectionClosed();
		}
	}
}
