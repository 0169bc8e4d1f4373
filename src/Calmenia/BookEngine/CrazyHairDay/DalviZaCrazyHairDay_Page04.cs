/*
 * Drives page 4 of the book: four touchable vignettes, idle eyebrow animations, a repeating hint
 * cycle and the hand-off to the hair game. Awake caches scene objects and sets up a fade
 * animation. Start loads the narration, starts six idle eyebrow loops and begins the first hint
 * wait. Touches are routed by layer name to a vignette method that plays that vignette's figures
 * once. The fourth vignette also starts the particle system, which Update watches in order to
 * change scene. Ended animations come back through OnAnimationEnded, which either parks them on
 * their first frame or schedules another idle play.
 */
using UnityEngine;
using System.Collections;

using Calmenia.Base.Animation;

namespace Calmenia.BookEngine.CrazyHairDay {
    public class DalviZaCrazyHairDay_Page04 : MonoBehaviour, AUAnimationsListener, AUBasicAnimListener, AUSceneListener, AUSwipeListener, AUTouchListener {

        /// <summary>
        /// Seconds of particle playback after which Update changes to the hair game scene. It is
        /// compared with ParticleSystem.time, so with 4 the change comes about four seconds after
        /// the fourth vignette starts the particles.
        /// </summary>
        private float _fadeTriggerTime = 4f;
        /// <summary>
        /// Assigned from outside this class; Start passes it to the personalization loader to play
        /// the reader's narration.
        /// </summary>
        public AudioSource _reader_audio_source;
        private AUTextFxManager _text_fx_manager;
        private CoroutineManager _coroutine_manager;

        /// <summary>
        /// Set later by the asset loader callback in Awake, so it stays null until that load
        /// completes.
        /// </summary>
        private Object _hair_color_particle_effect_prefab;

        /// <summary>
        /// One eyebrow object per character per vignette. Start gives each one an idle loop, and
        /// the vignette methods reset and replay them.
        /// </summary>
        private GameObject _3_pg04_stanleyA_eyeb;
        private GameObject _6_pg04_MomB_eyeb;
        private GameObject _9_pg04_stanleyB_eyeb;
        private GameObject _13_pg04_MomC_eyeb;
        private GameObject _15_pg04_stanleyC_eyeb;
        private GameObject _19_pg04_MomD_eyeb;

        /// <summary>
        /// Four hint overlays and four hand markers, all starting at opacity zero. Every hint shows
        /// on each cycle, but only one hand, picked at random.
        /// </summary>
        private GameObject _hint1, _hint2, _hint3, _hint4; 
        private GameObject _hand1, _hand2, _hand3, _hand4; 

        /// <summary>
        /// True while any key or touch is held. Update acts on the change from false to true to
        /// cancel the hints, and on the change from true to false to restart the wait.
        /// </summary>
        private bool isEligibleToResetTimer = false;

        private ParticleSystem _particleSystem;

        private static System.Action<float> ayu;

        /// <summary>
        /// Ease-in fade from 0 to 1 over 5 seconds, stepped by Update. When it ends,
        /// OnBasicAnimEnded stops and clears the particles.
        /// </summary>
        AUBasicAnim<float> _fadeAnim = new AUBasicAnim<float>();

        void Awake() {

            // Objects are found by their exact scene names. Find returns null for a missing or
            // inactive object, and the later calls on it would then throw.
            _3_pg04_stanleyA_eyeb = GameObject.Find("_3_pg04_stanleyA_eyeb");
            _6_pg04_MomB_eyeb = GameObject.Find("_6_pg04_MomB_eyeb");
            _9_pg04_stanleyB_eyeb = GameObject.Find("_9_pg04_stanleyB_eyeb");
            _13_pg04_MomC_eyeb = GameObject.Find("_13_pg04_MomC_eyeb");
            _15_pg04_stanleyC_eyeb = GameObject.Find("_15_pg04_stanleyC_eyeb");
            _19_pg04_MomD_eyeb = GameObject.Find("_19_pg04_MomD_eyeb");

            // Built around this component and handed to the asset loader below, so the load runs
            // its coroutine here.
            _coroutine_manager = new CoroutineManager(this);

            // load color particle system prefab
            AUAssetLoader.LoadResources(_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "DalviZaCrazyHairDay_hairgame_colorparticle_prefab", (Object val) => {
                _hair_color_particle_effect_prefab = val;
            });

            // Find the particle system
            _particleSystem = GameObject.Find("Particle System").GetComponent<ParticleSystem>();
            // Ease-in makes the mask opacity change slowly at first and faster toward the end of
            // the 5 seconds.
            _fadeAnim.easingFunc = AUBasicAnim.EaseIn;
            _fadeAnim.AddTarget((float val) => {

                // The mask layer is looked up again on every animation step rather than cached.
                GameObject.Find("Mask Layer").GetComponent<AULayer>().opacity = val;
            });
            // Registering this class is what routes the end of the fade into OnBasicAnimEnded.
            _fadeAnim.AddListener(this);
            _fadeAnim.fromValue = 0;
            _fadeAnim.toValue = 1;
            _fadeAnim.duration = 5f;

        }


        // Use this for initialization
        void Start() {
            // The manager must be assigned here, because the audio callback below uses it.
            _text_fx_manager = (AUTextFxManager)GameObject.Find("Pg04_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));

            // Load reader audio                
            AUTextFxWord _text_fx_word = GameObject.Find("Pg04_Text_In_Effect").GetComponent<AUTextFxWord>();
            // The audio filename comes from the page's text word component, so the narration
            // follows the text set on it.
            string _audio_text = _text_fx_word.m_textAudioFilename;
            // Page number 4 selects this page's reader audio. Once the clip is loaded, the
            // callback puts it into slot 0 of the manager and starts effect 0 with the arguments
            // 0.5 and 1. The returned flag is kept only in a local.
            bool _isReadAloudByMother_p04 = PersonalizationData.Instance.LoadReaderAudio(4, _audio_text, _reader_audio_source, (_audio_loaded) => {

                _text_fx_manager.LoadAudio(0, false, _audio_loaded);
                _text_fx_manager.PlayEffect(0, 0.5f, 1);
            });

            // Each eyebrow gets its own idle coroutine. After its first random wait it plays, and
            // OnAnimationEnded keeps the loop going.
            StartCoroutine(PlayAnimAtRandomTime(_3_pg04_stanleyA_eyeb.GetComponent<AUAnimations>()));
            StartCoroutine(PlayAnimAtRandomTime(_6_pg04_MomB_eyeb.GetComponent<AUAnimations>()));
            StartCoroutine(PlayAnimAtRandomTime(_9_pg04_stanleyB_eyeb.GetComponent<AUAnimations>()));
            StartCoroutine(PlayAnimAtRandomTime(_13_pg04_MomC_eyeb.GetComponent<AUAnimations>()));
            StartCoroutine(PlayAnimAtRandomTime(_15_pg04_stanleyC_eyeb.GetComponent<AUAnimations>()));
            StartCoroutine(PlayAnimAtRandomTime(_19_pg04_MomD_eyeb.GetComponent<AUAnimations>()));

            _hint1 = GameObject.Find("_28_pg_04_hint1");
            _hint2 = GameObject.Find("_29_pg_04_hint2");
            _hint3 = GameObject.Find("_29_pg_04_hint3");
            _hint4 = GameObject.Find("_30_pg_04_hint4");

            _hand1 = GameObject.Find("_31_pg_04_hand1");
            _hand2 = GameObject.Find("_32_pg_04_hand2");
            _hand3 = GameObject.Find("_33_pg_04_hand3");
            _hand4 = GameObject.Find("_34_pg_04_hand4");

            // Hints and hands start fully transparent. StartHintsAnimation later enables their
            // renderers, and their glow animations take over from there.
            _hint1.GetComponent<AULayer>().opacity = 0;
            _hint2.GetComponent<AULayer>().opacity = 0;
            _hint3.GetComponent<AULayer>().opacity = 0;
            _hint4.GetComponent<AULayer>().opacity = 0;

            _hand1.GetComponent<AULayer>().opacity = 0;
            _hand2.GetComponent<AULayer>().opacity = 0;
            _hand3.GetComponent<AULayer>().opacity = 0;
            _hand4.GetComponent<AULayer>().opacity = 0;

            // Started by string name so that Update and HaltHintsAnimation can stop it by that
            // same name. The first wait uses the initial delay; later waits use the display
            // interval.
            StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
        }

        /// <summary>
        /// One hint cycle: wait sec seconds, then, if hints are enabled, glow all four hints and
        /// one hand and schedule HaltHintsAnimation to hide them. With hints disabled the loop ends
        /// here, and only a later key release in Update starts it again.
        /// </summary>
        IEnumerator StartHintsAnimation(float sec) {

            yield return new WaitForSeconds(sec);
            if (PersonalizationData.Instance.IsHintsEnabled) {

                // Both durations go on the hints and fade-out durations on the hands; the halt
                // delay below reads both from _hint1 only.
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
                
                // Collects the four hands so that one can be picked at random below.
                System.Collections.Generic.List<GameObject> hands = new System.Collections.Generic.List<GameObject>();

                //Play hint 1
                _hint1.renderer.enabled = true;
                // Each renderer is enabled before its glow starts, because HideHints switches the
                // renderers off between cycles.
                _hint1.GetComponent<GlowSprite>().StartAnimation();
                hands.Add(_hand1);

                //Play hint 2
                _hint2.renderer.enabled = true;
                _hint2.GetComponent<GlowSprite>().StartAnimation();
                hands.Add(_hand2);

                //Play hint 3
                _hint3.renderer.enabled = true;
                _hint3.GetComponent<GlowSprite>().StartAnimation();
                hands.Add(_hand3);

                //Play hint 4
                _hint4.renderer.enabled = true;
                _hint4.GetComponent<GlowSprite>().StartAnimation();

                hands.Add(_hand4);

                // The int overload of Random.Range excludes its upper bound, so with four hands
                // the index is 0 to 3 and each hand has an equal chance.
                int index = Random.Range(0, hands.Count);
                hands[index].renderer.enabled = true;
                hands[index].GetComponent<GlowSprite>().StartAnimation();

                // The halt delay is hint1's fade-in plus fade-out. For example, 1 s in and 1.5 s
                // out hides everything 2.5 s after this point.
                StartCoroutine("HaltHintsAnimation", (_hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration));

                // The list is local, so clearing it does not affect the hand objects themselves.
                hands.Clear();
                hands = null;
            }
        }

        /// <summary>
        /// Switches off the renderers of all hints and hands without touching their glow
        /// components.
        /// </summary>
        void HideHints() {

            //Halt Hint 1
            _hint1.renderer.enabled = false;
            _hand1.renderer.enabled = false;

            //Halt Hint 2
            _hint2.renderer.enabled = false;
            _hand2.renderer.enabled = false;

            //Halt Hint 3
            _hint3.renderer.enabled = false;
            _hand3.renderer.enabled = false;

            //Halt Hint 4
            _hint4.renderer.enabled = false;
            _hand4.renderer.enabled = false;
        }

        /// <summary>
        /// Second half of the hint loop: wait, hide everything, then start the next cycle after the
        /// display interval.
        /// </summary>
        IEnumerator HaltHintsAnimation(float sec) {

            yield return new WaitForSeconds(sec);
            HideHints();
            StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
        }

        /// <summary>
        /// Each frame this does three jobs: it tracks key holds for the hints, steps the fade
        /// animation and watches the particle time so it can leave the page.
        /// </summary>
        void Update() {

            if (Input.anyKey) {
                // Only the first frame of a hold cancels the pending cycle and hides the hints;
                // later held frames change nothing more.
                if (!isEligibleToResetTimer) {
                    StopCoroutine("StartHintsAnimation");
                    StopCoroutine("HaltHintsAnimation");
                    HideHints();
                }

                isEligibleToResetTimer = true;
            }
            else {
                // On the first frame with nothing held, both coroutines are stopped before a fresh
                // wait starts, so only one hint cycle runs at a time.
                if (isEligibleToResetTimer) {
                    isEligibleToResetTimer = false;
                    StopCoroutine("StartHintsAnimation");
                    StopCoroutine("HaltHintsAnimation");
                    StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
                }
            }

            // The fade advances only through this per-frame call to its Update.
            if (_fadeAnim.isPlaying) {
                _fadeAnim.Update();
            }
            // The scene changes once the particles have played past _fadeTriggerTime while the
            // fade is not running. The check repeats every frame for as long as these conditions
            // hold.
            if (_particleSystem.isPlaying) {
                if (!_fadeAnim.isPlaying) {
                    if (_particleSystem.time > _fadeTriggerTime) {
                        Debug.Log("Playing fade animation");
                        AUScene.ChangeScene("DalviZaCrazyHairDay_HairGame", AUSceneTransition.TransitionType.Fade);
                    }
                }
            }
        }

        /// <summary>
        /// Plays only if Stanley A's body and head are both idle, so taps during playback are
        /// ignored. The eyebrow's idle animation is reset first so that it plays in step with the
        /// other parts.
        /// </summary>
        void FirstVignetteTouched() {
            if (!GameObject.Find("_4_pg04_stanleyA").GetComponent<AUAnimations>().isPlayingAnim && !GameObject.Find("_2_pg04_stanleyA_head").GetComponent<AUAnimations>().isPlayingAnim) {
                _3_pg04_stanleyA_eyeb.GetComponent<AUAnimations>().StopAndResetAllAnims();
                _3_pg04_stanleyA_eyeb.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_4_pg04_stanleyA").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_2_pg04_stanleyA_head").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_4_pg04_stanleyA").GetComponent<AudioSource>().Play();
            }
        }

        /// <summary>
        /// Same pattern as the first vignette, over five parts. Both eyebrows are reset and then
        /// replayed with the rest, and the sound comes from the Stanley B object.
        /// </summary>
        void SecondVigetteTouched() {
            if (IsNotPlayingAnim("_5_pg04_MomB") && IsNotPlayingAnim("_7_pg04_MomB_Rhand") && IsNotPlayingAnim("_8_pg04_stanleyB") && IsNotPlayingAnim("_10_pg04_stanleyB_hair") && IsNotPlayingAnim("_11_pg04_MomB_Lhand")) {
                _6_pg04_MomB_eyeb.GetComponent<AUAnimations>().StopAndResetAllAnims();
                _9_pg04_stanleyB_eyeb.GetComponent<AUAnimations>().StopAndResetAllAnims();
                GameObject.Find("_5_pg04_MomB").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_7_pg04_MomB_Rhand").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_8_pg04_stanleyB").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_10_pg04_stanleyB_hair").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_11_pg04_MomB_Lhand").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                _6_pg04_MomB_eyeb.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                _9_pg04_stanleyB_eyeb.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_8_pg04_stanleyB").GetComponent<AudioSource>().Play();
            }
        }

        /// <summary>
        /// All four parts must be idle. The two eyebrows are reset and then replayed together with
        /// them.
        /// </summary>
        void ThirdVignetteTouched() {
            if (IsNotPlayingAnim("_12_pg04_MomC") && IsNotPlayingAnim("_14_pg04_stanleyC") && IsNotPlayingAnim("_16_pg04_stanleyC_hair") && IsNotPlayingAnim("_17_pg04_MomC_hand")) {
                _13_pg04_MomC_eyeb.GetComponent<AUAnimations>().StopAndResetAllAnims();
                _15_pg04_stanleyC_eyeb.GetComponent<AUAnimations>().StopAndResetAllAnims();
                GameObject.Find("_12_pg04_MomC").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_14_pg04_stanleyC").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_16_pg04_stanleyC_hair").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_17_pg04_MomC_hand").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                _13_pg04_MomC_eyeb.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                _15_pg04_stanleyC_eyeb.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_14_pg04_stanleyC").GetComponent<AudioSource>().Play();
            }
        }

        /// <summary>
        /// Besides the animations and the sound, this starts the particle system, which Update then
        /// times before switching to the hair game.
        /// </summary>
        void FourthVignetteTouched(Vector2 pos) {
            if (IsNotPlayingAnim("_18_pg04_MomD") && IsNotPlayingAnim("_20_pg04_MomD_sprey") && IsNotPlayingAnim("_21_pg04_MomD_hand") && IsNotPlayingAnim("_22_pg04_stanleyD") && IsNotPlayingAnim("_23_pg04_stanleyD_hair")) {
                _19_pg04_MomD_eyeb.GetComponent<AUAnimations>().StopAndResetAllAnims();
                GameObject.Find("_18_pg04_MomD").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_20_pg04_MomD_sprey").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_21_pg04_MomD_hand").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_22_pg04_stanleyD").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_23_pg04_stanleyD_hair").GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                _19_pg04_MomD_eyeb.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 40);
                GameObject.Find("_22_pg04_stanleyD").GetComponent<AudioSource>().Play();
                _particleSystem.Play();
            }
        }

        /// <summary>
        /// Dispatches on the exact layer name, so these names must match the scene's overlay
        /// layers. A layer that matches none is only logged. Returns false in every case.
        /// </summary>
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
            if (layer.name == "_27_1stVignetteOverlay") {
                FirstVignetteTouched();
            }
            if (layer.name == "_26_2ndVignetteOverlay") {
                SecondVigetteTouched();
            }
            if (layer.name == "_25_3rdhVignetteOverlay") {
                ThirdVignetteTouched();
            }
            if (layer.name == "_24_4thVignetteOverlay") {
                FourthVignetteTouched(new Vector2(evt.pos.x, evt.pos.y));
            }
            Debug.Log("Touched " + layer);
            return false;
        }

        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
            return false;
        }

        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
            return false;
        }

        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
            // N/A for now..
        }

        /// <summary>
        /// Stops the narration voice when the scene is about to change.
        /// </summary>
        public void OnSceneWillChange(AUScene scene) {
            _text_fx_manager.StopVoice();
        }

        public void OnSceneTransitionEnded(AUScene scene) {
            // N/A for now..
        }

        public void OnSceneReadyForChange(AUScene scene) {
            // N/A for now..
        }

        /// <summary>
        /// A right swipe goes back one page and a left swipe goes forward one; up and down swipes
        /// only log.
        /// </summary>
        public void OnRightSwipe() {
            //do your signature moves on right swipe
            Debug.Log("call OnRightSwipe");
            DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();

        }

        public void OnLeftSwipe() {
            //do your signature moves on left swipe
            Debug.Log("call OnLeftSwipe");
            DalviZaCrazyHairDayPageNavigationHelper.NextPage();

        }

        public void OnDownSwipe() {
            //do your signature moves on down swipe
            Debug.Log("call OnDownSwipe");
        }

        public void OnUpSwipe() {
            //do your signature moves on up swipe
            Debug.Log("call OnUpSwipe");
        }

        /// <summary>
        /// Looks the object up by name on every call, which means a scene search each time.
        /// </summary>
        bool IsNotPlayingAnim(string name) {
            return !GameObject.Find(name).GetComponent<AUAnimations>().isPlayingAnim;
        }

        /// <summary>
        /// Plays the named object's default animation once with 0 as the second argument, where the
        /// vignette methods pass 40.
        /// </summary>
        void PlayDefaultAnimOnce(string name) {
            GameObject.Find(name).GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 0);
        }

        /// <summary>
        /// The five main character bodies are parked on their first frame when they end, and get no
        /// idle replay. Every other animation that reports its end here, such as the eyebrows, is
        /// scheduled to play again after a random wait.
        /// </summary>
        public void OnAnimationEnded(AUAnimations anim) {

            if (anim.name == "_8_pg04_stanleyB" || anim.name == "_14_pg04_stanleyC" || anim.name == "_5_pg04_MomB" || anim.name == "_12_pg04_MomC" || anim.name == "_18_pg04_MomD") {
                anim.SetFirstFrame();
                return;
            }
            StartCoroutine(PlayAnimAtRandomTime(anim));
        }

        /// <summary>
        /// The int overload of Random.Range gives a whole number of seconds from 4 to 9. The play
        /// is skipped if the animation is already running, for example because a vignette tap
        /// started it during the wait. In that case the chain resumes when that animation's end
        /// event arrives.
        /// </summary>
        private IEnumerator PlayAnimAtRandomTime(AUAnimations anim) {

            var time = Random.Range(4, 10);
            yield return new WaitForSeconds(time);

            if (!anim.isPlayingAnim) {
                // Stanley A's eyebrow plays once with the arguments 0 and 39 instead of its
                // default setup.
                if (anim.name == "_3_pg04_stanleyA_eyeb")
                    anim.PlayDefault(AUAnimations.AnimationType.Once, 0, 39);
                else
                    anim.PlayDefault();
            }
        }

        /// <summary>
        /// Runs when the fade animation finishes. The particles are stopped and cleared, so
        /// Update's particle check no longer passes.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim) {
            if (anim == _fadeAnim) {
                Debug.Log("Stopping particle system");
                _particleSystem.Stop();
                _particleSystem.Clear();
            }
        }

        /// <summary>
        /// Drops the references this page holds to scene objects, components and the fade
        /// animation.
        /// </summary>
        void OnDestroy() {
            _reader_audio_source = null;
            _text_fx_manager = null;
            _coroutine_manager = null;

            _hair_color_particle_effect_prefab = null;

            _3_pg04_stanleyA_eyeb = null;
            _6_pg04_MomB_eyeb = null;
            _9_pg04_stanleyB_eyeb = null;
            _13_pg04_MomC_eyeb = null;
            _15_pg04_stanleyC_eyeb = null;
            _19_pg04_MomD_eyeb = null;

            _hint1 = null;
            _hint2 = null;
            _hint3 = null;
            _hint4 = null;

            _hand1 = null;
            _hand2 = null;
            _hand3 = null;
            _hand4 = null;

            _particleSystem = null;
            _fadeAnim = null;
        }
    }
}
