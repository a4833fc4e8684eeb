/*
 * Declares the callbacks a channel implements to receive data, EOF, closure, errors, readiness and
 * other packets.
 */
using System;

namespace Tallelio.SSHC
{
	/*
	 * ChannelがSSHConnectionからイベントを受け取るためのインターフェース
	*/
	public interface ISSHChannelEventReceiver
	{
		void OnData(byte[] data, int offset, int length);
		/// <summary>
		/// Extended data arrives as a whole array with a type code, not as an offset and length
		/// like OnData.
		/// </summary>
		void OnExtendedData(int type, byte[] data);
		void OnChannelClosed();
		void OnChannelEOF();
		void OnChannelError(Exception error, string msg);
		void OnChannelReady();
		void OnMiscPacket(byte packet_type, byte[] data, int offset, int length);
	}
}
