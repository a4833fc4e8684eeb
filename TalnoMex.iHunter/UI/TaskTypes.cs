namespace TalnoMex.iHunter.UI
{
    // The two types of the older TaskRunner (TalnoMex.iHunter.UI/TaskRunner.cs) that the fuller
    // one beside this file needs; the older class stays out of the build.
    public delegate void TaskCompleteEventHandler(object sender, TaskCompleteEventArgs e);
    public enum TaskType { None, SynchronizeAll, SynchronizeChannel, SynchronizeFolder, SynchronizeMessages, DownloadAttachment }
}
