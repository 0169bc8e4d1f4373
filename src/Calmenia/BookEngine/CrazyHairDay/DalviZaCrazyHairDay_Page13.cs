/*
 * Drives one interactive storybook page in Unity. Start finds scene objects by name, loads
 * narration for up to four text blocks, starts idle eye blinks and shows any saved paintings.
 * Touch callbacks either play a character animation or leave for another scene, and swipes turn
 * the page. A hint loop shows glowing hints and then hides them, again and again. Update watches
 * for input so that any press stops the hints and releasing restarts the countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDay_Page13 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{
		/// <summary>
		/// Set in the inspector. The first source gets the main narration clip, and that clip's
		/// length becomes the delay before the later text blocks.
		/// </summary>
		public AudioSource _reader_audio_source;
		public AudioSource _reader_audio_source2;
		public AudioSource _reader_audio_source3;
		public AudioSource _reader_audio_source4;
		private AUTextFxManager _text_fx_manager;
		private AUTextFxManager _text_fx_manager2;
		private AUTextFxManager _text_fx_manager3;
		private AUTextFxManager _text_fx_manager4;
		/// <summary>
		/// Eye animations run an idle cycle: startAnimAtRandom plays them, and OnAnimationEnded
		/// schedules them again.
		/// </summary>
		private AUAnimations _stanleyEyeAnimA,_stanleyEyeAnimB,_stanleyEyeAnimC;
		private AUAnimations _stanleyAnimA,_stanleyAnimB,_stanleyHandAnimA,_stanleyHandAnimB,_stanleyJuiceAnimA;
		/// <summary>
		/// Touch handling compares against these layers by reference to decide which action to run.
		/// </summary>
		private AULayer _stanleyA,_stanleyB,_stanleyC;
		private AULayer _painting1Layer,_painting2Layer;

		private GameObject _painting1,_painting2;

		/// <summary>
		/// Each painting name builds the saved-file path in Start and is also passed to the painter
		/// scene, so both sides use the same name.
		/// </summary>
		private string Painting1Name = "CrazyHairDayPage13PaintingId01";
		private string Painting2Name = "CrazyHairDayPage13PaintingId02";

		/// <summary>
		/// Set by the first narration callback. It decides whether blocks 2–4 load their own audio,
		/// and whether OnSceneWillChange stops their voices.
		/// </summary>
		private bool _isUsingCustomAudio = false;

		CoroutineManager _coroutine_manager;

		private GameObject _hint1, _hint2, _hand1, _hand2, _hint3, _hand3;
		/// <summary>
		/// True while input is held. DetermineHintsStatus uses it to act only on the frame input
		/// starts or stops.
		/// </summary>
		private bool isEligibleToResetTimer;

		void Awake() {
			_coroutine_manager = new CoroutineManager (this);
		}

		void Start () {
			// Objects are looked up by exact scene name. If a name is missing, Find returns null
			// and GetComponent throws a NullReferenceException.
			_stanleyEyeAnimA = GameObject.Find ("_13_pg13_stanleyA_eyeb").GetComponent<AUAnimations> ();
			_stanleyEyeAnimB = GameObject.Find ("_8_pg13_stanleyB_eyeb").GetComponent<AUAnimations> ();
			_stanleyEyeAnimC = GameObject.Find ("_6_pg13_stanleyC_eyeb").GetComponent<AUAnimations> ();

			_stanleyAnimA = GameObject.Find ("_10_pg13_stanleyA").GetComponent<AUAnimations> ();
			_stanleyAnimB = GameObject.Find ("_7_pg13_stanleyB").GetComponent<AUAnimations> ();
			_stanleyHandAnimA = GameObject.Find ("_12_pg13_stanleyA_hand").GetComponent<AUAnimations> ();
			_stanleyHandAnimB = GameObject.Find ("_9_pg13_stanleyB_hand").GetComponent<AUAnimations> ();
			_stanleyJuiceAnimA = GameObject.Find ("_11_pg13_stanleyA_juice").GetComponent<AUAnimations> ();

			// The layers for A and B sit on the same objects as the _stanleyAnimA/_stanleyAnimB
			// animations.
			_stanleyA = GameObject.Find ("_10_pg13_stanleyA").GetComponent<AULayer>();
			_stanleyB = GameObject.Find ("_7_pg13_stanleyB").GetComponent<AULayer>();
			_stanleyC = GameObject.Find ("_14_pg13_stanleyC").GetComponent<AULayer>();
			
			_painting2Layer = GameObject.Find ("_2_pg13_page3").GetComponent<AULayer>();
			_painting1Layer = GameObject.Find ("_4_pg13_page1").GetComponent<AULayer>();

			_painting2 = GameObject.Find ("_3_pg13_page4");
			_painting1 = GameObject.Find ("_5_pg13_page2");

			_text_fx_manager = (AUTextFxManager)GameObject.Find("Pg13_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
			AUTextFxWord text_word = GameObject.Find ("Pg13_Text_In_Effect").GetComponent<AUTextFxWord>();
			// Each text word carries the audio filename that LoadReaderAudio looks up for page 13.
			string filename = text_word.m_textAudioFilename;

			_text_fx_manager2 = (AUTextFxManager)GameObject.Find("Pg13_DalviZaCrazyHairDayTextFxWord_Manager2").GetComponent(typeof(AUTextFxManager));
			AUTextFxWord text_word2 = GameObject.Find ("Pg13_Text_In_Effect2").GetComponent<AUTextFxWord>();
			string filename2 = text_word2.m_textAudioFilename;

			_text_fx_manager3 = (AUTextFxManager)GameObject.Find("Pg13_DalviZaCrazyHairDayTextFxWord_Manager3").GetComponent(typeof(AUTextFxManager));
			AUTextFxWord text_word3 = GameObject.Find ("Pg13_Text_In_Effect3").GetComponent<AUTextFxWord>();
			string filename3 = text_word3.m_textAudioFilename;

			_text_fx_manager4 = (AUTextFxManager)GameObject.Find("Pg13_DalviZaCrazyHairDayTextFxWord_Manager4").GetComponent(typeof(AUTextFxManager));
			AUTextFxWord text_word4 = GameObject.Find ("Pg13_Text_In_Effect4").GetComponent<AUTextFxWord>();
			string filename4 = text_word4.m_textAudioFilename;

			// The callback's flag becomes _isUsingCustomAudio and picks which LoadAudio variant
			// block 1 uses. Block 1 always plays from 0.5 to 1 s.
			bool isAudio1Available = PersonalizationData.Instance.LoadReaderAudio(13, filename, _reader_audio_source, delegate(bool val) {
				_isUsingCustomAudio = val;
				_text_fx_manager.LoadAudio (0, false, val);
				_text_fx_manager.PlayEffect (0, 0.5f, 1f);
				// Length of the first clip. Later blocks shift their timings by it so they start
				// after block 1's narration.
				float delay1 = _reader_audio_source.clip.length;
				
				// Blocks load in a nested chain so each one knows the total length of the clips
				// before it. For example, clips of 3 s, 2 s and 4 s give block 2 timings of 3.5/4,
				// block 3 5.5/6 and block 4 9.5/10.
				if(!_isUsingCustomAudio) {
					bool isAudio2Available = PersonalizationData.Instance.LoadReaderAudio(13, filename2, _reader_audio_source2, delegate(bool val2) {
						_text_fx_manager2.LoadAudio (0, false, val2);
						_text_fx_manager2.PlayEffect (0, 0.5f + delay1, 1f + delay1);
						float delay2 = _reader_audio_source2.clip.length;
						
						bool isAudio3Available = PersonalizationData.Instance.LoadReaderAudio(13, filename3, _reader_audio_source3, delegate(bool val3) {
							_text_fx_manager3.LoadAudio (0, false, val3);
							_text_fx_manager3.PlayEffect (0, 0.5f + delay1 + delay2, 1f + delay1 + delay2);
							float delay3 = _reader_audio_source3.clip.length;
							
							bool isAudio4Available = PersonalizationData.Instance.LoadReaderAudio(13, filename4, _reader_audio_source4, delegate(bool val4) {
								_text_fx_manager4.LoadAudio (0, false, val4);
								_text_fx_manager4.PlayEffect (0, 0.5f + delay1 + delay2 + delay3, 1f + delay1 + delay2 + delay3);
							});
						});
					});
				} else {
					// With custom audio, blocks 2–4 play no audio of their own. Each gets timings
					// 1 and delay1 + 1, and two callbacks that set its lowlight colour to red and
					// then black and replay the animation.
					Color red = new Color(1f, 0f, 0f, 1f);
					Color black = new Color(0f, 0f, 0f, 1f);
					
					_text_fx_manager2.PlayEffectWithoutAudio (0, 1f, delay1 + 1f, 
						delegate() {
							text_word2.m_lowlight_color = red;
							_text_fx_manager2.PlayAnimation();
						}, 
						delegate() {
							text_word2.m_lowlight_color = black;
							_text_fx_manager2.PlayAnimation();
						}
					);
					
					_text_fx_manager3.PlayEffectWithoutAudio (0, 1f, delay1 + 1f,
						delegate() {
							text_word3.m_lowlight_color = red;
							_text_fx_manager3.PlayAnimation();
						}, 
						delegate() {
							text_word3.m_lowlight_color = black;
							_text_fx_manager3.PlayAnimation();
						}
					);
					
					_text_fx_manager4.PlayEffectWithoutAudio (0, 1f, delay1 + 1f, 
						delegate() {
							text_word4.m_lowlight_color = red;
							_text_fx_manager4.PlayAnimation();
							
						}, 
						delegate() {
							text_word4.m_lowlight_color = black;
							_text_fx_manager4.PlayAnimation();
						}
					);
				}
			});

			// Each eye waits its own random delay, so the three blinks are not in step.
			StartCoroutine(startAnimAtRandom(_stanleyEyeAnimA));
			StartCoroutine(startAnimAtRandom(_stanleyEyeAnimB));
			StartCoroutine(startAnimAtRandom(_stanleyEyeAnimC));

			// Looks for the low-res file saved for this page and painting name. If none exists,
			// the painting object is left unchanged.
			loadPainting(DalviZaCrazyHairDayCrayonPainter.GetSavedLowResFilePath(PageManager.Instance.CurrentPageName, Painting1Name), _painting1);
			loadPainting(DalviZaCrazyHairDayCrayonPainter.GetSavedLowResFilePath(PageManager.Instance.CurrentPageName, Painting2Name), _painting2);

			_hint1 = GameObject.Find("_15_pg13_hint1");
			_hand1 = GameObject.Find("_16_pg13_hand1");
			_hint2 = GameObject.Find("_17_pg13_hint2");
			_hand2 = GameObject.Find("_18_pg13_hand2");
			_hint3 = GameObject.Find("_19_pg13_hint3");
			_hand3 = GameObject.Find("_20_pg13_hand3");

			// All hints start invisible. Later code shows and hides them through their renderers.
			_hint1.GetComponent<AULayer>().opacity = 0f;
			_hand1.GetComponent<AULayer>().opacity = 0f;
			_hint2.GetComponent<AULayer>().opacity = 0f;
			_hand2.GetComponent<AULayer>().opacity = 0f;
			_hint3.GetComponent<AULayer>().opacity = 0f;
			_hand3.GetComponent<AULayer>().opacity = 0f;

			// Started by name so StopCoroutine("StartHintsAnimation") can cancel it. The first
			// wait uses InitialHintDelay, and later waits use IntervalInHintsDisplay.
			StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
		}

		/// <summary>
		/// Waits, then, only if hints are enabled, glows all three hints plus one hand chosen at
		/// random. It then schedules HaltHintsAnimation, which hides them and starts this coroutine
		/// again, forming a loop.
		/// </summary>
		IEnumerator StartHintsAnimation(float sec) {
			yield return new WaitForSeconds(sec);

			if(PersonalizationData.Instance.IsHintsEnabled) {
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hint2.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hint3.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint3.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand3.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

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
				
				// The integer Random.Range excludes its upper bound, so index is 0, 1 or 2.
				int index = UnityEngine.Random.Range(0, hands.Count);
				hands[index].renderer.enabled = true;
				hands[index].GetComponent<GlowSprite>().StartAnimation();
				
				
				// The hide delay comes only from hint1's durations. For example, a 1 s fade-in
				// plus a 1.5 s fade-out hides every hint after 2.5 s.
				StartCoroutine("HaltHintsAnimation", _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration);
				hands.Clear();
				hands = null;
			}
		}
		
		/// <summary>
		/// Hides the hints by turning off their renderers. Their opacity is left as it is.
		/// </summary>
		void HideHints() {
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;
			
			_hint2.renderer.enabled = false;
			_hand2.renderer.enabled = false;
			
			_hint3.renderer.enabled = false;
			_hand3.renderer.enabled = false;
		}
		
		IEnumerator HaltHintsAnimation(float sec) {
			yield return new WaitForSeconds(sec);
			
			HideHints();
			StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
		}
		
		/// <summary>
		/// Edge detection on Input.anyKey. On the first frame of input both hint coroutines stop
		/// and the hints hide. On the first frame after release the loop restarts with the interval
		/// delay, so holding input never shows hints.
		/// </summary>
		private void DetermineHintsStatus() {
			if(Input.anyKey) {
				if(!isEligibleToResetTimer) {
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}
				isEligibleToResetTimer = true;
			} else {
				if(isEligibleToResetTimer) {
					isEligibleToResetTimer = false;
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
				}
			}
		}

		void Update() {
			DetermineHintsStatus();
		}

		/// <summary>
		/// A missing file does nothing. The 4x4 texture is only a starting size, because LoadImage
		/// resizes it to the decoded image.
		/// </summary>
		private void loadPainting(string Path, GameObject go) {
			if (File.Exists (Path)) {
				byte[] bytes = File.ReadAllBytes (Path);
				Texture2D texture = new Texture2D (4, 4, TextureFormat.ARGB32, false);
				texture.LoadImage (bytes);
				go.renderer.material.mainTexture = texture;
				go.renderer.enabled = true;
			}
		}

		private IEnumerator startAnimAtRandom(AUAnimations anim) {
			// Integer Random.Range(1, 4) returns 1, 2 or 3, so the wait is a whole number of
			// seconds.
			float time = UnityEngine.Random.Range (1, 4);
			yield return new WaitForSeconds(time);
			// An eye already playing is skipped. Each eye plays its own frame range once.
			if(!anim.isPlayingAnim) {
				// Animations that match none of the three eyes, such as body or hand animations
				// arriving through OnAnimationEnded, are not replayed.
				if(anim == _stanleyEyeAnimA) { 
					anim.PlayDefault(AUAnimations.AnimationType.Once, 15, 25); 
				}else if (anim == _stanleyEyeAnimB) {
					anim.PlayDefault(AUAnimations.AnimationType.Once, 25, 35); 
				}else if (anim == _stanleyEyeAnimC) {
					anim.PlayDefault(AUAnimations.AnimationType.Once, 30, 39); 
				}
			}
		}

		/// <summary>
		/// Runs only when the body animation is idle. It plays the sipping sound and restarts the
		/// eye, body, hand and juice animations from the same frame so they stay in step. A frame
		/// index of -1 makes all four start from frame 51 instead.
		/// </summary>
		private void StartAnimationStanleyA() {
			if(!_stanleyAnimA.isPlayingAnim) {
				GameObject.Find ("_22_sippingAudio").GetComponent<AudioSource>().Play();
				if(_stanleyEyeAnimA.currentImageAnimFrameIndex != -1) {
					int curr_img_indx = _stanleyEyeAnimA.currentImageAnimFrameIndex;
					_stanleyEyeAnimA.StopAndResetAllAnims();
					_stanleyEyeAnimA.PlayDefault(AUAnimations.AnimationType.Once, curr_img_indx);
					_stanleyAnimA.PlayDefault(AUAnimations.AnimationType.Once, curr_img_indx); 
					_stanleyHandAnimA.PlayDefault(AUAnimations.AnimationType.Once, curr_img_indx);
					_stanleyJuiceAnimA.PlayDefault(AUAnimations.AnimationType.Once, curr_img_indx); 
				} else {
					_stanleyEyeAnimA.StopAndResetAllAnims();
					_stanleyEyeAnimA.PlayDefault(AUAnimations.AnimationType.Once, 51);
					_stanleyAnimA.PlayDefault(AUAnimations.AnimationType.Once, 51); 
					_stanleyHandAnimA.PlayDefault(AUAnimations.AnimationType.Once, 51);
					_stanleyJuiceAnimA.PlayDefault(AUAnimations.AnimationType.Once, 51); 	
				}
			}
		}

		private void StartAnimationStanleyB() {
			if(!_stanleyAnimB.isPlayingAnim) {
				GameObject.Find ("_21_scribblingAudio").GetComponent<AudioSource>().Play();
				// B continues from its current eye frame only when that frame is between 26 and 35
				// inclusive. Otherwise eye, hand and body all start at frame 99.
				if(_stanleyEyeAnimB.currentImageAnimFrameIndex >= 26 && _stanleyEyeAnimB.currentImageAnimFrameIndex <= 35) {
					int curr_img_indx = _stanleyEyeAnimB.currentImageAnimFrameIndex;
					_stanleyEyeAnimB.StopAndResetAllAnims();
					_stanleyEyeAnimB.PlayDefault(AUAnimations.AnimationType.Once, curr_img_indx); 
					_stanleyHandAnimB.PlayDefault(AUAnimations.AnimationType.Once, curr_img_indx); 
					_stanleyAnimB.PlayDefault(AUAnimations.AnimationType.Once, curr_img_indx);
				} else {
					_stanleyEyeAnimB.StopAndResetAllAnims();
					_stanleyEyeAnimB.PlayDefault(AUAnimations.AnimationType.Once, 99);
					_stanleyHandAnimB.PlayDefault(AUAnimations.AnimationType.Once, 99); 
					_stanleyAnimB.PlayDefault(AUAnimations.AnimationType.Once, 99);
				}
			}
		}

		private void GotoFlushGame() {
			AUScene.ChangeScene("FlushGame", AUSceneTransition.TransitionType.None);
		}

		private void SetPlayerPref(string key, string val) {
			// Writes val as text to <userDataDir>/<key>.txt, replacing any earlier contents of
			// that file.
			string path = PageManager.Instance.userDataDir + "/" + key + ".txt";
			File.WriteAllText(path, string.Format("{0}", val));
		}

		#region AUTouchListener implementation
		/// <summary>
		/// Always returns false, whichever layer was touched.
		/// </summary>
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			if(layer == _stanleyA) {
				StartAnimationStanleyA();				
			} else if(layer == _stanleyB) {
				StartAnimationStanleyB();				
			} else if(layer == _stanleyC) {
				// Listeners are removed before the scene change, so further touches on these
				// layers no longer reach this page.
				removeListeners();
				GotoFlushGame();
			} else if(layer == _painting1Layer) {
				removeListeners();
				// Static fields carry the page name and painting name across the scene load to the
				// painter.
				DalviZaCrazyHairDayCrayonPainter._sourceScene = PageManager.Instance.CurrentPageName;
				DalviZaCrazyHairDayCrayonPainter._paintName = Painting1Name;
				AUScene.ChangeScene("DalviZaCrazyHairDayCrayonPainter", AUSceneTransition.TransitionType.None);
			} else if(layer == _painting2Layer) {
				removeListeners();
				DalviZaCrazyHairDayCrayonPainter._sourceScene = PageManager.Instance.CurrentPageName;
				DalviZaCrazyHairDayCrayonPainter._paintName = Painting2Name;
				AUScene.ChangeScene("DalviZaCrazyHairDayCrayonPainter", AUSceneTransition.TransitionType.None);
			}
			return false;
		}

		private void removeListeners() {
			_stanleyA.RemoveListener(this);
			_stanleyB.RemoveListener(this);
			_stanleyC.RemoveListener(this);
			_painting1Layer.RemoveListener(this);
			_painting2Layer.RemoveListener(this);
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
		#endregion
		
		#region AUSceneListener implementation
		/// <summary>
		/// Voices 2–4 are stopped only when they were loaded with their own audio, which happens in
		/// the non-custom branch of Start.
		/// </summary>
		public void OnSceneWillChange (AUScene scene)
		{
			_text_fx_manager.StopVoice ();
			if(!_isUsingCustomAudio) {
				_text_fx_manager2.StopVoice ();
				_text_fx_manager3.StopVoice ();
				_text_fx_manager4.StopVoice ();
			}
		}
		
		public void OnSceneTransitionEnded (AUScene scene)
		{

		}
	
		public void OnSceneReadyForChange (AUScene scene)
		{

		}
		#endregion

		#region AUSwipeListener implementation
		/// <summary>
		/// Right swipe goes to the previous page and left swipe to the next. Up and down swipes
		/// only log.
		/// </summary>
		public void OnRightSwipe ()
		{
			Debug.Log ("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage ();
		}
		
		public void OnLeftSwipe ()
		{
			Debug.Log ("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage ();
		}
		
		public void OnDownSwipe ()
		{
			Debug.Log ("call OnDownSwipe");
		}
		
		public void OnUpSwipe ()
		{
			Debug.Log ("call OnUpSwipe");
		}
		#endregion

		#region AUAnimationsListener implementation
		/// <summary>
		/// When B's body animation ends, the scribbling sound started in StartAnimationStanleyB
		/// stops. Any other ending animation goes back through startAnimAtRandom, which replays
		/// only eye animations.
		/// </summary>
		public void OnAnimationEnded (AUAnimations anim)
		{
			if(anim.name == "_7_pg13_stanleyB") {
				GameObject.Find ("_21_scribblingAudio").GetComponent<AudioSource>().Stop();
			} else {
				StartCoroutine(startAnimAtRandom(anim));
			}
		}
		#endregion
		
		/// <summary>
		/// Drops references to scene objects when the page is destroyed.
		/// </summary>
		void OnDestroy() {
			_reader_audio_source = null;
			_reader_audio_source2 = null;
			_reader_audio_source3 = null;
			_reader_audio_source4 = null;	
			_text_fx_manager = null;
			_text_fx_manager2 = null;
			_text_fx_manager3 = null;
			_text_fx_manager4 = null;
			_stanleyEyeAnimA = null; _stanleyEyeAnimB = null;_stanleyEyeAnimC = null;
			_stanleyAnimA = null; _stanleyAnimB = null;_stanleyHandAnimA = null;_stanleyHandAnimB = null;_stanleyJuiceAnimA = null;
			_stanleyA = null;_stanleyB = null;_stanleyC = null;
			_painting1Layer = null;_painting2Layer = null;
			_painting1 = null;_painting2 = null;
			_coroutine_manager = null;	
			_hint1 = null;
			_hint2 = null;
			_hand1 = null;
			_hand2 = null;
			_hint3 = null;
			_hand3 = null;
		}
	}
}
