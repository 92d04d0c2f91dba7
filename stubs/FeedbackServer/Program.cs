// Stand-in for the feedback server, which cannot be had here: the web service that the library's
// proxy calls, hosted on Mono's own ASP.NET stack in this process and listening on 127.0.0.1 only.
// It keeps its state in memory, so all is lost when it stops.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using B3.LiveHelpCommonKit;

namespace FeedbackServer
{
	public static class Program
	{
		/// <summary>
		/// Usage: FeedbackServer port [version [password [secretKey [keyLifetimeSeconds]]]]
		/// </summary>
		public static void Main(string[] args)
		{
			Start(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 5, args.Length > 2 ? args[2] : "",
				args.Length > 3 ? args[3] : "secret", args.Length > 4 ? double.Parse(args[4]) : 3600);
			Console.WriteLine("Feedback server at http://127.0.0.1:" + args[0] + "/FeedbackExplorer.asmx; Ctrl+C stops it.");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Starts a server in an application domain of its own, with its own state, and answers
		/// its host, whose Stop ends it.
		/// </summary>
		public static Host Start(int port, int version, string password, string secretKey, double keyLifetimeSeconds)
		{
			// The assemblies' own places, where a test runner runs shadow copies of them.
			string[] files = { new Uri(typeof(Program).Assembly.CodeBase).LocalPath, new Uri(typeof(LiveHelpExceptionCode).Assembly.CodeBase).LocalPath };
			string site = Path.GetDirectoryName(files[0]);
			string bin = Directory.CreateDirectory(Path.Combine(site, "bin")).FullName;

			// ASP.NET finds the service's class in the site's bin folder; copying only what is
			// newer keeps a running server in the same folder from restarting.
			foreach (string file in files)
			{
				string target = Path.Combine(bin, Path.GetFileNameWithoutExtension(file) + ".dll");

				if (File.GetLastWriteTimeUtc(file) > File.GetLastWriteTimeUtc(target))
				{
					File.Copy(file, target, true);
				}
			}

			Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);

			host.Run(port, version, password, secretKey, keyLifetimeSeconds);
			return host;
		}
	}

	/// <summary>
	/// Lives in the site's application domain: it sets the service's settings there and hands
	/// each request of its listener to ASP.NET, one at a time.
	/// </summary>
	public class Host: MarshalByRefObject
	{
		HttpListener mListener = new HttpListener();

		public void Run(int port, int version, string password, string secretKey, double keyLifetimeSeconds)
		{
			FeedbackExplorer.Configure(version, password, secretKey, TimeSpan.FromSeconds(keyLifetimeSeconds));
			mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			mListener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			mListener.Close();
		}

		void Listen()
		{
			try
			{
				while (true)
				{
					ListenerWorkerRequest request = new ListenerWorkerRequest(mListener.GetContext());

					HttpRuntime.ProcessRequest(request);
					request.Done.WaitOne();
				}
			}
			catch (HttpListenerException)
			{
				// The listener was closed.
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>
	/// One request of the listener, as ASP.NET asks for it: the verb, the headers and the body in,
	/// the status, content type and body out.
	/// </summary>
	class ListenerWorkerRequest: SimpleWorkerRequest
	{
		HttpListenerContext mContext;
		MemoryStream mBody = new MemoryStream();
		public ManualResetEvent Done = new ManualResetEvent(false);

		public ListenerWorkerRequest(HttpListenerContext context)
			: base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), null)
		{
			mContext = context;
		}

		public override string GetHttpVerbName()
		{
			return mContext.Request.HttpMethod;
		}

		public override string GetKnownRequestHeader(int index)
		{
			return mContext.Request.Headers[GetKnownRequestHeaderName(index)];
		}

		public override string GetUnknownRequestHeader(string name)
		{
			return mContext.Request.Headers[name];
		}

		public override byte[] GetPreloadedEntityBody()
		{
			MemoryStream body = new MemoryStream();

			mContext.Request.InputStream.CopyTo(body);
			return body.ToArray();
		}

		public override bool IsEntireEntityBodyIsPreloaded()
		{
			return true;
		}

		public override string GetRemoteAddress()
		{
			return mContext.Request.RemoteEndPoint.Address.ToString();
		}

		public override void SendStatus(int statusCode, string statusDescription)
		{
			mContext.Response.StatusCode = statusCode;
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			if (index == HeaderContentType)
			{
				mContext.Response.ContentType = value;
			}
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			mBody.Write(data, 0, length);
		}

		public override void FlushResponse(bool finalFlush)
		{
		}

		public override void EndOfRequest()
		{
			mContext.Response.ContentLength64 = mBody.Length;
			mContext.Response.OutputStream.Write(mBody.GetBuffer(), 0, (int)mBody.Length);
			mContext.Response.Close();
			Done.Set();
		}
	}
}
