/*
 * Runs the interactive binoculars page. Three glow overlays take turns on a four-second cycle and
 * start the scene's actions: the bird takes off and then follows the finger, the baby birds play
 * animation and sound, and the camera glow opens a full-screen binocular view. The binocular view
 * is a small state machine held in _binacularOperation. Button presses in OnButtonUp start chains
 * of AUBasicAnim tweens, and OnBasicAnimEnded moves each chain on to its next step. Update
 * advances every tween and watches the narration audio. Buttons stay disabled while a chain runs
 * and come back at its final step.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	/// <summary>
	/// Page 7 - Binoculars.
	/// </summary>
	public class DalviZaTeddyDayPage7Binoculars : MonoBehaviour, AUSceneListener, AUAnimationsListener, AUBasicAnimListener, AUTouchListener, AUButtonListener, AUVideoSpriteListener, GlowSpriteListener
	{
		#region Private variables
		// Misc.
		private AUAnimations _birdAnim;
		private AUAnimations _babyBird1Anim;
		private AUAnimations _babyBird2Anim;
		/// <summary>
		/// Index of the glow shown on the current overlay cycle, kept in 0..2 by activateOverlay.
		/// </summary>
		private int _whichOverlay;
		private bool _isBirdFlying;
		private bool _isBinocularModeOn;
		/// <summary>
		/// Set once a landing flight toward the perch has started. It is cleared only after the
		/// landing animation ends, and while it is set, steering touches are ignored.
		/// </summary>
		private bool _isBirdLanding;
		/// <summary>
		/// True while _birdMoveAnim is running. BirdFlyMove reads it to stop a flight that is still
		/// in progress before starting a new one.
		/// </summary>
		private bool _isbirdmoveaction;
		private AudioSource _crowcawAudioSource;
		private AudioSource _birdcawAudioSource;
		private AudioSource _crowBabyLongAudioSource;
		private GameObject _bird_go;
		private AUBasicAnim<Vector3> _birdMoveAnim = new AUBasicAnim<Vector3>();
		/// <summary>
		/// Which baby-bird sequence the last touch picked (0, 1 or 2). OnAnimationEnded reads it to
		/// chain the second bird's animation or to show the glow again.
		/// </summary>
		private int _babyBirdAnimType;
		private AUPlane _interiorZoomSharp;
		private AUPlane _interiorZoomBlur;
		private AUPlane _interiorOutSharp;
		private AUPlane _interiorOutBlur;
		private AUPlane _windowBar;
		private AUPlane _binacular;
		private AUButton _zoomInButtonZoomOut;
		private AUButton _zoomInButtonZoomIn;
		private AUButton _zoomOutButtonZoomOut;
		private AUButton _zoomOutButtonZoomIn;
		private AUButton _focusButton;
		private AUButton _exitButton;
		private AUBasicAnim<Vector3> _windowMoveAnim = new AUBasicAnim<Vector3>();
		private AUBasicAnim<float> _windowScaleAnim = new AUBasicAnim<float>();
		private AUBasicAnim<float> _fadeAnim = new AUBasicAnim<float>();
		private AUBasicAnim<Vector3> _interiorMoveAnim = new AUBasicAnim<Vector3>();
		private AUBasicAnim<float> _interiorScaleAnim = new AUBasicAnim<float>();
		private AUBasicAnim<float> _interiorFadeAnim = new AUBasicAnim<float>();
		private AUBasicAnim<float> _interiorScale2Anim = new AUBasicAnim<float>();
		private AUVideoSprite _videoBackground;
		private GlowSprite _cameraGlow;
		private GlowSprite _babyBirdGlow;
		private GlowSprite _birdGlow;
		private TeddyDayScene _scene;
		/// <summary>
		/// Camera viewport captured in Awake. The exit button restores it after binocular mode
		/// changes the viewport to a 4:3 rectangle.
		/// </summary>
		private Rect _cameraOrigPixelRect;
		private GameObject[] _text_go = new GameObject[2];
		/// <summary>
		/// Set by the SetText callback. Update only looks for the end of the narration once this
		/// flag is on.
		/// </summary>
		private bool _textAudioIsPlayed = false;
		private AudioSource _textAudioSource;
		/// <summary>
		/// Makes sure OnTextAudioComplete fires at most once for each narration that starts.
		/// </summary>
		private bool _textAudioCompleteNotified = false;

		private GameObject _englishButtons;
		private GameObject _chineseButtons;
		private GameObject _germanButtons;
		private GameObject _thaiButtons;

		/// <summary>
		/// Binocular view states. Zoom-out is the wide window view and zoom-in is the close view;
		/// each has a focused variant reached through the focus button.
		/// </summary>
		enum BinacularOperation
		{
			OperationZoomOut,
			OperationZoomIn,
			OperationZoomOutFocus,
			OperationZoomInFocus
		}

		private BinacularOperation _binacularOperation;
		#endregion
		/// <summary>
		/// Turns off all four language button groups, then turns on the one for the current
		/// language. The six AUButton references are looked up only after that, because
		/// GameObject.Find returns only active objects, so the buttons found belong to the visible
		/// group. This is why it runs again on each language change.
		/// </summary>
		private void EnableButtonBasedonLanguage ()
		{
			_englishButtons.SetActive (false);
			_chineseButtons.SetActive (false);
			_germanButtons.SetActive (false);
			_thaiButtons.SetActive (false);
			switch (PageManager.Instance.languageVersion) {
			case PageManager.LanguageVersion.ENGLISH:
				_englishButtons.SetActive (true);
				break;

			case PageManager.LanguageVersion.CHINESE:
				_chineseButtons.SetActive (true);
				break;

			case PageManager.LanguageVersion.GERMAN:
				_germanButtons.SetActive (true);
				break;
			case PageManager.LanguageVersion.THAI:
				_thaiButtons.SetActive (true);
				break;
			}
			
			_zoomInButtonZoomOut = GameObject.Find ("16_pg7_ZoomIn_Button_ZoomOut").GetComponent<AUButton> ();
			_zoomInButtonZoomIn = GameObject.Find ("17_pg7_ZoomIn_Button_ZoomIn").GetComponent<AUButton> ();
			_zoomOutButtonZoomOut = GameObject.Find ("18_pg7_ZoomOut_Button_ZoomOut").GetComponent<AUButton> ();
			_zoomOutButtonZoomIn = GameObject.Find ("19_pg7_ZoomOut_Button_ZoomIn").GetComponent<AUButton> ();
			_focusButton = GameObject.Find ("20_pg7_Focus_Button").GetComponent<AUButton> ();
			_exitButton = GameObject.Find ("21_pg7_Exit_Button").GetComponent<AUButton> ();

		}

		///Takes care of initializing.
		void Awake ()
		{
			// Stored before anything can change the viewport, so the exit button can restore the
			// original rectangle.
			_cameraOrigPixelRect = Camera.main.pixelRect;

			//Texts
			_text_go [0] = GameObject.Find ("pg7_text_gameobject");
			_text_go [1] = GameObject.Find ("pg7_text_gameobject2");
			GetComponent<TeddyDayScene> ().languageChangeFunc = new TeddyDayScene.LanguageChangeFunc (OnLanguageChanged);
			_textAudioSource = GameObject.Find ("pg7_text_read").GetComponent<AudioSource> ();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			_englishButtons = GameObject.Find ("16_pg7_buttons_english");
			_chineseButtons = GameObject.Find ("16_pg7_buttons_chinese");
			_germanButtons = GameObject.Find ("16_pg7_buttons_german");
			_thaiButtons = GameObject.Find ("16_pg7_buttons_thai");
			_videoBackground = GameObject.Find ("1_pg7_Video_Background").GetComponent<AUVideoSprite> ();
			_videoBackground.Load (PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page7_bg_anim.m4v", 1024, 768);
			_cameraGlow = GameObject.Find ("2_pg7_Camera_Glow").GetComponent<GlowSprite> ();
			_babyBirdGlow = GameObject.Find ("3_pg7_Baby_Bird_Glow").GetComponent<GlowSprite> ();
			_birdGlow = GameObject.Find ("4_pg7_Bird_Glow").GetComponent<GlowSprite> ();
			_bird_go = GameObject.Find ("7_pg7_Bird");
			_birdAnim = _bird_go.GetComponent<AUAnimations> ();
			_babyBird1Anim = GameObject.Find ("5_pg7_Baby_Bird1").GetComponent<AUAnimations> ();
			_babyBird2Anim = GameObject.Find ("6_pg7_Baby_Bird2").GetComponent<AUAnimations> ();

			// Hides all three glows so none shows before the overlay cycle first selects one.
			DisableInteraction ();

			_crowcawAudioSource = GameObject.Find ("pg7_Crowcaw_Audio").GetComponent<AudioSource> ();
			_birdcawAudioSource = GameObject.Find ("pg7_Birdcaw_Audio").GetComponent<AudioSource> ();
			_crowBabyLongAudioSource = GameObject.Find ("pg7_CrowBabyLong_Audio").GetComponent<AudioSource> ();
			_interiorZoomSharp = GameObject.Find ("10_pg7_Interior_Zoom_Sharp").GetComponent<AUPlane> ();
			_interiorZoomBlur = GameObject.Find ("11_pg7_Interior_Zoom_Blur").GetComponent<AUPlane> ();
			_interiorOutSharp = GameObject.Find ("12_pg7_Interior_Out_Sharp").GetComponent<AUPlane> ();
			_interiorOutBlur = GameObject.Find ("13_pg7_Interior_Out_Blur").GetComponent<AUPlane> ();
			_windowBar = GameObject.Find ("14_pg7_Window_Bar").GetComponent<AUPlane> ();
			_binacular = GameObject.Find ("15_pg7_Binacular").GetComponent<AUPlane> ();

			// Must run before SetBinocularMode, which switches off the renderers of the buttons
			// this call looks up.
			EnableButtonBasedonLanguage ();
			_scene = GetComponent<TeddyDayScene> ();
			_isBirdFlying = false;

			// Starts outside binocular mode: the page text is shown and every binocular plane and
			// button is hidden.
			SetBinocularMode (false);

			// activateOverlay increments before it picks, so the first glow shown is the camera
			// glow (index 1), followed by 2, 0, 1 and so on.
			_whichOverlay = 0;
			StartCoroutine (RandomizedBirdSound ());
			StartCoroutine (activateOverlay ());
		}

		///Use for initialization.
		void Start ()
		{
		}

		#region Language Changing Methods

		///Called when the page language is changed.
		///It sets the texts.
		public void OnLanguageChanged (PageManager.LanguageVersion language)
		{
			// Reset so the reading for the new language gets its own completion call from Update.
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText (new CoroutineManager (this), 7, _text_go, _textAudioSource, true, delegate(UnityEngine.Object val) {
				_textAudioIsPlayed = true;
			});
			EnableButtonBasedonLanguage ();
			// Leaves binocular mode, so the text for the new language is visible. This does not
			// restore the camera rectangle or the dock.
			SetBinocularMode (false);
		}

		private void OnTextAudioComplete ()
		{
			PageManager.Instance.SetText (new CoroutineManager (this), 7, _text_go, _textAudioSource, false, null);
		}

		#endregion

		#region Text Changing and enabling Methods
		///Enables text.
		///@pre:	The parameter specifies if text should be enabled or not.
		///@post:	The texts are enabled or disabled based on the parameter value.
		private void ShouldDisplayText (bool display)
		{			
			_text_go [0].SetActive (display);
			_text_go [1].SetActive (display);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Switches between page mode and binocular mode. The text is always shown in the opposite
		/// state. Turning the mode on only enables and shows the buttons; the caller shows the
		/// planes. Turning it off hides every plane and button.
		/// </summary>
		private void SetBinocularMode (bool is_enable)
		{
			ShouldDisplayText (!is_enable);
			if (is_enable) {
				_isBinocularModeOn = true;
				EnableBinacularButtons ();
			} else {
				_isBinocularModeOn = false;
				_interiorZoomSharp.renderer.enabled = false;
				_interiorZoomBlur.renderer.enabled = false;
				_interiorOutSharp.renderer.enabled = false;
				_interiorOutBlur.renderer.enabled = false;
				_windowBar.renderer.enabled = false;
				_binacular.renderer.enabled = false;
				_zoomInButtonZoomOut.renderer.enabled = false;
				_zoomInButtonZoomIn.renderer.enabled = false;
				_zoomOutButtonZoomOut.renderer.enabled = false;
				_zoomOutButtonZoomIn.renderer.enabled = false;
				_focusButton.renderer.enabled = false;
				_exitButton.renderer.enabled = false;
			}
		}

		/// <summary>
		/// Repeats every three seconds for the life of the page by starting a fresh copy of itself.
		/// Only while the bird flies outside binocular mode does it roll Random.Range(0, 5), which
		/// gives 0..4, and play the caw on 0 or 4, a two-in-five chance per tick.
		/// </summary>
		private IEnumerator RandomizedBirdSound ()
		{
			if (!_isBinocularModeOn && _isBirdFlying) {
				int animNum = UnityEngine.Random.Range (0, 5);
				if (animNum == 0 || animNum == 4) {
					_crowcawAudioSource.Play ();
				}
			}

			yield return new WaitForSeconds (3);

			StartCoroutine (RandomizedBirdSound ());
		}

		///This method starts the animation for the 3 overlays.
		private IEnumerator activateOverlay ()
		{
			// Steps 0 -> 1 -> 2 -> 0. Example: a value of 2 becomes (2 + 1) % 3 = 0, which selects
			// the bird glow.
			_whichOverlay = (_whichOverlay + 1) % 3;
			switch (_whichOverlay) {
			case 0:
				// While the bird is in the air its glow is not restarted on this slot. Slot 2 then
				// uses the bird glow in place of the baby-bird glow, so touching it can call the
				// bird down.
				if (!_isBirdFlying) {
					_birdGlow.renderer.enabled = true;
					_birdGlow.StartAnimation ();
				}
				break;

			case 1:
				_cameraGlow.renderer.enabled = true;
				_cameraGlow.StartAnimation ();
				break;

			case 2:
				if (!_isBirdFlying) {
					_babyBirdGlow.renderer.enabled = true;	
					_babyBirdGlow.StartAnimation ();
				} else {
					_birdGlow.renderer.enabled = true;	
					_birdGlow.StartAnimation ();
				}
				break;
			}
			yield return new WaitForSeconds (4);
			// Starts the next step as a new coroutine, so the cycle runs every four seconds for as
			// long as this component is running coroutines.
			StartCoroutine (activateOverlay ());
		}

		///Hides all glow overlays.
		private void DisableInteraction ()
		{
			_cameraGlow.renderer.enabled = false;
			_babyBirdGlow.renderer.enabled = false;
			_birdGlow.renderer.enabled = false;
		}

		///Shows all glow overlays.
		private void EnableInteraction ()
		{
			_cameraGlow.renderer.enabled = true;
			_babyBirdGlow.renderer.enabled = true;
			_birdGlow.renderer.enabled = true;
		}
		#endregion

		#region  Interaction methods
		///This method takes care of the on touch interaction.
		///@pre:	The parameters are glow sprite and distance between current touch position and glow sprite.
		///@post:	The respective touch(if already not done) is performed on eachOverlaySprite touch.
		public void OnGlowSpriteTouched (GlowSprite glow, float dist)
		{
			// Touches on glows do nothing while the binocular view is open.
			if (_isBinocularModeOn)
				return;
			if (glow == _birdGlow) {
				if (!_isBirdFlying && !_isBirdLanding) {
					if (_isBinocularModeOn)
						return;
					// First touch on a bird that is at rest: takeoff. OnAnimationEnded then
					// switches the bird from the fly animation to the loop animation.
					_isBirdFlying = true;
					_birdAnim.PlayAnimByName ("DalviZaTeddyDay_pg07_bird_fly_anim");
					_crowcawAudioSource.Play ();
				} else {
					UnityEngine.Debug.Log ("call landing");
					// A touch while the bird flies sends it back to its perch. BirdFlyMove must
					// run before the flags change, because it returns early unless the bird is
					// flying and not landing. If the bird is already landing, that early return
					// makes this branch change nothing.
					BirdFlyMove (new Vector2 (628, 690));
					_isBirdFlying = false;
					_isBirdLanding = true;
				}
			} else if (glow == _babyBirdGlow) {
				if (_isBinocularModeOn)
					return;
				_babyBird1Anim.StopAllAnims ();
				_babyBird2Anim.StopAllAnims ();
				// Random.Range(0, 3) gives 0, 1 or 2. With 0 both babies play together with the
				// caw. With 1 or 2 one baby plays and OnAnimationEnded starts the other afterward.
				_babyBirdAnimType = UnityEngine.Random.Range (0, 3);
				if (_babyBirdAnimType == 0) {
					_babyBird1Anim.PlayDefault (AUAnimations.AnimationType.Once, 0);
					_babyBird2Anim.PlayDefault (AUAnimations.AnimationType.Once, 0);
					_birdcawAudioSource.Play ();
				} else if (_babyBirdAnimType == 1) {
					_babyBird1Anim.PlayDefault (AUAnimations.AnimationType.Once, 0);
					_crowBabyLongAudioSource.Play ();
				} else {
					_babyBird2Anim.PlayDefault (AUAnimations.AnimationType.Once, 0);
					_crowBabyLongAudioSource.Play ();
				}
			} else if (glow == _cameraGlow) {
				if (_isBinocularModeOn)
					return;
				// The binocular view always opens in the wide zoom-out state. SetBinocularMode
				// reads this value through ShowBinacularButtons, so it has to be set before that
				// call.
				_binacularOperation = BinacularOperation.OperationZoomOut;
				SetBinocularMode (true);
				_scene.ResetDock (false);
				// Sets the viewport to a 4:3 rectangle for the binocular artwork. The exit path
				// restores the rectangle saved in Awake.
				Camera.main.pixelRect = AUCameraUtils.ComputePixelRect (1024.0f / 768);
				BinacularReset ();
				_binacularOperation = BinacularOperation.OperationZoomOut;
				// The wide view opens blurred, and the focus button has to be pressed to sharpen
				// it.
				_interiorOutBlur.renderer.enabled = true;
				_windowBar.renderer.enabled = true;
				_binacular.renderer.enabled = true;
				_zoomInButtonZoomOut.renderer.enabled = true;
				_zoomOutButtonZoomOut.renderer.enabled = true;
				_focusButton.renderer.enabled = true;
				_exitButton.renderer.enabled = true;
			}
		}
		#endregion

		#region AUVideoSprite Overrides
		///Called when video is completed.
		public void OnVideoSpriteCompleted (AUVideoSprite videoSprite, string videoName)
		{
		}
		#endregion
		#region Monobehaviour callbacks (if any)
		///Use for updating something each time
		void Update ()
		{

			// Runs once per narration. The callback set _textAudioIsPlayed when the reading
			// started; as soon as the source stops playing, OnTextAudioComplete is called and the
			// notified flag stops a second call.
			if (_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified) {
				_textAudioCompleteNotified = true;
				OnTextAudioComplete ();
			}
			
			// update bird fly pos
			_birdMoveAnim.Update ();
			//update window anim
			_windowMoveAnim.Update ();
			_fadeAnim.Update ();
			_windowScaleAnim.Update ();
			//update all other anims
			_interiorScaleAnim.Update ();
			_interiorMoveAnim.Update ();
			_interiorFadeAnim.Update ();
			_interiorScale2Anim.Update ();
		}

		#endregion

		#region AUTouchEvent Overrides
		/// <summary>
		/// Returns true only while the bird flies outside binocular mode, the one state in which
		/// later moves and releases steer the bird.
		/// </summary>
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			if (_isBinocularModeOn)
				return false;
			if (_isBirdFlying)
				return true;
			return false;
		}

		/// <summary>
		/// Flies the bird toward a point in local coordinates at a fixed speed of 160 units per
		/// second. A flight already in progress is stopped and the new one starts from the bird's
		/// current position.
		/// </summary>
		private void BirdFlyMove (Vector2 pos)
		{
			UnityEngine.Debug.Log ("BirdFlyMove: _isBinocularModeOn:" + _isBinocularModeOn.ToString () + ", _isBirdLanding:" + _isBirdLanding.ToString () + ", _isBirdFlying:" + _isBirdFlying);
			if (_isBinocularModeOn)
				return;
			if (_isBirdLanding)
				return;
			if (!_isBirdFlying)
				return;
			if (_isbirdmoveaction)
				_birdMoveAnim.Stop ();

			float flysp = 160;
			float d = Vector2.Distance (pos, new Vector2 (_bird_go.transform.localPosition.x, _bird_go.transform.localPosition.y));
			// Example: from (532, 562) to (628, 690) the distance is sqrt(96² + 128²) = 160, so
			// the flight lasts 160 / 160 = 1 second.
			float duration = d / flysp;

			// The sprite faces left at scale x = 1 and is mirrored with x = -1 when the target
			// lies to the right.
			if (pos.x < _bird_go.transform.localPosition.x) {
				_bird_go.transform.localScale = new Vector3 (1, 1, 1);
			} else { 
				_bird_go.transform.localScale = new Vector3 (-1, 1, 1);
			}
			// The listener is removed while the tween is reconfigured and added again after Play,
			// and the old setter targets are cleared so only one delegate moves the bird.
			_birdMoveAnim.RemoveListener (this);
			_birdMoveAnim.duration = duration;
			_birdMoveAnim.fromValue = _bird_go.transform.localPosition;
			_birdMoveAnim.toValue = new Vector3 (pos.x, pos.y, _bird_go.transform.localPosition.z);
			_birdMoveAnim.RemoveAllTargets ();
			_birdMoveAnim.AddTarget (delegate(Vector3 val) {
				_bird_go.transform.localPosition = val;
			});
			_birdMoveAnim.Play (true);
			_birdMoveAnim.AddListener (this);
			_isbirdmoveaction = true;
		}

		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			if (_isBinocularModeOn)
				return false;
			UnityEngine.Debug.Log ("call OnLayerTouchMoved");
			// BirdFlyMove ignores this unless the bird is flying and not landing, so dragging
			// while the bird rests does nothing.
			BirdFlyMove (evt.pos);
			return false;
		}

		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			if (_isBinocularModeOn)
				return false;
			UnityEngine.Debug.Log ("call OnLayerTouchEnded");
			BirdFlyMove (evt.pos);
			return false;
		}

		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{

		}

		///Called when the specified anim has ended.
		public void OnBasicAnimEnded (AUBasicAnim anim)
		{
			// When a bird flight ends and it was the landing flight, the bird is set to face the
			// default direction and the landing animation plays. OnAnimationEnded then clears the
			// flight flags.
			if ((anim == _birdMoveAnim)) {
				_isbirdmoveaction = false;
				if (_isBirdLanding) {
					_birdAnim.StopAllAnims ();
					_bird_go.transform.localScale = new Vector3 (1, 1, 1);
					_birdAnim.PlayAnimByName ("DalviZaTeddyDay_pg07_bird_land_anim");
				}
			} else if (anim == _fadeAnim) {
				// Fade step. On a focus state the fade has removed the blurred layer, which is
				// then hidden and the buttons come back. On zoom-in the sharp far view that was
				// faded out is hidden.
				_fadeAnim.RemoveAllTargets ();
				if (_binacularOperation == BinacularOperation.OperationZoomOutFocus) {
					_interiorOutBlur.renderer.enabled = false;
					EnableBinacularButtons ();
				} else if (_binacularOperation == BinacularOperation.OperationZoomIn) {
					_interiorOutSharp.renderer.enabled = false;
				} else if (_binacularOperation == BinacularOperation.OperationZoomInFocus) {
					_interiorZoomBlur.renderer.enabled = false;
					EnableBinacularButtons ();
				}
			} else if (anim == _interiorScaleAnim) {
				// Focus pulse step. When the scale pulse ends, a one-second fade of the matching
				// blurred layer starts, from opacity 1 to 0. The end of that fade reaches the
				// branch above.
				_interiorScaleAnim.RemoveAllTargets ();
				if (_binacularOperation == BinacularOperation.OperationZoomOutFocus) {
					_fadeAnim.RemoveListener (this);
					_fadeAnim.duration = 1f;
					_fadeAnim.fromValue = 1;
					_fadeAnim.toValue = 0;
					_fadeAnim.AddTarget (delegate(float val) {
						var op = _interiorOutBlur.GetComponent<AULayer> ();
						op.opacity = val;
					});
					_fadeAnim.Play (true);
					_fadeAnim.AddListener (this);
				} else if (_binacularOperation == BinacularOperation.OperationZoomInFocus) {
					_fadeAnim.RemoveListener (this);
					_fadeAnim.duration = 1f;
					_fadeAnim.fromValue = 1;
					_fadeAnim.toValue = 0;
					_fadeAnim.AddTarget (delegate(float val) {
						var op = _interiorZoomBlur.GetComponent<AULayer> ();
						op.opacity = val;
					});
					_fadeAnim.Play (true);
					_fadeAnim.AddListener (this);
				}
			} else if (anim == _interiorMoveAnim) {
				// Zoom step. On zoom-in the dive into the window ends by fading the far blurred
				// view out. On zoom-out the close-up planes are hidden and the buttons come back
				// at once.
				_interiorMoveAnim.RemoveAllTargets ();
				if (_binacularOperation == BinacularOperation.OperationZoomIn) {
					//call Anim
					_interiorFadeAnim.RemoveListener (this);
					_interiorFadeAnim.duration = 1f;
					_interiorFadeAnim.fromValue = 1;
					_interiorFadeAnim.toValue = 0;
					_interiorFadeAnim.AddTarget (delegate(float val) {
						var op = _interiorOutBlur.GetComponent<AULayer> ();
						op.opacity = val;
					});
					_interiorFadeAnim.Play (true);
					_interiorFadeAnim.AddListener (this);
				} else if (_binacularOperation == BinacularOperation.OperationZoomOut) {
					EnableBinacularButtons ();
					_interiorZoomSharp.renderer.enabled = false;
					_interiorZoomBlur.renderer.enabled = false;
				}
			} else if (anim == _interiorFadeAnim) {
				// Final step of zoom-in. The far blurred view has faded out and is hidden, and the
				// buttons come back.
				_interiorFadeAnim.RemoveAllTargets ();
				if (_binacularOperation == BinacularOperation.OperationZoomIn) {
					_interiorOutBlur.renderer.enabled = false;
					EnableBinacularButtons ();
				}
			}
		}
		#endregion
		#region AUAnimationsListener implementation
		public void OnAnimationEnded (AUAnimations anim)
		{
			if (anim == _birdAnim) {
				// Bird animation chain: fly leads to loop, and loop repeats and shows the bird
				// glow again. The landing animation ends the flight, clears all three bird flags
				// and shows the glow.
				if (anim.previousImageAnim.animName == "DalviZaTeddyDay_pg07_bird_fly_anim") {
					_birdAnim.PlayAnimByName ("DalviZaTeddyDay_pg07_bird_loop_anim");
				} else if (anim.previousImageAnim.animName == "DalviZaTeddyDay_pg07_bird_loop_anim") {
					_birdAnim.PlayAnimByName ("DalviZaTeddyDay_pg07_bird_loop_anim");
					_birdGlow.renderer.enabled = true;
				} else if (anim.previousImageAnim.animName == "DalviZaTeddyDay_pg07_bird_land_anim") {
					anim.PlayAnimByName ("DalviZaTeddyDay_pg07_bird_land_anim", AUAnimations.AnimationType.Once, 2, 2);
					anim.StopAllAnims ();
					_isBirdLanding = false;
					_isBirdFlying = false;
					_isbirdmoveaction = false;
					_birdGlow.renderer.enabled = true;
				}
			} else if (anim == _babyBird2Anim) {
				// Baby-bird chaining. For type 2, bird 2 ends and starts bird 1. The type is then
				// reset to 0, so the end of bird 1 shows the glow again. Type 1 runs the same way
				// in the other order.
				if (_babyBirdAnimType == 0) {
					_babyBirdGlow.renderer.enabled = true;
				} else if (_babyBirdAnimType == 2) {
					_babyBird1Anim.PlayDefault (AUAnimations.AnimationType.Once, 0);
					_crowBabyLongAudioSource.Play ();
					_babyBirdAnimType = 0;
				}

			} else if (anim == _babyBird1Anim) {
				if (_babyBirdAnimType == 0) {
					_babyBirdGlow.renderer.enabled = true;
				} else if (_babyBirdAnimType == 1) {
					_babyBird2Anim.PlayDefault (AUAnimations.AnimationType.Once, 0);
					_crowBabyLongAudioSource.Play ();
					_babyBirdAnimType = 0;					
				}
			}
		}
		#endregion
		#region Binacular supporting methods
		/// <summary>
		/// Puts every binocular plane back to the screen center (512, 384), scale 1 and full
		/// opacity. Each zoom or focus action calls this first so its tweens start from known
		/// values.
		/// </summary>
		private void BinacularReset ()
		{
			_windowBar.transform.localPosition = new Vector3 (512, 384, _windowBar.transform.localPosition.z);
			_interiorZoomSharp.transform.localPosition = new Vector3 (512, 384, _interiorZoomSharp.transform.localPosition.z);
			_interiorZoomBlur.transform.localPosition = new Vector3 (512, 384, _interiorZoomBlur.transform.localPosition.z);
			_interiorOutSharp.transform.localPosition = new Vector3 (512, 384, _interiorOutSharp.transform.localPosition.z);
			_interiorOutBlur.transform.localPosition = new Vector3 (512, 384, _interiorOutBlur.transform.localPosition.z);
			_binacular.transform.localPosition = new Vector3 (512, 384, _binacular.transform.localPosition.z);
			
			_windowBar.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			_interiorZoomSharp.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			_interiorZoomBlur.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			_interiorOutSharp.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			_interiorOutBlur.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			_binacular.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);

			_windowBar.gameObject.GetComponent<AULayer> ().opacity = 1f;
			_interiorZoomSharp.gameObject.GetComponent<AULayer> ().opacity = 1f;
			_interiorZoomBlur.gameObject.GetComponent<AULayer> ().opacity = 1f;
			
			_interiorOutSharp.gameObject.GetComponent<AULayer> ().opacity = 1f;
			_interiorOutBlur.gameObject.GetComponent<AULayer> ().opacity = 1f;

			_binacular.gameObject.GetComponent<AULayer> ().opacity = 1f;
		}

		/// <summary>
		/// Disables the button components but leaves their renderers as they are. OnButtonUp checks
		/// only the renderer, so the components are what block input during an animation.
		/// </summary>
		private void DisableBinacularButtons ()
		{
			_zoomInButtonZoomOut.enabled = false;
			_zoomInButtonZoomIn.enabled = false;
			_zoomOutButtonZoomOut.enabled = false;
			_zoomOutButtonZoomIn.enabled = false;
			_focusButton.enabled = false;
			_exitButton.enabled = false;
		}

		/// <summary>
		/// Turns the button components back on and shows the set of zoom buttons that fits the
		/// current state.
		/// </summary>
		private void EnableBinacularButtons ()
		{
			_zoomInButtonZoomOut.enabled = true;
			_zoomInButtonZoomIn.enabled = true;
			_zoomOutButtonZoomOut.enabled = true;
			_zoomOutButtonZoomIn.enabled = true;
			_focusButton.enabled = true;
			_exitButton.enabled = true;
			ShowBinacularButtons ();
		}

		/// <summary>
		/// In a zoom-in state the "ZoomIn" variants of both zoom buttons are shown; in any other
		/// state the "ZoomOut" variants are shown. OnButtonUp ignores buttons whose renderer is
		/// hidden.
		/// </summary>
		private void ShowBinacularButtons ()
		{
			// show focus
			_focusButton.renderer.enabled = true;
			_exitButton.renderer.enabled = true;
			// show zoom in/out
			if (_binacularOperation == BinacularOperation.OperationZoomIn
				|| _binacularOperation == BinacularOperation.OperationZoomInFocus) {
				_zoomInButtonZoomIn.renderer.enabled = true;
				_zoomOutButtonZoomIn.renderer.enabled = true;
				_zoomInButtonZoomOut.renderer.enabled = false;
				_zoomOutButtonZoomOut.renderer.enabled = false;
			} else {
				_zoomInButtonZoomIn.renderer.enabled = false;
				_zoomOutButtonZoomIn.renderer.enabled = false;
				_zoomInButtonZoomOut.renderer.enabled = true;
				_zoomOutButtonZoomOut.renderer.enabled = true;
			}
		}

		#endregion
		#region AUButton callbacks

		public void OnButtonDown (AUButton button)
		{
		}

		public void OnButtonUp (AUButton button)
		{
			// Hidden variants of the zoom buttons are skipped here.
			if (!button.renderer.enabled)
				return;

			// Exit returns the dock and the viewport at once, but hides the binocular planes and
			// brings back the text only 0.3 seconds later.
			if (button == _exitButton) {
				DisableBinacularButtons ();
				_scene.ResetDock (true);
				Camera.main.pixelRect = _cameraOrigPixelRect;
				StartCoroutine (AUTimerUtils.ExecuteActionAfterDelay (0.3f, delegate(UnityEngine.Object val) {
					SetBinocularMode (false);
				}));
				return;
			} else if (button == _zoomInButtonZoomOut) {
				if (_binacularOperation == BinacularOperation.OperationZoomOut
					|| _binacularOperation == BinacularOperation.OperationZoomOutFocus) {
					// Zoom-in sequence, all over three seconds: the window bar slides from (512,
					// 384) to (0, 0), and the blurred far view grows from scale 1 to 10 while
					// moving to (100, -350). OnBasicAnimEnded then fades it out and re-enables the
					// buttons.
					_binacularOperation = BinacularOperation.OperationZoomIn; 
					BinacularReset ();
					DisableBinacularButtons ();
					_interiorZoomSharp.renderer.enabled = false;

					// window move anim
					_windowMoveAnim.RemoveListener (this);
					_windowMoveAnim.duration = 3f;
					_windowMoveAnim.fromValue = _windowBar.transform.localPosition;
					_windowMoveAnim.toValue = new Vector3 (0, 0, _windowBar.transform.localPosition.z);
					_windowMoveAnim.AddTarget (delegate(Vector3 val) {
						_windowBar.transform.localPosition = val;
					});
					_windowMoveAnim.Play (true);

					// The sharp far view is visible only after a zoom-out focus. It is faded out
					// over one second, and the fade's end hides it.
					if (_interiorOutSharp.renderer.enabled) {
						_interiorOutBlur.renderer.enabled = true;
						_interiorZoomBlur.renderer.enabled = true;
						// interior fade anim
						_fadeAnim.RemoveListener (this);
						_fadeAnim.duration = 1f;
						_fadeAnim.fromValue = 1;
						_fadeAnim.toValue = 0;
						_fadeAnim.AddTarget (delegate(float val) {
							var op = _interiorOutSharp.GetComponent<AULayer> ();
							op.opacity = val;
						});
						_fadeAnim.Play (true);
						_fadeAnim.AddListener (this);
					}
					// interior scale anim
					_interiorScaleAnim.RemoveListener (this);
					_interiorScaleAnim.duration = 3f;
					_interiorScaleAnim.fromValue = 1f;
					_interiorScaleAnim.toValue = 10f;
					_interiorScaleAnim.AddTarget (delegate(float val) {
						_interiorOutBlur.transform.localScale = new Vector3 (val, val, 1);
					});
					_interiorScaleAnim.Play (true);
					_interiorZoomBlur.renderer.enabled = true;
					// interior move anim
					_interiorMoveAnim.RemoveListener (this);
					_interiorMoveAnim.duration = 3f;
					_interiorMoveAnim.fromValue = _interiorOutBlur.transform.localPosition;
					_interiorMoveAnim.toValue = new Vector3 (100, -350, _interiorOutBlur.transform.localPosition.z);
					_interiorMoveAnim.AddTarget (delegate(Vector3 val) {
						_interiorOutBlur.transform.localPosition = val;
					});
					_interiorMoveAnim.Play (true);
					_interiorMoveAnim.AddListener (this);
					return;
				}
			} else if (button == _zoomOutButtonZoomIn) {
				if (_binacularOperation == BinacularOperation.OperationZoomIn
					|| _binacularOperation == BinacularOperation.OperationZoomInFocus) {
					// Zoom-out sequence, the reverse of zoom-in. The close-up shrinks from 1 to
					// 0.9 and fades out over half a second. The window bar snaps to (0, 0) and
					// slides back to center, and the blurred far view starts at the zoom-in end
					// state (scale 10 at (100, -350)) and returns to scale 1 at (512, 368) over
					// three seconds.
					_binacularOperation = BinacularOperation.OperationZoomOut; 
					BinacularReset ();
					DisableBinacularButtons ();
					_interiorOutSharp.renderer.enabled = false;
					// interior scale anim
					_interiorScaleAnim.RemoveListener (this);
					_interiorScaleAnim.duration = 0.5f;
					_interiorScaleAnim.fromValue = 1.0f;
					_interiorScaleAnim.toValue = 0.9f;
					_interiorScaleAnim.AddTarget (delegate(float val) {
						_interiorZoomSharp.transform.localScale = new Vector3 (val, val, 1);
					});
					_interiorScaleAnim.Play (true);
					// window change position
					_windowBar.transform.localPosition = new Vector3 (0, 0, _windowBar.transform.localPosition.z);
					_windowBar.renderer.enabled = true;

					_interiorOutBlur.renderer.enabled = true;
					// interior fade anim
					_interiorFadeAnim.RemoveListener (this);
					_interiorFadeAnim.duration = 0.5f;
					_interiorFadeAnim.fromValue = 1;
					_interiorFadeAnim.toValue = 0;
					_interiorFadeAnim.AddTarget (delegate(float val) {
						var op = _interiorZoomSharp.GetComponent<AULayer> ();
						op.opacity = val;
					});
					_interiorFadeAnim.Play (true);
					// move window
					_windowMoveAnim.RemoveListener (this);
					_windowMoveAnim.duration = 3f;
					_windowMoveAnim.fromValue = _windowBar.transform.localPosition;
					_windowMoveAnim.toValue = new Vector3 (512, 384, _windowBar.transform.localPosition.z);
					_windowMoveAnim.AddTarget (delegate(Vector3 val) {
						_windowBar.transform.localPosition = val;
					});
					_windowMoveAnim.Play (true);
				
					// Set after BinacularReset so the tweens below start from the position and
					// scale where zoom-in left this layer.
					_interiorOutBlur.transform.localScale = new Vector3 (10, 10, 1);
					_interiorOutBlur.transform.localPosition = new Vector3 (100, -350, _interiorOutBlur.transform.localPosition.z);
					_interiorScale2Anim.RemoveListener (this);
					_interiorScale2Anim.duration = 3f;
					_interiorScale2Anim.fromValue = 10;
					_interiorScale2Anim.toValue = 1;
					_interiorScale2Anim.AddTarget (delegate(float val) {
						_interiorOutBlur.transform.localScale = new Vector3 (val, val, 1);
					});
					_interiorScale2Anim.Play (true);
					// interior move anim
					_interiorMoveAnim.RemoveListener (this);
					_interiorMoveAnim.duration = 3f;
					_interiorMoveAnim.fromValue = _interiorOutBlur.transform.localPosition;
					_interiorMoveAnim.toValue = new Vector3 (512, 368, _interiorOutBlur.transform.localPosition.z);
					_interiorMoveAnim.AddTarget (delegate(Vector3 val) {
						_interiorOutBlur.transform.localPosition = val;
					});
					_interiorMoveAnim.Play (true);
					_interiorMoveAnim.AddListener (this);
					return;
				}
			} else if (button == _focusButton) {
				// Focus works only from an unfocused state. Pressing it again in a focused state
				// does nothing and returns before the buttons are disabled.
				if (_binacularOperation == BinacularOperation.OperationZoomIn) {
					_binacularOperation = BinacularOperation.OperationZoomInFocus;
				} else if (_binacularOperation == BinacularOperation.OperationZoomOut) {
					_binacularOperation = BinacularOperation.OperationZoomOutFocus;
				} else {
					return;
				}
				DisableBinacularButtons ();
				BinacularReset ();
				
				if (_binacularOperation == BinacularOperation.OperationZoomOutFocus) {
					if (!_interiorOutSharp.renderer.enabled) {
						DisableBinacularButtons ();
						_windowScaleAnim.RemoveListener (this);
						_windowScaleAnim.duration = 2f;
						// A value going from -1 to 1 through |val| makes a pulse. Example: s = 1 +
						// 0.5 * (1 - |val|) gives 1 at -1, 1.5 at 0 and 1 again at 1, so the
						// window bar swells and settles over two seconds.
						_windowScaleAnim.fromValue = -1f;
						_windowScaleAnim.toValue = 1f;
						_windowScaleAnim.AddTarget (delegate(float val) {
							float s = (1f + 0.5f * (1f - Mathf.Abs (val)));
							_windowBar.transform.localScale = new Vector3 (s, s, 1);
						});
						_windowScaleAnim.Play (true);

						_interiorZoomBlur.renderer.enabled = false;
						_interiorOutSharp.renderer.enabled = true;
						// interior scale anim
						_interiorScaleAnim.RemoveListener (this);
						_interiorScaleAnim.duration = 2f;
						_interiorScaleAnim.fromValue = -1f;
						_interiorScaleAnim.toValue = 1f;
						_interiorScaleAnim.AddTarget (delegate(float val) {
							// Same pulse, but with a peak scale of 2 at the midpoint. The end of
							// this tween reaches OnBasicAnimEnded, which fades the blurred far
							// view off the sharp one underneath.
							float s = (1f + 1f * (1f - Mathf.Abs (val)));
							_interiorOutBlur.transform.localScale = new Vector3 (s, s, 1);
						});
						_interiorScaleAnim.Play (true);
						_interiorScaleAnim.AddListener (this);
					}
				} else if (_binacularOperation == BinacularOperation.OperationZoomInFocus) {
					// Close-view focus: only the two close-up planes stay visible, and the blurred
					// one pulses up to twice its size before OnBasicAnimEnded fades it away to
					// show the sharp one.
					if (!_interiorZoomSharp.renderer.enabled) {
						DisableBinacularButtons ();
						_interiorOutBlur.renderer.enabled = false;
						_windowBar.renderer.enabled = false;
						_interiorOutSharp.renderer.enabled = false;
						_interiorZoomBlur.renderer.enabled = true;
						_interiorZoomSharp.renderer.enabled = true;
						// interior scale anim
						_interiorScaleAnim.RemoveListener (this);
						_interiorScaleAnim.duration = 2f;
						_interiorScaleAnim.fromValue = -1;
						_interiorScaleAnim.toValue = 1;
						_interiorScaleAnim.AddTarget (delegate(float val) {
							float s = (1f + 1f * (1f - Mathf.Abs (val)));
							_interiorZoomBlur.transform.localScale = new Vector3 (s, s, 1);
						});
						_interiorScaleAnim.Play (true);
						_interiorScaleAnim.AddListener (this);
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Raises the scene transition ended event.
		/// </summary>
		/// <param name="scene">Scene.</param>
		public void OnSceneTransitionEnded (AUScene scene)
		{
			// Background video playback and the first narration both start only after the page
			// transition has finished.
			_videoBackground.Play (true);
			PageManager.Instance.SetText (new CoroutineManager (this), 7, _text_go, _textAudioSource, true, delegate(UnityEngine.Object val) {
				_textAudioIsPlayed = true;
			});
		}

		/// <summary>
		/// Raises the scene will change event.
		/// </summary>
		/// <param name="scene">Scene.</param>
		public void OnSceneWillChange (AUScene scene)
		{
			// Destroys the language button groups and the binocular planes and audio components
			// before the scene changes. The video is paused if it is playing.
			DestroyImmediate (_englishButtons);
			DestroyImmediate (_chineseButtons);
			DestroyImmediate (_germanButtons);
			DestroyImmediate (_thaiButtons);
			DestroyImmediate (_interiorZoomSharp);
			DestroyImmediate (_interiorZoomBlur);
			DestroyImmediate (_interiorOutSharp);
			DestroyImmediate (_interiorOutBlur);
			DestroyImmediate (_windowBar);
			DestroyImmediate (_binacular);
			DestroyImmediate (_textAudioSource);
			DestroyImmediate (_crowcawAudioSource);
			DestroyImmediate (_birdcawAudioSource);
			DestroyImmediate (_crowBabyLongAudioSource);
			if (_videoBackground.IsPlaying) {
				_videoBackground.Pause ();
			}
		}
		///Use for uninitializing
		void OnDestroy ()
		{
			// Drops every reference held by the page, including the entries of the text array.
			_videoBackground = null;
			_cameraGlow = null;
			_babyBirdGlow = null;
			_birdGlow = null;
			_birdAnim = null;
			_babyBird1Anim = null;
			_babyBird2Anim = null;
			_crowcawAudioSource = null;
			_birdcawAudioSource = null;
			_crowBabyLongAudioSource = null;
			_bird_go = null;
			_birdMoveAnim = null;
			_windowMoveAnim = null;
			_windowScaleAnim = null;
			_fadeAnim = null;
			_interiorMoveAnim = null;
			_interiorScaleAnim = null;
			_interiorFadeAnim = null;
			_interiorScale2Anim = null;
			_interiorZoomSharp = null;
			_interiorZoomBlur = null;
			_interiorOutSharp = null;
			_interiorOutBlur = null;
			_windowBar = null;
			_binacular = null;
			_zoomInButtonZoomOut = null;
			_zoomInButtonZoomIn = null;
			_zoomOutButtonZoomOut = null;
			_zoomOutButtonZoomIn = null;
			_focusButton = null;
			_exitButton = null;
			_scene = null;
			for (int i = 0; i < _text_go.Length; i++) {
				_text_go [i] = null;
			}
			_text_go = null;
			_textAudioSource = null;

			_englishButtons = null;
			_chineseButtons = null;
			_germanButtons = null;
			_thaiButtons = null;
		}
	}
}
