// Stand-in for the outside kit B3.CoreKit, which no registry serves: only the members that the
// project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace B3.CoreKit
{
	/// <summary>
	/// Base of the project's controllers; it holds nothing of its own.
	/// </summary>
	public class Controller
	{
	}

	/// <summary>
	/// The context a job runs in; LastException keeps the error of the last Try call.
	/// </summary>
	public class ExecContext
	{
		public static Exception LastException;
	}

	public interface IUrl
	{
		string Host { get; }

		IUrl ToFolder();
	}

	/// <summary>
	/// An address: a URL, or a local path, which is read as a file URL.
	/// </summary>
	public class Url: IUrl
	{
		string mAddress;

		public Url(string address)
		{
			mAddress = address;
		}

		/// <summary>
		/// src is resolved against the base; a null base leaves it as it is.
		/// </summary>
		public Url(IUrl baseUrl, string src)
		{
			mAddress = baseUrl == null ? src : new Uri(new Uri(baseUrl.ToString()), src).ToString();
		}

		public string Host
		{
			get { return new Uri(mAddress).Host; }
		}

		public string LocalPath
		{
			get { return new Uri(mAddress).LocalPath; }
		}

		public IUrl ToFolder()
		{
			return new Url(new Uri(new Uri(mAddress), ".").ToString());
		}

		public override string ToString()
		{
			return mAddress;
		}
	}

	public class StringList: List<string>
	{
		public string Save(string separator)
		{
			return string.Join(separator, this);
		}
	}

	/// <summary>
	/// Localized strings by type and id. No string tables ship with this stand-in, so every id
	/// answers the text passed as its fallback.
	/// </summary>
	public class StringManager
	{
		/// <summary>
		/// The UI language order, most wanted first.
		/// </summary>
		public static StringList Languages = new StringList { CultureInfo.CurrentUICulture.Name };

		public static string Get(Type type, int id, string s)
		{
			return Get(Languages, type, id, s);
		}

		public static string Get(StringList langs, Type type, int id, string s)
		{
			return s;
		}

		public static string GetSL(Type type, int id, string s)
		{
			return Get(type, id, s);
		}
	}

	public interface IPropertyHolder
	{
		object TryGetProperty(PropertyPath path, object defValue);

		void SetProperty(PropertyPath path, object value);
	}

	/// <summary>
	/// A property named by its segments: its kind, then element names, then the attribute.
	/// </summary>
	public class PropertyPath
	{
		string[] mSegments;

		public PropertyPath(params string[] segments)
		{
			mSegments = segments;
		}

		public int Count
		{
			get { return mSegments.Length; }
		}

		public string Last
		{
			get { return mSegments[mSegments.Length - 1]; }
		}

		/// <summary>
		/// Null where the path has no such segment.
		/// </summary>
		public string TryGetAt(int index)
		{
			return index >= 0 && index < mSegments.Length ? mSegments[index] : null;
		}

		public PropertyPath Subpath(int start, int count)
		{
			string[] segments = new string[count];

			Array.Copy(mSegments, start, segments, 0, count);
			return new PropertyPath(segments);
		}

		public override string ToString()
		{
			return string.Join("/", mSegments);
		}
	}

	public static class Value
	{
		public static string GetStringValue(object value, string def)
		{
			return value == null ? def : value.ToString();
		}

		public static bool GetBooleanValue(object value, bool def)
		{
			bool result;

			return bool.TryParse(GetStringValue(value, null), out result) ? result : def;
		}
	}

	public class FileSystem
	{
		public static readonly FileSystem Shared = new FileSystem();

		public void WriteToDisk(Stream stream, IUrl url)
		{
			using (FileStream file = File.Create(((Url)url).LocalPath))
			{
				stream.CopyTo(file);
			}
		}
	}
}
