/*
 * Checks an Abc book launch end to end: the path through AbcBookEngine.LaunchBook, the sample-mode
 * marker file, the read counting done by the reader's BookLauncher, and which button on the sample
 * page leaves the book. Every test resets the shared Unity host first, either through Launch or
 * directly, and then drives it frame by frame. The asserts read the calls a RecordingClient
 * records and the objects left in the scene.
 */
using System;
using System.IO;
using System.Linq;
using Calmenia.BookEngine.Abc;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// Launches an Abc book as BookLauncher does. Scenes are not written: the book's one scene
	/// loads as its AbcScene root, and the objects its pages look up are made here.
	/// </summary>
	[Collection("UnityEngine.Host")]
	public class AbcTests
	{
		static RecordingClient Launch(string bookDir)
		{
			Host.Reset();
			var client = new RecordingClient();
			new AbcBookEngine().LaunchBook("file://" + bookDir, "file://" + Path.GetTempPath() + "abc-user/", client);
			// The level bundle is read on WWW's thread before the scene loads.
			BookTests.FramesUntil(() => Application.loadedLevelName == "AbcScene");
			// The FramesUntil result is not checked here. Tests that need the scene loaded assert
			// the level name themselves.
			return client;
		}

		[Fact]
		public void LaunchBook_opens_the_book_scene_with_the_sample_folders()
		{
			string book = BookTests.SampleBookDir("abc_sample");
			RecordingClient client = Launch(book);

			Assert.Equal("AbcScene", Application.loadedLevelName);
			// Take(3) pins only the first three calls and their order. Later calls, such as the
			// OnUserActivity filtered out in the last test, are not part of this check.
			Assert.Equal(new[] { "OnCanAttach", "OnLaunched", "OnBookEngineActiveChanged True" }, client.calls.Take(3));
			AbcBookEngineArgs args = GameObject.Find(AbcBookEngine.ARGS_HOLDER_NAME).GetComponent<AbcBookEngineArgs>();
			Assert.Equal("file://" + book, args.BookDataDir);
			// The asset loader's bundle URLs are read from the type, so they are static and show
			// the latest launch. Each is the book URL with a file name appended.
			Assert.Equal("file://" + book + "prefabs.unity3d", AUAssetLoader.PrefabAssetBundleURL);
			Assert.Equal("file://" + book + "levels.unity3d", AUAssetLoader.LevelAssetBundleURL);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void A_sample_folder_holds_the_marker_that_turns_on_sample_mode(bool sample)
		{
			// The trailing slash is needed because file names such as prefabs.unity3d are appended
			// straight onto the book URL, as the first test's expected URLs show.
			string bookDir = BookTests.NewTempDir("abc-book") + "/";
			Directory.CreateDirectory(bookDir);
			// The marker needs no content: an empty file named sample is enough to turn sample
			// mode on.
			if (sample) File.WriteAllText(bookDir + "sample", "");

			Launch(bookDir);

			// The helper is read after the launch, so the launch itself must set the mode. With
			// false no marker exists and the mode must be off.
			Assert.Equal(sample, AbcSampleModeHelper.GetInstance().IsSampleMode());
		}

		[Fact]
		public void The_reader_counts_a_read_once_the_book_scene_reports_launched()
		{
			Host.Reset();
			Phone.Register();
			ReaderMain reader = new GameObject("ReaderMain").AddComponent<ReaderMain>();
			// Only the fields the launch needs are filled: an installed revision pointing at the
			// unpacked sample folder, the Abc engine string, API version 1 and a personalization
			// folder under temp.
			var revision = new RDRevision { mediaState = MediaState.INSTALLED, bookVariantBookEngineString = "ABC_UNITY", bookApiVersion = 1,
				unzippedFileLocation = BookTests.SampleBookDir("abc_sample"), personalizationFileLocation = Path.GetTempPath() + "abc-user/" };
			// The dictionary key and bookId are the same id that startBook is given next, so the
			// launcher finds this entry.
			reader.readerData.bookCollection["book-abc_sample"] = new RDBook { bookId = "book-abc_sample", installedFullRevision = revision };
			bool launched = false;
			// The failure callback ignores its reason. A failed launch shows as launched staying
			// false, which fails the assertion below.
			reader.bookLauncher.startBook("book-abc_sample", BookRevisionType.FULL_REVISION, () => launched = true, reason => { });

			Assert.True(BookTests.FramesUntil(() => launched));
			Assert.Equal("AbcScene", Application.loadedLevelName);
			// Checked after the launched callback has fired: one launch must count exactly one
			// read.
			Assert.Equal(1, revision.bookReadCount);
		}

		/// <summary>
		/// On the sample page only the subscribe button leaves the book for the store.
		/// </summary>
		[Theory]
		[InlineData("_2_page_sample_subscribe_button", new[] { "OnBookEngineActiveChanged False", "AddAnalyticsEvent bookClose", "OnExit BuyFullBook" }, false)]
		[InlineData("Other Button", new string[0], true)]
		public void The_sample_page_leaves_the_book_only_from_its_subscribe_button(string pressed, string[] expected, bool argsKept)
		{
			RecordingClient client = Launch(BookTests.SampleBookDir("abc_sample"));
			// These are the objects the sample page looks up: a camera tagged MainCamera, both
			// buttons by name, and a page object carrying an AULayer.
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			AUButton subscribe = new GameObject("_2_page_sample_subscribe_button").AddComponent<AUButton>();
			AUButton other = new GameObject("Other Button").AddComponent<AUButton>();
			GameObject pageObject = new GameObject("Page sample");
			pageObject.AddComponent<AULayer>();
			AbcSamplePageTouchListener page = pageObject.AddComponent<AbcSamplePageTouchListener>();
			// One frame lets the newly added components start before a button is pressed.
			Host.Frame();

			// Only the two InlineData names are used; any string other than "Other Button" presses
			// the subscribe button.
			page.OnButtonUp(pressed == "Other Button" ? other : subscribe);
			// A further frame lets whatever the press set off run before the asserts read its
			// effects.
			Host.Frame();

			// After the scene's OnCanAttach, OnLaunched and engine active report.
			Assert.Equal(expected, client.calls.Skip(3).Where(c => c != "OnUserActivity").ToArray());
			// Leaving the book removes the args holder, while pressing the other button leaves it
			// in place.
			Assert.Equal(argsKept, GameObject.Find(AbcBookEngine.ARGS_HOLDER_NAME) != null);
		}
	}
}
