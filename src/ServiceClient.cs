/*
 * Wraps the generated FeedbackExplorer web service proxy, pointing it at the given server URL and
 * forwarding each call to it. Methods named Try catch every exception and return a string prefixed
 * ok: or error: instead of throwing; the other methods let proxy exceptions propagate. Queries
 * that return XML reparse the returned node into a new XmlDocument. Profile methods first write
 * the current UI language order into the caller's profile. GetVersion asks the server once and
 * caches the answer, and GetComments chooses which service call to use from the current file's
 * server version.
 */
using System;
using System.Security.Principal;
using System.Xml;
using System.Web.Services;
using System.Web.Services.Protocols;

using B3.CoreKit;
using B3.LiveHelpCommonKit;
using B3.XmlKit;

using Client.Service.FeedbackExplorer.Service.FeedbackExplorer;

namespace Client.Service.FeedbackExplorer
{
	public class ServiceClient: Controller
	{
		Service.FeedbackExplorer.FeedbackExplorer mService;
		/// <summary>
		/// Cached server version; null until GetVersion first succeeds or falls back, and not reset
		/// when UrlSource changes.
		/// </summary>
		int? mVersion;

		public ServiceClient(string fullServerPath)
		{
			// The proxy is created once per client and reused for every call, with fullServerPath
			// as its endpoint.
			mService = new Service.FeedbackExplorer.FeedbackExplorer();
			mService.Url = fullServerPath;
		}

		/// <summary>
		/// Changing the URL sends every later call on this instance to the new endpoint.
		/// </summary>
		public string UrlSource
		{
			get { return mService.Url; }
			set { mService.Url = value; }
		}

		/// <summary>
		/// The language list is joined with semicolons, stored in the profile's UILanguageOrder
		/// item and also sent as the last argument. The caller's profile is therefore changed even
		/// if the call fails.
		/// </summary>
		public string TryStartActivateUser(UserProfile profile)
		{
			try
			{
				string langs = StringManager.Languages.Save(";");
				profile.Items["UILanguageOrder"] = langs;

				string result = mService.StartActivateUser(
					profile.Items["Username"],
					profile.Items["EmailAddress"],
					profile.GetItem("FirstName"),
					profile.GetItem("LastName"),
					profile.GetItem("Country"),
					profile.GetItem("PostalCode"),
					profile.GetItem("Gender"),
					langs);

				// On success the result is prefixed with ok:; any exception, including one raised
				// while reading profile items, becomes error: followed by its message, so nothing
				// is thrown.
				return "ok:" + result;
			}
			catch (Exception ex)
			{
				return "error:" + ex.Message;
			}
		}

		public string TryStartActivateUser2(UserProfile profile)
		{
			try
			{
				string langs = StringManager.Languages.Save(";");
				profile.Items["UILanguageOrder"] = langs;

				// Sends the whole profile as XML, including the UILanguageOrder item just set,
				// instead of individual fields.
				XmlDocument doc = profile.ToXml();

				string result = mService.StartActivateUser2(doc.OuterXml);

				return "ok:" + result;
			}
			catch (Exception ex)
			{
				return "error:" + ex.Message;
			}
		}

		public string TryCheckUserStatus(string guid)
		{
			try
			{
				string status = mService.CheckUserStatus(guid);
				return "ok:" + status;
			}
			catch (Exception ex)
			{
				return "error:" + ex.Message;
			}
		}

		/// <summary>
		/// Not wrapped in a try, so service failures from this and the other void forwarders reach
		/// the caller.
		/// </summary>
		public void LogTopic(string tid, byte eventType)
		{
			mService.LogTopic(tid, eventType);
		}

		public void LogTopic(string tid, string cshID, byte eventType)
		{
			// The overload that takes a CSH id is sent to LogTopic2 on the service.
			mService.LogTopic2(tid, cshID, eventType);
		}

		public void LogSearch(string pid, string userGuid, byte searchType, int resultCount, string language, string query)
		{
			mService.LogSearch(pid, userGuid, searchType, resultCount, language, query);
		}

		public string TryAddComment(string tid, string userGuid, string username, string subject, string comment, string parentCommentID)
		{
			try
			{
				// The service result is joined to ok: inside the try, so an exception from
				// AddComment becomes error: and no unprefixed value is returned.
				return "ok:" + mService.AddComment(tid, userGuid, username, subject, comment, parentCommentID);
			}
			catch (Exception ex)
			{
				return "error:" + ex.Message;
			}
		}

		public void SetCommentStatus(string liveHelpKey, string[] commentIDs, B3.LiveHelpCommonKit.CommentStatus status)
		{
			// The enum is sent as its byte value, so CommentStatus values must fit in a byte.
			mService.SetCommentStatus(liveHelpKey, commentIDs, (byte)status);
		}

		public XmlDocument GetRegisteredUsers(string liveHelpKey)
		{
			// The returned node's OuterXml is parsed into a new document, so callers receive a
			// standalone XmlDocument; a null node from the service throws here.
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetRegisteredUsers(liveHelpKey).OuterXml;

			return doc;
		}

		public XmlDocument GetRegisteredUsers3(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetRegisteredUsers3(liveHelpKey, fromDateTime, toDateTime).OuterXml;

			return doc;
		}

		public bool CheckValidUser(string pid, string userGuid)
		{
			return mService.CheckValidUser(pid, userGuid);
		}

		public string UpdateUserProfile(Guid guid, UserProfile profile)
		{
			string langs = StringManager.Languages.Save(";");
			profile.Items["UILanguageOrder"] = langs;

			XmlDocument doc = profile.ToXml();

			// Unlike the Try methods, this lets exceptions propagate and returns the service's
			// string without a prefix.
			return mService.UpdateUserProfile(guid.ToString(), doc.OuterXml);
		}

		public XmlDocument GetTopics(string liveHelpKey)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetTopics(liveHelpKey).OuterXml;

			return doc;
		}

		public XmlDocument GetTopics2(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetTopics2(liveHelpKey, fromDateTime, toDateTime).OuterXml;

			return doc;
		}

		public XmlDocument GetCshCalls(string liveHelpKey)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetCshCalls(liveHelpKey).OuterXml;

			return doc;
		}

		public XmlDocument GetCshCalls3(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetCshCalls3(liveHelpKey, fromDateTime, toDateTime).OuterXml;

			return doc;
		}
		
		public XmlDocument GetBrowserStatistics(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetBrowserStatistics(liveHelpKey, fromDateTime, toDateTime).OuterXml;

			return doc;
		}

		public XmlDocument GetOSStatistics(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetOSStatistics(liveHelpKey, fromDateTime, toDateTime).OuterXml;

			return doc;
		}

		public XmlDocument GetSearchQueries(string liveHelpKey, DateTime oldest)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetSearchQueries(liveHelpKey, oldest).OuterXml;

			return doc;
		}

		public XmlDocument GetSearchQueries(string liveHelpKey, DateTime? oldest, int numResults)
		{
			XmlDocument doc = new XmlDocument();

			// A null oldest is sent as DateTime.MinValue, the earliest representable date.
			DateTime oldestValue = DateTime.MinValue;

			if (oldest.HasValue)
			{
				oldestValue = oldest.Value;
			}

			doc.InnerXml = mService.GetSearchQueriesWithSpecifiedResults(liveHelpKey, oldestValue, numResults).OuterXml;

			return doc;
		}
				
		public XmlDocument GetSearchQueries3(string liveHelpKey, int numResults, DateTime? fromDateTime, DateTime? toDateTime)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetSearchQueriesWithSpecifiedResults3(liveHelpKey, numResults, fromDateTime, toDateTime).OuterXml;

			return doc;
		}

		public XmlDocument GetAverageRating(string tid)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetAverageRating(tid).OuterXml;

			return doc;
		}

		public void SubmitRating(string tid, int rating, string comment)
		{
			mService.SubmitRating(tid, rating, comment);
		}

		public XmlDocument GetTopicRatings(string tid)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetTopicRatings(tid).OuterXml;

			return doc;
		}

		public XmlDocument GetTopicRatings3(string tid, DateTime? fromDateTime, DateTime? toDateTime)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetTopicRatings3(tid, fromDateTime, toDateTime).OuterXml;

			return doc;
		}
		
		public XmlDocument GetAllTopicComments(string liveHelpKey, string topicPath)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetAllTopicComments(liveHelpKey, topicPath).OuterXml;

			return doc;
		}

		public XmlDocument GetTopicComments(string tid, string userGuid, string userName)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetTopicComments(tid, userGuid, userName).OuterXml;

			return doc;
		}

		public XmlDocument GetComments(string liveHelpKey, B3.LiveHelpCommonKit.CommentStatus? commentStatus,
			DateTime? fromDateTime, DateTime? toDateTime)
		{
			XmlDocument doc = new XmlDocument();

			// Below server version 3 the call goes to GetPendingComments, and neither
			// commentStatus nor the two dates are sent. The version is read from
			// FeedbackExplorerFile.CurrentFile, not from this client's GetVersion.
			if (FeedbackExplorerFile.CurrentFile.ServerVersion< 3)
			{
				doc.InnerXml = mService.GetPendingComments(liveHelpKey).OuterXml;
			}
			else
			{
				// The status is cast to the proxy's CommentStatus, so the numeric values of the
				// two enums must line up.
				doc.InnerXml = mService.GetComments(liveHelpKey, (Service.FeedbackExplorer.CommentStatus?)commentStatus, fromDateTime, toDateTime).OuterXml;
			}

			return doc;
		}

		public XmlDocument GetTarget(string liveHelpKey)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetTarget(liveHelpKey).OuterXml;

			return doc;
		}

		public bool GetAnonymousEnabled(string pid)
		{
			return mService.GetAnonymousEnabled(pid);
		}

		public bool GetServerPasswordEnabled()
		{
			return mService.GetServerPasswordEnabled();
		}

		public bool ValidateServerPassword(string password)
		{
			return mService.ValidateServerPassword(password);
		}

		public void ConfigureTarget(string liveHelpKey, XmlDocument doc)
		{
			mService.ConfigureTarget(liveHelpKey, doc);
		}

		public XmlDocument GetSynonymsFile(string pid, DateTime updatedSince)
		{
			XmlDocument doc = null;
			XmlNode node = mService.GetSynonymsFile(pid, updatedSince);

			// Unlike the other XML queries, a null node from the service is returned as null.
			if (node != null)
			{
				doc = new XmlDocument();
				doc.InnerXml = node.OuterXml;
			}

			return doc;
		}

		public void SetSynonymsFile(string liveHelpKey, XmlDocument doc)
		{
			mService.SetSynonymsFile(liveHelpKey, doc);
		}

		public int GetVersion()
		{
			// Only the first call reaches the server; the value, including the fallback, is kept
			// for the life of the instance.
			if (!mVersion.HasValue)
			{
				try
				{
					mVersion = mService.GetVersion();
				}
				catch (SoapException)
				{
					// A SoapException is treated as version 1 and cached. Other exceptions
					// propagate and leave mVersion unset, so the next call asks the server again.
					mVersion = 1;
				}
			}
			return mVersion.Value;
		}

		public void ClearData(string liveHelpKey)
		{
			mService.ClearData();
		}

		public void ResetTopicViews(string liveHelpKey, string[] topicPaths)
		{
			mService.ResetTopicViews(liveHelpKey, topicPaths);
		}

		public void ResetTopicRatings(string liveHelpKey, string[] topicPaths)
		{
			mService.ResetTopicRatings(liveHelpKey, topicPaths);
		}
	
		public void DeleteTopicRatings(string liveHelpKey, int[] ratingIDs)
		{
			mService.DeleteTopicRatings(liveHelpKey, ratingIDs);
		}

		public void ResetCshCallCounts(string liveHelpKey, string[] cshIDs)
		{
			mService.ResetCshCallCounts(liveHelpKey, cshIDs);
		}
		
		public void ResetSearchCounts(string liveHelpKey, string[] searchQueries, int[] searchResults)
		{
			mService.ResetSearchCounts(liveHelpKey, searchQueries, searchResults);
		}

		public void ResetBrowserStatistics(string liveHelpKey)
		{
            mService.ResetBrowserStatistics(liveHelpKey);
		}
		
		public void ResetOperatingSystemStatistics(string liveHelpKey)
		{
			mService.ResetOperatingSystemStatistics(liveHelpKey);
		}
       
		public void UpdateComment(string commentID, string subject, string comment, byte status)
		{
			mService.UpdateComment(commentID, subject, comment, status);
		}

		public bool PerformTest(string secretKey)
		{
			return mService.PerformTest(secretKey);
		}

		public void SendTestEmail(string feedbackServerSecretKey, string server, string userName, string password, string emailAddress)
		{
			mService.SendTestEmail(feedbackServerSecretKey, server, userName, password, emailAddress);
		}

		public void Ping()
		{
			mService.Ping();
		}

		public string GenerateLiveHelpKey()
		{
			return mService.GenerateLiveHelpKey();
		}

		public XmlDocument GetCommunities(string username, string password)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetCommunities(username, password).OuterXml;

			return doc;
		}

		public XmlDocument AddCommunity(string communityName)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.AddCommunity(communityName).OuterXml;

			return doc;
		}

		/// <summary>
		/// The two-argument overload is sent to AddCommunityV4 on the service.
		/// </summary>
		public XmlDocument AddCommunity(string communityName, string communityUrl)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.AddCommunityV4(communityName, communityUrl).OuterXml;

			return doc;
		}

		public XmlDocument RenameCommunity(string newName, string liveHelpKey)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.RenameCommunity(newName, liveHelpKey).OuterXml;

			return doc;
		}

		public XmlDocument UpdateCommunity(string liveHelpKey, string name, string url)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.UpdateCommunity(liveHelpKey, name, url).OuterXml;

			return doc;
		}

		public XmlDocument DeleteCommunity(string liveHelpKey)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.DeleteCommunity(liveHelpKey).OuterXml;

			return doc;
		}

		public XmlDocument DeleteCommunities(string[] communities)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.DeleteCommunities(communities).OuterXml;

			return doc;
		}

		public XmlDocument GetCommunityTopics(string liveHelpKey)
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetCommunityTopics(liveHelpKey).OuterXml;

			return doc;
		}

		public void SyncCommunity(string liveHelpKey, XmlDocument syncDocument)
		{
			mService.SyncCommunity(liveHelpKey, syncDocument);
		}

		public XmlDocument GetPulseConfiguration()
		{
			XmlDocument doc = new XmlDocument();

			doc.InnerXml = mService.GetPulseConfiguration().OuterXml;

			return doc;
		}
	}
}
