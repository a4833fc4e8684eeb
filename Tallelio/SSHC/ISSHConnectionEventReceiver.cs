/*
 * Declares connection-level callbacks for messages, errors, closure, prompts and port forwarding,
 * plus the struct a forwarding check returns.
 */
using System;

/*
 * SSHConnectionからイベントを受け取るためのインターフェース
*/
namespace Tallelio.SSHC
{
	public interface ISSHConnectionEventReceiver
	{
		void OnDebugMessage(bool always_display, byte[] msg);
		void OnIgnoreMessage(byte[] msg);
		void OnUnknownMessage(byte type, byte[] data);
		void OnError(Exception error, string msg);
		void OnConnectionClosed();
		void OnAuthenticationPrompt(string[] prompts);
		PortForwardingCheckResult CheckPortForwardingRequest(string remote_host, int remote_port, string originator_ip, int originator_port);
		void EstablishPortforwarding(ISSHChannelEventReceiver receiver, SSHChannel channel);
	}

	/// <summary>
	/// This is a value type, so an unset result has allowed false, a null channel, reason_code 0
	/// and a null reason_message.
	/// </summary>
	public struct PortForwardingCheckResult
	{
		public bool allowed;
		public ISSHChannelEventReceiver channel;
		public int reason_code;
		public string reason_message;
	}
}
