/*
 * Exercises the Little Mermaid engine. MermaidFixture.Launch resets the host and creates the
 * splash objects and the camera, kept across level loads. It then calls LaunchBook with a
 * RecordingClient and runs frames until the first page's level is loaded; the tests then read
 * PageManager.Instance and client.calls. FakeMailComposer and FakeUnityPlayer are registered as
 * Android Java classes, so the promo page's mail path records its calls in a list. The remaining
 * tests build layers, clipping layers, clouds and colours directly, without a launch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Calmenia.BookEngine.LittleMermaid;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// Launches the Little Mermaid sample book as BookLauncher does and runs frames until its first
	/// page's level is loaded. Scenes are not written: the loading page's splash objects and the
	/// main camera are made here, kept across the level load.
	/// </summary>
	static class MermaidFixture
	{
		public static RecordingClient Launch(string userDir)
		{
			Host.Reset();
			foreach (string name in new[] { "LoadingPage", "LoadingPage2", "Main Camera" })
				UnityEngine.Object.DontDestroyOnLoad(new GameObject(name));
			// Camera.main finds this camera by its MainCamera tag. The aspect assertions read its
			// viewport rect.
			GameObject.Find("Main Camera").AddComponent<Camera>().tag = "MainCamera";
			var client = new RecordingClient();
			// SampleBookDir ends with a separator: the expected asset bundle URL in a test below
			// joins it straight to a file name.
			new DalviZaLittleMermaidBookEngine().LaunchBook("file://" + BookTests.SampleBookDir("littlemermaid_sample"), "file://" + userDir, client);
			// The splashes take 3 s of frames; the config and the bundles are read on WWW's thread.
			BookTests.FramesUntil(() => Application.loadedLevelName == "DalviZaLittleMermaid_Page00");
			// The wait's result is not checked here. The callers assert the loaded level name
			// themselves.
			return client;
		}
	}

	public class FakeMailComposer
	{
		/// <summary>
		/// Static, so it collects calls from every instance and across tests. The promo test clears
		/// it before acting.
		/// </summary>
		public static readonly List<string> calls = new List<string>();
		public void setActivity(object activity) { }
		public void setListener(string listener) { calls.Add("setListener " + listener); }
		public void setTo(string to) { calls.Add("setTo " + to); }
		public void setSubject(string subject) { }
		public void setBody(string body) { }
		public void showMailComposer() { calls.Add("showMailComposer"); }
	}

	/// <summary>
	/// Only currentActivity is provided; the mail composer's setActivity takes any object.
	/// </summary>
	public class FakeUnityPlayer { public object currentActivity = new object(); }

	/// <summary>
	/// Every class in the "UnityEngine.Host" collection shares the one host, and xUnit does not run
	/// tests of the same collection in parallel.
	/// </summary>
	[Collection("UnityEngine.Host")]
	public class LittleMermaidTests
	{
		[Fact]
		public void Root_layers_at_the_same_depth_keep_their_touch_order_from_frame_to_frame()
		{
			Host.Reset();
			new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";
			new GameObject("Page").AddComponent<AULayer>();
			// Two overlays placed by hand at the same depth, in front of the page.
			foreach (string name in new[] { "Navigation Bar", "Popup" })
			{
				AULayer overlay = new GameObject(name).AddComponent<AULayer>();
				// manualZ keeps the hand-set z of 500 so that both overlays stay at the same
				// depth.
				overlay.manualZ = true;
				overlay.transform.position = new Vector3(0f, 0f, 500f);
			}
			Host.Frame();
			// The order is taken after the first frame and compared after the second, so any
			// reshuffle between frames fails the test.
			string[] order = AULayer.rootLayerNames;

			Host.Frame();

			// Touches go to the roots from the end of this list backward.
			Assert.Equal(order, AULayer.rootLayerNames);
		}

		[Fact]
		public void LaunchBook_reads_the_sample_config_and_opens_its_first_page()
		{
			string userDir = BookTests.NewTempDir("mermaid-user");
			RecordingClient client = MermaidFixture.Launch(userDir);

			Assert.Equal("DalviZaLittleMermaid_Page00", Application.loadedLevelName);
			// Exactly these two calls, in this order, so any extra lifecycle call during launch
			// fails the test.
			Assert.Equal(new[] { "OnCanAttach", "OnLaunched" }, client.calls);
			Assert.Equal("Sample Little Mermaid", PageManager.Instance.bookConfig.book.title);
			Assert.Equal(AUSceneTransition.TransitionType.PageCurlForward, PageManager.Instance.nextPageTransitionStyle);
			Assert.Equal("file://" + BookTests.SampleBookDir("littlemermaid_sample") + "resources.unity3d", PageManager.Instance.ResourceAssetBundleURL);
			Assert.True(Directory.Exists(userDir));
			// A 1024x768 book on the wider landscape screen keeps its aspect between side bars.
			Rect view = Camera.main.rect;
			// The viewport's pixel aspect must equal 1024/768, about 1.333, to 3 decimals.
			Assert.Equal(1024f / 768f, view.width * Screen.width / (view.height * Screen.height), 3);
			// x*2 + width = 1 means the bars are equal: for example, a width of 0.9 needs x =
			// 0.05.
			Assert.Equal(1f, view.x * 2 + view.width, 3);
		}

		/// <summary>
		/// The first page's previous page is itself, and the subscription page's next page is
		/// itself; between them, the arrows step one page.
		/// </summary>
		[Theory]
		[InlineData("DalviZaLittleMermaid_Page00", "DalviZaLittleMermaid_Page01", "DalviZaLittleMermaid_Page00")]
		[InlineData("DalviZaLittleMermaid_Page02", "DalviZaLittleMermaid_Subscription", "DalviZaLittleMermaid_Page01")]
		[InlineData("DalviZaLittleMermaid_Subscription", "DalviZaLittleMermaid_Subscription", "DalviZaLittleMermaid_Page02")]
		public void The_page_arrows_go_to_the_neighbouring_pages_and_stop_at_the_ends(string current, string next, string previous)
		{
			// The config is read straight from the sample file, with no launch, and
			// AUScene.currentLevelName is set by hand; nextPage and previousPage are derived from
			// these two.
			PageManager.Instance.bookConfig = LitJson.JsonMapper.ToObject<Calmenia.BookEngine.LittleMermaid.BookConfig>(File.ReadAllText(BookTests.SampleBookDir("littlemermaid_sample") + "DalviZaLittleMermaid_book_config.json"));
			AUScene.currentLevelName = current;

			Assert.Equal(next, PageManager.Instance.nextPage);
			Assert.Equal(previous, PageManager.Instance.previousPage);
		}

		[Fact]
		public void Language_and_sound_chosen_are_back_at_the_next_launch()
		{
			string userDir = BookTests.NewTempDir("mermaid-user");
			RecordingClient client = MermaidFixture.Launch(userDir);
			PageManager.Instance.languageVersion = PageManager.LanguageVersion.CHINESE;
			PageManager.Instance.isAudioOn = false;
			// The last recorded call must be the exit with this code.
			PageManager.Instance.OnBookEngineExit("ExitBook");
			Assert.Equal("OnExit ExitBook", client.calls[client.calls.Count - 1]);
			// Set back to true after the exit, so the second launch must restore false from what
			// was saved in userDir.
			PageManager.Instance.isAudioOn = true;

			// The same userDir is reused so that the saved choices are found.
			MermaidFixture.Launch(userDir);

			Assert.Equal(PageManager.LanguageVersion.CHINESE, PageManager.Instance.languageVersion);
			Assert.False(PageManager.Instance.isAudioOn);
		}

		[Fact]
		public void Clouds_fill_an_opaque_area_too_small_for_all_of_them_and_placing_them_ends()
		{
			Host.Reset();
			// A 100x100 opaque square on a clear 768x1024 image holds far fewer than the 1000 clouds
			// spaced 7.68 pixels apart.
			Texture2D image = new Texture2D(768, 1024);
			Color[] pixels = new Color[768 * 1024];
			// Opaque pixels cover x 300 to 399 and y 400 to 499; all others keep the array's
			// default clear colour.
			for (int y = 400; y < 500; y++)
				for (int x = 300; x < 400; x++) pixels[y * 768 + x] = Color.white;
			image.SetPixels(pixels);
			CloudEffect clouds = new CloudEffect();
			clouds.effectMaterial = new Material(Shader.Find("Diffuse"));

			// Run on a task with a 20 s wait, so placement that never ends fails the test instead
			// of hanging the run.
			Task placing = Task.Run(() => clouds.initParameters(new Vector2(768, 1024), 0.75f, image, -1));

			Assert.True(placing.Wait(20000));
			// The first vertex, moved by 48 on each axis, must fall inside the opaque square.
			Vector3 corner = clouds.effectGameObject.GetComponent<MeshFilter>().mesh.vertices[0];
			Assert.InRange(corner.x + 48, 300f, 400f);
			Assert.InRange(corner.y + 48, 400f, 500f);
		}

		[Fact]
		public void An_rgba_colour_has_red_green_and_blue_out_of_255_and_alpha_out_of_1()
		{
			// Red 126 gives 126/255 (about 0.4941) and blue 255 gives 1, while alpha 0.1 is taken
			// as is.
			Color color = new ColorRGBA("rgba(126,0,255,0.1)").colorVector;

			Assert.Equal(126f / 255f, color.r, 4);
			Assert.Equal(0f, color.g, 4);
			Assert.Equal(1f, color.b, 4);
			Assert.Equal(0.1f, color.a, 4);
		}

		[Fact]
		public void A_layer_taken_off_a_clipping_layer_gets_its_own_material_back_while_another_keeps_the_clip_material()
		{
			Host.Reset();
			AUClippingLayer clip = new GameObject("Sea").AddComponent<AUClippingLayer>();
			Texture2D image = new Texture2D(4, 4);
			AULayer[] fishes = new AULayer[2];
			Material[] ownMaterials = new Material[2];
			for (int i = 0; i < 2; i++)
			{
				GameObject fish = new GameObject("Fish" + i);
				fish.AddComponent<MeshRenderer>().material = ownMaterials[i] = new Material(Shader.Find("ex2D/Alpha Blended")) { mainTexture = image };
				fishes[i] = fish.AddComponent<AULayer>();
				// AddLayer swaps in the clip material; the next assertion shows both fishes then
				// share one material.
				clip.AddLayer(fishes[i]);
			}
			Assert.Same(fishes[0].renderer.sharedMaterial, fishes[1].renderer.sharedMaterial);

			// RemoveLayer reports true for a layer it held.
			Assert.True(clip.RemoveLayer(fishes[1]));

			Assert.Same(ownMaterials[1], fishes[1].renderer.sharedMaterial);
			// The remaining fish keeps a clipping variant, named by its shader plus " (Clipping)".
			Assert.Equal("ex2D/Alpha Blended (Clipping)", fishes[0].renderer.sharedMaterial.shader.name);
		}

		[Fact]
		public void A_plain_coloured_layer_with_no_texture_can_be_taken_off_a_clipping_layer()
		{
			Host.Reset();
			AUClippingLayer clip = new GameObject("Sea").AddComponent<AUClippingLayer>();
			GameObject rock = new GameObject("Rock");
			// This material has no mainTexture set, unlike the fishes in the previous test.
			rock.AddComponent<MeshRenderer>().material = new Material(Shader.Find("ex2D/Alpha Blended"));
			AULayer layer = rock.AddComponent<AULayer>();
			clip.AddLayer(layer);

			Assert.True(clip.RemoveLayer(layer));
			// Removal leaves the clipping layer with no layers.
			Assert.Equal(0, clip.ClipLayerCount());
		}

		/// <summary>
		/// Cases at both edges of the range: 16 and 99 years back are offered the mail, while 15
		/// and 100 are not.
		/// </summary>
		[Theory]
		[InlineData(16, true)]
		[InlineData(15, false)]
		[InlineData(99, true)]
		[InlineData(100, false)]
		public void The_promo_code_mail_is_offered_for_birth_years_16_to_99_years_back(int yearsBack, bool offered)
		{
			MermaidFixture.Launch(BookTests.NewTempDir("mermaid-user"));
			AndroidJavaObject.Register("com.calmenia.bookengine.littlemermaid.DalviZaLittleMermaidMailComposer", typeof(FakeMailComposer));
			// If creating the player class throws, the fake is registered; a registration made by
			// an earlier case is reused.
			try { new AndroidJavaClass("com.unity3d.player.UnityPlayer"); }
			catch (AndroidJavaException) { AndroidJavaObject.Register("com.unity3d.player.UnityPlayer", new FakeUnityPlayer()); }
			FakeMailComposer.calls.Clear();
			// The promo page finds these objects by name, so they must exist before its first
			// frame.
			foreach (string name in new[] { "AgeGate", "AgeBarFailed", "PromoPopUp" })
				new GameObject(name).AddComponent<MeshRenderer>();
			foreach (string name in new[] { "AgeGateCancel", "AgeGateOk", "AgeFailOK", "PromoCodeButton" })
				new GameObject(name).AddComponent<AUButton>().gameObject.AddComponent<MeshRenderer>();
			DalviZaLMPromoPage page = new GameObject("PromoPage").AddComponent<DalviZaLMPromoPage>();
			// One frame lets the page start and find its objects.
			Host.Frame();

			page.OnButtonUp(GameObject.Find("PromoCodeButton").GetComponent<AUButton>());
			// The birth year is worked out from the current year; for example, a current year of
			// 2030 with 16 years back gives 2014.
			Input.FeedText((DateTime.Now.Year - yearsBack).ToString());
			Host.Frame();
			page.OnButtonUp(GameObject.Find("AgeGateOk").GetComponent<AUButton>());

			// The calls are compared in order. When the mail is not offered, no call is made at
			// all.
			Assert.Equal(offered ? new[] { "setListener Scene", "setTo promotions@talebox.example", "showMailComposer" } : new string[0], FakeMailComposer.calls);
			// The failure bar shows exactly when the mail is not offered.
			Assert.Equal(!offered, GameObject.Find("AgeBarFailed").renderer.enabled);
		}
	}
}
