/*
 * Keeps the app's local copy of catalogue and account records plus device and user settings, saves
 * it as LitJson text in readerData.txt and reloads it through step-by-step format migrations.
 * synchronizeAndUpdateData asks the server for changed ids per record type since the stored
 * last-modified times, repeats until a pass finds nothing, then merges the fetched details. After
 * each load or sync, updateData rebuilds derived state in a fixed order: shelves, ownership flags,
 * library, downloaded and update lists, marketing slots and purchase states, notifying
 * readerDataChangedNotification only of differences. Syncs allow one running and one queued
 * coroutine, and resetData waits for them before wiping records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;

using UnityEngine;

/// <summary>
/// Every record dictionary is keyed by the record's own id field (bookId, productId, ownershipId
/// and so on); the asynchronous writer rebuilds its copies from the values using those fields, and
/// the merge step inserts under the id the server returned, so the two must agree.
/// </summary>
public class ReaderData {
  /// <summary>
  /// Handles on curated product lists and marketing slots are split on '|': the first segment is
  /// matched exactly against these tags, the second is read as an integer position and the third,
  /// for product lists, names an associated list. For example "PRODUCT_CATEGORY_FULL|2|list9" has
  /// prefix PRODUCT_CATEGORY_FULL, position 2 and associated list id "list9".
  /// </summary>
  private const string StoreFrontPageBannerSubscribedMarketingSlotHandleTag = "STORE_FRONT_PAGE_BANNER_SUBSCRIBED_V2";
  private const string StoreFrontPageBannerNonSubscribedMarketingSlotHandleTag = "STORE_FRONT_PAGE_BANNER_NON_SUBSCRIBED_V2";
  private const string ProductCategoryShortCuratedProductListHandleTag = "PRODUCT_CATEGORY_SHORT";
  private const string ProductCategoryFullCuratedProductListHandleTag = "PRODUCT_CATEGORY_FULL";
  private const string ProductCategoryFreeBookCuratedProductListHandleTag = "PRODUCT_CATEGORY_FREE_BOOK";
  /// <summary>
  /// Only the first curated list enumerated with this prefix is used by
  /// updatePurchasableSubscriptions, which splits the handle directly rather than through
  /// getPrefixFromHandle.
  /// </summary>
  private const string PurchasableSubscriptionsCuratedProductListHandleTag = "PURCHASABLE_SUBSCRIPTIONS";
  /// <summary>
  /// The two app-launch tags each select a single slot rather than a displayed collection;
  /// updateMarketingSlot stores the match and AppLaunchMarketingImage picks between the two by
  /// subscription state.
  /// </summary>
  private const string AppLaunchMarketingImageNonSubscribedMarketingSlotHandleTag = "STORE_FRONT_APP_LAUNCH_MARKETING_IMAGE_NON_SUBSCRIBED";
  private const string AppLaunchMarketingImageSubscribedMarketingSlotHandleTag = "STORE_FRONT_APP_LAUNCH_MARKETING_IMAGE_SUBSCRIBED";

  /// <summary>
  /// Shape written to and read from readerData.txt. The settings are nullable so a file that lacks
  /// them leaves them null, and readDataFromFile then keeps the in-memory defaults; formatVersion
  /// is a plain int, so a file without it reads as 0 and runs every migration step.
  /// </summary>
  private class ReaderDataStruct {
    public RDUser user;
    public RDRecordLastModifiedTimes recordLastModifiedTimes;
    public Dictionary<string, RDBook> bookCollection;
    public Dictionary<string, RDBookList> bookListCollection;
    public Dictionary<string, RDProduct> productCollection;
    public Dictionary<string, RDProductList> curatedProductListCollection;
    public Dictionary<string, RDMarketingSlot> marketingSlotCollection;
    public Dictionary<string, RDOwnership> ownershipCollection;
    public Dictionary<string, RDPurchase> purchaseCollection;
    public int formatVersion;
    public string serverHost;
    public bool? shouldAutoUpdate;
    public string deviceId;
    public bool? shouldPlayIntroVideo;
    public List<ReadingLevel> readingLevelFilter;
  }

  /// <summary>
  /// Index order matters: production at 0, reviewer at 1, then any servers the Android activity
  /// supplies from 2 onward. setServerHost reports the first index whose serverHost matches the new
  /// host.
  /// </summary>
  public List<RDServerDetail> serverDetailList;
  /// <summary>
  /// Becomes 2, the first activity-supplied server, when setupServerList finds any; the constructor
  /// reads it only after that call, so the initial host depends on that order.
  /// </summary>
  private int DefaultServerDetailsIdx = 0;

  public string serverHost { get; private set; }
  public ReaderServerApiCallManager ServerApiCallManager { get; private set; }
  /// <summary>
  /// Only passed to the ReaderServerApiCallManager built in the constructor, so assigning it later
  /// does not change the call manager already created.
  /// </summary>
  public string ServerApiVersion = "v5";

  /// <summary>
  /// Filled once during construction from the Android activity's getAlternateContentRepositoryUrl.
  /// </summary>
  public string AlternateContentRepositoryUrl;

  /// <summary>
  /// The record fields below are replaced wholesale, not merged, when readDataFromFile finds the
  /// matching member in the file, so outside references to the old objects stop seeing updates
  /// after a load.
  /// </summary>
  public RDUser user = new RDUser();
  public RDRecordLastModifiedTimes recordLastModifiedTimes = new RDRecordLastModifiedTimes();
  public Dictionary<string, RDBook> bookCollection = new Dictionary<string, RDBook>();
  public Dictionary<string, RDBookList> bookListCollection = new Dictionary<string, RDBookList>();
  public Dictionary<string, RDProduct> productCollection = new Dictionary<string, RDProduct>();
  public Dictionary<string, RDProductList> curatedProductListCollection = new Dictionary<string, RDProductList>();
  public Dictionary<string, RDMarketingSlot> marketingSlotCollection = new Dictionary<string, RDMarketingSlot>();
  /// <summary>
  /// Derived, not persisted: rebuilt from curatedProductListCollection by updateDisplayProductList,
  /// holding filtered copies whose productIds list only displayable products.
  /// </summary>
  public Dictionary<string, RDProductList> productListCollection = new Dictionary<string, RDProductList>();
  /// <summary>
  /// Derived and not persisted: updateDisplayLibraryList refills it with exactly four lists keyed
  /// RECENTLY_DOWNLOAD, ALPHABETICAL, RECENTLY_READ and MOST_READ.
  /// </summary>
  public Dictionary<string, RDLibraryList> libraryListCollection = new Dictionary<string, RDLibraryList>();
  public Dictionary<string, RDOwnership> ownershipCollection = new Dictionary<string, RDOwnership>();
  public Dictionary<string, RDPurchase> purchaseCollection = new Dictionary<string, RDPurchase>();
  /// <summary>
  /// The display lists hold ids in the order the UI should show them; each rebuild compares the new
  /// order with the old element by element and sends a collection notification only when the count
  /// or any position differs.
  /// </summary>
  public List<string> displayShortProductListCollection = new List<string>();
  public List<string> displayLongProductListCollection = new List<string>();
  public List<string> displayLibraryListCollection = new List<string>();
  public List<string> displayMarketingSlotCollection = new List<string>();
  public List<string> displayDownloadedBookCollection = new List<string>();
  public List<string> displayUpdateBookCollection = new List<string>();
  /// <summary>
  /// Derived from BOOK-type products; one book can map to several product ids, and
  /// updateDisplayLibraryList uses it to list every product of an unowned book that has a sample on
  /// the device.
  /// </summary>
  public Dictionary<string, List<string>> bookIdToProductIdMap = new Dictionary<string, List<string>>();

  public string fileDirectory = string.Empty;
  /// <summary>
  /// A fresh GUID is generated for every instance, but readDataFromFile overwrites it with the
  /// stored value, so the id only stays the same across launches once a file has been written.
  /// </summary>
  public string deviceId = System.Guid.NewGuid().ToString();

  // user settings
  private bool shouldAutoUpdate = true;
  /// <summary>
  /// Plain public field with no notification on change, unlike the two settings exposed through
  /// properties; resetData restores it to true.
  /// </summary>
  public bool shouldPlayIntroVideo = true;
  /// <summary>
  /// Defaults to all four reading levels. shouldDisplayProductForReadingLevelFilter checks
  /// membership in this list, and books with no reading level pass regardless.
  /// </summary>
  private List<ReadingLevel> readingLevelFilter = new List<ReadingLevel> { ReadingLevel.READING_LEVEL_1, ReadingLevel.READING_LEVEL_2, ReadingLevel.READING_LEVEL_3, ReadingLevel.READING_LEVEL_4 };

  /// <summary>
  /// Fixed to ANDROID and, together with bookVariantDeviceCategory chosen by screen size in the
  /// constructor, sent with every book-details request so the returned revisions fit this device.
  /// </summary>
  private EnumTypes.BookVariantPlatform bookVariantPlatform = EnumTypes.BookVariantPlatform.ANDROID;
  private EnumTypes.BookVariantDeviceCategory bookVariantDeviceCategory;



  /// <summary>
  /// Order of steps matters: setupServerList must fill serverDetailList and DefaultServerDetailsIdx
  /// before the index is read, and readerDataChangedNotification is created after the call manager,
  /// so nothing before it may call setServerHost or a notifying setter. The initial host is
  /// assigned directly, so no server-setting notification is sent.
  /// </summary>
  public ReaderData(CoroutineManager coroutineManager, string fileDirectory) {
    setupServerList();
    getAlternateContentRepositoryUrl();

    serverHost = serverDetailList [DefaultServerDetailsIdx].serverHost;
    this.coroutineManager = coroutineManager;
    // The call manager receives the host and API version here; later host changes go through
    // setServerHost, which forwards them to it.
    ServerApiCallManager = new ReaderServerApiCallManager(coroutineManager, serverHost, ServerApiVersion);

    this.fileDirectory = fileDirectory;
    // fileDirectory is concatenated without a separator, so the caller must pass it with a
    // trailing path separator; for "/data/files/" the file becomes "/data/files/readerData.txt".
    fileLocation = fileDirectory + "readerData.txt";
    readerDataChangedNotification = new ReaderDataChangedNotification(this);

		// Device category is decided once from the physical screen diagonal; a screen of 6 inches
		// or more counts as TABLET.
		if(isTabletDevice())
		{
			bookVariantDeviceCategory = EnumTypes.BookVariantDeviceCategory.TABLET;
		}
		else
		{
			bookVariantDeviceCategory = EnumTypes.BookVariantDeviceCategory.PHONE;
		}
  }



  /// <summary>
  /// Asks the current Unity Android activity for a URL through JNI. PushLocalFrame and the
  /// PopLocalFrame in finally bracket the local Java references created here, so they are released
  /// even when the Java call throws; the using blocks dispose the managed wrappers first.
  /// </summary>
  private void getAlternateContentRepositoryUrl() {
    AndroidJNI.PushLocalFrame(1);
    try {
      using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
        using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
          AlternateContentRepositoryUrl = currentActivity.Call<string>("getAlternateContentRepositoryUrl");
        }
      }
    } finally {
      AndroidJNI.PopLocalFrame(IntPtr.Zero);
    }
  }

  /// <summary>
  /// Builds the server choices: two fixed entries from the literal strings below, then one per
  /// object returned by the activity's getAdditionalReaderServerDetails.
  /// </summary>
  private void setupServerList() {
    RDServerDetail prodServer = new RDServerDetail("production",
      "Production Server",
      "shop.reader.example",
      "PRODUCTION_ANALYTICS_PROJECT_ID",
      "PRODUCTION_ANALYTICS_WRITE_KEY",
      "MAT_ADVERTISER_ID",
      "MAT_CONVERSION_KEY",
      "PRODUCTION_MAT_APP_ID", // hasOffersMobileAppTrackingAppId for prod server
      true); //isProdServer
    RDServerDetail reviewerServer = new RDServerDetail("reviewer",
      "Reviewer Server",
      "reviewer-shop.reader.example",
      "REVIEWER_ANALYTICS_PROJECT_ID",
      "REVIEWER_ANALYTICS_WRITE_KEY",
      "MAT_ADVERTISER_ID",
      "MAT_CONVERSION_KEY",
      "TEST_MAT_APP_ID",
      false);
    RDServerDetail stagingServer = new RDServerDetail("staging",
      "staging Server",
      "staging.shop.reader.example",
      "STAGING_ANALYTICS_PROJECT_ID",
      "STAGING_ANALYTICS_WRITE_KEY",
      "MAT_ADVERTISER_ID",
      "MAT_CONVERSION_KEY",
      "TEST_MAT_APP_ID",
      false);

    // Production and reviewer are added in this order so their indexes are 0 and 1.
    serverDetailList = new List<RDServerDetail>();
    serverDetailList.Add(prodServer);
    serverDetailList.Add(reviewerServer);

    bool foundAdditionalServers = false;

    AndroidJNI.PushLocalFrame(1);
    try {
      using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
        using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
          // Each Java object's fields are read by name and passed in the same order as the
          // RDServerDetail constructor parameters used for the fixed entries above.
          AndroidJavaObject[] additionalServerDetails = currentActivity.Call<AndroidJavaObject[]>("getAdditionalReaderServerDetails");
          foreach (AndroidJavaObject javaServerDetail in additionalServerDetails) {
            RDServerDetail additionalServerDetail = new RDServerDetail(javaServerDetail.Get<string>("name"),
              javaServerDetail.Get<string>("displayName"),
              javaServerDetail.Get<string>("serverHost"),
              javaServerDetail.Get<string>("analyticsProjectId"),
              javaServerDetail.Get<string>("analyticsWriteKey"),
              javaServerDetail.Get<string>("hasOffersMobileAppTrackingAdvertiserId"),
              javaServerDetail.Get<string>("hasOffersMobileAppTrackingConversionKey"),
              javaServerDetail.Get<string>("hasOffersMobileAppTrackingAppId"),
              javaServerDetail.Get<bool>("isProdServer"));
            serverDetailList.Add (additionalServerDetail);
            foundAdditionalServers = true;
          }
        }
      }
    } finally {
      AndroidJNI.PopLocalFrame(IntPtr.Zero);
    }

    if (foundAdditionalServers) {
      // With additional servers present, index 2 is the first of them (0 and 1 being the fixed
      // entries), so that server becomes the default.
      DefaultServerDetailsIdx = 2;
    }
  }

  /// <summary>
  /// Always forwards the host to ServerApiCallManager, even when unchanged. A notification is sent
  /// only when the host really changed and matches an entry in serverDetailList; a host not in the
  /// list is applied silently. Example: switching from the production host to the reviewer host
  /// sends index 1.
  /// </summary>
  public void setServerHost(string serverHost) {
    string origServerHost = this.serverHost;
    this.serverHost = serverHost;
    ServerApiCallManager.setServerHost(serverHost);
    if (origServerHost != this.serverHost) {
      for (int i = 0; i < serverDetailList.Count; i++) {
        if (serverHost == serverDetailList[i].serverHost) {
          readerDataChangedNotification.sendServerSettingChangedNotification(i);
          break;
        }
      }
    }
  }

  /// <summary>
  /// Subscriptions count as active until lastExpirationTime plus 26 hours, compared with
  /// DateTime.UtcNow. For lastExpirationTime 10:00 UTC on one day, the graced time is 12:00 UTC the
  /// next day. A null lastExpirationTime is replaced by default(DateTime), so the graced time lies
  /// far in the past and grants nothing.
  /// </summary>
  public static readonly TimeSpan SubscriptionGracePeriodDuration = TimeSpan.FromHours(26);

  public ReaderDataChangedNotification readerDataChangedNotification;
  /// <summary>
  /// Must be assigned by the owner before updateBookOwnership can reach its analytics call, since
  /// that call uses it directly.
  /// </summary>
  public ReaderAnalytics readerAnalytics;

  private CoroutineManager coroutineManager;
  /// <summary>
  /// Synchronize and write each keep a running coroutine and at most one queued coroutine; requests
  /// arriving while one is queued receive that same queued coroutine, so any burst of requests
  /// leads to at most one further run.
  /// </summary>
  private ImprovedCoroutine currentSynchronizeCoroutine;
  private ImprovedCoroutine queueSynchronizeCoroutine;
  private Coroutine currentWriteToFileCoroutine;
  private Coroutine queueWriteToFileCoroutine;

  /// <summary>
  /// Set in the constructor to fileDirectory plus readerData.txt; every read, write and delete uses
  /// it.
  /// </summary>
  private string fileLocation;
  /// <summary>
  /// Guards writeDataToFile against re-entry and makes writeDataToFileAsynchronous cancel while a
  /// synchronous write is in progress.
  /// </summary>
  private bool isWritingData = false;
  /// <summary>
  /// True only while resetDataEnumerator runs; synchronize and asynchronous write requests made
  /// meanwhile get a coroutine that does nothing.
  /// </summary>
  public bool isResetingData = false;

  /// <summary>
  /// Set together by updatePurchasableSubscriptions: either both are null or the product's
  /// bookListId resolves to the book list.
  /// </summary>
  public RDProduct purchasableBookListSubscriptionProduct;
  public RDBookList purchasableBookListSubscriptionBookList;

  /// <summary>
  /// The ownership for the purchasable subscription book list, recomputed on every
  /// updateBookOwnership; it can be an EXPIRED ownership, so readers check
  /// subscriptionExpirationState too.
  /// </summary>
  public RDOwnership currentSubscriptionOwnership;

  /// <summary>
  /// Hold the last matching slot seen by updateMarketingSlot; they are only assigned on a match, so
  /// a later pass without a match leaves the earlier slot in place.
  /// </summary>
  private RDMarketingSlot appLaunchMarketingImageNonSubscribed;
  private RDMarketingSlot appLaunchMarketingImageSubscribed;

  public bool isReaderDataFileExist() {
    return File.Exists(fileLocation);
  }

  /// <summary>
  /// Loads the file into the live fields, leaving any member that is null in the file at its
  /// current value, runs the format migrations, rebuilds derived state and announces the user. A
  /// missing file returns immediately with nothing changed and no notification.
  /// </summary>
  public void readDataFromFile() {
    if (!File.Exists(fileLocation)) {
      Debug.Log ("File not found: " + fileLocation);
      return; // no file exists
    }
    Debug.Log ("Read readerData from file");

    string contents = File.ReadAllText(fileLocation);

    // A malformed file makes JsonMapper throw, and the exception leaves this method before any
    // field has been replaced.
    ReaderDataStruct readerDataStruct = JsonMapper.ToObject<ReaderDataStruct>(contents);

    // Goes through setServerHost so the call manager follows the stored host and a server-setting
    // notification is sent when it differs from the current one and is listed.
    if (readerDataStruct.serverHost != null) {
      setServerHost (readerDataStruct.serverHost);
    }

    if (readerDataStruct.user != null) {
      user = readerDataStruct.user;
    }

    if (readerDataStruct.recordLastModifiedTimes != null) {
      recordLastModifiedTimes = readerDataStruct.recordLastModifiedTimes;
    }

    if (readerDataStruct.bookCollection != null) {
      bookCollection = readerDataStruct.bookCollection;
    }

    if (readerDataStruct.bookListCollection != null) {
      bookListCollection = readerDataStruct.bookListCollection;
    }

    if (readerDataStruct.productCollection != null) {
      productCollection = readerDataStruct.productCollection;
    }

    if (readerDataStruct.curatedProductListCollection != null) {
      curatedProductListCollection = readerDataStruct.curatedProductListCollection;
    }

    if (readerDataStruct.marketingSlotCollection != null) {
      marketingSlotCollection = readerDataStruct.marketingSlotCollection;
    }

    if (readerDataStruct.ownershipCollection != null) {
      ownershipCollection = readerDataStruct.ownershipCollection;
    }

    if (readerDataStruct.purchaseCollection != null) {
      purchaseCollection = readerDataStruct.purchaseCollection;
    }

    if (readerDataStruct.shouldAutoUpdate != null) {
      // Assigned through the property, so a stored value that differs from the current one sends a
      // user-setting notification.
      ShouldAutoUpdate = (bool)readerDataStruct.shouldAutoUpdate;
    }

    if (readerDataStruct.deviceId != null) {
      deviceId = readerDataStruct.deviceId;
    }

    if (readerDataStruct.shouldPlayIntroVideo != null) {
      shouldPlayIntroVideo = (bool)readerDataStruct.shouldPlayIntroVideo;
    }

    if (readerDataStruct.readingLevelFilter != null) {
      // Assigned to the field, not the ReadingLevelFilter property, so no filter notification is
      // sent here; updateData below still rebuilds the shelves with the loaded filter.
      readingLevelFilter = readerDataStruct.readingLevelFilter;
    }

    // Migrations run as a cascade to the current format 5: a file at version 1 (or 0) runs all
    // four steps in order, a version 3 file runs V3 to V4 then V4 to V5, and a version 5 file runs
    // none. Each step assumes the one before it has already run.
    if (readerDataStruct.formatVersion < 2) {
      updateFormatFromV1ToV2();
      updateFormatFromV2ToV3();
      updateFormatFromV3ToV4();
      updateFormatFromV4ToV5();
    } else if (readerDataStruct.formatVersion < 3) {
      updateFormatFromV2ToV3();
      updateFormatFromV3ToV4();
      updateFormatFromV4ToV5();
    } else if (readerDataStruct.formatVersion < 4) {
      updateFormatFromV3ToV4();
      updateFormatFromV4ToV5();
    } else if (readerDataStruct.formatVersion < 5) {
      updateFormatFromV4ToV5();
    }

    // An empty ReaderChangedRecords rebuilds every derived list and sends collection-level
    // notifications where they differ, but no per-product or per-slot notification; only books
    // whose ownership flipped get one.
    updateData (new ReaderChangedRecords());

    // user is non-null here: it starts as a new RDUser and is only replaced by a non-null stored
    // value.
    readerDataChangedNotification.sendUserInfoChangedNotification(user.userId, user.userEmailAddress, user.sessionId);
  }

  /// <summary>
  /// Synchronous save of the live collections, serialized by reference rather than copied. It does
  /// nothing while the books last-modified time is null or another synchronous write is running.
  /// </summary>
  public void writeDataToFile() {
    if (recordLastModifiedTimes.books == null || isWritingData) { return; }

    Debug.Log ("Write readerData to file");

    isWritingData = true;

    ReaderDataStruct dataStruct = new ReaderDataStruct();
    dataStruct.serverHost = serverHost;
    dataStruct.user = user;
    dataStruct.recordLastModifiedTimes = recordLastModifiedTimes;
    dataStruct.bookCollection = bookCollection;
    dataStruct.bookListCollection = bookListCollection;
    dataStruct.productCollection = productCollection;
    dataStruct.curatedProductListCollection = curatedProductListCollection;
    dataStruct.marketingSlotCollection = marketingSlotCollection;
    dataStruct.ownershipCollection = ownershipCollection;
    dataStruct.purchaseCollection = purchaseCollection;
    // The version stamp must equal the highest format readDataFromFile migrates to; adding a
    // format step means raising it here and extending the cascade there.
    dataStruct.formatVersion = 5;
    dataStruct.shouldAutoUpdate = this.ShouldAutoUpdate;
    dataStruct.deviceId = deviceId;
    dataStruct.shouldPlayIntroVideo = this.shouldPlayIntroVideo;
    dataStruct.readingLevelFilter = ReadingLevelFilter;

    File.WriteAllText(fileLocation, JsonMapper.ToJson(dataStruct));

    isWritingData = false;
  }

  /// <summary>
  /// Setting a list compares it with the previous one by count and then position by position, so
  /// the same levels in another order count as a change, for example [1,2] against [2,1]. On change
  /// it notifies listeners and rebuilds the shelves with no changed products. The new value must
  /// not be null, since its Count is read.
  /// </summary>
  public List<ReadingLevel> ReadingLevelFilter {
    get {
      return readingLevelFilter;
    }
    set {
      List<ReadingLevel> origReadingLevelFilter = readingLevelFilter;
      readingLevelFilter = value;
      bool foundChanges = false;

      if (readingLevelFilter.Count != origReadingLevelFilter.Count) {
        foundChanges = true;
      } else {
        for (int i = 0; i < readingLevelFilter.Count; i++) {
          if (readingLevelFilter [i] != origReadingLevelFilter [i]) {
            foundChanges = true;
            break;
          }
        }
      }

      if (foundChanges) {
        readerDataChangedNotification.sendReadingLevelFilterChangedNotification(readingLevelFilter);

        updateDisplayProductList(new List<string>());
      }
    }
  }

  /// <summary>
  /// Notifies only when the value actually flips; writing the same value again is silent.
  /// </summary>
  public bool ShouldAutoUpdate {
    get {
      return shouldAutoUpdate;
    } set {
      bool origAutoUpdate = shouldAutoUpdate;
      shouldAutoUpdate = value;
      if (origAutoUpdate != shouldAutoUpdate) {
        readerDataChangedNotification.sendUserSettingChangedNotification(shouldAutoUpdate);
      }
    }
  }

  /// <summary>
  /// Sets each record-type timestamp to DateTime ticks 0, the earliest value, so the next
  /// synchronize asks for changes from the very beginning for every record type.
  /// </summary>
  private void updateFormatFromV4ToV5() {
    recordLastModifiedTimes.books = new DateTime(0);
    recordLastModifiedTimes.bookLists = new DateTime(0);
    recordLastModifiedTimes.products = new DateTime(0);
    recordLastModifiedTimes.curatedProductLists = new DateTime(0);
    recordLastModifiedTimes.marketingSlot = new DateTime(0);
    recordLastModifiedTimes.ownerships = new DateTime(0);
    recordLastModifiedTimes.purchases = new DateTime(0);
  }

  /// <summary>
  /// Clears both store product codes and marks every product available, then stamps each non-null
  /// revision slot of every book with the QUICK_BOOK_UNITY engine string and ANDROID platform. It
  /// nulls the products and books timestamps; in the readDataFromFile cascade V4 to V5 runs right
  /// after and sets them to ticks 0.
  /// </summary>
  private void updateFormatFromV3ToV4() {
    foreach (RDProduct product in productCollection.Values) {
      product.googlePlayStoreProductCode = null;
      product.amazonAppstoreProductCode = null;
      product.productAvailable = true; // default to available
    }
    recordLastModifiedTimes.products = null;

    // Six revision slots per book (latest, installed and installing, each sample and full) are
    // handled the same way; a null slot is skipped.
    foreach (RDBook book in bookCollection.Values) {
      if (book.latestSampleRevision != null) {
        book.latestSampleRevision.bookVariantBookEngine = null; // value did not exist
        book.latestSampleRevision.bookVariantBookEngineString = EnumTypes.BookVariantBookEngine.QUICK_BOOK_UNITY.ToString(); // default to QUICK_BOOK_UNITY, previously implied
        book.latestSampleRevision.bookVariantPlatform = EnumTypes.BookVariantPlatform.ANDROID; // default to ANDROID, previously implied
      }
      if (book.latestFullRevision != null) {
        book.latestFullRevision.bookVariantBookEngine = null; // value did not exist
        book.latestFullRevision.bookVariantBookEngineString = EnumTypes.BookVariantBookEngine.QUICK_BOOK_UNITY.ToString(); // default to QUICK_BOOK_UNITY, previously implied
        book.latestFullRevision.bookVariantPlatform = EnumTypes.BookVariantPlatform.ANDROID; // default to ANDROID, previously implied
      }
      if (book.installedSampleRevision != null) {
        book.installedSampleRevision.bookVariantBookEngine = null; // value did not exist
        book.installedSampleRevision.bookVariantBookEngineString = EnumTypes.BookVariantBookEngine.QUICK_BOOK_UNITY.ToString(); // default to QUICK_BOOK_UNITY, previously implied
        book.installedSampleRevision.bookVariantPlatform = EnumTypes.BookVariantPlatform.ANDROID; // default to ANDROID, previously implied
      }
      if (book.installedFullRevision != null) {
        book.installedFullRevision.bookVariantBookEngine = null; // value did not exist
        book.installedFullRevision.bookVariantBookEngineString = EnumTypes.BookVariantBookEngine.QUICK_BOOK_UNITY.ToString(); // default to QUICK_BOOK_UNITY, previously implied
        book.installedFullRevision.bookVariantPlatform = EnumTypes.BookVariantPlatform.ANDROID; // default to ANDROID, previously implied
      }
      if (book.installingSampleRevision != null) {
        book.installingSampleRevision.bookVariantBookEngine = null; // value did not exist
        book.installingSampleRevision.bookVariantBookEngineString = EnumTypes.BookVariantBookEngine.QUICK_BOOK_UNITY.ToString(); // default to QUICK_BOOK_UNITY, previously implied
        book.installingSampleRevision.bookVariantPlatform = EnumTypes.BookVariantPlatform.ANDROID; // default to ANDROID, previously implied
      }
      if (book.installingFullRevision != null) {
        book.installingFullRevision.bookVariantBookEngine = null; // value did not exist
        book.installingFullRevision.bookVariantBookEngineString = EnumTypes.BookVariantBookEngine.QUICK_BOOK_UNITY.ToString(); // default to QUICK_BOOK_UNITY, previously implied
        book.installingFullRevision.bookVariantPlatform = EnumTypes.BookVariantPlatform.ANDROID; // default to ANDROID, previously implied
      }
    }
    recordLastModifiedTimes.books = null;
  }

  /// <summary>
  /// Moves any installed revision whose mediaState is anything other than INSTALLED into the
  /// installing slot as a copy, leaving the installed slot null, so installed slots afterwards hold
  /// only finished installs.
  /// </summary>
  private void updateFormatFromV2ToV3() {
    foreach (RDBook book in bookCollection.Values) {
      if (book.installedSampleRevision != null && book.installedSampleRevision.mediaState != MediaState.INSTALLED) {
        book.installingSampleRevision = new RDRevision(book.installedSampleRevision);
        book.installedSampleRevision = null;
      }
      if (book.installedFullRevision != null && book.installedFullRevision.mediaState != MediaState.INSTALLED) {
        book.installingFullRevision = new RDRevision(book.installedFullRevision);
        book.installedFullRevision = null;
      }
    }
  }

  /// <summary>
  /// Derives installed revisions from the latest ones: a latest revision whose mediaState is not
  /// NOT_DOWNLOADED is copied into the matching installed slot. It reads mediaState on both latest
  /// revisions without a null check, so it expects every book to have both.
  /// </summary>
  private void updateFormatFromV1ToV2() {
    foreach (RDBook book in bookCollection.Values) {
      if (book.latestSampleRevision.mediaState != MediaState.NOT_DOWNLOADED) {
        book.installedSampleRevision = new RDRevision(book.latestSampleRevision);
      }
      if (book.latestFullRevision.mediaState != MediaState.NOT_DOWNLOADED) {
        book.installedFullRevision = new RDRevision(book.latestFullRevision);
      }
    }
  }

  /// <summary>
  /// Returns a coroutine for one asynchronous save. While a reset or a synchronous write is running
  /// it returns a coroutine that only waits one frame; if a write is already queued it returns that
  /// one; with no write running it starts one; otherwise it queues a write behind the running one.
  /// </summary>
  private Coroutine writeDataToFileAsynchronous() {
    if (isResetingData || isWritingData) {
      return coroutineManager.StartCoroutine(returnCanceledCoroutine());
    } else if (queueWriteToFileCoroutine != null) {
      return queueWriteToFileCoroutine;
    } else if (currentWriteToFileCoroutine == null) {
      currentWriteToFileCoroutine = coroutineManager.StartCoroutine(writeDataToFileAsynchronousEnumerator());
      return currentWriteToFileCoroutine;
    } else {
      queueWriteToFileCoroutine = coroutineManager.StartCoroutine(queueWriteDataToFileAsynchronous());
      return queueWriteToFileCoroutine;
    }
  }

  /// <summary>
  /// Waits for the running write, then clears the queue slot before deciding, so requests from this
  /// point queue behind the write it is about to start. It checks the reset and write flags again
  /// because they may have changed while waiting.
  /// </summary>
  private IEnumerator queueWriteDataToFileAsynchronous() {
    yield return currentWriteToFileCoroutine;
    queueWriteToFileCoroutine = null;
    if (isResetingData || isWritingData) {
      yield return coroutineManager.StartCoroutine(returnCanceledCoroutine());
    } else {
      currentWriteToFileCoroutine = coroutineManager.StartCoroutine(writeDataToFileAsynchronousEnumerator());
      yield return currentWriteToFileCoroutine;
    }
  }

  /// <summary>
  /// Copies every record through its copy constructor before handing serialization to
  /// AsyncCoroutine, so the live dictionaries can keep changing while the JSON is produced and
  /// written. Nothing is written while the books timestamp is null, and the copied dictionaries are
  /// keyed by each record's id field.
  /// </summary>
  private IEnumerator writeDataToFileAsynchronousEnumerator() {
    if (recordLastModifiedTimes.books != null) {
      ReaderDataStruct dataStruct = new ReaderDataStruct();
      dataStruct.user = new RDUser(user);
      dataStruct.recordLastModifiedTimes = new RDRecordLastModifiedTimes(recordLastModifiedTimes);
      dataStruct.bookCollection = new Dictionary<string, RDBook>();
      dataStruct.bookListCollection = new Dictionary<string, RDBookList>();
      dataStruct.productCollection = new Dictionary<string, RDProduct>();
      dataStruct.curatedProductListCollection = new Dictionary<string, RDProductList>();
      dataStruct.marketingSlotCollection = new Dictionary<string, RDMarketingSlot>();
      dataStruct.ownershipCollection = new Dictionary<string, RDOwnership>();
      dataStruct.purchaseCollection = new Dictionary<string, RDPurchase>();
      foreach (RDBook book in bookCollection.Values) {
        dataStruct.bookCollection.Add(book.bookId, new RDBook(book));
      }
      foreach (RDBookList bookList in bookListCollection.Values) {
        dataStruct.bookListCollection.Add(bookList.bookListId, new RDBookList(bookList));
      }
      foreach (RDProduct product in productCollection.Values) {
        dataStruct.productCollection.Add(product.productId, new RDProduct(product));
      }
      foreach (RDProductList productList in curatedProductListCollection.Values) {
        dataStruct.curatedProductListCollection.Add(productList.curatedProductListId, new RDProductList(productList));
      }
      foreach (RDMarketingSlot marketingSlot in marketingSlotCollection.Values) {
        dataStruct.marketingSlotCollection.Add(marketingSlot.marketingSlotId, new RDMarketingSlot(marketingSlot));
      }
      foreach (RDOwnership ownership in ownershipCollection.Values) {
        dataStruct.ownershipCollection.Add(ownership.ownershipId, new RDOwnership(ownership));
      }
      foreach (RDPurchase purchase in purchaseCollection.Values) {
        dataStruct.purchaseCollection.Add(purchase.purchaseId, new RDPurchase(purchase));
      }

      // The file is written inside the AsyncCoroutine delegate from the snapshot captured above;
      // EndAsyncCoroutine is called once the started coroutine has been waited on.
      AsyncCoroutine writeDataToFileCoroutine = new AsyncCoroutine(coroutineManager, () => {
        File.WriteAllText(fileLocation, JsonMapper.ToJson(dataStruct));
      });
      yield return writeDataToFileCoroutine.StartAsyncCoroutine();
      writeDataToFileCoroutine.EndAsyncCoroutine();
    }

    yield return null;
  }

  /// <summary>
  /// Same scheme as the write path: while a reset runs, callers get a coroutine that only waits one
  /// frame; otherwise at most one synchronize runs and at most one waits behind it, and every
  /// caller arriving while one waits shares it. The queued run starts only after the current one
  /// ends, so it picks up changes made meanwhile.
  /// </summary>
  public ImprovedCoroutine synchronizeAndUpdateData() {
    if (isResetingData) {
      return coroutineManager.StartImprovedCoroutine(returnCanceledCoroutine());
    } else if (queueSynchronizeCoroutine != null) {
      return queueSynchronizeCoroutine;
    } else if (currentSynchronizeCoroutine == null) {
      currentSynchronizeCoroutine = coroutineManager.StartImprovedCoroutine(synchronizeAndUpdateDataEnumerator());
      return currentSynchronizeCoroutine;
    } else {
      queueSynchronizeCoroutine = coroutineManager.StartImprovedCoroutine(queueSynchronizeAndUpdateData());
      return queueSynchronizeCoroutine;
    }
  }

  /// <summary>
  /// Starts the reset on the coroutine manager and returns it so the caller can wait for
  /// completion.
  /// </summary>
  public ImprovedCoroutine resetData() {
    return coroutineManager.StartImprovedCoroutine(resetDataEnumerator());
  }

  private IEnumerator resetDataEnumerator() {
    Debug.Log("reset readerData");
    // Set first so that synchronize and asynchronous write requests made from now on are canceled
    // instead of queued.
    isResetingData = true;
    // Waiting on the queued synchronize also covers the running one, since the queued coroutine
    // itself waits for it; only when nothing is queued is the running one awaited directly. The
    // coroutine is read into a local because the field is cleared when it finishes.
    if (queueSynchronizeCoroutine != null) {
      ImprovedCoroutine origQueueSynchronizeCoroutine = queueSynchronizeCoroutine;
      yield return origQueueSynchronizeCoroutine.UnityCoroutine;
      origQueueSynchronizeCoroutine.CheckForException();
    } else if (currentSynchronizeCoroutine != null) {
      ImprovedCoroutine origCurrentSynchronizeCoroutine = currentSynchronizeCoroutine;
      yield return origCurrentSynchronizeCoroutine.UnityCoroutine;
      origCurrentSynchronizeCoroutine.CheckForException();
    }
    Debug.Log("currentSynchronizeCoroutine finished");

    // File.Delete does not throw when the file is absent, so a reset before any save still
    // proceeds.
    File.Delete (fileLocation);

    // Only records and derived lists are cleared; user, deviceId, serverHost, the reading level
    // filter and auto-update stay, and only shouldPlayIntroVideo returns to its default.
    bookCollection.Clear();
    bookListCollection.Clear();
    productCollection.Clear();
    curatedProductListCollection.Clear();
    marketingSlotCollection.Clear();

    libraryListCollection.Clear();
    ownershipCollection.Clear();
    purchaseCollection.Clear();

    bookIdToProductIdMap.Clear();

    displayShortProductListCollection.Clear();
    displayLongProductListCollection.Clear();
    displayLibraryListCollection.Clear();
    displayMarketingSlotCollection.Clear();
    displayDownloadedBookCollection.Clear();
    displayUpdateBookCollection.Clear();

    // The timestamps are reset on the existing object, so references held to
    // recordLastModifiedTimes stay current.
    recordLastModifiedTimes.reset ();
    currentSubscriptionOwnership = null;
    shouldPlayIntroVideo = true;

    // Cleared before the notifications so listeners that respond by starting a synchronize are not
    // canceled.
    isResetingData = false;

    // Sent unconditionally, each carrying the now-empty list, unlike the update methods, which
    // compare with the previous state first.
    readerDataChangedNotification.sendDisplayShortProductListCollectionChangedNotification(displayShortProductListCollection);
    readerDataChangedNotification.sendDisplayLongProductListCollectionChangedNotification(displayLongProductListCollection);
    readerDataChangedNotification.sendDisplayLibraryListCollectionChangedNotification(displayLibraryListCollection);
    readerDataChangedNotification.sendDisplayMarketingSlotCollectionChangedNotification(displayMarketingSlotCollection);
    readerDataChangedNotification.sendDisplayDownloadedBookCollectionChangedNotification(displayDownloadedBookCollection);
    readerDataChangedNotification.sendDisplayUpdateBookCollectionChangedNotification(displayUpdateBookCollection);
    readerDataChangedNotification.sendCurrentSubscriptionOwnershipChangedNotification(null);
  }

  /// <summary>
  /// Runs one synchronize and applies it. The finally clears currentSynchronizeCoroutine even if
  /// this enumerator ends through an exception, so the next request starts a new run instead of
  /// queuing behind a finished one.
  /// </summary>
  private IEnumerator synchronizeAndUpdateDataEnumerator() {
    try {
      ImprovedCoroutineWithReturn<ReaderChangedRecords> syncDataCoroutine = synchronizeData();
      yield return syncDataCoroutine.UnityCoroutine;
      ReaderChangedRecords changedRecords = syncDataCoroutine.GetReturnValue();
      updateData (changedRecords);
    } finally {
      currentSynchronizeCoroutine = null;
    }
  }

  /// <summary>
  /// Waits for the running synchronize, clears the queue slot in finally, then starts its own run.
  /// The running coroutine is held in a local because synchronizeAndUpdateDataEnumerator nulls the
  /// field when it ends.
  /// </summary>
  private IEnumerator queueSynchronizeAndUpdateData() {
    try {
      ImprovedCoroutine origCurrentSynchronizeCoroutine = currentSynchronizeCoroutine;
      yield return origCurrentSynchronizeCoroutine.UnityCoroutine;
      origCurrentSynchronizeCoroutine.CheckForException();
    } finally {
      queueSynchronizeCoroutine = null;
    }
    // The reset check comes after the wait because resetDataEnumerator may have set the flag while
    // this coroutine was queued.
    if (!isResetingData) {
      currentSynchronizeCoroutine = coroutineManager.StartImprovedCoroutine(synchronizeAndUpdateDataEnumerator());
      ImprovedCoroutine origCurrentSynchronizeCoroutine = currentSynchronizeCoroutine;
      yield return origCurrentSynchronizeCoroutine.UnityCoroutine;
      origCurrentSynchronizeCoroutine.CheckForException();
    } else {
      ImprovedCoroutine retCanceledCoroutine = coroutineManager.StartImprovedCoroutine(returnCanceledCoroutine());
      yield return retCanceledCoroutine.UnityCoroutine;
      retCanceledCoroutine.CheckForException();
    }
  }

  /// <summary>
  /// Finishes after one frame with no result, so a caller waiting on it cannot tell a canceled
  /// request from a completed one.
  /// </summary>
  private IEnumerator returnCanceledCoroutine() {
    yield return null;
  }

  /// <summary>
  /// Starts the fetch-and-merge coroutine whose result lists the changed ids that already existed
  /// locally.
  /// </summary>
  private ImprovedCoroutineWithReturn<ReaderChangedRecords> synchronizeData() {
    Debug.Log("readerData synchronizeData");
    return coroutineManager.StartImprovedCoroutineWithReturn<ReaderChangedRecords>(synchronizeDataCoroutineEnumerator());
  }

  /// <summary>
  /// Order matters: the book-to-product map comes first because library lists read it; the
  /// purchasable subscription is resolved before the shelves and ownership, which both read its
  /// book list; shelves come before ownership because the free-book pass walks
  /// productListCollection; ownership precedes marketing slots, which read
  /// currentSubscriptionOwnership; active purchases come last, so the analytics check in
  /// updateBookOwnership sees purchase states from the previous pass.
  /// </summary>
  private void updateData(ReaderChangedRecords changedRecords) {
    updateBookIdToProductIdMap();
    updatePurchasableSubscriptions();
    updateDisplayProductList (changedRecords.changedProducts);
    updateBookOwnership(changedRecords.changedBooks);
    updateMarketingSlot(changedRecords.changedMarketingSlots);
    updateActivePurchases();
  }

  /// <summary>
  /// Rebuilt from scratch on every update. Example: products p1 and p2 of type BOOK, both with
  /// bookId b, give b mapped to [p1, p2]; products of any other type are skipped.
  /// </summary>
  private void updateBookIdToProductIdMap() {
    bookIdToProductIdMap.Clear();
    foreach (RDProduct product in productCollection.Values) {
      if (product.productType == EnumTypes.ProductType.BOOK) {
        List<string> productIds;
        if (bookIdToProductIdMap.TryGetValue(product.bookId, out productIds)) {
          productIds.Add(product.productId);
        } else {
          productIds = new List<string>();
          productIds.Add(product.productId);
          bookIdToProductIdMap[product.bookId] = productIds;
        }
      }
    }
  }

  /// <summary>
  /// Picks the first curated list whose handle prefix is PURCHASABLE_SUBSCRIPTIONS, in dictionary
  /// enumeration order, then the first product in it that exists locally, is a
  /// BOOK_LIST_SUBSCRIPTION and is available.
  /// </summary>
  private void updatePurchasableSubscriptions() {
    // lookup the product list containing the purchasable books subscriptions.
    RDProductList productList = null;
    foreach (RDProductList curatedProductList in curatedProductListCollection.Values) {
      string [] handleArray = curatedProductList.handle.Split ('|');
      if (handleArray[0] == PurchasableSubscriptionsCuratedProductListHandleTag) {
        productList = curatedProductList;
        break;
      }
    }

    // assumption: only one product is in the product list because the
    // user can only have one subscription.  Even if there are more than one products in
    // the list, select the first one that is available
    purchasableBookListSubscriptionProduct = null;
    if (productList != null) {
      foreach (string productId in productList.productIds) {
        RDProduct product;
        if (productCollection.TryGetValue(productId, out product) && product.productType == EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION && product.productAvailable == true) {
          purchasableBookListSubscriptionProduct = product;
          break;
        }
      }
    }

    // lookup book list corresponding to the product
    purchasableBookListSubscriptionBookList = null;
    if (purchasableBookListSubscriptionProduct != null && purchasableBookListSubscriptionProduct.bookListId != null) {
      RDBookList bookList;
      if (bookListCollection.TryGetValue(purchasableBookListSubscriptionProduct.bookListId, out bookList)) {
        purchasableBookListSubscriptionBookList = bookList;
      }
    }
    // A product whose book list is missing locally is dropped, so the product and book list are
    // either both set or both null.
    if (purchasableBookListSubscriptionBookList == null) {
      purchasableBookListSubscriptionProduct = null;
    }
  }

  /// <summary>
  /// Rebuilds productListCollection and the short and long shelf id lists from the curated lists,
  /// then notifies about shelf changes, changed lists and changed products. Copies of the old state
  /// are taken first because the live collections are cleared before rebuilding.
  /// </summary>
  private void updateDisplayProductList(List<string> changedProducts) {
    Dictionary<string, RDProductList> origProductListCollection = new Dictionary<string, RDProductList>(productListCollection);
    List<string> freeCategoryShortProductListDisplayIdArray = new List<string>();
    List<string> origDisplayShortProductListCollection = new List<string>(displayShortProductListCollection);
    List<string> origDisplayLongProductListCollection = new List<string>(displayLongProductListCollection);
    productListCollection.Clear();
    displayShortProductListCollection.Clear();
    displayLongProductListCollection.Clear();

		// True when any BOOK_LIST_SUBSCRIPTION ownership for the purchasable subscription book
		// list is within the 26-hour grace period or not marked EXPIRED; it hides free-book lists.
		bool hasBookListSubscription = false;
		foreach (RDOwnership ownership in ownershipCollection.Values)
		{
			if (ownership.ownershipType == EnumTypes.OwnershipType.BOOK_LIST_SUBSCRIPTION && ownership.bookListId == purchasableBookListSubscriptionBookList.bookListId) {
			    DateTime gracedExpirationTime = (ownership.lastExpirationTime ?? new DateTime()).Add(SubscriptionGracePeriodDuration);
				if (gracedExpirationTime > DateTime.UtcNow) {
					hasBookListSubscription = true;
				} else if (ownership.subscriptionExpirationState != SubscriptionExpirationState.EXPIRED) {
					hasBookListSubscription = true;
				}
			}
		}

    foreach (RDProductList curatedProductList in curatedProductListCollection.Values) {
      List<string> productIds = new List<string>();
			// Only SHORT and FULL category lists are processed, plus FREE_BOOK lists while there
			// is no such subscription; any other prefix is skipped and gets no entry in
			// productListCollection.
			if (getPrefixFromHandle(curatedProductList.handle) == ProductCategoryShortCuratedProductListHandleTag || getPrefixFromHandle(curatedProductList.handle) == ProductCategoryFullCuratedProductListHandleTag || (getPrefixFromHandle(curatedProductList.handle) == ProductCategoryFreeBookCuratedProductListHandleTag && !hasBookListSubscription)) {
        foreach (string productId in curatedProductList.productIds) {
          if (productCollection.ContainsKey(productId)) {
            RDProduct product = productCollection[productId];
            // A missing availability is written back as true into the stored product, not just
            // assumed for this pass.
            if (product.productAvailable == null) {
              product.productAvailable = true;
            }
            // A product is kept only when that product-code field is null or isFpsProduct is true,
            // and only when it is available.
            if ((product.appleAppStoreProductCode == null || product.isFpsProduct == true) && product.productAvailable == true) {
              // BOOK products additionally need their book stored locally and passing the reading
              // level filter; other product types are kept without those checks.
              if (product.productType == EnumTypes.ProductType.BOOK) {
                if (bookCollection.ContainsKey (product.bookId)) {
                  RDBook book = bookCollection [product.bookId];
                  if (shouldDisplayProductForReadingLevelFilter(book)) {
                    // In category lists a book must have a latest full revision; in free-book
                    // lists a sample-only book is still shown, and updateBookOwnership later
                    // copies its sample revision into the full slot.
                    if (book.latestFullRevision != null || getPrefixFromHandle(curatedProductList.handle) == ProductCategoryFreeBookCuratedProductListHandleTag) {
                      productIds.Add(product.productId);
                    }
                  }
                }
              } else {
                productIds.Add(product.productId);
              }
            }
          }
        }
        // The stored curated list is left untouched; the copy gets the filtered product ids and an
        // associated list id from the third handle segment, which free-book lists never carry.
        RDProductList newProductList = new RDProductList(curatedProductList);
				if (getPrefixFromHandle(curatedProductList.handle) == ProductCategoryFreeBookCuratedProductListHandleTag) {
					newProductList.associatedProductListId = null;
				} else {
					newProductList.associatedProductListId = getAssociateProductListFromHandle(curatedProductList.handle);
				}
        newProductList.productIds = new string[productIds.Count];
        productIds.CopyTo (newProductList.productIds, 0);
        productListCollection.Add(newProductList.curatedProductListId, newProductList);
        // Category ids go straight into their shelves; free-book ids are gathered separately to be
        // placed in front later.
        if (getPrefixFromHandle(curatedProductList.handle) == ProductCategoryShortCuratedProductListHandleTag) {
          displayShortProductListCollection.Add (curatedProductList.curatedProductListId);
        } else if (getPrefixFromHandle(curatedProductList.handle) == ProductCategoryFullCuratedProductListHandleTag) {
          displayLongProductListCollection.Add (curatedProductList.curatedProductListId);
				} else if (getPrefixFromHandle(curatedProductList.handle) == ProductCategoryFreeBookCuratedProductListHandleTag && !hasBookListSubscription) {
          freeCategoryShortProductListDisplayIdArray.Add (curatedProductList.curatedProductListId);
        }
      }
    }
    // Each list is sorted by the integer position in the handle, with handles lacking one last,
    // and free-book lists go in front of both shelves. Example: short lists at positions 2 and 1
    // plus one free list F give [F, position 1, position 2] for the short shelf, and F also leads
    // the long shelf.
    freeCategoryShortProductListDisplayIdArray.Sort (compareProductListHandleByProductListId);
    displayShortProductListCollection.Sort (compareProductListHandleByProductListId);
    displayLongProductListCollection.Sort (compareProductListHandleByProductListId);
    displayShortProductListCollection.InsertRange (0, freeCategoryShortProductListDisplayIdArray);
    displayLongProductListCollection.InsertRange (0, freeCategoryShortProductListDisplayIdArray);
    bool refreshProductList = false;
    // Order-sensitive comparison with the previous shelf: a pure reordering still sends the
    // notification.
    if (displayShortProductListCollection.Count != origDisplayShortProductListCollection.Count) { refreshProductList = true; } else {
      for (int i = 0; i < displayShortProductListCollection.Count; i++) {
        if (displayShortProductListCollection [i].CompareTo (origDisplayShortProductListCollection [i]) != 0) {
          refreshProductList = true;
          break;
        }
      }
    }
    if (refreshProductList) { readerDataChangedNotification.sendDisplayShortProductListCollectionChangedNotification(displayShortProductListCollection); }
    refreshProductList = false;
    if (displayLongProductListCollection.Count != origDisplayLongProductListCollection.Count) { refreshProductList = true; } else {
      for (int i = 0; i < displayLongProductListCollection.Count; i++) {
        if (displayLongProductListCollection [i].CompareTo (origDisplayLongProductListCollection [i]) != 0) {
          refreshProductList = true;
          break;
        }
      }
    }
    if (refreshProductList) { readerDataChangedNotification.sendDisplayLongProductListCollectionChangedNotification(displayLongProductListCollection); }

    // Per-list notifications go only to lists that existed before and differ in name, handle or
    // any product id position; a new list is announced only through the shelf notification. Name
    // and handle are compared with CompareTo, so they must be non-null.
    foreach (RDProductList productList in productListCollection.Values) {
      bool foundChange = false;
      if (origProductListCollection.ContainsKey (productList.curatedProductListId)) {
        RDProductList origProductList = origProductListCollection [productList.curatedProductListId];
        if (productList.name.CompareTo (origProductList.name) != 0) { foundChange = true; } else if (productList.handle.CompareTo (origProductList.handle) != 0) { foundChange = true; } else if (productList.productIds.Length != origProductList.productIds.Length) { foundChange = true; } else {
          for (int i = 0; i < productList.productIds.Length; i++) {
            if (productList.productIds [i].CompareTo (origProductList.productIds [i]) != 0) {
              foundChange = true;
              break;
            }
          }
        }
      }
      if (foundChange) { readerDataChangedNotification.sendProductListChangedNotification(productList); }
    }

    // Changed ids come from the synchronize result; ids no longer stored are skipped.
    foreach (string productId in changedProducts) {
      if (productCollection.ContainsKey (productId)) { readerDataChangedNotification.sendProductChangedNotification(productCollection[productId]); }
    }
  }

  /// <summary>
  /// Recomputes ownership from scratch: every book and book list is first marked unowned, and free
  /// and subscription markers are cleared, then ownership records set them again. Previous per-book
  /// ownership is kept in origBookListCollection, keyed by book id, to detect changes afterwards.
  /// </summary>
  public void updateBookOwnership(List<string> changedBooks) {
    Dictionary<string, bool> origBookListCollection = new Dictionary<string, bool>();
    foreach (RDBook book in bookCollection.Values) {
      origBookListCollection.Add(book.bookId, book.currentlyOwned);
      book.currentlyOwned = false;
      book.isFreeBook = false;
      book.subscriptionId = null;
    }
    foreach (RDBookList bookList in bookListCollection.Values) {
      bookList.currentlyOwned = false;
    }

    // A copy is kept because the loop below may write subscriptionExpirationState into the same
    // ownership object, which would hide the change from the later comparison.
    RDOwnership origSubscriptionOwnership = null;
    if (currentSubscriptionOwnership != null) {
      origSubscriptionOwnership = new RDOwnership (currentSubscriptionOwnership);
    }
    currentSubscriptionOwnership = null;

    foreach (RDOwnership ownership in ownershipCollection.Values) {
      // A book ownership counts only when the book has a latest sample or full revision.
      if (ownership.ownershipType == EnumTypes.OwnershipType.BOOK) {
        if (bookCollection.ContainsKey (ownership.bookId)) {
          if (bookCollection [ownership.bookId].latestSampleRevision != null || bookCollection [ownership.bookId].latestFullRevision != null) {
            bookCollection [ownership.bookId].currentlyOwned = true;
          }
        }
      } else if (ownership.ownershipType == EnumTypes.OwnershipType.BOOK_LIST_SUBSCRIPTION) {
        // Within the grace period the stored ownership is forced to NOT_EXPIRED; outside it the
        // server's state is left as is, so this step never marks anything EXPIRED.
        DateTime gracedExpirationTime = (ownership.lastExpirationTime ?? new DateTime()).Add(SubscriptionGracePeriodDuration);
				if (gracedExpirationTime > DateTime.UtcNow) {
					ownership.subscriptionExpirationState = SubscriptionExpirationState.NOT_EXPIRED;
				}

        // Only the purchasable subscription's book list sets currentSubscriptionOwnership; other
        // subscriptions still grant their books below.
        if (ownership.bookListId == purchasableBookListSubscriptionBookList.bookListId) {
          currentSubscriptionOwnership = ownership;
        }

        // A non-expired subscription owns its book list and every listed book that has a latest
        // revision. subscriptionId takes the product id of the ownership's last purchase and is
        // only set when empty, so the first subscription enumerated for a book wins.
        if (ownership.subscriptionExpirationState == SubscriptionExpirationState.NOT_EXPIRED && bookListCollection.ContainsKey(ownership.bookListId)) {
          bookListCollection [ownership.bookListId].currentlyOwned = true;
          string ownershipProductId = null;
          if (ownership.lastPurchaseId != null && purchaseCollection.ContainsKey (ownership.lastPurchaseId)) {
            RDPurchase purchase = purchaseCollection[ownership.lastPurchaseId];
            ownershipProductId = purchase.productId;
          }
          foreach (string bookId in bookListCollection [ownership.bookListId].bookIds) {
            if (bookCollection.ContainsKey (bookId)) {
              RDBook book = bookCollection [bookId];
              if (book.latestSampleRevision != null || book.latestFullRevision != null) {
                book.currentlyOwned = true;
              }
              if (book.subscriptionId == null) {
                book.subscriptionId = ownershipProductId;
              }
            }
          }
        }
      }
    }

    // With no current subscription, or an expired one, every product in the filtered free-book
    // lists makes its book owned and free, and the sample revision is copied into
    // latestFullRevision so code reading the full revision finds one. Any state other than EXPIRED
    // skips this pass.
    if (currentSubscriptionOwnership == null || currentSubscriptionOwnership != null && currentSubscriptionOwnership.subscriptionExpirationState == SubscriptionExpirationState.EXPIRED) {
      foreach (RDProductList curatedProductList in productListCollection.Values)
      {
        if (getPrefixFromHandle(curatedProductList.handle) == ProductCategoryFreeBookCuratedProductListHandleTag) {
          curatedProductList.isFreeCategory = true;
          foreach (string productId in curatedProductList.productIds) {
            if (productCollection.ContainsKey(productId)) {
              RDProduct product = productCollection [productId];
              string bookId = product.bookId;
              if (bookCollection.ContainsKey (bookId)) {
                RDBook book = bookCollection [bookId];
                book.currentlyOwned = true;
                book.isFreeBook = true;
                if (book.latestSampleRevision != null) {
                  book.latestFullRevision = new RDRevision(book.latestSampleRevision);
                }
              }
            }
          }
        }
      }
    }

    // Check if the current subscription ownership has changed
    if (origSubscriptionOwnership == null && currentSubscriptionOwnership != null) {
      // subscription changed from null to non null
      readerDataChangedNotification.sendCurrentSubscriptionOwnershipChangedNotification(currentSubscriptionOwnership);
    } else if (origSubscriptionOwnership != null && currentSubscriptionOwnership == null) {
      // subscription changed from non null to null
      readerDataChangedNotification.sendCurrentSubscriptionOwnershipChangedNotification(currentSubscriptionOwnership);
    } else if (origSubscriptionOwnership != null && currentSubscriptionOwnership != null) {
      // check if subscription state changed
      if (origSubscriptionOwnership.lastExpirationTime != currentSubscriptionOwnership.lastExpirationTime || origSubscriptionOwnership.subscriptionExpirationState != currentSubscriptionOwnership.subscriptionExpirationState) {
        // subscription expiration changed, send notification
        readerDataChangedNotification.sendCurrentSubscriptionOwnershipChangedNotification(currentSubscriptionOwnership);
      }
    }

    // If user has sucesfully subscribed, report analytics
	  if (origSubscriptionOwnership == null || origSubscriptionOwnership.subscriptionExpirationState != SubscriptionExpirationState.NOT_EXPIRED) {
		  // Analytics fire only on the transition into NOT_EXPIRED, and only when the product
		  // shows an active purchase whose type is the one checked here and whose state is
		  // PURCHASED. The indexers require lastPurchaseId and its product to be stored locally.
		  if (currentSubscriptionOwnership != null && currentSubscriptionOwnership.subscriptionExpirationState == SubscriptionExpirationState.NOT_EXPIRED) {
			  RDPurchase purchase = purchaseCollection[currentSubscriptionOwnership.lastPurchaseId];
			  RDProduct product = productCollection[purchase.productId];
			  if (product.purchaseState == ProductPurchaseState.ACTIVE_PURCHASE && product.activePurchaseId != null && purchase.type == EnumTypes.PurchaseType.AMAZON_FPS_PURCHASE && purchase.state == EnumTypes.PurchaseState.PURCHASED) {
				  readerAnalytics.AddAmazonFPSSubscriptionPurchaseCompleted(product.productId, product.name);
			  }
		  }
	  }

    // Books whose ownership flipped are appended to the caller's changedBooks list, without
    // duplicates, so they get a book notification below.
    foreach (string bookId in origBookListCollection.Keys) {
      if (bookCollection.ContainsKey(bookId) && bookCollection [bookId].currentlyOwned != origBookListCollection [bookId] && !changedBooks.Contains (bookId)) {
        changedBooks.Add(bookId);
      }
    }

    // Both lists depend on currentlyOwned, so they are rebuilt only after ownership settles.
    updateDisplayLibraryList ();
    updateDownloadedAndUpdateBook ();

    foreach (string bookId in changedBooks) {
      if (bookCollection.ContainsKey(bookId)) {
        readerDataChangedNotification.sendBookChangedNotification(bookCollection[bookId]);
      }
    }
  }

  /// <summary>
  /// Builds four library views from the same id lists: owned books with a full revision installed
  /// or installing, and, for unowned books with a sample, every product id mapped to that book. The
  /// lists are re-sorted for each view and copied into fresh arrays, so later sorts do not disturb
  /// earlier views; ties keep no guaranteed order since List.Sort is unstable.
  /// </summary>
  public void updateDisplayLibraryList() {
    List<string> bookOwnedAndDownloadedIds = new List<string>();
    List<string> productSampleIds = new List<string>();
    foreach (RDBook book in bookCollection.Values) {
      if (book.currentlyOwned) {
        if (book.installedFullRevision != null || book.installingFullRevision != null) {
          bookOwnedAndDownloadedIds.Add(book.bookId);
        }
      } else {
        if (book.installedSampleRevision != null || book.installingSampleRevision != null) {
          if (bookIdToProductIdMap.ContainsKey(book.bookId)) {
            List<string> productIds = bookIdToProductIdMap[book.bookId];
            foreach (string productId in productIds) {
              productSampleIds.Add(productId);
            }
          }
        }
      }
    }

    // add library list: recently download, latest installed by book first
    bookOwnedAndDownloadedIds.Sort(compareFullBookStartDownloadTimeByBookId);
    // Newest download first, an installing revision's start time taking precedence over the
    // installed one's.
    productSampleIds.Sort(compareSampleBookStartDownloadTimeByProductId);
    RDLibraryList recentlyDownloadLibraryList = new RDLibraryList();
    recentlyDownloadLibraryList.libraryListId = "RECENTLY_DOWNLOAD";
    recentlyDownloadLibraryList.name = "Recently Download";
    recentlyDownloadLibraryList.ownedAndDownloadedBookIds = new string[bookOwnedAndDownloadedIds.Count];
    recentlyDownloadLibraryList.sampleProductIds = new string[productSampleIds.Count];
    bookOwnedAndDownloadedIds.CopyTo(recentlyDownloadLibraryList.ownedAndDownloadedBookIds, 0);
    productSampleIds.CopyTo(recentlyDownloadLibraryList.sampleProductIds, 0);

    // add library list: alphabetical
    bookOwnedAndDownloadedIds.Sort(compareBookNameByBookId);
    // Book and product names are compared with the culture-sensitive string CompareTo, null names
    // counting as empty.
    productSampleIds.Sort(compareProductNameByProductId);
    RDLibraryList alphabeticalLibraryList = new RDLibraryList();
    alphabeticalLibraryList.libraryListId = "ALPHABETICAL";
    alphabeticalLibraryList.name = "Alphabetical";
    alphabeticalLibraryList.ownedAndDownloadedBookIds = new string[bookOwnedAndDownloadedIds.Count];
    alphabeticalLibraryList.sampleProductIds = new string[productSampleIds.Count];
    bookOwnedAndDownloadedIds.CopyTo(alphabeticalLibraryList.ownedAndDownloadedBookIds, 0);
    productSampleIds.CopyTo(alphabeticalLibraryList.sampleProductIds, 0);

    // add library list: recently read
    bookOwnedAndDownloadedIds.Sort(compareFullBookLastReadTimeByBookId);
    // Most recently opened first; entries without an installed revision go last.
    productSampleIds.Sort(compareSampleBookLastReadTimeByProductId);
    RDLibraryList recentlyReadLibraryList = new RDLibraryList();
    recentlyReadLibraryList.libraryListId = "RECENTLY_READ";
    recentlyReadLibraryList.name = "Recently Read";
    recentlyReadLibraryList.ownedAndDownloadedBookIds = new string[bookOwnedAndDownloadedIds.Count];
    recentlyReadLibraryList.sampleProductIds = new string[productSampleIds.Count];
    bookOwnedAndDownloadedIds.CopyTo(recentlyReadLibraryList.ownedAndDownloadedBookIds, 0);
    productSampleIds.CopyTo(recentlyReadLibraryList.sampleProductIds, 0);

    // add library list: most read
    bookOwnedAndDownloadedIds.Sort (compareFullBookBookReadCountByBookId);
    // Highest read count first.
    productSampleIds.Sort (compareSampleBookReadCountByProductId);
    RDLibraryList mostReadLibraryList = new RDLibraryList();
    mostReadLibraryList.libraryListId = "MOST_READ";
    mostReadLibraryList.name = "Most Read";
    mostReadLibraryList.ownedAndDownloadedBookIds = new string[bookOwnedAndDownloadedIds.Count];
    mostReadLibraryList.sampleProductIds = new string[productSampleIds.Count];
    bookOwnedAndDownloadedIds.CopyTo(mostReadLibraryList.ownedAndDownloadedBookIds, 0);
    productSampleIds.CopyTo(mostReadLibraryList.sampleProductIds, 0);

    // get new library list and display library list
    Dictionary<string, RDLibraryList> origLibraryListCollection = new Dictionary<string, RDLibraryList>(libraryListCollection);
    List<string> origDisplayLibraryListCollection = new List<string>(displayLibraryListCollection);
    libraryListCollection.Clear();
    displayLibraryListCollection.Clear();

    // update library list
    libraryListCollection.Add(recentlyDownloadLibraryList.libraryListId, recentlyDownloadLibraryList);
    libraryListCollection.Add(alphabeticalLibraryList.libraryListId, alphabeticalLibraryList);
    libraryListCollection.Add(recentlyReadLibraryList.libraryListId, recentlyReadLibraryList);
    libraryListCollection.Add(mostReadLibraryList.libraryListId, mostReadLibraryList);

    // update display library list
    displayLibraryListCollection.Add(recentlyDownloadLibraryList.libraryListId);
    displayLibraryListCollection.Add(alphabeticalLibraryList.libraryListId);
    displayLibraryListCollection.Add(recentlyReadLibraryList.libraryListId);
    displayLibraryListCollection.Add(mostReadLibraryList.libraryListId);

    // compare with original display library list
    bool refreshLibraryList = false;
    // The display list is always these four ids in this order, so this notification fires only
    // when the previous list differed, in practice on the first rebuild and after a reset cleared
    // it.
    if (displayLibraryListCollection.Count != origDisplayLibraryListCollection.Count) {
      refreshLibraryList = true;
    } else {
      for (int i = 0; i < displayLibraryListCollection.Count; i++) {
        if (displayLibraryListCollection[i].CompareTo(origDisplayLibraryListCollection[i]) != 0) {
          refreshLibraryList = true;
          break;
        }
      }
    }
    if (refreshLibraryList) {
      readerDataChangedNotification.sendDisplayLibraryListCollectionChangedNotification(displayLibraryListCollection);
    }

    // compare library lists backup with current library lists
    foreach (RDLibraryList libraryList in libraryListCollection.Values) {
      refreshLibraryList = false;
      if (origLibraryListCollection.ContainsKey(libraryList.libraryListId)) {
        RDLibraryList origLibraryList = origLibraryListCollection[libraryList.libraryListId];
        if (libraryList.name.CompareTo(origLibraryList.name) != 0) {
          refreshLibraryList = true;
        } else if (libraryList.ownedAndDownloadedBookIds.Length != origLibraryList.ownedAndDownloadedBookIds.Length) {
          refreshLibraryList = true;
        } else if (libraryList.sampleProductIds.Length != origLibraryList.sampleProductIds.Length) {
          refreshLibraryList = true;
        } else {
          for (int i = 0; i < libraryList.ownedAndDownloadedBookIds.Length; i++) {
            if (libraryList.ownedAndDownloadedBookIds[i].CompareTo(origLibraryList.ownedAndDownloadedBookIds[i]) != 0) {
              refreshLibraryList = true;
              break;
            }
          }
          for (int i = 0; i < libraryList.sampleProductIds.Length; i++) {
            if (libraryList.sampleProductIds[i].CompareTo(origLibraryList.sampleProductIds[i]) != 0) {
              refreshLibraryList = true;
              break;
            }
          }
        }
      }
      if (refreshLibraryList) {
        readerDataChangedNotification.sendLibraryListChangedNotification(libraryList);
      }
    }
  }

  /// <summary>
  /// Downloaded lists owned books with a full revision installed or installing and unowned books
  /// with a sample; update lists books whose finished install has a different revisionId from the
  /// latest. Example: installed full revision r1 with latest r2 lists the book for update; r2
  /// against r2 does not.
  /// </summary>
  public void updateDownloadedAndUpdateBook() {
    List<string> origDisplayDownloadedBookCollection = new List<string>(displayDownloadedBookCollection);
    List<string> origDisplayUpdateBookCollection = new List<string>(displayUpdateBookCollection);
    displayDownloadedBookCollection.Clear();
    displayUpdateBookCollection.Clear();

    // Both lists follow bookCollection enumeration order, which the order-sensitive comparison
    // below also relies on.
    foreach (RDBook book in bookCollection.Values) {
      if (book.currentlyOwned) {
        if (book.installedFullRevision != null || book.installingFullRevision != null) {
          displayDownloadedBookCollection.Add(book.bookId);
        }
        if (book.installedFullRevision != null && book.installedFullRevision.mediaState == MediaState.INSTALLED && book.latestFullRevision != null && book.installedFullRevision.revisionId != book.latestFullRevision.revisionId) {
          displayUpdateBookCollection.Add(book.bookId);
        }
      } else {
        if (book.installedSampleRevision != null || book.installingSampleRevision != null) {
          displayDownloadedBookCollection.Add(book.bookId);
        }
        if (book.installedSampleRevision != null && book.installedSampleRevision.mediaState == MediaState.INSTALLED && book.latestSampleRevision != null && book.installedSampleRevision.revisionId != book.latestSampleRevision.revisionId) {
          displayUpdateBookCollection.Add(book.bookId);
        }
      }
    }

    bool foundChanges = false;
    // Count first, then position by position; any difference sends the whole new list.
    if (displayDownloadedBookCollection.Count != origDisplayDownloadedBookCollection.Count) { foundChanges = true; } else {
      for (int i = 0; i < displayDownloadedBookCollection.Count; i++) {
        if (displayDownloadedBookCollection [i].CompareTo (origDisplayDownloadedBookCollection [i]) != 0) {
          foundChanges = true;
          break;
        }
      }
    }
    if (foundChanges) {
      readerDataChangedNotification.sendDisplayDownloadedBookCollectionChangedNotification(displayDownloadedBookCollection);
    }

    foundChanges = false;
    if (displayUpdateBookCollection.Count != origDisplayUpdateBookCollection.Count) { foundChanges = true; } else {
      for (int i = 0; i < displayUpdateBookCollection.Count; i++) {
        if (displayUpdateBookCollection [i].CompareTo (origDisplayUpdateBookCollection [i]) != 0) {
          foundChanges = true;
          break;
        }
      }
    }
    if (foundChanges) {
      readerDataChangedNotification.sendDisplayUpdateBookCollectionChangedNotification(displayUpdateBookCollection);
    }
  }

  /// <summary>
  /// Chooses banners for the subscribed or non-subscribed state, collects matching slot ids in
  /// handle position order, notifies when the list differs, then notifies each changed slot still
  /// stored. Any subscription state other than EXPIRED counts as subscribed here.
  /// </summary>
  private void updateMarketingSlot(List<string> changedMarketingSlots) {
    List<string> origDisplayMarketingSlotCollection = new List<string>(displayMarketingSlotCollection);
    displayMarketingSlotCollection.Clear();

    foreach (RDMarketingSlot marketingSlot in marketingSlotCollection.Values) {
      if (currentSubscriptionOwnership != null && currentSubscriptionOwnership.subscriptionExpirationState != SubscriptionExpirationState.EXPIRED) {
        if (getPrefixFromHandle(marketingSlot.handle) == StoreFrontPageBannerSubscribedMarketingSlotHandleTag) {
          displayMarketingSlotCollection.Add(marketingSlot.marketingSlotId);
        } else if (getPrefixFromHandle(marketingSlot.handle) == AppLaunchMarketingImageSubscribedMarketingSlotHandleTag) {
          appLaunchMarketingImageSubscribed = marketingSlot;
        }
      } else {
        if (getPrefixFromHandle(marketingSlot.handle) == StoreFrontPageBannerNonSubscribedMarketingSlotHandleTag) {
          displayMarketingSlotCollection.Add(marketingSlot.marketingSlotId);
        } else if (getPrefixFromHandle(marketingSlot.handle) == AppLaunchMarketingImageNonSubscribedMarketingSlotHandleTag) {
          appLaunchMarketingImageNonSubscribed = marketingSlot;
        }
      }
    }
    // Sorted by the handle's integer position; slots whose handle has no position go last.
    displayMarketingSlotCollection.Sort (compareMarketingSlotHandleByMarketingSlotId);

    bool foundChanges = false;
    if (displayMarketingSlotCollection.Count != origDisplayMarketingSlotCollection.Count) {
      foundChanges = true;
    } else {
      for (int i = 0; i < displayMarketingSlotCollection.Count; i++) {
        if (displayMarketingSlotCollection [i].CompareTo (origDisplayMarketingSlotCollection [i]) != 0) {
          foundChanges = true;
          break;
        }
      }
    }
    if (foundChanges) {
      readerDataChangedNotification.sendDisplayMarketingSlotCollectionChangedNotification(displayMarketingSlotCollection);
    }

    foreach (string marketingSlotId in changedMarketingSlots) {
      if (marketingSlotCollection.ContainsKey (marketingSlotId)) {
        readerDataChangedNotification.sendMarketingSlotChangedNotification(marketingSlotCollection [marketingSlotId]);
      }
    }
  }

	/// <summary>
	/// Returns whichever app-launch slot matches the subscription state; it is null until
	/// updateMarketingSlot has seen a slot with that tag.
	/// </summary>
	public RDMarketingSlot AppLaunchMarketingImage() {
		if (currentSubscriptionOwnership != null && currentSubscriptionOwnership.subscriptionExpirationState != SubscriptionExpirationState.EXPIRED) {
			return appLaunchMarketingImageSubscribed;
		} else {
			return appLaunchMarketingImageNonSubscribed;
		}
	}

  /// <summary>
  /// Sets each product's purchaseState and activePurchaseId from the in-progress purchases, keeping
  /// two client-side states: a cancel in progress on the same purchase, and a purchase being
  /// initiated when no in-progress purchase exists yet.
  /// </summary>
  private void updateActivePurchases() {
    // find all purchases that are in progress
    Dictionary<string, RDPurchase> activePurchaseByProductId = new Dictionary<string, RDPurchase>();
    foreach (RDPurchase purchase in purchaseCollection.Values) {
      // Only PENDING, VERIFYING and VERIFICATION_TIMED_OUT purchases count as in progress. When a
      // product has several of these, the last one enumerated wins.
      if (purchase.state == EnumTypes.PurchaseState.PENDING || purchase.state == EnumTypes.PurchaseState.VERIFYING || purchase.state == EnumTypes.PurchaseState.VERIFICATION_TIMED_OUT) {
        activePurchaseByProductId[purchase.productId] = purchase;
      }
    }

    // update products with or without active purchases
    foreach (RDProduct product in productCollection.Values) {
      RDPurchase purchase = null;
      if (activePurchaseByProductId.TryGetValue(product.productId, out purchase)) {
        // set product to inprogress
        if (product.purchaseState != ProductPurchaseState.CANCELING_PURCHASE || product.activePurchaseId != purchase.purchaseId) {
          // Example: a product in CANCELING_PURCHASE for purchase A keeps that state while A is
          // still in progress, but switches to ACTIVE_PURCHASE if the in-progress purchase is now
          // B.
          product.purchaseState = ProductPurchaseState.ACTIVE_PURCHASE;
          product.activePurchaseId = purchase.purchaseId;
        }
      } else {
        // set product to NO_ACTIVE_PURCHASE, preserving the special state INITIATING_PURCHASE
        if (product.purchaseState != ProductPurchaseState.INITIATING_PURCHASE) {
          product.purchaseState = ProductPurchaseState.NO_ACTIVE_PURCHASE;
        }
        // The id is cleared even when INITIATING_PURCHASE is kept.
        product.activePurchaseId = null;
      }
    }
  }

  // =================================================================================================
  // main synchronize function
  // =================================================================================================

  private class synchronizationChangedRecords<TApiCallReturnValueRecord> {
    /// <summary>
    /// Holds one record type's running last-modified time and the details fetched so far, keyed by
    /// id, so a record returned in a later pass replaces the earlier copy.
    /// </summary>
    public synchronizationChangedRecords(DateTime? lastModifiedTime) {
      this.lastModifiedTime = lastModifiedTime;
      changedRecords = new Dictionary<string, TApiCallReturnValueRecord>();
    }

    public DateTime? lastModifiedTime;
    public Dictionary<string, TApiCallReturnValueRecord> changedRecords;
  }

  /// <summary>
  /// Seeds each record type with the stored timestamp so the first pass asks only for changes since
  /// the last merge.
  /// </summary>
  private class synchronizationAllChangedRecords {
    public synchronizationAllChangedRecords(ReaderData readerData)
    {
      changedProducts = new synchronizationChangedRecords<ReaderServerApiGetProductDetailsReturnValueProductDetails>(readerData.recordLastModifiedTimes.products);
      changedBooks = new synchronizationChangedRecords<ReaderServerApiGetBookDetailsReturnValueBookDetails>(readerData.recordLastModifiedTimes.books);
      changedBookLists = new synchronizationChangedRecords<ReaderServerApiGetBookListDetailsReturnValueBookListDetail>(readerData.recordLastModifiedTimes.bookLists);
      changedOwnershipRecords = new synchronizationChangedRecords<ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail>(readerData.recordLastModifiedTimes.ownerships);
      changedUserPurchases = new synchronizationChangedRecords<ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail>(readerData.recordLastModifiedTimes.purchases);
      changedCuratedProductLists = new synchronizationChangedRecords<ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails>(readerData.recordLastModifiedTimes.curatedProductLists);
      changedMarketingSlots = new synchronizationChangedRecords<ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails>(readerData.recordLastModifiedTimes.marketingSlot);
    }
    public synchronizationChangedRecords<ReaderServerApiGetProductDetailsReturnValueProductDetails> changedProducts;
    public synchronizationChangedRecords<ReaderServerApiGetBookDetailsReturnValueBookDetails> changedBooks;
    public synchronizationChangedRecords<ReaderServerApiGetBookListDetailsReturnValueBookListDetail> changedBookLists;
    public synchronizationChangedRecords<ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail> changedOwnershipRecords;
    public synchronizationChangedRecords<ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail> changedUserPurchases;
    public synchronizationChangedRecords<ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails> changedCuratedProductLists;
    public synchronizationChangedRecords<ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails> changedMarketingSlots;
  }

  /// <summary>
  /// Fetches ids changed since the given time and returns the server's new last-modified time
  /// through the out parameter.
  /// </summary>
  private delegate List<string> GetChangedRecordIds(DateTime? lastModifiedTime, out DateTime? newLastModifiedTime);

  /// <summary>
  /// Each GetChanged method runs its API call with LaunchSynchronously and logs the full response
  /// as JSON; they are called from inside the AsyncCoroutine delegate started by
  /// synchronizeDataCoroutineEnumerator.
  /// </summary>
  private List<string> GetChangedProductIds (DateTime? lastModifiedTime, out DateTime? newLastModifiedTime) {
    ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedProductsReturnValue> typedCallCoroutine = ServerApiCallManager.GetChangedProducts(lastModifiedTime);
    ReaderServerApiGetChangedProductsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
    newLastModifiedTime = apiReturnValue.lastModifiedTime;
    Debug.Log(JsonMapper.ToJson(apiReturnValue));
    return apiReturnValue.productIds;
  }

  private List<string> GetChangedBookIds (DateTime? lastModifiedTime, out DateTime? newLastModifiedTime) {
    ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedBooksReturnValue> typedCallCoroutine = ServerApiCallManager.GetChangedBooks(lastModifiedTime);
    ReaderServerApiGetChangedBooksReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
    newLastModifiedTime = apiReturnValue.lastModifiedTime;
    Debug.Log(JsonMapper.ToJson(apiReturnValue));
    return apiReturnValue.bookIds;
  }

  private List<string> GetChangedBookListIds (DateTime? lastModifiedTime, out DateTime? newLastModifiedTime) {
    ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedBookListsReturnValue> typedCallCoroutine = ServerApiCallManager.GetChangedBookLists(lastModifiedTime);
    ReaderServerApiGetChangedBookListsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
    newLastModifiedTime = apiReturnValue.lastModifiedTime;
    Debug.Log(JsonMapper.ToJson(apiReturnValue));
    return apiReturnValue.bookListIds;
  }

  private List<string> GetChangedUserOwnershipRecordIds (DateTime? lastModifiedTime, out DateTime? newLastModifiedTime) {
    ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedUserOwnershipRecordsReturnValue> typedCallCoroutine = ServerApiCallManager.GetChangedUserOwnershipRecords(lastModifiedTime);
    ReaderServerApiGetChangedUserOwnershipRecordsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
    newLastModifiedTime = apiReturnValue.lastModifiedTime;
    Debug.Log(JsonMapper.ToJson(apiReturnValue));
    return apiReturnValue.ownershipIds;
  }

  private List<string> GetChangedUserPurchaseIds (DateTime? lastModifiedTime, out DateTime? newLastModifiedTime) {
    ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedUserPurchasesReturnValue> typedCallCoroutine = ServerApiCallManager.GetChangedUserPurchases(lastModifiedTime);
    ReaderServerApiGetChangedUserPurchasesReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
    newLastModifiedTime = apiReturnValue.lastModifiedTime;
    Debug.Log(JsonMapper.ToJson(apiReturnValue));
    return apiReturnValue.purchaseIds;
  }

  private List<string> GetChangedCuratedProductListIds (DateTime? lastModifiedTime, out DateTime? newLastModifiedTime) {
    ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedCuratedProductListsReturnValue> typedCallCoroutine = ServerApiCallManager.GetChangedCuratedProductLists(lastModifiedTime);
    ReaderServerApiGetChangedCuratedProductListsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
    newLastModifiedTime = apiReturnValue.lastModifiedTime;
    Debug.Log(JsonMapper.ToJson(apiReturnValue));
    return apiReturnValue.curatedProductListIds;
  }

  private List<string> GetChangedMarketingSlotIds (DateTime? lastModifiedTime, out DateTime? newLastModifiedTime) {
    ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedMarketingSlotsReturnValue> typedCallCoroutine = ServerApiCallManager.GetChangedMarketingSlots(lastModifiedTime);
    ReaderServerApiGetChangedMarketingSlotsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
    newLastModifiedTime = apiReturnValue.lastModifiedTime;
    Debug.Log(JsonMapper.ToJson(apiReturnValue));
    return apiReturnValue.marketingSlotIds;
  }

  /// <summary>
  /// Turns a list of ids into detail records; each wrapper below supplies a lambda calling the
  /// matching details API.
  /// </summary>
  private delegate List<TApiCallReturnValueRecord> GetRecordDetails<TApiCallReturnValueRecord> (List<string> recordIds);

  private delegate string GetIdFromRecord<TApiCallReturnValueRecord> (TApiCallReturnValueRecord record);

  /// <summary>
  /// One fetch for one record type. The running timestamp only moves forward: a returned time that
  /// is null or earlier leaves it unchanged, null counting as default(DateTime). Details are
  /// fetched only when ids came back, and any ids set chainedFoundChanges, making the caller run
  /// another pass. Example: stored time T1, server returns ids [a] and a later T2; the time becomes
  /// T2 and a is stored.
  /// </summary>
  private void synchronizationGetChangedRecords<TApiCallReturnValueRecord>(synchronizationChangedRecords<TApiCallReturnValueRecord> changedRecords, GetChangedRecordIds getChangedRecordIds, GetRecordDetails<TApiCallReturnValueRecord> getRecordDetails, GetIdFromRecord<TApiCallReturnValueRecord> getIdFromRecord, ref bool chainedFoundChanges) {
    DateTime? lastModifiedTime;
    List<string> recordIds = getChangedRecordIds(changedRecords.lastModifiedTime, out lastModifiedTime);
    if ((lastModifiedTime ?? new DateTime()) > (changedRecords.lastModifiedTime ?? new DateTime())) {
      changedRecords.lastModifiedTime = lastModifiedTime;
    }
    if (recordIds.Count > 0) {
      List<TApiCallReturnValueRecord> records = getRecordDetails(recordIds);
      foreach (TApiCallReturnValueRecord record in records) {
        string id = getIdFromRecord(record);
        changedRecords.changedRecords [id] = record;
      }
      // The flag is only ever raised here; synchronizationGetAllChangedRecords lowers it at the
      // start of each pass.
      chainedFoundChanges = chainedFoundChanges || true;
    }
  }

  /// <summary>
  /// Product wrapper: adapts GetChangedProductIds and the product details API to the generic fetch,
  /// keyed by productId. The other wrappers follow the same shape with their own API and id field.
  /// </summary>
  private void synchronizationGetChangedProducts(synchronizationChangedRecords<ReaderServerApiGetProductDetailsReturnValueProductDetails> changedProducts, ref bool chainedFoundChanges) {
    GetChangedRecordIds getChangedRecordIds = GetChangedProductIds;
    synchronizationGetChangedRecords<ReaderServerApiGetProductDetailsReturnValueProductDetails>(changedProducts, getChangedRecordIds, (List<string> recordIds) => {
      ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetProductDetailsReturnValue> typedCallCoroutine = ServerApiCallManager.GetProductDetails(recordIds);
      ReaderServerApiGetProductDetailsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
      return apiReturnValue.productDetails;
    }, (ReaderServerApiGetProductDetailsReturnValueProductDetails record) => {
      return record.productId;
    }, ref chainedFoundChanges);
  }

  private void synchronizationGetChangedBooks(synchronizationChangedRecords<ReaderServerApiGetBookDetailsReturnValueBookDetails> changedBooks, ref bool chainedFoundChanges) {
    GetChangedRecordIds getChangedRecordIds = GetChangedBookIds;
    synchronizationGetChangedRecords<ReaderServerApiGetBookDetailsReturnValueBookDetails>(changedBooks, getChangedRecordIds, (List<string> recordIds) => {
      // Book details also carry the device category and platform, so the revisions returned match
      // this device.
      ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetBookDetailsReturnValue> typedCallCoroutine = ServerApiCallManager.GetBookDetails(recordIds, bookVariantDeviceCategory, bookVariantPlatform);
      ReaderServerApiGetBookDetailsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
      return apiReturnValue.bookDetails;
    }, (ReaderServerApiGetBookDetailsReturnValueBookDetails record) => {
      return record.bookId;
    }, ref chainedFoundChanges);
  }

  private void synchronizationGetChangedBookLists(synchronizationChangedRecords<ReaderServerApiGetBookListDetailsReturnValueBookListDetail> changedBookLists, ref bool chainedFoundChanges) {
    GetChangedRecordIds getChangedRecordIds = GetChangedBookListIds;
    synchronizationGetChangedRecords<ReaderServerApiGetBookListDetailsReturnValueBookListDetail>(changedBookLists, getChangedRecordIds, (List<string> recordIds) => {
      ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetBookListDetailsReturnValue> typedCallCoroutine = ServerApiCallManager.GetBookListDetails(recordIds);
      ReaderServerApiGetBookListDetailsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
      return apiReturnValue.bookListDetails;
    }, (ReaderServerApiGetBookListDetailsReturnValueBookListDetail record) => {
      return record.bookListId;
    }, ref chainedFoundChanges);
  }

  private void synchronizationGetChangedUserOwnerships(synchronizationChangedRecords<ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail> changedOwnership, ref bool chainedFoundChanges) {
    GetChangedRecordIds getChangedRecordIds = GetChangedUserOwnershipRecordIds;
    synchronizationGetChangedRecords<ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail>(changedOwnership, getChangedRecordIds, (List<string> recordIds) => {
      ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetUserOwnershipRecordDetailsReturnValue> typedCallCoroutine = ServerApiCallManager.GetUserOwnershipRecordDetails(recordIds);
      ReaderServerApiGetUserOwnershipRecordDetailsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
      return apiReturnValue.ownershipDetails;
    }, (ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail record) => {
      return record.ownershipId;
    }, ref chainedFoundChanges);
  }

  private void synchronizationGetChangedUserPurchases(synchronizationChangedRecords<ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail> changedUserPurchases, ref bool chainedFoundChanges) {
    GetChangedRecordIds getChangedRecordIds = GetChangedUserPurchaseIds;
    synchronizationGetChangedRecords<ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail>(changedUserPurchases, getChangedRecordIds, (List<string> recordIds) => {
      ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetUserPurchaseDetailsReturnValue> typedCallCoroutine = ServerApiCallManager.GetUserPurchaseDetails(recordIds);
      ReaderServerApiGetUserPurchaseDetailsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
      return apiReturnValue.purchaseDetails;
    }, (ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail record) => {
      return record.purchaseId;
    }, ref chainedFoundChanges);
  }

  private void synchronizationGetChangedCuratedProductLists(synchronizationChangedRecords<ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails> changedCuratedProductLists, ref bool chainedFoundChanges) {
    GetChangedRecordIds getChangedRecordIds = GetChangedCuratedProductListIds;
    synchronizationGetChangedRecords<ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails>(changedCuratedProductLists, getChangedRecordIds, (List<string> recordIds) => {
      ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetCuratedProductListDetailsReturnValue> typedCallCoroutine = ServerApiCallManager.GetCuratedProductListDetails(recordIds);
      ReaderServerApiGetCuratedProductListDetailsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
      return apiReturnValue.curatedProductListDetails;
    }, (ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails record) => {
      return record.curatedProductListId;
    }, ref chainedFoundChanges);
  }

  private void synchronizationGetChangedMarketingSlots(synchronizationChangedRecords<ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails> changedMarketingSlots, ref bool chainedFoundChanges) {
    GetChangedRecordIds getChangedRecordIds = GetChangedMarketingSlotIds;
    synchronizationGetChangedRecords<ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails>(changedMarketingSlots, getChangedRecordIds, (List<string> recordIds) => {
      ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetMarketingSlotDetailsReturnValue> typedCallCoroutine = ServerApiCallManager.GetMarketingSlotDetails(recordIds);
      ReaderServerApiGetMarketingSlotDetailsReturnValue apiReturnValue = typedCallCoroutine.LaunchSynchronously();
      return apiReturnValue.marketingSlotDetails;
    }, (ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails record) => {
      return record.marketingSlotId;
    }, ref chainedFoundChanges);
  }

  /// <summary>
  /// Each pass calls the seven types in a fixed order, passing each the timestamp advanced by
  /// earlier passes; the loop stops after the first pass in which every type returns an empty id
  /// list.
  /// </summary>
  private void synchronizationGetAllChangedRecords(synchronizationAllChangedRecords changedRecords) {
    bool chainedFoundChanges;
    do {
      chainedFoundChanges = false;
      synchronizationGetChangedProducts(changedRecords.changedProducts, ref chainedFoundChanges);
      synchronizationGetChangedBooks(changedRecords.changedBooks, ref chainedFoundChanges);
      synchronizationGetChangedBookLists(changedRecords.changedBookLists, ref chainedFoundChanges);
      synchronizationGetChangedUserOwnerships (changedRecords.changedOwnershipRecords, ref chainedFoundChanges);
      synchronizationGetChangedUserPurchases (changedRecords.changedUserPurchases, ref chainedFoundChanges);
      synchronizationGetChangedCuratedProductLists (changedRecords.changedCuratedProductLists, ref chainedFoundChanges);
      synchronizationGetChangedMarketingSlots (changedRecords.changedMarketingSlots, ref chainedFoundChanges);
    } while (chainedFoundChanges);
  }

  private delegate void CopyApiReturnValueRecordToRecord<TApiCallReturnValueRecord, TRecord> (TApiCallReturnValueRecord apiReturnValueRecord, TRecord record);

  /// <summary>
  /// Existing records are updated in place, so objects already referenced elsewhere see the new
  /// values; unknown ids get a new record built with the parameterless constructor. The stored
  /// timestamp is then set to the running one, even when no records changed.
  /// </summary>
  private void synchronizationMergeChangedRecords<TRecord, TApiCallReturnValueRecord>(Dictionary<string, TRecord> records, ref DateTime? recordsLastModifiedTime, synchronizationChangedRecords<TApiCallReturnValueRecord> changedRecords, CopyApiReturnValueRecordToRecord<TApiCallReturnValueRecord, TRecord> copyChangedRecordToRecord) where TRecord : class, new() where TApiCallReturnValueRecord : class {
    foreach (var changedRecordKeyValue in changedRecords.changedRecords) {
      TRecord record;
      if (records.TryGetValue(changedRecordKeyValue.Key, out record)) {
        copyChangedRecordToRecord(changedRecordKeyValue.Value, record);
      } else {
        record = new TRecord();
        copyChangedRecordToRecord(changedRecordKeyValue.Value, record);
        records.Add(changedRecordKeyValue.Key, record);
      }
    }
    recordsLastModifiedTime = changedRecords.lastModifiedTime;
  }

  /// <summary>
  /// All seven types are merged in one step after the fetch loop has finished, each into its own
  /// collection and timestamp.
  /// </summary>
  private void synchronizationMergeAllChangedRecords(synchronizationAllChangedRecords changedRecords) {
    synchronizationMergeChangedRecords<RDProduct, ReaderServerApiGetProductDetailsReturnValueProductDetails>(productCollection, ref recordLastModifiedTimes.products, changedRecords.changedProducts, (ReaderServerApiGetProductDetailsReturnValueProductDetails changedRecord, RDProduct record) => {
      record.setFromReturnValue(changedRecord);
    });
    synchronizationMergeChangedRecords<RDBook, ReaderServerApiGetBookDetailsReturnValueBookDetails>(bookCollection, ref recordLastModifiedTimes.books, changedRecords.changedBooks, (ReaderServerApiGetBookDetailsReturnValueBookDetails changedRecord, RDBook record) => {
      record.setFromReturnValue(changedRecord);
    });
    synchronizationMergeChangedRecords<RDBookList, ReaderServerApiGetBookListDetailsReturnValueBookListDetail>(bookListCollection, ref recordLastModifiedTimes.bookLists, changedRecords.changedBookLists, (ReaderServerApiGetBookListDetailsReturnValueBookListDetail changedRecord, RDBookList record) => {
      record.setFromReturnValue(changedRecord);
    });
    synchronizationMergeChangedRecords<RDOwnership, ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail>(ownershipCollection, ref recordLastModifiedTimes.ownerships, changedRecords.changedOwnershipRecords, (ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail changedRecord, RDOwnership record) => {
      record.setFromReturnValue(changedRecord);
    });
    synchronizationMergeChangedRecords<RDPurchase, ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail>(purchaseCollection, ref recordLastModifiedTimes.purchases, changedRecords.changedUserPurchases, (ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail changedRecord, RDPurchase record) => {
      record.setFromReturnValue(changedRecord);
    });
    synchronizationMergeChangedRecords<RDProductList, ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails>(curatedProductListCollection, ref recordLastModifiedTimes.curatedProductLists, changedRecords.changedCuratedProductLists, (ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails changedRecord, RDProductList record) => {
      record.setFromReturnValue(changedRecord);
    });
    synchronizationMergeChangedRecords<RDMarketingSlot, ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails>(marketingSlotCollection, ref recordLastModifiedTimes.marketingSlot, changedRecords.changedMarketingSlots, (ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails changedRecord, RDMarketingSlot record) => {
      record.setFromReturnValue(changedRecord);
    });
  }

  /// <summary>
  /// The fetch runs inside AsyncCoroutine; the result lists are built before merging, so they hold
  /// only ids that already existed locally. Example: a changed existing product p1 and a brand-new
  /// p2 yield changedProducts [p1]; p2 is merged but gets no per-product notification. Book lists,
  /// ownerships, purchases and curated lists are merged without per-record ids.
  /// </summary>
  private IEnumerator synchronizeDataCoroutineEnumerator() {
    // get all the changed records.  loop because getting one record type may result in updated timestamps for other records which show up afterwards
    synchronizationAllChangedRecords changedRecords = new synchronizationAllChangedRecords(this);
    AsyncCoroutine getAllChangedRecordsCoroutine = new AsyncCoroutine(coroutineManager, () => {
      synchronizationGetAllChangedRecords(changedRecords);
    });
    yield return getAllChangedRecordsCoroutine.StartAsyncCoroutine();
    getAllChangedRecordsCoroutine.EndAsyncCoroutine();

    ReaderChangedRecords readerChangedRecords = new ReaderChangedRecords();
    foreach (string productId in changedRecords.changedProducts.changedRecords.Keys) {
      if (productCollection.ContainsKey(productId)) {
        readerChangedRecords.changedProducts.Add(productId);
      }
    }
    foreach (string bookId in changedRecords.changedBooks.changedRecords.Keys) {
      if (bookCollection.ContainsKey(bookId)) {
        readerChangedRecords.changedBooks.Add(bookId);
      }
    }
    foreach (string marketingSlotId in changedRecords.changedMarketingSlots.changedRecords.Keys) {
      if (marketingSlotCollection.ContainsKey(marketingSlotId)) {
        readerChangedRecords.changedMarketingSlots.Add(marketingSlotId);
      }
    }

    // merge all changed records
    synchronizationMergeAllChangedRecords(changedRecords);

    // Yielded last as this coroutine's result.
    yield return readerChangedRecords;
  }

  /// <summary>
  /// Ids of updated records that existed before the merge; updateData passes them on for per-record
  /// notifications.
  /// </summary>
  private class ReaderChangedRecords {
    public List<string> changedProducts = new List<string>();
    public List<string> changedBooks = new List<string>();
    public List<string> changedMarketingSlots = new List<string>();
  }

  /// <summary>
  /// Comparator pattern shared below: if both ids are stored, compare their values; if neither is,
  /// they are equal; otherwise the stored id sorts first. Null names compare as empty strings with
  /// the culture-sensitive CompareTo.
  /// </summary>
  private int compareProductNameByProductId(string productId1, string productId2) {
    if (productCollection.ContainsKey(productId1) && productCollection.ContainsKey(productId2)) {
      string name1 = productCollection[productId1].name ?? String.Empty;
      return name1.CompareTo(productCollection[productId2].name ?? String.Empty);
    } else if (!productCollection.ContainsKey(productId1) && !productCollection.ContainsKey(productId2)) {
      return 0;
    } else {
      return (productCollection.ContainsKey (productId1) ? -1 : 1);
    }
  }

  /// <summary>
  /// Ascending release date, with unknown ids last.
  /// </summary>
  private int compareProductReleaseDateByProductId(string productId1, string productId2) {
    if (productCollection.ContainsKey(productId1) && productCollection.ContainsKey(productId2)) {
      return productCollection[productId1].releaseDate.CompareTo(productCollection[productId2].releaseDate);
    } else if (!productCollection.ContainsKey(productId1) && !productCollection.ContainsKey(productId2)) {
      return 0;
    } else {
      return (productCollection.ContainsKey (productId1) ? -1 : 1);
    }
  }

  private int compareBookNameByBookId(string bookId1, string bookId2) {
    if (bookCollection.ContainsKey(bookId1) && bookCollection.ContainsKey(bookId2)) {
      string name1 = bookCollection[bookId1].name ?? String.Empty;
      return name1.CompareTo(bookCollection[bookId2].name ?? String.Empty);
    } else if (!bookCollection.ContainsKey(bookId1) && !bookCollection.ContainsKey(bookId2)) {
      return 0;
    } else {
      return (bookCollection.ContainsKey (bookId1) ? -1 : 1);
    }
  }

  /// <summary>
  /// Arguments are reversed in the CompareTo so higher read counts sort first; a book without an
  /// installed full revision sorts after one that has it. Example: counts 5 and 2 put the 5 first.
  /// </summary>
  private int compareFullBookBookReadCountByBookId(string bookId1, string bookId2) {
    if (bookCollection.ContainsKey(bookId1) && bookCollection.ContainsKey(bookId2)) {
      if (bookCollection [bookId1].installedFullRevision != null && bookCollection [bookId2].installedFullRevision != null) {
        return bookCollection [bookId2].installedFullRevision.bookReadCount.CompareTo (bookCollection [bookId1].installedFullRevision.bookReadCount);
      } else if (bookCollection [bookId1].installedFullRevision == null && bookCollection [bookId2].installedFullRevision == null) {
        return 0;
      } else {
        return (bookCollection [bookId2].installedFullRevision == null ? -1 : 1);
      }
    } else if (!bookCollection.ContainsKey(bookId1) && !bookCollection.ContainsKey(bookId2)) {
      return 0;
    } else {
      return (bookCollection.ContainsKey (bookId1) ? -1 : 1);
    }
  }

  private int compareSampleBookBookReadCountByBookId(string bookId1, string bookId2) {
    if (bookCollection.ContainsKey(bookId1) && bookCollection.ContainsKey(bookId2)) {
      if (bookCollection [bookId1].installedSampleRevision != null && bookCollection [bookId2].installedSampleRevision != null) {
        return bookCollection [bookId2].installedSampleRevision.bookReadCount.CompareTo (bookCollection [bookId1].installedSampleRevision.bookReadCount);
      } else if (bookCollection [bookId1].installedSampleRevision == null && bookCollection [bookId2].installedSampleRevision == null) {
        return 0;
      } else {
        return (bookCollection [bookId2].installedSampleRevision == null ? -1 : 1);
      }
    } else if (!bookCollection.ContainsKey(bookId1) && !bookCollection.ContainsKey(bookId2)) {
      return 0;
    } else {
      return (bookCollection.ContainsKey (bookId1) ? -1 : 1);
    }
  }

  /// <summary>
  /// Maps products to their books; a null bookId becomes the empty string, which then goes through
  /// the book lookup like any other id.
  /// </summary>
  private int compareSampleBookReadCountByProductId(string productId1, string productId2) {
    if (productCollection.ContainsKey(productId1) && productCollection.ContainsKey(productId2)) {
      string bookId1 = productCollection[productId1].bookId ?? String.Empty;
      string bookId2 = productCollection[productId2].bookId ?? String.Empty;
      return compareSampleBookBookReadCountByBookId(bookId1, bookId2);
    } else if (!productCollection.ContainsKey(productId1) && !productCollection.ContainsKey(productId2)) {
      return 0;
    } else {
      return (productCollection.ContainsKey (productId1) ? -1 : 1);
    }
  }

  /// <summary>
  /// Most recently opened first, using the installed full revision's lastOpenedTime; books without
  /// one go last.
  /// </summary>
  private int compareFullBookLastReadTimeByBookId(string bookId1, string bookId2) {
    if (bookCollection.ContainsKey(bookId1) && bookCollection.ContainsKey(bookId2)) {
      if (bookCollection [bookId1].installedFullRevision != null && bookCollection [bookId2].installedFullRevision != null) {
        return bookCollection [bookId2].installedFullRevision.lastOpenedTime.CompareTo (bookCollection [bookId1].installedFullRevision.lastOpenedTime);
      } else if (bookCollection [bookId1].installedFullRevision == null && bookCollection [bookId2].installedFullRevision == null) {
        return 0;
      } else {
        return (bookCollection [bookId2].installedFullRevision == null ? -1 : 1);
      }
    } else if (!bookCollection.ContainsKey(bookId1) && !bookCollection.ContainsKey(bookId2)) {
      return 0;
    } else {
      return (bookCollection.ContainsKey (bookId1) ? -1 : 1);
    }
  }

  private int compareSampleBookLastReadTimeByBookId(string bookId1, string bookId2) {
    if (bookCollection.ContainsKey(bookId1) && bookCollection.ContainsKey(bookId2)) {
      if (bookCollection [bookId1].installedSampleRevision != null && bookCollection [bookId2].installedSampleRevision != null) {
        return bookCollection [bookId2].installedSampleRevision.lastOpenedTime.CompareTo (bookCollection [bookId1].installedSampleRevision.lastOpenedTime);
      } else if (bookCollection [bookId1].installedSampleRevision == null && bookCollection [bookId2].installedSampleRevision == null) {
        return 0;
      } else {
        return (bookCollection [bookId2].installedSampleRevision == null ? -1 : 1);
      }
    } else if (!bookCollection.ContainsKey(bookId1) && !bookCollection.ContainsKey(bookId2)) {
      return 0;
    } else {
      return (bookCollection.ContainsKey (bookId1) ? -1 : 1);
    }
  }

  private int compareSampleBookLastReadTimeByProductId(string productId1, string productId2) {
    if (productCollection.ContainsKey(productId1) && productCollection.ContainsKey(productId2)) {
      string bookId1 = productCollection[productId1].bookId ?? String.Empty;
      string bookId2 = productCollection[productId2].bookId ?? String.Empty;
      return compareSampleBookLastReadTimeByBookId(bookId1, bookId2);
    } else if (!productCollection.ContainsKey(productId1) && !productCollection.ContainsKey(productId2)) {
      return 0;
    } else {
      return (productCollection.ContainsKey (productId1) ? -1 : 1);
    }
  }

  /// <summary>
  /// Uses the installing revision's start time when present, else the installed one's, and sorts
  /// newest first. Example: download times 09:00 and 11:00 put the 11:00 book first. A book with
  /// neither revision makes the call return 1 when it is the first argument and -1 when it is the
  /// second.
  /// </summary>
  private int compareFullBookStartDownloadTimeByBookId(string bookId1, string bookId2) {
    if (bookCollection.ContainsKey(bookId1) && bookCollection.ContainsKey(bookId2)) {
      DateTime startDownloadTime1;
      if (bookCollection [bookId1].installingFullRevision != null) {
        startDownloadTime1 = bookCollection [bookId1].installingFullRevision.startDownloadTime;
      } else if (bookCollection [bookId1].installedFullRevision != null) {
        startDownloadTime1 = bookCollection [bookId1].installedFullRevision.startDownloadTime;
      } else {
        return 1;
      }
      DateTime startDownloadTime2;
      if (bookCollection [bookId2].installingFullRevision != null) {
        startDownloadTime2 = bookCollection [bookId2].installingFullRevision.startDownloadTime;
      } else if (bookCollection [bookId2].installedFullRevision != null) {
        startDownloadTime2 = bookCollection [bookId2].installedFullRevision.startDownloadTime;
      } else {
        return -1;
      }
      return startDownloadTime2.CompareTo (startDownloadTime1);
    } else if (!bookCollection.ContainsKey(bookId1) && !bookCollection.ContainsKey(bookId2)) {
      return 0;
    } else {
      return (bookCollection.ContainsKey (bookId1) ? -1 : 1);
    }
  }

  private int compareSampleBookStartDownloadTimeByProductId(string productId1, string productId2) {
    if (productCollection.ContainsKey(productId1) && productCollection.ContainsKey(productId2)) {
      string bookId1 = productCollection[productId1].bookId ?? String.Empty;
      string bookId2 = productCollection[productId2].bookId ?? String.Empty;
      return compareSampleBookStartDownloadTimeByBookId(bookId1, bookId2);
    } else if (!productCollection.ContainsKey(productId1) && !productCollection.ContainsKey(productId2)) {
      return 0;
    } else {
      return (productCollection.ContainsKey (productId1) ? -1 : 1);
    }
  }

  /// <summary>
  /// Sample counterpart of the full-book download comparator, reading the sample revision slots
  /// instead.
  /// </summary>
  private int compareSampleBookStartDownloadTimeByBookId(string bookId1, string bookId2) {
    if (bookCollection.ContainsKey(bookId1) && bookCollection.ContainsKey(bookId2)) {
      DateTime startDownloadTime1;
      if (bookCollection [bookId1].installingSampleRevision != null) {
        startDownloadTime1 = bookCollection [bookId1].installingSampleRevision.startDownloadTime;
      } else if (bookCollection [bookId1].installedSampleRevision != null) {
        startDownloadTime1 = bookCollection [bookId1].installedSampleRevision.startDownloadTime;
      } else {
        return 1;
      }
      DateTime startDownloadTime2;
      if (bookCollection [bookId2].installingSampleRevision != null) {
        startDownloadTime2 = bookCollection [bookId2].installingSampleRevision.startDownloadTime;
      } else if (bookCollection [bookId2].installedSampleRevision != null) {
        startDownloadTime2 = bookCollection [bookId2].installedSampleRevision.startDownloadTime;
      } else {
        return -1;
      }
      return startDownloadTime2.CompareTo (startDownloadTime1);
    } else if (!bookCollection.ContainsKey(bookId1) && !bookCollection.ContainsKey(bookId2)) {
      return 0;
    } else {
      return (bookCollection.ContainsKey (bookId1) ? -1 : 1);
    }
  }

  /// <summary>
  /// Orders curated lists by the integer position in their handles; a handle without a position
  /// reads as int.MaxValue and goes last.
  /// </summary>
  private int compareProductListHandleByProductListId(string productListId1, string productListId2) {
    if (curatedProductListCollection.ContainsKey(productListId1) && curatedProductListCollection.ContainsKey(productListId2)) {
      int position1 = getPositionFromHandle(curatedProductListCollection[productListId1].handle);
      int position2 = getPositionFromHandle(curatedProductListCollection[productListId2].handle);
      return position1.CompareTo(position2);
    } else if (!curatedProductListCollection.ContainsKey(productListId1) && !curatedProductListCollection.ContainsKey(productListId2)) {
      return 0;
    } else {
      return (curatedProductListCollection.ContainsKey (productListId1) ? -1 : 1);
    }
  }

  private int compareMarketingSlotHandleByMarketingSlotId(string marketingSlotId1, string marketingSlotId2) {
    if (marketingSlotCollection.ContainsKey(marketingSlotId1) && marketingSlotCollection.ContainsKey(marketingSlotId2)) {
      int position1 = getPositionFromHandle(marketingSlotCollection[marketingSlotId1].handle);
      int position2 = getPositionFromHandle(marketingSlotCollection[marketingSlotId2].handle);
      return position1.CompareTo(position2);
    } else if (!marketingSlotCollection.ContainsKey(marketingSlotId1) && !marketingSlotCollection.ContainsKey(marketingSlotId2)) {
      return 0;
    } else {
      return (marketingSlotCollection.ContainsKey (marketingSlotId1) ? -1 : 1);
    }
  }

  /// <summary>
  /// Split always returns at least one element, so a non-null handle yields its first segment, or
  /// the whole handle when it has no '|'; "A|3" gives "A".
  /// </summary>
  private string getPrefixFromHandle(string handle) {
    if (handle == null) { return null; }
    string[] handleArray = handle.Split ('|');
    if (handleArray.Length >= 1) { return handleArray[0]; }
    return null;
  }

	/// <summary>
	/// Returns the third '|' segment, or null when there are fewer than three;
	/// "PRODUCT_CATEGORY_SHORT|1|x7" gives "x7" and "PRODUCT_CATEGORY_SHORT|1" gives null.
	/// </summary>
	private string getAssociateProductListFromHandle(string handle) {
		if (handle == null) { return null; }
		string[] handleArray = handle.Split ('|');
		if (handleArray.Length >= 3) { return handleArray[2]; }
		return null;
	}

  /// <summary>
  /// Reads the second segment as an integer, for example 4 from "PRODUCT_CATEGORY_FULL|4"; with no
  /// second segment it returns int.MaxValue. Convert.ToInt32 throws FormatException for a
  /// non-numeric segment, which aborts the sort using the comparator.
  /// </summary>
  private int getPositionFromHandle(string handle) {
    if (handle == null) { return int.MaxValue; }
    string[] handleArray = handle.Split ('|');
    if (handleArray.Length >= 2) { return System.Convert.ToInt32(handleArray[1]); }
    return int.MaxValue;
  }

  /// <summary>
  /// A book without a reading level is always shown; otherwise its level must appear in
  /// ReadingLevelFilter.
  /// </summary>
  private bool shouldDisplayProductForReadingLevelFilter(RDBook book) {
    if (book.readingLevel != null) {
      ReadingLevel value = (ReadingLevel)book.readingLevel;
      if (ReadingLevelFilter.IndexOf (value) != -1) {
        return true;
      } else {
        return false;
      }
    } else {
      return true;
    }
  }

	/// <summary>
	/// Computes the screen diagonal in inches from pixel sizes and densities via JNI. Example: 1080
	/// by 1920 pixels at 400 dpi gives 2.7 by 4.8 inches, about 5.5 diagonal, so a phone; 1600 by
	/// 2560 at 320 dpi gives 5 by 8, about 9.4, so a tablet. The local frame is popped in finally
	/// even if a call throws.
	/// </summary>
	private bool isTabletDevice() {
		AndroidJNI.PushLocalFrame(1);
		try {
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				using (AndroidJavaClass displayMetricsClass = new AndroidJavaClass("android.util.DisplayMetrics")) {
					using (AndroidJavaObject displayMetricsObject = new AndroidJavaObject("android.util.DisplayMetrics")) {
						using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
							using (AndroidJavaObject windowManager = currentActivity.Call<AndroidJavaObject>("getWindowManager")) {
								using (AndroidJavaObject display = windowManager.Call<AndroidJavaObject>("getDefaultDisplay")) {
									display.Call("getMetrics", displayMetricsObject);
									int heightPixels = displayMetricsObject.Get<int>("heightPixels");
									int widthPixels = displayMetricsObject.Get<int>("widthPixels");
									float xdpi = displayMetricsObject.Get<float>("xdpi");
									float ydpi = displayMetricsObject.Get<float>("ydpi");

									float widthInInches = (float)widthPixels / xdpi;
									float heightInInches = (float)heightPixels / ydpi;
									float diagonalSizeInInches = widthInInches * widthInInches
										+ heightInInches * heightInInches;
									diagonalSizeInInches = Mathf.Sqrt(diagonalSizeInInches);
									if (diagonalSizeInInches < 6) {
										return false;
									} else {
										return true;
									}
								}
							}
						}
					}
				}
			}
		} finally {
			AndroidJNI.PopLocalFrame(IntPtr.Zero);
		}
	}

}
