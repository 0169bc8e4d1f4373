/*
 * Drives the interactive night-sky page. Awake gathers the moon, baby and five big-star layers and
 * starts background music when it is enabled. Start loads the narration and whisper audio and runs
 * the incremental displayer as a coroutine. Taps arrive through OnLayerTouchBegan: an idle star
 * bursts particles, hides, and is faded back in by FadeInStar; a moon tap plays the whisper with a
 * looping glow that StopMoonAnim ends after the clip length; a baby tap plays the baby animation
 * with its sound. Update advances each star's fade animation unless the page transition is
 * disabled.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{

public class BrimeNiaPage07 : MonoBehaviour , AUTouchListener
{
	AUTextFxManager _text_fx_manager;
	
	public AudioSource reader_audio_source; 
	public AudioSource whisperer_audio_source;	
	public AudioSource background_audio_source;
	public AudioSource baby_audio_source;
	
	AULayer _moon;
	AULayer _baby;
    /// <summary>
    /// _bigstar_layers, _bigstar_particle_systems, m_is_star_playing and _starFadeInAnim are
    /// parallel lists filled together in Awake, so index i in each refers to the scene objects with
    /// suffix i+1.
    /// </summary>
    List<AULayer> _bigstar_layers = new List<AULayer>();
    List<ParticleSystem> _bigstar_particle_systems = new List<ParticleSystem>();
    /// <summary>
    /// True from a star's tap until its fade-in starts; while it is true, further taps on that star
    /// are ignored.
    /// </summary>
    List<bool> m_is_star_playing = new List<bool>();

	AUAnimations _moon_glow_anim;
	AUAnimations _baby_anim;
	
    /// <summary>
    /// Lifetime of the largest burst particle, and the upper bound for the random lifetimes of the
    /// others.
    /// </summary>
    float _star_life = 3.0f;
    /// <summary>
    /// Delay in seconds between a tap and the start of the star's one-second fade-in.
    /// </summary>
    float _star_animation_duration = 6.0f;
    
    ParticleSystem.Particle[] m_particles;

    List<AUBasicAnim<float>> _starFadeInAnim = new List<AUBasicAnim<float>>();

    /// <summary>
    /// Particles emitted per tap; also the size of the buffer that OnLayerTouchBegan reads back and
    /// rewrites.
    /// </summary>
    static int m_number_of_small_stars = 10;

    List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();
    /// <summary>
    /// Builds three displayer elements (background stars, big stars, curtains with shadow) and
    /// hands them to BornIncrementalDisplayer.CreateDisplayer; Start then runs the result.
    /// </summary>
    void CreateDisplayer(){

        List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> displayers = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
        displayers.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"StarBgStar"}, 1, false, AUAnimations.AnimationType.Loop, "Background"));
        displayers.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_stars"}, 1, false, AUAnimations.AnimationType.Once, "_22_pg07_big_stars"));
        displayers.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_curtain02_01","_curtain01_01","_shdw_02"}, 1, true, AUAnimations.AnimationType.Loop, "Background"));
        _displayer = BornIncrementalDisplayer.CreateDisplayer(displayers);
    }

	// Use this for initialization
	void Awake ()
	{
		_moon = GameObject.Find("_9_pg07_moon").GetComponent<AULayer>();
		_baby = GameObject.Find("_6_pg07_baby_base").GetComponent<AULayer>();
		

		_moon_glow_anim = GameObject.Find("_8_pg07_moon_glow").GetComponent<AUAnimations>();
		_baby_anim = GameObject.Find("_7_pg07_baby_legs_01").GetComponent<AUAnimations>();

        _bigstar_layers.Clear();
        _bigstar_particle_systems.Clear();
        m_is_star_playing.Clear();
        _starFadeInAnim.Clear();

        // Objects are named with suffixes 1 to 5. Each star gets a random z rotation in degrees,
        // and its particle object gets the opposite angle.
        for(int i=1;i<=5;++i)
        {
            float deg =UnityEngine.Random.Range(0f,360f);

	        GameObject bigstar_object = GameObject.Find("_22_pg07_big_stars_"+i);
	        bigstar_object.transform.localEulerAngles = new Vector3(0,0,deg);
	        _bigstar_layers.Add(bigstar_object.GetComponent<AULayer>());

            GameObject bigstar_particle_object = GameObject.Find("_22_pg07_big_stars_"+i+"_particle");
            bigstar_particle_object.transform.localEulerAngles = new Vector3(0,0,-deg);
            _bigstar_particle_systems.Add(bigstar_particle_object.GetComponent<ParticleSystem>());
            m_is_star_playing.Add(false);

            // One fade animation per star, reused by FadeInStar on every tap.
            _starFadeInAnim.Add(new AUBasicAnim<float>());
        }

        if (PersonalizationData.Instance.IsMusicEnabled)
        {
            background_audio_source.Play();
        }
    }
		
	// Use this for initialization
	void Start ()
	{
		_text_fx_manager = (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
		
		// When the reader audio is ready, the callback loads it into text effect 0 and plays that
		// effect; the flag passed in is forwarded unchanged to LoadAudio.
		bool tts_audio_available = PersonalizationData.Instance.LoadReaderAudio(7, reader_audio_source, delegate(bool val) { 
			_text_fx_manager.LoadAudio(0, false, val);
			_text_fx_manager.PlayEffect(0, 0.5f, 1.0f);
		});
		
		whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
		PersonalizationData.Instance.LoadWhispererAudio(7, whisperer_audio_source);
        CreateDisplayer();
        // CreateDisplayer must run first so the coroutine receives the filled list.
        StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
    }

    void Update()
    {
        // While the page transition reports disabled, star fades are not advanced, so they pause
        // rather than finish.
        if (GetComponent<BrimeNiaPageTransition>().disabled)
            return;

        for (int i = 0; i < _starFadeInAnim.Count; ++i)
        {
            _starFadeInAnim[i].Update();
        }
    }

    /// <summary>
    /// Waits _star_animation_duration, then re-shows the star and fades its opacity from 0 to 1
    /// over one second. Clearing the flag afterwards lets the star be tapped again.
    /// </summary>
    IEnumerator FadeInStar(AULayer layer, int index)
    {
        yield return new WaitForSeconds(_star_animation_duration);

        // Targets left from an earlier tap are removed, so each run drives only this layer's
        // opacity once.
        _starFadeInAnim[index].RemoveAllTargets();
        layer.renderer.enabled = true;

        _starFadeInAnim[index].duration = 1.0f;
        _starFadeInAnim[index].fromValue = 0;
        _starFadeInAnim[index].toValue = 1;
        _starFadeInAnim[index].AddTarget( (float val) => {
            layer.opacity = val;
        });
        _starFadeInAnim[index].Play(true);
        m_is_star_playing[index] = false;
    }

	public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
	{
        for (int i = 0; i < _bigstar_layers.Count;++i )
        {
            // Every star is checked; a star already in its burst-and-wait cycle is skipped.
            if (layer == _bigstar_layers[i] && m_is_star_playing[i] == false)
            {
                Debug.Log("call star: " + i);
                m_is_star_playing[i] = true;
                // Emits ten particles and reads the first ten back. Index 0 gets size 42 and
                // lifetime 3; the rest get a random size between 10 and 42 and a lifetime between
                // 1 and 3. They are then written back.
                m_particles = new ParticleSystem.Particle[m_number_of_small_stars];
                _bigstar_particle_systems[i].Emit(m_number_of_small_stars);
                _bigstar_particle_systems[i].GetParticles(m_particles);
                m_particles[0].size = 42;
                m_particles[0].lifetime = _star_life;
                
                for(int t=1;t<m_number_of_small_stars;++t)
                {
                    m_particles[t].size = UnityEngine.Random.Range(10f,42f);
                    m_particles[t].lifetime = UnityEngine.Random.Range(1f,_star_life);
                }
                _bigstar_particle_systems[i].SetParticles(m_particles, m_number_of_small_stars);

                _bigstar_layers[i].renderer.enabled = false; // don't show the star at the beginning of emission

                StartCoroutine(FadeInStar(_bigstar_layers[i], i));
            }
        }
        
        // Whisper and glow start only when the glow is not already playing, so repeated taps
        // during a whisper do nothing.
        if (layer == _moon)
		{
			if (!_moon_glow_anim.isPlayingAnim)
			{
				whisperer_audio_source.Play();
				
				PlayMoonAnim();
				
				StartCoroutine( StopMoonAnim() );
			}
		}
		else if (layer == _baby)
		{
			if (!_baby_anim.isPlayingAnim)
			{
				// Plays once; a tap while it is still playing is ignored.
				PlayBabyAnim(AUAnimations.AnimationType.Once);
			}
		}
		
		// All four touch handlers return false, whatever layer was touched.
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
	
	void PlayMoonAnim()
	{
		_moon_glow_anim.gameObject.renderer.enabled = true;
		_moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
	}
	
	/// <summary>
	/// The wait length is read from whisperer_audio_source.clip when the moon is tapped, so the
	/// glow lasts as long as whichever whisper clip is loaded.
	/// </summary>
	IEnumerator StopMoonAnim()
	{
		// Stop when the whisper ends
		yield return new WaitForSeconds(whisperer_audio_source.clip.length);
		
		_moon_glow_anim.StopAllAnims();
		_moon_glow_anim.gameObject.renderer.enabled = false;
	}
	
	void PlayBabyAnim(AUAnimations.AnimationType animType)
	{
		_baby_anim.PlayDefault(animType);
		baby_audio_source.Play();
	}
	
	void StopBabyAnim()
	{		
		_baby_anim.StopAllAnims();
	}		
}

}
