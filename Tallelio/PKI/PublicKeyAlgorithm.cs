/*
 * Names the two public key algorithms used here: DSA and RSA.
 */
namespace Tallelio.PKI
{
	public enum PublicKeyAlgorithm
	{
		DSA, RSA
	}
}
