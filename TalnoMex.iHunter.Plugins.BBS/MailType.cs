/*
 * Lists the kinds of mail item: ordinary mail, a forwarded post or a message.
 */
namespace TalnoMex.iHunter.Plugins.BBS
{
    public enum MailType
    {
        NormalMail,
        ForwardedPost,
        Message
    }
}
