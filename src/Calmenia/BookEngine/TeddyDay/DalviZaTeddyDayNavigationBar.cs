/*
 * Runs a persistent navigation dock: a thumbnail strip that slides up, a Pages button,
 * previous/next buttons and four language toggles. Awake keeps a single instance across scene
 * loads, destroying later duplicates, and caches the scene objects. Start sizes the strip from the
 * page count and handles the sample-version thumbnail. Showing chains two animations: _dockAnim
 * raises the panel from _hidePos to _showPos, and its end starts _languageButtonAnim, which fans
 * out the toggles. Hiding plays the toggle animation in reverse and then lowers the dock, and
 * Update hides the dock on its own after _hideDuration idle seconds. Thumbnail taps and prev/next
 * presses go through MoveToPage, and toggle presses notify the registered language listeners.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyDay
{
	public class DalviZaTeddyDayNavigationBar : AUListenableMonoBehaviour<TeddyDayLanguageChangeListener>, AUBasicAnimListener, 
		AUButtonListener, AUToggleButtonListener, AUTouchListener
	{
		const float _duration = 0.5f;
		const float _hideDuration = 5.0f;
		private const float _touchDuration = 0.5f;
		private const float _touchMaxDisplacement = 3.0f;
		/// <summary>
		/// These are the resting y-centers of the content background. show and hide compare against
		/// them exactly, so they act only when the dock rests at one of these ends.
		/// </summary>
		private const float _showPos = 113.5f;
		private const float _hidePos = -40.5f;
		/// <summary>
		/// Matches the scene objects "Thumbnail Pg01" to "Thumbnail Pg13".
		/// </summary>
		const int TOTAL_NUMBER_OF_PAGES = 13;
		/// <summary>
		/// -1 means no finger is tracked, and touch handling follows only the first finger.
		/// </summary>
		private int _fingerId = -1;
		private AUBasicAnim<float> _dockAnim = new AUBasicAnim<float>();
		private float _posy;
		private AUBasicAnim<float> _languageButtonAnim = new AUBasicAnim<float>();
		/// <summary>
		/// The auto-hide countdown runs from this time. It is set when the dock reaches _showPos
		/// and again on each touch of the strip while the dock is shown.
		/// </summary>
		private float _showingStartTime;
		/// <summary>
		/// The toggles animate from this shared origin out to their own positions below, and each
		/// toggle keeps its current z.
		/// </summary>
		Vector3 _toggleButtonOrigin = new Vector3(45f, 186f, 0f);
		Vector3 _chineseButtonPos = new Vector3(71f, 242.5f, -1f);
		Vector3 _englishButtonPos = new Vector3(28.5f, 248f, -2f);
		Vector3 _germanButtonPos = new Vector3(103f, 214f, -3f);
		Vector3 _thaiButtonPos = new Vector3(110f, 174.5f, -4f);
		/// <summary>
		/// Start position, largest displacement and start time of the current touch, used to tell a
		/// tap from a drag.
		/// </summary>
		private float _touchBeginPosX;
		private float _touchDisplacement;
		private float _touchBeginTime;
		private AULayer _contentBg;
		private AULayer _contentLayer;
		private AUSprite _currentSprite, _touchedSprite;
		private AUSprite _highlightSprite;
		private AUButton _pagesButton, _previousButton, _nextButton;
		private AUToggleButton _chineseToggle, _englishToggle, _germanToggle, _thaiToggle;
		private AudioSource _audioSource;
		private List<GameObject> _thumbnails = new List<GameObject>();
		private GameObject _sample_thumbnail;
		/// <summary>
		/// Leftmost allowed strip position: minus the strip width plus the 1024-wide view, so the
		/// strip's right edge never enters the view.
		/// </summary>
		private float _min_x;
		/// <summary>
		/// Exposed through the enabled property below. That property hides Behaviour.enabled, so
		/// setting it only flips this flag and the component keeps updating.
		/// </summary>
		private bool _enabled;
		private bool _languageButtonTargetAdded;

		private void Start(){
			// The toggles stay inactive until the dock finishes sliding in; OnBasicAnimEnded turns
			// them on.
			EnableToggleButtons(false);
			GetLanguageVersion();
			_enabled = true;
			
			_dockAnim.duration = _duration;
			// The animation writes only _posy; Update copies it into the background center each
			// frame.
			_dockAnim.AddTarget(delegate(float val) {
				_posy = val;
			});
			
			// setup page thumbnails
			for (int i=1; i<=TOTAL_NUMBER_OF_PAGES; i++){
				// "{0:00}" pads to two digits, so i = 1 gives "Thumbnail Pg01".
				string page_str = "Thumbnail Pg" + string.Format("{0:00}", i);
				_thumbnails.Add(GameObject.Find(page_str));
			}
			_sample_thumbnail = GameObject.Find("Thumbnail Pg_sample");
			// In the sample version the last configured page is shown by the sample thumbnail.
			// With 5 pages, indices 4 to 12 (Pg05 to Pg13) are hidden and the sample is placed at
			// x = 11 + 4 * 175 = 711.
			if(PageManager.Instance.isSampleVersion()){
				for(int j = PageManager.Instance.bookConfig.book.pages.Count-1; j < TOTAL_NUMBER_OF_PAGES; j++){
					_thumbnails[j].SetActive(false);
				}
				_sample_thumbnail.transform.localPosition = new Vector3(11 + (PageManager.Instance.bookConfig.book.pages.Count-1) * 175f , _sample_thumbnail.transform.localPosition.y, _sample_thumbnail.transform.localPosition.z);
			}
			else{
				_sample_thumbnail.SetActive(false);
			}
						
			// Each thumbnail slot is 175 wide plus an 11 margin. For 13 pages the width is 2286
			// and _min_x is -2286 + 1024 = -1262.
			_contentLayer.size = new Vector2(PageManager.Instance.bookConfig.book.pages.Count * 175f + 11, _contentLayer.size.y);
			_min_x = -_contentLayer.size.x + 1024f;
			
			int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
			setupCurrentPage(current_page_index);
		}
		
		private void ResetToggleButtons(){
			_chineseToggle.isOn = false;
			_englishToggle.isOn = false;
			_germanToggle.isOn = false;
			_thaiToggle.isOn = false;
		}
		
		/// <summary>
		/// Clears all toggles and then turns on the one for PageManager's current language; any
		/// other language value leaves all four off.
		/// </summary>
		private void GetLanguageVersion(){
			ResetToggleButtons();
			switch(PageManager.Instance.languageVersion){
				case PageManager.LanguageVersion.CHINESE:
					_chineseToggle.isOn = true;
					break;
				
				case PageManager.LanguageVersion.ENGLISH:
					_englishToggle.isOn = true;
					break;
				
				case PageManager.LanguageVersion.GERMAN:
					_germanToggle.isOn = true;
					break;
					
				case PageManager.LanguageVersion.THAI:
					_thaiToggle.isOn = true;
					break;
			}
		}
		
		private static DalviZaTeddyDayNavigationBar _instance = null;
		
		/// <summary>
		/// A duplicate from a later scene destroys itself before caching anything, so the first
		/// instance keeps its references. Awake fills the fields that Start then uses.
		/// </summary>
		void Awake ()
		{
			if(_instance != null && _instance != this){
				UnityEngine.Object.Destroy(this.gameObject);
				return;
			}

			_instance = this;
			
			UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
			
			_highlightSprite = GameObject.Find("highlight_pg").GetComponent<AUSprite>();
			_contentBg = GameObject.Find("6_Content Bg").GetComponent<AULayer>();
			_contentLayer = GameObject.Find("Content Layer").GetComponent<AULayer>();
			_pagesButton = GameObject.Find("Button Pages").GetComponent<AUButton>();
			_previousButton = GameObject.Find("5_Prev_Button").GetComponent<AUButton>();
			_nextButton = GameObject.Find("4_Next_Button").GetComponent<AUButton>();
			_chineseToggle = GameObject.Find("0_Chinese_Button").GetComponent<AUToggleButton>();
			_englishToggle = GameObject.Find("1_English_Button").GetComponent<AUToggleButton>();
			_germanToggle = GameObject.Find("2_German_Button").GetComponent<AUToggleButton>();
			_thaiToggle = GameObject.Find("3_Thai_Button").GetComponent<AUToggleButton>();
		}
		
		void Update ()
		{
			if(_dockAnim.isPlaying){
				_dockAnim.Update();
				_contentBg.center = new Vector2(_contentBg.center.x, _posy);
				
				// This records the moment the slide-in lands on _showPos; the auto-hide check
				// below counts from it.
				if(_contentBg.center.y == _showPos){
					_showingStartTime = Time.time;	
				}
			}
			
			// Auto-hide fires only while the dock rests fully shown with neither animation
			// running.
			if(_contentBg.center.y == _showPos && !_languageButtonAnim.isPlaying && !_dockAnim.isPlaying
				&& (Time.time - _showingStartTime) >= _hideDuration){
				
				hide();
			}
			
			_languageButtonAnim.Update();
		}
		
		public static DalviZaTeddyDayNavigationBar GetInstance(){
			return _instance;
		}
		
		/// <summary>
		/// Shows only from the fully hidden resting state, and first syncs the toggles with the
		/// current language.
		/// </summary>
		public void show(){
			if(_dockAnim.isPlaying || _contentBg.center.y != _hidePos){
				return;
			}
			
			GetLanguageVersion();
			
			// Removing before adding keeps a single registration of this listener across repeated
			// shows, so OnBasicAnimEnded runs at the end of the slide-in.
			_dockAnim.RemoveListener(this);
			_dockAnim.AddListener(this);
			_dockAnim.fromValue = _hidePos;
			_dockAnim.toValue = _showPos;
			_dockAnim.Play(true);
		}
		
		private void EnableToggleButtons(bool active){
			_chineseToggle.gameObject.SetActive(active);
			_englishToggle.gameObject.SetActive(active);
			_germanToggle.gameObject.SetActive(active);
			_thaiToggle.gameObject.SetActive(active);
		}
		
		/// <summary>
		/// Stops both animations, drops the dock to the hidden position, and collapses every toggle
		/// onto the origin at zero scale.
		/// </summary>
		public void SetInitPosition(){
			Debug.Log("call SetInitPosition");
			_languageButtonAnim.Stop();
			_dockAnim.Stop();
			
			_contentBg.center = new Vector2(_contentBg.center.x, _hidePos);
			
			_chineseToggle.transform.localPosition = new Vector3(_toggleButtonOrigin.x, _toggleButtonOrigin.y, _chineseToggle.transform.localPosition.z);
			_chineseToggle.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
			_englishToggle.transform.localPosition = new Vector3(_toggleButtonOrigin.x, _toggleButtonOrigin.y, _chineseToggle.transform.localPosition.z);
			_englishToggle.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
			_germanToggle.transform.localPosition = new Vector3(_toggleButtonOrigin.x, _toggleButtonOrigin.y, _chineseToggle.transform.localPosition.z);
			_germanToggle.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
			_thaiToggle.transform.localPosition = new Vector3(_toggleButtonOrigin.x, _toggleButtonOrigin.y, _chineseToggle.transform.localPosition.z);
			_thaiToggle.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
		}
		
		/// <summary>
		/// Does not move the dock directly. It folds the toggles in (1 to 0), and the end of that
		/// animation starts the slide-down in OnBasicAnimEnded.
		/// </summary>
		public void hide(){
			if(_dockAnim.isPlaying || _contentBg.center.y != _showPos){
				return;
			}
			
			_languageButtonAnim.RemoveListener(this);
			_languageButtonAnim.duration = _duration;
			_languageButtonAnim.fromValue = 1.0f;
			_languageButtonAnim.toValue = 0.0f;
			_languageButtonAnim.easingFunc = AUBasicAnim.EaseIn;
			_languageButtonAnim.Play(true);
			_languageButtonAnim.AddListener(this);
		}
		
		/// <summary>
		/// Starts tracking only when no finger is tracked and input is enabled, and only for
		/// touches on the strip. Every handler here returns false.
		/// </summary>
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt){
			if(_fingerId != -1){
				return false;
			}
			
			if(!_enabled){
				return false;
			}
			
			if(layer == _contentLayer){
				_touchBeginPosX = _contentLayer.position.x;
				_touchDisplacement = 0.0f;
				_touchBeginTime = Time.time;
				_fingerId = evt.fingerId;
				
				if(_contentBg.center.y == _showPos){
					_showingStartTime = Time.time;	
				}
						
			}
			
			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt){
			if(evt.fingerId != _fingerId){
				return false;	
			}
			
			if(layer == _contentLayer){
				// Measures how far the strip itself has scrolled since the touch began, keeping
				// the largest value seen.
				_touchDisplacement = Mathf.Max(_touchDisplacement, Mathf.Abs(_contentLayer.position.x - _touchBeginPosX));
			}
			
			return false;	
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt){
			if(evt.fingerId != _fingerId){
				return false;	
			}
			
			Debug.Log("OnLayerTouchEnded: " + _touchDisplacement + ", " + _touchMaxDisplacement);
			
			// A tap must move the strip at most 3 units within 0.5 s. A touch that scrolled 2
			// units in 0.3 s counts as a tap; one that scrolled 10 units is a drag and is ignored.
			if(_touchDisplacement <= _touchMaxDisplacement && Time.time - _touchBeginTime <= _touchDuration){
				//check if click sample thumbnail
				if(_sample_thumbnail.activeSelf && layer.name.Equals("Thumbnail Pg_sample")){
					Debug.Log("click sample");
					_touchedSprite = layer.GetComponent<AUSprite>();
					MoveToPage(PageManager.Instance.bookConfig.book.pages.Count-1, true);
				}
				else{
					// i from 0 to 12 matches "Thumbnail Pg01" to "Pg13". Pages after the current
					// one use the next transition, earlier ones the previous transition, and
					// tapping the current page does nothing.
					for (int i = 0; i <= 12; i++){
						string thumb_header = "Thumbnail Pg" + string.Format("{0:00}", i + 1);
						if(layer.name.Equals(thumb_header)){
							_touchedSprite = layer.GetComponent<AUSprite>();
							int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
							Debug.Log("click " + thumb_header);
							if(i > current_page_index){
								MoveToPage(i, true);
							}
							else if(i < current_page_index){
								MoveToPage(i, false);
							}
							break;
						}
					}
				}
			}
			
			// Cleared on every end of the tracked finger, tap or not, so the next touch can be
			// tracked.
			_fingerId = -1;
			
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt){
			if(evt.fingerId == _fingerId){
				_fingerId = -1;
			}
		}

		/// <summary>
		/// Ignored while the dock is animating, when the button is inactive, or while navigation is
		/// disabled after a page move.
		/// </summary>
		public void OnButtonUp (AUButton button)
		{
			if(_dockAnim.isPlaying){
				return;
			}
			
			if(button.gameObject.activeInHierarchy == false || !_enabled){
				return;
			}
			
			PageManager.Instance.OnUserActivity();
			
			if(button == _pagesButton){
				if(_contentBg.center.y == _showPos){
					hide();
				}
				else{
					show();
				}
			}
			else if(button == _nextButton){
				// PageManager supplies the neighbouring page's id, which IndexOfPage turns into an
				// index for MoveToPage.
				int next_page_index = PageManager.Instance.IndexOfPage(PageManager.Instance.nextPage);
				MoveToPage(next_page_index, true);
			}
			else if(button == _previousButton){
				int prev_page_index = PageManager.Instance.IndexOfPage(PageManager.Instance.previousPage);
				MoveToPage(prev_page_index, false);
			}
		}
		
		public void OnButtonDown(AUButton button){
		}
		
		/// <summary>
		/// Clears all toggles and turns on only the pressed one, so one stays on. Listeners are
		/// told only when the language actually changed.
		/// </summary>
		public void OnButtonToggled(AUToggleButton button){
			if(!button.gameObject.activeSelf){
				return;	
			}
			
			ResetToggleButtons();
			
			PageManager.LanguageVersion prev_lang = PageManager.Instance.languageVersion;		
			PageManager.Instance.OnUserActivity();
			
			if(button == _chineseToggle){
				_chineseToggle.isOn = true;
				PageManager.Instance.languageVersion = PageManager.LanguageVersion.CHINESE;
			}
			else if(button == _englishToggle){
				_englishToggle.isOn = true;
				PageManager.Instance.languageVersion = PageManager.LanguageVersion.ENGLISH;
			}
			else if(button == _germanToggle){
				_germanToggle.isOn = true;
				PageManager.Instance.languageVersion = PageManager.LanguageVersion.GERMAN;
			}
			else if(button == _thaiToggle){
				_thaiToggle.isOn = true;
				PageManager.Instance.languageVersion = PageManager.LanguageVersion.THAI;
			}
			
			if(prev_lang != PageManager.Instance.languageVersion){
				foreach(TeddyDayLanguageChangeListener listener in listeners){
					listener.OnLanguageChanged(PageManager.Instance.languageVersion);
				}
			}
						
		}
		
		/// <summary>
		/// Because the bar survives scene loads, each new level re-centres the strip and moves the
		/// highlight to the now-current page.
		/// </summary>
		void OnLevelWasLoaded(int level){
			int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
			setupCurrentPage(current_page_index);
		}
		
		/// <summary>
		/// Hides the previous button on the first page and shows it on every other page.
		/// </summary>
		public void ResetButtons(){			
			int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
			Debug.Log("Eneter ResetButtons: " + current_page_index);
			if(_previousButton != null){
				Debug.Log("Eneter ResetButtons 1: ");
				if(current_page_index == 0){
					_previousButton.gameObject.SetActive(false);
				}else{
					_previousButton.gameObject.SetActive(true);
				}
			}
		}
		
		/// <summary>
		/// Centres the current thumbnail in the 1024-wide view: x = 512 - width/2 - thumbnail x. A
		/// 160-wide thumbnail at 711 gives 512 - 80 - 711 = -279, which is then clamped to the
		/// range [_min_x, 0]. In the sample version the last page uses the sample thumbnail.
		/// </summary>
		private void setupCurrentPage(int current_page_index){
			
			//scroll thumbnail
			string thumb_header = "Thumbnail Pg" + string.Format("{0:00}", current_page_index + 1);
			if(_sample_thumbnail && _sample_thumbnail.activeSelf && current_page_index == PageManager.Instance.bookConfig.book.pages.Count - 1){
				thumb_header = "Thumbnail Pg_sample";
			}
			GameObject curr_thumb = GameObject.Find(thumb_header);
			if(curr_thumb){
				_currentSprite = curr_thumb.GetComponent<AUSprite>();
				AULayer currentLayer = _currentSprite.GetComponent<AULayer>();
				
				float x = 1024f / 2 - currentLayer.size.x / 2 - currentLayer.position.x;
				x = Mathf.Clamp(x, _min_x, 0f);
				
				if(_contentLayer != null){
					_contentLayer.position = new Vector2(x, _contentLayer.position.y);
				}
			}
			
			// The highlight sits 8 units into the page's 175-wide slot.
			_highlightSprite.transform.localPosition = new Vector3(8 + (current_page_index) * 175f, _highlightSprite.transform.localPosition.y, _highlightSprite.transform.localPosition.z);
		}
		
		/// <summary>
		/// Clears the touched thumbnail, re-centres on the target page, and starts hiding the dock.
		/// </summary>
		private void restoreCurrentPage(int current_page_index){
			_touchedSprite = null;
			setupCurrentPage(current_page_index);
			hide();
		}
		
				
		public void OnBasicAnimEnded(AUBasicAnim anim){
			// The slide-down starts only after this listener has been removed, so this branch runs
			// only at the end of a slide-in.
			if(anim == _dockAnim){
				if(PageManager.Instance.bookConfig.book.enable_language_option){
					EnableToggleButtons(true);
				}
				_languageButtonAnim.RemoveListener(this);
				_languageButtonAnim.duration = _duration;
				_languageButtonAnim.fromValue = 0.0f;
				_languageButtonAnim.toValue = 1.0f;
				_languageButtonAnim.easingFunc = AUBasicAnim.EaseOut;
				// The toggle target is added only on the first dock slide-in and reused afterwards.
				if(!_languageButtonTargetAdded){
				_languageButtonTargetAdded = true;
				// At val 0 every toggle sits on the origin at zero scale; at val 1 each toggle is
				// at its own position at full size.
				_languageButtonAnim.AddTarget(delegate(float val) {
					_chineseToggle.transform.localPosition = new Vector3(Mathf.Lerp(_toggleButtonOrigin.x, _chineseButtonPos.x, val), Mathf.Lerp(_toggleButtonOrigin.y, _chineseButtonPos.y, val), _chineseToggle.transform.localPosition.z);
					_chineseToggle.transform.localScale = new Vector3(val, val, 1.0f);
					
					_englishToggle.transform.localPosition = new Vector3(Mathf.Lerp(_toggleButtonOrigin.x, _englishButtonPos.x, val), Mathf.Lerp(_toggleButtonOrigin.y, _englishButtonPos.y, val), _englishToggle.transform.localPosition.z);
					_englishToggle.transform.localScale = new Vector3(val, val, 1.0f);
					
					_germanToggle.transform.localPosition = new Vector3(Mathf.Lerp(_toggleButtonOrigin.x, _germanButtonPos.x, val), Mathf.Lerp(_toggleButtonOrigin.y, _germanButtonPos.y, val), _germanToggle.transform.localPosition.z);
					_germanToggle.transform.localScale = new Vector3(val, val, 1.0f);
					
					_thaiToggle.transform.localPosition = new Vector3(Mathf.Lerp(_toggleButtonOrigin.x, _thaiButtonPos.x, val), Mathf.Lerp(_toggleButtonOrigin.y, _thaiButtonPos.y, val), _thaiToggle.transform.localPosition.z);
					_thaiToggle.transform.localScale = new Vector3(val, val, 1.0f);
				});
				}
				_languageButtonAnim.Play(true);
			}
			else if(anim == _languageButtonAnim){
				EnableToggleButtons(false);
				_dockAnim.RemoveListener(this);
				_dockAnim.fromValue = _showPos;
				_dockAnim.toValue = _hidePos;
				_dockAnim.Play(true);
			}
		}
		
		private IEnumerator ExecuteActionAfterDelay(float delay_duration, System.Action<UnityEngine.Object> callback){
			yield return new WaitForSeconds(delay_duration);
			callback(null);
		}
		
		/// <summary>
		/// Records the page as read and resets the strip, then blocks further taps and buttons
		/// until enabled is set true again. Finally it changes scene with the next or previous
		/// transition style.
		/// </summary>
		private void MoveToPage(int page_index, bool is_next_page)
		{			
			PageManager.Instance.OnPageRead(page_index);
			restoreCurrentPage(page_index);
			enabled = false;
			AUScene.ChangeScene(PageManager.Instance.bookConfig.book.pages[page_index].id, (is_next_page)? PageManager.Instance.nextPageTransitionStyle : PageManager.Instance.prevPageTransitionStyle);
			ButtonSoundPlayer.PlayButtonSound(this);				
		}
		
		public bool enabled {
			get {
				return _enabled;
			}
			set {
				_enabled = value;
			}
		}					
	}
}
