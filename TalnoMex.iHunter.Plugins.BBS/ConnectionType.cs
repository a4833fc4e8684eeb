/*
 * Lists the ways to reach the BBS: Telnet, SSH1 or SSH2.
 */
namespace TalnoMex.iHunter.Plugins.BBS
{
    public enum ConnectionType
    {
        Telnet,
        SSH1,
        SSH2
    }
}
