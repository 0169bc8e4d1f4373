/*
 * Drives one interactive storybook page: it loads the saved crayon paintings onto their
 * placeholders, narrates four text blocks and lets the reader tap painted objects, notes, the main
 * character or children found through a colour mask. Narration is chained through nested load
 * callbacks, so each block starts after the clip lengths before it. Idle eye animations restart
 * themselves through OnAnimationEnded and startAnimAtRandom. Hint glows run in a loop of
 * StartHintsAnimation and HaltHintsAnimation, which touches pause and restart. Tapping a painting
 * or a note stores static state on DalviZaCrazyHairDayCrayonPainter and changes scene; Awake reads
 * and clears that state when the page loads again.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDay_Page08 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{
		/// <summary>
		/// The four reader sources are paired in order with the four text effect managers; each
		/// clip's length sets the start of the next block.
		/// </summary>
		public AudioSource _reader_audio_source = null;
		public AudioSource _reader_audio_source2 = null;
		public AudioSource _reader_audio_source3 = null;
		public AudioSource _reader_audio_source4 = null;

		AUTextFxManager _text_fx_manager = null;
		AUTextFxManager _text_fx_manager2 = null;
		AUTextFxManager _text_fx_manager3 = null;
		AUTextFxManager _text_fx_manager4 = null;
		/// <summary>
		/// Set by the first narration load callback; it decides whether blocks 2 to 4 have voice
		/// clips and so whether OnSceneWillChange stops them.
		/// </summary>
		bool _isUsingCustomAudio = false;
		
		/// <summary>
		/// Latch that stops a second scene change from starting while one is under way;
		/// OnLayerTouchBegan clears it again for taps that do not change scene.
		/// </summary>
		private bool _isStartGameRequested = false;
		private CoroutineManager _coroutine_manager = null;
	
		private AUAnimations _stanleyAnim = null;
		private AUAnimations _stanleyEyeAnim = null;
		private AUAnimations _childAAnim = null;
		private AUAnimations _childAEyeAnim = null;
		private AUAnimations _childBAnim = null;
		private AUAnimations _childBEyeAnim = null;
		private AUAnimations _childCAnim = null;
		private AUAnimations _childCEyeAnim = null;
		private AUAnimations _childDAnim = null;
		private AUAnimations _childDEyeAnim = null;
		private AUAnimations _childEAnim = null;
		private AUAnimations _childEEyeAnim = null;
		private AUAnimations _WingerEyeAnim = null;

		/// <summary>
		/// Object whose texture GetTappedColor samples to tell which character was tapped.
		/// </summary>
		private GameObject mask = null;
		private GameObject _scene_transit_audio_source = null;

		// Hints
		private GameObject _hint1 = null;
		/// <summary>
		/// Hint glow and hand objects are paired by number: _hintN glows over a target and _handN
		/// may be shown with it.
		/// </summary>
		private GameObject _hint2 = null;
		private GameObject _hint3 = null;
		private GameObject _hint4 = null;

		private GameObject _hand1 = null;
		private GameObject _hand2 = null;
		private GameObject _hand3 = null;
		private GameObject _hand4 = null;

		// This will determine whether to disable hints
		private bool _isHint1Disabled = false;

		// This will determine whether to show hints after a touch is detected
		private bool isEligibleToResetTimer = false;

		// Multiple Touches
		private bool _touchWasCancelled = false;
		
		/// <summary>
		/// Frame animations for the main character start here in Awake, so they are already running
		/// before Start finds the other objects.
		/// </summary>
		void Awake() {
			_coroutine_manager = new CoroutineManager(this);

			_stanleyAnim = GameObject.Find("_22_pg08_stanley").GetComponent<AUAnimations>();
			_stanleyEyeAnim = GameObject.Find("_23_pg08_stanley_eyeb").GetComponent<AUAnimations>();

			// A null paint name means the page was not entered from the painter scene, so the full
			// range 0 to 55 plays; otherwise only the range starting at 55 plays.
			if(DalviZaCrazyHairDayCrayonPainter._paintName == null) 
			{
				_stanleyAnim.PlayDefault(AUAnimations.AnimationType.Once, 0, 55);
				_stanleyEyeAnim.PlayDefault();
			}
			// From CrayonPainter
			else 
			{
				// Clearing the static hand-off fields means a later normal load of this page takes
				// the first branch again.
				DalviZaCrazyHairDayCrayonPainter._paintName = null;
				DalviZaCrazyHairDayCrayonPainter._sourceScene = null;
				
				_stanleyAnim.PlayDefault(AUAnimations.AnimationType.Once, 55, 56);
				_stanleyEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 55);
			}
		}

		// Use this for initialization
		void Start () 
		{
			// Each child has a head animation and a separate eye animation, which are started
			// together so their frames stay in line.
			_childAAnim = GameObject.Find("_25_pg08_childA_head").GetComponent<AUAnimations>();
			_childAEyeAnim = GameObject.Find("_26_pg08_childA_eyeb").GetComponent<AUAnimations>();

			_childBAnim = GameObject.Find("_27_pg08_childB_head").GetComponent<AUAnimations>();
			_childBEyeAnim = GameObject.Find("_28_pg08_childB_eyeb").GetComponent<AUAnimations>();

			_childCAnim = GameObject.Find("_29_pg08_childC_head").GetComponent<AUAnimations>();
			_childCEyeAnim = GameObject.Find("_30_pg08_childC_eyeb").GetComponent<AUAnimations>();

			_childDAnim = GameObject.Find("_33_pg08_childD_head").GetComponent<AUAnimations>();
			_childDEyeAnim = GameObject.Find("_34_pg08_childD_eyeb").GetComponent<AUAnimations>();

			_childEAnim = GameObject.Find("_31_pg08_childE_head").GetComponent<AUAnimations>();
			_childEEyeAnim = GameObject.Find("_32_pg08_childE_eyeb").GetComponent<AUAnimations>();

			_WingerEyeAnim = GameObject.Find("_36_pg08_winger_eyeb").GetComponent<AUAnimations>();
			
			mask = GameObject.Find("_38_Character_Masks");

			// Each text block has its own effect manager and a word component that carries the
			// audio filename for that block.
			_text_fx_manager = (AUTextFxManager) GameObject.Find("Pg08_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
		
    		AUTextFxWord text1 = GameObject.Find("Pg08_Text_In_Effect").GetComponent<AUTextFxWord>();
			string filename1 = text1.m_textAudioFilename;

			_text_fx_manager2 = (AUTextFxManager) GameObject.Find("Pg08_DalviZaCrazyHairDayTextFxWord_Manager2").GetComponent(typeof(AUTextFxManager));
			
    		AUTextFxWord text2 = GameObject.Find("Pg08_Text_In_Effect2").GetComponent<AUTextFxWord>();
			string filename2 = text2.m_textAudioFilename;

			_text_fx_manager3 = (AUTextFxManager) GameObject.Find("Pg08_DalviZaCrazyHairDayTextFxWord_Manager3").GetComponent(typeof(AUTextFxManager));
			
    		AUTextFxWord text3 = GameObject.Find("Pg08_Text_In_Effect3").GetComponent<AUTextFxWord>();
			string filename3 = text3.m_textAudioFilename;

			_text_fx_manager4 = (AUTextFxManager) GameObject.Find("Pg08_DalviZaCrazyHairDayTextFxWord_Manager4").GetComponent(typeof(AUTextFxManager));
			
    		AUTextFxWord text4 = GameObject.Find("Pg08_Text_In_Effect4").GetComponent<AUTextFxWord>();
			string filename4 = text4.m_textAudioFilename;

			// Only the first callback is certain to run here; blocks 2 to 4 are loaded only inside
			// it, and only when the first clip is not custom audio.
			bool ret = PersonalizationData.Instance.LoadReaderAudio(8, filename1, _reader_audio_source, (bool val) => 
			{
				_isUsingCustomAudio = val;

				_text_fx_manager.LoadAudio(0 , false, val);
				_text_fx_manager.PlayEffect(0, 0.5f, 1f); 

				// delay1 is read after the clip is loaded, so later blocks are timed from the real
				// clip length.
				float delay1 = _reader_audio_source.clip.length;

				if(!_isUsingCustomAudio)
				{
					bool ret2 = PersonalizationData.Instance.LoadReaderAudio(8, filename2, _reader_audio_source2, (bool val2) => 
					{
						_text_fx_manager2.LoadAudio(0 , false, val2);
						// Each block's start and end times are shifted by the lengths of all
						// earlier clips; with clips of 3 s and 4 s, manager 3 gets 7.5 and 8.
						_text_fx_manager2.PlayEffect(0, 0.5f + delay1, 1f + delay1); 

						float delay2 = _reader_audio_source2.clip.length;

						bool ret3 = PersonalizationData.Instance.LoadReaderAudio(8, filename3, _reader_audio_source3, (bool val3) => 
						{
							_text_fx_manager3.LoadAudio(0 , false, val3);
							_text_fx_manager3.PlayEffect(0, 0.5f + delay1 + delay2, 1f + delay1 + delay2); 

							float delay3 = _reader_audio_source3.clip.length;

							bool ret4 = PersonalizationData.Instance.LoadReaderAudio(8, filename4, _reader_audio_source4, (bool val4) => 
							{
								_text_fx_manager4.LoadAudio(0 , false, val4);
								_text_fx_manager4.PlayEffect(0, 0.5f + delay1 + delay2 + delay3, 1f + delay1 + delay2 + delay3); 

							});
						});
					});
				}
				else
				{
					// With custom audio only the first clip is loaded, and blocks 2 to 4 are
					// animated without sound over the window from 1 s to delay1 + 1 s, all at
					// once.
					Color b_red = new Color (1, 0, 0, 1);
					Color b_black = new Color (0, 0, 0, 1);

					_text_fx_manager2.PlayEffectWithoutAudio(0, 1f, (delay1 + 1f), 
					(Action) (() => 
					{
						// The first action turns the block's lowlight red and the second turns it
						// black, each calling PlayAnimation so the colour change is redrawn.
						text2.m_lowlight_color = b_red;
						_text_fx_manager2.PlayAnimation();
					}), 
					(Action) (() => 
					{
						text2.m_lowlight_color = b_black;
						_text_fx_manager2.PlayAnimation();
					}));

					_text_fx_manager3.PlayEffectWithoutAudio(0, 1f, (delay1 + 1f), 
					(Action) (() => 
					{
						text3.m_lowlight_color = b_red;
						_text_fx_manager3.PlayAnimation();
					}), 
					(Action) (() => 
					{
						text3.m_lowlight_color = b_black;
						_text_fx_manager3.PlayAnimation();
					}));

					_text_fx_manager4.PlayEffectWithoutAudio(0, 1f, (delay1 + 1f), 
					(Action) (() => 
					{
						text4.m_lowlight_color = b_red;
						_text_fx_manager4.PlayAnimation();
					}), 
					(Action) (() => 
					{
						text4.m_lowlight_color = b_black;
						_text_fx_manager4.PlayAnimation();
					}));
				}
			});

			// Each eye animation gets its own coroutine that waits a random 2 to 4 seconds before
			// its first blink; OnAnimationEnded restarts it after each blink.
			StartCoroutine(startAnimAtRandom(_childAEyeAnim));
			StartCoroutine(startAnimAtRandom(_childBEyeAnim));
			StartCoroutine(startAnimAtRandom(_childCEyeAnim));
			StartCoroutine(startAnimAtRandom(_childDEyeAnim));
			StartCoroutine(startAnimAtRandom(_childEEyeAnim));
			StartCoroutine(startAnimAtRandom(_WingerEyeAnim));

			// Each name is a layer that may have a saved painting; loadPainting drops the trailing
			// "white" to find the object that shows it.
			loadPainting("_3_hiddenwhite");
			loadPainting("_5_trumpetwhite");
			loadPainting("_7_drumwhite");
			loadPainting("_9_guitarwhite");
			loadPainting("_11_fishdrawingwhite");
			loadPainting("_13_drawingwhite");
			loadPainting("_15_treepaintingwhite");
			loadPainting("_21_cactuspaintingwhite"); //cactus
			
			loadPainting("_19_page1white");
			loadPainting("_17_page2white");

			_hint1 = GameObject.Find("_39_pg08_hint1");
			_hint2 = GameObject.Find("_40_pg08_hint2");
			_hint3 = GameObject.Find("_41_pg08_hint3");
			_hint4 = GameObject.Find("_42_pg08_hint4");

			_hand1 = GameObject.Find("_43_pg08_hand1");
			_hand2 = GameObject.Find("_44_pg08_hand2");
			_hand3 = GameObject.Find("_45_pg08_hand3");
			_hand4 = GameObject.Find("_46_pg08_hand4");

			// Hints and hands start fully transparent; only GlowSprite animations make them
			// visible.
			_hint1.GetComponent<AULayer>().opacity = 0f;
			_hint2.GetComponent<AULayer>().opacity = 0f;
			_hint3.GetComponent<AULayer>().opacity = 0f;
			_hint4.GetComponent<AULayer>().opacity = 0f;

			_hand1.GetComponent<AULayer>().opacity = 0f;
			_hand2.GetComponent<AULayer>().opacity = 0f;
			_hand3.GetComponent<AULayer>().opacity = 0f;
			_hand4.GetComponent<AULayer>().opacity = 0f;

			// Looked up by name so ChangeSceneCrayonPainter can keep it alive across the scene
			// load.
			_scene_transit_audio_source = GameObject.Find("_scene_transit_audio_source");
		}
		
		/// <summary>
		/// Starts the hints animation.
		/// </summary>
		/// <returns>The start hints animation.</returns>
		/// <param name="sec">Sec.</param>
		IEnumerator StartHintsAnimation(float sec)
		{
			// The delay is the only place the loop waits before showing hints, so stopping this
			// coroutine by name while it waits cancels that round.
			yield return new WaitForSeconds(sec);

			// When hints are turned off nothing is shown and HaltHintsAnimation is not scheduled,
			// so the loop ends until a touch release restarts it.
			if (PersonalizationData.Instance.IsHintsEnabled)
			{
				// Glowing animation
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

				// Only hints that are shown add their hand, so the random hand always matches a
				// visible hint.
				System.Collections.Generic.List<GameObject> hands = new System.Collections.Generic.List<GameObject>();

				if(!_isHint1Disabled)
				{
					_hint1.renderer.enabled = true;
					_hint1.GetComponent<GlowSprite>().StartAnimation();
					hands.Add(_hand1);
				}
				
				_hint2.renderer.enabled = true;
				_hint2.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand2);
				
				_hint3.renderer.enabled = true;
				_hint3.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand3);

				_hint4.renderer.enabled = true;
				_hint4.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand4);

				// The int overload of Range excludes its upper bound: with hint 1 disabled, Count
				// is 3 and index is 0, 1 or 2.
				int index = UnityEngine.Random.Range(0, hands.Count);
				hands[index].renderer.enabled = true;
				hands[index].GetComponent<GlowSprite>().StartAnimation();

				// Started by name so StopCoroutine with the same string can cancel it; the halt
				// waits one full fade-in and fade-out of hint 1.
				StartCoroutine("HaltHintsAnimation", _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration);
				
				hands.Clear();
				hands = null;
			}
		}
		
		/// <summary>
		/// hides the hints.
		/// </summary>
		private void HideHints()
		{
			// Turning renderers off hides every hint and hand at once, whatever stage its glow has
			// reached.
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;

			_hint2.renderer.enabled = false;
			_hand2.renderer.enabled = false;

			_hint3.renderer.enabled = false;
			_hand3.renderer.enabled = false;

			_hint4.renderer.enabled = false;
			_hand4.renderer.enabled = false;
		}
		
		/// <summary>
		/// Halts the hints animation.
		/// </summary>
		/// <returns>The hints animation.</returns>
		/// <param name="sec">Sec.</param>
		IEnumerator HaltHintsAnimation(float sec)
		{
			// Ends one hint round and schedules the next after IntervalInHintsDisplay, which keeps
			// the loop going.
			yield return new WaitForSeconds(sec);
			
			HideHints();
			StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
		}
		
		/// <summary>
		/// Removes the hints on object click.
		/// </summary>
		private void RemoveHintsOnObjectClick()
		{
			// Both loop coroutines are stopped first so only one loop runs; the halt then runs at
			// once and starts a new wait.
			StopCoroutine("StartHintsAnimation");
			StopCoroutine("HaltHintsAnimation");
			
			StartCoroutine("HaltHintsAnimation", 0f);
		}

		/// <summary>
		/// Determines the hints status.
		/// </summary>
		private void DetermineHintsStatus()
		{
			// Input.anyKey is true while any key or mouse button is held, so this is checked each
			// frame to find the press and release edges.
			if (Input.anyKey) 
			{
				// Only the first frame of a press stops the loop and hides hints;
				// isEligibleToResetTimer stops this from repeating while the press is held.
				if (!isEligibleToResetTimer)
				{
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}
				
				isEligibleToResetTimer = true;			
			}
			else if (!(Input.anyKey) && isEligibleToResetTimer)
			{
				// On release the flag is cleared and the loop restarts with a full interval, so
				// hints come back only after the reader has been idle.
				isEligibleToResetTimer = false;
				
				StopCoroutine("StartHintsAnimation");
				StopCoroutine("HaltHintsAnimation");

				StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
			}
		}


		/// <summary>
		/// Hint state is updated before touches are handled, so a tap hides the hints in the same
		/// frame it starts.
		/// </summary>
		void Update()
		{
			// This will determine whether to show hints after a touch is detected
			DetermineHintsStatus();
			
			// Finger 0 clears the cancel flag, and any cancelled touch sets it and leaves Update
			// for the rest of the frame, so no later touch in that frame is handled.
			foreach (Touch touch in Input.touches)
			{
				if (touch.fingerId == 0)
				{
					_touchWasCancelled = false;	
				}
				
				// Process only if all touch was not cancelled
				if (touch.phase == TouchPhase.Canceled)
				{
					_touchWasCancelled = true;
				}
				
				if (_touchWasCancelled)
				{
					return;
				}
				
				// z is set to 1 before ScreenPointToRay; only Began touches start a character tap.
				Vector3 pos = new Vector3(touch.position.x, touch.position.y, 1);

				if (touch.phase == TouchPhase.Began)
				{
					MousePressedDown(pos);
				}
			}
		}

		/// <summary>
		/// Raycasts from the main camera; hit.textureCoord is only filled in for a MeshCollider,
		/// which the mask lookup needs.
		/// </summary>
		void MousePressedDown(Vector3 pos) {
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(pos);
			Physics.Raycast(ray, out hit);
			
			// Only hits on the mask object are read; a transparent pixel means nothing was tapped.
			if (hit.collider != null && hit.collider.gameObject.name == "_38_Character_Masks") {
				Color tappedColor = GetTappedColor(hit.textureCoord);
				
				if (tappedColor.a == 0f)
					return;
				
				else if (tappedColor.r == 1 && tappedColor.g > 0.402f && tappedColor.g < 0.404f && tappedColor.b == 0)
				{
				//Block A
					
				}
				
				else if (tappedColor.r > 0.281f && tappedColor.r < 0.283f && tappedColor.g == 0 && tappedColor.b == 1) {
					//Block B
					
					if (_childAAnim.isPlayingAnim || (_childAAnim.GetComponent<AudioSource>().isPlaying))
						return;
					
					else if (_childAEyeAnim.isPlayingAnim) {
						// If the eye animation is playing, head and eye both start from the eye's
						// current frame so they stay in step; otherwise they play a fixed range.
						_childAAnim.PlayDefault(AUAnimations.AnimationType.Once, _childAEyeAnim.currentImageAnimFrameIndex);
						_childAEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, _childAEyeAnim.currentImageAnimFrameIndex);
					}
					else {
						_childAAnim.PlayDefault(AUAnimations.AnimationType.Once, 103, 168);
						_childAEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 103, 168);
					}
					// A tap is ignored while the head animation or its sound is still playing, so
					// a child cannot be restarted in the middle.
					_childAAnim.GetComponent<AudioSource>().Play();
				} 
				
				else if (tappedColor.r == 0 && tappedColor.g > 0.713f && tappedColor.g < 0.715f && tappedColor.b == 1) {
					//Block C	

					if (_childBAnim.isPlayingAnim || (_childBAnim.GetComponent<AudioSource>().isPlaying))
						return;
					
					else if (_childBEyeAnim.isPlayingAnim) {
						// Same steps as the block above for child B; each child is chosen by a
						// narrow window on one colour channel and exact values on the other two.
						_childBAnim.PlayDefault(AUAnimations.AnimationType.Once, _childBEyeAnim.currentImageAnimFrameIndex);
						_childBEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, _childBEyeAnim.currentImageAnimFrameIndex);
					}
					else {
						_childBAnim.PlayDefault(AUAnimations.AnimationType.Once, 124, 183);
						_childBEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 124, 183);
					}
					_childBAnim.GetComponent<AudioSource>().Play();
				}
				
				else if (tappedColor.r == 0 && tappedColor.g == 1 && tappedColor.b > 0.375f && tappedColor.b < 0.377f) {
					//Block D

					if (_childCAnim.isPlayingAnim || (_childCAnim.GetComponent<AudioSource>().isPlaying))
						return;
					
					else if (_childCEyeAnim.isPlayingAnim) {
						// Same steps for child C, with its own frame range.
						_childCAnim.PlayDefault(AUAnimations.AnimationType.Once, _childCEyeAnim.currentImageAnimFrameIndex);
						_childCEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, _childCEyeAnim.currentImageAnimFrameIndex);
					}
					else {
						_childCAnim.PlayDefault(AUAnimations.AnimationType.Once, 133, 179);
						_childCEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 133, 179);
					}
					_childCAnim.GetComponent<AudioSource>().Play();
				}
				
				else if (tappedColor.r > 0.917f && tappedColor.r < 0.919f && tappedColor.g == 1 && tappedColor.b == 0) {
					//Block E

					if (_childDAnim.isPlayingAnim || (_childDAnim.GetComponent<AudioSource>().isPlaying))
						return;
					
					else if (_childDEyeAnim.isPlayingAnim) {
						// Same steps for child D, with its own frame range.
						_childDAnim.PlayDefault(AUAnimations.AnimationType.Once, _childDEyeAnim.currentImageAnimFrameIndex);
						_childDEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, _childDEyeAnim.currentImageAnimFrameIndex);
					}
					else {
						_childDAnim.PlayDefault(AUAnimations.AnimationType.Once, 148, 183);
						_childDEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 148, 183);
					}
					_childDAnim.GetComponent<AudioSource>().Play();
				} 
				
				else if (tappedColor.r == 0 && tappedColor.g == 1 && tappedColor.b > 0.917f && tappedColor.b < 0.919f){
					//RED HEADED CHILD - E
					
					if (_childEAnim.isPlayingAnim || (_childEAnim.GetComponent<AudioSource>().isPlaying))
						return;
					
					else if (_childEEyeAnim.isPlayingAnim) {
						// Same steps for child E; OnAnimationEnded stops the sound when the head
						// animation ends.
						_childEAnim.PlayDefault(AUAnimations.AnimationType.Once, _childEEyeAnim.currentImageAnimFrameIndex);
						_childEEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, _childEEyeAnim.currentImageAnimFrameIndex);
					}
					else {
						_childEAnim.PlayDefault(AUAnimations.AnimationType.Once, 138, 185);
						_childEEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 138, 185);
					}
					_childEAnim.GetComponent<AudioSource>().Play();
				}
			}
		}

		/// <summary>
		/// UV coordinates from 0 to 1 are scaled to pixels: on a 512 x 512 texture, (0.25, 0.5)
		/// gives pixel (128, 256). GetPixel needs the texture to be readable.
		/// </summary>
		Color GetTappedColor(Vector2 pixelUV)
		{
			Texture2D tex = mask.renderer.material.mainTexture as Texture2D;
			pixelUV.x *= tex.width;
			pixelUV.y *= tex.height;

			return tex.GetPixel((int)pixelUV.x,(int)pixelUV.y);
		}

		private void loadPainting(string paintingName){
			// The path is built from the current page name and the layer name, so each page keeps
			// its own saved paintings.
			string filePath = DalviZaCrazyHairDayCrayonPainter.GetSavedLowResFilePath(PageManager.Instance.CurrentPageName, paintingName);
			// If nothing has been saved yet, the placeholder keeps its default look.
			if(File.Exists(filePath)) {
				byte[] fileData;
				fileData = System.IO.File.ReadAllBytes(filePath);
				// The 4 x 4 size is only a start; LoadImage resizes the texture to the image it
				// decodes.
				Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
				tex.LoadImage(fileData);
				// Removes the last five characters: "_3_hiddenwhite" becomes "_3_hidden", the
				// object that shows the painting.
				string paintingKeyword = paintingName.Substring(0, paintingName.Length-5);
				GameObject paintingGO = GameObject.Find(paintingKeyword);
				if(paintingGO == null){
					Debug.Log("Could not loading for " + paintingKeyword);
					return;
				}
				paintingGO.renderer.material.mainTexture = tex;
			}
		}

		/// <summary>
		/// Runs once per tap on the main character, and disables hint 1 for the rest of the page.
		/// </summary>
		private IEnumerator playStanleyShrinkAnim() {
			_isHint1Disabled = true;
			// Cancels the current hint round; the loop then starts again without hint 1.
			RemoveHintsOnObjectClick();
			
			_stanleyAnim.StopAllAnims();
			_stanleyEyeAnim.StopAllAnims();

			_stanleyAnim.enabled = false;
			_stanleyEyeAnim.enabled = false;

			// Removing the touch listener stops further taps on the character from running this
			// coroutine again.
			_stanleyAnim.gameObject.GetComponent<AULayer>().RemoveListener(this);
			_stanleyEyeAnim.gameObject.GetComponent<AUSprite>().SetImage("pg08_stanley_eyeb_01");

			// Scalar animations run forwards; the wait below uses the eye's duration, so both
			// should have the same length.
			_stanleyAnim.gameObject.GetComponent<AUScalarAnimations>().reverse_direction = false;
			_stanleyEyeAnim.gameObject.GetComponent<AUScalarAnimations>().reverse_direction = false;

			_stanleyAnim.gameObject.GetComponent<AUScalarAnimations>().enabled = true;
			_stanleyEyeAnim.gameObject.GetComponent<AUScalarAnimations>().enabled = true;

			_stanleyAnim.gameObject.GetComponent<AUScalarAnimations>().play();
			_stanleyEyeAnim.gameObject.GetComponent<AUScalarAnimations>().play();

			yield return new WaitForSeconds(_stanleyEyeAnim.gameObject.GetComponent<AUScalarAnimations>().duration);
			
			// Only the eye frame animation is turned back on, and its random blink loop restarts;
			// the body frame animation stays off.
			_stanleyEyeAnim.enabled = true;
			_stanleyAnim.gameObject.GetComponent<AUScalarAnimations>().enabled = false;
			_stanleyEyeAnim.gameObject.GetComponent<AUScalarAnimations>().enabled = false;
			
			StartCoroutine(startAnimAtRandom(_stanleyEyeAnim));
		}

		private void SetPlayerPref(string key, string val)
		{
			// Each key is written to its own text file in the user data folder, replacing any
			// earlier value.
			string path = PageManager.Instance.userDataDir + "/"+key+".txt";
			File.WriteAllText(path, string.Format("{0}",val));
		}

		private void ChangeSceneCrayonPainter(string sceneName, string paintName) {
			// The transit sound object is kept through the load and destroyed after one clip
			// length, so the sound can finish in the next scene.
			AudioSource scene_source = _scene_transit_audio_source.GetComponent<AudioSource>();
			DontDestroyOnLoad(_scene_transit_audio_source);
			scene_source.Play();
			DestroyObject(_scene_transit_audio_source, scene_source.clip.length);
			// After the rename, a GameObject.Find for the old name no longer returns this object.
			_scene_transit_audio_source.name += "_delete";
			// Awake reads these static fields when this page is loaded again.
			DalviZaCrazyHairDayCrayonPainter._sourceScene = PageManager.Instance.CurrentPageName;
			DalviZaCrazyHairDayCrayonPainter._paintName = paintName;
			
			AUScene.ChangeScene(sceneName, AUSceneTransition.TransitionType.None);
		}

		/// <summary>
		/// Always returns false, whatever branch it takes.
		/// </summary>
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			Debug.Log("layer touched " + layer);

			if (_isStartGameRequested)
			{
				return false;
			}
			// Set before the branches; the painting and notepad branches leave it set because they
			// change scene.
			_isStartGameRequested = true;

			if(layer.name == "_3_hiddenwhite" || layer.name == "_5_trumpetwhite" || layer.name == "_7_drumwhite" || layer.name == "_9_guitarwhite" || layer.name ==  "_11_fishdrawingwhite" || layer.name ==  "_13_drawingwhite" || layer.name ==  "_15_treepaintingwhite" || layer.name ==  "_21_cactuspaintingwhite") {
				// Only these three paintings also reset the hint loop before leaving.
				if(layer.name == "_9_guitarwhite" || layer.name ==  "_15_treepaintingwhite" || layer.name == "_21_cactuspaintingwhite"){
					RemoveHintsOnObjectClick();
				}
				ChangeSceneCrayonPainter("DalviZaCrazyHairDayCrayonPainter", layer.name);
			}
			else if(layer.name == "_19_page1white" || layer.name == "_17_page2white") {
				// The two note layers open the notepad scene instead of the painter.
				ChangeSceneCrayonPainter("DalviZaCrazyHairDay_NotepadScene", layer.name);
			}
			else if (layer == _stanleyAnim.gameObject.GetComponent<AULayer>()) {
				_isStartGameRequested = false;
				StartCoroutine("playStanleyShrinkAnim");
			}
			else
			{
				_isStartGameRequested = false;
			}

			Debug.Log("touched:" + layer.name);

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
		
		
		
		private IEnumerator startAnimAtRandom(AUAnimations anim) {
			// The int overload gives 2, 3 or 4 whole seconds.
			float time = UnityEngine.Random.Range(2, 5);
			yield return new WaitForSeconds(time);
		
			// A blink is skipped if the animation is already playing; OnAnimationEnded starts a
			// new wait when that animation ends.
			if (anim.isPlayingAnim) {
			}
			
			else {
				if (anim == _stanleyEyeAnim) {
					// The main character's eye uses PlayImageAnimAt, unlike the children's eyes,
					// which use PlayDefault.
					anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 61, 71);
				}
				
				else if (anim == _childAEyeAnim) {
					//CHILD A - 26
					anim.PlayDefault(AUAnimations.AnimationType.Once, 85, 95);
				}
				
				else if (anim == _childBEyeAnim) {
					anim.PlayDefault(AUAnimations.AnimationType.Once, 105, 115);
				}
				
				else if (anim == _childCEyeAnim) {
					anim.PlayDefault(AUAnimations.AnimationType.Once, 115, 125);
				}
				
				else if (anim == _childDEyeAnim) {
					anim.PlayDefault(AUAnimations.AnimationType.Once, 130, 140);
				}
				
				else if (anim == _childEEyeAnim) {
					anim.PlayDefault(AUAnimations.AnimationType.Once, 120, 130);
				}
				
				else if (anim == _WingerEyeAnim) {
					anim.PlayDefault(AUAnimations.AnimationType.Once, 127, 137);
				}
			}
		}

		/// <summary>
		/// Every animation that ends comes here, so this method restarts blinks, stops child sounds
		/// and starts the first hint round.
		/// </summary>
		public void OnAnimationEnded(AUAnimations anim) 
		{
			if (anim == _stanleyAnim) 
			{
				// Taps on the main character are accepted only from here on, and the hint loop
				// first waits InitialHintDelay.
				_stanleyAnim.gameObject.GetComponent<AULayer>().AddListener(this);
				StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
			}
			else if (anim == _childAAnim || anim == _childBAnim || anim == _childCAnim || anim == _childDAnim || anim == _childEAnim)
			{
				((AUAnimations)anim).gameObject.GetComponent<AudioSource>().Stop();
			}
			else 
			{
				// Any other animation, meaning the eye animations, restarts its random blink wait,
				// which keeps the idle loop going.
				StartCoroutine(startAnimAtRandom((AUAnimations)anim));
			}
		}
		
		
		// SCENE LISTENERS !!!
		
		
		public void OnSceneWillChange(AUScene scene) 
		{
			// Blocks 2 to 4 have voice clips only when custom audio is off, so only then are they
			// stopped.
			_text_fx_manager.StopVoice();
			if(!_isUsingCustomAudio)
			{
				_text_fx_manager2.StopVoice();
				_text_fx_manager3.StopVoice();
				_text_fx_manager4.StopVoice();
			}
		}

		public void OnSceneTransitionEnded(AUScene scene) {
		}

		public void OnSceneReadyForChange(AUScene scene) {
		}
		
		/// <summary>
		/// A right swipe goes to the previous page and a left swipe to the next one.
		/// </summary>
		public void OnRightSwipe() 
		{
			Debug.Log ("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}
		
		public void OnLeftSwipe() 
		{
			Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}

		public void OnDownSwipe() 
		{
			Debug.Log("call OnDownSwipe");
		}

		public void OnUpSwipe() 
		{
			Debug.Log("call OnUpSwipe");
		}

		private void OnDestroy()
		{
			// Drops references to scene objects once the page is destroyed; no objects are
			// destroyed here.
			_reader_audio_source = null;
			_reader_audio_source2 = null;
			_reader_audio_source3 = null;
			_reader_audio_source4 = null;
			_text_fx_manager = null;
			_text_fx_manager2 = null;
			_text_fx_manager3 = null;
			_text_fx_manager4 = null;
	
			_coroutine_manager = null;
			_stanleyAnim = null;
			_stanleyEyeAnim = null;
			_childAAnim = null;
			_childAEyeAnim = null;
			_childBAnim = null;
			_childBEyeAnim = null;
			_childCAnim = null;
			_childCEyeAnim = null;
			_childDAnim = null;
			_childDEyeAnim = null;
			_childEAnim = null;
			_childEEyeAnim = null;
			_WingerEyeAnim = null;

			mask = null;
			
			// Hints
			_hint1 = null;
			_hint2 = null;
			_hint3 = null;
			_hint4 = null;

			_hand1 = null;
			_hand2 = null;
			_hand3 = null;
			_hand4 = null;
		}
	}
}
