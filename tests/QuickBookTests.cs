/*
 * Exercises the QuickBook engine. QuickBookFixture registers the reader and personalization
 * levels, launches a sample book with a RecordingClient and waits in HomePage for the home page.
 * Drag and Tap feed a touch's start and end into the input queue, with Tap projecting an object's
 * position to the screen; ShownText reads the TextMesh text of objects tagged "text". The reader
 * tests drive taps and swipes and assert on shown text, reader state and the client's recorded
 * calls. The rule tests check flicks, text splitting, animation, sprite meshes, positions, format
 * versions, hotspot drawing and dictionary scrolling on objects built directly or through
 * BookCreatorFixture. LoggedWhile captures console output for the checks that no exception was
 * logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Calmenia.BookEngine.QuickBook;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// Launches the QuickBook sample book as BookLauncher does, with level "Phase01" registered as
	/// the Player registers it, and runs frames until the home page takes input.
	/// </summary>
	static class QuickBookFixture
	{
		/// <summary>
		/// The folder defaults to the plain sample; the personalization tests pass the personalized
		/// one.
		/// </summary>
		public static PageFlipScript Launch(RecordingClient client, string folder = "quickbook_sample")
		{
			Host.Reset();
			// Level 2 is named "Phase01" and backed by QuickBookReaderScene, and level 4 by
			// PersonalizationPageScene.
			Host.RegisterLevel(2, "Phase01", typeof(QuickBookReaderScene));
			Host.RegisterLevel(4, "PersonalizationPage", typeof(PersonalizationPageScene));
			string userDir = BookTests.NewTempDir("quickbook-user") + "/";
			new QuickbookEngine().LaunchBook("file://" + BookTests.SampleBookDir(folder), "file://" + userDir, client);
			// Returns whatever reader the wait last found; the wait's result is not checked here.
			return HomePage();
		}

		/// <summary>Runs frames until the reader's home page takes input.</summary>
		public static PageFlipScript HomePage()
		{
			PageFlipScript reader = null;
			// Because of &&, "Splash" is looked up only after a reader exists.
			BookTests.FramesUntil(() => (reader = UnityEngine.Object.FindObjectOfType<PageFlipScript>()) != null
				&& !GameObject.Find("Splash").renderer.enabled && Time.time > reader.totalCount);
			return reader;
		}

		/// <summary>A finger down at one screen point and up at another, a frame apart.</summary>
		public static void Drag(Vector2 from, Vector2 to)
		{
			Input.FeedTouch(TouchPhase.Began, from, 0);
			// Both points use finger id 0, so they form one touch.
			Input.FeedTouch(TouchPhase.Ended, to, 0);
		}

		public static void Tap(string objectName)
		{
			// The screen depth from WorldToScreenPoint is dropped; only x and y are fed.
			Vector3 p = Camera.main.WorldToScreenPoint(GameObject.Find(objectName).transform.position);
			Drag(new Vector2(p.x, p.y), new Vector2(p.x, p.y));
		}

		public static string[] ShownText()
		{
			// The order is that of FindGameObjectsWithTag, and the tests compare these arrays in
			// order.
			return GameObject.FindGameObjectsWithTag("text").Select(t => t.GetComponent<TextMesh>().text).ToArray();
		}
	}

	[Collection("UnityEngine.Host")]
	public class QuickBookReaderTests
	{
		[Fact]
		public void The_first_tap_on_the_personalization_button_slides_the_selector_from_where_it_rests()
		{
			QuickBookFixture.Launch(new RecordingClient(), "quickbook_personalized_sample");
			// The selector rests away from the origin, unturned, so that it slides along x.
			Transform selector = GameObject.Find("Customization_Selector").transform;
			selector.eulerAngles = Vector3.zero;
			// Worked example of the expected result: with the selector 3 units wide and the button
			// 1 wide, the open x is 2 - (3 - 1) = 0.
			selector.position = new Vector3(2f, selector.position.y, selector.position.z);
			float open = 2f - (GameObject.Find("Personalization_Selector").renderer.bounds.size.x - GameObject.Find("Personalization_button").collider.bounds.size.x);

			QuickBookFixture.Tap("Personalization_button");
			// 150 frames give the slide time to finish before the position is read.
			Host.Frames(150);

			Assert.Equal(open, selector.position.x, 3);
		}

		[Fact]
		public void A_text_block_without_audio_keeps_the_clips_and_custom_flags_of_the_blocks_after_it_at_their_own_index()
		{
			PageFlipScript reader = QuickBookFixture.Launch(new RecordingClient(), "quickbook_personalized_sample");
			string userDir = UrlUtils.GetLocalPathFromLocalFileUrl(PageFlipScript.personalizationDataPath);
			Directory.CreateDirectory(userDir + "Audio");
			// The recording is named for page 1, phase 0, block 1, so only the block at index 1
			// has custom audio.
			File.Copy(BookTests.SampleBookDir("quickbook_personalized_sample") + "audio/blank.wav", userDir + "Audio/pg1ph0tb1.wav");
			// Inserting the new block at index 0 moves the original first block to index 1, where
			// the recording's name points.
			reader.bookConfig.book.pages[1].phases[0].text_blocks.Insert(0, new TextBlock { text_lines = new List<string> { "Hi." } });
			reader.audioMode = PageFlipScript.AudioCustomizationMode.AudioCustomizationModeCustom;
			textScript text = reader.GetComponent<textScript>();

			text.StartCoroutine(text.loadAllAudio(reader.bookConfig, 1));
			// The wait ends once one entry, for the single page loaded, exists.
			Assert.True(BookTests.FramesUntil(() => text.is_audio_custom.Count == 1));

			// The new block has no audio, so it reads false; the block after it keeps its custom
			// flag at index 1.
			Assert.Equal(new[] { false, true }, text.is_audio_custom[0]);
			Assert.Equal(2, text.audioList[0].Count);
			Assert.Null(text.audioList[0][0]);
			Assert.NotNull(text.audioList[0][1]);
		}

		[Fact]
		public void LaunchBook_reaches_the_reader_home_page_with_the_sample_config()
		{
			var client = new RecordingClient();

			PageFlipScript reader = QuickBookFixture.Launch(client);

			Assert.Equal("Sample QuickBook", reader.bookConfig.book.title);
			Assert.Equal(3, reader.pageLength);
			Assert.True(reader.homePage);
			// Exactly these calls, in this order, during launch.
			Assert.Equal(new[] { "AddAnalyticsEvent bookOpen", "OnBookEngineActiveChanged True", "OnCanAttach", "OnLaunched" }, client.calls);
		}

		[Fact]
		public void Tapping_read_to_me_opens_page_one_with_its_text()
		{
			var client = new RecordingClient();
			PageFlipScript reader = QuickBookFixture.Launch(client);

			QuickBookFixture.Tap("RTM_Plane");

			Assert.True(BookTests.FramesUntil(() => QuickBookFixture.ShownText().Contains("fox")));
			// Read to me is on, and the other two modes are off.
			Assert.True(reader.readToMe && !reader.readMyself && !reader.autoPlay);
			Assert.Contains("AddAnalyticsEvent quickBookReadStart", client.calls);
			Assert.Equal(new[] { "Hello", ",", " ", "fox", "." }, QuickBookFixture.ShownText());
		}

		[Fact]
		public void A_left_swipe_turns_to_page_two_and_shows_its_text()
		{
			var client = new RecordingClient();
			PageFlipScript reader = QuickBookFixture.Launch(client);
			QuickBookFixture.Tap("RTM_Plane");
			BookTests.FramesUntil(() => QuickBookFixture.ShownText().Contains("fox"));
			// Counted before the swipe, so the assertion below checks that the swipe adds exactly
			// one page-read event.
			int pagesRead = client.calls.Count(c => c == "AddAnalyticsEvent bookPageRead");

			// A 600-pixel drag to the left, from x 900 to x 300.
			QuickBookFixture.Drag(new Vector2(900, 400), new Vector2(300, 400));

			Assert.True(BookTests.FramesUntil(() => QuickBookFixture.ShownText().Contains("night")));
			Assert.Equal(2, reader.currPageIndex);
			Assert.Equal(pagesRead + 1, client.calls.Count(c => c == "AddAnalyticsEvent bookPageRead"));
		}

		[Fact]
		public void The_personalization_page_saves_a_text_and_a_recording_that_the_book_then_reads_with()
		{
			var client = new RecordingClient();
			QuickBookFixture.Launch(client, "quickbook_personalized_sample");
			string userDir = UrlUtils.GetLocalPathFromLocalFileUrl(PageFlipScript.personalizationDataPath);

			QuickBookFixture.Tap("Personalization_button");
			BookTests.FramesUntil(() => GameObject.Find("Personalization_Selector_Button").renderer.enabled);
			QuickBookFixture.Tap("Personalization_Selector_Button");
			Assert.True(BookTests.FramesUntil(() => GameObject.Find("cb0/recordButton") != null));
			Host.Frames(2);
			Vector3 edit = Camera.main.WorldToScreenPoint(GameObject.Find("cb0/textEditButton").transform.position);
			// FeedClick takes y from the top of the screen, so the screen point's y is flipped.
			Input.FeedClick(edit.x, Screen.height - edit.y);
			Host.Frames(2);
			Input.FeedText("Hello, Ann.");
			QuickBookFixture.Tap("cb0/recordButton");
			// Thirty frames of recording before stop is tapped.
			Host.Frames(30);
			QuickBookFixture.Tap("cb0/stopButton");
			Host.Frames(2);
			QuickBookFixture.Tap("DoneButton");
			// Done returns to the reader; HomePage waits until it takes input again.
			PageFlipScript reader = QuickBookFixture.HomePage();

			Assert.Equal("Hello, Ann.", File.ReadAllText(userDir + "Text/pg1ph0tb0.txt"));
			Assert.True(File.Exists(userDir + "Audio/pg1ph0tb0.wav"));
			QuickBookFixture.Tap("Personalization_button");
			BookTests.FramesUntil(() => GameObject.Find("Personalization_Selector_Button").renderer.enabled);
			// Custom text and custom audio are chosen before reading, so page 1 shows the saved
			// text and plays the recording.
			QuickBookFixture.Tap("Personalization_Selector_Text_Custom");
			QuickBookFixture.Tap("Personalization_Selector_Audio_Custom");
			QuickBookFixture.Tap("RTM_Plane");
			Assert.True(BookTests.FramesUntil(() => QuickBookFixture.ShownText().Contains("Hello, Ann.")));
			textScript text = reader.GetComponent<textScript>();
			Assert.True(BookTests.FramesUntil(() => text.is_audio_custom.Count > 0 && text.is_audio_custom[0].SequenceEqual(new[] { true })));
			Assert.Contains("AddAnalyticsEvent quickBookPersonalizationEditorOpen", client.calls);
			// Lifecycle holds only the lifecycle calls, unlike calls, which also holds the
			// analytics events.
			Assert.Equal(new[] { "OnCanAttach", "OnLaunched" }, client.Lifecycle);
		}

		[Fact]
		public void Choosing_the_next_or_previous_page_in_the_navigation_bar_opens_it_from_any_phase()
		{
			var client = new RecordingClient();
			PageFlipScript reader = QuickBookFixture.Launch(client);
			NavigationScript nav = reader.GetComponent<NavigationScript>();
			// An extra phase on pages 1 and 2 makes a swipe move to the next phase rather than the
			// next page.
			reader.bookConfig.book.pages[1].phases.Add(new Phase { position = "page(0px, 0px)" });
			reader.bookConfig.book.pages[2].phases.Add(new Phase { position = "page(0px, 0px)" });
			QuickBookFixture.Tap("RTM_Plane");
			BookTests.FramesUntil(() => QuickBookFixture.ShownText().Contains("fox"));

			// A 200-pixel upward drag opens the navigation bar; the next line waits until its
			// animation stops.
			QuickBookFixture.Drag(new Vector2(500, 200), new Vector2(500, 400));
			BookTests.FramesUntil(() => nav.isNavVisible && nav.m_anim_state == NavigationScript.AnimState.stopAnim);
			// The thumbnail objects are named by page number.
			QuickBookFixture.Tap("2");
			Assert.True(BookTests.FramesUntil(() => QuickBookFixture.ShownText().Contains("night")));
			Assert.Equal(2, reader.currPageIndex);

			QuickBookFixture.Drag(new Vector2(900, 400), new Vector2(300, 400));
			// The swipe stays on page 2, moving to its phase 1, whose text no longer holds
			// "night".
			BookTests.FramesUntil(() => reader.currentPhaseIndex == 1 && !QuickBookFixture.ShownText().Contains("night"));
			QuickBookFixture.Drag(new Vector2(500, 200), new Vector2(500, 400));
			BookTests.FramesUntil(() => nav.isNavVisible && nav.m_anim_state == NavigationScript.AnimState.stopAnim);
			QuickBookFixture.Tap("1");
			Assert.True(BookTests.FramesUntil(() => QuickBookFixture.ShownText().Contains("fox")));
			Assert.Equal(1, reader.currPageIndex);
		}

		[Fact]
		public void Tapping_the_current_page_highlight_in_the_navigation_bar_closes_the_bar()
		{
			var client = new RecordingClient();
			PageFlipScript reader = QuickBookFixture.Launch(client);
			NavigationScript nav = reader.GetComponent<NavigationScript>();
			QuickBookFixture.Tap("RTM_Plane");
			BookTests.FramesUntil(() => QuickBookFixture.ShownText().Contains("fox"));
			QuickBookFixture.Drag(new Vector2(500, 200), new Vector2(500, 400));
			BookTests.FramesUntil(() => nav.isNavVisible && nav.m_anim_state == NavigationScript.AnimState.stopAnim);

			// The highlight is 1.1 times its thumbnail: tap its edge just below the thumbnail.
			Bounds thumb = nav.PageArray[0].renderer.bounds, highlight = nav.PageArray[0].transform.GetChild(0).renderer.bounds;
			// The point lies midway between the bottoms of the thumbnail and the highlight, so it
			// hits the highlight's edge but not the thumbnail.
			Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(thumb.center.x, (thumb.min.y + highlight.min.y) / 2, thumb.center.z));
			QuickBookFixture.Drag(new Vector2(p.x, p.y), new Vector2(p.x, p.y));

			Assert.True(BookTests.FramesUntil(() => !nav.isNavVisible));
			Assert.Equal(1, reader.currPageIndex);
		}
	}

	[Collection("UnityEngine.Host")]
	public class QuickBookRuleTests
	{
		/// <summary>
		/// The drags cover each direction. (0, -61) is just over 60 pixels, while (60, 60) is over
		/// 60 on neither axis, so it counts as a touch.
		/// </summary>
		[Theory]
		[InlineData(-100, 0, FlickControl.FlickType.Left)]
		[InlineData(100, 20, FlickControl.FlickType.Right)]
		[InlineData(10, 100, FlickControl.FlickType.Up)]
		[InlineData(0, -61, FlickControl.FlickType.Down)]
		[InlineData(60, 60, FlickControl.FlickType.Touchd)]
		public void A_drag_over_60_pixels_is_a_flick_along_its_longer_axis(float dx, float dy, FlickControl.FlickType expected)
		{
			Host.Reset();
			var flick = new FlickControl(true);
			QuickBookFixture.Drag(new Vector2(500, 300), new Vector2(500 + dx, 300 + dy));
			Host.Frame();
			// The flick is reported only on the second frame; the first frame yields None.
			Assert.Equal(FlickControl.FlickType.None, flick.GetFlick());
			Host.Frame();
			Assert.Equal(expected, flick.GetFlick());
		}

		[Fact]
		public void Text_lines_split_into_words_spaces_and_punctuation_and_word_groups_join_words()
		{
			textScript text = new GameObject("text").AddComponent<textScript>();
			// The word groups list is empty, so no words are joined.
			var block = new TextBlock { text_lines = new List<string> { "Hi, Sam's 3.5 cats.", "Go!" }, text_word_groups = new List<int>() };

			Assert.Equal(new[] { "Hi", ",", " ", "Sam's", " ", "3.5", " ", "cats", ".", "Go", "!" }, text.getTextLineToStringArray(block));
			// The first line makes 9 pieces ("Hi" through "."), and the second line makes 2.
			Assert.Equal(new[] { 9, 2 }, text.lineBreak);

			// A group of 2 joins the first two words with what lies between them, giving "Hi,
			// Sam's".
			block.text_word_groups = new List<int> { 2 };
			Assert.Equal(new[] { "Hi, Sam's", " ", "3.5", " ", "cats", ".", "Go", "!" }, text.getTextLineToStringArray(block));
		}

		[Fact]
		public void An_animation_of_zero_duration_sends_its_end_value()
		{
			// With a duration of zero, one Update sends toValue and stops playing.
			var anim = new AUBasicAnim<float> { fromValue = 2f, toValue = 5f, duration = 0f };
			float sent = 0f;
			anim.AddTarget(value => sent = value);

			anim.Play();
			anim.Update();

			Assert.Equal(5f, sent);
			Assert.False(anim.isPlaying);
		}

		[Fact]
		public void A_sprite_without_a_mesh_builds_one_for_its_atlas_image_turning_a_rotated_image_upright()
		{
			Host.Reset();
			exAtlas atlas = new exAtlas { elements = new[] {
				new exAtlas.Element { name = "cat", coords = new Rect(0f, 0f, 0.5f, 0.5f), trimRect = new Rect(0f, 0f, 100f, 50f) },
				new exAtlas.Element { name = "dog", coords = new Rect(0.5f, 0f, 0.5f, 1f), trimRect = new Rect(0f, 0f, 40f, 100f), rotated = true } } };
			// _atlas is private, so it is set by reflection.
			FieldInfo atlasField = typeof(AUSprite).GetField("_atlas", BindingFlags.NonPublic | BindingFlags.Instance);

			// A new sprite has no image and no mesh yet.
			AUSprite fresh = new GameObject("fresh").AddComponent<AUSprite>();
			atlasField.SetValue(fresh, atlas);
			Assert.True(fresh.SetImage("cat"));
			// Vertex 1 takes the width and height of cat's trimRect, 100 by 50.
			Assert.Equal(new Vector3(100f, 50f, 0f), fresh.GetComponent<MeshFilter>().mesh.vertices[1]);

			// A sprite whose serialized image is packed rotated gets its mesh back in Awake, upright.
			GameObject loaded = new GameObject("loaded");
			// Kept inactive so that Awake runs only on SetActive(true), after the private image
			// name has been set.
			loaded.SetActive(false);
			AUSprite sprite = loaded.AddComponent<AUSprite>();
			atlasField.SetValue(sprite, atlas);
			typeof(AUSprite).GetField("_imageName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sprite, "dog");
			loaded.SetActive(true);
			// Dog's trimRect is 40 by 100 and rotated; the upright mesh puts vertex 1 at (100,
			// 40).
			Assert.Equal(new Vector3(100f, 40f, 0f), loaded.GetComponent<MeshFilter>().mesh.vertices[1]);
		}

		[Fact]
		public void Book_positions_read_both_numbers_of_the_text()
		{
			Position position = new Position("page(-12.5px, 40px)");
			Assert.Equal(-12.5f, position.x);
			Assert.Equal(40f, position.y);
		}

		[Theory]
		[InlineData(0, -1)]
		[InlineData(1, 0)]
		[InlineData(4, 0)]
		[InlineData(5, 1)]
		public void Book_data_formats_1_to_4_are_supported(int version, int expected)
		{
			// Version 0 gives -1, versions 1 to 4 give 0, and version 5 gives 1.
			Assert.Equal(expected, new QuickbookEngine().IsBookDataFormatVersionSupported(version));
		}
	}

	[Collection("UnityEngine.Host")]
	public class QuickBookTextBlockRuleTests
	{
		[Fact]
		public void A_text_block_without_word_groups_keeps_its_words()
		{
			textScript text = new GameObject("text").AddComponent<textScript>();
			var block = new TextBlock { text_lines = new List<string> { "Hi, Sam." } };

			// With text_word_groups left unset, every word stays separate.
			Assert.Equal(new[] { "Hi", ",", " ", "Sam", "." }, text.getTextLineToStringArray(block));
		}

		[Fact]
		public void A_text_block_rotation_of_30_degrees_turns_the_block_by_30_degrees()
		{
			textScript text = new GameObject("text").AddComponent<textScript>();
			GameObject block = new GameObject("block");

			// createText passes the configured whole degrees as radians.
			text.rotateTextBlock(30 * 3.14f / 180, block);

			// 30 * 3.14 / 180 is about 0.5233 radians, a little under 30 degrees (about 29.98),
			// hence the range.
			Assert.InRange(block.transform.eulerAngles.z, 29.5f, 30.5f);
		}

		[Fact]
		public void A_hotspot_outline_whose_release_adds_its_201st_point_is_finished_once()
		{
			HotspotListener listener = StartHotspotDrawing();

			// The press and 199 moves 100 pixels apart make 200 points; the release adds the 201st.
			Input.FeedTouch(TouchPhase.Began, new Vector2(400, 300), 0);
			// Each move is 100 pixels along x from the last one, since x alternates between 500
			// and 400 while y steps between 300 and 350.
			for (int i = 0; i < 199; i++)
				Input.FeedTouch(TouchPhase.Moved, new Vector2(i % 2 == 0 ? 500 : 400, i % 4 < 2 ? 300 : 350), 0);
			Input.FeedTouch(TouchPhase.Ended, new Vector2(450, 320), 0);
			// 201 frames, one for each of the 201 touches queued.
			string log = LoggedWhile(() => Host.Frames(201));

			// The listener must be told exactly once that the outline is finished.
			Assert.Equal(1, listener.done);
			Assert.DoesNotContain("Exception", log);
		}

		[Fact]
		public void A_press_beside_the_hotspot_canvas_dragged_onto_it_draws_nothing()
		{
			HotspotListener listener = StartHotspotDrawing();

			// The press is at x 1200, right of the canvas, which spans x 100 to 1124.
			Input.FeedTouch(TouchPhase.Began, new Vector2(1200, 500), 0);
			Input.FeedTouch(TouchPhase.Moved, new Vector2(1100, 500), 0);
			Input.FeedTouch(TouchPhase.Moved, new Vector2(1000, 520), 0);
			Input.FeedTouch(TouchPhase.Ended, new Vector2(1000, 520), 0);
			string log = LoggedWhile(() => Host.Frames(4));

			// Dragging onto the canvas after pressing beside it must not finish a hotspot.
			Assert.Equal(0, listener.done);
			Assert.DoesNotContain("Exception", log);
		}

		[Fact]
		public void A_dictionary_drag_released_over_a_button_ends_and_glides_on()
		{
			Host.Reset();
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			Camera main = camera.AddComponent<Camera>();
			main.orthographic = true;
			// With an orthographic size of half the screen height, one world unit is one pixel.
			main.orthographicSize = Screen.height / 2f;
			camera.transform.position = new Vector3(0f, 0f, -10f);
			GameObject manager = new GameObject("DictionaryManager");
			// mHeight gives the dictionary content a height of 1000 to scroll through.
			manager.AddComponent<QBDictionaryManager>().mHeight = 1000f;
			manager.AddComponent<DictionaryScroll>().m_to_scroll = true;
			// A button 100 pixels square, 300 below the middle of the screen.
			GameObject button = new GameObject("Button");
			button.AddComponent<BoxCollider>().size = new Vector3(100f, 100f, 1f);
			button.transform.position = new Vector3(0f, -300f, 0f);

			// Dragged 200 pixels down from above the button, released on it.
			Input.FeedTouch(TouchPhase.Began, new Vector2(640, 600), 0);
			Input.FeedTouch(TouchPhase.Moved, new Vector2(640, 500), 0);
			Input.FeedTouch(TouchPhase.Moved, new Vector2(640, 400), 0);
			Input.FeedTouch(TouchPhase.Ended, new Vector2(640, 100), 0);
			Host.Frames(4);
			// The position is read right after release and again three frames later, so the glide
			// shows as a further drop.
			float released = manager.transform.position.y;
			Host.Frames(3);

			// The drag has ended even though it was released over the button.
			Assert.False(DictionaryScroll.m_is_Scrolling);
			Assert.True(released < -200f, "glided on release to " + released);
			Assert.True(manager.transform.position.y < released, "glided on to " + manager.transform.position.y);
		}

		/// <summary>Finishes a hotspot as PersonalizeMask does: fills the outline, then turns drawing off.</summary>
		class HotspotListener : IDraw
		{
			/// <summary>
			/// Set by StartHotspotDrawing before the listener is registered with the Draw.
			/// </summary>
			public Draw draw;
			public int done;
			public void OnTotalReset() { }
			public void OnHotSpotDrawingDone()
			{
				done++;
				// Filling the outline comes before drawing is turned off.
				draw.FillPolygon();
				draw.SetDrawingMode(false);
			}
		}

		/// <summary>The book creator in hotspot mode, its canvas 1024 by 768 pixels at (100, 16) on screen.</summary>
		static HotspotListener StartHotspotDrawing()
		{
			BookCreatorFixture.LaunchAndEdit();
			BookCreatorFixture.Click("HotSpotButton");
			Draw draw = UnityEngine.Object.FindObjectOfType<Draw>();
			// The stand-in canvas plane has no mesh, so its size on screen is given here.
			draw.SetTextureSizeInPixel(new Vector3(1024f, 768f, 0f));
			// The canvas's screen offset, so that its left edge is at x 100 and its bottom at y
			// 16.
			draw.mOffsetX = 100f;
			draw.mOffsetY = 16f;
			HotspotListener listener = new HotspotListener { draw = draw };
			draw.SetListener(listener);
			return listener;
		}

		static string LoggedWhile(Action run)
		{
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			// Console output is redirected to log while run executes; the finally block restores
			// the console even if run throws.
			Console.SetOut(log);
			try {
				run();
			} finally {
				Console.SetOut(console);
			}
			return log.ToString();
		}
	}
}
