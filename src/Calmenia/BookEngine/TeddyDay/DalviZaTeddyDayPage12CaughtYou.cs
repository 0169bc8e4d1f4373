/*
 * Runs page 12: a background clip, one teddy glow hotspot and text with its read-aloud audio.
 * After the scene transition, the background plays, the text is set with a callback that marks the
 * audio as playing, and the teddy glow is shown. Touching the teddy replaces the background with
 * the caught clip, played with false. Update calls SetText again, once, after the text audio
 * stops.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.TeddyDay{
	public class DalviZaTeddyDayPage12CaughtYou : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener {
		
		private AUVideoSprite _videoBackground;
		private GlowSprite _teddyGlow;
		private AudioSource _textAudioSource;
		private bool _textAudioCompleteNotified;
		private int _whichOverlay;
		private bool _textAudioIsPlayed;
		
		/// <summary>
		/// Two text objects for page 12, passed to every SetText call.
		/// </summary>
		private GameObject[] _text_go = new GameObject[2];
		
		// Use this for initialization
		void Awake () {
			
			_text_go[0] = GameObject.Find("pg12_text_gameobject");
			_text_go[1] = GameObject.Find("pg12_text_gameobject2");
			
			GetComponent<TeddyDayScene>().languageChangeFunc = new TeddyDayScene.LanguageChangeFunc(OnLanguageChanged);
			
			_videoBackground = GameObject.Find("1_pg12_Video_Background").GetComponent<AUVideoSprite>();
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page12_movingHold_anim.m4v", 1024, 768);
			
			_teddyGlow = GameObject.Find("2_pg12_Teddy_Glow").GetComponent<GlowSprite>();
			// Hidden until ActivateOverlay runs after the transition.
			_teddyGlow.renderer.enabled = false;
			
			_textAudioSource = GameObject.Find("pg12_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
		}
		
		public void OnLanguageChanged(PageManager.LanguageVersion language) {
			
			// Resetting both flags lets Update make the completion call again for the text in the
			// new language.
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			PageManager.Instance.SetText(new CoroutineManager(this), 12, _text_go, _textAudioSource, true, delegate(Object val) {
				
				_textAudioIsPlayed = true;
				
			});
		}
		
		/// <summary>
		/// Shows the teddy glow and finishes after a one-frame yield; it is started only from
		/// OnSceneTransitionEnded.
		/// </summary>
		IEnumerator ActivateOverlay() {
			
			_teddyGlow.renderer.enabled = true;
			_teddyGlow.StartAnimation();
			yield return null;
		}
		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist) {
			// Other glows are ignored; each teddy touch reloads the caught clip and starts it
			// again.
			if (glow == _teddyGlow) {
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page12_caught_anim.m4v", 1024, 768);
				_videoBackground.Play(false);
			}
		}
		
		public void OnAnimationEnded(AUAnimations anim) {
		}
		
		/// <summary>
		/// Left empty, so nothing follows the caught clip on this page.
		/// </summary>
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName) {
		}
		
		private void OnTextAudioComplete() {
			PageManager.Instance.SetText(new CoroutineManager(this), 12, _text_go, _textAudioSource, false, null);
		}
		
		void Update() {
			// The source test is false once the AudioSource has been destroyed in
			// OnSceneWillChange.
			if (_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified) {
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}
		
		public void OnSceneTransitionEnded(AUScene scene) {
			
			_videoBackground.Play(true);
			
			PageManager.Instance.SetText(new CoroutineManager(this), 12, _text_go, _textAudioSource, true, delegate(Object val) {
				
				_textAudioIsPlayed = true;
				
			});
			
			StartCoroutine(ActivateOverlay());
		}

		public void OnSceneWillChange(AUScene scene) {
			
			// Destroyed at once so the text audio stops with the page change.
			Object.DestroyImmediate(_textAudioSource);
			
			if (_videoBackground.IsPlaying) {
				_videoBackground.Pause();
			}
		}
		
		void OnDestroy() {
			
			_videoBackground = null;
			_teddyGlow = null;
			_textAudioSource = null;
			for (int i = 0; i < _text_go.Length; i++) {
				_text_go[i] = null;
			}
			_text_go = null;
		}
	}
}
