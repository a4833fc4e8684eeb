/*
 * Chooses the protocol version, either SSH1 or SSH2.
 */
namespace Tallelio.SSHC
{
	public enum SSHProtocol
	{
		SSH1,
		SSH2
	}
}
