/*
 * Clears the data held on the Feedback server for one key: OnDoWork2 builds a ServiceClient for
 * Url and calls ClearData with the key stored at construction, and reads nothing back.
 */
using System.ComponentModel;
using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
    public class ClearDataCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;

        public ClearDataCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());
            service.ClearData(mLiveHelpKey);
        }
    }
}
