/*
 * Fetches every comment for one topic path under a Feedback key: OnDoWork2 calls
 * GetAllTopicComments and stores the returned document in the inherited Document property.
 */
using System.ComponentModel;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;

namespace Client.Service.FeedbackExplorer
{
    public class GetAllTopicCommentsCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;
        string mTopicPath;

        public GetAllTopicCommentsCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey, string topicPath)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;
            mTopicPath = topicPath;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());


            // Document is assigned only if the call returns; if it throws, Document keeps its
            // previous value.
            Document = service.GetAllTopicComments(mLiveHelpKey, mTopicPath);
        }
    }
}
