/*
 * Handler contract that adds string delivery to the shared close and error callbacks.
 */
namespace Tallelio.SSHC
{
	interface IStringHandler : IHandlerBase
	{
		void OnString(string data);
	}
}
