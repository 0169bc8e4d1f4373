/*
 * Persistent navigation dock for the book: page-turn buttons, an audio toggle, a pop-out pair of
 * language toggles and a row of page indicator toggles. Awake keeps a single instance alive across
 * scene loads, finds the buttons by name and loads the indicator prefab asynchronously. Once the
 * prefab arrives, it builds one indicator per page after the first. Button and toggle events
 * update PageManager, notify LittleMermaidScene or the language listeners, and change scenes
 * through MoveToPage. Update advances two animations: _dockAnim fades the dock, and
 * _languageButtonAnim slides and scales the language toggles, which collapse by themselves after
 * five seconds open.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid{
public class DalviZaLittleMermaid_NavigationButton : AUListenableMonoBehaviour<AULanguageChangeListener>, AUButtonListener, AUToggleButtonListener, AUBasicAnimListener, AUTouchListener {
	/// <summary>
	/// Seconds taken by both the dock fade and the language pop-out.
	/// </summary>
	private const float _duration = 0.5f;
	/// <summary>
	/// Seconds the language toggles stay open, counted from _showingStartTime, before Update
	/// collapses them.
	/// </summary>
	private const float _hideDuration = 5.0f;
	//pageButton
	// left buttons
	private AUButton _bigLeftButton;
	private AUButton _smallLeftButton;
	// right buttons
	private AUButton _bigRightButton;
	private AUButton _smallRightButton;
	private AUButton _languageButton;
	private AUToggleButton _audioToggle;
	private AUToggleButton _chineseToggle;
	private AUToggleButton _englishToggle;
	private UnityEngine.Object _page_indicator_prefab;
	private GameObject _page_indicator_root;
	private AULayer _page_indicator_root_layer;
	private List<AUToggleButton> _page_indicators = new List<AUToggleButton>();
	private List<AULayer> _page_indicator_layers = new List<AULayer>();
	private AULayer _root_layer;
	private AUBasicAnim<float> _dockAnim = new AUBasicAnim<float>();
	private float _showingStartTime;
	private float _touchBeginTime;
	//language
	private Vector3 _toggleButtonOrigin = new Vector3(104, 37.5f, -5);
	private Vector3 _chineseButtonPos = new Vector3(120.5f, 58.5f, -2);
	private Vector3 _englishButtonPos = new Vector3(86, 58.5f, -3);
	private AUBasicAnim<float> _languageButtonAnim = new AUBasicAnim<float>();
	/// <summary>
	/// Single instance set in Awake and returned by GetInstance.
	/// </summary>
	private static DalviZaLittleMermaid_NavigationButton _instance = null;
	
	/// <summary>
	/// Activates the language toggles and marks the one matching PageManager's language; Start runs
	/// after Awake has found them.
	/// </summary>
	void Start() {
		
		EnableToggleButtons(true);
		GetLanguageVersion();	
	}
	
	void ResetLanguageToggleButtons() {
		_chineseToggle.isOn = false;
		_englishToggle.isOn = false;
	}
	
	/// <summary>
	/// Turns on at most one toggle; a language other than CHINESE or ENGLISH leaves both off.
	/// </summary>
	void GetLanguageVersion() {
		ResetLanguageToggleButtons();
		switch (PageManager.Instance.languageVersion) {
			case PageManager.LanguageVersion.CHINESE :
				_chineseToggle.isOn = true;
				break;
			case PageManager.LanguageVersion.ENGLISH :
				_englishToggle.isOn = true;
				break;
		}
	}

	void ResetPageToggleButtons(){
		for (int i = 0; i < _page_indicators.Count; i++)
        {
          _page_indicators[i].isOn = false;
        }
	}
	/// <summary>
	/// One indicator per page except the first, so indicator i stands for page i+1. Indicators are
	/// spaced 40 apart and centred on x=424 with integer arithmetic. For example, 11 pages give
	/// count 10 and start_x = 424 - 200 = 224, placing indicators at 224, 264 and so on up to 584.
	/// </summary>
	void InitPageIndicators() {
        int count = PageManager.Instance.bookConfig.book.pages.Count - 1;
        float start_x = (424 - 40 * count / 2);
        for (int i = 0; i < count; i++) {
			GameObject gameObject = (GameObject)Instantiate(_page_indicator_prefab);
			gameObject.transform.parent = _page_indicator_root.transform;
          gameObject.transform.localPosition = new Vector3(start_x, 30, -1);
            start_x += 40;
			
			AUToggleButton toggleButton = gameObject.GetComponent<AUToggleButton>();
			toggleButton.AddListener(this);
			_page_indicators.Add(toggleButton);
			
	        AULayer layer = gameObject.GetComponent<AULayer>();
	        layer.parent = _page_indicator_root_layer;
	        _page_indicator_layers.Add(layer);
        }
        
        Debug.Log("LittleMermaidScene.currentLevelName: " + AUScene.currentLevelName);
        int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
        setupCurrentPage(current_page_index);

        // The dock animation drives the opacity of the root layer and every indicator layer
        // together, from 0 (hidden) to 1 (shown).
        _dockAnim.duration = _duration;
        _dockAnim.AddTarget(delegate(float val) {
          _root_layer.opacity = val;
          for (int i = 0; i < _page_indicator_layers.Count; i++)
          {
            _page_indicator_layers[i].opacity = val;
          }
        });
	}

	void Awake() {
		// A second copy arriving with a new scene destroys its own GameObject and skips setup, so
		// only the first instance persists.
		if(_instance != null && _instance != this)
		{
			Destroy(this.gameObject);
			return;
		}
		
		_instance = this;
		DontDestroyOnLoad(this.gameObject);
		
		_root_layer = this.GetComponent<AULayer>();
		_page_indicator_root = GameObject.Find("_08_page_indicators");
		_page_indicator_root_layer = _page_indicator_root.GetComponent<AULayer>();
		// Indicators are built only after the prefab loads. Until then _page_indicators is empty,
		// and setupCurrentPage ignores every index.
		AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "DalviZaLittleMermaid_NavigationButton_page_indicator_prefab", (UnityEngine.Object val) => {
			_page_indicator_prefab = val;
          InitPageIndicators();
          
        });
		
		
		// left buttons
		_bigLeftButton = GameObject.Find("_04_bigleft_button").GetComponent<AUButton>();
		_smallLeftButton = GameObject.Find("_05_smallleft_button").GetComponent<AUButton>();
		// right buttons
		_bigRightButton = GameObject.Find("_06_bigright_button").GetComponent<AUButton>();
		_smallRightButton = GameObject.Find("_07_smallright_button").GetComponent<AUButton>();
		_languageButton = GameObject.Find("_09_language_button").GetComponent<AUButton>();
		_chineseToggle = GameObject.Find("_02_chinese_button").GetComponent<AUToggleButton>();
		_englishToggle = GameObject.Find("_03_english_button").GetComponent<AUToggleButton>();
		_audioToggle = GameObject.Find("_01_audio_button").GetComponent<AUToggleButton>();
		
		// At val 0 both toggles sit on _toggleButtonOrigin at zero scale, and at 1 they reach
		// their own positions at full scale. For example, val 0.5 puts the Chinese toggle at
		// (112.25, 48) with scale 0.5.
		_languageButtonAnim.AddTarget(delegate(float val) {
        _chineseToggle.transform.localPosition = new Vector3(Mathf.Lerp(_toggleButtonOrigin.x,_chineseButtonPos.x,val),
															Mathf.Lerp(_toggleButtonOrigin.y,_chineseButtonPos.y,val),
															_chineseToggle.transform.localPosition.z);
        _chineseToggle.transform.localScale = new Vector3(val,val,1);
	        _englishToggle.transform.localPosition = new Vector3(Mathf.Lerp(_toggleButtonOrigin.x,_englishButtonPos.x,val),
															Mathf.Lerp(_toggleButtonOrigin.y,_englishButtonPos.y,val),
															_englishToggle.transform.localPosition.z);
	       _englishToggle.transform.localScale = new Vector3(val,val,1);
		});
	}
	
	void Update() {
		if (_dockAnim.isPlaying) {
			_dockAnim.Update();
		}
		if (_languageButtonAnim.isPlaying) {
			_languageButtonAnim.Update();
		}
		
		// Checked only while no animation runs. Toggles at full scale that have been open for
		// _hideDuration seconds collapse; choosing a language resets _showingStartTime, which
		// keeps them open longer.
		if (!_languageButtonAnim.isPlaying && !_dockAnim.isPlaying) {
	      	if (_chineseToggle.transform.localScale.x == 1 && Time.time - _showingStartTime >= _hideDuration) {
	        	hideLanguage();
	      	}
    	}
	}
	
	public static DalviZaLittleMermaid_NavigationButton GetInstance() {
		return _instance;
  	}
	
	/// <summary>
	/// Ignored while a fade is running. Removing this listener before adding it keeps it registered
	/// once, however often show and hide are called.
	/// </summary>
	public void show() {
		if (_dockAnim.isPlaying) return;
		
		GetLanguageVersion();
		
		_dockAnim.RemoveListener(this);
	    _dockAnim.AddListener(this);
		_dockAnim.fromValue = 0F;
		_dockAnim.toValue = 1F;
		_dockAnim.Play(true);
	}
	
	void EnableToggleButtons(bool active){
		_chineseToggle.gameObject.SetActive(active);
		_englishToggle.gameObject.SetActive(active);
	}
	
	public void hide() {		
		if (_dockAnim.isPlaying) return;
		
		_dockAnim.RemoveListener(this);
	    _dockAnim.AddListener(this);
		_dockAnim.fromValue = 1F;
		_dockAnim.toValue = 0F;
		_dockAnim.Play(true);
	}	
	
	/// <summary>
	/// Collapses the language toggles to the origin at zero scale, the state OnButtonUp requires
	/// before it will open them again.
	/// </summary>
	void InitLanguageButtons(){
		_chineseToggle.transform.localPosition = new Vector3(_toggleButtonOrigin.x,_toggleButtonOrigin.y,_chineseToggle.transform.localPosition.z);
		_chineseToggle.transform.localScale = new Vector3(0,0,1);
		_englishToggle.transform.localPosition = new Vector3(_toggleButtonOrigin.x,_toggleButtonOrigin.y,_chineseToggle.transform.localPosition.z);
	       _englishToggle.transform.localScale = new Vector3(0,0,1);
		
	}
	/// <summary>
	/// Each Init...PageButtons method sets the active state of every dock button for one page
	/// layout and then collapses the language toggles; the cover layout hides all the buttons and
	/// the indicator row.
	/// </summary>
	public void InitCoverPageButtons() {
		//pageButton
		_audioToggle.gameObject.SetActive(false);
		_smallLeftButton.gameObject.SetActive(false);
		_bigLeftButton.gameObject.SetActive(false);
		_smallRightButton.gameObject.SetActive(false);
		_bigRightButton.gameObject.SetActive(false);
		_page_indicator_root.gameObject.SetActive(false);
		_languageButton.gameObject.SetActive(false);
		_bigRightButton.GetComponent<AULayer>().swallowsTouches = false;
		//language
		InitLanguageButtons();
	}

 	public void InitLeftPageButtons() {
	   //pageButton
       _audioToggle.gameObject.SetActive(true);
       _smallLeftButton.gameObject.SetActive(false);
       _bigLeftButton.gameObject.SetActive(true);
       _smallRightButton.gameObject.SetActive(true);
       _bigRightButton.gameObject.SetActive(false);
       _page_indicator_root.gameObject.SetActive(true);
       _bigRightButton.GetComponent<AULayer>().swallowsTouches = true;
	   _languageButton.gameObject.SetActive(true);
		//language
		InitLanguageButtons();
    }

    public void InitRightPageButtons() {
		//pageButton
        _audioToggle.gameObject.SetActive(true);
        _smallLeftButton.gameObject.SetActive(true);
        _bigLeftButton.gameObject.SetActive(false);
        _smallRightButton.gameObject.SetActive(false);
        _bigRightButton.gameObject.SetActive(true);
        _page_indicator_root.gameObject.SetActive(true);
        _bigRightButton.GetComponent<AULayer>().swallowsTouches = true;
        _languageButton.gameObject.SetActive(true);
        //language
		InitLanguageButtons();		
    }

	/// <summary>
	/// The subscription layout keeps the big page buttons and the indicators but hides audio, the
	/// small buttons and the language button.
	/// </summary>
	public void InitSubscriptionPageButtons() {
		//pageButton
		_audioToggle.gameObject.SetActive(false);
		_smallLeftButton.gameObject.SetActive(false);
		_bigLeftButton.gameObject.SetActive(true);
		_smallRightButton.gameObject.SetActive(false);
		_bigRightButton.gameObject.SetActive(true);
		_page_indicator_root.gameObject.SetActive(true);
		_languageButton.gameObject.SetActive(false);
		//language
		InitLanguageButtons();
	}
	
	public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {	    
		return false;
	}
	
	public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {	    
		return false;
	}
	
	public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {	    
		return false;
	}
	
	public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
	}
	
	/// <summary>
	/// Presses are dropped while the dock fades or when the button is inactive in the hierarchy.
	/// Small buttons switch LittleMermaidScene to phase 1 or 0. Big buttons hide the dock and move
	/// to the previous or next page. The language button opens the toggles only when they are fully
	/// collapsed.
	/// </summary>
	public void OnButtonUp(AUButton button) {
		if (_dockAnim.isPlaying || !button.gameObject.activeInHierarchy) return;
		
		PageManager.Instance.OnUserActivity();
		
		//page
		if (button == _smallRightButton) {
			hide();
			LittleMermaidScene.OnPhaseChanged(1);
		} else if (button == _smallLeftButton) {
			hide();
			LittleMermaidScene.OnPhaseChanged(0);
		} else if (button == _bigLeftButton) {
			hide();
			int prevPageIndex = PageManager.Instance.IndexOfPage(PageManager.Instance.previousPage);
			MoveToPage(prevPageIndex, false);
		} else if (button == _bigRightButton) {
			hide();
			int nextPageIndex = PageManager.Instance.IndexOfPage(PageManager.Instance.nextPage);
			MoveToPage(nextPageIndex, true);
		} else if (button == _languageButton) {
			if (_languageButtonAnim.isPlaying)
				return ;
		
			if (_chineseToggle.transform.localScale.x == 0) 
				showLanguage();
		}
	}
	
	void showLanguage() {
		_showingStartTime = Time.time;
		
		_languageButtonAnim.duration = _duration;
	    _languageButtonAnim.fromValue = 0F;
	    _languageButtonAnim.toValue = 1;
		_languageButtonAnim.easingFunc = AUBasicAnim.EaseOut;
	    _languageButtonAnim.Play(true);
	}
		
	void hideLanguage() {
		_languageButtonAnim.duration = _duration;
	    _languageButtonAnim.fromValue = 1f;
	    _languageButtonAnim.toValue = 0F;
		_languageButtonAnim.easingFunc = AUBasicAnim.EaseIn;
	    _languageButtonAnim.Play(true);
	}
	
	public void OnButtonDown(AUButton button) {
	}
	
	void ToggleAudio(bool on) {
    	PageManager.Instance.isAudioOn = on;
    	LittleMermaidScene.OnSoundChanged(on);
   	}
	
  	public void OnButtonToggled(AUToggleButton button) {
	    PageManager.Instance.OnUserActivity();
	    if (button == _audioToggle) {
	      	ToggleAudio(_audioToggle.isOn);
	    	return;
	    }
	    
	    // The language toggles act as a radio pair: both are cleared, the pressed one is turned
	    // back on, and listeners hear only of a real change of language.
	    if (button == _chineseToggle || button == _englishToggle) {
		    _showingStartTime = Time.time;
		    ResetLanguageToggleButtons();
		    PageManager.LanguageVersion oldLanguageVersion = PageManager.Instance.languageVersion;
		    if (button == _chineseToggle) {
		      _chineseToggle.isOn = true;
		      PageManager.Instance.languageVersion = PageManager.LanguageVersion.CHINESE;
		    } else if (button == _englishToggle) {
		      _englishToggle.isOn = true;
		      PageManager.Instance.languageVersion = PageManager.LanguageVersion.ENGLISH;
		      		
		    }
			
		    if (oldLanguageVersion != PageManager.Instance.languageVersion) {
		      foreach (AULanguageChangeListener listener in listeners) {
		        listener.OnLanguageChanged(PageManager.Instance.languageVersion);
		      }
		    }  
	    
	    	return;
	    }
	    
	    //page button
	    ResetPageToggleButtons();
	    int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
	    
	    button.isOn = true;
	    int target_page_index = _page_indicators.IndexOf(button) + 1;
	    
	    if (target_page_index > current_page_index) MoveToPage(target_page_index, true);
	    else if (target_page_index < current_page_index) MoveToPage(target_page_index, false);

	}
	
	void OnLevelWasLoaded(int level) {
    	int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
    	setupCurrentPage(current_page_index);
  	}
	
	public void ResetButtons() {
    	int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
    	// The layout is chosen by page index. The cover gets the cover layout, the subscription
    	// and promo pages share the subscription layout, and every other page gets the left
    	// layout.
    	if (current_page_index == PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page00")) {
      		InitCoverPageButtons();
    	} else if (current_page_index == PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Subscription")||current_page_index == PageManager.Instance.IndexOfPage("DalviZaLMPromoPage")) {
      		InitSubscriptionPageButtons();
    	} else {
      		InitLeftPageButtons();
    	}
  	}
	
	void setupCurrentPage(int current_page_index) {
    	
    	
    	// Index 0 and indexes past the last indicator have no indicator, so the current marks stay
    	// as they are. For page 3, indicator 2 is turned on and all others off.
    	if (current_page_index <= 0 || current_page_index > _page_indicators.Count) return;
    
    	for (int i = 0; i < _page_indicators.Count; i++) {
      		_page_indicators[i].isOn = false;
    	}
    	
    	_page_indicators[current_page_index - 1].isOn = true;
    	
  	}

	void restoreCurrentPage(int current_page_index) {
    	setupCurrentPage(current_page_index);
    	hide();
  	}
	
  	public void OnBasicAnimEnded(AUBasicAnim anim) {
  	}
	
	IEnumerator ExecuteActionAfterDelay(float delay_duration, System.Action<UnityEngine.Object> callback) {
    	yield return new WaitForSeconds(delay_duration);
    	callback.Invoke(null);
  	}
	
	/// <summary>
	/// Records the page as read, marks its indicator, fades the dock out and changes scene, using
	/// the next or previous transition style according to is_next_page.
	/// </summary>
	void MoveToPage(int page_index, bool is_next_page) {
    	PageManager.Instance.OnPageRead(page_index);
    	restoreCurrentPage(page_index);

    	AUScene.ChangeScene(PageManager.Instance.bookConfig.book.pages[page_index].id, is_next_page ? PageManager.Instance.nextPageTransitionStyle : PageManager.Instance.prevPageTransitionStyle);
  	}
  	
  	/// <summary>
  	/// Same as MoveToPage except that the dock is not faded out.
  	/// </summary>
  	public void CoverPageMoveToPage(int page_index, bool is_next_page) {
    	PageManager.Instance.OnPageRead(page_index);
    	setupCurrentPage(page_index);

    	AUScene.ChangeScene(PageManager.Instance.bookConfig.book.pages[page_index].id, is_next_page ? PageManager.Instance.nextPageTransitionStyle : PageManager.Instance.prevPageTransitionStyle);
  	}


}
}
