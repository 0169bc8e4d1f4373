/*
 * Runs a page with drifting clouds, a glowing moon and a girl who can be set moving by touch.
 * Awake finds two pairs of cloud objects, the moon, the girl, her shadow and the moon glow. Start
 * loads the reader, name and whisperer audio, hands the name audio to four goose objects, and
 * starts a leaf displayer and a 1 s delay. After that delay, Update scrolls both cloud sets left
 * at different speeds. Touching the moon plays the whisperer, and the glow loops for the length of
 * that clip. Ending a touch on the girl loops her animation and her shadow's.
 */
using UnityEngine;
using System.Timers;
using System.Collections;
using System.Collections.Generic;

// delegation technique is just to leverage unity's triggers functionality

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaPage12 : MonoBehaviour, AUTouchListener {
		private AUTextFxManager _text_fx_manager;

		public AudioSource name_audio_source;
		public AudioSource reader_audio_source;
		public AudioSource whisperer_audio_source;
		public AudioSource background_audio_source;

		Timer _name_timer;

		AULayer _moon;
		AULayer _girlLayer;

		AUAnimations _girlShadowAnim;
		AUAnimations _moon_glow_anim;

		/// <summary>
		/// Stays false until the coroutine's delay has passed, which keeps Update from moving the
		/// clouds.
		/// </summary>
		bool _start_cloud_animation = false;
		List<GameObject> _clouds_set1 = new List<GameObject>();
		List<GameObject> _clouds_set2 = new List<GameObject>();
		/// <summary>
		/// Negative values move the clouds left. They are in units per second, because Update
		/// scales them by the frame time.
		/// </summary>
		float _cloud_set1_speed = -10f;
		float _cloud_set2_speed = -5f;
		float _start_cloud_animation_delay = 1f; //in seconds

		private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();

		private void CreateDisplayer () {
			List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();

			elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_leaf"}, 2f, true, AUAnimations.AnimationType.Loop, "Background"));
			
			_displayer = BornIncrementalDisplayer.CreateDisplayer(elements);
		}

		private void Awake()
		{
			//clouds animation
			_clouds_set1.Add(GameObject.Find("_2_pg12_clouds_set1_1"));
			_clouds_set1.Add(GameObject.Find("_2_pg12_clouds_set1_2"));
			_clouds_set2.Add(GameObject.Find("_2_pg12_clouds_set2_1"));
			_clouds_set2.Add(GameObject.Find("_2_pg12_clouds_set2_2"));

			_moon = GameObject.Find("_8_pg12_moon").GetComponent<AULayer>();
			_girlLayer = GameObject.Find("_392_pg12_girl_01").GetComponent<AULayer>();

			_girlShadowAnim = GameObject.Find("_391_pg12_girl_shaw_01").GetComponent<AUAnimations>();

			_moon_glow_anim = GameObject.Find("_7_pg12_moon_glow").GetComponent<AUAnimations>();

			if (PersonalizationData.Instance.IsMusicEnabled)
			{
				background_audio_source.Play();
			}
		}

		private IEnumerator SetStartCloudAnimation()
		{
			yield return new WaitForSeconds(_start_cloud_animation_delay);
			_start_cloud_animation = true;
		}

		private void Start () {
			_text_fx_manager = (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));

			bool hasDefaultVoice = PersonalizationData.Instance.LoadReaderAudio(12, reader_audio_source, 
				delegate (bool val){
					_text_fx_manager.LoadAudio(0, false, val);
					_text_fx_manager.PlayEffect(0, 0.5f, 1f);
				});
			PersonalizationData.Instance.LoadNameAudio(name_audio_source, "duck");
			whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
			PersonalizationData.Instance.LoadWhispererAudio(12, whisperer_audio_source);
			
			for (int i = 0; i < 4; ++i)
			{
				// The "00" format builds the names Goose2D01 through Goose2D04, so each goose
				// plays the same name clip.
				BrimeNiaGoose2D goose = GameObject.Find("Goose2D" + (i + 1).ToString("00")).GetComponent<BrimeNiaGoose2D>();
				goose.SetAudioSource(name_audio_source);
			}

			// Cleared before the delay coroutine starts, so the clouds stay still for the first
			// second.
			_start_cloud_animation = false;

			CreateDisplayer();
			StartCoroutine(SetStartCloudAnimation());
			StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
		}

		void Update () {
			// transition is disabled if the transition is not playing. Most likely loaded with static parameters. So we don't have to update
			if (GetComponent<BrimeNiaPageTransition>().disabled) { return; }

			if (!_start_cloud_animation) { return; }

			float speed = _cloud_set1_speed * Time.deltaTime;
			
			Vector3 pos;
			for (int i=0; i<_clouds_set1.Count; i++) {
				pos = _clouds_set1[i].transform.localPosition + new Vector3(speed, 0, 0);
				// A cloud that reaches -1833 jumps forward by 3666, which is twice that distance.
				// For example, x = -1835 becomes 1831, so each cloud recirculates from the right
				// side.
				if (pos.x <= -1833) {
					pos.x += 3666;
				}
				_clouds_set1[i].transform.localPosition = pos;
			}
			
			speed = _cloud_set2_speed * Time.deltaTime;
			
			// set2
			for (int i=0; i<_clouds_set2.Count; i++) {
				pos = _clouds_set2[i].transform.localPosition + new Vector3(speed, 0, 0);
				if (pos.x <= -1833) {
					pos.x += 3666;
				}
				_clouds_set2[i].transform.localPosition = pos;
			}
		}

		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt) {
			if (layer==_moon) {
				// A playing glow means a whisper is already under way, so repeated taps do not
				// restart the audio or stack stop coroutines.
				if (!_moon_glow_anim.isPlayingAnim) {
					whisperer_audio_source.Play();
					PlayMoonAnim();
					// Waits for the whisperer clip's length, then stops the glow and hides it.
					StartCoroutine(StopMoonAnim());
				}
			}
			return false;
		}
		
		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt) { return false; }
		
		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt) {
			if (layer==_girlLayer) {
				AUAnimations ani = _girlLayer.GetComponent<AUAnimations>();
				// Starts only when the girl is idle. Both loops then keep running, because nothing
				// in this class stops them.
				if (!ani.isPlayingAnim) {
					ani.PlayDefault(AUAnimations.AnimationType.Loop);
					_girlShadowAnim.PlayDefault(AUAnimations.AnimationType.Loop);
				}
			}
			return false;
		}
		
		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt) { }
		
		private void PlayMoonAnim () {
			// The renderer has to be turned back on here, because StopMoonAnim hides it after
			// every whisper.
			_moon_glow_anim.gameObject.renderer.enabled = true;
			_moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
		}
		
		private IEnumerator StopMoonAnim () {
			yield return new WaitForSeconds(whisperer_audio_source.clip.length);
			_moon_glow_anim.StopAllAnims();
			_moon_glow_anim.gameObject.renderer.enabled = false;
		}
	}
}
