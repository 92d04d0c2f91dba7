/*
 * Uploads a synonyms file for a key. Here Document is input rather than output: the constructor
 * stores the caller's XmlDocument in it, and OnDoWork2 sends that document with the key to
 * SetSynonymsFile.
 */
using System.ComponentModel;
using System.Xml;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;

namespace Client.Service.FeedbackExplorer
{
    public class SetTargetSynonymFileCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mLiveHelpKey;

        public SetTargetSynonymFileCustomBackgroundWorker(ExecContext exe, IUrl url, string liveHelpKey, XmlDocument doc)
            : base(exe, url)
        {
            mLiveHelpKey = liveHelpKey;

            // Any change made to Document before the work runs changes what is sent.
            Document = doc;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());
            service.SetSynonymsFile(mLiveHelpKey, Document);
        }
    }
}
