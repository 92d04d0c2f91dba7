/*
 * Sets one status on several comments under a key. The comment IDs are held in a list from
 * construction and sent as an array, together with the CommentStatus, to SetCommentStatus.
 */
using System.Collections.Generic;
using System.ComponentModel;
using B3.CoreKit;
using B3.LiveHelpCommonKit;
using Client.Service.FeedbackExplorer;

namespace Client.Service.FeedbackExplorer
{
    public class SetCommentStatusCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;

        List<string> mCommentIDs;
        CommentStatus mStatus;

        public SetCommentStatusCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey, List<string> commentIDs, CommentStatus status)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;

            mCommentIDs = commentIDs;
            mStatus = status;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());
            // Every ID in the list gets the same status in a single call, and duplicate IDs are
            // sent as they are.
            service.SetCommentStatus(mLiveHelpKey, mCommentIDs.ToArray(), mStatus);
        }
    }
}
