/*
 * Declares a contract for writing big integer values out.
 */
namespace Tallelio.PKI {
	public interface IKeyWriter {
		void Write(BigInteger bi);
	}
}
