/*
 * Runs the page where Stanley sleeps: a looping yawn animation and a snore sound play until the
 * clock overlay is tapped. The tap stops the snore, plays the alarm, plays the clock and Stanley
 * animations once, and plays a yawn sound 4.4 seconds later. OnAnimationEnded then moves to the
 * next page. A hint glow cycles until the tap: it shows after an initial delay, hides after one
 * fade-in and fade-out, and is rescheduled after an interval. Holding any input suspends the
 * cycle, and releasing it restarts the cycle. All three sound clips load asynchronously into
 * AudioSources added in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Calmenia;
using BookEngine.EngineManagers;
using BookEngine.CommonComponents;

namespace Calmenia.BookEngine.CrazyHairDay
{
    public class DalviZaCrazyHairDay_Page01 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
    {
        const float FADE_IN_FADE_OUT_TIME = 0.5f;
        const float TENTH_PART_OF_FADE_IN_FADE_OUT_TIME = 0.05f;
        
        private CoroutineManager _coroutine_manager;
        private AUAnimations _clockAnim;
        private AUAnimations _stanleyYawn, _stanleyWalk;
        private AULayer _clock;
        private AudioSource _alarmSFX, _snoreSFX, _yawnSFX;
        private GameObject _hint1, _hand1;
        /// <summary>
        /// Set once the clock is tapped. After that the hint cycle is never rescheduled.
        /// </summary>
        private bool _isHint1Disabled;
        /// <summary>
        /// True while input was held on the last frame. Update uses it to act only on the first
        /// frame of a press and the first frame of a release.
        /// </summary>
        private bool isEligibleToResetTimer = false;
        private enum SOUND_STATUS { FADE_IN, FADE_OUT };
        private SOUND_STATUS _soundStatus = SOUND_STATUS.FADE_IN;
        // Use this for initialization
        void Awake()
        {
            _coroutine_manager = new CoroutineManager(this);
            _clock = GameObject.Find("_5_pg01_Clock").GetComponent<AULayer>();
            _stanleyWalk = GameObject.Find("_3_pg01_stanleySleep_00_ol").GetComponent<AUAnimations>();
            _stanleyYawn = GameObject.Find("_4_pg01_stanleySleep_01").GetComponent<AUAnimations>();
            _clockAnim = GameObject.Find("_5_pg01_Clock").GetComponent<AUAnimations>();
            _hint1 = GameObject.Find("_9_pg01_hint");
            _hand1 = GameObject.Find("_10_pg01_hand");
        }
        void Start()
        {
            _stanleyYawn.PlayDefault(AUAnimations.AnimationType.Loop);

                  _snoreSFX = gameObject.AddComponent<AudioSource>();
                  // The snore starts looping as soon as its clip arrives. The alarm and yawn clips
                  // are only assigned here and are played later.
                  AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg01_crazy_sfx_snore",
                                              val => {
                                                  _snoreSFX.clip = val as AudioClip;
                                                  _snoreSFX.loop = true;
                                                  _snoreSFX.Play();
                                              });

            _alarmSFX = gameObject.AddComponent<AudioSource>();
            AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg01_crazy_sfx_alarm_clock",
                                              val => {
                                                  _alarmSFX.clip = val as AudioClip;                                               
                                              });

            _yawnSFX = gameObject.AddComponent<AudioSource>();
            AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg01_crazy_sfx_yawn",
                                              val => {
                                                  _yawnSFX.clip = val as AudioClip;                                               
                                              });


            _hint1.GetComponent<AULayer>().opacity = 0;
            _hand1.GetComponent<AULayer>().opacity = 0;
            
            // Hint coroutines are started by name so that StopCoroutine can cancel them by the
            // same name.
            StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
        }

        IEnumerator StartHintsAnimation(float sec) 
        {
        	yield return new WaitForSeconds(sec);
            if (PersonalizationData.Instance.IsHintsEnabled)
            {
                _hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
                _hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
                _hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
                _hint1.renderer.enabled = true;
                _hint1.GetComponent<GlowSprite>().StartAnimation();
                _hand1.renderer.enabled = true;
                _hand1.GetComponent<GlowSprite>().StartAnimation();
                // Schedules the hide for the end of one glow cycle: fade-in time plus fade-out
                // time.
                StartCoroutine("HaltHintsAnimation", _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration);
            }
        }
        
        private void HideHints()
        {
            _hint1.renderer.enabled = false;
            _hand1.renderer.enabled = false;
        }
        
        IEnumerator HaltHintsAnimation(float sec) 
        {
            yield return new WaitForSeconds(sec);
            HideHints();
            if (!_isHint1Disabled)
            {
                // Closes the loop StartHintsAnimation → HaltHintsAnimation → StartHintsAnimation,
                // spaced by IntervalInHintsDisplay.
                StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
            }
        }

		void Update () 
		{
            // Input.anyKey is true while any key or mouse button is held. The first held frame
            // stops and hides the hints.
            if (Input.anyKey)
            {
                //On Touch Begin
                
                if (isEligibleToResetTimer == false)
                {
                    //Stop Hints ,Hide Hints
                    StopCoroutine("StartHintsAnimation");
                    StopCoroutine("HaltHintsAnimation");
                    HideHints();
                }
                isEligibleToResetTimer = true;
            }
            else
            {
                // On the first frame after release, pending hint coroutines are cancelled and one
                // fresh cycle is queued after IntervalInHintsDisplay, unless hints are already
                // disabled.
                if (isEligibleToResetTimer == true)
                {
                    //Stop Hint,Hide Hints , Start Hints    
                    isEligibleToResetTimer = false;
                    StopCoroutine("StartHintsAnimation");
                    StopCoroutine("HaltHintsAnimation");
                    if (!_isHint1Disabled)
                    {
                        StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
                    }
                }                
            }
		}
        
        private void RemoveHintsOnObjectClick()
        {
            _isHint1Disabled = true;
            StopCoroutine("StartHintsAnimation");
            StopCoroutine("HaltHintsAnimation");
            // A zero-second halt hides the hints on the next resume. Because _isHint1Disabled is
            // already set, it does not reschedule them.
            StartCoroutine("HaltHintsAnimation", 0.0f);
        }
		
		#region stanley + sound animation functions
		void PlayStanleyAnim()
		{
            RemoveHintsOnObjectClick();
			_snoreSFX.Stop();
			_alarmSFX.Play();
			_clockAnim.PlayDefault(AUAnimations.AnimationType.Once, 99);
			// Resets both default animation indices to 0 before the yawn animation is replayed
			// once.
			_stanleyYawn.defaultImageAnimIndex = 0;
			_stanleyYawn.defaultTransformAnimIndex = 0;
            // Started by name. The yawn sound plays 4.4 seconds after the tap.
            StartCoroutine("playYawnAudio");
			_stanleyWalk.PlayDefault(AUAnimations.AnimationType.Once, 99);
			_stanleyYawn.PlayDefault(AUAnimations.AnimationType.Once, 99);
			//remove clock listener.
			GameObject.Find("_5_pg01_ClockOverlay").GetComponent<AULayer>().RemoveListener(this);
			//unload _snoreSFX
			UnloadAudioSource(_snoreSFX);
		}
        
      	IEnumerator playYawnAudio()
        {
        	yield return new WaitForSeconds(4.4f);
        	_yawnSFX.Play();
        }       
		
		//Unloads audio clips from memory.
		void UnloadAudioSource(AudioSource aud)
		{
			// Removes the snore AudioSource component, then asks Unity to unload assets that are
			// no longer referenced so its clip can be freed.
			GameObject.Destroy(aud);
			Resources.UnloadUnusedAssets();
		}
		#endregion
    
        #region AULayer touch listener
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
        	// Reacts only to the clock overlay, and only while the walk animation is not playing.
        	if(layer.name == "_5_pg01_ClockOverlay" && !_stanleyWalk.isPlayingAnim)
        		PlayStanleyAnim();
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
	    
        public void OnLayerTouchCanceled(AULayer layer,AUTouchEvent evt)
        {
        }
        #endregion
    
        #region AUSwipeListener

        public void OnRightSwipe()
        {
            UnityEngine.Debug.Log("call OnRightSwipe");
				DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
			}
        

        public void OnLeftSwipe()
        {
            UnityEngine.Debug.Log("call OnLeftSwipe");
				DalviZaCrazyHairDayPageNavigationHelper.NextPage();
			
        }

        public void OnDownSwipe()
        {
            UnityEngine.Debug.Log("call OnDownSwipe");
        }

        public void OnUpSwipe()
        {
            UnityEngine.Debug.Log("call OnUpSwipe");
        }

        #endregion
        
        #region AnimationListener
		
        /// <summary>
        /// Any animation that reports to this listener when it ends moves the book to the next
        /// page.
        /// </summary>
        public void OnAnimationEnded(AUAnimations anim)
        {
            DalviZaCrazyHairDayPageNavigationHelper.NextPage();
        }
        #endregion 
    
        #region AUSceneListener

        public void OnSceneWillChange(AUScene scene)
        {
            UnityEngine.Debug.Log("call OnSceneWillChange");
        }

        public void OnSceneReadyForChange(AUScene scene)
        {
            UnityEngine.Debug.Log("call OnSceneReadyForChange");
        }

        public void OnSceneTransitionEnded(AUScene scene)
        {
            UnityEngine.Debug.Log("call OnSceneTransitionEnded");
        }
        #endregion
		
		void OnDestroy()
		{
			_coroutine_manager = null;
			_clockAnim = null;
			_stanleyYawn = null; _stanleyWalk = null;
			_clock = null;
			_alarmSFX = null; _snoreSFX = null; _yawnSFX = null;
			_hint1 = null; _hand1 = null;
		}
    }
}
