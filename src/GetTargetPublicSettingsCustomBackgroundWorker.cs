/*
 * Queries a server's public settings for the given pid: whether anonymous use is enabled, then the
 * server version, in two separate calls made in that order. Results are read from AnonymousEnabled
 * and Version after the work runs.
 */
using System.ComponentModel;
using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
    public class GetTargetPublicSettingsCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mPid;

        bool mAnonymousEnabled;
        public bool AnonymousEnabled
        {
            get { return mAnonymousEnabled; }
        }

        /// <summary>
        /// use the properties to retrieve the response values.
        /// </summary>
        public int Version
        {
            get { return mVersion; }
        }
        /// <summary>
        /// Stays -1 until GetVersion returns; because GetAnonymousEnabled runs first, a failure
        /// there leaves Version at -1 and AnonymousEnabled at false.
        /// </summary>
        int mVersion = -1;

        public GetTargetPublicSettingsCustomBackgroundWorker(ExecContext exe, IUrl url, string pid)
            : base(exe, url)
        {
            mPid = pid;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(this.Url.ToString());

            mAnonymousEnabled = service.GetAnonymousEnabled(mPid);
            mVersion = service.GetVersion();
        }
    }
}
