/*
 * Runs the closet page: Awake finds its scene objects by name, loads the background video, and
 * starts the door and music-system glows and a looping eye-blink coroutine. Touching the door glow
 * plays the video, and the video's completion restarts that glow; touching the music-system glow
 * toggles the stereo audio. Narration starts when the scene transition ends or the language
 * changes, through PageManager.SetText with a callback that marks the audio as playing. Update
 * then polls for the narration to stop and, once per start, calls SetText again with false. Before
 * the scene changes, the page destroys its audio sources and pauses the video.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Calmenia.BookEngine.TeddyDay;

namespace Calmenia.BookEngine.TeddyDay
{
	public class DalviZaTeddyDayPage8Closet : MonoBehaviour, 
											  AUAnimationsListener,
	                                          AUSceneListener,
	                                          AUVideoSpriteListener,
											  GlowSpriteListener {
		private AUVideoSprite _videoBackground;
		private GlowSprite _doorGlow;
		private GlowSprite _musicSystemGlow;
		private AUAnimations _teddyEyeAnim;
		private AUAnimations _dollEyeAnim;
		private AudioSource _musicSystemAudioSource;
		private AudioSource _textAudioSource;
		
		/// <summary>
		/// _textAudioIsPlayed is set by the SetText callback, and _textAudioCompleteNotified makes
		/// Update report the end of narration only once. Both are cleared whenever narration is
		/// restarted.
		/// </summary>
		private bool _textAudioCompleteNotified;
		private bool _textAudioIsPlayed;
		
		private GameObject[] _text_go = new GameObject[2];
		
		void Awake()
		{
			_text_go[0] = GameObject.Find("pg8_text_gameobject");
			_text_go[1] = GameObject.Find("pg8_text_gameobject2");
			GetComponent<TeddyDayScene>().languageChangeFunc = OnLanguageChanged;

			_textAudioSource = GameObject.Find("pg8_text_read").GetComponent<AudioSource>();

			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			_videoBackground = GameObject.Find("1_pg8_Video_Background").GetComponent<AUVideoSprite>();
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page8_bg_anim.m4v", 1024, 768);

			_doorGlow = GameObject.Find("2_pg8_Door_Glow").GetComponent<GlowSprite>();
			_musicSystemGlow = GameObject.Find("3_pg8_Music_System_Glow").GetComponent<GlowSprite>();
			_musicSystemAudioSource = GameObject.Find("pg8_Stereo_Audio").GetComponent<AudioSource>();
			
			_teddyEyeAnim = GameObject.Find("6_pg8_Teddy_Eye").GetComponent<AUAnimations>();
			_dollEyeAnim = GameObject.Find("7_pg8_Doll_Eye").GetComponent<AUAnimations>();
			
			// GlowSprite fetches its layer lazily, so these calls can read the layer's opacity
			// even if the glows' own Start has not run yet.
			_doorGlow.StartAnimation();
			_musicSystemGlow.StartAnimation();
			StartCoroutine(StartTeddyEyeBlink());
		}

		/// <summary>
		/// Wrapped as a coroutine only so it can be started via StartCoroutine; the glow starts on
		/// the first step, and the single yield ends the coroutine.
		/// </summary>
		IEnumerator StartMusicSystemGlow()
		{
			_musicSystemGlow.StartAnimation();
			yield return null;
		}

		/// <summary>
		/// The delayed restart still fires even if the stereo was stopped and the glow restarted in
		/// the meantime.
		/// </summary>
		IEnumerator DelayMusicSystemGlow()
		{
			yield return new WaitForSeconds(56.0f);
			StartCoroutine(StartMusicSystemGlow());
		}		
		
		/// <summary>
		/// Blinks the teddy three times, at 0.1 s, 1.95 s and 2.65 s. At 3.15 s it starts a fresh
		/// copy of itself plus one doll blink, which lands 0.5 s later, so the cycle repeats for as
		/// long as this component runs coroutines.
		/// </summary>
		IEnumerator StartTeddyEyeBlink()
		{
			yield return new WaitForSeconds(0.1f);
			_teddyEyeAnim.PlayDefault(AUAnimations.AnimationType.Once);
			yield return new WaitForSeconds(1.85f);
			_teddyEyeAnim.PlayDefault(AUAnimations.AnimationType.Once);
			yield return new WaitForSeconds(0.7f);
			_teddyEyeAnim.PlayDefault(AUAnimations.AnimationType.Once);
			yield return new WaitForSeconds(0.5f);
			StartCoroutine(StartTeddyEyeBlink());
			StartCoroutine(StartDollEyeBlink());
		}
		
		/// <summary>
		/// Gives one doll blink per teddy cycle; the trailing 1.2 s wait only delays the end of the
		/// coroutine.
		/// </summary>
		IEnumerator StartDollEyeBlink()
		{
			yield return new WaitForSeconds(0.5f);
			_dollEyeAnim.PlayDefault(AUAnimations.AnimationType.Once);
			yield return new WaitForSeconds(1.2f);

		}
								
		/// <summary>
		/// GlowSprite stops its own pulse and sets its opacity to 0 before notifying. Each glow
		/// here is therefore restarted later: the door's when the video completes, and the music
		/// system's either at once or 56 s later.
		/// </summary>
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			// A door touch while the video is playing is ignored, so the clip is not restarted
			// midway.
			if (glow == _doorGlow && !_videoBackground.IsPlaying)
			{
				_videoBackground.Play(false);				
			}
			else if (glow == _musicSystemGlow)
			{
				// Toggle: starting the stereo defers the glow's return by 56 s, while stopping it
				// brings the glow back at once.
				if (!_musicSystemAudioSource.isPlaying)
				{
					_musicSystemAudioSource.Play();
					StartCoroutine(DelayMusicSystemGlow());
				}
				else
				{
					_musicSystemAudioSource.Stop();
					StartCoroutine(StartMusicSystemGlow());
				}
			}
		}

		public void OnAnimationEnded(AUAnimations anim)
		{
		}
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
			_doorGlow.StartAnimation();
		}
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			// Clearing both flags lets Update detect the end of the newly started narration.
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;					
			PageManager.Instance.SetText(new CoroutineManager(this), 8, _text_go, _textAudioSource, true, (UnityEngine.Object val) => {
				_textAudioIsPlayed = true;				
			});
		}
				
		void OnTextAudioComplete()
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 8, _text_go, _textAudioSource, false);
		}
		
		void Update()
		{
			// The AudioSource truth test also turns false once OnSceneWillChange has destroyed the
			// source, which ends the polling.
			if (_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && _textAudioCompleteNotified == false)
			{
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}
		
		#region AUSceneListener

		/// <summary>
		/// Narration first starts here, after the page has finished transitioning in, rather than
		/// in Awake.
		/// </summary>
		public void OnSceneTransitionEnded(AUScene scene)
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 8, _text_go, _textAudioSource, true, (UnityEngine.Object val) => {
				_textAudioIsPlayed = true;				
			});
		}

		public void OnSceneWillChange(AUScene scene)
		{
			// クローゼットページのオーディオソースを消しておく
			DestroyImmediate(_textAudioSource);
			DestroyImmediate(_musicSystemAudioSource);
			
			if (_videoBackground.IsPlaying)
			{
				_videoBackground.Pause();
			}
		}
		
		#endregion
		
		/// <summary>
		/// Only clears references; it destroys nothing.
		/// </summary>
		void OnDestroy()
		{
			_videoBackground = null;
			
			_doorGlow = null;
			_musicSystemGlow = null;
			
			_teddyEyeAnim = null;
			_dollEyeAnim = null;
			
			_musicSystemAudioSource = null;
			_textAudioSource = null;
			
			for (int i = 0 ; i < _text_go.Length ; i++) {
				_text_go[i] = null;
			}
			_text_go = null;
		}
	}
}
