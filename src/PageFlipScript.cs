/*
 * Runs a page-turning picture book in Unity. Awake reads its settings from the args holder object
 * and loads the book config JSON, preferring the user's copy. parseJSON then sets the screen
 * orientation and waits for it, and startFunct sets up pages, buttons, textures and the reading
 * mode. Page state is three wrapped indices (back, current, next), each with a two-slot texture
 * array that the currPageTexture_Func coroutine chain fills by slot code. Update polls shared
 * flags (isTexLoaded, isTexApplied, textshow, phaseslide, pageFlick) to apply textures, build
 * phase text and drive narration. Input arrives through Flick, HandleSingleTouch, the OnGUI test
 * buttons and the navigation bar's selectpageIndex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

using Calmenia.BookEngine.QuickBook;
using LitJson;
using System.Xml.Serialization;

/// <summary>
/// Implements IPersonalizeMask so that a PersonalizeMask object spawned in startFunct can call back
/// into this script when the user finishes personalizing a page.
/// </summary>
public class PageFlipScript : MonoBehaviour, IPersonalizeMask {
	
	#region TEMPLATE BOOK FLAGS

    /// <summary>
    /// When set to Custom, Update also treats a phase as narratable if the user data folder holds
    /// its first audio file, and the read-start analytics report audio personalization as enabled.
    /// </summary>
    public enum AudioCustomizationMode
    {
        AudioCustomizationModeDefault,
        AudioCustomizationModeCustom
    }
    public AudioCustomizationMode audioMode;

    /// <summary>
    /// When set to Custom, Loadtextobjectofphase and text taps use user-written text files under
    /// personalizationDataPath in place of the config's text lines.
    /// </summary>
    public enum TextCustomizationMode
    {
        TextCustomizationModeDefault,
        TextCustomizationModeCustom
    }
    public TextCustomizationMode textMode;
	#endregion

	/// <summary>
	/// Name of the scene object whose QuickbookEngineArgs component supplies the book data dir, the
	/// user data dir, the host client and the desired page index. Awake, startFunct, the Buy and
	/// BookCreator taps and ResetTemplateBook all look it up by this name, and the Buy tap destroys
	/// it.
	/// </summary>
	public static string GO_ARGS_NAME = "QuickBookEngineArgsHolder";
	/// <summary>
	/// ResetTemplateBook sets this false before reloading the "Phase01" level.
	/// </summary>
	public static bool isLoadedFromUI = true;

	/// <summary>
	/// Page that was open when animToHomePage ran. gotoHomePage sets it to 0. An upward flick on
	/// the home page resumes reading only while it is nonzero.
	/// </summary>
	private int returnIndex;
	private string url;
	
	public GameObject CubeFGG;

	public Color RGBA;
	public Vector4 col;
    public GUIStyle guistyle;
	
	/// <summary>
	/// Shared across instances. downloadfont fills it, startFunct skips the download when it is
	/// already set, and the Buy tap unloads it with Unload(true) and clears it.
	/// </summary>
	public static AssetBundle m_fonts_bundle;
	public GameObject audioSource;

	
    public float count;

	
    /// <summary>
    /// Input gate. Awake sets it to Time.time + 2.5, and Update ignores flicks and narration until
    /// Time.time passes it.
    /// </summary>
    [HideInInspector]
    public float totalCount = 100;
	/// <summary>
	/// Created in Awake. Flick reads its gesture type and its touch start position each frame.
	/// </summary>
	public FlickControl objFlick;
	
	
	public GameObject BGgameObj;                                                        
	public GameObject FGgameObj;
	
	
    public GameObject PageCurlGameCode;
    public PageCurl PageCurlObject;

	//Current Page Index
	public int currPageIndex = 1;

	//Next Page Index
	public int nextPageIndex;

 	//Back Page Index
	public int backPageIndex;

	//This Code holds the Book Data
	public BookConfig bookConfig;

    public GameObject textScriptGameCode;
   
    public textScript textScriptObject;

    public GameObject homePageGameCode;
    public HomePage homePageObject;

    public GameObject NavigationGameCode;
    public NavigationScript navigationObj;

    /// <summary>
    /// Number of pages in the config, set in startFunct. It is the modulus that wraps all three
    /// page indices.
    /// </summary>
    public int pageLength;

    /// <summary>
    /// World position of the last single touch, computed in HandleSingleTouch.
    /// </summary>
    private Vector3 textPosition;

    /// <summary>
    /// autoPlay, readMyself and readToMe are the three reading modes. Each home-page plane handler
    /// sets one and clears the other two. Update checks them in the order readMyself, autoPlay,
    /// readToMe, then customization_mode.
    /// </summary>
    public bool autoPlay;

    public bool readMyself;

    public bool readToMe;

	/// <summary>
	/// Set when the book was opened from a personalization thumbnail or mask. It blocks both routes
	/// to the home page, shows the customization banner, lets page turns pass the first and last
	/// page, and makes text taps replay narration.
	/// </summary>
	public bool customization_mode;

	/// <summary>
	/// While true, slot 1 of each texture pair (the page's popup text id map image) is never
	/// downloaded: currPageTexture_Func stores null there, and initPage clears those slots again.
	/// </summary>
	private bool disbaleMaskWordFeature = true;

    /// <summary>
    /// Cleared before each page turn and set again when the phase's text appears, so read-to-me
    /// narration starts only once text is shown.
    /// </summary>
    public bool checkReadToMe;

    /// <summary>
    /// Set by a tap on text in a narrating mode. It lets Update start narration in read-myself and
    /// customization modes, and is cleared on page turns and on going home.
    /// </summary>
    public bool checkPlayOnce;

    /// <summary>
    /// Used for auto play on a phase without text blocks or audio: the first pass arms timerCount
    /// three seconds ahead, and autoReadPageForNUllTextBlock advances once that time passes and
    /// then clears this flag.
    /// </summary>
    public bool checkAutoPlay;
    private float timerCount;

    public Texture2D HP_texture_home_button;
    public Texture2D HP_texture_navi_button;

    /// <summary>
    /// In each pair, slot 0 is the page background and slot 1 is the mask image. Page turns move
    /// whole arrays between back, current and next and replace the emptied one with a new two-slot
    /// array.
    /// </summary>
    public Texture2D[] backPageTexture;

	public Texture2D[] currPageTexture;

	public Texture2D[] nextPageTexture;

	public static string path;
	public static string personalizationDataPath;
 
    /// <summary>
    /// Cleared when a page turn starts. It is set again when the last texture of the new next or
    /// back page arrives, or at once when there is no next page. Swipes, the Next and Back buttons
    /// and auto-advance all require it.
    /// </summary>
    public bool pageFlick;

    /// <summary>
    /// True while the home (cover) screen is shown. Update then skips texture application, text
    /// loading and narration, and HandleSingleTouch only checks the mode planes and the reset
    /// button.
    /// </summary>
    public bool homePage = true;

    public GameObject popupText;
  
    /// <summary>
    /// Direction passed to Animator on both page planes while a phase slide runs.
    /// </summary>
    private bool isForward = true;

    /// <summary>
    /// Index into the current page's phases list. It is reset to 0 on every page change.
    /// </summary>
    public int currentPhaseIndex = 0;

    private GameObject page;

    /// <summary>
    /// While true, Update calls Animator on both planes each frame. It is cleared when the new
    /// phase's text is shown or the next phase starts.
    /// </summary>
    private bool phaseslide = false;

    /// <summary>
    /// Background plane x position recorded by AllowphaseNext when a forward slide starts, and
    /// passed to Animator.
    /// </summary>
    private float x;


    /// <summary>
    /// Set by a multi-page jump from the navigation bar. The next initPage destroys the textures
    /// still on the planes, which selectpageIndex already dropped from currPageTexture.
    /// </summary>
    private bool isUsingNavBar = false;

    /// <summary>
    /// Cleared by every phase or page change. Update builds the phase text and buttons while it is
    /// false, then sets it, and narration waits for it.
    /// </summary>
    private bool textshow = false;
    
	public string fontName;
    public bool checkTextExist;
   
	/// <summary>
	/// isTexLoaded is set when slot code 2 of the current page finishes. Update then runs initPage
	/// once and sets isTexApplied, which page changes clear again.
	/// </summary>
	private bool isTexLoaded = false;
    private bool isTexApplied = false;

    /// <summary>
    /// Nullable mode for OnGUI once the splash is hidden: true draws bars on the left and right,
    /// false draws them at the top and bottom, and null draws the splash texture over the whole
    /// screen.
    /// </summary>
    public System.Nullable<bool> mode;

    private Texture2D bordertext;
    private Texture2D splashTexture;

    //to check whether page is first page(cover page)  
    public int pagecount; 
  
	public Texture2D buybutton_tex;
  
    private Texture2D tempSampletext;
    private GameObject buybuttonobj;
    
    /// <summary>
    /// Id of the second button on the last page's first phase, or null when that phase has no
    /// buttons. "buy_full_version" turns on the buy button on the last page, and any non-null value
    /// stops auto-advance there.
    /// </summary>
    private string sampleid = string.Empty;

    /// <summary>
    /// Cleared when a page turn starts and set when the new next or back background arrives, or
    /// when no next page has to load. OnPostRender passes it, together with the text script's
    /// audio_loaded, to PageCurl.
    /// </summary>
    private bool m_is_texture_loaded = false;

    /// <summary>
    /// Set by a multi-page navigation jump. When slot code 2 of the new page completes, the curl
    /// gets its target texture and plays back or forward, and the flag is cleared. Update does not
    /// apply textures while either flag is set.
    /// </summary>
    private bool isNavJumpingBack = false;
    private bool isNavJumpingNext = false;

	////////////////////Code for Personalization //////////////
	public GameObject CustomizationBanner;
	public GameObject CustomizationDoneButton;




	// External Object Manager for the Personalize Mask object.
	public GameObject mGoPersonalizeMask;
	// External interface to the Personalize Mask object.
	Calmenia.BookEngine.QuickBook.PersonalizeMask mPersonalizeMask;

	#region IPersonalizeMask
	/// <summary>
    /// Called when [personalize done].
    /// </summary>
	void IPersonalizeMask.OnPersonalizeDone()
	{
		// Reset for the next setting of the Customization Block.
        CustomizationBlock.customMaskHit = false;
		Application.LoadLevel("PersonalizationPage");
	}
	#endregion


	/// <summary>
	/// Host client taken from the args holder. Every call on it checks for null first, so the
	/// engine also runs with no host; the Buy tap then falls back to the swipe demo scene.
	/// </summary>
	public static IBookEngineClient mBookEngineClient = null;

    /// <summary>
    /// Indicates whether we have began waiting for the device to change its orientation and have the screen to be changed.
    /// </summary>
    /// 
    /// <remarks>
    /// The highlighting difference is tested in the when Book is in Protrait and waiting for going to Landscape, or when Book 
    ///  in Landscape and waiting for going to Protrait:
    ///     (1) If such Orientation change already happened: (a) background is in Protrait when Book in Protrait, or (b) background is 
    ///  in Landscape when Book in Landscape, then the back side (of the Page Curl) must be as same as the front side.
    ///     (2) Conversely, if such Orientation change has not happened: (a) background is in Landscape when Book in Protrait, or 
    ///  (b) background is in Protrait when Book in Landscape, then the back side (of the Page Curl) must be resized for the difference 
    ///  of Orientations.
    /// </remarks>
	public static bool beganWaitingForOrientationChange = false;
	
    #region DictionaryManager
	/// <summary>
	/// Found by name in Awake. freeDictionaryObjects is called on every phase change, page change
	/// and return home.
	/// </summary>
	public QBDictionaryManager mDictionaryManager;
    private static Dictionary<string, int> bod;
    #endregion

    #region texture loading animation

    /// <summary>
    /// Full-screen loading image drawn by OnGUI while mPlayLoadingAnimation is true. Once the flag
    /// is false, OnGUI drops the array a single time and unloads unused assets.
    /// </summary>
    Texture2D[] mLoadingTexArray = new Texture2D[1];
    public bool mPlayLoadingAnimation = true;

    #endregion

	/// <summary>
	/// Startup, in order: read the args holder, start the config load, then find the sibling
	/// components. The config coroutine yields for its download before parseJSON and startFunct
	/// run, so every component lookup later in Awake is done before startFunct uses it.
	/// </summary>
	void Awake() 
	{
		Debug.Log("!!!!!!@@@@@@@@@@@@@ PageFlipScript::Awake() [Start] @@@@@@@@@@@@!!!!!!!!!!!!");

        QuickbookEngineArgs args = GameObject.Find(GO_ARGS_NAME).GetComponent<QuickbookEngineArgs>();

        buybuttonobj = GameObject.Find("Buy_BUtton");
		// bordertext is used for OnGUI's side or top bars, and splashTexture for the full-screen
		// backdrop drawn while mode is null or the splash is showing.
		bordertext = Resources.Load("a") as Texture2D;
		splashTexture = Resources.Load("Artwork") as Texture2D;

		pageFlick = true;

		path = args.BookDataDir;
		personalizationDataPath = args.UserDataDir;
		mBookEngineClient = args.BookEngineClient;

        // Every texture array has two slots: 0 for the background, 1 for the mask.
        backPageTexture = new Texture2D[2];
		currPageTexture = new Texture2D[2];
		nextPageTexture = new Texture2D[2];

        // Blocks input and narration for the first 2.5 seconds after Awake.
        totalCount = Time.time + 2.5f;

		beganWaitingForOrientationChange = false;

		// Load customization data
		string local_path = UrlUtils.GetLocalPathFromLocalFileUrl(args.UserDataDir) + "new_book_config.json";
		if (File.Exists(local_path))
		{
			StartCoroutine(loadJSONToString(args.UserDataDir + "new_book_config.json"));
		}
		else
		{
			StartCoroutine(loadJSONToString(path + "book_config.json"));
		}
		
        homePage = true;
		
		objFlick = new FlickControl(true);
        //called by reading all the objects
        textScriptObject = textScriptGameCode.GetComponent<textScript>();

        homePageObject = homePageGameCode.GetComponent<HomePage>();

        navigationObj = NavigationGameCode.GetComponent<NavigationScript>();

        PageCurlObject = PageCurlGameCode.GetComponent<PageCurl>();

		Debug.Log("!!!!!!@@@@@@@@@@@@@ PageFlipScript::Awake() [End] @@@@@@@@@@@@!!!!!!!!!!!!");

        #region DictionaryManager
        mDictionaryManager = GameObject.Find("DictionaryManager").GetComponent<QBDictionaryManager>();
        #endregion

        #region BookEngineClientInit

        // Tells the host the book opened and that the engine is now active.
        if (mBookEngineClient != null)
        {
            mBookEngineClient.AddAnalyticsEvent("bookOpen", new Dictionary<string, string>());
            mBookEngineClient.OnBookEngineActiveChanged(true);
        }

        #endregion

        #region texture loading animation
        // The loop runs once and loads the single loading frame "load_00".
        for (int i = 0; i < 1; ++i)
        {
            mLoadingTexArray[i] = Resources.Load("Images/Loading/load_0" + i) as Texture2D;
        }
        #endregion
    }

    /// <summary>
    /// Reports the engine as active when the app resumes and inactive when it pauses, and logs a
    /// matching bookResume or bookPause analytics event.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
       
        if (mBookEngineClient != null)
        {
            mBookEngineClient.OnBookEngineActiveChanged(!pause);
        }

        Debug.Log("Test On Application Pause : " + pause);

        if (!pause)
        {
            if (mBookEngineClient != null)
            {
                mBookEngineClient.AddAnalyticsEvent("bookResume", new Dictionary<string, string>());
            }
        }
        else
        {
            if (mBookEngineClient != null)
            {
                mBookEngineClient.AddAnalyticsEvent("bookPause", new Dictionary<string, string>());
            }
        }
    }

    /// <summary>
    /// Runs once the config is parsed and the screen orientation has settled. It sets the
    /// dictionary orientation, the page count and start indices, loads button and page textures,
    /// decides the sample and buy extras, then opens either at a stored personalization page or at
    /// page 1.
    /// </summary>
    void startFunct() {

		Debug.Log("!!!!!!@@@@@@@@@@@@@ PageFlipScript::startFunct() [Start] @@@@@@@@@@@@!!!!!!!!!!!!");
		mDictionaryManager.setOrientation(bookConfig.book.screen_orientation);
        pagecount = bookConfig.book.pages.Count;

	    string bookBuyBtnId = null;
		   
        // Reads the last page's first phase: button 0 gives the banner id and button 1 gives
        // sampleid. When the buttons list exists, it must hold at least two entries.
        if(bookConfig.book.pages[pagecount - 1].phases[0].buttons != null)
		{
			sampleid = bookConfig.book.pages[pagecount - 1].phases[0].buttons[1].id;
			bookBuyBtnId = bookConfig.book.pages[pagecount - 1].phases[0].buttons[0].id;
        }
		else
		{
			sampleid = null;
		}   

		pageLength = bookConfig.book.pages.Count;

		// Start position: for a 10-page book this gives back 9, current 1, next 2, so page 0 is
		// not a reading page here.
		backPageIndex = pageLength - 1;
		currPageIndex = 1;
		nextPageIndex = 2;

		homePageObject.homepageInit(bookConfig);
		navigationObj.StartFunct(bookConfig);

		loadcurrPageTexture();
		homeButtonTexture();
		naviButtonTexture();
        // The sample banner loads only when button 0's id is "sample_banner". Otherwise the
        // Sample_text object is removed from the scene.
        if (bookBuyBtnId != null && bookBuyBtnId == "sample_banner")
        {
            loadSamplebanner();
        }
        else
        {
            Destroy(GameObject.Find("Sample_text"));
        }

		if(sampleid == "buy_full_version") 
			LoadBuy_buttonTex();
    
        fontName = bookConfig.book.defaults.text_style.typeface;
        // The font bundle is fetched only if no earlier book loaded it and the bundle file exists
        // on local disk.
        if(PageFlipScript.m_fonts_bundle == null && File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(path) + "common/fnt/fonts.unity3d")) 
	    	StartCoroutine(downloadfont(path + "common/fnt/fonts.unity3d"));

        navigationObj.setPageNumber(1);
        navigationObj.ParentGO.transform.position = new Vector3(0, navigationObj.ParentGO.transform.position.y, -10);


		// Book format versions above 2 carry a customization preview UI. Older books remove the
		// banner and done-button objects instead.
		if(bookConfig.book_format_version > 2)
		{
			loadPreviewTextures();
		} 
		else
		{
			Destroy(GameObject.Find("Customization_Banner"));
			Destroy(GameObject.Find("Customization_Done_Button"));

		}

		QuickbookEngineArgs args = GameObject.Find(GO_ARGS_NAME).GetComponent<QuickbookEngineArgs>();

		// Reopened from a personalization thumbnail: all reading modes are turned off,
		// customization mode is turned on, and the book starts at the stored page and phase with
		// the home page hidden.
		if(CustomizationBlock.thumbnailHit)
		{	
			readMyself = false; 
	    	autoPlay = false; 
	    	readToMe = false; 
	    	homePage = false;
			customization_mode = true;

			isTexLoaded=false;
			Debug.Log("thumbnailHit is hit : textShow = " + textshow);
			startBookAtPageAtPhase(CustomizationBlock.indexHit, CustomizationBlock.phaseIndexHit);
			homePageObject.HomePGOActiveFalse();
		}
		else if(CustomizationBlock.customMaskHit)
		{
			readMyself = false;
			autoPlay = false;
			readToMe = false;
			homePage = false;
			customization_mode = true;
			isTexLoaded = false;
			Debug.Log("CustomMask is hit : textShow = " + textshow);
			startBookAtPageAtPhase(CustomizationBlock.indexHit, CustomizationBlock.phaseIndexHit);
			homePageObject.HomePGOActiveFalse();


			/** Personalize mask object **/
			GameObject goPersonalizeMaskObj = (GameObject) Instantiate(mGoPersonalizeMask);
			goPersonalizeMaskObj.name = "PersonalizeMask";			
			goPersonalizeMaskObj.transform.position = this.transform.position;
			
			// Initialize Personalize Mask object.
			mPersonalizeMask = goPersonalizeMaskObj.GetComponent<PersonalizeMask>();
			mPersonalizeMask.SetListener(this);
            
            // The scale handed to the mask depends only on the book orientation.
            float scale;
            if (bookConfig.book.screen_orientation == "landscape")
            {
                scale = 0.0122526041666667f;
            }
            else
            {
                scale = 0.00918945333333333f;
            }

            mPersonalizeMask.Init(CubeFGG, CustomizationBlock.indexHit, personalizationDataPath, scale, bookConfig.book.screen_orientation);
		}
		else
		{
	      // Normal open: page 1's texture is already requested above, so this preloads page 1's
	      // audio and page 2's background.
	      preoloadAudio();
	      loadnxtPageTexture();
		}
		
		Debug.Log("!!!!!!@@@@@@@@@@@@@ PageFlipScript::startFunct() [End] @@@@@@@@@@@@!!!!!!!!!!!!");
	}

	/// <summary>
	/// Jumps to a given page and phase. It clears the planes and current textures, then wraps the
	/// indices. With 10 pages and pageIndex 9: back 8, current 9, next 10%10=0 becomes 1. With
	/// pageIndex 1: back 0 becomes 9.
	/// </summary>
	void startBookAtPageAtPhase(int pageIndex, int PhaseIndex)
	{
		textshow = false;
		isTexApplied=false;

		BGgameObj.renderer.material.mainTexture = null;
		FGgameObj.renderer.material.mainTexture = null;

		currPageTexture[0] = null;
		currPageTexture[1] = null;

		backPageIndex = pageIndex - 1;
		currPageIndex = pageIndex;
		nextPageIndex = pageIndex + 1;

		backPageIndex = backPageIndex % pageLength;
		currPageIndex = currPageIndex % pageLength;
		nextPageIndex = nextPageIndex % pageLength;

		if (nextPageIndex == 0)
			nextPageIndex = 1;
		
		if (backPageIndex == 0)
			backPageIndex = pageLength - 1;


		// Shows the customization banner and done button for books that have them when opened in
		// customization mode.
		if(bookConfig.book_format_version > 2 && customization_mode)
		{		
			GameObject.Find("Customization_Banner").renderer.enabled = true;
			GameObject.Find("Customization_Done_Button").renderer.enabled = true;
			GameObject.Find("Customization_Done_Button").collider.enabled = true;			
		}

        currentPhaseIndex = PhaseIndex;		

		navigationObj.setPageNumber(pageIndex);
		navigationObj.ParentGO.transform.position = new Vector3(0, navigationObj.ParentGO.transform.position.y, -10);

		// The current page loads first; its slot code 2 completion sets isTexLoaded, which lets
		// Update apply it.
		loadcurrPageTexture();

		if (nextPageIndex < pageLength)
			loadnxtPageTexture();

		if (backPageIndex > 0)
			loadbackPageTexture();

		preoloadAudio();

		navigationObj.setPageNumber(pageIndex);
		navigationObj.ParentGO.transform.position = new Vector3(0, navigationObj.ParentGO.transform.position.y, -10);
	}

	/// <summary>
	/// Restarts reading at page 1, phase 0, reloading page 1 and 2 textures and page 1 audio. The
	/// home-page mode planes use it when the loaded page is not page 1.
	/// </summary>
	void startBook()
	{
		textshow = false;
		isTexApplied=false;

		BGgameObj.renderer.material.mainTexture = null;
		FGgameObj.renderer.material.mainTexture = null;

		currPageTexture[0] = null;
		currPageTexture[1] = null;

		backPageIndex = pageLength - 1;
		currPageIndex = 1;
		nextPageIndex = 2;

        currentPhaseIndex = 0;		

		navigationObj.setPageNumber(1);
		navigationObj.ParentGO.transform.position = new Vector3(0, navigationObj.ParentGO.transform.position.y, -10);

		loadcurrPageTexture();
		
		loadnxtPageTexture();
					
		preoloadAudio();
		
		navigationObj.setPageNumber(1);
		navigationObj.ParentGO.transform.position = new Vector3(0, navigationObj.ParentGO.transform.position.y, -10);
	}
	
	//=============Initialise the Basic data structure of Book==========
	public IEnumerator loadJSONToString(string fileName){

    	WWW www = new WWW(fileName);
	    yield return www;
		
	    if (www.isDone)  {
	        string jsonString = www.text;
	        StartCoroutine(parseJSON(jsonString));
	    }
		
		www.Dispose();
	    www = null;
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Maps the JSON onto BookConfig with LitJson, requests the book's orientation, and waits for
	/// the screen to match. Only then does it call startFunct, so no page setup happens with the
	/// wrong screen dimensions.
	/// </summary>
	public IEnumerator parseJSON(string jsonString){
    	bookConfig = JsonMapper.ToObject<BookConfig>(jsonString);

		string bookOrientation = bookConfig.book.screen_orientation;

		Debug.Log("PageFlipScript::parseJSON() - ApplyBookOrientation [Only Time]");
		ApplyBookOrientation(bookOrientation);

		// Wait until device changes orientation and screen is flipped.
        // Behavior has changed and waiting for orientation has became necessary to take care of the landscape swipe to go forward/backward
        //     in swipe demo.
        beganWaitingForOrientationChange = true;
        Debug.Log("PageFlipScript::parseJSON() - waitScreenOrientationChange [Start]");
		yield return StartCoroutine(waitScreenOrientationChange(bookOrientation));
        Debug.Log("PageFlipScript::parseJSON() - waitScreenOrientationChange [End]");

		startFunct();

	}
	
	/// <summary>
	/// Downloads the fonts asset bundle into the static m_fonts_bundle. On a download error it
	/// throws, which ends the coroutine without setting the bundle.
	/// </summary>
	IEnumerator downloadfont(string BundleURL) 
	{
        using (WWW www = new WWW(BundleURL))
        {
            yield return www;
            if (www.error != null)
            {
                throw new Exception("WWW download had an error:" + www.error);
            }

            m_fonts_bundle = www.assetBundle;
        }
    }
    	
	///Funtion which loads the Textures
	void loadcurrPageTexture() {
		Debug.Log("Loading texture from current page");
		// Records the orientation for HomePage, then starts slot code 1: the current background
		// goes into currPageTexture[0], and the chained slot 2 step sets isTexLoaded.
		HomePage.bookOrientation = bookConfig.book.screen_orientation;
        StartCoroutine(currPageTexture_Func(bookConfig.book.pages[currPageIndex].background_image, 1));
	}

    void homeButtonTexture()
    {
        
		// The home button image is requested only when navigation_ui, its home_button and that
		// button's image are all present.
		if(bookConfig.book.navigation_ui != null && bookConfig.book.navigation_ui.home_button != null && bookConfig.book.navigation_ui.home_button.image != null)
        {
			StartCoroutine(HomeButtonTexture_Func(bookConfig.book.navigation_ui.home_button.image));
        }
    }

    void naviButtonTexture()
    {
		if(bookConfig.book.navigation_ui != null && bookConfig.book.navigation_ui.pages_button != null && bookConfig.book.navigation_ui.pages_button.image != null)
        {
			StartCoroutine(NaviButtonTexture_Func(bookConfig.book.navigation_ui.pages_button.image));
        }
    }
	/// <summary>
	/// Slot code 3 fills nextPageTexture[0]. It is skipped when nextPageIndex is past the last
	/// page.
	/// </summary>
	public void loadnxtPageTexture() {
		if(bookConfig.book.pages.Count > nextPageIndex)
			StartCoroutine(currPageTexture_Func(bookConfig.book.pages[nextPageIndex].background_image, 3));
	}
	
	public void loadbackPageTexture() {
		// Slot code 5 fills backPageTexture[0]. Its slot 6 step then sets pageFlick.
		StartCoroutine(currPageTexture_Func(bookConfig.book.pages[backPageIndex].background_image, 5));
	}

	public void LoadBuy_buttonTex() {
        
		// The buy button image comes from button 1 on the last page's first phase, the same button
		// that gave sampleid.
		StartCoroutine(BuyButtonTexure(bookConfig.book.pages[pagecount - 1].phases[0].buttons[1].normal_image));
	}

    void loadSamplebanner()
    {

		// The sample banner image comes from button 0 on the last page's first phase.
		StartCoroutine(Sampletexture(bookConfig.book.pages[pagecount - 1].phases[0].buttons[0].normal_image));

    }


	void loadPreviewTextures()
	{
		// Loads the customization banner image. The done-button image is requested only after the
		// banner has been placed.
		if(bookConfig.book.customization_ui.customization_preview_ui.image != null)
		{
			StartCoroutine(CustomizationBannerTexture(bookConfig.book.customization_ui.customization_preview_ui.image));
		}
	}

	///Funtion which Downloads the Textures which can be used for Sample(ignore)
	IEnumerator LoadTexture(string urlstr, GameObject go) {
		
		// The 4x4 size is only a starting size; LoadImageIntoTexture resizes the texture to the
		// downloaded image. On a download error the plane keeps its old texture and is not
		// enabled.
		Texture2D tex = new Texture2D(4,4,TextureFormat.DXT5,false);
		
		WWW www = new WWW(urlstr);
       
		yield return www;

		if (www.error == null)
		{	
            www.LoadImageIntoTexture(tex);
			// Assign texture to renderer's material
    		go.renderer.material.mainTexture = tex;
           
            go.renderer.enabled = true;
            
            
		}
       
		www.Dispose();
		www = null;
		Resources.UnloadUnusedAssets();
    
	}
	

	
	/// <summary>
	/// Puts the current page textures on the foreground and background planes and scales and
	/// offsets them. Update calls it once per load through isTexApplied, and an upward flick on the
	/// home page calls it directly to resume reading.
	/// </summary>
	public void initPage(){

        // After a navigation jump, the planes still hold the textures of the page that was left,
        // so they are destroyed before the new ones go on.
        if (isUsingNavBar)
        {           
            isUsingNavBar = false;
            Destroy(FGgameObj.renderer.material.mainTexture);
            Destroy(BGgameObj.renderer.material.mainTexture);
        }
		if(disbaleMaskWordFeature)
		{
        	currPageTexture[1] = null;
        	nextPageTexture[1] = null;
        	backPageTexture[1] = null;
		}
		

		FGgameObj.renderer.material.mainTexture = (Texture2D) currPageTexture[1];
		BGgameObj.renderer.material.mainTexture = (Texture2D) currPageTexture[0];

		Resources.UnloadUnusedAssets();
		
		// The PopupManager on the background plane reloads its mask customization data for the
		// page now shown.
		BGgameObj.GetComponent<PopupManager>().loadMaskCustomizationData();
		
		// Scales the background's x by its width over a reference width. Portrait example: a
		// 1536-wide background against 768 gives x scale ScalingUp.x*2. On a page with several
		// phases and a wider background, both planes shift by that same amount: positive when the
		// current phase's position x is 0, negative otherwise. Other pages are centred.
		switch(bookConfig.book.screen_orientation)
		{
			case "portrait":
				float fgwidth = 768f;
				float bgwidth1 = (currPageTexture[0]).width;
				BGgameObj.transform.localScale = new Vector3(HomePage.ScalingUp.x*bgwidth1/fgwidth,HomePage.ScalingUp.y,HomePage.ScalingUp.z);
				FGgameObj.transform.localScale = BGgameObj.transform.localScale;
				Vector3 offset1 = new Vector3(HomePage.ScalingUp.x*bgwidth1/fgwidth,0,0);
				if(bookConfig.book.pages[currPageIndex].phases.Count > 1 && bgwidth1 > fgwidth){	
					Position positionObj = new Position(bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex].position);					
					if(positionObj.x == 0) {
                        FGgameObj.PositionSetter(offset1, 0);
                        BGgameObj.PositionSetter(offset1, 0);
                        }
					else {
                        FGgameObj.PositionSetter(-offset1, 0);
                        BGgameObj.PositionSetter(-offset1, 0);
                        }
				}
				else{
                    FGgameObj.PositionSetter(new Vector3(0f, 0f, 0f), 0);
                    BGgameObj.PositionSetter(new Vector3(0f, 0f, 0f), 0);
                    } 
                break;
			case "landscape":
				float fgwidth1 = 1024f;
				float bgwidth2 = (currPageTexture[0]).width;
				
				BGgameObj.transform.localScale = new Vector3(HomePage.ScalingUp.x*bgwidth2/fgwidth1,HomePage.ScalingUp.y,HomePage.ScalingUp.z);
				FGgameObj.transform.localScale = BGgameObj.transform.localScale;
                // In landscape the page curl's material is reset to a 1:1 texture scale.
                GameObject.Find("PageCurl").renderer.material.mainTextureScale = new Vector2(1, 1);

				Vector3 offset2 = new Vector3(HomePage.ScalingUp.x*bgwidth2/fgwidth1,0,0);
				if(bookConfig.book.pages[currPageIndex].phases.Count > 1 && bgwidth2 > fgwidth1){
					Position positionObj = new Position(bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex].position);
					if(positionObj.x == 0){
						 FGgameObj.PositionSetter(offset2, 0);
						 BGgameObj.PositionSetter(offset2, 0);
						} 
					else
					{ 
						FGgameObj.PositionSetter(-offset2, 0);
						BGgameObj.PositionSetter(-offset2, 0);
					}
				}
				else{
					FGgameObj.PositionSetter(new Vector3(0f, 0f, 0f), 0);
					BGgameObj.PositionSetter(new Vector3(0f, 0f, 0f), 0);
				} 
				break;
		}

		// Reports a bookPageRead analytics event for the page and phase just shown.
		Dictionary<string, string> pageLoadInitAnalyticParams = new Dictionary<string, string> ();
		pageLoadInitAnalyticParams.Add ("currentPage", Convert.ToString (currPageIndex));
		pageLoadInitAnalyticParams.Add ("currentPhase", Convert.ToString (currentPhaseIndex));
		if (mBookEngineClient != null)
		{
			mBookEngineClient.AddAnalyticsEvent ("bookPageRead", pageLoadInitAnalyticParams);
		}
		
	}

    ///Performs the actual Texture downloading
    IEnumerator currPageTexture_Func(string urlstr, int i)
    {
		Texture2D tempTT = null;
		string url11;
		//For Personalization, we will not show text highlighting in which case we need to load current page image as cleared texture which is currPageTexture[0]
		if(bookConfig.book.type == "template" 
			&& urlstr!=null 
			&& urlstr.Substring(0, PageEditor.mPageDirPrefix.Length).Equals(PageEditor.mPageDirPrefix))
		{
			url11 = personalizationDataPath + urlstr; 
		}
		else
		{
			url11 = path + urlstr + string.Empty; 
		}

		// Starts as a 4x4 placeholder. If the download fails, this placeholder is still stored in
		// the slot below.
		tempTT = new Texture2D(4, 4, TextureFormat.DXT5, false);

		WWW www = new WWW(url11);

		yield return www;
		if (www.error == null)
		{
			www.LoadImageIntoTexture(tempTT);
		}
		
        // Slot codes pair up as 1/2 for the current page, 3/4 for next and 5/6 for back. Each odd
        // step stores the background and starts its even step, which stores the mask (null while
        // mask words are disabled) and sets the completion flag.
        if (i == 1)
        {
            currPageTexture[0] = tempTT;
			if(!disbaleMaskWordFeature)
			{
	                StartCoroutine(currPageTexture_Func(bookConfig.book.pages[currPageIndex].popup_text_id_map_image, 2));
			}
			else
			{
				StartCoroutine(currPageTexture_Func(null, 2));
			}
        }
        else if (i == 2)
        {
			if(!disbaleMaskWordFeature)
			{
            	currPageTexture[1] = tempTT;
			}
			else
			{
				currPageTexture[1] = null;
			}
			
			// The current page is ready; Update applies it once no curl or navigation jump is
			// running.
			isTexLoaded = true;
			// this goes to nav bar jump case	
            if (isNavJumpingBack)
            {
                PageCurlObject.setToTexture(currPageTexture[0], currPageIndex, 0);
                PageCurlObject.setBack(false);
                isNavJumpingBack = false;
            }
            else if (isNavJumpingNext)
            {
                PageCurlObject.setToTexture(currPageTexture[0], currPageIndex, 0);
                PageCurlObject.setForward(false);
                isNavJumpingNext = false;
            }

        }
        else if (i == 3)
        {
            nextPageTexture[0] = tempTT;
			if(!disbaleMaskWordFeature)
			{
	                StartCoroutine(currPageTexture_Func(bookConfig.book.pages[nextPageIndex].popup_text_id_map_image, 4));
			}
			else
			{
				StartCoroutine(currPageTexture_Func(null, 4));
			}
			
			// The next background is in place, so OnPostRender may draw the curl once audio is
			// also loaded.
			m_is_texture_loaded = true;
        }
        else if (i == 4)
        {
			if(!disbaleMaskWordFeature)
			{
            	nextPageTexture[1] = tempTT;
			}
			else
			{
				nextPageTexture[1] = null;
			}
			
           	// The next page is fully loaded, so swipes and auto-advance may turn the page again.
           	pageFlick = true;
        }
        else if (i == 5)
        {
            backPageTexture[0] = tempTT;
			if(!disbaleMaskWordFeature)
			{
	                StartCoroutine(currPageTexture_Func(bookConfig.book.pages[backPageIndex].popup_text_id_map_image, 6));
			}
			else
			{
				StartCoroutine(currPageTexture_Func(null, 6));
			}
			
			m_is_texture_loaded = true;
        }
        else if (i == 6)
        {
			if(!disbaleMaskWordFeature)
			{
	            backPageTexture[1] = tempTT;
			}
			else
			{
				backPageTexture[1] = null;
			}			
            pageFlick = true;
        }
        www.Dispose();
        
        www = null;
        Resources.UnloadUnusedAssets();
    }

   

    /// <summary>
    /// Downloads the home button image. On success the button gets the clamped texture and is
    /// placed at the config position, sized from the image, at z -1.5. If the download fails, the
    /// Home_Button object is destroyed.
    /// </summary>
    IEnumerator HomeButtonTexture_Func(string urlstr)
    {
        Texture2D tempHome = null;
        string url = path + urlstr + string.Empty;
        tempHome = new Texture2D(4, 4, TextureFormat.DXT5, false);
        WWW www = new WWW(url);
		
        yield return www;

        if (www.error == null)
        {
            www.LoadImageIntoTexture(tempHome);
            HP_texture_home_button = tempHome;
        }

		if(bookConfig.book.navigation_ui.home_button != null && www.error == null)
		{        
			GameObject.Find("Home_Button").renderer.material.mainTexture = HP_texture_home_button;
            GameObject.Find("Home_Button").renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;

            Position posi = new Position(bookConfig.book.navigation_ui.home_button.position);
            GameObject.Find("Home_Button").Posi(
                new Vector3(posi.x, posi.y, -1.5f),
                new Vector2(HP_texture_home_button.width, HP_texture_home_button.height), 
                bookConfig.book.screen_orientation);
		}       
		
		else
            Destroy(GameObject.Find("Home_Button"));
		
        www.Dispose();
        
        www = null;
        Resources.UnloadUnusedAssets();

    }

    /// <summary>
    /// Downloads the pages (navigation) button image and places it like the home button. It stores
    /// the button's y for the navigation script. The button is hidden either way, because
    /// showButtons brings it back when the phase text appears.
    /// </summary>
    IEnumerator NaviButtonTexture_Func(string urlstr)
    {
        Texture2D tempNavi = null;
        string url = path + urlstr + string.Empty;
        tempNavi = new Texture2D(4, 4, TextureFormat.DXT5, false);
        WWW www = new WWW(url);

        yield return www;

        if (www.error == null)
        {
            www.LoadImageIntoTexture(tempNavi);
            HP_texture_navi_button = tempNavi;
        }

        if (HP_texture_navi_button != null && www.error == null)
		{
            GameObject.Find("Navi_Button").renderer.material.mainTexture = HP_texture_navi_button;
            GameObject.Find("Navi_Button").renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;

			Position posi = new Position(bookConfig.book.navigation_ui.pages_button.position);
            GameObject.Find("Navi_Button").Posi(new Vector2(posi.x, posi.y),
                new Vector2(HP_texture_navi_button.width, HP_texture_navi_button.height), bookConfig.book.screen_orientation);
            navigationObj.navi_btn_pos_y = GameObject.Find("Navi_Button").transform.position.y;
            hideButtons();
            
           
            
        }
        else
            Destroy(GameObject.Find("Navi_Button"));
        hideButtons();
       

        www.Dispose();
        www = null;
        Resources.UnloadUnusedAssets();

    }
	
	 /// <summary>
	 /// Places the buy button with the downloaded texture at the last page's configured position,
	 /// rotated to (270, 180, 0) like the other config-placed objects. Update decides when it is
	 /// visible.
	 /// </summary>
	 IEnumerator BuyButtonTexure(string urlstr)
    {
        Texture2D BuyButtontex1 = null;
        string url = path + urlstr + string.Empty;
        BuyButtontex1 = new Texture2D(4, 4, TextureFormat.DXT5, false);
        WWW www1 = new WWW(url);

        yield return www1;

        if (www1.error == null)
        {
            www1.LoadImageIntoTexture(BuyButtontex1);
            buybutton_tex = BuyButtontex1;
            buybuttonobj.renderer.material.mainTexture = buybutton_tex;
            Position posi = new Position(bookConfig.book.pages[pagecount - 1].phases[0].buttons[1].position);
            buybuttonobj.transform.eulerAngles = new Vector3(270, 180, 0);
			buybuttonobj.Posi(new Vector2(posi.x, posi.y),
                new Vector2(buybutton_tex.width, buybutton_tex.height),
						    bookConfig.book.screen_orientation);
        }
        www1.Dispose();
        www1 = null;
        Resources.UnloadUnusedAssets();

    }


    /// <summary>
    /// Applies the sample banner image to the Sample_text object and places it from button 0's
    /// configured position.
    /// </summary>
    IEnumerator Sampletexture(string urlstr)
    {

        Texture2D Sampletex1 = null;
        string url = path + urlstr + string.Empty;
        Sampletex1 = new Texture2D(4, 4, TextureFormat.DXT5, false);
        WWW www1 = new WWW(url);

        yield return www1;

        if (www1.error == null)
        {
            www1.LoadImageIntoTexture(Sampletex1);
            tempSampletext = Sampletex1;
            GameObject sampleObj = GameObject.Find("Sample_text");
			
			if(sampleObj)
			{
	            sampleObj.renderer.material.mainTexture = tempSampletext;
			}
            sampleObj.renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
			
            Position posi = new Position(bookConfig.book.pages[pagecount - 1].phases[0].buttons[0].position);
			
			if(sampleObj)
			{
	            sampleObj.transform.eulerAngles = new Vector3(270, 180, 0);
	            sampleObj.Posi(new Vector2(posi.x, posi.y),
	                new Vector2(tempSampletext.width, tempSampletext.height), bookConfig.book.screen_orientation);
			}
        }
        www1.Dispose();
        www1 = null;
        Resources.UnloadUnusedAssets();

    }
	
	
	/// <summary>
	/// Applies the customization banner image and places it. Only after that does it start the
	/// done-button download, so the done button can be set relative to the banner.
	/// </summary>
	IEnumerator CustomizationBannerTexture(string urlstr)
    {

        Texture2D BannerTex = null;
        string url = path + urlstr + string.Empty;
        BannerTex = new Texture2D(4, 4, TextureFormat.DXT5, false);
        WWW www1 = new WWW(url);

        yield return www1;

        if (www1.error == null)
        {
            www1.LoadImageIntoTexture(BannerTex);

            GameObject BannerObj = GameObject.Find("Customization_Banner");
			
			if(BannerObj)
			{
	            BannerObj.renderer.material.mainTexture = BannerTex;
				BannerObj.renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
			}
			            
            Position posi = new Position(bookConfig.book.customization_ui.customization_preview_ui.position);
			
			if(BannerObj)
			{
	            BannerObj.transform.eulerAngles = new Vector3(270, 180, 0);
	            BannerObj.Posi(new Vector2(posi.x, posi.y), new Vector2(BannerTex.width, BannerTex.height), bookConfig.book.screen_orientation);
				
		        if(bookConfig.book.customization_ui.customization_preview_ui.done_button.image != null)
				{
					StartCoroutine(CustomizationDoneButtonTexture(bookConfig.book.customization_ui.customization_preview_ui.done_button.image));
				}
			}
        }
        www1.Dispose();
        www1 = null;
        Resources.UnloadUnusedAssets();
    }	
	
	/// <summary>
	/// Applies the done-button image and places it. Its local z is set 0.1 below the banner's, so
	/// the two quads never share a depth.
	/// </summary>
	IEnumerator CustomizationDoneButtonTexture(string urlstr)
    {
        Texture2D BannerTex = null;
        string url = path + urlstr + string.Empty;
        BannerTex = new Texture2D(4, 4, TextureFormat.DXT5, false);
        WWW www1 = new WWW(url);

        yield return www1;

        if (www1.error == null)
        {
            www1.LoadImageIntoTexture(BannerTex);

            GameObject BannerObj = GameObject.Find("Customization_Done_Button");
			
			if(BannerObj)
			{
	            BannerObj.renderer.material.mainTexture = BannerTex;
				BannerObj.renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
			}
			
            Position posi = new Position(bookConfig.book.customization_ui.customization_preview_ui.done_button.position);

			if(BannerObj)
			{
	            BannerObj.transform.eulerAngles = new Vector3(270, 180, 0);
	            BannerObj.Posi(new Vector2(posi.x, posi.y), new Vector2(BannerTex.width, BannerTex.height), bookConfig.book.screen_orientation);
				BannerObj.transform.localPosition = new Vector3(BannerObj.transform.localPosition.x, BannerObj.transform.localPosition.y, GameObject.Find("Customization_Banner").transform.localPosition.z - 0.1f);
			}		

        }
        www1.Dispose();
        www1 = null;
        Resources.UnloadUnusedAssets();
    }	
	
    //===========NextPage Textures Management==============
    
    void changePageNextURL()
    {
        // Forward page shift. The curl shows the outgoing page, the old back pair is destroyed,
        // then back takes the current textures, current takes the next ones, and next gets an
        // empty array for loadnxtPageTexture.
        GameObject.Find("PageCurl").renderer.material.mainTexture = currPageTexture[0];
        Destroy(backPageTexture[0]);
        Destroy(backPageTexture[1]);
        backPageTexture = null;
        backPageTexture = new Texture2D[2];
        for (int i = 0; i < currPageTexture.Length; i++)
        {
            backPageTexture[i] = currPageTexture[i];
            currPageTexture[i] = null;
        }
        backPageIndex++;
        
        textScriptObject.freeStringAudio();
        mDictionaryManager.freeDictionaryObjects();
        currPageIndex++;
        currPageTexture = null;
        currPageTexture = new Texture2D[2];
        for (int i = 0; i < nextPageTexture.Length; i++)
        {
            currPageTexture[i] = nextPageTexture[i];
        }
        
        // Clears the previous phase's text before indices change, so Update rebuilds text for the
        // new page.
        Action_Phase();
        isTexApplied = false;
        nextPageTexture = null;
        nextPageTexture = new Texture2D[2];
        nextPageIndex++;
        // Indices move up by one and wrap, and zero is pushed to 1. Example with 10 pages: back 2,
        // current 3, next 4 become 3, 4, 5; at current 9 in customization mode they become 9, 1,
        // 2.
        backPageIndex = backPageIndex % pageLength;
        currPageIndex = currPageIndex % pageLength;
        nextPageIndex = nextPageIndex % pageLength;

        if (nextPageIndex == 0)
            nextPageIndex = 1;
		if (currPageIndex == 0)
			currPageIndex = 1;
        if (backPageIndex == 0)
            backPageIndex = 1;
    }


    void changePageBackURL()
    {
        // Backward page shift, mirroring changePageNextURL. The old next pair is destroyed, next
        // takes the current textures, and current takes the back ones. Back is left empty for
        // changePlaneBackURL to refill.
        GameObject.Find("PageCurl").renderer.material.mainTexture = backPageTexture[0];
        Destroy(nextPageTexture[0]);
        Destroy(nextPageTexture[1]);
        nextPageTexture = null;
        nextPageTexture = new Texture2D[2];
        
        for (int i = 0; i < currPageTexture.Length; i++)
        {
            nextPageTexture[i] = currPageTexture[i];
        }
        
        nextPageIndex--;       

        textScriptObject.freeStringAudio();
        mDictionaryManager.freeDictionaryObjects();
        currPageIndex--;
        currPageTexture = null;
        currPageTexture = new Texture2D[2];
        for (int i = 0; i < backPageTexture.Length; i++)
        {
            currPageTexture[i] = backPageTexture[i];
        }
        Action_Phase();
        backPageTexture = null;
        backPageTexture = new Texture2D[2];
        backPageIndex--;
        // Indices move down by one and wrap, and zero is pushed to the last page. Example with 10
        // pages: back 0 (after decrement), current 1, next 2 becomes back 9, current 1, next 2;
        // going back from page 1 in customization mode ends with current 9.
        backPageIndex = backPageIndex % pageLength;
        currPageIndex = currPageIndex % pageLength;
        nextPageIndex = nextPageIndex % pageLength;
        if (nextPageIndex == 0)
            nextPageIndex = pageLength - 1; 
        if (backPageIndex == 0)
            backPageIndex = pageLength - 1;
        if (currPageIndex == 0)
            currPageIndex = pageLength - 1;
    }

    /// <summary>
    /// Refills the back slot through slot code 5 when a back page exists. Otherwise it lets page
    /// turns resume at once.
    /// </summary>
    public void changePlaneBackURL() {
        isTexApplied = false;
        if (backPageIndex > 0) {
            loadbackPageTexture();
        } else {
            pageFlick = true;
        }
    }


    /// <summary>
    /// Starts the text script's audio loading for the current page, which sets its audio_loaded
    /// flag used by OnPostRender.
    /// </summary>
    public void preoloadAudio() 
    {
		StartCoroutine(textScriptObject.loadAllAudio(bookConfig, currPageIndex));
	}
	
	//=========User-Input Handling==========
	
	
	public bool Flick() {
		
		// The ray starts at the gesture's touch start, so each swipe is judged by what was under
		// the finger when it began.
		Ray ray = Camera.main.ScreenPointToRay(objFlick.touchStartPos);

        // Returns false when there is no gesture, for a single touch, or when a swipe starts on
        // text in customization mode or on the dictionary background, so those objects keep the
        // touch. Other gestures return true. Swipe left and right move to the next and previous
        // phase or page; up and down show the navigation bar or switch between the home page and
        // reading.
        switch (objFlick.GetFlick())
        {
            case FlickControl.FlickType.None:
                return false;
            case FlickControl.FlickType.DoubleTap:
                if (!navigationObj.isNavVisible)
                  textScriptObject.restartautoreadText();
                return true;
            case FlickControl.FlickType.Touchd:
                HandleSingleTouch(objFlick.touchStartPos);
                return false;
            case FlickControl.FlickType.Up:
                RaycastHit hit1;
                if (Physics.Raycast(ray, out hit1))
                {
                    if ((hit1.collider.gameObject.tag == "text" && customization_mode) ||
						(hit1.collider.gameObject.name == "DictionaryBG")
					)
                        return false;
                }
                if (!homePage && !navigationObj.isNavVisible)
                {
                    navigationObj.textureApply();
                    navigationObj.isNavVisible = true;
                }
                else if (homePage && returnIndex != 0)
                {
                    homePage = false;
                    initPage();
                    Action_Phase();
                    homePageObject.startAnimUp();
                    emitReadStartAnalyticsEvent(true);
                }
                return true;
            case FlickControl.FlickType.Down:
                RaycastHit hit2;
                if (Physics.Raycast(ray, out hit2))
                {
                    if ((hit2.collider.gameObject.tag == "text" && customization_mode) ||
						(hit2.collider.gameObject.name == "DictionaryBG")
					)
                        return false;
                }               
                if (!homePage && !navigationObj.isNavVisible)
                {
                    animToHomePage();
                }
                // In customization mode, a downward flick leaves for the personalization level,
                // since animToHomePage does nothing in that mode.
                if (customization_mode && !navigationObj.isNavVisible)
                {
                    Application.LoadLevel("PersonalizationPage");
                }
                return true;
            case FlickControl.FlickType.Left:
                RaycastHit hit3;
                if (Physics.Raycast(ray, out hit3))
                {
                    if ((hit3.collider.gameObject.tag == "text" && customization_mode) ||
						(hit3.collider.gameObject.name == "DictionaryBG")
					)
                        return false;
                }
                if (pageFlick && !homePage && !navigationObj.isNavVisible)
                {
                    // The buy button is hidden before a turn; Update shows it again when the new
                    // phase's text appears on the last page.
                    buybuttonobj.GetComponent<MeshRenderer>().enabled = false;
                    buybuttonobj.GetComponent<BoxCollider>().enabled = false;
                    PhaseMonitorNext();
                }
                return true;
            case FlickControl.FlickType.Right:
                RaycastHit hit4;
                if (Physics.Raycast(ray, out hit4))
                {
                    if ((hit4.collider.gameObject.tag == "text" && customization_mode) ||
						(hit4.collider.gameObject.name == "DictionaryBG")
					)
                        return false;
                }
                if (pageFlick && !homePage && !navigationObj.isNavVisible)
                {
                    
                    buybuttonobj.GetComponent<MeshRenderer>().enabled = false;
                    buybuttonobj.GetComponent<BoxCollider>().enabled = false;
                    PhaseMonitorBack();
                }
                return true;
            default:
                return true;
        }

	}

	void OnPostRender ()
    {
        // The curl is told to draw only when the new page's texture and its audio are both loaded.
        PageCurlObject.postRender( m_is_texture_loaded && textScriptObject.audio_loaded);
    }

	void Update()
	{
		/* To maintain consistent aspect ratio of the Textures for any screen Resolution */
		if(bookConfig != null) 
		{
			// Letterboxes the camera to keep 4:3 landscape. Example: a 16:9 window gives
			// 1.778/1.333 = 1.333, so the view is 0.75 wide at x 0.125. A window narrower than 4:3
			// gets full width with the height cut and centred instead.
			if(bookConfig.book.screen_orientation == "landscape")
	        {
	            float targetaspect = 1024.0f / 768.0f;
	            float windowaspect = (float)(Screen.width) / (float)(Screen.height);
	            float scaleheight = windowaspect / targetaspect;
	            Camera camera = GetComponent<Camera>();
	            if (scaleheight < 1.0f)
	            {
	               
	                Rect rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
	 
	                rect.width = 1.0f;
	                rect.height = scaleheight;
	                rect.x = 0;
	                rect.y = (1.0f - scaleheight) / 2.0f;
	                camera.rect=rect;
	               
	            }
	            else
	            {
	                float scalewidth = 1.0f / scaleheight;
	               
	                Rect rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
	                rect.width = scalewidth;
	                rect.height = 1.0f;
	                rect.x = (1.0f - rect.width) / 2.0f;
	                rect.y = (1.0f - rect.height) / 2.0f;
	                camera.rect=rect;
	            }
	        }
	        else
	        {
	            // Portrait keeps 3:4. Example: a 9:16 window gives 0.5625/0.75 = 0.75, so the view
	            // is 0.75 high at y 0.125, and the "scalar" tagged object is hidden and loses its
	            // collider. Wider windows leave the camera rect unchanged.
	            float targetaspect = 768.0f / 1024.0f;
	            float windowaspect = (float)(Screen.width) / (float)(Screen.height);
	            float scaleheight = windowaspect / targetaspect;
	            Camera camera = GetComponent<Camera>();
	           
	            if (scaleheight < 1.0f)
	            {
	               
	                Rect rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
	               
	                rect.width = 1.0f;
	                rect.height = scaleheight;
	                rect.x = 0;
	                rect.y = (1.0f - scaleheight) / 2.0f;
	                camera.rect=rect;
	              
                    GameObject.FindGameObjectWithTag("scalar").renderer.enabled = false;
                    GameObject.FindGameObjectWithTag("scalar").collider.enabled = false;
	            }
	        }
		}
		
		if(phaseslide)
		{   
		    BGgameObj.Animator(x,isForward);
             FGgameObj.Animator(x,isForward);
		}       
		// Runs while textshow is false, once text loading is flagged, the home page is away, the
		// curl is idle and the home animation has stopped. It builds the phase text and buttons
		// (skipped under a custom mask) and ends any phase slide. On the last page it shows the
		// buy button only when sampleid is "buy_full_version".
		if(!textshow && GameObjectExtensions.textload &&  !homePage && !PageCurlObject.back && !PageCurlObject.right && homePageObject.m_anim_state == HomePage.AnimState.stopAnim)
		{
			if(!CustomizationBlock.customMaskHit)
			{
				Loadtextobjectofphase();
		        showButtons();
			}
			textshow = true;
			phaseslide = false;
			
			if(sampleid != null )
			{
				if(currPageIndex == pagecount-1 && sampleid == "buy_full_version")
				{
					buybuttonobj.GetComponent<MeshRenderer>().enabled = true;
					buybuttonobj.GetComponent<BoxCollider>().enabled = true;
				}
				else
				{
					buybuttonobj.GetComponent<MeshRenderer>().enabled = false;
					buybuttonobj.GetComponent<BoxCollider>().enabled = false;

				}
			}

            checkReadToMe = true;
            PageCurlObject.shouldDisplay = false;
		}
		
		// Puts newly loaded textures on the planes once, and never while a curl or navigation jump
		// still needs the old ones.
		if (isTexLoaded && !isTexApplied && !PageCurlObject.back && !isNavJumpingBack && !PageCurlObject.right && !isNavJumpingNext && !homePage ) {
            initPage();
            Action_Phase();
			isTexApplied=true;
		}
		
		// After the start gate, and while no slide, curl or home animation runs, input is polled
		// every frame and narration is driven for the current phase.
		if (Time.time > totalCount && !phaseslide  && !PageCurlObject.back && !PageCurlObject.right && homePageObject.m_anim_state == HomePage.AnimState.stopAnim)
        {
			Flick();
			
			if (!homePage && isTexApplied && textshow) 
            {
				// Names of the first text block's custom files. Example: page 3, phase 1 gives
				// "/Audio/pg3ph1tb0.wav" and "/Text/pg3ph1tb0.txt".
				string path = "/Audio/pg" + currPageIndex.ToString() + "ph" + currentPhaseIndex.ToString() + "tb" + 0 + ".wav";
				string path1 = "/Text/pg" + currPageIndex.ToString() + "ph" + currentPhaseIndex.ToString() + "tb" + 0 + ".txt";
				// A phase is narratable when it has config audio, text blocks, or, in custom audio
				// mode, a user audio file on disk.
				if(bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex].text_audio != null 
					|| bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex].text_blocks != null 
					|| (audioMode == AudioCustomizationMode.AudioCustomizationModeCustom && File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(personalizationDataPath + path))))
                {
                    // Read-myself narrates only user text that exists on disk, and only after a
                    // tap has set checkPlayOnce.
                    if (readMyself)
                    {
						textScriptObject.screenPosition();
                        if (checkPlayOnce && textMode == TextCustomizationMode.TextCustomizationModeCustom && File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(personalizationDataPath + path1)))
                        {
                            textScriptObject.autoReadBook(bookConfig, currPageIndex, currentPhaseIndex);
                        }

                    }
                    else if (autoPlay)
                    {
                        // Auto play first checks whether the text script finished reading, in
                        // which case it advances, then keeps the reading going.
                        autoReadPage();
                        textScriptObject.autoReadBook(bookConfig, currPageIndex, currentPhaseIndex);
                    }
                    else if (readToMe)
                    {
						if (checkReadToMe)
                        {
                        	textScriptObject.autoReadBook(bookConfig, currPageIndex, currentPhaseIndex);
						}
                    }
                    else if (customization_mode)
                    {
                        if(checkPlayOnce)
                        	textScriptObject.autoReadBook(bookConfig, currPageIndex, currentPhaseIndex);
                    }
                }
				else if (bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex].text_blocks == null) 
                {
                    if (autoPlay)
                    {
                        // If audio is null  
                        if (!checkAutoPlay)
                        {
                            checkAutoPlay = true;
                            timerCount = Time.time + 3;
                        }
                        autoReadPageForNUllTextBlock();
                    }
                } 			
			}
		}
        
    }

	
	
	///<summary>This takes care of the Phase movement in auto mode</summary>
	void autoReadPageForNUllTextBlock() {
        // Advances once the three-second timer passes and page turns are allowed. In a book with a
        // sampleid, it stops on the last page so the reader stays on the buy screen.
        if (checkAutoPlay && Time.time > timerCount && pageFlick)
        {
            checkAutoPlay = false;                       
            if(sampleid != null)
                if (currPageIndex == pagecount - 1)
                    return;                                                       
            PhaseMonitorNext();          
            
        }
	}

    ///<summary>This takes care of the Phase movement in auto mode</summary>
    void autoReadPage()
    {
        
        // Advances when the text script reports reading done and turns are allowed. It clears the
        // report first so a single completion causes a single advance. In a book with a sampleid
        // it stops on the last page.
        if (textScriptObject.textReadingCompleted && pageFlick)
        {
            textScriptObject.textReadingCompleted = false;
            
            if(sampleid != null)
                if (currPageIndex == pagecount-1)
                return;
            
            
           
            PhaseMonitorNext();
        }
    }

    ///<summary>This takes Care of navigation from the last page to the Cover Page or the Animated Home Page EventHandler</summary>
    void gotoHomePage() {
		// Jumps back to the home page with no animation. Customization mode blocks it.
		if(customization_mode)
		{
			return;
		}
		
		buybuttonobj.GetComponent<MeshRenderer>().enabled = false;
		buybuttonobj.GetComponent<BoxCollider>().enabled = false;

		// Hides the customization banner and done button for books that have them.
		if(bookConfig.book_format_version > 2)
		{	
			GameObject.Find("Customization_Banner").renderer.enabled = false;
			GameObject.Find("Customization_Done_Button").renderer.enabled = false;
			GameObject.Find("Customization_Done_Button").collider.enabled = false;			
		}
		
		GameObject[] popup = GameObject.FindGameObjectsWithTag("popup");
		
        if(popup != null)
		{
			for(int i=0;i<popup.Length;i++)
				Destroy(popup[i]);
		}
			
		
        pageFlick = true;
        hideButtons();
        Resources.UnloadUnusedAssets();

        textScriptObject.stopAutoPlaySound();
        Unloadtextobjectofpreviousphase();
        navigationObj.hideNavigationWithoutAnimation();
        navigationObj.isNavVisible = false;
        
	    BGgameObj.renderer.material.mainTexture = null;
		FGgameObj.renderer.material.mainTexture = null;
       
        autoPlay = false; 
        readMyself = false; 
	    readToMe = false; 
	    checkPlayOnce = false;
	    
        textScriptObject.freeStringAudio();
        mDictionaryManager.freeDictionaryObjects();
		
        homePage = true;
        homePageObject.HomePGOActiveTrue();
        
        // Resets to page 1, phase 0 and reloads page 1 and 2 textures and page 1 audio.
        // returnIndex 0 means an upward flick will not resume, so the reader has to pick a mode
        // plane.
        backPageIndex = pageLength - 1;
		currPageIndex = 1;
		nextPageIndex = 2;
		returnIndex = 0;
		currentPhaseIndex = 0;
		
		loadcurrPageTexture();
		loadnxtPageTexture();

		preoloadAudio();
		
		Resources.UnloadUnusedAssets();
    }
    ///<summary>Returns the RayCast Hit Coordinates with respect to World Scale</summary>	
	void HandleSingleTouch (Vector2 touchPos) 
	{		
        // The touch is also stored as a world point in textPosition. Touches that hit no collider
        // are ignored.
        textPosition = Camera.main.ScreenToWorldPoint(touchPos);

		RaycastHit hit = new RaycastHit();

        if (!Physics.Raycast(camera.ScreenPointToRay(touchPos), out hit)) {
			return;
		}

        GameObject g = hit.collider.gameObject;
        
       	if(homePage)
		{
       		// Each mode plane sets its reading mode. If page 1 is already loaded it is shown
       		// directly with initPage; otherwise startBook reloads page 1 and Update applies it
       		// when loading ends.
       		if (g.name == "AP_Plane")
			{
                autoPlay = true; readMyself = false; readToMe = false; homePage = false;
                if (currPageIndex != 1)
                {
                    isTexLoaded = false;
                    startBook();
                }
                else
                {
                    navigationObj.setPageNumber(1);
                    navigationObj.ParentGO.transform.position = new Vector3(0, navigationObj.ParentGO.transform.position.y, -10);
                    currentPhaseIndex = 0;
                    initPage();
                    Action_Phase();
                    
                }
                homePageObject.HidePersonalizationSelector();
                homePageObject.HomePGOActiveFalse();
                emitReadStartAnalyticsEvent(false);
			}
			else if (g.name == "RMS_Plane")
			{
                readMyself = true; autoPlay = false; readToMe = false; homePage = false;
                if (currPageIndex != 1)
                {
                    isTexLoaded = false;
                    startBook();
                }
                else
                {
                    navigationObj.setPageNumber(1);
                    navigationObj.ParentGO.transform.position = new Vector3(0, navigationObj.ParentGO.transform.position.y, -10);
                    currentPhaseIndex = 0;
                    initPage();
                    Action_Phase();                    
                }
                homePageObject.HidePersonalizationSelector();
                homePageObject.HomePGOActiveFalse();
                emitReadStartAnalyticsEvent(false);
			}
			else if (g.name == "RTM_Plane")
			{
                readToMe = true; readMyself = false; autoPlay = false; homePage = false;
                if (currPageIndex != 1)
                {
                    isTexLoaded = false;
                    startBook();
                }
                else
                {
                    navigationObj.setPageNumber(1);
                    navigationObj.ParentGO.transform.position = new Vector3(0, navigationObj.ParentGO.transform.position.y, -10);
                    currentPhaseIndex = 0;
                    initPage();
                    Action_Phase();
                }
                homePageObject.HidePersonalizationSelector();
                homePageObject.HomePGOActiveFalse();
                emitReadStartAnalyticsEvent(false);
			}
			else if (g.name == "ResetButton") 
			{
				ResetTemplateBook();
			}
		}
		else
		{
			// Reading-page buttons. Each handled button returns, so a tap on a button never
			// reaches the text handling below.
			if (g.name == "Home_Button") 
			{
				if (!homePage && !navigationObj.isNavVisible) {
					animToHomePage();
				}
				return;
			}
			
			// Buying the full book: the stored app state is marked to enable its popup, the args
			// holder is destroyed, and the host is told to exit with "BuyFullBook". With no host,
			// the swipe demo scene loads once the screen is landscape. The shared font bundle is
			// unloaded in either case.
			if (g.name == "Buy_BUtton") {
				updateAppState();
				Destroy(GameObject.Find(GO_ARGS_NAME));
				if (mBookEngineClient != null)
				{
					mBookEngineClient.OnBookEngineActiveChanged (false);
					mBookEngineClient.OnExit ("BuyFullBook");
				}
				else
				{
					StartCoroutine(WaitAndPrint());
				}

                if (PageFlipScript.m_fonts_bundle != null)
                {
                    PageFlipScript.m_fonts_bundle.Unload(true);
                    PageFlipScript.m_fonts_bundle = null;
                }
				
				if (mBookEngineClient != null)
				{
					mBookEngineClient.AddAnalyticsEvent("bookClose", new Dictionary<string, string>());
				}
				return;
			}
			
			// Toggles the navigation bar: shows it while reading with it hidden, otherwise hides
			// it.
			if (g.name == "Navi_Button"){
				if (!homePage && !navigationObj.isNavVisible) {
					navigationObj.textureApply();
					navigationObj.isNavVisible = true;
				}
				else {
					
						navigationObj.hideNavigation();
						navigationObj.isNavVisible = false;
				}
				return;
			}

			if (g.name == "Customization_Done_Button"){
				Application.LoadLevel("PersonalizationPage");
				return;			
			}

			// Passes the current page to the book creator through the args holder before changing
			// scene.
			if (g.name == "BookCreatorButton"){
				QuickbookEngineArgs args = GameObject.Find(GO_ARGS_NAME).GetComponent<QuickbookEngineArgs>();
				args.DesiredPageIndex = currPageIndex;
                AUScene.ChangeScene("BookCreator", AUSceneTransition.TransitionType.None);
				return;
			}

			else if (g.tag == "text") {
                string path1 = "/Text/pg" + currPageIndex.ToString() + "ph" + currentPhaseIndex.ToString() + "tb" + 0 + ".txt";
			    if (readToMe ||
                    autoPlay ||
			        customization_mode ||
					(readMyself &&
                    textMode == TextCustomizationMode.TextCustomizationModeCustom &&
					File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(personalizationDataPath + path1)
					))
					)
			    {
					textScriptObject.restartautoreadText();
			        checkPlayOnce = true;
			        return;
			    }
                else if (readMyself && !customization_mode) 
				{
					textScriptObject.CheckForDefinitionAtPosition(Input.mousePosition, g);
				}
			}
    		else 
			{
                return;
			}
		}
	}
	

	
	/// <summary>
	/// Reads the JSON app-state file named by GUITouchScroll.currentState under
	/// SplashScript.persistentData, sets isPopUpEnabled, and writes it back. A missing file is only
	/// logged.
	/// </summary>
	void updateAppState(){
        
        if (File.Exists(SplashScript.persistentData + "/" + GUITouchScroll.currentState))
        {
            string s1 = File.ReadAllText(SplashScript.persistentData + "/" + GUITouchScroll.currentState);

            AppState appState1 = JsonMapper.ToObject<AppState>(s1);
            appState1.isPopUpEnabled = true;
            File.WriteAllText(SplashScript.persistentData + "/" + GUITouchScroll.currentState, JsonMapper.ToJson(appState1));
        }
        else
        {
            Debug.Log("currentState is null");
        }
    }

    /// <summary>
    /// Waits for a landscape screen, then loads SwipeDemoScene asynchronously.
    /// </summary>
    System.Collections.IEnumerator WaitAndPrint()
    {
        yield return StartCoroutine(waitScreenOrientationChange("landscape"));
        var scene = Application.LoadLevelAsync("SwipeDemoScene");
        yield return scene;
   }

    /// <summary>
    /// IEnumerator to wait for device to change the orientation, and screen to be flipped.  This is important to run the swipe demo.
    /// </summary>
    /// <param name="bookOrientation">Book orientation of current page</param>
    /// <returns>Coroutine object</returns>
    public IEnumerator waitScreenOrientationChange(string bookOrientation)
    {
        // Wait until the screen width and height ha been replaced properly. (Do NOT trust Screen.Width and Screen.Height here).
        while (true)
        {
            // Polls each frame until width and height match the requested orientation, e.g.
            // 1024x768 for landscape, then lets one more frame pass before returning. A string
            // other than "landscape" or "portrait" never matches, so the loop keeps yielding.
            if (bookOrientation == "landscape" && Screen.width > Screen.height
                || bookOrientation == "portrait" && Screen.width < Screen.height)
            {
                int initial_frame_count = Time.frameCount; 
                while (true)
                {
                    if( initial_frame_count != Time.frameCount ) // Waste one frame since we might not have the right orientation.
                    {
                        break;
                    }
                    yield return 0; 
                }

                break;
            }
            yield return 0;
        }
    }

    ///<summary>Shows borders on the right and the left of the device</summary>
    void OnGUI()
    {
        // mode is compared against a true local, so the side-bar branch runs only for true and the
        // top and bottom bars run for false.
        bool m = true;
        if (mode != null && !GameObject.Find("Splash").renderer.enabled)
        {
            if (mode == m)
            {
                GUI.DrawTexture(new Rect(0, 0, GameObjectExtensions.Border1, Screen.height), bordertext);
                GUI.DrawTexture(new Rect(Screen.width - GameObjectExtensions.Border1, 0, GameObjectExtensions.Border1, Screen.height), bordertext);
            }
            else
            {
                GUI.DrawTexture(new Rect(0, 0, Screen.width, GameObjectExtensions.Border), bordertext);
                GUI.DrawTexture(new Rect(0, Screen.height - GameObjectExtensions.Border, Screen.width, GameObjectExtensions.Border), bordertext);
            }
        }
        else
        {
            // Draws the splash image over the whole screen with texture coordinates scaled to
            // screen size over image size. Example: a 1024-wide screen and a 512-wide image give a
            // coordinate width of 4.
            GUI.DrawTextureWithTexCoords(new Rect(0, 0, Screen.width, Screen.height),
                                     splashTexture,
                                     new Rect(0, 0, Screen.width * 2f / splashTexture.width,
                                                      Screen.height * 2f / splashTexture.height));
        }

        #region texture loading animation

        if (mPlayLoadingAnimation)
        {
            if (mLoadingTexArray != null && mLoadingTexArray[0] != null)
            {
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), mLoadingTexArray[0]);
            }
        }
        else
        {
            if (mLoadingTexArray != null)
            {
                mLoadingTexArray = null;
                Resources.UnloadUnusedAssets();
            }
        }
        #endregion

        if (!homePage && Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
        {
            if (GUI.Button(new UnityEngine.Rect(150, 20, 40, 20), new UnityEngine.GUIContent("Next"), guistyle))
            {
                if (!PageCurlObject.back && !PageCurlObject.right && pageFlick)
                {
                    buybuttonobj.GetComponent<MeshRenderer>().enabled = false;
                    buybuttonobj.GetComponent<BoxCollider>().enabled = false;
                    PhaseMonitorNext();

                }

            }
            if (GUI.Button(new UnityEngine.Rect(350, 20, 40, 20), new UnityEngine.GUIContent("Back"), guistyle))
            {

                if (!PageCurlObject.back && !PageCurlObject.right && pageFlick)
                {
                    buybuttonobj.GetComponent<MeshRenderer>().enabled = false;
                    buybuttonobj.GetComponent<BoxCollider>().enabled = false;
                    PhaseMonitorBack();
                }
            }
            if (!homePage && GUI.Button(new UnityEngine.Rect(Screen.width / 2 - 100, 40, 40, 20), new UnityEngine.GUIContent("Home"), guistyle))
            {
                gotoHomePage();
            }
        }
    }

    ///<summary>Takes Care of the Page Navigation through Navigation Bar</summary>
    public void selectpageIndex(int index)
    {
        
        // Navigation-bar page choice. Picking the open page does nothing; an adjacent page uses a
        // normal animated turn.
        Resources.UnloadUnusedAssets();
        if (index == currPageIndex)
        {
            return;
        }
        
        buybuttonobj.GetComponent<MeshRenderer>().enabled = false;
        buybuttonobj.GetComponent<BoxCollider>().enabled = false;
        if (index - currPageIndex == 1)
        {
            textScriptObject.stopAutoPlaySound();
            hideButtons();
            AllowforNextpage();
            return;
        }
        else if (index - currPageIndex == -1)
        {

            textScriptObject.stopAutoPlaySound();
            hideButtons();
            AllowforBackPage();
            return;
        }
        // A farther jump gives the curl the old page, flags the direction, and recomputes the
        // indices around the target. Example with 10 pages, going from 2 to 6: back 5, current 6,
        // next 7.
        hideButtons();
		PageCurlObject.setFromTexture(currPageTexture[0], currPageIndex, currentPhaseIndex);
        if (index > currPageIndex)
            isNavJumpingNext = true;
        else if (index < currPageIndex)
            isNavJumpingBack = true;
        backPageIndex = index - 1;
        currPageIndex = index;
        nextPageIndex = index + 1;
        currentPhaseIndex = 0;
        backPageIndex = backPageIndex % pageLength;
        currPageIndex = currPageIndex % pageLength;
        nextPageIndex = nextPageIndex % pageLength;
        if (nextPageIndex == 0)
            nextPageIndex = 1;
        if (backPageIndex == 0)
            backPageIndex = pageLength - 1; 
       
        // Drops all three texture pairs and reloads them for the new position. The flags make
        // Update wait for slot code 2, which then starts the curl.
        textScriptObject.stopAutoPlaySound();
        preoloadAudio();
        isTexLoaded = false;
        isTexApplied = false;

        currPageTexture = null;
        currPageTexture = new Texture2D[2];
       	Destroy(nextPageTexture[0]);
       	Destroy(nextPageTexture[1]);
      	nextPageTexture = null;
       	nextPageTexture = new Texture2D[2];
      	Destroy(backPageTexture[0]);
       	Destroy(backPageTexture[1]);
        backPageTexture = null;
        backPageTexture = new Texture2D[2];

        isUsingNavBar = true;

        textScriptObject.freeStringAudio();
        mDictionaryManager.freeDictionaryObjects();
        Resources.UnloadUnusedAssets();
        loadcurrPageTexture();

        if (nextPageIndex < bookConfig.book.pages.Count)
            loadnxtPageTexture();
        if (backPageIndex > 0)
            loadbackPageTexture();
		
        navigationObj.isNavVisible = false;
		
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Shifts the pages back. The texture flag is set at once because the arrays already hold the
    /// previous page; its narration is loaded again, and the back slot is refilled through
    /// changePlaneBackURL.
    /// </summary>
    void action_backPage()
    {
        checkReadToMe = false;
        checkPlayOnce = false;
        changePageBackURL();
        changePlaneBackURL();
        preoloadAudio();

        Resources.UnloadUnusedAssets();
		// The current textures already came from the back slot, so the curl does not have to wait
		// for a download.
		m_is_texture_loaded = true;

	}
	/// <summary>
	/// Shifts the pages forward, loads the new page's narration and preloads the new next page. On
	/// the last page no next page loads, so page turns and curl drawing are allowed again right away.
	/// </summary>
	void action_nextPage()
	{
		checkReadToMe = false;
        checkPlayOnce = false;
		changePageNextURL();
		preoloadAudio();
        // Skip loading the next page for the last page.
        // This will solve the double dialog box problem on the widget.
		if( nextPageIndex < pageLength )  
		{
			loadnxtPageTexture();
		}
		else
		{
			pageFlick = true;
			m_is_texture_loaded = true;
		}
		
		Resources.UnloadUnusedAssets();
	}
	/// <summary>
	/// Clears the previous phase's text objects and audio clip and its dictionary objects, and
	/// resets textshow so Update rebuilds text for the phase now current.
	/// </summary>
	void Action_Phase()
	{
		Unloadtextobjectofpreviousphase();
		mDictionaryManager.freeDictionaryObjects();
			
        textshow = false;
	}
	
	/// <summary>
	/// Turns to the next page. When next has wrapped to 1 (the current page is the last), or the
	/// book has two pages or fewer, it goes home instead, except that customization mode may wrap
	/// past the end. Example with 3 pages: current 2 has next 0→1, so it goes home.
	/// </summary>
	void AllowforNextpage(){
		if (nextPageIndex != 1 || customization_mode)
		{
			if (bookConfig.book.pages.Count > 2)
			{
				{
					m_is_texture_loaded = false;
					textScriptObject.audio_loaded = false;

					// Starts the forward curl, blocks further turns until the next page loads, and
					// updates the page number before shifting the arrays.
					PageCurlObject.setForward(true);
					pageFlick = false;
					Resources.UnloadUnusedAssets();
					navigationObj.setPageNumber(nextPageIndex);
					action_nextPage();
				}
			} else
			{
				gotoHomePage();
			}
		}
		else{
			gotoHomePage();
		}
		currentPhaseIndex = 0;
	}
	
	void AllowforBackPage(){
			// Turns back one page. On page 1 the back index is the last page, so it goes home
			// instead unless customization mode is on.
			if (backPageIndex != pageLength - 1 || customization_mode)
			{
				{
					m_is_texture_loaded = false;
					textScriptObject.audio_loaded = false;

					PageCurlObject.setBack(true);
					pageFlick = false;
					Resources.UnloadUnusedAssets();
					navigationObj.setPageNumber(backPageIndex);
					action_backPage();
				}
			} else
			{
				gotoHomePage();
			}
			currentPhaseIndex = 0;
	}
	
	/// <summary>
	/// Moves to the next phase on the same page. When the new phase's screen x differs from the
	/// previous one, a forward slide starts from the background's current x. When they match, the
	/// foreground is set to the background's position.
	/// </summary>
	void AllowphaseNext() {
			currentPhaseIndex++;
			
			Resources.UnloadUnusedAssets();
            Unloadtextobjectofpreviousphase();
			mDictionaryManager.freeDictionaryObjects();
			
            textshow = false;
			
			string pos2 = bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex].position;
			Position posiObj2 = new Position(pos2);
			Vector3 posVec2 = new Vector3(posiObj2.x, posiObj2.y, 0);
			
			
			if(currentPhaseIndex > 0) {
							
  				string pos1 = bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex-1].position;
				Position posiObj1 = new Position(pos1);
				Vector3 posVec1 = new Vector3(posiObj1.x, posiObj1.y, 0);
				float x1 = Camera.main.ScreenToWorldPoint(posVec1).x;
				float x2 = Camera.main.ScreenToWorldPoint(posVec2).x;
				float diff = x1-x2;
				Vector3 BgPos = BGgameObj.transform.position;
				if(diff == 0)
				{
					BGgameObj.transform.position = new Vector3(BgPos.x, BgPos.y, BgPos.z); 
					FGgameObj.transform.position = new Vector3(BgPos.x, BgPos.y, BgPos.z); 
				}
				else
				{
					x = BGgameObj.transform.position.x;
					phaseslide = true;
					isForward=true;
				}
			}
            Dictionary<string, string> phaseChangeAnalyticParams = new Dictionary<string, string> ();
			phaseChangeAnalyticParams.Add ("currentPage", Convert.ToString (currPageIndex));
			phaseChangeAnalyticParams.Add ("currentPhase", Convert.ToString (currentPhaseIndex));
			if (mBookEngineClient != null)
			{
				mBookEngineClient.AddAnalyticsEvent ("bookPageRead", phaseChangeAnalyticParams);
			}
	}
	
	/// <summary>
	/// The caller has already lowered currentPhaseIndex, so the phase being left is the one at
	/// index + 1. A differing x starts a backward slide with the text objects hidden. Matching x
	/// only sets the foreground to the background's position.
	/// </summary>
	void Allowphaseback(){

			Resources.UnloadUnusedAssets();
            Unloadtextobjectofpreviousphase();
			mDictionaryManager.freeDictionaryObjects();
				
            textshow = false;
			string pos2 = bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex].position;
			Position posiObj2 = new Position(pos2);
			Vector3 posVec2 = new Vector3(posiObj2.x, posiObj2.y, 0);
			
			string pos1 = bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex+1].position;
				Position posiObj1 = new Position(pos1);
				Vector3 posVec1 = new Vector3(posiObj1.x, posiObj1.y, 0);
				float x1 = Camera.main.ScreenToWorldPoint(posVec1).x;
				float x2 = Camera.main.ScreenToWorldPoint(posVec2).x;
				float diff = x1-x2;
				Vector3 BgPos = BGgameObj.transform.position;
				if(diff == 0)
				{
					BGgameObj.transform.position = new Vector3(BgPos.x, BgPos.y, BgPos.z); 
					FGgameObj.transform.position = new Vector3(BgPos.x, BgPos.y, BgPos.z); 
				}
				else
				{
					phaseslide = true;
					isForward=false;
					GameObject[] tempGoArr = GameObject.FindGameObjectsWithTag("text");
					foreach(GameObject text_GO in tempGoArr)
					{
						text_GO.renderer.enabled = false;
					}
				}
				
				Dictionary<string, string> phaseBackChangeAnalyticParams = new Dictionary<string, string> ();
				phaseBackChangeAnalyticParams.Add ("currentPage", Convert.ToString (currPageIndex));
				phaseBackChangeAnalyticParams.Add ("currentPhase", Convert.ToString (currentPhaseIndex));
				if (mBookEngineClient != null)
				{
					mBookEngineClient.AddAnalyticsEvent ("bookPageRead", phaseBackChangeAnalyticParams);
				}
	}
	///<summary>Interacts with the User while navigating through Phases.It checks the current position and the desired position and they are different,invokes suitable NaviAnimationController class like MoveUpDown or MoveLeftRight to display Full versions of the Base Structure</summary>
	void PhaseMonitorNext(){
		phaseslide = false;
		textScriptObject.stopAutoPlaySound();
		// Stops narration, then stays on the page while phases remain; after the last phase it
		// hides the buttons and turns the page.
		if(currentPhaseIndex < bookConfig.book.pages[currPageIndex].phases.Count-1) {
			AllowphaseNext();
		}
		else{			
            hideButtons();
			AllowforNextpage();
		}
	}
	/// <summary>
	/// At phase 0 it turns back a page; otherwise it steps back one phase on the same page.
	/// </summary>
	void PhaseMonitorBack(){
		textScriptObject.stopAutoPlaySound();
		if(currentPhaseIndex == 0) {                    
            hideButtons();
			AllowforBackPage();
		}
		else{
			currentPhaseIndex--;
			Allowphaseback();	
		}
		
	}
	/// <summary>
	/// Builds text objects for the current phase. For each text block, a user text file wins when
	/// custom text or customization mode is on; otherwise the config's text lines are used. Without
	/// text blocks, only a user file for block 0 is tried. The text script is then marked loaded.
	/// </summary>
	void Loadtextobjectofphase() {
        
		if(bookConfig.book.pages[currPageIndex].phases != null && currentPhaseIndex < bookConfig.book.pages[currPageIndex].phases.Count)
		{
			if(bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex].text_blocks != null) {
				for (int j = 0; j < bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex].text_blocks.Count; j++)
				{
					
					string path = "/Text/pg" + currPageIndex.ToString() + "ph" + currentPhaseIndex.ToString() + "tb" + j.ToString() + ".txt";
				    Debug.Log("Loading custom audio for reading text at path " + personalizationDataPath + path);
					if((textMode == TextCustomizationMode.TextCustomizationModeCustom || customization_mode) 
						&& File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(personalizationDataPath + path))
						)
				    {			    	
				    	textScriptObject.createCustomText(bookConfig, currPageIndex, currentPhaseIndex, j);
				    	continue;
				    }
					
					if (bookConfig.book.pages[currPageIndex].phases[currentPhaseIndex].text_blocks[j].text_lines != null)
					{
						textScriptObject.currPageLoadStringAudio(bookConfig, currPageIndex, currentPhaseIndex, j);
					}
				}   
			}
			else {
				string path = "Text/pg" + currPageIndex.ToString() + "ph" + currentPhaseIndex.ToString() + "tb" + 0 + ".txt";
				Debug.Log("Loading custom audio for reading text at path " + personalizationDataPath + path);
				if((textMode == TextCustomizationMode.TextCustomizationModeCustom || customization_mode) 
					&& File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(personalizationDataPath + path))
					)
			    {			    	
			    	textScriptObject.createCustomText(bookConfig, currPageIndex, currentPhaseIndex, 0);
			    }
			}
			textScriptObject.setTextLoaded(true);
		}      
	}
	/// <summary>
	/// Destroys every object tagged "text" and clears the clip on this object's AudioSource.
	/// </summary>
	void Unloadtextobjectofpreviousphase() {
        
        GameObject[] texts = GameObject.FindGameObjectsWithTag("text");
		if(texts != null)
		{
	    	for(int i=0;i<texts.Length;i++)
       	    	Destroy(texts[i]);
		}
           gameObject.audio.clip = null;
    }

    /// <summary>
    /// Makes every object tagged "text" visible again.
    /// </summary>
    void ShowTextobject() {
        GameObject[] texts = GameObject.FindGameObjectsWithTag("text");
        foreach (GameObject b in texts)
            b.renderer.enabled = true;
    }
	
    /// <summary>
    /// Shows the page buttons and sample banner that hideButtons hid. The home button stays hidden
    /// in customization mode.
    /// </summary>
    void showButtons() {
 		
        if (GameObject.Find("Navi_Button") != null)
        {
			GameObject.Find("Navi_Button").collider.enabled = true;
            GameObject.Find("Navi_Button").renderer.enabled = true;
        }
        if (GameObject.Find("Home_Button") != null && !customization_mode)
        {
			GameObject.Find("Home_Button").collider.enabled = true;
        	GameObject.Find("Home_Button").renderer.enabled = true;
        }
        if (GameObject.Find("BookCreatorButton") != null)
        {
			GameObject.Find("BookCreatorButton").collider.enabled = true;
        	GameObject.Find("BookCreatorButton").renderer.enabled = true;
        }

		GameObject g = GameObject.Find("Sample_text");
		
		if(g)
		{
			g.renderer.enabled = true;
		}


    }
    /// <summary>
    /// Hides the navigation, home and book-creator buttons, the outline object and the sample
    /// banner, and disables their colliders so they cannot be tapped.
    /// </summary>
    void hideButtons() {
        
        if (GameObject.Find("Navi_Button") != null)
        {
            GameObject.Find("Navi_Button").collider.enabled = false;
            GameObject.Find("Navi_Button").renderer.enabled = false;
        }
        if (GameObject.Find("Home_Button") != null)
        {
            GameObject.Find("Home_Button").collider.enabled = false;
            GameObject.Find("Home_Button").renderer.enabled = false;
        }
		if (GameObject.Find("BookCreatorButton") != null)
        {
            GameObject.Find("BookCreatorButton").collider.enabled = false;
            GameObject.Find("BookCreatorButton").renderer.enabled = false;
        }
        if (GameObject.Find("outlineGO") != null)
        {
            GameObject.Find("outlineGO").renderer.enabled = false;
        }
        GameObject g = GameObject.Find("Sample_text");
        
		if(g)
		{
        	g.renderer.enabled = false;
		}
    }

	
	/// <summary>
	/// Animated return to the home page. Unlike gotoHomePage, it keeps the indices, textures and
	/// reading mode, and records the page in returnIndex so an upward flick can resume it.
	/// Customization mode blocks it.
	/// </summary>
	void animToHomePage(){
		if(customization_mode)
		{
			return;
		}
		hideButtons();
		
		buybuttonobj.GetComponent<MeshRenderer>().enabled = false;
		buybuttonobj.GetComponent<BoxCollider>().enabled = false;
		
		if(bookConfig.book_format_version > 2)
		{	
			GameObject.Find("Customization_Banner").renderer.enabled = false;
			GameObject.Find("Customization_Done_Button").renderer.enabled = false;
			GameObject.Find("Customization_Done_Button").collider.enabled = false;			
		}
		
		
		GameObject[] popup = GameObject.FindGameObjectsWithTag("popup");
		
        if(popup != null)
		{
			for(int i=0;i<popup.Length;i++)
				Destroy(popup[i]);
		}
			
		returnIndex = currPageIndex;
        pageFlick = true;
       
        
        textScriptObject.stopAutoPlaySound();
		Unloadtextobjectofpreviousphase();
		Resources.UnloadUnusedAssets();
        navigationObj.hideNavigation();
        navigationObj.isNavVisible = false;
        textScriptObject.freeStringAudio();
        mDictionaryManager.freeDictionaryObjects();
        homePage = true;
        homePageObject.startAnimDown();
        
       	checkPlayOnce = false;
		Resources.UnloadUnusedAssets();
	}

    /// <summary>
    /// Deletes the user data directory and the user config copy, then reloads the "Phase01" level
    /// asking for page 0, so the book starts again from its own config.
    /// </summary>
    public void ResetTemplateBook()
    {
        // Clear personalization data
        if(Directory.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(personalizationDataPath))) 
        { 
            Directory.Delete(UrlUtils.GetLocalPathFromLocalFileUrl(personalizationDataPath),true);
        }
        if(File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(personalizationDataPath) + "new_book_config.json")) 
        { 
            File.Delete(UrlUtils.GetLocalPathFromLocalFileUrl(personalizationDataPath) + "new_book_config.json");
        }

        isLoadedFromUI = false;
        QuickbookEngineArgs args = GameObject.Find(GO_ARGS_NAME).GetComponent<QuickbookEngineArgs>();
        args.DesiredPageIndex = 0;
        Application.LoadLevel("Phase01");
    }

    /// <summary>
    /// Applies the book orientation to the device.  Note that the device's screen orientation will be physically changed after this call.
    /// Note too that the actual orientation will be taken care of later once again when the new phase is loaded.
    /// </summary>
    /// <param name="bookOrientation">Book orientation to change.  It must be landscape or portrait.</param>
    public static void ApplyBookOrientation(string bookOrientation)
    {
        Debug.Log("PageFlipScript::ApplyBookOrientation() - Applying Book's Orientation: " + bookOrientation);
        if (bookOrientation == "landscape")
        {
            Screen.orientation = ScreenOrientation.Landscape;
        }
        else if (bookOrientation == "portrait")
        {
            Screen.orientation = ScreenOrientation.Portrait;
        }
    }

	/// <summary>
	/// Reports the reading start with its mode, which is "UNKNOWN" unless exactly one mode flag is
	/// set. The resume flag is Y from the upward flick that returns to a page and N from a
	/// home-page mode plane, and the two personalization flags follow the text and audio modes.
	/// </summary>
	private void emitReadStartAnalyticsEvent(bool resumingReadingSession)
	{

		Dictionary<string, string> readStatAnalyticEvent = new Dictionary<string, string>();

		string readingMode;
		if(readToMe && !readMyself && !autoPlay)
		{
			readingMode = "READ_TO_ME";
		}
		else if(!readToMe && readMyself && !autoPlay)
		{
			readingMode = "READ_MYSELF";
		}
		else if(!readToMe && !readMyself && autoPlay)
		{
			readingMode = "AUTO_PLAY";
		}
		else
		{
			readingMode = "UNKNOWN";
		}
		readStatAnalyticEvent.Add("readingMode", readingMode);
		
		readStatAnalyticEvent.Add("resumingReadingSession", resumingReadingSession ? "Y" : "N");
		
		bool bookEditable = textMode == TextCustomizationMode.TextCustomizationModeCustom;
		readStatAnalyticEvent.Add("textPersonalizationEnabled", bookEditable ? "Y" : "N");

		bool audioEditable = audioMode == AudioCustomizationMode.AudioCustomizationModeCustom;
		readStatAnalyticEvent.Add("audioPersonalizationEnabled", audioEditable ? "Y" : "N");

		if (mBookEngineClient != null)
		{
			mBookEngineClient.AddAnalyticsEvent("quickBookReadStart", readStatAnalyticEvent);
		}
	}


}
