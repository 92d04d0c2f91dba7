/*
 * Asks the server for its version first, then loads a configuration based on it. Version 5 and
 * above returns GetPulseConfiguration, which takes no key, while earlier versions return GetTarget
 * for the stored key. The reply goes into Document, and Version exposes the number the server
 * reported.
 */
using System.ComponentModel;
using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
    public class GetTargetCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;

        /// <summary>
        /// use the properties to retrieve the response values.
        /// </summary>
        public int Version
        {
            get { return mVersion; }
        }
        /// <summary>
        /// Stays -1 until GetVersion returns, and remains -1 if that call fails.
        /// </summary>
        int mVersion = -1;

        public GetTargetCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());

            mVersion = service.GetVersion();

            // The branch depends on the version just fetched, so GetVersion must come first; a
            // reported 4 sends the key to GetTarget, while 5 does not use the key.
            if (mVersion >= 5)
            {
                Document = service.GetPulseConfiguration();
            }
            else
            {
                Document = service.GetTarget(mLiveHelpKey);
            }
        }
    }
}
