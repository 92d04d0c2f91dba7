using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
	/// <summary>
	/// The explorer file that the jobs run against. ServerVersion is kept as an attribute of the
	/// root, so it is loaded and saved with the file.
	/// </summary>
	public class FeedbackExplorerFile: FeedbackExplorerBaseFile
	{
		private static FeedbackExplorerFile mCurrentFile;

		/// <summary>
		/// The file open in the program, whose settings the service calls follow.
		/// </summary>
		public static FeedbackExplorerFile CurrentFile
		{
			get { return mCurrentFile; }
			set { mCurrentFile = value; }
		}

		/// <summary>
		/// The version of the feedback server; 1, the oldest, where the file does not give it.
		/// </summary>
		public int ServerVersion
		{
			get { return int.Parse(Value.GetStringValue(TryGetProperty(new PropertyPath("attribute", "ServerVersion"), null), "1")); }
			set { SetProperty(new PropertyPath("attribute", "ServerVersion"), value); }
		}
	}
}
