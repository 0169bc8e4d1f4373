/*
 * Drives the cover page. Awake looks up its sprite, buttons and toggles by scene object name,
 * hands OnLanguageChanged to the LittleMermaidScene component and applies PageManager's current
 * language at once. The two language toggles write the chosen language to PageManager and re-run
 * OnLanguageChanged only when the value really changed; that swaps the cover image, sets the
 * toggles and shows the matching read button. Pressing the visible read button asks the navigation
 * button singleton to move to page 1, and the other button calls PageManager.OnBookEngineExit.
 * Touch callbacks do nothing.
 */
using UnityEngine;
using Calmenia.BookEngine.LittleMermaid;


namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_Page00 : MonoBehaviour, AUButtonListener, AUToggleButtonListener, AUTouchListener
	{
		
		// these is the players that are working through this script
		private CoroutineManager _coroutine_manager;
		private AUSprite _text_sprite;
		private AudioSource _text_audiosource;
		private AUButton _read_button_ch;
		private AUButton _read_button_en;
		private AUButton _store_button;
		private AUToggleButton _chinese_button;
		private AUToggleButton _english_button;
		
		
		// Use this for initialization
		void Awake() { 
			_coroutine_manager = new CoroutineManager(this);
			// Every lookup goes by scene object name. If a name is missing, GameObject.Find
			// returns null and the chained GetComponent call throws, so Awake ends before the
			// language handler is registered.
			_text_sprite = GameObject.Find("_0_cover_bg").GetComponent<AUSprite>();
			_text_audiosource = GameObject.Find("_page00_text_read").GetComponent<AudioSource>();
			_read_button_ch = GameObject.Find("_1_read_button_ch").GetComponent<AUButton>();
			_read_button_en = GameObject.Find("_1_read_button_en").GetComponent<AUButton>();
			_store_button = GameObject.Find("_2_store_button").GetComponent<AUButton>();
			_chinese_button = GameObject.Find("_3_chinese_button").GetComponent<AUToggleButton>();
			_english_button = GameObject.Find("_3_english_button").GetComponent<AUToggleButton>();
			GetComponent<LittleMermaidScene>().languageChangeFunc = new LittleMermaidScene.LanguageChangeFunc(OnLanguageChanged);
			// Applying the current language here makes the cover image and toggles match
			// PageManager before any toggle is touched.
			OnLanguageChanged(PageManager.Instance.languageVersion,true);
			
		}
		
		void Start() { 
			
		}
		
		// Update is called once per frame
		void Update() {
		}
		

		#region AUTouchListener implementation
		/// <summary>
		/// None of the touch callbacks reacts, and the three that return a value all return false;
		/// this page responds only through its button and toggle listeners.
		/// </summary>
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
		}

		#endregion

		/// <summary>
		/// set_audio is not read on this page, and languages other than ENGLISH and CHINESE change
		/// nothing. Hiding the other language's read button matters, because OnButtonUp ignores
		/// buttons that are not active in the hierarchy.
		/// </summary>
		public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio) {
			if (language == PageManager.LanguageVersion.ENGLISH) {
				_text_sprite.SetImage("Mer_Start_Right_SpriteSheet");
				_chinese_button.isOn = false;
				_english_button.isOn = true;
				_read_button_ch.gameObject.SetActive(false);
				_read_button_en.gameObject.SetActive(true);
			} else if (language == PageManager.LanguageVersion.CHINESE) {
				_text_sprite.SetImage("Mer_Start_Right_SpriteSheet_chn");
				_chinese_button.isOn = true;
				_english_button.isOn = false;
				_read_button_ch.gameObject.SetActive(true);
				_read_button_en.gameObject.SetActive(false);
			}
		}
		
		#region AUButtonListener implementation
		
		public void OnButtonUp(AUButton button)
		{
			if (!button.gameObject.activeInHierarchy) {
				return;
			}
			
			PageManager.Instance.OnUserActivity();
			if ((button == _read_button_ch || button == _read_button_en) &&
			    (DalviZaLittleMermaid_NavigationButton.GetInstance()!=null)) {
				DalviZaLittleMermaid_NavigationButton.GetInstance().CoverPageMoveToPage(1, true);
			} else if(button==_store_button && _store_button.gameObject.activeSelf) {
				PageManager.Instance.OnBookEngineExit("ExitBook");
			}
		}
		
		public void OnButtonDown(AUButton button)
		{
			
		}

		#endregion
		
		#region AUToggleButtonListener implementation
		public void OnButtonToggled(AUToggleButton button)
		{
			PageManager.Instance.OnUserActivity();
			if (button == _chinese_button || button == _english_button) {
				// Clearing both toggles and then setting the tapped one leaves exactly one toggle
				// on, even when the tapped toggle was already on.
				_chinese_button.isOn = false;
				_english_button.isOn = false;
				// The previous value is kept so that tapping the already selected language again
				// skips the refresh.
				PageManager.LanguageVersion ver = PageManager.Instance.languageVersion;
				if (button == _chinese_button) {
					_chinese_button.isOn = true;
					PageManager.Instance.languageVersion = PageManager.LanguageVersion.CHINESE;
				} else if (button == _english_button) {
					_english_button.isOn = true;
					PageManager.Instance.languageVersion = PageManager.LanguageVersion.ENGLISH;
				}
				
				if (ver != PageManager.Instance.languageVersion) {
					OnLanguageChanged(PageManager.Instance.languageVersion,true);
				}
			}
		}
		#endregion
		
	}
}
