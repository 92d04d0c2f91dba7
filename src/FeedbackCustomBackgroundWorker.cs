/*
 * Base for the Feedback workers: OnDoWork1 calls the OnDoWork2 hook, which subclasses override to
 * make their web service call, and turns SOAP faults from it into plain exceptions with readable
 * messages. Client faults become NotSupportedException, and server faults with detail are read for
 * an Exception element whose ErrorCode picks an expired-key, invalid-key or general message.
 * Exceptions that are not SoapException, including those thrown by subclass version checks, are
 * not caught.
 */
using System;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System.Xml;
using B3.CoreKit;
using B3.LiveHelpCommonKit;
using Client.Service.FeedbackExplorer;
using B3.AppKit;

namespace Client.Service.FeedbackExplorer
{
    public class FeedbackCustomBackgroundWorker : OpenXmlDocumentCustomBackgroundWorker
    {	
        public FeedbackCustomBackgroundWorker(ExecContext exe, IUrl url)
            : base(exe, url) {}
	
        protected override void OnDoWork1(DoWorkEventArgs e)
		{
			try
			{
                OnDoWork2(e);
			}
			catch (SoapException ex)
			{
                if (SoapException.IsClientFaultCode(ex.Code))
                {
                    // The original SoapException is not attached as the inner exception of this
                    // NotSupportedException.
                    throw new NotSupportedException(S.Get(1, "The Feedback Server you are connecting to does not support this feature."));
                }
                else if (SoapException.IsServerFaultCode(ex.Code) && ex.Detail != null)
				{
                    // Message and ErrorCode are read from the Exception child of the fault detail,
                    // with -1 passed as the ErrorCode fallback.
                    XmlNode exNode = B3.XmlKit.XmlNodeWrapper.LookupChild(ex.Detail, "Exception");
                    string message = B3.XmlKit.XmlNodeWrapper.GetAttributeString(exNode, "Message", null);
                    int errorCode = B3.XmlKit.XmlNodeWrapper.GetAttributeInt(exNode, "ErrorCode", -1);

                    // Enum.Parse accepts a numeric string, so ErrorCode 7, for example, parses to
                    // the member with value 7, or to an unnamed value if none has it.
                    LiveHelpExceptionCode lhex = (LiveHelpExceptionCode)Enum.Parse(typeof(LiveHelpExceptionCode), errorCode.ToString());

                    if (lhex == LiveHelpExceptionCode.KeyExpired)
                    {
                        throw new Exception(S.Get(2, "The Feedback key is expired."));
                    }
                    else if (lhex == LiveHelpExceptionCode.KeyInvalid)
                    {
                        throw new Exception(S.Get(3, "The Feedback key is invalid."));
                    }
                    else
                    {
                        if (message == null)
                        {
                            // When the detail has no Message attribute, the fault's own message is
                            // used instead.
                            message = ex.Message;
                        }
                        throw new Exception(message);
                    }
				}

                // Any other fault passes through unchanged.
                throw;
			}
		}

        /// <summary>
        /// Empty here, so a worker that does not override it does nothing inside the try.
        /// </summary>
        protected virtual void OnDoWork2(DoWorkEventArgs e)
        {
        }
	}
}
