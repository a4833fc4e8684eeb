using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TalnoMex.iHunter.UI
{
	public class TaskCompleteEventArgs : EventArgs
	{
		public TaskItem Item
		{
			get;
			private set;
		}

		public TaskCompleteEventArgs(TaskItem item)
		{
			Item = item;
		}
	}

	/// <summary>
	/// Runs queued tasks one at a time on a single background worker thread.
	/// </summary>
	public class TaskRunner : IDisposable
	{
		Thread worker;
		AutoResetEvent reqAvail;
		LocalClient client;
		bool cancelled;

		public TaskRunner(LocalClient client)
		{
			if (client == null)
				throw new ArgumentNullException();

			this.client = client;
			reqAvail = new AutoResetEvent(false);
			Tasks = new Queue<TaskItem>();
			worker = new Thread(WorkingThread);
			worker.IsBackground = true;
			worker.Start();
		}

		public Queue<TaskItem> Tasks
		{
			get;
			private set;
		}

		public int TaskCount
		{
			get
			{
				Monitor.Enter(Tasks);
				int count = Tasks.Count;
				Monitor.Exit(Tasks);
				return count;
			}
		}

		public string[] GetTaskInfos()
		{
			List<string> list = new List<string>();
			Monitor.Enter(Tasks);
			try
			{
				foreach (var item in Tasks)
				{
					switch (item.Type)
					{
						case TaskType.DownloadAttachment:
							// Only the first attachment is described; an item with an empty attachment
							// list throws here.
							list.Add(string.Format("Download attachment {0}", item.Attachments[0].FileName));
							break;
						case TaskType.SynchronizeAll:
							list.Add("Synchronize all channels ... ");
							break;
						case TaskType.SynchronizeChannel:
							ChannelInfo channelInfo = client.GetChannelInfo(item.ChannelGuid);
							// An empty Guid marks a channel the client does not know.
							if (channelInfo.Guid == Guid.Empty)
								list.Add("Synchronize channel (unknown)");
							else
								list.Add(string.Format("Synchronize channel {0}", channelInfo.Name));
							break;
						case TaskType.SynchronizeFolder:
							IFolder folder = client.FindFolderByGuid(item.FolderGuid);
							if (folder == null)
								list.Add("Synchronize folder (unknown)");
							else
								list.Add(string.Format("Synchronizing folder {0}", folder.Name));
							break;
						case TaskType.SynchronizeMessages:
							list.Add(string.Format("Synchronize message {0}.", item.Messages[0].Title));
							break;
					}
				}
			}
			finally
			{
				Monitor.Exit(Tasks);
			}
			return list.ToArray();
		}

		public void EnqueueItem(TaskItem item)
		{

			Monitor.Enter(Tasks);
			try
			{
				// A worker that has ended or been aborted, for example by CancelAll, is replaced
				// so new items still get processed; the new one starts uncancelled.
				if ((worker.ThreadState &
					(ThreadState.Aborted | ThreadState.AbortRequested | ThreadState.StopRequested | ThreadState.Stopped)) != 0)
				{
					cancelled = false;
					worker = new Thread(WorkingThread);
					worker.IsBackground = true;
					worker.Start();
				}
				Tasks.Enqueue(item);
				reqAvail.Set();

			}
			catch
			{
			}
			finally
			{
				Monitor.Exit(Tasks);
			}
		}

		public void CancelAll()
		{
			// The queue is emptied under its lock, and the worker told to end once it is idle, so
			// the Join below returns.
			Monitor.Enter(Tasks);
			Tasks.Clear();
			cancelled = true;
			reqAvail.Set();
			Monitor.Exit(Tasks);
			Thread canceller = new Thread(delegate(object state)
				{
					client.CancelBlockingCall();
					worker.Join();
				});
			canceller.Start();
			try
			{
				// Gives the blocking call and the worker three seconds to finish before both
				// threads are forcibly stopped.
				if (!canceller.Join(3000))
				{
					try
					{
						worker.Abort();
					}
					catch
					{
					}
					try
					{
						worker.Interrupt();
					}
					catch
					{
					}
					try
					{
						canceller.Abort();
					}
					catch
					{
					}
					try
					{
						canceller.Interrupt();
					}
					catch
					{
					}
				}
			}
			catch (ThreadStartException)
			{
			}
			finally
			{
				// A null item signals listeners that everything was cancelled rather than one task
				// finishing.
				OnTaskComplete(null);
			}
		}

		void DispatchTask(TaskItem item)
		{
			switch (item.Type)
			{
				case TaskType.DownloadAttachment:
					client.DownloadAttachment(item.Attachments[0].Guid);
					break;
				case TaskType.SynchronizeAll:
					client.SynchronizeAll();
					break;
				case TaskType.SynchronizeChannel:
					client.SynchronizeChannel(item.ChannelGuid);
					break;
				case TaskType.SynchronizeFolder:
					client.SynchronizeFolder(item.FolderGuid);
					break;
				case TaskType.SynchronizeMessages:
					client.SynchronizeMessage(item.Messages[0].Guid);
					break;
			}
		}

		void DownloadAttachments(TaskItem item)
		{
			foreach (var att in item.Attachments)
			{
				new Attachment(att.Guid, att);
			}
		}

		void WorkingThread()
		{
			while (true)
			{
				TaskItem itemToHandle = null;

				Monitor.Enter(Tasks);
				// Loop rather than a single wait, since one Set can cover several enqueued items
				// and the event auto-resets.
				while (Tasks.Count == 0)
				{
					// After CancelAll the worker ends instead of waiting for more items; EnqueueItem
					// starts a new one.
					if (cancelled)
					{
						Monitor.Exit(Tasks);
						return;
					}
					Monitor.Exit(Tasks);
					try
					{
						reqAvail.WaitOne();
					}
					catch (ThreadInterruptedException)
					{
						// CancelAll interrupts a worker that outlived its abort (Mono can lose an
						// abort that a plugin's catch-all takes); it ends here, and EnqueueItem
						// starts a new one.
						return;
					}
					Monitor.Enter(Tasks);
				}
				// Peek rather than Dequeue keeps the running item visible to GetTaskInfos and
				// TaskCount until it finishes.
				if (Tasks.Count > 0)
					itemToHandle = Tasks.Peek();
				Monitor.Exit(Tasks);

				// Handle item; a task that throws (a network error, a folder deleted meanwhile)
				// ends there, and the worker goes on with the next one.
				try
				{
					DispatchTask(itemToHandle);
				}
				catch
				{
				}

				// The item stays at the head of the queue while it runs, so it is removed only
				// afterwards, and only if it is still there: CancelAll may have emptied the queue
				// meanwhile, and a new item may stand at its head.
				Monitor.Enter(Tasks);
				if (Tasks.Count > 0 && Tasks.Peek() == itemToHandle)
					Tasks.Dequeue();
				Monitor.Exit(Tasks);

				OnTaskComplete(itemToHandle);
			}
		}

		protected void OnTaskComplete(TaskItem item)
		{
			if (TaskComplete != null)
				TaskComplete(this, new TaskCompleteEventArgs(item));
		}

		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event TaskCompleteEventHandler TaskComplete;

		#region IDisposable Members

		public void Dispose()
		{
			CancelAll();
		}

		#endregion
	}
}
