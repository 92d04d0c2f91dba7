/*
 * Checks that a FeedbackExplorerFile reads properties from its XML through PropertyPath lookups,
 * writes changed properties and its server version back to the path it was loaded from, and reads
 * them again. The test writes a small file to a temporary path, loads it, edits it and saves it.
 * It then loads a fresh instance from the same path, replaces its content in several ways and
 * finally deletes the file to show that a later TryLoad fails and records the exception.
 */
using System;
using System.IO;
using B3.CoreKit;
using Client.Service.FeedbackExplorer;
using Xunit;

namespace Feedback.Tests
{
	/// <summary>
	/// Properties of the explorer file, its loading and saving.
	/// </summary>
	public class ExplorerFileTests
	{
		[Fact]
		public void PropertiesAreReadSetAndSavedWithTheFile()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			File.WriteAllText(path, "<FeedbackExplorer Name=\"n\"><Server Url=\"u\"><Target/></Server></FeedbackExplorer>");
			FeedbackExplorerFile file = new FeedbackExplorerFile();

			file.Load(new Url(path));
			// The written XML has no ServerVersion attribute, and the loaded file reports 1.
			Assert.Equal(1, file.ServerVersion);
			Assert.Equal("u", file.TryGetProperty(new PropertyPath("attribute", "Server", "Url"), null));
			Assert.Equal("u", file.TryGetProperty(new PropertyPath("nattribute", "Server", "Url"), null));
			// A missing attribute or a missing element yields the default passed in.
			Assert.Equal("d", file.TryGetProperty(new PropertyPath("attribute", "Server", "Key"), "d"));
			Assert.Equal("d", file.TryGetProperty(new PropertyPath("attribute", "None", "Url"), "d"));
			// iattribute on Server/Target/Url returns "u" although only Server carries Url, so
			// this lookup falls back to an enclosing element.
			Assert.Equal("u", file.TryGetProperty(new PropertyPath("iattribute", "Server", "Target", "Url"), null));
			// pattribute cannot be read and element cannot be set, and both throw
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => file.TryGetProperty(new PropertyPath("pattribute", "Server", "Url"), null));
			Assert.Throws<ArgumentException>(() => file.SetProperty(new PropertyPath("element", "Server"), "x"));

			file.ServerVersion = 4;
			// After saving, the pattribute Key set on Server/Target is read back as Server's own
			// Key attribute, so the write lands on the parent of the last element.
			file.SetProperty(new PropertyPath("pattribute", "Server", "Target", "Key"), "k");
			file.SetProperty(new PropertyPath("attribute", "Flag"), true);
			file.Save();

			FeedbackExplorerFile saved = new FeedbackExplorerFile();
			Assert.True(saved.TryLoad(new Url(path)));
			Assert.Equal(4, saved.ServerVersion);
			Assert.Equal("k", saved.TryGetProperty(new PropertyPath("attribute", "Server", "Key"), null));
			Assert.True(saved.LookupAttributeBool("Flag"));

			// LoadXml with null empties the root but leaves ServerVersion at 4.
			saved.LoadXml(null);
			Assert.Equal(4, saved.ServerVersion);
			Assert.Null(saved.Root.FirstChild);
			// ReplaceRootContent accepts either XML text or a Url, and the version follows
			// whichever content was loaded last.
			saved.ReplaceRootContent("<FeedbackExplorer ServerVersion=\"2\"/>");
			Assert.Equal(2, saved.ServerVersion);
			saved.ReplaceRootContent(new Url(path));
			Assert.Equal(4, saved.ServerVersion);
			Assert.Equal("k", saved.TryGetProperty(new PropertyPath("attribute", "Server", "Key"), null));

			// Loading XML drops the replaced root and keeps the file's location.
			saved.LoadXml("<FeedbackExplorer ServerVersion=\"3\"/>");
			Assert.Equal(3, saved.ServerVersion);
			// The first instance reloads the path and sees version 3, so this Save wrote to the
			// file loaded earlier.
			saved.Save();
			Assert.True(file.TryLoad(new Url(path)));
			Assert.Equal(3, file.ServerVersion);
			File.Delete(path);

			// With the file deleted, TryLoad returns false and leaves the exception in
			// ExecContext.LastException instead of throwing.
			Assert.False(saved.TryLoad(new Url(path)));
			Assert.NotNull(ExecContext.LastException);
		}
	}
}
