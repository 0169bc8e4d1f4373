/*
 * Runs one interactive storybook page. On start it finds scene objects by name, loads the reader
 * narration and several sound clips through AUAssetLoader, and plays Stanley's default animation,
 * with a walking sound tied to certain frames. Touching a door of either pair starts a chain:
 * playMovingAnim picks a random character and its sound, and once the door-open clip loads, a door
 * coroutine opens both doors of that pair, plays the character, closes the doors and re-registers
 * the touch listeners. The A pair and the B pair keep separate animation lists, character audio
 * sources and clip-name fields, so both pairs can run at once, while _doorAudio is shared. A timed
 * cycle of hint glows and one random hand repeats, and it is hidden and restarted around user
 * input.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
namespace Calmenia.BookEngine.CrazyHairDay
{
	/// <summary>
	/// Of the listener methods, only touch began, left and right swipe, scene-will-change and
	/// animation-ended do work; the others are empty, only log or return false.
	/// </summary>
	public class DalviZaCrazyHairDay_Page19 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{
		private AUAnimations _stanleyAnim;
		private AUAnimations _stanleyEyeAnim;
		/// <summary>
		/// Each pair has a left and a right door, and touching either door of a pair opens both of
		/// them.
		/// </summary>
		private AUAnimations _leftDoorA;
		private AUAnimations _leftDoorB;
		private AUAnimations _rightDoorA;
		private AUAnimations _rightDoorB;
		/// <summary>
		/// Plain and _flip versions are separate scene objects. A touch on a pair's left door plays
		/// the plain set, and a touch on its right door plays the _flip set.
		/// </summary>
		private AUAnimations _characterA;
		private AUAnimations _characterA_flip;
		private AUAnimations _characterB;
		private AUAnimations _characterB_flip;
		private AUAnimations _characterC;
		private AUAnimations _characterC_flip;
		private AUAnimations _characterD;
		private AUAnimations _characterD_flip;
		private AUAnimations _characterE;
		private AUAnimations _characterE_flip;
		/// <summary>
		/// The _bd copies play when a door of the B pair is touched.
		/// </summary>
		private AUAnimations _characterA_bd;
		private AUAnimations _characterA_flip_bd;
		private AUAnimations _characterB_bd;
		private AUAnimations _characterB_flip_bd;
		private AUAnimations _characterC_bd;
		private AUAnimations _characterC_flip_bd;
		private AUAnimations _characterD_bd;
		private AUAnimations _characterD_flip_bd;
		private AUAnimations _characterE_bd;
		private AUAnimations _characterE_flip_bd;
		/// <summary>
		/// These AULayer components sit on the same objects as the door animations and receive the
		/// touches that the handlers compare against.
		/// </summary>
		private AULayer _leftDoorAOverlay;
		private AULayer _leftDoorBOverlay;
		private AULayer _rightDoorAOverlay;
		private AULayer _rightDoorBOverlay;
		private AudioSource _doorAudio;
		private AudioSource _characterAudio;
		/// <summary>
		/// This is the B pair's own character source, so a B character sound does not cut off an A
		/// character sound.
		/// </summary>
		private AudioSource _characterAudio_bd;
		private AudioSource _stanleyWalkingAudio;
		public AudioSource _reader_audio_source;
		private AUTextFxManager _text_fx_manager;
		private CoroutineManager _coroutine_manager;

		/// <summary>
		/// Each of the four lists holds characters A to E at indexes 0 to 4, so the single random
		/// index from playMovingAnim picks the same character from whichever list the touched door
		/// uses.
		/// </summary>
		private List<AUAnimations> _leftAnims;
		private List<AUAnimations> _rightAnims;
		private List<AUAnimations> _leftAnims_bd;
		private List<AUAnimations> _rightAnims_bd;
		private GameObject _hint1;
		private GameObject _hint2;
		private GameObject _hint3;
		private GameObject _hint4;
		private GameObject _hand1;
		private GameObject _hand2;
		private GameObject _hand3;
		private GameObject _hand4;

		/// <summary>
		/// This flag is true while any input is held, so DetermineHintsStatus acts only on the
		/// first held frame and on the first frame after release.
		/// </summary>
		private bool isEligibleToResetTimer;
		/// <summary>
		/// playMovingAnim sets this name and the A-door coroutines read it later to load the
		/// character sound. The B-door coroutines use the _bd name instead, so the two pairs never
		/// overwrite each other's choice.
		/// </summary>
		private string _characterAudioClipName;
		private string _characterAudioClipName_bd;

		void Awake()
		{
			// The manager is created in Awake so that it exists before Start passes it to
			// AUAssetLoader.
			_coroutine_manager = new CoroutineManager(this);
		}

		// Use this for initialization
		void Start () 
		{
			_text_fx_manager = (AUTextFxManager)GameObject.Find ("Pg19_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent (typeof(AUTextFxManager));
			AUTextFxWord textFx = GameObject.Find("Pg19_Text_In_Effect").GetComponent<AUTextFxWord>();
			string path = textFx.m_textAudioFilename;
			// The page 19 narration loads from the path stored on the text effect. When it is
			// ready, the callback loads it into text-effect slot 0 with the loader's flag and
			// starts effect 0.
			bool hasLoadedReaderAudio = PersonalizationData.Instance.LoadReaderAudio(19, path, _reader_audio_source, 
				(bool val) => {
					_text_fx_manager.LoadAudio(0, false, val);
					_text_fx_manager.PlayEffect(0, 0.5f, 1.0f);
				});
			_leftAnims = new List<AUAnimations>();
			_rightAnims = new List<AUAnimations>();

			_leftAnims_bd = new List<AUAnimations>();
			_rightAnims_bd = new List<AUAnimations>();

			_stanleyAnim = GameObject.Find("_16_pg19_stanley").GetComponent<AUAnimations>();
			_stanleyEyeAnim = GameObject.Find("_17_pg19_stanley_eyeb").GetComponent<AUAnimations>();
			_leftDoorA = GameObject.Find("_5_pg19_leftDoorA").GetComponent<AUAnimations>();
			_leftDoorB = GameObject.Find("_2_pg19_leftDoorB").GetComponent<AUAnimations>();
			_rightDoorA = GameObject.Find("_4_pg19_rightDoorA").GetComponent<AUAnimations>();
			_rightDoorB = GameObject.Find("_3_pg19_rightDoorB").GetComponent<AUAnimations>();
			_characterA = GameObject.Find("_15_pg19_characterA").GetComponent<AUAnimations>();
			_characterA_flip = GameObject.Find("_14_pg19_characterA_flip").GetComponent<AUAnimations>();
			_characterB = GameObject.Find("_13_pg19_characterB_lr").GetComponent<AUAnimations>();
			_characterB_flip = GameObject.Find("_12_pg19_characterB_rl").GetComponent<AUAnimations>();
			_characterC = GameObject.Find("_11_pg19_characterC_lr").GetComponent<AUAnimations>();
			_characterC_flip = GameObject.Find("_10_pg19_characterC_rl").GetComponent<AUAnimations>();
			_characterD = GameObject.Find("_9_pg19_characterD").GetComponent<AUAnimations>();
			_characterD_flip = GameObject.Find("_8_pg19_characterD_flip").GetComponent<AUAnimations>();
			_characterE = GameObject.Find("_6_pg19_characterE_flip").GetComponent<AUAnimations>();
			_characterE_flip = GameObject.Find("_7_pg19_characterE").GetComponent<AUAnimations>();

			_characterA_bd = GameObject.Find("_15_pg19_characterA_bd").GetComponent<AUAnimations>();
			_characterA_flip_bd = GameObject.Find("_14_pg19_characterA_flip_bd").GetComponent<AUAnimations>();
			_characterB_bd = GameObject.Find("_13_pg19_characterB_lr_bd").GetComponent<AUAnimations>();
			_characterB_flip_bd = GameObject.Find("_12_pg19_characterB_rl_bd").GetComponent<AUAnimations>();
			_characterC_bd = GameObject.Find("_11_pg19_characterC_lr_bd").GetComponent<AUAnimations>();
			_characterC_flip_bd = GameObject.Find("_10_pg19_characterC_rl_bd").GetComponent<AUAnimations>();
			_characterD_bd = GameObject.Find("_9_pg19_characterD_bd").GetComponent<AUAnimations>();
			_characterD_flip_bd = GameObject.Find("_8_pg19_characterD_flip_bd").GetComponent<AUAnimations>();
			_characterE_bd = GameObject.Find("_6_pg19_characterE_flip_bd").GetComponent<AUAnimations>();
			_characterE_flip_bd = GameObject.Find("_7_pg19_characterE_bd").GetComponent<AUAnimations>();

			// Each door object carries both AUAnimations and AULayer, and the layer is the part
			// that receives touches.
			_leftDoorAOverlay = GameObject.Find("_5_pg19_leftDoorA").GetComponent<AULayer>();
			_leftDoorBOverlay = GameObject.Find("_2_pg19_leftDoorB").GetComponent<AULayer>();
			_rightDoorAOverlay = GameObject.Find("_4_pg19_rightDoorA").GetComponent<AULayer>();
			_rightDoorBOverlay = GameObject.Find("_3_pg19_rightDoorB").GetComponent<AULayer>();
			_doorAudio = GameObject.Find("_26_DoorAudio").GetComponent<AudioSource>();
			_characterAudio = GameObject.Find("_27_CharacterAudio").GetComponent<AudioSource>();
			_characterAudio_bd = GameObject.Find("_27_CharacterAudio_bd").GetComponent<AudioSource>();
			_stanleyWalkingAudio = GameObject.Find("_28_StanleyWalkingAudio").GetComponent<AudioSource>();

			// The callback assigns the loaded clip to the walking source that Update plays.
			AUAssetLoader.LoadResources(_coroutine_manager, 
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"pg19_crazy_sfx_stanley_walking",
				val => {
				AudioClip a = val as AudioClip;
				_stanleyWalkingAudio.clip = a;
			});


			// The A-to-E order must match across all four lists. playMovingAnim picks a sound by
			// looking up an index in _leftAnims and then uses that same index in another list.
			_leftAnims.Add (_characterA);
			_leftAnims.Add (_characterB);
			_leftAnims.Add (_characterC);
			_leftAnims.Add (_characterD);
			_leftAnims.Add (_characterE);

			_leftAnims_bd.Add (_characterA_bd);
			_leftAnims_bd.Add (_characterB_bd);
			_leftAnims_bd.Add (_characterC_bd);
			_leftAnims_bd.Add (_characterD_bd);
			_leftAnims_bd.Add (_characterE_bd);


			_rightAnims.Add (_characterA_flip);
			_rightAnims.Add (_characterB_flip);
			_rightAnims.Add (_characterC_flip);
			_rightAnims.Add (_characterD_flip);
			_rightAnims.Add (_characterE_flip);

			_rightAnims_bd.Add (_characterA_flip_bd);
			_rightAnims_bd.Add (_characterB_flip_bd);
			_rightAnims_bd.Add (_characterC_flip_bd);
			_rightAnims_bd.Add (_characterD_flip_bd);
			_rightAnims_bd.Add (_characterE_flip_bd);

			_stanleyAnim.PlayDefault ();
			_stanleyEyeAnim.PlayDefault ();

			_hint1 = GameObject.Find("_18_pg19_hint1");
			_hand1 = GameObject.Find("_19_pg19_hand1");
			_hint2 = GameObject.Find("_20_pg19_hint2");
			_hand2 = GameObject.Find("_21_pg19_hand2");
			_hint3 = GameObject.Find("_22_pg19_hint3");
			_hand3 = GameObject.Find("_23_pg19_hand3");
			_hint4 = GameObject.Find("_24_pg19_hint4");
			_hand4 = GameObject.Find("_25_pg19_hand4");
			// Hints and hands start invisible through layer opacity. StartHintsAnimation later
			// turns on their renderers and starts their glow animation.
			_hint1.GetComponent<AULayer>().opacity = 0;
			_hint2.GetComponent<AULayer>().opacity = 0;
			_hint3.GetComponent<AULayer>().opacity = 0;
			_hint4.GetComponent<AULayer>().opacity = 0;
			
			_hand1.GetComponent<AULayer>().opacity = 0;
			_hand2.GetComponent<AULayer>().opacity = 0;
			_hand3.GetComponent<AULayer>().opacity = 0;
			_hand4.GetComponent<AULayer>().opacity = 0;

			// The coroutine is started by string name so that StopCoroutine by name can stop it.
			// In Unity, StopCoroutine by name only stops coroutines that were started that way.
			StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
		}

		/// <summary>
		/// This runs one hint cycle: it waits sec seconds, then, if hints are enabled, glows all
		/// four hints and one hand and schedules HaltHintsAnimation. If hints are disabled the
		/// chain stops here until DetermineHintsStatus starts a new cycle after input is released.
		/// </summary>
		private IEnumerator StartHintsAnimation(float sec)
		{
			yield return new WaitForSeconds(sec);
			if(PersonalizationData.Instance.IsHintsEnabled)
			{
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
				
				
				// The hands are collected into a list so that one of them can be picked at random
				// below.
				List<GameObject> hands = new List<GameObject>();
				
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
				
				// The integer Random.Range excludes its upper bound, so index is 0 to 3 and
				// exactly one hand shows per cycle.
				int index = UnityEngine.Random.Range(0, hands.Count);
				hands[index].renderer.enabled = true;
				hands[index].GetComponent<GlowSprite>().StartAnimation();
				
				// The display time comes from hint1's fade in plus fade out. All hints get the
				// same fade-in and fade-out values from PageManager, so this covers them all. For
				// example, 1 s in plus 1 s out hides them after 2 s.
				StartCoroutine("HaltHintsAnimation", _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration);

				hands.Clear();
				hands = null;
			}

		}

		/// <summary>
		/// Hints are hidden by switching off their renderers only; layer opacity and GlowSprite
		/// state are left untouched.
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
		}
		/// <summary>
		/// This ends a cycle and chains the next one after IntervalInHintsDisplay, so Start and
		/// Halt alternate until DetermineHintsStatus stops them.
		/// </summary>
		private IEnumerator HaltHintsAnimation(float sec)
		{
			yield return new WaitForSeconds(sec);
			HideHints();
			StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
		}

		/// <summary>
		/// This runs every frame. On the first frame with any key or button held, it stops both
		/// hint coroutines and hides the hints. On the first frame after release, it restarts the
		/// cycle with IntervalInHintsDisplay as the delay. For example, with a press at 5 s, a
		/// release at 7 s and an interval of 10 s, the hints vanish at 5 s and glow again at 17 s.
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
			else{
				if(isEligibleToResetTimer)
				{
					isEligibleToResetTimer = false;
					
					// Both coroutines are stopped before restarting so that only one cycle is ever
					// pending.
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
				}
			}
		}
		// Update is called once per frame
		void Update () 
		{
			DetermineHintsStatus();
			// The walking sound starts only while Stanley's animation is within frames 60 to 80
			// and the source is idle. It therefore starts once per pass through that window,
			// unless the clip ends before frame 80 is passed.
			if(_stanleyAnim.isPlayingAnim && !_stanleyWalkingAudio.isPlaying){
				if(_stanleyAnim.currentImageAnimFrameIndex >= 60 && _stanleyAnim.currentImageAnimFrameIndex <= 80){
					if (_stanleyWalkingAudio.isPlaying == false) {
						_stanleyWalkingAudio.Play ();
					}
				}
			}
		}

		/// <summary>
		/// After a delay, this replays frames 167 to 175 once. Random.Range with int arguments
		/// returns 1, 2 or 3, so the wait is a whole number of seconds.
		/// </summary>
		IEnumerator startAnimAtRandom(AUAnimations anim){
			float time = UnityEngine.Random.Range (1, 4);
			yield return new WaitForSeconds (time);
			
			anim.PlayDefault (AUAnimations.AnimationType.Once, 167, 175);
		}

		/// <summary>
		/// This is the sequence for a touch on the left A door. It opens both A doors, waits for
		/// the left one, then plays the character sound and _leftAnims[random]. After the character
		/// finishes, it plays the closing sound, closes both doors over frames 769 to 785 and
		/// re-adds the listeners that OnLayerTouchBegan removed.
		/// </summary>
		IEnumerator LeftDoorAClicked(int random){
			_leftDoorA.PlayDefault (AUAnimations.AnimationType.Once, 31, 48);
			_rightDoorA.PlayDefault (AUAnimations.AnimationType.Once, 38, 55);
			
			// Waiting on the left door alone is enough, because both opening ranges span 17
			// frames.
			while (_leftDoorA.isPlayingAnim) {
				yield return null;
			}

			// The character animation starts without waiting for this load, and the sound plays
			// whenever the callback runs.
			AUAssetLoader.LoadResources(_coroutine_manager, 
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				_characterAudioClipName,
				val => {
					AudioClip a = val as AudioClip;
					_characterAudio.clip = a;
					_characterAudio.Play();
				});
			
			_leftAnims[random].PlayDefault ();
			
			while (_leftAnims[random].isPlayingAnim) {
				yield return null;
			}

			AUAssetLoader.LoadResources(_coroutine_manager, 
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"pg19_crazy_sfx_door_closed",
				val => {
					AudioClip a = val as AudioClip;
					_doorAudio.clip = a;
					_doorAudio.Play();
				});
			
			_leftDoorA.PlayDefault (AUAnimations.AnimationType.Once, 769, 785);
			_rightDoorA.PlayDefault (AUAnimations.AnimationType.Once, 769, 785);
			
			while (_leftDoorA.isPlayingAnim) {
				yield return null;
			}
			
			// Only after the doors have closed does the A pair accept touches again.
			_leftDoorAOverlay.AddListener (this);
			_rightDoorAOverlay.AddListener (this);
		}
		
		/// <summary>
		/// This matches LeftDoorAClicked, except that it waits on the right door, uses the _bd list
		/// and the B character source, and plays the closing sound at half volume.
		/// </summary>
		IEnumerator LeftDoorBClicked(int random){
			// Both B opening ranges span 16 frames, so waiting on either door paces the next step
			// the same way.
			_rightDoorB.PlayDefault (AUAnimations.AnimationType.Once, 38, 54);
			_leftDoorB.PlayDefault (AUAnimations.AnimationType.Once, 31, 47);
			
			while (_rightDoorB.isPlayingAnim == true) {
				yield return null;
			}

			AUAssetLoader.LoadResources(_coroutine_manager, 
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				_characterAudioClipName_bd,
				val => {
					AudioClip a = val as AudioClip;
					_characterAudio_bd.clip = a;
					_characterAudio_bd.Play();
				});
			
			_leftAnims_bd[random].PlayDefault ();
			
			while (_leftAnims_bd[random].isPlayingAnim == true) {
				yield return null;
			}

			AUAssetLoader.LoadResources(_coroutine_manager, 
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"pg19_crazy_sfx_door_closed",
				val => {
					AudioClip a = val as AudioClip;
					_doorAudio.clip = a;
					// The volume set here stays on the shared _doorAudio for every later clip it
					// plays.
					_doorAudio.volume = 0.5f;
					_doorAudio.Play();
				});
			
			_leftDoorB.PlayDefault (AUAnimations.AnimationType.Once, 769, 785);
			_rightDoorB.PlayDefault (AUAnimations.AnimationType.Once, 769, 785);
			
			while (_leftDoorB.isPlayingAnim == true) {
				yield return null;
			}
			
			_leftDoorBOverlay.AddListener (this);
			_rightDoorBOverlay.AddListener (this);
		}

		/// <summary>
		/// This matches LeftDoorAClicked, except that the character comes from _rightAnims, the
		/// _flip set.
		/// </summary>
		IEnumerator RightDoorAClicked(int random){
			_leftDoorA.PlayDefault (AUAnimations.AnimationType.Once, 31, 48);
			_rightDoorA.PlayDefault (AUAnimations.AnimationType.Once, 38, 55);
			while (_leftDoorA.isPlayingAnim) {
				yield return null;
			}

			AUAssetLoader.LoadResources(_coroutine_manager, 
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				_characterAudioClipName,
				val => {
					AudioClip a = val as AudioClip;
					_characterAudio.clip = a;
					_characterAudio.Play();
				});
			
			_rightAnims[random].PlayDefault ();
			
			while (_rightAnims[random].isPlayingAnim) {
				yield return null;
			}

			AUAssetLoader.LoadResources(_coroutine_manager, 
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"pg19_crazy_sfx_door_closed",
				val => {
					AudioClip a = val as AudioClip;
					_doorAudio.clip = a;
					_doorAudio.Play();
				});
			
			_leftDoorA.PlayDefault (AUAnimations.AnimationType.Once, 769, 785);
			_rightDoorA.PlayDefault (AUAnimations.AnimationType.Once, 769, 785);
			
			while (_leftDoorA.isPlayingAnim) {
				yield return null;
			}
			
			_leftDoorAOverlay.AddListener (this);
			_rightDoorAOverlay.AddListener (this);
		}

		/// <summary>
		/// This matches LeftDoorBClicked, except that the character comes from _rightAnims_bd.
		/// </summary>
		IEnumerator RightDoorBClicked(int random){
			_rightDoorB.PlayDefault (AUAnimations.AnimationType.Once, 38, 54);
			_leftDoorB.PlayDefault (AUAnimations.AnimationType.Once, 31, 47);
			
			while (_rightDoorB.isPlayingAnim == true) {
				yield return null;
			}

			AUAssetLoader.LoadResources(_coroutine_manager, 
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				_characterAudioClipName_bd,
				val => {
					AudioClip a = val as AudioClip;
					_characterAudio_bd.clip = a;
					_characterAudio_bd.Play();
				});
			
			_rightAnims_bd[random].PlayDefault ();
			
			while (_rightAnims_bd[random].isPlayingAnim == true) {
				yield return null;
			}

			AUAssetLoader.LoadResources(_coroutine_manager, 
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"pg19_crazy_sfx_door_closed",
				val => {
					AudioClip a = val as AudioClip;
					_doorAudio.clip = a;
					_doorAudio.volume = 0.5f;
					_doorAudio.Play();
				});
			
			_leftDoorB.PlayDefault (AUAnimations.AnimationType.Once, 769, 785);
			_rightDoorB.PlayDefault (AUAnimations.AnimationType.Once, 769, 785);
			
			while (_leftDoorB.isPlayingAnim == true) {
				yield return null;
			}
			
			_leftDoorBOverlay.AddListener (this);
			_rightDoorBOverlay.AddListener (this);
		}
		IEnumerator playMovingAnim(AULayer layer){
			// The result is 0 to 4, one index per character in every list.
			int random = UnityEngine.Random.Range (0,_leftAnims.Count);

			// _leftAnims holds only the plain A-to-E objects, so only the first comparison in each
			// branch can match. The index alone decides the sound: 0 and 3 give footsteps, 1
			// bicycle, 2 flying and 4 skateboard.
			if(_leftAnims[random] == _characterA || _leftAnims[random] == _characterA_flip || 
				_leftAnims[random] == _characterA_bd || _leftAnims[random] == _characterA_flip_bd){
				// A touch on the A pair writes the name that the A coroutines read, and any other
				// layer writes the _bd name.
				if(_leftDoorAOverlay == layer || _rightDoorAOverlay == layer ) {
					_characterAudioClipName = "pg19_crazy_sfx_running_footsteps";
				}
				else
				{
					_characterAudioClipName_bd = "pg19_crazy_sfx_running_footsteps";
				}
			}else if(_leftAnims[random] == _characterB || _leftAnims[random] == _characterB_flip ||
				_leftAnims[random] == _characterB_bd || _leftAnims[random] == _characterB_flip_bd){
				if(_leftDoorAOverlay == layer || _rightDoorAOverlay == layer ) {
					_characterAudioClipName = "pg19_crazy_sfx_bicycle";
				}
				else
				{
					_characterAudioClipName_bd = "pg19_crazy_sfx_bicycle";
				}
			}else if(_leftAnims[random] == _characterC || _leftAnims[random] == _characterC_flip ||
				_leftAnims[random] == _characterC_bd || _leftAnims[random] == _characterC_flip_bd){
				if(_leftDoorAOverlay == layer || _rightDoorAOverlay == layer ) {
					_characterAudioClipName = "pg19_crazy_sfx_flying";
				}
				else
				{
					_characterAudioClipName_bd = "pg19_crazy_sfx_flying";
				}
			}else if(_leftAnims[random] == _characterD || _leftAnims[random] == _characterD_flip ||
				_leftAnims[random] == _characterD_bd || _leftAnims[random] == _characterD_flip_bd){
				if(_leftDoorAOverlay == layer || _rightDoorAOverlay == layer ) {
					_characterAudioClipName = "pg19_crazy_sfx_running_footsteps";
				}
				else
				{
					_characterAudioClipName_bd = "pg19_crazy_sfx_running_footsteps";
				}
			}else if(_leftAnims[random] == _characterE || _leftAnims[random] == _characterE_flip || 
				_leftAnims[random] == _characterE_bd || _leftAnims[random] == _characterE_flip_bd){
				if(_leftDoorAOverlay == layer || _rightDoorAOverlay == layer ) {
					_characterAudioClipName = "pg19_crazy_sfx_skateboard";
				}
				else
				{
					_characterAudioClipName_bd = "pg19_crazy_sfx_skateboard";
				}
			}

			// The door sequence starts inside this callback, only after the open clip is loaded,
			// so the open sound and the opening frames begin together. For example, index 2 on the
			// right B overlay sets the _bd name to flying, halves the door volume and runs
			// RightDoorBClicked(2), which plays _rightAnims_bd[2]. A layer matching none of the
			// four overlays starts no sequence, but the open clip still plays.
			AUAssetLoader.LoadResources(_coroutine_manager, 
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"pg19_crazy_sfx_door_open",
				val => {
					AudioClip a = val as AudioClip;
					_doorAudio.clip = a;

					if(_leftDoorAOverlay == layer){
						StartCoroutine(LeftDoorAClicked(random));
					}else if(_leftDoorBOverlay == layer){
						_doorAudio.volume = 0.5f;
						StartCoroutine(LeftDoorBClicked(random));
					}
					else if(_rightDoorAOverlay == layer){
						StartCoroutine(RightDoorAClicked(random));
					}else if(_rightDoorBOverlay == layer){
						_doorAudio.volume = 0.5f;
						StartCoroutine(RightDoorBClicked(random));
					}

					_doorAudio.Play();
				});
				
			// The coroutine yields once and then ends; the rest of the work happens in the
			// callback and the door coroutine.
			yield return null;
		}
		
		/// <summary>
		/// Removing both listeners of the touched pair blocks repeat touches until that pair's door
		/// coroutine re-adds them, while the other pair stays live. If the layer is none of the
		/// overlays, no listener is removed but playMovingAnim still runs.
		/// </summary>
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{

			if (_leftDoorAOverlay == layer || _rightDoorAOverlay == layer) {
				_leftDoorAOverlay.RemoveListener (this);
				_rightDoorAOverlay.RemoveListener (this);
			} else if (_rightDoorBOverlay == layer || _leftDoorBOverlay == layer) {
				_leftDoorBOverlay.RemoveListener(this);
				_rightDoorBOverlay.RemoveListener(this);
			}

			StartCoroutine (playMovingAnim(layer));
			return false;
		}
		
		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
		}

		/// <summary>
		/// A right swipe goes back one page and a left swipe goes forward; up and down swipes only
		/// log.
		/// </summary>
		public void OnRightSwipe ()
		{
			Debug.Log("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}
		
		public void OnLeftSwipe ()
		{
			Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}
		
		public void OnDownSwipe ()
		{
			Debug.Log("call OnDownSwipe");
		}
		
		public void OnUpSwipe ()
		{
			Debug.Log("call OnUpSwipe");
		}

		public void OnSceneWillChange(AUScene scene)
		{
			// The narration stops before the scene changes.
			_text_fx_manager.StopVoice();
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{

		}
		
		public void OnSceneReadyForChange(AUScene scene)
		{

		}

		public void OnAnimationEnded (AUAnimations anim)
		{
			// Each ended animation is replayed through startAnimAtRandom after its random delay.
			StartCoroutine(startAnimAtRandom(anim));
		}

		/// <summary>
		/// Every reference the page holds is dropped here, with list entries nulled before the
		/// lists themselves. The loops read the counts of the lists that Start built.
		/// </summary>
		void OnDestroy(){
			
			
			_stanleyAnim = null;
			_stanleyEyeAnim = null;
			_leftDoorA = null;
			_leftDoorB = null;
			_rightDoorA = null;
			_rightDoorB = null;
			_characterA = null;
			_characterA_flip = null;
			_characterB = null;
			_characterB_flip = null;
			_characterC = null;
			_characterC_flip = null;
			_characterD = null;
			_characterD_flip = null;
			_characterE = null;
			_characterE_flip = null;

			_characterA_bd = null;
			_characterA_flip_bd = null;
			_characterB_bd = null;
			_characterB_flip_bd = null;
			_characterC_bd = null;
			_characterC_flip_bd = null;
			_characterD_bd = null;
			_characterD_flip_bd = null;
			_characterE_bd = null;
			_characterE_flip_bd = null;


			
			_leftDoorAOverlay = null;
			_leftDoorBOverlay = null;
			_rightDoorAOverlay = null;
			_rightDoorBOverlay = null;
			_doorAudio = null;
			_characterAudio = null;
			_characterAudio_bd = null;
			_stanleyWalkingAudio = null;
			_reader_audio_source = null;
			
			_text_fx_manager = null;
			_coroutine_manager = null;
			
			for(int i = 0; i < _leftAnims.Count; i++){
				_leftAnims[i] = null;
			}
			_leftAnims = null;
			
			
			for(int i = 0; i < _rightAnims.Count; i++){
				_rightAnims[i] = null;
			}
			_rightAnims = null;


			for(int i = 0; i < _leftAnims_bd.Count; i++){
				_leftAnims_bd[i] = null;
			}
			_leftAnims_bd = null;
			
			
			for(int i = 0; i < _rightAnims_bd.Count; i++){
				_rightAnims_bd[i] = null;
			}
			_rightAnims_bd = null;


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
