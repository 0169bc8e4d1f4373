/*
 * Drives the store screen through the GUI it drew. Start gives the screen a fresh data folder,
 * sets its static flags back, registers the phone and levels, loads level 0, and waits until the
 * grid shows a FREE button. A click finds a control from GUI's last frame by kind and text, feeds
 * a click at its centre, and runs frames so the screen redraws before the next lookup. The tests
 * cover password strength, description wrapping, tab switching, the account popups, and a free
 * book's path from purchase to reading.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// The in-Unity store as `Player.exe --store` starts it (the Player's levels 0 and 1), driven by
	/// clicks on the GUI drawn in the last frame.
	/// </summary>
	static class StoreScreenFixture
	{
		/// <summary>A fresh start: new data folder, the statics of the screen at their launch values.</summary>
		public static void Start()
		{
			Host.Reset();
			Environment.SetEnvironmentVariable("READER_DATA_PATH", BookTests.NewTempDir("store-test"));
			// Deleting the saved state file makes the screen start without state kept by an
			// earlier test.
			File.Delete(SplashScript.persistentData + "/" + GUITouchScroll.currentState);   // as ReaderMain.OnApplicationQuit does
			// These statics are set back here so a test never starts in the tab, popup or menu
			// position an earlier test left behind.
			GlobalVariables.storeSceneEnabled = true;
			GlobalVariables.librarySceneEnabled = GlobalVariables.settingsSceneEnabled = false;
			GUITouchScroll.POPUP_ENABLED = false;
			GUITouchScroll.showMainScene = GUITouchScroll.popup_des = true;
			GUITouchScroll.menuIndexForStore = GUITouchScroll.menuIndexForLibrary = 0;
			Phone.Register();
			Levels.Register(true);
			Application.LoadLevel(0);
			// Two conditions must hold: the screen component exists, and the last frame drew an
			// enabled, visible FREE button. The wait is limited to 30000.
			Assert.True(BookTests.FramesUntil(() => UnityEngine.Object.FindObjectOfType<GUITouchScroll>() != null && Shown("Button", "FREE"), 30000),
				"the store's grid shows the free books");
		}

		static GUI.Control Find(string kind, string text)
		{
			// Only enabled and visible controls count, and the first match is used when several
			// share a kind and text.
			return GUI.LastFrameControls.FirstOrDefault(c => c.Kind == kind && c.Text == text && c.Enabled && c.Visible);
		}

		public static bool Shown(string kind, string text) { return Find(kind, text) != null; }

		public static void Click(string kind, string text)
		{
			GUI.Control control = Find(kind, text);
			// On a miss, the failure message includes a dump of every control drawn in the last
			// frame.
			Assert.True(control != null, kind + " \"" + text + "\" is not on the screen:\n" + GUI.DumpLastFrame());
			Click(control.Rect.center.x, control.Rect.center.y);
		}

		public static void Click(float x, float y)
		{
			Input.FeedClick(x, y);
			// Three frames pass so the click is handled and the GUI is drawn again before the next
			// Find reads the last frame.
			Host.Frames(3);
		}

		/// <summary>The header's tab buttons, right to left: settings, library, store (drawHeader).</summary>
		public static void Tab(int fromRight)
		{
			// Tab buttons are 44 pixels apart, measured from the right edge, at y 17. For
			// fromRight 1 on a 1024-wide screen, the click lands at x 982.
			Click(Screen.width - 44 * fromRight + 2, 17);
			Host.Frames(60);
		}

		public static void Type(string text)
		{
			Input.FeedText(text);
			Host.Frames(1);
		}

		/// <summary>On the settings tab, opens an account popup and submits it empty (its message shows),
		/// then fills the first empty field of each kind given (kind, text, kind, text, ...) and submits it.</summary>
		public static void SubmitAccountPopup(string open, string submit, params string[] kindsAndTexts)
		{
			Tab(1);
			Click("Button", open);
			Click("Button", submit);
			// The empty submit comes first, so the form's empty-email message is checked before
			// any field is filled.
			Assert.True(Shown("Label", "Email address can not be empty"));
			for (int i = 0; i < kindsAndTexts.Length; i += 2)
			{
				// A click on a control with empty text hits the first empty field of that kind. A
				// field stops matching once text is typed into it, so repeated kinds fill fields
				// in drawing order.
				Click(kindsAndTexts[i], "");
				Type(kindsAndTexts[i + 1]);
			}
			Click("Button", submit);
		}
	}

	[Collection("UnityEngine.Host")]
	public class StoreScreenTests
	{
		[Theory]
		[InlineData("Abcdefg1", true, null)]
		[InlineData("Abc1", false, "Password must be at least 8 characters long")]
		[InlineData("abcdefgh1", false, "Password must contain at least one lowercase letter, one uppercase letter, and one digit")]
		[InlineData("ABCDEFGH", false, "Password must contain at least one lowercase letter, one uppercase letter, and one digit")]
		public void Registration_form_judges_password_strength(string password, bool strong, string message)
		{
			string reason;
			// Both outputs are checked: a strong password gives no reason, and each weak one gives
			// its message. 'abcdefgh1' lacks an uppercase letter and 'ABCDEFGH' lacks a lowercase
			// letter and a digit, so both get the character message.
			Assert.Equal(strong, UserRegistrationFormLogic.CheckPasswordStrength(password, out reason));
			Assert.Equal(message, reason);
		}

		[Fact]
		public void A_description_word_wider_than_a_line_gets_a_line_of_its_own()
		{
			Host.Reset();
			GameObject holder = new GameObject("Store");
			// The holder is inactive, so adding the component does not run its Awake, and only the
			// wrapping method is exercised.
			holder.SetActive(false);
			GUITouchScroll scroll = holder.AddComponent<GUITouchScroll>();
			string[] lines = null;

			// The call runs on a task with a 5 s limit, so the test fails instead of waiting if
			// the call does not return.
			Assert.True(System.Threading.Tasks.Task.Run(() => lines = scroll.singleLineToMultipleLines("Visit www.example.com/books today", 100)).Wait(5000),
				"the description is wrapped");
			// Each line starts with a space, and the address, wider than 100, sits alone on its
			// line.
			Assert.Equal(new[] { " Visit", " www.example.com/books", " today" }, lines);
		}

		[Fact]
		public void Tabs_switch_and_a_book_opens_its_detail_popup()
		{
			StoreScreenFixture.Start();

			StoreScreenFixture.Tab(2);
			Assert.True(StoreScreenFixture.Shown("Button", "Recently Download"));
			StoreScreenFixture.Tab(1);
			Assert.True(StoreScreenFixture.Shown("Button", "Factory Reset"));
			StoreScreenFixture.Tab(3);
			Assert.True(StoreScreenFixture.Shown("Label", "Sample ChalkBox"));

			StoreScreenFixture.Click("Label", "Sample ChalkBox");
			Assert.True(StoreScreenFixture.Shown("Button", "Buy for FREE"));
			Assert.True(StoreScreenFixture.Shown("Button", "Download Sample"));
			StoreScreenFixture.Click("Button", "Back");
			Assert.False(StoreScreenFixture.Shown("Button", "Buy for FREE"));
		}

		[Fact]
		public void Login_popup_asks_for_an_email_then_logs_in()
		{
			StoreScreenFixture.Start();
			// Kinds and texts alternate: an email goes into the first empty text field, then a
			// password into the first empty password field.
			StoreScreenFixture.SubmitAccountPopup("Log In Account", "Log In", "TextField", "reader@example.com", "PasswordField", "secret");
			Assert.True(BookTests.FramesUntil(() => StoreScreenFixture.Shown("Button", "Log out"), 30000));
			Assert.True(StoreScreenFixture.Shown("Box", "User ID : 00000000-0000-0000-0000-000000000001"));
		}

		[Fact]
		public void Register_popup_asks_for_an_email_then_creates_the_account()
		{
			StoreScreenFixture.Start();
			StoreScreenFixture.SubmitAccountPopup("Register Account", "Create Account",
				"TextField", "ann@example.com", "PasswordField", "Secret12", "PasswordField", "Secret12");
			Assert.True(BookTests.FramesUntil(() => StoreScreenFixture.Shown("Button", "Log out"), 30000));
		}

		[Fact]
		public void A_free_book_is_bought_downloaded_and_opened_from_the_library()
		{
			StoreScreenFixture.Start();
			StoreScreenFixture.Click("Label", "Sample ChalkBox");
			StoreScreenFixture.Click("Button", "Buy for FREE");
			// Buying completes over frames, so the test waits until the detail popup offers
			// Download.
			Assert.True(BookTests.FramesUntil(() => StoreScreenFixture.Shown("Button", "Download"), 30000));
			StoreScreenFixture.Click("Button", "Download");
			Assert.True(BookTests.FramesUntil(() => StoreScreenFixture.Shown("Button", "Read Book"), 30000));
			StoreScreenFixture.Click("Button", "Back");

			// Library, then settings, then library again, so the library list is drawn a second
			// time after being left.
			StoreScreenFixture.Tab(2);
			StoreScreenFixture.Tab(1);
			StoreScreenFixture.Tab(2);
			Assert.True(StoreScreenFixture.Shown("Label", "Sample ChalkBox"), "the library still lists the book on a second visit");
			StoreScreenFixture.Click("Button", "Read");
			// The store component is gone once the book's level replaces the screen.
			Assert.True(BookTests.FramesUntil(() => UnityEngine.Object.FindObjectOfType<GUITouchScroll>() == null, 30000),
				"the book's engine replaces the store screen");
		}
	}
}
