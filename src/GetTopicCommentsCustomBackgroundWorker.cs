/*
 * Fetches one topic's comments. The request also carries the current user's Guid and Username,
 * taken from a user profile for the server's host that is loaded from the registry, and the reply
 * is stored in Document.
 */
using System.ComponentModel;
using B3.CoreKit;
using B3.LiveHelpCommonKit;

namespace Client.Service.FeedbackExplorer
{
    public class GetTopicCommentsCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mTopicId;

        public GetTopicCommentsCustomBackgroundWorker(ExecContext exe, IUrl url, string topicId)
            : base(exe, url)
        {
            mTopicId = topicId;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

            ServiceClient service = new ServiceClient(Url.ToString());

            // The profile is built for Url.Host and loaded from the registry before its items are
            // read.
            UserProfile userProfile = new UserProfile(Url.Host);
            userProfile.LoadFromRegistry();

            Document = service.GetTopicComments(mTopicId, userProfile.GetItem("Guid"), userProfile.GetItem("Username"));
        }
    }
}
