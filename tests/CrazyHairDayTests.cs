/*
 * Tests for the Crazy Hair Day book engine. They sit in the shared Unity host collection, so xUnit
 * never runs them alongside the other book tests. The fixture resets the host, launches the sample
 * book into a fresh user directory and steps frames until the first page's level is loaded. Most
 * tests start from that launch, then build only the few objects the code under test looks up by
 * name. The rest reset the host alone and drive a video sprite or a clipping layer directly.
 */
using System;
using System.IO;
using System.Reflection;
using Calmenia.BookEngine.CrazyHairDay;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// Launches a Crazy Hair Day book as BookLauncher does and runs frames until its first page's
	/// level is loaded. Scenes are not written: the loading page's splash object is made here.
	/// </summary>
	static class CrazyHairDayFixture
	{
		/// <summary>
		/// Returns the client that recorded the engine's lifecycle callbacks, so a test can check
		/// their order after the launch.
		/// </summary>
		public static RecordingClient Launch(string userDir)
		{
			Host.Reset();
			// DontDestroyOnLoad keeps this object alive through the level loads that the launch
			// starts.
			UnityEngine.Object.DontDestroyOnLoad(new GameObject("LoadingPage"));
			var client = new RecordingClient();
			new DalviZaCrazyHairDayBookEngine().LaunchBook("file://" + BookTests.SampleBookDir("crazyhairday_sample"), "file://" + userDir, client);
			// The loading page waits 2 s of frames; the bundles are read on WWW's thread.
			BookTests.FramesUntil(() => Application.loadedLevelName == "DalviZaCrazyHairDay_Page00");
			return client;
		}
	}

	[Collection("UnityEngine.Host")]
	public class CrazyHairDayTests
	{
		/// <summary>
		/// Counts completion callbacks, so the video test can check that each play reports its end
		/// exactly once.
		/// </summary>
		class VideoEnd : MonoBehaviour, AUVideoSpriteListener
		{
			public int completed;
			public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName) { completed++; }
		}

		[Fact]
		public void A_fitted_video_reports_completion_once_at_its_end_and_stays_centred_when_played_again()
		{
			Host.Reset();
			AUVideoSprite video = new GameObject("Video Sprite").AddComponent<AUVideoSprite>();
			VideoEnd end = video.gameObject.AddComponent<VideoEnd>();
			// The listener is registered before the first Load, so the count starts at zero for
			// the first play.
			video.AddListener(end);

			// As the first page plays its intro video, twice.
			for (int play = 1; play <= 2; play++) {
				video.Load("intro_video.m4v", 1369, 768, false, true);
				// Before each play, the count equals the plays already finished: 0 on the first
				// round and 1 on the second. Loading again must not report a completion of its
				// own.
				Assert.Equal(play - 1, end.completed);
				video.Play(false);

				// Waits up to 2000 frames for this play's own completion.
				Assert.True(BookTests.FramesUntil(() => end.completed == play, 2000));
				// Playback has stopped once completion is reported. A 1024x768 frame fitted to 768
				// high keeps its 1024 width, which leaves (1369 - 1024) / 2 = 172.5 on each side
				// as the x offset checked next, on both rounds.
				Assert.False(video.IsPlaying);
				// The stand-in's 1024x768 frame is fitted into 1369x768 and centred across.
				Assert.Equal((1369f - 1024f) / 2, video.transform.localPosition.x);
			}
		}

		[Fact]
		public void LaunchBook_reads_the_sample_config_and_opens_its_first_page()
		{
			string userDir = BookTests.NewTempDir("crazyhairday-user") + "/";
			RecordingClient client = CrazyHairDayFixture.Launch(userDir);

			Assert.Equal("DalviZaCrazyHairDay_Page00", Application.loadedLevelName);
			// Lifecycle lists the callbacks in arrival order: attach first, then launched.
			Assert.Equal(new[] { "OnCanAttach", "OnLaunched" }, client.Lifecycle);
			Assert.Equal("Sample Crazy Hair Day", PageManager.Instance.bookConfig.book.title);
			Assert.True(PageManager.Instance.isSampleVersion());
			// The sample config's next-page style must come through as MoveLeft.
			Assert.Equal(AUSceneTransition.TransitionType.MoveLeft, PageManager.Instance.nextPageTransitionStyle);
			Assert.Equal("file://" + BookTests.SampleBookDir("crazyhairday_sample") + "resources.unity3d", PageManager.Instance.ResourceAssetBundleURL);
			Assert.True(Directory.Exists(userDir));
		}

		/// <summary>
		/// On with a recording uses it. On without one, or off with one, both fall back and return
		/// false; in the last case the saved recording is still kept.
		/// </summary>
		[Theory]
		[InlineData(true, true, true)]
		[InlineData(true, false, false)]
		[InlineData(false, true, false)]
		public void A_page_narrates_with_the_readers_recording_only_when_custom_voiceover_is_on_and_one_was_recorded(bool enabled, bool recorded, bool expectCustom)
		{
			CrazyHairDayFixture.Launch(BookTests.NewTempDir("crazyhairday-user") + "/");
			PersonalizationData data = PersonalizationData.Instance;
			AudioSource source = new GameObject("pg03_reader_audio").AddComponent<AudioSource>();
			data.SavePersonalizationPreference("custom_vo_enabled", enabled);
			// Clearing page 3 first means the unrecorded case really has no voiceover for that
			// page.
			data.ClearCustomVoiceover(3);
			if (recorded) {
				// The clip is 800 samples at 8000 Hz, a tenth of a second. It sits on the source
				// only so that SaveCustomVoiceover has something to save. It is removed again so
				// that any clip found on the source later comes from loading.
				source.clip = AudioClip.Create("recording", 800, 1, 8000, false, false);
				data.SaveCustomVoiceover(3, source);
				source.clip = null;
			}
			bool? usedCustom = null;

			// The callback may arrive after the return, so frames run until it is set. The
			// returned value and the callback's value must agree.
			bool returned = data.LoadReaderAudio(3, "pg03_text_audio", source, val => usedCustom = val);
			BookTests.FramesUntil(() => usedCustom != null);

			Assert.Equal(expectCustom, returned);
			Assert.Equal(expectCustom, usedCustom);
			// Whether the recording exists does not depend on the setting.
			Assert.Equal(recorded, data.GetCustomVoiceoverAudio(3) != null);
		}

		[Fact]
		public void Calendar_set_with_the_date_placeholder_still_typed_leaves_the_calendar_as_it_is()
		{
			CrazyHairDayFixture.Launch(BookTests.NewTempDir("crazyhairday-user") + "/");
			// The indicators exist before the calendar is added, and the Select one is found again
			// by name for the opacity check.
			foreach (string name in new[] { "Date Indicator Current", "Date Indicator Select" }) new GameObject(name).AddComponent<AULayer>();
			AUButton set = new GameObject("Set Button").AddComponent<AUButton>();
			AUButton anyDate = new GameObject("Any Date Button").AddComponent<AUButton>();
			Page02_Calendar calendar = new GameObject("Calendar").AddComponent<Page02_Calendar>();

			// Any Date puts "mm/dd/yyyy" in the date field; Set is pressed before a date is typed.
			calendar.OnButtonUp(anyDate);
			// Pressing Set after Any Date, with nothing typed, must leave both the select
			// indicator and the Set button at opacity 1.
			calendar.OnButtonUp(set);

			Assert.Equal(1f, GameObject.Find("Date Indicator Select").GetComponent<AULayer>().opacity);
			Assert.Equal(1f, set.GetComponent<AULayer>().opacity);
		}

		/// <summary>
		/// The count is how many numbered hint and hand pairs each page type holds, starting from
		/// _hint1 and _hand1.
		/// </summary>
		[Theory]
		[InlineData(typeof(DalviZaCrazyHairDay_Page06), 1)]
		[InlineData(typeof(DalviZaCrazyHairDay_Page14), 2)]
		[InlineData(typeof(DalviZaCrazyHairDay_Page19), 4)]
		[InlineData(typeof(DalviZaCrazyHairDay_Page22), 4)]
		public void A_pages_hints_fade_out_for_the_configured_time_and_hide_once_faded_in_and_out(Type pageType, int count)
		{
			CrazyHairDayFixture.Launch(BookTests.NewTempDir("crazyhairday-user") + "/");
			MonoBehaviour page = (MonoBehaviour)new GameObject("Page").AddComponent(pageType);
			// Its Start needs the whole page scene: the hints are given to it here, and their cycle runs as a coroutine.
			page.enabled = false;
			GlowSprite[] hints = new GlowSprite[count];
			for (int i = 1; i <= count; i++)
				foreach (string kind in new[] { "_hint", "_hand" }) {
					GlowSprite glow = new GameObject(kind + i).AddComponent<GlowSprite>();
					glow.GetComponent<AULayer>().opacity = 0f;
					// The fields are private instance fields, so they are set through reflection.
					// A missing name makes GetField return null and SetValue throw.
					pageType.GetField(kind + i, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, glow.gameObject);
					if (kind == "_hint") hints[i - 1] = glow;
				}
			// One frame runs the glow sprites' Start while the page's own Start stays off.
			Host.Frame();

			// The checks sit 0.2 s either side of the fade-in plus fade-out total. For example,
			// with 1 s in and 1 s out, the renderers must still be on at 1.8 s and off by 2.2 s.
			float shownAt = Time.time, inAndOut = PageManager.Instance.HintsFadeInTime + PageManager.Instance.HintsFadeOutTime;
			// StartCoroutine by name runs even though the component is disabled, because its
			// object is active.
			page.StartCoroutine("StartHintsAnimation", 0f);
			BookTests.FramesUntil(() => Time.time >= shownAt + inAndOut - 0.2f);
			// While the hints are still showing, each must carry the configured fade-out time.
			Assert.All(hints, hint => Assert.Equal(PageManager.Instance.HintsFadeOutTime, hint.fadeoutDuration));
			Assert.All(hints, hint => Assert.True(hint.renderer.enabled));
			BookTests.FramesUntil(() => Time.time >= shownAt + inAndOut + 0.2f);
			Assert.All(hints, hint => Assert.False(hint.renderer.enabled));
		}

		/// <summary>
		/// Two layers with their own materials on one texture share a single material while both
		/// are clipped. Removing one must return true and restore its own material, and the other
		/// keeps the clipping shader, here named "ex2D/Alpha Blended (Clipping layer)".
		/// </summary>
		[Fact]
		public void A_layer_taken_off_a_clipping_layer_gets_its_own_material_back_while_another_keeps_the_clip_material()
		{
			Host.Reset();
			AUClippingLayer clip = new GameObject("Mirror").AddComponent<AUClippingLayer>();
			Texture2D image = new Texture2D(4, 4);
			AULayer[] hairs = new AULayer[2];
			Material[] ownMaterials = new Material[2];
			for (int i = 0; i < 2; i++)
			{
				GameObject hair = new GameObject("Hair" + i);
				hair.AddComponent<MeshRenderer>().material = ownMaterials[i] = new Material(Shader.Find("ex2D/Alpha Blended")) { mainTexture = image };
				hairs[i] = hair.AddComponent<AULayer>();
				clip.AddLayer(hairs[i]);
			}
			Assert.Same(hairs[0].renderer.sharedMaterial, hairs[1].renderer.sharedMaterial);

			Assert.True(clip.RemoveLayer(hairs[1]));

			Assert.Same(ownMaterials[1], hairs[1].renderer.sharedMaterial);
			Assert.Equal("ex2D/Alpha Blended (Clipping layer)", hairs[0].renderer.sharedMaterial.shader.name);
		}
	}
}
