/*
 * Reads a topic's average rating and rating count from the Feedback server by topic ID. Unlike
 * most Feedback workers, it overrides OnDoWork itself without calling the base OnDoWork, and it
 * does not override OnDoWork2, so its own catch decides how failures surface. Rating and
 * RatingCount expose the parsed values once the work has run.
 */
using System.ComponentModel;
using B3.CoreKit;
using B3.XmlKit;

namespace Client.Service.FeedbackExplorer
{
    public class GetRatingCustomBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mTopicID;

        /// <summary>
        /// Both fields stay 0 until the work has run and the reply has been parsed.
        /// </summary>
        double mRating;
        int mRatingCount;

        public double Rating
        {
            get { return mRating; }
        }

        public int RatingCount
        {
            get { return mRatingCount; }
        }

        public GetRatingCustomBackgroundWorker(ExecContext exe, IUrl url, string topicID)
            : base(exe, url)
        {
            mTopicID = topicID;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
			try
			{
				ServiceClient service = new ServiceClient(Url.ToString());

				Document = service.GetAverageRating(mTopicID);

                // Both values come from attributes on the reply's root element, and -1 is passed
                // as the fallback for each.
                mRating = XmlNodeWrapper.GetAttributeDouble(Document.DocumentElement, "AverageRating", -1);
                mRatingCount = XmlNodeWrapper.GetAttributeInt(Document.DocumentElement, "RatingCount", -1);
			}
			catch (System.Exception ex)
			{
				// Every failure here, including network errors, is reported with the same key
				// message, with its cause inside.
				throw new System.Exception(S.Get(4, "The Feedback key is invalid or has expired."), ex);
			}
        }
    }
}
