/*
 * A single persistent navigation dock for a paged book. It slides a strip of page thumbnails up
 * and down, fans out language toggles once the strip is up, and hides itself after five idle
 * seconds. It turns thumbnail taps and next/previous presses into scene changes through
 * PageManager. Awake keeps one instance alive across loads and finds its scene objects; Start
 * builds the thumbnail list and sizes the strip; OnLevelWasLoaded re-centres the strip after each
 * load. Showing and hiding are two-stage chains joined by OnBasicAnimEnded: the dock slide then
 * the toggle fan-out, or the fan-in then the dock slide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ex2D.Detail;
namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightNavigationBar : AUListenableMonoBehaviour<TeddyNightLanguageChangeListener>, AUBasicAnimListener, AUButtonListener, AUToggleButtonListener, AUTouchListener
	{
		
		/// <summary>
		/// Set by the first Awake and returned by GetInstance; later copies destroy themselves.
		/// </summary>
		static DalviZaTeddyNightNavigationBar _instance = null;
		
		/// <summary>
		/// _showPos and _hidePos are the y values of _contentBg's centre; show, hide and Update
		/// compare against them with exact float equality, so the dock is only "shown" or "hidden"
		/// when it sits exactly on one of them.
		/// </summary>
		const float _duration	= 0.5f;
		const float _hideDuration = 5;
		/// <summary>
		/// A touch counts as a tap only if it lasts at most 0.5 s and the strip scrolls at most 3
		/// units.
		/// </summary>
		const float _touchDuration = 0.5f;
		const float _touchMaxDisplacement = 3;
		const float _showPos = 113.5f;
		const float _hidePos = -40.5f;

		/// <summary>
		/// Start looks up objects "Thumbnail Pg01" to "Thumbnail Pg13" by this count; the loop in
		/// OnLayerTouchEnded covers the same 13 names with indices 0 to 12.
		/// </summary>
		const int TOTAL_NUMBER_OF_PAGES = 13;
		
		/// <summary>
		/// The fan-out interpolates each toggle from this shared origin to its own position below,
		/// scaling it from 0 to 1.
		/// </summary>
		Vector3 _toggleButtonOrigin = new Vector3(45,186,0);
		Vector3 _englishButtonPos = new Vector3(13,258,-2);
		Vector3 _germanButtonPos  = new Vector3(54,254,-3);
		Vector3 _thaiButtonPos 	  = new Vector3(84,228,-4);
		
		/// <summary>
		/// -1 means no finger is tracked; only one touch at a time is followed.
		/// </summary>
		int _fingerId = -1;
		/// <summary>
		/// Keeps the fan-out target from being added again each time the dock finishes showing.
		/// </summary>
		bool _languageButtonTargetAdded;
		
		IDalviZaTeddyNightNavigationBar mListener;
		float _posy;
		AUBasicAnim<float> _dockAnim = new AUBasicAnim<float>();
		AUBasicAnim<float> _languageButtonAnim = new AUBasicAnim<float>();
		
		float _showingStartTime;
		float _touchBeginPosX;
		float _touchDisplacement;
		float _touchBeginTime;
		
		AULayer _contentBg;
		AULayer _contentLayer;
		AUSprite _currentSprite;
		AUSprite _touchedSprite;
		AUSprite _highlightSprite;
		
		AUButton _pagesButton;
		AUButton _previousButton;
		AUButton _nextButton;
		AUToggleButton _englishToggle;
		AUToggleButton _germanToggle;
		AUToggleButton _thaiToggle;
		
		AudioSource _audioSource;
		
		private GameObject _sample_thumbnail;
		
		List<GameObject> _thumbnails = new List<GameObject>();
		
		private float _min_x;
		
		/// <summary>
		/// Input gate: MoveToPage clears it, and touches and buttons are ignored until the enabled
		/// property sets it back.
		/// </summary>
		private bool _enabled;
		
		void Start()
		{
			// Toggles stay inactive until the dock has finished sliding up.
			EnableToggleButtons(false);
			
			GetLanguageVersion();
		
			_enabled = true;
			
			_dockAnim.duration = _duration;			
			// The animated value is only stored here; Update copies it into the strip's centre.
			_dockAnim.AddTarget((float val) =>
			{
				_posy = val;
			});
			
		    // Zero-pads single digits, e.g. i = 7 gives "Thumbnail Pg07", i = 12 gives "Thumbnail
		    // Pg12".
		    for (int i = 1; i <= TOTAL_NUMBER_OF_PAGES; i++)
			{
				string add_on = "";
				if (i < 10) 
					add_on = "0";
				
				var name = "Thumbnail Pg" + add_on;
				
				add_on = i.ToString();
				
				name = name + add_on;
				
				_thumbnails.Add(GameObject.Find(name));
			}
			
			_sample_thumbnail = GameObject.Find("Thumbnail Pg_sample");
			
			// With n book pages, thumbnails at indices n-1 to 12 are deactivated and the sample
			// thumbnail takes slot n-1 at x = 11 + (n-1)*175; e.g. n = 5 hides Pg05 to Pg13 and
			// places the sample at 711.
			if (PageManager.Instance.isSampleVersion())
			{
				for (int i = PageManager.Instance.bookConfig.book.pages.Count-1; i < TOTAL_NUMBER_OF_PAGES; i++)
				{
					_thumbnails[i].SetActive(false);
				}
				_sample_thumbnail.transform.localPosition = new Vector3(11 + (PageManager.Instance.bookConfig.book.pages.Count-1) * 175, _sample_thumbnail.transform.localPosition.y, _sample_thumbnail.transform.localPosition.z);
			}
			else
			{
				_sample_thumbnail.SetActive(false);
			}
			

			// Each slot is 175 wide plus an 11 margin; 13 pages give a width of 2286, and the
			// scroll limit -2286 + 1024 = -1262.
			_contentLayer.size = new Vector2(PageManager.Instance.bookConfig.book.pages.Count * 175 + 11, _contentLayer.size.y);
			
			_min_x = - _contentLayer.size.x + 1024;
			
			int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
			
			setupCurrentPage(current_page_index);
		}
		
		void ResetToggleButtons()
		{
			// Clears all three so that GetLanguageVersion leaves at most one toggle on; a language
			// matching no case leaves all off.
			_englishToggle.isOn = false;
			_germanToggle.isOn = false;
			_thaiToggle.isOn = false;
		}
		
		void GetLanguageVersion()
		{
			ResetToggleButtons();
			switch (PageManager.Instance.languageVersion)
			{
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
		
		// Scene managed object

		
		void Awake()
		{
			// When a scene holding another copy loads, that copy destroys itself and the first one
			// keeps its state.
			if (_instance != null && _instance != this) 
			{
		      Destroy(gameObject);
				return;
		    } 
			_instance = this;
			
			DontDestroyOnLoad(gameObject);

			_highlightSprite = GameObject.Find("highlight_pg").GetComponent<AUSprite>();
			_contentBg = GameObject.Find("6_Content Bg").GetComponent<AULayer>();
			_contentLayer = GameObject.Find("Content Layer").GetComponent<AULayer>();
			// Touch callbacks on the strip feed the tap-versus-drag tracking in the listener
			// methods.
			_contentLayer.AddListener(this);
			
			
			_pagesButton = GameObject.Find("Button Pages").GetComponent<AUButton>();
			_previousButton = GameObject.Find("5_Prev_Button").GetComponent<AUButton>();
			_nextButton = GameObject.Find("4_Next_Button").GetComponent<AUButton>();
			
			
			_englishToggle = GameObject.Find("1_English_Button").GetComponent<AUToggleButton>();
			_germanToggle = GameObject.Find("2_German_Button").GetComponent<AUToggleButton>();
			_thaiToggle = GameObject.Find("3_Thai_Button").GetComponent<AUToggleButton>();
		}
		
		void Update()
		{
			// Advances the slide and, once it lands exactly on _showPos, starts the idle timer.
			if (_dockAnim.isPlaying)
			{
				_dockAnim.Update();
				_contentBg.center = new Vector2(_contentBg.center.x, _posy);
				if (_contentBg.center.y == _showPos)
				{
					_showingStartTime = Time.time;
				}
			}
			
			// Auto-hides only when fully shown, nothing is animating, and 5 s have passed since
			// the dock landed or the strip was last touched.
			if (_contentBg.center.y == _showPos && ! _languageButtonAnim.isPlaying && ! _dockAnim.isPlaying && Time.time - _showingStartTime >= _hideDuration)
			{
				hide();
			}
			
			_languageButtonAnim.Update();
		}
		
		public static DalviZaTeddyNightNavigationBar GetInstance()
		{
			return _instance;
		}
		
		#region Public

			public void show()
			{
				// Only acts from the fully hidden, idle state, so repeated presses during a slide
				// do nothing.
				if (_dockAnim.isPlaying || _contentBg.center.y != _hidePos)
				{
					return;
				}
				
				// Re-reads the language in case it changed while the dock was hidden.
				GetLanguageVersion();
				
				// Removing first keeps this object registered only once; the listener is needed so
				// the slide's end starts the fan-out.
				_dockAnim.RemoveListener(this);
				_dockAnim.AddListener(this);
				_dockAnim.fromValue = _hidePos;
				_dockAnim.toValue = _showPos;
				
				_dockAnim.Play(true);
			}
			
			void EnableToggleButtons(bool active)
			{
				_englishToggle.gameObject.SetActive(active);
				_germanToggle.gameObject.SetActive(active);
				_thaiToggle.gameObject.SetActive(active);
			}
			
			public void hide()
			{
				if (_dockAnim.isPlaying || _contentBg.center.y != _showPos)
				{
					return;
				}
				
				// Hiding starts by collapsing the toggles from 1 to 0. The listener is added here
				// so the end of the collapse runs the second stage in OnBasicAnimEnded, which
				// slides the dock down.
				_languageButtonAnim.RemoveListener(this);
				_languageButtonAnim.duration = _duration;
				_languageButtonAnim.fromValue = 1;
				_languageButtonAnim.toValue = 0;
				_languageButtonAnim.easingFunc = AUBasicAnim.EaseIn;
				
				_languageButtonAnim.Play(true);
				
				_languageButtonAnim.AddListener(this);
			}
			
		#endregion
		#region Listeners
			public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
			{
				if (_fingerId != - 1)
				{
					return false;
				}
				
				if (!_enabled)
				{
					return false;
				}
				
				if (layer == _contentLayer)
				{
					// Records the strip's scroll position, not the finger, so displacement
					// measures how far the strip was dragged.
					_touchBeginPosX = _contentLayer.position.x;
					_touchDisplacement = 0;
					_touchBeginTime = Time.time;
					_fingerId = evt.fingerId;
					
					if (_contentBg.center.y == _showPos)
					{
						// Touching the shown strip restarts the 5 s auto-hide countdown.
						_showingStartTime = Time.time;
					}
				}
				return false;
			}
			
			public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
			{
				if (evt.fingerId != _fingerId)
				{
					return false;
				}
				
				if (layer == _contentLayer)
				{
					// Keeps the largest offset reached, so dragging 10 units away and back still
					// counts as a drag, not a tap.
					_touchDisplacement = Mathf.Max(_touchDisplacement, Mathf.Abs(_contentLayer.position.x - _touchBeginPosX));
				}
				return false;
			}
			
			public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
			{
				if (evt.fingerId != _fingerId)
				{
					return false;
				}
				
				Debug.Log("OnLayerTouchEnded: " + _touchDisplacement + ", " + _touchMaxDisplacement);
				if ( _touchDisplacement <= _touchMaxDisplacement && Time.time - _touchBeginTime <= _touchDuration)
				{
					// The sample thumbnail always leads to the book's last page, as a forward
					// move.
					if (_sample_thumbnail.activeSelf && layer.name.Equals("Thumbnail Pg_sample"))
					{
						Debug.Log("click sample");
						_touchedSprite = layer.GetComponent<AUSprite>();
						MoveToPage(PageManager.Instance.bookConfig.book.pages.Count-1, true);
						
					}
					else
					{
						// Loop index i is both the page index and thumbnail number i+1; e.g.
						// "Thumbnail Pg03" maps to page 2.
						for (int i = 0; i <= 12; i++)
						{
							string add_on = "";
							if (i + 1 < 10) 
								add_on = "0";
							
							var name = "Thumbnail Pg" + add_on;
							
							add_on = (i+1).ToString();
							
							name = name + add_on;
							
				
							if (layer.name.Equals(name))
							{
								_touchedSprite = layer.GetComponent<AUSprite>();
								int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
								
								Debug.Log("click "  + name);
								
								
								
								// Pages after the current one use the next-page transition,
								// earlier ones the previous-page transition; tapping the current
								// page only ends the search.
								if (i > current_page_index) // next  page 
								{
									if (mListener != null)
									{
										mListener.OnPageTurnRequest();
									}
									
									MoveToPage(i, true);
								}
								else if (i < current_page_index)
								{
									if (mListener != null)
									{
										mListener.OnPageTurnRequest();
									}
									
									MoveToPage(i, false);
								}
												
							
								break;
							}
						} //  for
					} // else
				}//if _touchDisplacement
				
				// The finger is released whether or not the touch counted as a tap.
				_fingerId = -1;
				return false;
			}

			public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
			{
				if (evt.fingerId == _fingerId)
				{
					// Frees tracking so a new touch can begin.
					_fingerId = -1;
				}
			}

			public void SetListener(IDalviZaTeddyNightNavigationBar l)
			{
				Debug.Log("setting listener for " + l);
				mListener = l;
			}
			
			public void OnButtonUp(AUButton button)
			{
				// Buttons are ignored while the dock slides, while inactive, or after a page move
				// has disabled input.
				if (_dockAnim.isPlaying)
				{
					return;
				}
				
				if (! button.gameObject.activeInHierarchy)
				{
					return;
				}
				
				if (!_enabled)
				{
					return;
				}
				
				
				if (button == _pagesButton)
				{
					// The pages button toggles the dock; show and hide themselves ignore the call
					// unless the dock sits exactly at one end.
					if (_contentBg.center.y == _showPos)
					{
						hide();
					}
					else 
					{
						show();
					}
				}
				else if (button == _nextButton)
				{
					if (mListener != null)
					{
						mListener.OnPageTurnRequest();
					}
					// Target pages come from PageManager's next and previous page entries, turned
					// into indices.
					int page_index = PageManager.Instance.IndexOfPage(PageManager.Instance.nextPage);
					
					MoveToPage(page_index, true);
				}
				else if (button == _previousButton)
				{
					if (mListener != null)
					{
						mListener.OnPageTurnRequest();
					}
					int page_index = PageManager.Instance.IndexOfPage(PageManager.Instance.previousPage);
					
					
					MoveToPage(page_index, false);
				}
			}

			public void OnButtonDown(AUButton button)
			{
			}
			
			public void OnButtonToggled(AUToggleButton button)
			{
				// Inactive toggles are ignored; they are only active while the dock is fanned out.
				if (! button.gameObject.activeSelf)
				{
					return;
				}
				
				// Radio behaviour: clear all, then turn on just the pressed one.
				ResetToggleButtons();
				
				PageManager.LanguageVersion lastLanguage = PageManager.Instance.languageVersion;
				
				PageManager.Instance.OnUserActivity();
				
				if (button == _englishToggle)
				{
					_englishToggle.isOn = true;
					PageManager.Instance.languageVersion = PageManager.LanguageVersion.ENGLISH;
				}
				else if (button == _germanToggle)
				{
					_germanToggle.isOn = true;
					PageManager.Instance.languageVersion = PageManager.LanguageVersion.GERMAN;
				}
				else if (button == _thaiToggle)
				{
					_thaiToggle.isOn = true;
					PageManager.Instance.languageVersion = PageManager.LanguageVersion.THAI;
				}
				
				// Listeners are told only on a real change; pressing the current language fires
				// nothing.
				if (lastLanguage != PageManager.Instance.languageVersion)
				{
					foreach (var listener in listeners)
					{
						listener.OnLanguageChanged(PageManager.Instance.languageVersion);
					}
				}
			}
		
		#endregion
		#region Scene Management
		
		void OnLevelWasLoaded(int level)
		{
			// This object survives scene loads, so each new page re-centres the strip and moves
			// the highlight.
			int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
			
			setupCurrentPage(current_page_index);
		}
		
		#endregion
		
		
		public void ResetButtons()
		{
			int current_page_index = PageManager.Instance.IndexOfPage(AUScene.currentLevelName);
			
			
			Debug.Log("Eneter ResetButtons: " + current_page_index);
			if (_previousButton != null)
			{
				Debug.Log("Eneter ResetButtons 1: ");
				// The previous button is hidden on the first page and shown on any other.
				if (current_page_index == 0) 
				{
				
					_previousButton.gameObject.SetActive(false);
				}
				else
				{
				
					_previousButton.gameObject.SetActive(true);
				}
			}
			
			
		}
		
		void setupCurrentPage(int current_page_index)
		{
				var name = "Thumbnail Pg";
				
				string add_on = "";
				// Builds the same zero-padded name as Start; e.g. index 4 gives "Thumbnail Pg05".
				if (current_page_index + 1 < 10) 
					add_on = "0";
				
				name = name + add_on;
				
				add_on = (current_page_index+1).ToString();
				
				name = name + add_on;
				
				// In the sample version the last page is shown by the sample thumbnail.
				if (_sample_thumbnail && _sample_thumbnail.activeSelf && current_page_index == PageManager.Instance.bookConfig.book.pages.Count-1)
				{
					name = "Thumbnail Pg_sample";
				}
				

				var current_thumbnail = GameObject.Find(name);
				if (current_thumbnail)
				{
					_currentSprite = current_thumbnail.GetComponent<AUSprite>();
					AULayer current_thumbnail_layer = _currentSprite.GetComponent<AULayer>();
					
					// Scrolls so the thumbnail's centre lands at x 512, then clamps to [_min_x,
					// 0]; e.g. a thumbnail 175 wide at x 711 gives 512 - 87.5 - 711 = -286.5.
					float _position_x = 512 - current_thumbnail_layer.size.x/2 - current_thumbnail_layer.position.x;
					
					_position_x = Mathf.Clamp(_position_x, _min_x, 0);
					
					if (_contentLayer != null)
					{
						_contentLayer.position = new Vector2(_position_x, _contentLayer.position.y);
					}
				}
				
				// The highlight follows the same 175-wide slots, with an 8 offset; index 2 gives x
				// 358.
				_highlightSprite.transform.localPosition = new Vector3(8 + current_page_index*175, _highlightSprite.transform.localPosition.y, _highlightSprite.transform.localPosition.z);
		}
			
		
		void restoreCurrentPage(int current_page_index)
		{
			
			_touchedSprite = null;
			
			// Centres on the target page before hiding, so the strip is already in place when the
			// new scene appears.
			setupCurrentPage(current_page_index);
			
			hide();
		}
		
	
		#region Anim
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			// Runs only after the slide up, since the slide down is played with this listener
			// removed.
			if (anim == _dockAnim)
			{
				if (PageManager.Instance.bookConfig.book.enable_language_option)
				{
					EnableToggleButtons(true);
				}
				
				// The fan-out plays without this listener, so its end triggers nothing; only the
				// fan-in added by hide reaches the branch below.
				_languageButtonAnim.RemoveListener(this);
				_languageButtonAnim.duration = _duration;
				_languageButtonAnim.fromValue = 0;
				_languageButtonAnim.toValue = 1;
				_languageButtonAnim.easingFunc = AUBasicAnim.EaseOut;
				
				if (!_languageButtonTargetAdded)
				{
				_languageButtonTargetAdded = true;
				_languageButtonAnim.AddTarget((float val) =>
				{
					_englishToggle.transform.localPosition = new Vector3( Mathf.Lerp(_toggleButtonOrigin.x, _englishButtonPos.x, val), Mathf.Lerp(_toggleButtonOrigin.y, _englishButtonPos.y, val), _englishToggle.transform.localPosition.z);
					_englishToggle.transform.localScale = new Vector3(val, val, 1);
					
					_germanToggle.transform.localPosition = new Vector3( Mathf.Lerp(_toggleButtonOrigin.x, _germanButtonPos.x, val), Mathf.Lerp(_toggleButtonOrigin.y, _germanButtonPos.y, val), _germanToggle.transform.localPosition.z);
					_germanToggle.transform.localScale = new Vector3(val, val, 1);
					
					_thaiToggle.transform.localPosition = new Vector3( Mathf.Lerp(_toggleButtonOrigin.x, _thaiButtonPos.x, val), Mathf.Lerp(_toggleButtonOrigin.y, _thaiButtonPos.y, val), _thaiToggle.transform.localPosition.z);
					_thaiToggle.transform.localScale = new Vector3(val, val, 1);
				});
				}
				
				_languageButtonAnim.Play(true);
			}
			else if (anim == _languageButtonAnim)
			{
				// Second stage of hiding: toggles go inactive, and the dock slides from shown to
				// hidden with the listener removed so its end doesn't restart the fan-out.
				EnableToggleButtons(false);
				
				_dockAnim.RemoveListener(this);
				_dockAnim.fromValue = _showPos;
				_dockAnim.toValue = _hidePos;
				
				_dockAnim.Play(true);

			}
		}
		#endregion
		
		private IEnumerator ExecuteActionAfterDelay(float delay_duration, System.Action<Object> callback)
        {
            // Waits the given seconds of scaled game time, then calls the callback with null.
            yield return new WaitForSeconds(delay_duration);

            callback(null);
        }
		
		private void MoveToPage(int page_index, bool is_next_page)
		{
			Debug.Log(page_index + " " + is_next_page);
			
			// Records the page, re-centres and hides the dock, then blocks input until enabled is
			// set back to true.
			PageManager.Instance.OnPageRead(page_index);

			restoreCurrentPage(page_index);
			
			_enabled = false;
			
			// is_next_page picks only the transition style; the target page is the same either
			// way.
			if (is_next_page)
			{
				AUScene.ChangeScene(PageManager.Instance.bookConfig.book.pages[page_index].id, PageManager.Instance.nextPageTransitionStyle);
			}
			else
			{
				AUScene.ChangeScene(PageManager.Instance.bookConfig.book.pages[page_index].id, PageManager.Instance.prevPageTransitionStyle);
			}
			
			ButtonSoundPlayer.PlayButtonSound(this);	
		}
		
			/// <summary>
			/// Reads and writes the _enabled input gate that MoveToPage clears.
			/// </summary>
			public bool enabled
			{
				get { return _enabled; }
				set 
				{ 
					_enabled = value;
				}
			}
		
	}
}
