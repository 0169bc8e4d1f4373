/*
 * Drives an interactive page. On load it starts the background music if music is enabled, loads
 * the reader, name and whisperer audio, gives the name audio to three goose objects, and starts a
 * coroutine that reveals background elements in turn. Touching the moon plays the whisper clip
 * while a looping glow shows, and a coroutine hides the glow after the clip's length. Touching the
 * lighthouse plays its animation once. Each animation end replays it while a finger is still down,
 * so holding the touch keeps it cycling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Calmenia.BookEngine.Spells;
using ex.BookEngine2D.Physics.Touch;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaPage09 : MonoBehaviour, AUAnimationsListener, AUTouchListener
	{
		/// <summary>
		/// Looked up in Start before the reader audio is requested, so the load callback below can
		/// use it.
		/// </summary>
		private AUTextFxManager _text_fx_manager = null;

		public AudioSource name_audio_source = null;
		public AudioSource reader_audio_source = null;
		public AudioSource whisperer_audio_source = null;
		public AudioSource background_audio_source = null;

		private AULayer _moon;
		private AULayer _lighthouse;
		private AUAnimations _moon_glow_anim;
		private AUAnimations _lighthouse_anim;

		/// <summary>
		/// Set by a touch on the lighthouse and cleared when a touch ends on any layer.
		/// OnAnimationEnded reads it to decide whether to replay.
		/// </summary>
		private bool _lighthouse_finger_down;
		/// <summary>
		/// Stops a new touch from restarting the lighthouse animation while a run is in progress.
		/// It is cleared in OnAnimationEnded.
		/// </summary>
		private bool _lighthouse_anim_is_playing;

		private List<BornIncrementalDisplayer> _displayer = new List<BornIncrementalDisplayer>();

		/// <summary>
		/// Names three background elements and hands them to BornIncrementalDisplayer. Start builds
		/// this list before it starts the Display coroutine on it.
		/// </summary>
		private void CreateDisplayer()
		{
			List<BornIncrementalDisplayer.BornIncrementalDisplayerElement> elements = new List<BornIncrementalDisplayer.BornIncrementalDisplayerElement>();
			elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"StarBgStar"}, 1.0f, false, AUAnimations.AnimationType.Loop, "Background"));
			elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_wave"}, 1.0f, true, AUAnimations.AnimationType.Loop, "Background"));
			elements.Add(new BornIncrementalDisplayer.BornIncrementalDisplayerElement(new string[]{"_lighthouse"}, 1.0f, true, AUAnimations.AnimationType.Once, "Background"));

			_displayer = BornIncrementalDisplayer.CreateDisplayer(elements);
		}

		void Awake()
		{
			// Each lookup expects the named object to exist and carry the component. If it is
			// missing, the chained GetComponent call throws here.
			_moon = GameObject.Find("_3_pg09_moon").GetComponent<AULayer>();
			_lighthouse = GameObject.Find("_8_pg09_Light-house_ul").GetComponent<AULayer>();

			_moon_glow_anim = GameObject.Find("_2_pg09_moon_glow").GetComponent<AUAnimations>();
			
			_lighthouse_anim = GameObject.Find("_47_pg09_lighthouse_01").GetComponent<AUAnimations>();

			// bg
			if(PersonalizationData.Instance.IsMusicEnabled)
			{
				this.background_audio_source.Play();
			}
		}

		// Use this for initialization
		void  Start () 
		{
			_text_fx_manager = (AUTextFxManager)GameObject.Find("BrimeNiaTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));

			// audio			
			PersonalizationData.Instance.LoadReaderAudio(9, this.reader_audio_source, 
			(bool result)=>{
				_text_fx_manager.LoadAudio(0, false, result);
				_text_fx_manager.PlayEffect(0, 0.5f, 1);
			});
			PersonalizationData.Instance.LoadNameAudio(this.name_audio_source, "duck");
			
			// Replaces any AudioSource assigned in the Inspector with the scene's shared whisperer
			// source.
			this.whisperer_audio_source = GameObject.Find("BrimeNiaMoonWhispererAudioSource").GetComponent<AudioSource>();
			PersonalizationData.Instance.LoadWhispererAudio(9, this.whisperer_audio_source);

			_lighthouse_finger_down = false;
			// Finds Goose2D01, Goose2D02 and Goose2D03, with the index formatted to two digits,
			// and gives each the name audio source.
			for(int i = 0; i < 3; i++)
			{
				BrimeNiaGoose2D goose2D = GameObject.Find("Goose2D" + (i + 1).ToString("00")).GetComponent<BrimeNiaGoose2D>();
				goose2D.SetAudioSource(this.name_audio_source);
			}

			CreateDisplayer();
			StartCoroutine(BornIncrementalDisplayer.Display(_displayer));
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			Debug.Log("OnLayerTouchBegan: " + layer.name);

			// Touches while the glow is running are ignored, so the whisper cannot be restarted
			// mid-clip.
			if (layer == _moon)
			{
				if (!_moon_glow_anim.isPlayingAnim)
				{
					whisperer_audio_source.Play();
					PlayMoonAnim();
					StartCoroutine(StopMoonAnim());
				}
			}
			else if (layer == _lighthouse)
			{
				_lighthouse_finger_down = true;
				if (!_lighthouse_anim_is_playing)
					PlayLighthouseAnim(AUAnimations.AnimationType.Once);
			}

			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			// Clears the hold flag when a touch ends on any layer, not only the lighthouse.
			_lighthouse_finger_down = false;

			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{ }

		/// <summary>
		/// Handles every animation end reported to this listener, not just the lighthouse's. It
		/// always clears the playing flag and plays the lighthouse once more while a finger is
		/// held, so a held touch repeats the animation back to back.
		/// </summary>
		public void OnAnimationEnded(AUAnimations anim)
		{
			_lighthouse_anim_is_playing = false;

			if (_lighthouse_finger_down)
				PlayLighthouseAnim(AUAnimations.AnimationType.Once);
		}

		#region Moon glow
		private void PlayMoonAnim()
		{
			// The glow renderer stays off while idle and is switched on only for the length of a
			// play.
			_moon_glow_anim.gameObject.renderer.enabled = true;
			_moon_glow_anim.PlayDefault(AUAnimations.AnimationType.Loop);
		}
		
		IEnumerator StopMoonAnim()
		{
			// Waits the whisper clip's length, so glow and voice end together. The clip must
			// already be loaded when the moon is touched.
			yield return new WaitForSeconds(whisperer_audio_source.clip.length);
			_moon_glow_anim.StopAllAnims();
			
			_moon_glow_anim.gameObject.renderer.enabled = false;
		}
		#endregion

		#region Lighthouse
		private void PlayLighthouseAnim(AUAnimations.AnimationType animType)
		{
			_lighthouse_anim.PlayDefault(animType);
			_lighthouse_anim_is_playing = true;
		}
		
		private void StopLighthouseAnim()
		{
			_lighthouse_anim.StopAllAnims();
			_lighthouse_anim_is_playing = false;
		}
		#endregion
	}
}
