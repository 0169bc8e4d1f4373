/*
 * Runs one animated storybook page. Each frame it scrolls a two-tile background and seven doors
 * and windows to the left, plus a kid sprite, and sends each door or window back to the right once
 * it has left the view. Two car holders trigger engine and horn sounds inside fixed x windows, and
 * each car gets a new random colour whenever its motion animation ends. A walking character first
 * slides in and then loops in place, which starts a hint timer that any key or mouse press resets.
 * A touch on the walking layer waits until both cars reach set positions and then fades to the
 * maze scene, carrying a copy of the walker across. Update, EnableRandomObject and the hint
 * coroutines share the per-object update flags, the inactive list and the hint flags, so the
 * objects found in Start must exist before the first Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
    public class DalviZaCrazyHairDay_Page06 : MonoBehaviour, AUAnimationsListener,AUSceneListener,AUSwipeListener,AUTouchListener
    {
        /// <summary>
        /// Subtracted from x once per frame, not scaled by Time.deltaTime, so the distance covered
        /// each second follows the frame rate.
        /// </summary>
        const float m_scrollSpeed = 2.5f;

        /// <summary>
        /// Assigned from outside this code and handed to LoadReaderAudio, which plays the narration
        /// for page 6.
        /// </summary>
        public AudioSource _reader_audio_source;
        private AUTextFxManager _text_fx_manager;

        /// <summary>
        /// The two background tiles leapfrog each other: whichever one passes fully off the left is
        /// placed one width to the right of the other.
        /// </summary>
        private GameObject m_bgSprite1;
        private GameObject m_bgSprite2;
        private GameObject m_doorA;
        private GameObject m_doorB;
        private GameObject m_windowA;
        private GameObject m_windowB;
        private GameObject m_windowC;
        private GameObject m_windowD;
        private GameObject m_windowE;
        private GameObject m_Kid;
        private GameObject m_KidEye;

        /// <summary>
        /// True while the object scrolls; set false when it leaves on the left and is queued in
        /// m_inactiveObjects, then set true again by EnableRandomObject when it is respawned.
        /// </summary>
        private bool m_updateDoorA = true;
        private bool m_updateDoorB = true;
        private bool m_updateWindowA = true;
        private bool m_updateWindowB = true;
        private bool m_updateWindowC = true;
        private bool m_updateWindowD = true;
        private bool m_updateWindowE = true;
        private bool m_updateKid = true;

        /// <summary>
        /// Read from the first tile only, so both tiles are treated as the same width for the wrap
        /// threshold and for the spacing between them.
        /// </summary>
        private float m_bgWidth;

        /// <summary>
        /// Set on the first pass of ChangeSceneWithDelay, so repeated touches start at most one
        /// wait-and-change loop.
        /// </summary>
        bool sceneChangeCalled;
        float offset;

        AUAnimations _passengerAEyeAnim;
        AUAnimations _passengerBEyeAnim;
        AUAnimations _stanleyEyeAnim;
        AUAnimations _stanleyWalkAnim;

        /// <summary>
        /// Queue of scrolled-off doors and windows waiting for EnableRandomObject; every Add in
        /// Update is followed by one call that removes an entry.
        /// </summary>
        List<GameObject> m_inactiveObjects;

        /// <summary>
        /// The seven doors and windows scanned for the farthest x when an object is respawned; the
        /// kid and the backgrounds are not in it.
        /// </summary>
        List<GameObject> mAllObjects;

        CoroutineManager _coroutine_manager;

        private GameObject m_stanley_hand;
        private GameObject m_stanley_walk;
        private GameObject m_stanley_eyeb;

        /// <summary>
        /// hint graphic sprite that would be displayed at random
        /// </summary>
        private GameObject _hint1;

        /// <summary>
        /// Hand graphic paired with _hint1; both are shown, faded and hidden together.
        /// </summary>
        private GameObject _hand1;

        /// <summary>
        /// whether the first hint is disabled or not
        /// </summary>
        private bool _isHint1Disabled;

        /// <summary>
        /// whether the active hint timer is eligible to reset or not
        /// </summary>
        private bool _isEligibleToResetTimer;

        private GameObject _FarthestGO;

        void Awake()
        {
            _coroutine_manager = new CoroutineManager(this);
        }

        // Use this for initialization
        void Start()
        {
            // Every lookup here depends on exact scene object names; a renamed object breaks the
            // matching field.
            _text_fx_manager = GameObject.Find("Pg06_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager)) as AUTextFxManager;

            AUTextFxWord _text_fx_word = GameObject.Find("Pg06_Text_In_Effect").GetComponent<AUTextFxWord>();
            var word_audio_file = _text_fx_word.m_textAudioFilename;
            // Narration playback happens only inside the callback, which loads the result into
            // effect slot 0 of the text manager and then plays it.
            PersonalizationData.Instance.LoadReaderAudio(6, word_audio_file, _reader_audio_source, (val) =>
                {
                    _text_fx_manager.LoadAudio(0,false, val);
                    _text_fx_manager.PlayEffect(0,0.5f,1f);
                }
            );
            
            m_bgSprite1 = GameObject.Find("_1_pg06_bg1");
            m_bgSprite2 = GameObject.Find("_1_pg06_bg2");
            m_doorA = GameObject.Find("_3_pg06_doorA");
            m_doorB = GameObject.Find("_7_pg06_doorB");
            m_windowA = GameObject.Find("_2_pg06_windowA");
            m_windowB = GameObject.Find("_4_pg06_windowB");
            m_windowC = GameObject.Find("_5_pg06_windowC");
            m_windowD = GameObject.Find("_6_pg06_windowD");
            m_windowE = GameObject.Find("_8_pg06_windowE");
            m_Kid = GameObject.Find("_9_pg06_kid");
            m_KidEye = GameObject.Find("_10_pg06_kid_eyeb");

            m_stanley_hand = GameObject.Find("_18_pg06_stanley_hand");
            m_stanley_walk = GameObject.Find("_20_pg06_stanley_walk");
            m_stanley_eyeb = GameObject.Find("_21_pg06_stanley_eyeb");
            // Started before _stanleyWalkAnim is assigned below; the coroutine's first 0.4 s wait
            // lets Start finish before the field is used.
            StartCoroutine(startStanleyAnim());

            // Door A is added first and window E last, but EnableRandomObject uses every entry to
            // find the farthest x.
            mAllObjects = new List<GameObject>();
            mAllObjects.Add(m_doorA);
            mAllObjects.Add(m_doorB);
            mAllObjects.Add(m_windowA);
            mAllObjects.Add(m_windowB);
            mAllObjects.Add(m_windowC);
            mAllObjects.Add(m_windowD);
            mAllObjects.Add(m_windowE);

            _FarthestGO = m_windowE;

            _passengerAEyeAnim = GameObject.Find("_12_pg06_passengerA_eyeb").GetComponent<AUAnimations>();
            _passengerBEyeAnim = GameObject.Find("_13_pg06_passengerB_eyeb").GetComponent<AUAnimations>();
            
            _stanleyEyeAnim = m_stanley_eyeb.GetComponent<AUAnimations>();
            _stanleyWalkAnim = m_stanley_walk.GetComponent<AUAnimations>();

            // Each passenger eye animation first plays after its own random delay;
            // OnAnimationEnded restarts the delay when it finishes.
            StartCoroutine(startAnimAtRandom(_passengerAEyeAnim));
            StartCoroutine(startAnimAtRandom(_passengerBEyeAnim));

            // The same width serves as the wrap threshold and the spacing between tiles in Update.
            m_bgWidth = m_bgSprite1.GetComponent<AULayer>().size.x;

            m_inactiveObjects = new List<GameObject>();

            // Hints
            _hint1 = GameObject.Find ("_23_pg06_hint");
            _hand1 = GameObject.Find ("_24_pg06_hand");
            // The hints start fully transparent; the GlowSprite fades do the showing once
            // StartHintsAnimation runs.
            _hint1.GetComponent<AULayer>().opacity = 0.0f;
            _hand1.GetComponent<AULayer>().opacity = 0.0f;

        }

        /// <summary>
        /// One half of the hint cycle: waits sec, then, if hints are on, fades the hint and hand in
        /// and schedules HaltHintsAnimation. It is always started by string name so that
        /// DetermineHintsStatus and HaltHintsAnimation can cancel or chain it by name.
        /// </summary>
        private IEnumerator StartHintsAnimation(float sec)
        {
            yield return new WaitForSeconds(sec);
            
            if (PersonalizationData.Instance.IsHintsEnabled)
            {
                // Only the hint gets its fade-in time from PageManager; the hand gets just the
                // fade-out time and keeps its own fade-in setting.
                _hint1.GetComponent<GlowSprite>().fadeinDuration =	PageManager.Instance.HintsFadeInTime;
                _hint1.GetComponent<GlowSprite>().fadeoutDuration =	PageManager.Instance.HintsFadeOutTime;
                _hand1.GetComponent<GlowSprite>().fadeoutDuration =	PageManager.Instance.HintsFadeOutTime;

                _hint1.renderer.enabled = true;
                _hint1.GetComponent<GlowSprite>().StartAnimation();
                _hand1.renderer.enabled = true;                
                _hand1.GetComponent<GlowSprite>().StartAnimation();

                // The halt runs after one full fade-in plus fade-out. If hints are disabled in
                // PersonalizationData, no halt is scheduled and the cycle stops until input
                // restarts it.
                StartCoroutine("HaltHintsAnimation", _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration );
            }
        }

        /// <summary>
        /// Turns off the renderers only; the GlowSprite components are not stopped here.
        /// </summary>
        private void HideHints()
        {
            _hint1.renderer.enabled = false;
            _hand1.renderer.enabled = false;
        }

        /// <summary>
        /// The other half of the cycle: Start, then Halt, then Start again after
        /// IntervalInHintsDisplay, and so on, until a touch sets _isHint1Disabled.
        /// </summary>
        private IEnumerator HaltHintsAnimation(float sec)
        {
            // Retain the ACTIVE state of Hints for some duration of time
            // for them to fade in and fade out
            yield return new WaitForSeconds(sec);

            HideHints();

            // if hint1 is enabled run the same cycle again
            if(!_isHint1Disabled)
            {
                StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay );
            }
                        
        }
        
        /// <summary>
        /// Called every frame from Update. Input.anyKey stays true while any key or mouse button is
        /// held. On the first pressed frame it cancels both hint coroutines and hides the hints. On
        /// the first frame after release it cancels them again and restarts the wait from the full
        /// interval, so hints reappear only after a quiet period counted from the last release.
        /// </summary>
        private void DetermineHintsStatus()
        {
            if(Input.anyKey)
            {
                // if we are here for the first time
                if(!_isEligibleToResetTimer)
                {
                    StopCoroutine("StartHintsAnimation");
                    StopCoroutine("HaltHintsAnimation");
                    HideHints();
                }
                _isEligibleToResetTimer = true;
            } 
            else if(_isEligibleToResetTimer)
            {
                // if we are here for the first time
                _isEligibleToResetTimer = false;

                StopCoroutine("StartHintsAnimation");
                StopCoroutine("HaltHintsAnimation");

                // if hint1 is enabled run the same cycle again
                if(!_isHint1Disabled)
                {
                    StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay );
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            DetermineHintsStatus();

            // Only the first tile is null-checked; the second is assumed to exist whenever the
            // first does.
            if(m_bgSprite1)
            {
                // Wrapping happens before the shift, so both tiles move by the same 2.5 this frame
                // and their spacing stays exactly one width. For example, with width 2000, tile 1
                // at -2000 and tile 2 at 0, tile 1 jumps to 2000.
                if(m_bgSprite1.transform.localPosition.x <= -m_bgWidth)
                {
                    m_bgSprite1.transform.localPosition = new Vector3(m_bgSprite2.transform.localPosition.x + m_bgWidth,m_bgSprite1.transform.localPosition.y,m_bgSprite1.transform.localPosition.z);
                }
                if (m_bgSprite2.transform.localPosition.x <= -m_bgWidth)
                {
                    m_bgSprite2.transform.localPosition = new Vector3(m_bgSprite1.transform.localPosition.x + m_bgWidth, m_bgSprite2.transform.localPosition.y, m_bgSprite2.transform.localPosition.z);
                }

                m_bgSprite1.transform.localPosition = new Vector3(m_bgSprite1.transform.localPosition.x - m_scrollSpeed, m_bgSprite1.transform.localPosition.y, m_bgSprite1.transform.localPosition.z);
                m_bgSprite2.transform.localPosition = new Vector3(m_bgSprite2.transform.localPosition.x - m_scrollSpeed, m_bgSprite2.transform.localPosition.y, m_bgSprite2.transform.localPosition.z);

            }
                
            
            // Each door and window repeats this pattern. localPosition.x is treated as the left
            // edge, so x + size.x < 0 means the right edge has left the view. The object then
            // stops scrolling, is deactivated and queued, and a queued object is respawned at
            // once.
            if(m_updateDoorA)
            {
                m_doorA.transform.localPosition = new Vector3(m_doorA.transform.localPosition.x - m_scrollSpeed, m_doorA.transform.localPosition.y, m_doorA.transform.localPosition.z);

                if(m_doorA.transform.localPosition.x + m_doorA.GetComponent<AULayer>().size.x < 0)
                {
                    m_updateDoorA = false;
                    m_doorA.SetActive(false);
                    // The queue is empty before this Add, and EnableRandomObject removes one
                    // entry, so it holds only this object and door A itself is the one respawned
                    // on the right.
                    m_inactiveObjects.Add(m_doorA);
                    EnableRandomObject();
                    
                }
            }

            if(m_updateDoorB)
            {
                m_doorB.transform.localPosition = new Vector3(m_doorB.transform.localPosition.x - m_scrollSpeed, m_doorB.transform.localPosition.y, m_doorB.transform.localPosition.z);

                if(m_doorB.transform.localPosition.x + m_doorB.GetComponent<AULayer>().size.x < 0)
                {
                    m_updateDoorB = false;
                    m_doorB.SetActive(false);
                    m_inactiveObjects.Add(m_doorB);
                    EnableRandomObject();
                }

            }

            if(m_updateWindowA)
            {
                m_windowA.transform.localPosition = new Vector3(m_windowA.transform.localPosition.x - m_scrollSpeed, m_windowA.transform.localPosition.y, m_windowA.transform.localPosition.z);

                if(m_windowA.transform.localPosition.x + m_windowA.GetComponent<AULayer>().size.x < 0)
                {
                    m_updateWindowA = false;
                    m_windowA.SetActive(false);
                    m_inactiveObjects.Add(m_windowA);
                    EnableRandomObject();
                }

            }

            if(m_updateWindowB)
            {
                m_windowB.transform.localPosition = new Vector3(m_windowB.transform.localPosition.x - m_scrollSpeed, m_windowB.transform.localPosition.y, m_windowB.transform.localPosition.z);

                if(m_windowB.transform.localPosition.x + m_windowB.GetComponent<AULayer>().size.x < 0)
                {
                    m_updateWindowB = false;
                    m_windowB.SetActive(false);
                    m_inactiveObjects.Add(m_windowB);
                    EnableRandomObject();
                }
            }

            if(m_updateWindowC)
            {
                m_windowC.transform.localPosition = new Vector3(m_windowC.transform.localPosition.x - m_scrollSpeed, m_windowC.transform.localPosition.y, m_windowC.transform.localPosition.z);

                if(m_windowC.transform.localPosition.x + m_windowC.GetComponent<AULayer>().size.x < 0)
                {
                    m_updateWindowC = false;
                    m_windowC.SetActive(false);
                    m_inactiveObjects.Add(m_windowC);
                    EnableRandomObject();
                }

            }

            if(m_updateWindowD)
            {
                m_windowD.transform.localPosition = new Vector3(m_windowD.transform.localPosition.x - m_scrollSpeed, m_windowD.transform.localPosition.y, m_windowD.transform.localPosition.z);

                if(m_windowD.transform.localPosition.x + m_windowD.GetComponent<AULayer>().size.x < 0)
                {
                    m_updateWindowD = false;
                    m_windowD.SetActive(false);
                    m_inactiveObjects.Add(m_windowD);
                    EnableRandomObject();
                }

            }
            if(m_updateWindowE)
            {
                m_windowE.transform.localPosition = new Vector3(m_windowE.transform.localPosition.x - m_scrollSpeed, m_windowE.transform.localPosition.y, m_windowE.transform.localPosition.z);

                if(m_windowE.transform.localPosition.x + m_windowE.GetComponent<AULayer>().size.x < 0)
                {
                    m_updateWindowE = false;
                    m_windowE.SetActive(false);
                    m_inactiveObjects.Add(m_windowE);
                    EnableRandomObject();
                }

            }

            // The kid is never queued or deactivated; once off the left it simply jumps to x =
            // 2000 and keeps scrolling.
            if(m_updateKid)
            {
                m_Kid.transform.localPosition = new Vector3(m_Kid.transform.localPosition.x - m_scrollSpeed, m_Kid.transform.localPosition.y, m_Kid.transform.localPosition.z);

                if(m_Kid.transform.localPosition.x + m_Kid.GetComponent<AULayer>().size.x < 0)
                {
                    m_Kid.transform.localPosition = new Vector3(2000, m_Kid.transform.localPosition.y, m_Kid.transform.localPosition.z);
                }

            }

            // Both car holders are found by name every frame, and this block is skipped if one is
            // absent or inactive.
            var car11m = GameObject.Find("_11_CarHolder");
            if(car11m) 
            {
                // The 20-unit window catches the car on its pass; the isPlaying check keeps the
                // engine sound from restarting while it is already playing, and a delayed horn is
                // queued only when that sound starts.
                if(car11m.transform.localPosition.x > -900 && car11m.transform.localPosition.x < -880)
                {       
                    if (!car11m.GetComponent<AudioSource>().isPlaying)                        
                    {                            
                        StartCoroutine("playCarHonk");
                        car11m.GetComponent<AudioSource>().Play();
                    }
                }
                else if (car11m.transform.localPosition.x > 950)
                {                  
                    if (car11m.GetComponent<AudioSource>().isPlaying) 
                        car11m.GetComponent<AudioSource>().Stop();                    
                }

            }

            var car11am = GameObject.Find("_11A_CarHolder");
            if(car11am) 
            {
                // The second car uses its own trigger window, 2180 to 2200, and stops its sound
                // once x drops below 350.
                if(car11am.transform.localPosition.x > 2180 && car11am.transform.localPosition.x < 2200)
                {
                    if (!car11am.GetComponent<AudioSource>().isPlaying)
                    {
                        StartCoroutine("playCarHonk");
                        car11am.GetComponent<AudioSource>().Play();
                    }
                }
                else if (car11am.transform.localPosition.x < 350)
                {
                    if (car11am.GetComponent<AudioSource>().isPlaying)
                        car11am.GetComponent<AudioSource>().Stop();
                }

            }
        }

        /// <summary>
        /// Range with int arguments returns 0 to 3, so the horn sounds after a whole-second delay
        /// of 0, 1, 2 or 3.
        /// </summary>
        IEnumerator playCarHonk()
        {
            var random = UnityEngine.Random.Range (0, 4);
            yield return new WaitForSeconds(random);
            GameObject.Find ("_25_pg06_horn").GetComponent<AudioSource> ().Play ();
        }

        /// <summary>
        /// Precondition: the queue must not be empty, since Range(0, 0) gives index 0, which would
        /// be out of range. It sets the chosen object's flag, reactivates it and places it 400 to
        /// the right of the farthest of the seven objects, or of 1366 if none is farther.
        /// </summary>
        void EnableRandomObject()
        {
            int val = UnityEngine.Random.Range(0,m_inactiveObjects.Count);

            if(m_inactiveObjects[val]==m_windowA)
                m_updateWindowA = true;
            else if(m_inactiveObjects[val]==m_windowB)
                m_updateWindowB = true;
            else if(m_inactiveObjects[val]==m_windowC)
                m_updateWindowC = true;
            else if(m_inactiveObjects[val]==m_windowD)
                m_updateWindowD = true;
            else if(m_inactiveObjects[val]==m_windowE)
                m_updateWindowE = true;
            else if(m_inactiveObjects[val]==m_doorA)
                m_updateDoorA = true;
            else if(m_inactiveObjects[val]==m_doorB)
                m_updateDoorB = true;

            // Example: if the farthest window sits at 1500 the object goes to 1900; if every
            // object is left of 1366 it goes to 1766. The parked object's own x is negative, so it
            // never sets farPos.
            float farPos = 1366;
            foreach (var anchor in mAllObjects) 
            {
                if (anchor.transform.localPosition.x > farPos)
                    farPos = anchor.transform.localPosition.x;
            }
            m_inactiveObjects[val].SetActive(true);
            m_inactiveObjects[val].transform.localPosition = new Vector3(farPos+400, m_inactiveObjects[val].transform.localPosition.y, m_inactiveObjects[val].transform.localPosition.z);

            // Remove by value drops the first matching entry, which is the object just placed.
            m_inactiveObjects.Remove(m_inactiveObjects[val]);
        }

        /// <summary>
        /// Waits one frame, then, on the first call only, disables swiping and polls each frame. As
        /// soon as a car reaches its stop zone (car 11 at x &gt;= 1000; car 11A at x &gt;= 2150 or
        /// below 400), that car's listener component is disabled and its scalar animation stopped.
        /// When both cars are in their zones, it sets a slower transition speed and fades to the
        /// maze scene.
        /// </summary>
        IEnumerator ChangeSceneWithDelay()
        {
            yield return null;
            if(!sceneChangeCalled)
            {
                var car11 = GameObject.Find("_11_CarHolder");
                var car11A = GameObject.Find("_11A_CarHolder");
                sceneChangeCalled = true;
                gameObject.GetComponent<AUSwipe>().enabled = false;
                while(true)
                {
                    if(car11.transform.localPosition.x >= 1000)
                    {
                        car11.GetComponent<CalmeniaBkEngineScalarAnimListener_page06>().enabled = false;
                        car11.GetComponent<AUScalarAnimations>().stop();
                    }

                    if(car11A.transform.localPosition.x >= 2150 || car11A.transform.localPosition.x < 400)
                    {
                        car11A.GetComponent<CalmeniaBkEngineScalarAnimListener_page06>().enabled = false;
                        car11A.GetComponent<AUScalarAnimations>().stop();
                    }

                    if(car11.transform.localPosition.x >= 1000 && 
                        (car11A.transform.localPosition.x >= 2150 || car11A.transform.localPosition.x < 400) )
                        break;
                    yield return null;
                }
                GetComponent<CrazyHairDayScene>().transitionSpeed = 0.4f;
                AUScene.ChangeScene("DalviZaCrazyHairDay_MazeGame", AUSceneTransition.TransitionType.Fade);
            }
        }

        IEnumerator startAnimAtRandom(AUAnimations anim)
        {
            // The int overload gives whole seconds from 4 to 9.
            float time = Random.Range(4,10);
            yield return new WaitForSeconds(time);
            anim.PlayDefault();
        }
        
        /// <summary>
        /// Plays the walk loop together with its scalar motion for the motion's full duration. Only
        /// then does it start the first hint wait, register this component on the walker's layer,
        /// and switch the walk to animation index 0 in place with motion disabled, so touches on
        /// the walker are heard only after the walk-in ends.
        /// </summary>
        IEnumerator startStanleyAnim()
        {
            yield return new WaitForSeconds(0.4f);
            _stanleyWalkAnim.PlayDefault(AUAnimations.AnimationType.Loop);
            _stanleyWalkAnim.gameObject.GetComponent<AUScalarAnimations>().play();
            yield return new WaitForSeconds(_stanleyWalkAnim.gameObject.GetComponent<AUScalarAnimations>().duration);

            StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay );

            _stanleyWalkAnim.gameObject.GetComponent<AULayer>().AddListener(this);
            _stanleyWalkAnim.gameObject.GetComponent<AUScalarAnimations>().enabled = false;
            _stanleyWalkAnim.defaultImageAnimIndex = 0;
            _stanleyWalkAnim.defaultTransformAnimIndex = 0;
            _stanleyWalkAnim.PlayDefault(AUAnimations.AnimationType.Loop);
            // Started by string name so that OnSceneWillChange can stop the self-restarting blink
            // with StopCoroutine.
            StartCoroutine("PlayHandAnim");
        }

        /// <summary>
        /// A touch ends the hint cycle for good and starts the wait for the cars before the scene
        /// changes.
        /// </summary>
        public bool OnLayerTouchBegan(AULayer layer,AUTouchEvent evt)
        {
            _isHint1Disabled = true;

            StartCoroutine(ChangeSceneWithDelay());
            return false;
        }
            
        public bool OnLayerTouchMoved(AULayer layer,AUTouchEvent evt)
        {
            return false;
        }

        public bool OnLayerTouchEnded(AULayer layer,AUTouchEvent evt)
        {
            return false;
        }

        public void OnLayerTouchCanceled(AULayer layer,AUTouchEvent evt)
        {
        }

        #region AUSwipeListener implementation
        
        /// <summary>
        /// Right swipe goes to the previous page and left swipe to the next; both stop once
        /// ChangeSceneWithDelay disables AUSwipe.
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
        #endregion

        #region AUSceneListener implementation
        /// <summary>
        /// Only for the maze scene: the walker is silenced, detached from this listener and
        /// stopped, and moved to the TransparentFX layer. A clone takes the walker's original name
        /// while the original is renamed, so later lookups by that name find the clone.
        /// </summary>
        public void OnSceneWillChange (AUScene scene)
        {
            if(scene.targetScene == "DalviZaCrazyHairDay_MazeGame")
            {
                _stanleyWalkAnim.gameObject.GetComponent<AudioSource>().enabled = false;
                _stanleyWalkAnim.RemoveListener(this);
                _stanleyWalkAnim.gameObject.GetComponent<AULayer>().RemoveListener(this);
                _stanleyWalkAnim.StopAllAnims();
                _stanleyWalkAnim.enabled = false;
                m_stanley_walk.layer = LayerMask.NameToLayer("TransparentFX");
                GameObject go = (GameObject) Instantiate(m_stanley_walk);
                go.name = "_20_pg06_stanley_walk";
                m_stanley_walk.name = "_20_pg06_stanley_walk_previous";

                AUAnimations anim = go.GetComponent<AUAnimations>();
                // DontDestroyOnLoad acts only on root objects, so the clone is unparented first in
                // order to survive the scene load.
                anim.transform.parent = null;

                DontDestroyOnLoad(anim);
                StopCoroutine("PlayHandAnim");
                anim.transform.position = new Vector3(anim.transform.position.x,anim.transform.position.y,10);
                m_stanley_hand.renderer.enabled = false;
                GameObject.Find ("_11_CarHolder").SetActive(false);
                GameObject.Find ("_11A_CarHolder").SetActive(false);
            }
            // The narration is stopped on every scene change, not only the one to the maze.
            _text_fx_manager.StopVoice();
        }


        public void OnSceneTransitionEnded (AUScene scene)
        {
        }


        public void OnSceneReadyForChange (AUScene scene)
        {
        }

        #endregion

        /// <summary>
        /// Called when a car holder's motion animation ends. It shuffles five colours, takes the
        /// first, tints that car's material through _CarColor and replays the motion, so each pass
        /// of a car can show a different colour.
        /// </summary>
        public void OnScalarAnimationStopped(GameObject go)
        {
            var list = new List<Color>();
            list.Add(new Color(0.4f,0.3f,0.4f));
            list.Add(new Color(0.6784314f,0.56078434f,0.37254903f));                    
            list.Add(new Color(0,0.5058824f,0.19215687f));
            list.Add(new Color(1f,1f,0f));
            list.Add(new Color(0.7607843f,0.48235294f,0.48235294f));           
            list.Shuffle();
            Color col = list.ToArray()[0];

            if(go.name == "_11_CarHolder")
            {
                GameObject.Find("_16_pg06_car").renderer.material.SetColor("_CarColor",col);
            }
            else if(go.name == "_11A_CarHolder")
            {
                GameObject.Find("_16A_pg06_car").renderer.material.SetColor("_CarColor",col);
            }
            go.GetComponent<AUScalarAnimations>().play();
        }

        /// <summary>
        /// Shows the hand for 1 s, hides it for 3 s, then restarts itself by name, looping until
        /// stopped by name.
        /// </summary>
        IEnumerator PlayHandAnim()
        {
            m_stanley_hand.renderer.enabled = true;
            yield return new WaitForSeconds(1f);
            m_stanley_hand.renderer.enabled = false;
            yield return new WaitForSeconds(3f);
            StartCoroutine("PlayHandAnim");
        }

        #region AUAnimationsListener implementation

        /// <summary>
        /// The walk animation is ignored; any other animation that ends here, such as the passenger
        /// eyes, waits another 4 to 9 s and plays again.
        /// </summary>
        public void OnAnimationEnded (AUAnimations anim)
        {
            if(anim==_stanleyWalkAnim)
            {
            }
            else
            {
                StartCoroutine(startAnimAtRandom(anim));
            }
        }

        #endregion



        /// <summary>
        /// Clears every reference, and empties both lists entry by entry before dropping them.
        /// </summary>
        void OnDestroy()
        {
            _reader_audio_source = null;
            _text_fx_manager = null;
            m_bgSprite1 = null;
            m_bgSprite2 = null;
            m_doorA = null;
            m_doorB = null;
            m_windowA = null;
            m_windowB = null;
            m_windowC = null;
            m_windowD = null;
            m_windowE = null;
            m_Kid = null;
            m_KidEye = null;
            _passengerAEyeAnim = null;
            _passengerBEyeAnim = null;
            _stanleyEyeAnim = null;
            _stanleyWalkAnim = null;
            for (int i = 0; i < m_inactiveObjects.Count;i++)
            {
                m_inactiveObjects[i] = null;
            }
            m_inactiveObjects = null;
            for (int i = 0; i < mAllObjects.Count;i++)
            {
                mAllObjects[i] = null;
            }
            mAllObjects = null;
            _coroutine_manager = null;
            m_stanley_hand = null;
            m_stanley_walk = null;
            m_stanley_eyeb = null;
            _hint1 = null;
            _hand1 = null;
            _FarthestGO = null;
        }

    }
}
