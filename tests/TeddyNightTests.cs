using System;
using System.IO;
using System.Linq;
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
			string bookDir = BookTests.NewTempDir("teddynight-book") + "/";
			Directory.CreateDirectory(bookDir);
			foreach (string file in Directory.GetFiles(BookTests.SampleBookDir("teddynight_sample")))
				File.Copy(file, bookDir + Path.GetFileName(file));
			string config = bookDir + "DalviZaTeddyNight_book_config.json";
			File.WriteAllText(config, File.ReadAllText(config).Replace("\"enable_language_option\": true", "\"enable_language_option\": " + (languageOption ? "true" : "false")));
			string userDir = BookTests.NewTempDir("teddynight-user") + "/";
			RecordingClient client = TeddyNightFixture.Launch(bookDir, userDir);
			PageManager.Instance.languageVersion = PageManager.LanguageVersion.GERMAN;
			PageManager.Instance.OnBookEngineExit("ExitBook");
			Assert.Equal("OnExit ExitBook", client.Lifecycle.Last());

			TeddyNightFixture.Launch(bookDir, userDir);

			Assert.Equal(expected, PageManager.Instance.languageVersion);
		}

		[Theory]
		[InlineData(PageManager.LanguageVersion.ENGLISH, "Teddy Night", "A sample")]
		[InlineData(PageManager.LanguageVersion.GERMAN, "Teddys Nacht", "Ein Beispiel")]
		public void A_page_shows_its_text_in_the_current_language_and_reports_its_narration(PageManager.LanguageVersion language, string title, string author)
		{
			TeddyNightFixture.Launch(BookTests.SampleBookDir("teddynight_sample"), BookTests.NewTempDir("teddynight-user") + "/");
			GameObject[] texts = new[] { "pg0_text_gameobject", "pg0_text_gameobject_shadow", "pg0_text_author" }
				.Select(name => { var go = new GameObject(name); go.AddComponent<TextMesh>(); return go; }).ToArray();
			AudioSource narration = new GameObject("pg0_text_read").AddComponent<AudioSource>();
			bool narrated = false;
			PageManager.Instance.languageVersion = language;

			PageManager.Instance.SetText(new CoroutineManager(GameObject.Find(DalviZaTeddyNightBookEngine.BOOKENGINE_PARAMETER_GAMEOBJECT_NAME).GetComponent<DalviZaTeddyNightBookParameters>()), 0, texts, narration, true, val => narrated = true);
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
			game.m_card_prefab = prefab;
			Host.Frames(2);
			DalviZaTeddyNightCard[] cards = game.GetComponentsInChildren<DalviZaTeddyNightCard>();
			DalviZaTeddyNightCard first = cards[0];
			DalviZaTeddyNightCard second = cards.First(card => card != first && (card.getCardId() == first.getCardId()) == samePair);

			game.CardTapped(first);
			game.CardTapped(second);
			Host.Frames(90);

			Assert.Equal(28, cards.Length);
			Assert.Equal(samePair, first.m_isFaceUp && second.m_isFaceUp);
			Assert.Equal(samePair, first.isDone());
			Assert.False(first.m_isFaceUp != second.m_isFaceUp);
		}
	}
}
