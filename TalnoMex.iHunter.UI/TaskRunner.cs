using System;
using System.Threading;
using System.Collections.Generic;
using TalnoMex.iHunter.LocalClient;
namespace TalnoMex.iHunter.UI
{
    /// <summary>
    /// Represents the worker that dispatches time-consuming tasks in a dedicated thread.
    /// </summary>
    public class TaskRunner : IDisposable
    {
        #region Private Fields
        private LocalClient client;
        private AutoResetEvent reqAvail;
        private Thread worker;
        #endregion
        #region Public Methods
        public TaskRunner(LocalClient client)
        {
            if (client == null) throw new ArgumentNullException();
            this.client = client;
            reqAvail = new AutoResetEvent(false);
            Tasks = new Queue<TaskItem>();
            worker = new Thread(WorkingThread);
            worker.IsBackground = true;
            worker.Start();
        }

        #region Public Properties
        public Queue<TaskItem> Tasks { get; private set; }

        public int TaskCount
        {
            get
            {
                // Tasks is also the lock object for every queue access, so external users of the
                // public property must lock it too.
                Monitor.Enter(Tasks);
                int result = Tasks.Count;
                Monitor.Exit(Tasks);
                return result;
            }
        }
        #endregion

        public void EnqueueItem(TaskItem item)
        {
            Monitor.Enter(Tasks);
            try
            {
                // A worker aborted by CancelAll ends its loop for good, so a new thread is started
                // here before queuing; otherwise items queued after a cancel would never run. The
                // state is tested by flag, as it also holds Background, and an aborted thread ends
                // up Stopped.
                if ((worker.ThreadState &
                    (ThreadState.Aborted | ThreadState.AbortRequested | ThreadState.Stopped)) != 0)
                {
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
            // Aborts the worker about 3 ms later, after CancelBlockingCall below has had a chance
            // to release a blocked call; the timer fires once because its period is
            // Timeout.Infinite.
            new Timer(delegate(object state)
            {
                try
                {
                    worker.Abort();
                }
                catch
                {
                }
            }, null, 3, Timeout.Infinite);
            client.CancelBlockingCall();
            Monitor.Enter(Tasks);
            Tasks.Clear();
            Monitor.Exit(Tasks);
        }
        #endregion
        #region Private Methods
        private void DispatchTask(TaskItem item)
        {
            switch (item.Type)
            {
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
                    // Only the first entry of Messages is synchronised; an empty list throws here,
                    // and the worker goes on with the next item.
                    client.SynchronizeMessage(item.Messages[0].Guid);
                    break;
                case TaskType.DownloadAttachment:
                    break;
            }
        }

        private void WorkingThread()
        {
            while (true)
            {
                Monitor.Enter(Tasks);
                // Loops rather than testing once because one Set can cover several enqueues, and
                // the lock is released while waiting so EnqueueItem can add items.
                while (Tasks.Count == 0)
                {
                    Monitor.Exit(Tasks);
                    reqAvail.WaitOne();
                    Monitor.Enter(Tasks);
                }
                TaskItem item = Tasks.Dequeue();
                Monitor.Exit(Tasks);
                // Runs outside the lock so callers can enqueue or cancel while a long
                // synchronisation is in progress. A task that throws (a network failure, an
                // empty message list) ends there, and the worker goes on with the next one.
                try
                {
                    DispatchTask(item);
                }
                catch
                {
                }
                OnTaskComplete(item);
            }
        }

        protected void OnTaskComplete(TaskItem item)
        {
            if (TaskComplete != null)
            {
                // Raised on the worker thread, so Windows Forms handlers must marshal to the UI
                // thread before touching controls.
                TaskComplete(this, new TaskCompleteEventArgs(item));
            }
        }
        #endregion
        #region Public Events
        public event TaskCompleteEventHandler TaskComplete;
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            CancelAll();
        }
        #endregion
    }
    #region Other definitions
    public delegate void TaskCompleteEventHandler(object sender, TaskCompleteEventArgs e);
    public enum TaskType { None, SynchronizeAll, SynchronizeChannel, SynchronizeFolder, SynchronizeMessages, DownloadAttachment }
    #endregion
}
