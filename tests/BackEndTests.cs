using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using LitJson;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>
	/// The back end as the Player joins it: the back-end scene, messages to UnitySendMessageMethod as the
	/// native UI sends them, answers on the phone's callbacks; against the server stand-in that tests/run
	/// starts (READER_SERVER_HOST). Each test starts afresh in its own data folder, with its own user.
	/// </summary>
	public class BackEndTests
	{
		const string Book = "book-chalkbox", FreeProduct = "product-chalkbox", Subscription = "product-subscription";
		/// <summary>
		/// Static, so ids keep rising across test instances and restarts, and an old answer can
		/// never match a new id. It starts above 1 to 6, which StartUp hands out as fixed callback
		/// ids.
		/// </summary>
		static int nextId = 1000;
		/// <summary>
		/// Raw JSON answers keyed by callback id. A second answer for the same id overwrites the
		/// first.
		/// </summary>
		readonly Dictionary<int, string> answers = new Dictionary<int, string>();
		readonly string dataPath = BookTests.NewTempDir("reader-backend-tests");
		/// <summary>
		/// A random address, so every test registers a user the shared server has not seen before.
		/// </summary>
		readonly string email = Guid.NewGuid().ToString("N") + "@example.com";
		/// <summary>
		/// Set by each StartUp from the data-loaded answer: false on a first start in a new folder,
		/// true once data has been saved.
		/// </summary>
		bool dataFileExisted;

		public BackEndTests()
		{
			Host.Reset();
			// Set before StartUp, so the data folder is already chosen when the back end starts.
			Environment.SetEnvironmentVariable("READER_DATA_PATH", dataPath);
			StartUp();
		}

		/// <summary>Start-up as the phone runs it: the back-end scene, initialization, start-up completion.</summary>
		void StartUp()
		{
			Phone.Register();
			// Replaced on each StartUp, so answers after a restart still land in this instance's
			// dictionary.
			Phone.Called = (id, arg) => answers[id] = arg;
			Levels.Register(false);
			Application.LoadLevel(0);
			// Level 0 is loaded and two frames run before the first message, so the back-end scene
			// exists to receive it.
			Host.Frames(2);
			// The data-loaded callback gets its own fresh id, so Await can wait for it apart from
			// the initialize call's own answer.
			int loaded = nextId++;
			// Ids 1 to 6 are fixed because no test here waits on a popup or a Play Store callback;
			// only the data-loaded id is awaited.
			Ok(Call("initializeReaderNativeStoreUiBackEnd", new {
				createMessagePopupCallbackId = 1, createYesNoConfirmationPopupCallbackId = 2, createIndeterminateProgressPopupCallbackId = 3,
				createPurchaseConfirmationPopupCallbackId = 4, googlePlayStoreInAppPurchaseManagerPerformPurchaseCallbackId = 5,
				googlePlayStoreInAppPurchaseManagerGetPurchaseDetailsCallbackId = 6, readerDataLoadedCallbackId = loaded }));
			dataFileExisted = (bool)Ok(Await(loaded))["readerDataFileExists"];
			// The start-up completion answer comes on onStartupCompletionCallbackId instead of
			// resultCallbackId, hence the third argument.
			Ok(Call("waitForStartupCompletion", null, "onStartupCompletionCallbackId"));
		}

		/// <summary>Sends a message as the native UI does, with a new callback id, and runs frames until that callback is called.</summary>
		JsonData Call(string method, object parameter = null, string callbackField = "resultCallbackId")
		{
			// The anonymous object goes through JSON to become a mutable JsonData. Null becomes an
			// empty object, so the callback id can still be added.
			JsonData p = JsonMapper.ToObject(parameter == null ? "{}" : JsonMapper.ToJson(parameter));
			int id = nextId++;
			p[callbackField] = id;
			// A false result fails at once, instead of waiting out the 60 s in Await.
			Assert.True(Program.Deliver("UnitySendMessageMethod", method, p.ToJson()));
			return Await(id);
		}

		JsonData Await(int id)
		{
			Assert.True(BookTests.FramesUntil(() => answers.ContainsKey(id), 60000), "not done in 60 s");
			// Returns the whole answer unchecked; Ok or Error then decide whether it was a
			// success.
			return JsonMapper.ToObject(answers[id]);
		}

		/// <summary>The value of a successful answer.</summary>
		static JsonData Ok(JsonData answer)
		{
			// The failure message carries the full answer JSON, so an unexpected error code is
			// visible.
			Assert.True((int)answer["s"] == 1, answer.ToJson());
			return answer["v"];
		}

		static string Error(JsonData answer)
		{
			Assert.Equal(0, (int)answer["s"]);
			// Only the code is returned. A test that needs the message text reads v.msg from the
			// raw answer instead.
			return (string)answer["v"]["code"];
		}

		JsonData BookDetails() { return Ok(Call("getBookById", new { bookId = Book })); }

		string BookFolder { get { return Path.Combine(dataPath, "book", "rev-chalkbox-full", "chalkbox"); } }

		void Download()
		{
			// Buying the free product makes the book owned before the download is asked for.
			// Completion is seen only by polling the book details until installedFullRevision is
			// set, and each poll is a full Call.
			Ok(Call("initiatePurchase", new { productId = FreeProduct }));
			Ok(Call("downloadBookRevision", new { bookId = Book, type = (int)BookRevisionType.FULL_REVISION }));
			Assert.True(BookTests.FramesUntil(() => BookDetails()["installedFullRevision"] != null, 60000), "not done in 60 s");
		}

		[Fact]
		public void StartUpMakesAnAnonymousAccountAndSynchronizesTheCatalogue()
		{
			// A fresh data folder has no reader data file, so this first start must have created
			// the anonymous account.
			Assert.False(dataFileExisted);
			JsonData user = Ok(Call("getUserInfo"));
			Assert.False(string.IsNullOrEmpty((string)user["userId"]));
			// An anonymous account has a user id but no userName.
			Assert.Null(user["userName"]);
			Assert.Equal("[\"list-short\"]", Ok(Call("getDisplayShortProductListCollection")).ToJson());
		}

		[Fact]
		public void RegisteredUserLogsInWithItsPasswordOnlyAndStaysLoggedInOnRestart()
		{
			Ok(Call("registerUser", new { emailAddress = email, password = "secret1" }));
			// A wrong password gives INVALID_PASSWORD, and the right one still logs in afterwards.
			Assert.Equal("INVALID_PASSWORD", Error(Call("loginUser", new { emailAddress = email, password = "wrong" })));
			Ok(Call("loginUser", new { emailAddress = email, password = "secret1" }));
			JsonData user = Ok(Call("getUserInfo"));
			Assert.Equal(email, (string)user["userName"]);

			// A restart in the same data folder: the saved file is found and the same user id
			// comes back.
			Host.Reset();
			StartUp();
			Assert.True(dataFileExisted);
			Assert.Equal((string)user["userId"], (string)Ok(Call("getUserInfo"))["userId"]);
		}

		[Fact]
		public void CatalogueListsTheServersProductsAndBooks()
		{
			Assert.Equal("[\"list-full\"]", Ok(Call("getDisplayLongProductListCollection")).ToJson());
			JsonData list = Ok(Call("getProductListById", new { productListId = "list-full" }));
			Assert.Contains(FreeProduct, list["productIds"].Cast<JsonData>().Select(id => (string)id));
			Assert.Equal("Sample ChalkBox", (string)Ok(Call("getProductById", new { productId = FreeProduct }))["name"]);
			Assert.False((bool)BookDetails()["currentlyOwned"]);
			// An unknown product id gives UNKNOWN_ERROR, not a success with an empty value.
			Assert.Equal("UNKNOWN_ERROR", Error(Call("getProductById", new { productId = "product-none" })));
		}

		[Fact]
		public void SettingsAreKeptAndTheServerIsTheActivitysOne()
		{
			Ok(Call("setUserSetting", new { shouldAutoUpdate = false }));
			Assert.False((bool)Ok(Call("getUserSetting")));
			// READING_LEVEL_2 is sent as its int value and reads back as [1], so the filter is
			// stored as enum numbers.
			Ok(Call("setReadingLevelFilter", new { readingLevelFilter = new[] { (int)ReadingLevel.READING_LEVEL_2 } }));
			Assert.Equal("[1]", Ok(Call("getReadingLevelFilter")).ToJson());
			Ok(Call("setShouldPlayIntroVideo", new { shouldPlayIntroVideo = false }));
			Assert.False((bool)Ok(Call("getShouldPlayIntroVideo")));
			JsonData servers = Ok(Call("getServerDetailList"));
			// currentServerHost is an index into serverDetailList, not a host name.
			int current = (int)servers["currentServerHost"];
			Assert.Equal(Environment.GetEnvironmentVariable("READER_SERVER_HOST"), (string)servers["serverDetailList"][current]["serverHost"]);
			Assert.Equal("5", (string)Ok(Call("getServerApiVersion")));
		}

		[Fact]
		public void GooglePlayPurchaseIsRefusedUnpaidOrUnverifiedAndOwnsNothing()
		{
			Ok(Call("registerUser", new { emailAddress = email, password = "secret1" }));
			// Without Billing.Paid the phone refuses the purchase, which comes back as
			// CANCELED_ERROR, and no subscription is owned.
			Assert.Equal("CANCELED_ERROR", Error(Call("performGooglePlayStorePurchase", new { productId = Subscription })));
			Assert.Null(Ok(Call("getCurrentSubscriptionOwnership")));
			Phone.Billing.Paid = true; // paid on the phone, but a purchase the server can't verify stays refused
			JsonData paid = Call("performGooglePlayStorePurchase", new { productId = Subscription });
			Error(paid);
			// The verification failure shows only in the message text, so the test checks msg
			// rather than the code.
			Assert.Contains("APP_STORE_VERIFICATION_FAILED", (string)paid["v"]["msg"]);
			Assert.Null(Ok(Call("getCurrentSubscriptionOwnership")));
		}

		[Fact]
		public void ACallToAServerThatIsNotListeningIsAServerConnectionError()
		{
			// Binding port 0 gets a free port from the system. Stopping the listener right away
			// leaves nothing accepting connections on that port.
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// The setServerHost answer is not checked; only the failed login after it is.
			Call("setServerHost", new { serverHost = "localhost:" + port });
			Assert.Equal("SERVER_CONNECTION_ERROR", Error(Call("loginUser", new { emailAddress = email, password = "secret1" })));
		}

		[Fact]
		public void FreePurchaseOwnsTheBook()
		{
			Ok(Call("initiatePurchase", new { productId = FreeProduct }));
			Assert.True((bool)BookDetails()["currentlyOwned"]);
		}

		[Fact]
		public void DownloadInstallsTheOwnedBooksZipUnpacked()
		{
			Assert.Equal("BOOK_REVISION_NOT_AVAILABLE_ERROR", Error(Call("downloadBookRevision", new { bookId = "book-none", type = 0 })));
			Download();
			Assert.True(File.Exists(Path.Combine(BookFolder, "levels.unity3d")));
			Assert.Equal("[\"" + Book + "\"]", Ok(Call("getDisplayDownloadedBookCollection")).ToJson());
		}

		[Fact]
		public void StartBookRevisionLaunchesADownloadedBookInItsEngine()
		{
			// With no download yet, starting the revision fails. The two nextId++ here hand out
			// ids that are never awaited.
			Assert.Equal("FAILED_TO_OPERATE_ERROR", Error(Call("startBookRevision", new { bookId = Book, type = 0, onLaunchedCallbackId = nextId++, onExitCallbackId = nextId++ })));
			Download();
			Calmenia.BookEngine.ChalkBox.EventManager.mIsBookEngineInitiated = false; // as in a new process: other tests leave a ChalkBox book open
			int launched = nextId++;
			// The launch is confirmed by a successful onLaunched answer and then by the ChalkBox
			// parameter object appearing in the scene.
			Ok(Call("startBookRevision", new { bookId = Book, type = 0, onLaunchedCallbackId = launched, onExitCallbackId = nextId++ }));
			Ok(Await(launched));
			Assert.NotNull(GameObject.Find("DalviZaChalkboxParameterGO"));
		}

		[Fact]
		public void FactoryResetDeletesBooksAndStartsANewAnonymousAccount()
		{
			Ok(Call("registerUser", new { emailAddress = email, password = "secret1" }));
			string userId = (string)Ok(Call("getUserInfo"))["userId"];
			Download();
			// The reset must remove the unpacked book and replace the registered user with a new
			// anonymous one.
			Ok(Call("factoryReset"));
			Assert.False(Directory.Exists(BookFolder));
			JsonData user = Ok(Call("getUserInfo"));
			Assert.NotEqual(userId, (string)user["userId"]);
			Assert.Null(user["userName"]);
		}

		[Fact]
		public void APriceReadsBackUnchangedOnRestartWhereTheDecimalSeparatorIsAComma()
		{
			// Both the default and the current thread culture are saved and restored in finally,
			// so de-DE cannot leak into later tests.
			CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture, threadCulture = Thread.CurrentThread.CurrentCulture;
			Host.Pause(true); // saves the reader data
			// Under de-DE a culture-dependent format would turn 4.99 into 4,99. The restart must
			// still read the saved price back as 4.99.
			CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Host.Reset();
				StartUp();
				Assert.Equal("4.99", (string)Ok(Call("getProductById", new { productId = Subscription }))["price"]);
			}
			finally
			{
				CultureInfo.DefaultThreadCurrentCulture = culture;
				Thread.CurrentThread.CurrentCulture = threadCulture;
			}
		}

		[Fact]
		public void DownloadsAreReattachedOnResumeEvenWhenTheServerCannotBeReached()
		{
			int notified = nextId++;
			// The notification id is registered but must never be answered, which the last assert
			// checks.
			Ok(Call("registerDetachDownloadCompleteNotification", new { notificationCallbackId = notified }));
			Ok(Call("initiatePurchase", new { productId = FreeProduct }));
			// The same free-port trick as above gives a host that refuses connections.
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			ReaderData readerData = GameObject.Find("ReaderMain").GetComponent<ReaderMain>().readerData;
			// Set directly on the ServerApiCallManager rather than by a message, so the resume's
			// synchronization goes to the dead port.
			readerData.ServerApiCallManager.setServerHost("localhost:" + port);
			Host.Pause(true);
			Host.Pause(false);
			// A condition that is never true just runs frames until the 2000 limit.
			BookTests.FramesUntil(() => false, 2000); // the resume's synchronization fails
			// Puts back the configured host, so the download that follows reaches the server.
			readerData.ServerApiCallManager.setServerHost(readerData.serverHost);
			Download();
			Assert.False(answers.ContainsKey(notified), "a download finished in the foreground is notified as one finished while away");
		}

		[Fact]
		public void ReadStatisticsAreSentAndTheirFileDeletedPastAnUnreadableRecord()
		{
			// A valid record is JSON wrapped in base64 on its own line. The file puts an
			// unreadable line before one such record.
			string record = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonMapper.ToJson(
				new ReadStatisticsRecord(1, "device", Book, BookRevisionType.FULL_REVISION, true, null, 3600, 1))));
			string file = Path.Combine(dataPath, ReadStatisticsManager.ReadStatisticsDirectoryName, Book + "-1.sta");
			File.WriteAllText(file, "not a record\n" + record + "\n");
			// Pausing sends the statistics. The file's deletion is the sign that they were sent
			// despite the bad first line.
			Host.Pause(true);
			Assert.True(BookTests.FramesUntil(() => !File.Exists(file)), "the statistics file is never sent");
		}
	}
}
