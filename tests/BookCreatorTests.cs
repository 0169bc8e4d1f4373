using System;
using System.IO;
using System.Linq;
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
		public static PageEditor Launch(RecordingClient client, string userDir)
		{
			Host.Reset();
			Host.RegisterLevel(3, "BookCreator", typeof(BookCreatorScene));
			new BookCreatorEngine().LaunchBook("file://" + BookTests.SampleBookDir("creator_sample"), "file://" + userDir, client);
			BookTests.FramesUntil(() => client.calls.Contains("OnLaunched"));
			return UnityEngine.Object.FindObjectOfType<PageEditor>();
		}

		/// <summary>A tap on the button, then the half second the editor ignores further presses.</summary>
		public static void Click(string button)
		{
			Vector2 p = BookCreatorScene.ButtonCenter(button);
			Input.FeedClick(p.x, Screen.height - p.y);
			Host.Frames(20);
		}

		public static string[] TextBlocks()
		{
			return GameObject.FindGameObjectsWithTag("text").Select(t => t.GetComponent<TextMesh>().text).ToArray();
		}
	}

	[Collection("UnityEngine.Host")]
	public class BookCreatorEditorTests
	{
		[Fact]
		public void A_text_block_typed_in_the_editor_is_saved_to_the_user_folder_and_shown_on_the_next_launch()
		{
			string userDir = BookTests.NewTempDir("creator-user") + "/";
			var client = new RecordingClient();
			Assert.NotNull(BookCreatorFixture.Launch(client, userDir));
			Assert.Equal(new[] { "AddAnalyticsEvent bookOpen", "OnBookEngineActiveChanged True", "OnCanAttach", "OnLaunched" },
				client.calls.Where(c => !c.EndsWith("bookPageRead")).ToArray());

			BookCreatorFixture.Click("GlobalHintButton");
			BookCreatorFixture.Click("GlobalHintOnButton");
			BookCreatorFixture.Click("EditButton");
			BookCreatorFixture.Click("TextButton");
			Input.FeedText("Hello");
			Host.Frames(2);
			BookCreatorFixture.Click("EditButton");
			BookTests.FramesUntil(() => File.Exists(userDir + "new_book_config.json"));

			Assert.Equal("Hello", File.ReadAllText(userDir + "_bc_page0/1.txt"));
			Assert.Contains("\"Hello\"", File.ReadAllText(userDir + "new_book_config.json"));

			BookCreatorFixture.Launch(new RecordingClient(), userDir);
			Assert.True(BookTests.FramesUntil(() => BookCreatorFixture.TextBlocks().Contains("Hello")));
			Assert.Contains("My Book", BookCreatorFixture.TextBlocks());
		}

		[Fact]
		public void The_library_button_closes_the_book_through_the_client()
		{
			var client = new RecordingClient();
			BookCreatorFixture.Launch(client, BookTests.NewTempDir("creator-user") + "/");

			BookCreatorFixture.Click("LibraryButton");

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
			AudioClip recording = AudioClip.Create("take", 8, 1, 8000, false, false);
			recording.SetData(new[] { 0f, 0f, 0.5f, 0f, -0.25f, 0f, 0f, 0f }, 0);
			AudioSource source = new GameObject("cb0").AddComponent<AudioSource>();
			source.clip = recording;
			CustomizationManager manager = new GameObject("Background").AddComponent<CustomizationManager>();

			Assert.True(manager.SaveAudioFile(2, 0, 1, source));

			byte[] wav = File.ReadAllBytes(userDir + "Audio/pg2ph0tb1.wav");
			Assert.Equal(44 + 3 * 2, wav.Length);
			Assert.Equal(new short[] { 16383, 0, -8191 }, new[] { 44, 46, 48 }.Select(i => BitConverter.ToInt16(wav, i)).ToArray());
			Assert.Equal(8000, BitConverter.ToInt32(wav, 24));
			Assert.Same(source.clip, CustomizationManager.TrimSilence(source.clip, 1f));
		}

		[Fact]
		public void A_picked_photo_is_scaled_blending_between_the_pixels_it_falls_between()
		{
			Texture2D photo = new Texture2D(2, 1);
			photo.SetPixels(new[] { Color.black, Color.white });

			AUTextureScaleHelper.Bilinear(photo, 3, 2);

			Assert.Equal(3, photo.width);
			Assert.Equal(2, photo.height);
			Assert.Equal(new[] { 0f, 0.5f, 1f, 0f, 0.5f, 1f }, photo.GetPixels().Select(c => c.r).ToArray());
		}
	}
}
