/*
 * Resets view counts for a set of topic paths under a key by sending the key and the path list, as
 * an array, to ResetTopicViews.
 */
using System.Collections.Generic;
using System.ComponentModel;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;

namespace Client.Service.FeedbackExplorer
{
    public class ResetTopicViewsCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;
        List<string> mTopicPaths;

        public ResetTopicViewsCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey, List<string> topicPaths)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;
            mTopicPaths = topicPaths;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());			
			// The constructor stores the caller's list reference, so the list's contents at run
			// time, not at construction, are what is sent.
			service.ResetTopicViews(mLiveHelpKey, mTopicPaths.ToArray());
        }
    }
}
