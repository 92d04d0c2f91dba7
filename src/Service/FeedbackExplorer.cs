/*
 * Sends each operation of the feedback service as a synchronous, document-style SOAP request
 * through SoapHttpClientProtocol.Invoke. Every method puts its arguments into an object array in
 * the order of its signature. Invoke serializes them into the request body and waits for the
 * reply. Methods with a result cast the first element of the array that Invoke returns. The class
 * keeps no state of its own between calls beyond the inherited protocol settings, and a SOAP fault
 * in any reply is thrown from the call as a SoapException.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace Client.Service.FeedbackExplorer.Service.FeedbackExplorer
{
	/// <summary>
	/// The proxy of the feedback web service: one SOAP call a method, named as the service names
	/// it.
	/// </summary>
	[WebServiceBinding(Name = "FeedbackExplorerSoap", Namespace = FeedbackExplorer.Namespace)]
	public class FeedbackExplorer: SoapHttpClientProtocol
	{
		/// <summary>
		/// The service namespace, which each call's SOAP action begins with.
		/// </summary>
		public const string Namespace = "http://tempuri.org/";

		/// <summary>
		/// Invoke finds this method's SOAP description by the name string it is given, so that
		/// string must stay equal to the C# method name. Since no action is set, the SOAP action is
		/// the binding namespace followed by that name. The same holds for every method below, so
		/// renaming a method without changing its string breaks the call.
		/// </summary>
		[SoapDocumentMethod]
		public string StartActivateUser(string username, string emailAddress, string firstName, string lastName, string country, string postalCode, string gender, string uiLanguageOrder)
		{
			// Invoke matches array entries to the method's parameters by position, so the array
			// must list them in signature order. It answers an array whose first element is the
			// return value, and a null result stays null through the string cast.
			return (string)Invoke("StartActivateUser", new object[] { username, emailAddress, firstName, lastName, country, postalCode, gender, uiLanguageOrder })[0];
		}

		[SoapDocumentMethod]
		public string StartActivateUser2(string profileXml)
		{
			// The profile travels as one string, so any XML in it is escaped as text inside the
			// request rather than sent as child elements, and the receiver has to parse it again.
			return (string)Invoke("StartActivateUser2", new object[] { profileXml })[0];
		}

		[SoapDocumentMethod]
		public string CheckUserStatus(string guid)
		{
			return (string)Invoke("CheckUserStatus", new object[] { guid })[0];
		}

		[SoapDocumentMethod]
		public string UpdateUserProfile(string guid, string profileXml)
		{
			return (string)Invoke("UpdateUserProfile", new object[] { guid, profileXml })[0];
		}

		[SoapDocumentMethod]
		public bool CheckValidUser(string pid, string userGuid)
		{
			// The reply value is unboxed here, so a result that is not a bool makes the cast throw
			// InvalidCastException rather than answer false.
			return (bool)Invoke("CheckValidUser", new object[] { pid, userGuid })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetRegisteredUsers(string liveHelpKey)
		{
			return (XmlNode)Invoke("GetRegisteredUsers", new object[] { liveHelpKey })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetRegisteredUsers3(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			return (XmlNode)Invoke("GetRegisteredUsers3", new object[] { liveHelpKey, fromDateTime, toDateTime })[0];
		}

		/// <summary>
		/// Calls without a result still block until the server replies, because Invoke is
		/// synchronous; a fault in the reply is thrown as a SoapException even though nothing is
		/// returned.
		/// </summary>
		[SoapDocumentMethod]
		public void LogTopic(string tid, byte eventType)
		{
			// eventType is a byte, so only values from 0 to 255 can be passed.
			Invoke("LogTopic", new object[] { tid, eventType });
		}

		[SoapDocumentMethod]
		public void LogTopic2(string tid, string cshID, byte eventType)
		{
			Invoke("LogTopic2", new object[] { tid, cshID, eventType });
		}

		[SoapDocumentMethod]
		public XmlNode GetTopics(string liveHelpKey)
		{
			return (XmlNode)Invoke("GetTopics", new object[] { liveHelpKey })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetTopics2(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			return (XmlNode)Invoke("GetTopics2", new object[] { liveHelpKey, fromDateTime, toDateTime })[0];
		}

		[SoapDocumentMethod]
		public void ResetTopicViews(string liveHelpKey, string[] topicPaths)
		{
			// The string array is written as a list of child elements under the parameter, one for
			// each path.
			Invoke("ResetTopicViews", new object[] { liveHelpKey, topicPaths });
		}

		[SoapDocumentMethod]
		public XmlNode GetCshCalls(string liveHelpKey)
		{
			return (XmlNode)Invoke("GetCshCalls", new object[] { liveHelpKey })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetCshCalls3(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			return (XmlNode)Invoke("GetCshCalls3", new object[] { liveHelpKey, fromDateTime, toDateTime })[0];
		}

		[SoapDocumentMethod]
		public void ResetCshCallCounts(string liveHelpKey, string[] cshIDs)
		{
			Invoke("ResetCshCallCounts", new object[] { liveHelpKey, cshIDs });
		}

		[SoapDocumentMethod]
		public XmlNode GetBrowserStatistics(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			return (XmlNode)Invoke("GetBrowserStatistics", new object[] { liveHelpKey, fromDateTime, toDateTime })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetOSStatistics(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			return (XmlNode)Invoke("GetOSStatistics", new object[] { liveHelpKey, fromDateTime, toDateTime })[0];
		}

		[SoapDocumentMethod]
		public void ResetBrowserStatistics(string liveHelpKey)
		{
			Invoke("ResetBrowserStatistics", new object[] { liveHelpKey });
		}

		[SoapDocumentMethod]
		public void ResetOperatingSystemStatistics(string liveHelpKey)
		{
			Invoke("ResetOperatingSystemStatistics", new object[] { liveHelpKey });
		}

		[SoapDocumentMethod]
		public void LogSearch(string pid, string userGuid, byte searchType, int resultCount, string language, string query)
		{
			Invoke("LogSearch", new object[] { pid, userGuid, searchType, resultCount, language, query });
		}

		[SoapDocumentMethod]
		public XmlNode GetSearchQueries(string liveHelpKey, DateTime oldest)
		{
			// Unlike the methods with nullable dates, this date is a plain DateTime, so a value
			// always goes with the request; DateTime.MinValue is the smallest that can be given.
			return (XmlNode)Invoke("GetSearchQueries", new object[] { liveHelpKey, oldest })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetSearchQueriesWithSpecifiedResults(string liveHelpKey, DateTime oldest, int numResults)
		{
			return (XmlNode)Invoke("GetSearchQueriesWithSpecifiedResults", new object[] { liveHelpKey, oldest, numResults })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetSearchQueriesWithSpecifiedResults3(string liveHelpKey, int numResults, DateTime? fromDateTime, DateTime? toDateTime)
		{
			return (XmlNode)Invoke("GetSearchQueriesWithSpecifiedResults3", new object[] { liveHelpKey, numResults, fromDateTime, toDateTime })[0];
		}

		[SoapDocumentMethod]
		public void ResetSearchCounts(string liveHelpKey, string[] searchQueries, int[] searchResults)
		{
			// searchQueries and searchResults are sent as two separate lists, and nothing here
			// pairs their entries, so keeping them the same length and in matching order is up to
			// the caller.
			Invoke("ResetSearchCounts", new object[] { liveHelpKey, searchQueries, searchResults });
		}

		[SoapDocumentMethod]
		public void SubmitRating(string tid, int rating, string comment)
		{
			Invoke("SubmitRating", new object[] { tid, rating, comment });
		}

		[SoapDocumentMethod]
		public XmlNode GetAverageRating(string tid)
		{
			return (XmlNode)Invoke("GetAverageRating", new object[] { tid })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetTopicRatings(string tid)
		{
			return (XmlNode)Invoke("GetTopicRatings", new object[] { tid })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetTopicRatings3(string tid, DateTime? fromDateTime, DateTime? toDateTime)
		{
			return (XmlNode)Invoke("GetTopicRatings3", new object[] { tid, fromDateTime, toDateTime })[0];
		}

		[SoapDocumentMethod]
		public void ResetTopicRatings(string liveHelpKey, string[] topicPaths)
		{
			Invoke("ResetTopicRatings", new object[] { liveHelpKey, topicPaths });
		}

		[SoapDocumentMethod]
		public void DeleteTopicRatings(string liveHelpKey, int[] ratingIDs)
		{
			Invoke("DeleteTopicRatings", new object[] { liveHelpKey, ratingIDs });
		}

		[SoapDocumentMethod]
		public string AddComment(string tid, string userGuid, string username, string subject, string comment, string parentCommentID)
		{
			return (string)Invoke("AddComment", new object[] { tid, userGuid, username, subject, comment, parentCommentID })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetTopicComments(string tid, string userGuid, string userName)
		{
			return (XmlNode)Invoke("GetTopicComments", new object[] { tid, userGuid, userName })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetAllTopicComments(string liveHelpKey, string topicPath)
		{
			return (XmlNode)Invoke("GetAllTopicComments", new object[] { liveHelpKey, topicPath })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetPendingComments(string liveHelpKey)
		{
			return (XmlNode)Invoke("GetPendingComments", new object[] { liveHelpKey })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetComments(string liveHelpKey, CommentStatus? commentStatus, DateTime? fromDateTime, DateTime? toDateTime)
		{
			// commentStatus is the CommentStatus enum declared below, so it is serialized by
			// member name, as the XmlSerializer writes enums.
			return (XmlNode)Invoke("GetComments", new object[] { liveHelpKey, commentStatus, fromDateTime, toDateTime })[0];
		}

		[SoapDocumentMethod]
		public void SetCommentStatus(string liveHelpKey, string[] commentIDs, byte status)
		{
			Invoke("SetCommentStatus", new object[] { liveHelpKey, commentIDs, status });
		}

		[SoapDocumentMethod]
		public void UpdateComment(string commentID, string subject, string comment, byte status)
		{
			Invoke("UpdateComment", new object[] { commentID, subject, comment, status });
		}

		[SoapDocumentMethod]
		public void ConfigureTarget(string liveHelpKey, XmlNode doc)
		{
			Invoke("ConfigureTarget", new object[] { liveHelpKey, doc });
		}

		[SoapDocumentMethod]
		public XmlNode GetTarget(string liveHelpKey)
		{
			return (XmlNode)Invoke("GetTarget", new object[] { liveHelpKey })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetPulseConfiguration()
		{
			// A call without parameters passes an empty array, so the request element carries no
			// child elements.
			return (XmlNode)Invoke("GetPulseConfiguration", new object[0])[0];
		}

		[SoapDocumentMethod]
		public bool GetAnonymousEnabled(string pid)
		{
			return (bool)Invoke("GetAnonymousEnabled", new object[] { pid })[0];
		}

		[SoapDocumentMethod]
		public void SetSynonymsFile(string liveHelpKey, XmlNode doc)
		{
			Invoke("SetSynonymsFile", new object[] { liveHelpKey, doc });
		}

		[SoapDocumentMethod]
		public XmlNode GetSynonymsFile(string pid, DateTime updatedSince)
		{
			return (XmlNode)Invoke("GetSynonymsFile", new object[] { pid, updatedSince })[0];
		}

		[SoapDocumentMethod]
		public void ClearData()
		{
			Invoke("ClearData", new object[0]);
		}

		[SoapDocumentMethod]
		public string GenerateLiveHelpKey()
		{
			return (string)Invoke("GenerateLiveHelpKey", new object[0])[0];
		}

		[SoapDocumentMethod]
		public int GetVersion()
		{
			return (int)Invoke("GetVersion", new object[0])[0];
		}

		[SoapDocumentMethod]
		public void Ping()
		{
			Invoke("Ping", new object[0]);
		}

		[SoapDocumentMethod]
		public bool GetServerPasswordEnabled()
		{
			return (bool)Invoke("GetServerPasswordEnabled", new object[0])[0];
		}

		[SoapDocumentMethod]
		public bool ValidateServerPassword(string password)
		{
			return (bool)Invoke("ValidateServerPassword", new object[] { password })[0];
		}

		[SoapDocumentMethod]
		public bool PerformTest(string secretKey)
		{
			return (bool)Invoke("PerformTest", new object[] { secretKey })[0];
		}

		[SoapDocumentMethod]
		public void SendTestEmail(string feedbackServerSecretKey, string server, string userName, string password, string emailAddress)
		{
			Invoke("SendTestEmail", new object[] { feedbackServerSecretKey, server, userName, password, emailAddress });
		}

		[SoapDocumentMethod]
		public XmlNode GetCommunities(string username, string password)
		{
			return (XmlNode)Invoke("GetCommunities", new object[] { username, password })[0];
		}

		[SoapDocumentMethod]
		public XmlNode AddCommunity(string communityName)
		{
			return (XmlNode)Invoke("AddCommunity", new object[] { communityName })[0];
		}

		[SoapDocumentMethod]
		public XmlNode AddCommunityV4(string communityName, string communityUrl)
		{
			return (XmlNode)Invoke("AddCommunityV4", new object[] { communityName, communityUrl })[0];
		}

		/// <summary>
		/// The new name comes before the key here, while UpdateCommunity takes the key first.
		/// Because entries map to parameters by position, swapping the two array entries would send
		/// each value under the other parameter's name.
		/// </summary>
		[SoapDocumentMethod]
		public XmlNode RenameCommunity(string newName, string liveHelpKey)
		{
			return (XmlNode)Invoke("RenameCommunity", new object[] { newName, liveHelpKey })[0];
		}

		[SoapDocumentMethod]
		public XmlNode UpdateCommunity(string liveHelpKey, string name, string url)
		{
			return (XmlNode)Invoke("UpdateCommunity", new object[] { liveHelpKey, name, url })[0];
		}

		[SoapDocumentMethod]
		public XmlNode DeleteCommunity(string liveHelpKey)
		{
			return (XmlNode)Invoke("DeleteCommunity", new object[] { liveHelpKey })[0];
		}

		[SoapDocumentMethod]
		public XmlNode DeleteCommunities(string[] communities)
		{
			return (XmlNode)Invoke("DeleteCommunities", new object[] { communities })[0];
		}

		[SoapDocumentMethod]
		public void SyncCommunity(string liveHelpKey, XmlNode syncDocument)
		{
			// The sync document is written into the request as an XML node, not as escaped text,
			// unlike the profile string of StartActivateUser2.
			Invoke("SyncCommunity", new object[] { liveHelpKey, syncDocument });
		}

		[SoapDocumentMethod]
		public XmlNode GetCommunityTopics(string liveHelpKey)
		{
			return (XmlNode)Invoke("GetCommunityTopics", new object[] { liveHelpKey })[0];
		}
	}

	/// <summary>
	/// The service's own form of B3.LiveHelpCommonKit.CommentStatus, with the same members and values.
	/// </summary>
	public enum CommentStatus
	{
		/// <summary>
		/// The XmlSerializer writes enum values by member name, so the names Pending, Approved and
		/// Rejected are what go over the wire. Renaming a member changes the request, while the
		/// numbers matter only inside this program.
		/// </summary>
		Pending = 0,
		Approved = 1,
		Rejected = 2
	}
}
