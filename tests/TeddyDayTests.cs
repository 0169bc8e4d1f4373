/*
 * Launches the sample Teddy Day book through its engine and checks what the launch sets up, and
 * separately exercises single pieces of the engine: page neighbours, touch routing to layers,
 * jigsaw snapping, delayed scalar animation and video fitting. TeddyDayFixture.Launch does the
 * launch: it resets the Host, makes the two splash objects the engine expects, starts the engine
 * with file URLs, and runs frames until the cover level is loaded. PageManager.Instance is shared
 * state that tests read after a launch or, in the page-arrow theory, fill directly. Each test
 * begins from a reset Host.
 */
using System;
using System.IO;
using Calmenia.BookEngine.TeddyDay;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// Launches the Teddy Day sample book as BookLauncher does and runs frames until its cover's
	/// level is loaded. Scenes are not written: the loading page's splash objects are made here,
	/// kept across the level load.
	/// </summary>
	static class TeddyDayFixture
	{
		/// <summary>
		/// The book and user directories are joined to file names by plain concatenation, so they
		/// must end with a separator.
		/// </summary>
		public const string CONFIG = "DalviZaTeddyDay_book_config.json";

		/// <summary>
		/// Kept static so a test can check which splash is still active after Launch returns; each
		/// Launch replaces them.
		/// </summary>
		public static GameObject[] splashes;

		public static RecordingClient Launch(string bookDir, string userDir)
		{
			Host.Reset();
			splashes = new[] { new GameObject("LoadingPage"), new GameObject("LoadingPage2") };
			// Without this, loading the cover level would destroy both splashes before the test
			// could inspect them.
			foreach (GameObject splash in splashes) UnityEngine.Object.DontDestroyOnLoad(splash);
			var client = new RecordingClient();
			// The engine takes URLs rather than paths; the level bundle URL asserted below is
			// built from the same prefix.
			new DalviZaTeddyDayBookEngine().LaunchBook("file://" + bookDir, "file://" + userDir, client);
			// The splashes take 2 s of frames; the config and the bundles are read on WWW's thread.
			BookTests.FramesUntil(() => Application.loadedLevelName == "DalviZaTeddyDayCover");
			return client;
		}
	}

	/// <summary>Counts the touches that begin on its layer.</summary>
	public class TeddyDayTouchCounter : MonoBehaviour, AUTouchListener
	{
		public int began;
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) { began++; return false; }
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) { return false; }
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) { return false; }
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) { }
	}

	[Collection("UnityEngine.Host")]
	public class TeddyDayTests
	{
		[Fact]
		public void LaunchBook_reads_the_sample_config_and_opens_its_cover()
		{
			string userDir = BookTests.NewTempDir("teddyday-user");
			RecordingClient client = TeddyDayFixture.Launch(BookTests.SampleBookDir("teddyday_sample"), userDir);

			Assert.Equal("DalviZaTeddyDayCover", Application.loadedLevelName);
			// Exactly two calls, in this order, have reached the client by the time the cover is
			// loaded.
			Assert.Equal(new[] { "OnCanAttach", "OnLaunched" }, client.calls);
			Assert.Equal("Sample Teddy Day", PageManager.Instance.bookConfig.book.title);
			Assert.True(PageManager.Instance.isSampleVersion());
			Assert.Equal(AUSceneTransition.TransitionType.MoveLeft, PageManager.Instance.nextPageTransitionStyle);
			Assert.Equal(AUSceneTransition.TransitionType.MoveRight, PageManager.Instance.prevPageTransitionStyle);
			Assert.Equal("file://" + BookTests.SampleBookDir("teddyday_sample") + "levels.unity3d", PageManager.Instance.LevelAssetBundleURL);
			// By the cover, the first splash has been hidden while the second is still active.
			Assert.False(TeddyDayFixture.splashes[0].activeSelf);
			Assert.True(TeddyDayFixture.splashes[1].activeSelf);
			Assert.True(Directory.Exists(userDir));
		}

		[Theory]
		[InlineData(true, PageManager.LanguageVersion.GERMAN)]
		[InlineData(false, PageManager.LanguageVersion.ENGLISH)]
		public void The_language_chosen_is_back_at_the_next_launch_only_when_the_book_offers_the_choice(bool languageOption, PageManager.LanguageVersion expected)
		{
			// A copy is used so that rewriting its config leaves the shared sample untouched.
			string bookDir = BookTests.SampleBookCopy("teddyday_sample");
			// The replacement matches the exact text with one space after the colon; in the true
			// case the file is written back unchanged.
			File.WriteAllText(bookDir + TeddyDayFixture.CONFIG, File.ReadAllText(bookDir + TeddyDayFixture.CONFIG)
				.Replace("\"enable_language_option\": true", "\"enable_language_option\": " + (languageOption ? "true" : "false")));
			string userDir = BookTests.NewTempDir("teddyday-user");
			RecordingClient client = TeddyDayFixture.Launch(bookDir, userDir);
			PageManager.Instance.languageVersion = PageManager.LanguageVersion.GERMAN;
			PageManager.Instance.OnBookEngineExit("ExitBook");
			// The exit is reported to the client as its last recorded call.
			Assert.Equal("OnExit ExitBook", client.calls[client.calls.Count - 1]);

			// The same user directory is reused, so only what the first session left there can
			// bring GERMAN back; without the option the default ENGLISH is expected.
			TeddyDayFixture.Launch(bookDir, userDir);

			Assert.Equal("DalviZaTeddyDayCover", Application.loadedLevelName);
			Assert.Equal(expected, PageManager.Instance.languageVersion);
		}

		/// <summary>
		/// The sample has three pages in the order cover, HugTeddy page, sample page: next at the
		/// last page and previous at the cover stay where they are.
		/// </summary>
		[Theory]
		[InlineData("DalviZaTeddyDayCover", "DalviZaTeddyDayPage1HugTeddy", "DalviZaTeddyDayCover")]
		[InlineData("DalviZaTeddyDayPage1HugTeddy", "DalviZaTeddyDaySample", "DalviZaTeddyDayCover")]
		[InlineData("DalviZaTeddyDaySample", "DalviZaTeddyDaySample", "DalviZaTeddyDayPage1HugTeddy")]
		public void The_page_arrows_go_to_the_neighbouring_pages_and_stop_at_the_ends(string current, string next, string previous)
		{
			// No launch is needed: nextPage and previousPage are worked out from bookConfig and
			// the current level name alone.
			PageManager.Instance.bookConfig = LitJson.JsonMapper.ToObject<Calmenia.BookEngine.TeddyDay.BookConfig>(File.ReadAllText(BookTests.SampleBookDir("teddyday_sample") + TeddyDayFixture.CONFIG));
			AUScene.currentLevelName = current;

			Assert.Equal(next, PageManager.Instance.nextPage);
			Assert.Equal(previous, PageManager.Instance.previousPage);
		}

		[Fact]
		public void A_touch_reaches_a_page_layer_while_the_first_root_layer_is_deactivated()
		{
			Host.Reset();
			new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";
			GameObject splash = new GameObject("LoadingPage");
			splash.AddComponent<AULayer>();
			AULayer page = new GameObject("Page").AddComponent<AULayer>();
			page.anchor = AULayer.Anchor.Center;
			// The page is centred and large enough to cover the screen centre where the touch
			// lands.
			page.size = new Vector2(4000f, 4000f);
			TeddyDayTouchCounter counter = page.gameObject.AddComponent<TeddyDayTouchCounter>();
			page.AddListener(counter);
			splash.SetActive(false);

			Input.FeedTouch(TouchPhase.Began, new Vector2(Screen.width / 2f, Screen.height / 2f), 0);
			Input.FeedTouch(TouchPhase.Ended, new Vector2(Screen.width / 2f, Screen.height / 2f), 0);
			// The fed touches are dispatched while these frames run.
			Host.Frames(3);

			Assert.Equal(1, counter.began);
		}

		[Theory]
		[InlineData(30f, 14.9f, true)]
		[InlineData(30f, 15f, false)]
		[InlineData(60f, 29f, true)]
		[InlineData(60f, 31f, false)]
		public void A_jigsaw_piece_snaps_in_only_closer_than_half_its_radius_to_its_place(float radius, float distance, bool done)
		{
			Host.Reset();
			JigsawPuzzleBlock block = new GameObject("piece").AddComponent<JigsawPuzzleBlock>();
			block.m_radius = radius;
			block.m_destination = new Vector3(100f, 200f, 0f);
			// The offset (0.6d, 0.8d) has length d. In three dimensions, the z offset of 5 would
			// push the 14.9 case past 15, so the cases expect only x and y to count.
			block.transform.localPosition = new Vector3(100f + distance * 0.6f, 200f + distance * 0.8f, 5f);

			Assert.Equal(done, block.IsDone());
		}

		[Fact]
		public void A_delayed_scalar_animation_waits_its_delay_then_runs_its_whole_duration_to_the_end_values()
		{
			Host.Reset();
			GameObject cloud = new GameObject("cloud");
			AUScalarAnimations anim = cloud.AddComponent<AUScalarAnimations>();
			anim.delay = 1f;
			anim.duration = 1f;
			anim.set_start(Vector3.zero, Vector3.zero, Vector3.one, 1f);
			anim.set_end(new Vector3(300f, 0f, 0f), Vector3.zero, Vector3.one, 1f);
			anim.play_at_begin = true;

			// If a frame is 1/30 s, 45 frames are 1.5 s: 0.5 s past the delay, halfway through,
			// giving x near 150.
			Host.Frames(45);
			Assert.True(anim.playing);
			Assert.InRange(cloud.transform.localPosition.x, 140f, 160f);

			// By then, at the same rate, both the delay and the duration have passed, so the
			// animation has stopped exactly on its end values.
			Host.Frames(30);
			Assert.False(anim.playing);
			Assert.Equal(new Vector3(300f, 0f, 0f), cloud.transform.localPosition);
		}

		[Fact]
		public void A_fitted_video_stays_centred_when_loaded_again()
		{
			Host.Reset();
			AUVideoSprite video = new GameObject("video").AddComponent<AUVideoSprite>();

			// Two clips loaded one after another, each fitted to the box.
			for (int load = 1; load <= 2; load++) {
				video.Load("teddy_video.m4v", 1366, 768, false, true);
				video.Play(false);
				Host.Frames(30);

				// The stand-in's 1024x768 frame is fitted into 1366x768 and centred across.
				Assert.Equal((1366f - 1024f) / 2, video.transform.localPosition.x);
			}
		}
	}
}
