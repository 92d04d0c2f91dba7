/*
 * Fetches registered users for a key, choosing the service call by the shared server version.
 * Version 2 or lower uses GetRegisteredUsers with the key alone, and version 3 or higher uses
 * GetRegisteredUsers3 with the from and to dates. The reply goes into Document.
 */
using System;
using System.ComponentModel;
using B3.CoreKit;
using B3.LiveHelpCommonKit;
using Client.Service.FeedbackExplorer;

namespace Client.Service.FeedbackExplorer
{
    public class GetRegisteredUsersCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;

        DateTime? mFromDateTime;
        DateTime? mToDateTime;

        public GetRegisteredUsersCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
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

            // No version is refused here, so version 1 also takes this branch, and the stored
            // dates are not sent.
            if (FeedbackExplorerFile.CurrentFile.ServerVersion <= 2)
            {
                Document = service.GetRegisteredUsers(mLiveHelpKey);
            }
            else
            {
                Document = service.GetRegisteredUsers3(mLiveHelpKey, mFromDateTime, mToDateTime);
            }
        }
    }
}
