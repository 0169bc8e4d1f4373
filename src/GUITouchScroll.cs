/*
 * Draws the whole IMGUI front end of a book store and reader app from one MonoBehaviour: three tab
 * panels (store, library, settings) that slide sideways, the store and library each showing a
 * horizontal cover flow above a vertical grid of product cells, plus a details popup and several
 * modal flows. Start waits for ReaderMain's data, then every OnGUI pass moves the tab groups,
 * draws the menu strips and draws the selected list through DrawStoreUI or DrawLibraryUI. The
 * cover flow and the grid share scroll state, and the public touch handlers move both together
 * using the ratio of their content sizes. Per-product buttons send downloads, reading, purchases
 * and subscription management to readerMain's managers through coroutines, while Update starts
 * image loading into static texture caches. What the user sees (tab, menu tab, popup) is kept in
 * the static appState, which is written to a file before a book opens, read back in Awake, and can
 * also arrive in an Android starting intent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections;
using System.IO;

using UnityEngine;

using LitJson;


/// <summary>
/// Expects MenuScript, HorizontalScroll, VerticalScroll and HeaderUIScript on the same GameObject,
/// which Start fetches with GetComponent, and a scene object named ReaderMain that carries a
/// ReaderMain component.
/// </summary>
public class GUITouchScroll: MonoBehaviour {
  /// <summary>
  /// Highest book API version this build can open. CheckifReaderUpdateisRequired compares a
  /// revision's bookApiVersion against it: a revision at 4 exceeds 3 and triggers the update
  /// prompt, one at 3 or below goes ahead.
  /// </summary>
  const int Current_App_Version = 3;

  /// <summary>
  /// File name, under SplashScript.persistentData, of the JSON snapshot of appState.
  /// InitiateReadBook writes it just before a book launches, and Awake reads it and then deletes
  /// it, so a snapshot restores the UI once and only once.
  /// </summary>
  public static string currentState = "CurrentState.txt";

  /// <summary>
  /// Set while a finger drags the grid (is_Scrolling) or the cover flow (is_Scrolling_CoverFlow).
  /// If the touch count drops to zero while one is set, the touch handlers end the drag and compute
  /// the glide even though no Ended phase was seen.
  /// </summary>
  public static bool is_Scrolling = false;
  public static bool is_Scrolling_CoverFlow = false;

  /// <summary>
  /// Decoded image caches keyed by image URL, filled by downloadAllProductImages and read by every
  /// drawer; a missing key makes the drawer show a placeholder texture instead. Being static, they
  /// outlive this component and are shared by any instance of it.
  /// </summary>
  public static Dictionary<string, Texture2D> coverFlowTexture = new Dictionary<string, Texture2D>();
  public static Dictionary<string, Texture2D> largeThumbnailTexture = new Dictionary<string, Texture2D>();
  public static Dictionary<string, Texture2D> smallThumbnailTexture = new Dictionary<string, Texture2D>();

  // variable declaration for creating group for particular tab
  private  string[] CURATED_LIST_ID_LIBRARY;
  /// <summary>
  /// Tab names for the menu strips, rebuilt on every OnGUI pass by DrawStoreUI and DrawLibraryUI.
  /// OnGUI draws the menu before calling those methods, so on the first pass the arrays are still
  /// null and no menu is drawn.
  /// </summary>
  private  string[] CURATED_LIST_ID_STORE;
  /// <summary>
  /// Horizontal offsets of the store, library and settings groups. MovetheUI slides them between
  /// -width, 0 and width; the visible tab rests at 0 and the others wait off screen on either side.
  /// </summary>
  private float settingGroupX,storeGroupX, LibraryGroupX, width;

  // Boolean variable to know popup is Enable or not.
  public static bool POPUP_ENABLED = false;
  /// <summary>
  /// True only while drawMenuForStore or drawMenuForLibrary is running; changeFontSize reads it to
  /// choose the menu font sizes instead of the grid ones.
  /// </summary>
  public static bool isDrawMenu = false;
  public static bool screenShotEnabled = false;

  /// <summary>
  /// Taken from readerMain in Start. The Pause buttons call stopDownloadBookRevision on it and
  /// InitiateDownloadEnumerator starts downloads through it, so both need Start to have run.
  /// </summary>
  public  ReaderDownloadManager readerDownloadManager;

  // create a object for menuScript class
  public  MenuScript menuScriptObj;

  //object to horizontal script class
  public HorizontalScroll horizontalScrollObj;

  //object to vertical class
  public VerticalScroll verticalScrollObj;

  //header object
  public HeaderUIScript headerObj;

  ///////////////////Modal Popup Script variable//////////////////////
  public static bool buybuttonclickflag=false;
  /// <summary>
  /// Steps of the buy-popup chain: buybuttonclickflag raises firstflag, the Buy button of
  /// FirstPopUp raises secondflag, and Login in SecondPopup raises thirdflag. While a higher step
  /// is open the lower popups are drawn with GUI.enabled false, so only the top one takes input.
  /// </summary>
  public static bool firstflag=false, secondflag=false,thirdflag=false;
  /// <summary>
  /// Set by touchStats when a touch moves and cleared when a new touch begins. The grid cells and
  /// the store cover flow ignore a press while it is set, so a drag that ends over a cell does not
  /// open that cell's popup.
  /// </summary>
  bool isSwipped=false;
  /// <summary>
  /// Serializable snapshot of what the user sees: view, selected menu tab, selected cover-flow
  /// index and popup target. The drawers update it as the user acts, ConstructSignature turns it
  /// into JSON, and DisplayUI replaces it from a file or an intent. The purchase and subscription
  /// delegates return this field so those managers always read the current snapshot.
  /// </summary>
  public static AppState appState = new AppState();

  public GUIStyle multiLineTextStyle,firststyle,box1style,box2style,box3style,ButtonStyle,textStyle,passwordStyle;
  //user Account page texture
  public Texture2D UserAccountU,UserAccountD,HelpSupportU,HelpSupportD,BlueBG,RedButtonU,RedButtonH,Help_ico_texture,User_Account_ico_texture;
  /// <summary>
  /// Textures currently shown for the settings header and its two tab buttons. The User Account and
  /// Help buttons in DrawSettingUI swap them between their up, down and red variants so the pressed
  /// tab looks selected.
  /// </summary>
  public static Texture2D RedButton,UserAccount,HelpSupport;
  public GUIStyle tutorialbtn;

  /// <summary>
  /// Buffers for the text fields of SecondPopup and thirdPopUp. IMGUI text fields keep no value of
  /// their own, so the string returned on each pass is written back here; every field is capped at
  /// 25 characters.
  /// </summary>
  string username = string.Empty;
  string password= string.Empty;
  string FirstName =string.Empty;
  string LastName = string.Empty;
  string Country = string.Empty;
  string BirthDate = String.Empty;

  //setting
  string settingTextHelp = "Help / Support";
  /// <summary>
  /// Labels of the two settings buttons. They double as the values of setting_btn_state, which
  /// DrawSettingUI compares against them to choose the right-hand panel.
  /// </summary>
  string settingTextUser = "User Account";
  string settingTextTest = "Test";

  /// <summary>
  /// Text colour for cell titles. The grid drawers set its first three components to 0.4, 0.4 and
  /// 0.8 for every cell before assigning it as a label colour; the fourth component keeps the alpha
  /// it was initialised with from Color.blue.
  /// </summary>
  public Vector4 BlueColor = Color.blue;
  /////////////////////Popup variable//////////////////////////////
  bool isPopUpForBook;
  string idForPopUp;
  /// <summary>
  /// The tab that was showing before the current switch: "store", "library" or "settings".
  /// drawHeader sets it when a tab button is pressed, and MovetheUI uses it to decide which group
  /// slides out and in which direction.
  /// </summary>
  public string previousTabselected;
  public static string personalizationpath="auracle_book_engine_personalization_to_load_path";
  /// <summary>
  /// showMainScene decides GUI.enabled for the tab contents, so the grid, cover flow and menus stop
  /// reacting while a popup is open; popup_des does the same for the details popup's own controls.
  /// Space and P in Update toggle them from a keyboard.
  /// </summary>
  public static bool showMainScene = true, popup_des = true, modalPopupsEnabled = false;
  /// <summary>
  /// customFontSize is chosen by changeFontSize from the orientation and whether a menu strip is
  /// being drawn.
  /// </summary>
  public static int customFontSize = 10,sortType = 5;
  /// <summary>
  /// Selected tab of each menu strip. It is copied into appState.selectedTabIndex when chosen and
  /// restored from it by DisplayUI. DrawStoreUI and DrawLibraryUI use it to index the displayed
  /// list ids, and an out-of-range value is caught there and logged, leaving the tab empty.
  /// </summary>
  public static int menuIndexForStore = 0;
  public static int menuIndexForLibrary = 0;

  /// <summary>
  /// Filled outside this class and turned into the library_books array by getLibraryInfo.
  /// </summary>
  public static List<int> library_index_list = new List<int>();
  public static int initCount = 0;
  public static bool debug = false;
  public static bool isEnded = false;

  ////////////////// Variables for Physics/ touchEvents //////////////////////////
  public float startingPos, endPos;
  /// <summary>
  /// Vertical-drag bookkeeping for touchStats: where and when the touch started and ended, whether
  /// the release glide is running, and the glide speed in pixels per second. The _CoverFlow set
  /// below does the same for the horizontal drag. A nonzero speed in one set makes the other
  /// handler return early, so only one direction glides at a time.
  /// </summary>
  public float startTime, endTime;
  public bool inertia;
  public float speed;
  public float startingPos_CoverFlow, endPos_CoverFlow;
  public float startTime_CoverFlow, endTime_CoverFlow;
  public bool inertia_CoverFlow;
  public float speed_CoverFlow;
  /// <summary>
  /// Cover-flow content width divided by grid content height, recomputed at the start of each touch
  /// handler. It converts a move in one view into the matching move in the other: with a 3000-pixel
  /// strip over a 1500-pixel grid the ratio is 2, so 100 pixels of strip scroll move the grid by
  /// 50.
  /// </summary>
  private float Hor_Ver_scroll_ratio;
  /////////////////////////////////////////////////////////////////

  //bookdata path key, this variable will be loaded in Reader script
  public static string bookdatapath;

  public static int[] library_books;


  /// <summary>
  /// scrollPosition1 scrolls the grid and is shared by the store and library grids;
  /// scrollPosition_lib scrolls the library cover flow.
  /// </summary>
  public Vector2 scrollPosition1, scrollPosition_lib;
  /// <summary>
  /// Scroll offset of the store cover flow. adjustCoverFlowSrcollPosition moves it to the product
  /// tapped in the grid, and the touch handlers move it in step with the grid.
  /// </summary>
  public Vector2 scrollPosition;
  /// <summary>
  /// Scroll offset of the popup description. Closing the popup resets it to zero, and a touch drag
  /// while the popup is open adds the finger's vertical movement to its y.
  /// </summary>
  public Vector2 scrollPosition_ver;
  /// <summary>
  /// Row and column pitch used by TouchToRowIndex and TouchToRowIndexHorizontal to turn a touch
  /// position into an index.
  /// </summary>
  public Vector2 rowSize;
  public float x, y;
  public int countn1;
  public bool drawButton = false;
  /// <summary>
  /// Row under the finger when a touch begins, from TouchToRowIndex; set back to -1 as soon as the
  /// touch moves.
  /// </summary>
  public int selected = -1;

  public float scrollVelocity, scrollVelocityLibrary;

  public float timeTouchPhaseEnded;
  public float previousDelta;
  public float inertiaDuration;
  /// <summary>
  /// Position in the store cover flow of the last item tapped, and the row and column of the last
  /// grid cell tapped.
  /// </summary>
  public int SelectedArrayIndex,SelectedArrayRowIndex, SelectedArrayColIndex;

  /// <summary>
  /// Visible frames of the store and library scroll views, stored by the drawers on each pass and
  /// read by the touch handlers to test whether a touch falls inside. drawVerticalTextScroll also
  /// stores the popup's description frame in rScrollFrame while the popup draws.
  /// </summary>
  public static Rect rScrollFrame, rScrollFrame_lib;
  public int cnt;
  public float startPos;
  public int count1;
  private int eleCount;
  /// <summary>
  /// Maps a grid cell [row, column] to the position of its item in the current list; rebuilt by
  /// getValsIn2DArray on every grid draw.
  /// </summary>
  public static int[,] horArray;
  /// <summary>
  /// Position in the current list of the last item tapped in the grid or in a cover flow.
  /// </summary>
  public static int indexClickedOn;

  //variable to contains nea sorted bookdata
  public static string[] newSortedIndex;
  /// <summary>
  /// Cover-flow item nearest the current scroll offset, recomputed while a cover flow draws.
  /// adjustCoverFlowSrcollPosition measures from it, and the grid copies it into
  /// appState.selectedIndex.
  /// </summary>
  private int indexofBtn;

  private static int eleCounts = 0;
  public GUIStyle emptyStyle;
  //multiple line text and short desc
  public string[] multipleLines;
  /// <summary>
  /// Wrapped lines of the cell description being drawn; each grid cell overwrites it before drawing
  /// its own text.
  /// </summary>
  public string[] multipleLine_Short_Desc;

  /// <summary>
  /// Last horizontal drag step applied to each cover flow. isHorTouch and isVerTouch mark which
  /// direction owns the current touch, so the handler for the other direction returns early.
  /// </summary>
  public static float scrollAmt = 0f;
  public static float scrollAmt_lib = 0f;
  public static bool isHorTouch = false;
  public static bool isVerTouch = false;

  /// <summary>
  /// Fixed US-English culture, so the "C" format in GetProductPriceString gives dollar amounts
  /// whatever the device locale; a price of 2.99 becomes $2.99.
  /// </summary>
  readonly System.IFormatProvider usdCurrencyFormatProvider = new System.Globalization.CultureInfo("en-US");

  /// <summary>
  /// Shared style instances, created once and mutated in place by the drawers on every pass. A
  /// property set while drawing one cell stays set for the next cell until something changes it
  /// again.
  /// </summary>
  readonly GUIStyle labelStyle = new GUIStyle();
  readonly GUIStyle labelStyle_shortDescp = new GUIStyle();
  readonly GUIStyle GreenBtnStyle = new GUIStyle();
  readonly GUIStyle GreyBtnStyle = new GUIStyle();
  readonly GUIStyle RedBtnStyle = new GUIStyle();
  readonly GUIStyle BlueBtnStyle = new GUIStyle();
  readonly GUIStyle GroupBoxStyle = new GUIStyle();
  readonly GUIStyle iconBtn = new GUIStyle();
  readonly GUIStyle topTextureStyle = new GUIStyle();
  readonly GUIStyle topTextureBorderStyle = new GUIStyle();
  readonly GUIStyle loadingTextureStyle = new GUIStyle();
  readonly GUIStyle loadingTextureStyle_blue = new GUIStyle();

  /// <summary>
  /// Button label formats indexed by PurchaseButtonStates; {0} receives the price string. The grid
  /// set shows just the price, the popup set adds "Buy for".
  /// </summary>
  string[] purchaseButtonLabelsGrid;
  string[] purchaseButtonLabelsDetailsPopup;

  /// <summary>
  /// One button style per PurchaseButtonStates value, sized by NUM_STATES;
  /// initializeStyleForStoreAndLibrary fills every slot on each OnGUI pass.
  /// </summary>
  readonly GUIStyle[] purchaseButtonStylesGrid = new GUIStyle[(int) PurchaseButtonStates.NUM_STATES];

  // UI Scale Variables
  public int[]menuObjectLength = new int[7];

  int avg = Screen.width / 6;

  //variable to help in moving left/right tabs
  float speedToSwitchBetweenTabs = 1000f;
  GUIStyle testSectionUnselected;
  GUIStyle testSectionSelected;
  Vector2 testSectionScrollViewPosition;

  /// <summary>
  /// The ReaderMain component found by name in Start. Nearly all data and managers are reached
  /// through it, so the drawers and coroutines depend on Start having run.
  /// </summary>
  public static ReaderMain readerMain;

  /// <summary>
  /// Handle of the recurring subscription expiration check. Null means no check is running, and
  /// disposing the handle stops it. Start, OnEnable and OnApplicationFocus start a check only while
  /// it is null; OnDisable and loss of focus dispose it and clear it.
  /// </summary>
  IDisposable recurringSubscriptionExpirationUpdateAndCheckHandle = null;

  /// <summary>
  /// Set by a tab button press and cleared when MovetheUI clamps a group at its resting place;
  /// drawHeader accepts a new tab switch only while it is false, so a slide cannot be interrupted.
  /// </summary>
  bool movefinished = false;
  /// <summary>
  /// Set at the end of Start. OnEnable and OnApplicationFocus check it so they never start the
  /// subscription check before readerMain exists.
  /// </summary>
  bool startCompleted = false;
  /// <summary>
  /// True while downloadAllProductImages is running, which keeps Update from starting a second
  /// copy.
  /// </summary>
  bool isImageDownloading;

  /// <summary>
  /// Which settings panel is shown: it holds settingTextUser or settingTextHelp.
  /// </summary>
  string setting_btn_state;

  /// <summary>
  /// Labels of the subscription management button, short in the grid and long in the details popup.
  /// </summary>
  const string subscriptionManagementButtonLabelGrid = "Manage";
  const string subscriptionManagementButtonLabelDetailsPopup = "Manage Subscription";

  /// <summary>
  /// States of a purchase button. Each value indexes the label and style arrays, and NUM_STATES is
  /// their length, so a new state needs a new entry in every one of them.
  /// </summary>
  private enum PurchaseButtonStates {
    BUY = 0,
    INITIATING_PURCHASE = 1,
    PENDING = 2,
    VERIFYING = 3,
    CANCELING_PURCHASE = 4,
    NUM_STATES = 5
  }

  /// <summary>
  /// Runs as a coroutine: the setup before the yield happens in the first frame, the rest only
  /// after readerMain.waitForReaderDataToLoad completes. OnGUI keeps running in the meantime, so
  /// DrawStoreUI and DrawLibraryUI check readerMain and its collections before drawing.
  /// </summary>
  IEnumerator Start () {
    GameObject readerMainGameObject = GameObject.Find("ReaderMain");
    // GameObject.Find returns null when no object named ReaderMain exists, so the next call would
    // throw; the scene must contain it.
    readerMain = readerMainGameObject.GetComponent<ReaderMain>();
    readerDownloadManager = readerMain.readerDownloadManager;

    firstflag = false;
    secondflag = false;
    thirdflag = false;
    movefinished = false;
    loadSettingsTexture();
    RedButton = RedButtonU;
    UserAccount = UserAccountD;
    HelpSupport = HelpSupportU;

    // Tabs start with the store showing at 0 and the library and settings parked off the right
    // edge.
    width = Screen.width;
    buybuttonclickflag = false;
    storeGroupX = 0;
    settingGroupX = width;
    LibraryGroupX = width;
    isSwipped = false;
    // Slide speed of the tab groups in pixels per second; MovetheUI scales it by Time.deltaTime.
    speedToSwitchBetweenTabs = 1000f;
    // initialise the object of menuScript
    menuScriptObj = GetComponent<MenuScript>();
    //initialise an object of horizontal class
    horizontalScrollObj = GetComponent<HorizontalScroll>();
    // initialise an object of vertical class
    verticalScrollObj = GetComponent<VerticalScroll>();
    // initialise an object of headerScript class
    headerObj = GetComponent<HeaderUIScript>();
    loadModalPopUpTextures();
    setting_btn_state = settingTextUser;
    // Label formats per purchase state, in PurchaseButtonStates order; the first two entries carry
    // the price through {0}.
    purchaseButtonLabelsGrid = new string[]
                               {
      "{0}",
      "{0}",
      "Confirming",
      "Verifying",
      "Canceling"
                               };
    purchaseButtonLabelsDetailsPopup = new string[]
                                       {
      "Buy for {0}",
      "Buy for {0}",
      "Confirming Purchase",
      "Verifying Purchase",
      "Canceling Purchase"
                                       };

    // Everything below needs the loaded reader data, so it waits here.
    yield return readerMain.waitForReaderDataToLoad();

    // A state passed in by the Android intent is applied after any state restored in Awake, so it
    // takes precedence.
    SetAppStateFromAndroidStartingIntent();

    // The null check keeps the recurring check from running twice if OnEnable or
    // OnApplicationFocus has already started one.
    if (recurringSubscriptionExpirationUpdateAndCheckHandle == null) {
      recurringSubscriptionExpirationUpdateAndCheckHandle =
        readerMain.purchaseManager.StartRecurringSubscriptionExpirationUpdateAndCheck(
          delegate () {
        // Returns the static field at call time, so the check always sees the latest snapshot even
        // after DisplayUI replaces the object.
        return appState;
      });
    }

    startCompleted = true;
  }

  /// <summary>
  /// Keyboard toggles for testing, then starts image loading when the cover-flow cache is short of
  /// images.
  /// </summary>
  void Update() {
    // for testing mainScene ON/OFF
    if (Input.GetKeyDown("space")) {
      if(showMainScene) {
        showMainScene = false;
      }
      else {
        showMainScene = true;
      }
    }
    //for desctiption textArea in popup
    if (Input.GetKeyDown("p")) {
      if(popup_des) {
        popup_des = false;
      }
      else {
        popup_des = true;
      }
    }

    // Uses the third displayed product list (index 2) as the set of images to load; with fewer
    // than three lists nothing starts from here. Loading starts when the cover-flow cache holds
    // fewer entries than that list has products and no load is running.
    if (readerMain != null &&
        !isImageDownloading &&
        readerMain.readerData.displayShortProductListCollection.Count > 2) {
      int noOfProducts = readerMain.readerData.productListCollection[ readerMain.readerData.displayShortProductListCollection[2]].productIds.Length;
      if (coverFlowTexture.Count < noOfProducts ||
          coverFlowTexture.Count < noOfProducts ||
          coverFlowTexture.Count < noOfProducts) {
        // StartCoroutine runs the coroutine up to its first yield at once, so isImageDownloading
        // is already true when Update returns and the next frame will not start a duplicate.
        StartCoroutine(downloadAllProductImages(readerMain.readerData.productListCollection[ readerMain.readerData.displayShortProductListCollection[2] ].productIds));
      }
    }
  }

  //function to load user account page texture
  void loadSettingsTexture() {
    // Loads the settings textures from Resources; a missing asset gives null, and only RedButton
    // has a fallback in DrawSettingUI.
    HelpSupportU = (Texture2D)Resources.Load("Settings_UI/HelpSupportUP");
    HelpSupportD = (Texture2D)Resources.Load("Settings_UI/HelpSupportDown");
    BlueBG = (Texture2D)Resources.Load("Settings_UI/BlueBG");
    RedButtonU = (Texture2D)Resources.Load("Settings_UI/HelpSupport_Red");
    RedButtonH = (Texture2D)Resources.Load("Settings_UI/HelpSupport_Red");
    UserAccountD = (Texture2D)Resources.Load("Settings_UI/UseAccountDown");
    UserAccountU = (Texture2D)Resources.Load("Settings_UI/UseAccountUp");
    User_Account_ico_texture = (Texture2D)Resources.Load("Settings_UI/User_Account_ico");
    Help_ico_texture = (Texture2D)Resources.Load("Settings_UI/Help_ico");
    UserAccount = UserAccountD;
  }

  void loadModalPopUpTextures() {
    // Adds backgrounds, font size and alignment to the inspector-assigned styles used by
    // FirstPopUp, SecondPopup and thirdPopUp.
    box1style.normal.background = (Texture2D)Resources.Load("modal_popup/pop up bg_1");
    box2style.normal.background = (Texture2D)Resources.Load("modal_popup/pop up bg_ws_1");
    box3style.normal.background = (Texture2D)Resources.Load("modal_popup/pop up bg_ws_1");
    ButtonStyle.normal.background = (Texture2D)Resources.Load("modal_popup/btn1_1");
    ButtonStyle.active.background = (Texture2D)Resources.Load("modal_popup/btn1_2");
    ButtonStyle.fontSize = 20;
    ButtonStyle.fontStyle = FontStyle.Bold;
    ButtonStyle.alignment = TextAnchor.MiddleCenter;
    textStyle.fontSize = 20;
    textStyle.fontStyle = FontStyle.Bold;
    passwordStyle.normal.background = (Texture2D)Resources.Load("modal_popup/PASSWORD");
  }

  //------------------------------------- MAIN UI STARTS -------------------------------------
  void OnGUI()
  {
    // Styles are refreshed before anything draws, because they take their textures from
    // VerticalScroll statics.
    initializeStyleForStoreAndLibrary();
    //Move the tab groups
    MovetheUI();
    // Each tab draws inside a full-screen group offset by its X value, so moving the value slides
    // everything in the group; positions inside are relative to the group.
    GUI.BeginGroup(new Rect(storeGroupX, 0, Screen.width, Screen.height));
    // The menu strip draws before DrawStoreUI rebuilds the tab names, so it shows the names from
    // the previous pass.
    if(HorizontalScroll.isHorLoadingDone && CURATED_LIST_ID_STORE!=null && CURATED_LIST_ID_STORE.Length > 0) {
      drawMenuForStore(menuScriptObj.menuBtnRect, CURATED_LIST_ID_STORE);
    }
    DrawStoreUI();
    GUI.EndGroup();
    // library
    GUI.BeginGroup(new Rect(LibraryGroupX, 0, Screen.width, Screen.height));
    if(HorizontalScroll.isHorLoadingDone && CURATED_LIST_ID_LIBRARY!=null && CURATED_LIST_ID_LIBRARY.Length > 0) {
      drawMenuForLibrary(menuScriptObj.menuBtnRect, CURATED_LIST_ID_LIBRARY);
    }
    DrawLibraryUI();
    GUI.EndGroup();
    //setting
    GUI.BeginGroup(new Rect(settingGroupX, 0, Screen.width, Screen.height));
    DrawSettingUI();
    GUI.EndGroup();

    // On Android the back key arrives as KeyCode.Escape, so pressing back quits the app.
    if(Input.GetKeyDown(KeyCode.Escape))
    {
      Application.Quit();
    }
  }

  /// <summary>
  /// Called on every OnGUI event, so each call moves groups by speedToSwitchBetweenTabs times
  /// Time.deltaTime: at 1000 pixels per second and 60 frames per second that is about 16.7 pixels.
  /// Each branch moves the incoming group toward 0 and the outgoing one toward plus or minus width,
  /// then sets the exact value once it has passed the target.
  /// </summary>
  void MovetheUI()
  {
    //when storetab is selected settingUi and library moves position according to previous row
    if(GlobalVariables.storeSceneEnabled) {
      // The store comes in from the left; it sits at -width whenever the library or settings was
      // showing.
      if(storeGroupX <0) {
        storeGroupX = storeGroupX+speedToSwitchBetweenTabs* Time.deltaTime;
      }
      else {
        movefinished = false;
        storeGroupX = 0;
      }
      // Coming from the library, the library slides right to width; coming from settings, settings
      // slides right instead.
      if(previousTabselected == "library") {
        if(LibraryGroupX < width) {
          LibraryGroupX = LibraryGroupX +speedToSwitchBetweenTabs* Time.deltaTime;
        }
        else {
          LibraryGroupX = width;
          storeGroupX = 0;
          movefinished = false;
        }
      }
      else {
        if(settingGroupX < width) {
          settingGroupX = settingGroupX +speedToSwitchBetweenTabs* Time.deltaTime;
        }
        else {
          storeGroupX = 0;
          settingGroupX = width;
          movefinished = false;
        }
      }
    }else if(GlobalVariables.librarySceneEnabled) {
      //when library tab selected settingUi and storeUI moves positon according to previous row
      if(previousTabselected == "settings") {
        // From settings the library comes in from the left, where drawHeader parked it at -width;
        // from the store it comes in from the right edge.
        if (LibraryGroupX < 0) {
          LibraryGroupX = LibraryGroupX +speedToSwitchBetweenTabs* Time.deltaTime;
        }
        else {
          LibraryGroupX = 0;
          movefinished = false;
        }
      }
      else {
        if (LibraryGroupX >0) {
          LibraryGroupX = LibraryGroupX -speedToSwitchBetweenTabs* Time.deltaTime;
        }
        else {
          LibraryGroupX = 0;
          // Once the library is in place the store is parked off the left edge.
          storeGroupX = -width;
          movefinished = false;
        }
      }

      // library scene selected means settingscene and storeScene starts moving gradually
      if(previousTabselected == "settings") {
        // Settings leaves to the right in both cases; the store leaves to the left only when it
        // was the previous tab.
        if (settingGroupX < width) {
          settingGroupX = settingGroupX +speedToSwitchBetweenTabs* Time.deltaTime;
        }
        else {
          settingGroupX = width;
        }
      }
      else {
        if(storeGroupX > -width) {
          storeGroupX = storeGroupX -speedToSwitchBetweenTabs* Time.deltaTime;
        }
        else {
          storeGroupX = -width;
        }
        if (settingGroupX < width) {
          settingGroupX = settingGroupX +speedToSwitchBetweenTabs* Time.deltaTime;
        }
        else {
          settingGroupX = width;
        }
      }
    }else if(GlobalVariables.settingsSceneEnabled) {
      // Settings always comes in from the right, and the previous tab slides out to the left.
      if(settingGroupX >0) {
        settingGroupX = settingGroupX -speedToSwitchBetweenTabs* Time.deltaTime;
      }
      else {
        settingGroupX = 0;
        movefinished = false;
      }

      if(previousTabselected == "store") {
        if (storeGroupX > -width) {
          storeGroupX = storeGroupX -speedToSwitchBetweenTabs* Time.deltaTime;
        }
        else {
          storeGroupX = -width;
          movefinished = false;
          settingGroupX = 0;
        }
      }
      else {
        if(LibraryGroupX > -width) {
          LibraryGroupX = LibraryGroupX -speedToSwitchBetweenTabs* Time.deltaTime;
        }
        else {
          LibraryGroupX = -width;
          movefinished = false;
          settingGroupX = 0;
        }
      }
    }
  }

  /// <summary>
  /// Draws the settings tab in group-relative coordinates: a blue column with the two tab buttons
  /// on the left and the chosen panel on the right.
  /// </summary>
  void DrawSettingUI() {
    if(showMainScene) {
      GUI.enabled = true;
    }
    else {
      GUI.enabled = false;
    }
    // The Custom_Font styles have no background, so buttons drawn with them show only their text
    // over the textures drawn just before.
    GUIStyle Custom_Font = new GUIStyle ();
    GUIStyle temp = new GUIStyle();
    GUIStyle Custom_Font_red = new GUIStyle ();
    if(MenuScript.groupfontobj != null) {
      Custom_Font.font = MenuScript.groupfontobj;
      Custom_Font.font.material = MenuScript.groupfontobj.material;
      Custom_Font_red.font = MenuScript.groupfontobj;
      Custom_Font_red.font.material = MenuScript.groupfontobj.material;
    }
    temp.normal.background = User_Account_ico_texture;

    Custom_Font.normal.textColor = Color.white;
    Custom_Font.alignment = TextAnchor.MiddleCenter;

    Custom_Font_red.normal.textColor = Color.red;
    Custom_Font_red.alignment = TextAnchor.MiddleCenter;

    // Layout of the right-hand panel: rows start at y 150 and step by 50, each 30 high, at x 300
    // with width Screen.width minus 310; on a 1280-wide screen that width is 970.
    int posY = 80;
    int groupBoxWidth = 260;
    int groupPosX = 300;
    int groupPosY = 150;
    int groupPosXwidth = Screen.width-groupBoxWidth-50;
    int posYheight = 30;
    int offset_height = 50;

    int textWidth = 300;
    int xPos_Btn = (groupPosXwidth - textWidth)/2;
    // The column background runs from y 80 to 25 pixels short of Screen.height minus the header
    // height.
    GUI.DrawTexture(ScaleRect.scaledRect(22, posY, groupBoxWidth+7, Screen.height-HeaderUIScript.headerHeight-25), BlueBG);
    GUI.DrawTexture(ScaleRect.scaledRect(25,posY,groupBoxWidth,50), UserAccount);
    GUI.Label(ScaleRect.scaledRect(35, posY + 10,User_Account_ico_texture.width,User_Account_ico_texture.height), string.Empty, temp);

    GUI.DrawTexture(ScaleRect.scaledRect(25,130,groupBoxWidth,50), HelpSupport);
    temp.normal.background = Help_ico_texture;
    GUI.Label(ScaleRect.scaledRect(35, 140,Help_ico_texture.width,Help_ico_texture.height), string.Empty, temp);

    // These buttons lie over the textures drawn above; a press swaps which texture looks pressed
    // and switches the right-hand panel.
    if(GUI.Button(ScaleRect.scaledRect(25,posY,groupBoxWidth,50), settingTextUser, Custom_Font))
    {
      UserAccount = UserAccountD;
      HelpSupport = HelpSupportU;
      RedButton = RedButtonU;
      setting_btn_state = settingTextUser;
    }
    if(GUI.Button(ScaleRect.scaledRect(25,132,groupBoxWidth,50), settingTextHelp, Custom_Font))
    {
      UserAccount = UserAccountU;
      HelpSupport = HelpSupportD;
      setting_btn_state = settingTextHelp;
      RedButton = RedButtonH;
    }

    // RedButton is null only when its Resources asset failed to load; a plain labelled Box stands
    // in for it.
    if(RedButton != null) {
      GUI.DrawTexture(ScaleRect.scaledRect(300, posY, Screen.width-groupBoxWidth-50, 50), RedButton);
      GUI.Label(ScaleRect.scaledRect(300, 80, 200 ,51), setting_btn_state, Custom_Font);
    }else {
      GUI.Box(ScaleRect.scaledRect(300, 80, 450 ,51), "Test");
    }

    // User panel: the id row and Factory Reset always show. Account actions need a session, and
    // which pair is offered depends on whether the user is anonymous.
    if(setting_btn_state == settingTextUser) {
      GUI.Box(ScaleRect.scaledRect(groupPosX, groupPosY, groupPosXwidth, posYheight), "User ID : "+ readerMain.readerData.user.userId);

      if(GUI.Button(ScaleRect.scaledRect(groupPosX, groupPosY+offset_height, groupPosXwidth, posYheight), "Factory Reset")) {
        // The reset runs as a detached coroutine wrapped by readerUiExceptionHandler with a
        // description of the action; this OnGUI pass does not wait for it.
        readerMain.readerUiExceptionHandler.HandleExceptions(factoryReset(), "resetting the application").Detach();
      }

      if(readerMain.readerData.user.sessionId != null) {
        if(readerMain.readerData.user.userType == UserType.ANONYMOUS) {
          if(GUI.Button(ScaleRect.scaledRect(groupPosX, groupPosY+offset_height*2, groupPosXwidth, posYheight), "Register Account")) {
            readerMain.readerUserManager.registerUser();
          }

          if(GUI.Button(ScaleRect.scaledRect(groupPosX, groupPosY+offset_height*3, groupPosXwidth, posYheight), "Log In Account")) {
            readerMain.readerUserManager.loginUser(false);
          }
        }else {
          if(GUI.Button(ScaleRect.scaledRect(groupPosX, groupPosY+offset_height*2, groupPosXwidth, posYheight), "Change Password")) {
            readerMain.readerUserManager.changePassword();
          }
          if(GUI.Button(ScaleRect.scaledRect(groupPosX, groupPosY+offset_height*3, groupPosXwidth, posYheight), "Log out")) {
            // userLogout runs as a coroutine on this component, so StopAllCoroutines in OnDestroy
            // would end it.
            StartCoroutine(userLogout());
          }
        }
      }
    }

    // Help panel: a prompt and a button that opens the support contact form in the browser,
    // passing the app name as the product parameter.
    if(setting_btn_state == settingTextHelp) {
      GUI.Label(ScaleRect.scaledRect(groupPosX, groupPosY, groupPosXwidth, posYheight), "Please press the button below to submit your help request",Custom_Font_red);
      if(GUI.Button(ScaleRect.scaledRect(groupPosX, groupPosY + posYheight, groupPosXwidth, posYheight), "Submit Request")) {
        string appName = "Auracle for Android";
        Application.OpenURL("http://www.bookstore.example/contact_general_form.php?type=support&product=" + appName);
      }
    }
  }

  void drawMenu() {
  }

  /// <summary>
  /// Asks for confirmation, then runs readerMain.factoryReset while an indeterminate progress popup
  /// shows; answering No ends the coroutine with nothing changed.
  /// </summary>
  IEnumerator factoryReset() {
    ModalYesNoConfirmationPopup confirmPopup = new ModalYesNoConfirmationPopup(
      readerMain.modalPopupManager, "Factory Reset",
      "Are you sure you want to reset the app? \n\n"
      + "If you haven't registered your account with us, you will lose "
      + "all your purchases.\n\n"
      + "In addition you will have to download all your books again.",
      "Yes", "No");
    yield return confirmPopup.UnityCoroutine;
    if(confirmPopup.GetConfirmationResult() ==
       ModalYesNoConfirmationPopup.ConfirmationResult.YES) {
      ModalIndeterminateProgressPopup indeterminateProgressPopup =
        new ModalIndeterminateProgressPopup(readerMain.coroutineManager,
                                            readerMain.modalPopupManager,
                                            "Resetting The Application",
                                            "Please wait");
      // The using block closes the progress popup when the wait ends, even if an exception leaves
      // the block.
      using(indeterminateProgressPopup.DisplayPopup()) {
        ImprovedCoroutine factoryResetCoroutine = readerMain.factoryReset();
        yield return factoryResetCoroutine.UnityCoroutine;
        factoryResetCoroutine.CheckForException();
      }
    }
  }

  /// <summary>
  /// Same shape as factoryReset with log-out wording: after confirmation it runs
  /// readerMain.factoryReset under a Logging Out progress popup.
  /// </summary>
  IEnumerator userLogout() {
    ModalYesNoConfirmationPopup confirmPopup = new ModalYesNoConfirmationPopup(
      readerMain.modalPopupManager, "Log out",
      "Are you sure you want to log out?",
      "Yes", "No");
    yield return confirmPopup.UnityCoroutine;
    if(confirmPopup.GetConfirmationResult() ==
       ModalYesNoConfirmationPopup.ConfirmationResult.YES) {
      ModalIndeterminateProgressPopup indeterminateProgressPopup =
        new ModalIndeterminateProgressPopup(readerMain.coroutineManager,
                                            readerMain.modalPopupManager,
                                            "Logging Out",
                                            "Please wait");
      using(indeterminateProgressPopup.DisplayPopup()) {
        ImprovedCoroutine factoryResetCoroutine = readerMain.factoryReset();
        yield return factoryResetCoroutine.UnityCoroutine;
        factoryResetCoroutine.CheckForException();
      }
    }
  }

  /// <summary>
  /// Four fixed sizes: menu text is 10 in portrait and 25 in landscape, other text 5 in portrait
  /// and 15 in landscape.
  /// </summary>
  public void changeFontSize() {
    if(isDrawMenu) {
      if(VerticalScroll.isPortrait) {
        customFontSize = 10;
      }else {
        customFontSize = 25;
      }
    }else {
      if(VerticalScroll.isPortrait) {
        customFontSize = 5;
      }
      else {
        customFontSize = 15;
      }
    }
  }

  /// <summary>
  /// Cuts wrapped description lines to four: the first three unchanged, the fourth replaced by its
  /// first word and "...". Needs at least four lines, which its callers ensure by calling it only
  /// when there are more than three; lines after the fourth are dropped. Example: " a b", " c d", "
  /// e f", " g h", " i" become " a b", " c d", " e f", " g...".
  /// </summary>
  public string[] stringToFormat(string[] tempDesc) {
    string[] newtempDesc = new string[4];
    for (int i = 0; i < newtempDesc.Length; i++) {
      if(i < 3) {
        newtempDesc[i] = tempDesc[i];
      }else {
        // Trim is needed because wrapped lines begin with a space; without it Split would give an
        // empty first word.
        string[] arrDesc = tempDesc[i].Trim().Split(' ');
        newtempDesc[i] = " "+arrDesc[0]+"...";
      }
    }
    return newtempDesc;
  }

  /// <summary>
  /// Greedy word wrap by estimated width, where each word costs its length times
  /// VerticalScroll.fontWidth. Words join the current line while the running width stays below
  /// width; a word that would reach it closes the line and is retried on a new one. A line always
  /// takes at least one word, so a word wider than width gets a line of its own.
  /// </summary>
  public string[] singleLineToMultipleLines(string singleLine, int width) {
    string[] words = singleLine.Split (' ');
    List<string> multipleLinesArray = new List<string>();
    int lineWidth = 0;
    int wordIndex = 0;
    bool isStringCreationCompleted = true;
    string currentMultipleLine = string.Empty;

    while(isStringCreationCompleted) {
      if(wordIndex < words.Length) {
        string currentWord = words[wordIndex].Trim();
        // Runs of spaces split into empty words, which are skipped without costing any width.
        if(currentWord == string.Empty) {
          ++wordIndex;
        }
        else {
          // Example with fontWidth 10 and width 50 on "hello world hi": hello costs 50, not below
          // 50, but the line is empty so it is taken; world brings the total to 100, so " hello"
          // is closed and world starts a new line; hi brings 70, closing " world"; the end closes
          // " hi".
          lineWidth += (currentWord.Length * VerticalScroll.fontWidth);
          if(lineWidth < width || currentMultipleLine == string.Empty) {
            // Every word, including the first on a line, is added after a space, so each line
            // starts with one.
            currentMultipleLine = currentMultipleLine + " " + currentWord.Trim();
            wordIndex++;
          }
          else {
            multipleLinesArray.Add(currentMultipleLine);
            currentMultipleLine = string.Empty;
            lineWidth = 0;
          }
        }
      }
      else  {
        // The last line is always added, so an empty string yields a single empty line and the
        // result is never empty; a null string throws at Split.
        multipleLinesArray.Add(currentMultipleLine);
        currentMultipleLine = string.Empty;
        lineWidth = 0;
        isStringCreationCompleted = false;
      }
    }
    return multipleLinesArray.ToArray ();
  }

  /// <summary>
  /// Stops the recurring subscription check while the app is in the background and starts it again
  /// on return, but only once Start has finished.
  /// </summary>
  void OnApplicationFocus(bool focus) {
    if(focus) {
      if(startCompleted &&
         recurringSubscriptionExpirationUpdateAndCheckHandle == null) {
        recurringSubscriptionExpirationUpdateAndCheckHandle =
          readerMain.purchaseManager.StartRecurringSubscriptionExpirationUpdateAndCheck(
            delegate () {
          return appState;
        });
      }
    }else {
      if(recurringSubscriptionExpirationUpdateAndCheckHandle != null) {
        recurringSubscriptionExpirationUpdateAndCheckHandle.Dispose();
        recurringSubscriptionExpirationUpdateAndCheckHandle = null;
      }
    }
  }

  /// <summary>
  /// Restarts the check when the component is enabled again; the first OnEnable comes before Start
  /// and is skipped because startCompleted is still false.
  /// </summary>
  void OnEnable() {
    if(startCompleted &&
       recurringSubscriptionExpirationUpdateAndCheckHandle == null) {
      recurringSubscriptionExpirationUpdateAndCheckHandle =
        readerMain.purchaseManager.StartRecurringSubscriptionExpirationUpdateAndCheck(
          delegate () {
        return appState;
      });
    }
  }

  /// <summary>
  /// Disposing the handle stops the recurring check; clearing it lets OnEnable or a regained focus
  /// start a new one.
  /// </summary>
  void OnDisable() {
    if(recurringSubscriptionExpirationUpdateAndCheckHandle != null) {
      recurringSubscriptionExpirationUpdateAndCheckHandle.Dispose();
      recurringSubscriptionExpirationUpdateAndCheckHandle = null;
    }
  }

  /// <summary>
  /// Ends coroutines started on this component, such as image loading and log out.
  /// </summary>
  void OnDestroy() {
    StopAllCoroutines();
  }

  //function to get actual path from persistent data path
  public string getActualPath(string currentPath) {
    // Returns the first direct subdirectory of currentPath that contains a book_config.json file,
    // or null when none does. When several qualify, the directory listing order decides which one
    // wins; a path that does not exist makes GetDirectories throw.
    string[] colDir = Directory.GetDirectories(currentPath);
    foreach(string dirName in Directory.GetDirectories(currentPath)) {
      if(File.Exists(dirName + "/book_config.json")) {
        Debug.Log("new path: " + dirName);
        return dirName;
      }
    }
    return null;
  }

  void initializeStyleForStoreAndLibrary () {
    // Called at the top of every OnGUI pass so the shared button styles pick up the VerticalScroll
    // textures as they become available. All four colour styles get white, bold, centred text.
    GreenBtnStyle.normal.background = VerticalScroll.grBtnTexture;
    GreenBtnStyle.active.background = VerticalScroll.grBtnTexture_selected;
    GreenBtnStyle.normal.textColor = Color.white;
    GreenBtnStyle.active.textColor = Color.white;
    GreenBtnStyle.fontStyle = FontStyle.Bold;
    GreenBtnStyle.alignment = TextAnchor.MiddleCenter;

    GreyBtnStyle.normal.background = VerticalScroll.greyBtnTexture;
    GreyBtnStyle.active.background = VerticalScroll.greyBtnTexture_selected;
    GreyBtnStyle.normal.textColor = Color.white;
    GreyBtnStyle.active.textColor = Color.white;
    GreyBtnStyle.fontStyle = FontStyle.Bold;
    GreyBtnStyle.alignment = TextAnchor.MiddleCenter;

    BlueBtnStyle.normal.background = VerticalScroll.blBtnTexture;
    BlueBtnStyle.active.background = VerticalScroll.blBtnTexture_selected;
    BlueBtnStyle.normal.textColor = Color.white;
    BlueBtnStyle.active.textColor = Color.white;
    BlueBtnStyle.fontStyle = FontStyle.Bold;
    BlueBtnStyle.alignment = TextAnchor.MiddleCenter;

    RedBtnStyle.normal.background = VerticalScroll.redButtonTexture;
    RedBtnStyle.active.background = VerticalScroll.redButtonTexture_selected;
    RedBtnStyle.normal.textColor = Color.white;
    RedBtnStyle.active.textColor = Color.white;
    RedBtnStyle.fontStyle = FontStyle.Bold;
    RedBtnStyle.alignment = TextAnchor.MiddleCenter;
    // Every purchase state uses the green style in the grid; only the labels differ between
    // states.
    purchaseButtonStylesGrid[(int) PurchaseButtonStates.BUY] = GreenBtnStyle;
    purchaseButtonStylesGrid[(int) PurchaseButtonStates.INITIATING_PURCHASE] = GreenBtnStyle;
    purchaseButtonStylesGrid[(int) PurchaseButtonStates.PENDING] = GreenBtnStyle;
    purchaseButtonStylesGrid[(int) PurchaseButtonStates.VERIFYING] = GreenBtnStyle;
    purchaseButtonStylesGrid[(int) PurchaseButtonStates.CANCELING_PURCHASE] = GreenBtnStyle;
    
  }

  /// <summary>
  /// Scrolls the store cover flow to a product picked in the grid by shifting the offset by the
  /// index difference times the item width. With indexofBtn 2, a tap on 5 and objectWidth 100 the
  /// offset grows by 300; a tap on 0 shrinks it by 200. indexofBtn then holds the tapped index
  /// until the cover flow recomputes it.
  /// </summary>
  void adjustCoverFlowSrcollPosition(int indexClickedOn) {
    int indexToScroll = indexClickedOn-indexofBtn;
    if(indexToScroll < 0) {
      this.scrollPosition.x  = scrollPosition.x - Mathf.Abs(indexToScroll * HorizontalScroll.objectWidth);
      indexofBtn = indexClickedOn;
    }
    else {
      this.scrollPosition.x  = scrollPosition.x + (indexToScroll * HorizontalScroll.objectWidth);
      indexofBtn = indexClickedOn;
    }
    print("index_Difference :" + indexToScroll+ "  indexofBtn: "+indexofBtn + "  indexClickedOn : "+ indexClickedOn);
  }

  //function to draw grid for store
  public void drawGridForStore(string[] product_Id, Rect slider, Rect
                               rList, Rect groupBRect, float x_Pos, float y_Pos, Texture2D[] onTopTextureArrayVer,
                               GUIStyle Bar1, GUIStyle sd, Texture2D tempTexBackgrnd, Texture2D grBtnTexture,
                               Texture2D blBtnTexture, Texture2D[] iconTexture) {
    // Draws the store's product grid in the vertical scroll view: one cell per product, placed by
    // horArray, with artwork, title, age icon, a wrapped short description and buttons that depend
    // on ownership and download state. Only cells that intersect the visible part of the view are
    // drawn, but every cell still advances the layout. After the view it draws the details popup
    // and the buy-popup chain on top.
    RDProduct product = null;
    // Stored so the touch handlers can test touches against this frame.
    rScrollFrame = slider;
    if(showMainScene) {
      GUI.enabled = true;
    }else {
      GUI.enabled = false;
    }
    if(MenuScript.fontObj != null) {
      labelStyle.font = MenuScript.fontObj;
      labelStyle.font.material = MenuScript.fontObj.material;

      GreenBtnStyle.font = MenuScript.fontObj;
      GreenBtnStyle.font.material = MenuScript.fontObj.material;

      BlueBtnStyle.font = MenuScript.fontObj;
      BlueBtnStyle.font.material = MenuScript.fontObj.material;

      RedBtnStyle.font = MenuScript.fontObj;
      RedBtnStyle.font.material = MenuScript.fontObj.material;

      GroupBoxStyle.font = MenuScript.fontObj;
      GroupBoxStyle.font.material = MenuScript.fontObj.material;

      iconBtn.font = MenuScript.fontObj;
      iconBtn.font.material = MenuScript.fontObj.material;
    }
    GreenBtnStyle.font = MenuScript.groupDes;
    // Cell artwork is 96 by 96, and buttons are 79 by 29 in both orientations.
    int groupWidth = 96;
    int groupHeight = 96;
    int buttonheight;
    int buttonWidth;
    if(VerticalScroll.isPortrait) {
      buttonheight = 29;
      buttonWidth = 79;
    }else {
      buttonheight = 29;
      buttonWidth = 79;
    }
    // The returned offset is kept so user scrolling and the touch handlers' changes carry over to
    // the next pass.
    scrollPosition1 = GUI.BeginScrollView(rScrollFrame, scrollPosition1, rList);
    // Rebuilds the cell-to-item map on each pass, because the orientation changes the number of
    // columns.
    getValsIn2DArray(VerticalScroll.totNoOfRows, HorizontalScroll.noOfProducts);
    eleCount = 0;

    // groupBRect is a copy (Rect is a struct), so the moves below start again from the caller's
    // rect on every pass.
    for(int i = 0; i < VerticalScroll.totNoOfRows; i++) {
      for(int j = 0; j < VerticalScroll.noOfColumns; j++) {

        bool isCurrent = false;
        bool stateChanged = false;
        // Column 0 starts 2 pixels in, and each further column steps by the cell width x_Pos plus
        // a 2-pixel gap; with x_Pos 300 the columns sit at 2, 304 and 606.
        if(j == 0) {
          groupBRect.x = 2;
        }else {
          groupBRect.x +=  x_Pos + 2;
        }
        // eleCount counts cells laid out so far; once every product has a cell, the remaining
        // cells neither draw nor move the rect.
        if(eleCount < HorizontalScroll.noOfProducts) {

          // Draws a cell only if its bottom is at or below the scroll top and its top is at or
          // above the scroll top plus the frame height. Off-screen cells skip drawing but still
          // move the rect below, so positions stay right.
          if(groupBRect.yMax >= this.scrollPosition1.y
             && groupBRect.yMin <= this.scrollPosition1.y + rScrollFrame.height) {
            // horArray gives the cell's position in product_Id, and that id names the product in
            // productCollection.
            product = readerMain.readerData.productCollection[product_Id[horArray[i,j]]];
            Texture2D tempTexture = null;
            // The thumbnail comes from the cache by URL; until it has loaded the placeholder
            // shows.
            if (smallThumbnailTexture.ContainsKey(product.smallThumbnailUrl)) {
              tempTexture = smallThumbnailTexture[product.smallThumbnailUrl];
            }

            iconBtn.normal.background = tempTexBackgrnd;
            // Everything drawn until EndGroup uses coordinates relative to the cell.
            GUI.BeginGroup(groupBRect, string.Empty, iconBtn);

            topTextureBorderStyle.normal.background = VerticalScroll.button_border;//label
            string[] multipleLines;
            // Description text gets the cell width minus the 96-pixel artwork and 15 pixels of
            // margin.
            int descWidth = (int)groupBRect.width - groupWidth - 15;

            multipleLines = singleLineToMultipleLines(product.shortDescription, descWidth);
            // More than three wrapped lines are cut to four, with an ellipsis, by stringToFormat.
            if(multipleLines.Length> 3) {
              multipleLines = stringToFormat(multipleLines);
            }
            multipleLine_Short_Desc = multipleLines;

            // The two action buttons sit side by side near the bottom of the cell: y is height
            // minus 29 minus 14 (29/2 in integers), so a 150-high cell puts them at 107; x is 116
            // and 205.
            Rect priceButtonRect = ScaleRect.scaledRect(20 + groupWidth, groupBRect.height - buttonheight - buttonheight/2,
                                              buttonWidth, buttonheight);
            Rect modifyButtonRect = ScaleRect.scaledRect(30 + groupWidth + buttonWidth, groupBRect.height - buttonheight -
                                               buttonheight/2, buttonWidth, buttonheight);

            // Covers the whole cell; it becomes the invisible tap target that opens the popup.
            Rect tempRect = ScaleRect.scaledRect(0, 0, groupBRect.width, groupBRect.height);

            GreenBtnStyle.font = MenuScript.groupDes;
            //top of select icon
            topTextureStyle.normal.textColor = Color.black;
            topTextureStyle.fontStyle = FontStyle.Bold;
            if(tempTexture == null) {
              topTextureStyle.normal.background = HorizontalScroll.verTexture_PlaceHolder;
            }
            else {
              topTextureStyle.normal.background = tempTexture;
            }
            GUI.Label(ScaleRect.scaledRect(10, 10, groupWidth, groupHeight), string.Empty, topTextureStyle);

            // Books get a plain frame over their artwork, other product types the subscription
            // overlay.
            if(product.productType == EnumTypes.ProductType.BOOK) {
              //this sets up the image border
              topTextureStyle.normal.background = VerticalScroll.grframe;
            }else {
              //this sets up the subscription image border
              topTextureStyle.normal.background = VerticalScroll.overlaySubscription;
            }
            GUI.Label(ScaleRect.scaledRect(6, 8, groupWidth + 10, groupHeight + 16), string.Empty, topTextureStyle);

            BlueColor.x = 0.4f;
            BlueColor.y = 0.4f;
            BlueColor.z = 0.8f;

            if(VerticalScroll.loading_Back_texture != null) {
              loadingTextureStyle.normal.background = VerticalScroll.loading_Back_texture;
            }
            if(VerticalScroll.loading_Back_texture_blue != null) {
              loadingTextureStyle_blue.normal.background = VerticalScroll.loading_Back_texture_blue;
            }
            labelStyle.normal.textColor = BlueColor;
            labelStyle.font = MenuScript.shortDes;
            labelStyle.font.material = MenuScript.shortDes.material;
            labelStyle.fontStyle = FontStyle.Bold;
            labelStyle.fontSize = 16;
            labelStyle.wordWrap = true;
            GUI.Label(ScaleRect.scaledRect(groupWidth + 20, 10, groupBRect.width - groupWidth - 20, 50), string.Empty + product.name, labelStyle);
            // The integer value of ageCategory indexes iconTexture, so each age category needs a
            // texture at that index.
            iconBtn.normal.background = iconTexture[(int)product.ageCategory];
            GUI.Label(ScaleRect.scaledRect(groupWidth - 80, 122, 40, 30), "Ages :", labelStyle_shortDescp);
            GUI.Button(ScaleRect.scaledRect(groupWidth - 40, 120, 25, 15), string.Empty, iconBtn);

            labelStyle_shortDescp.normal.textColor = Color.black;
            if(MenuScript.shortDes != null) {
              labelStyle_shortDescp.font = MenuScript.shortDes;
              labelStyle_shortDescp.font.material = MenuScript.shortDes.material;
              labelStyle_shortDescp.fontSize = 13;
            }
            if(multipleLine_Short_Desc !=null) {
              for(int k=0; k< multipleLine_Short_Desc.Length; k++) {
                // One label per wrapped line, stepping down by fontHeight plus 2 from y 55.
                GUI.Label(ScaleRect.scaledRect(groupWidth+15, (VerticalScroll.fontHeight+2)*k+60-5, descWidth, multipleLine_Short_Desc.Length*(VerticalScroll.fontHeight+2)), multipleLine_Short_Desc[k],labelStyle_shortDescp);
              }
            }

            BlueBtnStyle.font = MenuScript.groupDes;
            RedBtnStyle.font = MenuScript.groupDes;

            // Book products pick their buttons from ownership and the state of the installed
            // revisions; subscriptions go to DrawBookListSubscriptionProductButtons; other types
            // get no action button.
            if (product.productType == EnumTypes.ProductType.BOOK) {
              RDBook book = readerMain.readerData.bookCollection[product.bookId];
              // Owned: Download when no full revision is installed, Pause while downloading or
              // waiting, Download again when partly downloaded, a disabled Installing while
              // installing, and Read, plus Update when a newer revision exists, once installed.
              if (book.currentlyOwned) {
                if (book.installedFullRevision == null) {
                  if (GUI.Button (priceButtonRect, "Download", RedBtnStyle)) {
                    InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
                  }
                }else if (book.installedFullRevision.mediaState == MediaState.DOWNLOADING ||
                          book.installedFullRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED ||
                          book.installedFullRevision.mediaState == MediaState.DOWNLOAD_WAITING ||
                          book.installedFullRevision.mediaState == MediaState.INSTALLING) {
                  if (book.installedFullRevision.mediaState == MediaState.DOWNLOADING ||
                      book.installedFullRevision.mediaState == MediaState.DOWNLOAD_WAITING) {
                    if (GUI.Button (priceButtonRect, "Pause", RedBtnStyle)) {
                      readerDownloadManager.stopDownloadBookRevision (book.bookId, BookRevisionType.FULL_REVISION);
                    }
                  }else if (book.installedFullRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED) {
                    if (GUI.Button (priceButtonRect, "Download", RedBtnStyle)){
                      InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
                    }
                  }else if (book.installedFullRevision.mediaState == MediaState.INSTALLING) {
                    using (var guiSaver = new UnityGuiEnabledSaver ()) {
                      GUI.enabled = false;
                      GUI.Button (priceButtonRect, "Installing", RedBtnStyle);
                    }
                  }

                  //this shows where the download is at
                  float progress = book.installedFullRevision.downloadProgress / 100.0f;
                  // Progress bar: the track is drawn full width, then a group clipped to 96 times
                  // progress holds a full-width blue box, so only that fraction of the blue shows.
                  // A downloadProgress of 40 gives 0.4 and a 38.4-pixel fill.
                  GUI.Label (ScaleRect.scaledRect (10, (groupHeight - VerticalScroll.loading_Back_texture.height) / 2 + 25, groupWidth,
                                         VerticalScroll.loading_Back_texture.height), string.Empty, loadingTextureStyle);
                  GUI.BeginGroup (new Rect (10, (groupWidth - VerticalScroll.loading_Back_texture.height) / 2 + 25, groupWidth * progress,
                                            VerticalScroll.loading_Back_texture.height));
                  GUI.Box (new Rect (0, 0, groupWidth, VerticalScroll.loading_Back_texture_blue.height), string.Empty,
                           loadingTextureStyle_blue);
                  GUI.EndGroup ();
                }else if (book.installedFullRevision.mediaState == MediaState.INSTALLED) {
                  if (GUI.Button (priceButtonRect, "Read", RedBtnStyle)) {
                    // The id passed here becomes appState.idForPopUp in the state file written
                    // before the book opens.
                    InitiateReadBook(book, EnumTypes.BookVariantType.FULL, idForPopUp);
                  }
                  // Update is offered whenever the installed revision id differs from the latest
                  // one.
                  if (book.latestFullRevision.revisionId != book.installedFullRevision.revisionId) {
                    if (GUI.Button (modifyButtonRect, "Update", GreyBtnStyle)) {
                      InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
                    }
                  }
                }
              } else {
                // Not owned: a purchase button when a full revision exists, and separately a
                // sample button that follows the same download states with Try, Pause, Installing
                // and Sample labels.
                if (book.latestFullRevision != null) {
                  DrawPurchaseButton(priceButtonRect, purchaseButtonLabelsGrid, purchaseButtonStylesGrid, product);
                }
                if (book.latestSampleRevision != null) {
                  if (book.installedSampleRevision == null) {
                    if (GUI.Button (modifyButtonRect, "Try", BlueBtnStyle)) {
                      InitiateDownload(book.bookId, BookRevisionType.SAMPLE_REVISION);
                    }
                  }else if (book.installedSampleRevision.mediaState == MediaState.DOWNLOADING ||
                            book.installedSampleRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED ||
                            book.installedSampleRevision.mediaState == MediaState.DOWNLOAD_WAITING ||
                            book.installedSampleRevision.mediaState == MediaState.INSTALLING) {
                    if (book.installedSampleRevision.mediaState == MediaState.DOWNLOADING ||
                        book.installedSampleRevision.mediaState == MediaState.DOWNLOAD_WAITING) {
                      if (GUI.Button (modifyButtonRect, "Pause", BlueBtnStyle)) {
                        readerDownloadManager.stopDownloadBookRevision (book.bookId,
                                                                        BookRevisionType.SAMPLE_REVISION);
                      }
                    }else if (book.installedSampleRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED) {
                      if (GUI.Button (modifyButtonRect, "Try", BlueBtnStyle)) {
                        InitiateDownload(book.bookId, BookRevisionType.SAMPLE_REVISION);
                      }
                    }else if (book.installedSampleRevision.mediaState == MediaState.INSTALLING) {
                      using (var guiSaver = new UnityGuiEnabledSaver ()) {
                        GUI.enabled = false;
                        GUI.Button (modifyButtonRect, "Installing", BlueBtnStyle);
                      }
                    }

                    //this shows where the download is at
                    float progress = book.installedSampleRevision.downloadProgress / 100.0f;
                    GUI.Label (ScaleRect.scaledRect (10, (groupHeight - VerticalScroll.loading_Back_texture.height) / 2 + 25,
                                           groupWidth, VerticalScroll.loading_Back_texture.height), string.Empty, loadingTextureStyle);
                    GUI.BeginGroup (new Rect(10, (groupWidth - VerticalScroll.loading_Back_texture.height) / 2 + 25,
                                             groupWidth * progress, VerticalScroll.loading_Back_texture.height));
                    GUI.Box(new Rect (0, 0, groupWidth, VerticalScroll.loading_Back_texture_blue.height), string.Empty,
                            loadingTextureStyle_blue);
                    GUI.EndGroup ();
                  }else if (book.installedSampleRevision.mediaState == MediaState.INSTALLED) {
                    if (GUI.Button (modifyButtonRect, "Sample", BlueBtnStyle)) {
                      InitiateReadBook(book, EnumTypes.BookVariantType.SAMPLE, product.productId);
                    }
                  }
                }
              }
            }else if(product.productType == EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION) {
              // Subscriptions show the management button when their book list is owned, the
              // purchase button otherwise.
              DrawBookListSubscriptionProductButtons(
                priceButtonRect, purchaseButtonLabelsGrid, purchaseButtonStylesGrid,
                subscriptionManagementButtonLabelGrid, RedBtnStyle, product);
            }else {

            }

            //for getting the index of the button being clicked on
            if(GUI.Button (tempRect, string.Empty, string.Empty) && !isSwipped) {
              // A tap on the cell records its position, scrolls the cover flow to it and opens the
              // product popup. The popup fields are mirrored into appState so a saved state can
              // reopen the same popup.
              indexClickedOn = horArray [i, j];
              adjustCoverFlowSrcollPosition(indexClickedOn);
              isPopUpForBook = false;
              idForPopUp = product.productId;
              POPUP_ENABLED = true;
              showMainScene = false;
              appState.idForPopUp = idForPopUp;
              appState.isPopUpForBook = isPopUpForBook;
              appState.isPopUpEnabled = POPUP_ENABLED;
              isCurrent = true;
              SelectedArrayRowIndex = i;
              SelectedArrayColIndex = j;
            }

            GUI.EndGroup();

            // Turns the GUI back on after the cell unless the tap just opened the popup.
            if(showMainScene) {
              GUI.enabled = true;
            }
            // While no popup target has been set, the cell matching the cover flow's current item
            // is recorded as appState's selected index.
            if(idForPopUp != null) {
              //nothing for now
            }
            else if(horArray[i,j] == indexofBtn) {
              appState.selectedIndex = indexofBtn;
            }

            if (isCurrent || stateChanged) {
              if(Application.platform != RuntimePlatform.IPhonePlayer) {
                drawButton = true;
              }
            }
          }
          // Ends the row after the third column, or after the second in portrait, matching the
          // layout built by getValsIn2DArray.
          if(j == 2 || (j == 1 && VerticalScroll.isPortrait)) {
            groupBRect.y += y_Pos + 2;
            groupBRect.x = 0;
          }
          eleCount++;
        }
      }
    }
    GUI.EndScrollView();
    // Popups are drawn after the scroll view so they sit on top of the grid.
    if(POPUP_ENABLED) {
      GUI.enabled = true;
      popUpWindow (idForPopUp, isPopUpForBook);
    }

    // buybuttonclickflag starts the buy-popup chain; each popup is interactive only while the next
    // one is closed.
    if(buybuttonclickflag) {
      firstflag = true;
    }

    if(firstflag) {
      showMainScene = false;
      // While the chain is open over the details popup, the details popup's controls are disabled.
      if(POPUP_ENABLED) {
        popup_des = false;
      }
      if(secondflag) {
        GUI.enabled = false;
      }
      else {
        GUI.enabled = true;
      }
      FirstPopUp();
    }
    else {
    }

    if(secondflag) {
      if(thirdflag) {
        GUI.enabled = false;
      }
      else {
        GUI.enabled = true;
      }
      SecondPopup();
    }

    if(thirdflag) {
      GUI.enabled = true;
      thirdPopUp();
    }
  }

  //function to draw grid for library
  public void drawGridForLibrary(RDLibraryList RDLibraryListId, Rect slider, Rect rList, Rect groupBRect, float x_Pos,
                                 float y_Pos, Texture2D[] onTopTextureArrayVer, GUIStyle Bar1, GUIStyle sd,
                                 Texture2D tempTexBackgrnd, Texture2D grBtnTexture, Texture2D blBtnTexture,
                                 Texture2D[] iconTexture) {
    // Library counterpart of drawGridForStore. Positions below ownedAndDownloadedBookIds.Length
    // are books from bookCollection; the rest are sample products, found in sampleProductIds by
    // subtracting that length. Layout, culling, buttons and popup opening follow the store grid,
    // and modal popups draw afterwards through ShowAllModalPopups.
    RDProduct product = null;
    RDBook book = null;
    rScrollFrame_lib = slider;
    if(showMainScene) {
      GUI.enabled = true;
    }else {
      GUI.enabled = false;
    }
    if(MenuScript.fontObj != null) {
      labelStyle.font = MenuScript.fontObj;
      labelStyle.font.material = MenuScript.fontObj.material;

      GreenBtnStyle.font = MenuScript.groupDes;
      GreenBtnStyle.font.material = MenuScript.groupDes.material;

      BlueBtnStyle.font = MenuScript.fontObj;
      BlueBtnStyle.font.material = MenuScript.fontObj.material;

      GroupBoxStyle.font = MenuScript.fontObj;
      GroupBoxStyle.font.material = MenuScript.fontObj.material;

      iconBtn.font = MenuScript.fontObj;
      iconBtn.font.material = MenuScript.fontObj.material;
    }

    int groupWidth = 96;
    int groupHeight = 96;

    int buttonheight;
    int buttonWidth;
    if(VerticalScroll.isPortrait) {
      buttonheight = 29;
      buttonWidth = 79;
    }else {
      buttonheight = 29;
      buttonWidth = 79;
    }

    // Shares scrollPosition1 with the store grid; drawHeader zeroes its y when switching between
    // store and library.
    scrollPosition1 = GUI.BeginScrollView(rScrollFrame_lib, scrollPosition1, rList);

    // HorizontalScroll.noOfBooks, set by DrawLibraryUI, counts owned books plus samples.
    getValsIn2DArray(VerticalScroll.totNoOfRows, HorizontalScroll.noOfBooks);
    eleCount = 0;

    for(int i = 0; i < VerticalScroll.totNoOfRows; i++) {
      for(int j = 0; j < VerticalScroll.noOfColumns; j++) {
        Rect priceButtonRect = ScaleRect.scaledRect(20 + groupWidth, groupBRect.height - buttonheight - buttonheight/2,
                                          buttonWidth, buttonheight);
        Rect modifyButtonRect = ScaleRect.scaledRect(30 + groupWidth + buttonWidth, groupBRect.height - buttonheight -
                                           buttonheight/2, buttonWidth, buttonheight);

        Rect tempRect = ScaleRect.scaledRect(0, 0, groupBRect.width, groupBRect.height);

        bool isCurrent = false;
        bool stateChanged = false;

        if(j == 0) {
          groupBRect.x = 2;
        }else {
          groupBRect.x += x_Pos + 2;
        }
        if(eleCount < HorizontalScroll.noOfBooks) {

          if(groupBRect.yMax >= scrollPosition1.y && groupBRect.yMin <= scrollPosition1.y +
             rScrollFrame_lib.height) {
            iconBtn.normal.background = tempTexBackgrnd;

            GUI.BeginGroup(groupBRect, string.Empty, iconBtn);
            BlueBtnStyle.font = MenuScript.groupDes;

            Texture2D tempTexture = null;
            string tempTitle = null;
            string tempDesc = null;
            string[] multipleLines = null;
            string tempSmallThumbnailUrl = null;
            // Age icon index 2 is used until the item supplies its own category.
            int agesIcon = 2;

            // Example: with 3 owned books and 2 samples, positions 0 to 2 are books and positions
            // 3 and 4 are sampleProductIds[0] and sampleProductIds[1].
            if(horArray[i,j] < RDLibraryListId.ownedAndDownloadedBookIds.Length) {
              book = readerMain.readerData.bookCollection[RDLibraryListId.ownedAndDownloadedBookIds[horArray[i,j]]];
              tempTitle = book.name;
              agesIcon = (int)book.ageCategory;
              tempSmallThumbnailUrl = book.smallThumbnailUrl;
              tempDesc = book.shortDescription;

              if (smallThumbnailTexture.ContainsKey(tempSmallThumbnailUrl)) {
                tempTexture = smallThumbnailTexture[tempSmallThumbnailUrl];
              }

              topTextureBorderStyle.normal.background = VerticalScroll.button_border;//label
              //top of select icon
              topTextureStyle.normal.textColor = Color.black;
              topTextureStyle.fontStyle = FontStyle.Bold;
              if(tempTexture == null) {
                topTextureStyle.normal.background = HorizontalScroll.verTexture_PlaceHolder;
              }
              else {
                topTextureStyle.normal.background = tempTexture;
              }
              GUI.Label(ScaleRect.scaledRect(10, 10, groupWidth, groupHeight), string.Empty, topTextureStyle);
              //this sets up the image border
              topTextureStyle.normal.background = VerticalScroll.grframe;
              GUI.Label(ScaleRect.scaledRect(6, 8, groupWidth + 10, groupHeight + 16), string.Empty, topTextureStyle);

              if (book.currentlyOwned) {
                if (book.installedFullRevision == null) {
                  if (GUI.Button (priceButtonRect, "Download", RedBtnStyle)) {
                    InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
                  }
                }else if (book.installedFullRevision.mediaState == MediaState.DOWNLOADING ||
                          book.installedFullRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED ||
                          book.installedFullRevision.mediaState == MediaState.DOWNLOAD_WAITING ||
                          book.installedFullRevision.mediaState == MediaState.INSTALLING) {
                  if (book.installedFullRevision.mediaState == MediaState.DOWNLOADING ||
                      book.installedFullRevision.mediaState == MediaState.DOWNLOAD_WAITING) {
                    if (GUI.Button (priceButtonRect, "Pause", RedBtnStyle)) {
                      readerDownloadManager.stopDownloadBookRevision (book.bookId, BookRevisionType.FULL_REVISION);
                    }
                  }else if (book.installedFullRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED) {
                    if (GUI.Button (priceButtonRect, "Download", RedBtnStyle)) {
                      InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
                    }
                  }else if (book.installedFullRevision.mediaState == MediaState.INSTALLING) {
                    using (var guiSaver = new UnityGuiEnabledSaver ()) {
                      GUI.enabled = false;
                      GUI.Button (priceButtonRect, "Installing", RedBtnStyle);
                    }
                  }

                  //this shows where the download is at
                  float progress = book.installedFullRevision.downloadProgress / 100.0f;
                  GUI.Label (ScaleRect.scaledRect (10, (groupHeight - VerticalScroll.loading_Back_texture.height) / 2 + 25,
                                         groupWidth, VerticalScroll.loading_Back_texture.height), string.Empty, loadingTextureStyle);
                  GUI.BeginGroup (new Rect (10, (groupWidth - VerticalScroll.loading_Back_texture.height) / 2 + 25,
                                            groupWidth * progress, VerticalScroll.loading_Back_texture.height));
                  GUI.Box (new Rect(0, 0, groupWidth, VerticalScroll.loading_Back_texture_blue.height),
                           string.Empty, loadingTextureStyle_blue);
                  GUI.EndGroup ();
                }else if (book.installedFullRevision.mediaState == MediaState.INSTALLED) {
                  if (GUI.Button (priceButtonRect, "Read", RedBtnStyle)) {
                    InitiateReadBook(book, EnumTypes.BookVariantType.FULL, idForPopUp);
                  }
                  if (book.latestFullRevision.revisionId != book.installedFullRevision.revisionId) {
                    if (GUI.Button (modifyButtonRect, "Update", GreyBtnStyle)) {
                      InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
                    }
                  }
                }
              }else {
                if (book.latestFullRevision != null) {
                  DrawPurchaseButton(priceButtonRect, purchaseButtonLabelsGrid, purchaseButtonStylesGrid, product);
                }
                if (book.latestSampleRevision != null) {
                  if (book.installedSampleRevision == null) {
                    if (GUI.Button (modifyButtonRect, "Try", BlueBtnStyle)) {
                      InitiateDownload(book.bookId, BookRevisionType.SAMPLE_REVISION);
                    }
                  }else if (book.installedSampleRevision.mediaState == MediaState.DOWNLOADING ||
                            book.installedSampleRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED ||
                            book.installedSampleRevision.mediaState == MediaState.DOWNLOAD_WAITING ||
                            book.installedSampleRevision.mediaState == MediaState.INSTALLING) {
                    if (book.installedSampleRevision.mediaState == MediaState.DOWNLOADING ||
                        book.installedSampleRevision.mediaState == MediaState.DOWNLOAD_WAITING) {
                      if (GUI.Button (modifyButtonRect, "Pause", BlueBtnStyle)) {
                        readerDownloadManager.stopDownloadBookRevision (book.bookId,
                                                                        BookRevisionType.SAMPLE_REVISION);
                      }
                    }else if (book.installedSampleRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED) {
                      if (GUI.Button (modifyButtonRect, "Try", BlueBtnStyle)) {
                        InitiateDownload(book.bookId, BookRevisionType.SAMPLE_REVISION);
                      }
                    }else if (book.installedSampleRevision.mediaState == MediaState.INSTALLING) {
                      using (var guiSaver = new UnityGuiEnabledSaver ()) {
                        GUI.enabled = false;
                        GUI.Button (modifyButtonRect, "Installing", BlueBtnStyle);
                      }
                    }

                    //this shows where the download is at
                    float progress = book.installedSampleRevision.downloadProgress / 100.0f;
                    GUI.Label (ScaleRect.scaledRect (10, (groupHeight - VerticalScroll.loading_Back_texture.height) / 2 + 25,
                                           groupWidth, VerticalScroll.loading_Back_texture.height), string.Empty,
                               loadingTextureStyle);
                    GUI.BeginGroup (new Rect (10, (groupWidth - VerticalScroll.loading_Back_texture.height) / 2 + 25,
                                              groupWidth * progress, VerticalScroll.loading_Back_texture.height));
                    GUI.Box(new Rect (0, 0, groupWidth, VerticalScroll.loading_Back_texture_blue.height),
                            string.Empty, loadingTextureStyle_blue);
                    GUI.EndGroup ();
                  }else if (book.installedSampleRevision.mediaState == MediaState.INSTALLED) {
                    if (GUI.Button (modifyButtonRect, "Sample", BlueBtnStyle)) {
                      InitiateReadBook(book, EnumTypes.BookVariantType.SAMPLE, product.productId);
                    }
                  }
                }
              }
            }else {
              // Sample entries are products; the position minus the owned count selects the
              // sample.
              product = readerMain.readerData.productCollection[
                RDLibraryListId.sampleProductIds[horArray[i, j] -
                RDLibraryListId.ownedAndDownloadedBookIds.Length]];
              tempTitle = product.name;
              agesIcon = (int)product.ageCategory;
              tempSmallThumbnailUrl = product.smallThumbnailUrl;
              tempDesc = product.shortDescription;

              if (smallThumbnailTexture.ContainsKey(tempSmallThumbnailUrl)) {
                tempTexture = smallThumbnailTexture[tempSmallThumbnailUrl];
              }

              topTextureBorderStyle.normal.background = VerticalScroll.button_border;//label
              //top of select icon
              topTextureStyle.normal.textColor = Color.black;
              topTextureStyle.fontStyle = FontStyle.Bold;
              if(tempTexture == null) {
                topTextureStyle.normal.background = HorizontalScroll.verTexture_PlaceHolder;
              }
              else {
                topTextureStyle.normal.background = tempTexture;
              }
              GUI.Label(ScaleRect.scaledRect(10, 10, groupWidth, groupHeight), string.Empty, topTextureStyle);
              //this sets up the image border
              topTextureStyle.normal.background = VerticalScroll.grframe;
              GUI.Label(ScaleRect.scaledRect(6, 8, groupWidth + 10, groupHeight + 16), string.Empty, topTextureStyle);

              // A sample product that is a book shows the same button states as a book cell in the
              // store.
              if (product.productType == EnumTypes.ProductType.BOOK) {
                book = readerMain.readerData.bookCollection[product.bookId];
                if (book.currentlyOwned) {
                  if (book.installedFullRevision == null) {
                    if (GUI.Button (priceButtonRect, "Download", RedBtnStyle)) {
                      InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
                    }
                  }else if (book.installedFullRevision.mediaState == MediaState.DOWNLOADING ||
                            book.installedFullRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED ||
                            book.installedFullRevision.mediaState == MediaState.DOWNLOAD_WAITING ||
                            book.installedFullRevision.mediaState == MediaState.INSTALLING) {
                    if (book.installedFullRevision.mediaState == MediaState.DOWNLOADING ||
                        book.installedFullRevision.mediaState == MediaState.DOWNLOAD_WAITING) {
                      if (GUI.Button (modifyButtonRect, "Pause", BlueBtnStyle)) {
                        readerDownloadManager.stopDownloadBookRevision (book.bookId, BookRevisionType.FULL_REVISION);
                      }
                    }else if (book.installedFullRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED) {
                      if (GUI.Button (priceButtonRect, "Download", RedBtnStyle)) {
                        InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
                      }
                    }else if (book.installedFullRevision.mediaState == MediaState.INSTALLING) {
                      using (var guiSaver = new UnityGuiEnabledSaver ()) {
                        GUI.enabled = false;
                        GUI.Button (modifyButtonRect, "Installing", BlueBtnStyle);
                      }
                    }

                    //this shows where the download is at
                    float progress = book.installedFullRevision.downloadProgress / 100.0f;
                    GUI.Label (ScaleRect.scaledRect (10, (groupHeight - VerticalScroll.loading_Back_texture.height) / 2 + 25,
                                           groupWidth, VerticalScroll.loading_Back_texture.height), string.Empty,
                               loadingTextureStyle);
                    GUI.BeginGroup (new Rect (10, (groupWidth - VerticalScroll.loading_Back_texture.height) / 2 + 25,
                                              groupWidth * progress, VerticalScroll.loading_Back_texture.height));
                    GUI.Box(new Rect (0, 0, groupWidth, VerticalScroll.loading_Back_texture_blue.height),
                            string.Empty, loadingTextureStyle_blue);
                    GUI.EndGroup ();
                  }else if (book.installedFullRevision.mediaState == MediaState.INSTALLED) {
                    if (GUI.Button (priceButtonRect, "Read", RedBtnStyle)) {
                      InitiateReadBook(book, EnumTypes.BookVariantType.FULL, idForPopUp);
                    }
                    if (book.latestFullRevision.revisionId != book.installedFullRevision.revisionId) {
                      if (GUI.Button (modifyButtonRect, "Update", GreyBtnStyle)) {
                        InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
                      }
                    }
                  }
                }else {
                  if (book.latestFullRevision != null) {
                    DrawPurchaseButton(priceButtonRect, purchaseButtonLabelsGrid, purchaseButtonStylesGrid, product);
                  }
                  if (book.latestSampleRevision != null) {
                    if (book.installedSampleRevision == null) {
                      if (GUI.Button (modifyButtonRect, "Try", BlueBtnStyle)) {
                        InitiateDownload(book.bookId, BookRevisionType.SAMPLE_REVISION);
                      }
                    }else if (book.installedSampleRevision.mediaState == MediaState.DOWNLOADING ||
                              book.installedSampleRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED ||
                              book.installedSampleRevision.mediaState == MediaState.DOWNLOAD_WAITING ||
                              book.installedSampleRevision.mediaState == MediaState.INSTALLING) {
                      if (book.installedSampleRevision.mediaState == MediaState.DOWNLOADING ||
                          book.installedSampleRevision.mediaState == MediaState.DOWNLOAD_WAITING) {
                        if (GUI.Button (modifyButtonRect, "Pause", BlueBtnStyle)) {
                          readerDownloadManager.stopDownloadBookRevision (book.bookId,
                                                                          BookRevisionType.SAMPLE_REVISION);
                        }
                      }else if (book.installedSampleRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED) {
                        if (GUI.Button (modifyButtonRect, "Try", BlueBtnStyle)) {
                          InitiateDownload(book.bookId, BookRevisionType.SAMPLE_REVISION);
                        }
                      }else if (book.installedSampleRevision.mediaState == MediaState.INSTALLING) {
                        using (var guiSaver = new UnityGuiEnabledSaver ()) {
                          GUI.enabled = false;
                          GUI.Button (modifyButtonRect, "Installing", BlueBtnStyle);
                        }
                      }

                      //this shows where the download is at
                      float progress = book.installedSampleRevision.downloadProgress / 100.0f;
                      GUI.Label (ScaleRect.scaledRect (10, (groupHeight - VerticalScroll.loading_Back_texture.height) / 2 + 25,
                                             groupWidth, VerticalScroll.loading_Back_texture.height), string.Empty,
                                 loadingTextureStyle);
                      GUI.BeginGroup (new Rect (10, (groupWidth - VerticalScroll.loading_Back_texture.height) / 2 + 25,
                                                groupWidth * progress, VerticalScroll.loading_Back_texture.height));
                      GUI.Box(new Rect (0, 0, groupWidth, VerticalScroll.loading_Back_texture_blue.height),
                              string.Empty, loadingTextureStyle_blue);
                      GUI.EndGroup ();
                    }else if (book.installedSampleRevision.mediaState == MediaState.INSTALLED) {
                      if (GUI.Button (modifyButtonRect, "Sample", BlueBtnStyle)) {
                        InitiateReadBook(book, EnumTypes.BookVariantType.SAMPLE, product.productId);
                      }
                    }
                  }
                }
              }else if(product.productType == EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION) {
                DrawBookListSubscriptionProductButtons(
                  priceButtonRect, purchaseButtonLabelsGrid, purchaseButtonStylesGrid,
                  subscriptionManagementButtonLabelGrid, RedBtnStyle, product);
              }else {
              }
            }

            //START : desctiption text creation
            int descWidth = (int)groupBRect.width - groupWidth - 15;

            // Wraps the description of whichever item this cell holds and cuts it to four lines,
            // as the store grid does.
            multipleLines = singleLineToMultipleLines(tempDesc, descWidth);
            if(multipleLines.Length> 3) {
              multipleLines = stringToFormat(multipleLines);
            }
            multipleLine_Short_Desc = multipleLines;
            //END : desctiption text creation

            //for getting the index of the button being clicked on
            if(GUI.Button (tempRect, string.Empty, string.Empty) && !isSwipped) {
              // Owned books open the popup by book id and samples by product id, which decides the
              // collection popUpWindow reads.
              if(horArray[i,j] < RDLibraryListId.ownedAndDownloadedBookIds.Length) {
                idForPopUp = book.bookId;
                isPopUpForBook = true;
              }
              else {
                idForPopUp = product.productId;
                isPopUpForBook = false;
              }
              indexClickedOn = horArray [i, j];
              POPUP_ENABLED = true;
              showMainScene=false;
              isCurrent = true;
              SelectedArrayRowIndex = i;
              SelectedArrayColIndex = j;
              appState.idForPopUp = idForPopUp;
              appState.isPopUpForBook = isPopUpForBook;
              appState.isPopUpEnabled = POPUP_ENABLED;
            }
            // Sample entries get the small sample badge in the corner of the cell.
            if(horArray[i,j] >= RDLibraryListId.ownedAndDownloadedBookIds.Length) {
              topTextureStyle.normal.background = VerticalScroll.sampleSmall;
              GUI.Label(ScaleRect.scaledRect(0, 0, VerticalScroll.sampleSmall.width, VerticalScroll.sampleSmall.height), string.Empty, topTextureStyle);
            }
            BlueColor.x = 0.4f;
            BlueColor.y = 0.4f;
            BlueColor.z = 0.8f;
            if(VerticalScroll.loading_Back_texture != null) {
              loadingTextureStyle.normal.background = VerticalScroll.loading_Back_texture;
            }
            if(VerticalScroll.loading_Back_texture_blue != null) {
              loadingTextureStyle_blue.normal.background = VerticalScroll.loading_Back_texture_blue;
            }

            labelStyle.normal.textColor = BlueColor;
            labelStyle.font = MenuScript.shortDes;
            labelStyle.font.material = MenuScript.shortDes.material;
            labelStyle.fontStyle = FontStyle.Bold;
            labelStyle.fontSize = 16;
            labelStyle.wordWrap = true;
            GUI.Label(ScaleRect.scaledRect(groupWidth+20, 10, groupBRect.width - groupWidth - 20, 50), string.Empty + tempTitle,
                      labelStyle);
            iconBtn.normal.background = iconTexture[agesIcon];
            GUI.Label(ScaleRect.scaledRect(groupWidth - 80, 122, 40, 30), "Ages :", labelStyle_shortDescp);
            GUI.Button(ScaleRect.scaledRect(groupWidth - 40, 120, 25, 15), string.Empty, iconBtn);
            labelStyle_shortDescp.normal.textColor = Color.black;

            if(MenuScript.shortDes != null) {
              labelStyle_shortDescp.font = MenuScript.shortDes;
              labelStyle_shortDescp.font.material = MenuScript.shortDes.material;
              labelStyle_shortDescp.fontSize = 13;
            }
            //START : desc text for texbox
            if(multipleLine_Short_Desc != null) {
              for(int k = 0; k < multipleLine_Short_Desc.Length; k++) {
                GUI.Label(ScaleRect.scaledRect(groupWidth + 15, (VerticalScroll.fontHeight + 2) * k + 60 - 5, descWidth,
                                     multipleLine_Short_Desc.Length * (VerticalScroll.fontHeight + 2)),
                          multipleLine_Short_Desc[k], labelStyle_shortDescp);
              }
            }
            //END : desc text for texbox

            GUI.EndGroup();

            //enabling UI
            if(showMainScene) {
              GUI.enabled = true;
            }
            if(idForPopUp != null) {
              //nothing for now
            }
            else if(horArray[i,j] == indexofBtn) {
              appState.selectedIndex = indexofBtn;
            }

            if (isCurrent || stateChanged) {
              if(Application.platform != RuntimePlatform.IPhonePlayer) {
                drawButton = true;
              }
            }
          }
          if(j == 2 || (j == 1 && VerticalScroll.isPortrait)) {
            groupBRect.y += y_Pos + 2;
            groupBRect.x = 0;
          }
          eleCount++;
        }
      }
    }
    GUI.EndScrollView();
    //call to show the modal view
    ShowAllModalPopups();
  }

  //function to do scrolling by touch event
  public void touchStatsCoverFlowScroll_lib() {
    // Horizontal drag and release glide for the library cover flow. It yields to the grid: while a
    // vertical touch or a vertical glide is active it returns at once. In landscape the drag also
    // moves the grid by the step divided by Hor_Ver_scroll_ratio, so the two views stay in step.
    Hor_Ver_scroll_ratio = horizontalScrollObj.list2.width/verticalScrollObj.list.height;
    if(isVerTouch || speed!=0) {
      return;
    }
    if(Input.touchCount > 0) {
      Touch touch = Input.touches[0]; //call first touch event
      // A new touch records where and when the drag started and stops any glide.
      if(touch.phase == TouchPhase.Began) {
        startingPos_CoverFlow = scrollPosition_lib.x;
        endPos_CoverFlow = 0;
        speed_CoverFlow = 0;
        startTime_CoverFlow = Time.time;
        inertia_CoverFlow = false;
        endTime_CoverFlow = 0;
      }
      else if(touch.phase == TouchPhase.Canceled) {
        // A cancelled touch ends the drag like a release, computing the glide speed from the whole
        // drag.
        isHorTouch = false;
        is_Scrolling_CoverFlow = false;
        endPos_CoverFlow = scrollPosition_lib.x;
        endTime_CoverFlow = Time.time;
        inertia_CoverFlow = true;
        if(endTime_CoverFlow - startTime_CoverFlow > 0) {
          // Speed is the total offset change over the drag time: 300 pixels in 0.5 seconds gives
          // 600 pixels per second. A drag of zero duration gives no glide.
          speed_CoverFlow = (endPos_CoverFlow - startingPos_CoverFlow) / (endTime_CoverFlow - startTime_CoverFlow);
        }
        else {
          speed_CoverFlow = 0;
        }

        startTime_CoverFlow = 0;
        endTime_CoverFlow = 0;
      }else if(touch.phase == TouchPhase.Moved) {
        is_Scrolling_CoverFlow = true;
        previousDelta = touch.deltaPosition.x;
        // getx measures from the right screen edge and gety from the top; these values are tested
        // against the frame and the band between the header and touch_Bound_Hor.
        float x = getx(touch.position);
        float y = gety(touch.position);
        this.x = x;
        if( x >= rScrollFrame_lib.xMin &&
            x <= rScrollFrame_lib.xMax &&
            y < HorizontalScroll.touch_Bound_Hor &&
            y > HeaderUIScript.headerHeight) {
          if(VerticalScroll.isPortrait) {
            // The minus sign makes the content follow the finger: a drag to the left raises the
            // offset. Portrait multiplies the step by 6, landscape by 4.
            scrollAmt_lib = -touch.deltaPosition.x * 6;
          }else {
            scrollAmt_lib = -touch.deltaPosition.x * 4;
            scrollPosition1.y += (scrollAmt_lib/Hor_Ver_scroll_ratio);
          }
          isHorTouch = true;
          scrollPosition_lib.x += scrollAmt_lib;
        }
      }
      else if(touch.phase == TouchPhase.Ended) {
        is_Scrolling_CoverFlow = false;
        endPos_CoverFlow = scrollPosition_lib.x;
        endTime_CoverFlow = Time.time;
        inertia_CoverFlow = true;
        if(endTime_CoverFlow - startTime_CoverFlow > 0) {
          speed_CoverFlow = (endPos_CoverFlow - startingPos_CoverFlow) / (endTime_CoverFlow - startTime_CoverFlow);
        }
        else {
          speed_CoverFlow = 0;
        }

        startTime_CoverFlow = 0;
        endTime_CoverFlow = 0;
        isHorTouch = false;
      }
    }
    else if(is_Scrolling_CoverFlow && Input.touchCount == 0) {

      // A drag whose touch vanished without an Ended phase is finished here in the same way.
      isHorTouch = false;
      is_Scrolling_CoverFlow = false;
      endPos_CoverFlow = scrollPosition_lib.x;
      endTime_CoverFlow = Time.time;
      inertia_CoverFlow = true;
      if(endTime_CoverFlow - startTime_CoverFlow > 0) {
        speed_CoverFlow = (endPos_CoverFlow - startingPos_CoverFlow) / (endTime_CoverFlow - startTime_CoverFlow);
      }
      else {
        speed_CoverFlow = 0;
      }

      startTime_CoverFlow = 0;
      endTime_CoverFlow = 0;
    }

    // Release glide: each call moves the offset by speed times deltaTime, then brings speed 30
    // closer to zero; once it lies within plus or minus 20 it is set to zero. A release at 100
    // pixels per second moves at 100, 70 and 40 on three calls, then stops.
    if(speed_CoverFlow < -20f) {
      scrollPosition_lib.x = scrollPosition_lib.x + speed_CoverFlow * Time.deltaTime;
      scrollPosition1.y += speed_CoverFlow * Time.deltaTime/Hor_Ver_scroll_ratio;
      if(speed_CoverFlow < 10f) {
        speed_CoverFlow += 30.0f;
      }
      else {
        speed_CoverFlow = 0;
        inertia_CoverFlow = false;
      }
    }else if(speed_CoverFlow > 20f) {
      scrollPosition_lib.x =  scrollPosition_lib.x + speed_CoverFlow * Time.deltaTime;
      scrollPosition1.y += speed_CoverFlow * Time.deltaTime/Hor_Ver_scroll_ratio;
      if(speed_CoverFlow > -10) {
        speed_CoverFlow -= 30.0f;
      }
      else {
        speed_CoverFlow = 0;
        inertia_CoverFlow = false;
      }
    }else {
      speed_CoverFlow = 0f;
    }

  }

  //call to show the modal view
  void ShowAllModalPopups() {
    // Draws the modal layers over the library: the buy-popup chain first, then the details popup.
    if(buybuttonclickflag) {
      firstflag = true;
    }

    if(firstflag) {
      showMainScene = false;
      if(secondflag) {
        GUI.enabled = false;
      }
      else {
        GUI.enabled = true;
      }
      FirstPopUp();
    }
    else {
    }

    if(secondflag) {
      if(thirdflag) {
        GUI.enabled = false;
      }
      else {
        GUI.enabled = true;
      }
      SecondPopup();
    }

    if(thirdflag) {
      GUI.enabled = true;
      thirdPopUp();
    }

    // Here the details popup draws last, above the buy chain, while in the store grid it draws
    // before the chain.
    if(POPUP_ENABLED) {
      GUI.enabled = false;
      popUpWindow (idForPopUp, isPopUpForBook);
    }
  }

  //for first popup will draw text box
  void FirstPopUp () {
    // First step of the buy chain: Buy opens SecondPopup; no closes the chain and, unless the
    // details popup is open, turns the main scene back on.
    GUI.Box(ScaleRect.scaledRect(300, 230, 400, 250), string.Empty, box1style);
    GUI.Label(ScaleRect.scaledRect(340, 260, 320, 30), "Do you want to Buy this Item??", textStyle);

    if(GUI.Button(ScaleRect.scaledRect(340, 350, 100, 50), "Buy", ButtonStyle)) {
      secondflag = true;
    }
    if(GUI.Button(ScaleRect.scaledRect(530, 350, 100, 50), "no", ButtonStyle)) {
      popup_des =true;
      firstflag = false;
      buybuttonclickflag =false;
      if(!POPUP_ENABLED) {
        showMainScene = true;
      }
    }
  }
  void SecondPopup () {
    // Credentials step: both fields write back to username and password on every pass; Login opens
    // thirdPopUp and Pause closes this step.
    GUI.Box(ScaleRect.scaledRect(315, 100, 350, 370), string.Empty, box2style);
    GUI.Label(ScaleRect.scaledRect(340, 120, 320, 30), "Enter Your ID and Password", textStyle);

    GUI.Label(ScaleRect.scaledRect(340, 150, 320, 30), "UserName :", textStyle);
    GUI.Label(ScaleRect.scaledRect(340, 230, 320, 30), "Password :", textStyle);

    username = GUI.TextField(ScaleRect.scaledRect(340, 180, 300, 40), username, 25);
    password = GUI.TextField (ScaleRect.scaledRect (340, 260, 300, 40), password, 25);

    if(GUI.Button(ScaleRect.scaledRect(350, 380, 100, 50), "Login", ButtonStyle)) {
      thirdflag = true;
    }
    if(GUI.Button(ScaleRect.scaledRect(500, 380, 120, 50), "SignUp", ButtonStyle)) {
    }
    if(GUI.Button(ScaleRect.scaledRect(480, 320, 170, 50), "Forgot Password", ButtonStyle)) {
    }

    if(GUI.Button(ScaleRect.scaledRect(350, 320, 120, 50), "Pause", ButtonStyle)) {
      secondflag = false;
    }
  }
  void thirdPopUp() {
    // Details form with four fields of up to 25 characters kept in this component; Pause closes
    // it.
    GUI.Box(ScaleRect.scaledRect(310, 100, 380, 450),string.Empty,box3style);//main box
    GUI.Label(ScaleRect.scaledRect(340, 120, 320, 30), "Enter Your Details", textStyle);

    GUI.Label(ScaleRect.scaledRect(340, 150, 320, 30), "FirstName :", textStyle);
    GUI.Label(ScaleRect.scaledRect(340, 230, 320, 30), "LastName :", textStyle);
    GUI.Label(ScaleRect.scaledRect(340, 310, 320, 30), "Country :", textStyle);
    GUI.Label(ScaleRect.scaledRect(340, 400, 320, 30), "BirthDate :", textStyle);

    FirstName = GUI.TextField(ScaleRect.scaledRect(340, 180, 300, 40), FirstName, 25);
    LastName = GUI.TextField(ScaleRect.scaledRect(340, 260, 300, 40), LastName, 25);
    Country = GUI.TextField(ScaleRect.scaledRect(340, 340, 300, 40), Country, 25);
    BirthDate = GUI.TextField(ScaleRect.scaledRect(340, 420, 300, 40), BirthDate, 25);

    if(GUI.Button(ScaleRect.scaledRect(360, 485, 100, 50), "Submit", ButtonStyle)) {
    }
    if(GUI.Button(ScaleRect.scaledRect(550, 485, 100, 50), "Pause", ButtonStyle)) {
      thirdflag = false;
    }
  }

  public static void getLibraryInfo() {
    // Copies library_index_list into library_books and logs the count and each entry.
    library_books = library_index_list.ToArray();

    Debug.Log("List Of Library Books Downloaded :"+"List size>> "+library_books.Length);

    for(int i = 0; i < library_books.Length; i++) {
      Debug.Log("\n"+library_books[i]);
    }
  }

  //to detect if two sprites overlap
  public bool intersectsOfSprites(int xPosition, int yPosition, int width, int height,
                                  int xTest, int yTest, int wTest, int hTest) {
    // Rectangle overlap test: on each axis, one rectangle's start must lie inside the other's
    // half-open span. (0,0,10,10) and (5,5,10,10) overlap; (0,0,10,10) and (10,0,10,10) only share
    // an edge and do not.
    if(((xTest >= xPosition) && (xTest < (xPosition + width))) ||
       ((xPosition >= xTest) && (xPosition < (xTest + wTest)))) {
      if(((yTest >= yPosition) && (yTest < (yPosition + height))) ||
         ((yPosition >= yTest) && (yPosition < (yTest + hTest)))) {
        return true;
      }
    }
    return false;
  }

  //to disable popup if it touches outside the popup
  public void disablePopUP(int popUpWindowX, int popUpWindowY, int popUpWindowWidth, int popUpWindowHeight) {
    // Needs at least one active touch, because it reads Input.touches[0] directly. On release it
    // tests a 10 by 10 box at the touch point against the window and closes the popup when they do
    // not overlap.
    Touch touch = Input.touches[0];
    if(touch.phase ==  TouchPhase.Ended) {
      Debug.Log("inside disablePopUP");
      if(!intersectsOfSprites((int)touch.position.x, (int)touch.position.y, 10, 10, popUpWindowX, popUpWindowY,
                              popUpWindowWidth, popUpWindowHeight)) {
        POPUP_ENABLED = false;
      }
    }
  }

  public void popUpWindow(string idForPopUp, bool isBook) {
    // Draws the details popup for a book or product id: artwork with frame, title, age icon, a
    // scrolling long description, an info line and a column of up to three action buttons, then
    // invisible buttons that close it on a tap outside. Size and position depend on orientation.
    GUI.enabled = popup_des;
    RDBook book = null;
    RDProduct product = null;

    string title = null;
    string name = null;
    string[] multipleLines = null;
    string tempLargeThumbnailUrl = null;

    int ages = 2;
    DateTime releaseDate = DateTime.MinValue;
    EnumTypes.ProductType productType = EnumTypes.ProductType.BOOK;

    // A book id reads bookCollection; otherwise the product is read and, when it names a book,
    // that book too, so the book buttons below can use its revisions.
    if(isBook) {
      book = readerMain.readerData.bookCollection[idForPopUp];
      title = book.name;
      ages = (int)book.ageCategory;
      tempLargeThumbnailUrl = book.largeThumbnailUrl;
      name = book.longDescription;
      releaseDate = book.releaseDate;
    }else {
      if(readerMain.readerData.productCollection.ContainsKey(idForPopUp)) {
        product = readerMain.readerData.productCollection[idForPopUp];
      }
      if (product.bookId != null) {
        book = readerMain.readerData.bookCollection [product.bookId];
      }
      title = product.name;
      ages = (int)product.ageCategory;
      tempLargeThumbnailUrl = product.largeThumbnailUrl;
      name = product.longDescription;
      releaseDate = product.releaseDate;
      productType = product.productType;
    }

    int popUpMargin;
    int popUpWindowWidth;
    int popUpWindowHeight;
    int popUpMarginPadding;
    int popUpImageY;
    int popUpW;
    int popUpW_Subscription;
    int popUpH;
    int popUpMarginPadding_height;
    int popUpCurWidth;
    int popUpCurHeight;
    // Portrait example on an 800 by 1280 screen: the window is 600 by 853 at (133, 80), padding 42
    // and artwork 200 by 200 at y 122. Landscape uses half the screen width and the height below
    // the header, with 140-pixel artwork at y 73.
    if(VerticalScroll.isPortrait) {
      popUpMargin = 40;
      popUpWindowWidth = (Screen.width/2 + Screen.width/4);
      popUpWindowHeight = (Screen.height/2 + Screen.height/6);
      popUpMarginPadding = popUpWindowHeight/20;
      popUpMarginPadding_height = 58;
      popUpImageY = popUpMarginPadding+(popUpMargin*2);
      popUpW = popUpWindowWidth/3;
      popUpW_Subscription = popUpW;
      popUpH = popUpWindowWidth/3;
      popUpCurWidth = Screen.width/6;
      popUpCurHeight = Screen.width/10;
    }else {
      popUpMargin = 30;
      popUpWindowWidth = Screen.width/2;
      popUpWindowHeight = (Screen.height-HeaderUIScript.headerHeight);
      popUpMarginPadding = popUpWindowHeight/20;
      popUpMarginPadding_height = 48;
      popUpImageY = popUpMarginPadding_height+25;
      popUpW = 140;
      popUpW_Subscription = popUpW;
      popUpH = 140;
      popUpCurWidth = Screen.width/4;
      popUpCurHeight = HeaderUIScript.headerHeight-10;
    }

    Texture2D tempTexture = null;

    if(largeThumbnailTexture.ContainsKey(tempLargeThumbnailUrl)) {
      tempTexture = largeThumbnailTexture[tempLargeThumbnailUrl];
    }

    int res = 30;
    GUIStyle icon = new GUIStyle ();
    GUIStyle pop_bgrnd = new GUIStyle ();
    GUIStyle back_style1 = new GUIStyle ();
    GUIStyle sampleStyle = new GUIStyle ();
    GUIStyle greenBtnStyle_popup = new GUIStyle ();
    GUIStyle greyBtnStyle_popup = new GUIStyle ();
    GUIStyle redBtnStyle_popup = new GUIStyle ();
    GUIStyle blueBtnStyle_popup = new GUIStyle ();
    GUIStyle popUpTitleStyle = new GUIStyle ();
    GUIStyle popUpSubscriptionTitleStyle = new GUIStyle ();
    GUIStyle popUpLabelStyle = new GUIStyle ();
    GUIStyle popUpDescBgrndStryle = new GUIStyle ();
    GUIStyle envelopeTitle = new GUIStyle ();
    GUIStyle envelopeBackArrow = new GUIStyle ();
    GUIStyle evelopeSubscriptionDescription = new GUIStyle ();
    GUIStyle evelopeSubscriptionError = new GUIStyle ();
    GUIStyle popUpLoadingStyle = new GUIStyle ();
    GUIStyle popUpLoadingStyle_blue = new GUIStyle ();

    back_style1.normal.background = VerticalScroll.button_back_popup;
    back_style1.active.background = VerticalScroll.button_back_selected_popup;
    back_style1.alignment = TextAnchor.MiddleCenter;
    back_style1.normal.textColor = Color.white;
    back_style1.active.textColor = Color.white;

    envelopeBackArrow.normal.background = VerticalScroll.back_button_bg;
    evelopeSubscriptionDescription.normal.background = VerticalScroll.popUp_ScreenShotBgrnd1;
    evelopeSubscriptionError.normal.background = VerticalScroll.popUp_ScreenShotBgrnd2;

    greenBtnStyle_popup.normal.background = VerticalScroll.grBtnTexture_popup;
    greenBtnStyle_popup.active.background = VerticalScroll.grBtnTexture_popup_selected;

    greyBtnStyle_popup.normal.background = VerticalScroll.greyBtnTexture_popup;
    greyBtnStyle_popup.active.background = VerticalScroll.greyBtnTexture_popup_selected;

    popUpLabelStyle.normal.textColor = Color.white;
    popUpSubscriptionTitleStyle.normal.background = VerticalScroll.button_gray_popup;

    popUpSubscriptionTitleStyle.normal.textColor = Color.white;
    popUpSubscriptionTitleStyle.active.textColor = Color.white;

    // Shared with other scripts: the width left for text beside the artwork.
    VerticalScroll.widthOfLabel = popUpWindowWidth - popUpW - popUpW/4;

    if(MenuScript.fontObj != null) {
      greenBtnStyle_popup.font = MenuScript.fontObj;
      greyBtnStyle_popup.font = MenuScript.fontObj;
      back_style1.font = MenuScript.fontObj;
      blueBtnStyle_popup.font = MenuScript.fontObj;
      redBtnStyle_popup.font = MenuScript.fontObj;
    }

    if(MenuScript.fontObj != null) {
      popUpLabelStyle.font = MenuScript.fontObj;
      popUpTitleStyle.font = MenuScript.fontObj;
      popUpLabelStyle.font.material = MenuScript.fontObj.material;
    }

    back_style1.alignment = TextAnchor.MiddleCenter;
    greenBtnStyle_popup.alignment = TextAnchor.MiddleCenter;
    greyBtnStyle_popup.alignment = TextAnchor.MiddleCenter;
    greenBtnStyle_popup.normal.textColor = Color.white;
    greyBtnStyle_popup.normal.textColor = Color.white;
    back_style1.normal.textColor = Color.white;
    greenBtnStyle_popup.active.textColor = Color.white;
    greenBtnStyle_popup.fontStyle = FontStyle.Bold;
    greyBtnStyle_popup.active.textColor = Color.white;
    greyBtnStyle_popup.fontStyle = FontStyle.Bold;

    blueBtnStyle_popup.normal.background = VerticalScroll.blBtnTexture_popup;
    blueBtnStyle_popup.active.background = VerticalScroll.blBtnTexture_popup_selected;
    blueBtnStyle_popup.normal.textColor = Color.white;
    blueBtnStyle_popup.active.textColor = Color.white;
    blueBtnStyle_popup.fontStyle = FontStyle.Bold;
    blueBtnStyle_popup.alignment = TextAnchor.MiddleCenter;

    redBtnStyle_popup.normal.background = VerticalScroll.redButtonTexture;
    redBtnStyle_popup.active.background = VerticalScroll.redButtonTexture_selected;
    redBtnStyle_popup.normal.textColor = Color.white;
    redBtnStyle_popup.fontStyle = FontStyle.Bold;
    redBtnStyle_popup.active.textColor = Color.white;
    redBtnStyle_popup.alignment = TextAnchor.MiddleCenter;

    popUpTitleStyle.normal.textColor = Color.black;

    if(VerticalScroll.popUpTextureBgrnd != null) {
      pop_bgrnd.normal.background = VerticalScroll.popUpTextureBgrnd;
    }
    GUI.BeginGroup (ScaleRect.scaledRect(popUpCurWidth, popUpCurHeight, popUpWindowWidth, popUpWindowHeight),
                    string.Empty, pop_bgrnd);
    // sx and sy are one percent of the window size, so the Back button keeps its relative place;
    // in a 640-wide window it sits at x of about 24.
    float sx = popUpWindowWidth/100f;
    float sy = popUpWindowHeight/100f;
    // Back closes the popup, resets the description scroll and records the closed state in
    // appState.
    if(GUI.Button(new Rect(sx*3.7593f, sy*3.4615f,56,sy*6.1538f), "Back", back_style1)) {
      scrollPosition_ver = Vector2.zero;
      POPUP_ENABLED = false;
      showMainScene = true;
      appState.isPopUpEnabled = POPUP_ENABLED;
    }

    //if tempTexture poster is empty then display default large thumbnail texture
    if(tempTexture == null) {
      envelopeTitle.normal.background = HorizontalScroll.pop_Up_TextPlaceHolder;
    }else {
      envelopeTitle.normal.background = tempTexture;
    }
    GUI.Label(ScaleRect.scaledRect(res,popUpImageY,popUpW,popUpH), string.Empty,
              envelopeTitle);//show the poster image

    // Frame overlay: the book frame for books or products tied to a book, the subscription overlay
    // otherwise.
    if((product != null && product.productType == EnumTypes.ProductType.BOOK) || book != null) {
      envelopeTitle.normal.background = VerticalScroll.grframeDetail;
    }else {
      envelopeTitle.normal.background = VerticalScroll.overlaySubscriptionDetail;
    }
    GUI.Label(ScaleRect.scaledRect(res,popUpImageY,popUpW,popUpH),string.Empty,
              envelopeTitle);
    popUpLabelStyle.normal.textColor = Color.blue;
    greenBtnStyle_popup.font = MenuScript.popButton;
    greyBtnStyle_popup.font = MenuScript.popButton;
    blueBtnStyle_popup.font = MenuScript.popButton;
    redBtnStyle_popup.font = MenuScript.popButton;
    popUpLabelStyle.normal.textColor = Color.white;

    popUpTitleStyle.font = MenuScript.fontBold;
    popUpTitleStyle.fontStyle = FontStyle.Bold;
    // The title sits to the right of the artwork, starting at 1.25 artwork widths.
    GUI.Label(ScaleRect.scaledRect(popUpW+popUpW/4,popUpImageY,popUpWindowWidth -
                         popUpW - popUpW/4,popUpWindowHeight/2),
              string.Empty+title,popUpTitleStyle);

    icon.normal.background = VerticalScroll.iconTexture[ages];
    GUI.Button(ScaleRect.scaledRect(popUpW+popUpW/4,popUpImageY+popUpMargin,30
                          ,20), string.Empty,icon);
    popUpLabelStyle.font = MenuScript.groupDes;
    popUpLabelStyle.normal.textColor = Color.black;
    multiLineTextStyle.font = MenuScript.shortDes;
    multiLineTextStyle.font.material = MenuScript.shortDes.material;
    multiLineTextStyle.fontStyle = FontStyle.Normal;
    multiLineTextStyle.normal.textColor = Color.black;
    multiLineTextStyle.fontSize = 13;

    // The popup uses the green popup style for every purchase state.
    GUIStyle[] purchaseButtonStyles2 = new GUIStyle[] {
      greenBtnStyle_popup,
      greenBtnStyle_popup,
      greenBtnStyle_popup,
      greenBtnStyle_popup,
      greenBtnStyle_popup
    };

    //START : desctiption texter generation

    int tempWidth = popUpWindowWidth - popUpW - popUpW/2;
    int tempHeight = popUpWindowHeight/2;
    // The description area lies beside the artwork, below the title and age icon.
    Rect tempDescriptionRect = ScaleRect.scaledRect(popUpW+popUpW/4, popUpImageY +
                                          popUpMargin*2, popUpWindowWidth - popUpW - popUpW/2
                                          +30, Screen.width/2.8f - 50);
    // The text is wrapped here only to count lines for the scroll height; drawVerticalTextScroll
    // draws it whole as one box.
    this.multipleLines = singleLineToMultipleLines(name, tempWidth + 20);

    if(this.multipleLines.Length > 0) {
      // Content height is (lines + 1) times (fontHeight + ceil(Screen.height * 14 / 600) - 12). On
      // a 600-high screen the extra term is 2, so 10 lines at fontHeight 15 give 11 * 17 = 187; on
      // a 1200-high screen the term is 16.
      int scrolllHeight = (this.multipleLines.Length + 1) * (VerticalScroll.fontHeight +
                          ((int)Math.Ceiling(Screen.height * 14 / 600d) - 12));
      Rect tempViewRect = ScaleRect.scaledRect(0, 0, tempWidth, scrolllHeight);
      Rect tempScrollRect = ScaleRect.scaledRect(5, 0, tempWidth, tempViewRect.height);
      drawVerticalTextScroll(tempDescriptionRect, tempViewRect, tempScrollRect, tempWidth, name);

    }
    if(VerticalScroll.loading_Back_texture != null) {
      popUpLoadingStyle.normal.background = VerticalScroll.loading_Back_texture;
    }
    if(VerticalScroll.loading_Back_texture_blue != null) {
      popUpLoadingStyle_blue.normal.background = VerticalScroll.loading_Back_texture_blue;
    }
    //END : desctiption texter generation

    popUpSubscriptionTitleStyle.font = MenuScript.groupDes;
    popUpSubscriptionTitleStyle.alignment = TextAnchor.MiddleCenter;

    Rect infoLabelRect = ScaleRect.scaledRect(res, popUpImageY + popUpH + popUpMargin/4, popUpW,
                                              VerticalScroll.button_gray_popup.height);
    // Info line: times read for an owned, installed book, otherwise the release date; the renewal
    // period for subscriptions.
    if(productType == EnumTypes.ProductType.BOOK) {
      if(book.currentlyOwned && book.installedFullRevision != null &&
         book.installedFullRevision.mediaState == MediaState.INSTALLED) {
        GUI.Label(infoLabelRect, "Times Read: " + book.installedFullRevision.bookReadCount,
                  popUpSubscriptionTitleStyle);
      }else {
        GUI.Label(infoLabelRect, "Released: " + book.releaseDate.ToString("dd-MMM-yyyy"),
                  popUpSubscriptionTitleStyle);
      }
    }else if(productType == EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION) {
      GUI.Label(infoLabelRect, "Renews every " + product.durationOfSubscriptionPeriod + " Days",
                popUpSubscriptionTitleStyle);
    }else {
    }

    // Buttons stack below the artwork. In landscape (margin 30, artwork 140, imageY 73) they start
    // at y 250, 294 and 338, each 30 high with 14-pixel gaps; margin/4 is 7 in integer division.
    Rect firstButtonRect = ScaleRect.scaledRect(res, popUpImageY + popUpH + popUpMargin + popUpMargin/4,
                                                popUpW_Subscription, popUpMargin);
    Rect secondButtonRect = ScaleRect.scaledRect(res, popUpImageY + popUpH + popUpMargin*2 + popUpMargin/4*3,
                                                 popUpW_Subscription, popUpMargin);
    Rect thirdButtonRect = ScaleRect.scaledRect(res, popUpImageY + popUpH + popUpMargin*3 + popUpMargin/4*5,
                                                popUpW_Subscription, popUpMargin);

    // Same state machine as the grid cells, with longer labels; the sample's Update uses the third
    // slot because the second holds Read Sample.
    if (productType == EnumTypes.ProductType.BOOK) {
      if (book.currentlyOwned) {
        if (book.installedFullRevision == null) {
          if (GUI.Button(firstButtonRect, "Download", redBtnStyle_popup)) {
            InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
          }
        } else if (book.installedFullRevision.mediaState == MediaState.DOWNLOADING ||
                   book.installedFullRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED ||
                   book.installedFullRevision.mediaState == MediaState.DOWNLOAD_WAITING ||
                   book.installedFullRevision.mediaState == MediaState.INSTALLING) {
          if (book.installedFullRevision.mediaState == MediaState.DOWNLOADING ||
              book.installedFullRevision.mediaState == MediaState.DOWNLOAD_WAITING) {
            if (GUI.Button(firstButtonRect, "Pause", redBtnStyle_popup)) {
              readerDownloadManager.stopDownloadBookRevision(book.bookId,
                                                             BookRevisionType.FULL_REVISION);
            }
          } else if (book.installedFullRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED) {
            if (GUI.Button(firstButtonRect, "Download", redBtnStyle_popup)) {
              InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
            }
          } else if (book.installedFullRevision.mediaState == MediaState.INSTALLING) {
            using (var guiSaver = new UnityGuiEnabledSaver()) {
              GUI.enabled = false;
              GUI.Button(firstButtonRect, "Installing", redBtnStyle_popup);
            }
          }

          //this shows where the download is at
          float progress = (float)book.installedFullRevision.downloadProgress / 100;
          GUI.Label(ScaleRect.scaledRect(res, popUpImageY + popUpH/2 + 14,
                               popUpW, VerticalScroll.loading_Back_texture.height), string.Empty, popUpLoadingStyle);
          GUI.BeginGroup(new Rect(res, popUpImageY + popUpH/2 + 14,
                                  popUpW * progress, VerticalScroll.loading_Back_texture.height));
          GUI.Box(new Rect(0, 0, popUpW, VerticalScroll.loading_Back_texture_blue.height), string.Empty,
                  loadingTextureStyle_blue);
          GUI.EndGroup();
        } else if (book.installedFullRevision.mediaState == MediaState.INSTALLED) {
          if (GUI.Button(firstButtonRect, "Read Book", redBtnStyle_popup)) {
            InitiateReadBook(book, EnumTypes.BookVariantType.FULL, idForPopUp);
          }
          if (book.latestFullRevision.revisionId != book.installedFullRevision.revisionId &&
              GUI.Button(secondButtonRect, "Update", greyBtnStyle_popup)) {
            InitiateDownload(book.bookId, BookRevisionType.FULL_REVISION);
          }
        }
      } else {
        if (book.latestFullRevision != null) {
          DrawPurchaseButton(firstButtonRect, purchaseButtonLabelsDetailsPopup, purchaseButtonStyles2, product);
        }

        if (book.latestSampleRevision != null) {
          if (book.installedSampleRevision == null) {
            if (GUI.Button(secondButtonRect, "Download Sample", blueBtnStyle_popup)) {
              InitiateDownload(book.bookId, BookRevisionType.SAMPLE_REVISION);
            }
          } else if (book.installedSampleRevision.mediaState == MediaState.DOWNLOADING ||
                     book.installedSampleRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED ||
                     book.installedSampleRevision.mediaState == MediaState.DOWNLOAD_WAITING ||
                     book.installedSampleRevision.mediaState == MediaState.INSTALLING) {
            if (book.installedSampleRevision.mediaState == MediaState.DOWNLOADING ||
                book.installedSampleRevision.mediaState == MediaState.DOWNLOAD_WAITING) {
              if (GUI.Button(secondButtonRect, "Pause", blueBtnStyle_popup)) {
                readerDownloadManager.stopDownloadBookRevision(book.bookId, BookRevisionType.SAMPLE_REVISION);
              }
            } else if (book.installedSampleRevision.mediaState == MediaState.PARTIALLY_DOWNLOADED) {
              if (GUI.Button(secondButtonRect, "Download Sample", blueBtnStyle_popup)) {
                InitiateDownload(book.bookId, BookRevisionType.SAMPLE_REVISION);
              }
            } else if (book.installedSampleRevision.mediaState == MediaState.INSTALLING) {
              using (var guiSaver = new UnityGuiEnabledSaver()) {
                GUI.enabled = false;
                GUI.Button(secondButtonRect, "Installing", blueBtnStyle_popup);
              }
            }

            //this shows where the download is at
            float progress = (float)book.installedSampleRevision.downloadProgress / 100;
            GUI.Label(ScaleRect.scaledRect(res, popUpImageY + popUpH/2 + 14, popUpW,
                                 VerticalScroll.loading_Back_texture.height), string.Empty, popUpLoadingStyle);
            GUI.BeginGroup(new Rect(res, popUpImageY + popUpH/2 + 14, popUpW * progress,
                                    VerticalScroll.loading_Back_texture.height));
            GUI.Box(new Rect(0, 0, popUpW, VerticalScroll.loading_Back_texture_blue.height), string.Empty,
                    loadingTextureStyle_blue);
            GUI.EndGroup();
          } else if (book.installedSampleRevision.mediaState == MediaState.INSTALLED) {
            if (GUI.Button(secondButtonRect, "Read Sample", blueBtnStyle_popup)) {
              InitiateReadBook(book, EnumTypes.BookVariantType.SAMPLE, idForPopUp);
            }
            if (book.latestSampleRevision.revisionId != book.installedSampleRevision.revisionId &&
                GUI.Button(thirdButtonRect, "Update", greyBtnStyle_popup)) {
              InitiateDownload(book.bookId, BookRevisionType.SAMPLE_REVISION);
            }
          }
        }
      }
    } else if (productType == EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION) {
      DrawBookListSubscriptionProductButtons(
        firstButtonRect, purchaseButtonLabelsDetailsPopup,
        purchaseButtonStyles2, subscriptionManagementButtonLabelDetailsPopup, redBtnStyle_popup, product);
    } else {
    }

    // In the library, books that are not owned are samples, so they get the large sample badge.
    if(GlobalVariables.librarySceneEnabled && book != null && !book.currentlyOwned) {
      sampleStyle.normal.background = VerticalScroll.sampleLarge;
      GUI.Label(ScaleRect.scaledRect(res + 2, popUpImageY,
                           VerticalScroll.sampleLarge.width, VerticalScroll.sampleLarge.height), string.Empty,
                sampleStyle);
    }
    GUI.EndGroup();

    // Presses inside the window land on the first invisible button, whose true result skips the
    // else branch; presses elsewhere reach the full-screen button, which closes the popup.
    if(GUI.Button(new Rect(popUpCurWidth, popUpCurHeight, popUpWindowWidth, popUpWindowHeight), string.Empty,
                  new GUIStyle())) {
    }else if(GUI.Button(new Rect(0, 0, Screen.width, Screen.height), string.Empty, new GUIStyle())) {
      scrollPosition_ver = Vector2.zero;
      POPUP_ENABLED = false;
      showMainScene = true;
      appState.isPopUpEnabled = POPUP_ENABLED;
    }
    // While the popup is open, a touch drag scrolls the description by the finger's vertical
    // movement.
    if(POPUP_ENABLED && Input.touchCount > 0) {
      Touch touch = Input.touches[0];
      scrollPosition_ver.y += touch.deltaPosition.y;
    }
  }

  /// <summary>
  /// Lays item positions 0 to noOfItems - 1 into horArray row by row: three per row in landscape,
  /// two in portrait. Example, landscape with 7 items and 3 rows: row 0 holds 0, 1, 2; row 1 holds
  /// 3, 4, 5; row 2 holds 6. Items past the last row are not placed, unset cells stay 0, and the
  /// fourth column is allocated but not filled.
  /// </summary>
  public void getValsIn2DArray(int numofRows, int noOfItems) {
    //vertical
    int horIndex = 0;
    int verIndex = 0;
    int densityFactor = numofRows;
    horArray = new int[numofRows, 4];
    for(int  i = 0; i < noOfItems; i++) {
      if(verIndex < densityFactor) {
        horArray[verIndex, horIndex] = i ;
        // Wraps after column 2, or after column 1 in portrait.
        if(horIndex > 1 || (horIndex > 0 && VerticalScroll.isPortrait)) {
          horIndex = 0;
          verIndex += 1;
        }
        else {
          horIndex += 1;
        }
      }
    }
  }

  /// <summary>
  /// Draws the header: a refresh button at the left, the store, library and settings tab buttons at
  /// the right edge, and the current section's title image in the middle. images holds pairs: 0 and
  /// 1 for refresh pressed and normal, then selected and unselected for library (2, 3), settings
  /// (4, 5) and store (6, 7).
  /// </summary>
  public void drawHeader(Rect groupRect, Texture2D[] images) {
    GUIStyle menuBtn = new GUIStyle();
    GUIStyle topTextureStyle = new GUIStyle();
    GUIStyle storeBtnStyle = new GUIStyle();
    GUIStyle libraryBtnStyle = new GUIStyle();
    GUIStyle settingsBtnStyle = new GUIStyle();
    GUIStyle refBtnStyle = new GUIStyle();
    int menuBtnSize = 34;
    int heightSize = 33;
    int iconHeightSize  = 30;
    int iconYpos = 15;
    int iconGap =  20;

    if(showMainScene) {
      GUI.enabled = true;
    }
    else {
      GUI.enabled = false;
    }

    GUI.BeginGroup(groupRect, string.Empty);

    //loading_ref_feature
    refBtnStyle.normal.background = images[1];
    refBtnStyle.active.background = images[0];
    if(GUI.Button(ScaleRect.scaledRect(groupRect.x + 25, groupRect.y + 25, images[1].width,images[1].height),
                  string.Empty, refBtnStyle)) {
      RefreshReaderdata();
    }

    if(GlobalVariables.storeSceneEnabled) {
      storeBtnStyle.normal.background = images[6];
    }else {
      storeBtnStyle.normal.background = images[7];
    }
    int iconGapValue = 10;
    // Tab buttons are 44 pixels apart counted from the right edge: store at width - 132, library
    // at width - 88, settings at width - 44.
    int gap = menuBtnSize + iconGapValue;

    if(GUI.Button(ScaleRect.scaledRect(Screen.width - (gap*3), iconYpos, images[7].width,images[7].height),
                  string.Empty, storeBtnStyle)) {
      // A switch is accepted only to another tab and only when no slide is running. It records the
      // previous tab for MovetheUI, parks the tab not taking part in the slide off the right edge,
      // stops both glides, resets the grid and store cover-flow scrolls, sets exactly one scene
      // flag and updates appState.
      if(!GlobalVariables.storeSceneEnabled && !movefinished) {
        movefinished = true;
        if(GlobalVariables.settingsSceneEnabled) {
          previousTabselected = "settings";
          LibraryGroupX = width;
        }
        else if(GlobalVariables.librarySceneEnabled) {
          previousTabselected = "library";
          settingGroupX = width;
        }
        else {
          previousTabselected = "store";
        }
        speed = 0;
        speed_CoverFlow = 0;
        scrollPosition1.y = 0;
        scrollPosition.x = 0;
        GlobalVariables.storeSceneEnabled = true;
        GlobalVariables.librarySceneEnabled = false;
        GlobalVariables.settingsSceneEnabled = false;
        appState.view = View.STORE;
        appState.selectedTabIndex = menuIndexForStore;
      }
    }
    if(GlobalVariables.librarySceneEnabled) {
      libraryBtnStyle.normal.background = images[2];
    }else {
      libraryBtnStyle.normal.background = images[3];
    }

    if(GUI.Button(ScaleRect.scaledRect(Screen.width - (gap*2), iconYpos, images[3].width,images[3].height), string.Empty,
                  libraryBtnStyle)) {
      if(!GlobalVariables.librarySceneEnabled && !movefinished) {
        movefinished = true;
        if(GlobalVariables.settingsSceneEnabled) {
          previousTabselected = "settings";
          // From settings, the library is parked at -width so it enters from the left.
          LibraryGroupX = -width;
        }
        else if(GlobalVariables.librarySceneEnabled) {
          previousTabselected = "library";
        }
        else {
          previousTabselected = "store";
        }
        speed = 0;
        speed_CoverFlow = 0;
        scrollPosition1.y = 0;
        scrollPosition_lib.x = 0;
        GlobalVariables.librarySceneEnabled = true;
        GlobalVariables.storeSceneEnabled = false;
        GlobalVariables.settingsSceneEnabled = false;
        appState.view = View.LIBRARY;
        appState.selectedTabIndex = menuIndexForLibrary;
      }
    }
    if(GlobalVariables.settingsSceneEnabled) {
      settingsBtnStyle.normal.background = images[4];
    }else {
      settingsBtnStyle.normal.background = images[5];
    }

    if(GUI.Button(ScaleRect.scaledRect(Screen.width - gap, iconYpos, images[5].width,images[5].height), string.Empty,
                  settingsBtnStyle)) {
      bool reader_nabiModeEnabled = false;

      if(reader_nabiModeEnabled) {
        StartCoroutine(displayNabiModeMessage());
      }else {
        // Switching to settings leaves the glides and scroll offsets as they are.
        if(!GlobalVariables.settingsSceneEnabled && !movefinished) {
          movefinished = true;
          if(GlobalVariables.settingsSceneEnabled) {
            previousTabselected = "settings";
          }
          else if(GlobalVariables.librarySceneEnabled) {
            previousTabselected = "library";
            // From the library, the store is parked at the left so only the library and settings
            // move.
            storeGroupX = -width;
          }
          else {
            previousTabselected = "store";
          }

          GlobalVariables.settingsSceneEnabled = true;
          GlobalVariables.librarySceneEnabled = false;
          GlobalVariables.storeSceneEnabled = false;
          appState.view = View.SETTING;
        }
      }
    }

    if(GlobalVariables.storeSceneEnabled) {
      if (HeaderUIScript.textureArrayHeaderStore != null) {
        menuBtn.normal.background = HeaderUIScript.textureArrayHeaderStore;
      }
    }else if(GlobalVariables.librarySceneEnabled) {
      menuBtn.normal.background = HeaderUIScript.textureArrayHeaderLib;
    }else {
      menuBtn.normal.background = HeaderUIScript.textureArrayHeaderSettings;
    }
    // Title image centred: 328 pixels wide, starting 164 pixels left of centre.
    GUI.Label(ScaleRect.scaledRect(Screen.width / 2 - 164, iconYpos, 328, iconHeightSize + 10), string.Empty, menuBtn);

    GUI.EndGroup();
  }

  void Awake () {
    // With multitouch off, the first touch is the only one the touch handlers see.
    Input.multiTouchEnabled = false;

    //Check if theres a currentstate file, if there is, load it and restore the UI state within
    if(File.Exists(SplashScript.persistentData + "/" + currentState)) {
      // Awake runs before Start, so the restored tab, menu tab and popup are in place before the
      // first OnGUI; deleting the file makes the restore happen once.
      DisplayUI(File.ReadAllText(SplashScript.persistentData + "/" + currentState));
      File.Delete(SplashScript.persistentData + "/" + currentState);
    }else {
      Debug.Log("currentState is null");
    }
  }

  //menu script function to draw menu
  public void drawMenuForStore(Rect menuRect, string[] menuStrip) {
    // Draws the store menu strip with widths shared by character count: each character gets
    // (Screen.width - 2 * (60 + menuRect.x)) / total characters. On a 1280-wide screen with
    // menuRect.x 20 and names "New", "Popular", "All" (13 characters), each character gets about
    // 86 pixels and "Popular" about 603.
    isDrawMenu = true;
    float menuWidth;
    float menuBtnWidth =  60 + menuRect.x;
    GUIStyle activeMenuDisplay = new GUIStyle();
    GUIStyle btnStyle = new GUIStyle();
    GUIStyle bgrndMenuStyle = new GUIStyle();

    int totalNoChar = 0;
    foreach(string obj in menuStrip) {
      totalNoChar += obj.Length;
    }
    // With only empty names totalNoChar is 0, and the float division gives an infinite width
    // rather than an exception.
    menuWidth = (Screen.width - (menuBtnWidth*2))/totalNoChar;

    if(MenuScript.groupfontobj != null) {
      activeMenuDisplay.font = MenuScript.groupfontobj;
      btnStyle.font = MenuScript.groupfontobj;
      activeMenuDisplay.font.material = MenuScript.groupfontobj.material;
    }
    activeMenuDisplay.normal.background = VerticalScroll.menuBgTexture;
    btnStyle.normal.textColor = Color.white;
    activeMenuDisplay.fontStyle = FontStyle.Bold;
    activeMenuDisplay.active.textColor = Color.white;
    bgrndMenuStyle.normal.background = VerticalScroll.menuBgText;
    activeMenuDisplay.alignment = TextAnchor.MiddleCenter;
    activeMenuDisplay.normal.textColor = Color.white;
    activeMenuDisplay.fontStyle = FontStyle.Bold;
    btnStyle.fontStyle = FontStyle.Bold;
    if(showMainScene) {
      GUI.enabled = true;
    }
    else {
      GUI.enabled = false;
    }

    // An empty group drawn with bgrndMenuStyle paints the strip's background.
    GUI.BeginGroup(ScaleRect.scaledRect(menuRect.x, menuScriptObj.menuStartY, Screen.width - (menuRect.x * 2), MenuScript.menuHeight), string.Empty, bgrndMenuStyle);
    GUI.EndGroup();
    float totWidth = 0;

    menuRect.x = menuBtnWidth;
    for(int i = 0; i < menuStrip.Length; ++i) {
      menuRect.width = menuWidth * menuStrip[i].Length;
      totWidth += menuRect.width;
      // The selected tab is drawn with the selected texture and its press is ignored; any other
      // tab becomes selected when pressed and is recorded in appState.
      if(menuIndexForStore == i) {
        activeMenuDisplay.normal.background = VerticalScroll.menuBgSelectedTexture;
        GUI.Button(ScaleRect.scaledRect(menuRect.x, menuRect.y + 2, menuRect.width, menuRect.height - 4), string.Empty +
                   menuStrip[i], activeMenuDisplay);
        activeMenuDisplay.normal.background = VerticalScroll.menuBgTexture;
      }else if(GUI.Button(ScaleRect.scaledRect(menuRect.x, menuRect.y + 2, menuRect.width, menuRect.height - 4), string.Empty +
                          menuStrip[i], activeMenuDisplay)) {
        menuIndexForStore = i;
        appState.selectedTabIndex = menuIndexForStore;
      }
      menuRect.x += menuWidth * menuStrip[i].Length;
    }
    // Cleared on return so changeFontSize goes back to the grid sizes.
    isDrawMenu = false;
  }

  //menu script function to draw menu
  public void drawMenuForLibrary(Rect menuRect, string[] menuStrip) {
    // Same as drawMenuForStore for the library strip, using menuIndexForLibrary.
    isDrawMenu = true;
    float menuWidth;
    float menuBtnWidth =  60 + menuRect.x;
    GUIStyle activeMenuDisplay = new GUIStyle();
    GUIStyle btnStyle = new GUIStyle();
    GUIStyle bgrndMenuStyle = new GUIStyle();

    int totalNoChar = 0;
    foreach(string obj in menuStrip) {
      totalNoChar += obj.Length;
    }
    menuWidth = (Screen.width - (menuBtnWidth*2))/totalNoChar;

    if(MenuScript.groupfontobj != null) {
      activeMenuDisplay.font = MenuScript.groupfontobj;
      btnStyle.font = MenuScript.groupfontobj;
      activeMenuDisplay.font.material = MenuScript.groupfontobj.material;
    }


    activeMenuDisplay.normal.background = VerticalScroll.menuBgTexture;
    btnStyle.normal.textColor = Color.white;
    activeMenuDisplay.fontStyle = FontStyle.Bold;
    activeMenuDisplay.active.textColor = Color.white;
    bgrndMenuStyle.normal.background = VerticalScroll.menuBgText;
    activeMenuDisplay.alignment = TextAnchor.MiddleCenter;
    activeMenuDisplay.normal.textColor = Color.white;
    activeMenuDisplay.fontStyle = FontStyle.Bold;
    btnStyle.fontStyle = FontStyle.Bold;
    if(showMainScene) {
      GUI.enabled = true;
    }
    else {
      GUI.enabled = false;
    }

    GUI.BeginGroup(ScaleRect.scaledRect (menuRect.x, menuScriptObj.menuStartY, Screen.width - (menuRect.x * 2),
                               MenuScript.menuHeight), string.Empty, bgrndMenuStyle);
    GUI.EndGroup();


    menuRect.x = menuBtnWidth;

    for(int i = 0; i < menuStrip.Length; ++i) {
      menuRect.width = menuWidth * menuStrip[i].Length;
      if(menuIndexForLibrary == i) {
        activeMenuDisplay.normal.background = VerticalScroll.menuBgSelectedTexture;
        GUI.Button(ScaleRect.scaledRect(menuRect.x, menuRect.y + 2, menuRect.width, menuRect.height - 4), string.Empty +
                   menuStrip[i], activeMenuDisplay);
        activeMenuDisplay.normal.background = VerticalScroll.menuBgTexture;
      }else if(GUI.Button(ScaleRect.scaledRect(menuRect.x, menuRect.y + 2, menuRect.width, menuRect.height - 4), string.Empty +
                          menuStrip[i], activeMenuDisplay)) {
        menuIndexForLibrary = i;
        appState.selectedTabIndex = menuIndexForLibrary;
      }
      menuRect.x += menuWidth * menuStrip[i].Length;
    }
    isDrawMenu = false;

  }

  // function to rotate coverflow with correct index and product id
  // for horizontal scrolling coverflow
  public int drawStoreCoverFlow(string[] pruduct_Id, Rect slider, Rect rList, Rect rBtn,float xPos_Hor,
                                GUIStyle Bar1, GUIStyle sd, GUIStyle[] textureStyle, GUIStyle textureStyleTemp,
                                Texture2D horTextBackgrnd) {
    // Draws the store's horizontal cover flow of the given products in a scroll view without
    // scrollbars. Items are xPos_Hor apart and only those near the visible window are drawn. A tap
    // returns the item index and, unless the touch was a swipe, opens its popup; otherwise the
    // method returns 1000.
    rScrollFrame = slider;
    RDProduct product = null;
    GUIStyle tempStyle = new GUIStyle();
    GUIStyle temp = new GUIStyle();
    if(showMainScene) {
      GUI.enabled = true;
    }else {
      GUI.enabled = false;
    }
    Rect happy = ScaleRect.scaledRect((Screen.width - xPos_Hor) / 2, rBtn.y, rBtn.width + rBtn.width/2, rBtn.height);

    temp.normal.background = horTextBackgrnd;

    // Background strip spanning the screen width behind the items.
    GUI.DrawTexture(ScaleRect.scaledRect(rBtn.x - (Screen.width - xPos_Hor) / 2, rBtn.y, Screen.width, rBtn.yMax + 100),
                    horTextBackgrnd);
    Rect rInner = new Rect((Screen.width - xPos_Hor) / 2, HorizontalScroll.startY_Hor, rBtn.width, rBtn.height);
    scrollPosition = GUI.BeginScrollView(rScrollFrame, scrollPosition, rList, string.Empty, string.Empty);

    for(int i = 0; i < HorizontalScroll.noOfProducts; ++i) {
      bool stateChanged = false;
      // Visibility test with a margin of (Screen.width - xPos_Hor) / 2 on each side of the window.
      if(rBtn.xMax + (Screen.width - xPos_Hor) / 2 >= this.scrollPosition.x &&
         rBtn.xMin - (Screen.width - xPos_Hor) / 2 <= this.scrollPosition.x +
         rScrollFrame.width) {
        product = readerMain.readerData.productCollection[pruduct_Id[i]];
        Texture2D tempTexture = null;

        if(coverFlowTexture.ContainsKey(product.coverflowImageUrl)) {
          tempTexture = coverFlowTexture[product.coverflowImageUrl];
        }
        if(tempTexture == null) {
          temp.normal.background = HorizontalScroll.horTexture_PlaceHolder;
        }else {
          temp.normal.background = tempTexture;
        }
        //update
        if(GUI.Button(rBtn, string.Empty, temp)) {
          if(!isSwipped) {
            isPopUpForBook = false;
            idForPopUp = product.productId;
            SelectedArrayIndex = i;
            indexClickedOn = i;
            POPUP_ENABLED = true;
            showMainScene = false;
            appState.idForPopUp =  idForPopUp;
            appState.isPopUpForBook = isPopUpForBook;
          }
          // Returns at once on a tap, so the remaining items are not drawn on this pass.
          return i;
        }
        if(stateChanged) {
          if(Application.platform != RuntimePlatform.IPhonePlayer) {
            drawButton = true;
          }
        }
      }
      rBtn.x += xPos_Hor;
      // indexofBtn tracks the item nearest the scroll offset: an offset of 260 with objectWidth
      // 100 gives 2.6, rounded to 3.
      float indexForIteration = scrollPosition.x/HorizontalScroll.objectWidth;
      indexofBtn = Int32.Parse(Mathf.Round(indexForIteration) + (string.Empty));
    }

    GUI.EndScrollView();
    return 1000;
  }

  // function to rotate coverflow with correct index and product id
  // for horizontal scrolling coverflow
  public int drawLibraryCoverFlow(RDLibraryList RDLibraryListId, Rect slider, Rect rList, Rect rBtn, float xPos_Hor,
                                  GUIStyle Bar1, GUIStyle sd, GUIStyle[] textureStyle, GUIStyle textureStyleTemp,
                                  Texture2D horTextBackgrnd) {
    // Library version of the cover flow: positions below the owned count show owned books, later
    // ones sample products with a sample badge drawn behind and in front of the cover, offset by
    // 10 times GlobalVariables.resize.
    rScrollFrame_lib = slider;
    RDProduct product = null;
    RDBook book = null;
    GUIStyle tempStyle = new GUIStyle();
    GUIStyle temp = new GUIStyle();

    if(showMainScene) {
      GUI.enabled = true;
    }else {
      GUI.enabled = false;
    }

    Rect happy = ScaleRect.scaledRect((Screen.width - xPos_Hor) / 2, rBtn.y, rBtn.width + rBtn.width/2, rBtn.height);

    temp.normal.background = horTextBackgrnd;

    GUI.DrawTexture(ScaleRect.scaledRect(rBtn.x - (Screen.width - xPos_Hor) / 2, rBtn.y,
                               Screen.width, rBtn.yMax + 100), horTextBackgrnd);
    Rect rInner = new Rect((Screen.width - xPos_Hor) / 2, HorizontalScroll.startY_Hor, rBtn.width, rBtn.height);
    scrollPosition_lib = GUI.BeginScrollView(rScrollFrame_lib, scrollPosition_lib, rList, string.Empty, string.Empty);
    int xGap = 10;
    for(int i = 0; i < HorizontalScroll.noOfBooks; ++i) {
      bool stateChanged = false;
      if(rBtn.xMax + (Screen.width - xPos_Hor) / 2 >= this.scrollPosition_lib.x && rBtn.xMin - (Screen.width - xPos_Hor)
         / 2 <= this.scrollPosition_lib.x + rScrollFrame_lib.width) {
        string tempURL = null;

        if(i < RDLibraryListId.ownedAndDownloadedBookIds.Length) {
          book = readerMain.readerData.bookCollection[RDLibraryListId.ownedAndDownloadedBookIds[i]];
          tempURL = book.coverflowImageUrl;
        }else {
          product = readerMain.readerData.productCollection[
            RDLibraryListId.sampleProductIds[i - RDLibraryListId.ownedAndDownloadedBookIds.Length]];
          tempURL = product.coverflowImageUrl;
        }

        // The rear badge layer is drawn before the cover button and the front layer after it, so
        // the cover sits between them.
        if(i >= RDLibraryListId.ownedAndDownloadedBookIds.Length) {
          topTextureStyle.normal.background = VerticalScroll.sampleCoverRear;
          GUI.Label(ScaleRect.scaledRect(rBtn.x + xGap * GlobalVariables.resize, rBtn.y + xGap * GlobalVariables.resize,
                               VerticalScroll.sampleCover.width * GlobalVariables.resize,
                               VerticalScroll.sampleCover.height * GlobalVariables.resize),
                    string.Empty, topTextureStyle);
        }
        Texture2D tempTexture = null;
        if(coverFlowTexture.ContainsKey(tempURL)) {
          tempTexture = coverFlowTexture[tempURL];
        }
        if(tempTexture == null) {
          temp.normal.background = HorizontalScroll.horTexture_PlaceHolder;
        }else {
          temp.normal.background = tempTexture;
        }
        //update
        if(GUI.Button(rBtn, string.Empty, temp)) {
          // A tap opens the popup by book id for owned books and by product id for samples, and
          // returns the position.
          SelectedArrayIndex = i;
          indexClickedOn = i;
          POPUP_ENABLED = true;
          showMainScene = false;
          if(i < RDLibraryListId.ownedAndDownloadedBookIds.Length) {
            idForPopUp = book.bookId;
            isPopUpForBook = true;
          }
          else {
            idForPopUp = product.productId;
            isPopUpForBook = false;
          }
          return i;
        }
        if(i >= RDLibraryListId.ownedAndDownloadedBookIds.Length) {
          topTextureStyle.normal.background = VerticalScroll.sampleCover;
          GUI.Label(ScaleRect.scaledRect(rBtn.x + xGap * GlobalVariables.resize, rBtn.y + xGap * GlobalVariables.resize,
                               VerticalScroll.sampleCover.width * GlobalVariables.resize,
                               VerticalScroll.sampleCover.height * GlobalVariables.resize),
                    string.Empty, topTextureStyle);
        }

        if(stateChanged) {
          if(Application.platform != RuntimePlatform.IPhonePlayer) {
            drawButton = true;
          }
        }
      }
      rBtn.x += xPos_Hor;
      float indexForIteration = scrollPosition_lib.x/HorizontalScroll.objectWidth;
      indexofBtn = Int32.Parse(Mathf.Round(indexForIteration) + (string.Empty));
    }
    GUI.EndScrollView();
    return 1000;
  }

  //for vertical scrolling coverflow
  //function to draw description
  public int drawVerticalTextScroll (Rect slider, Rect rList, Rect rBtn, float yPos_Ver, string long_Desc_text) {
    // Draws long_Desc_text as one multi-line box inside a scroll view without scrollbars, scrolled
    // by scrollPosition_ver; the box is drawn only when it intersects the visible frame. It
    // returns 1000 in every case.
    rScrollFrame = slider;
    GUIStyle temp = new GUIStyle();
    scrollPosition_ver = GUI.BeginScrollView(rScrollFrame, scrollPosition_ver, rList, string.Empty, string.Empty);
    bool stateChanged = false;
    //for loading product description
    if(rBtn.yMax >= this.scrollPosition_ver.y && rBtn.yMin <= this.scrollPosition_ver.y +
       rScrollFrame.height) { //if only button is in the current viewing area
      GUI.Box(rBtn, long_Desc_text, multiLineTextStyle);//text desc
      if(stateChanged && Application.platform != RuntimePlatform.IPhonePlayer) {
        drawButton = true;
      }
    }
    rBtn.y += yPos_Ver + 10f;

    GUI.EndScrollView();
    return 1000;
  }

  //to do scrolling by touch event
  public void touchStats() {
    // Vertical drag and glide for the grid, the counterpart of the cover-flow handlers. It yields
    // to them: while a horizontal touch or glide is active it returns at once. Every grid move
    // also moves the active tab's cover flow by the move times Hor_Ver_scroll_ratio.
    Hor_Ver_scroll_ratio = horizontalScrollObj.list2.width/verticalScrollObj.list.height;
    if(isHorTouch || speed_CoverFlow!=0) {
      return;
    }
    if(Input.touchCount > 0) {
      Touch touch = Input.touches[0]; //call first touch event
      // A new touch clears the swipe flag, so a tap without movement can open a cell, and records
      // the row under the finger.
      if(touch.phase == TouchPhase.Began) {
        startingPos = scrollPosition1.y;
        endPos = 0;
        speed = 0;
        startTime = Time.time;
        inertia = false;
        endTime = 0;
        isSwipped = false;
        selected = TouchToRowIndex(touch.position);
      }else if(touch.phase == TouchPhase.Canceled) {
        is_Scrolling = false;
        endPos = scrollPosition1.y;
        endTime = Time.time;
        inertia = true;
        isVerTouch = false;

        if(endTime - startTime > 0) {
          speed = (endPos - startingPos) / (endTime - startTime);
        }
        else {
          speed = 0;
        }
        startTime = 0;
        endTime = 0;
      }
      else if(touch.phase == TouchPhase.Moved) {
        // Any movement turns the touch into a swipe, which keeps the pending tap from opening a
        // popup.
        selected = -1;
        isSwipped = true;
        previousDelta = touch.deltaPosition.y;

        float y = gety(touch.position);
        this.y = y;

        // Only drags inside the grid frame scroll it; gety turns the bottom-based touch y into a
        // top-based GUI y for the test.
        if(y >= rScrollFrame.yMin && y <= rScrollFrame.yMax) {
          is_Scrolling = true;
          if(isHorTouch) {
            scrollPosition1.y += scrollAmt/2;
          }
          else {
            // Touch y grows upward, so adding the delta scrolls the content along with the finger;
            // the factor 3 amplifies the drag.
            scrollPosition1.y += touch.deltaPosition.y * 3;
          }
          if(GlobalVariables.storeSceneEnabled) {
            scrollPosition.x += touch.deltaPosition.y * 3 * Hor_Ver_scroll_ratio;
          }
          else {
            scrollPosition_lib.x += touch.deltaPosition.y * 3 * Hor_Ver_scroll_ratio;
          }
          isVerTouch = true;
        }
      }else if(touch.phase == TouchPhase.Ended) {
        isVerTouch = false;
        is_Scrolling = false;
        endPos = scrollPosition1.y;
        endTime = Time.time;
        inertia = true;
        if(endTime - startTime > 0) {
          speed = (endPos - startingPos) / (endTime - startTime);
        }
        else {
          speed = 0;
        }
        startTime = 0;
        endTime = 0;
      }
    }
    else if(is_Scrolling && Input.touchCount == 0) {
      isVerTouch = false;
      is_Scrolling = false;
      endPos = scrollPosition1.y;
      endTime = Time.time;
      inertia = true;
      if(endTime - startTime > 0) {
        speed = (endPos - startingPos) / (endTime - startTime);
      }
      else {
        speed = 0;
      }
      startTime = 0;
      endTime = 0;
    }

    // Same glide as the cover flow: speed moves 30 toward zero on each call and stops within plus
    // or minus 20, and the active tab's cover flow follows at the ratio.
    if(speed < -20f) {
      scrollPosition1.y = scrollPosition1.y + speed * Time.deltaTime;
      if(GlobalVariables.storeSceneEnabled) {
        scrollPosition.x += speed * Time.deltaTime * Hor_Ver_scroll_ratio;
      }
      else {
        scrollPosition_lib.x += speed * Time.deltaTime * Hor_Ver_scroll_ratio;
      }
      if(speed < 10f) {
        speed += 30.0f;
      }
      else {
        speed = 0;
        inertia = false;
      }
    }else if(speed > 20f) {
      scrollPosition1.y =  scrollPosition1.y + speed * Time.deltaTime;
      if(GlobalVariables.storeSceneEnabled) {
        scrollPosition.x += speed * Time.deltaTime * Hor_Ver_scroll_ratio;
      }
      else {
        scrollPosition_lib.x += speed * Time.deltaTime * Hor_Ver_scroll_ratio;
      }
      if(speed > -10) {
        speed -= 30.0f;
      }
      else {
        speed = 0;
        inertia = false;
      }
    }else {
      speed = 0f;
    }
  }

  //function to do scrolling by touch event
  public void touchStatsCoverFlowScroll() {
    // Store cover-flow version of touchStatsCoverFlowScroll_lib, working on scrollPosition; here
    // is_Scrolling_CoverFlow is set only when the drag lies inside the strip's band.
    Hor_Ver_scroll_ratio = horizontalScrollObj.list2.width/verticalScrollObj.list.height;
    if(isVerTouch || speed!=0) {
      return;
    }
    if(Input.touchCount > 0) {
      Touch touch = Input.touches[0]; //call first touch event
      if(touch.phase == TouchPhase.Began) {
        startingPos_CoverFlow = scrollPosition.x;
        endPos_CoverFlow = 0;
        speed_CoverFlow = 0;
        startTime_CoverFlow = Time.time;
        inertia_CoverFlow = false;
        endTime_CoverFlow = 0;
      }else if(touch.phase ==  TouchPhase.Canceled) {
        isHorTouch = false;
        is_Scrolling_CoverFlow = false;
        endPos_CoverFlow = scrollPosition.x;
        endTime_CoverFlow = Time.time;
        inertia_CoverFlow = true;
        if(endTime_CoverFlow - startTime_CoverFlow > 0) {
          speed_CoverFlow = (endPos_CoverFlow - startingPos_CoverFlow) / (endTime_CoverFlow - startTime_CoverFlow);
        }
        else {
          speed_CoverFlow = 0;
        }
        startTime_CoverFlow = 0;
        endTime_CoverFlow = 0;
      }
      else if(touch.phase ==  TouchPhase.Moved) {
        previousDelta = touch.deltaPosition.x;
        float x = getx(touch.position);
        float y = gety(touch.position);
        this.x = x;

        if( x >= rScrollFrame.xMin && x <= rScrollFrame.xMax && y < HorizontalScroll.touch_Bound_Hor &&
            y > HeaderUIScript.headerHeight) {
          if(VerticalScroll.isPortrait) {
            scrollAmt = -touch.deltaPosition.x * 6;
          }else {
            scrollAmt = -touch.deltaPosition.x * 4;
            scrollPosition1.y += (scrollAmt/Hor_Ver_scroll_ratio);
          }
          isHorTouch = true;
          is_Scrolling_CoverFlow = true;
          scrollPosition.x += scrollAmt;
        }
      }else if(touch.phase ==  TouchPhase.Ended) {
        is_Scrolling_CoverFlow = false;
        endPos_CoverFlow = scrollPosition.x;
        endTime_CoverFlow = Time.time;
        inertia_CoverFlow = true;
        if(endTime_CoverFlow - startTime_CoverFlow > 0) {
          speed_CoverFlow = (endPos_CoverFlow - startingPos_CoverFlow) / (endTime_CoverFlow - startTime_CoverFlow);
        }
        else {
          speed_CoverFlow = 0;
        }

        startTime_CoverFlow = 0;
        endTime_CoverFlow = 0;
        isHorTouch = false;
      }
    }
    else if(is_Scrolling_CoverFlow && Input.touchCount == 0) {

      isHorTouch = false;
      is_Scrolling_CoverFlow = false;
      endPos_CoverFlow = scrollPosition.x;
      endTime_CoverFlow = Time.time;
      inertia_CoverFlow = true;
      if(endTime_CoverFlow - startTime_CoverFlow > 0) {
        speed_CoverFlow = (endPos_CoverFlow - startingPos_CoverFlow) / (endTime_CoverFlow - startTime_CoverFlow);
      }
      else {
        speed_CoverFlow = 0;
      }

      startTime_CoverFlow = 0;
      endTime_CoverFlow = 0;
    }

    if(speed_CoverFlow < -20f) {
      scrollPosition.x = scrollPosition.x + speed_CoverFlow * Time.deltaTime;
      scrollPosition1.y += speed_CoverFlow * Time.deltaTime/Hor_Ver_scroll_ratio;
      if(speed_CoverFlow < 10f) {
        speed_CoverFlow += 30.0f;
      }
      else {
        speed_CoverFlow = 0;
        inertia_CoverFlow = false;
      }
    }else if(speed_CoverFlow > 20f) {
      scrollPosition.x =  scrollPosition.x + speed_CoverFlow * Time.deltaTime;
      scrollPosition1.y += speed_CoverFlow * Time.deltaTime/Hor_Ver_scroll_ratio;
      if(speed_CoverFlow > -10) {
        speed_CoverFlow -= 30.0f;
      }
      else {
        speed_CoverFlow = 0;
        inertia_CoverFlow = false;
      }
    }else {
      speed_CoverFlow = 0f;
    }
  }

  // function to select row index
  // vertical scrolling grid
  public int TouchToRowIndex(Vector2 touchPos) {
    //we get the area and deviding the touch position by the area
    float tempHeight = (Screen.height - touchPos.y);

    // Turns a touch into a row: distance from the screen top plus this.scrollPosition.y, divided
    // by rowSize.y and capped at noOfBooks. On an 800-high screen a touch at y 600 is 200 from the
    // top; with no offset and rows of 100 that is row 2.
    tempHeight += this.scrollPosition.y;
    int index = (int)(tempHeight / rowSize.y);
    index = Mathf.Min(index, HorizontalScroll.noOfBooks);
    return index;
  }

  // function to select column index
  // horizontal scrolling
  public int TouchToRowIndexHorizontal(Vector2 touchPos) {

    // Column counterpart measured from the right edge: distance from the right plus
    // scrollPosition.x, divided by rowSize.x and capped at noOfBooks.
    float tempWidth = (Screen.width - touchPos.x);

    tempWidth += this.scrollPosition.x;
    int index = (int)(tempWidth / rowSize.x);
    index = Mathf.Min(index, HorizontalScroll.noOfBooks);
    return index;
  }

  //function to get y touch
  public float gety(Vector2 pos) {
    // Touch positions count y from the bottom while GUI counts from the top; at height 800 a touch
    // at y 600 becomes 200.
    return Screen.height - pos.y;
  }

  /// <summary>
  /// Returns the distance from the right screen edge: on a 1280-wide screen x 1000 gives 280. The
  /// touch handlers compare this value with their frame bounds.
  /// </summary>
  public static float getx(Vector2 pos) {
    return Screen.width - pos.x;
  }

  /// <summary>
  /// Loads three images per product (large thumbnail, small thumbnail, cover flow) into the static
  /// caches, one request at a time. An image already cached by URL is skipped; one saved as
  /// productId.png in its folder under persistentData is read back through the file protocol;
  /// otherwise it is fetched from its URL, decoded and saved there for next time.
  /// </summary>
  public IEnumerator downloadAllProductImages(string[] product_id) {
    string location = SplashScript.persistentData;
    Debug.Log(location);
    int index = 0;
    while(index < product_id.Length) {
      RDProduct rdProduct = readerMain.readerData.productCollection[product_id[index]];
      // Files on disk are named by product id, while the caches are keyed by image URL.
      string fileName = rdProduct.productId + ".png";

      string smallThumbnailPath = location + "/small_thumbnail/";
      string largeThumbnailPath = location + "/large_thumbnail/";

      string coverflowImageUrlPath = location + "/coverflow_image/";

      // Set inside the loop before the first yield, so it is already true when StartCoroutine
      // returns to Update.
      isImageDownloading = true;

      //get large thumbnail
      if(!largeThumbnailTexture.ContainsKey(rdProduct.largeThumbnailUrl)) {
        //if not already downloaded then download it from the website.
        if(!File.Exists(largeThumbnailPath + fileName)) {
          if(!Directory.Exists(largeThumbnailPath)) {
            Directory.CreateDirectory(largeThumbnailPath);
          }
          WWW wwwLargeThumbnail = new WWW(rdProduct.largeThumbnailUrl);
          yield return wwwLargeThumbnail;
          // A failed request waits one frame and leaves the image neither cached nor saved.
          if(wwwLargeThumbnail.error != null) {
            yield return null;
          }else if(wwwLargeThumbnail.isDone) {
            // LoadImage resizes the empty 0 by 0 texture to the decoded image.
            Texture2D tempTextureLarge = new Texture2D(0, 0);
            tempTextureLarge.LoadImage(wwwLargeThumbnail.bytes);
            largeThumbnailTexture.Add(rdProduct.largeThumbnailUrl, tempTextureLarge);
            // Saved only after a successful network fetch, so later runs load the file from disk.
            File.WriteAllBytes(largeThumbnailPath + fileName, wwwLargeThumbnail.bytes);
            tempTextureLarge = null;
            wwwLargeThumbnail = null;
          }
        }else {
          WWW wwwLargeThumbnail = new WWW(HorizontalScroll.file_protocol + largeThumbnailPath + fileName);
          yield return wwwLargeThumbnail;
          if(wwwLargeThumbnail.error != null) {
            yield return null;
          }else if(wwwLargeThumbnail.isDone) {
            Texture2D tempTextureLarge = new Texture2D(0, 0);
            tempTextureLarge.LoadImage(wwwLargeThumbnail.bytes);
            largeThumbnailTexture.Add(rdProduct.largeThumbnailUrl, tempTextureLarge);
            tempTextureLarge = null;
          }
          wwwLargeThumbnail = null;
        }
      }

      //get small thumbnail
      if(!smallThumbnailTexture.ContainsKey(rdProduct.smallThumbnailUrl)) {
        //if not already downloaded then download it from the website.
        if(!File.Exists(smallThumbnailPath + fileName)) {
          if(!Directory.Exists(smallThumbnailPath)) {
            Directory.CreateDirectory(smallThumbnailPath);
          }
          WWW wwwSmallThumbnail = new WWW(rdProduct.smallThumbnailUrl);
          yield return wwwSmallThumbnail;
          if(wwwSmallThumbnail.error != null) {
            yield return null;
          }else if(wwwSmallThumbnail.isDone) {
            Texture2D tempTextureSmall = new Texture2D(0, 0);
            tempTextureSmall.LoadImage(wwwSmallThumbnail.bytes);
            smallThumbnailTexture.Add(rdProduct.smallThumbnailUrl, tempTextureSmall);
            File.WriteAllBytes(smallThumbnailPath + fileName, wwwSmallThumbnail.bytes);
            tempTextureSmall = null;
            wwwSmallThumbnail = null;
          }
        }else {
          WWW wwwSmallThumbnail = new WWW(HorizontalScroll.file_protocol + smallThumbnailPath + fileName);
          yield return wwwSmallThumbnail;
          if(wwwSmallThumbnail.error != null) {
            yield return null;
          }else if(wwwSmallThumbnail.isDone) {
            Texture2D tempTextureSmall = new Texture2D(0, 0);
            tempTextureSmall.LoadImage(wwwSmallThumbnail.bytes);
            smallThumbnailTexture.Add(rdProduct.smallThumbnailUrl, tempTextureSmall);
            tempTextureSmall = null;
          }
          wwwSmallThumbnail = null;
        }
      }

      //get cover flow image
      if(!coverFlowTexture.ContainsKey(rdProduct.coverflowImageUrl)) {
        //if not already downloaded then download it from the website.
        if(!File.Exists(coverflowImageUrlPath + fileName)) {
          if(!Directory.Exists(coverflowImageUrlPath)) {
            Directory.CreateDirectory(coverflowImageUrlPath);
          }
          WWW wwwCoverflowImageUrlFileName = new WWW(rdProduct.coverflowImageUrl);
          yield return wwwCoverflowImageUrlFileName;
          if(wwwCoverflowImageUrlFileName.error != null) {
            yield return null;
          }else if(wwwCoverflowImageUrlFileName.isDone) {
            Texture2D tempTextureCover = new Texture2D(0, 0);
            tempTextureCover.LoadImage(wwwCoverflowImageUrlFileName.bytes);
            coverFlowTexture.Add(rdProduct.coverflowImageUrl, tempTextureCover);
            File.WriteAllBytes(coverflowImageUrlPath + fileName, wwwCoverflowImageUrlFileName.bytes);
            wwwCoverflowImageUrlFileName = null;
            tempTextureCover = null;
          }
        }else {
          WWW wwwCoverflowImageUrlFileName = new WWW(HorizontalScroll.file_protocol + coverflowImageUrlPath +
                                                     fileName);
          yield return wwwCoverflowImageUrlFileName;
          if(wwwCoverflowImageUrlFileName.error != null) {
            yield return null;
          }else if(wwwCoverflowImageUrlFileName.isDone) {
            Texture2D tempTextureCover = new Texture2D(0, 0);
            tempTextureCover.LoadImage(wwwCoverflowImageUrlFileName.bytes);
            coverFlowTexture.Add(rdProduct.coverflowImageUrl, tempTextureCover);
            tempTextureCover = null;
            wwwCoverflowImageUrlFileName = null;
          }
        }
      }

      // index moves on for every product. A product whose download fails is tried again on a
      // later pass of this coroutine.
      index++;
    }
    // Cleared only after the last product, which lets Update start another pass for anything still
    // missing.
    isImageDownloading = false;
  }

  //Convert the AppStateclass into a Json class that we can write to a file
  public string ConstructSignature() {
    // Serialises appState with LitJson; InitiateReadBook writes the result to the state file.
    return JsonMapper.ToJson(appState);
  }

  //use the Json variable and go through all the parts of the json code and seperate the variables into
  //the indivual varibles of this class
  public void DisplayUI(string jsonString) {
    // Parses saved JSON back into an AppState and applies it.
    DisplayUI(JsonMapper.ToObject<AppState>(jsonString));
  }

  public void DisplayUI(AppState newAppState) {
    // Replaces the static snapshot with a new AppState built from the argument.
    appState = new AppState(newAppState);

    // The view sets exactly one scene flag; anything other than STORE or LIBRARY opens settings.
    // The saved menu tab is restored for the store and library.
    switch(appState.view) {
      case View.STORE:
        Debug.Log(appState.view);
        GlobalVariables.settingsSceneEnabled = false;
        GlobalVariables.librarySceneEnabled = false;
        GlobalVariables.storeSceneEnabled = true;
        menuIndexForStore = appState.selectedTabIndex;
        break;
      case View.LIBRARY:
        Debug.Log(appState.view);
        GlobalVariables.settingsSceneEnabled = false;
        GlobalVariables.librarySceneEnabled = true;
        GlobalVariables.storeSceneEnabled = false;
        menuIndexForLibrary = appState.selectedTabIndex;
        break;
      default:
        Debug.Log(appState.view);
        GlobalVariables.settingsSceneEnabled = true;
        GlobalVariables.librarySceneEnabled = false;
        GlobalVariables.storeSceneEnabled = false;
        break;
    }

    idForPopUp = appState.idForPopUp;
    isPopUpForBook = appState.isPopUpForBook;
    indexofBtn = appState.selectedIndex;
    // Restoring an open popup also disables the main scene behind it.
    POPUP_ENABLED = appState.isPopUpEnabled;
    showMainScene = !POPUP_ENABLED;
    Debug.Log(JsonMapper.ToJson(appState));
  }
  /// <summary>
  /// Shows a one-button message saying the settings cannot be opened in the current mode, and waits
  /// for it to close.
  /// </summary>
  private IEnumerator displayNabiModeMessage() {
    ModalMessagePopup inNabiModePopup = new ModalMessagePopup(readerMain.modalPopupManager,
                                                              "You're In Nabi Mode",
                                                              "You cannot access the settings because you are " +
                                                              "in Nabi mode.\n\nPlease switch to Mommy/Daddy " +
                                                              "mode and then try accessing the settings again.",
                                                              "Ok");
    yield return inNabiModePopup.UnityCoroutine;
    inNabiModePopup.CheckForException();
  }

  /// <summary>
  /// Each pass rebuilds the store tab names and draws the cover flow and grid for the list at
  /// menuIndexForStore. An index outside the list range, or any exception while drawing, is caught
  /// and the index logged, so OnGUI carries on with the other tabs.
  /// </summary>
  public void DrawStoreUI() {
    if(readerMain != null && readerMain.readerData.displayShortProductListCollection != null &&
       readerMain.readerData.displayShortProductListCollection.Count > 0) {
      string[] LIST_IDS_FOR_STORE = readerMain.readerData.displayShortProductListCollection.ToArray();
      CURATED_LIST_ID_STORE = new string[readerMain.readerData.displayShortProductListCollection.Count];
      int tabIndex = 0;

      // Names are collected for every list, but only the selected list is drawn.
      foreach(string listId_forStore in readerMain.readerData.displayShortProductListCollection) {
        RDProductList tempListForStore = readerMain.readerData.productListCollection[listId_forStore];
        if(tabIndex < CURATED_LIST_ID_STORE.Length) {
          CURATED_LIST_ID_STORE[tabIndex] = tempListForStore.name;
          tabIndex++;
        }
        try {
          if(listId_forStore == LIST_IDS_FOR_STORE[menuIndexForStore]) {
            // The product count is published on HorizontalScroll, where the drawers read it.
            HorizontalScroll.noOfProducts = tempListForStore.productIds.Length;
            drawStoreCoverFlow(tempListForStore.productIds, horizontalScrollObj.scroll2, horizontalScrollObj.list2,
                               horizontalScrollObj.buttn2, HorizontalScroll.objectWidth ,
                               horizontalScrollObj.rowSelectedStyle, horizontalScrollObj.rowSelectedStyle,
                               horizontalScrollObj.rowSelectedStyleArry, horizontalScrollObj.rowSelectedStyleBtn,
                               horizontalScrollObj.horTextBackgrnd);

            drawGridForStore(tempListForStore.productIds, verticalScrollObj.scroll, verticalScrollObj.list,
                             verticalScrollObj.groupBoxRect, verticalScrollObj.groupBoxWidth,
                             verticalScrollObj.groupBoxHeight, verticalScrollObj.onTopTextureArrayVer, null, null,
                             VerticalScroll.tempTexBackgrnd, VerticalScroll.grBtnTexture, VerticalScroll.blBtnTexture,
                             VerticalScroll.iconTexture);
          }
        }catch(Exception) {
          Debug.Log("menuIndexForStore:" + menuIndexForStore);
        }
      }
    }
  }

  /// <summary>
  /// Library version of DrawStoreUI. It needs at least two displayed library lists, a list with
  /// neither owned books nor samples draws nothing, and noOfBooks becomes the owned count plus the
  /// sample count.
  /// </summary>
  public void DrawLibraryUI() {
    if(readerMain != null && readerMain.readerData.displayLibraryListCollection != null &&
       readerMain.readerData.displayLibraryListCollection.Count > 1) {
      string[] LIST_IDS_FOR_LIBRARY = readerMain.readerData.displayLibraryListCollection.ToArray();
      CURATED_LIST_ID_LIBRARY = new string[readerMain.readerData.displayLibraryListCollection.Count];
      int tabIndex = 0;

      foreach(string listId_forLibrary in readerMain.readerData.displayLibraryListCollection) {
        RDLibraryList tempListForLibrary = readerMain.readerData.libraryListCollection[listId_forLibrary];
        if(tabIndex < CURATED_LIST_ID_LIBRARY.Length) {
          CURATED_LIST_ID_LIBRARY[tabIndex] = tempListForLibrary.name;
          tabIndex++;
        }
        try {
          if(listId_forLibrary == LIST_IDS_FOR_LIBRARY[menuIndexForLibrary]) {
            if(tempListForLibrary != null) {
              if(tempListForLibrary.ownedAndDownloadedBookIds.Length > 0 ||
                 tempListForLibrary.sampleProductIds.Length > 0) {
                HorizontalScroll.noOfBooks = tempListForLibrary.ownedAndDownloadedBookIds.Length +
                                             tempListForLibrary.sampleProductIds.Length;

                drawLibraryCoverFlow(tempListForLibrary, horizontalScrollObj.scroll2, horizontalScrollObj.list2,
                                     horizontalScrollObj.buttn2, HorizontalScroll.objectWidth,
                                     horizontalScrollObj.rowSelectedStyle, horizontalScrollObj.rowSelectedStyle,
                                     horizontalScrollObj.rowSelectedStyleArry, horizontalScrollObj.rowSelectedStyleBtn,
                                     horizontalScrollObj.horTextBackgrnd);

                drawGridForLibrary(tempListForLibrary, verticalScrollObj.scroll, verticalScrollObj.list,
                                   verticalScrollObj.groupBoxRect, verticalScrollObj.groupBoxWidth,
                                   verticalScrollObj.groupBoxHeight, verticalScrollObj.onTopTextureArrayVer, null,
                                   null, VerticalScroll.tempTexBackgrnd, VerticalScroll.grBtnTexture,
                                   VerticalScroll.blBtnTexture, VerticalScroll.iconTexture);
              }
            }
          }
        }catch(Exception) {
          Debug.Log("menuIndexForLibrary:" + menuIndexForLibrary);
        }
      }
    }
  }

  private void DrawBookListSubscriptionProductButtons(Rect buttonRect,
                                                      string[] purchaseButtonLabels, GUIStyle[] purchaseButtonStyles,
                                                      string manageButtonLabel, GUIStyle manageButtonStyle,
                                                      RDProduct product) {
    // The owning book list decides: owned shows the management button, otherwise the purchase
    // button.
    RDBookList bookList = readerMain.readerData.bookListCollection[product.bookListId];
    if(bookList.currentlyOwned) {
      DrawSubscriptionManageButton(buttonRect, manageButtonLabel, manageButtonStyle, product);
    } else {
      DrawPurchaseButton(buttonRect, purchaseButtonLabels, purchaseButtonStyles, product);
    }
  }

  private void DrawSubscriptionManageButton(Rect buttonRect,
                                            string buttonLabel, GUIStyle buttonStyle,
                                            RDProduct product) {
    // Opens the server's management page for the product; the current appState is encoded into the
    // request with AppStateUrl, the same class GetAppStateFromAndroidStartingIntent uses to read a
    // state from a starting intent.
    if (GUI.Button(buttonRect, buttonLabel, buttonStyle)) {
      string url = readerMain.readerData.ServerApiCallManager.GetSubscriptionManagementUrl(
                     product.productId, AppStateUrl.AppStateToUrl(appState));

      Application.OpenURL(url);
    }
  }

  void RefreshReaderdata() {
    // Runs the refresh detached under the exception handler, so OnGUI does not wait for it.
    readerMain.readerUiExceptionHandler.HandleExceptions(RefreshReaderdataEnumerator(), "refreshing store data").Detach();
  }

  IEnumerator RefreshReaderdataEnumerator() {
    // Steps in order, each waiting for the one before: validate the session, synchronise and
    // update data, then update and check subscription expirations.
    ImprovedCoroutineWithReturn<bool> validateUserSessionCoroutine =
      readerMain.readerUserManager.validateUserSession();
    yield return validateUserSessionCoroutine.UnityCoroutine;
    //If we didn't have an error getting the user session then go on to the next step.
    validateUserSessionCoroutine.GetReturnValue();
    ImprovedCoroutine syncAndUpdateDataCoroutine =
      readerMain.readerData.synchronizeAndUpdateData();
    yield return syncAndUpdateDataCoroutine.UnityCoroutine;
    syncAndUpdateDataCoroutine.CheckForException();
    ImprovedCoroutine updateAndCheckSubscriptionExpirationsCoroutine =
      readerMain.purchaseManager.UpdateAndCheckSubscriptionExpirations(
        delegate () {
      return appState;
    });
    yield return updateAndCheckSubscriptionExpirationsCoroutine.UnityCoroutine;
    updateAndCheckSubscriptionExpirationsCoroutine.CheckForException();
  }

  IEnumerator InitiatePurchase(RDProduct product) {
    // When the product has a store code and the user is anonymous, registerLoginUser runs before
    // the purchase.
    if(product.appleAppStoreProductCode != null && readerMain.readerData.user.userType == UserType.ANONYMOUS) {
      ImprovedCoroutineWithReturn<bool> registerLoginUserCoroutine = readerMain.readerUserManager.registerLoginUser();
      yield return registerLoginUserCoroutine.UnityCoroutine;
      registerLoginUserCoroutine.GetReturnValue();
    }
    ImprovedCoroutine purchaseCoroutine = readerMain.purchaseManager.InitiatePurchase(product,
                                                                                      delegate () {
      return appState;
    });
    yield return purchaseCoroutine.UnityCoroutine;
    purchaseCoroutine.CheckForException();
  }

  IEnumerator CancelPendingPurchase(RDProduct product) {
    // Shown when a pending purchase button is pressed. YES (Cancel Purchase) cancels the pending
    // purchase; the other answer (Refresh) synchronises the data so a confirmed purchase can show
    // up.
    ModalYesNoConfirmationPopup cancelPurchaseConfirmationPopup = new ModalYesNoConfirmationPopup(
      readerMain.modalPopupManager, "Waiting for Confirmation",
      "We are currently waiting for you to confirm your purchase through Amazon Payments.\n\n"
      + "If you have already confirmed your purchase, please wait a little while and then press "
      + "the \"Refresh\" button below.  If your purchase is still not successful after this, please "
      + "contact Calmenia customer support.\n\n"
      + "If you have not confirmed your purchase and you have closed the Amazon Payments confirmation page, "
      + "you may cancel your purchase and then try making it again by pressing the "
      + "\"Cancel Purchase\" button below.",
      "Cancel Purchase", "Refresh");
    yield return cancelPurchaseConfirmationPopup.UnityCoroutine;
    ModalYesNoConfirmationPopup.ConfirmationResult cancelPurchaseConfirmationResult =
      cancelPurchaseConfirmationPopup.GetConfirmationResult();
    // Only YES cancels; any other result takes the refresh path.
    if(cancelPurchaseConfirmationResult ==
       ModalYesNoConfirmationPopup.ConfirmationResult.YES) {
      ImprovedCoroutine cancelPurchaseCoroutine =
        readerMain.purchaseManager.CancelPendingActivePurchase(product);
      yield return cancelPurchaseCoroutine.UnityCoroutine;
      cancelPurchaseCoroutine.CheckForException();
    }
    else {
      ImprovedCoroutine syncAndUpdateDataCoroutine =
        readerMain.readerData.synchronizeAndUpdateData();
      yield return syncAndUpdateDataCoroutine;
      syncAndUpdateDataCoroutine.CheckForException();
    }
  }

  /// <summary>
  /// Chooses the revision the action would install (latest full for a purchase or full download,
  /// latest sample for a sample) and compares its bookApiVersion with Current_App_Version. A newer
  /// version shows the update prompt and returns true, and callers then stop. The chosen revision
  /// must exist.
  /// </summary>
  private bool CheckifReaderUpdateisRequired(string bookId, BookRevisionType type, bool Purchase) {
    RDBook book = readerMain.readerData.bookCollection [bookId];
    RDRevision revison = null;
    if (Purchase) {
      revison = book.latestFullRevision;
    }
    else if (type == BookRevisionType.SAMPLE_REVISION) {
      revison = book.latestSampleRevision;
    }
    else if (type == BookRevisionType.FULL_REVISION) {
      revison = book.latestFullRevision;
    }
    // Example: a bookApiVersion of 4 against Current_App_Version 3 shows the prompt and returns
    // true.
    if (System.Convert.ToInt32(revison.bookApiVersion) > Current_App_Version) {
      string whichProduct;
      string title = "Update Required";
      if (Purchase) {
        whichProduct ="The book you are trying to purchase requires a newer version of Auracle to run properly. " +
          " \n \n To download the latest version, tap on \"Download\" or head over to bookstore.example. ";
      }
      else if (type == BookRevisionType.SAMPLE_REVISION) {
        whichProduct ="The book sample you are trying to download requires a newer version of Auracle to run properly." +
          "\n \n To download the latest version, tap on \"Download\" or head over to bookstore.example. ";
      }
      else {
        whichProduct = "The book you are trying to download requires a newer version of Auracle to run properly. " +
          " \n \n To download the latest version, tap on \"Download\" or head over to bookstore.example. ";
      }
      StartCoroutine (ShowModalYesModalYesNoConfirmationPopup (title, whichProduct));
      return true;
    }
    return false;
  }

  /// <summary>
  /// Stops early when this build is too old for the revision; otherwise starts the download
  /// detached under the exception handler.
  /// </summary>
  private void InitiateDownload(string bookId, BookRevisionType type) {
    bool UpdateFlag = CheckifReaderUpdateisRequired (bookId, type, false);
    if (UpdateFlag) {
      return;
    }

    // Uses the book's name in the description, or its id when the book is not in bookCollection.
    string bookName = bookId;
    if(readerMain.readerData.bookCollection.ContainsKey(bookId)) {
      bookName = readerMain.readerData.bookCollection[bookId].name;
    }
    readerMain.readerUiExceptionHandler.HandleExceptions(
      InitiateDownloadEnumerator(bookId, type),
      string.Format("downlading the book of \"{0}\"",
                    bookName)).Detach();
  }

  private IEnumerator InitiateDownloadEnumerator(string bookId,
                                                 BookRevisionType type) {
    // Defers the download call by one frame, so it runs outside the current GUI pass.
    yield return null;
    readerDownloadManager.downloadBookRevision(bookId, type);
  }

  /// <summary>
  /// Draws the purchase button for the product's current purchase state, taking label and style
  /// from the given arrays by that state.
  /// </summary>
  void DrawPurchaseButton(Rect buttonRect,
                          string[] buttonLabels,
                          GUIStyle[] buttonStyles,
                          RDProduct product) {
    PurchaseButtonStates purchaseButtonState =
      GetPurchaseButtonStateForProduct(product);

    string productPriceStr =
      GetProductPriceString(product);

    switch(purchaseButtonState) {
      case PurchaseButtonStates.BUY:
        DrawPurchaseBuyButton(buttonRect, buttonLabels,
                              buttonStyles, product,
                              productPriceStr);
        break;
      case PurchaseButtonStates.INITIATING_PURCHASE:
        DrawPurchaseInitiatingPurchaseButton(buttonRect,
                                             buttonLabels, buttonStyles,
                                             product, productPriceStr);
        break;
      case PurchaseButtonStates.PENDING:
        DrawPurchasePendingButton(buttonRect, buttonLabels,
                                  buttonStyles, product,
                                  productPriceStr);
        break;
      case PurchaseButtonStates.VERIFYING:
        DrawPurchaseVerifyingButton(buttonRect, buttonLabels,
                                    buttonStyles, product,
                                    productPriceStr);
        break;
      case PurchaseButtonStates.CANCELING_PURCHASE:
        DrawPurchaseCancelingPurchaseButton(buttonRect,
                                            buttonLabels, buttonStyles,
                                            product,
                                            productPriceStr);
        break;
    }
  }

  /// <summary>
  /// Maps the product's purchase state to a button state: no purchase gives BUY, initiating gives
  /// INITIATING_PURCHASE, an active purchase gives PENDING or VERIFYING from the stored purchase's
  /// state, and any other value gives CANCELING_PURCHASE.
  /// </summary>
  PurchaseButtonStates GetPurchaseButtonStateForProduct(RDProduct product) {
    if(product.purchaseState == ProductPurchaseState.NO_ACTIVE_PURCHASE) {
      return PurchaseButtonStates.BUY;
    }else if(product.purchaseState == ProductPurchaseState.INITIATING_PURCHASE) {
      return PurchaseButtonStates.INITIATING_PURCHASE;
    }else if(product.purchaseState ==
             ProductPurchaseState.ACTIVE_PURCHASE) {
      RDPurchase purchase =
        readerMain.readerData.purchaseCollection[product.activePurchaseId];
      if(purchase.state == EnumTypes.PurchaseState.PENDING) {
        return PurchaseButtonStates.PENDING;
      }else {
        return PurchaseButtonStates.VERIFYING;
      }
    }else {
      return PurchaseButtonStates.CANCELING_PURCHASE;
    }
  }

  /// <summary>
  /// No store code means free. A product whose isFpsProduct holds a boxed true and whose price
  /// holds a decimal is formatted as US dollars. Any other product gets null, which hides the Buy
  /// button.
  /// </summary>
  string GetProductPriceString(RDProduct product) {
    if(product.appleAppStoreProductCode == null) {
      return "FREE";
    }else if(product.isFpsProduct is bool &&
             (bool)(product.isFpsProduct) == true &&
             product.price is decimal) {
      return ((decimal)(product.price)).ToString ("C", usdCurrencyFormatProvider);
    }else {
      return null;
    }
  }

  //function to draw purchase button  in the store/library scene
  bool DrawPurchaseGenericButton(Rect buttonRect,
                                 string[] buttonLabels,
                                 GUIStyle[] buttonStyles,
                                 PurchaseButtonStates buttonState,
                                 string productPriceStr) {
    // Labels without {0} ignore the price; a null price formats as an empty string, so a "{0}"
    // label comes out blank.
    string buttonLabel =
      string.Format(buttonLabels[(int) buttonState], productPriceStr);
    GUIStyle buttonStyle = buttonStyles[(int) buttonState];
    return GUI.Button(
      buttonRect, buttonLabel,
      buttonStyle);
  }

  void DrawPurchaseBuyButton(Rect buttonRect,
                             string[] buttonLabels,
                             GUIStyle[] buttonStyles,
                             RDProduct product,
                             string productPriceStr) {
    // Shown only when a price string exists. For book products the version check runs first, and a
    // needed update stops the purchase.
    if(productPriceStr != null &&
       DrawPurchaseGenericButton(
         buttonRect, buttonLabels, buttonStyles,
         PurchaseButtonStates.BUY, productPriceStr)) {
      if (product.bookId != null) {
        if(CheckifReaderUpdateisRequired (product.bookId, BookRevisionType.FULL_REVISION, true)) {

          return;
        }
      }

      readerMain.readerUiExceptionHandler.HandleExceptions(
        InitiatePurchase(product),
        string.Format("processing your purchase of \"{0}\"",
                      product.name)).Detach();
    }
  }
  /// <summary>
  /// Two-button update prompt: Download opens the app's download page in the browser, Back just
  /// closes the prompt.
  /// </summary>
  IEnumerator ShowModalYesModalYesNoConfirmationPopup(string strTitle, string strMessage) {
    ModalYesNoConfirmationPopup messagePopup = new ModalYesNoConfirmationPopup(readerMain.modalPopupManager,
                                                                               strTitle,strMessage,
                                                                               "Download ", "Back");
    yield return messagePopup.UnityCoroutine;
    if(messagePopup.GetConfirmationResult() ==
       ModalYesNoConfirmationPopup.ConfirmationResult.YES) {
      Application.OpenURL("http://bookstore.example/reader/");
    }
  }
  void DrawPurchaseInitiatingPurchaseButton(Rect buttonRect,
                                            string[] buttonLabels,
                                            GUIStyle[] buttonStyles,
                                            RDProduct product,
                                            string productPriceStr) {
    // INITIATING, VERIFYING and CANCELING buttons are drawn inside a UnityGuiEnabledSaver(false)
    // scope, and their press result is ignored.
    using(new UnityGuiEnabledSaver(false)) {
      DrawPurchaseGenericButton(
        buttonRect, buttonLabels, buttonStyles,
        PurchaseButtonStates.INITIATING_PURCHASE,
        productPriceStr);
    }
  }

  void DrawPurchasePendingButton(Rect buttonRect,
                                 string[] buttonLabels,
                                 GUIStyle[] buttonStyles,
                                 RDProduct product,
                                 string productPriceStr) {
    // A pending purchase button stays clickable so the user can cancel the purchase or refresh.
    if(DrawPurchaseGenericButton(
         buttonRect, buttonLabels, buttonStyles,
         PurchaseButtonStates.PENDING,
         productPriceStr)) {
      readerMain.readerUiExceptionHandler.HandleExceptions(
        CancelPendingPurchase(product),
        string.Format("canceling your purchase of \"{0}\"",
                      product.name)).Detach();
    }
  }

  void DrawPurchaseVerifyingButton(Rect buttonRect,
                                   string[] buttonLabels,
                                   GUIStyle[] buttonStyles,
                                   RDProduct product,
                                   string productPriceStr) {
    using(new UnityGuiEnabledSaver(false)) {
      DrawPurchaseGenericButton(
        buttonRect, buttonLabels, buttonStyles,
        PurchaseButtonStates.VERIFYING,
        productPriceStr);
    }
  }

  void DrawPurchaseCancelingPurchaseButton(Rect buttonRect,
                                           string[] buttonLabels,
                                           GUIStyle[] buttonStyles,
                                           RDProduct product,
                                           string productPriceStr) {
    using(new UnityGuiEnabledSaver(false)) {
      DrawPurchaseGenericButton(
        buttonRect, buttonLabels, buttonStyles,
        PurchaseButtonStates.CANCELING_PURCHASE,
        productPriceStr);
    }
  }

  /// <summary>
  /// Opens an installed book in its book engine. It throws ArgumentException for an unknown
  /// variant, a missing revision, or a revision that is not fully installed and unzipped.
  /// </summary>
  void InitiateReadBook(RDBook book, EnumTypes.BookVariantType bookVariantType,
                        string appStateIdForPopUp) {
    RDRevision bookToRead = null;
    // The variant picks the installed revision; the checks below reject a missing or incompletely
    // installed one before any state is saved.
    if(bookVariantType == EnumTypes.BookVariantType.FULL) {
      bookToRead = book.installedFullRevision;
    }else if(bookVariantType == EnumTypes.BookVariantType.SAMPLE) {
      bookToRead = book.installedSampleRevision;
    }else {
      throw new System.ArgumentException(
        string.Format("Trying to read unknown variant type of book \"{0}\" " +
                      "(book ID = \"{1}\")",
                      book.name, book.bookId));
    }
    if(bookToRead == null) {
      throw new System.ArgumentException(
        string.Format("Trying to read {0} variant of book \"{1}\" " +
                      "(book ID = \"{2}\"), but this book does not have any " +
                      "{0} variant revisions",
                      System.Enum.GetName(typeof(EnumTypes.BookVariantType),
                                          bookVariantType).ToLower (),
                      book.name, book.bookId));
    }
    if(bookToRead.mediaState != MediaState.INSTALLED ||
       bookToRead.unzippedFileLocation == null) {
      throw new System.ArgumentException(
        string.Format("Trying to read {0} variant of book \"{1}\" " +
                      "(book ID = \"{2}\"), but this book does not have its " +
                      "latest {0} variant revision downloaded and installed",
                      System.Enum.GetName(typeof(EnumTypes.BookVariantType),
                                          bookVariantType).ToLower(),
                      book.name, book.bookId));
    }
    // Grid Read buttons pass the current idForPopUp and sample buttons the product id; this
    // becomes the popup to reopen when the snapshot is restored.
    appState.idForPopUp = appStateIdForPopUp;

    // The state file must be written before the book's scene loads, because the scene change
    // destroys this object. Awake reads the file back on return.
    System.IO.File.WriteAllText (SplashScript.persistentData + "/" + currentState, ConstructSignature ());
    // The book opens in the engine its revision names, which updates the open time and the read
    // count ("Times Read") once the book has launched.
    readerMain.bookLauncher.startBook (book.bookId, bookVariantType == EnumTypes.BookVariantType.FULL ?
      BookRevisionType.FULL_REVISION : BookRevisionType.SAMPLE_REVISION, delegate () {}, delegate (string reason) {});
  }

  #region Android Intent Methods

  /// <summary>
  /// The local appState hides the static field; DisplayUI installs it only when the intent carried
  /// one.
  /// </summary>
  private void SetAppStateFromAndroidStartingIntent() {
    AppState appState = GetAppStateFromAndroidStartingIntent();
    if(appState != null) {
      DisplayUI(appState);
    }
  }

  ///<summary>
  ///Gets the AppState stored within the starting intent URL, if it exists
  ///</summary>
  ///<returns>
  ///The AppState within the starting intent URL if it
  ///is present, otherwise null.
  ///</returns>
  private AppState GetAppStateFromAndroidStartingIntent() {
    // Reads the starting intent of Unity's current Android activity through JNI; each Java object
    // is released by its using block.
    using(AndroidJavaClass unityPlayerClass =
            new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
      using(AndroidJavaObject currentActivityObject =
              unityPlayerClass.GetStatic<AndroidJavaObject>
              ("currentActivity")) {
        //Get the starting intent URL
        string androidIntentStr = null;
        using(AndroidJavaObject intentObject =
                currentActivityObject.Call<AndroidJavaObject>("getIntent")) {
          // toUri(0) turns the intent into a URI string that AppStateUrl can parse.
          androidIntentStr = intentObject.Call<string>("toUri", 0);
        }

        //Read the appState from the URL
        AppState appState = null;
        // A URL without a valid state throws ArgumentException, and an intent that is no URL at
        // all (such as the launcher's "#Intent;...;end") UriFormatException. Both are treated as
        // no state.
        try {
          appState = AppStateUrl.UrlToAppState(androidIntentStr);
        }catch(ArgumentException) {
          //If we fail to read the state from the URL,
          //don't do anything and return null
        }catch(UriFormatException) {
        }

        // The replacement is a VIEW intent on the use-current-state URL, so a later getIntent call
        // does not hand back the old state.
        if(appState != null) {
          //Assuming we read the app state from the URL,
          //erase the state from the URL to prevent reuse by android
          using(AndroidJavaClass uriClass =
                  new AndroidJavaClass("android.net.Uri")) {
            using(AndroidJavaObject useCurrentAppStateUriObject =
                    uriClass.CallStatic<AndroidJavaObject>(
                      "parse",
                      AppStateUrl.GetUseCurrentAppStateUrl())) {
              using(AndroidJavaObject useCurrentAppStateIntentObject =
                      new AndroidJavaObject(
                        "android.content.Intent",
                        "android.intent.action.VIEW",
                        useCurrentAppStateUriObject)) {
                currentActivityObject.Call(
                  "setIntent", useCurrentAppStateIntentObject);
              }
            }
          }
        }

        return appState;
      }
    }
  }
  #endregion
}
