/*
 * Lists the kinds of channel a connection can open, including forwarding in both directions.
 */
namespace Tallelio.SSHC
{
	public enum ChannelType
	{
		Session,
		Shell,//ssh2の時用
		ForwardedLocalToRemote,
		ForwardedRemoteToLocal
	}
}
