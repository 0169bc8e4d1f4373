/*
 * Drives the alphabet strip of 26 letter buttons. A short, nearly still tap on a letter flips the
 * book to that letter's page and slides the strip to show it. The tap also animates an enlarging
 * copy of the new letter and a shrinking copy of the old one, each with a shadow. The touch
 * handlers record which letter was touched, when and where, and GoToPage runs only if the touch
 * ends on that same letter within the distance and time limits. The home, game and music buttons
 * switch between the cover, game mode and the music popups, using nav bar slide animations that
 * hand over to the game keypad and back. Three animations are stepped by hand in Update, and each
 * reports its end to OnBasicAnimEnded, which re-enables touches or swaps the visible layers.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc {
	[ExecuteInEditMode]
	public class AbcScrollBar:MonoBehaviour, AbcAlphabetButtonListener, AlphabetGameNavBarListener, AUBasicAnimListener, AUButtonListener, AUTouchListener {
		// public properties
		public AbcFlipPage flipPage;
		public AbcAboutSuse aboutSuse;

		public AUButton home1Button;
		public AUButton home2Button;
		public AUButton gameButton;
		public AUButton musicButton;

		public AULayer navBar;
		public AULayer navBarBg;
		public AULayer gameBg;
		public AULayer gameKeyPad;

		public AbcMusicSetting musicPopup1;
		public AbcMusicSetting musicPopup2;

		// private properties
		private AULayer _gameKeyPadLayer;
		
		private AULayer _scrollBarLayer;
		private AULayer _navBarOriginalLayer;
		private AULayer _navBarShadowLayer;
		private AULayer _navBarEnlargedLayer;
		
		/// <summary>
		/// -1 means no letter touch is being tracked; while it holds an index, OnLayerTouchBegan
		/// ignores new touches until the matching end or cancel resets it.
		/// </summary>
		private int _touchedLetterIndex = -1;
		private Vector2 _initialWorldPos;
		private float _touchBeganTime;

		private AUBasicAnim<float> _scrollAnim = new AUBasicAnim<float>();
		private AUBasicAnim<Vector2> _navBarEnterGameAnim = new AUBasicAnim<Vector2>();
		private AUBasicAnim<Vector2> _navBarQuitGameAnim = new AUBasicAnim<Vector2>();

		// private constants
		private Vector2 NAV_BAR_COVER_POS = new Vector2(680, 389);
		/// <summary>
		/// NAV_BAR_COVER_POS is the quit-game target and this is the enter-game target; Awake sets
		/// both as toValue of their animations.
		/// </summary>
		private Vector2 NAV_BAR_GAME_POS = new Vector2(547, 427);
		private const float NAV_DURATION = 0.8f;
		private const float SCROLL_DURATION = 0.4f;
		/// <summary>
		/// Unselected letters are drawn at 130/169 (about 0.769) of full size; the selected letter
		/// scales up to 1.
		/// </summary>
		private const float ORIGINAL_SCALE = 130 / 169f;

		/// <summary>
		/// A touch counts as a tap only if it ends within 20 world units of where it began and
		/// within 0.3 seconds.
		/// </summary>
		private const float MOVE_LIMIT = 20;
		private const float TIME_LIMIT = 0.3f;

		// public methods
		public void GoToPage(int letterIndex) {
			// Read before FlipToPage changes curPageIndex, so the loop below can find the letter
			// that must shrink.
			int oldIndex = flipPage.curPageIndex;

			// Hints are on for any letter page and off for the cover (-1).
			if (letterIndex != -1) {
				TurnOnBookHints();
			}
			else if (letterIndex == -1) {
				TurnOffBookHints();
			}

			flipPage.FlipToPage(letterIndex);

			// Strip width is 26 letters at 60 units plus 18 units of room for the enlarged letter,
			// 1578 in all.
			_scrollBarLayer.size = new Vector2(26 * 60 + 18, _scrollBarLayer.size.y);
			// Scroll target is clamped to [-798, 0]. For example, index 10 gives 351 - 600 = -249,
			// which is kept; index 2 gives 231, clamped to 0; index 25 gives -1149, clamped to
			// -798; the cover (-1) gives 411, clamped to 0.
			float tempScrollPos = 351 - 60 * letterIndex;
			if (tempScrollPos > 0)
				tempScrollPos = 0;
			else if (tempScrollPos < -798)
				tempScrollPos = -798;
			
			_scrollAnim.fromValue = _scrollBarLayer.position.x;
			_scrollAnim.toValue = tempScrollPos;
			_scrollAnim.Play(true);
			// Strip touches stay off while it scrolls; OnBasicAnimEnded sets maxTouches back to 1
			// when _scrollAnim ends.
			_scrollBarLayer.maxTouches = 0;
			
			AbcSampleModeHelper helper = AbcSampleModeHelper.GetInstance();
			
			// Letters before the selected one sit at 60*i+30, the selected one at 60*i+39, and
			// later ones at 60*i+48 to leave room for it. With letterIndex 3: i=2 gives 150, i=3
			// gives 219, i=4 gives 288. With -1, every letter sits at 60*i+30.
			for (int i = 0; i < 26; i++) {
				float curScale = (i == letterIndex) ? 1f : ORIGINAL_SCALE;
				float curX = 0f;
				if (letterIndex == -1 || i < letterIndex) {
					curX = 60 * i + 30f;
				} else if (i == letterIndex) {
					curX = 60 * i + 39f;
				} else if (i > letterIndex) {
					curX = 60 * i + 30f + 18f;
				}
				
				Vector2 curPos = new Vector2(curX, 30);
				
				// Relies on the children of _navBarOriginalLayer being ordered A to Z, so child i
				// is letter i.
				AbcAlphabetButton buttonRight = _navBarOriginalLayer.GetChild(i).GetComponent<AbcAlphabetButton>();
				
				buttonRight.MoveTo(curPos);
				buttonRight.ScaleTo(curScale);
				
				// The previously selected letter: the "Shrinking Button" overlay is placed on it
				// at full scale with its image, then shrinks and moves to the new slot while the
				// "Fade Out Shadow" follows and fades. When oldIndex is -1, no i matches and
				// nothing shrinks.
				if (i == oldIndex) {
					AbcAlphabetButton buttonLeft = _navBarEnlargedLayer.transform.FindChild("Shrinking Button").GetComponent<AbcAlphabetButton>();
					AULayer leftLayer = buttonLeft.GetComponent<AULayer>();
					
					leftLayer.scale = new Vector2(1, 1);
					buttonLeft.ScaleTo(ORIGINAL_SCALE);

					leftLayer.center = buttonRight.GetComponent<AULayer>().center;
					buttonLeft.MoveTo(curPos);
					// 65 is 'A', so i maps to the letters A to Z. In sample mode, letters at or
					// past SampleLetters get the grey image.
					char tempLetter = (char)(65 + i);
					if (helper.IsSampleMode() && i >= helper.SampleLetters()) {
						buttonLeft.GetComponent<AUSprite>().SetImage(tempLetter + "_BOX_78_grey");
					}
					else {
						buttonLeft.GetComponent<AUSprite>().SetImage(tempLetter + "_BOX_78");
					}
					leftLayer.opacity = 1;
					
					AbcAlphabetButtonShadow shadow = _navBarShadowLayer.transform.FindChild("Fade Out Shadow").GetComponent<AbcAlphabetButtonShadow>();
					shadow.GetComponent<AULayer>().center = leftLayer.center;
					shadow.MoveTo(curPos);
					
					shadow.FadeOut();
				}
				
				// The newly selected letter mirrors the step above: the "Enlarging Button" starts
				// at ORIGINAL_SCALE and grows to 1, and the "Fade In Shadow" fades in.
				if (i == letterIndex) {
					AbcAlphabetButton buttonLeft = _navBarEnlargedLayer.transform.FindChild("Enlarging Button").GetComponent<AbcAlphabetButton>();
					AULayer leftLayer = buttonLeft.GetComponent<AULayer>();
					
					leftLayer.scale = new Vector2(ORIGINAL_SCALE, ORIGINAL_SCALE);
					buttonLeft.ScaleTo(1f);

					leftLayer.center = buttonRight.GetComponent<AULayer>().center;
					buttonLeft.MoveTo(curPos);
					char tempLetter = (char)(65 + i);
					if (helper.IsSampleMode() && i >= helper.SampleLetters()) {
						buttonLeft.GetComponent<AUSprite>().SetImage(tempLetter + "_BOX_78_grey");
					}
					else {
						buttonLeft.GetComponent<AUSprite>().SetImage(tempLetter + "_BOX_78");
					}
					leftLayer.opacity = 1;
					
					AbcAlphabetButtonShadow shadow = _navBarShadowLayer.transform.FindChild("Fade In Shadow").GetComponent<AbcAlphabetButtonShadow>();
					shadow.GetComponent<AULayer>().center = leftLayer.center;
					shadow.MoveTo(curPos);
					
					shadow.FadeIn();
				}
			}

			// On the cover no letter is selected, so the enlarging overlay and its shadow are
			// hidden by opacity instead of animated.
			if (letterIndex == -1) {
				AbcAlphabetButton buttonLeft = _navBarEnlargedLayer.transform.FindChild("Enlarging Button").GetComponent<AbcAlphabetButton>();
				AULayer leftLayer = buttonLeft.GetComponent<AULayer>();
				leftLayer.opacity = 0f;
				
				AbcAlphabetButtonShadow shadow = _navBarShadowLayer.transform.FindChild("Fade In Shadow").GetComponent<AbcAlphabetButtonShadow>();
				AULayer shadowLayer = shadow.GetComponent<AULayer>();
				shadowLayer.opacity = 0.0f;
				
			}
			
		}
		
		// private methods
		void Awake() {
			// Looks up scene layers by name. The strip's three children hold the letters, their
			// shadows and the enlarged overlay copies.
			_gameKeyPadLayer = GameObject.Find("_6_NavBar Background").GetComponent<AULayer>();
			
			_scrollBarLayer = GetComponent<AULayer>();
			_navBarOriginalLayer = _scrollBarLayer.transform.FindChild("_1_original_letters").GetComponent<AULayer>();
			_navBarShadowLayer = _scrollBarLayer.transform.FindChild("_2_shadow").GetComponent<AULayer>();
			_navBarEnlargedLayer = _scrollBarLayer.transform.FindChild("_3_enlarged_letters").GetComponent<AULayer>();
			
			// Only in the editor, and only when the strip has no children, creates 26 sprite
			// layers named "A" to "Z" at their unselected positions. The names matter because
			// GetIndexOfLetter turns the first character into the index.
			if (!Application.isPlaying && _scrollBarLayer.childCount == 0) {
				for (int i = 0; i < 26; ++i) {
					char letter = (char)(65 + i);
					AULayer buttonLayer = AUInstantiator.CreateSpriteLayer();
					(buttonLayer as Object).name = "" + letter;
					buttonLayer.GetComponent<AUSprite>().SetImage(letter + "_BOX_78");
					buttonLayer.parent = _scrollBarLayer;
					buttonLayer.scale = new Vector2(ORIGINAL_SCALE, ORIGINAL_SCALE);
					buttonLayer.center = new Vector2(60 * i + 30, 30);
					
					buttonLayer.gameObject.AddComponent<AbcAlphabetButton>();
				}

			}
			
			// Registers this object as the touch listener of every letter, so taps reach the
			// OnLayerTouch handlers.
			for (int i = 0; i < _navBarOriginalLayer.childCount; ++i) {
				AULayer child = _navBarOriginalLayer.GetChild(i);
				child.AddListener(this);
			}
			
			_scrollAnim.AddListener(this);
			// The scroll animation writes only the x of the strip position and keeps y.
			_scrollAnim.AddTarget(delegate(float val) {
				_scrollBarLayer.position = new Vector2(val, _scrollBarLayer.position.y);
			});
			_scrollAnim.duration = SCROLL_DURATION;
			_scrollAnim.easingFunc = AUBasicAnim.EaseInOut;
			
			_navBarEnterGameAnim.AddListener(this);
			_navBarEnterGameAnim.AddTarget(delegate(Vector2 val) {
				navBar.position = val;
			});
			_navBarEnterGameAnim.duration = NAV_DURATION;
			_navBarEnterGameAnim.easingFunc = AUBasicAnim.EaseInOut;
			// toValue is fixed here; fromValue is taken from the current nav bar position each
			// time the animation plays.
			_navBarEnterGameAnim.toValue = NAV_BAR_GAME_POS;
			
			_navBarQuitGameAnim.AddListener(this);
			_navBarQuitGameAnim.AddTarget(delegate(Vector2 val) {
				navBar.position = val;
			});
			_navBarQuitGameAnim.duration = NAV_DURATION;
			_navBarQuitGameAnim.easingFunc = AUBasicAnim.EaseInOut;
			_navBarQuitGameAnim.toValue = NAV_BAR_COVER_POS;
			
			home1Button.AddListener(this);
			home2Button.AddListener(this);
			
			// Only the shrinking overlay reports OnAnimEnded, which hides it when its animation
			// finishes.
			AbcAlphabetButton shrinkingButton = _navBarEnlargedLayer.transform.FindChild("Shrinking Button").GetComponent<AbcAlphabetButton>();
			shrinkingButton.AddListener(this);
			
			// Receives the keypad's open and close callbacks, OnNavBarOpenEnded and
			// OnNavBarCloseEnded.
			_gameKeyPadLayer.GetComponent<AlphabetGameNavBar>().AddListener(this);
		}

		/// <summary>
		/// Set once the sample helper has initialized and the letter images have been applied;
		/// Update polls the helper until then.
		/// </summary>
		private bool _sampleHelperInitialized = false;

		void Update() {
			if (!_sampleHelperInitialized) {
				AbcSampleModeHelper helper = AbcSampleModeHelper.GetInstance();
				if (helper.IsInitialized()) {
					if (helper.IsSampleMode()) {
						// In sample mode, greys the letters from SampleLetters to Z inside the
						// strip's first child; otherwise it restores the normal images for the
						// same range.
						AULayer layerWrapper = _scrollBarLayer.GetChild(0);
					
						for (int i = helper.SampleLetters(); i < 26; ++i) { 
							char letter = (char)(65 + i);
							AUSprite sprite = layerWrapper.GetChild(i).GetComponent<AUSprite>();
							sprite.SetImage(letter + "_BOX_78_grey");
						}
					}
					else {
						AULayer layerWrapper = _scrollBarLayer.GetChild(0);
						
						for (int i = helper.SampleLetters(); i < 26; ++i) { 
							char letter = (char)(65 + i);
							AUSprite sprite = layerWrapper.GetChild(i).GetComponent<AUSprite>();
							sprite.SetImage(letter + "_BOX_78");
						}
					}

					_sampleHelperInitialized = true;
				}
			}

			// The animations advance only through these per-frame calls.
			_scrollAnim.Update();
			_navBarEnterGameAnim.Update();
			_navBarQuitGameAnim.Update();
		}

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			Debug.Log("Call AbcScrollBar: OnLayerTouchBegan:" + layer.LocalToWorld(evt.pos) + ", " + _initialWorldPos);
			
			// Only one letter touch is tracked at a time.
			if (_touchedLetterIndex != -1) {
				return false;
			}
			
			// Touches are ignored during page flips and transitions and while the about panel is
			// shown or animating; the tracker stays at -1.
			if (flipPage.isFlipping || 
			    flipPage.isTransitioning || 
			    aboutSuse.isPlayingAnim || 
			    aboutSuse.isShown) {
				return false;
			}
			
			// The index comes from the layer name's first character, so "C" gives 67 - 65 = 2.
			_touchedLetterIndex = GetIndexOfLetter(layer.name);
			_initialWorldPos = layer.LocalToWorld(evt.pos);
			_touchBeganTime = Time.realtimeSinceStartup;
			
			return false;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			Debug.Log("Call AbcScrollBar: OnLayerTouchMoved:" + layer.LocalToWorld(evt.pos) + ", " + _initialWorldPos);
			
			// Apart from these checks, moves do nothing; the method returns false in every case.
			int index = GetIndexOfLetter(layer.name);
			if (index != _touchedLetterIndex) {
				return false;
			}
			
			if (flipPage.isFlipping || 
			    flipPage.isTransitioning || 
			    aboutSuse.isPlayingAnim || 
			    aboutSuse.isShown) {
				return false;
			}
			
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			Debug.Log("Call AbcScrollBar: OnLayerTouchEnded:" + layer.LocalToWorld(evt.pos) + ", " + _initialWorldPos);
			
			int index = GetIndexOfLetter(layer.name);
			Debug.Log("Call AbcScrollBar: OnLayerTouchEnded:" + index + " ---- " + _touchedLetterIndex);
			if (index != _touchedLetterIndex) {
				return false;
			}
			// The tracker is reset before the remaining checks, so a rejected tap still frees it.
			_touchedLetterIndex = -1;
			
			if (flipPage.isFlipping || 
			    flipPage.isTransitioning || 
			    aboutSuse.isPlayingAnim || 
			    aboutSuse.isShown) {
				return false;
			}
			
			// A touch released 25 units away, or after 0.35 seconds, counts as a drag or a hold
			// and does not change the page.
			if (Vector2.Distance(layer.LocalToWorld(evt.pos), _initialWorldPos) > MOVE_LIMIT) {
				return false;
			}
			
			if (Time.realtimeSinceStartup - _touchBeganTime > TIME_LIMIT) {
				return false;
			}
			// Tapping the letter of the page already shown does nothing.
			if (index == flipPage.curPageIndex) {
				return false;
			}

			GoToPage(index);

			return false;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			int index = GetIndexOfLetter(layer.name);
			if (index != _touchedLetterIndex) {
				return;
			}
			// A cancel clears the tracker only for the letter being tracked.
			_touchedLetterIndex = -1;
		}

		public void OnBasicAnimEnded(AUBasicAnim anim) {
			if (anim == _scrollAnim) {
				// The strip accepts touches again once the scroll settles.
				_scrollBarLayer.maxTouches = 1;
			}
			else if (anim == _navBarEnterGameAnim) {
				// Once the nav bar reaches the game position it is hidden and the keypad is shown
				// and opened; OnNavBarOpenEnded then enables home2 and music.
				navBar.opacity = 0;
				_gameKeyPadLayer.opacity = 1;
				_gameKeyPadLayer.GetComponent<AlphabetGameNavBar>().PlayOpenAnim();
			}
			else if (anim == _navBarQuitGameAnim) {
				// Undoes the 1.144 horizontal stretch applied when entering game mode.
				navBarBg.scale = new Vector2(1, 1);
				musicButton.enabled = true;
			}
		}

		public void OnButtonDown(AUButton button) {
		}

		public void OnButtonUp(AUButton button) {
			if (button == home1Button) {
				// Every button ignores presses during page flips and transitions, while the about
				// panel is active, or while any finger is on the strip.
				if (flipPage.isFlipping || flipPage.isTransitioning || aboutSuse.isPlayingAnim || aboutSuse.isShown) {
					return;
				}

				if (_scrollBarLayer.touchesCount > 0) {
					return;
				}

				// Nav bar opacity 0 means game mode (set in OnBasicAnimEnded), so home1 and game
				// do nothing there.
				if (navBar.opacity == 0)
					return;

				// home1 returns to the cover only from a letter page.
				if (flipPage.curPageIndex != -1) {
					GoToPage(-1);
					// hide music settings
					HideMusicSetting();
				}
			}
			else if (button == gameButton) {
				if (flipPage.isFlipping || flipPage.isTransitioning || aboutSuse.isPlayingAnim || aboutSuse.isShown) {
					return;
				}
				
				if (_scrollBarLayer.touchesCount > 0) {
					return;
				}
				
				if (navBar.opacity == 0)
					return;

				// Game mode starts only from the cover: nav bar touches are disabled, its
				// background widened, the bar slid to NAV_BAR_GAME_POS and the strip scrolled back
				// to 0.
				if (flipPage.curPageIndex == -1) {
					flipPage.EnterGameMode();
					navBar.childrenTouchDisabled = true;
					navBarBg.scale = new Vector2(1.144f, 1);
					_navBarEnterGameAnim.fromValue = navBar.position;
					_navBarEnterGameAnim.Play(true);
					
					_scrollAnim.fromValue = _scrollBarLayer.position.x;
					_scrollAnim.toValue = 0;
					_scrollAnim.Play(true);
					_scrollBarLayer.maxTouches = 0;

					// hide music settings
					HideMusicSetting();
				}
			}
			else if (button == home2Button) {
				if (flipPage.isFlipping || flipPage.isTransitioning || aboutSuse.isPlayingAnim || aboutSuse.isShown) {
					return;
				}

				if (_scrollBarLayer.touchesCount > 0) {
					return;
				}
				
				// Leaving game mode takes two stages: the keypad close animation, then
				// OnNavBarCloseEnded quits game mode and slides the bar back. musicButton is
				// re-enabled when that slide ends, and home2 when the keypad next opens.
				home2Button.enabled = false;
				musicButton.enabled = false;
				_gameKeyPadLayer.GetComponent<AlphabetGameNavBar>().PlayCloseAnim();
				gameBg.childrenTouchDisabled = true;
				gameKeyPad.childrenTouchDisabled = true;

				// hide music settings
				HideMusicSetting();
			}
			else if (button == musicButton) {
				if (flipPage.isFlipping || flipPage.isTransitioning || aboutSuse.isPlayingAnim || aboutSuse.isShown) {
					return;
				}

				if (_scrollBarLayer.touchesCount > 0) {
					return;
				}

				// display correct music settings panel based on navbar's opacity since they are mutually exclusive
				if (navBar.opacity == 1) {
					musicPopup1.OnButtonClicked();
				} else if (navBar.opacity == 0) {
					musicPopup2.OnButtonClicked();
				}
			}
		}

		public void OnAnimEnded(AbcAlphabetButton alphabetButton) {
			AULayer layer = alphabetButton.GetComponent<AULayer>();
			// Hides the overlay once its scale or move animation has finished.
			layer.opacity = 0;
		}

		public void OnNavBarOpenEnded(AlphabetGameNavBar navbar) {
			home2Button.enabled = true;
			musicButton.enabled = true;
		}

		public void OnNavBarCloseEnded(AlphabetGameNavBar navbar) {
			// Restores nav bar touches and opacity before the slide back, the reverse of the enter
			// sequence.
			flipPage.QuitGameMode();

			navBar.childrenTouchDisabled = false;
			_gameKeyPadLayer.opacity = 0;
			navBar.opacity = 1;
			
			_navBarQuitGameAnim.fromValue = navBar.position;
			_navBarQuitGameAnim.Play(true);
		}

		private int GetIndexOfLetter(string letter) {
			// "A" gives 0 and "Z" gives 25. An empty name would throw.
			return (int)letter[0] - 65;
		}

		private void TurnOnBookHints() {
			// The hint named "_10_hint_letter_sound" is turned off here instead of on;
			// AbcSlidingCard turns it on when the card is pulled out.
			Object[] hints = FindObjectsOfType(typeof(AbcBookHint));

			foreach (Object _hint in hints) {
				AbcBookHint hint = (AbcBookHint)_hint;

				// sound hint stays off
				if (hint.name != "_10_hint_letter_sound") {
					hint.TurnOn();	
				} 
				else {
					hint.TurnOff();
				}
			}
		}

		private void TurnOffBookHints() {
			Object[] hints = FindObjectsOfType(typeof(AbcBookHint));
			
			foreach (Object _hint in hints) {
				AbcBookHint hint = (AbcBookHint)_hint;
				hint.TurnOff();	
			}
		}

		private void HideMusicSetting() {
			// Both popups are hidden because the caller does not check which mode's popup is open.
			musicPopup1.Hide();
			musicPopup2.Hide();
		}
	}
}
