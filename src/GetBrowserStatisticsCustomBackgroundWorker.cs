/*
 * Fetches browser statistics for a key within a from and to date range that may be null, and only
 * from servers of version 3 or later. OnDoWork2 reads ServerVersion from the shared
 * FeedbackExplorerFile.CurrentFile before any network call and stores the service's reply in
 * Document.
 */
using System;
using System.ComponentModel;
using B3.AppKit;
using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
    public class GetBrowserStatisticsCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;

        DateTime? mFromDateTime;
        DateTime? mToDateTime;

        public GetBrowserStatisticsCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;

            mFromDateTime = fromDateTime;
            mToDateTime = toDateTime;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            // Version 2 throws here, before a ServiceClient is created, while version 3 continues;
            // the NotSupportedException is not a SoapException, so OnDoWork1 lets it out
            // unchanged.
            if (FeedbackExplorerFile.CurrentFile.ServerVersion < 3)
            {
                throw new NotSupportedException(S.Get(1, "The Feedback Server you are connecting to does not support this feature."));
            }

            ServiceClient service = new ServiceClient(Url.ToString());

            // Null from or to dates are passed to the service as null.
            Document = service.GetBrowserStatistics(mLiveHelpKey, mFromDateTime, mToDateTime);
        }
    }
}
