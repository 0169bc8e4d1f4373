/*
 * Runs the TV page: Awake finds its scene objects by name, loads the first TV clip into the
 * background video, hides the remote and switch glows, and starts a loop that randomly plays a
 * hiding animation. When the scene transition ends, the video is replayed, narration starts, and
 * the two glows begin to take turns appearing. Touching the remote glow steps through seven clips,
 * each with its own audio source; touching the switch glow toggles a lights-off sprite. Clip audio
 * is held back until Update sees the narration finish. Before the scene changes, all audio sources
 * are destroyed and the video is paused.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Calmenia.BookEngine.TeddyDay;

namespace Calmenia.BookEngine.TeddyDay
{
	public class DalviZaTeddyDayPage9TV : MonoBehaviour, 
	                                       AUAnimationsListener,
	                                       AUSceneListener,
	                                       AUVideoSpriteListener,
	                                       GlowSpriteListener
	{
		private AUVideoSprite _videoBackground;
		private GlowSprite _remoteGlow;
		private GlowSprite _switchGlow;
		private AUAnimations _missyHideAnim;
		private AUSprite _lightOffSprite;

		/// <summary>
		/// Index i holds the sound for clip i+1 and is always addressed with _tvFlag, so this array
		/// and the seven cases below must stay in step.
		/// </summary>
		private AudioSource[] _tvClipAudioSources = new AudioSource[7];
		private AudioSource _textAudioSource;
		
		private bool _textAudioCompleteNotified;
		/// <summary>
		/// _switchFlag doubles as the visibility of the lights-off sprite; false means the sprite
		/// is hidden.
		/// </summary>
		private bool _switchFlag = false;
		private bool _textAudioIsPlayed;
		
		private GameObject[] _text_go = new GameObject[2];

		/// <summary>
		/// _whichOverlay flips between 0 (remote glow) and 1 (switch glow). It starts at 0, so the
		/// first ActivateOverlay call shows the switch glow.
		/// </summary>
		private int _whichOverlay;
		/// <summary>
		/// _tvFlag is the current channel, 0 to 6; 0 matches clip1, which Awake loads.
		/// </summary>
		private int _tvFlag = 0;	
				
		void Awake()
		{
			_text_go[0] = GameObject.Find("pg9_text_gameobject"); 
			_text_go[1] = GameObject.Find("pg9_text_gameobject2"); 
			GetComponent<TeddyDayScene>().languageChangeFunc = OnLanguageChanged;
			
			_videoBackground = GameObject.Find("1_pg9_Video_Background").GetComponent<AUVideoSprite>();
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page9_teddy_tv_clip1.m4v", 1024, 768);

			_remoteGlow = GameObject.Find("4_pg9_Remote_Glow").GetComponent<GlowSprite>();
			_switchGlow = GameObject.Find("5_pg9_Switch_Glow").GetComponent<GlowSprite>();

			// Both glows stay hidden until ActivateOverlay enables them after the scene
			// transition.
			_remoteGlow.renderer.enabled = false;
			_switchGlow.renderer.enabled = false;
			
			_tvClipAudioSources[0] = GameObject.Find("pg9_TV_Clip1_Audio").GetComponent<AudioSource>();
			_tvClipAudioSources[1] = GameObject.Find("pg9_TV_Clip2_Audio").GetComponent<AudioSource>();
			_tvClipAudioSources[2] = GameObject.Find("pg9_TV_Clip3_Audio").GetComponent<AudioSource>();
			_tvClipAudioSources[3] = GameObject.Find("pg9_TV_Clip4_Audio").GetComponent<AudioSource>();
			_tvClipAudioSources[4] = GameObject.Find("pg9_TV_Clip5_Audio").GetComponent<AudioSource>();
			_tvClipAudioSources[5] = GameObject.Find("pg9_TV_Clip6_Audio").GetComponent<AudioSource>();
			_tvClipAudioSources[6] = GameObject.Find("pg9_TV_Clip7_Audio").GetComponent<AudioSource>();
			_textAudioSource = GameObject.Find("pg9_text_read").GetComponent<AudioSource>();
			
			_missyHideAnim = GameObject.Find("2_pg9_Missy_Hide").GetComponent<AUAnimations>();
			_lightOffSprite = GameObject.Find("3_pg9_LightOff").GetComponent<AUSprite>();
			
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;

			
			_lightOffSprite.renderer.enabled = _switchFlag; 
			StartCoroutine(StartMissyAnim());
		}
		
		/// <summary>
		/// Every 4 s this shows the other glow and starts its pulse. Nothing here hides a glow
		/// again, so after the first two calls both are visible and each call only restarts one of
		/// them.
		/// </summary>
		IEnumerator ActivateOverlay()
		{
			_whichOverlay = 1 - _whichOverlay;
			
			switch (_whichOverlay) {
			case 0:
				_remoteGlow.renderer.enabled = true;
				_remoteGlow.StartAnimation();
				break;
			case 1:
				_switchGlow.renderer.enabled = true;
				_switchGlow.StartAnimation();
				break;
			}
			
			yield return new WaitForSeconds(4.0f);
			
			StartCoroutine(ActivateOverlay());
		}
		
		/// <summary>
		/// Every 2 s, Random.Range(0, 2) returns 0 or 1 with equal chance, so the hiding animation
		/// plays on about half of the ticks.
		/// </summary>
		IEnumerator StartMissyAnim()
		{
			yield return new WaitForSeconds(2.0f);
			
			if (UnityEngine.Random.Range(0, 2)%2 == 0) {
				_missyHideAnim.PlayDefault(AUAnimations.AnimationType.Once);
			}
			
			StartCoroutine(StartMissyAnim());
		}
		
		/// <summary>
		/// Stops only the clips that are playing; the count 7 matches the array length.
		/// </summary>
		private void StopPlayingAudio()
		{
			for (int i = 0 ; i < 7 ; i++)
			{
				if (_tvClipAudioSources[i].isPlaying)
				{
					_tvClipAudioSources[i].Stop();
				}
			}
		}

		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			if (glow == _remoteGlow)
			{
				// Steps the channel and wraps after the seventh clip: from 6, 7 % 7 gives 0, which
				// reloads clip1.
				_tvFlag ++;
				_tvFlag = _tvFlag%7;			
				// Stops the previous channel's sound first, so it does not carry over into the new
				// clip.
				StopPlayingAudio();
				switch(_tvFlag)
				{
				case 0:
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page9_teddy_tv_clip1.m4v", 1024, 768);
					break;
				case 1:
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page9_teddy_tv_clip2.m4v", 1024, 768);
					break;
				case 2:
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page9_teddy_tv_clip3.m4v", 1024, 768);
					break;
				case 3:
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page9_teddy_tv_clip4.m4v", 1024, 768);
					break;
				case 4:
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page9_teddy_tv_clip5.m4v", 1024, 768);
					break;		
				case 5:
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page9_teddy_tv_clip6.m4v", 1024, 768);
					break;
				case 6:
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page9_teddy_tv_clip7.m4v", 1024, 768);
					break;
				}
				_videoBackground.Play(true);
				// Before the narration has finished, only the video changes. OnTextAudioComplete
				// later starts the sound of whichever channel is current at that point.
				if (_textAudioCompleteNotified) {
					_tvClipAudioSources[_tvFlag].Play();
				}
			}
			else if (glow == _switchGlow)
			{
				// Each switch touch flips the lights-off sprite on or off.
				_switchFlag = !_switchFlag;
				_lightOffSprite.renderer.enabled = _switchFlag; 
			}
		}

		public void OnAnimationEnded(AUAnimations anim)
		{
		}
		
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
		}
		
		void OnTextAudioComplete()
		{
			// 9ページのビデオはループして流れておけばOK
			// 音声を再生する
			_tvClipAudioSources[_tvFlag].Play();
			// Called with false after the narration ends, once per narration start.
			PageManager.Instance.SetText(new CoroutineManager(this), 9, _text_go, _textAudioSource, false);
		}
		
		void Update()
		{
			// The destroyed text source makes this check false after OnSceneWillChange, so
			// OnTextAudioComplete does not reach the destroyed clip sources.
			if (_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && _textAudioCompleteNotified == false)
			{
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
					
		}
		
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			// Clearing _textAudioCompleteNotified also holds back clip sound on remote touches
			// until this narration ends.
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;					
			PageManager.Instance.SetText(new CoroutineManager(this), 9, _text_go, _textAudioSource, true, (UnityEngine.Object val) => {
				_textAudioIsPlayed = true;				
			});
		}
		
		#region AUSceneListener
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
			// re-play again to fix rendering problem
			_videoBackground.Play(true);
			PageManager.Instance.SetText(new CoroutineManager(this), 9, _text_go, _textAudioSource, true, (UnityEngine.Object val) => {
				_textAudioIsPlayed = true;				
			});
			// Started only here, so the glows first appear after the transition. The coroutine
			// restarts itself, and this class never stops it.
			StartCoroutine(ActivateOverlay());
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
			// テレビページのオーディオソースを消しておく
			DestroyImmediate(_textAudioSource);
			// All seven clip sources are destroyed together with the narration source.
			DestroyImmediate(_tvClipAudioSources[0]);
			DestroyImmediate(_tvClipAudioSources[1]);
			DestroyImmediate(_tvClipAudioSources[2]);
			DestroyImmediate(_tvClipAudioSources[3]);
			DestroyImmediate(_tvClipAudioSources[4]);
			DestroyImmediate(_tvClipAudioSources[5]);
			DestroyImmediate(_tvClipAudioSources[6]);
			
			if (_videoBackground.IsPlaying)
			{
				_videoBackground.Pause();
			}

		}
		
		#endregion
		
		/// <summary>
		/// Only clears references and arrays; it destroys nothing.
		/// </summary>
		void OnDestroy()
		{
			_videoBackground = null;

			_remoteGlow = null;
			_switchGlow = null;
			
			_missyHideAnim = null;
			_lightOffSprite = null;
		
			for (int i = 0 ; i < _tvClipAudioSources.Length ; i++) {
				_tvClipAudioSources[i] = null;
			}
			_tvClipAudioSources = null;
			
			_textAudioSource = null;
			
			for (int i = 0 ; i < _text_go.Length ; i++) {
				_text_go[i] = null;
			}
			_text_go = null;
		}
	}
}
