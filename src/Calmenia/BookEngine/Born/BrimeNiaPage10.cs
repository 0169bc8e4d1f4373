/*
 * Runs an interactive page with a moon, a crow, a scarow layer, drifting clouds and the child's
 * name drawn as particles. Start loads the page audio, primes the crow to idle, and starts
 * coroutines that reveal background elements and, after one second, begin moving two cloud sets.
 * Update drives crow idle scheduling, two opacity fades and cloud scrolling, and it freezes all of
 * them while the page transition is disabled. Each touch picks one reaction by layer. A touch on
 * any other layer launches the particle name and fades the text and birds. A timer and the
 * animation-end callback together decide when the crow idles again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Calmenia.BookEngine.Spells;
using ex.BookEngine2D.Physics.Touch;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaPage10 : MonoBehaviour, AUAnimationsListener, AUTouchListener
	{
		private AUTextFxManager _text_fx_manager = null;

		/// <summary>
		/// Found in Awake. Its m_duration sets the text fade length, and its isPlaying flag gates
		/// the fallback touch reaction.
		/// </summary>
		BrimeNiaPage10_ParticleName _particle_name_script;

		public AudioSource name_audio_source = null;
		public AudioSource reader_audio_source = null;
		public AudioSource whisperer_audio_source = null;

		public AudioSource background_audio_source = null;

		/// <summary>
		/// System.Timers.Timer repeats by default. Each elapsed tick only raises
		/// _crow_scheduled_to_idle, and Update then plays the idle animation.
		/// </summary>
		private System.Timers.Timer _crow_timer;

		/// <summary>
		/// _textFadeAnim dims the text from 1 to 0.1 over the particle duration. _birdAnim fades
		/// five bird layers and the text from 1 to 0 over 2 seconds. Both start on the fallback
		/// touch.
		/// </summary>
		AUBasicAnim<float> _textFadeAnim = new AUBasicAnim<float>();
		AUBasicAnim<float> _birdAnim = new AUBasicAnim<float>();

		private AULayer _moon;
		private AULayer _crow;

		private AUAnimations _moon_glow_anim;
		private AUAnimations _crow_anim;

		// scarow_audio_source
		public AudioSource scarow_audio_source;

		/// <summary>
		/// While _crow_speaking is set, timer ticks cannot schedule an idle. When
		/// _crow_scheduled_to_idle is set, the next Update plays the idle animation once.
		/// </summary>
		bool _crow_idling;
		bool _crow_speaking;
		bool _crow_scheduled_to_idle;

		List<GameObject> _clouds_set1 = new List<GameObject>();
		List<GameObject> _clouds_set2 = new List<GameObject>();

		/// <summary>
		/// Leftward speeds in local units per second, so set1 moves twice as fast as set2. Clouds
		/// stay still until _start_cloud_animation is set one second after Start.
		/// </summary>
		float _cloud_set1_speed = -10.0f;
		float _cloud_set2_speed = -5.0f;
		float _start_cloud_animation_delay = 1.0f;

		bool _start_cloud_animation;

		private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();

		private void CreateDisplayer()
		{
			List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
			elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_wheat"}, 2.0f, true, AUAnimations.AnimationType.Loop, "Background"));
			elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_bird"}, 1.0f, true, AUAnimations.AnimationType.Loop, "Background"));

			_displayer = BornIncrementalDisplayer.CreateDisplayer(elements);
		}

		void Awake()
		{
			_particle_name_script = (BrimeNiaPage10_ParticleName)GameObject.Find("_7_pg10_particle_name").GetComponent(typeof(BrimeNiaPage10_ParticleName));

			// 粒子効果終了時
			_textFadeAnim.AddTarget((val) => {
				_text_fx_manager.SetTextOpacity(val);
			});
			_textFadeAnim.duration = _particle_name_script.m_duration;
			_textFadeAnim.easingFunc = AUBasicAnim.EaseInOut;
			_textFadeAnim.fromValue = 1.0f;
			_textFadeAnim.toValue = 0.1f;

			// 過度演出時
			_birdAnim.AddTarget((val) => {
				GameObject.Find("_292_pg10_bird01_01").GetComponent<AULayer>().opacity = val;
			});
			_birdAnim.AddTarget((val) => {
				GameObject.Find("_293_pg10_bird02_01").GetComponent<AULayer>().opacity = val;
			});
			_birdAnim.AddTarget((val) => {
				GameObject.Find("_294_pg10_bird03_01").GetComponent<AULayer>().opacity = val;
			});
			_birdAnim.AddTarget((val) => {
				GameObject.Find("_295_pg10_bird04_01").GetComponent<AULayer>().opacity = val;
			});
			_birdAnim.AddTarget((val) => {
				GameObject.Find("_296_pg10_bird05_01").GetComponent<AULayer>().opacity = val;
			});
			// The text is also a target here. _birdAnim is updated after _textFadeAnim each frame,
			// so its value is written last whenever both are running.
			_birdAnim.AddTarget((val) => {
				_text_fx_manager.SetTextOpacity(val);
			});

			_birdAnim.duration = 2.0f;
			_birdAnim.easingFunc = AUBasicAnim.EaseInOut;
			_birdAnim.fromValue = 1.0f;
			_birdAnim.toValue = 0.0f;

			_moon = GameObject.Find("_7_pg10_moon").GetComponent<AULayer>();
			_crow = GameObject.Find("_290_pg10_crow_01").GetComponent<AULayer>();

			_moon_glow_anim = GameObject.Find("_4_pg10_moon_glow").GetComponent<AUAnimations>();
			_crow_anim = GameObject.Find("_290_pg10_crow_01").GetComponent<AUAnimations>();

			// The interval is in milliseconds, so the timer fires every 1.5 to 10 seconds.
			_crow_timer = new System.Timers.Timer(UnityEngine.Random.Range(1500, 10000));
			_crow_timer.Elapsed += new System.Timers.ElapsedEventHandler(_crow_timer_Elapsed);
			_crow_timer.Enabled = true;

			_clouds_set1.Add(GameObject.Find("_3_pg10_clouds_set1_1"));
			_clouds_set1.Add(GameObject.Find("_3_pg10_clouds_set1_2"));

			_clouds_set2.Add(GameObject.Find("_3_pg10_clouds_set2_1"));
			_clouds_set2.Add(GameObject.Find("_3_pg10_clouds_set2_2"));

			// bg
			if(PersonalizationData.Instance.IsMusicEnabled)
			{
				this.background_audio_source.Play();
			}
		}

		IEnumerator SetStartCloudAnimation()
		{
			yield return new WaitForSeconds(_start_cloud_animation_delay);
			_start_cloud_animation = true;
		}

		// Use this for initialization
		void  Start () 
		{
			_text_fx_manager = (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));

			// audio			
			PersonalizationData.Instance.LoadReaderAudio(10, this.reader_audio_source, 
			(bool result)=>{
				_text_fx_manager.LoadAudio(0, false, result);
				_text_fx_manager.PlayEffect(0, 0.5f, 1);
			});
			PersonalizationData.Instance.LoadNameAudio(this.name_audio_source, "bear");

			// Replaces the Inspector-assigned source with the shared scene whisperer source before
			// loading this page's clip into it.
			this.whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
			PersonalizationData.Instance.LoadWhispererAudio(10, this.whisperer_audio_source);

			// Scheduling an idle here makes the first Update play the crow's idle animation.
			_crow_scheduled_to_idle = true;
			_crow_idling = true;
			_crow_speaking = false;

			_start_cloud_animation = false;

			CreateDisplayer();
			StartCoroutine(SetStartCloudAnimation());
			StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
		}

		IEnumerator HideParticles()
		{
			yield return new WaitForSeconds(20.0f);
			_particle_name_script.HideParticlName(null);
		}

		void Update()
		{
			// fade main but not background objects
			if(this.GetComponent<BrimeNiaPageTransition>().disabled)
			{
				// While the transition is disabled, crow scheduling, both fades and cloud
				// scrolling all pause for the frame.
				return;
			}
			
			if (_crow_scheduled_to_idle)
				PlayCrowIdleAnimation();
			
			_textFadeAnim.Update();
			_birdAnim.Update();
			
			if(!_start_cloud_animation)
				return;
			
			// Each cloud moves left by speed times frame time. Once its x reaches -1970 it jumps
			// right by 3940, so -1972 becomes 1968 and the set scrolls without end.
			float delta = _cloud_set1_speed*Time.deltaTime;
			for(int i = 0; i < _clouds_set1.Count; i++)
			{
				Vector3 translate = _clouds_set1[i].transform.localPosition + new Vector3(delta, 0, 0);
				if(translate.x <= -1970)
					translate.x += 3940;
				_clouds_set1[i].transform.localPosition = translate;
			}
			
			delta = _cloud_set2_speed*Time.deltaTime;
			for(int i = 0; i < _clouds_set2.Count; i++)
			{
				Vector3 translate = _clouds_set2[i].transform.localPosition + new Vector3(delta, 0, 0);
				if(translate.x <= -1970)
					translate.x += 3940;
				_clouds_set2[i].transform.localPosition = translate;
			}
		}

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if (layer == _moon)
			{
				if (!_moon_glow_anim.isPlayingAnim)
				{
					whisperer_audio_source.Play();
					PlayMoonAnim();
					StartCoroutine(StopMoonAnim());
				}
			}
			else if (layer == _crow)
			{
				// The tap only takes effect when no crow animation is running, so a tap during an
				// idle play is ignored.
				if (!_crow_anim.isPlayingAnim)
				{
					StopCrowIdleAnimation();
					PlayCrowSpeakAnimation();
				}
			}
			else if(layer.name == "_289_pg10_scarow")
			{
				if(!this.scarow_audio_source.isPlaying)
				{
					// The scarow layer is matched by name, and a tap while its clip is playing
					// does nothing.
					this.scarow_audio_source.Play();
				}
			}
			else if(!_particle_name_script.isPlaying)
			{
				// Only Awake clears isPlaying after this call, so the particle name and both fades
				// start at most once per page load.
				_particle_name_script.PlayParticleName();
				_textFadeAnim.Play(true);
				_birdAnim.Play(true);
			}

			return false;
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
		{ }

		public void OnAnimationEnded(AUAnimations anim)
		{
			// Ending a crow animation clears both crow flags and rerolls the timer interval to 1.5
			// to 10 seconds, so the next idle comes after a fresh random pause.
			if (anim == _crow_anim)
			{
				_crow_speaking = false;
				_crow_idling = false;
				
				int next_interval = UnityEngine.Random.Range(1500, 10000);
				_crow_timer.Interval = next_interval;
			}
		}

		private void _crow_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// A tick that arrives while the crow is speaking is dropped. A later tick, after
			// speaking ends, schedules the idle.
			if (!_crow_speaking)
				_crow_scheduled_to_idle = true;
		}

		#region Moon glow
		private void PlayMoonAnim()
		{
			_moon_glow_anim.gameObject.renderer.enabled = true;
			_moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
		}
		
		IEnumerator StopMoonAnim()
		{
			yield return new WaitForSeconds(whisperer_audio_source.clip.length);
			_moon_glow_anim.StopAllAnims();
			
			_moon_glow_anim.gameObject.renderer.enabled = false;
		}
		#endregion

		#region Crow anim
		private void PlayCrowIdleAnimation()
		{
			// Index 0 selects the idle image and transform animations, and index 1 selects the
			// speak ones. The indices must be set before PlayDefault.
			_crow_anim.defaultImageAnimIndex = 0;
			_crow_anim.defaultTransformAnimIndex = 0;
			_crow_anim.PlayDefault(AUAnimations.AnimationType.Once);
			_crow_scheduled_to_idle = false;
			_crow_idling = true;
		}

		private void StopCrowIdleAnimation()
		{
			_crow_anim.StopAllAnims();
			_crow_idling = false;
		}

		private void PlayCrowSpeakAnimation()
		{
			_crow_anim.defaultImageAnimIndex = 1;
			_crow_anim.defaultTransformAnimIndex = 1;
			// Speaking loops until the coroutine started below stops it after the name clip's
			// length.
			_crow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
			_crow_scheduled_to_idle = false;
			_crow_speaking = true;

			name_audio_source.Play();

			// The coroutine waits the clip length in seconds, once, on Unity's main thread.
			StartCoroutine(_name_timer_Elapsed(name_audio_source.clip.length));
		}

		private void StopCrowSpeakAnimation()
		{
			_crow_anim.StopAllAnims();
			_crow_speaking = false;
		}

		private IEnumerator _name_timer_Elapsed(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			StopCrowSpeakAnimation();
		}
		#endregion
	}
}
