/*
 * Deletes a set of topic ratings under one key: the rating IDs are held as a list from
 * construction and sent with the key to DeleteTopicRatings when the work runs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
    public class DeleteTopicRatingsCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;
        List<int> mRatingIDs;

        public DeleteTopicRatingsCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey, List<int> ratingIDs)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;
            mRatingIDs = ratingIDs;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());
            // The constructor stores the caller's list reference, so its contents at run time are
            // what ToArray copies; a null list throws NullReferenceException, which is not a
            // SoapException and passes out of OnDoWork1 unchanged.
            service.DeleteTopicRatings(mLiveHelpKey, mRatingIDs.ToArray());
        }
    }
}
