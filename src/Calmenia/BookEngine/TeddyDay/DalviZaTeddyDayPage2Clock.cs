/*
 * Runs page 2: a sleeping background clip, a clock whose hands follow the device's local time,
 * ticking and alarm sounds, alarm and teddy glows, and text with its read-aloud audio. After the
 * scene transition, the background plays, the text is set and the alarm glow starts. Touching near
 * the alarm switches to the get-up clip, swaps the ticking for the alarm and hides the hands and
 * pillow. Touching the teddy plays a jump or run clip, chosen at random. Each of these clips ends
 * in a hold clip that replays each time it ends, and Update turns the hands every frame.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Calmenia.BookEngine.TeddyDay{
	public class DalviZaTeddyDayPage2Clock : MonoBehaviour, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener {
		
		private AUVideoSprite _videoBackground;
		private GlowSprite _alarmGlow;
		private GlowSprite _teddyGlow;
		private GlowSprite _pillowGlow;
		private AudioSource _textAudioSource;
		private AudioSource _clockAlarmAudioSource;
		private AudioSource _clockTickingAudioSource;
		private bool _textAudioCompleteNotified;
		private int _whichOverlay;
		private AUSprite _hourHand;
		private AUSprite _minuteHand;
		private AUSprite _pillowSprite;
		/// <summary>
		/// Angles applied last frame. The hands are turned by the difference, so these must match
		/// what they have already rotated.
		/// </summary>
		private float _prevHourAngle;
		private float _prevMinuteAngle;
		private bool _textAudioIsPlayed;
		
		private GameObject[] _text_go = new GameObject[1];
		
		// Use this for initialization
		void Awake () {
			
			_text_go[0] = GameObject.Find("pg2_text_gameobject");
			
			GetComponent<TeddyDayScene>().languageChangeFunc = new TeddyDayScene.LanguageChangeFunc(OnLanguageChanged);
			
			_videoBackground = GameObject.Find("1_pg2_Video_Background").GetComponent<AUVideoSprite>();
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page2_sleep.m4v", 1024, 768);
			
			_alarmGlow = GameObject.Find("5_pg2_Alarm_Glow").GetComponent<GlowSprite>();
			_teddyGlow = GameObject.Find("7_pg2_Teddy_Glow").GetComponent<GlowSprite>();
			_pillowGlow = GameObject.Find("6_pg2_Pillow_Glow").GetComponent<GlowSprite>();
			
			_clockAlarmAudioSource = GameObject.Find("pg2_Alarm_Clock_Audio").GetComponent<AudioSource>();
			_clockTickingAudioSource = GameObject.Find("pg2_Clock_Ticking_Audio").GetComponent<AudioSource>();
			_textAudioSource = GameObject.Find("pg2_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			_hourHand = GameObject.Find ("2_pg2_Hour_Hand").GetComponent<AUSprite>();
			_minuteHand = GameObject.Find ("3_pg2_Minute_Hand").GetComponent<AUSprite>();
			_pillowSprite = GameObject.Find ("4_pg2_Pillow").GetComponent<AUSprite>();
			// Starting at zero means the first UpdateClockHands turns each hand by its full target
			// angle from its scene pose.
			_prevHourAngle = 0.0f;
			_prevMinuteAngle = 0.0f;
		}

		public void OnLanguageChanged(PageManager.LanguageVersion language) {
			
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 2, _text_go, _textAudioSource, true, delegate(UnityEngine.Object val) {
				
				_textAudioIsPlayed = true;
				
			});
		}
		
		private void OnTextAudioComplete() {
			PageManager.Instance.SetText(new CoroutineManager(this), 2, _text_go, _textAudioSource, false, null);
		}
		
		void Update() {
			if (_textAudioIsPlayed && _textAudioSource  && !_textAudioSource.isPlaying && !_textAudioCompleteNotified) {
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
			
			UpdateClockHands();
		}

		
		void UpdateClockHands(){
			
			// The hour is cut to 0-11 and only whole hours count, so the hour hand moves once an
			// hour rather than creeping with the minutes.
			int hours = DateTime.Now.Hour %12;
			int minutes = DateTime.Now.Minute;
			
			// Integer steps of 30 degrees per hour and 6 per minute, measured from 180. At 3:15
			// both targets are 180 - 90 = 90; at 12:00 both are 180.
			float newHourAngle = 180 - ((hours) * (360/12));
			float newMinuteAngle = 180 - ((minutes) * (360/60));
			// Turns each hand by the change since last frame, around a fixed world point and about
			// the hand's own forward axis; an unchanged time gives a delta of 0.
			_hourHand.transform.RotateAround(new Vector3(367,393,0),_hourHand.transform.forward,  newHourAngle - _prevHourAngle);	
			_minuteHand.transform.RotateAround(new Vector3(367,393,0),_minuteHand.transform.forward,  newMinuteAngle - _prevMinuteAngle);
			
			_prevHourAngle = newHourAngle;
			_prevMinuteAngle = newMinuteAngle;
		}

		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist) {
			
			if (glow == _alarmGlow) {
					
				// A dist under 100 starts the wake-up; any other alarm touch only restarts the
				// alarm glow's animation.
				if(dist < 100){
					
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page2_get_up.m4v", 1024, 768);
					_videoBackground.Play(false);
					
					_clockTickingAudioSource.Stop ();
					_clockAlarmAudioSource.Play ();
							
					// The hands and pillow are hidden for the get-up clip, and nothing in this
					// class shows them again.
					_hourHand.renderer.enabled = false;
					_minuteHand.renderer.enabled = false;
					_pillowSprite.renderer.enabled = false;
					
					
				}else{
					
					glow.StartAnimation();
				}
			} else if (glow == _teddyGlow) {
				
				// The integer Range excludes its upper bound, so rndNum runs from 1 to 100 and
				// exactly 50 values are even: jump and run are equally likely.
				int rndNum = UnityEngine.Random.Range(1,101);
				// The current clip stops at once; the chosen clip is loaded and played 0.1 s later
				// by an AUTimerUtils coroutine.
				_videoBackground.Stop();
				if((rndNum % 2) == 0){
					StartCoroutine(AUTimerUtils.ExecuteActionAfterDelay(0.1f, delegate(UnityEngine.Object val) {
						
						_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page2_jump.m4v", 1024, 768);
						_videoBackground.Play(false);
						
					}));
				}else{
					
					StartCoroutine(AUTimerUtils.ExecuteActionAfterDelay(0.1f, delegate(UnityEngine.Object val) {
						
						_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page2_run.m4v", 1024, 768);
						_videoBackground.Play(false);
						
						
					}));
					
				}
			}
		}
		
	
	
		IEnumerator ShowTeddyGlow()
		{
			yield return new WaitForSeconds(4);
			_teddyGlow.StartAnimation();
			
		}
		
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName) {
			
			if (videoSprite == _videoBackground) {
				
				// Names are compared as full paths built from videoFileDir. Get-up, jump and run
				// all lead into the hold clip, and the teddy glow is started again.
				if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page2_get_up.m4v" || videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page2_jump.m4v" || videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page2_run.m4v"){
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page2_hold.m4v", 1024, 768);
					_videoBackground.Play(false);
					_teddyGlow.StartAnimation();
					
				}else if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page2_hold.m4v"){
					// The hold clip is played with false and restarted here each time it ends, so
					// it repeats until a touch replaces it.
					_videoBackground.Play(false);
				}
			}
		}
		
		public void OnSceneTransitionEnded(AUScene scene) {
			
			_videoBackground.Play(true);
			
			PageManager.Instance.SetText(new CoroutineManager(this), 2, _text_go, _textAudioSource, true, delegate(UnityEngine.Object val) {
				
				_textAudioIsPlayed = true;
				
			});
			// Only the alarm glow starts here; the teddy glow is next started when a clip hands
			// over to the hold clip.
			_alarmGlow.StartAnimation();
		}
		
		public void OnSceneWillChange(AUScene scene) {
			
			// All three audio sources are destroyed at once. The source test in Update then fails,
			// so the completion call is skipped.
			UnityEngine.Object.DestroyImmediate(_textAudioSource);
			UnityEngine.Object.DestroyImmediate(_clockAlarmAudioSource);
			UnityEngine.Object.DestroyImmediate(_clockTickingAudioSource);
			
			if (_videoBackground.IsPlaying) {
				_videoBackground.Pause();
			}
		}
		
		void OnDestroy() {
			
			// Drops every reference, including each text slot, when the component is destroyed.
			_videoBackground = null;
			_alarmGlow = null;
			_teddyGlow = null;
			_pillowGlow = null;
			_textAudioSource = null;
			_clockAlarmAudioSource = null;
			_clockTickingAudioSource = null;
			_hourHand = null;
			_minuteHand = null;
			_pillowSprite = null;
			for(int i=0; i<_text_go.Length; i++)
			{
				_text_go[i] = null;
			}
			_text_go = null;
		}
	}
}
