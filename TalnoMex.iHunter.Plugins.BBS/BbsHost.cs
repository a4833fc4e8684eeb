namespace TalnoMex.iHunter.Plugins.BBS
{
    /// <summary>
    /// The board a channel logs in to: which kind of host it is, where it is, how it is reached,
    /// and the account.
    /// </summary>
    public class BbsHost
    {
        public HostType HostType
        {
            get;
            set;
        }

        public string HostAddress
        {
            get;
            set;
        }

        public int Port
        {
            get;
            set;
        }

        public ConnectionType ConnectionType
        {
            get;
            set;
        }

        public string Username
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }
    }
}
