/*
 * Supplies localized strings by passing typeof(S), together with the id and s, to the inherited
 * StringManager lookups.
 */
using B3.CoreKit;

namespace Client.Service.FeedbackExplorer
{
	abstract class S: StringManager
	{
		public static string Get(int id, string s)
		{
			return Get(typeof(S), id, s);
		}

		public static string Get(StringList langs, int id, string s)
		{
			return Get(langs, typeof(S), id, s);
		}

		public static string GetSL(int id, string s)
		{
			return GetSL(typeof(S), id, s);
		}
	}
	
}
