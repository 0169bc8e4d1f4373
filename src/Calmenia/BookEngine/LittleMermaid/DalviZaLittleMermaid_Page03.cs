/*
 * Runs one book page with two views that the page slides between: a rippling-water view (phase 0)
 * and a schooling-fish view (phase 1). The scene keeps two static callbacks and one component
 * callback that drive language, phase and sound changes. Each phase switch tweens the background
 * 768 units sideways over 1.5 seconds, and touches are ignored until the tween ends. Touches then
 * ripple the active page's water effect; in phase 1, finger 0 also steers the boid school.
 * Narration plays first, and once it ends an ambient loop fades in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid {
public class DalviZaLittleMermaid_Page03 : MonoBehaviour, AUBasicAnimListener, AUSceneListener, AUTouchListener {
	private CoroutineManager _coroutine_manager;
	private AUSprite _text_sprite;
	private AudioSource _text_audiosource;
	private AudioSource _ambient_audiosource;
	private GameObject _scene_root;

	/// <summary>
	/// Active view: 0 is the water page and 1 is the fish page. It is set before the slide starts,
	/// so Update and touches treat the incoming page as current once the tween finishes.
	/// </summary>
	private int _phase_index;
	private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();

	private bool _is_text_audio_playing;
	private float _ambient_sound_play_wait;

	/// <summary>
	/// Base offsets for each of the four animated figures. OnPhaseChanged multiplies x and y by the
	/// figure's scale, while ResetCoFish uses them unscaled.
	/// </summary>
	private AUAnimations _co_anim1;
	private GameObject _co_root1;
	private Vector3 _co_init_pos1 = new Vector3(-37, 49, 0);

	private AUAnimations _co_anim2;
	private GameObject _co_root2;
	private Vector3 _co_init_pos2 = new Vector3(-16, 19, 0);

	private AUAnimations _co_anim3;
	private GameObject _co_root3;
	private Vector3 _co_init_pos3 = new Vector3(-32, 21, 0);

	private AUAnimations _co_anim4;
	private GameObject _co_root4;
	private Vector3 _co_init_pos4 = new Vector3(-31, 24, 0);

	public Material _water_effect_material;
	public Texture2D _water_effect_init_height_map;
	public Texture2D _water_effect_mask_texture;
	public AudioClip _water_drip_audioclip;
	public AudioClip _water_drag_audioclip;

	private AUWaterEffect _water_effect_left_page;
	private AUWaterEffect _water_effect_right_page;

	private RenderTexture _left_page_rendertexture;
	private GameObject _left_page_camera;
	
	private RenderTexture _right_page_rendertexture;
	private GameObject _right_page_camera;

	private Color[] _mask_data;

	private BoidSimulator _boid_simulator;
	private GameObject _school_fish_root;
	private List<UnityEngine.Object> _schoolfish_prefabs = new List<UnityEngine.Object>();

	/// <summary>
	/// Each looping figure animation starts at 20 fps over frames 0 to 32.
	/// </summary>
	private void Awake() {
		_coroutine_manager = new CoroutineManager(this);

		_text_sprite = GameObject.Find("_01_pg03_leftpage_bg").GetComponent<AUSprite>();
		_text_audiosource = GameObject.Find("_pg03_text_read").GetComponent<AudioSource>();
		_ambient_audiosource = GetComponent<AudioSource>();

		_co_anim1 = GameObject.Find("_02_pg03_co_anim1").GetComponent<AUAnimations>();
		_co_anim1.frameRate = 20;
		_co_anim1.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 32);
		_co_root1 = GameObject.Find("_02_pg03_co_root1");

		_co_anim2 = GameObject.Find("_02_pg03_co_anim2").GetComponent<AUAnimations>();
		_co_anim2.frameRate = 20;
		_co_anim2.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 32);
		_co_root2 = GameObject.Find("_02_pg03_co_root2");

		_co_anim3 = GameObject.Find("_02_pg03_co_anim3").GetComponent<AUAnimations>();
		_co_anim3.frameRate = 20;
		_co_anim3.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 32);
		_co_root3 = GameObject.Find("_02_pg03_co_root3");

		_co_anim4 = GameObject.Find("_02_pg03_co_anim4").GetComponent<AUAnimations>();
		_co_anim4.frameRate = 20;
		_co_anim4.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 32);
		_co_root4 = GameObject.Find("_02_pg03_co_root4");

		_school_fish_root = GameObject.Find("_10_pg03_schoolfish");

		// The phase and sound hooks are static on LittleMermaidScene, whereas the language hook is
		// set on this object's component. The first language call passes false, so it only sets
		// the text image and starts no narration.
		GetComponent<LittleMermaidScene>().languageChangeFunc = OnLanguageChanged;
		OnLanguageChanged(PageManager.Instance.languageVersion, false);
		LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;
		LittleMermaidScene.soundChangeFunc = OnSoundChanged;

		_phase_animation.duration = 1.5f;
		// Removing the listener before adding it keeps this page registered once, so the
		// end-of-tween callback fires only once.
		_phase_animation.RemoveListener(this);
		_phase_animation.AddListener(this);

		InitWaterEffect();

		string[] prefab_names = {
			"DalviZaLittleMermaid_page03_schoolfish_00_pref",
			"DalviZaLittleMermaid_page03_schoolfish_01_pref",
			"DalviZaLittleMermaid_page03_schoolfish_02_pref",
			"DalviZaLittleMermaid_page03_schoolfish_03_pref"
		};
		// The four prefabs load asynchronously, each with its own CoroutineManager, and they land
		// in the list in the order they finish. The school is built only when the fourth arrives
		// (Count == 4), so _boid_simulator stays null until then.
		for (var i = 0; i < prefab_names.Length; ++i) {
			AUAssetLoader.LoadResources(
				new CoroutineManager(this),
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				prefab_names[i],
				(UnityEngine.Object val) => {
					_schoolfish_prefabs.Add(val);
					if (_schoolfish_prefabs.Count == prefab_names.Length) {
						StartCoroutine(InitSchoolFish());
					}
				}
			);
		}
	}
	/// <summary>
	/// Waits one frame, then builds the boid simulation over a 768x1024 area from the loaded
	/// prefabs. Update and DisturbWater skip the boids while this has not yet run.
	/// </summary>
	private IEnumerator InitSchoolFish() {
		// Fish prefebs are instantiated asynchronously, so we need to wait for a while here.
		yield return null;

		_boid_simulator = new BoidSimulator(
			_school_fish_root,
			new Vector2(768, 1024),
			_schoolfish_prefabs,
			10,
			false,
			false);
	}

	/// <summary>
	/// Both pages get the same setup. A camera renders into a 768x1024 texture with no depth
	/// buffer, using aspect 0.75 (768/1024) so it matches the texture. The water effect's object is
	/// parented at the holder's origin and shows that texture. One simulation step runs, and then
	/// the effect is paused until OnSceneTransitionEnded clears the pause.
	/// </summary>
	private void InitWaterEffect() {
		_left_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
		_left_page_rendertexture.Create();

		_left_page_camera = GameObject.Find("_04_pg03_leftpage_camera");
		_left_page_camera.camera.targetTexture = _left_page_rendertexture;
		_left_page_camera.camera.aspect = 0.75f;

		GameObject left_holder = GameObject.Find("_03_pg03_leftpage_watereffect");
		_water_effect_left_page = new AUWaterEffect(0.15f, 0.1f, 0.5f);
		_water_effect_left_page.effectMaterial = _water_effect_material;
		_water_effect_left_page.waterDripAudioClip = _water_drip_audioclip;
		_water_effect_left_page.waterDragAudioClip = _water_drag_audioclip;
		_water_effect_left_page.initParameters(
			new Vector2(768, 1024),
			1,
			_water_effect_init_height_map);

		GameObject left_watereffect = _water_effect_left_page.effectGameObject;
		left_watereffect.transform.parent = left_holder.transform;
		left_watereffect.transform.localPosition = Vector3.zero;
		left_watereffect.renderer.material.mainTexture = _left_page_rendertexture;

		_water_effect_left_page.update(Time.deltaTime);
		_water_effect_left_page.pauseSimulation = true;


		_right_page_rendertexture = new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
		_right_page_rendertexture.Create();

		_right_page_camera = GameObject.Find("_13_pg03_rightpage_camera");
		_right_page_camera.camera.targetTexture = _right_page_rendertexture;
		_right_page_camera.camera.aspect = 0.75f;

		GameObject right_holder = GameObject.Find("_12_pg03_rightpage_watereffect");
		_water_effect_right_page = new AUWaterEffect(0.6f, 0.3f, 0.5f);
		_water_effect_right_page.effectMaterial = _water_effect_material;
		_water_effect_right_page.waterDripAudioClip = _water_drip_audioclip;
		_water_effect_right_page.waterDragAudioClip = _water_drag_audioclip;
		_water_effect_right_page.initParameters(
			new Vector2(768, 1024),
			1,
			_water_effect_init_height_map);

		GameObject right_watereffect = _water_effect_right_page.effectGameObject;
		right_watereffect.transform.parent = right_holder.transform;
		right_watereffect.transform.localPosition = Vector3.zero;
		right_watereffect.renderer.material.mainTexture = _right_page_rendertexture;

		_water_effect_right_page.update(Time.deltaTime);
		_water_effect_right_page.pauseSimulation = true;
	}

	/// <summary>
	/// Render textures are released only if they still exist, then destroyed. The boid simulator is
	/// torn down only if its prefabs finished loading. The remaining references are cleared
	/// afterwards.
	/// </summary>
	private void OnDestroy() {
		if (_left_page_rendertexture) {
			_left_page_rendertexture.Release();
		}
		UnityEngine.Object.DestroyImmediate(_left_page_rendertexture);
		if (_right_page_rendertexture) {
			_right_page_rendertexture.Release();
		}
		UnityEngine.Object.DestroyImmediate(_right_page_rendertexture);
		
		_water_effect_left_page.tearDown();
		_water_effect_right_page.tearDown();

		_water_effect_left_page = null;
		_water_effect_right_page = null;


		if (_boid_simulator != null) {
			_boid_simulator.tearDown();
			_boid_simulator = null;
		}
		_schoolfish_prefabs.Clear();
		_schoolfish_prefabs = null;
		_coroutine_manager = null;
		_text_sprite = null;
		_text_audiosource = null;
		_ambient_audiosource = null;
		_scene_root = null;
		_phase_animation = null;
		_co_anim1 = null;
		_co_root1 = null;
		_co_anim2 = null;
		_co_root2 = null;
		_co_anim3 = null;
		_co_root3 = null;
		_co_anim4 = null;
		_co_root4 = null;
		_water_effect_material = null;
		_water_effect_init_height_map = null;
		_water_effect_mask_texture = null;
		_water_drip_audioclip = null;
		_water_drag_audioclip = null;
		_left_page_camera = null;
		_right_page_camera = null;
		_school_fish_root = null;
	}

	private void Start() {
	}

	/// <summary>
	/// While the slide tween runs, neither water effect nor the boids advance. Once it ends, only
	/// the active page simulates: the left water in phase 0, or the right water plus boids in phase
	/// 1.
	/// </summary>
	private void Update() {
		if (_phase_animation.isPlaying) {
			_phase_animation.Update();
		}
		else if (_phase_index == 0) {
			_water_effect_left_page.update(Time.deltaTime);
		}
		else if (_phase_index == 1) {
			_water_effect_right_page.update(Time.deltaTime);
			if (_boid_simulator != null) {
				_boid_simulator.updateBoid(Time.deltaTime);
			}
		}

		// While ambient audio plays, its volume rises by 0.01 each frame, so starting from 0.01 it
		// reaches full volume after about 99 frames. Otherwise, while narration is flagged as
		// playing and sound is on, the wait counts down. When it reaches zero, ambient starts
		// quietly and the wait resets to the narration length.
		if (_ambient_audiosource.isPlaying){
			_ambient_audiosource.volume += 0.01f;
		}
		else if (_is_text_audio_playing && PageManager.Instance.isAudioOn) {
			_ambient_sound_play_wait -= Time.deltaTime;
			
			if (_ambient_sound_play_wait <= 0){
				_ambient_audiosource.volume = 0.01f;
				_ambient_audiosource.Play();
				_is_text_audio_playing = false;
				_ambient_sound_play_wait = _text_audiosource.clip.length;
			}
		}
	}

	/// <summary>
	/// Any touch counts as user activity unless the slide tween is running. Boid control follows
	/// only finger 0, mapping start, move and end to gather, move and release.
	/// </summary>
	private void DisturbWater(Vector2 pos, int finger_id, AUVisualEffect.TouchType type) {
		if (_phase_animation.isPlaying) return;

		PageManager.Instance.OnUserActivity();

		if (_phase_index == 0) {
			_water_effect_left_page.disturb(
				pos,
				type);
		}
		else if (_phase_index == 1) {
			_water_effect_right_page.disturb(
				pos,
				type);

			if (finger_id == 0 && _boid_simulator != null) {
				if (type == AUVisualEffect.TouchType.TOUCH_START) {
					_boid_simulator.gatherFishes(pos);
				}
				else if (type == AUVisualEffect.TouchType.TOUCH_MOTION) {
					_boid_simulator.moveFishes(pos);
				}
				else if (type == AUVisualEffect.TouchType.TOUCH_END) {
					_boid_simulator.fishTouchEnd();
				}
			}
		}
	}

	public bool OnLayerTouchBegan(
		AULayer layer, AUTouchEvent evt
	) {
		DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_START);
		return false;
	}

	public bool OnLayerTouchMoved(
		AULayer layer, AUTouchEvent evt
	) {
		DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_MOTION);
		return false;
	}

	public bool OnLayerTouchEnded(
		AULayer layer, AUTouchEvent evt
	) {
		DisturbWater(evt.pos, evt.fingerId, AUVisualEffect.TouchType.TOUCH_END);
		return false;
	}

	public void OnLayerTouchCanceled(
		AULayer layer, AUTouchEvent evt
	) {}

	/// <summary>
	/// Stopping the ambient loop first lets the new narration play alone. Languages other than the
	/// two handled keep the current text image.
	/// </summary>
	public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio) {
		_ambient_audiosource.Stop();

		if (language == PageManager.LanguageVersion.ENGLISH) {
			_text_sprite.SetImage("page03_text");
		} else if (language == PageManager.LanguageVersion.CHINESE) {
			_text_sprite.SetImage("page03_text_chn");
		}

		if (set_audio) {
			PageManager.Instance.SetAudio(
				_coroutine_manager, 
				PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page03"), 
				_text_audiosource,
				delegate{
					// The ambient delay is set to the narration clip length. When sound is off,
					// the narration callback switches straight to ambient instead.
					_ambient_sound_play_wait = _text_audiosource.clip.length;
					_is_text_audio_playing = true;
					if (!PageManager.Instance.isAudioOn) {
						StartPlayAmbientSound();
					}
				});
		}
	}

	/// <summary>
	/// Targets are cleared first so the closure from the previous phase no longer moves objects.
	/// Phase values other than 0 and 1 only clear the targets.
	/// </summary>
	public void OnPhaseChanged(int phase_index) {
		_scene_root = GameObject.Find("Background");
		
		_phase_animation.RemoveAllTargets();
		//switch to schoolfish page
		if (phase_index == 1) {
			// The figure roots move by -val, opposite to the background, plus their scaled base
			// offset, with z pinned to 1. For example, at the tween's end val.x is -768, so with
			// scale 1 the first root sits at x = 768 - 37 = 731, y = 49.
			_phase_animation.AddTarget(delegate(Vector3 val) {
				_scene_root.transform.localPosition = val;
				_co_root1.transform.localPosition = -val + new Vector3(_co_init_pos1.x * _co_anim1.transform.localScale.x, _co_init_pos1.y * _co_anim1.transform.localScale.y, 1);
				_co_root2.transform.localPosition = -val + new Vector3(_co_init_pos2.x * _co_anim2.transform.localScale.x, _co_init_pos2.y * _co_anim2.transform.localScale.y, 1);
				_co_root3.transform.localPosition = -val + new Vector3(_co_init_pos3.x * _co_anim3.transform.localScale.x, _co_init_pos3.y * _co_anim3.transform.localScale.y, 1);
				_co_root4.transform.localPosition = -val + new Vector3(_co_init_pos4.x * _co_anim4.transform.localScale.x, _co_init_pos4.y * _co_anim4.transform.localScale.y, 1);
			});

			_phase_index = phase_index;
			// Only x changes, from 0 to -768, and the background keeps its current z.
			_phase_animation.fromValue = new Vector3(0, 0, _scene_root.transform.localPosition.z);
			_phase_animation.toValue = new Vector3(-768, 0, _scene_root.transform.localPosition.z);
			_phase_animation.Play();
			
			// The figures switch from the looping 0-32 cycle to a single run at 80 fps that starts
			// at frame 32, moving both images and transforms.
			_co_anim1.frameRate = 80;
			_co_anim1.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 32, -1);
			_co_anim1.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 32, -1);

			_co_anim2.frameRate = 80;
			_co_anim2.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 32, -1);
			_co_anim2.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 32, -1);

			_co_anim3.frameRate = 80;
			_co_anim3.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 32, -1);
			_co_anim3.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 32, -1);

			_co_anim4.frameRate = 80;
			_co_anim4.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 32, -1);
			_co_anim4.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 32, -1);
		}
		//switch to water page
		else if (phase_index == 0) {
			_phase_animation.AddTarget(delegate(Vector3 val) {
				_scene_root.transform.localPosition = val; 
			});
			
			_phase_index = phase_index;
			// The reverse slide goes from -768 back to 0 and moves only the background, leaving
			// the figure roots where the fish-page slide put them.
			_phase_animation.fromValue = new Vector3(-768, 0, _scene_root.transform.localPosition.z);
			_phase_animation.toValue = new Vector3(0, 0, _scene_root.transform.localPosition.z);
			_phase_animation.Play();
		}
	}

	/// <summary>
	/// Pausing rather than stopping keeps the narration position, so OnSoundChanged(true) can
	/// resume from the same point. Ambient restarts at 0.01 and Update fades it in.
	/// </summary>
	private void StartPlayAmbientSound(){
		_text_audiosource.Pause();

		_ambient_audiosource.volume = 0.01f;
		_ambient_audiosource.Play();
		_is_text_audio_playing = false;
	}

	/// <summary>
	/// Turning sound off hands over to ambient only if narration was running. Turning it on resumes
	/// narration, pauses ambient and re-arms the countdown, which continues from its remaining
	/// value because the wait is not reset.
	/// </summary>
	public void OnSoundChanged(bool on) {
		if (!on) {
			if (_is_text_audio_playing) {
				StartPlayAmbientSound();
			}
		} else {
			_text_audiosource.Play();

			_ambient_audiosource.Pause();
			_is_text_audio_playing = true;
		}
	}

	/// <summary>
	/// Runs after the slide to the fish page. Transform animations stop, each root and its
	/// animation object return to the unscaled base position with their z kept, and frames 31 to 32
	/// play once.
	/// </summary>
	private IEnumerator ResetCoFish() {
		_co_anim1.StopTransformAnim();
		_co_anim2.StopTransformAnim();
		_co_anim3.StopTransformAnim();
		_co_anim4.StopTransformAnim();
		_co_root1.transform.localPosition = new Vector3(_co_init_pos1.x, _co_init_pos1.y, _co_root1.transform.localPosition.z);
		_co_anim1.transform.localPosition = new Vector3(_co_init_pos1.x, _co_init_pos1.y, _co_anim1.transform.localPosition.z);
		
		_co_root2.transform.localPosition = new Vector3(_co_init_pos2.x, _co_init_pos2.y, _co_root2.transform.localPosition.z);
		_co_anim2.transform.localPosition = new Vector3(_co_init_pos2.x, _co_init_pos2.y, _co_anim2.transform.localPosition.z);
		
		_co_root3.transform.localPosition = new Vector3(_co_init_pos3.x, _co_init_pos3.y, _co_root3.transform.localPosition.z);
		_co_anim3.transform.localPosition = new Vector3(_co_init_pos3.x, _co_init_pos3.y, _co_anim3.transform.localPosition.z);
		
		_co_root4.transform.localPosition = new Vector3(_co_init_pos4.x, _co_init_pos4.y, _co_root4.transform.localPosition.z);
		_co_anim4.transform.localPosition = new Vector3(_co_init_pos4.x, _co_init_pos4.y, _co_anim4.transform.localPosition.z);

		_co_anim1.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 31, 32);
		_co_anim2.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 31, 32);
		_co_anim3.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 31, 32);
		_co_anim4.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 31, 32);

		yield return null;
	}

	/// <summary>
	/// Only the end of the slide tween is handled here. Returning to the water page restores the 20
	/// fps looping figure animation that OnPhaseChanged replaced. Arriving at the fish page resets
	/// the figures instead.
	/// </summary>
	public void OnBasicAnimEnded(AUBasicAnim anim) {
		if (anim == _phase_animation) {
			if (_phase_index == 0) {	
				DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
				DalviZaLittleMermaid_NavigationButton.GetInstance().show();
				_co_anim1.frameRate = 20;
				_co_anim1.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 32);
				_co_anim2.frameRate = 20;
				_co_anim2.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 32);
				_co_anim3.frameRate = 20;
				_co_anim3.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 32);
				_co_anim4.frameRate = 20;
				_co_anim4.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 32);
			} else if (_phase_index == 1) {
				DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
				DalviZaLittleMermaid_NavigationButton.GetInstance().show();
				
				StartCoroutine(ResetCoFish());
			}
		}
	}

	/// <summary>
	/// Leaving the page stops both audio sources and freezes both water simulations, so nothing
	/// runs off-screen.
	/// </summary>
	public void OnSceneWillChange(AUScene scene) {
		_text_audiosource.Stop();
		_ambient_audiosource.Stop();

		_water_effect_left_page.pauseSimulation = true;
		_water_effect_right_page.pauseSimulation = true;
	}

	/// <summary>
	/// Both simulations are unpaused, although Update still advances only the active one. The
	/// language is re-applied with audio, which restarts narration and its ambient countdown.
	/// </summary>
	public void OnSceneTransitionEnded(AUScene scene) {
		_water_effect_left_page.pauseSimulation = false;
		_water_effect_right_page.pauseSimulation = false;

		OnLanguageChanged(PageManager.Instance.languageVersion, true);
	}
}}
