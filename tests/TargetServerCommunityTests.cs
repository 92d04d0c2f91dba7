/*
 * Tests target configuration, public settings, synonym files, clearing data, server administration
 * and communities against versioned servers. It also checks how key faults and connection faults
 * are worded. Each test configures the server through a ServiceClient, then reads back through a
 * worker or the client. Xml turns literal XML text into the documents that ConfigureTarget,
 * SetTargetSynonymFile and SyncCommunity take.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;
using Xunit;

namespace Feedback.Tests
{
	/// <summary>
	/// Target, synonyms, clear data, server administration, communities.
	/// </summary>
	public class TargetServerCommunityTests: JobTests
	{
		public TargetServerCommunityTests(Servers servers)
			: base(servers) {}

		/// <summary>
		/// Parses the text into a new XmlDocument, and malformed text throws from LoadXml.
		/// </summary>
		static XmlDocument Xml(string xml)
		{
			XmlDocument doc = new XmlDocument();

			doc.LoadXml(xml);
			return doc;
		}

		[Fact]
		public void TargetIsReadWithGetTargetBelow5AndWithGetPulseConfigurationFrom5()
		{
			foreach (int version in new int[] { 4, 5 })
			{
				IUrl url = At(version);
				ServiceClient client = Client(url);
				string key = client.GenerateLiveHelpKey();

				client.ConfigureTarget(key, Xml("<Target AnonymousEnabled=\"true\"><Setting Name=\"a\"/><Setting Name=\"b\"/></Target>"));
				client.AddCommunity("docs", "http://docs");
				// At version 4 the worker returns the Target with its two Setting elements. At
				// version 5 it returns a PulseConfiguration with Version 5 and no /Target/Setting
				// nodes. In both cases target.Version equals the server version.
				GetTargetCustomBackgroundWorker target = new GetTargetCustomBackgroundWorker(mContext, url, key);
				Ok(target);
				Assert.Equal(version, target.Version);
				Assert.Equal(version < 5 ? 2 : 0, target.Document.SelectNodes("/Target/Setting").Count);
				Assert.Equal(version < 5 ? null : "5", Attr(target.Document, "/PulseConfiguration/@Version"));
			}
		}

		[Fact]
		public void PublicSettingsAreReadByPid()
		{
			IUrl url = At(5);
			ServiceClient client = Client(url);
			// Two keys with opposite AnonymousEnabled values show that the worker reads the
			// settings of the key it is given.
			string on = client.GenerateLiveHelpKey(), off = client.GenerateLiveHelpKey();

			client.ConfigureTarget(on, Xml("<Target AnonymousEnabled=\"true\"/>"));
			client.ConfigureTarget(off, Xml("<Target AnonymousEnabled=\"false\"/>"));
			GetTargetPublicSettingsCustomBackgroundWorker settings = new GetTargetPublicSettingsCustomBackgroundWorker(mContext, url, on);
			Ok(settings);
			Assert.True(settings.AnonymousEnabled);
			Assert.Equal(5, settings.Version);
			Ok(settings = new GetTargetPublicSettingsCustomBackgroundWorker(mContext, url, off));
			Assert.False(settings.AnonymousEnabled);
		}

		[Fact]
		public void SynonymsFileIsAnsweredOnlyWhenChangedSince()
		{
			IUrl url = At(5);
			string key = Client(url).GenerateLiveHelpKey();
			// before is taken ahead of the upload, so the first request treats the file as changed
			// since then.
			DateTime before = DateTime.Now;

			Ok(new SetTargetSynonymFileCustomBackgroundWorker(mContext, url, key, Xml("<Synonyms><Group><Word>a</Word><Word>b</Word></Group></Synonyms>")));
			XmlDocument synonyms = Client(url).GetSynonymsFile(key, before);
			Assert.Equal(2, synonyms.SelectNodes("/Synonyms/Group/Word").Count);
			// Asking with the current time, after the upload, returns null because nothing changed
			// since then.
			Assert.Null(Client(url).GetSynonymsFile(key, DateTime.Now));
		}

		[Fact]
		public void ClearDataRemovesTheLoggedFeedback()
		{
			IUrl url = At(5);
			ServiceClient client = Client(url);
			string key = client.GenerateLiveHelpKey(), topic = Unique("a.htm");

			// One view and two ratings are logged, so both reports would be non-empty if the clear
			// did nothing.
			client.LogTopic(topic, 1);
			client.SubmitRating(topic, 3, null);
			client.SubmitRating(topic, 4, null);
			Ok(new ClearDataCustomBackgroundWorker(mContext, url, key));
			Assert.Equal(0, client.GetTopics2(key, null, null).DocumentElement.ChildNodes.Count);
			Assert.Equal(0, client.GetTopicRatings(topic).DocumentElement.ChildNodes.Count);
		}

		[Fact]
		public void ServerIsAdministered()
		{
			ServiceClient client = Client(At(5));

			// Two keys generated in a row differ.
			Assert.NotEqual(client.GenerateLiveHelpKey(), client.GenerateLiveHelpKey());
			Assert.Equal(5, client.GetVersion());
			// A client at version 1 reports version 1.
			Assert.Equal(1, Client(At(1)).GetVersion());
			client.Ping();
			Assert.True(client.GetServerPasswordEnabled());
			Assert.True(client.ValidateServerPassword("pw"));
			Assert.False(client.ValidateServerPassword("other"));
			Assert.True(client.PerformTest("secret"));
			Assert.False(client.PerformTest("other"));
			// The test mail is sent with the right secret, and a wrong secret raises a
			// SoapException.
			client.SendTestEmail("secret", "smtp.example.org", "user", "pass", "admin@example.org");
			Assert.Throws<SoapException>(() => client.SendTestEmail("other", "smtp.example.org", "user", "pass", "admin@example.org"));
		}

		[Fact]
		public void CommunitiesAreAddedChangedSyncedAndDeleted()
		{
			ServiceClient client = Client(At(5));
			// Each add answers with the new community, and later calls use its Key attribute.
			string docs = client.AddCommunity("docs").DocumentElement.GetAttribute("Key");
			string help = client.AddCommunity("help", "http://help").DocumentElement.GetAttribute("Key");
			string other = client.AddCommunity("other").DocumentElement.GetAttribute("Key");

			// RenameCommunity takes the new name before the key, while UpdateCommunity takes the
			// key first.
			Assert.Equal("guide", client.RenameCommunity("guide", docs).DocumentElement.GetAttribute("Name"));
			Assert.Equal("http://faq", client.UpdateCommunity(help, "faq", "http://faq").DocumentElement.GetAttribute("Url"));
			XmlDocument all = client.GetCommunities("admin", "pw");
			Assert.Equal("guide", Attr(all, "//Community[@Key='" + docs + "']/@Name"));
			Assert.Equal("faq", Attr(all, "//Community[@Key='" + help + "']/@Name"));
			// A wrong password makes the listing throw a SoapException.
			Assert.Throws<SoapException>(() => client.GetCommunities("admin", "other"));

			client.SyncCommunity(docs, Xml("<Sync><Topic Path=\"a.htm\"/><Topic Path=\"b.htm\"/></Sync>"));
			Assert.Equal(2, client.GetCommunityTopics(docs).SelectNodes("//Topic").Count);

			Assert.Equal(docs, client.DeleteCommunity(docs).DocumentElement.GetAttribute("Key"));
			// Deleting two communities at once answers with one child for each deleted community.
			Assert.Equal(2, client.DeleteCommunities(new string[] { help, other }).DocumentElement.ChildNodes.Count);
			Assert.Null(Attr(client.GetCommunities("admin", "pw"), "//Community[@Key='" + help + "']/@Key"));
		}

		[Fact]
		public void AnExpiredKeyIsReportedAsExpired()
		{
			// At(5) is called only for its effect, and its URL is not used.
			At(5);
			string url = mServers.Url(5, 0);

			// The key comes from a client built directly on mServers.Url(5, 0) instead of through
			// Client, and the worker reports that key as expired.
			Exception error = Run(new GetTopicsCustomBackgroundWorker(mContext, new Url(url), new ServiceClient(url).GenerateLiveHelpKey(), null, null));
			Assert.Equal("The Feedback key is expired.", error.Message);
		}

		[Fact]
		public void RatingsReportAServerThatDoesNotAnswerAsAKeyFault()
		{
			// Nothing listens on the free port, so the rating workers cannot connect, and both
			// report the failed connection as an invalid or expired key.
			IUrl nowhere = new Url("http://127.0.0.1:" + Servers.FreePort() + "/FeedbackExplorer.asmx");

			Assert.Equal("The Feedback key is invalid or has expired.", Run(new GetRatingCustomBackgroundWorker(mContext, nowhere, "a.htm")).Message);
			Assert.Equal("The Feedback key is invalid or has expired.", Run(new SubmitRatingCustomBackgroundWorker(mContext, nowhere, "a.htm", 3, null)).Message);
		}
	}
}
