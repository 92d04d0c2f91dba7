/*
 * Resets the operating system statistics kept for one Feedback key: OnDoWork2 makes a
 * ServiceClient for Url and calls ResetOperatingSystemStatistics with the stored key, returning
 * nothing; when called through OnDoWork1, SOAP faults are mapped to messages there.
 */
using System.ComponentModel;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;

namespace Client.Service.FeedbackExplorer
{
    public class EditResetOperatingSystemStatisticsBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;

        public EditResetOperatingSystemStatisticsBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());
            service.ResetOperatingSystemStatistics(mLiveHelpKey);
        }
    }
}
