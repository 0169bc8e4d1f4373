/*
 * Runs page 11, the kitchen: a background video, three touchable glow hotspots and text with its
 * read-aloud audio. When the scene transition ends, the background plays, the text is set and all
 * three glows start. Touching a glow plays that glow's one-shot clip, hides every glow and, six
 * seconds later, lights the next glow in the rotation. When a one-shot clip ends, the base bg_1
 * video is reloaded. Update watches the text audio source and calls SetText a second time, once,
 * after the audio stops.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.TeddyDay{
	public class DalviZaTeddyDayPage11Kitchen : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener {
		
		private AUVideoSprite _videoBackground;
		private GlowSprite _cupboardGlow;
		private GlowSprite _cupboard2Glow;
		private GlowSprite _plateGlow;
		private AudioSource _textAudioSource;
		/// <summary>
		/// Keeps the second SetText call from Update to once per reading; cleared again when the
		/// language changes.
		/// </summary>
		private bool _textAudioCompleteNotified;
		/// <summary>
		/// Index of the glow last touched: 0 is the first cupboard, 1 the second cupboard, 2 the
		/// plate. ActivateOverlay advances it before lighting the next glow.
		/// </summary>
		private int _whichOverlay;
		/// <summary>
		/// Set only by the SetText callback; until then Update does not treat a silent source as
		/// finished.
		/// </summary>
		private bool _textAudioIsPlayed;
		
		private GameObject[] _text_go = new GameObject[2];
		
		// Use this for initialization
		void Awake () {
			
			_text_go[0] = GameObject.Find("pg11_text_gameobject");
			_text_go[1] = GameObject.Find("pg11_text_gameobject2");
			
			// Registers OnLanguageChanged with the scene component, so this page redoes its own
			// text on a language switch.
			GetComponent<TeddyDayScene>().languageChangeFunc = new TeddyDayScene.LanguageChangeFunc(OnLanguageChanged);
			
			_videoBackground = GameObject.Find("1_pg11_Video_Background").GetComponent<AUVideoSprite>();
			// Loaded at 1024x768 here, but not played until OnSceneTransitionEnded.
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page11_bg_1_anim.m4v", 1024, 768);
			
			_cupboardGlow = GameObject.Find("2_pg11_Cup_Board_Glow").GetComponent<GlowSprite>();
			// All three glows stay hidden until the scene transition ends.
			_cupboardGlow.renderer.enabled = false;
			
			_cupboard2Glow = GameObject.Find("3_pg11_Cup_Board2_Glow").GetComponent<GlowSprite>();
			_cupboard2Glow.renderer.enabled = false;
			
			_plateGlow = GameObject.Find("4_pg11_Plate_Glow").GetComponent<GlowSprite>();
			_plateGlow.renderer.enabled = false;
			
			_textAudioSource = GameObject.Find("pg11_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
		}
		
		/// <summary>
		/// Clears both audio flags so Update can make the completion call again for the new
		/// language, then sets the text the same way OnSceneTransitionEnded does.
		/// </summary>
		public void OnLanguageChanged(PageManager.LanguageVersion language) {
			
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 11, _text_go, _textAudioSource, true, delegate(Object val) {
				
				_textAudioIsPlayed = true;
				
			});
		}
		
		IEnumerator ActivateOverlay() {
			
			// Hides and stops every glow first, so at most one is lit after the wait.
			_cupboardGlow.renderer.enabled = false;
			_cupboardGlow.StopAnimation();
			_cupboard2Glow.renderer.enabled = false;
			_cupboard2Glow.StopAnimation();
			_plateGlow.renderer.enabled = false;
			_plateGlow.StopAnimation();
			
			yield return new WaitForSeconds(6.0f);
			
			// Wraps around three values: touching the first cupboard sets 0, so six seconds later
			// (0+1)%3 = 1 lights the second cupboard; touching the plate (2) wraps back to 0.
			_whichOverlay = (_whichOverlay + 1) % 3;
			
			switch(_whichOverlay) {
			case 0:
				_cupboardGlow.renderer.enabled = true;
				_cupboardGlow.StartAnimation();
				break;
			case 1:
				_cupboard2Glow.renderer.enabled = true;
				_cupboard2Glow.StartAnimation();
				break;
			case 2:
				_plateGlow.renderer.enabled = true;
				_plateGlow.StartAnimation();
				break;
			}
		}
		
		/// <summary>
		/// Each matching glow records its index and swaps in its own clip, played with false; the
		/// rotation coroutine starts on every touch.
		/// </summary>
		public void OnGlowSpriteTouched(GlowSprite glow, float dist) {
			
			if (glow == _cupboardGlow) {
				_whichOverlay = 0;
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page11_bg_2_anim.m4v", 1024, 768);
				_videoBackground.Play(false);
			} else if (glow == _cupboard2Glow) {
				_whichOverlay = 1;
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page11_bg_3_anim.m4v", 1024, 768);
				_videoBackground.Play(false);
			} else if (glow == _plateGlow) {
				_whichOverlay = 2;
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page11_bg_4_anim.m4v", 1024, 768);
				_videoBackground.Play(false);
			}
			
			StartCoroutine(ActivateOverlay());
		}
		
		public void OnAnimationEnded(AUAnimations anim) {
		}
		
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName) {
			
			// Compares full paths, so each name must be built with the same videoFileDir prefix
			// used by Load; the end of any of the three touch clips brings back bg_1 with
			// Play(true).
			if (videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page11_bg_2_anim.m4v" || 
				videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page11_bg_3_anim.m4v" ||
				videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page11_bg_4_anim.m4v") {
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page11_bg_1_anim.m4v", 1024, 768);
				_videoBackground.Play(true);
			}
		}
		
		private void OnTextAudioComplete() {
			PageManager.Instance.SetText(new CoroutineManager(this), 11, _text_go, _textAudioSource, false, null);
		}
		
		void Update() {
			// The source test uses Unity's object truth check, which turns false once
			// OnSceneWillChange has destroyed the component, so the completion call is then
			// skipped.
			if (_textAudioIsPlayed && _textAudioSource  && !_textAudioSource.isPlaying && !_textAudioCompleteNotified) {
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}
		
		public void OnSceneTransitionEnded(AUScene scene) {
			
			_videoBackground.Play(true);
			
			PageManager.Instance.SetText(new CoroutineManager(this), 11, _text_go, _textAudioSource, true, delegate(Object val) {
				
				_textAudioIsPlayed = true;
				
			});
			
			_cupboardGlow.renderer.enabled = true;
			_cupboardGlow.StartAnimation();
			_cupboard2Glow.renderer.enabled = true;
			_cupboard2Glow.StartAnimation();
			_plateGlow.renderer.enabled = true;
			_plateGlow.StartAnimation();
		}
		
		public void OnSceneWillChange(AUScene scene) {
			
			// Destroyed at once, so the text audio does not carry into the next page.
			Object.DestroyImmediate(_textAudioSource);
			
			if (_videoBackground.IsPlaying) {
				_videoBackground.Pause();
			}
		}
		
		void OnDestroy() {
			
			// Drops every reference, including each text slot, when the component is destroyed.
			_videoBackground = null;
			_cupboardGlow = null;
			_cupboard2Glow = null;
			_plateGlow = null;
			_textAudioSource = null;
			for (int i = 0; i < _text_go.Length; i++) {
				_text_go[i] = null;
			}
			_text_go = null;
		}
	}
}
