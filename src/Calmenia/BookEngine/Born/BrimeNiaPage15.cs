/*
 * Drives an interactive storybook page. Awake looks up the moon, glow, bird, light and lantern
 * objects by scene name and builds a 25-second fade from 1.0 to 0.10 that is applied to the moon,
 * the moon glow and the text opacity. Start then loads the narration and whisper audio and runs an
 * incremental display of the background and bird layers. Touching the moon plays the whisper and
 * loops the glow for the length of the clip. The first touch on any bird layer swaps the static
 * birds for animated ones, plays the lights and lanterns once, starts the fade, and seven seconds
 * later asks the particle-name component to play. Update advances the fade only while the page
 * transition is not disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
    public class BrimeNiaPage15 : MonoBehaviour, AUAnimationsListener, AUTouchListener
    {
        private AUTextFxManager _text_fx_manager;
        public AudioSource reader_audio_source;
        public AudioSource whisperer_audio_source;
        public AudioSource background_audio_source;

        /// <summary>
        /// Shared fade for the moon, its glow and the text. Awake configures it, the first bird
        /// touch starts it, and only Update steps it.
        /// </summary>
        private AUBasicAnim<float> _moonAnim = new AUBasicAnim<float>();
        /// <summary>
        /// CreateDisplayer replaces this with the result of
        /// BornIncrementalDisplayer.CreateDisplayer; the empty list exists only until Start.
        /// </summary>
        private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();

        /// <summary>
        /// Builds two display steps in list order: the background star layer, then the seven bird
        /// layers. The bird names are the same ones Awake collects into _birdLayers, so the birds
        /// shown here are the layers whose touch starts the page animation.
        /// </summary>
        void CreateDisplayer()
        {
            List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> displayerList =
                new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();

            displayerList.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(
                new string[] {
				"StarBgStar"
			},
                1.0f, false, AUAnimations.AnimationType.Loop, "Background"));
            displayerList.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(
                new string[] {
				"_41_pg15_bird01_01", 
				"_42_pg15_bird02_01",
				"_43_pg15_bird03_01",
				"_44_pg15_bird04_01",
				"_45_pg15_bird05_01",
				"_46_pg15_bird06_01",
				"_47_pg15_bird07_01"
			},
                1.0f, true, AUAnimations.AnimationType.Loop, "Background"));

            _displayer = BornIncrementalDisplayer.CreateDisplayer(
                displayerList);
        }

        AULayer _moon;
        AUAnimations _moon_glow_anim; 

        /// <summary>
        /// Awake fills these lists by scene name. The three animation lists are played once on the
        /// first bird touch, and _birdLayers holds the static birds that are hidden at that moment.
        /// </summary>
        List<AUAnimations> _birdAnims;
        List<AUAnimations> _lightAnims;
        List<AUAnimations> _lanternAnims;
        List<AULayer>		_birdLayers;

        /// <summary>
        /// Not assigned in this class, so it must be set on the component before a bird is touched.
        /// </summary>
        public AudioSource bird_audio_source;

        /// <summary>
        /// Keeps the bird sequence to at most one run per Awake.
        /// </summary>
        bool _animationPlayed;

        void Awake()
        {
            // GameObject.Find returns null for a name that is not in the scene, so renaming any of
            // these objects makes the GetComponent call on the result fail.
            _moon = GameObject.Find("_4_pg15_moon").GetComponent<AULayer>();
            _moon_glow_anim = GameObject.Find("_3_pg15_moon_glow").GetComponent<AUAnimations>();

            _birdAnims = new List<AUAnimations>();
            _lightAnims = new List<AUAnimations>();
            _lanternAnims = new List<AUAnimations>();

            _birdLayers = new List<AULayer>();

            _birdAnims.Add(GameObject.Find("_48_pg15_bird01_01").GetComponent<AUAnimations>());
            _birdAnims.Add(GameObject.Find("_49_pg15_bird02_01").GetComponent<AUAnimations>());
            _birdAnims.Add(GameObject.Find("_50_pg15_bird03_01").GetComponent<AUAnimations>());
            _birdAnims.Add(GameObject.Find("_51_pg15_bird04_01").GetComponent<AUAnimations>());
            _birdAnims.Add(GameObject.Find("_52_pg15_bird05_01").GetComponent<AUAnimations>());
            _birdAnims.Add(GameObject.Find("_53_pg15_bird06_01").GetComponent<AUAnimations>());
            _birdAnims.Add(GameObject.Find("_54_pg15_bird07_01").GetComponent<AUAnimations>());

            _lightAnims.Add (GameObject.Find ("_7_pg15_light01_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_8_pg15_light02_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_9_pg15_light03_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_10_pg15_light04_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_11_pg15_light05_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_12_pg15_light06_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_13_pg15_light07_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_14_pg15_light08_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_15_pg15_light09_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_16_pg15_light10_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_17_pg15_light11_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_18_pg15_light12_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_19_pg15_light13_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_20_pg15_light14_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_21_pg15_light15_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_22_pg15_light16_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_23_pg15_light17_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_24_pg15_light18_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_25_pg15_light19_01").GetComponent<AUAnimations> ());
            _lightAnims.Add (GameObject.Find ("_26_pg15_light20_01").GetComponent<AUAnimations> ());

            // Lantern entries come in glow/lantern pairs. All fourteen have their renderers
            // switched on just before they play on the bird touch.
            _lanternAnims.Add(GameObject.Find("_27_pg15_lantern_glow_19").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_28_pg15_lantern_19").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_29_pg15_lantern_glow_17").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_30_pg15_lantern_17").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_31_pg15_lantern_glow_14").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_32_pg15_lantern_14").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_33_pg15_lantern_glow_13").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_34_pg15_lantern_13").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_35_pg15_lantern_glow_08").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_36_pg15_lantern_08").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_37_pg15_lantern_glow_03").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_38_pg15_lantern_03").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_39_pg15_lantern_glow_01").GetComponent<AUAnimations>());
            _lanternAnims.Add(GameObject.Find("_40_pg15_lantern_01").GetComponent<AUAnimations>());

            // All three targets receive the same value, so the moon glow, the moon and the text
            // fade together and all end at 0.10 opacity. The two layer targets find their object
            // by name again each time they run.
            _moonAnim.AddTarget(
                delegate(float val)
                {
                    GameObject.Find("_3_pg15_moon_glow").GetComponent<AULayer>().opacity = val;
                }
            );

            _moonAnim.AddTarget(
                delegate(float val)
                {
                    GameObject.Find("_4_pg15_moon").GetComponent<AULayer>().opacity = val;
                }
            );

            _moonAnim.AddTarget((float val) => {
                _text_fx_manager.SetTextOpacity(val);
            });
                
            _moonAnim.duration = 25.0f;
            _moonAnim.easingFunc = AUBasicAnim.EaseInOut;
            _moonAnim.fromValue = 1.0f;
            _moonAnim.toValue = 0.10f;

            _birdLayers.Add(GameObject.Find("_41_pg15_bird01_01").GetComponent<AULayer>());
            _birdLayers.Add(GameObject.Find("_42_pg15_bird02_01").GetComponent<AULayer>());
            _birdLayers.Add(GameObject.Find("_43_pg15_bird03_01").GetComponent<AULayer>());
            _birdLayers.Add(GameObject.Find("_44_pg15_bird04_01").GetComponent<AULayer>());
            _birdLayers.Add(GameObject.Find("_45_pg15_bird05_01").GetComponent<AULayer>());
            _birdLayers.Add(GameObject.Find("_46_pg15_bird06_01").GetComponent<AULayer>());
            _birdLayers.Add(GameObject.Find("_47_pg15_bird07_01").GetComponent<AULayer>());

            _animationPlayed = false;
            _particle_name_script = (BrimeNiaPage15_ParticleName)GameObject.Find("_pg15_particle_name").GetComponent(typeof(BrimeNiaPage15_ParticleName));
            // Background music starts in Awake, before Start, and only when the music setting is
            // on.
            if (PersonalizationData.Instance.IsMusicEnabled)
            {
                background_audio_source.Play();
            }
        }        

        void Start()
        {
            // Assigned in Start. The text-opacity target built in Awake reads this field only when
            // the fade is stepped, which needs a bird touch first.
            _text_fx_manager = (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));

            // When LoadReaderAudio invokes the callback, it gives the loaded value to slot 0 of
            // the text effect manager and starts effect 0.
            bool has_sfx = PersonalizationData.Instance.LoadReaderAudio(15, reader_audio_source, (val) => {
                _text_fx_manager.LoadAudio(0, false, val);
                _text_fx_manager.PlayEffect(0, 0.5f, 1.0f);
            });

            // Overwrites the public field with the object found by name, replacing any value set
            // on the component.
            whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
            PersonalizationData.Instance.LoadWhispererAudio(15, whisperer_audio_source);

            // The displayer list is built before the coroutine starts because Display receives
            // that list.
            CreateDisplayer();
            StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
        }

        void Update()
        {
            // Requires a BrimeNiaPageTransition on the same object. While it reports disabled, the
            // fade is not stepped.
            if (GetComponent<BrimeNiaPageTransition>().disabled) {
                return;
            }

            _moonAnim.Update();
        }

        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            // A moon touch is ignored while the glow is already playing, so the whisper cannot
            // restart mid-loop. Execution then falls through to the bird check, which returns
            // false for any layer not in _birdLayers.
            if (layer == _moon)
            {
                if(!_moon_glow_anim.isPlayingAnim) {
                    whisperer_audio_source.Play();
                    PlayMoonAnim();
                    StartCoroutine(StopMoonAnim());
                }               
            }

            bool found = false;
            foreach(AULayer l in _birdLayers) {
                if(layer == l) {
                    found = true;
                }
            }
            if(found == false) {
                return false;
            }

            // Every touch after the first bird touch is ignored.
            if(_animationPlayed == true) {
                return false;
            }

            _animationPlayed = true;

            // The static birds are hidden and the separate animated bird objects are shown in
            // their place.
            foreach(AULayer l in _birdLayers) {
                l.GetComponent<Renderer>().enabled = false;
            }

            foreach (AUAnimations anim in _lightAnims) 
            {
                anim.PlayDefault(AUAnimations.AnimationType.Once);
            }

            // Lantern renderers are switched on before playing so the lanterns become visible
            // together with their animation.
            foreach (AUAnimations anim in _lanternAnims) 
            {
				anim.GetComponent<Renderer>().enabled = true;
                anim.PlayDefault(AUAnimations.AnimationType.Once);
            }

            foreach (AUAnimations anim in _birdAnims) 
            {
				anim.GetComponent<Renderer>().enabled = true;
                anim.PlayDefault(AUAnimations.AnimationType.Once, 0);
            }


            bird_audio_source.Play();

			// The particle name starts seven seconds after the touch, while the lights and birds
			// are still playing.
			StartCoroutine (StartPlayParticleName ());

            _moonAnim.Play(true);

            // Returns false in every case, whether or not the touch triggered anything.
            return false;
        }

		private IEnumerator StartPlayParticleName() {
            yield return new WaitForSeconds(7.0f);
			_particle_name_script.PlayParticleName();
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

        /// <summary>
        /// Empty; animation ends need no handling on this page.
        /// </summary>
        public void OnAnimationEnded(AUAnimations anim)
        {

        }

        private BrimeNiaPage15_ParticleName _particle_name_script;

        /// <summary>
        /// Only logs a message.
        /// </summary>
        void OnParticleNameHide() {
            Debug.Log("call OnParticleNameHide");
        }


        /// <summary>
        /// The renderer is switched on here and switched off again by StopMoonAnim, so the glow is
        /// visible only during the whisper.
        /// </summary>
        private void PlayMoonAnim() {            
            _moon_glow_anim.gameObject.renderer.enabled = true;
            _moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);        
        }

        /// <summary>
        /// Waits the whisper clip's length in seconds, so the glow stops when a whisper started
        /// from the beginning ends.
        /// </summary>
        private IEnumerator StopMoonAnim() {
            yield return new WaitForSeconds(whisperer_audio_source.clip.length);
            _moon_glow_anim.StopAllAnims();
            _moon_glow_anim.gameObject.renderer.enabled = false;
        }
    }
}
