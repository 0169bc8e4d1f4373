/*
 * Controls page 5. It loads and plays the page's reader narration with its text effect, keeps two
 * eyebrow animations replaying at short random intervals, and turns left and right swipes into
 * page changes. Touches do nothing. The idle loop runs through OnAnimationEnded, which schedules
 * another play each time an animation reports its end.
 */
using UnityEngine;
using System.Collections;

using Calmenia.Base.Animation;

namespace Calmenia.BookEngine.CrazyHairDay {
    public class DalviZaCrazyHairDay_Page05 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener {

        /// <summary>
        /// Assigned from outside this class; Start passes it to the loader for the page 5
        /// narration.
        /// </summary>
        public AudioSource _reader_audio_source;
        private AUTextFxManager _text_fx_manager;
        private CoroutineManager _coroutine_manager;

        /// <summary>
        /// The two eyebrow animations found in Start; each one gets its own idle loop.
        /// </summary>
        private AUAnimations _stanleyEyeAnim, _MomEyeAnim;

        // Use this for initialization
        void Awake() {
            _coroutine_manager = new CoroutineManager(this);
        }

        void Start() {

            _stanleyEyeAnim = GameObject.Find("_2_page05_mom_eyeb").GetComponent<AUAnimations>();
            _MomEyeAnim = GameObject.Find("_3_page05_stanley_eyeb").GetComponent<AUAnimations>();

            _text_fx_manager = (AUTextFxManager)GameObject.Find("Pg05_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));

            // Load reader audio                
            AUTextFxWord _text_fx_word = GameObject.Find("Pg05_Text_In_Effect").GetComponent<AUTextFxWord>();
            string _audio_text = _text_fx_word.m_textAudioFilename;
            // Page number 5 selects the narration. Once the clip is loaded, it goes into slot 0 of
            // the text effect manager and effect 0 starts.
            bool _isReadAloudByMother_p05 = PersonalizationData.Instance.LoadReaderAudio(5, _audio_text, _reader_audio_source, (_audio_loaded) => {

                _text_fx_manager.LoadAudio(0, false, _audio_loaded);
                _text_fx_manager.PlayEffect(0, 0.5f, 1);
            });

            StartCoroutine(PlayAnimAtRandomTime(_stanleyEyeAnim));
            StartCoroutine(PlayAnimAtRandomTime(_MomEyeAnim));
        }

        // Update is called once per frame
        void Update() {

        }

        /// <summary>
        /// Every touch callback here does nothing and returns false.
        /// </summary>
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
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
        /// Every animation that reports its end is rescheduled, so the loop keeps running for as
        /// long as the page lives.
        /// </summary>
        public void OnAnimationEnded(AUAnimations anim) {
            StartCoroutine(PlayAnimAtRandomTime(anim));
        }

        /// <summary>
        /// The int overload of Random.Range gives 1, 2 or 3 seconds. Unlike page 4, this plays
        /// without checking whether the animation is already running.
        /// </summary>
        private IEnumerator PlayAnimAtRandomTime(AUAnimations anim) {

            var time = Random.Range(1, 4);
            yield return new WaitForSeconds(time);  
            anim.PlayDefault();
        }

        public void OnRightSwipe() {
            //do your signature moves on right swipe
            Debug.Log("call OnRightSwipe");
            // A right swipe goes back one page and a left swipe goes forward one; up and down
            // swipes only log.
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
        /// Drops the references this page holds once it is destroyed.
        /// </summary>
        void OnDestroy() {
            _reader_audio_source = null;
            _text_fx_manager = null;
            _coroutine_manager = null;

            _stanleyEyeAnim = null;
            _MomEyeAnim = null;
        }
    }
}
