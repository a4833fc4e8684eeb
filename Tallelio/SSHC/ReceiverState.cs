/*
 * Lists the three states a receiver can be in: ready, closed or error.
 */
namespace Tallelio.SSHC
{
	enum ReceiverState {
		Ready,
		Closed,
		Error,
	}
}
