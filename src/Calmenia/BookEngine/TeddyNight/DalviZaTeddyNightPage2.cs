/*
 * Runs a tilt-driven book page. After the transition the teddy counts as on the right, and tilting
 * the device sideways past 20° plays a slide video, moves the book holder and one glow, and plays
 * book audio a second later. When the slide finishes, playNextVideo loops the resting video, sets
 * the new side and loads the book clip for the next slide. The position stays AMBIGUOUS in
 * between, so each tilt is handled once. Book glows light in turn, and touching one flips pages
 * and steps the teddy book animation through three frame ranges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Calmenia.BookEngine.TeddyNight;
using ICSharpCode.SharpZipLib.Zip;

namespace Calmenia.BookEngine.TeddyNight {
	public class DalviZaTeddyNightPage2 : MonoBehaviour, AUAnimationsListener, AUSceneListener,AUVideoSpriteListener,GlowSpriteListener {

		#region variables
		
		private AUVideoSprite _videoBackground;
		private GlowSprite _Book1Glow;
		private GlowSprite _Book2Glow;
		private GlowSprite _Book3Glow;
		private AUAnimations _BookMiceAnim;
		private AUAnimations _BookMissyAnim;
		private AUAnimations _teddyBookAnim;
		
		/// <summary>
		/// Records which teddy-book frame range played last: -1 before the transition, then 0, 1
		/// and 2 in turn, returning to -1 after 2.
		/// </summary>
		private int touchCount = -1;
		
		private GameObject _bookHolder;
		private AudioSource _BookAudioSource;
		private AudioSource _PageFlipAudioSource;
		private AudioSource _textAudioSource;
		private bool _textAudioCompleteNotified, _textAudioIsPlayed;
		
		private GameObject[] _text_go = new GameObject[1];

		enum TeddyPosition {CENTER,LEFT,RIGHT,AMBIGUOUS};
		/// <summary>
		/// AMBIGUOUS ignores tilt. LEFT is set after the slide-up clip ends; RIGHT is set after the
		/// slide-down clip ends, or two seconds after the transition.
		/// </summary>
		private TeddyPosition _teddyPosition = TeddyPosition.AMBIGUOUS;

		#endregion
		
		#region Monobehaviour Methods
		private void Awake() {
			_text_go[0] = GameObject.Find("pg2_text_gameobject");
			
			GetComponent<TeddyNightScene>().languageChangeFunc = new TeddyNightScene.LanguageChangeFunc(OnLanguageChanged);
			
			_videoBackground = GameObject.Find ("1_pg2_video_background").GetComponent<AUVideoSprite> ();
			_videoBackground.Load (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page2_posA.m4v", 1024, 768);
			_Book1Glow = GameObject.Find ("2_pg2_mice_glow").GetComponent<GlowSprite>();
			_Book2Glow = GameObject.Find ("3_pg2_missy_glow").GetComponent<GlowSprite>();
			_Book3Glow = GameObject.Find ("4_pg2_teddy_glow").GetComponent<GlowSprite>();
			
			_BookMiceAnim = GameObject.Find ("6_pg2_miceBook_anim").GetComponent<AUAnimations>();
			_BookMissyAnim = GameObject.Find ("7_pg2_missyBook_anim").GetComponent<AUAnimations>();
			_teddyBookAnim = GameObject.Find ("9_pg2_teddyBook_anim").GetComponent<AUAnimations>();

			_bookHolder = GameObject.Find ("9_pg2_book");
			_textAudioSource = GameObject.Find ("pg2_text_read").GetComponent<AudioSource>();
			_BookAudioSource = GameObject.Find ("pg2_bookAudio").GetComponent<AudioSource>();
			_PageFlipAudioSource = GameObject.Find ("pg2_pageFlipAudio").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
		}
		#endregion

		#region Language
		public  void OnLanguageChanged(PageManager.LanguageVersion language) {
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;

			PageManager.Instance.SetText(new CoroutineManager(this),2,_text_go,_textAudioSource,true, delegate(UnityEngine.Object val) {
				_textAudioIsPlayed = true;
			});
		}
		#endregion

		#region GlowSpriteListener
		public void OnGlowSpriteTouched(GlowSprite glow,float dist) {
			// Every glow touch shows both side book animations and plays them once;
			// OnAnimationEnded hides them again.
			_PageFlipAudioSource.Play();
			_BookMiceAnim.renderer.enabled = true;
			_BookMissyAnim.renderer.enabled = true;
			_BookMiceAnim.PlayDefault(AUAnimations.AnimationType.Once);
			_BookMissyAnim.PlayDefault(AUAnimations.AnimationType.Once);

			glow.StartAnimation();
			// Trace: the transition plays frames -1..9 and sets the count to 0. Touches then play
			// 10..18, then 19..27 with a reset to -1, then -1..9 again.
			touchCount++;
			if(touchCount == 0) {
				_teddyBookAnim.PlayDefault(AUAnimations.AnimationType.Once,-1,9);
			} else if(touchCount == 1) {
				_teddyBookAnim.PlayDefault(AUAnimations.AnimationType.Once,10,18);
			}else if(touchCount == 2) {
				_teddyBookAnim.PlayDefault(AUAnimations.AnimationType.Once,19,27);
				touchCount = -1;
			}	
		}
		#endregion
		
		#region videoComplete
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite,string videoName) {
			
			// Done in a coroutine so the half-second waits between loading, playing and changing
			// state can happen.
			StartCoroutine(playNextVideo(videoName));
		}
		IEnumerator playNextVideo(string videoName) {
			// Slide-up ended: load the posB resting clip, wait 0.5 s, then loop it and accept
			// tilts as LEFT. The posA clip loaded here is what playBookAudio plays on the next
			// slide-down.
			if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page2_slideup.m4v") {
				_videoBackground.Stop();
				_videoBackground.Load (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page2_posB.m4v", 1024, 768);
	
				yield return new WaitForSeconds(0.5f);
		
				_videoBackground.Play(true);
				_teddyPosition = TeddyPosition.LEFT;

				AUAssetLoader.LoadResources(new CoroutineManager(this),PageManager.Instance.ResourceAssetBundleURL,1,"DalviZaTeddyNight_page2_posA",delegate(UnityEngine.Object val) {
					_BookAudioSource.clip = val as AudioClip;
				});
			}
			
			// Slide-down ended: loop posA at once, but ignore tilts for another 0.5 s before
			// RIGHT, and load the posB clip for the next slide-up.
			if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page2_slidedown.m4v") {
				_videoBackground.Stop();
				_videoBackground.Load (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page2_posA.m4v", 1024, 768);
				_videoBackground.Play(true);

				yield return new WaitForSeconds(0.5f);
				
				_teddyPosition = TeddyPosition.RIGHT;

				AUAssetLoader.LoadResources(new CoroutineManager(this),PageManager.Instance.ResourceAssetBundleURL,1,"DalviZaTeddyNight_page2_posB",delegate(UnityEngine.Object val) {
					_BookAudioSource.clip = val as AudioClip;
				});
			}
			yield return new WaitForSeconds(0.5f);
		}
		#endregion
		
		#region AUAnimationsListener Methods
		public void OnAnimationEnded(AUAnimations anim) {
			// Hides each side book animation after its single play, so it shows only after a
			// touch.
			if(anim == _BookMiceAnim) {
				_BookMiceAnim.renderer.enabled = false;
			} else if(anim == _BookMissyAnim) {
				_BookMissyAnim.renderer.enabled = false;
			}
		}
		#endregion

		#region text complete
		void OnTextAudioComplete() {	
			PageManager.Instance.SetText(new CoroutineManager(this),2,_text_go,_textAudioSource,false, null);
		}
		#endregion

		#region MonoBehaviour methods
		
		private void Update () {
			// Reports the end of narration once; the truthiness test also fails after
			// OnSceneWillChange destroys the source.
			if (_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying &&
				!_textAudioCompleteNotified) {
				Debug.Log("_textAudioIsPlayed:" + _textAudioIsPlayed + ",  \t_textAudioSource.isPlaying: " + _textAudioSource.isPlaying +
					", _textAudioCompleteNotified: " + _textAudioCompleteNotified);
				
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
			
			// Tilt is polled every frame; the position state keeps repeated tilted frames from
			// restarting a slide.
			handleAcceleration();
		}
		#endregion

		#region animations

		/// <summary>
		/// Waits 1 s, snaps the book to (177,250) and moves it 10 times by (-7,3), every 0.03 s,
		/// ending at (107,280), the start point of moveBookDown; the third glow then moves to
		/// match.
		/// </summary>
		IEnumerator moveBookUp()
		{
			yield return new WaitForSeconds(1.0f);
			_bookHolder.transform.localPosition = new Vector3 (177f, 250f, -3f);
			for(int i = 0; i < 10; i++)
			{
				yield return new WaitForSeconds(0.03f);
				_bookHolder.transform.localPosition += new Vector3 (-7f,3f,0f);
			}
			_Book3Glow.transform.localPosition = new Vector3(55f,492f,-5f);


		}
		/// <summary>
		/// Waits 0.2 s, snaps the book to (107,280) and moves it 10 times by (5,-3), ending at
		/// (157,250); the third glow then follows.
		/// </summary>
		IEnumerator moveBookDown()
		{
			yield return new WaitForSeconds(0.2f);
			_bookHolder.transform.localPosition = new Vector3 (107f, 280f, -3f);
			for(int i = 0; i < 10; i++)
			{
				yield return new WaitForSeconds(0.03f);
				_bookHolder.transform.localPosition += new Vector3 (5f,-3f,0f);
			}
			_Book3Glow.transform.localPosition = new Vector3(120f,462f,-5f);	
		}
		#endregion

		#region Accelerometer
		private void handleAcceleration()
		{
			// Tilt angle in degrees, because Mathf.Rad2Deg is 180/π. Holding the device upright with no
			// sideways tilt gives 0.
			float tiltRadians = Mathf.Atan2(Input.acceleration.x, -1f * Input.acceleration.y);
			float acc = tiltRadians * Mathf.Rad2Deg;

			if(_teddyPosition == TeddyPosition.LEFT) {
				// A 20° to 90° tilt while LEFT starts the slide-down. Setting AMBIGUOUS first
				// stops later, still-tilted frames from starting it again until playNextVideo sets
				// RIGHT.
				if(acc <= 90 && acc >= 20) {
					Debug.Log("goiing right...");
					_teddyPosition = TeddyPosition.AMBIGUOUS;
					_videoBackground.Stop ();
					_videoBackground.Load (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page2_slidedown.m4v", 1024, 768);
					_videoBackground.Play (false);
					StartCoroutine (moveBookDown ());
					// Started by name so that OnSceneWillChange can stop it with
					// StopCoroutine(string).
					StartCoroutine ("playBookAudio");
				}
			}
			if(_teddyPosition == TeddyPosition.RIGHT) {
				// Mirror case: a tilt of -20° to -90° while RIGHT starts the slide-up.
				if(acc >= -90 && acc <= -20) {
					Debug.Log("going left...");
					_teddyPosition = TeddyPosition.AMBIGUOUS;
					_videoBackground.Stop ();
					_videoBackground.Load (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page2_slideup.m4v", 1024, 768);
					_videoBackground.Play (false);
					StartCoroutine (moveBookUp ());
					StartCoroutine ("playBookAudio");
				}
			}
				
		}
		#endregion

		IEnumerator playBookAudio()
		{
			//animation wait
			yield return new WaitForSeconds(1);

			// Unity's overloaded equality reports a destroyed source as null, so this skips
			// playing if a scene change destroyed it during the wait.
			if (_BookAudioSource != null)
			{
				_BookAudioSource.Play ();
			}
		}
		/// <summary>
		/// Lights the three glows in turn for 4 s each, forever. Restarting by name keeps each new
		/// run stoppable by StopCoroutine("ActivityOverlay").
		/// </summary>
		IEnumerator ActivityOverlay()
		{
			_Book3Glow.renderer.enabled = false;
			_Book1Glow.renderer.enabled = true;
			_Book1Glow.StartAnimation();

			yield return new WaitForSeconds(4);
			_Book1Glow.renderer.enabled = false;
			_Book2Glow.renderer.enabled = true;
			_Book2Glow.StartAnimation();


			yield return new WaitForSeconds(4);
			_Book2Glow.renderer.enabled = false;
			_Book3Glow.renderer.enabled = true;
			_Book3Glow.StartAnimation();


			yield return new WaitForSeconds(4);
			StartCoroutine("ActivityOverlay");
		}

		/// <summary>
		/// Tilt is ignored for 2 s after the transition; then the teddy counts as on the right, as
		/// it does after the posA clip that Awake loads.
		/// </summary>
		IEnumerator updateTeddyState() {
			yield return new WaitForSeconds(2);
			_teddyPosition = TeddyPosition.RIGHT;

		}
		#region AUSceneListener Methods
		
		public void OnSceneTransitionEnded(AUScene scene) {
			PageManager.Instance.SetText(new CoroutineManager(this),2,_text_go,_textAudioSource,true, delegate(UnityEngine.Object val) {
				_textAudioIsPlayed = true;
			});
			_videoBackground.Play(true);
			StartCoroutine(updateTeddyState());
			StartCoroutine ("ActivityOverlay");
			_teddyBookAnim.PlayDefault(AUAnimations.AnimationType.Once,-1,9);
			// Counts the first frame range as played, so the first touch plays frames 10..18.
			touchCount++;
		}
		
		public void OnSceneWillChange(AUScene scene) {
			StopCoroutine ("ActivityOverlay");
			StopCoroutine ("playBookAudio");

			// Once ActivityOverlay is stopped, the glow components and their renderers are turned
			// off so no glow stays lit.
			_Book1Glow.enabled = false;
			_Book2Glow.enabled = false;
			_Book3Glow.enabled = false;
			_Book1Glow.renderer.enabled = false;
			_Book2Glow.renderer.enabled = false;
			_Book3Glow.renderer.enabled = false;


			// Audio sources are destroyed rather than stopped; playBookAudio's null check and
			// Update's truthiness test both allow for this.
			DestroyImmediate(_textAudioSource);
			DestroyImmediate(_BookAudioSource);
			DestroyImmediate(_PageFlipAudioSource);

			if (_videoBackground.IsPlaying) {
				_videoBackground.Pause();
			}
		}
		
		#endregion
		
		}
}
