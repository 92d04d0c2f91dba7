/*
 * Tests how topic views, context-sensitive help calls, search queries and ratings are counted,
 * reported and reset, and how reports handle date ranges at each server version. Most tests log
 * through a ServiceClient and read the counts back from a worker's document with XPath. Topic
 * names and CSH IDs are passed through Unique before they are logged. The last test also starts a
 * bare HttpListener that answers with a SOAP fault, to check how a fault without a detail is
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;
using Xunit;

namespace Feedback.Tests
{
	/// <summary>
	/// Topic views, context-sensitive help calls, searches and ratings.
	/// </summary>
	public class ViewsSearchesRatingsTests: JobTests
	{
		public ViewsSearchesRatingsTests(Servers servers)
			: base(servers) {}

		[Fact]
		public void TopicViewsAreCountedPerTopicAndCanBeReset()
		{
			IUrl url = At(5);
			ServiceClient client = Client(url);
			string key = client.GenerateLiveHelpKey();
			string a = Unique("a.htm"), b = Unique("b.htm");

			// a is logged twice and b once, which gives counts of 2 and 1.
			client.LogTopic(a, 1);
			client.LogTopic(a, 1);
			client.LogTopic(b, 1);
			GetTopicsCustomBackgroundWorker report = new GetTopicsCustomBackgroundWorker(mContext, url, key, null, null);
			Ok(report);
			Assert.Equal("2", Attr(report.Document, "//Topic[@Path='" + a + "']/@Count"));
			Assert.Equal("1", Attr(report.Document, "//Topic[@Path='" + b + "']/@Count"));

			// Resetting a removes its entry altogether, so Attr yields null, while b keeps its
			// count of 1.
			Ok(new ResetTopicViewsCustomBackgroundWorker(mContext, url, key, new List<string> { a }));
			report = new GetTopicsCustomBackgroundWorker(mContext, url, key, null, null);
			Ok(report);
			Assert.Null(Attr(report.Document, "//Topic[@Path='" + a + "']/@Count"));
			Assert.Equal("1", Attr(report.Document, "//Topic[@Path='" + b + "']/@Count"));
		}

		[Fact]
		public void TopicViewsTakeDatesFromVersion2()
		{
			DateTime future = DateTime.Now.AddDays(1);

			foreach (int version in new int[] { 1, 2 })
			{
				IUrl url = At(version);
				ServiceClient client = Client(url);
				string a = Unique("a.htm");

				client.LogTopic(a, 1);
				// The from date lies a day ahead. Version 1 ignores it and still counts the view,
				// while version 2 applies it and the topic is absent.
				GetTopicsCustomBackgroundWorker report = new GetTopicsCustomBackgroundWorker(mContext, url, client.GenerateLiveHelpKey(), future, null);
				Ok(report);
				Assert.Equal(version == 1 ? "1" : null, Attr(report.Document, "//Topic[@Path='" + a + "']/@Count"));
			}
		}

		[Fact]
		public void CshCallsAreCountedPerIDAndCanBeReset()
		{
			IUrl url = At(3);
			ServiceClient client = Client(url);
			string key = client.GenerateLiveHelpKey();
			string one = Unique("one"), two = Unique("two");

			// one is called from two topics and two from one topic, so the counts per ID are 2 and
			// 1 regardless of the topic.
			client.LogTopic("a.htm", one, 1);
			client.LogTopic("b.htm", one, 1);
			client.LogTopic("b.htm", two, 1);
			// The to date lies a day ahead, so it includes the calls just logged.
			GetCshCallsCustomBackgroundWorker report = new GetCshCallsCustomBackgroundWorker(mContext, url, key, null, DateTime.Now.AddDays(1));
			Ok(report);
			Assert.Equal("2", Attr(report.Document, "//CshCall[@CshID='" + one + "']/@Count"));
			Assert.Equal("1", Attr(report.Document, "//CshCall[@CshID='" + two + "']/@Count"));

			client.ResetCshCallCounts(key, new string[] { one, two });
			report = new GetCshCallsCustomBackgroundWorker(mContext, url, key, null, null);
			Ok(report);
			// After both IDs are reset, the report contains neither of them.
			Assert.Null(report.Document.SelectSingleNode("//CshCall[@CshID='" + one + "' or @CshID='" + two + "']"));
		}

		[Fact]
		public void CshCallsAreRefusedAtVersion1AndTakeDatesFromVersion3()
		{
			// A file at version 1 is refused even against a server at 5.
			Assert.Equal(NotSupported, Run(new GetCshCallsCustomBackgroundWorker(mContext, At(1, 5), "any", null, null)).Message);

			IUrl url = At(2);
			ServiceClient client = Client(url);
			string one = Unique("one");

			client.LogTopic("a.htm", one, 1);
			// At version 2 the from date a day ahead is ignored, so the call still counts 1.
			GetCshCallsCustomBackgroundWorker report = new GetCshCallsCustomBackgroundWorker(mContext, url, client.GenerateLiveHelpKey(), DateTime.Now.AddDays(1), null);
			Ok(report);
			Assert.Equal("1", Attr(report.Document, "//CshCall[@CshID='" + one + "']/@Count"));

			// A file that says 3 against a server at 2 asks for the dated call, which the server lacks.
			Assert.Equal(NotSupported, Run(new GetCshCallsCustomBackgroundWorker(mContext, At(3, 2), client.GenerateLiveHelpKey(), null, null)).Message);
		}

		[Fact]
		public void AnUnknownKeyIsReportedAsInvalid()
		{
			// A made-up key string is reported as invalid, which differs from the wording used for
			// an expired key.
			Assert.Equal("The Feedback key is invalid.", Run(new GetTopicsCustomBackgroundWorker(mContext, At(5), "no key", null, null)).Message);
		}

		[Fact]
		public void SearchesAreReportedMostSearchedFirstAndCanBeReset()
		{
			IUrl url = At(5);
			ServiceClient client = Client(url);
			string key = client.GenerateLiveHelpKey();

			// pdf is logged twice and html once.
			Ok(new LogSearchCustomBackgroundWorker(mContext, url, key, null, 0, 3, "en", "pdf"));
			Ok(new LogSearchCustomBackgroundWorker(mContext, url, key, null, 0, 3, "en", "pdf"));
			Ok(new LogSearchCustomBackgroundWorker(mContext, url, key, null, 0, 0, "en", "html"));

			// DateTime.MinValue covers everything, so both queries are listed, with pdf first and
			// a count of 2.
			XmlDocument all = client.GetSearchQueries(key, DateTime.MinValue);
			Assert.Equal(2, all.DocumentElement.ChildNodes.Count);
			Assert.Equal("pdf", Attr(all, "/*/*[1]/@Query"));
			Assert.Equal("2", Attr(all, "/*/*[1]/@Count"));
			Assert.Equal("html", Attr(all, "/*/*[2]/@Query"));
			// A third argument of 1 limits the answer to one row, and GetSearchQueries3 with a
			// from date a day ahead returns none.
			Assert.Equal(1, client.GetSearchQueries(key, null, 1).DocumentElement.ChildNodes.Count);
			Assert.Equal(0, client.GetSearchQueries3(key, 10, DateTime.Now.AddDays(1), null).DocumentElement.ChildNodes.Count);

			// The reset pairs "pdf" with 3, the same value given when pdf was logged, and
			// afterwards only html remains.
			Ok(new ResetSearchCountsCustomBackgroundWorker(mContext, url, key, new List<string> { "pdf" }, new List<int> { 3 }));
			all = client.GetSearchQueries3(key, 10, null, null);
			Assert.Equal(1, all.DocumentElement.ChildNodes.Count);
			Assert.Equal("html", Attr(all, "/*/*[1]/@Query"));
		}

		[Fact]
		public void SubmittedRatingsAreAveragedAndListed()
		{
			IUrl url = At(5);
			string topic = Unique("rated.htm");

			Ok(new SubmitRatingCustomBackgroundWorker(mContext, url, topic, 4, "good"));
			Ok(new SubmitRatingCustomBackgroundWorker(mContext, url, topic, 1, "bad"));
			GetRatingCustomBackgroundWorker rating = new GetRatingCustomBackgroundWorker(mContext, url, topic);
			Ok(rating);
			// Ratings of 4 and 1 average to (4 + 1) / 2 = 2.5 over a count of 2.
			Assert.Equal(2.5, rating.Rating);
			Assert.Equal(2, rating.RatingCount);

			GetTopicRatingsCustomBackgroundWorker ratings = new GetTopicRatingsCustomBackgroundWorker(mContext, url, topic, null, null);
			Ok(ratings);
			Assert.Equal("good", Attr(ratings.Document, "//Rating[@Rating='4']/@Comment"));
			Assert.Equal("bad", Attr(ratings.Document, "//Rating[@Rating='1']/@Comment"));
		}

		[Fact]
		public void TopicRatingsTakeDatesFromVersion3()
		{
			DateTime future = DateTime.Now.AddDays(1);

			foreach (int version in new int[] { 2, 3 })
			{
				IUrl url = At(version);
				string topic = Unique("rated.htm");

				Client(url).SubmitRating(topic, 5, null);
				GetTopicRatingsCustomBackgroundWorker ratings = new GetTopicRatingsCustomBackgroundWorker(mContext, url, topic, future, null);
				Ok(ratings);
				// With a from date a day ahead, version 2 still lists the rating and version 3
				// lists none.
				Assert.Equal(version < 3 ? 1 : 0, ratings.Document.DocumentElement.ChildNodes.Count);
			}
		}

		[Fact]
		public void RatingsAreResetPerTopicAndDeletedByID()
		{
			IUrl url = At(5);
			ServiceClient client = Client(url);
			string key = client.GenerateLiveHelpKey();
			string a = Unique("a.htm"), b = Unique("b.htm");

			client.SubmitRating(a, 1, null);
			client.SubmitRating(a, 2, null);
			client.SubmitRating(b, 3, null);
			client.SubmitRating(b, 4, null);
			// The reset clears all of a's ratings by topic and leaves b's two ratings in place.
			Ok(new ResetTopicRatingsCustomBackgroundWorker(mContext, url, key, new List<string> { a }));
			Assert.Equal(0, client.GetTopicRatings(a).DocumentElement.ChildNodes.Count);

			// The ID of b's rating of 3 is read from the listing so that it can be deleted alone,
			// which leaves only the rating of 4.
			int id = int.Parse(Attr(client.GetTopicRatings(b), "//Rating[@Rating='3']/@ID"));
			Ok(new DeleteTopicRatingsCustomBackgroundWorker(mContext, url, key, new List<int> { id }));
			XmlDocument left = client.GetTopicRatings(b);
			Assert.Equal(1, left.DocumentElement.ChildNodes.Count);
			Assert.Equal("4", Attr(left, "//Rating/@Rating"));

			// Any other server fault is reported with the server's own message.
			Assert.Equal("Nothing has the ID " + id + ".", Run(new DeleteTopicRatingsCustomBackgroundWorker(mContext, url, key, new List<int> { id })).Message);

			// A server fault without a detail is reported too, not taken for success.
			HttpListener listener = new HttpListener();
			// The listener takes a single request and answers it with HTTP 500 and a SOAP fault
			// whose faultstring is Busy and which has no detail element.
			string bare = "http://127.0.0.1:" + Servers.FreePort() + "/";
			listener.Prefixes.Add(bare);
			listener.Start();
			listener.BeginGetContext(r =>
			{
				HttpListenerResponse response = listener.EndGetContext(r).Response;
				byte[] fault = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault><faultcode>s:Server</faultcode><faultstring>Busy</faultstring></s:Fault></s:Body></s:Envelope>");
				response.StatusCode = 500;
				response.ContentType = "text/xml; charset=utf-8";
				response.OutputStream.Write(fault, 0, fault.Length);
				response.Close();
			}, null);
			// The ?. keeps a null result from throwing here, so a worker that returned no error
			// fails on the comparison with "Busy" instead.
			Assert.Equal("Busy", Run(new DeleteTopicRatingsCustomBackgroundWorker(mContext, new Url(bare), key, new List<int> { id }))?.Message);
			// Closing the listener releases the port it was bound to.
			listener.Close();
		}
	}
}
