/*
 * Runs a two-page spread that adds an interactive water ripple on each half to the narration,
 * ambient sound and background slide. Each half has a camera rendering into a 768x1024 render
 * texture, which an AUWaterEffect object displays. Touches disturb the effect of the page
 * currently shown. Update steps the slide animation while it plays and otherwise steps only the
 * current page's water simulation. That simulation stays paused until the scene transition ends.
 * Ten petal animations are offset against the slide and reset to their rest positions shortly
 * after arriving on the right page.
 */
using UnityEngine;
using System.Collections;
using Calmenia.BookEngine.LittleMermaid;
using Calmenia;

namespace Calmenia.BookEngine.LittleMermaid
{
	public class DalviZaLittleMermaid_Page13  : MonoBehaviour, AUBasicAnimListener, AUSceneListener, AUTouchListener {
		private CoroutineManager _coroutine_manager;
		
		private AUSprite _text_sprite;
		private AudioSource _text_audiosource;
		private AudioSource _ambient_audiosource;

		private GameObject _scene_root;
		
		private AUBasicAnim<Vector3> _phase_animation = new AUBasicAnim<Vector3>();	// overall phase animation
		private int _phase_index;													// 0 = left page, 1 = right page
		
		private bool _is_text_audio_playing;										// flag
		private float _ambient_sound_play_wait;

		// water effect param
		public Material _water_effect_material = null;
		/// <summary>
		/// These public fields, like the material above, are assigned in the Unity inspector. The
		/// height map feeds both effects' initParameters, the mask texture only the right page.
		/// </summary>
		public Texture2D _water_effect_init_height_map = null;
		public Texture2D _water_effect_mask_texture = null;
		public AudioClip _water_drip_audioclip = null;
		public AudioClip _water_drag_audioclip = null;

		private AUWaterEffect _water_effect_left_page = null;
		private AUWaterEffect _water_effect_right_page = null;
		private RenderTexture _left_page_rendertexture = null;
		private GameObject _left_page_camera = null;
		private RenderTexture _right_page_rendertexture = null;
		private GameObject _right_page_camera = null;

		/// <summary>
		/// Mask pixels, read once in InitWaterEffect and passed with the mask's size to each
		/// right-page disturb call.
		/// </summary>
		private Color[] _mask_data = null;

		// written for fixing co pink petal
		private AUAnimations[] _co_anim = new AUAnimations[10];
		private Vector3[] _co_init_pos = new Vector3[10];
		private GameObject[] _co_root = new GameObject[10];
		
		void Awake()
		{
			_coroutine_manager = new CoroutineManager(this);
            _text_sprite = GameObject.Find("_01_pg13_leftpage_bg").GetComponent<AUSprite>();

			_text_audiosource = GameObject.Find("_pg13_text_read").GetComponent<AudioSource>();
			_ambient_audiosource = GetComponent<AudioSource>();
			
			// Names use 1..5 and are stored at i-1 for pink and i-1+5 for red. For example, the
			// third red petal lands at index 7.
			for (int i = 1; i<6; i++) {
				_co_anim[i-1] = GameObject.Find("_02_pg13_co_pinkpetal"+i.ToString()+"_anim").GetComponent<AUAnimations>();
				// Pink petals loop the 0..1 range and red ones 0..18. OnBasicAnimEnded restarts
				// these same loops after returning to the left page.
				_co_anim[i-1].PlayImageAnimAt(0,AUAnimations.AnimationType.Loop,0,1);
				_co_root[i-1] = GameObject.Find("_02_pg13_co_pinkpetal"+i.ToString()+"_root");	
			}
			for (int i = 1; i<6; i++) {
				_co_anim[i-1+5] = GameObject.Find("_02_pg13_co_redpetal"+i.ToString()+"_anim").GetComponent<AUAnimations>();
				_co_anim[i-1+5].PlayImageAnimAt(0,AUAnimations.AnimationType.Loop,0,18);
				_co_root[i-1+5] = GameObject.Find("_02_pg13_co_redpetal"+i.ToString()+"_root");	
			}
			
			// Rest offsets per petal index. OnPhaseChanged uses them scaled, ResetCoFish unscaled.
			_co_init_pos[0] = new Vector3(59,21.13f,0);
			_co_init_pos[1] = new Vector3(79.04f,20.13f,0);
			_co_init_pos[2] = new Vector3(90.04f,2.13f,0);
			_co_init_pos[3] = new Vector3(70.04f,(-13.87f),0);
			_co_init_pos[4] = new Vector3(52.04f,5.13f,0);
			_co_init_pos[5] = new Vector3(286.25f,(-16.5f),0);
			_co_init_pos[6] = new Vector3(440,-37,0);
			_co_init_pos[7] = new Vector3(370,3.5f,0);
			_co_init_pos[8] = new Vector3(447.5f,23,0);
			_co_init_pos[9] = new Vector3(420,29,0);

			GetComponent<LittleMermaidScene>().languageChangeFunc = OnLanguageChanged;
			OnLanguageChanged(PageManager.Instance.languageVersion, false);

			LittleMermaidScene.phaseChangeFunc = OnPhaseChanged;
			LittleMermaidScene.soundChangeFunc = OnSoundChanged;

			// A 2.5 s slide; Update steps no water simulation until it ends.
			_phase_animation.duration = 2.5f;
			_phase_animation.RemoveListener(this);
			_phase_animation.AddListener(this);

			InitWaterEffect();
		}
		
		private void InitWaterEffect() {
			// init left page
			_left_page_rendertexture =  new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
			_left_page_rendertexture.Create();
			
			_left_page_camera = GameObject.Find("_04_pg13_leftpage_camera");
			// The camera renders into the texture, and the water effect object shows that texture
			// as its main texture.
			_left_page_camera.camera.targetTexture = _left_page_rendertexture;
			_left_page_camera.camera.aspect = 0.75f;
			
			GameObject left_object = GameObject.Find("_03_pg13_leftpage_watereffect");
			
			_water_effect_left_page = new AUWaterEffect(.15f, .1f, 0.5f);
			_water_effect_left_page.effectMaterial = _water_effect_material;
			
			_water_effect_left_page.waterDripAudioClip = _water_drip_audioclip;
			_water_effect_left_page.waterDragAudioClip = _water_drag_audioclip;

			_water_effect_left_page.initParameters(new Vector2(768.0f, 1024.0f), 1.0f, _water_effect_init_height_map, -1);
			
			GameObject obj = _water_effect_left_page.effectGameObject;
			// Parenting at the local origin keeps the effect object placed on its page's node.
			obj.transform.parent = left_object.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.renderer.material.mainTexture = _left_page_rendertexture;
			
			// One step before pausing gives the effect an initial state. OnSceneTransitionEnded
			// unpauses it.
			_water_effect_left_page.update(Time.deltaTime);
			_water_effect_left_page.pauseSimulation = true;
			
			
			// init right page
			_right_page_rendertexture =  new RenderTexture(768, 1024, 0, PageManager.Instance.effectRenderTextureFormat);
			_right_page_rendertexture.Create();

			_right_page_camera = GameObject.Find("_13_pg13_rightpage_camera");
			_right_page_camera.camera.targetTexture = _right_page_rendertexture;
			_right_page_camera.camera.aspect = 0.75f;
			
			GameObject right_object = GameObject.Find("_12_pg13_rightpage_watereffect");

			_water_effect_right_page = new AUWaterEffect(1f, 1f, 0.4f);
			_water_effect_right_page.effectMaterial = _water_effect_material;
			
			_water_effect_right_page.waterDripAudioClip = _water_drip_audioclip;
			_water_effect_right_page.waterDragAudioClip = _water_drag_audioclip;

			_water_effect_right_page.initParameters(new Vector2(768, 1024), 0.3f, _water_effect_init_height_map, -1);

			obj = _water_effect_right_page.effectGameObject;
			obj.transform.parent = right_object.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.renderer.material.mainTexture = _right_page_rendertexture;
			
			// The right page gets the mask both on its material and in disturb calls; the left
			// page gets neither.
			if (_water_effect_mask_texture != null)
				obj.renderer.material.SetTexture("_MaskTex", _water_effect_mask_texture);
			
			_mask_data = _water_effect_mask_texture.GetPixels();

			_water_effect_right_page.update(Time.deltaTime);
			_water_effect_right_page.pauseSimulation = true;
		}
		
		void OnDestroy()
		{
			// destroy render textures
			if (_left_page_rendertexture)
				_left_page_rendertexture.Release();
			// Both render textures were created by this component, so it releases and destroys
			// them before tearing down the water effects.
			DestroyImmediate(_left_page_rendertexture);
			
			if (_right_page_rendertexture)
				_right_page_rendertexture.Release();
			DestroyImmediate(_right_page_rendertexture);
			
			// tear down water effect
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

		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		void Update () 
		{
			// During the slide only the animation advances. Afterwards only the shown page's water
			// steps, so the hidden page's ripples stay frozen.
			if (_phase_animation.isPlaying) {
				_phase_animation.Update();
			}
			else {
				if (_phase_index == 0) {
					_water_effect_left_page.update(Time.deltaTime);
				}
				else if (_phase_index == 1) {
					_water_effect_right_page.update(Time.deltaTime);
				}
			}

			if (_ambient_audiosource.isPlaying) {
				// Same ambient fade and countdown as on the other page: +0.01 volume per frame,
				// started after the narration clip's length.
				_ambient_audiosource.volume += 0.01f;
			}
			else {
				if (_is_text_audio_playing && PageManager.Instance.isAudioOn) {
					_ambient_sound_play_wait -= Time.deltaTime;
					if (_ambient_sound_play_wait <= 0) {
						_ambient_audiosource.volume = 0.01f;
						_ambient_audiosource.Play();
						_is_text_audio_playing = false;
						_ambient_sound_play_wait = _text_audiosource.clip.length;
					}
				}
			}
		}
		
		/// <summary>
		/// Used by touch began and moved. Touches are ignored while the slide plays, and an
		/// accepted touch is reported to PageManager as user activity.
		/// </summary>
		private void DisturbWater(Vector2 pos, AUVisualEffect.TouchType type) {
			if (_phase_animation.isPlaying)
				return;

			PageManager.Instance.OnUserActivity();
			
			if (_phase_index == 0) {
				// The left page passes no mask (null, 0, 0).
				_water_effect_left_page.disturb(pos, type, null, 0, 0);
			}
			else if (_phase_index == 1) {
				_water_effect_right_page.disturb(pos, type, _mask_data, _water_effect_mask_texture.width, _water_effect_mask_texture.height);
			}
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			DisturbWater(evt.pos, AUVisualEffect.TouchType.TOUCH_START);
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			DisturbWater(evt.pos, AUVisualEffect.TouchType.TOUCH_MOTION);
			return false;
		}
		
		/// <summary>
		/// Ending a touch adds no ripple; only start and motion disturb the water.
		/// </summary>
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		}
		
		public void OnLanguageChanged(PageManager.LanguageVersion language, bool set_audio) {
			_ambient_audiosource.Stop();
			
			if (language == PageManager.LanguageVersion.ENGLISH) 
				_text_sprite.SetImage("page13_text");
			else if (language == PageManager.LanguageVersion.CHINESE) 
				_text_sprite.SetImage("page13_text_chn");

			// set audio
			if (set_audio) {
				// Arms the ambient countdown when narration is ready, or switches straight to
				// ambient if audio is off.
				PageManager.Instance.SetAudio(_coroutine_manager, PageManager.Instance.IndexOfPage("DalviZaLittleMermaid_Page13"), _text_audiosource, 
					(AUdio) => {
						_ambient_sound_play_wait = _text_audiosource.clip.length;
						_is_text_audio_playing = true;
						
						if (!PageManager.Instance.isAudioOn)
							StartPlayAmbientSound();
					});
			}
		}
		
		public void OnPhaseChanged(int phase_index) {
			_scene_root = GameObject.Find("Background");
			
			_phase_animation.RemoveAllTargets();
			
			if (phase_index == 1) {	// ---> right page
				_phase_animation.AddTarget( val => { 
					_scene_root.transform.localPosition = val; 
					// Every petal root moves by -val plus its scaled rest offset, with z set to 1.
					// Example: petal 6 at scale 1 and val.x -768 gets x 768 + 440 = 1208 and y
					// -37.
					for (int i = 0; i<10; i++) {
						_co_root[i].transform.localPosition = -val + new Vector3(_co_init_pos[i].x*_co_anim[i].transform.localScale.x,_co_init_pos[i].y*_co_anim[i].transform.localScale.y,1);
					}
				} );
				
				// Set before Play because OnBasicAnimEnded reads it to pick the destination page.
				_phase_index = phase_index;
				
				_phase_animation.fromValue = new Vector3(0, 0, _scene_root.transform.localPosition.z);
				// -1024*0.75 is -768, the same as the render textures' 768-pixel width.
				_phase_animation.toValue = new Vector3(-1024*0.75f, 0, _scene_root.transform.localPosition.z);
				_phase_animation.Play(true);

				// While sliding, pink petals play once from 0 and red ones from 18.
				for (int i=0;i<10;i++) {
					if (i<5) {
						_co_anim[i].PlayImageAnimAt(0,AUAnimations.AnimationType.Once,0,-1);
						_co_anim[i].PlayTransformAnimAt(0,AUAnimations.AnimationType.Once,0,-1);
					} else {
						_co_anim[i].PlayImageAnimAt(0,AUAnimations.AnimationType.Once,18,-1);
						_co_anim[i].PlayTransformAnimAt(0,AUAnimations.AnimationType.Once,18,-1);
					}
				}
			}
			else if (phase_index == 0) {	// ---> left page
				_phase_animation.AddTarget( val => { 
					_scene_root.transform.localPosition = val; 
				} );
				
				_phase_index = phase_index;
				
				_phase_animation.fromValue = new Vector3(-1024*0.75f, 0, _scene_root.transform.localPosition.z);
				_phase_animation.toValue = new Vector3(0, 0, _scene_root.transform.localPosition.z);
				_phase_animation.Play(true);
			}
		}
		
		// ---------------------  AMBIENT EFFECT  --------------------- 
		#region Ambient Effect
		// ------------- method
		private void StartPlayAmbientSound() {
			_text_audiosource.Pause();
			_ambient_audiosource.volume = 0.01f;
			_ambient_audiosource.Play();
			_is_text_audio_playing = false;
		}
		
		public void OnSoundChanged(bool on) {
			if (on) {
				_text_audiosource.Play();
				_ambient_audiosource.Pause();
				_is_text_audio_playing = true;	
			}
			else {
				if (_is_text_audio_playing)
					StartPlayAmbientSound(); 	
			}
		}
		#endregion

		// ---------------------  BasicAnim Delegate --------------------- 
		public void OnBasicAnimEnded(AUBasicAnim anim) {
			if (anim == _phase_animation) {
				if (_phase_index == 0) {
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitLeftPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();

					// Only the image animations are restarted looping here, as in Awake.
					for (int i=0;i<10;i++) {
						if (i<5) {
							_co_anim[i].PlayImageAnimAt(0,AUAnimations.AnimationType.Loop,0,1);
						} else {
							_co_anim[i].PlayImageAnimAt(0,AUAnimations.AnimationType.Loop,0,18);
						}
					}
				}
				else if (_phase_index == 1){
					DalviZaLittleMermaid_NavigationButton.GetInstance().InitRightPageButtons();
					DalviZaLittleMermaid_NavigationButton.GetInstance().show();

					// The petals are reset 0.5 s after arriving on the right page.
					StartCoroutine(ResetCoFish());
				}
			}
		}

		//NOTE: it cannot be used when restore animation
		IEnumerator ResetCoFish()	
		{
			yield return new WaitForSeconds(0.5f);

			for (int i=0;i<10;i++) {
				// Each transform animation is stopped, then the end range is played once: 0..1 for
				// pink petals, 17..18 for red ones.
				_co_anim[i].StopTransformAnim();

				if (i<5) {
					_co_anim[i].PlayTransformAnimAt(0,AUAnimations.AnimationType.Once,0,1);
					_co_anim[i].PlayImageAnimAt(0,AUAnimations.AnimationType.Once,0,1);
				} else {
					_co_anim[i].PlayTransformAnimAt(0,AUAnimations.AnimationType.Once,17,18);
					_co_anim[i].PlayImageAnimAt(0,AUAnimations.AnimationType.Once,17,18);
				}
			}

			// After the frame ends, each root returns to its unscaled rest offset and keeps its
			// current z.
			yield return new WaitForEndOfFrame();
			for (int i=0;i<10;i++) {
				_co_root[i].transform.localPosition = new Vector3(_co_init_pos[i].x,_co_init_pos[i].y,_co_root[i].transform.localPosition.z);
			}
		}
		
		// ---------------------  AUSceneListener Delegate --------------------- 
		#region AUSceneListener Delegate
		public void OnSceneTransitionEnded(AUScene scene) {
			// The water simulations start only after the transition; then narration is queued.
			_water_effect_left_page.pauseSimulation = false;
			_water_effect_right_page.pauseSimulation = false;
			
			OnLanguageChanged(PageManager.Instance.languageVersion, true);
		}
		
		public void OnSceneWillChange(AUScene scene) { 
			_text_audiosource.Stop();
			_ambient_audiosource.Stop();	
			
			// Both simulations are paused before the scene changes, and OnSceneTransitionEnded
			// unpauses them.
			_water_effect_left_page.pauseSimulation = true;
			_water_effect_right_page.pauseSimulation = true;
		}
		#endregion
	}
}
