// Stand-in for the outside kit B3.LiveHelpCommonKit, which no registry serves: only the members
// that the project and the stand-in feedback server call, written from their callers.
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;

namespace B3.LiveHelpCommonKit
{
	public enum CommentStatus
	{
		Pending = 0,
		Approved = 1,
		Rejected = 2
	}

	/// <summary>
	/// The numbers that a feedback server's fault detail carries as ErrorCode.
	/// </summary>
	public enum LiveHelpExceptionCode
	{
		General = 0,
		KeyInvalid = 1,
		KeyExpired = 2
	}

	/// <summary>
	/// A user's profile on one feedback server: named items, kept in the registry under the
	/// server's host.
	/// </summary>
	public class UserProfile
	{
		/// <summary>
		/// The key under HKEY_CURRENT_USER that holds one subkey a host.
		/// </summary>
		public const string RegistryPath = @"Software\B3\LiveHelp\UserProfiles";

		string mHost;
		Dictionary<string, string> mItems = new Dictionary<string, string>();

		public UserProfile(string host)
		{
			mHost = host;
		}

		public Dictionary<string, string> Items
		{
			get { return mItems; }
		}

		/// <summary>
		/// Null where the profile has no such item.
		/// </summary>
		public string GetItem(string name)
		{
			string value;

			return mItems.TryGetValue(name, out value) ? value : null;
		}

		public void LoadFromRegistry()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath + @"\" + mHost))
			{
				if (key == null)
				{
					return;
				}
				foreach (string name in key.GetValueNames())
				{
					mItems[name] = (string)key.GetValue(name);
				}
			}
		}

		/// <summary>
		/// The profile as a UserProfile element with an attribute an item.
		/// </summary>
		public XmlDocument ToXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("UserProfile");

			foreach (KeyValuePair<string, string> item in mItems)
			{
				root.SetAttribute(item.Key, item.Value);
			}
			doc.AppendChild(root);
			return doc;
		}
	}
}
