/*
 * Keeps an XML document loaded from a URL or a string, the URL it came from and an optional
 * explicit root, and exposes attributes under that root as properties addressed by a PropertyPath.
 * Each load ends in LoadDocument, which resets the explicit root and then calls the Clear and
 * Cache hooks in that order. The ReplaceRootContent overloads run the same pair of hooks around
 * their edit. Saving goes through SaveToMemory, which calls Uncache before serialising, and Save
 * writes the bytes back to SourceUrl. Property reads and writes choose their behaviour from the
 * first segment of the path.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Principal;
using Client.Service.FeedbackExplorer.Service.FeedbackExplorer;

using B3.CoreKit;
using B3.XmlKit;
using B3.LiveHelpCommonKit;

namespace Client.Service.FeedbackExplorer
{
	public class FeedbackExplorerBaseFile: Controller, IPropertyHolder
	{
		/// <summary>
		/// Read by Root, LoadDocument and SaveToMemory; null until a document is loaded or
		/// assigned.
		/// </summary>
		private XmlDocument mDocument;
		/// <summary>
		/// Explicit root, set through Root or by ReplaceRootContent; LoadDocument clears it so the
		/// new document element is used again.
		/// </summary>
		private XmlNode mRoot;

		/// <summary>
		/// Also where Save writes, and the base that BaseUrl and ResolveUrl resolve relative paths
		/// against.
		/// </summary>
		private IUrl mSourceUrl;

		/// <summary>
		/// Null while no SourceUrl is set, in which case ResolveUrl passes a null base.
		/// </summary>
		public IUrl BaseUrl
		{
			get
			{
				if (SourceUrl == null)
				{
					return null;
				}
				return SourceUrl.ToFolder();
			}
		}

		public XmlDocument Document
		{
			get { return mDocument; }
			internal set { mDocument = value; }
		}

		/// <summary>
		/// An explicitly set root takes precedence until another document is loaded; otherwise the
		/// document element is used, and null is returned while no document is loaded.
		/// </summary>
		public XmlNode Root
		{
			get
			{
				if (mRoot != null)
				{
					return mRoot;
				}
				if (mDocument == null)
				{
					return null;
				}
				return mDocument.DocumentElement;
			}
			set { mRoot = value; }
		}

		public IUrl SourceUrl
		{
			get { return mSourceUrl; }
			set { mSourceUrl = value; }
		}

		/// <summary>
		/// Hook called after LoadDocument and after both ReplaceRootContent overloads, once the new
		/// content is in place; the base does nothing.
		/// </summary>
		protected virtual void Cache()
		{
		}

		/// <summary>
		/// Errors from XmlDocumentWrapper.Load reach the caller; TryLoad records them instead.
		/// </summary>
		public void Load(IUrl url)
		{
			XmlDocument doc = new XmlDocument();

			XmlDocumentWrapper.Load(doc, url);
			LoadDocument(doc);
		}

		public void LoadDocument(XmlDocument doc)
		{
			// A null document is ignored: the current document, root and URL stay as they were and
			// neither hook runs.
			if (doc == null)
			{
				return;
			}

			// The source URL is taken from the document's base URI; a document built in memory has
			// none and keeps the current URL.
			if (doc.BaseURI.Length > 0)
			{
				mSourceUrl = new Url(doc.BaseURI);
			}
			mDocument = doc;
			mRoot = null;

			// The hooks run only after mDocument and mRoot point at the new content, so Cache sees
			// the new Root.
			Clear();
			Cache();
		}

		public void LoadXml(string xml)
		{
			XmlDocument doc = new XmlDocument();

			// Seeding with a shallow copy of the current root means a null xml still yields a
			// document holding just the root element and its attributes, where there is a root.
			if (Root != null)
			{
				doc.InnerXml = Root.CloneNode(false).OuterXml;
			}

			if (xml != null)
			{
				// A non-null xml replaces the seeded content entirely and must form a complete
				// document, because it becomes the document's InnerXml.
				doc.InnerXml = xml;
			}

			LoadDocument(doc);
		}

		public void ReplaceRootContent(string xml)
		{
			// Clear runs before the edit and Cache after it, as in LoadDocument, but Document and
			// SourceUrl are left unchanged.
			Clear();

			XmlNode[] nodes = XmlNodeWrapper.ReplaceWith(Root, xml);

			// The first node returned becomes the explicit root, so later Root reads and property
			// paths start from it rather than from the document element.
			Root = nodes[0];

			Cache();
		}

		public void ReplaceRootContent(IUrl url)
		{
			Clear();

			XmlDocument doc = new XmlDocument();

			XmlDocumentWrapper.Load(doc, url);
			// Root must not be null here. Only the children and attributes of the loaded root are
			// copied; the existing root element keeps its name and position.
			Root.InnerXml = doc.DocumentElement.InnerXml;
			XmlNodeWrapper.ReplaceAttributes(Root, doc.DocumentElement);

			Cache();
		}

		public void Save()
		{
			using (MemoryStream stream = SaveToMemory(mSourceUrl))
			{
				FileSystem.Shared.WriteToDisk(stream, mSourceUrl);
			}
		}

		public virtual MemoryStream SaveToMemory(IUrl url)
		{
			// Uncache runs before mDocument is serialised, so anything a subclass writes into the
			// document there is included in the saved bytes.
			Uncache();

			return XmlDocumentWrapper.SaveToMemory(mDocument);
		}

		public bool TryLoad(IUrl url)
		{
			// Cleared first so that a successful load never reports an exception from an earlier
			// call; any exception type is caught and stored.
			ExecContext.LastException = null;
			try
			{
				Load(url);
				return true;
			}
			catch (Exception ex)
			{
				ExecContext.LastException = ex;
			}
			return false;
		}

		protected virtual void Clear()
		{
		}

		protected virtual void Uncache()
		{
		}

		protected IUrl ResolveUrl(string src)
		{
			// Relative values of src resolve against BaseUrl, which is the folder of SourceUrl,
			// not SourceUrl itself.
			return new Url(BaseUrl, src);
		}

		#region IPropertyHolder Members

		/// <summary>
		/// Fallback for attributes missing from the document; the base returns the caller's
		/// default.
		/// </summary>
		public virtual object GetDefaultAttributeValue(string attribute, object defValue)
		{
			return defValue;
		}

		public virtual object GetDefaultValue(PropertyPath path, object defValue)
		{
			string t = path.TryGetAt(0);

			// pattribute is not routed here, so it never receives attribute defaults.
			if (t == "attribute" || t == "nattribute" || t == "iattribute")
			{
				string name = path.Last;

				return GetDefaultAttributeValue(name, defValue);
			}

			return defValue;
		}

		public virtual bool LookupAttributeBool(string prop)
		{
			// A missing attribute arrives as a null string and is converted with false as the
			// default.
			return Value.GetBooleanValue(LookupAttributeString(prop, null), false);
		}

		public virtual string LookupAttributeString(string prop, string def)
		{
			// A two-segment path has no middle segments, so the attribute is read from Root
			// itself.
			PropertyPath path = new PropertyPath("attribute", prop);

			return Value.GetStringValue(TryGetProperty(path, null), def);
		}

		/// <summary>
		/// The middle segments name the node below Root: for example, attribute/a/b/title sets
		/// title on the node at a/b, while pattribute writes to that node's parent instead. Any
		/// other type throws ArgumentException.
		/// </summary>
		public virtual void SetProperty(PropertyPath path, object value)
		{
			XmlNode root = Root;
			string t = path.TryGetAt(0);

			if (t == "attribute" || t == "iattribute" || t == "nattribute" || t == "pattribute")
			{
				string name = path.Last;
				PropertyPath sub_path = path.Subpath(1, path.Count - 2);
				XmlNode node = XmlNodeWrapper.CreateSimplePath(root, sub_path);

				if (t == "pattribute")
				{
					XmlNodeWrapper.SetAttribute(node.ParentNode, name, value);
				}
				else
				{
					XmlNodeWrapper.SetAttribute(node, name, value);
				}

				return;
			}

			throw new ArgumentException("SetProperty:Unsupported property path type " + path);
		}

		public virtual object TryGetProperty(PropertyPath path, object defValue)
		{
			XmlNode root = Root;
			string t = path.TryGetAt(0);

			if (t == "attribute" || t == "nattribute" || t == "iattribute")
			{
				string name = path.Last;
				PropertyPath sub_path = path.Subpath(1, path.Count - 2);
				// If the path does not resolve, defValue is returned directly and GetDefaultValue
				// is bypassed.
				XmlNode node = XmlNodeWrapper.LookupSimplePath(root, sub_path);

				if (node == null)
				{
					return defValue;
				}

				if (t == "iattribute")
				{
					// defValue is cast to string here, so for iattribute paths it must be a string
					// or null.
					return XmlNodeWrapper.GetInheritedAttributeString(node, name, (string) defValue, -1);
				}

				// attribute and nattribute are handled the same way; a missing attribute falls
				// back to GetDefaultValue and from there to GetDefaultAttributeValue.
				object v = XmlNodeWrapper.GetAttributeString(node, name, null);
				if (v == null)
				{
					return GetDefaultValue(path, defValue);
				}
				return v;
			}

			throw new ArgumentException("TryGetProperty: Unsupported property path type " + path);
		}

		#endregion
	}
}
