/*
 * Resets search counts for a key on the server. The query strings and the result numbers are sent
 * as two arrays, built from the lists held since construction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
    public class ResetSearchCountsCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;
        List<string> mSearchQueries;
        List<int> mSearchResults;

        public ResetSearchCountsCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey, List<string> searchQueries, List<int> searchResults)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;
            mSearchQueries = searchQueries;
            mSearchResults = searchResults;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());
            // The lists are converted only when the work runs and are sent as they stand, with no
            // check on their lengths here; a null list throws NullReferenceException, which passes
            // out of OnDoWork1 unchanged.
            service.ResetSearchCounts(mLiveHelpKey, mSearchQueries.ToArray(), mSearchResults.ToArray());
        }
    }
}
