/*
 * Runs an editable picture book in Unity, with a reading mode and an edit mode on the same scene.
 * On wake it loads the book config JSON, taking the user's saved copy if present and the template
 * otherwise. It then loads or builds the list of original background names and starts
 * InitTemplateBook, which sets up hints, the navigation bar and the first page. In edit mode one
 * module at a time (text, audio, camera, color, hotspot, pages) is tracked in mCurrentButton and
 * entered through ActivateModule and left through DeactivateCurrentModule. Leaving a page bakes
 * edits into a screenshot and text blocks into the config, and leaving the editor also writes
 * new_book_config.json and originalBGNames.json. Helper components report back through the
 * listener interfaces this class implements.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Calmenia.BookEngine.QuickBook;
using LitJson;

/// <summary>
/// Each helper component gets this object as its listener when it is wired up: the camera, text
/// block, coroutine and swipe helpers in Start, the hint manager in InitHintManager, the navigation
/// bar in loadNavigationBar, and the audio panel, hotspot mask and crayon painter when they are
/// created.
/// </summary>
public class PageEditor : MonoBehaviour, Calmenia.BookEngine.QuickBook.AUButtonListener,
Calmenia.BookEngine.QuickBook.AUSwipeListener,
Calmenia.BookEngine.QuickBook.IPersonalizeMask,
Calmenia.BookEngine.QuickBook.IAudioPanel,
Calmenia.BookEngine.QuickBook.ICameraPicsManager ,
Calmenia.BookEngine.QuickBook.Icoroutines,
Calmenia.BookEngine.QuickBook.IHintManager,
Calmenia.BookEngine.QuickBook.ITextBlockManager,
Calmenia.BookEngine.QuickBook.ICrayonPainter,
Calmenia.BookEngine.QuickBook.INavigationBar
{
    /// <summary>
    /// Names each page's folder under the user data dir and prefixes config-relative paths; page
    /// 3's recording is "_bc_page3/audio.wav". Changing it orphans folders already written under
    /// the old prefix.
    /// </summary>
    public static string mPageDirPrefix = "_bc_page";
    /// <summary>
    /// Name of the scene object holding BookCreatorEngineArgs; Awake reads the data dirs and client
    /// from it, and OnLibraryButtonClicked destroys it.
    /// </summary>
    public static string GO_ARGS_NAME = "BookCreatorEngineArgsHolder";

	//GameObjects
	private GameObject mScene;
	private GameObject mEditBar;
	private GameObject mEditButton;

	// Read Mode Buttons
	private GameObject mTextButton;
	private GameObject mAudioButton;
	private GameObject mCameraButton;
	private GameObject mColorButton;
	private GameObject mHotspotButton;
    private GameObject mPagesButton;
    private GameObject mResetButton;
    
    //Photo Menu
    private GameObject mTakePhotoButton;
    private GameObject mCameraMenuBar;
    private GameObject mUsePhotoButton;
    private GameObject mDeletePhotoButton;
    private GameObject mExitCameraButton;

    private GameObject mTakeFromMenu;
    private GameObject mTakeFromCamButton;
    private GameObject mTakeFromLibraryButton;
    private GameObject mExitTakeFromMenu;

    //Page Add/Delete Menu
    private GameObject mPagesMenuBar;
    private GameObject mAddPageButton;
    private GameObject mDeletePageButton;
    private GameObject mExitPagesMenuButton;

    //Color
    private GameObject mColorMenuBar;
    private GameObject mColorDoneButton;
    private GameObject mColorExitButton;
    private GameObject mColorPalettePaintButton;
    private GameObject mGoPaint;

    //Reset
    private GameObject mResetPageMenu;
    private GameObject mResetYesButton;
    private GameObject mResetNoButton;
	private GameObject mResetExitButton;

    //HomePage
    private GameObject mHomePageMenu;
    private GameObject mLibraryButton;//also used in Edit mode menu
    private GameObject mGlobalHintButton;
    private GameObject mGlobalHintOnButton;
    private GameObject mGlobalHintOffButton;
    private GameObject mGlobalHintBG;

    //NavigationBar
    private GameObject mNavigationBarContainer;

	//Data io
	public string mBookOrientation;
	
	//hint manager
	private GameObject mGoHintManager;
	/// <summary>
	/// Null until InitHintManager runs from InitTemplateBook, after the config has loaded;
	/// DeactivateCurrentModule checks for null because it can run earlier.
	/// </summary>
	private HintManager mHintManager;

    /// <summary>
    /// Pixel rectangle of the 4:3 page area, filled by SetBackgroundCoordinates and used by
    /// GetEditedBackgroundPage to capture only the page, not the side borders.
    /// </summary>
    private int mBackground_x;
    private int mBackground_y;
    private int mBackground_width;
    private int mBackground_height;

	/// <summary>
	/// Read when the color module is deactivated: true hands off to the painter's SaveAndExit,
	/// false closes color mode directly. DeactivateCurrentModule sets it back to true at the end.
	/// </summary>
	bool mSaveCurrentModule = true;
	/// <summary>
	/// Gate for module switching in OnButtonUp: cleared while ChangeModule is between deactivation
	/// and activation, and while the reset menu is open, so module taps in those windows are
	/// ignored.
	/// </summary>
	bool mSwitchModulesEnabled = true;
	/// <summary>
	/// The edit/read mode flag. loadPageAtIndex picks template art in edit mode and baked or saved
	/// art in read mode based on it, and GetEditedBackgroundPage scales the scene only when it is
	/// set.
	/// </summary>
	public bool mIsEditBarShown = false;
    /// <summary>
    /// Set by picture selection, painting changes and accepted photos; SaveCurrentPage captures the
    /// page to pageBG.png only when it is set. loadPageAtIndex clears it.
    /// </summary>
    bool mIsPageEdited = false;
    
    public static bool mIsEditorMode = false;
	/// <summary>
	/// The module button currently active, or null when none; DeactivateCurrentModule decides what
	/// to close by comparing it to each module's AUButton.
	/// </summary>
	AUButton mCurrentButton;
    /// <summary>
    /// Double-tap guard: OnButtonUp clears it and the wait coroutine sets it again 0.5 s later.
    /// </summary>
    bool mButtonsReady = true;
    private bool mIsGlobalHintExpanded = false;
    /// <summary>
    /// parseJSON appends the book title, so each book keeps its own hint setting in PlayerPrefs,
    /// stored as 1 for on and 0 for off.
    /// </summary>
    private string mGLOBAL_HINT_PLAYER_PREFS_KEY = "is_global_hint_disable_player_prefs_key";

    //Color mode swapping
    private string[] mColorImageNames = new string[5];
    private string[] mGreyImageNames = new string[5];
	GameObject[] mModeButtons = new GameObject[5];


	//data
    public string mDataPath;
    public string mUserDataPath;

    public int mActivePageIndex;
    /// <summary>
    /// Page shown before the last moveToPage; StartPageCurl compares it with mActivePageIndex to
    /// pick the curl direction.
    /// </summary>
    public int mPreviousPageIndex;

	//Editor
    public BookConfig mBookConfig;
	/// <summary>
	/// Template background names, index-aligned with the config pages. It is kept apart because
	/// background_image may be redirected to the captured pageBG.png, so reset and edit mode can
	/// still reach the template art. addPage does not append to it, so it can be shorter than the
	/// pages list; every lookup checks Count first.
	/// </summary>
	private List<string> mOriginalBGNames = new List<string>();
	private string mOriginalBGJsonFilename = "originalBGNames.json";
    /// <summary>
    /// May be null when the book runs without a host client; every call on it here is guarded.
    /// </summary>
    public static IBookEngineClient mBookEngineClient;

    //border texture
    private Texture2D bordertext;

    // Swipe Object
    private AUSwipe mSwipeObj;

    //page buffer
    public Texture2D mCurrentBakedTex;
	public Texture2D mNextBakedTex;

    //page curl
    public GameObject PageCurlGameCode;
    public EditorPageCurl PageCurlObject;
    /// <summary>
    /// Set by StartPageCurl; Update calls PlayLoadedPage once the curl is neither going back nor
    /// right.
    /// </summary>
    public bool mPlayPage;

    //image overlay
    public Texture2D mDefaultBGTexture;

    //text block
    public TextBlockManager mTextBlockManager;

    //hotspot mask
    public GameObject mHotSpotPrefab;
    /// <summary>
    /// Created on first use by InitHotspot and kept for the rest of the session; each page change
    /// reloads it with LoadPage.
    /// </summary>
    private PersonalizeMask mPersonalizeMask;
    
    //audio panel
    public GameObject mGoAudioPanel;
    /// <summary>
    /// Exists only while the audio module is open; OnRecordingDone destroys it and nulls this
    /// field.
    /// </summary>
    private AudioPanel mAudioPanel;
	public AudioSource pageAudio;

    //camera
    public string  mDeviceName;
    /// <summary>
    /// Live webcam feed, used only in the macOS editor.
    /// </summary>
    private WebCamTexture mWebCamTex;
    private CameraPicsManager mCameraPicsManager;
    private AUImagePicker mImagePicker = new AUImagePicker();

	// Crayon Painter
	private UnityEngine.Object mCrayonPainterPrefab;
	/// <summary>
	/// The painter instance lives only for one color session; InitColorMode creates it and
	/// ExitColorMode destroys it.
	/// </summary>
	private GameObject mCrayonPainterInstance;
	private CrayonPainter mCrayonPainter;

    //NavigationBar
    private UnityEngine.Object mNavigationBarPrefab;
    private GameObject mNavigationBarInstance;
    private NavigationBar mNavigationBar;

	//loading circle
	private Texture2D mCircularLoading;
	/// <summary>
	/// Turns on the OnGUI spinner; loadPageAtIndex sets it and DeactivateCurrentModule clears it.
	/// </summary>
	public bool mPlayTexLoadingAnimation;
    /// <summary>
    /// Counts outstanding loads by type through Increment/Decrement/reset calls made here and from
    /// the painter callback.
    /// </summary>
    private Coroutines mCoroutineManager;
    /// <summary>
    /// Size in pixels of the spinner, which OnGUI centres on the screen.
    /// </summary>
    private Vector2 loadingAnimationSize = new Vector2(64f, 64f);
    

    //Orientation Borders

    float width;
    /// <summary>
    /// width is the pixel width of a 4:3 area as tall as the screen, and Border1 the bar on each
    /// side. On 1920x1080, width = 1080 / 768 * 1024 = 1440 and Border1 = (1920 - 1440) / 2 = 240.
    /// </summary>
    private float Border1;


    private Texture2D mSplashTexture;
    /// <summary>
    /// OnGUI draws the splash full screen until this is true, and Update then destroys the splash.
    /// </summary>
    public bool mPageTexLoaded;


    //Hint manager events
    void IHintManager.OnHintExit(HintManager.HintType t)
    {
        // For text, camera and hotspot, ActivateModule only shows a hint; the module itself starts
        // here, once the hint closes.
        if (t == HintManager.HintType.hotspot)
        {
            InitHotspotMode();
        }
        else if (t == HintManager.HintType.camera)
        {
            Debug.Log("Camera hint is done");
            InitCameraMode();
        }
        else if (t == HintManager.HintType.text)
        {
            InitCaptureText();
        }
    }

    //Text block events
    void ITextBlockManager.OnTextBlockCaptured(string text, int index)
    {
        // The list is created on first capture. An index of -1 means a new block, which gets the
        // next free number: with two blocks saved, a new one on page 2 goes to "_bc_page2/2.txt".
        // The block is not added to the list here; SaveCurrentPage refills the list from the text
        // block manager.
        if (mBookConfig.book.pages[mActivePageIndex].phases[0].text_blocks == null)
        {
            mBookConfig.book.pages[mActivePageIndex].phases[0].text_blocks = new List<TextBlock>();
        }
        string textPath = null;
        if (index == -1)
        {
            index = mBookConfig.book.pages[mActivePageIndex].phases[0].text_blocks.Count;
        }
        textPath = UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mPageDirPrefix + mActivePageIndex + "/" + index + ".txt";
        mTextBlockManager.SaveInputToFile(textPath, text);
    }

    //Audio panel events
    void IAudioPanel.OnDeleteRequest()
    {
        Debug.Log("Delete requested");
    }

    void IAudioPanel.OnRecordingDone()
    {
        // Writes the file only when the recording changed, but sets the config's text_audio path
        // whether or not a file was written. mAudioPanel is nulled before DeactivateCurrentModule
        // runs, so that method's audio branch skips SaveAndExit.
        Debug.Log("Cross clicked");
        mAudioPanel.gameObject.SetActive(false);
        string audioPath = null;
        audioPath = UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mPageDirPrefix + mActivePageIndex + "/audio.wav";
        if (mAudioPanel.AudioModified())
        {
            mAudioPanel.SaveAudioFile(audioPath);
        }
        mAudioPanel.Exit();
        mBookConfig.book.pages[mActivePageIndex].phases[0].text_audio = mPageDirPrefix + mActivePageIndex + "/audio.wav";
        Destroy(mAudioPanel.gameObject);
        mAudioPanel = null;
        DeactivateCurrentModule();
    }

    bool IAudioPanel.IsAudioAvaiable()
    {
        // Checks the file-system form of the path; getAudioPath below returns the URL form for
        // loading.
        if (File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mPageDirPrefix + mActivePageIndex + "/audio.wav"))
        {
            return true;
        }
        return false;
    }

    string IAudioPanel.getAudioPath()
    {
        return mUserDataPath + mPageDirPrefix + mActivePageIndex + "/audio.wav";
    }

    //Hotspot events
    void IPersonalizeMask.OnPersonalizeDone()
    {
        Debug.Log("Loading hotspot for current page");
        // The mask already exists by now, so InitHotspot only reloads it for the active page.
        InitHotspot();
    }

    //Camera pictures events
    void ICameraPicsManager.OnPictureSelected()
    {
        // Marks the page so the next SaveCurrentPage captures it.
        mIsPageEdited = true;
    }

    void ICameraPicsManager.OnPictureDeselected()
    {
    }

    //Crayon painter events
    void ICrayonPainter.OnPaintingDone(Texture2D modifiedPaintingAsTexture, int indexOfModifiedTexture)
    {
        // Three cases. A new painting for the active page replaces the paint layer and stays
        // shown. No new painting while one is already on the layer keeps the old one shown.
        // Anything else, such as no painting at all or a painting tagged with another page index
        // (say 3 while page 2 is active), closes color mode with the layer hidden.
        bool showPainting = true;
        if (modifiedPaintingAsTexture != null && indexOfModifiedTexture == mActivePageIndex)
        {
            mGoPaint.renderer.material.mainTexture = modifiedPaintingAsTexture;
            ExitColorMode(showPainting);
        }
        else if (modifiedPaintingAsTexture == null && mGoPaint.renderer.material.mainTexture != null)
        {
            ExitColorMode(showPainting);
        }
        else
        {
            ExitColorMode(!showPainting);
        }
    }

    void ICrayonPainter.OnPaintingModified()
    {
        mIsPageEdited = true;
    }

    void ICrayonPainter.decerementHandler(Coroutines.CoroutinesType type)
    {
        // Lets the painter report a finished load of the type ActivateModule counted up for color
        // mode.
        mCoroutineManager.DecrementCoroutineStatus(type);
    }

    // Use this for initialization
    void Awake()
    {
		// Every lookup below is by exact scene object name; GameObject.Find returns null for names
		// that are absent or inactive, and later calls on that field would throw.
		Debug.Log("awake in page editor");
        mActivePageIndex = 0;
		mScene = GameObject.Find ("Scene");
        mEditBar = GameObject.Find("EditBar");
        mEditButton = GameObject.Find("EditButton");
        mTextButton = GameObject.Find("TextButton");
        mAudioButton = GameObject.Find("AudioButton");
        mCameraButton = GameObject.Find("CameraButton");
        mColorButton = GameObject.Find("ColorButton");
        mHotspotButton = GameObject.Find("HotSpotButton");
        mPagesButton = GameObject.Find("Add_Delete_Button");
        mResetButton = GameObject.Find("ResetButton");

		//camera
		mCameraMenuBar = GameObject.Find ("CameraMenu");
		mTakePhotoButton = GameObject.Find("CapturePic");
		mUsePhotoButton = GameObject.Find("AcceptPic");
		mDeletePhotoButton = GameObject.Find("RejectPic");
		mExitCameraButton = GameObject.Find("ExitCamera");

		mTakeFromMenu = GameObject.Find("TakeFromMenu");
		mTakeFromCamButton = GameObject.Find("TakeFromCamButton");
		mTakeFromLibraryButton = GameObject.Find("TakeFromLibraryButton");
		mExitTakeFromMenu = GameObject.Find("ExitTakeFromMenu");

		//pages
		mPagesMenuBar = GameObject.Find ("PagesMenu");
		mAddPageButton= GameObject.Find("AddPageButton");
		mDeletePageButton = GameObject.Find("DeletePageButton");
		mExitPagesMenuButton = GameObject.Find ("ExitButton");

		//color
		mColorMenuBar = GameObject.Find("ColorMenu");
        mColorDoneButton = GameObject.Find("ColorSave");
		mColorExitButton = GameObject.Find("ColorExit");
        mColorPalettePaintButton = GameObject.Find("ColorSettings");

		//reset
		mResetPageMenu = GameObject.Find ("ResetMenu");
		mResetYesButton = GameObject.Find("ResetYesButton");
		mResetNoButton = GameObject.Find("ResetNoButton");
		mResetExitButton = GameObject.Find ("ResetExitButton");

        //home
        mHomePageMenu = GameObject.Find("HomePageMenu");
        mLibraryButton = GameObject.Find("LibraryButton");
        mGlobalHintButton = GameObject.Find("GlobalHintButton");
        mGlobalHintOnButton = GameObject.Find("GlobalHintOnButton");
        mGlobalHintOffButton = GameObject.Find("GlobalHintOffButton");
        mGlobalHintBG = GameObject.Find("GlobalHintBG");

	    mGoHintManager = GameObject.Find("HintManager");
      
        //paint
        mGoPaint = GameObject.Find("PaintGO");

        //page curl
        PageCurlGameCode = GameObject.Find("PageCurl");
        // Update and OnPostRender use this component every frame, so the PageCurl object must
        // carry EditorPageCurl.
        PageCurlObject = PageCurlGameCode.GetComponent<EditorPageCurl>();

		// Loading circle
		if(mCircularLoading == null) {
			// A copy is made so that OnLibraryButtonClicked can destroy it without touching the
			// loaded resource.
			mCircularLoading = Instantiate(Resources.Load ("Images/circular_load/loading")) as Texture2D;
		}

        // The args object must be present in the scene before this runs; its absence throws here.
        BookCreatorEngineArgs args = GameObject.Find(GO_ARGS_NAME).GetComponent<BookCreatorEngineArgs>();

        mDataPath = args.BookDataDir;
        mUserDataPath = args.UserDataDir;
        mBookEngineClient = args.BookEngineClient;
        if (mBookEngineClient != null)
        {
            mBookEngineClient.AddAnalyticsEvent("bookOpen", new Dictionary<string, string>());
            mBookEngineClient.OnBookEngineActiveChanged(true);
        }
        
        // Paths are built by appending file names directly to mUserDataPath, so it ends in a
        // separator; GetDirectoryName of "/x/user/" is "/x/user", so this creates the user folder
        // itself.
        Directory.CreateDirectory(Path.GetDirectoryName(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath)));
        // Loading chains on from here: loadJSONToString, then parseJSON, then optionally
        // loadOriginalBGNames, then InitTemplateBook.
        if (File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + "new_book_config.json"))
        {
            StartCoroutine(loadJSONToString(mUserDataPath + "new_book_config.json"));
        }
        else
        {
            StartCoroutine(loadJSONToString(mDataPath + "book_config.json"));
        }
    }
    
    // Use this for initialization
    void Start()
    {
        // These resource copies are destroyed in OnLibraryButtonClicked, except the splash, which
        // Update destroys once the page texture is loaded.
        mDefaultBGTexture = Instantiate(Resources.Load("Images/pageBG")) as Texture2D;

        bordertext = Instantiate(Resources.Load("border")) as Texture2D; 
        mSplashTexture = Instantiate(Resources.Load("ArtWork")) as Texture2D;
       
        pageAudio = GameObject.Find("pageAudio").GetComponent<AudioSource>();

		//these are used for updating button states
		mModeButtons[0] = mTextButton;
		mModeButtons[1] = mCameraButton;
		mModeButtons[2] = mAudioButton;
		mModeButtons[3] = mHotspotButton;
		mModeButtons[4] = mColorButton;

        // All five mode buttons start grey; see mColorImageNames.
        for(int o = 0 ; o < mModeButtons.Length ; o++)
        {
           mColorImageNames[o] =  mModeButtons[o].GetComponent<AUButton>().defaultImageName;            
           mGreyImageNames[o] =   mModeButtons[o].GetComponent<AUButton>().pressedImageName;
           mModeButtons[o].GetComponent<AUButton>().defaultImageName = mGreyImageNames[o];
        }

		// Each helper receives this object both as listener and as its page editor.
		mCameraPicsManager = GameObject.Find("PicsManager").GetComponent<CameraPicsManager>();
		mCameraPicsManager.SetListener(this);
        mCameraPicsManager.setPageEditor(this);

		mTextBlockManager = GameObject.Find("TextblockManager").GetComponent<TextBlockManager>();
        mTextBlockManager.setPageEditor(this);
		mTextBlockManager.SetListener(this);

		mCoroutineManager = GameObject.Find("CoroutineManager").GetComponent<Coroutines>();
		mCoroutineManager.setPageEditor(this);
		mCoroutineManager.SetListener(this);

        mSwipeObj = GameObject.Find("PageGO").GetComponent<AUSwipe>();
        mSwipeObj.setListener(this);

        // Computed once at start; the side borders drawn in OnGUI do not follow later screen size
        // changes.
        width = Screen.height / 768f * 1024f;
        Border1 = (Screen.width - width) / 2;

        SetBackgroundCoordinates();

        // The config is still loading at this point; only the home buttons are enabled here.
        ShowHomePageMenu();

    }


   
    // Update is called once per frame
    void Update()
    {
        // While the curl is neither moving back nor right it is hidden, and a page waiting to play
        // starts.
        if(!PageCurlObject.back && !PageCurlObject.right)
        {
            PageCurlObject.shouldDisplay = false;
            if(mPlayPage)
            {
                PlayLoadedPage();
            }
         }
        // Unity's overloaded == makes a destroyed texture compare equal to null, so this runs only
        // once.
        if (mPageTexLoaded && mSplashTexture !=null) 
        {
	         Debug.Log("destroying splash texture");
             Destroy(mSplashTexture);
		}
    }

    /// <summary>
    /// Unity calls OnPostRender only on components that sit on a Camera object; the curl is told
    /// whether to stay hidden.
    /// </summary>
    void OnPostRender()
    { 
       PageCurlObject.postRender(!PageCurlObject.shouldDisplay);
    }

    /// <summary>
    /// Tells the host whether the engine is active and logs resume or pause analytics.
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

    public void OnLeftSwipe()
    {
        // At the last page the swipe changes nothing except hiding the navigation bar.
        if ((mActivePageIndex + 1) < mBookConfig.book.pages.Count)
        { 
            moveToPage(mActivePageIndex + 1);
        }    
        OnDownSwipe() ;

    }
    public void OnRightSwipe()
    {
        // At page 0 the swipe only hides the navigation bar.
        if ((mActivePageIndex - 1) >= 0)
        {
           moveToPage(mActivePageIndex - 1);
        }
        OnDownSwipe() ;

    }
    

    public void OnDownSwipe()
    {
        // Requires the navigation bar to exist; it is null between destroyNavigationBar and the
        // next loadNavigationBar.
        if(mNavigationBar.isNavBarVisible())
        {
             mNavigationBar.hideNavigationBar();
        }
    }
    public void OnUpSwipe()
    {
        if(!mNavigationBar.isNavBarVisible())
        {
            mNavigationBar.showNavigationBar();
        }
    }


    void InitHintManager()
    {
        mHintManager = mGoHintManager.GetComponent<HintManager>();
        mHintManager.SetListener(this);
  
        // No stored value means hints on; a stored 1 means on and any other value off.
        if (PlayerPrefs.HasKey(mGLOBAL_HINT_PLAYER_PREFS_KEY))
        {
            int globalHint = PlayerPrefs.GetInt(mGLOBAL_HINT_PLAYER_PREFS_KEY);
            mHintManager.mIsGlobalHintOn = (globalHint == 1);
        }
        else
        {
            mHintManager.mIsGlobalHintOn = true;
        }
    }

    //Navigation Bar events
    public void OnThumbnailSelected(int i)
    {
        Debug.Log("loading page " + i + " current index is " + mActivePageIndex);
        HideResetMenu();
        moveToPage(i);
    }

    /// <summary>
    /// Thumbnail paths resolve against the template dir. A null path is passed on as is, because
    /// mDataPath + null would give just mDataPath.
    /// </summary>
    private void AddNavigationBarThumbnail(int index, string relative_image_path)
    {
        
        if(relative_image_path == null)
        {
            mNavigationBar.AddThumbnail(index, relative_image_path);
        }
        else
        {
            mNavigationBar.AddThumbnail(index, mDataPath + relative_image_path);
        }
        
    }
    /// <summary>
    /// Called at book start and again after camera sessions, which destroy the bar. The instance is
    /// renamed before the Find below, so the container lookup returns the bar just made, and
    /// destroyNavigationBar destroys it through both fields.
    /// </summary>
    private void loadNavigationBar()
    {
        mNavigationBarPrefab = Resources.Load("Prefabs/NavigationBar");
        mNavigationBarInstance = (GameObject) Instantiate(mNavigationBarPrefab);

        mNavigationBar = mNavigationBarInstance.GetComponent<NavigationBar>();
        mNavigationBar.SetListener(this);

        mNavigationBarInstance.transform.parent = mScene.transform;
        mNavigationBarInstance.transform.localPosition = new Vector3(-1024f, -768f, -501);
        mNavigationBarInstance.transform.localScale = new Vector3(1f, 1f, 1f);
        mNavigationBarInstance.name = "NavigationBar";

        mNavigationBarContainer = GameObject.Find("NavigationBar");

        mNavigationBar.setInitialCount(mBookConfig.book.pages.Count);
        Debug.Log("Loading navigation bar");
        Debug.Log("number of pages = " + mBookConfig.book.pages.Count);

        // One thumbnail per page index, in page order.
        for (int i = 0; i < mBookConfig.book.pages.Count; i++)
        {
            AddNavigationBarThumbnail(i, mBookConfig.book.pages[i].thumbnail_image);
        }
    }

    /// <summary>
    /// After this, mNavigationBar is null, so loadPageAtIndex, OnDownSwipe and
    /// GetEditedBackgroundPage need loadNavigationBar to run again before they are called.
    /// </summary>
    private void destroyNavigationBar()
    {
        mNavigationBarPrefab = null;
        mNavigationBar = null;

        Destroy(mNavigationBarInstance);
        Destroy(mNavigationBarContainer);
    }
  
        // Page Editor Methods
    IEnumerator InitTemplateBook()
    {
        InitHintManager();

		//init navigation Bar after loading hint manager .
		loadNavigationBar();
        
		// loadPageAtIndex highlights a thumbnail, so it needs the navigation bar loaded first.
		mActivePageIndex = 0;

		//update page index on navigation bar
		loadPageAtIndex(mActivePageIndex);

        // The host is told it can attach, then the coroutine waits until the screen matches the
        // book orientation before reporting launch; only landscape is set explicitly here.
        if (mBookEngineClient != null)
        {
            if (mBookOrientation == "landscape")
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
            mBookEngineClient.OnCanAttach();
            yield return StartCoroutine(waitScreenOrientationChange(mBookOrientation));
            mBookEngineClient.OnLaunched();
        }
    }

    /// <summary>
    /// Polls once per frame until the screen's width and height match the requested orientation.
    /// </summary>
    public IEnumerator waitScreenOrientationChange(string bookOrientation)
    {
        while (true)
        {
            if ((bookOrientation == "landscape" && Screen.width > Screen.height) || (bookOrientation == "portrait" && Screen.width < Screen.height))
            {
                // After a match, waits until the frame counter moves on, so at least one more
                // frame passes before the caller continues.
                int initial_frame_count = Time.frameCount;
                while (true)
                {
                    if (initial_frame_count != Time.frameCount)
                    {
                        break;
                    }
                    yield return null;
                }
                break;
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Called for every page change, mode switch and save reload. It shows the page's art, restores
    /// audio, hotspots, outline and text blocks, and logs a page-read event.
    /// </summary>
    void loadPageAtIndex(int index)
    {
		mPlayTexLoadingAnimation = true;
        // A freshly loaded page starts unedited, so only changes made after loading trigger a
        // capture.
        mIsPageEdited = false;
		//assings the page with correct background image

		//pause current playback
		if (pageAudio != null && pageAudio.isPlaying)
			pageAudio.Stop ();

        // The clip is cleared so PlayLoadedPage cannot replay the previous page's audio.
        pageAudio.clip = null;

        // Edit mode shows the template art so edits are made over the original, not over an
        // earlier capture. Each load started here adds one to the BGImages counter.
        if (mIsEditBarShown)
        {
            if (mOriginalBGNames.Count > index && mOriginalBGNames[index] != null)
            {
                StartCoroutine(mCoroutineManager.LoadTexture(mDataPath + mOriginalBGNames[index], GameObject.Find("PageGO"), true));
                mCoroutineManager.IncrementCoroutineStatus(Coroutines.CoroutinesType.BGImages);
            }
            else
            {
                // With no template art the default background is shown and the pending-load
                // counter is cleared, since no load was started.
                GameObject.Find("PageGO").renderer.material.mainTexture = mDefaultBGTexture;
                mCoroutineManager.resetCoroutineStatus();
            }
            
            mCameraPicsManager.loadCameraImagesFromJson(mUserDataPath);

			// A saved painting is loaded onto its own layer above the background; without one, the
			// layer is emptied and hidden.
			if (File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mPageDirPrefix + index.ToString() + "/painting.png"))
			{
				StartCoroutine(mCoroutineManager.LoadTexture(mUserDataPath + mPageDirPrefix + index.ToString() + "/painting.png", mGoPaint, true));
				mCoroutineManager.IncrementCoroutineStatus(Coroutines.CoroutinesType.BGImages);
			}
			else
			{
                //set colormode to off
                mGoPaint.renderer.material.mainTexture = null;
				mGoPaint.renderer.enabled = false;
			}

            if (mPersonalizeMask != null)
            {
                mPersonalizeMask.LoadPage(index, mUserDataPath);
                // Edit mode puts the mask in drawing rather than playback mode.
                mPersonalizeMask.SetMaskPlaybackMode(false);
            }

        }
        else
        {
            // Read mode picks the background in order: the baked capture from the last save, then
            // the user's saved background file, then the template art, then the default texture.
            mCoroutineManager.resetCoroutineStatus();
            if (mCurrentBakedTex != null)
            {
                 GameObject.Find("PageGO").renderer.material.mainTexture = mCurrentBakedTex;
            }
            else if (mBookConfig.book.pages[index].background_image != null && File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mBookConfig.book.pages[index].background_image))
            {
                StartCoroutine(mCoroutineManager.LoadTexture(mUserDataPath + mBookConfig.book.pages[index].background_image, GameObject.Find("PageGO"), false));
            }
            else if (mOriginalBGNames.Count > index && mOriginalBGNames[index] != null)
            {
                StartCoroutine(mCoroutineManager.LoadTexture(mDataPath + mOriginalBGNames[index], GameObject.Find("PageGO"), false));

            }
            else
            {
                GameObject.Find("PageGO").renderer.material.mainTexture = mDefaultBGTexture;
            }

			// The paint layer stays hidden in read mode; SaveCurrentPage captures the page with
			// the painting on when the page was edited.
			mGoPaint.renderer.enabled = false;

            hideMenu(GameObject.Find("PicsManager"));
            
            // Reads mActivePageIndex rather than index; every caller shown here sets
            // mActivePageIndex to index first.
            if (File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mPageDirPrefix + mActivePageIndex + "/audio.wav"))
            {
                string uri = mUserDataPath + mPageDirPrefix + mActivePageIndex + "/audio.wav";
                StartCoroutine(mCoroutineManager.loadAudio(pageAudio, uri, false));
            }
            
            // Creates the hotspot mask if needed, so the playback-mode call below has an object to
            // use.
            InitHotspot();

            mPersonalizeMask.SetMaskPlaybackMode(true);
        }

        // The outline line art comes from the template dir in both modes.
        if (mBookConfig.book.pages[index].outline_image != null)
        {
			StartCoroutine(mCoroutineManager.LoadTexture(mDataPath + mBookConfig.book.pages[index].outline_image, GameObject.Find("outlineGO"), true));
			mCoroutineManager.IncrementCoroutineStatus(Coroutines.CoroutinesType.BGImages);
        }
        else
        {
            GameObject.Find("outlineGO").renderer.material.mainTexture = null;
            GameObject.Find("outlineGO").renderer.enabled = false;
        }

        StartCoroutine(loadtextBlocks(index));

        //highlight selected page on navigation bar
        mNavigationBar.HighlightThumbnail(index);

        //send page read event.
        Dictionary<string, string> props = new Dictionary<string, string>();
        props.Add("currentPage", Convert.ToString(index));
        props.Add("currentPhase", Convert.ToString(0));
        if (mBookEngineClient != null)
        {
            mBookEngineClient.AddAnalyticsEvent("bookPageRead", props);
        }
	}

    IEnumerator loadtextBlocks(int index)
    {
        // The 0.2 s delay runs before the blocks are created and scaled.
        yield return new WaitForSeconds(0.2f);
        // Ownership passes to the text block manager: each stored block is loaded into it and the
        // config list is cleared, until SaveCurrentPage writes the list back from
        // saveAndResetTextBlocks.
        if (mBookConfig.book.pages[index].phases[0].text_blocks != null)
            {
                for (int i = 0; i < mBookConfig.book.pages[index].phases[0].text_blocks.Count; i++)
                {
                    mTextBlockManager.loadTextBlock(mBookConfig.book.pages[index].phases[0].text_blocks[i]);
                }
                mBookConfig.book.pages[index].phases[0].text_blocks.Clear();


                // Every object tagged "text" in the scene is rescaled, not only the blocks just
                // loaded.
                foreach (GameObject txt in GameObject.FindGameObjectsWithTag("text"))
                {
                    txt.transform.localScale = new Vector3(20, 20, 10 );
                }
            }
        mTextBlockManager.SetTextMode(false);
    }

    void PlayLoadedPage()
    {
        // Cleared first so Update runs this once per curl.
        mPlayPage = false;
        // Play the audio
        if (pageAudio != null && !pageAudio.isPlaying && pageAudio.clip != null && pageAudio.clip.isReadyToPlay && pageAudio.clip.length > 0.25)
            pageAudio.Play();

        // The home menu appears only on page 0 in read mode; on other pages it is hidden.
        if (mActivePageIndex == 0 && !mIsEditBarShown)
        {
            ShowHomePageMenu();
        }
        else
        {
            hideMenu(mHomePageMenu);
        }
    }

    IEnumerator ResetPageAtIndex(int index)
    {
        // Color mode is left first, with a half-second wait, so the painter's exit runs before the
        // page folder is deleted below.
        if (mCurrentButton == mColorButton.GetComponent<AUButton>())
        {
            DeactivateCurrentModule();
            yield return new WaitForSeconds(0.5f);
        }

        // Deleting the folder removes every user file for the page at once: audio, text, painting,
        // background capture and camera data.
        string PagejsonPath = mUserDataPath + mPageDirPrefix + mActivePageIndex;
        if (Directory.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(PagejsonPath)))
        {
            Directory.Delete(UrlUtils.GetLocalPathFromLocalFileUrl(PagejsonPath), true);
        }

        //load original BG
        if (mOriginalBGNames.Count > index && mOriginalBGNames[index] != null)
        {
            mBookConfig.book.pages[index].background_image = mOriginalBGNames[index];
        }
        else
        {
            mBookConfig.book.pages[index].background_image = null;
            mBookConfig.book.pages[index].thumbnail_image = null;
        }

        if (mPersonalizeMask != null)
        {
            mPersonalizeMask.Reset();
        }

        if (mTextBlockManager != null)
        {
            mTextBlockManager.DeleteAllTextBlocks();
        }
        
        mCameraPicsManager.resetCameraImages();

        mGoPaint.renderer.material.mainTexture = null;
        mGoPaint.renderer.enabled = false;
        GameObject.Find("outlineGO").renderer.material.mainTexture = null;
        GameObject.Find("outlineGO").renderer.enabled = false;

        // Frees textures that were only referenced by the cleared layers.
        Resources.UnloadUnusedAssets();
    }

    void moveToPage(int i)
    {
        // Selecting the page already shown does nothing, so nothing is saved or reloaded.
        if (i == mActivePageIndex)
        {
            return;
        }

        mPreviousPageIndex = mActivePageIndex;

        // Capture current page animation
        SaveCurrentPage();
        mActivePageIndex = i;

        loadPageAtIndex(i);

        // Records whatever PageGO holds right after the load call; textures that the coroutines
        // load arrive later and are not captured in this value.
        mCurrentBakedTex = (Texture2D)GameObject.Find("PageGO").renderer.material.mainTexture;
        mNextBakedTex = null;
    }

    public void StartPageCurl()
    {
        // Only read mode curls. It curls from the current baked page to mNextBakedTex, going
        // forward when the index rose and back otherwise.
        if (!mIsEditBarShown)
        {
            GameObject.Find("PageCurl").renderer.material.mainTextureScale = new Vector2(1.0f, 1.0f);
            GameObject.Find("PageCurl").renderer.material.mainTexture = mCurrentBakedTex;

            PageCurlObject.setToTexture(mNextBakedTex, mActivePageIndex, 0);
            PageCurlObject.setFromTexture(mCurrentBakedTex, mPreviousPageIndex, 0);

            if (mActivePageIndex > mPreviousPageIndex)
            {
                PageCurlObject.setForward(false);
            }
            else
            {
                PageCurlObject.setBack(false);
            }
            mPlayPage = true;
        }
    }

    public void DisableTextMode()
    {
        mTextBlockManager.SetTextMode(false);
    }

    public void InitCaptureText()
    {
      mTextBlockManager.SetTextMode(true);
    }

    void InitAudioPanel()
    {
        // A new panel is built from the prefab each time the audio module opens, placed at z -600
        // in front of the page.
        GameObject goAudioPanel = Instantiate(mGoAudioPanel) as GameObject;
        goAudioPanel.name = "AudioPanel";
        goAudioPanel.transform.parent = mScene.transform;
        goAudioPanel.transform.localScale = new Vector3(2f, 2f, 1f);
        goAudioPanel.transform.localPosition = new Vector3(0, 0, -600);
        mAudioPanel = goAudioPanel.GetComponent<AudioPanel>();
        mAudioPanel.SetListener(this);
    }

    void InitHotspot()
    {
        // The first call builds the mask from its prefab; later calls only reload it for the
        // active page.
        if (mPersonalizeMask == null)
        {
            GameObject goPersonalizeMask = Instantiate(mHotSpotPrefab) as GameObject;
                                          
            goPersonalizeMask.name = "PersonalizeMask";
            goPersonalizeMask.transform.parent = mScene.transform;
            // The second assignment wins, so the mask ends up under LayoutHolder; its position
            // still copies Scene's x and y.
            goPersonalizeMask.transform.parent = GameObject.Find("LayoutHolder").transform;
            goPersonalizeMask.transform.localPosition = new Vector3(mScene.transform.localPosition.x, mScene.transform.localPosition.y, -500.0f); 
            goPersonalizeMask.transform.localScale = new Vector3(1f, 1f, 1f);

            mPersonalizeMask = goPersonalizeMask.GetComponent<PersonalizeMask>();
            if (mPersonalizeMask == null)
            {
                // Leaves mPersonalizeMask holding null, so the next call tries again.
                Debug.LogError("Problem in initializing hotspot");
                return;
            }
            mPersonalizeMask.Init(GameObject.Find("PageGO"), mActivePageIndex, mUserDataPath);
            mPersonalizeMask.SetListener(this);
        }
        else
        {
            mPersonalizeMask.LoadPage(mActivePageIndex, mUserDataPath);
        }
    }

    private void DeInitHotspotMode()
    {
        if (mPersonalizeMask == null)
        {
            Debug.LogError("Hotspot is not initialized");
            return;
        }
        // The mask is saved before drawing is switched off, so leaving the module keeps the drawn
        // areas.
        mPersonalizeMask.Save();
        mPersonalizeMask.SetDrawingMode(false);
    }

    private void InitHotspotMode()
    {
        InitHotspot(); 
        // Offsets are set before drawing is enabled.
        mPersonalizeMask.InitOffsets();
        mPersonalizeMask.SetDrawingMode(true);
    }

    private void InitCameraMode()
    {
		// Shows the menu to pick a photo from the camera or from the library; the buttons there
		// lead to InitCameraCaptureMode and InitCameraLibraryMode.
		showMenu(mTakeFromMenu);

        mCameraPicsManager.SetCameraMode(true);
    }

    private void InitCameraLibraryMode()
    {
        // The library picker exists only on Android and iPhone. It gets a hidden canvas and
        // removes the navigation bar, and ImagePickerDidFinishPicking handles the picker's result
        // messages. Other platforms go back to the choice menu.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            GameObject goCameraCanvas = InitCameraCanvas();
            destroyNavigationBar();
            goCameraCanvas.renderer.enabled = false;

		    mImagePicker.DeleteImagePicker();
		    mImagePicker.CreateImagePicker("Main Camera");
		    mImagePicker.SetImagePickerRect(new Rect(0, 0, 400, 300));
            mImagePicker.SetPickerType(AUImagePicker.ImagePickerType.ImagePickerTypeCameraRoll);
		    mImagePicker.ShowImagePicker(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath), "Quickbook");
        }
        else
        {
            InitCameraMode();
            Debug.Log("This feature is supported only on IOS");
        }
    }

    private void InitCameraCaptureMode()
    {
        // Every platform gets the canvas and loses the navigation bar; on platforms other than the
        // macOS editor, Android and iPhone, nothing else happens.
        GameObject goCameraCanvas = InitCameraCanvas();
        destroyNavigationBar();

        if(Application.platform == RuntimePlatform.OSXEditor)
        {
            WebCamDevice[] devices = WebCamTexture.devices;
            // Uses the first webcam found and replaces any earlier feed texture before starting a
            // 400x300 feed at 12 fps.
            mDeviceName = devices[0].name;
           	if (mWebCamTex != null)
           	{
               	Destroy(mWebCamTex);
           	}

           	mWebCamTex = new WebCamTexture(mDeviceName, 400, 300, 12);
           	mWebCamTex.Play();
           	goCameraCanvas.renderer.material.mainTexture = mWebCamTex;//feed live feed to camera canvas

            // The capture button exists only for the live feed, since device pickers take their
            // own photo.
            mTakePhotoButton.gameObject.SetActive(true);
		    mTakePhotoButton.renderer.enabled =true;
		    mTakePhotoButton.GetComponent<AUButton>().enabled = true;
        }
        else if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On devices the canvas stays hidden until the picked image arrives in
            // ImagePickerDidFinishPicking.
            goCameraCanvas.renderer.enabled = false;
			mImagePicker.DeleteImagePicker();
			mImagePicker.CreateImagePicker("Main Camera");
			mImagePicker.SetImagePickerRect(new Rect(0, 0, 400, 300));
            mImagePicker.SetPickerType(AUImagePicker.ImagePickerType.ImagePickerTypeCameraFront);
			mImagePicker.ShowImagePicker(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath), "Quickbook");
        }
    }

    /// <summary>
    /// Scales the image to fit within 1024x768 while keeping its aspect ratio, by dividing by the
    /// larger of the two ratios (held in min_scale_factor). For 400x600 the ratios are 0.39 and
    /// 0.78, so the result is 512x768.
    /// </summary>
    private Vector3 GetImageScale(float width, float height)
    {
        float current_orientation_width = 1024;
        float current_orientation_height = 768;

        float width_scale_factor = width / current_orientation_width;
        float height_scale_factor = height / current_orientation_height;

        float min_scale_factor;
        if (width_scale_factor > height_scale_factor)
        {
            min_scale_factor = width_scale_factor;
        }
        else
        {
            min_scale_factor = height_scale_factor;
        }

        return new Vector3(width / min_scale_factor, height / min_scale_factor, 1.0f);
    }

    public IEnumerator ImagePickerDidFinishPicking(string msg)
    {
        // All three finish messages carry a file path; the picked image is loaded, copied and the
        // loader released before scaling.
        if (msg.Equals("FinishPickingFront") || msg.Equals("FinishPickingRear") || msg.Equals("FinishPickingAlbum"))
        {
			string path = mImagePicker.GetImagePath();
			WWW www = new WWW("file://"+path);
			yield return www;
			Texture2D scale_tex = (Texture2D) Instantiate (www.texture);

			//destroy www
			www.Dispose();
			www = null;
			Resources.UnloadUnusedAssets();
			Debug.Log("scale tex width is " + scale_tex.width + "," + scale_tex.height);
			//scale texture
			int scaledHeight = 400*scale_tex.height/scale_tex.width;
		
			AUTextureScaleHelper.Bilinear(scale_tex , 400 , scaledHeight);
			Debug.Log(scaledHeight);

			GameObject goCameraCanvas = GameObject.Find("cameraCanvas");	
            goCameraCanvas.renderer.material.mainTexture = scale_tex;
            Vector3 imageScaleFactor = GetImageScale(scale_tex.width, scale_tex.height);
            goCameraCanvas.transform.localScale = new Vector3(imageScaleFactor.x, imageScaleFactor.y, 1f);
            goCameraCanvas.renderer.enabled = true;

            // With the image on the canvas, this enables gestures on it and shows the accept or
            // reject menu.
            CapturePhotoFromFeed();
        }
        else if (msg.Equals("Cancelled"))
        {
            // Cancelling closes the camera module and rebuilds the navigation bar that the picker
            // setup destroyed.
            DeactivateCurrentModule();
            loadNavigationBar();
            mNavigationBar.mCurrentHighlightedThumbnailIndex = mActivePageIndex;
        }
        else
        {
            Debug.Log("We got msg " + msg);
        }
    }

    private GameObject InitCameraCanvas()
    {
       // Other methods find the canvas by the name "cameraCanvas", so that name must stay; the
       // 1024x768 scale covers the page area.
       GameObject goCameraCanvas = Instantiate(mCameraPicsManager.mPicsPrefab) as GameObject;

       goCameraCanvas.transform.parent = mScene.transform;

       goCameraCanvas.name = "cameraCanvas";
       goCameraCanvas.transform.localScale = new Vector3(1024f, 768f, 1f);
       goCameraCanvas.transform.localPosition = new Vector3(0f, 0f, -30f);
       return goCameraCanvas;
    }

    private void CapturePhotoFromFeed()
    {
       GameObject goCameraCanvas = GameObject.Find("cameraCanvas");
        
        if(Application.platform == RuntimePlatform.OSXEditor)
        {

           // The feed is ready only while the canvas shows the WebCamTexture; once a still has
           // replaced it, further taps return here. This early return also skips the navigation
           // bar reload at the end.
           if (mWebCamTex == null || goCameraCanvas == null || goCameraCanvas.renderer.material.mainTexture == null
                || goCameraCanvas.renderer.material.mainTexture.GetType() != mWebCamTex.GetType())
           {
               Debug.Log("Camera is not ready yet");
               return;
           } 

           mTakePhotoButton.renderer.enabled = false;
           mTakePhotoButton.GetComponent<AUButton>().enabled = false;

		   // Copies the current feed frame into a Texture2D and stops the feed, so the canvas
		   // freezes on the shot.
		   Texture2D snap = new Texture2D(mWebCamTex.width, mWebCamTex.height, TextureFormat.ARGB32, true);
		   Color[] pixels = ((goCameraCanvas.renderer.material.mainTexture) as WebCamTexture).GetPixels();
		   snap.SetPixels(pixels);
	       snap.Apply();
           mWebCamTex.Stop();

           mCameraPicsManager.SetCameraMode(false);
           mCameraPicsManager.EnableGestureOnPicture(goCameraCanvas);

		   goCameraCanvas.renderer.material.mainTexture = snap;//use snapped still to freeze on image

           showCameraMenu();
        } 
        else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {   
            //Screen taking control of photo
            mCameraPicsManager.SetCameraMode(false);
            mCameraPicsManager.EnableGestureOnPicture(goCameraCanvas);
            showCameraMenu();
        } 

        // Rebuilds the bar removed by InitCameraCaptureMode or InitCameraLibraryMode and re-marks
        // the active page.
        loadNavigationBar();
        mNavigationBar.mCurrentHighlightedThumbnailIndex = mActivePageIndex;

    }

    private void ExitCameraMode()
    {
        Debug.Log("Exiting camera mode");
		hideMenu (mTakeFromMenu);
		hideCameraMenu ();

        mCameraPicsManager.SetCameraMode(false);
		mTakePhotoButton.gameObject.SetActive(false);
        GameObject goCameraCanvas = GameObject.Find("cameraCanvas");

        if(goCameraCanvas != null)
        {
             // Deactivating first hides the canvas at once, since Destroy takes effect only at the
             // end of the frame, and name lookups stop finding it.
             goCameraCanvas.gameObject.SetActive(false);
             Destroy(goCameraCanvas);
        }
        // Camera picture data is written to the user dir each time the module closes.
        mCameraPicsManager.saveCameraImagesToJson(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath));

        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            if (mWebCamTex != null)
            {
                mWebCamTex.Stop();
                Destroy(mWebCamTex);
           } 

        }
        else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {//camera feed on device
            mImagePicker.DeleteImagePicker();
        }

		Resources.UnloadUnusedAssets();
    }

    private void showCameraMenu()
    {
		showMenu(mCameraMenuBar);
    }

    private void hideCameraMenu()
    {
		hideMenu(mCameraMenuBar);
    }

	private string PaintingPath() 
	{
		// URL form of the page's painting file; InitColorMode converts it to a file path for the
		// painter.
		return  mUserDataPath + mPageDirPrefix + mActivePageIndex.ToString() + "/painting.png";
	}

    /// <summary>
    /// Tears down the session that InitColorMode builds: the brush camera, menu and painter
    /// instance. showPainting decides whether the paint layer stays visible. Swipe is re-enabled.
    /// </summary>
    private void ExitColorMode(bool showPainting)
    {
		GameObject.Find ("BrushCamera").camera.enabled = false;
		hideColorMenu ();
        mGoPaint.renderer.enabled = showPainting;
		mCrayonPainter = null;
		mCrayonPainterPrefab = null;
		Destroy(mCrayonPainterInstance);
        mCrayonPainter = null;

        mSwipeObj.swipeEnabled = true;
		Resources.UnloadUnusedAssets();
    }

    private void InitColorMode()
    {
		showColorMenu ();
		GameObject.Find ("BrushCamera").camera.enabled = true;

		mCrayonPainterPrefab = Resources.Load ("CrayonPainterPrefab");
		mCrayonPainterInstance = (GameObject)Instantiate (mCrayonPainterPrefab);
		mCrayonPainterInstance.name = "Crayon Painter";

		mCrayonPainter = mCrayonPainterInstance.GetComponent<CrayonPainter> ();
		mCrayonPainter.RenderTextureName = UrlUtils.GetLocalPathFromLocalFileUrl(PaintingPath());
		mCrayonPainter.SetListener (this);
		mCrayonPainter.SetPaintingID (mActivePageIndex);

        GameObject canvas = GameObject.Find("canvas");
        // The painter and the paint layer are hidden before the capture, so the painter's
        // background holds only the page art; GetEditedBackgroundPage also hides the outline.
        mCrayonPainter.gameObject.SetActive(false);
        mGoPaint.renderer.enabled = false;
		Texture2D bgTexture = GetEditedBackgroundPage(false, false);
		mCrayonPainter.gameObject.SetActive(true);

		mCrayonPainter.SetBackGroundTexture(bgTexture);
        // The existing painting, if any, is loaded into the painter's render texture so painting
        // continues on it.
        StartCoroutine(mCrayonPainter.loadRenderTexture((mGoPaint.renderer.material.mainTexture as Texture2D), true));
	}

    private void showColorMenu()
    {
		showMenu(mColorMenuBar);
    }

    private void hideColorMenu()
    {
		hideMenu(mColorMenuBar);
    }

	private string GetBackgoundImageName()
	{
		string path = UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mPageDirPrefix + mActivePageIndex + "/pageBG.png";
		// Calling this also redirects the page's config background to its pageBG.png, so it is
		// called only when a capture is written.
		mBookConfig.book.pages[mActivePageIndex].background_image = mPageDirPrefix + mActivePageIndex + "/pageBG.png";
		return path;
	}

    private void SetBackgroundCoordinates()
    {

        float scale = 1.0f;

        // Centres a 4:3 area as tall as the screen. On 1920x1080, width 1440 and x = (int)(1920 -
        // 1440) / 2 = 240, y = 0; the int cast applies before the halving.
        mBackground_x = (int) (Screen.width - ((4f / 3f) * Screen.height * scale)) / 2;
        mBackground_y = (int) (Screen.height * (1.0f - scale)) / 2;
        mBackground_width = (int) ((4f / 3f) * Screen.height * scale);
        mBackground_height = (int) (Screen.height * scale);
    }

    private Texture2D GetEditedBackgroundPage(bool storeBackground , bool withPainting)
	{
        Texture2D capture = null;

        // All overlays are hidden so they stay out of the capture; afterwards the edit bar, text
        // menu and navigation bar are shown again whatever their previous state, while a painting
        // hidden here stays hidden.
        mNavigationBar.gameObject.SetActive(false);

		hideMenu(mEditBar);

        mTextBlockManager.hideMenu();
		if (!withPainting) {
				mGoPaint.renderer.enabled = false;
		}
        
        if (mIsEditBarShown)
        {
            // The scene is enlarged by 1.3 only for the capture in edit mode and shrunk back right
            // after.
            mScene.transform.localScale *= 1.3f;
        }

        ScreenCapture screenCaptureScript = GameObject.Find("PageGO").GetComponent<ScreenCapture>();

        if (storeBackground)
        {
            // Writes the capture to the page's pageBG.png and points the config at it.
            capture = screenCaptureScript.CapturePage(GetBackgoundImageName(), mBookConfig.book.screen_orientation);
        }
        else
        {

            // Hide the outline
            if (GameObject.Find("outlineGO") != null)
            {
                GameObject.Find("outlineGO").renderer.enabled = false;
            }

            // Captures just the 4:3 page area in memory with the outline off, for use as a
            // painting background.
            capture = screenCaptureScript.CaptureRectangle(mBackground_x, mBackground_y, mBackground_width, mBackground_height);
            
        }

        if (mIsEditBarShown)
        {
            mScene.transform.localScale /= 1.3f;
        }

        // Show the line art
        if (GameObject.Find("outlineGO") != null && GameObject.Find("outlineGO").renderer.material.mainTexture != null)
        {
            GameObject.Find("outlineGO").renderer.enabled = true;
		}

        showMenu(mEditBar);


        mTextBlockManager.showMenu();

        mNavigationBar.gameObject.SetActive(true);


        return capture;
	}



    IEnumerator SaveAndExitEditor()
    {
		Debug.Log("saving editor ");
        // onDoneButtonClicked starts SaveAndLoadPage, and hideEditBar runs in the same frame
        // before that coroutine's delay ends.
        onDoneButtonClicked();
        hideEditBar();
		yield return new WaitForSeconds(.25f);
    }

    /// <summary>
    /// By the time the delay ends the edit bar flag is already off, so the capture skips the 1.3
    /// scaling and the reload below takes the read-mode branch.
    /// </summary>
    IEnumerator SaveAndLoadPage(float time)
    {
        yield return new WaitForSeconds(time);
        SaveCurrentPage();

        // Save to file
        string jsonString = JsonMapper.ToJson(mBookConfig);
        string filepath = UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + "new_book_config.json";
    
        GameObject.Find("Scene").GetComponent<FileIO>().SaveTextToFile(jsonString, filepath);

        jsonString = JsonMapper.ToJson(mOriginalBGNames);
        filepath = UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mOriginalBGJsonFilename;
        GameObject.Find("Scene").GetComponent<FileIO>().SaveTextToFile(jsonString, filepath);

        loadPageAtIndex(mActivePageIndex);
        //load page after saving chanegs.
        Resources.UnloadUnusedAssets();
    }

    private void onDoneButtonClicked()
    {
        Debug.Log("on done button clicked");
        Debug.Log("Current Module is " + mCurrentButton);
		if (mCurrentButton != null)
        {
			DeactivateCurrentModule();
        }

        // The wait before saving is 0.5 s when a capture will be taken and 0.003 s otherwise.
        if (mIsPageEdited)
        {
             StartCoroutine(SaveAndLoadPage(0.5f));
        }
        else
        {
            StartCoroutine(SaveAndLoadPage(0.003f));
        }
    }

    void SaveCurrentPage()
    {
		// The module is closed first so its state is saved before the page is captured.
		DeactivateCurrentModule ();
        // Capture page
        if (mIsPageEdited)
        {
            mIsPageEdited = false;

            GameObject canvas = GameObject.Find("canvas");
            if (canvas != null)
            {
                // The painting canvas, if present, is scaled with the scene so it lines up in the
                // capture.
                canvas.transform.localScale *= 1.3f;
            }
            //hide text blocks
            mCurrentBakedTex = GetEditedBackgroundPage(true , true);

            if (canvas != null)
            {
                canvas.transform.localScale /= 1.3f;
            }
        }
        else
        {
            mCurrentBakedTex = null;
        }

        // The manager's blocks become the page's list; an empty result is stored as null, which
        // the null checks in loadtextBlocks and OnTextBlockCaptured expect.
        mBookConfig.book.pages[mActivePageIndex].phases[0].text_blocks = mTextBlockManager.saveAndResetTextBlocks();
        if (mBookConfig.book.pages[mActivePageIndex].phases[0].text_blocks.Count == 0)
        {
            mBookConfig.book.pages[mActivePageIndex].phases[0].text_blocks = null;
        }

        Resources.UnloadUnusedAssets();
    }

    private void showPagesMenu()
    {
        showMenu(mPagesMenuBar);
    }

    private void hidePagesMenu()
    {
        hideMenu(mPagesMenuBar);

        // Closing the pages menu also re-enables swipe.
        mSwipeObj.swipeEnabled = true;
    }

    private void addPage()
    {
        hidePagesMenu();
        
        //create new page with phase one
        Phase phaseOne = new Phase();
        phaseOne.id = "phase01";
        phaseOne.position = "page(0px, 0px)";
        phaseOne.dimensions = "page(1024px, 768px)";

        Page page = new Page();
        // The id counts from 1 while the folder and index count from 0: with 5 pages the new page
        // gets id "_bc_page6" but index 5, so its files go under "_bc_page5".
        page.id = mPageDirPrefix + (mBookConfig.book.pages.Count + 1);
        page.phases = new List<Phase>();
        page.phases.Add(phaseOne);

        // No entry is added to mOriginalBGNames, so the new page reads as having no template art.
        mBookConfig.book.pages.Add(page);

        //add thumbnail image on navigation bar
        mNavigationBar.AddThumbnail(mBookConfig.book.pages.Count - 1);

        moveToPage(mBookConfig.book.pages.Count - 1);

        // Clears state left from the previous page and marks the blank page unedited, so it is not
        // captured unless edited.
        mCoroutineManager.resetCoroutineStatus();
        if (mPersonalizeMask != null)
        {
            mPersonalizeMask.Reset();
        }

        mIsPageEdited = false;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Removes the active page. Books with two or fewer pages are left as they are. OnButtonUp
    /// never calls this on page 0. The page's entries are removed from mOriginalBGNames and the
    /// pages list at the same index, so the two stay aligned. Its thumbnail and user folder are
    /// also removed. The folders of later pages move down one number with their pages, as do
    /// their camera lists, named by page, and the config paths into them.
    /// </summary>
    private void deletePage()
    {
        // Delete hotspots for the page

             hidePagesMenu();

        // The pages menu has already closed even when nothing is deleted.
        if (mBookConfig.book.pages.Count <= 2)
        {
            return;
        }

        if (mPersonalizeMask != null)
        {
            mPersonalizeMask.Reset();
        }

        if (mTextBlockManager != null)
        {
            mTextBlockManager.DeleteAllTextBlocks();
        }
        
        mCameraPicsManager.resetCameraImages();

        mGoPaint.renderer.material.mainTexture = null;
        mGoPaint.renderer.enabled = false;
        mCurrentButton = null;
        
        // mOriginalBGNames can be shorter than the pages list after addPage, hence the guard.
        if (mActivePageIndex < mOriginalBGNames.Count)
        {
            mOriginalBGNames.RemoveAt(mActivePageIndex);
        }
        mBookConfig.book.pages.Remove(mBookConfig.book.pages[mActivePageIndex]);



		mNavigationBar.DeleteThumbnail(mActivePageIndex);

        if (Directory.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mPageDirPrefix + mActivePageIndex.ToString()))
        { 
            Directory.Delete(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mPageDirPrefix + mActivePageIndex.ToString(), true);
        }
        string userDir = UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath);
        // Deleting page 2 of 5 leaves 4 pages: "_bc_page3" becomes "_bc_page2" and its "pg3.json"
        // becomes "pg2.json", then "_bc_page4" becomes "_bc_page3". The camera file is looked up
        // inside the folder just renamed.
        for (int i = mActivePageIndex; i < mBookConfig.book.pages.Count; i++)
        {
            if (Directory.Exists(userDir + mPageDirPrefix + (i + 1)))
            {
                Directory.Move(userDir + mPageDirPrefix + (i + 1), userDir + mPageDirPrefix + i);
            }
            if (File.Exists(userDir + mPageDirPrefix + i + "/Camera/pg" + (i + 1) + ".json"))
            {
                File.Move(userDir + mPageDirPrefix + i + "/Camera/pg" + (i + 1) + ".json", userDir + mPageDirPrefix + i + "/Camera/pg" + i + ".json");
            }
            if (mBookConfig.book.pages[i].background_image == mPageDirPrefix + (i + 1) + "/pageBG.png")
            {
                mBookConfig.book.pages[i].background_image = mPageDirPrefix + i + "/pageBG.png";
            }
            if (mBookConfig.book.pages[i].phases[0].text_audio == mPageDirPrefix + (i + 1) + "/audio.wav")
            {
                mBookConfig.book.pages[i].phases[0].text_audio = mPageDirPrefix + i + "/audio.wav";
            }
        }
        // Shows the page before the deleted one, but never page 0: deleting page 1 shows the
        // former page 2, now at index 1.
        mActivePageIndex--;
        mIsPageEdited = false;

        // Load new page
        if (mActivePageIndex == 0)
        {
            mActivePageIndex = 1;
        }
        loadPageAtIndex(mActivePageIndex);

        Resources.UnloadUnusedAssets();
    }

    private void ShowResetMenu()
    {
		// Swipe stays off while the reset menu is open.
		mSwipeObj.swipeEnabled = false;
        showMenu(mResetPageMenu);
    }

    private void HideResetMenu()
    {
		mSwipeObj.swipeEnabled = true;
        hideMenu(mResetPageMenu);
    }

    private void OnResetYesButtonClicked()
    {
        HideResetMenu();
        StartCoroutine(ResetPageAtIndex(mActivePageIndex));
    }

    private void OnResetNoButtonClicked()
    {
        HideResetMenu();
    }

	private void OnEditButtonHit()
	{
		//If swipe menu is open close it
		OnDownSwipe () ;
		// The edit button toggles between the two modes.
		if (mIsEditBarShown) {
			//Start reading mode here
			EnterReadingMode ();
		} else {
			// Start edit mode here
			EnterEditMode ();
		}
	}

	private void showEditBar()
	{
        // Guarded so that repeated calls do not replay the bar animation.
        if (mIsEditBarShown)
        {
            return;
        }
		mEditBar.GetComponent<AUScalarAnimations>().reverse_direction = false;
        mEditBar.GetComponent<AUScalarAnimations>().play();
        mIsEditBarShown = true;
	}

	private void hideEditBar()
	{
        if (!mIsEditBarShown)
        {
            return;
        }
		mEditBar.GetComponent<AUScalarAnimations>().reverse_direction = true;
        mEditBar.GetComponent<AUScalarAnimations>().play();
		mIsEditBarShown = false;

        // The edit button's image changes back to "editbutton" when the bar hides, matching the
        // "donebutton" set in EnterEditMode.
        GameObject.Find("EditButton").GetComponent<AUButton>().defaultImageName = "editbutton";
    }

	private void EnterEditMode()
	{
		mSwitchModulesEnabled = true;
		hideMenu(mHomePageMenu);

		GameObject.Find("LayoutHolder").GetComponent<AUScalarAnimations>().reverse_direction = false;
		GameObject.Find("LayoutHolder").GetComponent<AUScalarAnimations>().play();
		// Once the bar is shown, the page reloads after 0.25 s with the edit flag already set, so
		// the edit-mode branch runs.
		StartCoroutine(LoadObjectsForEditor());

		GameObject.Find("EditButton").GetComponent<AUButton>().defaultImageName = "donebutton";
	}

	private void EnterReadingMode()
	{
        if (mActivePageIndex == 0)
        {
            ShowHomePageMenu();
        }
        GameObject.Find("LayoutHolder").GetComponent<AUScalarAnimations>().reverse_direction = true;
        GameObject.Find("LayoutHolder").GetComponent<AUScalarAnimations>().play();
        // Saving, the config write and the read-mode reload all run from this coroutine after the
        // layout animation starts.
        StartCoroutine(SaveAndExitEditor());
	}

	IEnumerator LoadObjectsForEditor()
	{
		showEditBar();
		yield return new WaitForSeconds(.25f);
		loadPageAtIndex(mActivePageIndex);
	}

	/// <summary>
	/// Enables the renderer and AUButton on the object and on its whole subtree.
	/// </summary>
	public void showMenu(GameObject go)
	{
		if(go.GetComponent<Renderer>() != null) {
			go.renderer.enabled = true;
		}
		if(go.GetComponent<AUButton>() != null) {
			go.GetComponent<AUButton>().enabled = true;
		}

		foreach (Transform child in go.transform)
		{
			showMenu(child.gameObject);
			if(child.gameObject.GetComponent<AUButton>() != null) {
				child.gameObject.GetComponent<AUButton>().enabled = true;
			}
		}
	}
	
	/// <summary>
	/// Disables the renderer and AUButton on the object and on its whole subtree.
	/// </summary>
	public void hideMenu(GameObject go)
	{
		if(go.GetComponent<Renderer>() != null) {
			go.renderer.enabled = false;
		}
		if(go.GetComponent<AUButton>() != null) {
			go.GetComponent<AUButton>().enabled = false;
		}

		
		foreach (Transform child in go.transform)
		{
			hideMenu(child.gameObject);
			if(child.gameObject.GetComponent<AUButton>() != null) {
				child.gameObject.GetComponent<AUButton>().enabled = false;
			}
		}
	}

    /// <summary>
    /// Runs as a coroutine; fileName must be in a form WWW accepts, so the caller passes the data
    /// dir URLs rather than file paths.
    /// </summary>
    public IEnumerator loadJSONToString(string fileName)
    {
        
        WWW www = new WWW(fileName);
       
        yield return www;

        if (www.isDone)
        {
            string jsonString = www.text;
            parseJSON(jsonString);
        }

        //cleanup
        www.Dispose();
        www = null;
        Resources.UnloadUnusedAssets();
        
    }  
    
    public void parseJSON(string jsonString)
    {
        mBookConfig = JsonMapper.ToObject<BookConfig>(jsonString); 
        mBookOrientation = mBookConfig.book.screen_orientation;

        // The key gets the book title appended, so each book stores its own hint choice. The hint
        // manager is fetched by name because mHintManager is only set later in InitTemplateBook.
        mGLOBAL_HINT_PLAYER_PREFS_KEY += mBookConfig.book.title; 
        GameObject.Find("HintManager").GetComponent<HintManager>().UpdatePrefKeys(mBookConfig.book.title);

        Debug.Log("Template loaded");
        // A saved list is used when present; otherwise the list is built from the background names
        // in the config just loaded, before any capture has redirected them.
        if (File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(mUserDataPath) + mOriginalBGJsonFilename))
        {
            StartCoroutine(loadOriginalBGNames());
        }
        else
        {
            foreach (Page page in mBookConfig.book.pages)
            {
                mOriginalBGNames.Add(page.background_image);
            }
            StartCoroutine(InitTemplateBook());
        }
    }

    private IEnumerator loadOriginalBGNames()
    {
        String fileName = mUserDataPath + mOriginalBGJsonFilename;

        WWW www = new WWW(fileName);

        yield return www;

        if (www.isDone)
        {
            string jsonString = www.text;
            // Replaces the list wholesale, so its order matches the saved config's pages.
            mOriginalBGNames = JsonMapper.ToObject<List<string>>(jsonString);
            StartCoroutine(InitTemplateBook());
        }

        //cleanup
        www.Dispose();
        www = null;
        Resources.UnloadUnusedAssets();
    }

    IEnumerator LoadTexture(string urlstr, GameObject go)
    {
        Debug.Log(urlstr);

        // The 4x4 texture is a placeholder that LoadImageIntoTexture resizes. On a load error the
        // object keeps its old texture and renderer state.
        Texture2D tex;
        tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
        WWW www = new WWW(urlstr);
        yield return www;
        
        if (www.error == null)
        {
            www.LoadImageIntoTexture(tex);
            go.renderer.material.mainTexture = tex;
            go.renderer.enabled = true;
        }

        //cleanup
        www.Dispose();
        www = null;
        Resources.UnloadUnusedAssets();
    }

    private void OnLibraryButtonClicked()
    {
        Debug.Log("OnLibraryButtonClicked");
        // Saving starts, then the textures are destroyed right away; OnGUI checks each for null
        // before drawing, and Update destroys the splash once loaded.
        StartCoroutine(SaveAndExitEditor());
        Destroy (mCircularLoading);
        Destroy(bordertext);
        Destroy(mDefaultBGTexture);
        //msplash will be destoyed in update after texture load
        Destroy(GameObject.Find(GO_ARGS_NAME));
        if (mBookEngineClient != null)
        {
            mBookEngineClient.OnBookEngineActiveChanged(false);
            mBookEngineClient.OnExit("ExitBook");
            mBookEngineClient.AddAnalyticsEvent("bookClose", new Dictionary<string, string>());          
        }
    }

    /// <summary>
    /// Enables only the library and global hint buttons and marks the hint banner collapsed,
    /// without hiding the banner.
    /// </summary>
    private void ShowHomePageMenu()
    {   
        mLibraryButton.renderer.enabled = true;
        mLibraryButton.GetComponent<AUButton>().enabled = true;
        mGlobalHintButton.renderer.enabled = true;
        mGlobalHintButton.GetComponent<AUButton>().enabled = true;
        //Set global hint banner to hidden
        mIsGlobalHintExpanded = false;
    }

    private void ToggleGlobalHintExpansion()
    {
        // Collapsing hides the banner and both toggle buttons under it; expanding shows the banner
        // and only the button for the current setting.
        if (mIsGlobalHintExpanded)
        {
            hideMenu(mGlobalHintBG);
            mIsGlobalHintExpanded = false;
        }
        else
        {
            mGlobalHintBG.renderer.enabled = true;
            
            if (mHintManager.mIsGlobalHintOn)
            {
                showMenu(mGlobalHintOnButton);
                hideMenu(mGlobalHintOffButton);
            }
            else
            {
                showMenu(mGlobalHintOffButton);
                hideMenu(mGlobalHintOnButton);
            }
            
            mIsGlobalHintExpanded = true;
        }
    }

    private void SetGlobalHintOn()
    {
        // Updates the shown button, the hint manager and the stored preference together.
        showMenu(mGlobalHintOnButton);
        hideMenu(mGlobalHintOffButton);
        mHintManager.mIsGlobalHintOn = true;
        PlayerPrefs.SetInt(mGLOBAL_HINT_PLAYER_PREFS_KEY, 1);
    }

    private void SetGlobalHintOff()
    {
        showMenu(mGlobalHintOffButton);
        hideMenu(mGlobalHintOnButton);
        mHintManager.mIsGlobalHintOn = false;
        PlayerPrefs.SetInt(mGLOBAL_HINT_PLAYER_PREFS_KEY, 0);
    }

    //Reset the activation status of the current module
    private void DeactivateCurrentModule()
    {
        // All buttons go grey, the spinner stops and any hint closes even when no module is
        // active; in that case the method returns before re-enabling swipe.
        ActivateModuleButton(null);
        mPlayTexLoadingAnimation = false;

        if (mHintManager != null)
        {
            mHintManager.DisableHint();
        }
         if (mCurrentButton == null)
         {
             Debug.Log("Not button active");
             return;
         }
		 Debug.Log("Deactivating module " + mCurrentButton.name);
        if (mCurrentButton == mTextButton.GetComponent<AUButton>())
        {
            DisableTextMode();
            
        }
        else if (mCurrentButton == mAudioButton.GetComponent<AUButton>())
        {
            if (mAudioPanel != null)
            {
                mAudioPanel.SaveAndExit();
            }
        }
        else if (mCurrentButton == mCameraButton.GetComponent<AUButton>())
        {
            ExitCameraMode();
            
        }
        else if (mCurrentButton == mColorButton.GetComponent<AUButton>())
        {
			//save if painting has been changed.

			if (mSaveCurrentModule){
				if(mCrayonPainter != null)
					mCrayonPainter.SaveAndExit();
			}
			else {
				if (mGoPaint.renderer.material.mainTexture != null)
					ExitColorMode (true);
				else
					ExitColorMode (false);
			}

        }
        else if (mCurrentButton == mPagesButton.GetComponent<AUButton>())
        {
            hidePagesMenu();
        }
        else if (mCurrentButton == mHotspotButton.GetComponent<AUButton>())
        {
            DeInitHotspotMode();
        }
			
        // Runs for every active module, clearing the module, re-enabling swipe and restoring the
        // save flag.
        mCurrentButton = null;
        mSwipeObj.swipeEnabled = true;
        mSaveCurrentModule = true;
    }

    private void ActivateModuleButton(AUButton button)
    {
        // A null button greys all five mode buttons. The pages button is not one of them, so
        // activating it greys all five.
        if (button != null)
        {
            Debug.Log("Activating button " + button.name);
        }
		for (int i = 0; i < mModeButtons.Length; i++) {
			if(button == mModeButtons[i].GetComponent<AUButton>())
            {        
                button.GetComponent<AUButton>().defaultImageName = mColorImageNames[i];
                Debug.Log("Activated button " + button.name);
            }
            else
            {
                mModeButtons[i].GetComponent<AUButton>().defaultImageName = mGreyImageNames[i];
            }
		} 
    }

    /// <summary>
    /// Turns on or off the colliders of every object with the tag; each tagged object must have a
    /// collider. Unity throws for a tag that is not defined.
    /// </summary>
    public void ToggleObjectColliderWithTag(string tagName, bool toggleTo)
    {
        GameObject[] textblocks = GameObject.FindGameObjectsWithTag(tagName);

        if(textblocks.Length == 0)
            return;

        foreach(GameObject go in textblocks)
        {
            go.collider.enabled = toggleTo;
        }
    }

    /// <summary>
    /// Looks up each button by name on every call; "pageButton" is included here but is not looked
    /// up in Awake.
    /// </summary>
    public static void DisableAllButtons()
    {
        GameObject.Find("Add_Delete_Button").GetComponent<AUButton>().enabled = false;
        GameObject.Find("AudioButton").GetComponent<AUButton>().enabled = false;
        GameObject.Find("CameraButton").GetComponent<AUButton>().enabled = false;
        GameObject.Find("ColorButton").GetComponent<AUButton>().enabled = false;
        GameObject.Find("EditButton").GetComponent<AUButton>().enabled = false;
        GameObject.Find("HotSpotButton").GetComponent<AUButton>().enabled = false;
        GameObject.Find("ResetButton").GetComponent<AUButton>().enabled = false;
        GameObject.Find("TextButton").GetComponent<AUButton>().enabled = false;
        GameObject.Find("pageButton").GetComponent<AUButton>().enabled = false;
    }

    public static void EnableAllButtons()
    {
        GameObject.Find("Add_Delete_Button").GetComponent<AUButton>().enabled = true;
        GameObject.Find("AudioButton").GetComponent<AUButton>().enabled = true;
        GameObject.Find("CameraButton").GetComponent<AUButton>().enabled = true;
        GameObject.Find("ColorButton").GetComponent<AUButton>().enabled = true;
        GameObject.Find("EditButton").GetComponent<AUButton>().enabled = true;
        GameObject.Find("HotSpotButton").GetComponent<AUButton>().enabled = true;
        GameObject.Find("ResetButton").GetComponent<AUButton>().enabled = true;
        GameObject.Find("TextButton").GetComponent<AUButton>().enabled = true;
        GameObject.Find("pageButton").GetComponent<AUButton>().enabled = true;
    }

    //Makes the module 'button' active
    private void ActivateModule(AUButton button)
    {
        Debug.Log("Activating module " + button.name);
        // Swipe is disabled until DeactivateCurrentModule re-enables it.
        mSwipeObj.swipeEnabled = false;

        ActivateModuleButton(button);
        
		if (button == mTextButton.GetComponent<AUButton>())
        {
            // Buttons are blocked for a short time per module, 0.2 s for most and 1.0 s for color.
            // Text, camera and hotspot only show a hint here; the module opens from OnHintExit.
            StartCoroutine(temperoryDisableButtons(0.2f));
            mHintManager.ShowHint(HintManager.HintType.text);
        }
        else if (button == mAudioButton.GetComponent<AUButton>())
        {
            StartCoroutine(temperoryDisableButtons(0.4f));
            InitAudioPanel();
        }
        else if (button == mCameraButton.GetComponent<AUButton>())
        {
            StartCoroutine(temperoryDisableButtons(0.2f));
            mHintManager.ShowHint(HintManager.HintType.camera);
        }
        else if (button == mColorButton.GetComponent<AUButton>())
        {
            // Painting button on Highlight state
            button.GetComponent<AUSprite>().SetImage("colorbuttonhighlight");
            StartCoroutine(temperoryDisableButtons(1.0f));
			// Counts the painter's render texture load; the painter reports its end through
			// decerementHandler.
			mCoroutineManager.IncrementCoroutineStatus(Coroutines.CoroutinesType.renderTexture);
            InitColorMode();
        }
        else if (button == mPagesButton.GetComponent<AUButton>())
        {
            StartCoroutine(temperoryDisableButtons(0.2f));
            showPagesMenu();
        }
        else if (button == mHotspotButton.GetComponent<AUButton>())
        {
            StartCoroutine(temperoryDisableButtons(0.2f));
            mHintManager.ShowHint(HintManager.HintType.hotspot);
        }
        // Set last, so DeactivateCurrentModule calls made during activation still see the previous
        // module.
        mCurrentButton = button;
    }

    IEnumerator temperoryDisableButtons(float time)
    {
        DisableAllButtons();
        yield return new WaitForSeconds(time);
        EnableAllButtons();
    }

    //Deactivate the currently active module and then activate the 'button'
    //Used for switching modules
    IEnumerator ChangeModule(AUButton button)
    {
		// Module taps are ignored for the 0.02 s between closing the old module and opening the
		// new one.
		mSwitchModulesEnabled = false;
        Debug.Log("Changing Module");
        DeactivateCurrentModule();

		yield return new WaitForSeconds(.02f); 

        ActivateModule(button);
		mSwitchModulesEnabled = true;
    }

    //Check if the button passed is a module
    private bool IsModuleButton(AUButton button)
    {
        // The six module buttons include the pages button, which is not among the five in
        // mModeButtons.
        if (button == mTextButton.GetComponent<AUButton>() ||
            button == mAudioButton.GetComponent<AUButton>() ||
            button == mCameraButton.GetComponent<AUButton>() ||
            button == mColorButton.GetComponent<AUButton>() ||
            button == mHotspotButton.GetComponent<AUButton>() ||
            button == mPagesButton.GetComponent<AUButton>())
        {
            Debug.Log("Its module " + button.name);
            return true;
        }
        return false;
    }
    // Deals with double clicks
    IEnumerator wait(float time)
   	{
    	yield return new WaitForSeconds(time);
		mButtonsReady = true;
    }

    public void OnButtonUp(AUButton button)
    {
        // Any tap within 0.5 s of the previous one is dropped, even on a different button.
        if(!mButtonsReady)
			return;
		
		mButtonsReady = false;
		StartCoroutine (wait (.5f));

        // Currently active button is pressed again
        // Deselect button
        if (mCurrentButton == button)
        {
			if(mSwitchModulesEnabled){
				Debug.Log("Disabling the currently active module");
				DeactivateCurrentModule();
			}
        }
        // Page edit modules
        else if (IsModuleButton(button))
        {
			if(mSwitchModulesEnabled){
            	// A module tap hides the navigation bar and then swaps modules.
            	OnDownSwipe() ;
				StartCoroutine(ChangeModule(button));
			}
        }
        else if (button == mEditButton.GetComponent<AUButton>())
        {
            HideResetMenu();
            OnEditButtonHit();
        }
        else if (button == mResetButton.GetComponent<AUButton>())
        {
            // Module switching stays blocked until the reset menu's yes, no or exit button
            // restores it.
            DeactivateCurrentModule();
			mSwitchModulesEnabled = false;
            ShowResetMenu();
        }
		else if (button == mTakePhotoButton.GetComponent<AUButton>()) // Camera take Photo button clicked
		{
			CapturePhotoFromFeed();
		}
		else if (button == mUsePhotoButton.GetComponent<AUButton>()) // camera accept photo clicked
		{ 
			// An accepted photo is handed over with its canvas, marks the page edited and returns
			// to the source choice menu for another photo.
			mCameraPicsManager.AddPhoto(GameObject.Find("cameraCanvas"));
			mIsPageEdited = true;
			hideCameraMenu();
            InitCameraMode();

		}
		else if (button == mDeletePhotoButton.GetComponent<AUButton>()) // camera reject photo clicked
		{
			// A rejected photo's canvas is destroyed and the source choice menu shown again.
			Destroy(GameObject.Find("cameraCanvas"));
			hideCameraMenu();
            InitCameraMode();

		}
		else if (button == mExitCameraButton.GetComponent<AUButton>()) // camera exit clicked
		{
            DeactivateCurrentModule();
		}
		else if (button == mTakeFromCamButton.GetComponent<AUButton>()) // take from camera
		{
			hideMenu(mTakeFromMenu);
			InitCameraCaptureMode();
		}
		else if (button == mTakeFromLibraryButton.GetComponent<AUButton>()) // take from library
		{
			hideMenu(mTakeFromMenu);

			InitCameraLibraryMode();
		}
		else if (button == mExitTakeFromMenu.GetComponent<AUButton>()) // exit take from menu clicked
		{
			hideMenu(mTakeFromMenu);
		}
		else if (button == mAddPageButton.GetComponent<AUButton>()) // add page clicked
		{
			addPage();
		}
		else if (button == mDeletePageButton.GetComponent<AUButton>()) // delete page clicked
		{
            // Page 0 is never deleted; the tap just closes the menu.
            if (mActivePageIndex != 0)
            {
                deletePage();
            }
            else
            {
                hidePagesMenu();
            }
		}
        else if (button == mExitPagesMenuButton.GetComponent<AUButton>()) // exit pages menu clicked
        {
            DeactivateCurrentModule();
        }
		else if (button == mColorDoneButton.GetComponent<AUButton>())
		{
            DeactivateCurrentModule();
		}
        else if (button == mColorPalettePaintButton.GetComponent<AUButton>()) // Palette swap clicked
        {
			mCrayonPainter.ToggleColorPalette();
        }
        else if (button == mResetYesButton.GetComponent<AUButton>()) // reset page yes clicked
        {
			mSwitchModulesEnabled = true;
            OnResetYesButtonClicked();
        }
        else if (button == mResetNoButton.GetComponent<AUButton>())  // reset page no clicked
        {
			mSwitchModulesEnabled = true;
            OnResetNoButtonClicked();
        }
		else if (button == mResetExitButton.GetComponent<AUButton>()) // exit page menu
		{
			mSwitchModulesEnabled = true;
            OnResetNoButtonClicked();
		}
        else if (button == mLibraryButton.GetComponent<AUButton>())
        {
            OnLibraryButtonClicked();
        }
        else if(button == mGlobalHintButton.GetComponent<AUButton>())
        {
            ToggleGlobalHintExpansion();
        }
        else if (button == mGlobalHintOnButton.GetComponent<AUButton>())
        {
            SetGlobalHintOff();
        }
        else if (button == mGlobalHintOffButton.GetComponent<AUButton>())
        {
            SetGlobalHintOn();
        }
        else
        {
            Debug.Log("Button " + button.name + " clicked, is unknown.");
        }
    }


    /// <summary>
    /// Required by AUButtonListener; presses act only on release, in OnButtonUp.
    /// </summary>
    public void OnButtonDown(AUButton button) {}

	/// <summary>
	/// Draws, in order, the side borders, the splash until the page texture loads, and the spinner.
	/// </summary>
	private void OnGUI() {

		if (bordertext != null) {
			
			GUI.DrawTexture(new Rect (0, 0, this.Border1, Screen.height), bordertext);
			GUI.DrawTexture(new Rect (Screen.width - this.Border1, 0, this.Border1, Screen.height), bordertext);
			
		}

        if (!mPageTexLoaded)
        {
            GUI.DrawTextureWithTexCoords(new Rect(0.0f , 0.0f , Screen.width, Screen.height), mSplashTexture,new Rect( 0.0f , 0.0f , 1.0f , 1.0f ));
        }

		if (mPlayTexLoadingAnimation) 
		{
			// draw circular loading animation
			int texture_angle = ((int) (Time.time*15.0f) % 12 )*30;
			Vector2 pivot = new Vector2(Screen.width / 2, Screen.height / 2);
			if (mCircularLoading != null) 
			{
				GUIUtility.RotateAroundPivot(texture_angle,pivot);
				GUI.DrawTexture(new Rect((int)(Screen.width - loadingAnimationSize.x)/2, (int)(Screen.height - loadingAnimationSize.y)/2, loadingAnimationSize.x,loadingAnimationSize.y), mCircularLoading);
			}
		}
    }
}
