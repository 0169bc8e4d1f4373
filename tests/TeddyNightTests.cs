/*
 * Tests for the Teddy Night engine. The fixture resets the host, makes the two splash objects the
 * loading page needs and keeps them across level loads, launches a book folder with a recording
 * client, and runs frames until the cover level is loaded. Some tests launch the sample book, or a
 * copy with its config edited; others build sprites, transitions, pages and the memory game from
 * bare objects on a reset host and run frames to watch them. Objects a page looks up by name are
 * created with those names before its component starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Calmenia.BookEngine.TeddyNight;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// Launches a Teddy Night book as BookLauncher does and runs frames until its first page's level
	/// is loaded. Scenes are not written: the loading page's splash objects are made here, kept
	/// across the level load.
	/// </summary>
	static class TeddyNightFixture
	{
		public static RecordingClient Launch(string bookDir, string userDir)
		{
			Host.Reset();
			// The splash objects are made before LaunchBook and marked DontDestroyOnLoad, so the
			// level load does not destroy them.
			foreach (string name in new[] { "LoadingPage", "LoadingPage2" })
				UnityEngine.Object.DontDestroyOnLoad(new GameObject(name));
			var client = new RecordingClient();
			new DalviZaTeddyNightBookEngine().LaunchBook("file://" + bookDir, "file://" + userDir, client);
			// The splashes take 2 s of frames; the config and the bundles are read on WWW's thread.
			BookTests.FramesUntil(() => Application.loadedLevelName == "DalviZaTeddyNightCover");
			return client;
		}
	}

	[Collection("UnityEngine.Host")]
	public class TeddyNightTests
	{
		[Fact]
		public void LaunchBook_reads_the_sample_config_and_opens_its_first_page()
		{
			string userDir = BookTests.NewTempDir("teddynight-user") + "/";
			RecordingClient client = TeddyNightFixture.Launch(BookTests.SampleBookDir("teddynight_sample"), userDir);

			Assert.Equal("DalviZaTeddyNightCover", Application.loadedLevelName);
			Assert.Equal(new[] { "OnCanAttach", "OnLaunched" }, client.Lifecycle);
			Assert.Equal("Sample Teddy Night", PageManager.Instance.bookConfig.book.title);
			Assert.Equal(AUSceneTransition.TransitionType.MoveLeft, PageManager.Instance.nextPageTransitionStyle);
			Assert.Equal(PageManager.LanguageVersion.ENGLISH, PageManager.Instance.languageVersion);
			Assert.Equal("file://" + BookTests.SampleBookDir("teddynight_sample") + "levels.unity3d", PageManager.Instance.LevelAssetBundleURL);
			Assert.True(Directory.Exists(userDir));
		}

		[Theory]
		[InlineData(true, PageManager.LanguageVersion.GERMAN)]
		[InlineData(false, PageManager.LanguageVersion.ENGLISH)]
		public void The_language_chosen_comes_back_at_the_next_launch_unless_the_book_disables_the_option(bool languageOption, PageManager.LanguageVersion expected)
		{
			// The test works on a copy, so editing its config leaves the shared sample folder
			// untouched.
			string bookDir = BookTests.SampleBookCopy("teddynight_sample");
			string config = bookDir + "DalviZaTeddyNight_book_config.json";
			// The edit is a plain string replace, so the option flips only if the config holds
			// exactly that text.
			File.WriteAllText(config, File.ReadAllText(config).Replace("\"enable_language_option\": true", "\"enable_language_option\": " + (languageOption ? "true" : "false")));
			string userDir = BookTests.NewTempDir("teddynight-user") + "/";
			RecordingClient client = TeddyNightFixture.Launch(bookDir, userDir);
			// German is chosen and then the book is exited. When the option is off, the next
			// launch comes back in English instead.
			PageManager.Instance.languageVersion = PageManager.LanguageVersion.GERMAN;
			PageManager.Instance.OnBookEngineExit("ExitBook");
			Assert.Equal("OnExit ExitBook", client.Lifecycle.Last());

			// The second launch uses the same book and user folders, so it reads whatever the
			// first exit left there.
			TeddyNightFixture.Launch(bookDir, userDir);

			Assert.Equal(expected, PageManager.Instance.languageVersion);
		}

		[Fact]
		public void A_book_whose_config_names_no_screen_orientation_still_opens_its_first_page()
		{
			string bookDir = BookTests.SampleBookCopy("teddynight_sample");
			string config = bookDir + "DalviZaTeddyNight_book_config.json";
			// The key is removed together with its trailing comma, so the rest of the config still
			// parses.
			File.WriteAllText(config, File.ReadAllText(config).Replace("\"screen_orientation\": \"landscape\",", string.Empty));

			RecordingClient client = TeddyNightFixture.Launch(bookDir, BookTests.NewTempDir("teddynight-user") + "/");

			// The missing key is read as null.
			Assert.Null(PageManager.Instance.bookConfig.book.screen_orientation);
			Assert.Equal("DalviZaTeddyNightCover", Application.loadedLevelName);
			Assert.Equal(new[] { "OnCanAttach", "OnLaunched" }, client.Lifecycle);
		}

		[Fact]
		public void A_sprite_shows_the_atlas_image_SetImage_names()
		{
			Host.Reset();
			exAtlas atlas = new exAtlas { elements = new[] {
				new exAtlas.Element { name = "ted_default", coords = new Rect(0f, 0f, 0.5f, 0.5f), trimRect = new Rect(0f, 0f, 100f, 50f) },
				new exAtlas.Element { name = "ted_laugh", coords = new Rect(0.5f, 0.25f, 0.5f, 0.75f), trimRect = new Rect(0f, 0f, 80f, 60f) } } };
			GameObject teddy = new GameObject("teddy");
			// The object is kept inactive until the private fields below are set, since Awake on
			// an active object runs inside AddComponent.
			teddy.SetActive(false);
			AUSprite sprite = teddy.AddComponent<AUSprite>();
			// The atlas and the image are the sprite's serialized fields, set before Awake as the page's scene holds them.
			typeof(AUSprite).GetField("_atlas", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sprite, atlas);
			typeof(AUSprite).GetField("_imageName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sprite, "ted_default");
			teddy.SetActive(true);
			// uv[0] is the element's x and its y plus height: coords (0, 0, 0.5, 0.5) give (0,
			// 0.5).
			Assert.Equal(new Vector2(0f, 0.5f), teddy.GetComponent<MeshFilter>().mesh.uv[0]);

			Assert.True(sprite.SetImage("ted_laugh"));

			Mesh mesh = teddy.GetComponent<MeshFilter>().mesh;
			// For coords (0.5, 0.25, 0.5, 0.75), the corners run top-left (0.5, 1), top-right (1,
			// 1), bottom-left (0.5, 0.25), bottom-right (1, 0.25).
			Assert.Equal(new[] { new Vector2(0.5f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 0.25f), new Vector2(1f, 0.25f) }, mesh.uv);
			// Vertex 1 is the top-right corner, placed at the 80x60 trim size.
			Assert.Equal(new Vector3(80f, 60f, 0f), mesh.vertices[1]);
			Assert.Equal("ted_laugh", sprite.imageName);
		}

		[Fact]
		public void A_move_left_transition_slides_the_old_page_out_to_the_left()
		{
			Host.Reset();
			Camera oldCamera = NewPage();
			// Starts a move-left transition to the named page; the frames let AUScene keep the old
			// page before the new one exists.
			AUScene.ChangeScene("DalviZaTeddyNightPage1", AUSceneTransition.TransitionType.MoveLeft);
			Host.Frames(2);
			// AUScene itself loads no level: the next page's camera and scene are made here, beside
			// the old ones kept for the transition.
			NewPage();
			Host.Frames(2);
			// The old page, live from its camera, starts centred on the new camera.
			AULayer oldPage = GameObject.Find("TRANSITION_LAYER").GetComponent<AULayer>();
			Assert.Same(oldCamera.targetTexture, oldPage.GetComponent<AUSprite>().texture);
			// 512 is half the page's 1024 width: orthographic size 384 gives a view 768 high, and
			// times 4/3 that is 1024 wide.
			Assert.Equal(-512f, oldPage.transform.localPosition.x);

			Host.Frames(19);
			// After 19 more frames, the layer has moved between 40% and 60% of a page width to the
			// left.
			Assert.InRange(oldPage.transform.localPosition.x, -512f - 0.6f * 1024f, -512f - 0.4f * 1024f);

			Assert.True(BookTests.FramesUntil(() => !AUScene.isPlayingTransition, 3000));
			// At the end, the layer has moved exactly one page width, 1024, from its start.
			Assert.Equal(-512f - 1024f, oldPage.transform.localPosition.x);
			Host.Frame();
			// One frame after the end, both the kept old scene and the transition layer are
			// destroyed.
			Assert.Null(GameObject.Find("PREVIOUS_SCENE"));
			Assert.Null(GameObject.Find("TRANSITION_LAYER"));
		}

		[Fact]
		public void A_second_tap_on_a_page_button_during_the_dock_wait_is_refused_and_the_old_page_moves_back_once()
		{
			Host.Reset();
			Camera oldCamera = NewPage();
			AUScene oldPage = GameObject.Find("Scene").GetComponent<AUScene>();
			// With a dock, the page change first waits, and that wait is when the second tap
			// arrives.
			oldPage.hasDock = true;
			Host.Frame();
			float pageZ = oldPage.transform.position.z, cameraZ = oldCamera.transform.position.z;

			AUScene.ChangeScene("DalviZaTeddyNightPage1", AUSceneTransition.TransitionType.MoveLeft);
			Host.Frames(10);
			// This second call comes 10 frames in, during the dock wait, and is refused.
			AUScene.ChangeScene("DalviZaTeddyNightPage1", AUSceneTransition.TransitionType.MoveLeft);
			Host.Frames(150);

			// After 150 frames, the old page and its camera have each moved back by 100000 on z
			// exactly once.
			Assert.Equal(pageZ - 100000f, oldPage.transform.position.z);
			Assert.Equal(cameraZ - 100000f, oldCamera.transform.position.z);
			// The new page is made only now, after which the transition must finish.
			NewPage();
			Assert.True(BookTests.FramesUntil(() => !AUScene.isPlayingTransition, 3000));
		}

		/// <summary>A page's 1024x768 camera and its scene layer, without the navigation bar.</summary>
		static Camera NewPage()
		{
			Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
			camera.tag = "MainCamera";
			camera.orthographic = true;
			// Size 384 is half the 768 height; the aspect of 4/3 sets the width.
			camera.orthographicSize = 384f;
			camera.aspect = 4f / 3f;
			GameObject scene = new GameObject("Scene");
			scene.AddComponent<AULayer>();
			scene.AddComponent<AUScene>().hasDock = false;
			return camera;
		}

		[Theory]
		[InlineData(PageManager.LanguageVersion.ENGLISH, "Teddy Night", "A sample")]
		[InlineData(PageManager.LanguageVersion.GERMAN, "Teddys Nacht", "Ein Beispiel")]
		public void A_page_shows_its_text_in_the_current_language_and_reports_its_narration(PageManager.LanguageVersion language, string title, string author)
		{
			TeddyNightFixture.Launch(BookTests.SampleBookDir("teddynight_sample"), BookTests.NewTempDir("teddynight-user") + "/");
			// The text, its shadow and the author text for page 0, passed in this order; the
			// shadow gets the title as well.
			GameObject[] texts = new[] { "pg0_text_gameobject", "pg0_text_gameobject_shadow", "pg0_text_author" }
				.Select(name => { var go = new GameObject(name); go.AddComponent<TextMesh>(); return go; }).ToArray();
			AudioSource narration = new GameObject("pg0_text_read").AddComponent<AudioSource>();
			bool narrated = false;
			PageManager.Instance.languageVersion = language;

			// SetText runs on a coroutine manager hosted by the parameter object the launch
			// created. The final callback records that the narration was reported.
			PageManager.Instance.SetText(new CoroutineManager(GameObject.Find(DalviZaTeddyNightBookEngine.BOOKENGINE_PARAMETER_GAMEOBJECT_NAME).GetComponent<DalviZaTeddyNightBookParameters>()), 0, texts, narration, true, val => narrated = true);
			// The loop runs up to 100 frames with 1 ms sleeps and stops once the callback has run,
			// giving the narration's load time to finish.
			for (int i = 0; i < 100 && !narrated; i++) { Host.Frame(); System.Threading.Thread.Sleep(1); }

			Assert.Equal(new[] { title, title, author }, texts.Select(go => go.GetComponent<TextMesh>().text));
			Assert.True(narrated);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void Two_cards_of_a_pair_stay_face_up_and_two_others_turn_back(bool samePair)
		{
			TeddyNightFixture.Launch(BookTests.SampleBookDir("teddynight_sample"), BookTests.NewTempDir("teddynight-user") + "/");
			new GameObject("youdidit").AddComponent<MeshRenderer>();
			new GameObject("grout").AddComponent<AudioSource>();
			GameObject prefab = new GameObject("card");
			prefab.AddComponent<AUScalarAnimations>();
			prefab.AddComponent<DalviZaTeddyNightCard>();
			DalviZaTeddyNightMemoryGame game = new GameObject("memory game").AddComponent<DalviZaTeddyNightMemoryGame>();
			// The prefab is set before the frames run, so the game's Start deals its cards from
			// it.
			game.m_card_prefab = prefab;
			Host.Frames(2);
			DalviZaTeddyNightCard[] cards = game.GetComponentsInChildren<DalviZaTeddyNightCard>();
			DalviZaTeddyNightCard first = cards[0];
			// When samePair is true, second is another card with the first card's id; when false,
			// it is any card with a different id.
			DalviZaTeddyNightCard second = cards.First(card => card != first && (card.getCardId() == first.getCardId()) == samePair);

			game.CardTapped(first);
			game.CardTapped(second);
			// The 90 frames give an unmatched pair time to turn back.
			Host.Frames(90);

			Assert.Equal(28, cards.Length);
			Assert.Equal(samePair, first.m_isFaceUp && second.m_isFaceUp);
			Assert.Equal(samePair, first.isDone());
			// The two cards never end in different states: both face up for a pair, both face down
			// otherwise.
			Assert.False(first.m_isFaceUp != second.m_isFaceUp);
		}

		[Fact]
		public void Opening_and_closing_the_door_again_on_page_7_keeps_one_star_cycle_lit()
		{
			TeddyNightFixture.Launch(BookTests.SampleBookDir("teddynight_sample"), BookTests.NewTempDir("teddynight-user") + "/");
			new GameObject("pg7_text_gameobject").AddComponent<TextMesh>();
			new GameObject("pg7_text_read").AddComponent<AudioSource>();
			new GameObject("starAudio_pg7").AddComponent<AudioSource>();
			new GameObject("3_pg7_doorAudio").AddComponent<AudioSource>();
			new GameObject("DalviZaTeddyNightParticle_pg7");
			AUVideoSprite video = new GameObject("1_pg7_video_background").AddComponent<AUVideoSprite>();
			GlowSprite door = new GameObject("2_pg7_door_glow").AddComponent<GlowSprite>();
			// The page's scene holds the stars hidden until the cycle lights them one by one.
			GlowSprite[] stars = Enumerable.Range(1, 14).Select(i => new GameObject("star" + i + "_pg7").AddComponent<GlowSprite>()).ToArray();
			foreach (GlowSprite star in stars) star.renderer.enabled = false;
			GameObject page = new GameObject("page7");
			// The page is inactive while both components are added, so neither wakes before
			// hasDock is set.
			page.SetActive(false);
			page.AddComponent<TeddyNightScene>().hasDock = false;
			DalviZaTeddyNightPage7 page7 = page.AddComponent<DalviZaTeddyNightPage7>();
			page.SetActive(true);
			string doorClosed = PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page7_doorclose.m4v";
			// A door touch followed by the end of the door-close video starts the star cycle.
			page7.OnGlowSpriteTouched(door, 0f);
			page7.OnVideoSpriteCompleted(video, doorClosed);
			// 4.5 s: the first star has been lit for 4 s and put out; the next one waits 1 s.
			Host.Frames(135);

			// The door is touched twice and closed again while the first cycle is still running.
			page7.OnGlowSpriteTouched(door, 0f);
			page7.OnGlowSpriteTouched(door, 0f);
			page7.OnVideoSpriteCompleted(video, doorClosed);
			// The cycle goes on from the second star: lit 4 s, then 1 s dark before the next.
			int mostLit = 0, litAfter8s = -1;
			// 360 frames are 12 s at this pace, where 135 frames made 4.5 s; frame 240 is 8 s
			// after the second close.
			for (int i = 1; i <= 360; i++) {
				Host.Frame();
				mostLit = Math.Max(mostLit, stars.Count(star => star.renderer.enabled));
				if (i == 240) litAfter8s = Array.FindIndex(stars, star => star.renderer.enabled);
			}

			// At 8 s, the second star's 4 s lit and the 1 s dark after it have both passed, so the
			// third star, index 2, is the lit one.
			Assert.Equal(2, litAfter8s);
			// At no frame were two stars lit together, so closing the door again did not start a
			// second cycle.
			Assert.Equal(1, mostLit);
		}
	}
}
