using System;

namespace TalnoMex.iHunter.Plugins.BBS
{
    /// <summary>
    /// What a finished send task hands back to the caller waiting for it.
    /// </summary>
    public class TaskResult
    {
        public Task Task
        {
            get;
            private set;
        }

        public bool Success
        {
            get;
            private set;
        }

        public Exception Error
        {
            get;
            private set;
        }

        public object Output
        {
            get;
            private set;
        }

        public TaskResult(Task task, bool success, Exception error, object output)
        {
            Task = task;
            Success = success;
            Error = error;
            Output = output;
        }
    }

    /// <summary>
    /// A task the executor has finished: its result, the error when it failed, and whether it may
    /// be tried again.
    /// </summary>
    public class TaskCompletedEventArgs : EventArgs
    {
        public Task Task
        {
            get;
            private set;
        }

        public bool Success
        {
            get;
            private set;
        }

        public Exception Error
        {
            get;
            private set;
        }

        public object Result
        {
            get;
            private set;
        }

        public bool Retry
        {
            get;
            private set;
        }

        public TaskCompletedEventArgs(Task task, bool success, Exception error, object result, bool retry)
        {
            Task = task;
            Success = success;
            Error = error;
            Result = result;
            Retry = retry;
        }
    }

    /// <summary>
    /// A mail or a post the executor has just read.
    /// </summary>
    public class ItemDownloadedEventArgs : EventArgs
    {
        public object Item
        {
            get;
            private set;
        }

        public ItemDownloadedEventArgs(object item)
        {
            Item = item;
        }
    }
}
