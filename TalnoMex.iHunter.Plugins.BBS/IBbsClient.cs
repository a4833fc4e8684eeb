/*
 * Contract for a BBS client: downloads return sequences of mails or posts, while sending, replying
 * and creating threads return a bool for success.
 */
using System.Collections.Generic;

namespace TalnoMex.iHunter.Plugins.BBS
{
    public interface IBbsClient
    {
        IEnumerable<Mail> DownloadMails(DownloadMailsTask task);
        bool SendMail(SendMailTask task);
        bool ReplyMail(ReplyMailTask task);

        bool CreateThread(CreateThreadTask task);
        bool ReplyPost(ReplyPostTask task);
        IEnumerable<Post> DownloadPosts(DownloadPostsTask task);
    }
}
