/*
 * Runs the moon-and-bears page. Awake looks up the moon layer, five bear layers, the moon glow,
 * each bear's body, shadow and ice animations, and the snow-letter script, then starts background
 * music when it is enabled. Start loads the reader and whisper audio for page 8 and runs the
 * incremental displayer. A moon tap plays the whisper with a looping glow that is stopped after
 * the clip length; a bear tap starts that bear's three animations looping. After every tap, once
 * all five bear body animations report playing, the snow-letter name display is started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{
public class BrimeNiaPage08 : MonoBehaviour , AUTouchListener
{
	AUTextFxManager _text_fx_manager;
	
	public AudioSource reader_audio_source; 
	public AudioSource whisperer_audio_source;	
	public AudioSource background_audio_source;
	
	/// <summary>
	/// Each bear layer and its body animation are found on the same scene object, so the tap target
	/// and the playing check refer to one object.
	/// </summary>
	AULayer _moon;
	AULayer _bear1;
	AULayer _bear2;
	AULayer _bear3;
	AULayer _bear4;
	AULayer _bear5;

	AUAnimations _moon_glow_anim;
	/// <summary>
	/// Each bear has three animations (body, shadow and ice), and the PlayBear and StopBear methods
	/// always drive them together.
	/// </summary>
	AUAnimations _bear1_anim;
	AUAnimations _bear1_shdw_anim;
	AUAnimations _bear1_ice_anim;
	AUAnimations _bear2_anim;
	AUAnimations _bear2_shdw_anim;
	AUAnimations _bear2_ice_anim;
	AUAnimations _bear3_anim;
	AUAnimations _bear3_shdw_anim;
	AUAnimations _bear3_ice_anim;
	AUAnimations _bear4_anim;
	AUAnimations _bear4_shdw_anim;
	AUAnimations _bear4_ice_anim;
	AUAnimations _bear5_anim;
	AUAnimations _bear5_shdw_anim;
	AUAnimations _bear5_ice_anim;
	
	/// <summary>
	/// Snow-letter name effect; OnLayerTouchBegan starts it and reads IsPlaying so it is not
	/// started again.
	/// </summary>
	BrimeNiaPage08_ParticleName _particle_name_script;

    List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();
    /// <summary>
    /// Two displayer elements: the background stars, and the first bear with its ice.
    /// </summary>
    void CreateDisplayer()
    {

        List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> displayers = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
        displayers.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] { "StarBgStar" }, 1, false, AUAnimations.AnimationType.Loop, "Background"));
        displayers.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] { "_bear01_", "_ice_01" }, 1, true, AUAnimations.AnimationType.Once, "bear01"));
        
        _displayer = BornIncrementalDisplayer.CreateDisplayer(displayers);
    }
    // Use this for initialization
    void Awake()
	{
        _moon = GameObject.Find("_3_pg08_moon").GetComponent<AULayer>();
		_bear1			= GameObject.Find("_7_pg08_bear01_01").GetComponent<AULayer>();
        _bear2 = GameObject.Find("_7_pg08_bear02_01").GetComponent<AULayer>();
        _bear3 = GameObject.Find("_7_pg08_bear03_01").GetComponent<AULayer>();
        _bear4 = GameObject.Find("_7_pg08_bear04_01").GetComponent<AULayer>();
        _bear5 = GameObject.Find("_7_pg08_bear05_01").GetComponent<AULayer>();
		
		_moon_glow_anim = GameObject.Find("_4_pg08_moon_glow").GetComponent<AUAnimations>();
		_bear1_anim			= GameObject.Find("_7_pg08_bear01_01").GetComponent<AUAnimations>();
		_bear1_shdw_anim	= GameObject.Find("_6_pg08_bear01_shdw_01").GetComponent<AUAnimations>();
		_bear1_ice_anim		= GameObject.Find("_8_pg08_ice_01").GetComponent<AUAnimations>();
        _bear2_anim = GameObject.Find("_7_pg08_bear02_01").GetComponent<AUAnimations>();
        _bear2_shdw_anim = GameObject.Find("_6_pg08_bear02_shdw_01").GetComponent<AUAnimations>();
        _bear2_ice_anim = GameObject.Find("_8_pg08_ice_02").GetComponent<AUAnimations>();
        _bear3_anim = GameObject.Find("_7_pg08_bear03_01").GetComponent<AUAnimations>();
        _bear3_shdw_anim = GameObject.Find("_6_pg08_bear03_shdw_01").GetComponent<AUAnimations>();
        _bear3_ice_anim = GameObject.Find("_8_pg08_ice_03").GetComponent<AUAnimations>();
        _bear4_anim = GameObject.Find("_7_pg08_bear04_01").GetComponent<AUAnimations>();
        _bear4_shdw_anim = GameObject.Find("_6_pg08_bear04_shdw_01").GetComponent<AUAnimations>();
        _bear4_ice_anim = GameObject.Find("_8_pg08_ice_04").GetComponent<AUAnimations>();
        _bear5_anim = GameObject.Find("_7_pg08_bear05_01").GetComponent<AUAnimations>();
        _bear5_shdw_anim = GameObject.Find("_6_pg08_bear05_shdw_01").GetComponent<AUAnimations>();
        _bear5_ice_anim = GameObject.Find("_8_pg08_ice_05").GetComponent<AUAnimations>();

        // The same object the name script uses as the parent of its letters.
        _particle_name_script = (BrimeNiaPage08_ParticleName)GameObject.Find("_pg08_particle_name").GetComponent(typeof(BrimeNiaPage08_ParticleName));

        if (PersonalizationData.Instance.IsMusicEnabled)
        {
            background_audio_source.Play();
        }
    }
		
	// Use this for initialization
	void Start ()
	{
		_text_fx_manager = (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
		
		// Page number 8 selects this page's narration; the callback loads it into text effect 0
		// and plays it.
		bool tts_audio_available = PersonalizationData.Instance.LoadReaderAudio(8, reader_audio_source, delegate(bool val) { 
			_text_fx_manager.LoadAudio(0, false, val);
			_text_fx_manager.PlayEffect(0, 0.5f, 1.0f);
		});
		
		whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
		// Page 8's whisper goes into the shared moon-whisperer source found by name, which
		// replaces the inspector-assigned value.
		PersonalizationData.Instance.LoadWhispererAudio(8, whisperer_audio_source);
        CreateDisplayer();
        // CreateDisplayer runs first so Display receives the filled list.
        StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
    }

	public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
	{
		// The branches are exclusive, so one tap starts at most the moon or one bear.
		if (layer == _moon)
		{
			if (!_moon_glow_anim.isPlayingAnim)
			{
				whisperer_audio_source.Play();
				
				PlayMoonAnim();
				
				StartCoroutine( StopMoonAnim() );
			}
		}
		else if (layer == _bear1)
		{
			// A bear that is already animating is left alone, so repeat taps do not restart it.
			if (!_bear1_anim.isPlayingAnim)
			{
				PlayBear1Anim(AUAnimations.AnimationType.Loop);
			}
		}
		else if (layer == _bear2)
		{
			if (!_bear2_anim.isPlayingAnim)
			{
				PlayBear2Anim(AUAnimations.AnimationType.Loop);
			}
		}
		else if (layer == _bear3)
		{
			if (!_bear3_anim.isPlayingAnim)
			{
				PlayBear3Anim(AUAnimations.AnimationType.Loop);
			}
		}
		else if (layer == _bear4)
		{
			if (!_bear4_anim.isPlayingAnim)
			{
				PlayBear4Anim(AUAnimations.AnimationType.Loop);
			}
		}
		else if (layer == _bear5)
		{
			if (!_bear5_anim.isPlayingAnim)
			{
				PlayBear5Anim(AUAnimations.AnimationType.Loop);
			}
		}
		
		// Checked after every tap, including taps on the moon or any other layer, so the name
		// starts on the first tap after all five bodies report playing; IsPlaying skips the call
		// once it has started.
		if (_bear1_anim.isPlayingAnim && _bear2_anim.isPlayingAnim && _bear3_anim.isPlayingAnim && _bear4_anim.isPlayingAnim && _bear5_anim.isPlayingAnim)
		{
			if (!_particle_name_script.IsPlaying)
			{
				_particle_name_script.Play();
			}
		}
		
		// All touch handlers return false regardless of the layer.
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
	/// Hides the glow again once the whisper clip's length has passed, using whatever clip the
	/// whisperer source held when the moon was tapped.
	/// </summary>
	IEnumerator StopMoonAnim()
	{
		// Stop when the whisper ends
		yield return new WaitForSeconds(whisperer_audio_source.clip.length);
		
		_moon_glow_anim.StopAllAnims();
		_moon_glow_anim.gameObject.renderer.enabled = false;
	}
	
	/// <summary>
	/// Starts body, shadow and ice with the same animation type so the three layers stay in step;
	/// PlayBear2Anim to PlayBear5Anim do the same for their bears.
	/// </summary>
	void PlayBear1Anim(AUAnimations.AnimationType animType)
	{
		_bear1_anim.PlayDefault(animType);
		_bear1_shdw_anim.PlayDefault(animType);
		_bear1_ice_anim.PlayDefault(animType);
	}
	
	/// <summary>
	/// Stops all three of bear 1's animations; the other StopBear methods mirror it for their
	/// bears.
	/// </summary>
	void StopBear1Anim()
	{		
		_bear1_anim.StopAllAnims();
		_bear1_shdw_anim.StopAllAnims();
		_bear1_ice_anim.StopAllAnims();
	}	
	
	void PlayBear2Anim(AUAnimations.AnimationType animType)
	{
		_bear2_anim.PlayDefault(animType);
		_bear2_shdw_anim.PlayDefault(animType);
		_bear2_ice_anim.PlayDefault(animType);
	}
	
	void StopBear2Anim()
	{		
		_bear2_anim.StopAllAnims();
		_bear2_shdw_anim.StopAllAnims();
		_bear2_ice_anim.StopAllAnims();
	}
	
	void PlayBear3Anim(AUAnimations.AnimationType animType)
	{
		_bear3_anim.PlayDefault(animType);
		_bear3_shdw_anim.PlayDefault(animType);
		_bear3_ice_anim.PlayDefault(animType);
	}
	
	void StopBear3Anim()
	{		
		_bear3_anim.StopAllAnims();
		_bear3_shdw_anim.StopAllAnims();
		_bear3_ice_anim.StopAllAnims();
	}	
	
	void PlayBear4Anim(AUAnimations.AnimationType animType)
	{
		_bear4_anim.PlayDefault(animType);
		_bear4_shdw_anim.PlayDefault(animType);
		_bear4_ice_anim.PlayDefault(animType);
	}
	
	void StopBear4Anim()
	{		
		_bear4_anim.StopAllAnims();
		_bear4_shdw_anim.StopAllAnims();
		_bear4_ice_anim.StopAllAnims();
	}	
	
	void PlayBear5Anim(AUAnimations.AnimationType animType)
	{
		_bear5_anim.PlayDefault(animType);
		_bear5_shdw_anim.PlayDefault(animType);
		_bear5_ice_anim.PlayDefault(animType);
	}
	
	void StopBear5Anim()
	{		
		_bear5_anim.StopAllAnims();
		_bear5_shdw_anim.StopAllAnims();
		_bear5_ice_anim.StopAllAnims();
	}	
}

}
