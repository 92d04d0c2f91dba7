using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;
using FeedbackServer;
using Xunit;

namespace Feedback.Tests
{
	/// <summary>
	/// Starts stand-in feedback servers on free ports as the tests ask for them, and stops them
	/// after the tests. Each has the password "pw" and the secret key "secret".
	/// </summary>
	public class Servers: IDisposable
	{
		Dictionary<string, Host> mHosts = new Dictionary<string, Host>();
		Dictionary<string, string> mUrls = new Dictionary<string, string>();

		public string Url(int version, double keyLifetimeSeconds = 3600)
		{
			string name = version + "/" + keyLifetimeSeconds;

			if (!mUrls.ContainsKey(name))
			{
				int port = FreePort();

				mHosts[name] = Program.Start(port, version, "pw", "secret", keyLifetimeSeconds);
				mUrls[name] = "http://127.0.0.1:" + port + "/FeedbackExplorer.asmx";
			}
			return mUrls[name];
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			foreach (Host host in mHosts.Values)
			{
				host.Stop();
			}
		}
	}

	[CollectionDefinition("Servers")]
	public class ServersCollection: ICollectionFixture<Servers>
	{
	}

	/// <summary>
	/// Base of the job tests: runs workers as a user interface does, against the stand-in.
	/// </summary>
	[Collection("Servers")]
	public abstract class JobTests
	{
		protected Servers mServers;
		protected ExecContext mContext = new ExecContext();
		protected const string NotSupported = "The Feedback Server you are connecting to does not support this feature.";

		protected JobTests(Servers servers)
		{
			mServers = servers;
		}

		/// <summary>
		/// The address of a server at serverVersion (0: the same), where the current file says
		/// that it is at version.
		/// </summary>
		protected IUrl At(int version, int serverVersion = 0)
		{
			FeedbackExplorerFile file = new FeedbackExplorerFile();
			XmlDocument doc = new XmlDocument();

			doc.LoadXml("<FeedbackExplorer/>");
			file.LoadDocument(doc);
			file.ServerVersion = version;
			FeedbackExplorerFile.CurrentFile = file;
			return new Url(mServers.Url(serverVersion == 0 ? version : serverVersion));
		}

		protected ServiceClient Client(IUrl url)
		{
			return new ServiceClient(url.ToString());
		}

		/// <summary>
		/// Runs the worker and answers the error that RunWorkerCompleted reports.
		/// </summary>
		protected static Exception Run(BackgroundWorker worker)
		{
			Exception error = null;
			ManualResetEvent done = new ManualResetEvent(false);

			worker.RunWorkerCompleted += (sender, e) => { error = e.Error; done.Set(); };
			worker.RunWorkerAsync();
			Assert.True(done.WaitOne(60000));
			return error;
		}

		protected static void Ok(BackgroundWorker worker)
		{
			Exception error = Run(worker);

			Assert.True(error == null, error == null ? null : error.ToString());
		}

		protected static string Unique(string name)
		{
			return Guid.NewGuid().ToString("N") + "/" + name;
		}

		protected static string Attr(XmlNode doc, string xpath)
		{
			XmlNode node = doc.SelectSingleNode(xpath);

			return node == null ? null : node.Value;
		}
	}
}
