/*
 * Runs one interactive two-phase book page: the left half shows text and a looping creature
 * animation over rippling water, and the right half adds a boid-driven school of fish and
 * occasional big fish. Awake finds the scene objects, builds two water simulations that each
 * display a camera's RenderTexture on a plane, and starts loading five school-fish prefabs, with
 * the boid simulator created once all have arrived. OnPhaseChanged slides the background 768 units
 * with a 1.5 second tween; while it runs, Update only advances the tween and touches are ignored,
 * and OnBasicAnimEnded then sets up buttons and fish for the new phase. Narration and ambient
 * sound hand over through a flag and a countdown set to the narration clip length.
 * OnSceneTransitionEnded unpauses the water and loads narration, and OnSceneWillChange stops audio
 * and pauses the water again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace Calmenia.BookEngine.LittleMermaid {
	public class DalviZaLittleMermaid_Page07 : MonoBehaviour 
    , AUAnimationsListener , AUBasicAnimListener , AUSceneListener , AUTouchListener 
	{
        
        // Management
        private CoroutineManager _coroutine_manager;
        
        // Component Storage
        private AUSprite _text_sprite;
        private AudioSource _text_audiosource;
        private AudioSource _ambient_audiosource;
        private GameObject _scene_root;
        /// <summary>
        /// 0 shows the left half and 1 the right half; this picks which water simulation Update
        /// advances and which one receives touches.
        /// </summary>
        private int _phase_index;
        /// <summary>
        /// True once narration has been assigned or resumed; while true and audio is on, Update
        /// counts down toward starting the ambient sound.
        /// </summary>
        private bool _is_text_audio_playing;
        /// <summary>
        /// Seconds left before ambient sound starts, loaded from the narration clip length.
        /// </summary>
        private float _ambient_sound_play_wait;

        /// <summary>
        /// Tweens the background position between x 0 and x -768; its end is reported back through
        /// OnBasicAnimEnded because this object registers as its listener.
        /// </summary>
        private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();

        // Co Animation
        private AUAnimations _co_anim;
        private GameObject _co_root;
        /// <summary>
        /// Resting local position of the co root; ResetCoFish returns the root here, and the phase
        /// 1 tween offsets it by the co animation's scale.
        /// </summary>
        private Vector3 _co_init_pos = new Vector3(-149, 54, 0);

        // Shader Assets
        public Material _water_effect_material;
        public Texture2D _water_effect_init_height_map;
        public Texture2D _water_effect_mask_texture;

        // Audio Assets
        public AudioClip _water_drip_audioclip;
        public AudioClip _water_drag_audioclip;

        // Water Effect Rendering
        private AUWaterEffect _water_effect_left_page;
        private AUWaterEffect _water_effect_right_page;

        /// <summary>
        /// Both textures are 768x1024 and the cameras use aspect 0.75, which is 768 / 1024, so the
        /// rendered page is not stretched.
        /// </summary>
        private RenderTexture _left_page_rendertexture;
        private GameObject _left_page_camera;
        private RenderTexture _right_page_rendertexture;
        private GameObject _right_page_camera;
        /// <summary>
        /// Pixels of the mask texture, read once in InitWaterEffect and passed with the texture's
        /// width and height on each right-page disturb.
        /// </summary>
        private Color[] _mask_data;

        // School Fish
        private BoidSimulator _boid_simulator;
        private GameObject _school_fish_root;
        private List<AUAnimations> _big_fishes = new List<AUAnimations>();
        private List<Object> _schoolfish_prefabs = new List<Object>();

		private void Awake() {
            
            // Resource Manager Init
            _coroutine_manager = new CoroutineManager(this);
             
            // get component
            _text_sprite = GameObject.Find("_01_pg07_leftpage_bg").GetComponent<AUSprite>();
            _co_anim = GameObject.Find("_02_pg07_co_anim").GetComponent<AUAnimations>();
            _co_root = GameObject.Find("_02_pg07_co_root");
            _school_fish_root = GameObject.Find("_10_pg07_schoolfish");
            _text_audiosource = GameObject.Find("_pg07_text_read").GetComponent<AudioSource>();
            _ambient_audiosource = this.GetComponent<AudioSource>();

            _co_anim.frameRate = 20.0f;
            _co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 20);
            
            GetComponent<LittleMermaidScene>().languageChangeFunc = OnLanguageChanged;
            // Runs after the sprite and audio sources are found because it uses them; set_audio is
            // false, so narration is only requested in OnSceneTransitionEnded.
            OnLanguageChanged(PageManager.Instance.languageVersion, false);

            LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;
            LittleMermaidScene.soundChangeFunc = OnSoundChanged;

            _phase_animation.duration = 1.5f;
            // Removing before adding keeps this object registered only once on the tween.
            _phase_animation.RemoveListener(this);
            _phase_animation.AddListener(this);

            _big_fishes.Add(GameObject.Find("_06_pg07_fish1A_right_facing_01").GetComponent<AUAnimations>());
            _big_fishes.Add(GameObject.Find("_07_pg07_fish1A_right_facing_02").GetComponent<AUAnimations>());
            _big_fishes.Add(GameObject.Find("_08_pg07_fish1B_left_facing_01").GetComponent<AUAnimations>());
            _big_fishes.Add(GameObject.Find("_09_pg07_fish1B_left_facing_02").GetComponent<AUAnimations>());
            // The big fish stay hidden until the right-page phase finishes sliding in.
            HideBigFishes();

            InitWaterEffect();

            string[] prefab_names = new string[] { "DalviZaLittleMermaid_page07_schoolfish_00_pref", "DalviZaLittleMermaid_page07_schoolfish_01_pref", "DalviZaLittleMermaid_page07_schoolfish_02_pref", "DalviZaLittleMermaid_page07_schoolfish_03_pref", "DalviZaLittleMermaid_page07_schoolfish_04_pref" };
			for(int i = 0; i < prefab_names.Length; ++i)
            {
				// Each load gets its own CoroutineManager and its callback appends to the shared
				// list; the simulator is built only when the count reaches all five, so if a load
				// never calls back, the fish never appear.
				AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, prefab_names[i], (val) => {
	                _schoolfish_prefabs.Add(val);
	                if (_schoolfish_prefabs.Count == prefab_names.Length) StartCoroutine(InitSchoolFish());
	            });
            }
        }

        private IEnumerator InitSchoolFish() {
            // Defers building the simulator to the frame after the last prefab arrives.
            yield return null;
            // The 768x1024 area matches the size of one half-page render texture.
            _boid_simulator = new BoidSimulator(_school_fish_root, new Vector2(768, 1024), _schoolfish_prefabs, 8.0f, false, true);
        }

        /// <summary>
        /// Both pages are set up the same way except for the constructor values and the right
        /// page's mask; each simulation advances one frame and is then paused until the scene
        /// transition ends.
        /// </summary>
        private void  InitWaterEffect() {
            
            _left_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
            _left_page_rendertexture.Create();
            _left_page_camera = GameObject.Find("_04_pg07_leftpage_camera");
            _left_page_camera.camera.targetTexture = _left_page_rendertexture;
            _left_page_camera.camera.aspect = 0.75f;
            GameObject left_root = GameObject.Find("_03_pg07_leftpage_watereffect");
            _water_effect_left_page = new AUWaterEffect(0.15f, 0.1f, 0.5f);
            _water_effect_left_page.effectMaterial = _water_effect_material;
            _water_effect_left_page.waterDripAudioClip = _water_drip_audioclip;
            _water_effect_left_page.waterDragAudioClip = _water_drag_audioclip;
            _water_effect_left_page.initParameters(new Vector2(768, 1024), 1.0f, _water_effect_init_height_map, -1f);
            GameObject left_water_plane = _water_effect_left_page.effectGameObject;
            left_water_plane.transform.parent = left_root.transform;
            left_water_plane.transform.localPosition = Vector3.zero;
            left_water_plane.renderer.material.mainTexture = _left_page_rendertexture;
            _water_effect_left_page.update(Time.deltaTime);
            _water_effect_left_page.pauseSimulation = true;

            
            _right_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
            _right_page_rendertexture.Create();
            _right_page_camera = GameObject.Find("_13_pg07_rightpage_camera");
            _right_page_camera.camera.targetTexture = _right_page_rendertexture;
            _right_page_camera.camera.aspect = 0.75f;
            GameObject right_root = GameObject.Find("_12_pg07_rightpage_watereffect");
            _water_effect_right_page = new AUWaterEffect(0.6f, 0.3f, 0.5f);
            _water_effect_right_page.effectMaterial = _water_effect_material;
            _water_effect_right_page.waterDripAudioClip = _water_drip_audioclip;
            _water_effect_right_page.waterDragAudioClip = _water_drag_audioclip;
            _water_effect_right_page.initParameters(new Vector2(768, 1024), 1.0f, _water_effect_init_height_map, -1f);
            GameObject right_water_plane = _water_effect_right_page.effectGameObject;
            right_water_plane.transform.parent = right_root.transform;
            right_water_plane.transform.localPosition = Vector3.zero;
            right_water_plane.renderer.material.mainTexture = _right_page_rendertexture;
            if (_water_effect_mask_texture != null) {
                right_water_plane.renderer.material.SetTexture("_MaskTex", _water_effect_mask_texture);
            }

            _mask_data = _water_effect_mask_texture.GetPixels();
            _water_effect_right_page.update(Time.deltaTime);
            _water_effect_right_page.pauseSimulation = true;
        }
        /// <summary>
        /// Hiding deactivates the fish objects, while StopBigFishes only stops their animations and
        /// leaves them visible; phase 0 stops them when the slide starts and hides them when it
        /// ends.
        /// </summary>
        private void HideBigFishes()
        {
            for (int i = 0; i < _big_fishes.Count; ++i)
            {
                _big_fishes[i].gameObject.SetActive(false);
            }
        }
        private void StopBigFishes()
        {
            for (int i = 0; i < _big_fishes.Count; ++i)
            {
                _big_fishes[i].StopAllAnims();
            }
        }

        /// <summary>
        /// Render textures have their GPU memory released and are then destroyed; the truth checks
        /// guard only the Release calls.
        /// </summary>
        private void OnDestroy()
		{
            // rendering releases
            if (_left_page_rendertexture)
            {
				_left_page_rendertexture.Release();
			}
			UnityEngine.Object.DestroyImmediate(_left_page_rendertexture);
			if (_right_page_rendertexture)
            {
				_right_page_rendertexture.Release();
			}
			UnityEngine.Object.DestroyImmediate(_right_page_rendertexture);

            _water_effect_left_page.tearDown();
            _water_effect_right_page.tearDown();
            _water_effect_left_page = _water_effect_right_page = null;

            _mask_data = null;

            // The boid simulator may never have been created if the prefab loads did not finish,
            // so it is torn down only when present.
            if (_boid_simulator != null)
            {
                _boid_simulator.tearDown();
                _boid_simulator = null;
            }

            _schoolfish_prefabs.Clear();
            _schoolfish_prefabs = null;

            // Resource Manager Teardown
            _coroutine_manager = null;
            
            // Component Storage
            _text_sprite = null;
            _text_audiosource = null;
            _ambient_audiosource = null;
            _scene_root = null;

            _phase_animation = null;

            // Co Animation
            _co_anim = null;
            _co_root = null;

            _big_fishes.Clear();
            _big_fishes = null;

            // Shader Assets
            _water_effect_material = null;
            _water_effect_init_height_map = null;
            _water_effect_mask_texture = null;

            // Audio Assets
            _water_drip_audioclip = null;
            _water_drag_audioclip = null;

            // Water Effect Rendering
            _left_page_camera = null;
            _right_page_camera = null;

            _school_fish_root = null;
        }

		private void Start()
        {
        }

		/// <summary>
		/// At most one simulation step runs per frame: the tween while it plays, otherwise the
		/// water and fish of the current phase.
		/// </summary>
		private void Update()
        {
            // water effect updaet
            if (_phase_animation.isPlaying)
            {
                _phase_animation.Update();
            }
            else if (_phase_index == 0)
            {
                _water_effect_left_page.update(Time.deltaTime);
            }
            else if (_phase_index == 1)
            {
                _water_effect_right_page.update(Time.deltaTime);

                if(_boid_simulator != null) {
                    _boid_simulator.updateBoid(Time.deltaTime);
                }
            }
            
            
            // amblent sound play
            if (_ambient_audiosource.isPlaying) {
                // Ambient volume fades in by 0.01 per frame; from its start value of 0.01 it
                // reaches 1.0 after about 99 frames.
                _ambient_audiosource.volume += 0.01f;
            } else if(_is_text_audio_playing && PageManager.Instance.isAudioOn) {
                // Example: with a 12 second narration clip, ambient starts 12 seconds after the
                // flag is set, and the wait is then reloaded to 12 for the next handover.
                _ambient_sound_play_wait -= Time.deltaTime;
                if(_ambient_sound_play_wait <= 0f)
                {
                    _ambient_audiosource.volume = 0.01f;
                    _ambient_audiosource.Play();
                    _is_text_audio_playing = false;
                    _ambient_sound_play_wait = _text_audiosource.clip.length;
                }
            }
        }
        /// <summary>
        /// Touches are dropped while the page is sliding; otherwise they count as user activity and
        /// disturb the water of the current phase, unmasked on the left and masked on the right.
        /// </summary>
        private void DisturbWater(Vector2 pos, int finger_id, AUVisualEffect.TouchType type)
        {
            if (_phase_animation.isPlaying) return;
            PageManager.Instance.OnUserActivity();

            if (_phase_index == 0)
            {
                _water_effect_left_page.disturb(pos, type, null, 0, 0);
            }
            else if (_phase_index == 1)
            {
                _water_effect_right_page.disturb(pos, type, _mask_data, _water_effect_mask_texture.width, _water_effect_mask_texture.height);

                // Only the first finger steers the fish; other fingers just ripple the water.
                if (finger_id == 0 && _boid_simulator != null) {
                    if (type == AUVisualEffect.TouchType.TOUCH_START) {
                        // The simulator exists only after all prefabs have loaded. Until then,
                        // touches on the right half only ripple the water.
                        _boid_simulator.gatherFishes(pos);
                    } else if (type == AUVisualEffect.TouchType.TOUCH_MOTION) {
                        _boid_simulator.moveFishes(pos);
                    } else if (type == AUVisualEffect.TouchType.TOUCH_END) {
                        _boid_simulator.fishTouchEnd();
                    }
                }
            }
        }
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_START);
            return false;
        }
        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_MOTION);
            return false;
        }
        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_END);
            return false;
        }
        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
        }

        /// <summary>
        /// Ambient is stopped first so the language switch starts from narration; only English and
        /// Chinese change the text image, and any other language leaves the current one.
        /// </summary>
        public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio) {
            _ambient_audiosource.Stop();

            if(language == PageManager.LanguageVersion.ENGLISH) {
                _text_sprite.SetImage("page07_text");
            } else if(language == PageManager.LanguageVersion.CHINESE) {
                _text_sprite.SetImage("page07_text_chn");
            }

            if(set_audio) {
				PageManager.Instance.SetAudio(
					_coroutine_manager,
                    PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page07"),
                    _text_audiosource,
					(val) => {
						
		                // Once narration is assigned, the countdown is set to its clip length and
		                // the flag is raised; if sound is off, the code switches straight to
		                // ambient.
		                _ambient_sound_play_wait = _text_audiosource.clip.length;
		                _is_text_audio_playing = true;

		                if (PageManager.Instance.isAudioOn == false) {
		                    StartPlayAmbientSound();
		                }
	            	}
	            );
            }
        }

        public void OnPhaseChanged(int phase_index) {
            // The background is looked up on every phase change and captured by the tween setters
            // below.
            _scene_root = GameObject.Find("Background");

            // Clearing the targets keeps only the setter for the new direction; a phase value
            // other than 0 or 1 leaves the tween with no target and does not play it.
            _phase_animation.RemoveAllTargets();
            if (phase_index == 1) {
                _phase_animation.AddTarget((val) =>
                {
                    _scene_root.transform.localPosition = val;
                    // The co root moves opposite the background; at the end of the slide, val is
                    // (-768, 0, z), so the root sits at x = 768 - 149 * scale x, y = 54 * scale y
                    // and z = 1 - z.
                    _co_root.transform.localPosition = -val + new Vector3(_co_init_pos.x * _co_anim.transform.localScale.x, _co_init_pos.y * _co_anim.transform.localScale.y, 1);
                });
                _phase_index = phase_index;
                _phase_animation.fromValue = new Vector3(0, 0, _scene_root.transform.localPosition.z);
                _phase_animation.toValue = new Vector3(-768, 0, _scene_root.transform.localPosition.z);
                _phase_animation.Play(true);
                
                // At 40 fps the co animation plays once from frame 20, in place of the 20 fps loop
                // used on the left page.
                _co_anim.frameRate = 40.0f;
                _co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 20, -1);
                _co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 20, -1);
            } else if (phase_index == 0) {
                // The big fish stop at once, but they stay visible until the slide back ends.
                StopBigFishes();
                _phase_animation.AddTarget((val) =>
                {
                    _scene_root.transform.localPosition = val;
                });
                _phase_index = phase_index;
                _phase_animation.fromValue = new Vector3(-768, 0, _scene_root.transform.localPosition.z);
                _phase_animation.toValue = new Vector3(0, 0, _scene_root.transform.localPosition.z);
                _phase_animation.Play(true);
                
            }
        }
        
        /// <summary>
        /// Narration pauses rather than stops, so OnSoundChanged can resume it; ambient restarts
        /// quietly and Update fades it in.
        /// </summary>
        private void StartPlayAmbientSound() {
            _text_audiosource.Pause();

            _ambient_audiosource.volume = 0.01f;
            _ambient_audiosource.Play();
            _is_text_audio_playing = false;
        }

        /// <summary>
        /// Turning sound off hands over to ambient only if narration was flagged; turning it on
        /// resumes narration and pauses ambient, and the countdown carries on from what was left
        /// because it is not reset.
        /// </summary>
        public void OnSoundChanged(bool on) {
            if(on == false) {
                if(_is_text_audio_playing) {
                    StartPlayAmbientSound();
                }
            } else {
                _text_audiosource.Play();
                _ambient_audiosource.Pause();
                _is_text_audio_playing = true;
            }
        }

        /// <summary>
        /// Runs when the slide finishes: phase 0 hides the fish, shows the left buttons and
        /// restores the 20 fps loop, while phase 1 shows the right buttons, resets the co animation
        /// and starts the big-fish cycle.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim) {
            if (anim == _phase_animation) {
                if (_phase_index == 0) {
                    HideBigFishes();
                    DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
                    DalviZaLittleMermaid_NavigationButton.GetInstance().show();
                    _co_anim.frameRate = 20.0f;
                    _co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 20);
                }else if (_phase_index == 1) {
                    DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
                    DalviZaLittleMermaid_NavigationButton.GetInstance().show();
                    StartCoroutine(ResetCoFish());

                    // big fishes
                    StartCoroutine(PlayBigFishes());
                }
            }
        }
        /// <summary>
        /// Waits 2 to 4 seconds, then shows one random big fish; the phase is checked again after
        /// the wait because the user may have gone back to the left page.
        /// </summary>
        private IEnumerator PlayBigFishes() {
            HideBigFishes();
            float delay = Random.Range(2.0f, 4.0f);
            yield return new WaitForSeconds(delay);

            if (_phase_index == 1) {
                Debug.Log("call PlayBigFishes");
                // The integer Random.Range excludes its upper bound, so with four fish the index
                // is 0 to 3.
                int cur_fish_index = Random.Range(0, _big_fishes.Count);
                _big_fishes[cur_fish_index].gameObject.SetActive(true);
                _big_fishes[cur_fish_index].PlayDefault(AUAnimations.AnimationType.Once,0);
            }
        }
        /// <summary>
        /// After 1.5 seconds the transform animation jumps to frames 19 to 20; at the end of that
        /// frame the root goes back to its resting x and y and keeps its current z.
        /// </summary>
        private IEnumerator ResetCoFish() {
            yield return new WaitForSeconds(1.5f);
            _co_anim.StopTransformAnim();
            _co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 19, 20);
            yield return new WaitForEndOfFrame();
            _co_root.transform.localPosition = new Vector3(_co_init_pos.x, _co_init_pos.y, _co_root.transform.localPosition.z);
        }

        public void OnAnimationEnded(AUAnimations anim) {
            // All four big fish have names containing this text, so each big fish that finishes on
            // the right page schedules the next one.
            if (anim.name.Contains("_pg07_fish1") && _phase_index == 1)
            {
                StartCoroutine(PlayBigFishes());
            }
        }
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
			// Both simulations resume when the page has arrived, and narration is requested with
			// the current language.
			_water_effect_left_page.pauseSimulation = false;
            _water_effect_right_page.pauseSimulation = false;
            OnLanguageChanged(PageManager.Instance.languageVersion, true);
		}
        /// <summary>
        /// Both audio sources stop and both simulations pause before the page leaves.
        /// </summary>
        public void OnSceneWillChange(AUScene scene) {
            _text_audiosource.Stop();
            _ambient_audiosource.Stop();

            _water_effect_left_page.pauseSimulation = true;
            _water_effect_right_page.pauseSimulation = true;
        }
	}
}
