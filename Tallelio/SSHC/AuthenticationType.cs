/*
 * Lists authentication methods with explicit values starting at 2, so casts must use these
 * numbers.
 */
namespace Tallelio.SSHC
{
	public enum AuthenticationType
	{
		PublicKey = 2,
		Password = 3,
		KeyboardInteractive = 4
	}
}
