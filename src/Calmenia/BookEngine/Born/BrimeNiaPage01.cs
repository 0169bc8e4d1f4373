/*
 * Runs the first story page. Tapping one of four big stars bursts it into particles and fades it
 * back in later. Tapping the moon plays the whisperer audio with a glow, tapping the
 * _11_pg01_stuffani_01 layer plays the name audio with a looping animation, and tapping the basket
 * plays a baby animation with one of two sounds. Awake caches the scene objects and gives each
 * star a random rotation, Start loads personalized audio and starts the background displayer, and
 * Update advances the star fades and stops the looping animation once its timer fires.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Timers;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaPage01 : MonoBehaviour, AUTouchListener, AUVideoSpriteListener
	{
		private List<AULayer> _bigstar_layers = new List<AULayer>();
		private List<ParticleSystem> _bigstar_particle_systems = new List<ParticleSystem>();
		private AULayer _moonLayer;
		private ParticleSystem.Particle[] m_particles;
		/// <summary>
		/// Number of particles emitted per star tap; index 0 is the full-size particle.
		/// </summary>
		private static int m_number_of_small_stars = 10;
		/// <summary>
		/// Parallel by index to _bigstar_layers. An entry is true from a tap until FadeInStar
		/// restores the star, which blocks repeat taps.
		/// </summary>
		private List<bool> m_is_star_playing = new List<bool>();
		private float _star_life = 3f;
		/// <summary>
		/// Six seconds after a tap the star starts fading back in, after every particle's lifetime
		/// of at most 3 seconds has run out.
		/// </summary>
		private float _star_animation_duration = 6f; // Has be be bigger than _star_life
		
		private List<AUBasicAnim<float>> _starFadeInAnim = new List<AUBasicAnim<float>>();

		private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();

		private void CreateDisplayer()
		{
			List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> _displayer_elements = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
			// CreateDisplayer has to run before Start begins the Display coroutine on the
			// resulting list, which Start does.
			_displayer_elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"StarBgStar"}, 1.0f, false, AUAnimations.AnimationType.Loop, "Background"));
			_displayer_elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_star"}, 1.0f, false, AUAnimations.AnimationType.Loop, "Background"));
			_displayer = BornIncrementalDisplayer.CreateDisplayer(_displayer_elements);
		}

        public AudioSource name_audio_source;
        public AudioSource reader_audio_source;
        public AudioSource whisperer_audio_source;
        public AudioSource background_audio_source;
       
		private Timer _name_timer;
		/// <summary>
		/// Set on the timer's thread-pool thread and read in Update on Unity's main thread;
		/// volatile makes the write visible across threads.
		/// </summary>
		private volatile bool _name_timer_fired;
        
		private AUAnimations _moon_glow_anim;
        private AUAnimations _stuffani_shdw_anim;
        private AUAnimations _stuffani_anim;
        private AUAnimations _baby_head_anim;
        private AUAnimations _cloth_anim;
        public AudioSource baby_audio_source;
        public AudioSource baby_laugh_audio_source;
		
		private AUTextFxManager _text_fx_manager;
        
		void Awake ()
		{
			_moonLayer = GameObject.Find("_3_pg01_moon").GetComponent<AULayer>();
			
			_bigstar_layers.Clear();
			_bigstar_particle_systems.Clear();
			m_is_star_playing.Clear();
			_starFadeInAnim.Clear();

			// Stars are found by suffixes 1 to 4 and added in that order, so index i holds star
			// i+1 in all four lists.
			for (int i = 1; i <= 4; i++)
			{
				// We need to found the position of the emmiter
				float random_rotate = Random.Range(0.0f, 360.0f);
				GameObject t_star_layer = GameObject.Find("_15_pg01_star" + i);
				t_star_layer.transform.localEulerAngles = new Vector3(0f, 0f, random_rotate);
				_bigstar_layers.Add(t_star_layer.GetComponent<AULayer>());
				
				GameObject t_star_particle = GameObject.Find("15_pg01_star" + i + "_particle");
				t_star_particle.transform.localEulerAngles = new Vector3(0f, 0f, -random_rotate);
				_bigstar_particle_systems.Add(t_star_particle.GetComponent<ParticleSystem>());

				m_is_star_playing.Add(false);
				_starFadeInAnim.Add(new AUBasicAnim<float>());
			}
            _moon_glow_anim = GameObject.Find("_2_pg01_moon_glow").GetComponent<AUAnimations>();
            _stuffani_shdw_anim = GameObject.Find("_10_pg01_stuffani_shdw_01").GetComponent<AUAnimations>();
            _stuffani_anim = GameObject.Find("_11_pg01_stuffani_01").GetComponent<AUAnimations>();
            _baby_head_anim = GameObject.Find("_13_pg01_baby_head_01").GetComponent<AUAnimations>();
            _cloth_anim = GameObject.Find("_14_pg01_cloth_01").GetComponent<AUAnimations>();

            if (PersonalizationData.Instance.IsMusicEnabled)
            {

                background_audio_source.Play();
            
            }

		}

		// Use this for initialization
		void Start ()
		{
			_text_fx_manager = (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));

            // When the reader audio arrives, the callback hands it to text-effect slot 0 and plays
            // that effect.
            bool readerAudioLoaded = PersonalizationData.Instance.LoadReaderAudio(1, reader_audio_source, (bool val) => {
                _text_fx_manager.LoadAudio(0, false, val);
                _text_fx_manager.PlayEffect(0, 0.5f, 1f);
            });

			// Replaces any AudioSource assigned in the inspector with the one found by name; the
			// moon tap plays this source.
			whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
			
			PersonalizationData.Instance.LoadNameAudio(name_audio_source, "duck");
			PersonalizationData.Instance.LoadWhispererAudio(1, whisperer_audio_source);
	        CreateDisplayer();
			StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
		}
		
		// Update is called once per frame
		void Update ()
		{
			// Handled before the flip check, so the looping animation still stops while the page
			// is turning.
			if(_name_timer_fired)
			{
				_name_timer_fired = false;
				StopStuffaniAnim();
			}

			// Don't handle touches the book is flipping
			if(GetComponent<BrimeNiaPageTransition>().disabled)
			{
				return;
			}

			// Star fade-ins advance only while the page is not flipping.
			for(int i = 0; i < _starFadeInAnim.Count; i++)
			{
				_starFadeInAnim[i].Update ();
			}
		}

		IEnumerator FadeInStar (AULayer layer, int index)
		{
			// After the wait, the star's opacity fades from 0 to 1 over a duration of 1, and the
			// playing flag is cleared so the star can be tapped again.
			yield return new WaitForSeconds(_star_animation_duration);

			// Restore the original image
			_starFadeInAnim[index].RemoveAllTargets();
			layer.renderer.enabled =  true;
			_starFadeInAnim[index].duration = 1;
			_starFadeInAnim[index].fromValue = 0;
			_starFadeInAnim[index].toValue = 1;
			_starFadeInAnim[index].AddTarget((float val) =>
			{
				layer.opacity = val;
			});
			_starFadeInAnim[index].Play(true);
			
			m_is_star_playing[index] = false;
		}
		
		/* Delegate methods */
	
		// AUTouchListener delegate methods
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
            for(int i = 0; i < _bigstar_layers.Count; ++i)
			{
				// Only the first matching idle star is handled, and the early return skips the
				// moon and other checks.
				if (layer == _bigstar_layers[i] && !m_is_star_playing[i])
				{
					m_is_star_playing[i] = true;

					// Create the particles (display)
					m_particles = new ParticleSystem.Particle[m_number_of_small_stars];
					_bigstar_particle_systems[i].Emit (m_number_of_small_stars);
					_bigstar_particle_systems[i].GetParticles (m_particles);

					// Set the starting points
					m_particles[0].size = 42;
					m_particles[0].lifetime = _star_life;
					for (int j = 1; j < m_number_of_small_stars; j++)
					{
						m_particles[j].size = Random.Range(10f, 42f);
						m_particles[j].lifetime = Random.Range (1, _star_life);
					}
					_bigstar_particle_systems[i].SetParticles (m_particles, m_number_of_small_stars);
					
					// Animation
					_bigstar_layers[i].renderer.enabled =  false;
					StartCoroutine(FadeInStar (_bigstar_layers[i], i));
					
					return false;
				}
			}
			// Moon
			if(layer == _moonLayer)
			{
				// This guard keeps a tap during the glow from restarting the audio or starting a
				// second stop coroutine.
				if(!_moon_glow_anim.isPlayingAnim)
				{
					whisperer_audio_source.Play();
					PlayMoonAnim();
					StartCoroutine(StopMoonAnim());
				}
			}
			else if(layer.name == "_11_pg01_stuffani_01")
            {
                if(!_stuffani_anim.isPlayingAnim)
                {
                    PlayStuffaniAnim();
                }
            }
            else if(layer.name == "_12_pg01_basket_ul")
            {
                if(!_baby_head_anim.isPlayingAnim)
                {
                    _baby_head_anim.PlayDefault(AUAnimations.AnimationType.Once);
                    _cloth_anim.PlayDefault(AUAnimations.AnimationType.Once);
                    
                    // Random.Range with ints excludes the upper bound, so the result is 0 or 1, an
                    // even pick. The other source is stopped first so the two sounds never
                    // overlap.
                    if(Random.Range(0, 2) == 0)
                    {
                        if(baby_laugh_audio_source.isPlaying)
                        {
                            baby_laugh_audio_source.Stop();
                        }
                        
                        baby_audio_source.Play();
                    }
                    else
                    {
                        if(baby_audio_source.isPlaying)
                        {
                            baby_audio_source.Stop();
                        }
                        
                        baby_laugh_audio_source.Play();
                    }
                }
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
		{
		}
		
		// AUVideoSpriteListener delegate methods
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
		}
        
        private void _name_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _name_timer_fired = true;
        }
        
        
        // MANAGE ANIMATIONS
        // =================
        
        // MOON ANIMATIONS
        private void PlayMoonAnim()
        {
            _moon_glow_anim.gameObject.renderer.enabled = true;
            _moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
        }
        
        private IEnumerator StopMoonAnim()
        {
            // The glow lasts exactly as long as the whisperer clip.
            yield return new WaitForSeconds(whisperer_audio_source.clip.length);
            _moon_glow_anim.StopAllAnims();
            _moon_glow_anim.gameObject.renderer.enabled = false;
        }
        
        // STUFFANI ANIMATIONS
        private void PlayStuffaniAnim()
        {
            _stuffani_shdw_anim.PlayDefault(AUAnimations.AnimationType.Loop);
            _stuffani_anim.PlayDefault(AUAnimations.AnimationType.Loop);
            name_audio_source.Play();
            // The timer interval is in milliseconds, so a 2.5-second clip gives 2500. With
            // AutoReset false the timer fires once, and its handler only sets a flag because Unity
            // calls must wait for Update.
            _name_timer = new Timer(name_audio_source.clip.length * 1000);
            _name_timer.Elapsed += new ElapsedEventHandler(_name_timer_Elapsed);
            _name_timer.AutoReset = false;
            _name_timer.Enabled = true;
        }
        
        private void StopStuffaniAnim()
        {
            // Playing the default animations once instead of looping ends the loop started by
            // PlayStuffaniAnim.
            _stuffani_shdw_anim.PlayDefault(AUAnimations.AnimationType.Once);
            _stuffani_anim.PlayDefault(AUAnimations.AnimationType.Once);
        }
	}
}
