/*
 * Handler contract that adds delivery of a byte range to the shared close and error callbacks.
 */
namespace Tallelio.SSHC
{
	interface IByteArrayHandler : IHandlerBase
	{
		void OnData(byte[] data, int offset, int length);
	}
}
