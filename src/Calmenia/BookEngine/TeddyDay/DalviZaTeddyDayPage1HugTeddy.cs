/*
 * Runs page 1: a background clip played only on touch, two glow hotspots, a mice drop animation, a
 * smooch sound and text with its read-aloud audio. After the scene transition, the text is set and
 * a coroutine that restarts itself lights the two glows in turn, every four seconds. Touching the
 * teddy plays the background with the smooch; touching the mice leg plays the drop animation once.
 * Either touch is ignored while its clip is still playing.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.TeddyDay{
	public class DalviZaTeddyDayPage1HugTeddy : MonoBehaviour, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener {
		
		private AUVideoSprite _videoBackground;
		private GlowSprite _teddyGlow;
		private GlowSprite _miceLegGlow;
		private AUAnimations _miceDropAnim;
		private AudioSource _textAudioSource;
		private AudioSource _smoochAudioSource;
		private bool _textAudioCompleteNotified;
		/// <summary>
		/// Toggles between 0 and 1. It starts at 0, so the first ActivateOverlay call flips it to 1
		/// and lights the mice leg glow.
		/// </summary>
		private int _whichOverlay;
		private bool _textAudioIsPlayed;
		
		/// <summary>
		/// Page 1 has a single text object.
		/// </summary>
		private GameObject[] _text_go = new GameObject[1];
		
		// Use this for initialization
		void Awake () {
			
			_text_go[0] = GameObject.Find("pg1_text_gameobject");
			
			GetComponent<TeddyDayScene>().languageChangeFunc = new TeddyDayScene.LanguageChangeFunc(OnLanguageChanged);
			
			_videoBackground = GameObject.Find("1_pg1_video_background").GetComponent<AUVideoSprite>();
			// Loaded but not played here; only a teddy touch starts it.
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page1_bg_anim.m4v", 1024, 768);
			
			_miceDropAnim = GameObject.Find("3_pg1_Mice").GetComponent<AUAnimations>();
			
			_teddyGlow = GameObject.Find("5_pg1_Teddy_Hug_Glow").GetComponent<GlowSprite>();
			_teddyGlow.renderer.enabled = false;
			
			_miceLegGlow = GameObject.Find("4_pg1_Mice_Leg_Glow").GetComponent<GlowSprite>();
			_miceLegGlow.renderer.enabled = false;
			
			_textAudioSource = GameObject.Find("pg1_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			_smoochAudioSource = GameObject.Find("pg1_Smooch_Audio").GetComponent<AudioSource>();
			
		}

		public void OnLanguageChanged(PageManager.LanguageVersion language) {
			
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			PageManager.Instance.SetText(new CoroutineManager(this), 1, _text_go, _textAudioSource, true, delegate(Object val) {
				
				_textAudioIsPlayed = true;
				
			});
		}
		
		IEnumerator ActivateOverlay() {
			
			// 1 - x swaps 0 and 1, so the value runs 1, 0, 1, 0 across passes four seconds apart.
			_whichOverlay = (1 - _whichOverlay);
			
			switch(_whichOverlay) {
			case 0:
				// The teddy glow is lit only while the background clip is idle; a pass that lands
				// on 0 during the hug clip lights nothing.
				if(!_videoBackground.IsPlaying)
				{
					_teddyGlow.renderer.enabled = true;
					_teddyGlow.StartAnimation();
				}
				break;
			case 1:
					_miceLegGlow.renderer.enabled = true;
					_miceLegGlow.StartAnimation();
				break;
			}
			
			// Each pass waits four seconds and then starts a fresh copy of itself, so each glow is
			// started again every eight seconds for as long as this component runs coroutines.
			yield return new WaitForSeconds(4.0f);

			StartCoroutine(ActivateOverlay());
		}
		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist) {
			
			// The IsPlaying and isPlayingAnim checks keep repeated touches from restarting a clip
			// or animation that is still playing.
			if (glow == _teddyGlow && _videoBackground.IsPlaying == false) {
				_videoBackground.Play(false);
				_smoochAudioSource.Play();
			} else if (glow == _miceLegGlow && _miceDropAnim.isPlayingAnim == false) {
				_miceDropAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
			}
		}
		
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName) {
		}
		
		public void OnAnimationEnded(AUAnimations anim) {
		}
		
		private void OnTextAudioComplete() {
			PageManager.Instance.SetText(new CoroutineManager(this), 1, _text_go, _textAudioSource, false, null);
		}
		
		void Update() {
			if (_textAudioIsPlayed && _textAudioSource  && !_textAudioSource.isPlaying && !_textAudioCompleteNotified) {
				// Logs the three values that allowed the call; because of the condition above,
				// they are always true, false and false here.
				Debug.Log("_textAudioIsPlayed:" + _textAudioIsPlayed + 
					",  \t_textAudioSource.isPlaying: " + _textAudioSource.isPlaying + 
					", _textAudioCompleteNotified: " + _textAudioCompleteNotified);
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}
		
		/// <summary>
		/// Unlike page 11, this page does not start the background here; it waits for a teddy
		/// touch.
		/// </summary>
		public void OnSceneTransitionEnded(AUScene scene) {
			
			PageManager.Instance.SetText(new CoroutineManager(this), 1, _text_go, _textAudioSource, true, delegate(Object val) {
				
				_textAudioIsPlayed = true;
				
			});
			
			StartCoroutine(ActivateOverlay());
		}
		
		
		
		public void OnSceneWillChange(AUScene scene) {
			
			Object.DestroyImmediate(_textAudioSource);
			// Both audio sources are destroyed, so neither keeps playing past the page change.
			Object.DestroyImmediate(_smoochAudioSource);
			
			if (_videoBackground.IsPlaying) {
				_videoBackground.Pause();
			}
		}
		
		void OnDestroy() {
			
			_videoBackground = null;
			_teddyGlow = null;
			_miceLegGlow = null;
			_miceDropAnim = null;
			_textAudioSource = null;
			_smoochAudioSource = null;
			for(int i=0; i<_text_go.Length; i++)
			{
				_text_go[i] = null;
			}
			_text_go = null;
		}
	}
}
