using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Reader.Tests
{
	/// <summary>A book engine client that records every call made to it, in order.</summary>
	public class RecordingClient : IBookEngineClient
	{
		public readonly List<string> calls = new List<string>();
		public void OnCanAttach() { calls.Add("OnCanAttach"); }
		public void OnLaunched() { calls.Add("OnLaunched"); }
		public void OnExit(string reason) { calls.Add("OnExit " + reason); }
		public void OnBookEngineActiveChanged(bool bookEngineActive) { calls.Add("OnBookEngineActiveChanged " + bookEngineActive); }
		public void OnUserActivity() { calls.Add("OnUserActivity"); }
		public void AddAnalyticsEvent(string eventName, Dictionary<string, string> detail) { calls.Add("AddAnalyticsEvent " + eventName); }

		/// <summary>The OnCanAttach, OnLaunched and OnExit calls only, in order.</summary>
		public string[] Lifecycle
		{
			get { return calls.Where(c => c == "OnCanAttach" || c == "OnLaunched" || c.StartsWith("OnExit ")).ToArray(); }
		}
	}

	static class BookTests
	{
		/// <summary>The folder of stubs/ReaderServer/books/, found above the test binaries or this source file.</summary>
		public static string SampleBookDir(string folder, [CallerFilePath] string sourceFile = "")
		{
			foreach (string start in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(sourceFile) })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent) {
					string book = Path.Combine(d.FullName, "stubs", "ReaderServer", "books", folder);
					if (Directory.Exists(book)) return book + "/";
				}
			throw new DirectoryNotFoundException("stubs/ReaderServer/books/" + folder);
		}

		/// <summary>Runs frames until the condition holds or the time is up (WWW, server calls and downloads run on threads).</summary>
		public static bool FramesUntil(Func<bool> done, int milliseconds = 10000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < milliseconds) { Host.Frame(); Thread.Sleep(1); }
			return done();
		}

		/// <summary>A copy of the sample book folder's files in a fresh temp folder; its path ends in "/".</summary>
		public static string SampleBookCopy(string folder)
		{
			string copy = NewTempDir(folder) + "/";
			Directory.CreateDirectory(copy);
			foreach (string file in Directory.GetFiles(SampleBookDir(folder)))
				File.Copy(file, copy + Path.GetFileName(file));
			return copy;
		}

		/// <summary>A fresh path under the temp folder, named after its kind; not created, no trailing "/".</summary>
		public static string NewTempDir(string kind)
		{
			return Path.Combine(Path.GetTempPath(), kind + "-" + Guid.NewGuid().ToString("N"));
		}
	}
}
