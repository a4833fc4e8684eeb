/*
 * Declares a signing contract that maps a byte array to signature bytes.
 */
namespace Tallelio.PKI
{
	public interface ISigner
	{
		byte[] Sign(byte[] data);
	}
}
