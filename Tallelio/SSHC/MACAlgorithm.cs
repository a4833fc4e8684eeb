/*
 * Lists MAC algorithm choices; HMAC-SHA1 is the only one.
 */
namespace Tallelio.SSHC
{
	public enum MACAlgorithm
	{
		HMACSHA1
	}
}
