/*
 * Declares internal contracts for a block cipher that writes into a caller-supplied buffer at an
 * offset, and for a MAC.
 */
namespace Tallelio.SSHC
{
	interface Cipher {
		void Encrypt(byte[] data, int offset, int len, byte[] result, int result_offset);
		void Decrypt(byte[] data, int offset, int len, byte[] result, int result_offset);
		int BlockSize { get; }
	}

	interface MAC {
		byte[] Calc(byte[] data);
		int Size { get; }
	}

}
