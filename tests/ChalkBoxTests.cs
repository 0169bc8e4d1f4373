/*
 * Tests for the chalk-box book engine. Each test resets the shared host and the event manager's
 * statics, launches the sample book through its engine with a recording client, and runs host
 * frames until the expected objects appear. No scene file is loaded, so the objects the engine
 * looks up by name are built by the fixture, and the cover scene is built only after Launch
 * returns the cover page. The event manager keeps its progress in one PlayerPrefs key, and Reset
 * deletes it so no test inherits another's progress. All classes share the UnityEngine.Host
 * collection, so xUnit runs them one after another.
 */
using System;
using System.IO;
using Calmenia.BookEngine.ChalkBox;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// Launches the ChalkBox sample book as BookLauncher does and runs frames until the loading
	/// (cover) page is up. Scenes are not written, so the cover page's scene objects are made by
	/// the tests that need them.
	/// </summary>
	static class ChalkBoxFixture
	{
		/// <summary>
		/// The PlayerPrefs key where the event manager keeps the index of the furthest event
		/// reached. Tests read it, seed it, and expect a reset to delete it.
		/// </summary>
		public const string EventManagerPrefsKey = "CALMENIA_BOOKENGINE_CHALKBOX_EVENT_MANAGER_PLAYER_PREFS_KEY";

		/// <summary>
		/// Puts the host and the event manager's statics back to launch values. Without this, a
		/// test would start with the previous test's initiated flag, listener, resume flag and
		/// saved index.
		/// </summary>
		public static void Reset()
		{
			Host.Reset();
			EventManager.mIsBookEngineInitiated = false;
			EventManager.SetListener(null);
			EventManager.mIsLoadingFromPlayerPref = false;
			PlayerPrefs.DeleteKey(EventManagerPrefsKey);
		}

		/// <summary>Runs frames until the named object is there (the WWW reads on its own thread).</summary>
		public static GameObject FramesUntil(string name)
		{
			GameObject go = null;
			// The lambda assigns go as a side effect, so the object found by the last check is
			// returned. If FramesUntil stops without a match, that last check left go null.
			BookTests.FramesUntil(() => (go = GameObject.Find(name)) != null);
			return go;
		}

		public static CalmeniaBkEngChalkboxCoverPage Launch(RecordingClient client, string userDir, TextWriter log)
		{
			// Console output during the launch goes to the caller's writer, so a test can check
			// the engine's messages. The finally block puts the previous writer back even if the
			// launch throws.
			TextWriter console = Console.Out;
			Console.SetOut(log);
			try {
				new ChalkBoxBookEngine().LaunchBook("file://" + BookTests.SampleBookDir("chalkbox"), "file://" + userDir, client);
				GameObject cover = FramesUntil("CalmeniaBkEngChalkboxCoverPage");
				// Returns null when no cover object appeared, so the caller's NotNull reports the
				// failure instead of a NullReferenceException being thrown here.
				return cover == null ? null : cover.GetComponent<CalmeniaBkEngChalkboxCoverPage>();
			} finally {
				Console.SetOut(console);
			}
		}

		/// <summary>
		/// Makes a named object with a button component, parented when a parent is given, so
		/// lookups by name find it under that parent.
		/// </summary>
		static GameObject Button(string name, Transform parent)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<AUButton>();
			if (parent != null) go.transform.parent = parent;
			return go;
		}

		/// <summary>The cover scene's objects the cover page and the event manager look up.</summary>
		public static void MakeCoverScene(CalmeniaBkEngChalkboxCoverPage cover)
		{
			// The launched cover object becomes the scene's root: it is renamed, given an audio
			// source, and parents the four cover buttons.
			cover.gameObject.name = "CoverScene";
			cover.gameObject.AddComponent<AudioSource>();
			foreach (string name in new[] { "StartButton", "BonusButton", "ResetButton", "InfoButton" }) Button(name, cover.transform);
			// The yes and no buttons sit under their own layer, the reset confirmation menu; the
			// reset test presses ResetButton before YesButton.
			GameObject resetMenu = new GameObject("ResetMenu");
			resetMenu.AddComponent<AULayer>();
			resetMenu.transform.parent = cover.transform;
			Button("YesButton", resetMenu.transform);
			Button("NoButton", resetMenu.transform);
			// Besides its own objects, the cover scene needs the event manager, the navigation bar
			// and a main camera.
			MakeEventManager();
		}

		public static EventManager MakeEventManager()
		{
			// The camera is tagged MainCamera, the tag Camera.main searches for.
			GameObject camera = new GameObject("Main Camera");
			camera.AddComponent<Camera>();
			camera.tag = "MainCamera";
			GameObject bar = new GameObject("HomeTextNextBonus");
			// The bar's four buttons exist before the bar component is added, since Awake on an
			// active object runs inside AddComponent.
			foreach (string name in new[] { "HTNB_Home", "HTNB_Text", "HTNB_Next", "HTNB_Bonus" }) Button(name, bar.transform);
			bar.AddComponent<HomeTextNextBonusButton>();
			EventManager manager = new GameObject("EventManager").AddComponent<EventManager>();
			manager.ResetEventIndex();
			return manager;
		}
	}

	[Collection("UnityEngine.Host")]
	public class ChalkBoxLaunchTests
	{
		[Fact]
		public void LaunchBook_reaches_the_cover_page_reading_the_sample_book_folder()
		{
			ChalkBoxFixture.Reset();
			var client = new RecordingClient();
			string userDir = BookTests.NewTempDir("chalkbox-user");
			var log = new StringWriter();

			CalmeniaBkEngChalkboxCoverPage cover = ChalkBoxFixture.Launch(client, userDir, log);

			Assert.NotNull(cover);
			Assert.Equal(new[] { "OnCanAttach", "OnLaunched" }, client.calls);
			Assert.Equal("file://" + BookTests.SampleBookDir("chalkbox") + "levels.unity3d", PageManager.Instance.LevelAssetBundleURL);
			// The log captured the engine's console output during the launch, so this shows the
			// asset bundle load reported no failure.
			Assert.DoesNotContain("Could not load asset bundle", log.ToString());
			Assert.True(Directory.Exists(userDir));
		}

		[Theory]
		[InlineData(1, 0)]
		[InlineData(2, 1)]
		[InlineData(0, -1)]
		public void Only_book_data_format_1_is_current(int version, int expected)
		{
			// Each inline row pairs a version with the expected result: 0 for format 1, 1 for the
			// higher 2, and -1 for the lower 0.
			Assert.Equal(expected, new ChalkBoxBookEngine().IsBookDataFormatVersionSupported(version));
		}
	}

	[Collection("UnityEngine.Host")]
	public class ChalkBoxCoverPageTests
	{
		/// <summary>
		/// Launches with a throwaway log, builds the cover scene on the returned page, and runs one
		/// frame so the new components get their Start calls before any button is pressed.
		/// </summary>
		CalmeniaBkEngChalkboxCoverPage LaunchWithScene(RecordingClient client)
		{
			ChalkBoxFixture.Reset();
			string userDir = BookTests.NewTempDir("chalkbox-user");
			CalmeniaBkEngChalkboxCoverPage cover = ChalkBoxFixture.Launch(client, userDir, new StringWriter());
			ChalkBoxFixture.MakeCoverScene(cover);
			Host.Frame();
			return cover;
		}

		[Fact]
		public void Info_button_leaves_the_book_through_the_client()
		{
			var client = new RecordingClient();
			CalmeniaBkEngChalkboxCoverPage cover = LaunchWithScene(client);

			// OnButtonUp is called directly with the button component, the way a release on that
			// button reaches the page.
			cover.OnButtonUp(GameObject.Find("InfoButton").GetComponent<AUButton>());
			Host.Frame();

			// Only the last call is checked, because the launch already recorded OnCanAttach and
			// OnLaunched.
			Assert.Equal("OnExit ExitBook", client.calls[client.calls.Count - 1]);
			Assert.False(EventManager.mIsBookEngineInitiated);
			// The frame run after the press lets a deferred destroy of the event manager complete
			// before this lookup.
			Assert.Null(GameObject.Find("EventManager"));
		}

		[Fact]
		public void Reset_yes_forgets_the_progress_and_the_drawings()
		{
			CalmeniaBkEngChalkboxCoverPage cover = LaunchWithScene(new RecordingClient());
			// The progress and a saved drawing are created only after the launch, so the reset is
			// the only thing that can remove them.
			PlayerPrefs.SetInt(ChalkBoxFixture.EventManagerPrefsKey, 20);
			string drawings = Application.persistentDataPath + "/chalkbox/";
			Directory.CreateDirectory(drawings);
			// An empty file is enough, because the test checks only that the folder is gone.
			File.WriteAllText(drawings + "Blue.png", "");

			cover.OnButtonUp(GameObject.Find("ResetButton").GetComponent<AUButton>());
			cover.OnButtonUp(GameObject.Find("YesButton").GetComponent<AUButton>());

			Assert.False(PlayerPrefs.HasKey(ChalkBoxFixture.EventManagerPrefsKey));
			Assert.False(Directory.Exists(drawings));
			Assert.False(GameObject.Find("YesButton").GetComponent<AUButton>().enabled);
		}
	}

	[Collection("UnityEngine.Host")]
	public class ChalkBoxEventSequenceTests
	{
		[Fact]
		public void Progress_kept_is_the_furthest_event_reached_a_text_block_keeping_the_one_before()
		{
			ChalkBoxFixture.Reset();
			// Only the event manager, its bar and a camera exist, with no cover page, so the
			// events start from a bare scene.
			EventManager manager = ChalkBoxFixture.MakeEventManager();
			// This frame runs the manager's Start before StartEvents is called.
			Host.Frame();

			manager.StartEvents();
			Host.Frame();
			// Event 1 loads the intro phase; a scene load keeps its own index.
			Assert.Equal("CalmeniaBkEngChalkboxIntroPhase", EventManager.mApplicationLoadedLevelName);
			Assert.Equal(1, PlayerPrefs.GetInt(ChalkBoxFixture.EventManagerPrefsKey));

			// The intro's text blocks (2, 3) are not in the scene and pass on; 3 keeps 2, the
			// milestone 4 keeps 4, hiding the next button (5) keeps nothing, and the glow hint (6)
			// waits for its object.
			EventManager.NextEvent();
			Host.Frames(10);
			Assert.Equal(4, PlayerPrefs.GetInt(ChalkBoxFixture.EventManagerPrefsKey));
			// The next button is hidden through its renderer, which event 5 switched off.
			Assert.False(GameObject.Find("HTNB_Next").renderer.enabled);
		}

		[Fact]
		public void Resuming_starts_again_at_the_phase_holding_the_saved_event()
		{
			ChalkBoxFixture.Reset();
			EventManager manager = ChalkBoxFixture.MakeEventManager();
			Host.Frame();
			// The index of the event that loads the draw phase, looked up by the phase's name.
			// Seeding three past it puts the saved progress inside that phase.
			int drawPhase = manager.GetIndexFromObjectName("CalmeniaBkEngChalkboxDrawPhase");
			PlayerPrefs.SetInt(ChalkBoxFixture.EventManagerPrefsKey, drawPhase + 3);

			manager.StartEvents();
			Host.Frame();

			Assert.True(EventManager.mIsLoadingFromPlayerPref);
			Assert.Equal("CalmeniaBkEngChalkboxDrawPhase", EventManager.mApplicationLoadedLevelName);
			// A scene load normally saves its own index, but loading while resuming leaves the
			// saved value at drawPhase + 3.
			Assert.Equal(drawPhase + 3, PlayerPrefs.GetInt(ChalkBoxFixture.EventManagerPrefsKey));
		}
	}

	[Collection("UnityEngine.Host")]
	public class ChalkBoxNavigationBarTests
	{
		[Fact]
		public void Buttons_shown_or_hidden_before_the_bar_has_started_keep_that_state()
		{
			ChalkBoxFixture.Reset();
			// The bar is built by hand here, so no event manager or camera exists.
			GameObject bar = new GameObject("HomeTextNextBonus");
			foreach (string name in new[] { "HTNB_Home", "HTNB_Text", "HTNB_Next", "HTNB_Bonus" }) {
				GameObject button = new GameObject(name);
				button.AddComponent<AUButton>();
				button.transform.parent = bar.transform;
			}
			HomeTextNextBonusButton htnb = bar.AddComponent<HomeTextNextBonusButton>();

			// A phase's Start can run before the bar's own Start in the same scene load.
			htnb.DisableBonusButton();
			htnb.EnableNextButton();
			// This frame runs the bar's Start, and the asserts show it keeps the states set before
			// it. Home, never touched by the test, ends hidden, which is the bar's own starting
			// state.
			Host.Frame();

			Assert.True(GameObject.Find("HTNB_Next").renderer.enabled);
			Assert.True(GameObject.Find("HTNB_Next").GetComponent<AUButton>().enabled);
			Assert.False(GameObject.Find("HTNB_Bonus").renderer.enabled);
			Assert.False(GameObject.Find("HTNB_Home").renderer.enabled);
		}
	}
}
