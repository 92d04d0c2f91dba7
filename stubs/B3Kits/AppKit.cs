// Stand-in for the outside kit B3.AppKit, which no registry serves: only the members that the
// project calls, written from its callers.
using System.ComponentModel;
using System.Xml;
using B3.CoreKit;
using B3.XmlKit;

namespace B3.AppKit
{
	/// <summary>
	/// A BackgroundWorker that runs in an ExecContext.
	/// </summary>
	public class CustomBackgroundWorker: BackgroundWorker
	{
		ExecContext mContext;
		bool mContinueRunOnOwnerDispose;

		public CustomBackgroundWorker(ExecContext exe)
		{
			mContext = exe;
		}

		/// <summary>
		/// Whether the job goes on when the window that started it is closed.
		/// </summary>
		public bool ContinueRunOnOwnerDispose
		{
			get { return mContinueRunOnOwnerDispose; }
			set { mContinueRunOnOwnerDispose = value; }
		}
	}

	/// <summary>
	/// A job on the XML document at Url; by default it opens that document.
	/// </summary>
	public class OpenXmlDocumentCustomBackgroundWorker: CustomBackgroundWorker
	{
		IUrl mUrl;
		XmlDocument mDocument;

		public OpenXmlDocumentCustomBackgroundWorker(ExecContext exe, IUrl url)
			: base(exe)
		{
			mUrl = url;
		}

		public IUrl Url
		{
			get { return mUrl; }
		}

		public XmlDocument Document
		{
			get { return mDocument; }
			protected set { mDocument = value; }
		}

		protected override void OnDoWork(DoWorkEventArgs e)
		{
			OnDoWork1(e);
		}

		protected virtual void OnDoWork1(DoWorkEventArgs e)
		{
			XmlDocument doc = new XmlDocument();

			XmlDocumentWrapper.Load(doc, mUrl);
			mDocument = doc;
		}
	}
}
