using System;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;

namespace Example
{
	/// <summary>
	/// An example caller of the library: it runs a few jobs against the feedback server at the
	/// address given, as a user interface would, and prints what comes back.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			IUrl url = new Url(args[0]);
			ExecContext context = new ExecContext();
			ServiceClient client = new ServiceClient(args[0]);
			string key = client.GenerateLiveHelpKey();

			GetTargetPublicSettingsCustomBackgroundWorker settings = new GetTargetPublicSettingsCustomBackgroundWorker(context, url, key);
			Run(settings);

			FeedbackExplorerFile file = new FeedbackExplorerFile();
			XmlDocument doc = new XmlDocument();

			doc.LoadXml("<FeedbackExplorer/>");
			file.LoadDocument(doc);
			file.ServerVersion = settings.Version;
			FeedbackExplorerFile.CurrentFile = file;
			Console.WriteLine("Server version: " + settings.Version);

			Run(new LogSearchCustomBackgroundWorker(context, url, key, null, 0, 12, "en", "install"));
			Run(new LogSearchCustomBackgroundWorker(context, url, key, null, 0, 0, "en", "uninstall"));
			Run(new SubmitRatingCustomBackgroundWorker(context, url, "install.htm", 5, "Clear steps"));
			Run(new SubmitRatingCustomBackgroundWorker(context, url, "install.htm", 2, "Too short"));
			Console.WriteLine("Search report: " + client.GetSearchQueries(key, DateTime.MinValue).OuterXml);

			GetRatingCustomBackgroundWorker rating = new GetRatingCustomBackgroundWorker(context, url, "install.htm");
			Run(rating);
			Console.WriteLine("Average rating: " + rating.Rating + " of " + rating.RatingCount + " ratings");

			GetTopicRatingsCustomBackgroundWorker ratings = new GetTopicRatingsCustomBackgroundWorker(context, url, "install.htm", null, null);
			Run(ratings);
			Console.WriteLine("Topic ratings: " + ratings.Document.OuterXml);
		}

		/// <summary>
		/// Runs the worker, waits for it to complete and prints its error, if any.
		/// </summary>
		static void Run(BackgroundWorker worker)
		{
			ManualResetEvent done = new ManualResetEvent(false);

			worker.RunWorkerCompleted += (sender, e) =>
			{
				if (e.Error != null)
				{
					Console.WriteLine("Error: " + e.Error.Message);
				}
				done.Set();
			};
			worker.RunWorkerAsync();
			done.WaitOne();
		}
	}
}
