/*
 * Fetches ratings for one topic, choosing the call by the server version read from
 * FeedbackExplorerFile.CurrentFile. Servers below version 3 get the topic alone, and the rest also
 * get the from and to dates, which may be null. The reply is stored in Document.
 */
using System;
using System.ComponentModel;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;

namespace Client.Service.FeedbackExplorer
{
    public class GetTopicRatingsCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mTopic;

        DateTime? mFromDateTime;
        DateTime? mToDateTime;

        public GetTopicRatingsCustomBackgroundWorker(ExecContext exe, IUrl url, string topic, DateTime? fromDateTime, DateTime? toDateTime)
            : base(exe, url)
        {
            mTopic = topic;

            mFromDateTime = fromDateTime;
            mToDateTime = toDateTime;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());

            // For example, version 2 calls GetTopicRatings and drops both dates, while version 3
            // calls GetTopicRatings3; no version is refused here.
            if (FeedbackExplorerFile.CurrentFile.ServerVersion < 3)
            {
                Document = service.GetTopicRatings(mTopic);
            }
            else
            {
                Document = service.GetTopicRatings3(mTopic, mFromDateTime, mToDateTime);
            }
        }
    }
}
