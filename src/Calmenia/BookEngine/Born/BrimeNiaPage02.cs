/*
 * Runs one interactive storybook page. A page controller wires scene layers, audio and touch
 * responses, and a companion component turns the user's loaded image into a face made of star
 * sprites that fly into place. The page's Awake routes a perspective camera into a render texture
 * shown on the rain layer and prepares a text fade. Start loads the narration audio and runs the
 * incremental displayer. Meanwhile the face component loads star prefabs and the user image, then
 * tints, blurs and reads back that image, packs particle shapes from it and spawns one star per
 * kept shape over several frames. A touch on the background sets the face's IsPlaying flag, which
 * lets its LateUpdate move the stars toward their targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{	
    /// <summary>
    /// Receives touch and animation-end callbacks for its layers. It swaps between two umbrella
    /// layers: layer 2 loops while idle, and layer 1 is shown only while the man's animation plays.
    /// </summary>
    public class BrimeNiaPage02 : MonoBehaviour, AUAnimationsListener, AUTouchListener 
	{
		public AudioSource name_audio_source;
		public AudioSource reader_audio_source;
		public AudioSource whisperer_audio_source;
		public AudioSource background_audio_source;
		private AULayer _moon;
		private AUAnimations _moon_glow_anim;
		private AUAnimations _manAnim;
		private AUAnimations _umbrellaAnim1;
		private AUAnimations _umbrellaAnim2;
		private AULayer _umbrellaLayer1;
		private AULayer _umbrellaLayer2;
		private AULayer _backgroundLayer;
		private AULayer _catTailLayer;
		private AULayer _catLayer;
		private AULayer _frogLayer;
		
		public AudioSource _man_audio_source;
		/// <summary>
		/// Face component found in Awake; its m_duration also sets the length of the text fade.
		/// </summary>
		private BrimeNiaPage02_FaceTexture _face_texture_script;		
		/// <summary>
		/// Fades the page text from full to 0.1 opacity; it is driven by Update and started from
		/// OnLayerTouchBegan.
		/// </summary>
		private AUBasicAnim<float> _textFadeAnim = new AUBasicAnim<float>();
		private AUTextFxManager _text_fx_manager;

		private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();

		// perspective
		private GameObject _rain_camera;
		private GameObject _rain_layer;
		private GameObject _rain_particle, _rain_particle_near;
		/// <summary>
		/// Target of the perspective camera and texture of the rain layer's material; it is
		/// released in OnDestroy.
		/// </summary>
		private RenderTexture _perspCamRenderTexture;
		private GameObject _perspectiveCam;

        public BrimeNiaPage02()
        {
        }

		/// <summary>
		/// Builds five displayer elements keyed by object-name fragments; Start passes the result
		/// to BornIncrementalDisplayer.Display as a coroutine.
		/// </summary>
		private void CreateDisplayer() {
			List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> ele_list = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
			
			ele_list.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] {
					"StarBgStar"
			},1f, false, AUAnimations.AnimationType.Loop, "Background"));
			
			ele_list.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] {
					"_text"
			},1f, false, AUAnimations.AnimationType.Loop, "Background"));
			
			ele_list.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] {
					"_tree_"
			},1f, true, AUAnimations.AnimationType.Loop, "Background"));
			
			ele_list.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] {
					"_181_pg02_umbrella_001"
			},1f, true, AUAnimations.AnimationType.Loop, "Background"));
			
			ele_list.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] {
					"_Perspective_"
			},1f, false, AUAnimations.AnimationType.Loop, "Background"));
			
			_displayer = BornIncrementalDisplayer.CreateDisplayer(ele_list);
		}
		
		private void Awake()
		{	
			// The texture is 1366x768 with no depth buffer and ARGB1555. It is cleared to fully
			// transparent white so the rain layer shows nothing until the camera renders.
			_perspCamRenderTexture = new RenderTexture(1366, 768, 0, RenderTextureFormat.ARGB1555);			
			
			_perspCamRenderTexture.Create();
			// The previously active target is saved and restored so the clear does not redirect
			// later rendering.
			RenderTexture oldRT = RenderTexture.active;
			RenderTexture.active = _perspCamRenderTexture;
			GL.Clear(true, true, new Color(1f, 1f, 1f, 0f));
			RenderTexture.active = oldRT;
			_perspectiveCam = GameObject.Find("Main Camera_persp");
			_perspectiveCam.camera.targetTexture = _perspCamRenderTexture;
			
			_moon = GameObject.Find("_183_pg02_moon").GetComponent<AULayer>();
			_moon_glow_anim = GameObject.Find("_182_pg02_moon_glow").GetComponent<AUAnimations>();
			_manAnim = GameObject.Find("_179_pg02_man_001").GetComponent<AUAnimations>();
			_umbrellaAnim1 = GameObject.Find("_180_pg02_umbrella_001").GetComponent<AUAnimations>();
			_umbrellaAnim2 = GameObject.Find("_181_pg02_umbrella_001").GetComponent<AUAnimations>();
			_umbrellaLayer1 = GameObject.Find("_180_pg02_umbrella_001").GetComponent<AULayer>();
			_umbrellaLayer2 = GameObject.Find("_181_pg02_umbrella_001").GetComponent<AULayer>();
			_catLayer = GameObject.Find("_176_pg02_cat_ul").GetComponent<AULayer>();
			_catTailLayer = GameObject.Find("_177_pg02_cat_001").GetComponent<AULayer>();
			_frogLayer = GameObject.Find("_175_pg02_frog_001").GetComponent<AULayer>();	
			
			_backgroundLayer = GameObject.Find("_1_pg02_bg").GetComponent<AULayer>();
			
			_face_texture_script = (BrimeNiaPage02_FaceTexture)GameObject.Find("_1_pg02_star_face").GetComponent(typeof(BrimeNiaPage02_FaceTexture));
			
			// fade the text
			_textFadeAnim.AddTarget(val => {
				_text_fx_manager.SetTextOpacity(val);
			});
			
			// Matching the face duration means the text dims over the same span as the longest
			// star flight, since star lifetimes are drawn from 1 up to m_duration.
			_textFadeAnim.duration = _face_texture_script.m_duration;
			_textFadeAnim.easingFunc = AUBasicAnim.EaseInOut;
			_textFadeAnim.fromValue = 1f;
			_textFadeAnim.toValue = 0.1f;
			
			// Perspective
			_rain_camera = GameObject.Find("Main Camera_persp");
			_rain_layer = GameObject.Find("_185_pg02_Perspective_layer");
			_rain_particle = GameObject.Find("pg02_Rain");
			_rain_particle_near = GameObject.Find("pg02_Rain_near");
			// The rain layer displays whatever the perspective camera renders into the shared
			// texture.
			_rain_layer.renderer.material.mainTexture = _perspCamRenderTexture;
			
			if (PersonalizationData.Instance.IsMusicEnabled) background_audio_source.Play();
		}
		
		private void Start() {
			_text_fx_manager = (AUTextFxManager) GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
			
			// Page index 2 selects this page's narration. When the audio arrives, the callback
			// hands it to the text effects manager and plays effect 0.
			bool ret = PersonalizationData.Instance.LoadReaderAudio(2, reader_audio_source, (val) => {
				_text_fx_manager.LoadAudio(0, false, val);			
				_text_fx_manager.PlayEffect(0, 0.5f, 1f);
			});
			
			whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
			PersonalizationData.Instance.LoadWhispererAudio(2, whisperer_audio_source);
			
			// Idle state: the static umbrella is hidden and the looping one is shown, the same
			// state that OnAnimationEnded restores.
			_umbrellaLayer1.GetComponent<Renderer>().enabled = false;
			_umbrellaLayer2.GetComponent<Renderer>().enabled = true;
			
			_umbrellaAnim2.PlayDefault(AUAnimations.AnimationType.Loop);
			
			CreateDisplayer();			
			StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
		}
		
		private void Update()
		{
			// While the transition component reports disabled, the text fade stops advancing and
			// holds its current opacity.
			if (GetComponent<BrimeNiaPageTransition>().disabled) return;
			
			_textFadeAnim.Update();
		}
		
		#region AUTouchListener implementation
        /// <summary>
        /// Handles three cases. The background layer starts the star face. The moon starts the glow
        /// and whisper. Any other layer, including the cat and frog layers, plays the man and
        /// umbrella if the man is idle.
        /// </summary>
        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
			if (layer == _backgroundLayer) {
				// IsPlayable is false until every star has been spawned, so early taps on the
				// background do nothing.
				if( _face_texture_script.IsPlayable() ) {
					
					// The fade plays only once: after the first tap IsPlaying stays true, and
					// after the fly-in IsAnimationDone is true.
					if( !_face_texture_script.IsPlaying && !_face_texture_script.IsAnimationDone ) {
						_textFadeAnim.Play(true);		
					}
					
					_face_texture_script.IsPlaying = true;
				}
			} else if (layer == _moon) {
				// Checking the glow first stops repeated taps from restarting the audio or
				// stacking stop coroutines.
				if (!_moon_glow_anim.isPlayingAnim) {
					whisperer_audio_source.Play();
					PlayMoonAnim();
					StartCoroutine(StopMoonAnim());
				}
			} else {
				if (!_manAnim.isPlayingAnim) {
					// Shows the non-looping umbrella for the man's animation; OnAnimationEnded
					// switches back when _umbrellaAnim1 ends.
					_umbrellaLayer1.GetComponent<Renderer>().enabled = true;
					_umbrellaLayer2.GetComponent<Renderer>().enabled = false;
			
					_manAnim.PlayDefault();
					_umbrellaAnim1.PlayDefault();
					_man_audio_source.Play();
				}
			}
			return false;
        }

        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
			return false;
        }

        /// <summary>
        /// Cat and frog loops start on touch end, not touch begin. A tap on either therefore also
        /// reaches the else branch of OnLayerTouchBegan and can start the man.
        /// </summary>
        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
			if (layer == _catLayer || layer == _catTailLayer) {
				// The loop is taken from the tail layer even when the body layer was tapped, so
				// both layers trigger the same animation.
				AUAnimations eyeBlink = _catTailLayer.GetComponent<AUAnimations>();
				if (!eyeBlink.isPlayingAnim) {
					eyeBlink.PlayDefault(AUAnimations.AnimationType.Loop);
				}
			} else if( layer == _frogLayer ) {
				AUAnimations loop_anim = _frogLayer.GetComponent<AUAnimations> ();
				if ( !loop_anim.isPlayingAnim ) {
					loop_anim.PlayDefault ( AUAnimations.AnimationType.Loop );
				}
			}
			return false;
        }

        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
        }
		
		public void OnAnimationEnded(AUAnimations anim) {
			if (anim == _umbrellaAnim1) {
				_umbrellaLayer1.GetComponent<Renderer>().enabled = false;
				_umbrellaLayer2.GetComponent<Renderer>().enabled = true;
			
				_umbrellaAnim2.PlayDefault(AUAnimations.AnimationType.Loop);
			}
		}
		
		private void PlayMoonAnim() {
			_moon_glow_anim.gameObject.renderer.enabled = true;
			_moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
		}
		
		/// <summary>
		/// Waits one full whisper clip length, then stops the glow loop and hides it, so the glow
		/// lasts exactly as long as the whisper audio.
		/// </summary>
		private IEnumerator StopMoonAnim() {
			yield return new WaitForSeconds(whisperer_audio_source.clip.length);
			
			_moon_glow_anim.StopAllAnims();
			_moon_glow_anim.gameObject.renderer.enabled = false;
		}
		#endregion
		
		private void OnDestroy() {
			// The texture is created in Awake, so it is released and destroyed here along with the
			// page.
			_perspCamRenderTexture.Release();
			DestroyImmediate(_perspCamRenderTexture);
		}
    }		
	
    /// <summary>
    /// Builds the star face from the user image and animates it. The stars are held in parallel
    /// collections indexed by shape: m_pack_shapes, m_star_gameobjects, m_star_layers and
    /// m_is_star_in_position.
    /// </summary>
    public class BrimeNiaPage02_FaceTexture : MonoBehaviour 
	{
		/// <summary>
		/// Number of star prefab variants, named with two-digit indices 01 through 10.
		/// </summary>
		private const int m_NUM_STAR_TYPES = 10;
		public Texture2D m_input_texture;
		public string m_footprint_file_name;
		public Vector3 m_position_offset = new Vector3(0.0f, 0.0f, 0.0f);
		/// <summary>
		/// Upper bound of random star flight times in seconds; the page also uses it as its text
		/// fade duration.
		/// </summary>
		public float m_duration = 2.0f;

		/// <summary>
		/// Static blur material, created on demand by CreateMaterial. After OnDestroy destroys it,
		/// Unity's null check treats the reference as missing, so the next CreateMaterial call
		/// rebuilds it.
		/// </summary>
		private static Material m_gauss_blur_material;
		private ParticlePack m_particle_pack_script;						
		private ParticleSystem.Particle[] m_particles;
		private CoroutineManager m_coroutineManager;

		private List<ParticlePack.shape> m_pack_shapes = new List<ParticlePack.shape>();
		private List<UnityEngine.Object> m_star_prefabs = new List<UnityEngine.Object>();
		private List<GameObject> m_star_gameobjects = new List<GameObject>();
						
		private GameObject m_particle_face_root_node;

		private bool m_is_particle_playing = false;
		private Texture2D m_face_texture;

		private AULayer[] m_star_layers;
		/// <summary>
		/// Per-star settled flags; LateUpdate skips moving a star once its flag is set.
		/// </summary>
		private bool[] m_is_star_in_position;
		private bool m_is_particle_animation_done = false;

		/// <summary>
		/// True after a LateUpdate pass in which every star was already settled.
		/// </summary>
		public bool IsAnimationDone { 
			get{ return m_is_particle_animation_done; } 
		}

		public bool IsPlaying {
			get{ return m_is_particle_playing; }
			set{ m_is_particle_playing = value; }
		}

        static void CreateMaterial() {
			if (!m_gauss_blur_material) {
				m_gauss_blur_material = new Material(Shader.Find ("BrimeNia/GaussBlurShader"));
			}
		}

		/// <summary>
		/// Processes the image in stages and yields a frame between them to spread the cost. It
		/// tints and blurs into a temporary RGB565 target, reads that back into a CPU texture,
		/// packs particle shapes from it and then starts InitParticles.
		/// </summary>
		IEnumerator InitFaceTextureHandler() {
			Debug.Log("m_input_texture: " + m_input_texture.width + ", " + m_input_texture.height);
			RenderTexture m_oldRT = RenderTexture.active;
			CreateMaterial();
			
			RenderTexture m_renderTexture = new RenderTexture(m_input_texture.width, m_input_texture.height, 0, RenderTextureFormat.RGB565);
			m_renderTexture.Create();
			RenderTexture.active = m_renderTexture;
			GL.Clear(true, true, new Color(1f, 1f, 1f, 0f));
			
			yield return null;
			CreateFaceTexture(m_input_texture, m_renderTexture);
			yield return null;
			
			// Reactivates the target before ReadPixels, since ReadPixels copies from the active
			// render texture and the blur's Blit calls may have changed it.
			RenderTexture.active = m_renderTexture;
			m_face_texture = new Texture2D(m_renderTexture.width, m_renderTexture.height, TextureFormat.RGB24, false);		// configure texture format
			m_face_texture.ReadPixels(new Rect(0f, 0f, m_renderTexture.width, m_renderTexture.height), 0, 0);
			m_face_texture.Apply();
			
			// end of texture2d processing
			if (m_oldRT == m_renderTexture) {
				RenderTexture.active = null;
			} else {
				RenderTexture.active = m_oldRT;
			}
			
			m_renderTexture.Release();
			Destroy (m_renderTexture);
			
			yield return null;
			
			// particle information
			m_particle_pack_script = (ParticlePack)GetComponent(typeof(ParticlePack));
			// ParticlePack receives the face texture; its PackShapes positions are treated below
			// as pixel coordinates in that texture.
			m_particle_pack_script.StartParticlePackingFromTexture(m_face_texture, true);
			m_pack_shapes = m_particle_pack_script.PackShapes;
			
			yield return null;
			
            StartCoroutine(InitParticles(m_position_offset));
        }

		IEnumerator InitFaceTexture() {
			// Loads the user image file; the callback stores it and starts the processing
			// coroutine.
			yield return StartCoroutine(PersonalizationData.Instance.loadImageWithCallback(PersonalizationData.Instance.UserImageFilepath, val => {
				m_input_texture = (Texture2D)val;
				StartCoroutine(InitFaceTextureHandler());
			}));
		}
		
		void Awake () {
			m_coroutineManager = new CoroutineManager(this);
			// Requests ten prefabs. For example, i = 1 gives "BrimeNiaStarBgStar01Prefab". Each
			// loaded object is appended to m_star_prefabs in arrival order.
			for (int i = 1; i <= m_NUM_STAR_TYPES; i++) {
				
				string resource_str = "BrimeNiaStarBgStar" + i.ToString("00") + "Prefab";
				AUAssetLoader.LoadResources (m_coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, resource_str, delegate(UnityEngine.Object loaded_resource) {
					
					m_star_prefabs.Add (loaded_resource);
				});				
			}
			
			m_particle_face_root_node = GameObject.Find("_1_pg02_star_face");
		
			StartCoroutine(InitFaceTexture());
		}

		/// <summary>
		/// Returns a uniformly random point within the rectangle bound.
		/// </summary>
		Vector2 RandomPositionOutsideRegion(Rect bound, float rotation, Vector3 pos) {			
            return new Vector2(UnityEngine.Random.Range(bound.xMin, bound.xMax), UnityEngine.Random.Range(bound.yMin, bound.yMax));
		}
		
		/// <summary>
		/// Filters the packed shapes by distance from the image centre, then spawns one star sprite
		/// per kept shape at a random scattered start position. It yields every fifth star.
		/// </summary>
		IEnumerator InitParticles(Vector3 offset) {	
			m_star_gameobjects.Clear();
		
	        Debug.Log("InitParticles: " + m_pack_shapes.Count);
			
	        // Start positions are drawn from x in -400 to 1766 and y in -400 to 1168, a band wider
	        // than a 1366x768 screen.
	        Rect bound = new Rect(-400, -400, 2166, 1568);
			Color white_color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			List<ParticlePack.shape> valid_shapes = new List<ParticlePack.shape>();
			List<float> opacities = new List<float>();
			for (int i = 0; i < m_pack_shapes.Count; i++) {
				ParticlePack.shape one_particle = m_pack_shapes[i];
				
				float norm_x = one_particle.m_position.x / m_input_texture.width;
				float norm_y = one_particle.m_position.y / m_input_texture.height;
				// Distance from the centre in normalised coordinates, scaled so 1 is the edge
				// midpoint.
				float dist = (Mathf.Sqrt((norm_x-0.5f) * (norm_x-0.5f) + (norm_y-0.5f) * (norm_y-0.5f))) / 0.5f;
				// Opacity falls with the cube of that distance. A shape at (0.75, 0.5) has dist
				// 0.5 and opacity 0.875. A corner has dist about 1.414, clamped to 0.
				float opacity = Mathf.Max(0f, 1f - dist * dist * dist);
				
				// Only shapes brighter than 0.1 are kept, meaning dist under about 0.965.
				// opacities stays index-aligned with valid_shapes.
				if (opacity > 0.1f) {
					valid_shapes.Add(one_particle);
					opacities.Add(opacity);
				}
			}
			yield return null;
			
			m_pack_shapes.Clear();
			// The filtered list replaces the shapes before any star exists, so star i always
			// matches shape i.
			m_pack_shapes = valid_shapes;
			
			Debug.Log("valid particles: " + m_pack_shapes.Count);
			m_star_layers = new AULayer[m_pack_shapes.Count];
			m_is_star_in_position = new bool[m_pack_shapes.Count];
			
			for (int i = 0; i < m_pack_shapes.Count; i++) {
				m_is_star_in_position[i] = false;
				
				// Integer Range excludes the upper bound, so the pick is any index currently in
				// m_star_prefabs.
				int prefab_index = UnityEngine.Random.Range (0, m_star_prefabs.Count);
	           	GameObject one_star = (GameObject)Instantiate(m_star_prefabs[prefab_index]);
				ParticlePack.shape one_particle = m_pack_shapes[i];
				
				// The target colour is sampled from the processed face texture at the shape's
				// pixel, with alpha set to the star's opacity.
				Color new_color = m_face_texture.GetPixel((int)one_particle.m_position.x, (int)one_particle.m_position.y);
				new_color.a = opacities[i];
	            // Stars start white at their opacity; LateUpdate blends them toward the sampled
	            // colour as they arrive.
	            one_particle.m_start_color = white_color;
				one_particle.m_start_color.a = opacities[i];

				one_particle.m_color = new_color;
	            one_particle.m_position += offset;
	            one_star.renderer.material.shader = Shader.Find ("BrimeNia/Alpha Blended with Color");
	            one_star.renderer.material.color = one_particle.m_start_color;

	            Vector2 rand_pos = RandomPositionOutsideRegion(bound, 0.0f, one_particle.m_position);
	            one_particle.m_init_position = new Vector3(rand_pos.x, rand_pos.y, one_particle.m_position.z);
	            // Flight time is random in 1 to m_duration seconds, 1 to 2 by default;
	            // m_startlifetime keeps the full span for the easing in LateUpdate.
	            one_particle.m_lifetime = one_particle.m_startlifetime = UnityEngine.Random.Range(1.0f, m_duration );
	            one_star.transform.parent = m_particle_face_root_node.transform;
		
		        AULayer one_star_layer = one_star.GetComponent<AULayer>();
				one_star_layer.manualZ = true;
				
	            one_star_layer.parent = m_particle_face_root_node.GetComponent<AULayer>();
	            AUSprite one_star_sprite = one_star.GetComponent<AUSprite>();
		
	            one_star.transform.localPosition = one_particle.m_position;
				one_star_layer.opacity = opacities[i];
				// The star is placed at its scattered start; LateUpdate later moves it to
				// m_position.
				one_star.transform.localPosition = one_particle.m_init_position;
	            // Shrinks the sprite to about 77% of the packed shape; a 13x13 shape gives 10x10.
	            one_star_sprite.ResetVerticesSize(new Vector2(one_particle.m_width / 1.3f, one_particle.m_height/1.3f));
				
				m_star_layers[i] = one_star_layer;
	            
				m_star_gameobjects.Add(one_star);
				// Yields on i = 0, 5, 10 and so on, so 100 stars are created over 20 frames.
				if (i % 5 == 0) {
					yield return null;
				}
			}
			m_is_particle_playing = false;
			opacities.Clear();
		}
				
		public bool IsPlayable() {
			// True only once a star exists for every kept shape, which makes it false while
			// InitParticles is still running.
			return m_star_gameobjects.Count > 0 && m_star_gameobjects.Count == m_pack_shapes.Count;
		}

        void Update() {
			// Skipped until all stars exist, so twinkling never indexes a star that has not been
			// created.
			if (m_star_gameobjects.Count <= 0 || m_star_gameobjects.Count < m_pack_shapes.Count) return;
			
			// Each frame makes 20 random picks, which may repeat, and each star twinkles up to its
			// own target alpha.
			int num_twinkle = 20;
			for (int i = 0; i < num_twinkle; i++) {
				int index = UnityEngine.Random.Range(0, m_star_gameobjects.Count);
				m_star_gameobjects[index].GetComponent<TwinkleStar>().Twinkle(0.0f, m_pack_shapes[index].m_color.a);
			}			
		}

        /// <summary>
        /// Clamps x to the range x_lo to x_hi and eases quadratically between y_lo and y_hi. For
        /// example, ramp(1, 0, 2, 0, 1) is 0.25.
        /// </summary>
        float ramp(float x, float x_lo, float x_hi, float y_lo, float y_hi) {
            if (x < x_lo) {
                return y_lo;
            }
            if (x > x_hi) {
                return y_hi;
            }
            float ratio = (x-x_lo)/(x_hi - x_lo);
            return y_lo + (y_hi - y_lo) * ratio * ratio;
        }

		void LateUpdate() {
			// Waits for the page to set IsPlaying and for every star to be created.
			if (!m_is_particle_playing || m_star_gameobjects.Count < m_pack_shapes.Count) return;
			
			// Assumes finished; any star still moving below resets this to false.
			m_is_particle_animation_done = true;
			
			for (int i = 0; i < m_pack_shapes.Count; i++) {
				ParticlePack.shape one_particle = m_pack_shapes[i];
				// Progress runs from 0 at the start to 1 on arrival. With a start lifetime of 2
				// and 1 second left, ramp gives 0.25 and ratio is 0.75. Capping at 4 seconds makes
				// longer lifetimes start partway along.
				float ratio = 1.0f - ramp(one_particle.m_lifetime, 0.0f, Mathf.Min(one_particle.m_startlifetime, 4.0f), 0.0f, 1.0f);
				
				Color interpolated_color = Color.Lerp(one_particle.m_start_color, one_particle.m_color, ratio);				// color
				// Alpha comes from the layer opacity set in InitParticles, so the colour blend
				// changes only RGB.
				interpolated_color.a = m_star_layers[i].opacity;
				
				m_star_gameobjects[i].renderer.material.color = interpolated_color;
				
				// position
				if (m_is_star_in_position[i]) continue;

				m_is_particle_animation_done = false;
				
				Vector3 interpolated_pos = Vector3.Lerp(one_particle.m_init_position, one_particle.m_position, ratio);
				
				// Counts down by frame time and clamps at zero; zero marks the star settled.
				one_particle.m_lifetime = Mathf.Max(0, one_particle.m_lifetime - UnityEngine.Time.deltaTime);
				
				if (one_particle.m_lifetime == 0.0f) m_is_star_in_position[i] = true;
                    
                // The jitter is applied only mid-flight. At 60 fps it is about ±0.17 units per
                // axis, and it is zero at the start and at arrival.
                float offset = ratio < 1.0f && ratio > 0.0f ? 10.0f * UnityEngine.Time.deltaTime : 0.0f;
                m_star_gameobjects[i].transform.localPosition = interpolated_pos + new Vector3(UnityEngine.Random.Range(-offset, offset), UnityEngine.Random.Range(-offset, offset), 0.0f);
			}			
		}
		
		void OnDestroy() {
			// Destroying the shared static material makes CreateMaterial rebuild it for the next
			// instance.
			if (m_gauss_blur_material) {
				DestroyImmediate( m_gauss_blur_material );
			}		
			
			foreach (GameObject one_star in m_star_gameobjects) {
				Destroy(one_star);
			}
			m_star_gameobjects.Clear();
			
			Destroy(m_face_texture);
		}
							
		/// <summary>
		/// Replaces each pixel with its inverted grayscale value and keeps the source alpha.
		/// </summary>
		void RGB2GrayAndInverse(Texture2D in_tex, Texture2D out_tex) {
			Color[] pix = in_tex.GetPixels();
			for(int i = 0; i < pix.Length; i++){
				float rgb = 1.0f - pix[i].grayscale;
				pix[i] = new Color (rgb, rgb, rgb, pix[i].a);
			}
			
			out_tex.SetPixels(pix);
			out_tex.Apply();
		}
		
		/// <summary>
		/// Standard HSL hue helper. It wraps hue once into 0 to 1, then returns the
		/// piecewise-linear channel value between f1 and f2.
		/// </summary>
		float HueToRGB(float f1, float f2, float hue) {
			if (hue < 0.0f) {
				hue += 1.0f;
			}
			else if (hue > 1.0f) {
				hue -= 1.0f;
			}
				
			float res;
			if ((6.0f * hue) < 1.0f) {
				res = f1 + (f2 - f1) * 6.0f * hue;
			}
			else if ((2.0f * hue) < 1.0f) {
				res = f2;
			}
			else if ((3.0f * hue) < 2.0f) {
				res = f1 + (f2 - f1) * ((0.66666667f)-hue) * 6.0f;
			}
			else {
				res = f1;
			}
			
			return(res);
		}
		
		/// <summary>
		/// Takes x as hue, y as saturation and z as lightness, all in 0 to 1. Zero saturation gives
		/// a gray of the lightness value.
		/// </summary>
		Vector3 HSLToRGB(Vector3 hsl) {
			Vector3 rgb = new Vector3(0.0f, 0.0f, 0.0f);
			
			if (hsl.y == 0.0f) {
				rgb = new Vector3(hsl.z, hsl.z, hsl.z);
			}
			else {
				float f2;
				
				if (hsl.z < 0.5f) {
					f2 = hsl.z * (1.0f + hsl.y);
				}
				else {
					f2 = (hsl.z + hsl.y) - (hsl.y * hsl.z);
				}
					
				
				float f1 = 2.0f * hsl.z - f2;
				
				rgb.x = HueToRGB(f1, f2, hsl.x + (1.0f/3.0f));
				rgb.y = HueToRGB(f1, f2, hsl.x);
				rgb.z = HueToRGB(f1, f2, hsl.x - (1.0f/3.0f));
			}
			
			return rgb;		
		}
		
		/// <summary>
		/// Tints the image with one hue. Each pixel's luminance, using Rec. 709 weights, indexes a
		/// 256-entry HSL table. Hue is in degrees and saturation in percent. Lightness runs from
		/// -100 to 100 and shifts the luminance before lookup.
		/// </summary>
		void Colorize(Texture2D in_tex, Texture2D out_tex, float hue, float saturation, float lightness) {
			const float rw = 0.2126f;
			const float gw = 0.7152f;
			const float bw = 0.0722f;
			
			Color32[] pix = in_tex.GetPixels32();
			int[] rw_table = new int[256];
			int[] gw_table = new int[256];
			int[] bw_table = new int[256];
			int[] r_table = new int[256];
			int[] g_table = new int[256];
			int[] b_table = new int[256];
			
			for (int i = 0; i < 256; i++) {
				// Truncating each product keeps the summed index at or below 254: 54 + 182 + 18
				// for pure white.
				rw_table[i] = (int)(i * rw);
				gw_table[i] = (int)(i * gw);
				bw_table[i] = (int)(i * bw);
			}
			
			float h = hue / 360.0f;
			float s = saturation / 100.0f;
			float l;
			
			for (int i = 0; i < 256; i++) {
				l = i / 255.0f;
				Vector3 rgb = HSLToRGB(new Vector3(h, s, l));
				r_table[i] = (int)(255.0f * rgb.x);
				g_table[i] = (int)(255.0f * rgb.y);
				b_table[i] = (int)(255.0f * rgb.z);
			}
			
			int index;

			for (int i = 0; i < pix.Length; i++) {
				Color32 col = pix[i];
				// For example, a pixel of (100, 150, 50) gives 21 + 107 + 3 = 131.
				index = rw_table[col.r] + gw_table[col.g] + bw_table[col.b];
				
				if (lightness > 0) {
					// Positive lightness maps 0 to 255 onto the range from 255*lightness/100 up to
					// 255, which brightens toward white.
					float s2 = index * (100.0f - lightness)/100.0f;
					
					index = (int)(s2 + 255.0f - ((100.0f - lightness) * 255.0f/100.0f));
				}
				else if (lightness < 0) {
					// Negative lightness scales the index down. At -7, index 131 becomes 121.
					index = (int)(index * (lightness + 100.0f)/100.0f);
				}
				
				pix[i] = new Color32((byte)r_table[index], (byte)g_table[index], (byte)b_table[index], col.a);
			}
			
			out_tex.SetPixels32(pix);
			out_tex.Apply();
		}
	
		/// <summary>
		/// Histogram-equalizes the red channel and writes the result as gray, keeping alpha. Each
		/// value maps to its cumulative count scaled to 0 to 255.
		/// </summary>
		void Equalize(Texture2D in_tex, Texture2D out_tex) {
			Color[] pix = in_tex.GetPixels();
			
			int width = in_tex.width;
			int height = in_tex.height;
			int[] src_hist = new int[256];
			
			for (int i = 0; i < 256; i++) {
				src_hist[i] = 0;
			}
			for (int i = 0; i < pix.Length; i++) {
				src_hist[(int)(pix[i].r * 255)]++;
			}
			
			// For example, in a 100x100 image split evenly between values 0 and 255, value 0 maps
			// to 128 before the override below and value 255 maps to 255.
			float coef = 255.0f / (width * height);
			byte[] table = new byte[257];
			int sum = 0;
			
			for (int i = 0; i < 256; i++) {
				sum += src_hist[i];
				int weight = (int)(sum * coef + .5);
				
				table[i] = (byte)weight;
			}
			
			table[0] = 0;
			
			for (int i = 0; i < pix.Length; i++) {
				int index = (int)(pix[i].r * 255);
				pix[i] = new Color(table[index]/255.0f, table[index]/255.0f, table[index]/255.0f, pix[i].a);
			
			}
			
			out_tex.SetPixels(pix);
			out_tex.Apply();
		}
		
		/// <summary>
		/// Separable Gaussian blur. The first pass steps one texel horizontally into a temporary
		/// target, and the second steps vertically into out_tex.
		/// </summary>
		void GaussBlur(Texture in_tex, RenderTexture out_tex, float sigma) {
			RenderTexture tmp_tex = RenderTexture.GetTemporary(in_tex.width, in_tex.height, 24, RenderTextureFormat.ARGB32);
			m_gauss_blur_material.SetFloat("_sigma", sigma);
			m_gauss_blur_material.SetFloat("_blur_multiply_vec_x", 1.0f / in_tex.width);		// texel width is 1/texture_width
			m_gauss_blur_material.SetFloat("_blur_multiply_vec_y", 0.0f);
			
			Graphics.Blit(in_tex, tmp_tex, m_gauss_blur_material);
			
			m_gauss_blur_material.SetFloat("_blur_multiply_vec_x", 0.0f);
			m_gauss_blur_material.SetFloat("_blur_multiply_vec_y", 1.0f / in_tex.height);	// texel height is 1/texture_height
			Graphics.Blit(tmp_tex, out_tex, m_gauss_blur_material);
			
			RenderTexture.ReleaseTemporary(tmp_tex);
		}
		
		void CreateFaceTexture(Texture source, RenderTexture destination) {
			Texture2D temp_tex = new Texture2D(source.width, source.height, TextureFormat.ARGB32, false);
			// Fixed tint: hue 216 degrees, 53% saturation, lightness -7.
			this.Colorize ((Texture2D)source, temp_tex, 216, 53, -7);
			
            byte[] bytes = temp_tex.EncodeToPNG();
			// The tinted image is also written as a PNG to the persistent data folder before
			// blurring.
			string filepath = Application.persistentDataPath + "/gray_result.png";
            
				Debug.Log("onExit:" + filepath);
                File.WriteAllBytes(filepath, bytes);

            // Sigma 2 softens the tinted image before it is read back for particle packing.
            this.GaussBlur (temp_tex, destination, 2.0f);
			Destroy (temp_tex);
		}
	}
}
