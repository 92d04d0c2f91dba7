// Stand-in for the outside kit B3.XmlKit, which no registry serves: only the members that the
// project calls, written from its callers.
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using B3.CoreKit;

namespace B3.XmlKit
{
	public static class XmlDocumentWrapper
	{
		public static void Load(XmlDocument doc, IUrl url)
		{
			doc.Load(url.ToString());
		}

		public static MemoryStream SaveToMemory(XmlDocument doc)
		{
			MemoryStream stream = new MemoryStream();

			doc.Save(stream);
			stream.Position = 0;
			return stream;
		}
	}

	/// <summary>
	/// Null-tolerant helpers on elements: a null node answers the default.
	/// </summary>
	public static class XmlNodeWrapper
	{
		public static XmlNode LookupChild(XmlNode node, string name)
		{
			return node == null ? null : node[name];
		}

		public static string GetAttributeString(XmlNode node, string name, string def)
		{
			XmlAttribute attr = node == null || node.Attributes == null ? null : node.Attributes[name];

			return attr == null ? def : attr.Value;
		}

		public static int GetAttributeInt(XmlNode node, string name, int def)
		{
			int result;

			return int.TryParse(GetAttributeString(node, name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : def;
		}

		public static double GetAttributeDouble(XmlNode node, string name, double def)
		{
			double result;

			return double.TryParse(GetAttributeString(node, name, null), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : def;
		}

		public static void SetAttribute(XmlNode node, string name, object value)
		{
			((XmlElement)node).SetAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Looks for the attribute on the node, then on its ancestors, at most depth levels up (-1:
		/// no limit).
		/// </summary>
		public static string GetInheritedAttributeString(XmlNode node, string name, string def, int depth)
		{
			for (int level = 0; node is XmlElement && (depth < 0 || level <= depth); level++, node = node.ParentNode)
			{
				string value = GetAttributeString(node, name, null);

				if (value != null)
				{
					return value;
				}
			}
			return def;
		}

		/// <summary>
		/// Follows the path's segments as child element names; null where one is missing.
		/// </summary>
		public static XmlNode LookupSimplePath(XmlNode node, PropertyPath path)
		{
			for (int i = 0; node != null && i < path.Count; i++)
			{
				node = node[path.TryGetAt(i)];
			}
			return node;
		}

		/// <summary>
		/// As LookupSimplePath, creating the elements that are missing.
		/// </summary>
		public static XmlNode CreateSimplePath(XmlNode node, PropertyPath path)
		{
			for (int i = 0; i < path.Count; i++)
			{
				XmlNode child = node[path.TryGetAt(i)];

				if (child == null)
				{
					child = node.AppendChild(node.OwnerDocument.CreateElement(path.TryGetAt(i)));
				}
				node = child;
			}
			return node;
		}

		/// <summary>
		/// Puts the nodes that xml holds in place of node, and answers them.
		/// </summary>
		public static XmlNode[] ReplaceWith(XmlNode node, string xml)
		{
			XmlDocumentFragment fragment = node.OwnerDocument.CreateDocumentFragment();

			fragment.InnerXml = xml;

			XmlNode[] nodes = new XmlNode[fragment.ChildNodes.Count];

			for (int i = 0; i < nodes.Length; i++)
			{
				nodes[i] = fragment.ChildNodes[i];
			}
			node.ParentNode.ReplaceChild(fragment, node);
			return nodes;
		}

		/// <summary>
		/// Gives node the attributes of source in place of its own.
		/// </summary>
		public static void ReplaceAttributes(XmlNode node, XmlNode source)
		{
			node.Attributes.RemoveAll();
			foreach (XmlAttribute attr in source.Attributes)
			{
				SetAttribute(node, attr.Name, attr.Value);
			}
		}
	}
}
