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
	/// Launches the book creator sample book as BookLauncher does, with level "BookCreator"
	/// registered as the Player registers it, and presses its buttons with fed clicks.
	/// </summary>
	static class BookCreatorFixture
	{
		/// <summary>
		/// Host.Reset runs before the phone and the level are registered, so those registrations
		/// apply to the fresh host. The book path defaults to the packaged sample, and a test can
		/// pass an edited copy instead.
		/// </summary>
		public static PageEditor Launch(RecordingClient client, string userDir, string bookDir = null)
		{
			Host.Reset();
			Phone.Register();
			Host.RegisterLevel(3, "BookCreator", typeof(BookCreatorScene));
			new BookCreatorEngine().LaunchBook("file://" + (bookDir ?? BookTests.SampleBookDir("creator_sample")), "file://" + userDir, client);
			// The result of FramesUntil is ignored here, so a launch that never reaches OnLaunched
			// shows up later, as a null editor or a failed assertion.
			BookTests.FramesUntil(() => client.calls.Contains("OnLaunched"));
			// This returns null when no PageEditor exists yet.
			return UnityEngine.Object.FindObjectOfType<PageEditor>();
		}

		/// <summary>A tap on the button, then the half second the editor ignores further presses.</summary>
		public static void Click(string button)
		{
			Click(BookCreatorScene.ButtonCenter(button));
		}

		/// <summary>A tap at the screen point (origin bottom-left), then the half second the editor ignores further presses.</summary>
		public static void Click(Vector2 p)
		{
			// The fed click counts y from the top, so the bottom-left point is flipped. For
			// example, on a 768-high screen a button centred at y 100 is clicked at y 668.
			Input.FeedClick(p.x, Screen.height - p.y);
			// Without these twenty frames, the next Click would land inside the pause and be
			// ignored.
			Host.Frames(20);
		}

		/// <summary>A fresh user folder (returned), the book launched on it, hints off and Edit pressed.</summary>
		public static string LaunchAndEdit()
		{
			// The trailing "/" lets the tests append file names such as "new_book_config.json"
			// directly.
			string userDir = BookTests.NewTempDir("creator-user") + "/";
			Launch(new RecordingClient(), userDir);
			EditWithoutHints();
			return userDir;
		}

		/// <summary>Hints off, then Edit.</summary>
		public static void EditWithoutHints()
		{
			Click("GlobalHintButton");
			Click("GlobalHintOnButton");
			Click("EditButton");
		}

		/// <summary>Edit pressed again saves the book: until its config is written.</summary>
		public static void SaveBook(string userDir)
		{
			Click("EditButton");
			// If the config already exists from an earlier save, this wait ends at once. Tests
			// that save twice in one folder therefore poll the file's content themselves.
			BookTests.FramesUntil(() => File.Exists(userDir + "new_book_config.json"));
		}

		/// <summary>A swipe to the left away from the middle of the screen: the next page.</summary>
		public static void Swipe()
		{
			// Began and Ended for finger 0 are both queued before any frame runs. The touch moves
			// 600 points leftward, from x 900 to x 300.
			Input.FeedTouch(TouchPhase.Began, new Vector2(900, 200), 0);
			Input.FeedTouch(TouchPhase.Ended, new Vector2(300, 200), 0);
			Host.Frames(20);
		}

		/// <summary>A swipe to the right above the buttons: the page before.</summary>
		public static void SwipeBack()
		{
			Input.FeedTouch(TouchPhase.Began, new Vector2(300, 400), 0);
			Input.FeedTouch(TouchPhase.Ended, new Vector2(900, 400), 0);
			Host.Frames(20);
		}

		public static string[] TextBlocks()
		{
			// Each object tagged "text" needs a TextMesh; otherwise GetComponent gives null and
			// reading its text throws.
			return GameObject.FindGameObjectsWithTag("text").Select(t => t.GetComponent<TextMesh>().text).ToArray();
		}
	}

	/// <summary>
	/// Every class in this collection shares the static Host, and xUnit does not run tests of one
	/// collection in parallel.
	/// </summary>
	[Collection("UnityEngine.Host")]
	public class BookCreatorEditorTests
	{
		[Fact]
		public void A_page_after_a_deleted_page_keeps_its_recording_and_photo_under_its_new_number()
		{
			string userDir = BookCreatorFixture.LaunchAndEdit();
			// The added page lets two swipes from page 0 reach _bc_page2, where the photo and the
			// recording are made.
			BookCreatorFixture.Click("Add_Delete_Button");
			BookCreatorFixture.Click("AddPageButton");
			BookCreatorFixture.Swipe();
			BookCreatorFixture.Swipe();
			BookCreatorFixture.Click("CameraButton");
			BookCreatorFixture.Click("TakeFromLibraryButton");
			BookCreatorFixture.Click("AcceptPic");
			BookCreatorFixture.Click("AudioButton");
			// The first record press starts the take, the second stops it, and "x" closes the
			// audio panel.
			BookCreatorFixture.Click(BookCreatorScene.AudioButtonCenter("record"));
			BookCreatorFixture.Click(BookCreatorScene.AudioButtonCenter("record"));
			BookCreatorFixture.Click(BookCreatorScene.AudioButtonCenter("x"));
			BookCreatorFixture.SaveBook(userDir);
			BookCreatorFixture.Launch(new RecordingClient(), userDir);
			// After the relaunch, Edit and one swipe land on _bc_page1, the page deleted next. The
			// page after it must then move down to number 1.
			BookCreatorFixture.Click("EditButton");
			BookCreatorFixture.Swipe();

			BookCreatorFixture.Click("Add_Delete_Button");
			BookCreatorFixture.Click("DeletePageButton");
			BookCreatorFixture.Click("EditButton");

			string config = userDir + "new_book_config.json";
			// The config already exists from the first save, so SaveBook returns at once and the
			// content is polled here instead.
			Assert.True(BookTests.FramesUntil(() => File.ReadAllText(config).Contains("\"text_audio\":\"_bc_page1/audio.wav\"")));
			Assert.Contains("\"background_image\":\"_bc_page1/pageBG.png\"", File.ReadAllText(config));
			Assert.True(File.Exists(userDir + "_bc_page1/audio.wav"));
			Assert.False(Directory.Exists(userDir + "_bc_page2"));
			BookCreatorFixture.Launch(new RecordingClient(), userDir);
			BookCreatorFixture.Swipe();
			BookCreatorFixture.Click("EditButton");
			// The moved page's photo is placed again under the name pics0 once that page is
			// edited.
			Assert.True(BookTests.FramesUntil(() => GameObject.Find("pics0") != null));
		}

		[Fact]
		public void Resetting_or_deleting_a_page_in_the_editor_keeps_the_hotspots_of_the_page_read_before()
		{
			string userDir = BookCreatorFixture.LaunchAndEdit();
			BookCreatorFixture.Click("Add_Delete_Button");
			BookCreatorFixture.Click("AddPageButton");
			BookCreatorFixture.SaveBook(userDir);
			// A single hotspot is written into the Mask folders of both saved pages, so each page
			// has one.
			string hotspots = "[{\"mWord\":null,\"mColor\":\"rgb(255,0,0)\",\"mAudioPath\":\"0.wav\"}]";
			foreach (string page in new[] { "_bc_page1", "_bc_page2" })
			{
				Directory.CreateDirectory(userDir + page + "/Mask");
				File.WriteAllText(userDir + page + "/Mask/config.json", hotspots);
			}
			BookCreatorFixture.Launch(new RecordingClient(), userDir);
			// Two swipes read pages 1 and 2 before Edit; SwipeBack then makes page 1 the edited
			// page, with page 2 the page read before.
			BookCreatorFixture.Swipe();
			BookCreatorFixture.Swipe();
			BookCreatorFixture.Click("EditButton");
			BookCreatorFixture.SwipeBack();

			BookCreatorFixture.Click("ResetButton");
			BookCreatorFixture.Click("ResetYesButton");

			// Resetting page 1 must leave page 2's hotspot file in place.
			Assert.True(File.Exists(userDir + "_bc_page2/Mask/config.json"));
			BookCreatorFixture.Click("EditButton");
			BookCreatorFixture.Swipe();
			BookCreatorFixture.Click("EditButton");
			BookCreatorFixture.SwipeBack();

			BookCreatorFixture.Click("Add_Delete_Button");
			BookCreatorFixture.Click("DeletePageButton");

			// After page 1 is deleted, page 2's hotspots move unchanged into _bc_page1.
			Assert.Equal(hotspots, File.ReadAllText(userDir + "_bc_page1/Mask/config.json"));
			PersonalizeMask mask = UnityEngine.Object.FindObjectOfType<PersonalizeMask>();
			// The private mMaskInfoList is read by reflection and must hold exactly one entry,
			// matching the single hotspot on the current page.
			Assert.Single((List<PersonalizeMask.PersonalizeMaskInfo>)typeof(PersonalizeMask).GetField("mMaskInfoList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mask));
		}

		[Fact]
		public void A_text_block_typed_in_the_editor_is_saved_to_the_user_folder_and_shown_on_the_next_launch()
		{
			string userDir = BookTests.NewTempDir("creator-user") + "/";
			var client = new RecordingClient();
			Assert.NotNull(BookCreatorFixture.Launch(client, userDir));
			// Calls ending in "bookPageRead" are filtered out, so that only the order of the
			// launch calls is compared.
			Assert.Equal(new[] { "AddAnalyticsEvent bookOpen", "OnBookEngineActiveChanged True", "OnCanAttach", "OnLaunched" },
				client.calls.Where(c => !c.EndsWith("bookPageRead")).ToArray());

			BookCreatorFixture.EditWithoutHints();
			BookCreatorFixture.Click("TextButton");
			Input.FeedText("Hello");
			// Two frames let the fed text reach the new text block before the save.
			Host.Frames(2);
			BookCreatorFixture.SaveBook(userDir);

			// The typed text is saved on its own as 1.txt in the first page's folder, and is also
			// quoted in the config.
			Assert.Equal("Hello", File.ReadAllText(userDir + "_bc_page0/1.txt"));
			Assert.Contains("\"Hello\"", File.ReadAllText(userDir + "new_book_config.json"));

			BookCreatorFixture.Launch(new RecordingClient(), userDir);
			Assert.True(BookTests.FramesUntil(() => BookCreatorFixture.TextBlocks().Contains("Hello")));
			// "My Book" must still appear among the text blocks next to the typed one.
			Assert.Contains("My Book", BookCreatorFixture.TextBlocks());
		}

		[Fact]
		public void A_text_block_on_a_page_is_kept_when_a_page_is_added_after_it()
		{
			string userDir = BookCreatorFixture.LaunchAndEdit();
			BookCreatorFixture.Click("TextButton");
			Input.FeedText("Hello");
			Host.Frames(2);
			BookCreatorFixture.Click("Add_Delete_Button");
			BookCreatorFixture.Click("AddPageButton");
			BookCreatorFixture.SaveBook(userDir);

			Assert.Contains("\"Hello\"", File.ReadAllText(userDir + "new_book_config.json"));
		}

		[Fact]
		public void A_recording_made_in_the_audio_panel_is_saved_with_its_page_and_loaded_with_it_on_the_next_launch()
		{
			string userDir = BookCreatorFixture.LaunchAndEdit();
			BookCreatorFixture.Click("AudioButton");
			BookCreatorFixture.Click(BookCreatorScene.AudioButtonCenter("record"));
			BookCreatorFixture.Click(BookCreatorScene.AudioButtonCenter("record"));
			BookCreatorFixture.Click(BookCreatorScene.AudioButtonCenter("x"));
			BookCreatorFixture.SaveBook(userDir);

			Assert.True(File.Exists(userDir + "_bc_page0/audio.wav"));
			Assert.Contains("\"text_audio\":\"_bc_page0/audio.wav\"", File.ReadAllText(userDir + "new_book_config.json"));
			PageEditor editor = BookCreatorFixture.Launch(new RecordingClient(), userDir);
			// The recording loads asynchronously after the relaunch, so the clip is polled until
			// it is present and longer than half a second.
			Assert.True(BookTests.FramesUntil(() => editor.pageAudio.clip != null && editor.pageAudio.clip.length > 0.5f));
		}

		[Fact]
		public void A_photo_picked_from_the_library_on_the_second_page_is_saved_with_it_and_placed_again_on_the_next_launch()
		{
			string userDir = BookCreatorFixture.LaunchAndEdit();
			BookCreatorFixture.Swipe();
			BookCreatorFixture.Click("CameraButton");
			BookCreatorFixture.Click("TakeFromLibraryButton");
			BookCreatorFixture.Click("AcceptPic");
			BookCreatorFixture.SaveBook(userDir);

			Assert.Contains("\"pg1pics0.png\"", File.ReadAllText(userDir + "_bc_page1/Camera/pg1.json"));
			Assert.True(File.Exists(userDir + "_bc_page1/Camera/pg1pics0.png"));
			Assert.Contains("\"background_image\":\"_bc_page1/pageBG.png\"", File.ReadAllText(userDir + "new_book_config.json"));
			BookCreatorFixture.Launch(new RecordingClient(), userDir);
			BookCreatorFixture.Swipe();
			BookCreatorFixture.Click("EditButton");
			Assert.True(BookTests.FramesUntil(() => GameObject.Find("pics0") != null));
			Assert.Equal(400, GameObject.Find("pics0").renderer.material.mainTexture.width);
		}

		[Fact]
		public void A_saved_photo_whose_file_is_gone_does_not_keep_the_loading_animation_on()
		{
			string userDir = BookCreatorFixture.LaunchAndEdit();
			BookCreatorFixture.Swipe();
			BookCreatorFixture.Click("CameraButton");
			BookCreatorFixture.Click("TakeFromLibraryButton");
			BookCreatorFixture.Click("AcceptPic");
			BookCreatorFixture.SaveBook(userDir);
			File.Delete(userDir + "_bc_page1/Camera/pg1pics0.png");

			PageEditor editor = BookCreatorFixture.Launch(new RecordingClient(), userDir);
			BookCreatorFixture.Swipe();
			BookCreatorFixture.Click("EditButton");
			// mPlayTexLoadingAnimation must turn off even though the photo file was deleted after
			// the save.
			Assert.True(BookTests.FramesUntil(() => !editor.mPlayTexLoadingAnimation));
		}

		[Fact]
		public void A_painting_in_the_colour_module_is_saved_with_its_page_and_shown_again_on_the_next_launch()
		{
			string userDir = BookCreatorFixture.LaunchAndEdit();
			BookCreatorFixture.Click("ColorButton");
			BookCreatorFixture.Click(BookCreatorScene.PaletteButtonCenter("Color_button_blue"));
			// A blue stroke from (600, 400) to (700, 450) is fed, and three frames let the module
			// draw it before ColorSave.
			Input.FeedTouch(TouchPhase.Began, new Vector2(600, 400), 0);
			Input.FeedTouch(TouchPhase.Moved, new Vector2(700, 450), 0);
			Input.FeedTouch(TouchPhase.Ended, new Vector2(700, 450), 0);
			Host.Frames(3);
			BookCreatorFixture.Click("ColorSave");
			BookCreatorFixture.SaveBook(userDir);

			Assert.True(File.Exists(userDir + "_bc_page0/painting.png"));
			BookCreatorFixture.Launch(new RecordingClient(), userDir);
			BookCreatorFixture.Click("EditButton");
			GameObject paint = GameObject.Find("PaintGO");
			// The pattern match both checks that the texture is a Texture2D and reads its width in
			// one expression.
			Assert.True(BookTests.FramesUntil(() => paint.renderer.enabled && paint.renderer.material.mainTexture is Texture2D t && t.width == 1024));
		}

		[Fact]
		public void The_loading_animation_stops_in_the_editor_when_a_page_background_cannot_be_read()
		{
			string bookDir = BookTests.SampleBookCopy("creator_sample");
			string config = bookDir + "book_config.json";
			// A missing background_image is injected into page 1's entry by text replacement. This
			// depends on the exact spacing of the sample config; if nothing matches, the book
			// stays unchanged.
			File.WriteAllText(config, File.ReadAllText(config).Replace("\"id\": \"_bc_page1\",", "\"id\": \"_bc_page1\", \"background_image\": \"missing.png\","));
			PageEditor editor = BookCreatorFixture.Launch(new RecordingClient(), BookTests.NewTempDir("creator-user") + "/", bookDir);

			BookCreatorFixture.EditWithoutHints();

			// A 3000 ms limit replaces the default of 10000.
			Assert.True(BookTests.FramesUntil(() => !editor.mPlayTexLoadingAnimation, 3000));
		}

		[Fact]
		public void The_navigation_bar_has_a_thumbnail_for_each_page_of_a_book_whose_pages_have_no_thumbnail_image()
		{
			BookCreatorFixture.LaunchAndEdit();
			Transform content = GameObject.Find("NavigationBar").transform.Find("Content Layer");
			Assert.True(BookTests.FramesUntil(() => content.Find("0") != null && content.Find("1") != null));
		}

		[Fact]
		public void The_library_button_closes_the_book_through_the_client()
		{
			var client = new RecordingClient();
			BookCreatorFixture.Launch(client, BookTests.NewTempDir("creator-user") + "/");

			BookCreatorFixture.Click("LibraryButton");

			// If OnExit was never recorded, IndexOf gives -1, Skip(-2) skips nothing, and the
			// window starts at the first call. The comparison then fails rather than throwing.
			int exit = client.calls.IndexOf("OnExit ExitBook");
			Assert.Equal(new[] { "OnBookEngineActiveChanged False", "OnExit ExitBook", "AddAnalyticsEvent bookClose" },
				client.calls.Skip(exit - 1).Take(3).ToArray());
			Assert.Null(GameObject.Find(PageEditor.GO_ARGS_NAME));
		}

		[Theory]
		[InlineData(5, 0)]
		[InlineData(6, 1)]
		[InlineData(4, -1)]
		public void Only_book_data_format_5_is_current(int version, int expected)
		{
			// The rows show 0 for format 5, 1 for the newer format 6, and -1 for the older format
			// 4.
			Assert.Equal(expected, new BookCreatorEngine().IsBookDataFormatVersionSupported(version));
		}
	}

	[Collection("UnityEngine.Host")]
	public class BookCreatorPersonalizationTests
	{
		[Fact]
		public void A_recording_is_saved_without_its_silent_ends_where_the_block_reads_it()
		{
			Host.Reset();
			string userDir = BookTests.NewTempDir("creator-user") + "/";
			PageFlipScript.personalizationDataPath = "file://" + userDir;
			// The clip holds eight samples at 8000 Hz. Only 0.5, 0 and -0.25 lie between the
			// silent ends.
			AudioClip recording = AudioClip.Create("take", 8, 1, 8000, false, false);
			recording.SetData(new[] { 0f, 0f, 0.5f, 0f, -0.25f, 0f, 0f, 0f }, 0);
			AudioSource source = new GameObject("cb0").AddComponent<AudioSource>();
			source.clip = recording;
			CustomizationManager manager = new GameObject("Background").AddComponent<CustomizationManager>();

			// The arguments 2, 0 and 1 appear in the saved file name pg2ph0tb1.
			Assert.True(manager.SaveAudioFile(2, 0, 1, source));

			byte[] wav = File.ReadAllBytes(userDir + "Audio/pg2ph0tb1.wav");
			// After trimming, three 16-bit samples follow the 44-byte WAV header: 44 + 6 = 50
			// bytes.
			Assert.Equal(44 + 3 * 2, wav.Length);
			// Each sample is scaled by 32767 and truncated toward zero. So 0.5 becomes 16383 (from
			// 16383.5), and -0.25 becomes -8191 (from -8191.75).
			Assert.Equal(new short[] { 16383, 0, -8191 }, new[] { 44, 46, 48 }.Select(i => BitConverter.ToInt16(wav, i)).ToArray());
			// Offset 24 of a standard WAV header holds the sample rate, which is kept at 8000.
			Assert.Equal(8000, BitConverter.ToInt32(wav, 24));
			// With a level of 1f the same clip object must come back.
			Assert.Same(source.clip, CustomizationManager.TrimSilence(source.clip, 1f));
		}

		[Fact]
		public void A_picked_photo_is_scaled_blending_between_the_pixels_it_falls_between()
		{
			Texture2D photo = new Texture2D(2, 1);
			photo.SetPixels(new[] { Color.black, Color.white });

			// The photo is scaled from 2x1 to 3x2. The middle column falls halfway between black
			// and white, giving red 0.5. Both rows match because the source has a single row.
			AUTextureScaleHelper.Bilinear(photo, 3, 2);

			Assert.Equal(3, photo.width);
			Assert.Equal(2, photo.height);
			Assert.Equal(new[] { 0f, 0.5f, 1f, 0f, 0.5f, 1f }, photo.GetPixels().Select(c => c.r).ToArray());
		}
	}
}
