/*
 * Fetches CSH call data for a key, choosing the service method by the server version held in
 * FeedbackExplorerFile.CurrentFile. Version 1 is refused, version 2 gets the call without a date
 * range, and any other version gets GetCshCalls3 with the from and to dates, which may be null.
 * The reply is stored in Document.
 */
using System;
using System.ComponentModel;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;

namespace Client.Service.FeedbackExplorer
{
    public class GetCshCallsCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;
        DateTime? mFromDateTime;
        DateTime? mToDateTime;

        public GetCshCallsCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;

            mFromDateTime = fromDateTime;
            mToDateTime = toDateTime;
        }


        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            // Only the value 1 is refused, and the exception is thrown before any ServiceClient is
            // made.
            if (FeedbackExplorerFile.CurrentFile.ServerVersion == 1)
            {
                throw new NotSupportedException(S.Get(1, "The Feedback Server you are connecting to does not support this feature."));
            }

            ServiceClient service = new ServiceClient(Url.ToString());

            // With version 2 the stored dates are not sent; a version of 4, for example, goes to
            // GetCshCalls3.
            if (FeedbackExplorerFile.CurrentFile.ServerVersion == 2)
            {
                Document = service.GetCshCalls(mLiveHelpKey);
            }
            else
            {
                Document = service.GetCshCalls3(mLiveHelpKey, mFromDateTime, mToDateTime);
            }
        }
    }
}
