/*
 * Drives an interactive book page. Awake binds the touchable layers and their animation components
 * by scene object name and starts background music when music is enabled. Start loads the reader,
 * name and whisperer audio, and runs the incremental displayer for the star background. Touching a
 * duck loops its animation and plays the name audio, and a System.Timers.Timer sized to that clip
 * ends it. The timer fires off the main thread, so its handler only stores the matching stop
 * method in a volatile field, and Update runs that method. A shared flag keeps ducks from starting
 * while one is animating, and touching the moon plays the whisperer audio with a glow that lasts
 * the clip's length.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Timers;

namespace Calmenia.BookEngine.Born {
public class BrimeNiaPage06 : MonoBehaviour, AUTouchListener {

    //Text
    private AUTextFxManager _text_fx_manager;

    // audio source
    public AudioSource name_audio_source;
    public AudioSource reader_audio_source;
    public AudioSource whisperer_audio_source;
    public AudioSource background_audio_source;

    /// <summary>
    /// Holds the timer from the most recent duck touch, with an interval of the name clip's length
    /// in milliseconds; each Play method replaces it.
    /// </summary>
    private Timer _name_timer;

    // clickable layers
    private AULayer _moon, _duck01_body, _duck01_head, _duck02_body, _duck02_head, _duck03, _duck04_body, _duck04_head;
    private AULayer _duck05_body, _duck05_head, _duck06_body, _duck06_head, _duck07;

    // animated layers
    private AUAnimations _moon_glow_anim;
    private AUAnimations _duck01_head_anim, _duck01_eye_anim, _duck02_head_anim, _duck02_eye_anim, _duck03_anim, _duck03_mouth_anim;
    private AUAnimations _duck03_shdw_anim, _duck04_head_anim, _duck04_eye_anim, _duck05_head_anim, _duck06_head_anim, _duck07_anim;
    /// <summary>
    /// Set by every PlayDuckNNAnim and cleared only by the matching stop method that Update runs.
    /// While it is true, duck touches are ignored, but the moon still responds.
    /// </summary>
    private bool _duckIsAnimating; // for control animation flag when touch
    /// <summary>
    /// Holds at most one pending stop; volatile, so Update on the main thread sees the write made
    /// by the timer's thread.
    /// </summary>
    private volatile ElapsedEventHandler _duck_stop_pending; // set on the timer thread, run in Update

    // book engine
	private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();

    /// <summary>
    /// Replaces the empty list in _displayer with what BornIncrementalDisplayer.CreateDisplayer
    /// builds from a single element naming one scene object; Start calls this before handing the
    /// list to the Display coroutine.
    /// </summary>
    private void CreateDisplayer()
    {
        List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements = 
            new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>
            {
                new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[] {"StarBgStar"}
                    , 1.0f, false, AUAnimations.AnimationType.Loop, "Background"),
            };
        _displayer = BornIncrementalDisplayer.CreateDisplayer(elements);
    }

	void Awake() {
        // GameObject.Find returns null for a missing name, so GetComponent here throws if any of
        // these scene objects is renamed or absent.
        _moon = GameObject.Find("_2_pg06_moon").GetComponent<AULayer>();
        _duck01_head = GameObject.Find("_21_pg06_duck01_head01").GetComponent<AULayer>();
        _duck01_body = GameObject.Find("_11_pg06_duck01_body").GetComponent<AULayer>();
        _duck02_head = GameObject.Find("_19_pg06_duck02_head01").GetComponent<AULayer>();
        _duck02_body = GameObject.Find("_9_pg06_duck02_body").GetComponent<AULayer>();
        _duck03 = GameObject.Find("_18_pg06_duck03_01").GetComponent<AULayer>();
        _duck04_body = GameObject.Find("_8_pg06_duck04_body").GetComponent<AULayer>();
        _duck04_head = GameObject.Find("_14_pg06_duck04_head01").GetComponent<AULayer>();
        _duck05_body = GameObject.Find("_7_pg06_duck05_body").GetComponent<AULayer>();
        _duck05_head = GameObject.Find("_13_pg06_duck05_head01").GetComponent<AULayer>();
        _duck06_body = GameObject.Find("_6_pg06_duck06_body").GetComponent<AULayer>();
        _duck06_head = GameObject.Find("_12_pg06_duck06_head01").GetComponent<AULayer>();
        _duck07 = GameObject.Find("_10_pg06_duck07_01").GetComponent<AULayer>();

        _moon_glow_anim = GameObject.Find("_2_pg06_moon_glow").GetComponent<AUAnimations>();
        // Several objects serve twice: each head layer found above also supplies its AUAnimations,
        // so one GameObject carries both components.
        _duck01_head_anim = GameObject.Find("_21_pg06_duck01_head01").GetComponent<AUAnimations>();
        _duck01_eye_anim = GameObject.Find("_22_pg06_duck01_eye01").GetComponent<AUAnimations>();
        _duck02_head_anim = GameObject.Find("_19_pg06_duck02_head01").GetComponent<AUAnimations>();
        _duck02_eye_anim = GameObject.Find("_20_pg06_duck02_eye01").GetComponent<AUAnimations>();
        _duck03_anim = GameObject.Find("_18_pg06_duck03_01").GetComponent<AUAnimations>();
        _duck03_mouth_anim = GameObject.Find("_17_pg06_duck03_01_mouth01").GetComponent<AUAnimations>();
        _duck03_shdw_anim = GameObject.Find("_16_pg06_duck03_shadow_01").GetComponent<AUAnimations>();
        _duck04_head_anim = GameObject.Find("_14_pg06_duck04_head01").GetComponent<AUAnimations>();
        _duck04_eye_anim = GameObject.Find("_15_pg06_duck04_eye01").GetComponent<AUAnimations>();
        _duck05_head_anim = GameObject.Find("_13_pg06_duck05_head01").GetComponent<AUAnimations>();
        _duck06_head_anim = GameObject.Find("_12_pg06_duck06_head01").GetComponent<AUAnimations>();
        _duck07_anim = GameObject.Find("_10_pg06_duck07_01").GetComponent<AUAnimations>();
        // Background music depends only on the personalization setting; the other sources are left
        // to their loaders in Start.
        if (PersonalizationData.Instance.IsMusicEnabled) {
            background_audio_source.Play();
        }
	}

	void Start()
	{
		// text portion                                                                                                                                                                                               
		_text_fx_manager = (AUTextFxManager) (GameObject.Find ("BrimeNiaTextFxWord_Manager").GetComponent(typeof (AUTextFxManager)));
		// The text effect is loaded and played from inside the callback, so it starts only when
		// LoadReaderAudio hands over the loaded value, not when Start runs.
		bool has_audio = PersonalizationData.Instance.LoadReaderAudio(6, reader_audio_source, (val) => {
						_text_fx_manager.LoadAudio (0, false, val);
						_text_fx_manager.PlayEffect (0, 0.5f, 1);
				});

        PersonalizationData.Instance.LoadNameAudio(name_audio_source, "duck");
        // Overwrites any inspector-assigned whisperer source with the one found in the scene, so
        // LoadWhispererAudio and the moon touch both use this one.
        whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
        PersonalizationData.Instance.LoadWhispererAudio(6, whisperer_audio_source);
		CreateDisplayer();
        // CreateDisplayer must run first; otherwise Display would receive the empty list from the
        // field initializer.
        StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
	}

	//handle user-interactions
	public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
	{
		// Body and head of the same duck lead to the same animation. For ducks 03 and 07 a single
		// layer serves as the whole touch target.
		if(layer == _duck01_body || layer == _duck01_head) {
            if (!_duckIsAnimating)
                PlayDuck01Anim(AUAnimations.AnimationType.Loop);
        } else if(layer == _duck02_body || layer == _duck02_head) {
            if (!_duckIsAnimating)
                PlayDuck02Anim(AUAnimations.AnimationType.Loop);
        } else if(layer == _duck03) {
            if (!_duckIsAnimating)
                PlayDuck03Anim(AUAnimations.AnimationType.Loop);
        } else if(layer == _duck04_body || layer == _duck04_head) {
            if (!_duckIsAnimating)
                PlayDuck04Anim(AUAnimations.AnimationType.Loop);
        } else if(layer == _duck05_body || layer == _duck05_head) {
            if (!_duckIsAnimating)
                PlayDuck05Anim(AUAnimations.AnimationType.Loop);
        } else if(layer == _duck06_body || layer == _duck06_head) {
            if (!_duckIsAnimating)
                PlayDuck06Anim(AUAnimations.AnimationType.Loop);
        } else if(layer == _duck07) {
            if (!_duckIsAnimating)
                PlayDuck07Anim(AUAnimations.AnimationType.Loop);
        } else if (layer == _moon && !_moon_glow_anim.isPlayingAnim) {
            whisperer_audio_source.Play();
            PlayMoonAnim();
            StartCoroutine(StopMoonAnim());
		}

		// Every touch, handled or not, returns false.
		return false;
	}

	//else...
	public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
		// we don't care about this event, but this code is reqd. to satisfy the interface
		return false;
	}

	public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
		// we don't care about this event, but this code is reqd. to satisfy the interface
		return false;
	}

	public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
		// we don't care about this event, but this code is reqd. to satisfy the interface
	}

    private void PlayMoonAnim() {
        // The glow renderer is shown only for the animation; StopMoonAnim hides it again.
        _moon_glow_anim.gameObject.renderer.enabled = true;
        _moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
    }

    IEnumerator StopMoonAnim()
    {
        // Waits the clip's length in seconds; for a 3.2 s whisper, the glow stops and hides 3.2 s
        // after the touch.
        yield return new WaitForSeconds(whisperer_audio_source.clip.length);
        _moon_glow_anim.StopAllAnims();
        _moon_glow_anim.gameObject.renderer.enabled = false;
    }

    /// <summary>
    /// Starts the head and eye loops, sets the busy flag, plays the name audio and arms a one-shot
    /// timer; every PlayDuckNNAnim follows this pattern.
    /// </summary>
    private void PlayDuck01Anim(AUAnimations.AnimationType animType) {
        _duck01_head_anim.PlayDefault(animType);
        _duck01_eye_anim.PlayDefault(animType);

        _duckIsAnimating = true;
        name_audio_source.Play();
        // The clip length is in seconds and Timer wants milliseconds: a 1.5 s name clip gives a
        // 1500 ms interval.
        _name_timer = new System.Timers.Timer(name_audio_source.clip.length * 1000);
        // Elapsed runs on a thread-pool thread, where Unity objects are not touched, so the
        // handler only records which stop method Update should call.
        _name_timer.Elapsed += delegate { _duck_stop_pending = StopDuck01Anim; };
        // With AutoReset false the timer fires once and does not repeat.
        _name_timer.AutoReset = false;
        _name_timer.Enabled = true;
    }

    void Update() {
        // Reads the field once into a local and clears it before calling, so each recorded stop
        // runs only once even if the timer thread writes again.
        ElapsedEventHandler stop = _duck_stop_pending;
        if (stop != null) {
            _duck_stop_pending = null;
            // The stop methods ignore their arguments, so null sender and event args are passed.
            stop(null, null);
        }
    }

    /// <summary>
    /// Called from Update on Unity's main thread once the name timer has elapsed.
    /// </summary>
    private void StopDuck01Anim(System.Object sender, ElapsedEventArgs e) {
        // Stops both of duck01's loops and then frees the flag so another duck can be started.
        _duck01_head_anim.StopAllAnims();
        _duck01_eye_anim.StopAllAnims();

        _duckIsAnimating = false;
    }

    private void PlayDuck02Anim(AUAnimations.AnimationType animType) {
        // Same pattern as duck01, using duck02's head and eye animations.
        _duck02_head_anim.PlayDefault(animType);
        _duck02_eye_anim.PlayDefault(animType);

        _duckIsAnimating = true;
        name_audio_source.Play();
        _name_timer = new System.Timers.Timer(name_audio_source.clip.length * 1000);
        _name_timer.Elapsed += delegate { _duck_stop_pending = StopDuck02Anim; };
        _name_timer.AutoReset = false;
        _name_timer.Enabled = true;
    }

    private void StopDuck02Anim(System.Object sender, ElapsedEventArgs e) {
        _duck02_head_anim.StopAllAnims();
        _duck02_eye_anim.StopAllAnims();

        _duckIsAnimating = false;
    }

    private void PlayDuck03Anim(AUAnimations.AnimationType animType) {
        // Duck03 animates its body, mouth and shadow together.
        _duck03_anim.PlayDefault(animType);
        _duck03_mouth_anim.PlayDefault(animType);
        _duck03_shdw_anim.PlayDefault(animType);

        _duckIsAnimating = true;
        name_audio_source.Play();
        _name_timer = new System.Timers.Timer(name_audio_source.clip.length * 1000);
        _name_timer.Elapsed += delegate { _duck_stop_pending = StopDuck03Anim; };
        _name_timer.AutoReset = false;
        _name_timer.Enabled = true;
    }

    private void StopDuck03Anim(System.Object sender, ElapsedEventArgs e) {
        // Unlike the other stop methods, this one replays the three animations once instead of
        // stopping them, and it clears the flag right away without waiting for that pass to
        // finish.
        _duck03_anim.PlayDefault(AUAnimations.AnimationType.Once);
        _duck03_mouth_anim.PlayDefault(AUAnimations.AnimationType.Once);
        _duck03_shdw_anim.PlayDefault(AUAnimations.AnimationType.Once);

        _duckIsAnimating = false;
    }

    private void PlayDuck04Anim(AUAnimations.AnimationType animType) {
        // Same head-and-eye pattern as duck01, for duck04.
        _duck04_head_anim.PlayDefault(animType);
        _duck04_eye_anim.PlayDefault(animType);

        _duckIsAnimating = true;
        name_audio_source.Play();
        _name_timer = new System.Timers.Timer(name_audio_source.clip.length * 1000);
        _name_timer.Elapsed += delegate { _duck_stop_pending = StopDuck04Anim; };
        _name_timer.AutoReset = false;
        _name_timer.Enabled = true;
    }

    private void StopDuck04Anim(System.Object sender, ElapsedEventArgs e) {
        _duck04_head_anim.StopAllAnims();
        _duck04_eye_anim.StopAllAnims();

        _duckIsAnimating = false;
    }

    private void PlayDuck05Anim(AUAnimations.AnimationType animType) {
        // Ducks 05 and 06 animate only their head, so their stop methods also stop one component.
        _duck05_head_anim.PlayDefault(animType);

        _duckIsAnimating = true;
        name_audio_source.Play();
        _name_timer = new System.Timers.Timer(name_audio_source.clip.length * 1000);
        _name_timer.Elapsed += delegate { _duck_stop_pending = StopDuck05Anim; };
        _name_timer.AutoReset = false;
        _name_timer.Enabled = true;
    }

    private void StopDuck05Anim(System.Object sender, ElapsedEventArgs e) {
        _duck05_head_anim.StopAllAnims();

        _duckIsAnimating = false;
    }

    private void PlayDuck06Anim(AUAnimations.AnimationType animType) {
        _duck06_head_anim.PlayDefault(animType);

        _duckIsAnimating = true;
        name_audio_source.Play();
        _name_timer = new System.Timers.Timer(name_audio_source.clip.length * 1000);
        _name_timer.Elapsed += delegate { _duck_stop_pending = StopDuck06Anim; };
        _name_timer.AutoReset = false;
        _name_timer.Enabled = true;
    }

    private void StopDuck06Anim(System.Object sender, ElapsedEventArgs e) {
        _duck06_head_anim.StopAllAnims();

        _duckIsAnimating = false;
    }

    private void PlayDuck07Anim(AUAnimations.AnimationType animType) {
        // Duck07 has a single animation for its whole body, matching its single touch layer.
        _duck07_anim.PlayDefault(animType);

        _duckIsAnimating = true;
        name_audio_source.Play();
        _name_timer = new System.Timers.Timer(name_audio_source.clip.length * 1000);
        _name_timer.Elapsed += delegate { _duck_stop_pending = StopDuck07Anim; };
        _name_timer.AutoReset = false;
        _name_timer.Enabled = true;
    }

    private void StopDuck07Anim(System.Object sender, ElapsedEventArgs e) {
        // Stops duck07's only animation and frees the flag.
        _duck07_anim.StopAllAnims();

        _duckIsAnimating = false;
    }
}
}
