// Stand-in for the feedback server's web service, written from the calls that the library's proxy
// makes: the same method and parameter names under the proxy's namespace, doing the work on
// records held in memory. Program.cs hosts it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using B3.LiveHelpCommonKit;

namespace FeedbackServer
{
	/// <summary>
	/// Each logged item is an element with a Date attribute; reports count or copy them.
	/// </summary>
	[WebService(Namespace = "http://tempuri.org/")]
	public class FeedbackExplorer: WebService
	{
		static int mVersion;
		static string mPassword;
		static string mSecretKey;
		static TimeSpan mKeyLifetime;
		static int mNextID;

		static XmlDocument mStore = new XmlDocument();
		static Dictionary<string, DateTime> mKeys = new Dictionary<string, DateTime>();
		static Dictionary<string, XmlElement> mTargets = new Dictionary<string, XmlElement>();
		static Dictionary<string, XmlElement> mSynonyms = new Dictionary<string, XmlElement>();
		static Dictionary<string, XmlElement> mCommunityTopics = new Dictionary<string, XmlElement>();
		static List<XmlElement> mViews = new List<XmlElement>();
		static List<XmlElement> mCshCalls = new List<XmlElement>();
		static List<XmlElement> mBrowsers = new List<XmlElement>();
		static List<XmlElement> mSystems = new List<XmlElement>();
		static List<XmlElement> mSearches = new List<XmlElement>();
		static List<XmlElement> mRatings = new List<XmlElement>();
		static List<XmlElement> mComments = new List<XmlElement>();
		static List<XmlElement> mUsers = new List<XmlElement>();
		static List<XmlElement> mCommunities = new List<XmlElement>();

		public static void Configure(int version, string password, string secretKey, TimeSpan keyLifetime)
		{
			mVersion = version;
			mPassword = password;
			mSecretKey = secretKey;
			mKeyLifetime = keyLifetime;
		}

		#region Helpers

		/// <summary>
		/// A new element stamped with the time, with the given name and value pairs as attributes.
		/// </summary>
		static XmlElement Record(string name, params object[] attributes)
		{
			XmlElement e = mStore.CreateElement(name);

			e.SetAttribute("Date", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
			for (int i = 0; i < attributes.Length; i += 2)
			{
				e.SetAttribute((string)attributes[i], Convert.ToString(attributes[i + 1], CultureInfo.InvariantCulture));
			}
			return e;
		}

		static DateTime DateOf(XmlElement e)
		{
			return XmlConvert.ToDateTime(e.GetAttribute("Date"), XmlDateTimeSerializationMode.RoundtripKind);
		}

		/// <summary>
		/// Null dates leave that end of the range open.
		/// </summary>
		static IEnumerable<XmlElement> Within(IEnumerable<XmlElement> records, DateTime? fromDateTime, DateTime? toDateTime)
		{
			return records.Where(e => (fromDateTime == null || DateOf(e) >= fromDateTime) && (toDateTime == null || DateOf(e) <= toDateTime));
		}

		static XmlElement List(string name, IEnumerable<XmlElement> records)
		{
			XmlElement list = mStore.CreateElement(name);

			foreach (XmlElement e in records.ToList())
			{
				list.AppendChild(mStore.ImportNode(e, true));
			}
			return list;
		}

		/// <summary>
		/// How often each set of values of the attributes occurs, most often first, at most max.
		/// </summary>
		static XmlElement Count(string name, IEnumerable<XmlElement> records, int max, params string[] attributes)
		{
			XmlElement list = mStore.CreateElement(name);

			foreach (IGrouping<string, XmlElement> g in records.GroupBy(e => string.Join("\n", attributes.Select(a => e.GetAttribute(a))))
				.OrderByDescending(g => g.Count()).Take(max))
			{
				XmlElement item = (XmlElement)list.AppendChild(mStore.CreateElement(g.First().Name));

				foreach (string a in attributes)
				{
					item.SetAttribute(a, g.First().GetAttribute(a));
				}
				item.SetAttribute("Count", g.Count().ToString());
			}
			return list;
		}

		static XmlElement Find(List<XmlElement> records, string attribute, string value)
		{
			XmlElement e = records.Find(r => r.GetAttribute(attribute) == value);

			if (e == null)
			{
				throw Fault("Nothing has the " + attribute + " " + value + ".", LiveHelpExceptionCode.General);
			}
			return e;
		}

		static SoapException Fault(string message, LiveHelpExceptionCode code)
		{
			XmlElement detail = mStore.CreateElement(SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);

			detail.AppendChild(Record("Exception", "Message", message, "ErrorCode", (int)code));
			return new SoapException(message, SoapException.ServerFaultCode, "", detail);
		}

		/// <summary>
		/// A method newer than the version set at start answers as a server that lacks it does.
		/// </summary>
		static void Since(int version)
		{
			if (mVersion < version)
			{
				throw new SoapException("This server does not have the method.", SoapException.ClientFaultCode);
			}
		}

		static void CheckKey(string liveHelpKey)
		{
			DateTime issued;

			if (liveHelpKey == null || !mKeys.TryGetValue(liveHelpKey, out issued))
			{
				throw Fault("The key is invalid.", LiveHelpExceptionCode.KeyInvalid);
			}
			if (DateTime.Now - issued >= mKeyLifetime)
			{
				throw Fault("The key is expired.", LiveHelpExceptionCode.KeyExpired);
			}
		}

		static string NewKey()
		{
			string key = Guid.NewGuid().ToString();

			mKeys[key] = DateTime.Now;
			return key;
		}

		static string Pick(string userAgent, params string[] names)
		{
			return names.FirstOrDefault(n => userAgent != null && userAgent.Contains(n)) ?? "Other";
		}

		#endregion

		#region Topics and context-sensitive help

		[WebMethod]
		public void LogTopic(string tid, byte eventType)
		{
			string userAgent = HttpContext.Current.Request.UserAgent;

			mViews.Add(Record("Topic", "Path", tid, "EventType", eventType));
			mBrowsers.Add(Record("Browser", "Name", Pick(userAgent, "Edge", "Chrome", "Firefox", "Safari", "MSIE")));
			mSystems.Add(Record("OperatingSystem", "Name", Pick(userAgent, "Windows", "Android", "iPhone", "Mac OS", "Linux")));
		}

		[WebMethod]
		public void LogTopic2(string tid, string cshID, byte eventType)
		{
			Since(2);
			LogTopic(tid, eventType);
			mCshCalls.Add(Record("CshCall", "CshID", cshID, "Path", tid));
		}

		[WebMethod]
		public XmlNode GetTopics(string liveHelpKey)
		{
			return TopicsWithin(liveHelpKey, null, null);
		}

		[WebMethod]
		public XmlNode GetTopics2(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			Since(2);
			return TopicsWithin(liveHelpKey, fromDateTime, toDateTime);
		}

		static XmlNode TopicsWithin(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			CheckKey(liveHelpKey);
			return Count("Topics", Within(mViews, fromDateTime, toDateTime), int.MaxValue, "Path");
		}

		[WebMethod]
		public void ResetTopicViews(string liveHelpKey, string[] topicPaths)
		{
			CheckKey(liveHelpKey);
			mViews.RemoveAll(e => topicPaths.Contains(e.GetAttribute("Path")));
		}

		[WebMethod]
		public XmlNode GetCshCalls(string liveHelpKey)
		{
			Since(2);
			CheckKey(liveHelpKey);
			return Count("CshCalls", mCshCalls, int.MaxValue, "CshID");
		}

		[WebMethod]
		public XmlNode GetCshCalls3(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			Since(3);
			CheckKey(liveHelpKey);
			return Count("CshCalls", Within(mCshCalls, fromDateTime, toDateTime), int.MaxValue, "CshID");
		}

		[WebMethod]
		public void ResetCshCallCounts(string liveHelpKey, string[] cshIDs)
		{
			CheckKey(liveHelpKey);
			mCshCalls.RemoveAll(e => cshIDs.Contains(e.GetAttribute("CshID")));
		}

		#endregion

		#region Browser and operating system statistics

		[WebMethod]
		public XmlNode GetBrowserStatistics(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			Since(3);
			CheckKey(liveHelpKey);
			return Count("BrowserStatistics", Within(mBrowsers, fromDateTime, toDateTime), int.MaxValue, "Name");
		}

		[WebMethod]
		public XmlNode GetOSStatistics(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			Since(3);
			CheckKey(liveHelpKey);
			return Count("OSStatistics", Within(mSystems, fromDateTime, toDateTime), int.MaxValue, "Name");
		}

		[WebMethod]
		public void ResetBrowserStatistics(string liveHelpKey)
		{
			CheckKey(liveHelpKey);
			mBrowsers.Clear();
		}

		[WebMethod]
		public void ResetOperatingSystemStatistics(string liveHelpKey)
		{
			CheckKey(liveHelpKey);
			mSystems.Clear();
		}

		#endregion

		#region Searches

		[WebMethod]
		public void LogSearch(string pid, string userGuid, byte searchType, int resultCount, string language, string query)
		{
			mSearches.Add(Record("SearchQuery", "Pid", pid, "UserGuid", userGuid, "SearchType", searchType,
				"ResultCount", resultCount, "Language", language, "Query", query));
		}

		[WebMethod]
		public XmlNode GetSearchQueries(string liveHelpKey, DateTime oldest)
		{
			return CountSearches(liveHelpKey, int.MaxValue, oldest, null);
		}

		[WebMethod]
		public XmlNode GetSearchQueriesWithSpecifiedResults(string liveHelpKey, DateTime oldest, int numResults)
		{
			return CountSearches(liveHelpKey, numResults, oldest, null);
		}

		[WebMethod]
		public XmlNode GetSearchQueriesWithSpecifiedResults3(string liveHelpKey, int numResults, DateTime? fromDateTime, DateTime? toDateTime)
		{
			Since(3);
			return CountSearches(liveHelpKey, numResults, fromDateTime, toDateTime);
		}

		static XmlNode CountSearches(string liveHelpKey, int numResults, DateTime? fromDateTime, DateTime? toDateTime)
		{
			CheckKey(liveHelpKey);
			return Count("SearchQueries", Within(mSearches, fromDateTime, toDateTime).Where(e => e.GetAttribute("Pid") == liveHelpKey),
				numResults, "Query", "ResultCount");
		}

		[WebMethod]
		public void ResetSearchCounts(string liveHelpKey, string[] searchQueries, int[] searchResults)
		{
			CheckKey(liveHelpKey);
			for (int i = 0; i < searchQueries.Length; i++)
			{
				string results = searchResults[i].ToString();

				mSearches.RemoveAll(e => e.GetAttribute("Pid") == liveHelpKey && e.GetAttribute("Query") == searchQueries[i]
					&& e.GetAttribute("ResultCount") == results);
			}
		}

		#endregion

		#region Ratings

		[WebMethod]
		public void SubmitRating(string tid, int rating, string comment)
		{
			mRatings.Add(Record("Rating", "ID", ++mNextID, "Path", tid, "Rating", rating, "Comment", comment));
		}

		[WebMethod]
		public XmlNode GetAverageRating(string tid)
		{
			List<XmlElement> ratings = mRatings.FindAll(e => e.GetAttribute("Path") == tid);
			double average = ratings.Count == 0 ? 0 : ratings.Average(e => int.Parse(e.GetAttribute("Rating")));

			return Record("Rating", "Path", tid, "AverageRating", average, "RatingCount", ratings.Count);
		}

		[WebMethod]
		public XmlNode GetTopicRatings(string tid)
		{
			return List("Ratings", mRatings.Where(e => e.GetAttribute("Path") == tid));
		}

		[WebMethod]
		public XmlNode GetTopicRatings3(string tid, DateTime? fromDateTime, DateTime? toDateTime)
		{
			Since(3);
			return List("Ratings", Within(mRatings, fromDateTime, toDateTime).Where(e => e.GetAttribute("Path") == tid));
		}

		[WebMethod]
		public void ResetTopicRatings(string liveHelpKey, string[] topicPaths)
		{
			CheckKey(liveHelpKey);
			mRatings.RemoveAll(e => topicPaths.Contains(e.GetAttribute("Path")));
		}

		[WebMethod]
		public void DeleteTopicRatings(string liveHelpKey, int[] ratingIDs)
		{
			CheckKey(liveHelpKey);
			foreach (int id in ratingIDs)
			{
				mRatings.Remove(Find(mRatings, "ID", id.ToString()));
			}
		}

		#endregion

		#region Comments

		[WebMethod]
		public string AddComment(string tid, string userGuid, string username, string subject, string comment, string parentCommentID)
		{
			XmlElement e = Record("Comment", "ID", ++mNextID, "Path", tid, "UserGuid", userGuid, "Username", username,
				"Subject", subject, "Status", CommentStatus.Pending, "ParentID", parentCommentID);

			e.InnerText = comment;
			mComments.Add(e);
			return e.GetAttribute("ID");
		}

		/// <summary>
		/// The approved comments of the topic, and the user's own.
		/// </summary>
		[WebMethod]
		public XmlNode GetTopicComments(string tid, string userGuid, string userName)
		{
			return List("Comments", mComments.Where(e => e.GetAttribute("Path") == tid
				&& (e.GetAttribute("Status") == CommentStatus.Approved.ToString() || e.GetAttribute("UserGuid") == userGuid)));
		}

		[WebMethod]
		public XmlNode GetAllTopicComments(string liveHelpKey, string topicPath)
		{
			CheckKey(liveHelpKey);
			return List("Comments", mComments.Where(e => e.GetAttribute("Path") == topicPath));
		}

		[WebMethod]
		public XmlNode GetPendingComments(string liveHelpKey)
		{
			return CommentsWithin(liveHelpKey, CommentStatus.Pending, null, null);
		}

		[WebMethod]
		public XmlNode GetComments(string liveHelpKey, CommentStatus? commentStatus, DateTime? fromDateTime, DateTime? toDateTime)
		{
			Since(3);
			return CommentsWithin(liveHelpKey, commentStatus, fromDateTime, toDateTime);
		}

		/// <summary>
		/// A null status stands for any.
		/// </summary>
		static XmlNode CommentsWithin(string liveHelpKey, CommentStatus? commentStatus, DateTime? fromDateTime, DateTime? toDateTime)
		{
			CheckKey(liveHelpKey);
			return List("Comments", Within(mComments, fromDateTime, toDateTime)
				.Where(e => commentStatus == null || e.GetAttribute("Status") == commentStatus.ToString()));
		}

		[WebMethod]
		public void SetCommentStatus(string liveHelpKey, string[] commentIDs, byte status)
		{
			CheckKey(liveHelpKey);
			foreach (string id in commentIDs)
			{
				Find(mComments, "ID", id).SetAttribute("Status", ((CommentStatus)status).ToString());
			}
		}

		[WebMethod]
		public void UpdateComment(string commentID, string subject, string comment, byte status)
		{
			Since(4);

			XmlElement e = Find(mComments, "ID", commentID);

			e.SetAttribute("Subject", subject);
			e.SetAttribute("Status", ((CommentStatus)status).ToString());
			e.InnerText = comment;
		}

		#endregion

		#region Users

		/// <summary>
		/// With no mail server here, a registered user is active at once.
		/// </summary>
		[WebMethod]
		public string StartActivateUser(string username, string emailAddress, string firstName, string lastName, string country,
			string postalCode, string gender, string uiLanguageOrder)
		{
			XmlElement user = Record("User", "Guid", Guid.NewGuid(), "Status", "Active", "Username", username, "EmailAddress", emailAddress,
				"FirstName", firstName, "LastName", lastName, "Country", country, "PostalCode", postalCode, "Gender", gender,
				"UILanguageOrder", uiLanguageOrder);

			mUsers.Add(user);
			return user.GetAttribute("Guid");
		}

		[WebMethod]
		public string StartActivateUser2(string profileXml)
		{
			Since(2);

			string guid = StartActivateUser(null, null, null, null, null, null, null, null);

			UpdateUserProfile(guid, profileXml);
			return guid;
		}

		[WebMethod]
		public string CheckUserStatus(string guid)
		{
			return Find(mUsers, "Guid", guid).GetAttribute("Status");
		}

		/// <summary>
		/// The profile's attributes take the place of the user's; the GUID, status and date stay.
		/// </summary>
		[WebMethod]
		public string UpdateUserProfile(string guid, string profileXml)
		{
			XmlElement user = Find(mUsers, "Guid", guid);
			XmlDocument profile = new XmlDocument();
			string[] kept = { "Guid", "Status", "Date" };

			profile.LoadXml(profileXml);
			foreach (XmlAttribute a in user.Attributes.Cast<XmlAttribute>().Where(a => !kept.Contains(a.Name)).ToList())
			{
				user.RemoveAttributeNode(a);
			}
			foreach (XmlAttribute a in profile.DocumentElement.Attributes.Cast<XmlAttribute>().Where(a => !kept.Contains(a.Name)))
			{
				user.SetAttribute(a.Name, a.Value);
			}
			return user.GetAttribute("Status");
		}

		[WebMethod]
		public bool CheckValidUser(string pid, string userGuid)
		{
			return mUsers.Exists(e => e.GetAttribute("Guid") == userGuid);
		}

		[WebMethod]
		public XmlNode GetRegisteredUsers(string liveHelpKey)
		{
			CheckKey(liveHelpKey);
			return List("Users", mUsers);
		}

		[WebMethod]
		public XmlNode GetRegisteredUsers3(string liveHelpKey, DateTime? fromDateTime, DateTime? toDateTime)
		{
			Since(3);
			CheckKey(liveHelpKey);
			return List("Users", Within(mUsers, fromDateTime, toDateTime));
		}

		#endregion

		#region Target and synonyms

		[WebMethod]
		public void ConfigureTarget(string liveHelpKey, XmlNode doc)
		{
			CheckKey(liveHelpKey);
			mTargets[liveHelpKey] = (XmlElement)mStore.ImportNode(doc, true);
		}

		/// <summary>
		/// An empty Target element where none is configured.
		/// </summary>
		[WebMethod]
		public XmlNode GetTarget(string liveHelpKey)
		{
			XmlElement target;

			CheckKey(liveHelpKey);
			return mTargets.TryGetValue(liveHelpKey, out target) ? target : mStore.CreateElement("Target");
		}

		[WebMethod]
		public bool GetAnonymousEnabled(string pid)
		{
			XmlElement target;

			return mTargets.TryGetValue(pid, out target) && target.GetAttribute("AnonymousEnabled").ToLower() == "true";
		}

		[WebMethod]
		public void SetSynonymsFile(string liveHelpKey, XmlNode doc)
		{
			CheckKey(liveHelpKey);
			mSynonyms[liveHelpKey] = Record("Synonyms");
			mSynonyms[liveHelpKey].AppendChild(mStore.ImportNode(doc, true));
		}

		/// <summary>
		/// Nothing where the file did not change after updatedSince.
		/// </summary>
		[WebMethod]
		public XmlNode GetSynonymsFile(string pid, DateTime updatedSince)
		{
			XmlElement synonyms;

			return mSynonyms.TryGetValue(pid, out synonyms) && DateOf(synonyms) > updatedSince ? synonyms.FirstChild : null;
		}

		[WebMethod]
		public XmlNode GetPulseConfiguration()
		{
			Since(5);

			XmlElement configuration = List("PulseConfiguration", mCommunities);

			configuration.SetAttribute("Version", mVersion.ToString());
			configuration.SetAttribute("PasswordEnabled", XmlConvert.ToString(mPassword != ""));
			return configuration;
		}

		#endregion

		#region Server

		[WebMethod]
		public string GenerateLiveHelpKey()
		{
			return NewKey();
		}

		[WebMethod]
		public int GetVersion()
		{
			Since(2);
			return mVersion;
		}

		[WebMethod]
		public void Ping()
		{
		}

		[WebMethod]
		public bool GetServerPasswordEnabled()
		{
			return mPassword != "";
		}

		[WebMethod]
		public bool ValidateServerPassword(string password)
		{
			return (password ?? "") == mPassword;
		}

		[WebMethod]
		public bool PerformTest(string secretKey)
		{
			return secretKey == mSecretKey;
		}

		/// <summary>
		/// With no mail server here, the message is written to the console.
		/// </summary>
		[WebMethod]
		public void SendTestEmail(string feedbackServerSecretKey, string server, string userName, string password, string emailAddress)
		{
			if (!PerformTest(feedbackServerSecretKey))
			{
				throw Fault("The secret key is wrong.", LiveHelpExceptionCode.General);
			}
			Console.WriteLine("Test email to " + emailAddress + " through " + server + " as " + userName);
		}

		/// <summary>
		/// Clears all logged feedback.
		/// </summary>
		[WebMethod]
		public void ClearData()
		{
			foreach (List<XmlElement> records in new List<XmlElement>[] { mViews, mCshCalls, mBrowsers, mSystems, mSearches, mRatings, mComments })
			{
				records.Clear();
			}
		}

		#endregion

		#region Communities

		[WebMethod]
		public XmlNode GetCommunities(string username, string password)
		{
			if (!ValidateServerPassword(password))
			{
				throw Fault("The server password is wrong.", LiveHelpExceptionCode.General);
			}
			return List("Communities", mCommunities);
		}

		[WebMethod]
		public XmlNode AddCommunity(string communityName)
		{
			XmlElement community = Record("Community", "Key", NewKey(), "Name", communityName, "Url", "");

			mCommunities.Add(community);
			return community;
		}

		[WebMethod]
		public XmlNode AddCommunityV4(string communityName, string communityUrl)
		{
			Since(4);

			XmlElement community = (XmlElement)AddCommunity(communityName);

			community.SetAttribute("Url", communityUrl);
			return community;
		}

		[WebMethod]
		public XmlNode RenameCommunity(string newName, string liveHelpKey)
		{
			return UpdateCommunity(liveHelpKey, newName, null);
		}

		/// <summary>
		/// A null name or url leaves that value as it is.
		/// </summary>
		[WebMethod]
		public XmlNode UpdateCommunity(string liveHelpKey, string name, string url)
		{
			CheckKey(liveHelpKey);

			XmlElement community = Find(mCommunities, "Key", liveHelpKey);

			community.SetAttribute("Name", name ?? community.GetAttribute("Name"));
			community.SetAttribute("Url", url ?? community.GetAttribute("Url"));
			return community;
		}

		[WebMethod]
		public XmlNode DeleteCommunity(string liveHelpKey)
		{
			CheckKey(liveHelpKey);

			XmlElement community = Find(mCommunities, "Key", liveHelpKey);

			mCommunities.Remove(community);
			return community;
		}

		[WebMethod]
		public XmlNode DeleteCommunities(string[] communities)
		{
			return List("Communities", communities.Select(key => (XmlElement)DeleteCommunity(key)));
		}

		/// <summary>
		/// Keeps the Topic elements that the document lists.
		/// </summary>
		[WebMethod]
		public void SyncCommunity(string liveHelpKey, XmlNode syncDocument)
		{
			CheckKey(liveHelpKey);
			mCommunityTopics[liveHelpKey] = List("Topics", syncDocument.SelectNodes("descendant-or-self::Topic").Cast<XmlElement>());
		}

		[WebMethod]
		public XmlNode GetCommunityTopics(string liveHelpKey)
		{
			XmlElement topics;

			CheckKey(liveHelpKey);
			return mCommunityTopics.TryGetValue(liveHelpKey, out topics) ? topics : mStore.CreateElement("Topics");
		}

		#endregion
	}
}
