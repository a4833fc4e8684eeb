/*
 * Declares the callbacks every handler shares: closure, and errors carrying an exception and a
 * message.
 */
using System;

namespace Tallelio.SSHC
{
	interface IHandlerBase
	{
		void OnClosed();
		void OnError(Exception error, string msg);
	}
}
