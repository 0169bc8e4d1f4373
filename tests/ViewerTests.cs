using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>The book viewer as the Player starts it (`--viewer`): level 0 holding BookViewerUi.</summary>
	public class ViewerTests
	{
		[Fact]
		public void OpeningTheCurrentFolderLaunchesItAsAQuickBookWithItsOwnPersonalizationFolder()
		{
			Host.Reset();
			string book = BookTests.SampleBookDir("quickbook_sample");
			// The folder browsed last, where the viewer starts (the phone's /sdcard is missing here).
			PlayerPrefs.SetString("dalnetor_reader_book_viewer_last_dir_path", book);
			Levels.Register(false, false, true);
			Application.LoadLevel(0);
			GUI.Control open = null;
			Assert.True(BookTests.FramesUntil(() => (open = GUI.LastFrameControls.FirstOrDefault(c => c.Text == "Open current directory in book engine" && c.Enabled)) != null));

			Input.FeedClick(open.Rect.center.x, open.Rect.center.y);
			QuickbookEngineArgs args = null;
			Assert.True(BookTests.FramesUntil(() => (args = Object.FindObjectOfType<QuickbookEngineArgs>()) != null && Object.FindObjectOfType<PageFlipScript>() != null));

			Assert.Equal("file://" + book, args.BookDataDir);
			Assert.StartsWith("file://" + Path.Combine(Application.persistentDataPath, "personalization_data") + "/", args.UserDataDir);
			Assert.EndsWith("__books__quickbook_sample/", args.UserDataDir);
		}
	}
}
