/*
 * Three MonoBehaviour controllers drive pages 5, 6 and 7 of an interactive picture book, reacting
 * to touches on glow sprites, video completions and animation ends through listener callbacks.
 * Each finds its scene objects by name in Awake, registers OnLanguageChanged with the
 * TeddyNightScene and preloads a background video. Narration follows one pattern: SetText is
 * called with true and a callback that sets _textAudioIsPlayed, then Update polls until the text
 * audio stops and calls SetText once more with false. Each page has an ActivityOverlay coroutine
 * that lights glow hints in turn and restarts itself by name, so OnSceneWillChange can stop it
 * with StopCoroutine by the same string.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// Page 5 controller. Touches play a looping mouse video, a flush sound, or one of two paired
	/// Missy/Teddy animations that are never allowed to run at the same time.
	/// </summary>
	public class DalviZaTeddyNightPage5 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener
	{
		private AUVideoSprite _videoBackground = null;
		private GlowSprite _miceGlow = null;
		private GlowSprite _missyGlow = null;
		private GlowSprite _flushGLow = null;
		private GlowSprite _teddyGlow = null;
		private AUAnimations _missyFartAnim = null;
		private AUAnimations _missyEyeAnim = null;
		private AUAnimations _teddyFartAnim = null;
		private AUAnimations _teddyEyeAnim = null;
		private AudioSource _textAudioSource = null;
		/// <summary>
		/// Set true once OnTextAudioComplete has run for the current narration, so Update calls it
		/// only once; reset on language change.
		/// </summary>
		private bool _textAudioCompleteNotified = false;
		/// <summary>
		/// Set only by the SetText callback, so Update does not treat the text audio as finished
		/// before it has started.
		/// </summary>
		private bool _textAudioIsPlayed = false;
		private AudioSource _flushAudio;
		private AudioSource _missyAudio;
		private AudioSource _teddyAudio;
		private GameObject[] _text_go = new GameObject[1];
		/// <summary>
		/// Holds the base name without directory or extension, unlike the full path that
		/// OnVideoSpriteCompleted compares against.
		/// </summary>
		private string _currentVideoName;
		/// <summary>
		/// Remaining posA plays before posB. Trace from 4: a touch plays posA and leaves 3, and
		/// completions replay it at 3, 2 and 1, leaving 0. The next completion loads posB and
		/// resets to 4, so posA runs four times in all.
		/// </summary>
		private int _mousePosAPlayCount = 4;
		
		/// <summary>
		/// Every lookup must succeed: GameObject.Find returns null for a missing name, and the
		/// chained GetComponent call then throws.
		/// </summary>
		void Awake() {
			_text_go[0] = GameObject.Find("pg5_text");

			_miceGlow = GameObject.Find("2_pg5_mice_glow").GetComponent<GlowSprite>();
			_flushGLow = GameObject.Find("3_pg5_flush_glow").GetComponent<GlowSprite>();
			_missyGlow = GameObject.Find("4_pg5_missy_glow").GetComponent<GlowSprite>();
			_teddyGlow = GameObject.Find("5_pg5_teddy_glow").GetComponent<GlowSprite>();
			_flushAudio = GameObject.Find("8_flushAudio").GetComponent<AudioSource>();
			_teddyAudio = GameObject.Find("9_teddyAudio").GetComponent<AudioSource>();
			_missyAudio = GameObject.Find("10_missyAudio").GetComponent<AudioSource>();
			_missyFartAnim = GameObject.Find("6_pg5_missy").GetComponent<AUAnimations>();
			_teddyFartAnim = GameObject.Find("7_pg5_teddy").GetComponent<AUAnimations>();
			_missyEyeAnim = GameObject.Find("6_pg5_missy_eye").GetComponent<AUAnimations>();
			_teddyEyeAnim = GameObject.Find("7_pg5_teddy_eye").GetComponent<AUAnimations>();

			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;

			_videoBackground = GameObject.Find("1_pg5_video_background").GetComponent<AUVideoSprite>();
			// posA is loaded here so the first mouse touch can play it without reloading.
			_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page5_posA.m4v", 1024, 768);
			_currentVideoName = "DalviZaTeddyNight_page5_posA";

			_textAudioSource = GameObject.Find("pg5_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;

		}

		/// <summary>
		/// Clearing both flags lets Update detect the end of the new language's narration and call
		/// OnTextAudioComplete again.
		/// </summary>
		public void OnLanguageChanged(PageManager.LanguageVersion language) {
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 5, _text_go, _textAudioSource, true, (val)=>
			                             {
				_textAudioIsPlayed = true;
			});	                                                                                                                      			
		}		

		/// <summary>
		/// Each glow accepts only touches whose dist falls in its own open band. When a touch is
		/// out of band or the target is busy, only the glow hint replays.
		/// </summary>
		public void OnGlowSpriteTouched(GlowSprite glow, float dist) 
		{
			if(glow == _miceGlow)
			{
				// The band is exclusive: dist 100 plays the video, while dist 90 or 240 only
				// replays the mice glow.
				if(!_videoBackground.IsPlaying && dist>90 && dist<230)
				{
					Debug.Log("playing mice video");	
					
					// A reload is needed only after posB has replaced posA in the video sprite.
					if(_currentVideoName != "DalviZaTeddyNight_page5_posA")
					{
						_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page5_posA.m4v", 1024, 768);
						_currentVideoName = "DalviZaTeddyNight_page5_posA";
					}
					
					_videoBackground.renderer.enabled = true;
					_videoBackground.Play(false);
					
					// The touch counts as the first of the four posA plays.
					_mousePosAPlayCount--;
				}
				else
				{
					_miceGlow.renderer.enabled = false;
					_miceGlow.StartAnimation();
				}
			}
			else if(glow == _missyGlow)
			{
				// Both fart animations must be idle. Missy's and Teddy's branches share the same
				// sprites and audio sources, so overlapping them would mix poses and clips.
				if(!_missyFartAnim.isPlayingAnim && !_teddyFartAnim.isPlayingAnim && dist>95 && dist<200)
				{
					_missyFartAnim.PlayDefault(AUAnimations.AnimationType.Once, -1, 14);
					// Each clip is assigned and played inside its load callback, not at this line.
					AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg5_tdyLaugh", (val)=> {
						_teddyAudio.clip = val as AudioClip;
						_teddyAudio.Play();
					});
					AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg5_missyFartA", (val)=> {
						_missyAudio.clip = val as AudioClip;
						_missyAudio.Play();
					});
					// Teddy keeps the laugh image until OnAnimationEnded restores ted_default.
					_teddyFartAnim.GetComponent<AUSprite>().SetImage("ted_laugh");
					// The eye overlays stay hidden until OnAnimationEnded re-enables them.
					_missyEyeAnim.renderer.enabled = false;
					_teddyEyeAnim.renderer.enabled = false;
				}
				else
				{
					_missyGlow.renderer.enabled = false;
					_missyGlow.StartAnimation();
				}
			}	
			else if(glow == _flushGLow && dist>50 && dist<120)
			{
				// The guard keeps a repeated touch from restarting a flush that is already
				// playing.
				if(!_flushAudio.isPlaying)
				{
					_flushAudio.Play();
				}
				_flushGLow.renderer.enabled = false;
				_flushGLow.StartAnimation();

			}

			else if(glow == _teddyGlow)
			{
				if(!_teddyFartAnim.isPlayingAnim && !_missyFartAnim.isPlayingAnim && dist>100 && dist<200)
				{
					_teddyFartAnim.PlayDefault(AUAnimations.AnimationType.Once, -1, 14);
					// Missy is moved to the laugh-pose position. OnAnimationEnded puts her back at
					// (194,620,-3) with miss_default.
					_missyFartAnim.transform.localPosition = new Vector3(201,656,-9);
					_missyFartAnim.GetComponent<AUSprite>().SetImage("miss_laugh");
					AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg5_tdyFartA", (val)=> {
						_teddyAudio.clip = val as AudioClip;
						_teddyAudio.Play();
					});
					AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg5_missyLaughA", (val)=> {
						_missyAudio.clip = val as AudioClip;
						_missyAudio.Play();
					});
					_missyEyeAnim.renderer.enabled = false;
					_teddyEyeAnim.renderer.enabled = false;

				}
				else
				{
					_teddyGlow.renderer.enabled = false;
					_teddyGlow.StartAnimation();
				}
			}

		}
		/// <summary>
		/// The video name arrives as the full path, so it is compared with videoFileDir plus file
		/// name and extension.
		/// </summary>
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)	{
			if(videoName == PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page5_posA.m4v")
			{
				if(_mousePosAPlayCount > 0)
				{
				_videoBackground.Play(false);
				_mousePosAPlayCount--;
				}
				else
				{
					_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page5_posB.m4v", 1024, 768);
					_currentVideoName = "DalviZaTeddyNight_page5_posB";
					_videoBackground.Play(false);
					_mousePosAPlayCount = 4;
				}
			}

			else if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page5_posB.m4v")
			{
				// After posB the video is hidden and the mice glow prompts again.
				// _currentVideoName stays posB, so the next mouse touch reloads posA.
				_videoBackground.renderer.enabled = false;
				_miceGlow.renderer.enabled = false;
				_miceGlow.StartAnimation();
				
			}
		}
		/// <summary>
		/// Restores the other character's default image and the glow hint for whichever fart
		/// animation ended. The eye overlays are re-enabled for any ended animation, not only these
		/// two.
		/// </summary>
		public void OnAnimationEnded(AUAnimations anim)
		{			
			Debug.Log("Animation ended "+anim);
			if(anim == _missyFartAnim)
			{
				_teddyFartAnim.GetComponent<AUSprite>().SetImage("ted_default");
				_missyGlow.renderer.enabled = false;
				_missyGlow.StartAnimation();
			}
			else if(anim == _teddyFartAnim)
			{
				_missyFartAnim.transform.localPosition = new Vector3(194,620,-3);
				_missyFartAnim.GetComponent<AUSprite>().SetImage("miss_default");
				_teddyGlow.renderer.enabled = false;
				_teddyGlow.StartAnimation();
			}
			_missyEyeAnim.renderer.enabled = true;
			_teddyEyeAnim.renderer.enabled = true;

		}

		void OnTextAudioComplete() {
			// The second SetText call, with false and no callback, runs once per narration after
			// Update sees the audio stop.
			PageManager.Instance.SetText(new CoroutineManager(this), 5, _text_go, _textAudioSource, false, null);
		}
	
		
		/// <summary>
		/// When the video is idle, lights Missy for 4 s, Teddy for 4 s, the mice for 4 s if the
		/// video is still idle, and flush for 3 s. It then waits 1 s and starts a fresh copy by
		/// name, ending this one. A busy video cuts a cycle to the 1 s wait.
		/// </summary>
		IEnumerator ActivityOverlay() {
			
			if(!_videoBackground.IsPlaying)
			{
				// The Missy glow stays hidden while her animation plays, but StartAnimation is
				// still called.
				if(!_missyFartAnim.isPlayingAnim)
				{
					_missyGlow.renderer.enabled = true;
				}
				_teddyGlow.renderer.enabled = false;
				_miceGlow.renderer.enabled = false;
				_flushGLow.renderer.enabled = false;
				
				_missyGlow.StartAnimation();
				yield return new WaitForSeconds(4.0f);
				
				_missyGlow.renderer.enabled = false;
				
				if(!_teddyFartAnim.isPlayingAnim)
				{
					_teddyGlow.renderer.enabled = true;
				}
				_miceGlow.renderer.enabled = false;
				_flushGLow.renderer.enabled = false;
				
				_teddyGlow.StartAnimation();
				yield return new WaitForSeconds(4.0f);
				_missyGlow.renderer.enabled = false;
				_teddyGlow.renderer.enabled = false ;
				_flushGLow.renderer.enabled = false;
				// The video may have started during the earlier waits. The mice step is then
				// skipped with no wait.
				if(!_videoBackground.IsPlaying)
				{
					_miceGlow.renderer.enabled = true;
					_miceGlow.StartAnimation();
					yield return new WaitForSeconds(4.0f);	
				}

				_missyGlow.renderer.enabled = false;
				_teddyGlow.renderer.enabled = false;
				_miceGlow.renderer.enabled = false;
				
				if(!_flushAudio.isPlaying)
				{
					_flushGLow.renderer.enabled = true;
				}
				
				_flushGLow.StartAnimation();
				
				yield return new WaitForSeconds(3.0f);
			}
			yield return new WaitForSeconds(1.0f);
			// The restart must use the string overload, because OnSceneWillChange can only stop a
			// coroutine by the name it was started with.
			StartCoroutine("ActivityOverlay");
		}



		void Update() {
			// _textAudioSource uses Unity's object truth test. Once OnSceneWillChange destroys it,
			// this check fails and polling stops.
			if (
				_textAudioIsPlayed && _textAudioSource &&
				!_textAudioSource.isPlaying &&
				!_textAudioCompleteNotified) {
				Debug.Log("_textAudioIsPlayed:"+_textAudioIsPlayed+",  \t_textAudioSource.isPlaying: "+_textAudioSource.isPlaying +", _textAudioCompleteNotified: "+_textAudioCompleteNotified);
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}


		/// <summary>
		/// Starts the narration and the hint cycle only after the page transition has finished.
		/// </summary>
		public void OnSceneTransitionEnded(AUScene scene) {

			PageManager.Instance.SetText(new CoroutineManager(this), 5, _text_go, _textAudioSource, true, (val)=> {
				_textAudioIsPlayed = true;
			});
			StartCoroutine("ActivityOverlay");
		}

		public void OnSceneWillChange(AUScene scene) {
			// Glow renderers and components are switched off after the cycle stops, so no hint
			// stays lit or reacts during the change.
			StopCoroutine("ActivityOverlay");
			_teddyGlow.renderer.enabled = false;
			_teddyGlow.enabled = false;
			_missyGlow.renderer.enabled = false;
			_missyGlow.enabled = false;
			_flushGLow.renderer.enabled = false;
			_flushGLow.enabled = false;
			_miceGlow.renderer.enabled = false;
			_miceGlow.enabled = false;


			// The text AudioSource component is destroyed, not just stopped, which also ends
			// Update's polling.
			DestroyImmediate(_textAudioSource);
			_missyAudio.Stop();
			_teddyAudio.Stop();
			_flushAudio.Stop();
			if(_videoBackground.IsPlaying){
				_videoBackground.Pause();
			}

		}

	}
	
	/// <summary>
	/// Page 6 controller. Each star touch loads and plays one of three star videos, and a bed sound
	/// is added after enough counted touches.
	/// </summary>
	public class DalviZaTeddyNightPage6 : MonoBehaviour, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener
	{
		private AUVideoSprite _videoBackground = null;
		private GlowSprite _star1glow = null;
		private GlowSprite _star2glow = null;
		private GlowSprite _star3glow = null;
		private AUAnimations _miceDropAnim = null;		
		private AudioSource _textAudioSource = null;
		private AudioSource _bedAudioSource = null;
		private bool _textAudioCompleteNotified = false;
		private bool _textAudioIsPlayed = false;
		private GameObject[] _text_go = new GameObject[1];
		/// <summary>
		/// The first touch on any star plays the animA video loaded in Awake, without choosing a
		/// video by star.
		/// </summary>
		private bool firstVideoPlay = true;
		/// <summary>
		/// Counts touches that loaded or started a video. From 5 upward every idle play also
		/// schedules the bed sound.
		/// </summary>
		private int touchCount = 0;
		void Awake() {

			_text_go[0] = GameObject.Find("pg6_text_gameobject");			
			_star1glow = GameObject.Find("2_pg6_star1_glow").GetComponent<GlowSprite>();
			_star2glow = GameObject.Find("3_pg6_star2_glow").GetComponent<GlowSprite>();
			_star3glow = GameObject.Find("4_pg6_star3_glow").GetComponent<GlowSprite>();

			
			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;
			
			_videoBackground = GameObject.Find("1_pg6_video_background").GetComponent<AUVideoSprite>();

			_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page6_animA.m4v", 1024, 768);
			
			_bedAudioSource = GameObject.Find("5_pg6_bedsqweak").GetComponent<AudioSource>();

			_textAudioSource = GameObject.Find("pg6_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
		}		
			
		public void OnLanguageChanged(PageManager.LanguageVersion language) {
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 6, _text_go, _textAudioSource, true, (val)=>
			                             {
				_textAudioIsPlayed = true;
			});	                                                                                                                      			
		}		

		/// <summary>
		/// All three star glows are hidden first, so a touch always clears the hint that
		/// ActivityOverlay lit.
		/// </summary>
		public void OnGlowSpriteTouched(GlowSprite glow, float dist) 
		{
			_star1glow.renderer.enabled = false;
			_star2glow.renderer.enabled = false;
			_star3glow.renderer.enabled = false;

			// The first touch is counted whether or not a video is playing, and it skips the
			// per-star load.
			if (firstVideoPlay) {
				touchCount++;
				firstVideoPlay = false;
			} else if (glow == _star1glow) {
				// While a video plays, a star touch neither loads nor counts, so the running video
				// is not replaced.
				if (!_videoBackground.IsPlaying)
				{
					_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page6_animA.m4v", 1024, 768);
					touchCount++;
				}
			} else if (glow == _star2glow) {
				if (!_videoBackground.IsPlaying)
				{				
					_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page6_animB.m4v", 1024, 768);
					touchCount++;
				}
			} else if (glow == _star3glow) {
				if (!_videoBackground.IsPlaying)
				{
					_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page6_animC.m4v", 1024, 768);
					touchCount++;
				}
			}

			// Example: the first touch makes touchCount 1, and four more touches on an idle video
			// raise it to 5. The fifth touch plays its video and, one second later, the bed sound.
			if (!_videoBackground.IsPlaying)
			{
				_videoBackground.Play(false);

				if (touchCount >= 5) {
					StartCoroutine("playBedSqweak");
				}
			}
			// Only the touched glow replays its animation; its renderer stays off.
			glow.renderer.enabled = false;

			glow.StartAnimation();
		}

		/// <summary>
		/// Delays the bed sound 1 s after the video starts. The null check skips it once
		/// OnSceneWillChange has destroyed the source.
		/// </summary>
		IEnumerator playBedSqweak() {
			yield return new WaitForSeconds(1.0f);
			if (_bedAudioSource != null) {
				_bedAudioSource.Play();
			}
		}
		/// <summary>
		/// Page 6 needs no action when a video ends; the next star touch loads the next video.
		/// </summary>
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{

		}

		void OnTextAudioComplete() {
			PageManager.Instance.SetText(new CoroutineManager(this), 6, _text_go, _textAudioSource, false, null);
		}
		
		void Update() {
			if (
				_textAudioIsPlayed && _textAudioSource &&
				!_textAudioSource.isPlaying &&
				!_textAudioCompleteNotified) {
				Debug.Log("_textAudioIsPlayed:"+_textAudioIsPlayed+",  \t_textAudioSource.isPlaying: "+_textAudioSource.isPlaying +", _textAudioCompleteNotified: "+_textAudioCompleteNotified);
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}
		
		/// <summary>
		/// Lights star 1, 2 and 3 in turn for 4, 4 and 3 s. Each step is skipped with no wait while
		/// the video plays, then 1 s passes and a fresh copy starts by name.
		/// </summary>
		IEnumerator ActivityOverlay() {
			
			if(!_videoBackground.IsPlaying)
			{
				_star3glow.renderer.enabled = false;
				_star2glow.renderer.enabled = false;
				_star1glow.renderer.enabled = true;
				_star1glow.StartAnimation();
				yield return new WaitForSeconds(4.0f);
			}
			
			if(!_videoBackground.IsPlaying)
			{
				_star1glow.renderer.enabled = false;
				_star3glow.renderer.enabled = false;
				_star2glow.renderer.enabled = true;
				_star2glow.StartAnimation();
				yield return new WaitForSeconds(4.0f);
			}
			
			if(!_videoBackground.IsPlaying)
			{
				_star1glow.renderer.enabled = false;
				_star2glow.renderer.enabled = false;
				_star3glow.renderer.enabled = true;
				_star3glow.StartAnimation();
				
				yield return new WaitForSeconds(3.0f);
			}
			
			yield return new WaitForSeconds(1.0f);
			
			StartCoroutine("ActivityOverlay");
		}

		/// <summary>
		/// Runs once after the transition: all three stars animate together for 3 s, then hiding
		/// them hands over to the one-at-a-time ActivityOverlay cycle.
		/// </summary>
		IEnumerator GlowAllSprites() {
			_star1glow.StartAnimation();
			_star2glow.StartAnimation();
			_star3glow.StartAnimation();

			yield return new WaitForSeconds(3.0f);			
			_star1glow.renderer.enabled = false;
			_star2glow.renderer.enabled = false;
			_star3glow.renderer.enabled = false;

			StartCoroutine("ActivityOverlay");
		}
	
		public void OnSceneTransitionEnded(AUScene scene) {
		
			PageManager.Instance.SetText(new CoroutineManager(this), 6, _text_go, _textAudioSource, true, (val)=> {
				_textAudioIsPlayed = true;
			});
			StartCoroutine("GlowAllSprites");
		}
		
		public void OnSceneWillChange(AUScene scene) {

			// All three named coroutines are stopped, since any of them may be pending at a scene
			// change.
			StopCoroutine("playBedSqweak");
			StopCoroutine("GlowAllSprites");
			StopCoroutine("ActivityOverlay");
			_star1glow.renderer.enabled = false;
			_star1glow.enabled = false;
			_star2glow.renderer.enabled = false;
			_star2glow.enabled = false;
			_star3glow.renderer.enabled = false;
			_star3glow.enabled = false;

			
			DestroyImmediate(_textAudioSource);
			// Destroying the bed source makes a still-pending playBedSqweak skip its Play through
			// the null check.
			DestroyImmediate(_bedAudioSource);
		
			if(_videoBackground.IsPlaying){
				_videoBackground.Pause();
			}
		}
		
	}
	/// <summary>
	/// Page 7 controller. A door glow toggles between closing and opening videos; while the door is
	/// closed, fourteen star glows light one at a time and emit particles when touched.
	/// </summary>
	public class DalviZaTeddyNightPage7: MonoBehaviour, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener
	{
		private AUVideoSprite _videoBackground = null;
		private GlowSprite _doorGlow = null;
		/// <summary>
		/// Filled in Awake from star1_pg7 to star14_pg7 and indexed 0 to 13.
		/// </summary>
		private GlowSprite[] _starGlow = new GlowSprite[14];
		private AUAnimations _miceDropAnim = null;		
		private AudioSource _textAudioSource = null;
		private AudioSource _doorAudio = null;
		private AudioSource _starAudio = null;
		private bool _textAudioCompleteNotified = false;
		private bool _textAudioIsPlayed = false;
		private GameObject[] _text_go = new GameObject[1];
		/// <summary>
		/// The star ActivityOverlay lights next. It wraps from 14 to 0 and is not reset when the
		/// door reopens.
		/// </summary>
		int _currentStarGlowIndex;
		/// <summary>
		/// Starts true, so the first door touch plays the closing video.
		/// </summary>
		private bool _IsDoorOpen = true;
		GameObject _NightParticle;
		Vector3 _particlePos;
		Vector2 _glowsize;
		string _currentVideoName;

		void Awake() {
			
			_text_go[0] = GameObject.Find("pg7_text_gameobject");		
			
			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;

			_videoBackground = GameObject.Find("1_pg7_video_background").GetComponent<AUVideoSprite>();
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page7_doorclose.m4v", 1024, 768);
			_currentVideoName = "DalviZaTeddyNight_page7_doorclose";
			
			_starAudio = GameObject.Find("starAudio_pg7").GetComponent<AudioSource>();

			_textAudioSource = GameObject.Find("pg7_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			_doorGlow = GameObject.Find("2_pg7_door_glow").GetComponent<GlowSprite>();
			_doorAudio = GameObject.Find("3_pg7_doorAudio").GetComponent<AudioSource>();

			_NightParticle = GameObject.Find("DalviZaTeddyNightParticle_pg7");

			// The loop counts from 1 to 14 to match the object names. star14_pg7 lands at index
			// 13.
			for(int i=1;i<15;i++)
			{
				_starGlow[i-1] = GameObject.Find("star"+i.ToString()+"_pg7").GetComponent<GlowSprite>();
			}
		}
		
		public void OnLanguageChanged(PageManager.LanguageVersion language) {
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 7, _text_go, _textAudioSource, true, (val)=>
			                             {
				_textAudioIsPlayed = true;
			});	                                                                                                                      			
		}		
		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist) 
		{
			// Door touches alternate between closing and opening according to _IsDoorOpen.
			if(glow == _doorGlow)
			{
				if(_IsDoorOpen)
                {
					if(_currentVideoName != "DalviZaTeddyNight_page7_doorclose")
					{
						_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page7_doorclose.m4v", 1024, 768);
						_currentVideoName = "DalviZaTeddyNight_page7_doorclose";
					}					
					// _IsDoorOpen is flipped as soon as playback starts. OnVideoSpriteCompleted
					// later starts the star cycle once the closing video ends.
					_videoBackground.Play(false);
					_IsDoorOpen = false;

					AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg7_DoorClose", (val)=> {
						_doorAudio.clip = val as AudioClip;
						_doorAudio.Play();
					});
				}
				else
				{
					// Opening the door stops the star cycle and hides the current star at once.
					StopCoroutine("ActivityOverlay");
					_starGlow[_currentStarGlowIndex].renderer.enabled = false;
					_starGlow[_currentStarGlowIndex].StopAnimation();
					_starGlow[_currentStarGlowIndex].enabled = false;

					// The looping hold video is stopped before dooropen is loaded over it.
					_videoBackground.Stop();

					if(_currentVideoName != "DalviZaTeddyNight_page7_dooropen")
					{
						_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page7_dooropen.m4v", 1024, 768);
						_currentVideoName = "DalviZaTeddyNight_page7_dooropen";
					}					
					_videoBackground.Play(false);
					_IsDoorOpen = true;

					AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg7_DoorOpen", (val)=> {
						_doorAudio.clip = val as AudioClip;
						_doorAudio.Play();
					});
					
				}
			}
			else
			{
				
				// Only a lit star reacts, which during the cycle is the current one; touches on
				// hidden stars are ignored.
				if(glow.renderer.enabled)
				{
					_starAudio.Play();
					// The particle system is stopped first, so a new touch restarts the burst at
					// the new star.
					_NightParticle.GetComponent<ParticleSystem>().Stop();
					_particlePos = glow.transform.position;
					_glowsize = glow.GetComponent<AULayer>().size;
					// The burst is placed half the glow's size away from its transform position. A
					// glow at (100,300) with size (40,60) puts it at (120,270) at the same z.
					_NightParticle.transform.position = new Vector3(_particlePos.x+(_glowsize.x/2),_particlePos.y-(_glowsize.y/2),_particlePos.z);
					_NightParticle.GetComponent<ParticleSystem>().Play();
				}
				
			}

		}

		/// <summary>
		/// Closing leads into the hold video and the star cycle. Opening only brings back the door
		/// glow; the stars were already stopped in the touch handler.
		/// </summary>
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
			if(videoName == PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page7_doorclose.m4v")
			{
				_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page7_hold.m4v", 1024, 768);
				_currentVideoName = "DalviZaTeddyNight_page7_hold";
				_videoBackground.Play(true);
				_doorGlow.StartAnimation();
				_doorGlow.renderer.enabled = false;
				// The star cycle starts only after the door has finished closing.
				StartCoroutine("ActivityOverlay");
			}
			else if(videoName == PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page7_dooropen.m4v")
			{
				_doorGlow.StartAnimation();
				_doorGlow.renderer.enabled = true;

			}

		}
	


		/// <summary>
		/// Shows the current star for 4 s, hides and disables it, advances the index, waits 1 s and
		/// restarts by name only while the door is closed. Example: index 13 becomes 14, wraps to
		/// 0, and star1_pg7 lights next.
		/// </summary>
		IEnumerator ActivityOverlay() {

			_starGlow[_currentStarGlowIndex].renderer.enabled = true;
			_starGlow[_currentStarGlowIndex].enabled = true;
			_starGlow[_currentStarGlowIndex].StartAnimation();
			
			yield return new WaitForSeconds(4.0f);				
			
			_starGlow[_currentStarGlowIndex].renderer.enabled = false;
			_starGlow[_currentStarGlowIndex].StopAnimation();
			_starGlow[_currentStarGlowIndex].enabled = false;
			
			_currentStarGlowIndex++;
			
			if(_currentStarGlowIndex == 14)
			{
				_currentStarGlowIndex = 0;
			}
			
			yield return new WaitForSeconds(1.0f);
			
			// When the door is open the chain ends here, so a later close must start it again from
			// OnVideoSpriteCompleted.
			if(!_IsDoorOpen)
			{
				StartCoroutine("ActivityOverlay");
			}
		}
		
		void OnTextAudioComplete() {
			PageManager.Instance.SetText(new CoroutineManager(this), 7, _text_go, _textAudioSource, false, null);
		}
		
		void Update() {
			if (
				_textAudioIsPlayed && _textAudioSource &&
				!_textAudioSource.isPlaying &&
				!_textAudioCompleteNotified) {
				Debug.Log("_textAudioIsPlayed:"+_textAudioIsPlayed+",  \t_textAudioSource.isPlaying: "+_textAudioSource.isPlaying +", _textAudioCompleteNotified: "+_textAudioCompleteNotified);
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}
		
		
		/// <summary>
		/// Only the narration and the door glow start here; the stars wait until the door closes.
		/// </summary>
		public void OnSceneTransitionEnded(AUScene scene) {
			
			PageManager.Instance.SetText(new CoroutineManager(this), 7, _text_go, _textAudioSource, true, (val)=> {
				_textAudioIsPlayed = true;
			});			
			_doorGlow.StartAnimation();
		}
		
		public void OnSceneWillChange(AUScene scene) {
			
			DestroyImmediate(_textAudioSource);
			// The star cycle is stopped and the door and star audio silenced, so nothing keeps
			// playing after the page changes.
			StopCoroutine("ActivityOverlay");
			_doorAudio.Stop();
			_starAudio.Stop();
			if(_videoBackground.IsPlaying){
				_videoBackground.Pause();
			}
		}

		
	}
}
