/*
 * Runs a two-phase storybook page in which a 768-wide left half and right half of the Background
 * object are shown in turn by sliding it between x = 0 and x = -768. Each half has its own water
 * ripple effect, drawn from a camera into a render texture, and touches disturb whichever half is
 * active. On the right half, touches also steer a school of fish built once five prefabs have
 * loaded. Phase and sound changes arrive through static delegates on LittleMermaidScene and start
 * a 1.5 s slide tween. When the tween ends, OnBasicAnimEnded sets up the navigation buttons, the
 * two co animations and the cycle of big fish. Narration and ambient audio hand over to each other
 * in Update, and the water simulations stay paused until the scene transition ends and pause again
 * when the scene is about to change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid
{
/// <summary>
/// Implements the four listener interfaces so the engine can deliver animation-end, tween-end,
/// scene-transition and touch callbacks to this page.
/// </summary>
public class DalviZaLittleMermaid_Page04 : MonoBehaviour, AUAnimationsListener, AUBasicAnimListener, AUSceneListener, AUTouchListener {

    // objects
    private CoroutineManager _coroutine_manager;
    private AUSprite _text_sprite;
    private AudioSource _text_audiosource, _ambient_audiosource;
    private GameObject _scene_root;
    /// <summary>
    /// Its duration is set to 1.5 s in Awake, and its targets are replaced on each phase change;
    /// this object listens for its end.
    /// </summary>
    private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>(); // position

    /// <summary>
    /// Set at the start of a slide, so while the slide runs it already names the destination half;
    /// Update, DisturbWater and OnBasicAnimEnded all branch on it.
    /// </summary>
    private int _phase_index; // 0: left page, 1: right page
    /// <summary>
    /// True from when narration is set up or resumed until ambient sound takes over; Update only
    /// counts down toward ambient while it is set.
    /// </summary>
    private bool _is_text_audio_playing;
    /// <summary>
    /// Seconds left before ambient sound starts, seeded with the narration clip length and counted
    /// down in Update only while ambient is silent, narration is flagged and audio is on.
    /// </summary>
    private float _ambient_sound_play_wait;

    private AUAnimations _co_anim1;
    private GameObject _co_root1;
    /// <summary>
    /// Layout position of the first co root; during the slide to the right page the tween lambda
    /// scales it by the anim's localScale and subtracts the scene position, so at scene x = -300
    /// the root gets x = 300 + (-214 times scale).
    /// </summary>
    private Vector3 _co_init_pos1 = new Vector3(-214.0f, 46.0f, 0.0f);
    private AUAnimations _co_anim2;
    private GameObject _co_root2;
    private Vector3 _co_init_pos2 = new Vector3(-54.0f, 08.0f, 0.0f);

    // Effect
    public Material _water_effect_material;
    /// <summary>
    /// Both water effects start from this same height map.
    /// </summary>
    public Texture2D _water_effect_init_height_map;
    public Texture2D _water_effect_mask_texture;
    public AudioClip _water_drip_audioclip;
    public AudioClip _water_drag_audioclip;

    /// <summary>
    /// One effect per half; they differ only in the first two constructor numbers, 0.15/0.1 here
    /// against 0.6/0.3 on the right.
    /// </summary>
    private AUWaterEffect _water_effect_left_page;
    private AUWaterEffect _water_effect_right_page;

    /// <summary>
    /// Sized 768x1024 to match one half page; the left camera renders into it and the left water
    /// object displays it.
    /// </summary>
    private RenderTexture _left_page_rendertexture;
    private GameObject _left_page_camera;

    private RenderTexture _right_page_rendertexture;
    private GameObject _right_page_camera;

    private Color[] _mask_data;

    // big fish objects
    private List<AUAnimations> _big_fishes = new List<AUAnimations>();

    // school fish objects
    private BoidSimulator _boid_simulator;
    /// <summary>
    /// Filled by asynchronous loader callbacks, so its order is arrival order rather than the order
    /// of the prefab names.
    /// </summary>
    private List<Object> _schoolfish_prefabs = new List<Object>();
    private GameObject _school_fish_root;
    
    // MonoBehaviour functions
    void Awake() {
        // Shared coroutine manager used when narration audio is set up through
        // PageManager.SetAudio.
        _coroutine_manager = new CoroutineManager(this);

        _text_sprite = GameObject.Find("_01_pg04_leftpage_bg").GetComponent<AUSprite>();
        _text_audiosource = GameObject.Find("_pg04_text_read").GetComponent<AudioSource>();
        _ambient_audiosource = gameObject.GetComponent<AudioSource>();
        
        _co_anim1 = GameObject.Find("_02_pg04_co_anim1").GetComponent<AUAnimations>();
        // While the left page is shown, frames 0 to 42 loop at 20 fps; the slide to the right
        // switches to a single play from frame 42 at 30 fps, and returning to the left restores
        // this loop.
        _co_anim1.frameRate = 20.0f;
        _co_anim1.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 42);

        _co_root1 = GameObject.Find("_02_pg04_co_root1");

        _co_anim2 = GameObject.Find("_02_pg04_co_anim2").GetComponent<AUAnimations>();
        _co_anim2.frameRate = 20.0f;
        _co_anim2.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 42);

        _co_root2 = GameObject.Find("_02_pg04_co_root2");

        _school_fish_root = GameObject.Find("_10_pg04_schoolfish");

        // Applies the current language without audio so the text sprite is right at once;
        // narration is only set up later in OnSceneTransitionEnded.
        gameObject.GetComponent<LittleMermaidScene>().languageChangeFunc = OnLanguageChanged;
        OnLanguageChanged(PageManager.Instance.languageVersion, false);
        // These are static fields, so each assignment replaces any earlier handler and the page
        // that ran Awake last receives phase and sound changes.
        LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;
        LittleMermaidScene.soundChangeFunc = OnSoundChanged;

        _phase_animation.duration = 1.5f;
        // Removing first keeps a single registration if this listener was already added.
        _phase_animation.RemoveListener(this);
        _phase_animation.AddListener(this);

        _big_fishes.Add(GameObject.Find("_06_pg04_fish1A_right_facing_01").GetComponent<AUAnimations>());
        _big_fishes.Add(GameObject.Find("_07_pg04_fish1A_right_facing_02").GetComponent<AUAnimations>());
        _big_fishes.Add(GameObject.Find("_08_pg04_fish1B_left_facing_01").GetComponent<AUAnimations>());
        _big_fishes.Add(GameObject.Find("_09_pg04_fish1B_left_facing_02").GetComponent<AUAnimations>());
        // All four big fish start inactive; PlayBigFishes activates only one at a time.
        HideBigFishes();

        // WaterEffect
        InitWaterEffect();

        string[] prefab_names = {
            "DalviZaLittleMermaid_page04_schoolfish_00_pref",
            "DalviZaLittleMermaid_page04_schoolfish_01_pref",
            "DalviZaLittleMermaid_page04_schoolfish_02_pref",
            "DalviZaLittleMermaid_page04_schoolfish_03_pref",
            "DalviZaLittleMermaid_page04_schoolfish_04_pref"
        };
        // Each load gets its own CoroutineManager, and each callback counts arrivals; only when
        // the count reaches five does InitSchoolFish start, so if a load never reports, the
        // simulator stays null and Update and DisturbWater skip it.
        for (int i = 0; i < prefab_names.Length; i++) {
            AUAssetLoader.LoadResources(new CoroutineManager(this), 
                                        PageManager.Instance.ResourceAssetBundleURL, 1, prefab_names[i],
                new System.Action<Object>((val) => {
                    _schoolfish_prefabs.Add(val);
                    if (_schoolfish_prefabs.Count == prefab_names.Length) {
                        StartCoroutine(InitSchoolFish());
                    }

            }));
        }
    }

    private IEnumerator InitSchoolFish() {
        // Waits one frame before building the simulator.
        yield return null;

        // The 768x1024 area matches one half page.
        _boid_simulator = new BoidSimulator(_school_fish_root, 
                                            new Vector2(768.0f, 1024.0f),
                                            _schoolfish_prefabs, 10.0f, true, false);
    }

    private void InitWaterEffect() {
        // Depth 0 creates the texture with no depth buffer.
        _left_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
        _left_page_rendertexture.Create();

        _left_page_camera = GameObject.Find("_04_pg04_leftpage_camera");
        _left_page_camera.camera.targetTexture = _left_page_rendertexture;
        // Gives an aspect of 0.75 so the camera matches the 768x1024 target.
        _left_page_camera.camera.aspect = 768.0f / 1024.0f;

        GameObject left_page_parent_gobj = GameObject.Find("_03_pg04_leftpage_watereffect");

        // set up water effect of the left page
        _water_effect_left_page = new AUWaterEffect(0.15f, 0.1f, 0.5f);
        _water_effect_left_page.effectMaterial = _water_effect_material;
        _water_effect_left_page.waterDripAudioClip = _water_drip_audioclip;
        _water_effect_left_page.waterDragAudioClip = _water_drag_audioclip;
        _water_effect_left_page.initParameters(new Vector2(768.0f, 1024.0f), 
                                               1.0f, _water_effect_init_height_map);

        GameObject left_page_water_gobj = _water_effect_left_page.effectGameObject;
        left_page_water_gobj.transform.parent = left_page_parent_gobj.transform;
        left_page_water_gobj.transform.localPosition = Vector3.zero;

        left_page_water_gobj.renderer.material.mainTexture = _left_page_rendertexture;

        // Steps the simulation once to produce an initial state, then pauses it until
        // OnSceneTransitionEnded.
        _water_effect_left_page.update(Time.deltaTime);
        _water_effect_left_page.pauseSimulation = true;

        _right_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
        _right_page_rendertexture.Create();

        _right_page_camera = GameObject.Find("_13_pg04_rightpage_camera");
        _right_page_camera.camera.targetTexture = _right_page_rendertexture;
        _right_page_camera.camera.aspect = 768.0f / 1024.0f;

        GameObject right_page_parent_gobj = GameObject.Find("_12_pg04_rightpage_watereffect");

        // set up water effect of the right page
        _water_effect_right_page = new AUWaterEffect(0.6f, 0.3f, 0.5f);
        _water_effect_right_page.effectMaterial = _water_effect_material;
        _water_effect_right_page.waterDripAudioClip = _water_drip_audioclip;
        _water_effect_right_page.waterDragAudioClip = _water_drag_audioclip;
        _water_effect_right_page.initParameters(new Vector2(768.0f, 1024.0f), 
                                                1.0f, _water_effect_init_height_map);

        GameObject right_page_water_gobj = _water_effect_right_page.effectGameObject;
        right_page_water_gobj.transform.parent = right_page_parent_gobj.transform;
        right_page_water_gobj.transform.localPosition = Vector3.zero;

        right_page_water_gobj.renderer.material.mainTexture = _right_page_rendertexture;

        _water_effect_right_page.update(Time.deltaTime);
        _water_effect_right_page.pauseSimulation = true;
    }

    /// <summary>
    /// Deactivates the fish objects, whereas StopBigFishes only stops their animations and leaves
    /// them visible.
    /// </summary>
    private void HideBigFishes() {
        for (int i = 0; i < _big_fishes.Count; i++) {
            _big_fishes[i].gameObject.SetActive(false);
        }
    }

    private void StopBigFishes() {
        for (int i = 0; i < _big_fishes.Count; i++) {
            _big_fishes[i].StopAllAnims();
        }
    }

    void OnDestroy() {
        // Frees the texture's GPU memory only if it exists, then destroys the object itself.
        if(_left_page_rendertexture) _left_page_rendertexture.Release();
        DestroyImmediate(_left_page_rendertexture);

        if(_right_page_rendertexture) _right_page_rendertexture.Release();
        DestroyImmediate(_right_page_rendertexture);

        _water_effect_left_page.tearDown();
        _water_effect_right_page.tearDown();
        _water_effect_left_page = null; _water_effect_right_page = null;

        // Null when not all prefabs loaded before destruction.
        if (_boid_simulator != null) {
            _boid_simulator.tearDown();
            _boid_simulator = null;
        }

        _schoolfish_prefabs.Clear();
        _schoolfish_prefabs = null;

        // deallocate memory
        _coroutine_manager = null;
        _text_sprite = null;
        _text_audiosource = null; _ambient_audiosource = null;
        _scene_root = null;
        _phase_animation = null;

        _co_anim1 = null;
        _co_root1 = null;
        _co_anim2 = null;
        _co_root2 = null;

        _big_fishes.Clear();
        _big_fishes = null;

        _water_effect_material = null;
        _water_effect_init_height_map = null;
        _water_effect_mask_texture = null;
        _water_drip_audioclip = null;
        _water_drag_audioclip = null;

        _left_page_camera = null;
        _right_page_camera = null;

        _school_fish_root = null;
    }

    // Use this for initialization
    void Start() {

	}

	// Update is called once per frame
	void Update () {
        // While the slide runs, only the tween advances and both water and fish stand still;
        // otherwise only the active half's water, plus the fish on the right, is stepped.
        if (_phase_animation.isPlaying) {
            _phase_animation.Update();
        } else {
            if (_phase_index == 0) {
                _water_effect_left_page.update(Time.deltaTime);
            } else if (_phase_index == 1) {
                _water_effect_right_page.update(Time.deltaTime);
                if (_boid_simulator != null)
                    _boid_simulator.updateBoid(Time.deltaTime);
            }
        }

        if (_ambient_audiosource.isPlaying) {
            // Fades in by 0.01 per frame, so starting from 0.01 it reaches full volume after 99
            // frames, about 1.65 s at 60 fps.
            _ambient_audiosource.volume += 0.01f;
        } else if (_is_text_audio_playing == true && PageManager.Instance.isAudioOn) {
            _ambient_sound_play_wait -= Time.deltaTime;

            if (_ambient_sound_play_wait <= 0.0f) {
                _ambient_audiosource.volume = 0.01f;
                _ambient_audiosource.Play();
                _is_text_audio_playing = false;
                // Re-seeds the wait with the clip length for the next handover.
                _ambient_sound_play_wait = _text_audiosource.clip.length;
            }
        }
	}

    private void DisturbWater(Vector2 pos, int finger_id, AUVisualEffect.TouchType type) {
        // Touches are ignored during a slide.
        if (_phase_animation.isPlaying) return;
        PageManager.Instance.OnUserActivity();

        if (_phase_index == 0) {
            _water_effect_left_page.disturb(pos, type, null);
        } else if (_phase_index == 1) {
            _water_effect_right_page.disturb(pos, type, null);

            // Only finger 0 steers the fish; other fingers only ripple the water.
            if (finger_id == 0 && _boid_simulator != null) {
                if (type == AUVisualEffect.TouchType.TOUCH_START) {
                    // The boid simulator is built only after all five prefabs have loaded, one
                    // frame later, so until then a touch on the right half only ripples the
                    // water.
                    _boid_simulator.gatherFishes(pos);
                } else if (type == AUVisualEffect.TouchType.TOUCH_MOTION) {
                    _boid_simulator.moveFishes(pos);
                } else if (type == AUVisualEffect.TouchType.TOUCH_END) {
                    _boid_simulator.fishTouchEnd();
                }
            }
        }
    }

    #region EventListener functions
    // AUTouchListener functions
    public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
        DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_START);
        return false;
    }

    public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
        DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_MOTION);
        return false;
    }

    public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
        DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_END);
        return false;
    }

    /// <summary>
    /// Does nothing, so a canceled touch sends no TOUCH_END to the water or the fish.
    /// </summary>
    public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) { }

    // delegate functions
    public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio) {
        // Stops ambient sound before switching; a language other than the two handled leaves the
        // sprite unchanged.
        _ambient_audiosource.Stop();
        
        if (language == PageManager.LanguageVersion.ENGLISH) {
            _text_sprite.SetImage("page04_text");
        } else if (language == PageManager.LanguageVersion.CHINESE) {
            _text_sprite.SetImage("page04_text_chn");
        }

        if (set_audio == true) {
            // Once narration is loaded, the wait is seeded with its length; with audio on, Update
            // then waits that long before starting ambient, and with audio off, ambient starts at
            // once.
            PageManager.Instance.SetAudio(_coroutine_manager, PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page04"), _text_audiosource,
                new System.Action<Object>((val) => {
                    _ambient_sound_play_wait = _text_audiosource.clip.length;
                    _is_text_audio_playing = true;

                    if (PageManager.Instance.isAudioOn == false) {
                        StartPlayAmbientSound();
                    }
                })
            );
        }
    }

    public void OnPhaseChanged(int phase_index) {
        // Looked up again on every phase change.
        _scene_root = GameObject.Find("Background");

        // Clears the previous phase's lambda so only this phase's target runs.
        _phase_animation.RemoveAllTargets();

        if (phase_index == 1) { // Move from Left 768, 0, -768, 0
            _phase_animation.AddTarget(new System.Action<Vector3>((val) => {
                _scene_root.transform.localPosition = val;

                // restore the position in case of scrolling
                _co_root1.transform.localPosition = new Vector3(-val.x + _co_init_pos1.x * _co_anim1.transform.localScale.x,
                                                                -val.y + _co_init_pos1.y * _co_anim1.transform.localScale.y, -val.z + 1.0f);
                _co_root2.transform.localPosition = new Vector3(-val.x + _co_init_pos2.x * _co_anim2.transform.localScale.x,
                                                                -val.y + _co_init_pos2.y * _co_anim2.transform.localScale.y, -val.z + 1.0f);
            }));

            _phase_index = phase_index;

            // The slide always starts from x = 0 regardless of where the root currently is, and it
            // keeps the current z.
            _phase_animation.fromValue = new Vector3(0.0f, 0.0f, _scene_root.transform.localPosition.z);
            _phase_animation.toValue = new Vector3(-768.0f, 0.0f, _scene_root.transform.localPosition.z);
            _phase_animation.Play(true);

            // octopus 
            _co_anim1.frameRate = 30.0f;
            // Both image and transform animations play once from frame 42 at 30 fps.
            _co_anim1.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 42, -1);
            _co_anim1.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 42, -1);

            _co_anim2.frameRate = 30.0f;
            _co_anim2.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 42, -1);
            _co_anim2.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 42, -1);

        } else if (phase_index == 0) {
            // Stops the big fish at the start of the leftward slide; they are hidden only when the
            // slide ends.
            StopBigFishes();

            _phase_animation.AddTarget(new System.Action<Vector3>((val) => {
                _scene_root.transform.localPosition = val;
            }));

            _phase_index = phase_index;

            // Slides back from x = -768 to 0 with no co root correction, since only the scene root
            // is moved.
            _phase_animation.fromValue = new Vector3(-768.0f, 0.0f, _scene_root.transform.localPosition.z);
            _phase_animation.toValue = new Vector3(0.0f, 0.0f, _scene_root.transform.localPosition.z);
            _phase_animation.Play(true);
        }
    }

    /// <summary>
    /// Pauses narration rather than stopping it, so it can resume, and starts ambient quietly so
    /// Update fades it in.
    /// </summary>
    private void StartPlayAmbientSound() {
        _text_audiosource.Pause();
        _ambient_audiosource.volume = 0.01f;
        _ambient_audiosource.Play();
        _is_text_audio_playing = false;
    }

    /// <summary>
    /// Turning sound off only hands over if narration was flagged; turning it on resumes narration
    /// and re-flags it without resetting the wait, so Update continues the earlier countdown.
    /// </summary>
    public void OnSoundChanged(bool on) {
        if (on == false) {
            if (_is_text_audio_playing == true) {
                StartPlayAmbientSound();
            }
        } else {
            _text_audiosource.Play();
            _ambient_audiosource.Pause();
            _is_text_audio_playing = true;
        }
    }

    // AUBasicAnimListener functions
    public void OnBasicAnimEnded(AUBasicAnim anim) {
        // Reacts only to the slide tween.
        if (anim == _phase_animation) {
            if (_phase_index == 0) {
                // Back on the left: hides the fish, shows the left-page buttons and restarts the
                // 20 fps co loops.
                HideBigFishes();

                DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
                DalviZaLittleMermaid_NavigationButton.GetInstance().show();

                _co_anim1.frameRate = 20.0f;
                _co_anim1.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 42);

                _co_anim2.frameRate = 20.0f;
                _co_anim2.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 42);
            } else if (_phase_index == 1) {
                DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
                DalviZaLittleMermaid_NavigationButton.GetInstance().show();
                // ResetCoFish and the big fish cycle run on their own schedules.
                StartCoroutine(ResetCoFish());

                StartCoroutine(PlayBigFishes());
            }
        } 
    }

    /// <summary>
    /// Hides all fish, waits a random 2 to 4 s, then, only if still on the right page, shows one
    /// random fish, index 0 to 3, and plays it once; OnAnimationEnded restarts this cycle.
    /// </summary>
    private IEnumerator PlayBigFishes() {
        HideBigFishes();

        float delay = Random.Range(2.0f, 4.0f);
        yield return new WaitForSeconds(delay);

        if (_phase_index == 1) {
            int cur_fish_index = Random.Range(0, _big_fishes.Count);
            _big_fishes[cur_fish_index].gameObject.SetActive(true);
            _big_fishes[cur_fish_index].PlayDefault(AUAnimations.AnimationType.Once);
        }
    }

    private IEnumerator ResetCoFish() {
        // Waits 1.5 s before resetting the co transforms to frames 41 to 42.
        yield return new WaitForSeconds(1.5f);

        // octopus
        _co_anim1.StopTransformAnim();
        _co_anim1.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 41, 42);

        _co_anim2.StopTransformAnim();
        _co_anim2.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 41, 42);

        // Waits until the end of the frame, then puts both roots back at their layout x and y,
        // keeping z.
        yield return new WaitForEndOfFrame();
        _co_root1.transform.localPosition = new Vector3(_co_init_pos1.x, _co_init_pos1.y, _co_root1.transform.localPosition.z);
        _co_root2.transform.localPosition = new Vector3(_co_init_pos2.x, _co_init_pos2.y, _co_root2.transform.localPosition.z);
    }

    // AUAnimationsListener functions
    public void OnAnimationEnded(AUAnimations anim) {
        // Fish
        if (anim.name.Contains("_pg04_fish1") && _phase_index == 1) {
            // A finished big fish starts the next random delay, but only while the right page is
            // shown.
            StartCoroutine(PlayBigFishes());
        }

    }

    /// <summary>
    /// Unpauses both simulations and applies the language again with audio, which sets up
    /// narration.
    /// </summary>
    public void OnSceneTransitionEnded(AUScene scene) {
        _water_effect_left_page.pauseSimulation = false;
        _water_effect_right_page.pauseSimulation = false;

        OnLanguageChanged(PageManager.Instance.languageVersion, true);
    }

    /// <summary>
    /// Stops both sounds and pauses the water before the scene changes.
    /// </summary>
    public void OnSceneWillChange(AUScene scene) {
        _text_audiosource.Stop();
        _ambient_audiosource.Stop();

        _water_effect_left_page.pauseSimulation = true;
        _water_effect_right_page.pauseSimulation = true;
    }
    #endregion
}
}
