using System;
using System.Collections.Generic;
using System.Threading;

namespace TalnoMex.iHunter.Plugins.BBS
{
    /// <summary>
    /// BBS client
    /// </summary>
    public class BbsClient : IBbsClient, IDisposable
    {
        private TaskExecutor executor;

        /// <summary>
        /// Queue of task wait for executing
        /// </summary>
        private Queue<Task> taskQueue;

        /// <summary>
        /// Event of each task for synchronization
        /// </summary>
        private Dictionary<Task, ManualResetEvent> taskResetEvents;

        /// <summary>
        /// Result of each task
        /// </summary>
        private Dictionary<Task, TaskResult> taskResults;

        /// <summary>
        /// Dictionary of integers which indicate how many times a task has been retry
        /// </summary>
        private Dictionary<Task, int> retryTimes;

        /// <summary>
        /// Maximum number of retry tasks
        /// </summary>
        public int MaxRetry { get; set; }

        /// <summary>
        /// Once set it is never cleared, so every later request returns its error result at once.
        /// </summary>
        private bool canceled;

        /// <summary>
        /// Timer used to execute next task in the queue
        /// </summary>
        private Timer nextTaskTimer;

        /// <summary>
        /// Timer used to enable sending
        /// </summary>
        private Timer enableSendTimer;

        /// <summary>
        /// Event used to block sending
        /// </summary>
        private ManualResetEvent sendBlockResetEvent;

        /// <summary>
        /// Retry interval (in millisecond)
        /// </summary>
        private int retryInterval;

        /// <summary>
        /// Queue of downloaded items which hasn't been retrived
        /// </summary>
        private Queue<object> itemDownloaded;

        /// <summary>
        /// Flag indicates whether the download is finished or not
        /// </summary>
        private bool downloadFinished;

        /// <summary>
        /// Exception caught when downloading items
        /// </summary>
        private Exception downloadException;

        /// <summary>
        /// Also serves as the lock guarding itemDownloaded, downloadFinished and downloadException.
        /// </summary>
        private AutoResetEvent itemDownloadResetEvent;

        /// <summary>
        /// Tells ExecuteNextTask to restart a download itself, because its enumerator has already
        /// passed the point where it starts one.
        /// </summary>
        private bool retryDownloadTask;

        public PluginErrorEventHandler ErrorHandler;

        public BbsClient(BbsHost host)
        {
            this.executor = new TaskExecutor(host);
            this.taskQueue = new Queue<Task>();
            this.taskResetEvents = new Dictionary<Task, ManualResetEvent>();
            this.taskResults = new Dictionary<Task, TaskResult>();
            this.retryTimes = new Dictionary<Task, int>();
            this.MaxRetry = 1;
            // Grows by 2000 ms per retry and is never reset. The check comes before the add, so it
            // stops at 302000 ms: 18000 becomes 20000 on the first retry.
            this.retryInterval = 18000;

            this.nextTaskTimer = new Timer(new TimerCallback(this.ExecuteNextTask));
            this.enableSendTimer = new Timer(new TimerCallback(this.EnableSend));
            this.sendBlockResetEvent = new ManualResetEvent(true);

            // Starts signaled, so the first wait in a download loop returns at once and sees an
            // empty buffer.
            this.itemDownloadResetEvent = new AutoResetEvent(true);
            this.downloadFinished = true;
            this.itemDownloaded = new Queue<object>();

            this.executor.TaskCompletedHandler += new TaskExecutor.TaskCompletedEventHandler(this.OnTaskFinished);
            this.executor.ItemDownloadedEventHandler += new TaskExecutor.ItemDownloadedEvent(OnItemDownloaded);

            this.retryDownloadTask = false;
            this.canceled = false;
        }

        /// <summary>
        /// Add a task into the tail of queue and block current thread until task is completed
        /// </summary>
        /// <param name="task">Task</param>
        /// <returns>Result of task</returns>
        private object WaitForTaskComplete(Task task)
        {
            if (task == null) return null;

            if (canceled) return this.ErrorResult(task);

            // A task already queued is not queued again.
            if (taskResetEvents.ContainsKey(task)) return null;

            // create a new event for signaling
            ManualResetEvent resetEvent = new ManualResetEvent(false);
            Monitor.Enter(this.taskResetEvents);
            this.taskResetEvents.Add(task, resetEvent);
            Monitor.Exit(this.taskResetEvents);
            this.retryTimes.Add(task, 0);

            Task task2execute = null;

            // insert into the tail of queue
            Monitor.Enter(this.taskQueue);
            // Only a request reaching an empty queue is run on the caller's thread. Later ones are
            // started from nextTaskTimer once the head finishes. The timer is stopped so a pending
            // tick cannot run the same head task a second time.
            if (taskQueue.Count == 0)
            {
                nextTaskTimer.Change(Timeout.Infinite, Timeout.Infinite);
                task2execute = task;
            }
            // The task stays at the head while it runs. OnTaskFinished dequeues it, and
            // ExecuteNextTask relies on Peek seeing it there.
            this.taskQueue.Enqueue(task);
            Monitor.Exit(this.taskQueue);

            if (task2execute != null)
            {
                // Honours the 2000 ms gap after the previous send.
                this.sendBlockResetEvent.WaitOne();
                // Opened by Dispose: nothing is run.
                if (this.taskQueue == null) return this.ErrorResult(task);
                this.executor.ExecuteTask(task2execute);
            }

            // wait for the task's completion
            resetEvent.WaitOne();
            // Woken by Dispose, which clears the tables below.
            if (this.taskQueue == null) return this.ErrorResult(task);

            // return the task's result
            Monitor.Enter(this.taskResults);
            object result = taskResults[task].Output;
            this.taskResults.Remove(task);
            Monitor.Exit(this.taskResults);

            Monitor.Enter(this.taskResetEvents);
            this.taskResetEvents[task].Dispose();
            this.taskResetEvents.Remove(task);
            this.retryTimes.Remove(task);
            Monitor.Exit(this.taskResetEvents);

            return result;
        }

        private void OnItemDownloaded(object sender, ItemDownloadedEventArgs args)
        {
            Monitor.Enter(this.itemDownloadResetEvent);
            this.itemDownloaded.Enqueue(args.Item);
            this.itemDownloadResetEvent.Set();
            Monitor.Exit(this.itemDownloadResetEvent);
        }

        private void OnTaskFinished(object sender, TaskCompletedEventArgs args)
        {
            if (canceled) return;

            Task task = args.Task;

            // These completions neither dequeue nor signal anything.
            if (task.TaskType == Task.Type.SetMessageOption || task.TaskType == Task.Type.Logout) return;

            // On a retryable failure the task stays at the head of the queue. Sends are blocked
            // for 2000 ms, and the same task runs again after retryInterval from nextTaskTimer.
            // Only a download's retry is run by ExecuteNextTask itself.
            if (!args.Success && args.Retry && this.retryTimes[task] < this.MaxRetry)
            {
                this.retryTimes[task]++;
                this.retryDownloadTask = task.TaskType == Task.Type.DownloadPosts || task.TaskType == Task.Type.DownloadMails;
                this.sendBlockResetEvent.Reset();
                this.enableSendTimer.Change(2000, Timeout.Infinite);
                if (this.retryInterval <= 300000) this.retryInterval += 2000;
                nextTaskTimer.Change(retryInterval, Timeout.Infinite);
                return;
            }

            if (canceled) return;

            if (!args.Success && this.ErrorHandler != null)
            {
                this.ErrorHandler(this, new PluginErrorEventArgs(this, args.Error.Message));
            }

            // Send tasks hand their result to the caller blocked in WaitForTaskComplete. Download
            // tasks instead mark the stream finished for the enumerator. Their event is disposed
            // here because the enumerator never removes it.
            switch (task.TaskType)
            {
                case Task.Type.CreateThread:
                case Task.Type.ReplyPost:
                case Task.Type.SendMail:
                case Task.Type.ReplyMail:
                    Monitor.Enter(this.taskResults);
                    taskResults[task] = new TaskResult(task, args.Success, args.Error, args.Result);
                    Monitor.Exit(this.taskResults);
                    Monitor.Enter(this.taskResetEvents);
                    taskResetEvents[task].Set();
                    Monitor.Exit(this.taskResetEvents);
                    break;
                case Task.Type.DownloadPosts:
                case Task.Type.DownloadMails:
                    Monitor.Enter(this.itemDownloadResetEvent);
                    this.downloadException = args.Error;
                    this.downloadFinished = true;
                    this.itemDownloadResetEvent.Set();
                    Monitor.Exit(this.itemDownloadResetEvent);
                    Monitor.Enter(this.taskResetEvents);
                    this.taskResetEvents[task].Dispose();
                    this.taskResetEvents.Remove(task);
                    this.retryTimes.Remove(task);
                    Monitor.Exit(this.taskResetEvents);
                    break;
                default:
                    break;
            }

            // Assumes the finished task is the head, which holds while only the head is ever
            // executed.
            Monitor.Enter(this.taskQueue);
            taskQueue.Dequeue();
            switch (task.TaskType)
            {
                case Task.Type.CreateThread:
                case Task.Type.ReplyPost:
                case Task.Type.SendMail:
                case Task.Type.ReplyMail:
                    // After every send attempt, the next task waits at least 2000 ms, until
                    // EnableSend reopens the gate.
                    this.sendBlockResetEvent.Reset();
                    this.enableSendTimer.Change(2000, Timeout.Infinite);
                    break;
                default:
                    break;
            }
            if (taskQueue.Count > 0)
            {
                // The next task starts 100 ms later on the timer thread.
                nextTaskTimer.Change(100, Timeout.Infinite);
            }
            Monitor.Exit(this.taskQueue);
        }

        private void EnableSend(object arg)
        {
            this.sendBlockResetEvent.Set();
        }

        private void ExecuteNextTask(object arg)
        {
            // Blocks the timer thread until sending is enabled again, even when the head is a
            // download.
            sendBlockResetEvent.WaitOne();
            // Released by Dispose.
            if (this.taskQueue == null) return;

            Task task = null;
            Monitor.Enter(this.taskQueue);
            if (taskQueue.Count > 0) task = taskQueue.Peek();
            Monitor.Exit(this.taskQueue);

            if (task == null) return;

            switch (task.TaskType)
            {
                case Task.Type.CreateThread:
                case Task.Type.ReplyPost:
                case Task.Type.SendMail:
                case Task.Type.ReplyMail:
                    executor.ExecuteTask(task);
                    break;
                case Task.Type.DownloadPosts:
                case Task.Type.DownloadMails:
                    // Normally a queued download is not executed here. Signaling its event lets
                    // the waiting enumerator reset the buffer and start it. On a retry the
                    // enumerator is already reading, so this thread resets the buffer and runs it
                    // again.
                    if (this.retryDownloadTask)
                    {
                        this.retryDownloadTask = false;
                        this.itemDownloadResetEvent.Reset();
                        this.itemDownloaded = new Queue<object>();
                        this.downloadFinished = false;
                        executor.ExecuteTask(task);
                    }
                    else
                    {
                        Monitor.Enter(this.taskResetEvents);
                        taskResetEvents[task].Set();
                        Monitor.Exit(this.taskResetEvents);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Wakes every waiting request with its error result, and ends a download being read with
        /// what it has. Because canceled stays true, nothing queued afterwards runs.
        /// </summary>
        public void CancelAllTasks()
        {
            this.canceled = true;
            Monitor.Enter(this.taskResults);
            Monitor.Enter(this.taskResetEvents);
            foreach (Task task in taskResetEvents.Keys)
            {
                taskResults[task] = new TaskResult(task, false, new InvalidOperationException("Manually cancelled"), this.ErrorResult(task));
            }
            Monitor.Exit(this.taskResetEvents);
            Monitor.Exit(this.taskResults);
            Monitor.Enter(this.taskResetEvents);
            foreach (Task task in taskResetEvents.Keys)
            {
                taskResetEvents[task].Set();
            }
            Monitor.Exit(this.taskResetEvents);
            Monitor.Enter(this.itemDownloadResetEvent);
            this.downloadFinished = true;
            this.itemDownloadResetEvent.Set();
            Monitor.Exit(this.itemDownloadResetEvent);
        }

        /// <summary>
        /// Downloads get an empty list, and everything else gets false so that the bool casts in
        /// the send methods succeed.
        /// </summary>
        private object ErrorResult(Task task)
        {
            switch (task.TaskType)
            {
                case Task.Type.DownloadMails:
                    return new List<Mail>();
                case Task.Type.DownloadPosts:
                    return new List<Post>();
                default:
                    return false;
            }
        }

        #region IBbsClient Members

        /// <summary>
        /// Download mails from mailbox
        /// </summary>
        /// <param name="task">Task DownloadMailsTask</param>
        /// <returns>Array of mails</returns>
        public IEnumerable<Mail> DownloadMails(DownloadMailsTask task)
        {
            // As an iterator, none of this runs until the first MoveNext, so nothing is queued
            // before enumeration starts.
            if (task == null) yield break;

            if (canceled) yield break;

            if (this.taskResetEvents.ContainsKey(task)) yield break;

            // create a new event for signaling
            ManualResetEvent resetEvent = new ManualResetEvent(false);
            Monitor.Enter(this.taskResetEvents);
            this.taskResetEvents.Add(task, resetEvent);
            Monitor.Exit(this.taskResetEvents);
            this.retryTimes.Add(task, 0);

            // insert into the tail of queue
            Task task2execute = null;
            Monitor.Enter(this.taskQueue);
            if (taskQueue.Count == 0)
            {
                nextTaskTimer.Change(Timeout.Infinite, Timeout.Infinite);
                task2execute = task;
            }
            this.taskQueue.Enqueue(task);
            Monitor.Exit(this.taskQueue);

            // Unlike sends, the enumerating thread starts the download itself. If other tasks are
            // ahead, it waits until ExecuteNextTask signals that this task reached the head.
            if (task2execute != null)
            {
                resetEvent.Set();
            }

            resetEvent.WaitOne();
            // Woken by CancelAllTasks or Dispose instead of ExecuteNextTask: nothing is run.
            if (canceled) yield break;
            
            // The buffer and flags are shared. The queue lets only one download run at a time, so
            // resetting them here cannot clobber another stream.
            this.itemDownloadResetEvent.Reset();
            this.itemDownloaded = new Queue<object>();
            this.downloadFinished = false;
            executor.ExecuteTask(task);

            while (true)
            {
                // Wakes on each downloaded item and once more when the task finishes.
                this.itemDownloadResetEvent.WaitOne();
                // The lock is let go across each yield, so OnItemDownloaded keeps filling the
                // buffer while the consumer works, and nothing stays locked if it stops early.
                Monitor.Enter(this.itemDownloadResetEvent);
                if (this.downloadFinished)
                {
                    while (this.itemDownloaded.Count > 0)
                    {
                        object item = this.itemDownloaded.Dequeue();
                        Monitor.Exit(this.itemDownloadResetEvent);
                        yield return item as Mail;
                        Monitor.Enter(this.itemDownloadResetEvent);
                    }
                    Monitor.Exit(this.itemDownloadResetEvent);
                    if (this.downloadException != null)
                    {
                        // Other exception types are rewrapped as WebException carrying only the
                        // message, so callers see just these three types.
                        if (this.downloadException is System.Net.WebException
                            || this.downloadException is System.Net.Sockets.SocketException
                            || this.downloadException is InvalidOperationException)
                            throw this.downloadException;
                        else
                            throw new System.Net.WebException(this.downloadException.Message);
                    }
                    else break;
                }

                // get all items
                while (this.itemDownloaded.Count > 0)
                {
                    object item = this.itemDownloaded.Dequeue();
                    Monitor.Exit(this.itemDownloadResetEvent);
                    yield return item as Mail;
                    Monitor.Enter(this.itemDownloadResetEvent);
                }
                Monitor.Exit(this.itemDownloadResetEvent);
            }
        }

        public bool SendMail(SendMailTask task)
        {
            return (bool)this.WaitForTaskComplete(task);
        }

        public bool ReplyMail(ReplyMailTask task)
        {
            return (bool)this.WaitForTaskComplete(task);
        }

        public bool CreateThread(CreateThreadTask task)
        {
            return (bool)this.WaitForTaskComplete(task);
        }

        public bool ReplyPost(ReplyPostTask task)
        {
            return (bool)this.WaitForTaskComplete(task);
        }

        public IEnumerable<Post> DownloadPosts(DownloadPostsTask task)
        {
            // As an iterator, none of this runs until the first MoveNext, so nothing is queued
            // before enumeration starts.
            if (task == null) yield break;

            if (canceled) yield break;

            if (this.taskResetEvents.ContainsKey(task)) yield break;

            // create a new event for signaling
            ManualResetEvent resetEvent = new ManualResetEvent(false);
            Monitor.Enter(this.taskResetEvents);
            this.taskResetEvents.Add(task, resetEvent);
            Monitor.Exit(this.taskResetEvents);
            this.retryTimes.Add(task, 0);

            // insert into the tail of queue
            Task task2execute = null;
            Monitor.Enter(this.taskQueue);
            if (taskQueue.Count == 0)
            {
                nextTaskTimer.Change(Timeout.Infinite, Timeout.Infinite);
                task2execute = task;
            }
            this.taskQueue.Enqueue(task);
            Monitor.Exit(this.taskQueue);

            // Unlike sends, the enumerating thread starts the download itself. If other tasks are
            // ahead, it waits until ExecuteNextTask signals that this task reached the head.
            if (task2execute != null)
            {
                resetEvent.Set();
            }

            resetEvent.WaitOne();
            // Woken by CancelAllTasks or Dispose instead of ExecuteNextTask: nothing is run.
            if (canceled) yield break;

            this.itemDownloadResetEvent.Reset();
            this.itemDownloaded = new Queue<object>();
            this.downloadFinished = false;
            executor.ExecuteTask(task);

            while (true)
            {
                this.itemDownloadResetEvent.WaitOne();
                // The lock is let go across each yield, so OnItemDownloaded keeps filling the
                // buffer while the consumer works, and nothing stays locked if it stops early.
                Monitor.Enter(this.itemDownloadResetEvent);
                if (this.downloadFinished)
                {
                    while (this.itemDownloaded.Count > 0)
                    {
                        object item = this.itemDownloaded.Dequeue();
                        Monitor.Exit(this.itemDownloadResetEvent);
                        yield return item as Post;
                        Monitor.Enter(this.itemDownloadResetEvent);
                    }
                    Monitor.Exit(this.itemDownloadResetEvent);
                    if (this.downloadException != null)
                    {
                        // Other exception types are rewrapped as WebException carrying only the
                        // message, so callers see just these three types.
                        if (this.downloadException is System.Net.WebException
                            || this.downloadException is System.Net.Sockets.SocketException
                            || this.downloadException is InvalidOperationException)
                            throw this.downloadException;
                        else
                            throw new System.Net.WebException(this.downloadException.Message);
                    }
                    else break;
                }

                // get all items
                while (this.itemDownloaded.Count > 0)
                {
                    object item = this.itemDownloaded.Dequeue();
                    Monitor.Exit(this.itemDownloadResetEvent);
                    yield return item as Post;
                    Monitor.Enter(this.itemDownloadResetEvent);
                }
                Monitor.Exit(this.itemDownloadResetEvent);
            }
        }

        #endregion

        #region IDispose Members

        public void Dispose()
        {
            this.canceled = true;
            this.executor.Disconnect();
            this.taskQueue.Clear();
            this.taskQueue = null;
            // Wakes the requests still waiting, also at the send gate. A send sees no queue and
            // returns its error result, a download ends; neither touches the tables or its event.
            this.CancelAllTasks();
            this.sendBlockResetEvent.Set();
            Monitor.Enter(this.taskResetEvents);
            foreach (ManualResetEvent resetEvent in this.taskResetEvents.Values)
            {
                resetEvent.Dispose();
            }
            Monitor.Exit(this.taskResetEvents);
            this.taskResetEvents.Clear();
            this.taskResetEvents = null;
            this.taskResults.Clear();
            this.taskResults = null;
            this.retryTimes.Clear();
            this.retryTimes = null;
            this.nextTaskTimer.Dispose();
            this.enableSendTimer.Dispose();
            this.sendBlockResetEvent.Dispose();
            this.itemDownloadResetEvent.Dispose();
        }

        #endregion
    }
}
