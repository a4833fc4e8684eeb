/*
 * Lists the three outcomes of an authentication attempt, one of which is a prompt.
 */
namespace Tallelio.SSHC
{
	public enum AuthenticationResult
	{
		Success,
		Failure,
		Prompt
	}
}
