/*
 * Updates a comment's subject, text and status on the server. The update is allowed only for
 * server versions 4 and above, as read from FeedbackExplorerFile.CurrentFile.
 */
using System.ComponentModel;
using System;
using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
    public class UpdateCommentBackgroundWorker : FeedbackCustomBackgroundWorker
    {
        string mCommentID;
		string mSubject;
		string mComment;
		byte mStatus;

        public UpdateCommentBackgroundWorker(ExecContext exe, IUrl url, string commentID, string subject, string comment, byte status)
            : base(exe, url)
        {
            mCommentID = commentID;
			mSubject = subject;
			mComment = comment;
			mStatus = status;
        }

        protected override void OnDoWork2(DoWorkEventArgs e)
        {
            base.OnDoWork2(e);

			// Version 3, for example, throws NotSupportedException before any ServiceClient is
			// made, while version 4 goes on to UpdateComment; the exception is not a
			// SoapException, so OnDoWork1 lets it out unchanged.
			if (FeedbackExplorerFile.CurrentFile.ServerVersion < 4)
            {
                throw new NotSupportedException(S.Get(1, "The Feedback Server you are connecting to does not support this feature."));
            }

			ServiceClient service = new ServiceClient(Url.ToString());

            service.UpdateComment(mCommentID, mSubject, mComment, mStatus);
        }
    }
}
