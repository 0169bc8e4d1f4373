/*
 * Runs one interactive storybook page with three parts. A character walks in and picks up paint
 * cans the reader taps, adding each can's color to a shared list. A teddy wagon can be dragged
 * within bounds. Three picture frames cycle through photos that the reader adds, reorders and
 * deletes in an album editor. Awake loads the can colors and only then looks up the scene objects;
 * Start wires the photo menus, hint cycle and slideshow; Update and LateUpdate poll timers, long
 * presses, z order, hints and wagon bounds every frame. Touch and button callbacks route on object
 * names and share _editing_album_number, _num_pics_loaded and the long-press fields, and photos
 * persist as PNG files named by album and slot.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay 
{
	public class DalviZaCrazyHairDay_Page03: MonoBehaviour, AUButtonListener, AUAnimationsListener, AUSceneListener, AUTouchListener, AUSwipeListener
	{
		// Main coroutine manager for this scene
		private CoroutineManager _coroutine_manager;
		
				/// <summary>
				/// Screen position of the previous wagon drag sample; Vector3.zero means no sample
				/// yet. A real sample never equals it, because its z is the teddy's nonzero local
				/// z.
				/// </summary>
				private Vector3 _previous_wagon_pos = Vector3.zero;
		/// <summary>
		/// Stanley's resting local position. It is set when the walk-in ends and after each pickup,
		/// and every walk is computed as an offset from it.
		/// </summary>
		private Vector3 _stanleyCurrentPos = Vector3.zero;
		/// <summary>
		/// Walking speed in local units per second: each walk lasts distance / speed, so a 400-unit
		/// walk takes 2 seconds.
		/// </summary>
		private float speed = 200.0f;
		private string Colortext = "pg03_colorInfo";
		
		private bool _is_transition_on = false;
		private bool _is_debug_mode = false;
		
		private AUImagePicker mImagePicker = new AUImagePicker();
		
		public AudioSource _reader_audio_source = null; 
		
		private AUTextFxManager _text_fx_manager = null;
		
				private GameObject _stanleyWalkIn = null;
		private GameObject _stanleyEyeAnim = null;
		
		private GameObject _13_pg03_teddy = null;
		private GameObject _14_pg03_wheel01 = null;
		private GameObject _15_pg03_wheel02 = null;
		private GameObject _5_pg03_phone = null;
		
		private GameObject _stanleyLR = null;
		private GameObject _stanleyRL = null;
		private GameObject _stanley_c_LR = null;
		private GameObject _stanley_c_RL = null;
		private GameObject _stanley_c_LR_hand = null;
		private GameObject _stanley_c_RL_hand = null;
		private GameObject _stanleyPick_L = null;
		private GameObject _stanleyPick_R = null;
		
		/// <summary>
		/// Number of cans picked so far. It picks the held-color slot (count + 1) that the next can
		/// tints, limits how many held-color sprites ShowColorInHand turns on, and triggers the
		/// door and the list reset on the first pick.
		/// </summary>
		private int numberOfColorsPicked;
		
		/// <summary>
		/// Can colors parsed from the text asset, one per valid line; entries 0 to 5 tint cans 1 to
		/// 6, so the asset needs at least six valid lines or InitGameObjects indexes past the end.
		/// </summary>
		private List<Color> AllColorsOnPage = null;

		// Hints vars
		private GameObject _hint1 = null;
		private GameObject _hint2 = null;
		private GameObject _hint3 = null;
		private GameObject _hint4 = null;
		private GameObject _hint5 = null;
		private GameObject _hint6 = null;
		private GameObject _hint7 = null;
		private GameObject _hint8 = null;
		private GameObject _hint9 = null;
		private GameObject _hint10 = null;
		
		private GameObject _hand1 = null;
		private GameObject _hand2 = null;
		private GameObject _hand3 = null;
		private GameObject _hand4 = null;
		private GameObject _hand5 = null;
		private GameObject _hand6 = null;
		private GameObject _hand7 = null;
		private GameObject _hand8 = null;
		private GameObject _hand9 = null;
		private GameObject _hand10 = null;
		
		/// <summary>
		/// True while a key or touch is held, so DetermineHintsStatus hides hints once on press and
		/// restarts the hint timer once on release instead of on every frame.
		/// </summary>
		private bool isEligibleToResetTimer = false;
		/// <summary>
		/// Each flag keeps one hint and its hand from showing after the reader uses the related
		/// object: can 3 for hint 8, can 5 for hint 6, can 4 for hint 9, can 1 for hint 7 and the
		/// teddy for hint 10.
		/// </summary>
		private bool _isHint8_Can3Disabled = false;
		private bool _isHint6_Can5Disabled = false;
		private bool _isHint9_Can4Disabled = false;
		private bool _isHint7_Can1Disabled = false;
		private bool _isHint10_TeddyDisabled = false;
		
		private AudioSource stanleyAudioSource = null;
		
		// Page 3 Album Menu vars
		private Vector3 _ph_photoedit_long_pressed_pos = Vector3.zero;
		private GameObject _8_ph_photoedit_bg = null;
	               
		/// <summary>
		/// Resting z of every photo box; a pressed box is lifted to this minus 2 and put back here
		/// when released.
		/// </summary>
		private float _ph_photoedit_box_Z = -2.0f;	
		private  string _ph_photoedit_box_prefix = "_ph_photoedit_box_0";
		/// <summary>
		/// Slot centers for the ten album photos in five columns and two rows, slots 0 to 4 on top
		/// and 5 to 9 below. A box's name ends in its slot digit, so one-character parsing of that
		/// suffix covers slots 0 to 9.
		/// </summary>
		private  Vector2[] _ph_photoedit_box_pos = new Vector2[] {new Vector2(106, -106.5f),
								       new Vector2(246, -106.5f),
								       new Vector2(387, -106.5f),
								       new Vector2(527, -106.5f),
								       new Vector2(666, -106.5f),
								       new Vector2(106, -247.5f),
								       new Vector2(246, -247.5f),
								       new Vector2(387, -247.5f),
								       new Vector2(527, -247.5f),
								       new Vector2(666, -247.5f)};

		/// <summary>
		/// Box move animations still running. MovePhotoEditBoxes resets it to 0, each
		/// MoveBoxToIndexLocation adds one, and OnScalarAnimationStopped subtracts one per finished
		/// box, turning box touches back on at 0.
		/// </summary>
		private int _ph_photoedit_photo_moving_count = 0;
							  
		/// <summary>
		/// Photos are stored at _photoScale times the frame size, 246.6 by 239.4, and drawn at 1 /
		/// _photoScale local scale.
		/// </summary>
		private float _photoScale = 1.8f;
		private float _photoWidth = 137.0f;
		private float _photoHeight = 133.0f;
		
		private const int _MAX_NUM_PICS_ALLOWED = 10;
		
		/// <summary>
		/// Album being edited, 0 to 2, or -1 while the editor is closed; touch routing and the
		/// slideshow timer both branch on -1.
		/// </summary>
		private int _editing_album_number = -1;
		
		/// <summary>
		/// Highest stored slot index per album, or -1 for an empty album: a value of 3 means four
		/// photos in slots 0 to 3. InitSlidingObjects fills it at start and the editor keeps it in
		/// step with the boxes.
		/// </summary>
		private int[] _num_pics_loaded = new int[] { -1, -1, -1 };
		
		private GameObject _26_ph_delete_bg = null;
		private GameObject _31_ph_source_bg = null;
		private GameObject _38_ph_limit_bg = null;
		
		private AULayer _can1;
		private AULayer _can2;
		private AULayer _can3;
		private AULayer _can5;
		private AULayer _can4;
		private AULayer _can6;
		
		private WebCamTexture _web_cam_tex = null;
		private Texture2D _ph_default_empty_frame_texture = null;
		private GameObject _9_ph_photoedit_add = null;
		private GameObject _11_ph_photoedit_cancel = null;
		private GameObject _ph_pic_prefab = null;
		
		/// <summary>
		/// Photo box currently pressed, or chosen for deletion through its delete badge; while set,
		/// OnButtonUp ignores the album, source and limit buttons.
		/// </summary>
		private GameObject _ph_photoedit_long_pressed_object = null;
		/// <summary>
		/// Time of the last long-press check; reset at each two-second check while a press lasts.
		/// </summary>
		private float _ph_photoedit_long_pressed_time = 0;
		/// <summary>
		/// True while the delete badges and wiggle animation are showing; it keeps the add and
		/// cancel buttons enabled even when box listeners are off.
		/// </summary>
		private bool _ph_photoedit_is_delete_dancing_on = false;
		/// <summary>
		/// Editor photo boxes in scene child order; InitPhotoEditMenu renames entry i to slot i,
		/// and later moves change names but not list order.
		/// </summary>
		private List<GameObject> _ph_photoedit_box = new List<GameObject>();

		/// <summary>
		/// Buttons inside the delete dialog and the editor's add and cancel buttons are handled
		/// before the long-press check; every button tested after it is ignored while a box is
		/// pressed or chosen for deletion.
		/// </summary>
		void AUButtonListener.OnButtonUp(AUButton button)
		{
			if (button.name == "_27_ph_delete_yes")
			{
				HidePhotoDeletMenu(true);
			}
			else if (button.name == "_29_ph_delete_no")
			{
				HidePhotoDeletMenu(false);
			}
			else if (button.name == "_11_ph_photoedit_cancel")
			{
				HidePhotoAlbumEdit();
			}
			else if (button.name == "_9_ph_photoedit_add")
			{
				ShowPhotoSourceMenu();
			}
			else if (_ph_photoedit_long_pressed_object != null)
				return;
			else if (button.name == "_2_ph_button_00" || button.name == "_4_ph_button_01" || button.name == "_6_ph_button_02")
			{
				// Album buttons end in 0, 1 or 2, so the last character becomes the album index:
				// _4_ph_button_01 opens album 1.
				_editing_album_number = int.Parse(button.name.Substring(button.name.Length-1,1));
				ShowPhotoAlbumEdit();
			}
			else if (button.name == "_32_ph_source_cancel")
			{
				HidePhotoSourceMenu();
			}
			else if (button.name == "_34_ph_source_camera")
			{
				// The source menu is closed before capture starts, so box listeners are restored
				// before the camera or picker adds a photo.
				HidePhotoSourceMenu();
				InitCameraCaptureMode();
			}
			else if (button.name == "_36_ph_source_album")
			{
				HidePhotoSourceMenu();
				InitCameraLibraryMode();
				
			}
			else if (button.name == "_39_ph_limit_ok")
			{
				HidePhotoLimitMenu();
			}
		}
		void AUButtonListener.OnButtonDown(AUButton button)
		{
		}
		/// <summary>
		/// Chains Stanley's idle behavior: the end of the walk-in starts the eye animation, and
		/// each end of the eye animation schedules it again after a short random pause.
		/// </summary>
		void AUAnimationsListener.OnAnimationEnded(AUAnimations anim)
		{
						
						
			if (anim == _stanleyWalkIn.GetComponent<AUAnimations>())
			{
				
				
				// The end position of the walk-in becomes the origin for every later walk offset
				// in startMovingAnim and startWalkAwayAnim.
				_stanleyCurrentPos = _stanleyWalkIn.gameObject.transform.localPosition;
				_stanleyEyeAnim.GetComponent<AUAnimations>().PlayDefault();
				
				// Cans are passed this page as a listener only here, after the walk-in has
				// finished.
				this._can1.AddListener(this);
				this._can2.AddListener(this);
				this._can3.AddListener(this);
				this._can4.AddListener(this);
				this._can5.AddListener(this);
				this._can6.AddListener(this);
				
				// Stops the looping walking sound started in Start.
				stanleyAudioSource.Stop(); 
				
			}
			else if (anim == _stanleyEyeAnim.GetComponent<AUAnimations>())
			{
				StartCoroutine(PlayAnimAtRandomTime(anim));
			}
			
		}
		/// <summary>
		/// Scene objects are looked up only after the color asset arrives, because InitGameObjects
		/// tints the cans from AllColorsOnPage; until then the Stanley fields stay null, which
		/// UpdateZOrder's checks tolerate.
		/// </summary>
		private void Awake()
		{
			//get the color info from Resource asset bundle.
			_coroutine_manager = new CoroutineManager(this);
			
			AUAssetLoader.LoadResources(
				_coroutine_manager,
				PageManager.Instance.ResourceAssetBundleURL,
				1,Colortext,
				delegate(UnityEngine.Object val) { 
					TextAsset colorlist = (TextAsset)val;
					AllColorsOnPage = textParser(colorlist.text);
					InitGameObjects();
				});
			
		}
		private void Start()
		{
			// Must be set before InitMenus, because InitSlidingObjects builds the album file paths
			// from it, for example <userDataDir>/pg03/_1_3.png for album 1, slot 3.
			_pg03_data_dir = PageManager.Instance.userDataDir + "/pg03/";
			
			_text_fx_manager = (AUTextFxManager)GameObject.Find("Pg03_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
			AUTextFxWord s = GameObject.Find("Pg03_Text_In_Effect").GetComponent<AUTextFxWord>();
			string sound= s.m_textAudioFilename;
			// Text effect 0 is loaded and started only from this callback, with the callback's
			// flag passed on to LoadAudio.
			bool local = PersonalizationData.Instance.LoadReaderAudio(3, sound, _reader_audio_source, 
			delegate(bool val) {
				_text_fx_manager.LoadAudio(0, false, val);
				_text_fx_manager.PlayEffect(0, 0.5f, 1.0f);
			});
			
			// Collects each direct child named _ph_photoedit_box under the editor background;
			// InitPhotoEditMenu then renames them by list order, so scene child order decides
			// which box becomes slot 0.
			GameObject boxRoot = GameObject.Find("_8_ph_photoedit_bg");
			foreach (Transform child in boxRoot.transform)
			{
				if (child.name == "_ph_photoedit_box") _ph_photoedit_box.Add(child.gameObject);
			}

			InitMenus();
			
			InitTeddyWagonBounds();
			
			// Starts the five-second slideshow clock from now.
			_last_frame_pic_updated_time =Time.realtimeSinceStartup;
			
			_hint1= GameObject.Find("_27_pg03_hint1");
			_hand1= GameObject.Find("_28_pg03_hand1");
			_hint2= GameObject.Find("_29_pg03_hint2");
			_hand2= GameObject.Find("_30_pg03_hand2");
			_hint3= GameObject.Find("_31_pg03_hint3");
			_hand3= GameObject.Find("_32_pg03_hand3");
			_hint4= GameObject.Find("_33_pg03_hint4");
			_hand4= GameObject.Find("_34_pg03_hand4");
			_hint5= GameObject.Find("_35_pg03_hint5");
			_hand5= GameObject.Find("_36_pg03_hand5");
			_hint6= GameObject.Find("_37_pg03_hint6");
			_hand6= GameObject.Find("_38_pg03_hand6");
			_hint7= GameObject.Find("_39_pg03_hint7");
			_hand7= GameObject.Find("_40_pg03_hand7");
			_hint8= GameObject.Find("_41_pg03_hint8");
			_hand8= GameObject.Find("_42_pg03_hand8");
			_hint9= GameObject.Find("_43_pg03_hint9");
			_hand9= GameObject.Find("_44_pg03_hand9");
			_hint10= GameObject.Find("_45_pg03_hint10");
			_hand10= GameObject.Find("_46_pg03_hand10");
			
			// Hints and hands start fully transparent.
			_hint1.GetComponent<AULayer>().opacity = 0.0f;
			_hint2.GetComponent<AULayer>().opacity = 0.0f;
			_hint3.GetComponent<AULayer>().opacity = 0.0f;
			_hint4.GetComponent<AULayer>().opacity = 0.0f;
			_hint5.GetComponent<AULayer>().opacity = 0.0f;
			_hint6.GetComponent<AULayer>().opacity = 0.0f;
			_hint7.GetComponent<AULayer>().opacity = 0.0f;
			_hint8.GetComponent<AULayer>().opacity = 0.0f;
			_hint9.GetComponent<AULayer>().opacity = 0.0f;
			_hint10.GetComponent<AULayer>().opacity = 0.0f;
			
			_hand1.GetComponent<AULayer>().opacity = 0.0f;
			_hand2.GetComponent<AULayer>().opacity = 0.0f;
			_hand3.GetComponent<AULayer>().opacity = 0.0f;
			_hand4.GetComponent<AULayer>().opacity = 0.0f;
			_hand5.GetComponent<AULayer>().opacity = 0.0f;
			_hand6.GetComponent<AULayer>().opacity = 0.0f;
			_hand7.GetComponent<AULayer>().opacity = 0.0f;
			_hand8.GetComponent<AULayer>().opacity = 0.0f;
			_hand9.GetComponent<AULayer>().opacity = 0.0f;
			_hand10.GetComponent<AULayer>().opacity = 0.0f;
			
			// Started by name, so DetermineHintsStatus can stop it with StopCoroutine by the same
			// name; Unity stops a named coroutine only when it was started with that name.
			StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
			
			stanleyAudioSource = GameObject.Find("_47_pg03_StanleyAudio").GetComponent<AudioSource>();
			
			// Loops the walking sound during the walk-in; OnAnimationEnded stops it when the
			// walk-in finishes.
			AUAssetLoader.LoadResources(
   				  new CoroutineManager(this),
    				  PageManager.Instance.ResourceAssetBundleURL, 
   				  1,
   				  "pg03_crazy_sfx_walking",
  			  	 delegate(UnityEngine.Object val) {
      					  stanleyAudioSource.clip = val as AudioClip;
     					   stanleyAudioSource.loop = true;
     					   stanleyAudioSource.Play();
    			  	 });
		}
		
		/// <summary>
		/// Shows one round of hints after the given delay when hints are enabled. Hints 1 to 5
		/// always glow, hints 6 to 10 only until their object has been used, and exactly one hand
		/// among the glowing hints is shown.
		/// </summary>
		private IEnumerator StartHintsAnimation(float sec)
		{
			yield return new WaitForSeconds(sec);
			if(PersonalizationData.Instance.IsHintsEnabled)
			{
				// Hands get only a fade-out duration here.
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint2.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint3.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint3.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand3.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint4.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint4.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand4.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint5.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint5.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand5.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint6.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint6.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand6.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint7.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint7.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand7.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint8.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint8.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand8.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint9.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint9.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand9.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint10.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint10.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand10.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				List<GameObject> hands =  new List<GameObject>();
				
				_hint1.renderer.enabled = true;
				_hint1.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand1);
				
				_hint2.renderer.enabled = true;
				_hint2.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand2);
				
				_hint3.renderer.enabled = true;
				_hint3.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand3);
					
				_hint4.renderer.enabled = true;
				_hint4.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand4);
				
				_hint5.renderer.enabled = true;
				_hint5.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand5);
				
				// Hint 6 and its hand are skipped for good once can 5 has been tapped.
				if(!_isHint6_Can5Disabled)
				{
					_hint6.renderer.enabled = true;
					_hint6.GetComponent<GlowSprite>().StartAnimation();
					hands.Add(_hand6);
				}
				
				if(!_isHint7_Can1Disabled)
				{
					_hint7.renderer.enabled = true;
					_hint7.GetComponent<GlowSprite>().StartAnimation();
					hands.Add(_hand7);
				}
				
				if(!_isHint8_Can3Disabled)
				{
					_hint8.renderer.enabled = true;
					_hint8.GetComponent<GlowSprite>().StartAnimation();
					hands.Add(_hand8);
				}
				
				if(!_isHint9_Can4Disabled)
				{
					_hint9.renderer.enabled = true;
					_hint9.GetComponent<GlowSprite>().StartAnimation();
					hands.Add(_hand9);
				}

				if(!_isHint10_TeddyDisabled)
				{
					_hint10.renderer.enabled = true;
					_hint10.GetComponent<GlowSprite>().StartAnimation();
					hands.Add(_hand10);
				}
				
				// With int arguments Random.Range excludes the maximum, so the index runs 0 to
				// hands.Count - 1: ten candidates while no flag is set, five once every flag is
				// set.
				int index = UnityEngine.Random.Range(0, hands.Count);
				hands[index].renderer.enabled = true;
				hands[index].GetComponent<GlowSprite>().StartAnimation();
				
				// Ends the round after one fade-in plus fade-out of hint 1, which uses the same
				// durations as every other hint. HaltHintsAnimation then hides everything and
				// schedules the next round.
				StartCoroutine("HaltHintsAnimation",_hint1.GetComponent<GlowSprite>().fadeinDuration+_hint1.GetComponent<GlowSprite>().fadeoutDuration);
				
				hands.Clear();
				hands=null;
			}
		}

		/// <summary>
		/// Turns off the renderers of all ten hints and hands, whichever were showing.
		/// </summary>
		private void HideHints()
		{
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;
			_hint2.renderer.enabled = false;
			_hand2.renderer.enabled = false;
			_hint3.renderer.enabled = false;
			_hand3.renderer.enabled = false;
			_hint4.renderer.enabled = false;
			_hand4.renderer.enabled = false;
			_hint5.renderer.enabled = false;
			_hand5.renderer.enabled = false;
			_hint6.renderer.enabled = false;
			_hand6.renderer.enabled = false;
			_hint7.renderer.enabled = false;
			_hand7.renderer.enabled = false;
			_hint8.renderer.enabled = false;
			_hand8.renderer.enabled = false;
			_hint9.renderer.enabled = false;
			_hand9.renderer.enabled = false;
			_hint10.renderer.enabled = false;
			_hand10.renderer.enabled = false;
		}

		/// <summary>
		/// Keeps the hint cycle going: after the given time hides every hint, then starts the next
		/// round after PageManager's interval.
		/// </summary>
		private IEnumerator HaltHintsAnimation(float sec)
		{
			yield return new WaitForSeconds(sec);
			HideHints();
			StartCoroutine("StartHintsAnimation",PageManager.Instance.IntervalInHintsDisplay);
		}

		/// <summary>
		/// Runs in LateUpdate each frame. Pressing stops any pending round and hides hints once;
		/// releasing restarts the full interval from that moment, so hints return only after a
		/// quiet period.
		/// </summary>
		private void DetermineHintsStatus()
		{
			if(Input.anyKey)
			{
				if(!isEligibleToResetTimer)
				{
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}
				isEligibleToResetTimer = true;
			}
			else
			{
				if(isEligibleToResetTimer)
				{
					isEligibleToResetTimer = false;
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					StartCoroutine("StartHintsAnimation",PageManager.Instance.IntervalInHintsDisplay);
				}
			}
		}
		
		// Sliding Objects vars
		private const string _slide_object_prefix = "_SLIDE";
		private GameObject[] _frame_pic = new GameObject[] { null, null, null };
		private int[] _slide_num_currently_displayed = new int[] { -1, -1, -1 };
		private bool[] _is_slide_effect_on = new bool[] { false, false, false };
		private float _last_frame_pic_updated_time = 0;
		private string _pg03_data_dir;
		
		/// <summary>
		/// Advances all three frames one slide at a time, at most once every five seconds and only
		/// while no album is being edited; SlideToNextPicture itself skips albums with one photo or
		/// a slide still running.
		/// </summary>
		private void UpdateFramePictures()
		{
			if ( (Time.realtimeSinceStartup - _last_frame_pic_updated_time) > 5 
			&& _editing_album_number == -1 
			)
			{
				_last_frame_pic_updated_time = Time.realtimeSinceStartup;
				SlideToNextPicture(0, false);
				SlideToNextPicture(1, false);
				SlideToNextPicture(2, false);
			}
		}
		
		/// <summary>
		/// Decides whether a pressed photo box is a long press rather than the start of a drag,
		/// checking at most once every two seconds of real time.
		/// </summary>
		private void UpdateLongPressedPhotoEdit()
		{
			if (_ph_photoedit_long_pressed_pos != Vector3.zero
			&& Time.realtimeSinceStartup-_ph_photoedit_long_pressed_time > 2.0f
			)
			{
				_ph_photoedit_long_pressed_time = Time.realtimeSinceStartup;
				// Less than 5 units of drift means the box was held still. If it moved further,
				// only the timer was reset above, so the check repeats two seconds later while the
				// press lasts.
				if (Vector3.Distance(_ph_photoedit_long_pressed_pos,_ph_photoedit_long_pressed_object.transform.localPosition) < 5)
				{
					int index = int.Parse(_ph_photoedit_long_pressed_object.name.Substring(_ph_photoedit_long_pressed_object.name.Length-1));
					// Puts the box back at its slot center and resting z before the delete badges
					// appear.
					_ph_photoedit_long_pressed_object.transform.localPosition = new Vector3(_ph_photoedit_box_pos[index].x,
                                                                                     			_ph_photoedit_box_pos[index].y,
                                                                                         		_ph_photoedit_box_Z);
       
					ShowDeleteOptionForEachPhoto();
					// With the pressed object cleared just after this call, every box listener is
					// removed until a dialog closes.
					TogglePhotoEditBoxTouchListner(false);
					
					// Clearing the press state makes the later touch-ended call to
					// AdjustBoxLocations return early, so the box is not reordered.
					_ph_photoedit_long_pressed_pos = Vector3.zero;
					_ph_photoedit_long_pressed_object = null;
				}
			}
		}
		
		/// <summary>
		/// Per-frame polling: slideshow timer, long-press detection, then wagon z order relative to
		/// Stanley.
		/// </summary>
		private void Update()
		{
			UpdateFramePictures();
			UpdateLongPressedPhotoEdit();
			UpdateZOrder();
		}
		
		/// <summary>
		/// Runs after every Update in the frame: hint timing from input state, then clamping of the
		/// wagon into its allowed area.
		/// </summary>
		private void LateUpdate()
		{
			DetermineHintsStatus();
			UpdateTeddysXYBounds();

		}

		/// <summary>
		/// Looks up Stanley's sprite variants, the cans and the props, starts the walk-in and tints
		/// each can from the parsed colors.
		/// </summary>
		private void InitGameObjects()
		{
			_stanleyWalkIn = GameObject.Find("_16_pg03_stanley_woc");
			_stanleyEyeAnim = GameObject.Find("_17_pg03_stanley_eyeb");
			
			_13_pg03_teddy = GameObject.Find("_13_pg03_teddy");
			_14_pg03_wheel01 = GameObject.Find("_14_pg03_wheel01");
			_15_pg03_wheel02 = GameObject.Find("_15_pg03_wheel02");
			_5_pg03_phone = GameObject.Find("_5_pg03_phone");
			
			
			_can1 = GameObject.Find("_7_pg03_can1").GetComponent<AULayer>();
			_can2 = GameObject.Find("_8_pg03_can2").GetComponent<AULayer>();
			_can3 = GameObject.Find("_9_pg03_can3").GetComponent<AULayer>();
			_can4 = GameObject.Find("_10_pg03_can4").GetComponent<AULayer>();
			_can5 = GameObject.Find("_11_pg03_can5").GetComponent<AULayer>();
			_can6 = GameObject.Find("_12_pg03_can6").GetComponent<AULayer>();
			
			_stanleyLR = GameObject.Find("_20_pg03_stanley_lr");
			_stanleyRL = GameObject.Find("_21_pg03_stanley_rl");
			_stanley_c_LR = GameObject.Find("_18_pg03_stanleyc_lr");
			_stanley_c_RL = GameObject.Find("_19_pg03_stanleyc_rl");
			_stanley_c_LR_hand  = GameObject.Find("_18_pg03_stanleyc_lr_hand");
			_stanley_c_RL_hand  = GameObject.Find("_19_pg03_stanleyc_rl_hand");
			_stanleyPick_L = GameObject.Find("_23_pg03_stanley_lpick");
			_stanleyPick_R = GameObject.Find("_22_pg03_stanley_rpick");
			
			_stanleyWalkIn.GetComponent<AUAnimations>().PlayDefault();
			
			_can1.gameObject.renderer.material.SetColor("_CanColor", AllColorsOnPage[0]);
			_can2.gameObject.renderer.material.SetColor("_CanColor", AllColorsOnPage[1]);
			_can3.gameObject.renderer.material.SetColor("_CanColor", AllColorsOnPage[2]);
			_can4.gameObject.renderer.material.SetColor("_CanColor", AllColorsOnPage[3]);
			_can5.gameObject.renderer.material.SetColor("_CanColor", AllColorsOnPage[4]);
			_can6.gameObject.renderer.material.SetColor("_CanColor", AllColorsOnPage[5]);

		}
		
			
		/// <summary>
		/// InitPhotoEditMenu expects _ph_photoedit_box to be filled already, which Start does
		/// before calling this; InitSlidingObjects needs _pg03_data_dir.
		/// </summary>
		private void InitMenus()
		{
			InitPhotoEditMenu();
			InitDeleteMenu();
			InitSourceMenu();
			InitPhotoLimitMenu();
			InitSlidingObjects();
		}
		
		/// <summary>
		/// Sets renderer visibility, touch swallowing and button enablement for root and its
		/// descendants down to depth levels. A depth of 2 reaches root and its direct children
		/// only; any negative depth never reaches 0 and covers the whole tree.
		/// </summary>
		private void ToggleShowHideMenu(GameObject root, bool showHideFlag, int depth)
		{
			// Depth 0 stops the recursion before touching the object.
			if (depth==0) return; 
			if (root.GetComponent<Renderer>()!=null)
			{
				root.renderer.enabled = showHideFlag;
			}
			if (root.GetComponent<AULayer>()!=null)
			{
				root.GetComponent<AULayer>().swallowsTouches = showHideFlag;
			}
			if (root.GetComponent<AUButton>()!=null)
			{
				root.GetComponent<AUButton>().enabled = showHideFlag;
			}
			foreach (Transform child in root.transform)
			{
				ToggleShowHideMenu(child.gameObject, showHideFlag,depth-1);
			}
		}
		
		private void ToggleShowHideMenu(GameObject root, bool showHideFlag)
		{
			// -1 counts down to -2, -3 and so on, never hitting 0, so the whole subtree is
			// switched.
			ToggleShowHideMenu(root, showHideFlag, -1);
		}
		
		/// <summary>
		/// Finds the delete confirmation dialog and hides its whole tree.
		/// </summary>
		private void InitDeleteMenu()
		{
			_26_ph_delete_bg = GameObject.Find("_26_ph_delete_bg");
			ToggleShowHideMenu(_26_ph_delete_bg, false);
		}
		
		
		/// <summary>
		/// Finds the photo source dialog and hides its whole tree.
		/// </summary>
		private void InitSourceMenu()
		{
			_31_ph_source_bg = GameObject.Find("_31_ph_source_bg");
			ToggleShowHideMenu(_31_ph_source_bg, false);
		}
		
		/// <summary>
		/// Finds the photo limit dialog and hides its whole tree.
		/// </summary>
		private void InitPhotoLimitMenu()
		{
			_38_ph_limit_bg = GameObject.Find("_38_ph_limit_bg");
			ToggleShowHideMenu(_38_ph_limit_bg, false);
		}
		
		
		/// <summary>
		/// Places the ten boxes on the slot grid, keeps box 0's starting texture as the empty-frame
		/// image, and starts with the editor hidden and every box listener off.
		/// </summary>
		private void InitPhotoEditMenu()
		{
			_8_ph_photoedit_bg = GameObject.Find("_8_ph_photoedit_bg");

			// The empty-frame texture is read from box 0 before any photo is loaded; SetEmptyFrame
			// restores it later.
			_ph_default_empty_frame_texture = _ph_photoedit_box[0].renderer.material.mainTexture as Texture2D;
			

			for (int i=0;i < _ph_photoedit_box.Count;i++)
			{
				GameObject box = _ph_photoedit_box[i];
				box.transform.parent = _8_ph_photoedit_bg.transform;

                // Renaming by list index gives boxes the names _ph_photoedit_box_00 to
                // _ph_photoedit_box_09, whose last digit is the slot.
                box.name = _ph_photoedit_box_prefix + i;
				box.transform.localPosition = new Vector3(_ph_photoedit_box_pos[i].x,
                                                                                 _ph_photoedit_box_pos[i].y,
                                                                                 _ph_photoedit_box_Z);
                }
			_9_ph_photoedit_add = GameObject.Find("_9_ph_photoedit_add");
			_11_ph_photoedit_cancel = GameObject.Find("_11_ph_photoedit_cancel");
			_ph_pic_prefab = GameObject.Find("_ph_pic_prefab");
			
			ToggleShowHideMenu(_8_ph_photoedit_bg, false);
			// With setListener false and no pressed box, this call never reaches the
			// _num_pics_loaded lookup, so the -1 album index is not used as an array index here.
			TogglePhotoEditBoxTouchListner(false);
                                                                         
		}
		
		/// <summary>
		/// Handles the end of a drag: when a press is still pending, drops the box into the nearest
		/// occupied slot and shifts the boxes in between. Returns early when no press is pending or
		/// UpdateLongPressedPhotoEdit already turned the press into delete mode.
		/// </summary>
		private void AdjustBoxLocations(AULayer layer)
		{
			if (_ph_photoedit_long_pressed_pos == Vector3.zero)
			{
				
				if (_is_debug_mode) Debug.Log("Not adjusting the box locations");
				return;
			}

			_ph_photoedit_long_pressed_object.GetComponent<AULayer>().RemoveListener(this);
			// Stops listening and dragging on the dropped box; MovePhotoEditBoxes starts
			// animations whose end calls TogglePhotoEditBoxTouchListner(true) again.
			_ph_photoedit_long_pressed_object.GetComponent<AUMovable>().enabled = false;
			Vector3 longPressedObjPos = _ph_photoedit_long_pressed_object.transform.localPosition;
			_ph_photoedit_long_pressed_object.transform.localPosition = new Vector3(longPressedObjPos.x,
                                                                                   					longPressedObjPos.y,
                                                                                         			_ph_photoedit_box_Z);
			_ph_photoedit_long_pressed_pos = Vector3.zero;
			// Must run after the box is back at resting z, since only x and y are compared anyway,
			// and before the press fields are cleared.
			int nearest_box_index = FindNearestBoxLocationIndex(layer.gameObject);

			// The dragged box's current name still gives its old slot, so it moves from that slot
			// to the nearest one.
			MovePhotoEditBoxes(int.Parse(layer.name.Substring(layer.name.Length-1,1)),nearest_box_index);
			
			_ph_photoedit_long_pressed_object = null;
		}
		
		/// <summary>
		/// Returns the slot among 0 to _num_pics_loaded for the current album whose center is
		/// nearest in x and y. Empty slots are never chosen, so a photo dropped past the last photo
		/// lands in the last occupied slot: with three photos a drop near slot 7 returns 2.
		/// </summary>
		private int FindNearestBoxLocationIndex(GameObject movingObject)
		{
			// ignore Z comparison to avoid jump display of object.
			Vector2 shortest_vect =  new Vector2(movingObject.transform.localPosition.x, movingObject.transform.localPosition.y);
			int shortest_vect_index = -1;
			float shotest_dist = 100000;
			for (int i=0;i <= _num_pics_loaded[_editing_album_number];i++)
			{
				float dist = Vector2.Distance(shortest_vect, _ph_photoedit_box_pos[i]);
				if (dist < shotest_dist)
				{
					shortest_vect_index = i;
					shotest_dist = dist;
				}
			}
			
			if (_is_debug_mode) Debug.Log("Move to "+_ph_photoedit_box_pos[shortest_vect_index]+" "+shortest_vect_index);
			if (_is_debug_mode) Debug.Log("Distance = "+shotest_dist);
			return shortest_vect_index;
		}
		
		/// <summary>
		/// Animates a box over 0.15 seconds to the center of slot toIndex, adding the animation and
		/// listener components when missing, and counts the move in
		/// _ph_photoedit_photo_moving_count.
		/// </summary>
		private void MoveBoxToIndexLocation(GameObject mainObject, int toIndex, bool changeName)
		{
			if (_is_debug_mode) Debug.Log("Moving object "+mainObject+" to "+toIndex);

			if (_is_debug_mode) Debug.Log("Moving to location "+_ph_photoedit_box_pos[toIndex]);
				AUScalarAnimations scanim = mainObject.GetComponent<AUScalarAnimations>();
				if (scanim == null)
				{
					mainObject.AddComponent<AUScalarAnimations>();
					scanim = mainObject.GetComponent<AUScalarAnimations>();
				}
				if (mainObject.GetComponent<DalviZaCrazyHairDay_Page03_AUScalarAnimationListener>()==null)
				{
					mainObject.AddComponent<DalviZaCrazyHairDay_Page03_AUScalarAnimationListener>();
				}
				
                        	// end_pos is given as the offset from the box's current position to
                        	// the slot center; z stays unchanged.
                        	scanim.end_pos = new Vector3(_ph_photoedit_box_pos[toIndex].x - mainObject.transform.localPosition.x,
                                                             _ph_photoedit_box_pos[toIndex].y - mainObject.transform.localPosition.y,
                                                                                 	0f);
                        	scanim.duration = 0.15f;
                        	scanim.play();
			_ph_photoedit_photo_moving_count++;
			// Renaming is optional so MovePhotoEditBoxes can rename the dragged box only after the
			// shifted boxes have taken their new names.
			if (changeName)
				mainObject.name = _ph_photoedit_box_prefix + toIndex;
		}
		
		/// <summary>
		/// Moves the box in slot fromIndex to slot toIndex and shifts every box between them one
		/// slot back toward fromIndex. From 2 to 5: box 2 goes to 5, boxes 3, 4 and 5 go to 2, 3
		/// and 4, and four moves are counted.
		/// </summary>
		private void MovePhotoEditBoxes(int fromIndex, int toIndex)
		{
			if (_is_debug_mode) Debug.Log("Moving from "+fromIndex+" to "+toIndex);
			GameObject mainObject = GameObject.Find(_ph_photoedit_box_prefix + fromIndex);
			_ph_photoedit_photo_moving_count = 0;
			MoveBoxToIndexLocation(mainObject, toIndex, false);
				
			// A drop onto its own slot makes one move, which still counts once and re-enables
			// listeners when it ends.
			if (fromIndex == toIndex) return;
			int incr = 1;
			if (fromIndex > toIndex) incr=-1;
			int index = fromIndex + incr;
			for (;true;)
			{
				if (_is_debug_mode) Debug.Log("Move "+index+" to "+(index-incr));
				MoveBoxToIndexLocation(GameObject.Find(_ph_photoedit_box_prefix + index),index-incr, true);
				index+=incr;
				// The loop stops after handling toIndex itself, that is when index passes it by
				// one step in either direction.
				if (index == toIndex+incr) break;
			}
			// Renamed last: during the loop the dragged box still carries its old name, which is
			// fromIndex and never one of the names searched there.
			mainObject.name = _ph_photoedit_box_prefix + toIndex;
		}
		
		/// <summary>
		/// Turns dragging and listening on for every box holding a photo when setListener is true,
		/// or only for the pressed box when false; boxes beyond the last photo are always turned
		/// off.
		/// </summary>
		private void TogglePhotoEditBoxTouchListner(bool setListener)
		{
			
			for (int i=0;i < _ph_photoedit_box.Count;i++)
			{
				// Reads the box's current slot from its name, which follows reordering, rather
				// than its list position.
				int photoIndex = int.Parse(_ph_photoedit_box[i].name.Substring(_ph_photoedit_box[i].name.Length-1));
				if (setListener || _ph_photoedit_box[i] == _ph_photoedit_long_pressed_object)
				{
					if (photoIndex <= _num_pics_loaded[_editing_album_number])
					{
						
						
						_ph_photoedit_box[i].GetComponent<AULayer>().AddListener(this);
						_ph_photoedit_box[i].GetComponent<AUMovable>().enabled = true;
						
						continue;
					}
					
				}
				
				_ph_photoedit_box[i].GetComponent<AULayer>().RemoveListener(this);
				_ph_photoedit_box[i].GetComponent<AUMovable>().enabled = false;
                       
			}
			
			// Add and cancel stay usable in delete mode even when box listeners are off.
			_9_ph_photoedit_add.GetComponent<AUButton>().enabled = setListener || _ph_photoedit_is_delete_dancing_on;
			_11_ph_photoedit_cancel.GetComponent<AUButton>().enabled = setListener || _ph_photoedit_is_delete_dancing_on;
		}

		/// <summary>
		/// Closes every editor dialog and the editor itself, saving the album on the way; used for
		/// taps on anything else while editing.
		/// </summary>
		private void HideAllPhotoMenu()
		{
			HidePhotoLimitMenu();
			HidePhotoDeletMenu(false);
			HidePhotoSourceMenu();
			HidePhotoAlbumEdit();
		}
		
		/// <summary>
		/// Enters delete mode: each box holding a photo wiggles and shows its delete badge, and
		/// badges on empty boxes are hidden. The loop indexes ten list entries, so
		/// _ph_photoedit_box must hold all ten boxes.
		/// </summary>
		private void ShowDeleteOptionForEachPhoto()
		{
			for (int i=0;i < _MAX_NUM_PICS_ALLOWED;i++)
			{
				GameObject delete_button = _ph_photoedit_box[i].transform.FindChild("_ph_x_delete").gameObject;
				int photoIndex = int.Parse(_ph_photoedit_box[i].name.Substring(_ph_photoedit_box[i].name.Length-1));
				if (photoIndex <= _num_pics_loaded[_editing_album_number])
				{
					_ph_photoedit_is_delete_dancing_on = true;
					_ph_photoedit_box[i].AddComponent<AUScalarAnimations>();
					AUScalarAnimations scanim = _ph_photoedit_box[i].GetComponent<AUScalarAnimations>();
					scanim.start_rotation = new Vector3(0,0,1);
                    scanim.duration = 0.15f;
                    scanim.easing_type = AUScalarAnimations.EasingType.EaseInOutCubic;
                    // The very high loop count keeps the wiggle going until
                    // HideDeleteOptionForEachPhoto removes the animation.
                    scanim.loop_number = 100000;
                    scanim.play();
					delete_button.renderer.enabled = true;
					delete_button.GetComponent<AULayer>().AddListener(this);
				}
				else
				{
					delete_button.renderer.enabled = false;
					delete_button.GetComponent<AULayer>().RemoveListener(this);
				}
			}
		}
		
		/// <summary>
		/// Leaves delete mode: stops and removes each wiggle, hides every badge and straightens
		/// every box. Does nothing when delete mode is off.
		/// </summary>
		private void HideDeleteOptionForEachPhoto()
		{
			if (!_ph_photoedit_is_delete_dancing_on) return;
			
			_ph_photoedit_is_delete_dancing_on = false;
			for (int i=0;i < _MAX_NUM_PICS_ALLOWED;i++)
			{
				GameObject delete_button = _ph_photoedit_box[i].transform.FindChild("_ph_x_delete").gameObject;
				AUScalarAnimations scanim = _ph_photoedit_box[i].GetComponent<AUScalarAnimations>();
				if (scanim != null)
				{
					scanim.stop();
					// DestroyImmediate removes the component now instead of at the end of the
					// frame as Destroy would, so a following GetComponent cannot return the
					// stopped animation.
					GameObject.DestroyImmediate(scanim);
				}
				delete_button.renderer.enabled = false;
				delete_button.GetComponent<AULayer>().RemoveListener(this);	
				// The wiggle leaves boxes rotated, so each is straightened.
				_ph_photoedit_box[i].transform.eulerAngles = new Vector3(0,0,0);
			}
		}
		
		/// <summary>
		/// Opens the delete confirmation while keeping only the chosen box's listener.
		/// </summary>
		private void ShowPhotoDeleteMenu()
		{
			TogglePhotoEditBoxTouchListner(false);
			ToggleShowHideMenu(_26_ph_delete_bg, true);
		}
		
		/// <summary>
		/// Closes the delete confirmation and, when confirmed, removes the chosen photo. The box is
		/// blanked and moved to the last occupied slot, the boxes after it shift down, and the
		/// highest-numbered file is deleted. For photos in slots 0 to 3 with slot 1 deleted, boxes
		/// 2 and 3 become 1 and 2, file _a_3.png is deleted and the count drops to 2; the remaining
		/// files are rewritten from the boxes when the editor closes.
		/// </summary>
		private void HidePhotoDeletMenu(bool deletePhoto)
		{
			ToggleShowHideMenu(_26_ph_delete_bg, false);
			TogglePhotoEditBoxTouchListner(true);
			
			if (deletePhoto)
			{
				HideDeleteOptionForEachPhoto();
				
				// Blanks the box and keeps it visible as an empty frame.
				SetEmptyFrame(_ph_photoedit_long_pressed_object, true);
				
				// The name is saved before the field is cleared, because the box's slot is parsed
				// from it afterwards.
				string _ph_photoedit_long_pressed_object_key = _ph_photoedit_long_pressed_object.name;
				
				_ph_photoedit_long_pressed_object.GetComponent<AULayer>().RemoveListener(this);
				_ph_photoedit_long_pressed_object.GetComponent<AUMovable>().enabled = false;
				_ph_photoedit_long_pressed_object = null;
				
				MovePhotoEditBoxes(int.Parse(_ph_photoedit_long_pressed_object_key.Substring(_ph_photoedit_long_pressed_object_key.Length-1,1)),
				                           _num_pics_loaded[_editing_album_number]
						   );
				
				// Delete file
				string filename = _pg03_data_dir + "_" + _editing_album_number+ "_" +_num_pics_loaded[_editing_album_number]+".png";
				if (_is_debug_mode) Debug.Log("Deleting filename "+filename);
				if (File.Exists(filename)) File.Delete(filename);
				
				// Decrement count 
				_num_pics_loaded[_editing_album_number]--;
				
				// An album left with no photos hides its page frame.
				if (_num_pics_loaded[_editing_album_number]==-1) _frame_pic[_editing_album_number].renderer.enabled = false;
				
			}
			else 
			{
				// Cancelling keeps the photo and frees the press state for new presses.
				_ph_photoedit_long_pressed_object = null;
			}
		}
		/// <summary>
		/// Opens the "too many photos" notice with box listeners off.
		/// </summary>
		private void ShowPhotoLimitMenu()
		{
			TogglePhotoEditBoxTouchListner(false);
			ToggleShowHideMenu(_38_ph_limit_bg, true);
		}
		
		/// <summary>
		/// Closes the limit notice and turns box listeners back on.
		/// </summary>
		private void HidePhotoLimitMenu()
		{
			ToggleShowHideMenu(_38_ph_limit_bg, false);
			TogglePhotoEditBoxTouchListner(true);
		}
		
		/// <summary>
		/// Leaves delete mode, then opens the source dialog, or the limit notice when slot 9, the
		/// tenth photo, is already filled.
		/// </summary>
		private void ShowPhotoSourceMenu()
		{
			HideDeleteOptionForEachPhoto();
			if (_num_pics_loaded[_editing_album_number] == _MAX_NUM_PICS_ALLOWED -1)
			{
				ShowPhotoLimitMenu();
				return;
			}
			TogglePhotoEditBoxTouchListner(false);
			ToggleShowHideMenu(_31_ph_source_bg, true);
			
		}
		/// <summary>
		/// Closes the source dialog and turns box listeners back on.
		/// </summary>
		private void HidePhotoSourceMenu()
		{
			ToggleShowHideMenu(_31_ph_source_bg, false);
			TogglePhotoEditBoxTouchListner(true);
		}
		
		
		/// <summary>
		/// Encodes a box texture to PNG, frees the texture, blanks the box and writes the file;
		/// when album is not -1 it then forces that album's frame back to slot 0. With
		/// saveInBackGround false there is no yield before the work, so StartCoroutine runs the
		/// whole body at once.
		/// </summary>
		private IEnumerator SaveTextureAsPng_coroutine(Texture2D t, string filename, int album, GameObject g, bool saveInBackGround)
		{
			if (saveInBackGround)
				yield return null;

			// The bytes are taken before the texture is destroyed below.
			byte[] bytes = t.EncodeToPNG();

			// destory this Texture
			GameObject.Destroy(t);
			t = null;
			Resources.UnloadUnusedAssets();
			
			// Resets the box to the empty frame, hidden, since its photo texture was just
			// destroyed.
			SetEmptyFrame(g, false);

			// Creates the pg03 folder on first save.
			Directory.CreateDirectory(Path.GetDirectoryName(filename));
			File.WriteAllBytes(filename, bytes);

			// Only slot 0 passes an album number, so each save of an album refreshes its frame
			// once.
			if (album != -1) SlideToNextPicture(album, true);
		}
		
		/// <summary>
		/// Writes every occupied slot of the current album to disk in the boxes' current slot
		/// order. Only slot 0 refreshes the page frame and restarts the slideshow clock.
		/// DontUseCoroutine true makes every write finish before this returns.
		/// </summary>
		private void StoreLoadedPictures(bool DontUseCoroutine)
		{

			string album_path = _pg03_data_dir + "_" + _editing_album_number;
			for (int i=0;i<=_num_pics_loaded[_editing_album_number];i++)
			{
				string filename = album_path + "_" + i + ".png";
				// Boxes are found by name, so a reordered photo is saved under its new slot
				// number.
				GameObject g = GameObject.Find(_ph_photoedit_box_prefix + i);
				Texture2D t = g.renderer.material.mainTexture as Texture2D;
				int slide_index = -1;
				if (i==0)
				{
					slide_index = _editing_album_number;
					_last_frame_pic_updated_time =Time.realtimeSinceStartup;
				}
				
				StartCoroutine(SaveTextureAsPng_coroutine(t, filename, slide_index, g, !DontUseCoroutine));
			}
		}
		
		private delegate void TextLoadedCallback(GameObject g, Texture2D tex);
		/// <summary>
		/// Loads an image file into a new texture and hands it and g to callback. On an error only
		/// a log is written and callback is not called, so a slot whose file fails to load is not
		/// counted.
		/// </summary>
		private IEnumerator LoadTexture(string urlstr, GameObject g, TextLoadedCallback callback)
		{
			
			// The 4x4 size is a placeholder; LoadImageIntoTexture replaces the size with the
			// image's own.
			Texture2D tex = new Texture2D (4, 4, TextureFormat.ARGB32, false);
			
			WWW www = new WWW (new System.Uri (urlstr).AbsoluteUri);
			yield return www;
			if (www.error == null) {
				www.LoadImageIntoTexture (tex);
				callback(g, tex);
			} else {
				Debug.LogError ("Error: " + www.error);
			}
		
			www.Dispose();
			www=null;
			Resources.UnloadUnusedAssets();
		}
		
		/// <summary>
		/// Puts the empty-frame image back on a box at unit scale and resting z, visible or hidden
		/// as requested.
		/// </summary>
		private void SetEmptyFrame(GameObject g, bool visible)
		{
			g.GetComponent<AUSprite>().texture = _ph_default_empty_frame_texture;
			g.renderer.enabled = visible;
			g.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			g.transform.localPosition = new Vector3(g.transform.localPosition.x,g.transform.localPosition.y,_ph_photoedit_box_Z);
		}
		
		/// <summary>
		/// Resets the current album's count to -1, then starts an asynchronous load for each slot
		/// file that exists; each finished load raises the count by one in SetNextPicture.
		/// </summary>
		private void LoadStoredPictures()
		{
			_num_pics_loaded[_editing_album_number] = -1;
			string album_path = _pg03_data_dir + "_" + _editing_album_number;
			for (int i=0;i<_MAX_NUM_PICS_ALLOWED;i++)
			{
				string filename = album_path + "_" + i + ".png";
				GameObject g = GameObject.Find(_ph_photoedit_box_prefix + i);

 
				if (File.Exists(filename))
				{
					StartCoroutine(LoadTexture(filename, g, this.SetNextPicture));

				}
			}
		}
		
		/// <summary>
		/// Closes the editor in a set order: leave delete mode, stop the camera preview, save while
		/// _editing_album_number still names the album, then hide the editor and clear the editing
		/// and press state.
		/// </summary>
		private void HidePhotoAlbumEdit()
		{
			HideDeleteOptionForEachPhoto();
			OnCapturePhotoFromFeedDone();
			StoreLoadedPictures(false);
			
			ToggleShowHideMenu(_8_ph_photoedit_bg, false);
			TogglePhotoEditBoxTouchListner(false);
			// Re-enables page swiping, paired with the disable in ShowPhotoAlbumEdit.
			GetComponent<AUSwipe>().enabled = true;
			_ph_photoedit_long_pressed_object = null;
			_editing_album_number = -1;
			_ph_photoedit_long_pressed_pos = Vector3.zero;
			
		}
		
		/// <summary>
		/// Opens the editor for _editing_album_number, which OnButtonUp sets first, disables page
		/// swiping and loads the album's stored photos into the boxes.
		/// </summary>
		private void ShowPhotoAlbumEdit()
		{
			GetComponent<AUSwipe>().enabled = false;
			if (_is_debug_mode) Debug.Log("Start editing album "+_editing_album_number);
			LoadStoredPictures();
			
			// Depth 2 shows the background and its direct children, the boxes and buttons, but not
			// the delete badges one level below each box.
			ToggleShowHideMenu(_8_ph_photoedit_bg, true, 2);
			TogglePhotoEditBoxTouchListner(true);
		}
		
		/// <summary>
		/// Fills the next box with a loaded or captured texture at 1 / _photoScale scale, makes it
		/// draggable and raises the album count. Callers pick the box named after count + 1 before
		/// the count is raised here.
		/// </summary>
		private void SetNextPicture(GameObject nextPicObject, Texture2D tex)
		{
			
			_num_pics_loaded[_editing_album_number]++;
			
			// Set texture to empty frame sprite
			nextPicObject.GetComponent<AUSprite>().texture = tex;
			nextPicObject.transform.localScale = new Vector3(1.0f/_photoScale,1.0f/_photoScale,1.0f);
			nextPicObject.GetComponent<AUMovable>().enabled = true;
			nextPicObject.GetComponent<AULayer>().AddListener(this);

			

			if (_is_debug_mode) Debug.Log("Loaded picture "+_num_pics_loaded[_editing_album_number]);
		}
		
		/// <summary>
		/// Stops and frees the camera preview texture when there is one and hides the preview
		/// surface; safe to call when no preview was started.
		/// </summary>
		private void OnCapturePhotoFromFeedDone()
		{
			if (_web_cam_tex != null)
			{
				_web_cam_tex.Stop();
				GameObject.Destroy(_web_cam_tex);
				_web_cam_tex = null;
			}
			
			_ph_pic_prefab.renderer.enabled = false;
			_ph_pic_prefab.GetComponent<AULayer>().RemoveListener(this);
		}
		
		/// <summary>
		/// Copies the current camera preview frame into a new texture, crops it to the photo size
		/// and puts it in the next free box, then closes the preview. Runs only in the macOS
		/// editor, where InitCameraCaptureMode set up the preview.
		/// </summary>
		private void CapturePhotoFromFeed()
		{
			if (Application.platform != RuntimePlatform.OSXEditor) 
			{
					Debug.Log("This feature is supported only in Unity Editor");
					return;
			}

			// The preview is ready only when the surface's texture is the WebCamTexture that
			// InitCameraCaptureMode assigned.
			if (_web_cam_tex == null || _ph_pic_prefab == null
			    || _ph_pic_prefab.renderer.material.mainTexture == null
			    || _ph_pic_prefab.renderer.material.mainTexture.GetType() != _web_cam_tex.GetType()
			   ) 
			{
				Debug.Log("Camera is not ready yet");
				return;
			}
			if (_is_debug_mode) Debug.Log("wh = "+_web_cam_tex.width+" "+_web_cam_tex.height);
			
			// The frame is copied so the photo stays fixed after the preview is stopped and
			// destroyed.
			Texture2D tex = new Texture2D (_web_cam_tex.width, _web_cam_tex.height, TextureFormat.ARGB32, true);
			Color[] pixels = (_ph_pic_prefab.renderer.material.mainTexture as WebCamTexture).GetPixels();
			tex.SetPixels(pixels);
			tex.Apply();
			
			GetCropAndScaledTexture(tex);
			
			SetNextPicture(GameObject.Find(_ph_photoedit_box_prefix + (_num_pics_loaded[_editing_album_number] + 1)), tex);
			OnCapturePhotoFromFeedDone();
		}
		
		/// <summary>
		/// Keeps only the given rectangle: the pixels are read first, the texture is resized to the
		/// rectangle's size, and the pixels are written back and uploaded.
		/// </summary>
		private void CropTexture(Texture2D tex, int x, int y, int width, int height)
		{
			Color[] pixels = tex.GetPixels(x,y,width,height);
			tex.Resize(width,height);
			tex.SetPixels(pixels);
			tex.Apply();
		}
		
		/// <summary>
		/// Receives the picker's result as a message string. On a finished pick it loads the chosen
		/// file, fits it to the photo size and puts it in the next free box; cancellation and other
		/// messages are only logged.
		/// </summary>
		public IEnumerator ImagePickerDidFinishPicking(string msg)
		{
			//if successfully picked a image.
			if (msg.Equals("FinishPickingFront") || msg.Equals("FinishPickingRear") || msg.Equals("FinishPickingAlbum") )
			{		
				//get the image path
				string path = mImagePicker.GetImagePath();
				WWW www = new WWW("file://" + path);
				yield return www;
				if (www.error != null) {
					Debug.LogError("Error: " + www.error);
				}
				else
				{
					// new texture
					Texture2D scale_tex = (Texture2D)Instantiate(www.texture);
					
					www.Dispose();
					www=null;
					Resources.UnloadUnusedAssets();
					
					GetCropAndScaledTexture(scale_tex);
					if (_is_debug_mode) Debug.Log("Scaled to tex with width is "+scale_tex.width+","+scale_tex.height);
			
					
					// The photo goes into the box after the current last photo.
					SetNextPicture(GameObject.Find(_ph_photoedit_box_prefix + (_num_pics_loaded[_editing_album_number] + 1)), scale_tex);
				}
			}
			else if (msg.Equals("Cancelled"))
			{			
				//if user cancel the picking.
				Debug.Log("Photo selection is cancelled");
			}
			else
			{
				//when got "error" from iPhone/iPad.
				if (_is_debug_mode)	Debug.Log("We got msg from ImagePicker " + msg); 
			}
		}
		
		/// <summary>
		/// Replaces any previous native picker and opens a new one of the given type, sized to the
		/// stored photo size, only when the device reports camera support.
		/// </summary>
		void InitImagePicker(AUImagePicker.ImagePickerType type)
		{
			
			mImagePicker.DeleteImagePicker();
			mImagePicker.CreateImagePicker("Scene");
			if (mImagePicker.CanUseCamera())
			{
				mImagePicker.SetImagePickerRect(new Rect(0, 0, _photoWidth * _photoScale, _photoHeight * _photoScale));
				mImagePicker.SetPickerType(type);
				mImagePicker.ShowImagePicker(PageManager.Instance.userDataDir, "CrazyHairDay");
				
			}
			else
			{
				Debug.LogError("No camera feature found. Please  check your device or enable camera feature!");
			}
		}
		
		/// <summary>
		/// In the macOS editor, shows a live camera preview on the capture surface; a tap on that
		/// surface then calls CapturePhotoFromFeed. On iOS and Android, opens the native picker on
		/// the front camera instead.
		/// </summary>
		void InitCameraCaptureMode()
		{
			
			if (Application.platform == RuntimePlatform.OSXEditor) // Scaling here to ensure its covers 4 times of frame area
			{
				// Each side gets its own random factor from 1.2 to 2.2, so the width falls between
				// 295 and 542 and the height between 287 and 526 after truncation.
				int cam_width = (int)(_photoWidth * _photoScale * UnityEngine.Random.Range(1.2f,2.2f));
				int cam_height =(int)(_photoHeight * _photoScale * UnityEngine.Random.Range(1.2f,2.2f));
				
				if (_is_debug_mode) Debug.Log("Web canvas = "+cam_width+" "+cam_height);
				
				_ph_pic_prefab.renderer.enabled = true;
				_ph_pic_prefab.transform.localScale = new Vector3(cam_width, cam_height, 1.0f);
				_ph_pic_prefab.GetComponent<AULayer>().AddListener(this);
				
				WebCamDevice[] device = WebCamTexture.devices;
				if (_web_cam_tex != null)
				{
					GameObject.Destroy(_web_cam_tex);
				} 
				
				// Uses the first camera device, so at least one device must exist; 12 is the
				// requested frame rate.
				_web_cam_tex = new WebCamTexture(device[0].name, cam_width, cam_height, 12);

				_web_cam_tex.Play();
				
				_ph_pic_prefab.renderer.material.mainTexture = _web_cam_tex;
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				_ph_pic_prefab.renderer.enabled = false;
				InitImagePicker( AUImagePicker.ImagePickerType.ImagePickerTypeCameraFront );
			}
		}
		
		/// <summary>
		/// Opens the native photo library picker on iOS and Android only; elsewhere it just logs.
		/// </summary>
		void InitCameraLibraryMode()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
				InitImagePicker( AUImagePicker.ImagePickerType.ImagePickerTypeCameraRoll );
			else
				Debug.Log("This feature is supported only on IOS/Android devices");
		}
		
		/// <summary>
		/// Scales the texture so it covers 246.6 by 239.4 and then center-crops the overflow. For
		/// 640x480 the factors are 0.385 and 0.499; the larger, 0.49875, requests 320x240. The
		/// width excess 73.4 beats the height excess 0.6, so 36 columns are skipped and a 246x239
		/// area is kept.
		/// </summary>
		void GetCropAndScaledTexture(Texture2D scale_tex)
		{
			float required_width = _photoScale * _photoWidth;
			float required_height = _photoScale * _photoHeight;
			float x_scale = required_width/scale_tex.width;
			float y_scale = required_height/scale_tex.height;
			
			// Taking the larger factor makes both sides at least the required size, so the crop
			// never asks for more pixels than exist.
			float scale_required = (x_scale > y_scale) ? x_scale : y_scale;
			if (_is_debug_mode) Debug.Log("Got tex with width is "+scale_tex.width+","+scale_tex.height);
			if (_is_debug_mode) Debug.Log("Scale  = "+scale_required);
			if (scale_required != 1.0f) 
			{		
				// The extra 1 offsets the truncation so neither side falls just below the required
				// size.
				AUTextureScaleHelper.Bilinear(scale_tex,
				(int)(scale_tex.width*scale_required)+1,
				(int)(scale_tex.height*scale_required)+1);
			}
			if (_is_debug_mode) Debug.Log("Scale tex with width is "+scale_tex.width+","+scale_tex.height);
		
			
			// Depending on whcih scale is smaller, we will crop a bit from another side.
			if ((scale_tex.width - required_width) > (scale_tex.height - required_height)) 
			{
				int x = (int)((scale_tex.width - required_width)/2.0f);		
				CropTexture(scale_tex, x, 0, (int)required_width, (int)required_height);
			}
			else if (scale_tex.height != required_height)
			{
				int y = (int)((scale_tex.height - required_height)/2.0f);
				CropTexture(scale_tex, 0, y, (int)required_width, (int)required_height);
			}

			if (_is_debug_mode) Debug.Log("Cropped tex with width is "+scale_tex.width+","+scale_tex.height);

		}
		
		
		// Long presses handling related
		// is eaten if there is swallow to parent
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if ( _editing_album_number != -1)
			{
				if (layer.name == "_ph_pic_prefab")
				{
					CapturePhotoFromFeed();
				}
				else if (layer.name == "_ph_x_delete")
				{
					if (_is_debug_mode) Debug.Log("Delete photo : "+layer.gameObject.transform.parent.gameObject);

					_ph_photoedit_long_pressed_object = layer.gameObject.transform.parent.gameObject;
					ShowPhotoDeleteMenu();
				}
				else if (_ph_photoedit_long_pressed_object != null
					|| _ph_photoedit_long_pressed_pos != Vector3.zero
					|| _ph_photoedit_photo_moving_count > 0
				)
					return false;
				
				
				else if (layer.name.Contains("ph_photoedit_box"))
				{
					
					// Starts a press: records the box, position and time for
					// UpdateLongPressedPhotoEdit, and listens only to this box until it is
					// released.
					if (_ph_photoedit_long_pressed_object == null
						&& _ph_photoedit_long_pressed_pos == Vector3.zero
					)
					{
						
						_ph_photoedit_long_pressed_object = layer.gameObject;

						TogglePhotoEditBoxTouchListner(false);
						
						Vector3 longPressedObjPos = _ph_photoedit_long_pressed_object.transform.localPosition;
						// Lifts the pressed box 2 units in z while it is held; AdjustBoxLocations
						// and SetEmptyFrame put it back.
						_ph_photoedit_long_pressed_object.transform.localPosition = new Vector3(longPressedObjPos.x,
                                                                                     longPressedObjPos.y,
                                                                                         		_ph_photoedit_box_Z - 2);
						
						_ph_photoedit_long_pressed_pos = layer.gameObject.transform.localPosition;
						_ph_photoedit_long_pressed_time = Time.realtimeSinceStartup;
					}
				}
				else
				{
					HideAllPhotoMenu();
				}
			}
			
			else
			{
				// The next held-color slot: before any pick, slot 1 sprites are named
				// _18_pg03_col1_lr and _19_pg03_col1_rl.
				int col = numberOfColorsPicked+1;
				
				string lr = "_18_pg03_col"+col+"_lr";
				string rl = "_19_pg03_col"+col+"_rl";
				
				if (layer == _can1)
				{
					_isHint7_Can1Disabled = true;
					
					// A pickup starts only when no other pickup is running; the can stays
					// untouched otherwise.
					if(isStanleyCanPickingUpFinished)
						StartCoroutine(startMovingAnim(layer,lr,rl,0));
					
				}
				
				else if (layer == _can2)
				{
					if(isStanleyCanPickingUpFinished)
						StartCoroutine(startMovingAnim(layer,lr,rl,1));
				}
				
				else if (layer == _can3)
				{
					_isHint8_Can3Disabled = true;
					
					
					if(isStanleyCanPickingUpFinished)
						StartCoroutine(startMovingAnim(layer,lr,rl,2));
					
				}
				
				else if (layer == _can4)
				{
					
					_isHint9_Can4Disabled = true;
					if(isStanleyCanPickingUpFinished)
						StartCoroutine(startMovingAnim(layer,lr,rl,3));
					
				}
				
				else if (layer == _can5)
				{
					
					_isHint6_Can5Disabled = true;
					if(isStanleyCanPickingUpFinished)
						StartCoroutine(startMovingAnim(layer,lr,rl,4));
					
				}
				
				else if (layer == _can6)
				{
					
					if(isStanleyCanPickingUpFinished)
						StartCoroutine(startMovingAnim(layer,lr,rl,5));
					
				}
				
				else if (layer == GameObject.Find("_3_pg03_door_ol").GetComponent<AULayer>())
				{
					if(isStanleyCanPickingUpFinished)
					{
						layer.RemoveListener(this);
						StartCoroutine(startWalkAwayAnim());	
					}
				}
				else if (layer.name == "_24_pg03_frame_pic00"
				         || layer.name == "_25_pg03_frame_pic01"
				         || layer.name == "_26_pg03_frame_pic02")
				{
					if (_is_debug_mode) Debug.Log("Changing to next picture for "+layer.name);
					// The frame's last name digit is the album, so a tap shows that album's next
					// photo right away.
					SlideToNextPicture(int.Parse(layer.name.Substring(layer.name.Length-1,1)), false);
					
				}
				else if (layer.name == "_5_pg03_phone" || layer.name == "_6_pg03_phone_ol")
				{   
						// The phone rings only when its sound is not already playing, so repeated
						// taps don't restart it.
						if(!_5_pg03_phone.GetComponent<AudioSource>().isPlaying)
						{
							_5_pg03_phone.GetComponent<AudioSource>().Play();
							_5_pg03_phone.GetComponent<AUAnimations>().PlayDefault();

						}
					
				}
				else if (layer.name == "_4_pg03_rat")
				{   
						GameObject.Find(layer.name).GetComponent<AUAnimations>().PlayDefault();
						GameObject.Find(layer.name).GetComponent<AudioSource>().Play();

				}
				else if(layer.name == "_13_pg03_teddy")
				{
					// Touching the teddy ends its hint for good and plays its sound;
					// OnLayerTouchEnded stops the sound.
					_isHint10_TeddyDisabled = true;
					GameObject.Find("_13_pg03_teddy").GetComponent<AudioSource>().Play();
				}
			}
			return false;
		}

		/// <summary>
		/// False while a pickup runs, so can taps and the door tap are ignored until it ends.
		/// </summary>
		private bool isStanleyCanPickingUpFinished = true;
		
		/// <summary>
		/// Leaves the page: turns off the three album buttons, waits until no Stanley animation is
		/// playing, then walks Stanley with his colors to the door and turns the page when he
		/// arrives.
		/// </summary>
		private IEnumerator startWalkAwayAnim()
		{
			GameObject.Find("_2_ph_button_00").GetComponent<AUButton>().enabled = false;
			GameObject.Find("_4_ph_button_01").GetComponent<AUButton>().enabled = false;
			GameObject.Find("_6_ph_button_02").GetComponent<AUButton>().enabled = false;

			while(_stanleyLR.GetComponent<AUAnimations>().isPlayingAnim
			      || _stanleyRL.GetComponent<AUAnimations>().isPlayingAnim
			      || _stanleyPick_L.GetComponent<AUAnimations>().isPlayingAnim
			      || _stanleyPick_R.GetComponent<AUAnimations>().isPlayingAnim
			      || _stanley_c_LR.GetComponent<AUAnimations>().isPlayingAnim
			      || _stanley_c_RL.GetComponent<AUAnimations>().isPlayingAnim)
			{
				yield return null;
			}
			stanleyAudioSource.Stop(); 

			AUAssetLoader.LoadResources(
   				 new CoroutineManager(this),
     				 PageManager.Instance.ResourceAssetBundleURL, 
    				 1,
    				 "pg03_crazy_sfx_walking",
   				 delegate(UnityEngine.Object val) {
       					 stanleyAudioSource.clip = val as AudioClip;
    					  stanleyAudioSource.loop = true;
     					 stanleyAudioSource.Play();
   				 });

			
			_stanley_c_LR.renderer.enabled = true;
			_stanley_c_LR_hand.renderer.enabled = true;
			_stanley_c_RL_hand.renderer.enabled = false;
			_stanley_c_RL.renderer.enabled = false;
			ShowColorInHand(true);
			_stanley_c_LR.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Loop);
			AUScalarAnimations anim = _stanley_c_LR.AddComponent<AUScalarAnimations>();
			
			// Straight-line distance to the door point (1010, 320). From (400, 200) that is about
			// 621.7 units, so the walk takes about 3.1 seconds at speed 200.
			float dist = Mathf.Pow(Mathf.Pow(1010-(_stanleyCurrentPos.x),2)+Mathf.Pow(320-(_stanleyCurrentPos.y),2),0.5f);
			anim.end_pos = new Vector3(1010-(_stanleyCurrentPos.x),
			                      320-(_stanleyCurrentPos.y), 0);

			
			anim.duration = dist/speed;
			anim.play();
			// The wait matches the animation's duration, so the page turns just as the walk ends.
			yield return new WaitForSeconds(dist/speed);
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}
		// Stanley animation starts
		private IEnumerator startMovingAnim(AULayer layer, string str1, string str2, int index)
		{
			if(_stanleyLR.GetComponent<AUAnimations>().isPlayingAnim
			   || _stanleyRL.GetComponent<AUAnimations>().isPlayingAnim
			   || _stanleyPick_L.GetComponent<AUAnimations>().isPlayingAnim
			   || _stanleyPick_R.GetComponent<AUAnimations>().isPlayingAnim
			   || _stanley_c_LR.GetComponent<AUAnimations>().isPlayingAnim
			   || _stanley_c_RL.GetComponent<AUAnimations>().isPlayingAnim )
			{
				
			}
			
			else
			{
				
				
				// Blocks further can and door taps until the whole pickup finishes at the end of
				// this branch.
				isStanleyCanPickingUpFinished = false;
				// Tints the next held-color slot, in both facing directions, with this can's color
				// before it is shown.
				GameObject.Find(str1).renderer.material.SetColor("_CanColor", AllColorsOnPage[index]);
				GameObject.Find(str2).renderer.material.SetColor("_CanColor", AllColorsOnPage[index]);
				
				_stanleyWalkIn.renderer.enabled = false;
				_stanleyEyeAnim.renderer.enabled = false;
				
				// The can stops listening at once so it can't be picked twice.
				layer.RemoveListener(this);
				AUAssetLoader.LoadResources(
   					 new CoroutineManager(this),
     					 PageManager.Instance.ResourceAssetBundleURL, 
    					 1,
    					 "pg03_crazy_sfx_walking",
   					 delegate(UnityEngine.Object val) {
       					 stanleyAudioSource.clip = val as AudioClip;
    					  stanleyAudioSource.loop = true;
     					 stanleyAudioSource.Play();
   				 });
				
				
				
				
				// Walks right when the can is right of Stanley, otherwise left; the side also
				// picks the pickup sprite and the carrying direction.
				if (layer.transform.localPosition.x > _stanleyCurrentPos.x)
				{
					
					GameObject go = _stanleyLR;
					
					// After the first pick Stanley uses the carrying variant so the colors he
					// holds walk with him.
					if (numberOfColorsPicked != 0)
						go = _stanley_c_LR;
				
					_stanleyPick_L.renderer.enabled = false;
					_stanleyPick_R.renderer.enabled = false;
					_stanley_c_RL.renderer.enabled = false;
					_stanley_c_RL_hand.renderer.enabled = false;
					ShowColorInHand(true);
					
					go.renderer.enabled = true;
					go.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Loop);
					AUScalarAnimations anim = go.AddComponent<AUScalarAnimations>();
					
					// Stops 100 units short of the can on the left side. Stanley at (200, 200) and
					// a can at (600, 200) give an offset of (300, 0), so the walk lasts 1.5
					// seconds at speed 200.
					float dist = Mathf.Pow(Mathf.Pow(layer.transform.localPosition.x-(_stanleyCurrentPos.x)-100,2)+Mathf.Pow(layer.transform.localPosition.y-(_stanleyCurrentPos.y),2),0.5f);
					anim.end_pos = new Vector3(layer.transform.localPosition.x-(_stanleyCurrentPos.x)-100,
					                           layer.transform.localPosition.y-(_stanleyCurrentPos.y), 0);
					
					anim.duration = dist/speed;
					anim.play();

					if (numberOfColorsPicked != 0)
						_stanley_c_LR_hand.renderer.enabled = true;
					yield return new WaitForSeconds(dist/speed);
						stanleyAudioSource.Stop(); 
						AUAssetLoader.LoadResources(
   							 new CoroutineManager(this),
     							 PageManager.Instance.ResourceAssetBundleURL, 
    							 1,
    							 "pg03_crazy_sfx_pickup",
   							 delegate(UnityEngine.Object val) {
       					 			 stanleyAudioSource.clip = val as AudioClip;
    					  				stanleyAudioSource.loop = false;
     					 			 stanleyAudioSource.Play();
   				 		 });

					
					// The move component is removed once the walk time has passed, before the
					// sprite's position is copied to the pickup sprite.
					GameObject.Destroy(anim);
					_stanley_c_LR_hand.renderer.enabled = false;
					go.GetComponent<AUAnimations>().StopAndResetAllAnims();
					go.renderer.enabled = false;
					_stanleyPick_L.transform.localPosition = go.transform.localPosition;
					_stanleyCurrentPos = go.transform.localPosition;
					_stanleyPick_L.renderer.enabled = true;
					_stanleyPick_L.GetComponent<AUAnimations>().PlayDefault();
					
					// Held colors are hidden while the pickup animation plays and shown again
					// after numberOfColorsPicked is raised.
					HideAllColorsInHand();
					
					// The can stays visible for one second into the pickup animation before it
					// disappears.
					yield return new WaitForSeconds(1.0f);
					
					HideCanOnfloor(layer);
					
					// Every Stanley variant is moved to the pickup spot so the next walk, in
					// either direction, starts from there.
					_stanleyCurrentPos = _stanleyPick_L.transform.localPosition;
					_stanleyPick_R.transform.localPosition = _stanleyPick_L.transform.localPosition;
					_stanley_c_LR.transform.localPosition = _stanleyPick_L.transform.localPosition;
					_stanley_c_RL.transform.localPosition = _stanleyPick_L.transform.localPosition;
					_stanleyLR.transform.localPosition = _stanleyPick_L.transform.localPosition;
					_stanleyRL.transform.localPosition = _stanleyPick_L.transform.localPosition;
					
					while(_stanleyPick_L.GetComponent<AUAnimations>().isPlayingAnim)
					{
						yield return null;
					}
					
					_stanley_c_LR_hand.renderer.enabled = true;
					_stanleyPick_L.renderer.enabled = false;
					_stanley_c_LR.renderer.enabled = true;
					// Raised only after the pickup animation, so ShowColorInHand now includes the
					// new color.
					numberOfColorsPicked++;
					ShowColorInHand(true);
					
				}
				else
				{
					GameObject go = _stanleyRL;
					
				
					
					if (numberOfColorsPicked != 0)
						go = _stanley_c_RL;
					
					_stanleyPick_L.renderer.enabled = false;
					_stanleyPick_R.renderer.enabled = false;
					_stanley_c_LR.renderer.enabled = false;
					_stanley_c_LR_hand.renderer.enabled = false;
					ShowColorInHand(false);
	
					go.renderer.enabled = true;
					go.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Loop);
					AUScalarAnimations anim = go.AddComponent<AUScalarAnimations>();
					
					// Walking left goes to the can's exact position, unlike the 100-unit stop when
					// walking right.
					float dist = Mathf.Pow(Mathf.Pow(layer.transform.localPosition.x-(_stanleyCurrentPos.x),2)+Mathf.Pow(layer.transform.localPosition.y-(_stanleyCurrentPos.y),2),0.5f);
					anim.end_pos = new Vector3(layer.transform.localPosition.x-(_stanleyCurrentPos.x),
					                           layer.transform.localPosition.y-(_stanleyCurrentPos.y), 0);
					
					anim.duration = dist/speed;
					anim.play();
					
					if (numberOfColorsPicked != 0)
						_stanley_c_RL_hand.renderer.enabled = true;
					yield return new WaitForSeconds(dist/speed);

					stanleyAudioSource.Stop();
					AUAssetLoader.LoadResources(
   						 new CoroutineManager(this),
     						 PageManager.Instance.ResourceAssetBundleURL, 
    						 1,
    						 "pg03_crazy_sfx_pickup",
   						 delegate(UnityEngine.Object val) {
       					 		 stanleyAudioSource.clip = val as AudioClip;
    					  			stanleyAudioSource.loop = false;
     					 		 stanleyAudioSource.Play();
   				 		 });
					_stanley_c_RL_hand.renderer.enabled = false;
					GameObject.Destroy(anim);
					go.GetComponent<AUAnimations>().StopAndResetAllAnims();
					go.renderer.enabled = false;
					_stanleyPick_R.transform.localPosition = go.transform.localPosition;
					_stanleyCurrentPos = go.transform.localPosition;
					_stanleyPick_R.renderer.enabled = true;
					_stanleyPick_R.GetComponent<AUAnimations>().PlayDefault();

					HideAllColorsInHand();
					
					yield return new WaitForSeconds(1.0f);
					
					HideCanOnfloor(layer);
					
					_stanleyCurrentPos = _stanleyPick_R.transform.localPosition;
					_stanleyPick_L.transform.localPosition = _stanleyPick_R.transform.localPosition;
					_stanley_c_LR.transform.localPosition = _stanleyPick_R.transform.localPosition;
					_stanley_c_RL.transform.localPosition = _stanleyPick_R.transform.localPosition;
					_stanleyLR.transform.localPosition = _stanleyPick_R.transform.localPosition;
					_stanleyRL.transform.localPosition = _stanleyPick_R.transform.localPosition;
					while(_stanleyPick_R.GetComponent<AUAnimations>().isPlayingAnim)
					{
						yield return null;
					}
					_stanley_c_RL_hand.renderer.enabled = true;
					_stanleyPick_R.renderer.enabled = false;
					_stanley_c_RL.renderer.enabled = true;
					numberOfColorsPicked++;
					ShowColorInHand(false);
				}
				// OpenDoor and AddColorToPickedlist read the raised count, so both treat the first
				// pick specially.
				OpenDoor();
				AddColorToPickedlist(layer);
				isStanleyCanPickingUpFinished = true;
				
			}
			yield return null;
		}
		
		/// <summary>
		/// Appends the can's color to the shared hair color list; the first pick clears the list
		/// first, so colors from an earlier visit are replaced.
		/// </summary>
		private void AddColorToPickedlist(AULayer layer)
		{
			if(numberOfColorsPicked==1)
				PersonalizationData.Instance.hairGameColors.Clear();
			PersonalizationData.Instance.hairGameColors.Add(layer.renderer.material.GetColor("_CanColor"));
		}

		/// <summary>
		/// On the first pick only, plays the door animation once, makes the door outline answer
		/// taps for the walk-away and plays the door sound.
		/// </summary>
		private void OpenDoor()
		{
			if(numberOfColorsPicked == 1)
			{
				GameObject.Find("_2_pg03_door").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 0, 13);
				GameObject.Find("_3_pg03_door_ol").GetComponent<AULayer>().AddListener(this); // for walkaway
				GameObject.Find("_2_pg03_door").GetComponent<AudioSource>().Play();
			}
		}
		
		/// <summary>
		/// Hides the picked can and its matching outline.
		/// </summary>
		private void HideCanOnfloor(AULayer layer)
		{
			layer.renderer.enabled = false;
			
			if (layer == _can1)
			{	GameObject.Find("_7_pg03_can1_ol").renderer.enabled = false;}
			else if (layer == _can2)
			{	GameObject.Find("_8_pg03_can2_ol").renderer.enabled = false;}
			else if (layer == _can3)
			{	GameObject.Find("_9_pg03_can3_ol").renderer.enabled = false;}
			else if (layer == _can4)
			{	GameObject.Find("_10_pg03_can4_ol").renderer.enabled = false;}
			else if (layer == _can5)
			{	GameObject.Find("_11_pg03_can5_ol").renderer.enabled = false;}
			else if (layer == _can6)
			{	GameObject.Find("_12_pg03_can6_ol").renderer.enabled = false;}
		}
		
		/// <summary>
		/// Shows held-color slots 1 to numberOfColorsPicked in the facing direction and hides the
		/// same slots for the other direction. With two colors and direction true, col1 and col2 of
		/// the _18 _lr set and their outlines turn on and the _19 _rl ones turn off.
		/// </summary>
		private void ShowColorInHand(bool direction)
		{	
			int j = numberOfColorsPicked;
			
			string leftToRight,leftToRightOL;
						
			if (direction)
			{
				for (int i=1; i<=j; ++i)
				{
					leftToRight = "_18_pg03_col"+i+"_lr";
					leftToRightOL = "_18_pg03_col"+i+"_ol"+"_lr";
					
					GameObject.Find(leftToRight).renderer.enabled = true;
					GameObject.Find(leftToRightOL).renderer.enabled = true;
					
					
					leftToRight =  "_19_pg03_col"+i+"_rl";
					leftToRightOL = "_19_pg03_col"+i+"_ol"+"_rl";
					
					GameObject.Find(leftToRight).renderer.enabled = false;
					GameObject.Find(leftToRightOL).renderer.enabled = false;
				}
			}
			else
			{
				for (int i=1; i<=j; ++i)
				{
					leftToRight = "_19_pg03_col"+i+"_rl";
					leftToRightOL = "_19_pg03_col"+i+"_ol"+"_rl";
					
					GameObject.Find(leftToRight).renderer.enabled = true;
					GameObject.Find(leftToRightOL).renderer.enabled = true;
					
					
					leftToRight =  "_18_pg03_col"+i+"_lr";
					leftToRightOL = "_18_pg03_col"+i+"_ol"+"_lr";
					
					GameObject.Find(leftToRight).renderer.enabled = false;
					GameObject.Find(leftToRightOL).renderer.enabled = false;
				}
			}
			
		}
		
		/// <summary>
		/// Hides all six held-color slots and their outlines in both directions, whatever the
		/// count.
		/// </summary>
		private void HideAllColorsInHand()
		{	
		
			string leftToRight,leftToRightOL;
			
			for (int i=1; i<=6; ++i)
			{
				leftToRight =  "_19_pg03_col"+i+"_rl";
				leftToRightOL = "_19_pg03_col"+i+"_ol"+"_rl";
				
				GameObject.Find(leftToRight).renderer.enabled = false;
				GameObject.Find(leftToRightOL).renderer.enabled = false;
				
				leftToRight = "_18_pg03_col"+i+"_lr";
				leftToRightOL = "_18_pg03_col"+i+"_ol"+"_lr";
				
				GameObject.Find(leftToRight).renderer.enabled = false;
				GameObject.Find(leftToRightOL).renderer.enabled = false;

			}
			
		}
		
		/// <summary>
		/// Wagon area as (min x, min y, max x, max y) in the page's local units.
		/// </summary>
		Vector4 _teddy_bounds;
		
		private void InitTeddyWagonBounds()
		{
			Vector2 _sz = GameObject.Find("_1_pg03_bg").GetComponent<AULayer>().size;
			// Bounds are given for a 1366x768 background and scaled to the real size. At 1366x768
			// they are x 0 to 1150 and y 69 to 215; at 2048x1536, x 0 to about 1724 and y 138 to
			// 430.
			_teddy_bounds = new Vector4(0, 69 * _sz.y/768, 1150 * _sz.x/1366, 215 * _sz.y/768);
			Debug.Log("Bounds = "+_teddy_bounds);
		}
		
		/// <summary>
		/// Clears the drag sample so the next drag starts fresh, and stops the wheels.
		/// </summary>
		private void TeddyDragEnded()
		{
			_previous_wagon_pos = Vector3.zero;
			_14_pg03_wheel01.GetComponent<AUAnimations>().StopAllAnims();
			_15_pg03_wheel02.GetComponent<AUAnimations>().StopAllAnims();
		}
		
		/// <summary>
		/// Keeps the wagon inside _teddy_bounds. The checks are exclusive, so each call corrects at
		/// most one side, x first; since LateUpdate runs every frame, a remaining y overshoot is
		/// corrected on a following frame.
		/// </summary>
		private void UpdateTeddysXYBounds()
		{
			if (_13_pg03_teddy == null) return;
			Vector3 teddy_pos = _13_pg03_teddy.transform.localPosition;
			if (teddy_pos.x < _teddy_bounds.x) 
			{
				teddy_pos = new Vector3 (_teddy_bounds.x, teddy_pos.y, teddy_pos.z);
			}
			else if (teddy_pos.x > _teddy_bounds.z) 
			{
				teddy_pos = new Vector3 (_teddy_bounds.z, teddy_pos.y, teddy_pos.z);
			}
			else if (teddy_pos.y < _teddy_bounds.y) 
			{
				teddy_pos = new Vector3 (teddy_pos.x, _teddy_bounds.y, teddy_pos.z);
			}
			else if (teddy_pos.y > _teddy_bounds.w) 
			{
				teddy_pos = new Vector3 (teddy_pos.x, _teddy_bounds.w, teddy_pos.z);
			}
			_13_pg03_teddy.transform.localPosition = teddy_pos;
		}

		/// <summary>
		/// The two z values the wagon switches between depending on where Stanley stands.
		/// </summary>
		private float _teddy_far_z = -6.2f;
		private float _teddy_near_z = -20.0f;
		/// <summary>
		/// Picks the first visible Stanley variant in a fixed order and moves the wagon's z by
		/// comparing their y. When Stanley's y is below the wagon's and his z is greater than the
		/// wagon's, the wagon goes to -6.2; when his y is above and his z is smaller, it goes to
		/// -20. Equal y changes nothing.
		/// </summary>
		private void UpdateZOrder()
		{
			GameObject hero;
			// choose hero
			if (_stanleyLR && _stanleyLR.renderer.enabled)
			{
				hero = _stanleyLR;
			}
			else if (_stanleyRL && _stanleyRL.renderer.enabled) 
			{
				hero = _stanleyRL;
			}
			else if (_stanleyPick_L && _stanleyPick_L.renderer.enabled) 
			{
				hero = _stanleyPick_L;
			}
			else if (_stanleyPick_R && _stanleyPick_R.renderer.enabled) 
			{
				hero = _stanleyPick_R;
			}
			else if (_stanley_c_LR && _stanley_c_LR.renderer.enabled) 
			{
				hero = _stanley_c_LR;
			}
			else if (_stanley_c_RL && _stanley_c_RL.renderer.enabled) 
			{
				hero = _stanley_c_RL;
			}
			else if (_stanleyWalkIn && _stanleyWalkIn.renderer.enabled) 
			{
				hero = _stanleyWalkIn;
			}
			else 
				return;
				
			float hero_z = hero.transform.localPosition.z;
			float teddy_z = _13_pg03_teddy.transform.localPosition.z;
			
			if (hero.transform.localPosition.y < _13_pg03_teddy.transform.localPosition.y)
			{
				if (hero_z > teddy_z)
				{
					_13_pg03_teddy.transform.localPosition = new Vector3 (_13_pg03_teddy.transform.localPosition.x, _13_pg03_teddy.transform.localPosition.y,_teddy_far_z);
				}
			}
			else if (hero.transform.localPosition.y > _13_pg03_teddy.transform.localPosition.y)
			{
				if (hero_z < teddy_z)
				{
					_13_pg03_teddy.transform.localPosition = new Vector3 (_13_pg03_teddy.transform.localPosition.x, _13_pg03_teddy.transform.localPosition.y,_teddy_near_z);
				}
			}
		}
		
		/// <summary>
		/// Drags the wagon by the pointer's world-space movement since the previous sample; the
		/// first move only records a sample. The wheels loop while it is dragged.
		/// </summary>
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if(layer.name == "_13_pg03_teddy")
			{
				// The teddy's z is used as the depth for ScreenToWorldPoint, and it also makes the
				// sample nonzero.
				Vector3 current_wagon_pos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _13_pg03_teddy.transform.localPosition.z);
				if (_previous_wagon_pos != Vector3.zero)
				{
					// The difference of two world points gives the pointer's travel in world
					// units, added to the wagon's x and y only.
					Vector3 teddy_moving_vector = Camera.mainCamera.ScreenToWorldPoint(current_wagon_pos) 
					- Camera.mainCamera.ScreenToWorldPoint(_previous_wagon_pos);
					_13_pg03_teddy.transform.localPosition =new Vector3( _13_pg03_teddy.transform.localPosition.x + teddy_moving_vector.x,
					                                                    _13_pg03_teddy.transform.localPosition.y + teddy_moving_vector.y,
					                                                    _13_pg03_teddy.transform.localPosition.z
					                                                     );
					_14_pg03_wheel01.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Loop);
					_15_pg03_wheel02.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Loop);
				}
				
				_previous_wagon_pos = current_wagon_pos;
			}
			return false;
		}
		
		/// <summary>
		/// Ends a box drag through AdjustBoxLocations or ends the wagon drag, stopping the wheels
		/// and the teddy sound.
		/// </summary>
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
				if (layer.name.Contains("ph_photoedit_box"))
				{
					AdjustBoxLocations(layer);
				}
				else if(layer.name == "_13_pg03_teddy")
				{
					_isHint10_TeddyDisabled = true;
					TeddyDragEnded();
					GameObject.Find("_13_pg03_teddy").GetComponent<AudioSource>().Stop();
				}
			return false;
		}
		
		/// <summary>
		/// Treats a canceled touch exactly like an ended one, so a box or the wagon is never left
		/// in a pressed state.
		/// </summary>
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
				if (layer.name.Contains("ph_photoedit_box"))
				{
					AdjustBoxLocations(layer);
				}
				else if(layer.name == "_13_pg03_teddy")
				{
					_isHint10_TeddyDisabled = true;
					TeddyDragEnded();
					GameObject.Find("_13_pg03_teddy").GetComponent<AudioSource>().Stop();
				}
		}
	
		/// <summary>
		/// When an album is open, hides the editor and saves its photos synchronously, so every
		/// file is written before the page changes; then stops the reader voice.
		/// </summary>
		public void OnSceneWillChange(AUScene scene)
		{
			// === we should stop all actions here, because OnSceneWillChange is called before
			// === ScriptablePage.FinalizeScriptablePage().
			
			if (_editing_album_number != -1)
			{
				ToggleShowHideMenu(_8_ph_photoedit_bg, false);
				StoreLoadedPictures(true);
			}
			_text_fx_manager.StopVoice();
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
		}
		
		public void OnSceneReadyForChange(AUScene scene)
		{
		}

		/// <summary>
		/// A right swipe goes to the previous page.
		/// </summary>
		public void OnRightSwipe(){
			Debug.Log("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}

		/// <summary>
		/// A left swipe goes to the next page.
		/// </summary>
		public void OnLeftSwipe(){
			Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}

		public void OnDownSwipe(){
			Debug.Log("call OnDownSwipe");
		}

		public void OnUpSwipe(){ 
			Debug.Log("call OnUpSwipe");
		}

		/// <summary>
		/// Called when a box or slide animation finishes; removes the animation and its listener
		/// component, then finishes the slide swap or counts down box moves.
		/// </summary>
		public void OnScalarAnimationStopped(GameObject anim)
		{
			if (_is_debug_mode) Debug.Log("Ended "+anim.name);
			
			GameObject.Destroy(anim.GetComponent<AUScalarAnimations>());
			GameObject.Destroy(anim.GetComponent<DalviZaCrazyHairDay_Page03_AUScalarAnimationListener>());
			// Slide clones are named _SLIDE_frame_pic0 plus the album digit by SlideTexLoaded.
			if (anim.name.Contains("_SLIDE_frame_pic0"))
			{
				OnSlideTexLoadedFinished(anim.gameObject);
				_is_transition_on = false;
			}
			else if (anim.name.Contains("_ph_photoedit_box"))
			{
				// When the last of a set of box moves ends, box listeners turn back on.
				_ph_photoedit_photo_moving_count--;
				if (_ph_photoedit_photo_moving_count==0)
					TogglePhotoEditBoxTouchListner(true);
			}
			
		}

		/// <summary>
		/// Shows the first stored photo of an album on its page frame at 1 / _photoScale scale.
		/// </summary>
		private void OnFirstTextureLoaded(GameObject g, Texture2D tex)
		{
					g.GetComponent<AUSprite>().texture = tex;
					g.transform.localScale = new Vector3(1.0f/_photoScale,
					                                     1.0f/_photoScale,
					                                     1.0f);
		}
		
		/// <summary>
		/// At start, finds each album's frame and counts its photos. Slot files are checked from 0
		/// up to the first missing one, so files _0_0, _0_1 and _0_3 give a count of 1 and slot 3
		/// is not reached. An album with no slot 0 file hides its frame.
		/// </summary>
		private void InitSlidingObjects()
		{
			for (int _album_num=0; _album_num <= 2; _album_num++)
			{
				string album_path = _pg03_data_dir + "_" + _album_num;
				for (int i=0;i<_MAX_NUM_PICS_ALLOWED;i++)
				{
					string filename = album_path + "_" + i + ".png";
					_frame_pic[_album_num] = GameObject.Find("_frame_pic0"+_album_num);

					if (File.Exists(filename))
					{
						if (i==0)
						{
							_slide_num_currently_displayed[_album_num] = 0;

							// Only slot 0 is loaded for display; later slots come from the
							// slideshow.
							StartCoroutine(LoadTexture(filename, _frame_pic[_album_num], this.OnFirstTextureLoaded));
						}
						_num_pics_loaded[_album_num]=i;
					}
					else 
					{
						if (i==0) _frame_pic[_album_num].renderer.enabled = false;
						break;
					}
				}
			}

		}
		
		
		/// <summary>
		/// Makes a finished slide clone the album's frame: the old frame is destroyed, the clone
		/// takes its place and its _SLIDE prefix is removed, and the album accepts a new slide
		/// again.
		/// </summary>
		private void OnSlideTexLoadedFinished(GameObject g)
		{
			int _album_num = int.Parse(g.name.Substring(g.name.Length-1,1));
			// The album is read from the clone's last name digit, so _SLIDE_frame_pic02 replaces
			// frame 2.
			GameObject.DestroyImmediate(_frame_pic[_album_num], true);
			_frame_pic[_album_num] = g;
			// Stripping the 6-character prefix turns _SLIDE_frame_pic02 back into _frame_pic02.
			g.name = g.name.Substring(_slide_object_prefix.Length); // remove SLIDE
			_is_slide_effect_on[_album_num] = false;
		}
		
		/// <summary>
		/// Makes a hidden copy of the frame with the new photo, places it on top of the old one and
		/// starts a random transition on it; the old frame is removed when the transition ends.
		/// </summary>
		private void SlideTexLoaded(GameObject g, Texture2D tex)
		{
			GameObject _pg03_slide_sprite = GameObject.Instantiate(g) as GameObject;
			_pg03_slide_sprite.GetComponent<AUSprite>().texture = tex;
			_pg03_slide_sprite.renderer.enabled = false;
			_pg03_slide_sprite.name = _slide_object_prefix + g.name; // sanity check
			_pg03_slide_sprite.transform.parent = g.transform.parent;
			// Subtracting -0.5 raises the old frame's z by 0.5, so the clone, at the raised z
			// minus 0.5, sits at the frame's original z, 0.5 below the old frame.
			g.transform.localPosition-= new Vector3(0,0,-0.5f);
			_pg03_slide_sprite.transform.localPosition = g.transform.localPosition + new Vector3(0,0,-0.5f);
			_pg03_slide_sprite.transform.localScale = new Vector3(1.0f/_photoScale,
			                                     						1.0f/_photoScale,
			                                     						 1.0f);
			TransitionEffects(_pg03_slide_sprite);
		}
		
		/// <summary>
		/// Starts loading the album's next photo into its frame. Without forceMode it skips albums
		/// with one photo or none and albums with a slide running; forceMode always restarts from
		/// slot 0.
		/// </summary>
		private void SlideToNextPicture(int albumNumber, bool forceMode)
		{
			if (_is_debug_mode) Debug.Log("Current slide for album "+albumNumber+" = "+_slide_num_currently_displayed[albumNumber]);
			if (_num_pics_loaded[albumNumber] <= 0 || _is_slide_effect_on[albumNumber])
			{
				if (!forceMode) 
				{
					return;
				}
			}
						
			string album_path = _pg03_data_dir + "_" + albumNumber;
			int nextSlide = _slide_num_currently_displayed[albumNumber] + 1;
			// Wraps after the last photo: showing slot 2 of an album whose last slot is 2 makes
			// the next slide 0.
			if (nextSlide > _num_pics_loaded[albumNumber] || forceMode) nextSlide = 0;
			
			// Tries the next slot, then slot 0; when slot 0 is missing too, the frame is hidden
			// and marked as showing nothing.
			for (;true;)
			{
				
			
			string filename = album_path + "_" + nextSlide + ".png";

			if (File.Exists(filename))
			{	
				_slide_num_currently_displayed[albumNumber] = nextSlide;
				_is_slide_effect_on[albumNumber] = true;
				StartCoroutine(LoadTexture(filename, _frame_pic[albumNumber], this.SlideTexLoaded));

				break;
			}
			if (nextSlide == 0)
			{
				_frame_pic[albumNumber].renderer.enabled = false;
				_slide_num_currently_displayed[albumNumber]=-1;
				break;
			}
			nextSlide = 0;
			}
		}
		
		/// <summary>
		/// Animates a new slide clone in with one of three effects chosen at random, then makes it
		/// visible.
		/// </summary>
		private void TransitionEffects(GameObject newPic)
		{
			// Random.Range(0, 359) gives 0 to 358, and dividing by 100 gives 0 to 3: 100 values
			// each pick the slide and the spin, and 159 values pick the fade.
			int effectChoice = UnityEngine.Random.Range(0,359)/100;
			Vector3 pos = new Vector3(138,0,0);
			newPic.AddComponent<AUScalarAnimations>();
			newPic.AddComponent<DalviZaCrazyHairDay_Page03_AUScalarAnimationListener>();
			AUScalarAnimations scanim = newPic.GetComponent<AUScalarAnimations>();
			switch (effectChoice)
			{
			case 0:
				int incr = -1;
				// Values 51 to 99 of 0 to 99 pick the upward start, so up and down are close to
				// even.
				if (50 < UnityEngine.Random.Range(0,100)) incr = 1; // mix left and right
				// The clone starts shifted by pos, up or down by 154 with a random x of -138 to
				// 137, and end_pos brings it back by the same offset.
				pos = new Vector3(UnityEngine.Random.Range(-138,138),
					  incr * 154, 0);
				newPic.transform.localPosition -= pos;
				
				scanim.end_pos = pos;
				break;
				
			case 1:
				// Case 1 starts the clone one full turn back and 154 units down, then turns and
				// rises into place.
				pos = new Vector3(0, 0, 
					  360);
				newPic.transform.localEulerAngles -= pos;
				
				scanim.end_rotation = pos;
				
				pos = new Vector3(0, 154, 0);
                                newPic.transform.localPosition -= pos;
                                
                                scanim.end_pos = pos;
				break;
				
			default:
				// Cases 2 and 3 start the clone at zero opacity and animate its alpha.
				newPic.GetComponent<AULayer>().opacity = 0;
				scanim.start_alpha = -1;
                              	  scanim.end_alpha = 0;
				
				break;
			}
				
				scanim.play();
			newPic.renderer.enabled = true;
		}
		
		/// <summary>
		/// Replays an animation after 1, 2 or 3 seconds, since Random.Range with ints excludes 4,
		/// unless it is already playing again.
		/// </summary>
		private IEnumerator PlayAnimAtRandomTime(AUAnimations anim)
		{
			
			float time = UnityEngine.Random.Range(1,4);
			
			yield return new WaitForSeconds(time);
			
			if (!anim.isPlayingAnim)
			{
				anim.PlayDefault();
			}
		}
		
		/// <summary>
		/// Turns lines of comma-separated 0 to 255 values into opaque colors: "255,128,0" gives r
		/// 1, g about 0.502, b 0. Lines with fewer than three fields, including a blank trailing
		/// line, are skipped and extra fields are ignored; a non-numeric field makes float.Parse
		/// throw. A null text gives an empty list.
		/// </summary>
		private List<Color> textParser(string text)
		{
			List<Color> colorList = new List<Color>();
			
			if (text == null)
			{
				Debug.LogError("text is null.");
				return colorList;
			}
			
			string[] lines = text.Split('\n');
			
			foreach (string l in lines)
			{	
				string[] RGBs = l.Split(',');
				
				if (RGBs.Length < 3)
				{
					continue;
				}
				
				Color col = new Color();
				col.r = float.Parse(RGBs[0])/255.0f;
				col.g = float.Parse(RGBs[1])/255.0f;
				col.b = float.Parse(RGBs[2])/255.0f;
				col.a = 1.0f;
				
				colorList.Add(col);
			}
		
			return colorList;
		}
		
		/// <summary>
		/// Drops the page's references, removes the native picker and destroys any camera preview
		/// texture.
		/// </summary>
		void OnDestroy() 
		{	
			
			_coroutine_manager = null;
			_reader_audio_source = null; 
			
			_text_fx_manager = null;
			
			_stanleyWalkIn = null;
			_stanleyEyeAnim = null;
			
			_13_pg03_teddy = null;
			_14_pg03_wheel01 = null;
			_15_pg03_wheel02 = null;
			
			_stanleyLR = null;
			_stanleyRL = null;
			_stanley_c_LR = null;
			_stanley_c_RL = null;
			_stanley_c_LR_hand = null;
			_stanley_c_RL_hand = null;
			_stanleyPick_L = null;
			_stanleyPick_R = null;
			AllColorsOnPage = null;
			 
			 _8_ph_photoedit_bg = null;
			 
			 _26_ph_delete_bg = null;
			 _31_ph_source_bg = null;
			 _38_ph_limit_bg = null;
			
			_can1 = null;
			_can2 = null;
			_can3 = null;
			_can5 = null;
			_can4 = null;
			_can6 = null;
			mImagePicker.DeleteImagePicker();
			mImagePicker = null;
			
			GameObject.Destroy(_web_cam_tex);
			_ph_default_empty_frame_texture = null;
			_9_ph_photoedit_add = null;
			_11_ph_photoedit_cancel = null;
			_ph_pic_prefab = null;
			_frame_pic = null;
			
			_ph_photoedit_long_pressed_object = null;
			for (int i=0;i < _ph_photoedit_box.Count;i++)
			{
				_ph_photoedit_box[i] = null;
			}
			_ph_photoedit_box =  null;
		
		_hint1= null;
		_hint2= null;
		_hint3= null;
		_hint4= null;
		_hint5= null;
		_hint6= null;
		_hint7= null;
		_hint8= null;
		_hint9= null;
		_hint10= null;
		
		_hand1= null;
		_hand2= null;
		_hand3= null;
		_hand4= null;
		_hand5= null;
		_hand6= null;
		_hand7= null;
		_hand8= null;
		_hand9= null;
		_hand10= null;
		}
	}
}
