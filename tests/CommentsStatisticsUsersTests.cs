/*
 * Drives the feedback service through a ServiceClient and through background workers against
 * servers of given versions. It checks that topic comments, comment moderation and editing,
 * browser and operating system statistics and user registration behave as each server version
 * allows. Each test first seeds data with direct client calls, then runs a worker or a client call
 * and reads the XML answer with XPath. Tests that loop over versions expect a different result per
 * version, so each pass sets up its own client, key and data.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using B3.CoreKit;
using B3.LiveHelpCommonKit;
using Client.Service.FeedbackExplorer;
using Microsoft.Win32;
using Xunit;

namespace Feedback.Tests
{
	/// <summary>
	/// Comments, browser and operating system statistics, users.
	/// </summary>
	public class CommentsStatisticsUsersTests: JobTests
	{
		public CommentsStatisticsUsersTests(Servers servers)
			: base(servers) {}

		/// <summary>
		/// Adds count comments to topic under userGuid and returns their IDs, each taken from the
		/// reply after its "ok:" prefix. The first comment has no parent and every later one
		/// replies to the first, so with count 2 the result is [first, reply to first]. A count of
		/// 0 returns an empty array. Comment i gets subject "subject i" and text "text i", which
		/// tests use to find a comment again.
		/// </summary>
		static string[] AddComments(ServiceClient client, string topic, string userGuid, int count)
		{
			string[] ids = new string[count];

			for (int i = 0; i < count; i++)
			{
				// ids[0] is filled on the first pass, so it is always set before it is used as the
				// parent of later comments.
				ids[i] = client.TryAddComment(topic, userGuid, "user", "subject " + i, "text " + i, i == 0 ? null : ids[0]).Substring("ok:".Length);
			}
			return ids;
		}

		static UserProfile Profile(string username)
		{
			UserProfile profile = new UserProfile("127.0.0.1");

			profile.Items["Username"] = username;
			profile.Items["EmailAddress"] = username + "@example.org";
			return profile;
		}

		[Fact]
		public void TopicCommentsAreTheApprovedAndTheUsersOwn()
		{
			IUrl url = At(5);
			ServiceClient client = Client(url);
			string guid = client.TryStartActivateUser2(Profile("ann")).Substring("ok:".Length);
			// Ann's Guid and username are written under UserProfile.RegistryPath for this host in
			// the current user's registry, and the assertions below expect her comments in the
			// worker's result.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UserProfile.RegistryPath + @"\" + url.Host))
			{
				key.SetValue("Guid", guid);
				key.SetValue("Username", "ann");
			}
			string topic = Unique("c.htm");
			// Ann adds two comments and a random Guid adds two more, and only the first of the
			// random user's comments is approved.
			AddComments(client, topic, guid, 2);
			string[] others = AddComments(client, topic, Guid.NewGuid().ToString(), 2);
			client.SetCommentStatus(client.GenerateLiveHelpKey(), new string[] { others[0] }, CommentStatus.Approved);

			GetTopicCommentsCustomBackgroundWorker comments = new GetTopicCommentsCustomBackgroundWorker(mContext, url, topic);
			Ok(comments);
			// Ann's two comments are returned even though neither was approved.
			Assert.Equal(2, comments.Document.SelectNodes("//Comment[@UserGuid='" + guid + "']").Count);
			// Ann's two comments plus the one approved comment give three children, and the random
			// user's unapproved reply is left out.
			Assert.Equal(3, comments.Document.DocumentElement.ChildNodes.Count);
		}

		[Fact]
		public void AllCommentsOfATopicAreListedAndTheirStatusSet()
		{
			IUrl url = At(5);
			ServiceClient client = Client(url);
			string key = client.GenerateLiveHelpKey(), topic = Unique("c.htm");
			// Both comments are added with no user Guid.
			string[] ids = AddComments(client, topic, null, 2);

			// Both comments are rejected, and the key-based listing of all comments still returns
			// them with their Rejected status.
			Ok(new SetCommentStatusCustomBackgroundWorker(mContext, url, key, new List<string>(ids), CommentStatus.Rejected));
			GetAllTopicCommentsCustomBackgroundWorker comments = new GetAllTopicCommentsCustomBackgroundWorker(mContext, url, key, topic);
			Ok(comments);
			Assert.Equal(2, comments.Document.SelectNodes("//Comment[@Status='Rejected']").Count);
			// The second comment replies to the first, as AddComments builds them.
			Assert.Equal(ids[0], Attr(comments.Document, "//Comment[@Subject='subject 1']/@ParentID"));
		}

		[Fact]
		public void CommentsToModerateArePendingOnlyBelowVersion3()
		{
			foreach (int version in new int[] { 2, 3 })
			{
				ServiceClient client = Client(At(version));
				string key = client.GenerateLiveHelpKey();
				// from is taken before the comments are added, so the listing's date range covers
				// them.
				DateTime from = DateTime.Now;
				string[] ids = AddComments(client, Unique("c.htm"), null, 2);

				client.SetCommentStatus(key, new string[] { ids[0] }, CommentStatus.Approved);
				XmlDocument listed = client.GetComments(key, CommentStatus.Approved, from, null);
				// Below version 3 asking for Approved returns the comment left pending (ids[1])
				// and not the one just approved. From version 3 it returns the approved ids[0] and
				// not the pending ids[1].
				Assert.NotNull(listed.SelectSingleNode("//Comment[@ID='" + ids[version < 3 ? 1 : 0] + "']"));
				Assert.Null(listed.SelectSingleNode("//Comment[@ID='" + ids[version < 3 ? 0 : 1] + "']"));
			}
		}

		[Fact]
		public void CommentsAreEditedFromVersion4()
		{
			IUrl url = At(4);
			ServiceClient client = Client(url);
			string key = client.GenerateLiveHelpKey(), topic = Unique("c.htm");
			string[] ids = AddComments(client, topic, null, 2);

			// Changes the reply's subject and text and approves it. The status is cast to a byte
			// because that is the worker's parameter type.
			Ok(new UpdateCommentBackgroundWorker(mContext, url, ids[1], "new subject", "new text", (byte)CommentStatus.Approved));
			XmlNode comment = client.GetAllTopicComments(key, topic).SelectSingleNode("//Comment[@ID='" + ids[1] + "']");
			// Joining subject, inner text and status into one string checks all three in a single
			// assertion.
			Assert.Equal("new subject|new text|Approved", comment.Attributes["Subject"].Value + "|" + comment.InnerText + "|" + comment.Attributes["Status"].Value);
			// A file at version 3 against a server at 4 is refused as NotSupported, so the check
			// follows the file's version and not the server's.
			Assert.Equal(NotSupported, Run(new UpdateCommentBackgroundWorker(mContext, At(3, 4), ids[0], "s", "t", 0)).Message);
		}

		[Fact]
		public void BrowserAndSystemStatisticsCountViewsAndCanBeReset()
		{
			IUrl url = At(3);
			ServiceClient client = Client(url);
			string key = client.GenerateLiveHelpKey();
			DateTime from = DateTime.Now;

			// A separate proxy with a Firefox user agent on Windows logs one view. The assertions
			// expect the two views logged through client under MSIE and Other, so the browser
			// counts are 1 and 2 and the system counts are 1 and 2.
			new Client.Service.FeedbackExplorer.Service.FeedbackExplorer.FeedbackExplorer { Url = url.ToString(), UserAgent = "Mozilla/5.0 (Windows NT 10.0) Firefox/120.0" }.LogTopic("a.htm", 1);
			client.LogTopic("a.htm", 1);
			client.LogTopic("b.htm", 1);
			GetBrowserStatisticsCustomBackgroundWorker browsers = new GetBrowserStatisticsCustomBackgroundWorker(mContext, url, key, from, null);
			Ok(browsers);
			Assert.Equal("1", Attr(browsers.Document, "//*[@Name='Firefox']/@Count"));
			Assert.Equal("2", Attr(browsers.Document, "//*[@Name='MSIE']/@Count"));
			XmlDocument systems = client.GetOSStatistics(key, from, null);
			Assert.Equal("1", Attr(systems, "//*[@Name='Windows']/@Count"));
			Assert.Equal("2", Attr(systems, "//*[@Name='Other']/@Count"));

			// Both resets run before the checks below, which pass no dates and so cover all time.
			Ok(new EditResetBrowserStatisticsBackgroundWorker(mContext, url, key));
			Ok(new EditResetOperatingSystemStatisticsBackgroundWorker(mContext, url, key));
			Ok(browsers = new GetBrowserStatisticsCustomBackgroundWorker(mContext, url, key, null, null));
			Assert.Equal(0, browsers.Document.DocumentElement.ChildNodes.Count);
			Assert.Equal(0, client.GetOSStatistics(key, null, null).DocumentElement.ChildNodes.Count);
			// A file at version 2 against a server at 3 is refused.
			Assert.Equal(NotSupported, Run(new GetBrowserStatisticsCustomBackgroundWorker(mContext, At(2, 3), key, null, null)).Message);
		}

		[Fact]
		public void RegisteredUsersTakeDatesFromVersion3()
		{
			foreach (int version in new int[] { 2, 3 })
			{
				IUrl url = At(version);
				ServiceClient client = Client(url);
				// Both users are registered on each pass, because each pass uses a different
				// server version.
				string ann = client.TryStartActivateUser(Profile("ann")).Substring("ok:".Length);
				string bob = client.TryStartActivateUser(Profile("bob")).Substring("ok:".Length);

				GetRegisteredUsersCustomBackgroundWorker users = new GetRegisteredUsersCustomBackgroundWorker(mContext, url, client.GenerateLiveHelpKey(), null, null);
				Ok(users);
				Assert.Equal("ann", Attr(users.Document, "//User[@Guid='" + ann + "']/@Username"));
				Assert.Equal("bob", Attr(users.Document, "//User[@Guid='" + bob + "']/@Username"));
				// The from date lies a day ahead. At version 2 ann is still listed, so the date is
				// ignored. At version 3 she is filtered out and Attr yields null.
				users = new GetRegisteredUsersCustomBackgroundWorker(mContext, url, client.GenerateLiveHelpKey(), DateTime.Now.AddDays(1), null);
				Ok(users);
				Assert.Equal(version < 3 ? "ann" : null, Attr(users.Document, "//User[@Guid='" + ann + "']/@Username"));
			}
		}

		[Fact]
		public void UsersRegisterAndUpdateTheirProfile()
		{
			ServiceClient client = Client(At(5));
			UserProfile profile = Profile("ann");
			// Ann registers through TryStartActivateUser and bob through TryStartActivateUser2,
			// and both answers carry "ok:" followed by a Guid.
			string guid = client.TryStartActivateUser(profile).Substring("ok:".Length);
			string guid2 = client.TryStartActivateUser2(Profile("bob")).Substring("ok:".Length);

			Assert.Equal("ok:Active", client.TryCheckUserStatus(guid));
			Assert.Equal("ok:Active", client.TryCheckUserStatus(guid2));
			// A random Guid is unknown, so CheckValidUser is false and the status check answers
			// with an "error:" prefix.
			Assert.True(client.CheckValidUser("pid", guid2));
			Assert.False(client.CheckValidUser("pid", Guid.NewGuid().ToString()));
			Assert.StartsWith("error:", client.TryCheckUserStatus(Guid.NewGuid().ToString()));
			// Registering a profile with no username or email address is answered with "error:" as
			// well.
			Assert.StartsWith("error:", client.TryStartActivateUser(new UserProfile("127.0.0.1")));

			profile.Items["EmailAddress"] = "ann@example.com";
			// Only the email address changes. The update answers with the bare status, without the
			// "ok:" prefix, and the registered users list then shows the new address.
			Assert.Equal("Active", client.UpdateUserProfile(new Guid(guid), profile));
			Assert.Equal("ann@example.com", Attr(client.GetRegisteredUsers(client.GenerateLiveHelpKey()), "//User[@Guid='" + guid + "']/@EmailAddress"));
		}
	}
}
