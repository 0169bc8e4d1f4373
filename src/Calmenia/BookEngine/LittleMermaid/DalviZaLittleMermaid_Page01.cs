/*
 * Runs a two-half page whose Background root slides 768 units over 2.5 seconds between phase 0,
 * the left half, and phase 1, the right half. Each half has a water ripple effect that displays
 * what a camera renders into a texture. After a slide, only the shown half's effect is updated.
 * The right half also moves a fish school through a BoidSimulator, built once all five prefabs
 * have loaded, and shows one random big fish at a time. Phase, sound and language callbacks come
 * from LittleMermaidScene, and narration plays before ambient audio fades in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Calmenia.BookEngine.LittleMermaid;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_Page01 : MonoBehaviour, AUAnimationsListener, AUBasicAnimListener, AUSceneListener, AUTouchListener
	{
		// these is the players that are working through this script
		private CoroutineManager _coroutine_manager;
		private AUSprite _text_sprite;
		private AudioSource _text_audiosource;
		private AudioSource _ambient_audiosource;

		private GameObject _scene_root; // this is used to store the _background game object in the scene that contains all the scene elements
		/// <summary>
		/// Tweens the Background position between the two halves; OnPhaseChanged rebuilds its
		/// targets on every call.
		/// </summary>
		private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();
		/// <summary>
		/// 0 while the left half is shown and 1 for the right. OnPhaseChanged sets it before the
		/// slide starts, so the end-of-slide handler and the fish coroutine see the destination
		/// phase.
		/// </summary>
		private int _phase_index = 0;
		
		private AUAnimations _co_anim;
		private GameObject _co_root;
		/// <summary>
		/// Rest position of the co root. OnBasicAnimEnded restores it unscaled, while
		/// OnPhaseChanged scales its x and y by the co animation's local scale.
		/// </summary>
		private Vector3 _co_init_pos = new Vector3(-108.0f,42.0f,0.0f);
		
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
		
		/// <summary>
		/// Set when narration is loaded or turned back on, and cleared when ambient takes over.
		/// Update only counts down toward ambient while it is set.
		/// </summary>
		private bool _is_text_audio_playing = false;
		private float _ambient_sound_play_wait = -1.0f;
		
		private List<AUAnimations> _big_fishes = new List<AUAnimations>();
		private List<Object> _schoolfish_prefabs = new List<Object>();
		
		private BoidSimulator _boid_simulator;
		
		private GameObject _school_fish_root;
		
		#region AUScene
		// Use this for initialization
		private void Awake() { 
			_coroutine_manager = new CoroutineManager(this);
			_text_sprite = GameObject.Find("_01_pg01_leftpage_bg").GetComponent<AUSprite>();
			_text_audiosource = GameObject.Find("_pg01_text_read").GetComponent<AudioSource>();
			_ambient_audiosource = GetComponent<AudioSource>();
			
			_co_anim = GameObject.Find("_02_pg01_co_anim").GetComponent<AUAnimations>();
			// Plays the image animation range 0 to 18 in a loop while the left half is shown.
			// OnBasicAnimEnded restarts the same loop after sliding back.
			_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 18);
			_co_root = GameObject.Find("_02_pg01_co_root");
			
			_big_fishes.Add(GameObject.Find("_04_pg01_fish1A_right_facing_01").GetComponent<AUAnimations>());
			_big_fishes.Add(GameObject.Find("_05_pg01_fish1A_right_facing_02").GetComponent<AUAnimations>());
			_big_fishes.Add(GameObject.Find("_06_pg01_fish1B_left_facing_01").GetComponent<AUAnimations>());
			_big_fishes.Add(GameObject.Find("_07_pg01_fish1B_left_facing_02").GetComponent<AUAnimations>());
			
			_school_fish_root = GameObject.Find("_08_pg01_schoolfish");
			
			
			
			HideBigFishes();
			
			
			GetComponent<LittleMermaidScene>().languageChangeFunc = new LittleMermaidScene.LanguageChangeFunc(OnLanguageChanged);
			// set_audio is false here, so only the text image is set. Narration is loaded when
			// OnSceneTransitionEnded calls this again with true.
			OnLanguageChanged(PageManager.Instance.languageVersion,false);
			// phaseChangeFunc and soundChangeFunc are static, unlike languageChangeFunc on the
			// component, so whichever page assigned them last receives those calls.
			LittleMermaidScene.phaseChangeFunc = new LittleMermaidScene.PhaseChangeFunc(OnPhaseChanged);
			LittleMermaidScene.soundChangeFunc = new LittleMermaidScene.SoundChangeFunc(OnSoundChanged);
			
			_phase_animation.duration = 2.5f;
			_phase_animation.RemoveListener(this);
			_phase_animation.AddListener(this);
			
			InitWaterEffect();
			
			
			
			
			string[] prefab_names = {
				"DalviZaLittleMermaid_page01_schoolfish_00_pref",
				"DalviZaLittleMermaid_page01_schoolfish_01_pref",
				"DalviZaLittleMermaid_page01_schoolfish_02_pref",
				"DalviZaLittleMermaid_page01_schoolfish_03_pref",
				"DalviZaLittleMermaid_page01_schoolfish_04_pref"
			};
			
			// Each load gets its own CoroutineManager, and its callback appends the loaded object.
			// The school is built only when the count reaches five, so arrival order does not
			// matter. If any load never calls back, the right half shows ripples without fish.
			for (int i=0;i<prefab_names.Length;i++) {
				AUAssetLoader.LoadResources(new CoroutineManager(this), 
				                            	PageManager.Instance.ResourceAssetBundleURL, 
				                            	1, 
				                            	prefab_names[i],
				                            	delegate(Object val) {
					_schoolfish_prefabs.Add(val);
					if (_schoolfish_prefabs.Count == prefab_names.Length) {
						StartCoroutine(InitSchoolFish());
					}
				}
				                           );
			}
			
		}
		
		private IEnumerator InitSchoolFish() {
			yield return null;
			_boid_simulator = new BoidSimulator(
				_school_fish_root,
				new Vector2(768,1024),
				_schoolfish_prefabs,
				10.0f,
				false,
				false
				);
		}
		
		private void InitWaterEffect() {
			
			// left page
			
			_left_page_rendertexture = new RenderTexture(768,1024,0,PageManager.Instance.effectRenderTextureFormat);
			// Each render texture is 768 by 1024 with no depth buffer, matching the 0.75 camera
			// aspect set below and the size passed to initParameters.
			_left_page_rendertexture.Create();
			_left_page_camera = GameObject.Find("_04_pg01_leftpage_camera");
			_left_page_camera.camera.targetTexture = _left_page_rendertexture;
			_left_page_camera.camera.aspect = 768.0f/1024.0f;
			
			GameObject water_effect_go = GameObject.Find("_03_pg01_leftpage_watereffect"); 
			
			_water_effect_left_page = new AUWaterEffect(0.15f,0.1f,0.5f);
			_water_effect_left_page.effectMaterial = _water_effect_material;
			_water_effect_left_page.waterDripAudioClip = _water_drip_audioclip;
			_water_effect_left_page.waterDragAudioClip = _water_drag_audioclip;
			
			_water_effect_left_page.initParameters(new Vector2(768,1024),1, _water_effect_init_height_map, -1.0f);
			GameObject water_effect_left_page = _water_effect_left_page.effectGameObject;
			
			// The effect object sits at the placeholder's local origin, and its material shows
			// what the left camera renders.
			water_effect_left_page.transform.parent = water_effect_go.transform;
			water_effect_left_page.transform.localPosition = Vector3.zero;
			water_effect_left_page.renderer.material.mainTexture = _left_page_rendertexture;	
			
			// One update gives the surface a first state; it then stays paused until
			// OnSceneTransitionEnded.
			_water_effect_left_page.update(Time.deltaTime);
			_water_effect_left_page.pauseSimulation = true;
			
			// right page
			
			_right_page_rendertexture = new RenderTexture(768,1024,0,PageManager.Instance.effectRenderTextureFormat);
			_right_page_rendertexture.Create();
			_right_page_camera = GameObject.Find("_13_pg01_rightpage_camera");
			_right_page_camera.camera.targetTexture = _right_page_rendertexture;
			_right_page_camera.camera.aspect = 768.0f/1024.0f;
			
			GameObject water_effect_go_right_page = GameObject.Find("_12_pg01_rightpage_watereffect"); 
			
			_water_effect_right_page = new AUWaterEffect(0.6f,0.3f,0.5f);
			_water_effect_right_page.effectMaterial = _water_effect_material;
			_water_effect_right_page.waterDripAudioClip = _water_drip_audioclip;
			_water_effect_right_page.waterDragAudioClip = _water_drag_audioclip;
			
			
			_water_effect_right_page.initParameters(new Vector2(768,1024),1, _water_effect_init_height_map, -1.0f);
			GameObject water_effect_right_page = _water_effect_right_page.effectGameObject;
			
			water_effect_right_page.transform.parent = water_effect_go_right_page.transform;
			water_effect_right_page.transform.localPosition = Vector3.zero;
			water_effect_right_page.renderer.material.mainTexture = _right_page_rendertexture;
			
			
			_water_effect_right_page.update(Time.deltaTime);
			_water_effect_right_page.pauseSimulation = true;
		}
		
		private void HideBigFishes() {
			for (int i=0;i<_big_fishes.Count;i++) {
				_big_fishes[i].gameObject.SetActive(false);
			}
		}
		
		private void StopBigFishes() {
			for (int i=0;i<_big_fishes.Count;i++) {
				_big_fishes[i].StopAllAnims();
			}
		}
		
		private void OnDestroy() {
			// Each render texture is released and then destroyed. The water effects and the
			// simulator are torn down next, and the remaining references are cleared.
			if (_left_page_rendertexture) {
				_left_page_rendertexture.Release();
			}
			
			DestroyImmediate(_left_page_rendertexture);
			
			if (_right_page_rendertexture) {
				_right_page_rendertexture.Release();
			}
			
			DestroyImmediate(_right_page_rendertexture);
			
			
			_water_effect_left_page.tearDown();
			_water_effect_right_page.tearDown();
			
			_water_effect_left_page = null;
			_water_effect_right_page = null;
			
			if (_boid_simulator!=null) {
				_boid_simulator.tearDown();
				_boid_simulator = null;
			}
			
			_schoolfish_prefabs.Clear();
			_schoolfish_prefabs = null;
			
			_coroutine_manager = null;
			_text_audiosource = null;
			_ambient_audiosource = null;
			_text_sprite = null;
			_scene_root  = null;
			_phase_animation = null;
			
			_co_anim  = null;
			_co_root  = null;
			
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
		
		void Start() { 
			
		}
		
		// Update is called once per frame
		void Update() {
			// While a slide plays, only the tween advances and water and fish freeze. Afterwards
			// only the shown half's water is simulated, plus the fish school on the right half
			// once it exists.
			if (_phase_animation.isPlaying) {
				_phase_animation.Update();
			} else {
				if (_phase_index==0) {
					_water_effect_left_page.update(Time.deltaTime);
				} else if (_phase_index==1) {
					_water_effect_right_page.update(Time.deltaTime);
					if (_boid_simulator!=null) {
						_boid_simulator.updateBoid(Time.deltaTime);
					}
				}
			}
			
			// fade in ambient
			if (_ambient_audiosource.isPlaying) {
				// Ambient starts at 0.01 and rises by 0.01 per frame, so it reaches 1.0 after 99
				// frames, about 1.65 seconds at 60 frames per second.
				_ambient_audiosource.volume+=0.01f;
			} else {
				if (_is_text_audio_playing) {
					if (PageManager.Instance.isAudioOn) {
						// The countdown only runs while sound is on. Example: with a 12-second
						// narration clip, ambient starts about 12 seconds after the clip is
						// loaded. The flag then clears, which stops the countdown.
						_ambient_sound_play_wait-= Time.deltaTime;
						if (_ambient_sound_play_wait<=0) {
							_ambient_audiosource.volume = 0.01f;
							_ambient_audiosource.Play();
							_is_text_audio_playing = false;
							_ambient_sound_play_wait = _text_audiosource.clip.length;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Touches are ignored during the slide. Only finger 0 steers the fish so other fingers
		/// cannot fight it. On the right page the fish respond only once the boid simulator is built.
		/// </summary>
		private void DisturbWater(Vector2 pos, int finger_id, AUVisualEffect.TouchType type) {
			if (_phase_animation.isPlaying) {
				return;
			}
			
			// Any touch outside a slide counts as user activity, even if it disturbs nothing.
			PageManager.Instance.OnUserActivity();
			if (_phase_index==0) {
				_water_effect_left_page.disturb(pos, type, null, 0, 0);
			} else if (_phase_index==1) {
				_water_effect_right_page.disturb(pos, type, null, 0, 0);
				
				if (finger_id==0 && _boid_simulator!=null) {
					if (type == AUVisualEffect.TouchType.TOUCH_START) {
						_boid_simulator.gatherFishes(pos);	
					} else if (type == AUVisualEffect.TouchType.TOUCH_MOTION) {
						_boid_simulator.moveFishes(pos);
					} else if (type == AUVisualEffect.TouchType.TOUCH_END) {
						_boid_simulator.fishTouchEnd();
					}
				}
			}
		}
		#endregion
		
		#region AUTouchListener implementation
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			DisturbWater(evt.pos,evt.fingerId,AUVisualEffect.TouchType.TOUCH_START);
			return false;
		}

		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			DisturbWater(evt.pos,evt.fingerId,AUVisualEffect.TouchType.TOUCH_MOTION);
			return false;
		}

		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			DisturbWater(evt.pos,evt.fingerId,AUVisualEffect.TouchType.TOUCH_END);
			return false;
		}

		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{

		}
		#endregion
		
		public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio) {
			_ambient_audiosource.Stop();
			if (language == PageManager.LanguageVersion.ENGLISH) {	
				_text_sprite.SetImage("page01_text");
			} else if (language == PageManager.LanguageVersion.CHINESE) {
				_text_sprite.SetImage("page01_text_chn");
			}
			
			if (set_audio) {
				// SetAudio fills the text source for this page's index. The callback arms the
				// ambient countdown with the clip length, and when sound is off it switches
				// straight to ambient.
				PageManager.Instance.SetAudio(_coroutine_manager,
				                              PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page01"),
				                              _text_audiosource,
				                              delegate(Object val) {
					_ambient_sound_play_wait = _text_audiosource.clip.length;
					_is_text_audio_playing = true;
					
					if (!PageManager.Instance.isAudioOn) {
						StartPlayAmbientSound();
					}
					
				}
				                              );
				
			}
			
		}
		
		public void OnPhaseChanged(int phase_index) {
			_scene_root = GameObject.Find("Background");
			
			// Clearing targets first means the tween drives only the delegate for the new
			// direction. A phase other than 0 or 1 leaves no targets, and nothing plays.
			_phase_animation.RemoveAllTargets();
			if (phase_index == 1) {
				_phase_animation.AddTarget(delegate(Vector3 val) {
					_scene_root.transform.localPosition = val;
					// The co root moves opposite to the scene. Example: halfway through, val.x is
					// -384, so with a local x scale of 1 the co root x is 384 - 108 = 276. Its z
					// is always 1.
					_co_root.transform.localPosition = -val + 
						new Vector3(_co_init_pos.x*_co_anim.transform.localScale.x,_co_init_pos.y*_co_anim.transform.localScale.y,1.0f);
				});
				
				_phase_index = phase_index;
				// The slide keeps the current z and runs x from 0 to -768; phase 0 runs it back
				// from -768 to 0.
				_phase_animation.fromValue = new Vector3(0,0,_scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(-768,0,_scene_root.transform.localPosition.z);
				_phase_animation.Play(true);
				_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Once, 18, -1);
				_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 18, -1);

			} else if (phase_index == 0) {
				StopBigFishes();
				_phase_animation.AddTarget(delegate(Vector3 val) {
					_scene_root.transform.localPosition = val;
				});
				_phase_index = phase_index;
				_phase_animation.fromValue = new Vector3(-768,0,_scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(0,0,_scene_root.transform.localPosition.z);
				_phase_animation.Play(true);	
			}
		}
		
		private void StartPlayAmbientSound() {
			// Narration pauses, and ambient restarts at the lowest fade step, which Update then
			// raises each frame.
			_text_audiosource.Pause();
			_ambient_audiosource.volume = 0.01f;
			_ambient_audiosource.Play();
			_is_text_audio_playing = false;			
		}
		
		public void OnSoundChanged(bool on) {
			
			// Turning sound off hands over to ambient only if narration was the active track.
			// Turning it on plays narration, pauses ambient and marks narration as active.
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
		
		private IEnumerator PlayBigFishes() {
			
			HideBigFishes();
			// Waits a random 2 to 4 seconds. The phase is checked after the wait, so sliding back
			// to the left half meanwhile shows no fish.
			float delay = Random.Range(2.0f,4.0f);
			yield return new WaitForSeconds(delay);
			if (_phase_index == 1) {
				// The integer overload of Random.Range excludes its upper bound, so with four fish
				// the index is 0 to 3.
				int cur_fish_index = Random.Range(0,_big_fishes.Count);
				_big_fishes[cur_fish_index].gameObject.SetActive(true);
				_big_fishes[cur_fish_index].PlayDefault(AUAnimations.AnimationType.Once, 0);
			}
		}
		
		#region AUBasicAnimListener implementation
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			// Runs when a slide finishes. The navigation buttons for the shown half appear. On the
			// right half, the co root snaps to its rest position and the big fish cycle begins.
			if (anim == _phase_animation) {
				if (_phase_index == 0) {
					HideBigFishes();
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					_co_anim.PlayImageAnimAt(0, AUAnimations.AnimationType.Loop, 0, 18);
				} else if (_phase_index == 1) {
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();
					
					_co_anim.StopTransformAnim();
					_co_root.transform.localPosition = new Vector3(_co_init_pos.x,_co_init_pos.y,_co_root.transform.localPosition.z);
					_co_anim.PlayTransformAnimAt(0, AUAnimations.AnimationType.Once, 17, 18);
					
					StartCoroutine(PlayBigFishes());
				}
			} 
		}
		#endregion
		
		#region AUAnimationsListener implementation
		public void OnAnimationEnded(AUAnimations anim)
		{
			// Big fish are matched by name, so each finished fish schedules the next one while the
			// right half is shown, which makes a repeating cycle.
			if (anim.name.Contains ("_pg01_fish1") && _phase_index == 1) {
				StartCoroutine(PlayBigFishes());
			}
		}
		#endregion
		
		#region AUSceneListener implementation
		public void OnSceneTransitionEnded(AUScene scene)
		{
			// Both water effects start moving, and narration is loaded, only once the page
			// transition has ended.
			_water_effect_left_page.pauseSimulation = false;
			_water_effect_right_page.pauseSimulation = false;
			
			OnLanguageChanged(PageManager.Instance.languageVersion, true);
		}

		public void OnSceneWillChange(AUScene scene)
		{
			_text_audiosource.Stop();
			_ambient_audiosource.Stop();
			_water_effect_left_page.pauseSimulation = true;
			_water_effect_right_page.pauseSimulation = true;
		}
		#endregion
	}
}
