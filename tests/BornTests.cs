using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Calmenia.BookEngine.Born;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// Launches the Born sample as BookLauncher does and runs frames until its first page's level
	/// is loaded (the loading page takes two seconds of frames; the config is read at launch).
	/// </summary>
	static class BornFixture
	{
		public static RecordingClient Launch(string userDir)
		{
			Host.Reset();
			var client = new RecordingClient();
			new BrimeNiaBookEngine().LaunchBook("file://" + BookTests.SampleBookDir("born_sample"), "file://" + userDir, client);
			BookTests.FramesUntil(() => Application.loadedLevelName == "BrimeNiaPage00_Cover");
			return client;
		}

		/// <summary>
		/// A one-second 16-bit WAV, as the recording pages save them.
		/// </summary>
		public static void Record(string path)
		{
			AudioClip clip = AudioClip.Create("rec", 44100, 1, 44100, false, false);
			clip.SetData(Enumerable.Range(0, 44100).Select(i => Mathf.Sin(i * 0.05f) * 0.5f).ToArray(), 0);
			Assert.True(SavWav.Save(path, clip));
		}

		/// <summary>
		/// Runs at most the given number of frames until the condition holds; game time only, so
		/// what waits on the wall clock does not catch up meanwhile.
		/// </summary>
		public static bool FramesUntil(Func<bool> done, int frames)
		{
			for (int i = 0; i < frames && !done(); i++) Host.Frame();
			return done();
		}

		/// <summary>
		/// A goose as the pages hold it: its fly-across animation, and a body with its fly-away
		/// animation and 17 frames (0-5 fly, 6-11 turn the head, 12-16 talk); it talks for a 2 s clip.
		/// </summary>
		public static BrimeNiaGoose Goose(out Animation flyAway, out GameObject[] frames)
		{
			Host.Reset();
			GameObject goose = new GameObject("goose");
			goose.SetActive(false);
			goose.AddComponent<Animation>().clip = new AnimationClip { length = 16f };
			GameObject body = new GameObject("body");
			body.transform.parent = goose.transform;
			flyAway = body.AddComponent<Animation>();
			flyAway.clip = new AnimationClip { length = 2f };
			frames = Enumerable.Range(0, 17).Select(i => new GameObject("frame" + i)).ToArray();
			foreach (GameObject frame in frames) frame.transform.parent = body.transform;
			body.AddComponent<BrimeNiaGooseObjAnim>();
			BrimeNiaGoose bird = goose.AddComponent<BrimeNiaGoose>();
			AudioSource voice = goose.AddComponent<AudioSource>();
			voice.clip = AudioClip.Create("name", 2 * 44100, 1, 44100, false, false);
			bird.SetAudioSource(voice);
			goose.SetActive(true);
			return bird;
		}
	}

	/// <summary>
	/// A Born page as its scene holds it (the scenes are not written): the objects every page
	/// looks up by name, the page's layers under the background layer, and the page object with its
	/// page transition.
	/// </summary>
	static class BornPage
	{
		const BindingFlags Field = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// Launches the book and makes the camera and the objects every page looks up by name.
		/// </summary>
		public static void Scene()
		{
			BornFixture.Launch(BookTests.NewTempDir("born-user") + "/");
			// The cover's scene is not written either: its script goes, the page takes its place.
			UnityEngine.Object.Destroy(GameObject.Find("BrimeNiaPage00_Cover"));
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			new GameObject("Background").AddComponent<AULayer>();
			new GameObject("Scene");
			new GameObject("BrimeNiaMoonWhispererAudioSource").AddComponent<AudioSource>();
			TextManager("BrimeNiaTextFxWord_Manager");
		}

		/// <summary>
		/// A page's text, read with its narration.
		/// </summary>
		public static void TextManager(string name)
		{
			EffectManager text = new GameObject("BrimeNiaTextFxWord").AddComponent<EffectManager>();
			new GameObject(name).AddComponent<AUTextFxManager>().m_effects = new[] { new TextFxData { m_effect_sync = text } };
		}

		/// <summary>
		/// The page script on its page object, with each of its sounds a 2 s clip.
		/// </summary>
		public static T Make<T>() where T : MonoBehaviour
		{
			GameObject page = new GameObject("page");
			page.SetActive(false);
			page.AddComponent<BrimeNiaPageTransition>();
			T script = page.AddComponent<T>();
			foreach (FieldInfo sound in typeof(T).GetFields().Where(f => f.FieldType == typeof(AudioSource))) {
				AudioSource source = page.AddComponent<AudioSource>();
				source.clip = AudioClip.Create(sound.Name, 2 * 44100, 1, 44100, false, false);
				sound.SetValue(script, source);
			}
			page.SetActive(true);
			Host.Frame();
			return script;
		}

		/// <summary>
		/// The particles that spell the name on a page.
		/// </summary>
		public static T ParticleName<T>(string name) where T : MonoBehaviour
		{
			GameObject particles = new GameObject(name);
			particles.SetActive(false);
			particles.AddComponent<ParticleSystem>();
			particles.AddComponent<ParticlePack>();
			T script = particles.AddComponent<T>();
			particles.SetActive(true);
			return script;
		}

		/// <summary>
		/// A layer under the background with its animations: an image and a transform clip of each
		/// length given, in frames at 24 a second, on a one-image atlas; the first are the default.
		/// </summary>
		public static AUAnimations Animated(string name, params int[] clipFrames)
		{
			GameObject layer = new GameObject(name);
			layer.SetActive(false);
			layer.transform.parent = GameObject.Find("Background").transform;
			AUAnimations anim = layer.AddComponent<AUAnimations>();
			anim.playDefaultAtBegin = false;
			AUSprite sprite = layer.GetComponent<AUSprite>();
			typeof(AUSprite).GetField("_atlas", Field).SetValue(sprite, new exAtlas { elements = new[] {
				new exAtlas.Element { name = "image", coords = new Rect(0f, 0f, 1f, 1f), trimRect = new Rect(0f, 0f, 10f, 10f) } } });
			typeof(AUSprite).GetField("_imageName", Field).SetValue(sprite, "image");
			var images = (List<AUAnimations.AUImageAnim>)typeof(AUAnimations).GetField("_imageAnims", Field).GetValue(anim);
			var moves = (List<AUAnimations.AUTransformAnim>)typeof(AUAnimations).GetField("_transformAnims", Field).GetValue(anim);
			foreach (int frames in clipFrames) {
				var image = new AUAnimations.AUImageAnim();
				((List<int>)typeof(AUAnimations.AUImageAnim).GetField("_imageAtlasIndexes", Field).GetValue(image)).AddRange(new int[frames]);
				images.Add(image);
				var move = new AUAnimations.AUTransformAnim();
				((List<AUAnimations.AUTransformAnim.AUTransformFrame>)typeof(AUAnimations.AUTransformAnim).GetField("_transformFrames", Field).GetValue(move))
					.AddRange(Enumerable.Repeat(new AUAnimations.AUTransformAnim.AUTransformFrame(0f, 0f, 0f, 1f, 1f), frames));
				moves.Add(move);
			}
			anim.defaultImageAnimIndex = anim.defaultTransformAnimIndex = 0;
			layer.SetActive(true);
			return anim;
		}
	}

	[Collection("UnityEngine.Host")]
	public class BornTests
	{
		[Fact]
		public void LaunchBook_reads_the_sample_config_and_opens_its_first_page()
		{
			string userDir = BookTests.NewTempDir("born-user") + "/";
			RecordingClient client = BornFixture.Launch(userDir);

			Assert.Equal("BrimeNiaPage00_Cover", Application.loadedLevelName);
			Assert.Equal("BrimeNiaPage00_Cover", AUScene.currentLevelName);
			Assert.Equal(new[] { "OnCanAttach", "OnLaunched" }, client.Lifecycle);
			Assert.Equal("Sample Born", PageManager.Instance.bookConfig.book.title);
			Assert.True(PageManager.Instance.isSampleVersion());
			Assert.Equal("file://" + BookTests.SampleBookDir("born_sample") + "resources.unity3d", PageManager.Instance.ResourceAssetBundleURL);
			Assert.True(Directory.Exists(userDir + "Personalization"));
		}

		[Theory]
		[InlineData(true, 3, true)]
		[InlineData(false, 3, false)]
		[InlineData(true, 4, false)]
		public void A_page_is_read_by_the_chosen_custom_reader_only_with_the_voiceover_on_and_a_recording_of_it(bool voiceover, int page, bool custom)
		{
			BornFixture.Launch(BookTests.NewTempDir("born-user") + "/");
			PersonalizationData data = PersonalizationData.Instance;
			BornFixture.Record(data.CustomReaderPath + "Mum/page_3.wav");
			data.SaveCurrentCustomReader("Mum");
			data.SavePersonalizationPreference("voiceover_enabled", voiceover);
			AudioSource source = new GameObject("reader").AddComponent<AudioSource>();
			bool? told = null;

			bool used = data.LoadReaderAudio(page, source, val => told = val);

			Assert.Equal(custom, used);
			Assert.Equal(custom, told);
			Assert.Equal(custom ? 1f : 0f, source.clip == null ? 0f : source.clip.length, 3);
			Assert.Equal(new[] { "Mum" }, data.GetReadersList());
		}

		[Theory]
		[InlineData(false, "Dad", 5, "Dad")]
		[InlineData(false, "Gran", 5, null)]
		[InlineData(true, "Gran", 5, "Dad")]
		[InlineData(true, "Dad", 6, "Gran")]
		public void A_page_whispers_in_the_chosen_whisperer_or_with_shuffle_in_any_that_recorded_it(bool shuffle, string current, int page, string expected)
		{
			BornFixture.Launch(BookTests.NewTempDir("born-user") + "/");
			PersonalizationData data = PersonalizationData.Instance;
			BornFixture.Record(data.MoonWhisperersPath + "Dad/slot_5.wav");
			BornFixture.Record(data.MoonWhisperersPath + "Gran/slot_6.wav");
			data.SaveCurrentMoonWhisperer(current);
			data.SavePersonalizationPreference("whisper_shuffle_enabled", shuffle);
			data.LoadLatestData();

			string path = data.GetMoonWhispererAudio(page);

			Assert.Equal(expected == null ? null : data.MoonWhisperersPath + expected + "/slot_" + page + ".wav", path);
		}

		[Theory]
		[InlineData("duck", 0.71f)]
		[InlineData("bear", 1.43f)]
		public void The_name_recording_is_heard_in_each_animal_voice_higher_and_shorter_or_lower_and_longer(string voice, float length)
		{
			BornFixture.Launch(BookTests.NewTempDir("born-user") + "/");
			PersonalizationData data = PersonalizationData.Instance;
			BornFixture.Record(data.NameAudioFilepath);
			AudioSource source = new GameObject("name").AddComponent<AudioSource>();
			data.LoadNameAudio(source);
			data.SaveAudioEffects(source.clip);

			data.LoadNameAudio(source, voice);

			Assert.Equal(length, source.clip.length, 2);
		}

		[Fact]
		public void Text_played_before_any_opacity_is_set_fades_in_fully()
		{
			Host.Reset();
			GameObject text = new GameObject("BrimeNiaTextFxWord");
			text.SetActive(false);
			EffectManager effect = text.AddComponent<EffectManager>();
			effect.m_text = "Hello moon";
			text.SetActive(true);
			AUTextFxManager manager = new GameObject("BrimeNiaTextFxWord_Manager").AddComponent<AUTextFxManager>();
			manager.m_effects = new[] { new TextFxData { m_effect_sync = effect } };

			manager.PlayEffect(0, 0.5f, 1f);
			Host.Frames(60);

			Assert.All(effect.m_mesh.colors, c => Assert.Equal(1f, c.a, 3));
		}

		[Fact]
		public void The_book_starts_on_a_square_screen()
		{
			int width = Screen.width, height = Screen.height;
			Screen.SetResolution(800, 800, true);
			try {
				BornFixture.Launch(BookTests.NewTempDir("born-user") + "/");

				Assert.Equal("BrimeNiaPage00_Cover", Application.loadedLevelName);
			} finally {
				Screen.SetResolution(width, height, true);
			}
		}

		[Fact]
		public void Deleting_another_reader_set_keeps_the_current_one_and_turning_with_none_left_changes_nothing()
		{
			BornFixture.Launch(BookTests.NewTempDir("born-user") + "/");
			CustomReaderView view = new GameObject("Custom Reader View").AddComponent<CustomReaderView>();
			view.AddReaderSet("Mum");
			view.AddReaderSet("Dad");

			view.DeleteReaderSet("Mum");
			Assert.Equal("Dad", view.CurrentReader.ReaderName);

			view.DeleteReaderSet("Dad");
			view.transition_to_next_reader();
			view.transition_to_prev_reader();
			Assert.Null(view.CurrentReader);
			Assert.Equal(0, view.ReaderSetsCount());
		}

		[Theory]
		[InlineData("IL", 22)]
		[InlineData("il", 22)]
		[InlineData("I L", 22)]
		[InlineData("", 0)]
		public void The_name_is_packed_into_one_shape_per_lit_cell_of_its_block_letters(string name, int shapes)
		{
			Host.Reset();
			ParticlePack pack = new GameObject("pack").AddComponent<ParticlePack>();
			pack.text = name;

			pack.StartParticlePacking();

			Assert.Equal(shapes, pack.PackShapes.Count);
			Assert.All(pack.PackShapes, s => Assert.InRange(s.m_position.y, 0f, pack.m_letter_height));
		}

		[Fact]
		public void A_fitted_video_stays_centred_when_loaded_again()
		{
			Host.Reset();
			AUVideoSprite video = new GameObject("video").AddComponent<AUVideoSprite>();

			// As the scrapbook loads its videos, one after another.
			for (int load = 1; load <= 2; load++) {
				video.Load("scrapbook_video.m4v", 1366, 768, false, true);
				video.Play(false);
				Host.Frames(30);

				// The stand-in's 1024x768 frame is fitted into 1366x768 and centred across.
				Assert.Equal((1366f - 1024f) / 2, video.transform.localPosition.x);
			}
		}

		[Fact]
		public void The_goose_stops_talking_when_its_clip_has_played_and_flies_away()
		{
			BrimeNiaGoose goose = BornFixture.Goose(out Animation flyAway, out GameObject[] frames);
			Host.Frames(100);

			goose.StartTalking();

			// It turns its head, talks for the 2 s clip, turns back and flies away: 7 s at most.
			Assert.True(BornFixture.FramesUntil(() => flyAway.isPlaying, 210));
			Assert.True(frames.Take(6).Count(f => f.activeSelf) == 1 && frames.Skip(6).All(f => !f.activeSelf));
		}

		[Fact]
		public void A_tap_while_the_goose_flies_away_is_ignored_and_taken_again_on_its_next_pass()
		{
			BrimeNiaGoose goose = BornFixture.Goose(out Animation flyAway, out GameObject[] frames);
			Func<bool> turnsItsHead = () => frames.Skip(6).Any(f => f.activeSelf);
			Host.Frames(100);
			goose.StartTalking();
			Assert.True(BornFixture.FramesUntil(() => flyAway.isPlaying, 210));

			goose.StartTalking();

			// The head turn would show within six of its frames, 1.2 s.
			Assert.False(BornFixture.FramesUntil(turnsItsHead, 45));
			// The 2 s fly-away and 1 s later the goose is back for its next pass.
			Host.Frames(60);
			goose.StartTalking();
			Assert.True(BornFixture.FramesUntil(turnsItsHead, 45));
		}

		[Fact]
		public void The_landed_owl_stops_its_tap_reaction_when_its_clip_has_played()
		{
			BornPage.Scene();
			BornPage.Animated("_3_pg03_moon", 24);
			BornPage.Animated("_2_pg03_moon_glow", 24);
			// The owl flies in for 1 s, its idle pass lasts a quarter second and its tap reaction 10 s.
			AUAnimations body = BornPage.Animated("_7_pg03_owl_body01", 24, 6, 240);
			AUAnimations owl = BornPage.Animated("_8_pg03_owl_01", 24);
			AUAnimations head = BornPage.Animated("_10_pg03_owl_head_01", 6, 240);
			AUAnimations beak = BornPage.Animated("_13_pg03_owl_beak_01", 240);
			AUAnimations eye = BornPage.Animated("_14_pg03_owl_eye_01", 240);
			BrimeNiaPage03 page = BornPage.Make<BrimeNiaPage03>();
			owl.AddListener(page);
			// The owl comes in 3 s after the page starts.
			Assert.True(BornFixture.FramesUntil(() => head.renderer.enabled, 150));
			Host.Frames(30);

			page.OnLayerTouchBegan(body.GetComponent<AULayer>(), null);
			Assert.True(eye.isPlayingAnim);

			// The owl's voice or name clip lasts 2 s.
			Host.Frames(70);
			Assert.False(body.isPlayingAnim || head.isPlayingAnim || beak.isPlayingAnim || eye.isPlayingAnim);
			Assert.False(eye.renderer.enabled || beak.renderer.enabled);
		}

		[Fact]
		public void The_tapped_crow_stops_speaking_when_the_name_has_played()
		{
			BornPage.Scene();
			BornPage.ParticleName<BrimeNiaPage10_ParticleName>("_7_pg10_particle_name");
			foreach (string cloud in new[] { "_3_pg10_clouds_set1_1", "_3_pg10_clouds_set1_2", "_3_pg10_clouds_set2_1", "_3_pg10_clouds_set2_2" })
				new GameObject(cloud);
			BornPage.Animated("_7_pg10_moon", 24);
			BornPage.Animated("_4_pg10_moon_glow", 24);
			// The crow idles for half a second; speaking loops its 1 s clip.
			AUAnimations crow = BornPage.Animated("_290_pg10_crow_01", 12, 24);
			BrimeNiaPage10 page = BornPage.Make<BrimeNiaPage10>();
			Host.Frames(30);

			page.OnLayerTouchBegan(crow.GetComponent<AULayer>(), null);
			Assert.True(crow.isPlayingAnim);

			// The name clip lasts 2 s.
			Host.Frames(70);
			Assert.False(crow.isPlayingAnim && crow.defaultImageAnimIndex == 1);
		}

		/// <summary>
		/// Page 11's pond and frog, the page listening to their animations as its scene has it: the
		/// water's idle ripple lasts half a second.
		/// </summary>
		static BrimeNiaPage11 Pond(out AUAnimations water, out AUAnimations frog)
		{
			BornPage.Scene();
			BornPage.ParticleName<BrimeNiaPage11_ParticleName>("_1_pg11_particle_name");
			new GameObject("FrogLayer").AddComponent<AULayer>();
			water = BornPage.Animated("_1_pg11_ripple_001", 12);
			// The frog comes up (set A), blinks (B), says the name (C, looping) and dives (D); the
			// ripple of D and the blink end before the clips they play with.
			AUAnimations[] animations = {
				water,
				BornPage.Animated("_2_pg11_ripple_001", 12, 6),
				BornPage.Animated("_3_pg11_frog_shdw_start_001", 12, 12, 24, 12),
				frog = BornPage.Animated("_4_pg11_frog_001", 12, 12, 24, 12),
				BornPage.Animated("_7_pg11_frog_eyeblink", 6) };
			BrimeNiaPage11 page = BornPage.Make<BrimeNiaPage11>();
			foreach (AUAnimations animation in animations) animation.AddListener(page);
			return page;
		}

		[Fact]
		public void The_pond_ripples_on_its_own_every_3_to_10_seconds()
		{
			Pond(out AUAnimations water, out _);

			for (int ripple = 1; ripple <= 2; ripple++) {
				Assert.True(BornFixture.FramesUntil(() => water.isPlayingAnim, 300));
				Assert.True(BornFixture.FramesUntil(() => !water.isPlayingAnim, 30));
			}
		}

		[Fact]
		public void A_tap_on_the_pond_brings_the_frog_up_to_say_the_name_once_and_dive_back()
		{
			BrimeNiaPage11 page = Pond(out AUAnimations water, out AUAnimations frog);

			page.OnLayerTouchBegan(water.GetComponent<AULayer>(), null);
			Assert.True(frog.renderer.enabled);

			// Half a second up, half a second blinking, 2 s for the name and half a second down.
			Assert.True(BornFixture.FramesUntil(() => !frog.renderer.enabled, 150));
			Assert.False(frog.isPlayingAnim);
			Host.Frames(60);
			Assert.False(frog.renderer.enabled || frog.isPlayingAnim);
		}

		[Fact]
		public void On_page_14_the_bird_stops_talking_when_the_name_has_played_and_the_duck_can_talk_next()
		{
			BornPage.Scene();
			new GameObject("BrimeNiaDockPrefab(Clone)");
			BornPage.TextManager("BrimeNiaTextFxWord_Manager13");
			BornPage.TextManager("BrimeNiaTextFxWord_Manager14");
			var layers = new[] { "_3_pg14_moon", "_2_pg14_moon_glow", "_6_pg14_bear_01", "_7_pg14_bear_eye_05", "_8_pg14_bearmouth_04",
				"_10_pg14_bird_01", "_11_pg14_bird_beak_01", "_9_pg14_bird_shdw_01", "_13_pg14_duck_01", "_14_pg14_duck_head_06", "_12_pg14_duck_ul" }
				.ToDictionary(name => name, name => BornPage.Animated(name, Enumerable.Repeat(12, 8).ToArray()));
			BrimeNiaPage14 page = BornPage.Make<BrimeNiaPage14>();
			page.GoToPage(14);
			Host.Frames(30);
			AUAnimations beak = layers["_11_pg14_bird_beak_01"], duckHead = layers["_14_pg14_duck_head_06"];

			page.OnLayerTouchBegan(layers["_10_pg14_bird_01"].GetComponent<AULayer>(), null);
			Assert.True(beak.isPlayingAnim);

			// The bird's name clip lasts 2 s.
			Host.Frames(70);
			Assert.False(beak.isPlayingAnim);
			page.OnLayerTouchBegan(layers["_13_pg14_duck_01"].GetComponent<AULayer>(), null);
			Assert.True(duckHead.isPlayingAnim);
			Host.Frames(70);
			Assert.False(duckHead.isPlayingAnim);
		}

		[Theory]
		[InlineData(100, true)]
		[InlineData(60, false)]
		public void Holding_a_page_17_frame_with_a_photo_for_3_seconds_opens_its_popup(int heldFrames, bool popup)
		{
			BornPage.Scene();
			AULayer popupLayer = new GameObject("_4_popup_layer").AddComponent<AULayer>();
			new GameObject("_2_photo1").AddComponent<AUSprite>();
			new GameObject("_2_photo2").AddComponent<AUSprite>();
			Directory.CreateDirectory(PageManager.Instance.userDataDir + "/Pg17");
			File.WriteAllBytes(PageManager.Instance.userDataDir + "/Pg17/photo1.png", new Texture2D(4, 4).EncodeToPNG());
			BrimeNiaPage17 page = BornPage.Make<BrimeNiaPage17>();
			AUButton frame = new GameObject("_3_frame1").AddComponent<AUButton>();
			Host.Frames(10);

			page.OnButtonDown(frame);
			Host.Frames(heldFrames);
			page.OnButtonUp(frame);
			Host.Frames(60);

			Assert.Equal(popup ? 1f : 0f, popupLayer.opacity);
		}

		[Fact]
		public void A_layer_taken_off_a_clipping_layer_gets_its_own_material_back_while_another_keeps_the_clip_material()
		{
			Host.Reset();
			AUClippingLayer clip = new GameObject("Nest").AddComponent<AUClippingLayer>();
			Texture2D image = new Texture2D(4, 4);
			AULayer[] eggs = new AULayer[2];
			Material[] ownMaterials = new Material[2];
			for (int i = 0; i < 2; i++)
			{
				GameObject egg = new GameObject("Egg" + i);
				egg.AddComponent<MeshRenderer>().material = ownMaterials[i] = new Material(Shader.Find("ex2D/Alpha Blended")) { mainTexture = image };
				eggs[i] = egg.AddComponent<AULayer>();
				clip.AddLayer(eggs[i]);
			}
			Assert.Same(eggs[0].renderer.sharedMaterial, eggs[1].renderer.sharedMaterial);

			Assert.True(clip.RemoveLayer(eggs[1]));

			Assert.Same(ownMaterials[1], eggs[1].renderer.sharedMaterial);
			Assert.Equal("BrimeNia/Alpha Blended (Clipping)", eggs[0].renderer.sharedMaterial.shader.name);
		}

		[Fact]
		public void A_fade_of_zero_length_sends_its_end_value_at_once_and_ends()
		{
			Host.Reset();
			// The duration is left at its default of zero, an instant change.
			AUBasicAnim<float> fade = new AUBasicAnim<float>();
			fade.fromValue = 1f;
			fade.toValue = 0.25f;
			float opacity = -1f;
			fade.AddTarget(value => opacity = value);
			fade.Play();
			Assert.Equal(1f, opacity);

			Host.Frame();
			fade.Update();

			Assert.Equal(0.25f, opacity);
			Assert.False(fade.isPlaying);
		}
	}
}
