/*
 * Runs a two-page spread. The "Background" root slides 768 units between a left phase (0) and a
 * right phase (1) over 2.5 seconds. Each page has its own water ripple effect, drawn from an
 * offscreen camera into a render texture. Touches disturb only the active page's effect, and only
 * while no slide is running. Awake builds both effects paused; the end of the scene transition
 * unpauses them and starts narration, and a scene change stops the audio and pauses them again.
 * Narration and an ambient track alternate: ambient starts after the narration clip's length has
 * elapsed, or at once when sound is turned off.
 */
using UnityEngine;
using System;

namespace Calmenia.BookEngine.LittleMermaid
{
    public class DalviZaLittleMermaid_Page08 : MonoBehaviour, AUBasicAnimListener, AUSceneListener, AUTouchListener
    {
        /// <summary>
        /// Passed to PageManager.SetAudio when narration is loaded for this page.
        /// </summary>
        private CoroutineManager _coroutine_manager = null;

        /// <summary>
        /// Tweens the Background position between phases; this component is registered as its
        /// listener so OnBasicAnimEnded runs when a slide finishes.
        /// </summary>
        private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();
        private AUSprite _text_sprite = null;
        private AudioSource _text_audiosource = null, _ambient_audiosource = null;
        private GameObject _scene_root = null;
        /// <summary>
        /// 0 is the left page and 1 the right page; it picks which water effect Update steps and
        /// which one DisturbWater targets.
        /// </summary>
        private int _phase_index = 0;
        /// <summary>
        /// Set when narration is loaded or resumed; Update uses it to start the ambient track once
        /// the countdown runs out.
        /// </summary>
        private bool _is_text_audio_playing = false;
        /// <summary>
        /// Seconds left before ambient starts; it is set to the narration clip length.
        /// </summary>
        private float _ambient_sound_play_wait = 0f;

        //co animation
        private AUAnimations _co_anim = null;
        private GameObject _co_root = null;
        /// <summary>
        /// Used in two ways: scaled by the animation's localScale while sliding to the right page,
        /// and applied unscaled once the slide ends.
        /// </summary>
        private Vector3 _co_init_pos = new Vector3(-63f, 28f, 0f);

        //effect
        public Material _water_effect_material;
        public Texture2D _water_effect_init_height_map;
        public Texture2D _water_effect_mask_texture;
        public AudioClip _water_drip_audioclip, _water_drag_audioclip;
        private AUWaterEffect _water_effect_left_page, _water_effect_right_page;
        private RenderTexture _left_page_rendertexture, _right_page_rendertexture;
        private GameObject _left_page_camera, _right_page_camera;
        /// <summary>
        /// Mask pixels are cached once so every right-page disturb can pass them without reading
        /// the texture again.
        /// </summary>
        private Color[] _mask_data = null;



        private void Awake()
        {
            _coroutine_manager = new CoroutineManager(this);

            _text_sprite = (GameObject.Find("_01_pg08_leftpage_bg")).GetComponent<AUSprite>();
            _text_audiosource = (GameObject.Find("_pg08_text_read")).GetComponent<AudioSource>();
            _ambient_audiosource = GetComponent<AudioSource>();

            //co animation
            _co_anim = (GameObject.Find("_02_pg08_co_anim")).GetComponent<AUAnimations>();
            _co_anim.frameRate = 30f;
            // Idle loop over frames 0 to 44 while the left page is showing.
            _co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 44);
            _co_root = GameObject.Find("_02_pg08_co_root");//this is to process co root in right page

            LittleMermaidScene scene = this.GetComponent<LittleMermaidScene>();
            scene.languageChangeFunc = OnLanguageChanged;
            // Applies the language text only; narration is loaded later in OnSceneTransitionEnded.
            this.OnLanguageChanged(PageManager.Instance.languageVersion, false);

            LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;
            LittleMermaidScene.soundChangeFunc = OnSoundChanged;

            //anim
            _phase_animation.duration = 2.5f;
            // Removing before adding keeps this listener registered only once.
            _phase_animation.RemoveListener(this);
            _phase_animation.AddListener(this);

            this.InitWaterEffect();
        }

        private void InitWaterEffect()
        {
            // 768x1024 gives a 0.75 ratio, which matches the camera aspect set below.
            _left_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
            _left_page_rendertexture.Create();
            _left_page_camera = GameObject.Find("_04_pg08_leftpage_camera");
            _left_page_camera.camera.targetTexture = _left_page_rendertexture;
            _left_page_camera.camera.aspect = 0.75f;

            GameObject _leftpage_effect_container = GameObject.Find("_03_pg08_leftpage_watereffect");
            _water_effect_left_page = new AUWaterEffect(
                0.15f,
                0.1f,
                0.5f
            );
            _water_effect_left_page.effectMaterial = _water_effect_material;
            _water_effect_left_page.waterDripAudioClip = _water_drip_audioclip;
            _water_effect_left_page.waterDragAudioClip = _water_drag_audioclip;
            _water_effect_left_page.initParameters(new Vector2(768f, 1024f), 1.0f, _water_effect_init_height_map, -1f);

            GameObject _left_effect_object = _water_effect_left_page.effectGameObject;
            _left_effect_object.transform.parent = _leftpage_effect_container.transform;
            _left_effect_object.transform.localPosition = Vector3.zero;
            _left_effect_object.renderer.material.mainTexture = _left_page_rendertexture;

            // Runs one step with the current frame delta and then pauses; OnSceneTransitionEnded
            // unpauses it.
            _water_effect_left_page.update(Time.deltaTime);
            _water_effect_left_page.pauseSimulation = true;


            _right_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
            _right_page_rendertexture.Create();
            _right_page_camera = GameObject.Find("_13_pg08_rightpage_camera");
            _right_page_camera.camera.targetTexture = _right_page_rendertexture;
            _right_page_camera.camera.aspect = 0.75f;

            GameObject _rightpage_effect_container = GameObject.Find("_12_pg08_rightpage_watereffect");
            _water_effect_right_page = new AUWaterEffect(
                0.5f,
                0.5f,
                1f
            );
            _water_effect_right_page.effectMaterial = _water_effect_material;
            _water_effect_right_page.waterDripAudioClip = _water_drip_audioclip;
            _water_effect_right_page.waterDragAudioClip = _water_drag_audioclip;
            // The right page uses the same size and height map as the left, but 0.5 instead of 1.0
            // for the second argument.
            _water_effect_right_page.initParameters(new Vector2(768f, 1024f), 0.5f, _water_effect_init_height_map, -1f);

            GameObject _right_effect_object = _water_effect_right_page.effectGameObject;
            _right_effect_object.transform.parent = _rightpage_effect_container.transform;
            _right_effect_object.transform.localPosition = Vector3.zero;
            _right_effect_object.renderer.material.mainTexture = _right_page_rendertexture;
            if (_water_effect_mask_texture != null)
            {
                // The right page's material also gets the mask texture, matching the mask data
                // passed to its disturb calls.
                _right_effect_object.renderer.material.SetTexture("_MaskTex", _water_effect_mask_texture);
            }
            _mask_data = _water_effect_mask_texture.GetPixels();

            _water_effect_right_page.update(Time.deltaTime);
            _water_effect_right_page.pauseSimulation = true;
        }

        void OnDestroy()
        {
            // Release runs only while the texture still exists; it is then destroyed at once.
            if (_left_page_rendertexture)
            {
                _left_page_rendertexture.Release();
            }
            DestroyImmediate(_left_page_rendertexture);

            if (_right_page_rendertexture)
            {
                _right_page_rendertexture.Release();
            }
            DestroyImmediate(_right_page_rendertexture);

            // Both effects are torn down before the references are dropped.
            _water_effect_left_page.tearDown();
            _water_effect_right_page.tearDown();
            _water_effect_left_page = null;
            _water_effect_right_page = null;

            _mask_data = null;

            _coroutine_manager = null;

            _text_sprite = null;
            _text_audiosource = null;
            _ambient_audiosource = null;
            _scene_root = null;
            _phase_animation = null;

            _co_anim = null;
            _co_root = null;

            _water_effect_material = null;
            _water_effect_init_height_map = null;
            _water_effect_mask_texture = null;
            _water_drip_audioclip = null;
            _water_drag_audioclip = null;
            _left_page_camera = null;
            _right_page_camera = null;
        }

        private void Start()
        {

        }

        private void Update()
        {
            // While a slide is playing neither water effect steps; only the tween advances.
            if (_phase_animation.isPlaying)
            {
                _phase_animation.Update();
            }
            else if (_phase_index == 0)//left page
            {
                _water_effect_left_page.update(Time.deltaTime);
            }
            else if (_phase_index == 1)//right page
            {
                _water_effect_right_page.update(Time.deltaTime);
            }

            if (_ambient_audiosource.isPlaying)
            {
                // Fades the ambient track in by 0.01 per frame; at 60 fps it reaches full volume
                // in about 99 frames, roughly 1.65 seconds.
                _ambient_audiosource.volume += 0.01f;
            }
            else if (_is_text_audio_playing && PageManager.Instance.isAudioOn)
            {
                _ambient_sound_play_wait -= Time.deltaTime;
                if (_ambient_sound_play_wait <= 0f)
                {
                    _ambient_audiosource.volume = 0.01f;
                    _ambient_audiosource.Play();
                    _is_text_audio_playing = false;
                    // Rearms the wait to the narration length for the next cycle.
                    _ambient_sound_play_wait = _text_audiosource.clip.length;
                }
            }
        }

        private void DisturbWater(Vector2 pos, AUVisualEffect.TouchType type)
        {
            // Input during a slide is ignored, so a page that is moving gets no ripples.
            if (_phase_animation.isPlaying)
            {
                return;
            }

            PageManager.Instance.OnUserActivity();

            if (_phase_index == 0)
            {
                // The left page takes no mask; the right page gets the cached mask pixels and
                // their dimensions.
                _water_effect_left_page.disturb(pos, type, null, 0, 0);
            }
            else if (_phase_index == 1)
            {
                _water_effect_right_page.disturb(pos, type, _mask_data, _water_effect_mask_texture.width, _water_effect_mask_texture.height);
            }
        }

        //Touch listener    
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            DisturbWater(evt.pos, AUVisualEffect.TouchType.TOUCH_START);
            return false;
        }
        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            // Both touch start and touch move disturb the water; touch end does nothing.
            DisturbWater(evt.pos, AUVisualEffect.TouchType.TOUCH_MOTION);
            return false;
        }
        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            return false;
        }
        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) { }

        //language listener
        public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio)
        {
            // A language change first stops the ambient track so narration can take over again.
            _ambient_audiosource.Stop();

            if (language == PageManager.LanguageVersion.TRADITIONAL_CHINESE)
            {
                _text_sprite.SetImage("page08_text");
            }
            else if (language == PageManager.LanguageVersion.CHINESE)
            {
                _text_sprite.SetImage("page08_text_chn");
            }

            if (set_audio)
            {
                // The callback arms the ambient countdown and flags narration as playing; if audio
                // is off, it switches straight to ambient.
                PageManager.Instance.SetAudio(_coroutine_manager,
                    PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page08"),
                    _text_audiosource,
                    (UnityEngine.Object val) =>
                    {
                        _ambient_sound_play_wait = _text_audiosource.clip.length;
                        _is_text_audio_playing = true;
                        if (!PageManager.Instance.isAudioOn)
                        {
                            StartPlayAmbientSound();
                        }
                    }
                );
            }
        }


        //phase change listener
        public void OnPhaseChanged(int phase_index)
        {
            // Looked up again on each phase change, since the tween targets rely on it.
            _scene_root = GameObject.Find("Background");

            _phase_animation.RemoveAllTargets();
            if (phase_index == 1)
            {
                _phase_animation.AddTarget((Vector3 val) =>
                {
                    _scene_root.transform.localPosition = val;

                    // Offsets the co root by the negated slide value so it counters the background
                    // motion. For example, at val = (-384, 0, z) its x is 384 + (-63 * scale.x).
                    _co_root.transform.localPosition = -val + new Vector3(
                        _co_init_pos.x * _co_anim.transform.localScale.x,
                        _co_init_pos.y * _co_anim.transform.localScale.y,
                        1f
                    );
                });

                _phase_index = phase_index;
                // Keeps the current z so the tween only moves the root along x.
                _phase_animation.fromValue = new Vector3(0f, 0f, _scene_root.transform.localPosition.z);
                _phase_animation.toValue = new Vector3(-768f, 0f, _scene_root.transform.localPosition.z);
                _phase_animation.Play(true);

                _co_anim.frameRate = 30f;
                // The image and transform animations play once, starting at frame 44, for the move
                // to the right page.
                _co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 44, -1);
                _co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 44, -1);
            }
            else if (phase_index == 0)
            {
                // Going back only moves the Background; the co root is left where the right-page
                // slide put it.
                _phase_animation.AddTarget((Vector3 val) =>
                {
                    _scene_root.transform.localPosition = val;
                });

                _phase_index = phase_index;
                _phase_animation.fromValue = new Vector3(-768f, 0f, _scene_root.transform.localPosition.z);
                _phase_animation.toValue = new Vector3(0f, 0f, _scene_root.transform.localPosition.z);
                _phase_animation.Play(true);

            }
        }

        //sound listener
        private void StartPlayAmbientSound()
        {
            // Narration is paused rather than stopped, so OnSoundChanged(true) can resume it;
            // ambient starts quietly and Update fades it in.
            _text_audiosource.Pause();
            _ambient_audiosource.volume = 0.01f;
            _ambient_audiosource.Play();
            _is_text_audio_playing = false;
        }
        public void OnSoundChanged(bool on)
        {
            if (!on)
            {
                // Turning sound off switches to ambient only while narration is flagged as
                // playing.
                if (_is_text_audio_playing)
                {
                    StartPlayAmbientSound();
                }
            }
            else
            {
                // Turning sound on resumes narration, pauses ambient and flags narration again,
                // which rearms Update's countdown.
                _text_audiosource.Play();
                _ambient_audiosource.Pause();
                _is_text_audio_playing = true;
            }
        }

        //basic animation ended callback
        private void AddRipple()
        {
            // A ripple at a fixed point, marked as a touch end, when the slide to the right page
            // finishes.
            DisturbWater(new Vector2(152f, 102f), AUVisualEffect.TouchType.TOUCH_END);
        }

        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            if (anim == _phase_animation)
            {
                if (_phase_index == 0)
                {
                    // Back on the left page: the left navigation buttons are restored and the idle
                    // co loop resumes.
                    DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
                    DalviZaLittleMermaid_NavigationButton.GetInstance().show();

                    _co_anim.frameRate = 30f;
                    _co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 44);
                }
                else if (_phase_index == 1)
                {
                    this.AddRipple();

                    DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
                    DalviZaLittleMermaid_NavigationButton.GetInstance().show();

                    // Stops the slide-time transform animation and sets the co root to its
                    // unscaled start position, keeping z, then plays transform frames 43 to 44
                    // once.
                    _co_anim.StopTransformAnim();
                    _co_root.transform.localPosition = new Vector3(
                       _co_init_pos.x,
                       _co_init_pos.y,
                       _co_root.transform.localPosition.z
                    );
                    _co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 43, 44);
                }
            }
        }


        //AUSceneListener
        public void OnSceneTransitionEnded(AUScene scene)
        {
            // Both simulations are unpaused, but Update steps only the one for the current phase.
            _water_effect_left_page.pauseSimulation = false;
            _water_effect_right_page.pauseSimulation = false;
            // Loads the text and this page's narration now that the page is fully shown.
            this.OnLanguageChanged(PageManager.Instance.languageVersion, true);
        }
        public void OnSceneWillChange(AUScene scene)
        {
            // Stops both audio sources and pauses both simulations before the scene changes.
            _text_audiosource.Stop();
            _ambient_audiosource.Stop();
            _water_effect_left_page.pauseSimulation = true;
            _water_effect_right_page.pauseSimulation = true;
        }
    }
}
