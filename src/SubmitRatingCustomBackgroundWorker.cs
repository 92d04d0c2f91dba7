/*
 * Submits one topic rating with a comment. It derives directly from CustomBackgroundWorker, not
 * from the Feedback base, so it keeps its own URL and its own catch, and no SOAP fault translation
 * applies.
 */
using System.ComponentModel;
using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
    public class SubmitRatingCustomBackgroundWorker : B3.AppKit.CustomBackgroundWorker
    {
        IUrl mUrl;

        int mRating;
        string mTopicID;
        string mComment;

        public SubmitRatingCustomBackgroundWorker(ExecContext exe, IUrl url, string topicID, int rating, string comment)
			: base(exe)
        {
            mUrl = url;

            mTopicID = topicID;
            mRating = rating;
            mComment = comment;

            // Set in the constructor, so the setting is already in place on the new worker.
            ContinueRunOnOwnerDispose = true;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
			try
			{
				ServiceClient service = new ServiceClient(mUrl.ToString());
				service.SubmitRating(mTopicID, mRating, mComment);
			}
			catch (System.Exception ex)
			{
				// Every failure here is reported as the key message, with its cause inside.
				throw new System.Exception(S.Get(4, "The Feedback key is invalid or has expired."), ex);
			}
		}
    }
}
