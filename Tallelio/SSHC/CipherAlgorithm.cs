/*
 * Lists cipher choices with explicit, non-consecutive values, so casts must match them exactly.
 */
namespace Tallelio.SSHC
{
	public enum CipherAlgorithm
	{
		TripleDES = 3,
		Blowfish = 6,
		AES128 = 10
	}
}
