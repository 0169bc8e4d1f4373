/*
 * Runs a book's opening page. Awake loads the book's JSON config, preferring a user copy over the
 * book's own, and parseJSON turns it into a BookConfig and applies the screen orientation.
 * homepageInit takes a config, finds the scene objects, fits the page to the screen and starts
 * coroutines that download the background and button textures. Once enough textures have arrived,
 * assingTextureToHP paints and places them. Update routes each click by the name of the hit object
 * and steps two animations: the page sliding up or down, and the personalization selector sliding
 * left or right. The selector exists only when book_format_version is above 2, and its audio and
 * text choices are kept in PlayerPrefs under the book title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LitJson;

public class HomePage : MonoBehaviour
{
	/// <summary>
	/// Update reads this every frame to move homepageobj. goUpAnim and goDownAnim move it, and
	/// stopAnim leaves it still.
	/// </summary>
	public enum AnimState{
		goUpAnim,
		goDownAnim,
		stopAnim
	}
	
	/// <summary>
	/// slideoutAnim starts at 1, so the default value 0 matches no named state. Update assigns 0
	/// after a slide-in, and like the field's initial value it stops the selector the same way
	/// stopAnim does.
	/// </summary>
	public enum Personalization_Selector_Animstate{
		slideoutAnim = 1,
		slideinAnim,
		stopAnim
	}
    /// <summary>
    /// Background image of the page, filled by HPLoadTexture_HPT and applied to homepageobj in
    /// assingTextureToHP.
    /// </summary>
    public Texture2D HP_texture_home;
    private Texture2D HP_texture_Customization_Selector;
    /// <summary>
    /// One texture per button of page 0, phase 0, in config order. assingTextureToHP maps slots 0
    /// to 4 onto the read-to-me, read-myself, autoplay, close and personalization objects. A slot
    /// stays null if its download fails.
    /// </summary>
    public Texture2D[] HP_texture;
    private string[] button_id;
    /// <summary>
    /// Button positions parsed from the config, indexed the same way as HP_texture.
    /// </summary>
    private Vector2[] position;
    /// <summary>
    /// Number of buttons in page 0, phase 0. It sizes the per-button arrays and sets the threshold
    /// that imgCount must reach before textures are applied.
    /// </summary>
    private int butttonSize;
    /// <summary>
    /// Counts only successful button downloads, so a failed one never adds to it.
    /// </summary>
    private int imgCount;

    private GameObject homepageobj, autoplayObject, Readtomeobj, readmyself, closeplane;

    /// <summary>
    /// Pixel width and height of each button texture, passed to GameObjectExtensions.Posi when the
    /// button is placed.
    /// </summary>
    private Vector2[] Buttondimensions;

	private Position position2;



	/// <summary>
	/// Starts at 15 and grows by 2 on every frame of a page slide, so the slide speeds up. It goes
	/// back to 15 when the slide ends. Example: after three moving frames the speed is 21.
	/// </summary>
	private float swipeUpDownSpeed = 15f;
	/// <summary>
	/// World y of the point 1.5 screen heights up, computed in homepageInit. An upward slide stops
	/// here, and startAnimDown uses it as the starting offset.
	/// </summary>
	private float max_height;
	public AnimState m_anim_state;

	/// <summary>
	/// Screen-pixel span of the object tagged "scalar", set by computeScalingFactor and used as the
	/// divisor for every scale it applies.
	/// </summary>
	public static float Scalar;
	public GameObject page;
	public GameObject colorcode;
	public GameObject pagecurl;
	/// <summary>
	/// Copy of the scale that computeScalingFactor last applied to the page objects.
	/// </summary>
	public static Vector3 ScalingUp;

    /// <summary>
    /// Static and copied from the config, either "landscape" or "portrait". computeScalingFactor,
    /// the Posi calls and the orientation waits all branch on it.
    /// </summary>
    public static string bookOrientation;


    public BookConfig bookConfig;

	public GameObject m_bg_audio;
	
	private string path1;

	

    void Awake()
    {
		// Needs a GameObject named by PageFlipScript.GO_ARGS_NAME that carries
		// QuickbookEngineArgs. It supplies both data directories used below.
		QuickbookEngineArgs _quickBookEngineArgs = GameObject.Find(PageFlipScript.GO_ARGS_NAME).GetComponent<QuickbookEngineArgs>();
		Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);

		m_anim_state = AnimState.stopAnim;

		path1 =  _quickBookEngineArgs.BookDataDir;

		// The existence check runs on the local file path, while WWW is given the URL form of the
		// same directory. A saved user config always takes precedence over the book's own.
		if(System.IO.File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(_quickBookEngineArgs.UserDataDir) + "new_book_config.json")){


			StartCoroutine(loadJSONToString(_quickBookEngineArgs.UserDataDir + "new_book_config.json"));

		} else {
			
			StartCoroutine(loadJSONToString(path1 + "book_config.json"));
		}
		// Later code reaches PageFlipScript only through this reference, so
		// PageFlipScriptGameObject must be assigned in the inspector.
		pageflipscrptobject = PageFlipScriptGameObject.GetComponent <PageFlipScript>() as PageFlipScript;

	}

	/// <summary>
	/// Downloads the clip at PageFlipScript.path + st and sets it on m_bg_audio's AudioSource
	/// without starting it. assingTextureToHP or HomePGOActiveTrue starts playback.
	/// </summary>
	public IEnumerator LoadHomePageAudio(string st)
	{
		
		
		string url1=PageFlipScript.path + st + string.Empty;
		
		Debug.Log("Home Page audio = " + url1);
		WWW www = new WWW(url1);
		yield return www;
		
		if(www!=null)
		{
			m_bg_audio.audio.clip = www.audioClip;
		}
		// Disposing the request and unloading unused assets frees the download buffers once the
		// clip has been taken.
		www.Dispose();
		www=null;
		Resources.UnloadUnusedAssets();
	}

	
	/// <summary>
	/// Waits until the screen is landscape, then loads SwipeDemoScene asynchronously. The close
	/// handler in Update uses it when no engine client is present.
	/// </summary>
	IEnumerator WaitAndPrint() {

			yield return StartCoroutine(waitScreenOrientationChange("landscape"));

			
		AsyncOperation async = Application.LoadLevelAsync("SwipeDemoScene");
			
			yield return async;
		
	}
	
	/// <summary>
	/// Same pattern as WaitAndPrint, but it waits for the book's own orientation before loading
	/// PersonalizationPage.
	/// </summary>
	public IEnumerator GotoPersonalizationPage() {

			yield return StartCoroutine(waitScreenOrientationChange(bookOrientation));
			
		AsyncOperation async = Application.LoadLevelAsync("PersonalizationPage");
			
			yield return async;
		
	}


	Personalization_Selector_Animstate m_per_sel_anim_state;
	GameObject personalizationbutton;
	public PageFlipScript pageflipscrptobject;

	public GameObject PageFlipScriptGameObject;


	/// <summary>
	/// The selector's own configured offset, recorded when the selector is placed. Each inner
	/// element's position is built on top of it.
	/// </summary>
	Vector2 personalizationSelectorPosition;
	/// <summary>
	/// The initial x is captured by ShowPersonalizationSelector when the selector opens. The final
	/// x is computed in Update from that value and the two widths below.
	/// </summary>
	float fPersonalizationSelectorFinalPos, fPersonalizationSelectorInitialPos;
	/// <summary>
	/// Rendered width of the selector, measured once its texture is placed in LoadTexturetoObject.
	/// </summary>
	float fPersonalizationSelectorWidth;
	float fPersonalizationButtonWidth;

	/// <summary>
	/// Makes every selector element visible and clickable, then stacks them in depth. The
	/// background gets the selector's z minus 0.1, and each inner element gets the background's z
	/// minus 0.1. Example: with the selector at z 0, the background moves to -0.1 and every button
	/// to -0.2.
	/// </summary>
	void ShowPersonalizationSelector()
	{
			// For format versions below 3, homepageInit destroys these objects, so the method
			// leaves before any lookup.
			if(bookConfig.book_format_version < 3) return;	
		 
		GameObject.Find("Personalization_Selector").renderer.enabled = true;
		GameObject.Find("Personalization_Selector").collider.enabled = true;
		GameObject.Find("Personalization_Selector_BG").renderer.enabled = true;
		GameObject.Find("Personalization_Selector_BG").collider.enabled = true;

		Vector3 pos = GameObject.Find("Personalization_Selector_BG").transform.localPosition;
		GameObject.Find("Personalization_Selector_BG").transform.localPosition = new Vector3(pos.x,pos.y,GameObject.Find("Personalization_Selector").transform.localPosition.z - 0.1f);
		
		GameObject.Find("Personalization_Selector_Button").renderer.enabled = true;
		GameObject.Find("Personalization_Selector_Button").collider.enabled = true;

		pos = GameObject.Find("Personalization_Selector_Button").transform.localPosition;
		GameObject.Find("Personalization_Selector_Button").transform.localPosition = new Vector3(pos.x,pos.y,GameObject.Find("Personalization_Selector_BG").transform.localPosition.z - 0.1f);

		
		GameObject.Find("Personalization_Selector_Audio_Custom").renderer.enabled = true;
		GameObject.Find("Personalization_Selector_Audio_Custom").collider.enabled = true;
		pos = GameObject.Find("Personalization_Selector_Audio_Custom").transform.localPosition;
		GameObject.Find("Personalization_Selector_Audio_Custom").transform.localPosition = new Vector3(pos.x,pos.y,GameObject.Find("Personalization_Selector_BG").transform.localPosition.z - 0.1f);
		
		GameObject.Find("Personalization_Selector_Audio_Default").renderer.enabled = true;
		GameObject.Find("Personalization_Selector_Audio_Default").collider.enabled = true;
		pos = GameObject.Find("Personalization_Selector_Audio_Default").transform.localPosition;
		GameObject.Find("Personalization_Selector_Audio_Default").transform.localPosition = new Vector3(pos.x,pos.y,GameObject.Find("Personalization_Selector_BG").transform.localPosition.z - 0.1f);
		
		GameObject.Find("Personalization_Selector_Text_Custom").renderer.enabled = true;
		GameObject.Find("Personalization_Selector_Text_Custom").collider.enabled = true;
		pos = GameObject.Find("Personalization_Selector_Text_Custom").transform.localPosition;
		GameObject.Find("Personalization_Selector_Text_Custom").transform.localPosition = new Vector3(pos.x,pos.y,GameObject.Find("Personalization_Selector_BG").transform.localPosition.z - 0.1f);
		
		GameObject.Find("Personalization_Selector_Text_Default").renderer.enabled = true;
		GameObject.Find("Personalization_Selector_Text_Default").collider.enabled = true;
		pos = GameObject.Find("Personalization_Selector_Text_Default").transform.localPosition;
		GameObject.Find("Personalization_Selector_Text_Default").transform.localPosition = new Vector3(pos.x,pos.y,GameObject.Find("Personalization_Selector_BG").transform.localPosition.z - 0.1f);

		// Every element was enabled above, so each custom/default pair is cut back to the one that
		// matches the current mode on PageFlipScript.
		if(pageflipscrptobject.audioMode == PageFlipScript.AudioCustomizationMode.AudioCustomizationModeCustom)
		{
			GameObject.Find("Personalization_Selector_Audio_Custom").renderer.enabled = true;
			GameObject.Find("Personalization_Selector_Audio_Default").renderer.enabled = false;	
		}
		if(pageflipscrptobject.audioMode == PageFlipScript.AudioCustomizationMode.AudioCustomizationModeDefault)
		{
			GameObject.Find("Personalization_Selector_Audio_Custom").renderer.enabled = false;
			GameObject.Find("Personalization_Selector_Audio_Default").renderer.enabled = true;	
		}


		if(pageflipscrptobject.textMode == PageFlipScript.TextCustomizationMode.TextCustomizationModeCustom)
		{
			GameObject.Find("Personalization_Selector_Text_Custom").renderer.enabled = true;
			GameObject.Find("Personalization_Selector_Text_Default").renderer.enabled = false;	
		}
		if(pageflipscrptobject.textMode == PageFlipScript.TextCustomizationMode.TextCustomizationModeDefault)
		{
			GameObject.Find("Personalization_Selector_Text_Custom").renderer.enabled = false;
			GameObject.Find("Personalization_Selector_Text_Default").renderer.enabled = true;	
		}
		// The slide-out starts from this x. It must be recorded before Update computes the final
		// position from it.
		fPersonalizationSelectorInitialPos = GameObject.Find("Customization_Selector").transform.position.x;
	} 
	
	
	 
	/// <summary>
	/// Reverses ShowPersonalizationSelector by hiding renderers and disabling colliders, so
	/// raycasts in Update stop hitting the selector. Update calls it when a slide-in ends.
	/// </summary>
	public void HidePersonalizationSelector()
	{
			if(bookConfig.book_format_version < 3) return;	
		  
		GameObject.Find("Personalization_Selector").renderer.enabled = false;
		GameObject.Find("Personalization_Selector").collider.enabled = false;
		GameObject.Find("Personalization_Selector_BG").renderer.enabled = false;
		GameObject.Find("Personalization_Selector_BG").collider.enabled = false;
		
		GameObject.Find("Personalization_Selector_Button").renderer.enabled = false;
		GameObject.Find("Personalization_Selector_Button").collider.enabled = false;

		
		GameObject.Find("Personalization_Selector_Audio_Custom").renderer.enabled = false;
		GameObject.Find("Personalization_Selector_Audio_Custom").collider.enabled = false;
		
		GameObject.Find("Personalization_Selector_Audio_Default").renderer.enabled = false;
		GameObject.Find("Personalization_Selector_Audio_Default").collider.enabled = false;
		
		GameObject.Find("Personalization_Selector_Text_Custom").renderer.enabled = false;
		GameObject.Find("Personalization_Selector_Text_Custom").collider.enabled = false;
		
		GameObject.Find("Personalization_Selector_Text_Default").renderer.enabled = false;
		GameObject.Find("Personalization_Selector_Text_Default").collider.enabled = false;
	} 

	/// <summary>
	/// Kept as fields and reused every frame by the raycast in Update.
	/// </summary>
	Ray ray;
	RaycastHit hit;
	
	// Update is called once per frame
	void Update()
	{
		ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		// Clicks are handled only when the ray hits a collider. Hidden elements with disabled
		// colliders therefore never react.
		if (Physics.Raycast(ray, out hit))
		{
			// Acts only on the frame the left button goes down. Every such click on any collider
			// is reported to the engine client as user activity.
			if(Input.GetMouseButtonDown(0)){
				if(PageFlipScript.mBookEngineClient != null){
					PageFlipScript.mBookEngineClient.OnUserActivity();
				}
				
				// Close unloads the shared font bundle and destroys the engine-args object. It
				// then hands the exit to the client with an analytics event, or loads
				// SwipeDemoScene when there is no client.
				if(hit.collider.gameObject.name == "Close_Plane"){
					
					if(PageFlipScript.m_fonts_bundle != null)
					{
						PageFlipScript.m_fonts_bundle.Unload(true);
						PageFlipScript.m_fonts_bundle = null;
					}
					
					Destroy(GameObject.Find(PageFlipScript.GO_ARGS_NAME));
					
					if(PageFlipScript.mBookEngineClient != null)
					{
						PageFlipScript.mBookEngineClient.OnBookEngineActiveChanged(false);
						PageFlipScript.mBookEngineClient.OnExit("ExitBook");
						
						PageFlipScript.mBookEngineClient.AddAnalyticsEvent("bookClose", new Dictionary<string, string>());
					}
					else
					{
						StartCoroutine(WaitAndPrint());
					}
				}
				else if(hit.collider.gameObject.name == "Personalization_button")
				{
					// The button's width comes from its collider bounds and feeds the
					// final-position formula below.
					fPersonalizationButtonWidth = hit.collider.bounds.max.x - hit.collider.bounds.min.x;
					// Opens only when the selector is hidden. A click on the button while the
					// selector is open falls into no branch, so it does nothing.
					if(GameObject.Find("Personalization_Selector").renderer.enabled == false)
					{
						ShowPersonalizationSelector();
						// The selector slides left until only the button's width of it stays where it
						// began. Example: initial x 5, selector width 4, button width 1 gives a final
						// x of 5 - (4 - 1) = 2. The initial x is the one ShowPersonalizationSelector
						// has just captured.
						fPersonalizationSelectorFinalPos = fPersonalizationSelectorInitialPos - (fPersonalizationSelectorWidth - fPersonalizationButtonWidth);
						m_per_sel_anim_state = Personalization_Selector_Animstate.slideoutAnim;
						
						if(PageFlipScript.mBookEngineClient != null)
							PageFlipScript.mBookEngineClient.AddAnalyticsEvent("quickBookPersonalizationSelectorOpen", new Dictionary<string, string>());
					}
				}
				else if(hit.collider.gameObject.name == "Personalization_Selector_Button")
				{
					Debug.Log("Load personaliztion page");
					
					if(PageFlipScript.mBookEngineClient != null)
						PageFlipScript.mBookEngineClient.AddAnalyticsEvent("quickBookPersonalizationEditorOpen", new Dictionary<string, string>());
					// Loads the scene directly rather than through GotoPersonalizationPage, so no
					// orientation wait comes first.
					Application.LoadLevel("PersonalizationPage");
				}
				else if(hit.collider.gameObject.name == "Personalization_Selector_Audio_Custom")
				{
					// Each mode button shows its own image, hides its partner, sets the mode on
					// PageFlipScript and saves it under the book title plus a fixed key. Audio
					// changes also reload the audio through preoloadAudio; text changes do not.
					GameObject.Find("Personalization_Selector_Audio_Custom").renderer.enabled = true;
					GameObject.Find("Personalization_Selector_Audio_Default").renderer.enabled = false;
					pageflipscrptobject.audioMode = PageFlipScript.AudioCustomizationMode.AudioCustomizationModeCustom;
					PlayerPrefs.SetString(bookConfig.book.title+"Audio_Customization_Mode", "AudioCustomizationModeCustom");
					pageflipscrptobject.preoloadAudio();
				}
					else if(hit.collider.gameObject.name == "Personalization_Selector_Audio_Default")
				{
					GameObject.Find("Personalization_Selector_Audio_Custom").renderer.enabled = false;
					GameObject.Find("Personalization_Selector_Audio_Default").renderer.enabled = true;
					pageflipscrptobject.audioMode = PageFlipScript.AudioCustomizationMode.AudioCustomizationModeDefault;
					PlayerPrefs.SetString(bookConfig.book.title+"Audio_Customization_Mode", "AudioCustomizationModeDefault");
					pageflipscrptobject.preoloadAudio();
				}
				else if(hit.collider.gameObject.name == "Personalization_Selector_Text_Custom")
				{
					GameObject.Find("Personalization_Selector_Text_Custom").renderer.enabled = true;
					GameObject.Find("Personalization_Selector_Text_Default").renderer.enabled = false;
					pageflipscrptobject.textMode = PageFlipScript.TextCustomizationMode.TextCustomizationModeCustom;
					PlayerPrefs.SetString(bookConfig.book.title+"Text_Customization_Mode", "TextCustomizationModeCustom");
				}
				else if(hit.collider.gameObject.name == "Personalization_Selector_Text_Default")
				{
					GameObject.Find("Personalization_Selector_Text_Custom").renderer.enabled = false;
					GameObject.Find("Personalization_Selector_Text_Default").renderer.enabled = true;
					pageflipscrptobject.textMode = PageFlipScript.TextCustomizationMode.TextCustomizationModeDefault;
					PlayerPrefs.SetString(bookConfig.book.title+"Text_Customization_Mode", "TextCustomizationModeDefault");
				}
				else if(hit.collider.gameObject.name != "Personalization_Selector_BG" && hit.collider.gameObject.name != "Personalization_Selector")
				{
					if(m_per_sel_anim_state == Personalization_Selector_Animstate.slideoutAnim || m_per_sel_anim_state == Personalization_Selector_Animstate.stopAnim)
					m_per_sel_anim_state = Personalization_Selector_Animstate.slideinAnim;
				}
				
			}
			
		}
		// Upward slide. Each frame adds speed times deltaTime to y. Example: at speed 15 with a
		// deltaTime of 0.02 the page rises 0.3, then 0.34 on the next frame at speed 17.
		if(m_anim_state == AnimState.goUpAnim)
		{
			
			if(homepageobj.transform.position.y < max_height)
			{
				homepageobj.transform.position = new Vector3(homepageobj.transform.position.x, homepageobj.transform.position.y + swipeUpDownSpeed * Time.deltaTime, homepageobj.transform.position.z);
				swipeUpDownSpeed += 2;
			}
			else
			{
				m_anim_state = AnimState.stopAnim;
				swipeUpDownSpeed = 15f;
				// After passing max_height the page is hidden and y is put back to 0. The next
				// startAnimDown therefore offsets from 0.
				homepageobj.transform.position = new Vector3(homepageobj.transform.position.x,0,homepageobj.transform.position.z);
				HomePGOActiveFalse();
			}
		}
		else if(m_anim_state == AnimState.goDownAnim)
		{
			// Downward slide toward y 0 with the same acceleration. On arrival it restores the
			// buttons and audio through HomePGOActiveTrue.
			if(homepageobj.transform.position.y > 0)
			{
				homepageobj.transform.position = new Vector3(homepageobj.transform.position.x, homepageobj.transform.position.y - swipeUpDownSpeed * Time.deltaTime, homepageobj.transform.position.z);
				swipeUpDownSpeed +=2;
			}
			else
			{
				homepageobj.transform.position = new Vector3(homepageobj.transform.position.x,0,homepageobj.transform.position.z);
				m_anim_state = AnimState.stopAnim;
				swipeUpDownSpeed = 15f;
				HomePGOActiveTrue();
			}
		}
		//personalization selector animation
		if(m_per_sel_anim_state == Personalization_Selector_Animstate.slideoutAnim)
		{
			// The selector moves left at 10 units per second until it reaches the final x, then
			// snaps to it exactly so it cannot overshoot.
			if(GameObject.Find("Customization_Selector").transform.position.x <= fPersonalizationSelectorFinalPos)
			{
				// A Vector2 assigned to a position becomes a Vector3 with z 0, so the snap also
				// sets the selector's z to 0.
				GameObject.Find("Customization_Selector").transform.position = new Vector2(fPersonalizationSelectorFinalPos, GameObject.Find("Customization_Selector").transform.position.y);
				m_per_sel_anim_state = Personalization_Selector_Animstate.stopAnim;
			}
			else
			{
				GameObject.Find("Customization_Selector").transform.Translate(-10*Time.deltaTime, 0.0f, 0.0f);
			}
		}
		else if(m_per_sel_anim_state == Personalization_Selector_Animstate.slideinAnim)
		{
			// The selector moves right at the same speed back to its initial x. The state then
			// drops to 0 and the elements are hidden.
			if(GameObject.Find("Customization_Selector").transform.position.x >= fPersonalizationSelectorInitialPos)
			{
				GameObject.Find("Customization_Selector").transform.position = new Vector2(fPersonalizationSelectorInitialPos, GameObject.Find("Customization_Selector").transform.position.y);
				m_per_sel_anim_state = 0;
				HidePersonalizationSelector();
			}
			else
			{
				GameObject.Find("Customization_Selector").transform.Translate(10*Time.deltaTime, 0.0f, 0.0f);
			}
		}
		
	}
	
	
	public void homepageInit(BookConfig bookConfig) {
		// The page's loaders read the field and the orientation, which this page's own config load
		// may not have set yet.
		this.bookConfig = bookConfig;
		bookOrientation = bookConfig.book.screen_orientation;
		
		// For format versions above 2 the button is kept for texturing in assingTextureToHP. Older
		// formats have it destroyed.
		if(bookConfig.book_format_version >2)
		{personalizationbutton=GameObject.Find("Personalization_button");}
		else
			Destroy(GameObject.Find("Personalization_button"));
		pagecurl = GameObject.Find("PageCurl");
        // These tag lookups assume exactly one object per tag. The textured and positioned buttons
        // all come from here.
        homepageobj = GameObject.FindGameObjectWithTag("Homepageobj");
        Readtomeobj = GameObject.FindGameObjectWithTag("readtome");
        readmyself = GameObject.FindGameObjectWithTag("readmyself");
        autoplayObject = GameObject.FindGameObjectWithTag("Autoplayobj");
        closeplane = GameObject.FindGameObjectWithTag("closeplane");
		
        // All per-button arrays are sized from page 0, phase 0. The texture coroutine runs only
        // until its first download yield, so the positions loop below finishes before any texture
        // is applied.
        butttonSize = bookConfig.book.pages[0].phases[0].buttons.Count;
        HP_texture = new Texture2D[butttonSize];
        Buttondimensions = new Vector2[butttonSize];
        button_id = new string[butttonSize];
        position = new Vector2[butttonSize];
        StartCoroutine(HPLoadTextureEnumerator());

        for (int i = 0; i < bookConfig.book.pages[0].phases[0].buttons.Count; i++) {
            // Position parses the config's position string, and its x and y are copied out.
            position2 = new Position(bookConfig.book.pages[0].phases[0].buttons[i].position);
            position[i] = new Vector2(position2.x, position2.y);
            position2 = null;
        }
		
		
		// In portrait the 768x1024 design is fitted to the screen width, and the spare height is
		// split above and below. Example: on 768x1200, scalar is 1024 and extraDimen_Y is 88, so
		// max_height is the world y at 1800 - 88 = 1712 pixels.
		if(bookConfig.book.screen_orientation == "portrait"){
			float scalarPortrait_X = (float) Screen.width/768.0f;
			float scalarPortrait_Y = (float) Screen.height/1024.0f;
			float scalar = scalarPortrait_X * 1024.0f;
			
			float extraDimen_Y = (Screen.height - scalar) / 2.0f;
			max_height = Camera.main.ScreenToWorldPoint(new Vector2(0, Screen.height*1.5f - extraDimen_Y)).y;
		}else{
			max_height = Camera.main.ScreenToWorldPoint(new Vector2(0, Screen.height*1.5f)).y;
		}
		
		// Saved choices are restored only when they are "Custom". Any other stored value leaves
		// the mode PageFlipScript already has.
		if(bookConfig.book_format_version > 2)
		{
			InitPersonalizationSelector();
		
		

			if(PlayerPrefs.HasKey(bookConfig.book.title+"Audio_Customization_Mode") && PlayerPrefs.GetString(bookConfig.book.title+"Audio_Customization_Mode") == "AudioCustomizationModeCustom")
			{
				pageflipscrptobject.audioMode = PageFlipScript.AudioCustomizationMode.AudioCustomizationModeCustom;
				GameObject.Find("Personalization_Selector_Audio_Custom").renderer.enabled = true;
				GameObject.Find("Personalization_Selector_Audio_Default").renderer.enabled = false;	
				print(PlayerPrefs.GetString(bookConfig.book.title+"Audio_Customization_Mode"));
			}
			
			if(PlayerPrefs.HasKey(bookConfig.book.title+"Text_Customization_Mode") && PlayerPrefs.GetString(bookConfig.book.title+"Text_Customization_Mode") == "TextCustomizationModeCustom")
			{
				pageflipscrptobject.textMode = PageFlipScript.TextCustomizationMode.TextCustomizationModeCustom;
				GameObject.Find("Personalization_Selector_Text_Custom").renderer.enabled = true;
				GameObject.Find("Personalization_Selector_Text_Default").renderer.enabled = false;	
			}
		}
		else
		{
			// Older formats have no selector, so every selector object is removed. Show and Hide
			// return early for them.
			Destroy(GameObject.Find("Personalization_Selector"));
			Destroy(GameObject.Find("Personalization_Selector_BG"));
			Destroy(GameObject.Find("Personalization_Selector_Button"));
			Destroy(GameObject.Find("Personalization_Selector_Audio_Custom"));
			Destroy(GameObject.Find("Personalization_Selector_Text_Custom"));
			Destroy(GameObject.Find("Personalization_Selector_Audio_Default"));
			Destroy(GameObject.Find("Personalization_Selector_Text_Default"));
		}
		computeScalingFactor();
		
		
		if(bookConfig.book.pages[0].background_audio != null)
		{
			
			StartCoroutine(LoadHomePageAudio(bookConfig.book.pages[0].background_audio));
		
		}
		
		
		
	}

    /// <summary>
    /// Fits the 1024x768 design, or 768x1024 in portrait, inside the screen and scales page,
    /// colorcode and homepageobj to match. Each scale divides a target pixel size by Scalar. An
    /// orientation string other than these two matches no case, so no scaling is done.
    /// </summary>
    void computeScalingFactor() {
        switch (bookOrientation)
        {
            case "landscape":
                float scalarLandscape_X = (float)Screen.width / 1024.0f;
                float scalarLandscape_Y = (float)Screen.height / 768.0f;

                // The height limits the fit. Example: on 1920x1080, X is 1.875 and Y is 1.40625,
                // so the fitted width is 1440. With Scalar 720 that gives an x scale of 2 and a z
                // scale of 1.5.
                if (scalarLandscape_Y < scalarLandscape_X)
                {
                    float scalar = scalarLandscape_Y * 1024.0f;
                    page = GameObject.FindGameObjectWithTag("page");
                    colorcode = GameObject.FindGameObjectWithTag("colorcode");
                    GameObject sc = GameObject.FindGameObjectWithTag("scalar");
                    homepageobj = GameObject.FindGameObjectWithTag("Homepageobj");
                    float objWidth = homepageobj.renderer.bounds.max.x - homepageobj.renderer.bounds.min.x;
                    float objHeight = homepageobj.renderer.bounds.max.y - homepageobj.renderer.bounds.min.y;
                    Scalar = Camera.main.WorldToScreenPoint(new Vector3(sc.renderer.bounds.max.x, 0f, 0f)).x - Camera.main.WorldToScreenPoint(new Vector3(sc.renderer.bounds.min.x, 0f, 0f)).x;
                    Vector3 scaling = new Vector3(scalar / Scalar, 1f, Screen.height / Scalar);
                    colorcode.transform.localScale = scaling;
                    page.transform.localScale = scaling;
                    homepageobj.transform.localScale = scaling;
                    ScalingUp = page.transform.localScale;
                }
                else
                {
                    float scalar = scalarLandscape_X * 768.0f;
                    page = GameObject.FindGameObjectWithTag("page");
                    colorcode = GameObject.FindGameObjectWithTag("colorcode");
                    GameObject sc = GameObject.FindGameObjectWithTag("scalar");
                    homepageobj = GameObject.FindGameObjectWithTag("Homepageobj");
                    float objWidth = homepageobj.renderer.bounds.max.x - homepageobj.renderer.bounds.min.x;
                    float objHeight = homepageobj.renderer.bounds.max.y - homepageobj.renderer.bounds.min.y;
                    Scalar = Camera.main.WorldToScreenPoint(new Vector3(sc.renderer.bounds.max.y, 0f, 0f)).x - Camera.main.WorldToScreenPoint(new Vector3(sc.renderer.bounds.min.y, 0f, 0f)).x;
                    Vector3 scaling = new Vector3(Screen.width / Scalar, 1f, scalar / Scalar);
                    colorcode.transform.localScale = scaling;
                    page.transform.localScale = scaling;
                    homepageobj.transform.localScale = scaling;
                    ScalingUp = homepageobj.transform.localScale;
                }
                break;
            // Example: on 1080x1920, X is 1.40625 and Y is 1.875, so the first branch runs with a
            // fitted height of 1440. The x scale is 1080/Scalar and the z scale is 1440/Scalar.
            case "portrait":
                float scalarPortrait_X = (float)Screen.width / 768.0f;
                float scalarPortrait_Y = (float)Screen.height / 1024.0f;

                if (scalarPortrait_Y > scalarPortrait_X)
                {
                    float scalar = scalarPortrait_X * 1024.0f;
                    page = GameObject.FindGameObjectWithTag("page");
                    colorcode = GameObject.FindGameObjectWithTag("colorcode");
                    GameObject sc = GameObject.FindGameObjectWithTag("scalar");
                    homepageobj = GameObject.FindGameObjectWithTag("Homepageobj");
                    float objWidth = homepageobj.renderer.bounds.max.x - homepageobj.renderer.bounds.min.x;
                    float objHeight = homepageobj.renderer.bounds.max.y - homepageobj.renderer.bounds.min.y;

                    Scalar = Camera.main.WorldToScreenPoint(new Vector3(sc.renderer.bounds.max.z, 0f, 0f)).x - Camera.main.WorldToScreenPoint(new Vector3(sc.renderer.bounds.min.z, 0f, 0f)).x;

                    homepageobj.transform.localScale = new Vector3(Screen.width / Scalar, 1f, scalar / Scalar);
                    ScalingUp = homepageobj.transform.localScale;




                    colorcode.transform.localScale = new Vector3(Screen.width / Scalar, 1f, scalar / Scalar);
                    page.transform.localScale = new Vector3(Screen.width / Scalar, 1f, scalar / Scalar);

                }
                else
                {
                    float scalar = scalarPortrait_Y * 768.0f;
                    page = GameObject.FindGameObjectWithTag("page");
                    colorcode = GameObject.FindGameObjectWithTag("colorcode");
                    GameObject sc = GameObject.FindGameObjectWithTag("scalar");
                    homepageobj = GameObject.FindGameObjectWithTag("Homepageobj");
                    float objWidth = homepageobj.renderer.bounds.max.x - homepageobj.renderer.bounds.min.x;
                    float objHeight = homepageobj.renderer.bounds.max.y - homepageobj.renderer.bounds.min.y;


                    Scalar = Camera.main.WorldToScreenPoint(new Vector3(sc.renderer.bounds.max.y, 0f, 0f)).x - Camera.main.WorldToScreenPoint(new Vector3(sc.renderer.bounds.min.y, 0f, 0f)).x;

                    homepageobj.transform.localScale = new Vector3(scalar / Scalar, 1f, Screen.height / Scalar);
                    ScalingUp = homepageobj.transform.localScale;

                    colorcode.transform.localScale = new Vector3(scalar / Scalar, 1f, Screen.height / Scalar);
                    page.transform.localScale = new Vector3(scalar / Scalar, 1f, Screen.height / Scalar);

                }
                break;
        }

        if (bookConfig.book.pages[0].background_audio != null)
        {
            StartCoroutine(LoadHomePageAudio(bookConfig.book.pages[0].background_audio));
        }
    }
	
	
	
	
	
	
	#region

	/// <summary>
	/// Loads the background first and then each button one at a time in config order. Each load
	/// finishes before the next starts.
	/// </summary>
	IEnumerator HPLoadTextureEnumerator()
	{
		yield return StartCoroutine(HPLoadTexture_HPT(bookConfig.book.pages[0].background_image));
		
		for (int i = 0; i < bookConfig.book.pages[0].phases[0].buttons.Count; i++) {
			yield return StartCoroutine(HPLoadTexture(bookConfig.book.pages[0].phases[0].buttons[i].normal_image, i));
		}
		
	}
	
	/// <summary>
	/// Ends the loading state by showing the page, hiding the splash and stopping PageFlipScript's
	/// loading animation. It then textures and places the buttons. Slots 0 to 2 are used unchecked;
	/// slots 3 and 4 are checked for null.
	/// </summary>
	void assingTextureToHP()
	{
		GameObject go = GameObject.Find("Sample_text");
		
		
		if(go)
		{
			go.renderer.enabled = true;
		}
		
		
		GameObject.Find("Cube_BG").renderer.enabled = true;
		GameObject.Find("Splash").renderer.enabled = false;
		GameObject.Find("Splash").collider.enabled = false;
		
		
		pageflipscrptobject.mPlayLoadingAnimation=false;
		homepageobj.renderer.material.mainTexture = HP_texture_home;
		
		Readtomeobj.renderer.material.mainTexture = HP_texture[0];
		Readtomeobj.renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
		
		// The texture's pixel size is recorded so that Posi can size the button from it.
		Buttondimensions[0] = new Vector2(HP_texture[0].width, HP_texture[0].height);
		
		readmyself.renderer.material.mainTexture = HP_texture[1];
		readmyself.renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
		
		Buttondimensions[1] = new Vector2(HP_texture[1].width, HP_texture[1].height);
		
		autoplayObject.renderer.material.mainTexture = HP_texture[2];
		autoplayObject.renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
		
		Buttondimensions[2] = new Vector2(HP_texture[2].width, HP_texture[2].height);	
		if (HP_texture[3] != null)
		{
		closeplane.renderer.material.mainTexture = HP_texture[3];
		closeplane.renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
		
		Buttondimensions[3] = new Vector2(HP_texture[3].width, HP_texture[3].height);
		}
		if (personalizationbutton!=null &&HP_texture[4] != null)
		{
			personalizationbutton.renderer.material.mainTexture = HP_texture[4];
			personalizationbutton.renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
			
			Buttondimensions[4] = new Vector2(HP_texture[4].width, HP_texture[4].height);
		}
		
		// Every button is placed at its configured x and y with z -1.5, using the book
		// orientation.
		GameObjectExtensions.Posi(Readtomeobj, new Vector3(position[0].x, position[0].y, -1.5f), Buttondimensions[0], bookOrientation);
		GameObjectExtensions.Posi(autoplayObject, new Vector3(position[2].x, position[2].y, -1.5f), Buttondimensions[2], bookOrientation);
		GameObjectExtensions.Posi(readmyself, new Vector3(position[1].x, position[1].y, -1.5f), Buttondimensions[1], bookOrientation);
		GameObjectExtensions.Posi(closeplane, new Vector3(position[3].x, position[3].y, -1.5f), Buttondimensions[3], bookOrientation);
		if (personalizationbutton!=null)
		{
			GameObjectExtensions.Posi(personalizationbutton, new Vector3(position[4].x, position[4].y, -1.5f), Buttondimensions[4], bookOrientation);

		}
		
		// Background audio starts here only when PageFlipScript is not in customization mode and
		// its homePage flag is set.
		if(m_bg_audio != null && !pageflipscrptobject.customization_mode && pageflipscrptobject.homePage)
			m_bg_audio.audio.Play();
	}
	
	IEnumerator HPLoadTexture(string str, int i)
        {
	
            Texture2D tempTT = null;
            string url = PageFlipScript.path + str + string.Empty;
		
		
           // A placeholder texture; LoadImageIntoTexture replaces its contents and size with the
           // downloaded image.
           tempTT = new Texture2D(256, 256, TextureFormat.DXT5, false);
           WWW www = new WWW(url);
			
			yield return www;
			
			if (www.error != null)
				Debug.Log(www.error);
            else
                {
				www.LoadImageIntoTexture(tempTT);
				HP_texture[i] = tempTT;
				imgCount++;
			}

			
            // Checked after every download, whether or not it succeeded. Example: with 5 buttons
            // that all load, the method runs at the fourth success with slot 4 still null, and
            // again at the fifth with every slot filled.
            if (imgCount >= butttonSize - 1)
				{
				
				assingTextureToHP();
					
			}
        
			www.Dispose();
			www=null;
			Resources.UnloadUnusedAssets();
    }
	Vector2 fitSpecifiedDimensions;
    /// <summary>
    /// Downloads the background into HP_texture_home and logs any error. It then sets
    /// PageFlipScript.mode to true for landscape and false for portrait; any other orientation
    /// leaves the mode unchanged.
    /// </summary>
    IEnumerator HPLoadTexture_HPT(string str)
	{
		Texture2D tempTT = null;
		string url = PageFlipScript.path + str + string.Empty;
		
		
		tempTT = new Texture2D(1024, 1024, TextureFormat.DXT5, false);
		WWW www = new WWW(url);
		
		yield return www;
		
		if (www.error != null)
			Debug.Log(www.error);
		else
		{
			www.LoadImageIntoTexture(tempTT);
			HP_texture_home = tempTT;
		}

		// Takes the first PageFlipScript found in the scene, not the pageflipscrptobject field.
		PageFlipScript flipScript= (PageFlipScript) FindObjectOfType(typeof(PageFlipScript));
		if(bookConfig.book.screen_orientation== "portrait" )
			flipScript.mode=false;
		else	if(bookConfig.book.screen_orientation== "landscape" )
			flipScript.mode=true;
		
		www.Dispose();
		www=null;
		Resources.UnloadUnusedAssets();
	}

	
	
	/// <summary>
	/// Hides the page and its buttons and disables their colliders, so Update's raycast cannot hit
	/// them. ResetButton and Sample_text are optional, and any playing background audio is stopped.
	/// </summary>
	public void HomePGOActiveFalse() {
		
		GameObject.Find("Home_Page").renderer.enabled = false;
		GameObject.Find("RMS_Plane").collider.enabled = false;
		GameObject.Find("RMS_Plane").renderer.enabled = false;
		GameObject.Find("AP_Plane").collider.enabled = false;
		GameObject.Find("AP_Plane").renderer.enabled = false;
		GameObject.Find("RTM_Plane").renderer.enabled = false;
		GameObject.Find("RTM_Plane").collider.enabled = false;
		GameObject.Find("Close_Plane").renderer.enabled = false;
		GameObject.Find("Close_Plane").collider.enabled = false;
		
		if(GameObject.Find("ResetButton")!=null)
		{GameObject.Find("ResetButton").renderer.enabled = false;
		GameObject.Find("ResetButton").collider.enabled = false;
		}
		if (bookConfig.book_format_version >2)
		{
			GameObject.Find("Personalization_button").renderer.enabled = false;
			GameObject.Find("Personalization_button").collider.enabled = false;
		}
		GameObject go = GameObject.Find("Sample_text");
		if(go)
		{
			go.renderer.enabled = false;
		}
		
		if(m_bg_audio != null && m_bg_audio.audio.isPlaying)
			m_bg_audio.audio.Stop();
		
	}
	
	/// <summary>
	/// Reverses HomePGOActiveFalse. Unlike assingTextureToHP, it plays the background audio
	/// whenever m_bg_audio is set, without checking PageFlipScript's flags.
	/// </summary>
	public void HomePGOActiveTrue() {
		
		GameObject.Find("Home_Page").renderer.enabled = true;
		GameObject.Find("RMS_Plane").collider.enabled = true;
		GameObject.Find("RMS_Plane").renderer.enabled = true;
		GameObject.Find("AP_Plane").collider.enabled = true;
		GameObject.Find("AP_Plane").renderer.enabled = true;
		GameObject.Find("RTM_Plane").renderer.enabled = true;
		GameObject.Find("RTM_Plane").collider.enabled = true;
		GameObject.Find("Close_Plane").renderer.enabled = true;
		GameObject.Find("Close_Plane").collider.enabled = true;
		
		if(GameObject.Find("ResetButton")!=null)
		{GameObject.Find("ResetButton").renderer.enabled = true;
		 GameObject.Find("ResetButton").collider.enabled = true;
		}
		
		if (bookConfig.book_format_version >2)
			
		{GameObject.Find("Personalization_button").renderer.enabled = true;
			GameObject.Find("Personalization_button").collider.enabled = true;
		}
		
		GameObject go = GameObject.Find("Sample_text");
		if(go)
		{
			go.renderer.enabled = true;
		}
		
		if(m_bg_audio !=null)
			m_bg_audio.audio.Play();
		
	}

#endregion



#region//for book_config json load
        /// <summary>
        /// Reads the config text and passes it to parseJSON. isDone is true once the yield returns,
        /// so the text is parsed whether or not error is set.
        /// </summary>
        public IEnumerator loadJSONToString(string fileName) {
		
		
		WWW www = new WWW(fileName);
		
		yield return www;
		
		
		Debug.Log("HomePage::loadJSONToString() - ERROR:" + www.error + " SIZE: " + www.size);
            if (www.isDone) {
		
			
			string jsonString = www.text;
			
			Debug.Log("HomePage::loadJSONToString() - jsonString: " + jsonString);
			
			
                StartCoroutine(parseJSON(jsonString));
		
		}
		
		www.Dispose();
		www=null;
		Resources.UnloadUnusedAssets();
        }
	
	/// <summary>
	/// Polls every frame until the screen's width and height match the requested orientation. Any
	/// other orientation string never matches, so the loop keeps yielding.
	/// </summary>
	public IEnumerator waitScreenOrientationChange(string bookOrientation) {
		
		while(((bookOrientation == "landscape" && Screen.width > Screen.height) 
		       || (bookOrientation == "portrait" && Screen.width < Screen.height))==false)
		{
				
			yield return null;
		}
			
			// Then it yields until Time.frameCount advances, so the caller resumes at least one
			// frame after the size matched.
			int initial_frame_count = Time.frameCount;
			while(initial_frame_count == Time.frameCount)
			{
				yield return null;
			}
	}
	
	
	
	bool isScreenOrientationChangeDone;
        /// <summary>
        /// Builds BookConfig from the JSON and applies its orientation. It waits for PageFlipScript
        /// to signal that it has started waiting, then tells the client it can attach and has
        /// launched. Finally it waits for the screen to match and applies the orientation again.
        /// </summary>
        public IEnumerator parseJSON(string jsonString) {
		
		bookConfig = JsonMapper.ToObject<BookConfig>(jsonString);
		
		
		
		bookOrientation = bookConfig.book.screen_orientation;
		Debug.Log("HomePage::parseJSON() - ApplyBookOrientation [1nd Time]");
		PageFlipScript.ApplyBookOrientation(bookOrientation);
		
		// Blocks until PageFlipScript sets beganWaitingForOrientationChange, so the client calls
		// below come after that point.
		while(!PageFlipScript.beganWaitingForOrientationChange)
		{
			yield return null;
		}
		
		if(PageFlipScript.isLoadedFromUI && PageFlipScript.mBookEngineClient != null){
			PageFlipScript.mBookEngineClient.OnCanAttach();
			PageFlipScript.mBookEngineClient.OnLaunched();
		}
		
        Debug.Log("HomePage::parseJSON() - waitScreenOrientationChange [Start]");
		yield return StartCoroutine(waitScreenOrientationChange(bookOrientation));
        Debug.Log("HomePage::parseJSON() - waitScreenOrientationChange [End]");

        Debug.Log("HomePage::parseJSON() - ApplyBookOrientation [2nd Time -- WHY?]");
		PageFlipScript.ApplyBookOrientation(bookOrientation);
		
		yield return null;
        }

	#endregion
	
	
	
	
	/// <summary>
	/// Lifts the page by max_height above its current y and makes it visible. Update then slides it
	/// down to 0, and the buttons come back only when the slide ends.
	/// </summary>
	public void startAnimDown()
	{
		homepageobj.transform.position = new Vector3(homepageobj.transform.position.x, homepageobj.transform.position.y+max_height, homepageobj.transform.position.z);
		GameObject.Find("Home_Page").renderer.enabled = true;
		m_anim_state = AnimState.goDownAnim;
	}
	/// <summary>
	/// Hides the buttons first, keeping only the page image visible while Update slides it up.
	/// </summary>
	public void startAnimUp()
	{
		HomePGOActiveFalse();
		GameObject.Find("Home_Page").renderer.enabled = true;
		m_anim_state = AnimState.goUpAnim;
	}
	
	
	/// <summary>
	/// Downloads an image, applies it to the named object and places it. On a failed download the
	/// object is destroyed. The selector is placed at its own offset plus the
	/// customization_selector position, and only afterwards are its inner elements loaded, so
	/// personalizationSelectorPosition is already set when they are positioned.
	/// </summary>
	IEnumerator LoadTexturetoObject(string imagepath, string imageposition, string Gameobjecttoberendered)
	{
		
		Texture2D tempHome = null;
		string url = PageFlipScript.path + imagepath + string.Empty;
		
		// A 4x4 placeholder; LoadImageIntoTexture resizes it to the downloaded image.
		tempHome = new Texture2D(4, 4, TextureFormat.DXT5, false);		
		WWW www = new WWW(url);
		
		yield return www;
		if(www.error == null)
		{
			www.LoadImageIntoTexture(tempHome);
			// This field is shared by all element coroutines. No yield comes between this
			// assignment and the reads below, so each coroutine uses its own texture.
			HP_texture_Customization_Selector = tempHome;
		}
		else
		{
			Debug.Log(" URL Error :: "+www.error);
		}
		
		
		if(www.error == null)
		{
			
			GameObject.Find(Gameobjecttoberendered).renderer.material.mainTexture = HP_texture_Customization_Selector;
			GameObject.Find(Gameobjecttoberendered).renderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
			
			if(imageposition != null)
			{
				Position tempPosition = new Position(imageposition);
				Vector2 position = new Vector2(tempPosition.x, tempPosition.y);
				Vector2 Buttondimensions = new Vector2(HP_texture_Customization_Selector.width, HP_texture_Customization_Selector.height);
				if(Gameobjecttoberendered.Equals("Personalization_Selector"))
				{
					
					//Building the selector relative to the customization selector data.
					
					Position parent = new Position(bookConfig.book.customization_ui.customization_selector_ui.customization_selector.position);
					GameObjectExtensions.Posi(GameObject.Find(Gameobjecttoberendered), new Vector3(position.x + parent.x, position.y + parent.y, -1.5f), Buttondimensions, bookOrientation);
					personalizationSelectorPosition = new Vector2(position.x,position.y);
					// The rendered width comes from the renderer bounds after placement. Update
					// uses it to decide how far the selector slides.
					fPersonalizationSelectorWidth = -GameObject.Find(Gameobjecttoberendered).renderer.bounds.min.x + GameObject.Find(Gameobjecttoberendered).renderer.bounds.max.x;
					//place all the objects from the Inner contet of the selector
					LoadTexturetoPersonalizationObject(bookConfig.book.customization_ui.customization_selector_ui);
				}
				else
				{
					// Inner elements add up four offsets and sit at z -2.5. Example: element
					// (10,5), selector (100,0), content (2,2) and selection (3,3) give (115,10).
					Position parent = new Position(bookConfig.book.customization_ui.customization_selector_ui.content.position);
					Position temp = new Position(bookConfig.book.customization_ui.customization_selector_ui.content.customization_selection.position);
					
					position = new Vector2(position.x + personalizationSelectorPosition.x + parent.x + temp.x, position.y + personalizationSelectorPosition.y + parent.y + temp.y);
					
					GameObjectExtensions.Posi(GameObject.Find(Gameobjecttoberendered), new Vector3(position.x, position.y, -2.5f), Buttondimensions, bookOrientation);
				
				}
				
			}
		}
		else
		{
			Destroy(GameObject.Find(Gameobjecttoberendered));
		}
		
		www.Dispose();
		www=null;
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Starts the selector load chain only when the selector settings exist and name an image. The
	/// inner elements follow from LoadTexturetoObject.
	/// </summary>
	void InitPersonalizationSelector()
	{
		CustomizationSelectorUiSettings CustomizationSetting = bookConfig.book.customization_ui.customization_selector_ui;
		
		if(bookConfig.book.customization_ui.customization_selector_ui != null)
		{
			if(CustomizationSetting.customization_selector.image != null)
			{
				StartCoroutine(LoadTexturetoObject(CustomizationSetting.customization_selector.image, CustomizationSetting.position, "Personalization_Selector"));
			}
			
		}
	}
	
	/// <summary>
	/// Starts one download per inner element that names an image. Elements without an image are
	/// neither textured nor placed.
	/// </summary>
	void LoadTexturetoPersonalizationObject(CustomizationSelectorUiSettings CustomizationSetting)
	{
		CustomizationUiImage customizationUiImage = CustomizationSetting.content.customization_selection.background_image;
		
		
		
		if(customizationUiImage.image != null)
		{
			StartCoroutine(LoadTexturetoObject(customizationUiImage.image, customizationUiImage.position, "Personalization_Selector_BG"));
		}
		
		if(CustomizationSetting.content.customization_selection.customization_button.image != null)
		{
			StartCoroutine(LoadTexturetoObject(CustomizationSetting.content.customization_selection.customization_button.image, CustomizationSetting.content.customization_selection.customization_button.position, "Personalization_Selector_Button"));
		}
		
		if(CustomizationSetting.content.customization_selection.audio_custom_button.selected_image != null)
		{
			StartCoroutine(LoadTexturetoObject(CustomizationSetting.content.customization_selection.audio_custom_button.selected_image, CustomizationSetting.content.customization_selection.audio_custom_button.position, "Personalization_Selector_Audio_Custom"));
		}
		if(CustomizationSetting.content.customization_selection.audio_default_button.selected_image != null)
		{
			StartCoroutine(LoadTexturetoObject(CustomizationSetting.content.customization_selection.audio_default_button.selected_image, CustomizationSetting.content.customization_selection.audio_default_button.position, "Personalization_Selector_Audio_Default"));
		}
		
		if(CustomizationSetting.content.customization_selection.text_custom_button.selected_image != null)
		{
			StartCoroutine(LoadTexturetoObject(CustomizationSetting.content.customization_selection.text_custom_button.selected_image, CustomizationSetting.content.customization_selection.text_custom_button.position, "Personalization_Selector_Text_Custom"));
		}
		
		if(CustomizationSetting.content.customization_selection.text_default_button.selected_image != null)
		{
			StartCoroutine(LoadTexturetoObject(CustomizationSetting.content.customization_selection.text_default_button.selected_image, CustomizationSetting.content.customization_selection.text_default_button.position, "Personalization_Selector_Text_Default"));
		}
	
	}
	
	TouchScreenKeyboard mTitleKeyboard = null;
	string mTitleText = "Enter Title Here";
	
}
