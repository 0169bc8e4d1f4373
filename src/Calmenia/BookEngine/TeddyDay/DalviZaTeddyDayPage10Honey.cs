/*
 * Drives page 10: a background video, a glowing jar that plays a teddy pop-out animation when
 * touched, and narrated text. Awake caches the objects, loads the video, and registers
 * OnLanguageChanged with the scene's TeddyDayScene. When the scene transition ends, the page plays
 * the video, calls SetText with narration on, and starts the repeating glow. The SetText callback
 * sets _textAudioIsPlayed. Update then watches the audio source and, once it stops, calls SetText
 * once more with narration off. The two flags make this happen once per narration, and a language
 * change resets them.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Calmenia.BookEngine.TeddyDay
{
	public class DalviZaTeddyDayPage10Honey : MonoBehaviour, AUAnimationsListener, AUSceneListener,
		AUVideoSpriteListener, GlowSpriteListener {
		
		private AUVideoSprite _videoBackground;
		private GlowSprite _jarGlow;
		private AUAnimations _teddyPopoutAnim;
		private GameObject[] _text_go = new GameObject[2];
		
		private AudioSource _textAudioSource;
		private bool _textAudioCompleteNotified, _textAudioIsPlayed;
			
		void Awake ()
		{
			_text_go[0] = GameObject.Find("pg10_text_gameobject");
			_text_go[1] = GameObject.Find("pg10_text_gameobject2");
			GetComponent<TeddyDayScene>().languageChangeFunc = new TeddyDayScene.LanguageChangeFunc(OnLanguageChanged);

			_videoBackground = GameObject.Find("1_pg10_Video_Background").GetComponent<AUVideoSprite>();
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page10_bg_anim.m4v", 1024, 768);

			_jarGlow = GameObject.Find("2_pg10_Jar_Glow").GetComponent<GlowSprite>();
			// The glow stays hidden until ActivateOverlay first runs after the scene transition.
			_jarGlow.renderer.enabled = false;

			_teddyPopoutAnim = GameObject.Find("3_pg10_Teddy_Popout").GetComponent<AUAnimations>();

			_textAudioSource = GameObject.Find("pg10_text_read").GetComponent<AudioSource>();
			
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
		}

		/// <summary>
		/// Resetting both flags lets Update send the completion call again for the narration in the
		/// new language.
		/// </summary>
		public void OnLanguageChanged(PageManager.LanguageVersion language) {
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;

			PageManager.Instance.SetText (new CoroutineManager(this), 10, _text_go, _textAudioSource, true, delegate(UnityEngine.Object val) {
				_textAudioIsPlayed = true;
			});
		}
		
		/// <summary>
		/// Restarts the glow, waits four seconds, then starts a fresh copy of itself, so it repeats
		/// as long as the component's coroutines keep running.
		/// </summary>
		private IEnumerator ActivateOverlay(){
		
			_jarGlow.renderer.enabled = true;
			_jarGlow.StartAnimation();
			
			//show overlay every 4 seconds
			yield return new WaitForSeconds(4.0f);
			StartCoroutine(ActivateOverlay());
		}
		
		#region GlowSpriteListener implementation
		public void OnGlowSpriteTouched (GlowSprite glow, float dist)
		{
			if(glow == _jarGlow){
				// A touch during the pop-out is ignored, so repeated touches do not restart the
				// animation.
				if(_teddyPopoutAnim.isPlayingAnim == false){
					_teddyPopoutAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
				}
			}
		}
		#endregion
		
		public void OnAnimationEnded(AUAnimations anim){
			
		}
		
		#region AUVideoSpriteListener implementation
		public void OnVideoSpriteCompleted (AUVideoSprite videoSprite, string videoName)
		{
		}
		#endregion
		
		private void OnTextAudioComplete(){
			
			PageManager.Instance.SetText(new CoroutineManager(this), 10, _text_go, _textAudioSource, false, null);
		}
		
		// Update is called once per frame
		void Update () {
			// Runs the completion step once, on the first frame after narration has started and
			// the audio source reports it is no longer playing.
			if (_textAudioIsPlayed) {
				if(_textAudioSource != null){
					if(!_textAudioSource.isPlaying && !_textAudioCompleteNotified){
						_textAudioCompleteNotified = true;
						OnTextAudioComplete();
					}
				}
			}
		}
		
		#region AUSceneListener implementation
		public void OnSceneTransitionEnded (AUScene scene)
		{
			_videoBackground.Play(true);

			PageManager.Instance.SetText (new CoroutineManager(this), 10, _text_go, _textAudioSource, true, delegate(UnityEngine.Object val) {
				_textAudioIsPlayed = true;
			});
			
			StartCoroutine(ActivateOverlay());
		}

		public void OnSceneWillChange (AUScene scene)
		{
			// The audio source is destroyed as soon as the scene starts changing. Unity's null
			// comparison then treats it as null, so Update stops checking it.
			UnityEngine.Object.DestroyImmediate(_textAudioSource);
		}
		#endregion

		/// <summary>
		/// Drops the cached references when the page object is destroyed.
		/// </summary>
		void OnDestroy ()
		{
			_videoBackground = null;
			_jarGlow = null;
			_teddyPopoutAnim = null;
			_textAudioSource = null;
			for (int i = 0; i < _text_go.Length; i++) {
				_text_go[i] = null;
			}
			_text_go = null;
		}
	}
}
