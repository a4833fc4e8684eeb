/*
 * Declares a host key check callback that takes SSHConnectionInfo and returns a bool.
 */
namespace Tallelio.SSHC
{
	public delegate bool HostKeyCheckCallback(SSHConnectionInfo connectionInfo);
}
