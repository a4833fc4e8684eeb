namespace TalnoMex.iHunter.UI
{
    // The two types of this older TaskRunner that the fuller one in 003 needs; its class stays
    // out of the build.
    public delegate void TaskCompleteEventHandler(object sender, TaskCompleteEventArgs e);
    public enum TaskType { None, SynchronizeAll, SynchronizeChannel, SynchronizeFolder, SynchronizeMessages, DownloadAttachment }
}
