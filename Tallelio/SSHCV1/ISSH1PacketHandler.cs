/*
 * SSH1 handler contract that adds packet delivery to the shared close and error callbacks.
 */
namespace Tallelio.SSHCV1
{
	interface ISSH1PacketHandler  : Tallelio.SSHC.IHandlerBase 
	{
		void OnPacket(SSH1Packet packet);
	}
}
