/*
 * Drives the book's cover page: it finds named scene objects, reads saved personalization
 * preferences, and builds scrollable lists of readers and whisperers inside popups. Awake caches
 * the scene objects, Start sizes the list layers and then fills them once a list-row prefab has
 * loaded asynchronously, and Update shows or hides each popup every frame according to
 * _page_state. Button, toggle and touch callbacks change _page_state, save choices to
 * PersonalizationData, or switch scenes. Once a scene switch begins, the state is set to
 * transitioning so later button presses are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaPage00_Cover : MonoBehaviour, AUButtonListener, AUToggleButtonListener, AUTouchListener {

		/// <summary>
		/// Which popup is open. Update turns each value into a set of layer opacities, and
		/// page_state_transitioning also makes OnButtonUp ignore every press.
		/// </summary>
		private enum page_state : int {
			page_state_default		= 0,
			page_state_voiceover	= 1,
			page_state_whispers		= 2,
			page_state_settings		= 3,
			page_state_credits		= 4,
			page_state_transitioning = 5
		};
		private page_state _page_state;

		private AULayer _popup_voiceover;
		private AULayer _popup_whispers;
		private AULayer _popup_settings;
		private AULayer _popup_credits;
		private AULayer _readers_layer;
		private AULayer _whisperers_layer;
		private AULayer _over_lay_layer;

		private AULayer _voiceover_scroller;
		private AULayer _whisperer_scroller;

		private AUClippingLayer _readers_view;
		private AUClippingLayer _whisperers_view;

		// Buttons
		private AUToggleButton  _tbutton_voiceover;
		private AUToggleButton  _tbutton_whispers;
		private AUToggleButton  _tbutton_music;

		/// <summary>
		/// Written only in OnButtonToggled, just before the same value is saved as a preference.
		/// </summary>
		bool _is_personalized_voiceover_enabled;
		int _num_readers;
		List<string> _readers_list;
        /// <summary>
        /// Row sprites built in Start's load callback, kept so a selection can reset every row to
        /// the inactive image before marking one active.
        /// </summary>
        List<AUSprite>  _reader_elements_list;

		bool _is_personalized_whispers_enabled;
		int _num_whisperers;
		List<string> _whisperers_list;
		List<AUSprite> _whisperer_elements_list;
		AUSprite _shuffle_sprite;

		bool _is_music_on;
		bool _is_hints_on;

		/// <summary>
		/// Converts the reader layer's y position into the scroll tab's y position; set in Start
		/// only when there are more than three readers, otherwise it stays zero.
		/// </summary>
		private float _voiceover_scroller_ratio;
		/// <summary>
		/// Upper clamp for the tab's y, equal to the track height minus the tab height.
		/// </summary>
		private float _voiceover_maxYoffset;

		private float _whisperer_scroller_ratio;
		private float _whisperer_maxYoffset;

		PersonalizationData _personalization_data_instance;
		CoroutineManager _coroutine_manager;

		Object _list_element_sprite_prefab;

		public AudioSource background_audio_source;

		void Awake()
		{
			// Passed to AUAssetLoader in Start so the prefab load can run as a coroutine on this
			// component.
			_coroutine_manager = new CoroutineManager(this);

			// Initialize and populate the member variables
			_page_state = page_state.page_state_default;
			_personalization_data_instance = PersonalizationData.Instance;

			_popup_voiceover = GameObject.Find("voiceover_palette").GetComponent<AULayer>();
			_popup_whispers = GameObject.Find("whispers_palette").GetComponent<AULayer>();
			_popup_settings = GameObject.Find("settings_palette").GetComponent<AULayer>();
			_popup_credits = GameObject.Find("credits_palette").GetComponent<AULayer>();
			_over_lay_layer = GameObject.Find("over_lay").GetComponent<AULayer>();

			_readers_view = GameObject.Find("readers view").GetComponent<AUClippingLayer>();
			_whisperers_view = GameObject.Find("whisperers view").GetComponent<AUClippingLayer>();

			_readers_layer = GameObject.Find ("reader buttons layer").GetComponent<AULayer>();
			_whisperers_layer = GameObject.Find ("whisperers buttons layer").GetComponent<AULayer>();

			_shuffle_sprite = GameObject.Find("shuffle sprite").GetComponent<AUSprite>();

			// Buttons
			_tbutton_voiceover  = GameObject.Find("tbutton_voiceover").GetComponent<AUToggleButton>();
			_tbutton_whispers   = GameObject.Find("tbutton_whispers").GetComponent<AUToggleButton>();
			_tbutton_music      = GameObject.Find("tbutton_music").GetComponent<AUToggleButton>();

			_voiceover_scroller = GameObject.Find ("voiceover scroll tab").GetComponent<AULayer>();
			_whisperer_scroller = GameObject.Find ("whispers scroll tab").GetComponent<AULayer>();

            // Background music starts here only when the saved preference allows it; the music
            // toggle later controls the audio property instead.
            if (PersonalizationData.Instance.IsMusicEnabled)
            {
                background_audio_source.Play();
            }
		}

		// Use this for initialization
		void Start () {
			
			Debug.Log("Starting page cover");
			// Refreshes saved data first, so the toggles, shuffle image and lists below reflect
			// the latest stored values.
			_personalization_data_instance.LoadLatestData();
			
			// Each list row is 40 units tall with 3 units between rows; the same numbers size the
			// list layers here and place each row in the load callback.
			float button_width = 40.0f;
			float button_padding = 3.0f;
			
			_tbutton_voiceover.isOn = _personalization_data_instance.IsVoiceoverEnabled;
			_tbutton_whispers.isOn = _personalization_data_instance.IsWhispererEnabled;
			_tbutton_music.isOn = _personalization_data_instance.IsMusicEnabled;
			
			if(_personalization_data_instance.IsWhisperShuffleOn)
			{
				_shuffle_sprite.SetImage("shuffle_active");
			}
			else
			{
				_shuffle_sprite.SetImage("shuffle_inactive");
			}
			
			_readers_list = _personalization_data_instance.GetReadersList();
			_num_readers = _readers_list.Count;
			// With no readers the voiceover toggle is disabled, and the voiceover hint further
			// down is shown instead.
			if(_num_readers > 0)
			_tbutton_voiceover.enabled = true;
			else
			_tbutton_voiceover.enabled = false;
			
			Debug.Log("No of readers captured from the personalization data: " + _num_readers);
			
			
			_whisperers_list = _personalization_data_instance.GetWhisperersList();
			_num_whisperers = _whisperers_list.Count;
			if(_num_whisperers > 0)
			_tbutton_whispers.enabled = true;
			else
			_tbutton_whispers.enabled = false;
			
			Debug.Log("No of whisperers captured from the personalization data: " + _num_whisperers);
			
			// Adjust the height so it can accommodate a scroller
			float height = (_num_readers * button_width) + ((_num_readers - 1) * button_padding);
			// For 5 readers the layer is 5*40 + 4*3 = 212 tall. With zero readers the formula
			// gives -3, which the else branch below replaces with the view height.
			_readers_layer.size = new Vector2(_readers_layer.size.x, height);
			
			// Negative when the layer is taller than the view; this puts the layer's top edge
			// level with the view's top, so the first rows are visible.
			float yOffset = _readers_view.size.y - _readers_layer.size.y;
			_readers_layer.position = new Vector2(0.0f, yOffset);
			
			AULayer voiceover_scroll_bg = GameObject.Find ("voiceover scroll bg").GetComponent<AULayer>();
			AULayer voiceover_scroll_tab = GameObject.Find ("voiceover scroll tab").GetComponent<AULayer>();
			// More than three readers need scrolling. The ratio maps the layer's y, which runs
			// from yOffset at the start up to 0, onto the tab's range from the track length down
			// to 0. For example, a 212-tall layer in a 130-tall view gives yOffset -82; with a
			// 41-unit track the ratio is -0.5, so the tab starts at 41 and reaches 0 when the
			// layer has scrolled to y 0.
			if(_num_readers > 3)
			{
				float voiceover_yOffset = voiceover_scroll_bg.size.y - voiceover_scroll_tab.size.y;
				_voiceover_scroller_ratio = voiceover_yOffset/ yOffset;
				_voiceover_maxYoffset = voiceover_scroll_bg.size.y - voiceover_scroll_tab.size.y;
				voiceover_scroll_bg.opacity = 1.0f;
			}
			else
			{
				// Three or fewer readers fit without scrolling, so the layer is fitted to the view
				// and vertical scrolling is turned off.
				_readers_layer.size = new Vector2(_readers_layer.size.x, _readers_view.size.y);
				_readers_layer.position = new Vector2(0.0f, 0.0f);
				AUScroll reader_buttons_scroll = GameObject.Find("reader buttons layer").GetComponent<AUScroll>();
				reader_buttons_scroll.verticalEnabled = false;
			}
			
			
			// The hint is visible only when no reader exists.
			GameObject.Find("voiceover hint").GetComponent<AUSprite>().renderer.enabled = (_num_readers == 0);
			
			// The voiceover_scroll_bg and voiceover_scroll_tab variables are reused here for the
			// whispers track and tab.
			voiceover_scroll_bg = GameObject.Find ("whispers scroll bg").GetComponent<AULayer>();
			voiceover_scroll_tab = GameObject.Find ("whispers scroll tab").GetComponent<AULayer>();
			// The shuffle control becomes visible only when there are at least two whisperers to
			// choose between.
			if(_num_whisperers > 1)
			{
				_shuffle_sprite.GetComponent<AULayer>().opacity = 1.0f;
			}
			// Whisperers start scrolling at three, a lower threshold than readers. The height
			// counts one row more than there are whisperers, with a gap after each whisperer, so 3
			// whisperers give 4*40 + 3*3 = 169.
			if(_num_whisperers > 2)
			{
				// Adjust the height so it can accommodate a scroller
				height = ((_num_whisperers + 1)* button_width) + ((_num_whisperers) * button_padding);
				_whisperers_layer.size = new Vector2(_whisperers_layer.size.x, height);
				
				yOffset = _whisperers_view.size.y - _whisperers_layer.size.y;
				_whisperers_layer.position = new Vector2(0.0f, yOffset);
				
				float whiserperer_yOffset = voiceover_scroll_bg.size.y - voiceover_scroll_tab.size.y;
				// Same mapping as for readers: the layer's y range from yOffset to 0 is turned
				// into the tab's range from the track length to 0.
				_whisperer_scroller_ratio = whiserperer_yOffset /  yOffset;
				_whisperer_maxYoffset = voiceover_scroll_bg.size.y - voiceover_scroll_tab.size.y;
				
				voiceover_scroll_bg.opacity = 1.0f;
			}
			else
			{
				_whisperers_layer.size = new Vector2(_readers_layer.size.x, _readers_view.size.y);
				_whisperers_layer.position = new Vector2(0.0f, 0.0f);
				AUScroll whisperer_buttons_scroll = GameObject.Find("whisperers buttons layer").GetComponent<AUScroll>();
				whisperer_buttons_scroll.verticalEnabled = false;
			}
			
			// The hint is visible only when no whisperer exists.
			GameObject.Find("whispers hint").GetComponent<AUSprite>().renderer.enabled = (_num_whisperers == 0);
			
			// Instantiate the list element sprites for readers and whisperers based on how many are present in teh library folder
			_reader_elements_list = new List<AUSprite>();
			_whisperer_elements_list = new List<AUSprite>();
			// Rows are created only after the prefab arrives in this callback, so both element
			// lists stay empty until then. The lists and sizes computed above are read inside the
			// callback.
			AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "list element sprite", (Object val) => { 
				
				_list_element_sprite_prefab = val;
				
				// Instantiate the readers
				Debug.Log("Loading readers");
				for(int i = 0; i < _num_readers; ++i)
				{
					GameObject instance = (GameObject) Instantiate(_list_element_sprite_prefab);
					
					AULayer tmp_layer = instance.GetComponent<AULayer>();
					// OnButtonUp matches the 'reader_' prefix and strips it to recover the
					// reader's name, and it looks the row up again by this same name with
					// GameObject.Find.
					tmp_layer.name = "reader_" + _readers_list[i];
					tmp_layer.parent = _readers_layer;
					
					// Rows are stacked from the top down: row 0 sits at layer height minus 40, row
					// 1 at minus 83, and row 2 at minus 126.
					tmp_layer.position = new Vector2(0.0f, _readers_layer.size.y - ((i + 1)*button_width + i*button_padding));
					AUButton tmp_button = instance.GetComponent<AUButton>();
					// Tapping a row reaches OnButtonUp through this registration.
					tmp_button.AddListener(this);
					
					//reset the name of the moving child to avoid ambiguity
					instance.transform.FindChild("SpriteFontObject").name = "reader_spritefont_" + _readers_list[i];
					
					list_element_sprite tmpBubble = (list_element_sprite)instance.GetComponent(typeof(list_element_sprite));
					tmpBubble.CreateWord("reader", _readers_list[i]);
					
					// The row matching the saved current reader starts out highlighted.
					if(_personalization_data_instance.CurrentCustomReader.Equals(_readers_list[i]))
					{
						instance.GetComponent<AUSprite>().SetImage("popup_name_active");
					}
					
					_readers_view.AddLayer(tmp_layer);
					_reader_elements_list.Add(instance.GetComponent<AUSprite>());
				}
				
				// Instantiate the whisperers
				Debug.Log("Loading whisperers");
				for(int i = 0; i < _num_whisperers; ++i)
				{
					GameObject instance = (GameObject) Instantiate(_list_element_sprite_prefab);
					
					AULayer tmp_layer = instance.GetComponent<AULayer>();
					tmp_layer.name = "whisperer_" + _whisperers_list[i];
					tmp_layer.parent = _whisperers_layer;
					
					tmp_layer.position = new Vector2(0.0f, _whisperers_layer.size.y - ((i + 1)*button_width + i*button_padding));
					AUButton tmp_button = instance.GetComponent<AUButton>();
					tmp_button.AddListener(this);
					
					//reset the name of the moving child to avoid ambiguity
					instance.transform.FindChild("SpriteFontObject").name = "whisperer_spritefont_" + _whisperers_list[i];
					
					list_element_sprite tmpBubble = (list_element_sprite)instance.GetComponent(typeof(list_element_sprite));
					tmpBubble.CreateWord("whisperer", _whisperers_list[i]);
					
					// A whisperer row starts highlighted only when shuffle is off, matching
					// OnButtonUp, where choosing shuffle clears every whisperer highlight.
					if(_personalization_data_instance.CurrentMoonWhisperer.Equals(_whisperers_list[i]) && !_personalization_data_instance.IsWhisperShuffleOn)
					{
						instance.GetComponent<AUSprite>().SetImage("popup_name_active");
					}
					
					_whisperers_view.AddLayer(tmp_layer);
					_whisperer_elements_list.Add(instance.GetComponent<AUSprite>());
				}
			});
		}
		
		
		// Update is called once per frame
		void Update ()
		{
			// Every frame reapplies the opacities for the current state, so a state change from
			// any callback takes effect on the next frame. The overlay is shown whenever a popup
			// is.
			switch(_page_state)
			{
				case page_state.page_state_default:
				{
					_popup_voiceover.opacity = 0.0f;
					_popup_whispers.opacity = 0.0f;
					_popup_settings.opacity = 0.0f;
					
					_over_lay_layer.opacity = 0.0f;
					_popup_credits.opacity = 0.0f;
				}
				break;
				
				case page_state.page_state_transitioning:
				{
					_popup_voiceover.opacity = 0.0f;
					_popup_whispers.opacity = 0.0f;
					_popup_settings.opacity = 0.0f;
					_over_lay_layer.opacity = 0.0f;
					_popup_credits.opacity = 0.0f;
				}
				break;

				case page_state.page_state_voiceover:
				{
					_popup_voiceover.opacity = 1.0f;
					_popup_whispers.opacity = 0.0f;
					_popup_settings.opacity = 0.0f;
					_popup_credits.opacity = 0.0f;
					_over_lay_layer.opacity = 1.0f;
					
					// The tab is moved only while it is fully opaque.
					if(_voiceover_scroller.opacity == 1.0f)
					{
						float yOffset = _readers_layer.position.y;
						float scrollerYpos = yOffset * _voiceover_scroller_ratio;
						
						// The tab's y follows the layer's y through the ratio and is clamped to
						// the range 0 to max. For example, a ratio of -0.5 and a layer y of -40
						// give 20.
						scrollerYpos = (scrollerYpos < 0.0f) ? 0.0f : ((scrollerYpos > _voiceover_maxYoffset) ? _voiceover_maxYoffset : scrollerYpos);
						_voiceover_scroller.position = new Vector2(0.0f, scrollerYpos);
					}
				}
				break;
				
				case page_state.page_state_whispers:
				{
					_popup_voiceover.opacity = 0.0f;
					_popup_whispers.opacity = 1.0f;
					_popup_settings.opacity = 0.0f;
					_popup_credits.opacity = 0.0f;
					_over_lay_layer.opacity = 1.0f;
					
					if(_voiceover_scroller.opacity == 1.0f)
					{
						// Same mapping for the whisperers list, using its own tab, ratio and
						// limit.
						float yOffset = _whisperers_layer.position.y;
						float scrollerYpos = yOffset * _whisperer_scroller_ratio;
						
						scrollerYpos = (scrollerYpos < 0.0f) ? 0.0f : ((scrollerYpos > _whisperer_maxYoffset) ? _whisperer_maxYoffset : scrollerYpos);
						_whisperer_scroller.position = new Vector2(0.0f, scrollerYpos);
					}
				}
				break;
				
				case page_state.page_state_settings:
				{
					_popup_voiceover.opacity = 0.0f;
					_popup_whispers.opacity = 0.0f;
					_popup_settings.opacity = 1.0f;
					_popup_credits.opacity = 0.0f;
					_over_lay_layer.opacity = 1.0f;
				}
				break;
				
				case page_state.page_state_credits:
				{
					_popup_voiceover.opacity = 0.0f;
					_popup_whispers.opacity = 0.0f;
					_popup_settings.opacity = 0.0f;
					_popup_credits.opacity = 1.0f;
					_over_lay_layer.opacity = 1.0f;
				}
				break;
				
				default:
				{
					_popup_voiceover.opacity = 0.0f;
					_popup_whispers.opacity = 0.0f;
					_popup_settings.opacity = 0.0f;
					_over_lay_layer.opacity = 0.0f;
					_popup_credits.opacity = 0.0f;
				}
				break;
			}
		}


		/* Delegate methods */
	
		// AUButtonListener delegate methods
		public void OnButtonDown(AUButton button)
		{
			Debug.Log("Button Down: "+ button.name);
		}

		public void OnButtonUp(AUButton button)
		{
			Debug.Log("Button Up: "+ button.name);
			
			// Once a scene change has begun, further presses are dropped so a second scene change
			// cannot start.
			if(_page_state == page_state.page_state_transitioning)
			{
				Debug.Log("In the middle of transition, returning..");
				return;
			}
			
            // PAGE BUTTONS
            // ============
            if(button.name == "button_name")
            {
                // Both the name button and the scrapbook button are disabled before the scene
                // switch, so neither can be pressed again.
                button.enabled = false;
                GameObject.Find("button_scrapbook").GetComponent<AUButton>().enabled = false;
                
                Debug.Log("Transitioning to personalization1.");
				// Marks this trip to Personalization1 as not coming from the start-book button;
				// the start-book branch below sets the flag to true instead.
				PageManager.Instance.IsStartBookIntent = false;
                
				_page_state = page_state.page_state_transitioning;
                BornScene.ChangeScene("Personalization1");
            }
            else if(button.name == "button_scrapbook")
            {
                button.enabled = false;
                GameObject.Find("button_name").GetComponent<AUButton>().enabled = false;
                
                Debug.Log("Transitioning to scrapbook.");
				_page_state = page_state.page_state_transitioning;
                BornScene.ChangeScene("Scrapbook");
            }
            else if(button.name == "button_start_book")
            {
                button.enabled = false;
                
                Debug.Log("Starting book.");
				
				_page_state = page_state.page_state_transitioning;
				
				// The book opens only when the name, name audio and user image are all set.
				// Otherwise Personalization1 opens with IsStartBookIntent set.
				if(_personalization_data_instance.IsNameSet() && _personalization_data_instance.IsNameAudioSet() && _personalization_data_instance.IsUserImageSet())
				{
	                BornScene.ChangeScene("BrimeNiaPage01");
				}
				else
				{
					PageManager.Instance.IsStartBookIntent = true;
					BornScene.ChangeScene("Personalization1");
				}
            }
            
            
            // POPUP BUTTONS
            // =============
            else if(button.name == "button_voiceover")
            {
                // These popup branches only change _page_state; Update shows the matching popup
                // and overlay on the next frame.
                Debug.Log("Transitioning to page_state: voiceover.");
                _page_state = page_state.page_state_voiceover;
            }
            else if(button.name == "button_whispers")
            {
                Debug.Log("Transitioning to page_state: whispers.");
                _page_state = page_state.page_state_whispers;
            }
            else if(button.name == "button_settings")
            {
                Debug.Log("Transitioning to page_state: settings.");
                _page_state = page_state.page_state_settings;
            }
            else if(button.name == "button_credits")
            {
                Debug.Log("Transitioning to page_state: credits.");
                _page_state = page_state.page_state_credits;
            }
            
            
            // POPUP SUB BUTTONS
            // =================
            else if(button.name == "voiceover record button")
            {
                Debug.Log("Transitioning to custom reader page.");
                // Change the state to invalidate the current state
				_page_state = page_state.page_state_transitioning;
                BornScene.ChangeScene("Personalization2_CustomReader");
            }
            else if(button.name == "whispers record button")
            {
                Debug.Log("Transitioning to reader engine.");
                 // Change the state to invalidate the current state
				_page_state = page_state.page_state_transitioning;
				BornScene.ChangeScene("Personalization3_MoonWhispers");
            }
            else if(button.name == "button_reader_icon")
            {
                // This name also contains 'reader', so this branch must stay ahead of the generic
                // Contains check below, or the icon would be treated as a reader row.
                Debug.Log("Transitioning to reader engine.");
				_page_state = page_state.page_state_default;
				PageManager.Instance.OnBookEngineExit("ExitBook");
            }
            else if(button.name.Contains("reader"))
            {
                // Removes everything up to and including 'reader_' (7 characters), so 'reader_Mom'
                // yields 'Mom'.
                string data =  button.name.Substring(button.name.IndexOf("reader_") + 7);
                // Every row is reset first, so only the tapped row ends up active.
                foreach(AUSprite element in _reader_elements_list)
                {
                    element.SetImage("popup_name_inactive");
                }
                
                AUSprite tmp_ = GameObject.Find(button.name).GetComponent<AUSprite>();
                tmp_.SetImage("popup_name_active");
                
                _personalization_data_instance.SaveCurrentCustomReader(data);
            }
            else if(button.name.Contains("whisperer"))
            {
                // 'whisperer_' is 10 characters, so 'whisperer_Dad' yields 'Dad'.
                string data =  button.name.Substring(button.name.IndexOf("whisperer_") + 10);
                foreach(AUSprite element in _whisperer_elements_list)
                {
                    element.SetImage("popup_name_inactive");
                }
                
                // Picking a single whisperer switches shuffle off, both on screen and in the saved
                // preferences.
                _shuffle_sprite.SetImage("shuffle_inactive");
                _personalization_data_instance.SavePersonalizationPreference("whisper_shuffle_enabled", false);
                
                AUSprite tmp_ = GameObject.Find(button.name).GetComponent<AUSprite>();
                tmp_.SetImage("popup_name_active");
                
                _personalization_data_instance.SaveCurrentMoonWhisperer(data);
            }
            else if(button.name.Contains("shuffle"))
            {
                // Shuffle clears every whisperer highlight, and the saved current whisperer is
                // left as it was.
                foreach(AUSprite element in _whisperer_elements_list)
                {
                    element.SetImage("popup_name_inactive");
                }
                
                _shuffle_sprite.SetImage("shuffle_active");
                _personalization_data_instance.SavePersonalizationPreference("whisper_shuffle_enabled", true);
            }
		}


        // AUToggleButtonListener delegate methods
        public void OnButtonToggled(AUToggleButton tbutton)
        {
            // Each toggle's new state is cached and saved under its own preference key at once.
            if(tbutton == _tbutton_voiceover)
            {
                _is_personalized_voiceover_enabled = _tbutton_voiceover.isOn;
                _personalization_data_instance.SavePersonalizationPreference("voiceover_enabled", _is_personalized_voiceover_enabled);
            }
            else if(tbutton == _tbutton_whispers)
            {
                _is_personalized_whispers_enabled = _tbutton_whispers.isOn;
                _personalization_data_instance.SavePersonalizationPreference("whisperer_enabled", _is_personalized_whispers_enabled);
            }
            else if(tbutton == _tbutton_music)
            {
                _is_music_on = _tbutton_music.isOn;
                _personalization_data_instance.SavePersonalizationPreference("music_enabled", _is_music_on);
                
                if(_tbutton_music.isOn)
                {
                    // Music here plays and stops the AudioSource reached through the component's
                    // audio property, not background_audio_source.
                    audio.Play();
                }
                else
                {
                    audio.Stop();
                }
            }
        }

		// AUTouchListener delegate methods
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent touchEvent)
		{
			// Tapping the overlay closes whichever popup is open by returning to the default
			// state.
			if(layer.name == "over_lay")
			{
				_page_state = page_state.page_state_default;
			}
			
			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent touchEvent)
		{
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent touchEvent)
		{
			return false;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
		}
	}
}
