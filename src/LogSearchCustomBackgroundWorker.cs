/*
 * Records one search on the Feedback server. The constructor captures the pid, user Guid, search
 * type, result count, language and query text, and OnDoWork2 forwards all six, in that order, to
 * LogSearch. Nothing is read back from the server.
 */
using System.ComponentModel;
using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
    public class LogSearchCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mPid;
        string mUserGuid;
        byte mSearchType;
        int mResultCount;
        string mLanguage;
        string mQuery;

        public LogSearchCustomBackgroundWorker(ExecContext exe, IUrl url, string pid, string userGuid, byte searchType, int resultCount, string language, string query)
            : base(exe, url)
        {
            mPid = pid;
            mUserGuid = userGuid;
            mSearchType = searchType;
            mResultCount = resultCount;
            mLanguage = language;
            mQuery = query;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());


            // Values are sent as given; the search type byte and the result count are not checked
            // here.
            service.LogSearch(mPid, mUserGuid, mSearchType, mResultCount, mLanguage, mQuery);
        }
    }
}
