/*
 * Records a closed, error or ready state and then signals a manual-reset event; a caller blocks in
 * Wait, then reads State and, after an error, ErrorMessage.
 */
using System.Threading;

namespace Tallelio.SSHC
{
	internal abstract class SynchronizedHandlerBase
	{
		protected ManualResetEvent _event;
		protected ReceiverState _state;
		protected string _errorMessage;

		public virtual void SetClosed()
		{
			_state = ReceiverState.Closed;
			_event.Set();
		}
		public virtual void SetError(string msg)
		{
			_errorMessage = msg;
			_state = ReceiverState.Error;
			_event.Set();
		}
		public virtual void SetReady()
		{
			_state = ReceiverState.Ready;
			_event.Set();
		}

		public WaitHandle WaitHandle
		{
			get { return _event; }
		}

		public ReceiverState State
		{
			get { return _state; }
		}

		public string ErrorMessage { 
			get { return _errorMessage; }
		}
		
		public void Wait()
		{
			_event.WaitOne();
			// Resetting after the wait re-arms the event, so the next Wait blocks until another
			// Set call.
			_event.Reset();
		}

		protected SynchronizedHandlerBase()
		{
			_event = new ManualResetEvent(false);
		}
	}
}
