/*
 * Fetches the topic list for a key. The older GetTopics is used only when the shared server
 * version is exactly 1, and otherwise GetTopics2 is called with the from and to dates. The chosen
 * call's reply becomes the worker's Document.
 */
using System;
using System.ComponentModel;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;

namespace Client.Service.FeedbackExplorer
{
    public class GetTopicsCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;
        DateTime? mFromDateTime;
        DateTime? mToDateTime;

        public GetTopicsCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;

            mFromDateTime = fromDateTime;
            mToDateTime = toDateTime;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());

            // Only the value 1 takes the key-only call; 2, 3 and any other version send the dates
            // too, even when they are null.
            if (FeedbackExplorerFile.CurrentFile.ServerVersion == 1)
            {
                Document = service.GetTopics(mLiveHelpKey);
            }
            else
            {
                Document = service.GetTopics2(mLiveHelpKey, mFromDateTime, mToDateTime);
            }
        }
    }
}
