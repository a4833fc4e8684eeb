/*
 * Declares a verification contract that takes data and expected bytes and returns nothing.
 */
namespace Tallelio.PKI {
	public interface IVerifier
	{
		void Verify(byte[] data, byte[] expected);
	}
}
