/*
 * Tests for the Head2Toes book engine, in the shared Unity host collection so xUnit never runs
 * them alongside the other book tests. The fixture launches the sample book into a fresh user
 * directory, keeping two splash objects alive across level loads, and steps frames until the main
 * page's level is loaded. BuildMainPage then takes the page script from that level and creates, by
 * name, each object the tests touch. The tests drive the page through its button, touch, flashing
 * and video-completion handlers. They read the results back from the video sprite's file name, the
 * audio sources, the saved WAV files and the buttons' enabled state.
 */
using System;
using System.IO;
using Calmenia.BookEngine.Head2Toes;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// Launches the Head2Toes sample book as BookLauncher does and runs frames until the main page's
	/// level is loaded. Scenes are not written: the loading page's splash objects are made here.
	/// </summary>
	static class Head2ToesFixture
	{
		public static RecordingClient Launch(string userDir)
		{
			Host.Reset();
			// Both splash objects survive level loads, yet the launch test expects LoadingPage to
			// be gone once the main page is up.
			foreach (string name in new[] { "LoadingPage", "LoadingPage2" })
				UnityEngine.Object.DontDestroyOnLoad(new GameObject(name));
			var client = new RecordingClient();
			// The user directory is passed without a trailing slash, and the tests add "/"
			// themselves before file names such as Eng.wav.
			new DalviZaHead2ToesBookEngine().LaunchBook("file://" + BookTests.SampleBookDir("head2toes_sample"), "file://" + userDir, client);
			// The splashes take 2 s of frames; the bundles are read on WWW's thread.
			BookTests.FramesUntil(() => Application.loadedLevelName == "DalviZaHead2Toes_MainPage");
			return client;
		}

		/// <summary>
		/// Makes the main page's scene objects (as its Start looks them up) and runs its Start.
		/// </summary>
		public static DalviZaHead2Toes_MainPage BuildMainPage(Texture2D touchMask)
		{
			// FindObjectOfType returns the page script already in the loaded level. It returns
			// null, and the next line throws, if the launch never reached the main page.
			DalviZaHead2Toes_MainPage page = UnityEngine.Object.FindObjectOfType<DalviZaHead2Toes_MainPage>();
			page.gameObject.AddComponent<AudioSource>();
			new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";
			foreach (string name in new[] { "08_Cover", "02_Touch Mask", "02_Touch Layer" })
				new GameObject(name).AddComponent<AULayer>();
			// The touch mask's material carries the texture whose pixels the touch test codes. The
			// Diffuse shader is only there to hold that texture.
			GameObject.Find("02_Touch Mask").AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse")) { mainTexture = touchMask };
			new GameObject("03_Language Button Layer").AddComponent<DalviZaHead2ToesShowHideLayer>();
			new GameObject("Fading Word").AddComponent<DalviZaHead2ToesFadingWord>().gameObject.AddComponent<AudioSource>();
			new GameObject("01_Video Sprite").AddComponent<MeshRenderer>().gameObject.AddComponent<AUVideoSprite>();
			new GameObject("02_Touch Hint").AddComponent<DalviZaHead2ToesTouchHint>();
			// The language buttons are AUGrayButtons, whose enabled state the language test reads.
			foreach (string name in new[] { "Button English", "Button French", "Button Spanish", "Button Japanese" })
				new GameObject(name).AddComponent<AUGrayButton>();
			// The record button is a flash button with a show/hide layer, and the exit test passes
			// it to the flashing handlers.
			new GameObject("06_Button Record").AddComponent<AUFlashButton>().gameObject.AddComponent<DalviZaHead2ToesShowHideLayer>();
			foreach (string name in new[] { "05_Button Play", "04_Button Hand", "07_Button Exit" })
				new GameObject(name).AddComponent<AUButton>().gameObject.AddComponent<DalviZaHead2ToesShowHideLayer>();
			foreach (string name in new[] { "Button Home", "Cover Button Home" })
				new GameObject(name).AddComponent<AUButton>();
			foreach (string name in new[] { "Tapping Audio", "Song Audio", "Giggle Audio", "Change Language Audio" })
				new GameObject(name).AddComponent<AudioSource>();
			// Five frames run the startup of the components just added before a test acts on them.
			Host.Frames(5);
			return page;
		}

		/// <summary>
		/// GameObject.Find returns null for a missing name, so this throws rather than returning
		/// null.
		/// </summary>
		public static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }
	}

	[Collection("UnityEngine.Host")]
	public class Head2ToesTests
	{
		[Fact]
		public void LaunchBook_loads_the_sample_bundles_and_opens_the_main_page_in_portrait()
		{
			string userDir = BookTests.NewTempDir("head2toes-user");
			RecordingClient client = Head2ToesFixture.Launch(userDir);

			Assert.Equal("DalviZaHead2Toes_MainPage", Application.loadedLevelName);
			Assert.Equal(new[] { "OnCanAttach", "OnLaunched" }, client.Lifecycle);
			string book = BookTests.SampleBookDir("head2toes_sample");
			Assert.NotNull(AUAssetBundleManager.getAssetBundle("file://" + book + "levels.unity3d", 1));
			Assert.NotNull(AUAssetBundleManager.getAssetBundle("file://" + book + "resources.unity3d", 1));
			// Portrait means the screen is narrower than it is tall after launch.
			Assert.True(Screen.width < Screen.height);
			Assert.Null(GameObject.Find("LoadingPage"));
			Assert.Equal(book, PageManager.Instance.videoFileDir);
			Assert.True(Directory.Exists(userDir));
		}

		/// <summary>
		/// The code sits in the red channel of one mask pixel: 1 marks a body part, 133 the belly
		/// and 0 nothing.
		/// </summary>
		[Theory]
		[InlineData(1, "word")]
		[InlineData(133, "laugh")]
		[InlineData(0, "nothing")]
		public void A_touch_in_touch_mode_says_the_body_part_under_it_or_laughs_at_the_belly(int maskCode, string expected)
		{
			Head2ToesFixture.Launch(BookTests.NewTempDir("head2toes-user"));
			Texture2D mask = new Texture2D(8, 8);
			// new Color32[64] sets all 8x8 pixels to zero, so only pixel (3, 5) carries a code.
			mask.SetPixels32(new Color32[64]);
			mask.SetPixel(3, 5, new Color32((byte)maskCode, 0, 0, 255));
			DalviZaHead2Toes_MainPage page = Head2ToesFixture.BuildMainPage(mask);
			AULayer word = Head2ToesFixture.Find<AULayer>("Fading Word");
			// The word's centre before the touch, to show it stays put when no word is said.
			Vector2 wordCenter = word.center;

			// The hand button switches to touch mode, and 30 frames pass before the touch.
			page.OnButtonUp(Head2ToesFixture.Find<AUButton>("04_Button Hand"));
			Host.Frames(30);
			// The touch lands on the coded pixel. A body part moves the fading word to (3, 5). The
			// belly leaves the word and plays the laugh clip. No code changes nothing, and the
			// moving-hold clip stays.
			page.OnLayerTouchBegan(Head2ToesFixture.Find<AULayer>("02_Touch Mask"), new AUTouchEvent(0, new Vector2(3, 5)));

			Assert.Equal(expected == "word" ? new Vector2(3, 5) : wordCenter, word.center);
			Assert.Equal(expected == "laugh" ? "DalviZaHead2Toes_Eng_Laugh.m4v" : "DalviZaHead2Toes_Eng_MovingHold.m4v",
			             Path.GetFileName(Head2ToesFixture.Find<AUVideoSprite>("01_Video Sprite").videoFileName));
		}

		[Fact]
		public void Switching_language_plays_the_old_exit_then_the_new_entry_and_disables_only_the_new_language_button()
		{
			Head2ToesFixture.Launch(BookTests.NewTempDir("head2toes-user"));
			DalviZaHead2Toes_MainPage page = Head2ToesFixture.BuildMainPage(new Texture2D(8, 8));
			AUVideoSprite video = Head2ToesFixture.Find<AUVideoSprite>("01_Video Sprite");

			page.OnButtonUp(Head2ToesFixture.Find<AUGrayButton>("Button French"));
			// Choosing French first plays the English exit clip.
			Assert.Equal("DalviZaHead2Toes_Eng_Exit.m4v", Path.GetFileName(video.videoFileName));
			// Steps at most 30 frames until the exit clip has been replaced by the French entry.
			for (int i = 0; i < 30 && video.videoFileName.EndsWith("Eng_Exit.m4v"); i++) Host.Frame();
			Assert.Equal("DalviZaHead2Toes_Fre_Entry.m4v", Path.GetFileName(video.videoFileName));
			// The entry clip ends.
			page.OnVideoSpriteCompleted(video, video.videoFileName);

			// After the entry ends, the French moving-hold clip is loaded.
			Assert.Equal("DalviZaHead2Toes_Fre_MovingHold.m4v", Path.GetFileName(video.videoFileName));
			Assert.False(Head2ToesFixture.Find<AUGrayButton>("Button French").enabled);
			Assert.True(Head2ToesFixture.Find<AUGrayButton>("Button English").enabled);
			Assert.True(Head2ToesFixture.Find<AUGrayButton>("Button Japanese").enabled);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void The_play_button_plays_the_recording_of_the_current_language_and_does_nothing_without_one(bool recorded)
		{
			string userDir = BookTests.NewTempDir("head2toes-user");
			Head2ToesFixture.Launch(userDir);
			DalviZaHead2Toes_MainPage page = Head2ToesFixture.BuildMainPage(new Texture2D(8, 8));
			// 22050 samples at 11025 Hz make a 2 s clip, the length checked below. The file is
			// named after the current language, Eng.
			if (recorded) Assert.True(DalviZaHead2ToesSaveWav.Save(userDir + "/Eng.wav", AudioClip.Create("Eng", 22050, 1, 11025, false, false)));
			AudioSource song = Head2ToesFixture.Find<AudioSource>("Song Audio");

			page.OnButtonUp(Head2ToesFixture.Find<AUButton>("05_Button Play"));
			// The recording is read on WWW's thread.
			BookTests.FramesUntil(() => song.isPlaying, 2000);

			// Without a recording, the 2000-frame wait above runs out. The song then stays silent
			// with no clip, and the video keeps its moving-hold clip instead of the song clip.
			Assert.Equal(recorded, song.isPlaying);
			Assert.Equal(recorded ? 2f : 0f, song.clip != null ? song.clip.length : 0f);
			Assert.Equal(recorded ? "DalviZaHead2Toes_Eng_Song.m4v" : "DalviZaHead2Toes_Eng_MovingHold.m4v",
			             Path.GetFileName(Head2ToesFixture.Find<AUVideoSprite>("01_Video Sprite").videoFileName));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void Exit_saves_the_recording_of_the_current_language_only_once_recording_has_started(bool flashingEnded)
		{
			string userDir = BookTests.NewTempDir("head2toes-user");
			Head2ToesFixture.Launch(userDir);
			DalviZaHead2Toes_MainPage page = Head2ToesFixture.BuildMainPage(new Texture2D(8, 8));
			// An English recording lets the play button put the page into playback before exit is
			// pressed.
			Assert.True(DalviZaHead2ToesSaveWav.Save(userDir + "/Eng.wav", AudioClip.Create("Eng", 22050, 1, 11025, false, false)));
			AudioSource song = Head2ToesFixture.Find<AudioSource>("Song Audio");
			AUVideoSprite video = Head2ToesFixture.Find<AUVideoSprite>("01_Video Sprite");
			AUButton exit = Head2ToesFixture.Find<AUButton>("07_Button Exit");
			AUFlashButton record = Head2ToesFixture.Find<AUFlashButton>("06_Button Record");
			// The English recording is played and left, then French is chosen.
			page.OnButtonUp(Head2ToesFixture.Find<AUButton>("05_Button Play"));
			Assert.True(BookTests.FramesUntil(() => song.isPlaying, 2000));
			page.OnButtonUp(exit);
			Host.Frames(60);
			page.OnButtonUp(Head2ToesFixture.Find<AUGrayButton>("Button French"));
			for (int i = 0; i < 30 && video.videoFileName.EndsWith("Eng_Exit.m4v"); i++) Host.Frame();
			// The French entry clip is ended by hand, as in the language test, so the page is on
			// French before recording starts.
			page.OnVideoSpriteCompleted(video, video.videoFileName);
			Host.Frames(60);

			// The record button flashes; exit is pressed before or after the flashing ends.
			page.OnFlashingBegan(record);
			Host.Frames(60);
			// Flashing begins and 60 frames pass, then exit is pressed. Fre.wav, named after the
			// new language, must exist only if flashing was ended first.
			if (flashingEnded) page.OnFlashingEnded(record);
			page.OnButtonUp(exit);

			Assert.Equal(flashingEnded, File.Exists(userDir + "/Fre.wav"));
		}

		/// <summary>
		/// While both layers are clipped they share one material. Removing one restores its own
		/// material, and the other keeps the clipping shader, here named "ex2D/Alpha Blended
		/// (Clipping)".
		/// </summary>
		[Fact]
		public void A_layer_taken_off_a_clipping_layer_gets_its_own_material_back_while_another_keeps_the_clip_material()
		{
			Host.Reset();
			AUClippingLayer clip = new GameObject("Body").AddComponent<AUClippingLayer>();
			Texture2D image = new Texture2D(4, 4);
			AULayer[] parts = new AULayer[2];
			Material[] ownMaterials = new Material[2];
			for (int i = 0; i < 2; i++)
			{
				GameObject part = new GameObject("Part" + i);
				part.AddComponent<MeshRenderer>().material = ownMaterials[i] = new Material(Shader.Find("ex2D/Alpha Blended")) { mainTexture = image };
				parts[i] = part.AddComponent<AULayer>();
				clip.AddLayer(parts[i]);
			}
			Assert.Same(parts[0].renderer.sharedMaterial, parts[1].renderer.sharedMaterial);

			Assert.True(clip.RemoveLayer(parts[1]));

			Assert.Same(ownMaterials[1], parts[1].renderer.sharedMaterial);
			Assert.Equal("ex2D/Alpha Blended (Clipping)", parts[0].renderer.sharedMaterial.shader.name);
		}

		[Fact]
		public void A_plain_coloured_layer_with_no_texture_can_be_taken_off_a_clipping_layer()
		{
			Host.Reset();
			AUClippingLayer clip = new GameObject("Body").AddComponent<AUClippingLayer>();
			GameObject shirt = new GameObject("Shirt");
			// The material has no mainTexture. Removal must still return true and leave no clipped
			// layers.
			shirt.AddComponent<MeshRenderer>().material = new Material(Shader.Find("ex2D/Alpha Blended"));
			AULayer layer = shirt.AddComponent<AULayer>();
			clip.AddLayer(layer);

			Assert.True(clip.RemoveLayer(layer));
			Assert.Equal(0, clip.ClipLayerCount());
		}

		[Fact]
		public void A_fitted_video_stays_centred_when_loaded_again()
		{
			Host.Reset();
			AUVideoSprite video = new GameObject("video").AddComponent<AUVideoSprite>();

			// Two clips loaded one after another, each fitted to the box.
			for (int load = 1; load <= 2; load++) {
				video.Load("head2toes_video.m4v", 1366, 768, false, true);
				video.Play(false);
				// Fitted to 768 high, the 1024x768 frame keeps its width, so the x offset is (1366
				// - 1024) / 2 = 171. The second load must give the same offset again.
				Host.Frames(30);

				// The stand-in's 1024x768 frame is fitted into 1366x768 and centred across.
				Assert.Equal((1366f - 1024f) / 2, video.transform.localPosition.x);
			}
		}
	}
}
