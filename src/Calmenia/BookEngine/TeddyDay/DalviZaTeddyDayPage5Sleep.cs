/*
 * Runs a bedtime book page with a background video, a repeating eye animation, a live clock and
 * glowing touch targets. After the scene transition, activateOverlay cycles every four seconds
 * through the leg, door and mice glows, showing one at a time. Taps play the door video, the mice
 * animation, or the leg and smile animations with a random giggle. Video and animation completion
 * restart the matching glow, Update polls for the end of the read-aloud text, and each frame the
 * clock hands turn to the device's current hour and minute.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using CookComputing.XmlRpc;

namespace Calmenia.BookEngine.TeddyDay
{
    public class DalviZaTeddyDayPage5Sleep : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener
    {	
		private AUVideoSprite 	_videoBackground;
		
		private GlowSprite 		_doorGlow;
		private GlowSprite 		_miceGlow;
		private GlowSprite 		_legGlow;
		private GlowSprite 		_bookGlow;
		
		private AUAnimations 	_miceAnim;		
		private AUAnimations 	_legAnim;	
		private AUAnimations 	_smileAnim;
		
		private AUAnimations 	_teddyEyeAnim;
		
		/// <summary>
		/// Rotating glow index advanced by activateOverlay; it starts at 0, so the first pass shows
		/// the leg glow.
		/// </summary>
		private int			 	_whichOverlay;
		/// <summary>
		/// When true, activateOverlay only hides the glows; Awake sets it to false.
		/// </summary>
		private bool			_finishedFlag;
		
		private AUSprite 		_hourHand;
		private AUSprite 		_minuteHand;
		/// <summary>
		/// Last applied angles; UpdateClockHands rotates by the difference from these, because
		/// RotateAround is relative to the current pose.
		/// </summary>
		private float 			_prevHourAngle;
		private float 			_prevMinuteAngle;

		private AudioSource _textAudioSource;
		private bool _textAudioCompleteNotified;
		private bool _textAudioIsPlayed;
		
		/// <summary>
		/// Four giggle variations; a leg tap plays one at random after StopAllAudio.
		/// </summary>
		private AudioSource[] _giggleAudioSource = new AudioSource[4];
		
		private GameObject[] _text_go = new GameObject[2];	
				
        /// <summary>
        /// Looks up objects, loads the background clip without playing it, starts the eye loop
        /// right away and hides all glows; the glow cycle waits for OnSceneTransitionEnded.
        /// </summary>
        void Awake()
        {
			_text_go[0] = GameObject.Find("pg5_text_gameobject");			
			_text_go[1] = GameObject.Find("pg5_text_gameobject2");
			
			GetComponent<TeddyDayScene>().languageChangeFunc = OnLanguageChanged;
			
			_textAudioIsPlayed = false;
			
			_videoBackground = GameObject.Find("pg5_Video Background").GetComponent<AUVideoSprite>();                    
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page5_bg_anim.m4v", 1024, 768);

			_miceAnim = GameObject.Find("4_pg5_Mice").GetComponent<AUAnimations>();
			_legAnim = GameObject.Find("2_pg5_Leg").GetComponent<AUAnimations>();
			_smileAnim = GameObject.Find("6_pg5_Missy Smile").GetComponent<AUAnimations>();
			
			_teddyEyeAnim = GameObject.Find("7_pg5_TeddyEye").GetComponent<AUAnimations>();
			StartCoroutine(TeddyEyeAnimation());
			
			_doorGlow = GameObject.Find("1_pg5_Door Glow").GetComponent<GlowSprite>();
			_miceGlow = GameObject.Find("5_pg5_Mice Glow").GetComponent<GlowSprite>();
			_legGlow = GameObject.Find("3_pg5_Leg Glow").GetComponent<GlowSprite>();
			_bookGlow = GameObject.Find("0_pg5_Book Glow").GetComponent<GlowSprite>();

			_hourHand = GameObject.Find("8_pg5_HourHand").GetComponent<AUSprite>();
			_minuteHand = GameObject.Find("9_pg5_MinuteHand").GetComponent<AUSprite>();
			
			_textAudioSource = GameObject.Find("pg5_text_read").GetComponent<AudioSource>();
			
			_giggleAudioSource[0] = GameObject.Find("Giggle_Audio1").GetComponent<AudioSource>();
			_giggleAudioSource[1] = GameObject.Find("Giggle_Audio2").GetComponent<AudioSource>();
			_giggleAudioSource[2] = GameObject.Find("Giggle_Audio3").GetComponent<AudioSource>();
			_giggleAudioSource[3] = GameObject.Find("Giggle_Audio4").GetComponent<AudioSource>();
			
			_textAudioCompleteNotified = false;
			
			hideAllGlow();
			_finishedFlag = false;
			_whichOverlay = 0;
			
			_prevHourAngle = 0;
			_prevMinuteAngle = 0;

        }
		
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			//reset audio completion flag
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			PageManager.Instance.SetText(new CoroutineManager(this), 5, _text_go, _textAudioSource, true, (val)=>
			{
				_textAudioIsPlayed = true;
			});
		}
		
		void OnTextAudioComplete()
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 5, _text_go, _textAudioSource, false);
		}

		void Update()
		{
			if(_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified)
			{
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
			
			// Runs every frame, but the hands move only when the hour or minute value changes.
			UpdateClockHands();
		}
		
		void StopAllAudio()
		{
			for(int i = 0; i < 4; i++)
				_giggleAudioSource[i].Stop();
		}

		/// <summary>
		/// A door tap plays the background clip once and a mice tap plays the mice animation. A leg
		/// tap acts only while the leg animation is not playing, then plays leg and smile together
		/// with one giggle picked by Range(0, 4), which gives 0 to 3. The book glow has no branch.
		/// </summary>
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			if(glow == _doorGlow){
				_videoBackground.Play(false);
			}
			else if(glow == _miceGlow){
				_miceAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
			}
			else if(glow == _legGlow && !_legAnim.isPlayingAnim){
				_legAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
				_smileAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
				
				StopAllAudio();
				int random_giggle = UnityEngine.Random.Range(0, 4);
				_giggleAudioSource[random_giggle].Play();
			}
		}
		
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
			if(videoSprite == _videoBackground)
			{
				// Restarts the door glow once the background clip completes.
				if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page5_bg_anim.m4v")
				{
					_doorGlow.StartAnimation();
				}
			}
		}
		
		/// <summary>
		/// Plays the eye animation, waits four seconds and starts a new copy of itself, so it
		/// repeats every four seconds while the component runs coroutines.
		/// </summary>
		IEnumerator TeddyEyeAnimation()
		{	
			_teddyEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
			yield return new WaitForSeconds(4.0f);
			StartCoroutine(TeddyEyeAnimation());
		}
		
		public void OnAnimationEnded(AUAnimations anim)
		{
			if(anim == _miceAnim)
			{
				_miceGlow.StartAnimation();
			}
			else if(anim == _legAnim)
			{	
				_legGlow.StartAnimation();
			}
		}
		
		private void hideAllGlow()
		{
			_doorGlow.renderer.enabled = false;
			_miceGlow.renderer.enabled = false;
			_legGlow.renderer.enabled = false;
			_bookGlow.renderer.enabled = false;
		}
		
		/// <summary>
		/// Hides all glows, then shows the next one: from 0, (0+1)%3=1 is leg, then 2 door, then 0
		/// mice, then leg again. The door is skipped while the background video plays, so that
		/// cycle shows no glow. It reschedules itself after four seconds.
		/// </summary>
		IEnumerator activateOverlay()
		{
			hideAllGlow();
			if(!_finishedFlag){
				_whichOverlay = (_whichOverlay + 1) % 3;
				switch(_whichOverlay)
				{
					case 0: _miceGlow.renderer.enabled = true; _miceGlow.StartAnimation(); break;
					case 1: _legGlow.renderer.enabled = true; _legGlow.StartAnimation(); break;
					case 2: 
						if(!_videoBackground.IsPlaying){
							_doorGlow.renderer.enabled = true;
							_doorGlow.StartAnimation();
						}
						break;
					case 3: _bookGlow.renderer.enabled = true; _bookGlow.StartAnimation(); break;
				}
			}
			yield return new WaitForSeconds(4.0f);
			StartCoroutine(activateOverlay());
		}
		
		private void UpdateClockHands()
		{
			// Hour%12 maps 15 to 3; angles start at 90 and fall 30 per hour and 6 per minute. At
			// 3:30 the hour angle is 90-90=0 and the minute angle is 90-180=-90. The hour hand
			// uses only the hour, so it steps once per hour.
			int hour = System.DateTime.Now.Hour % 12;
			int min = System.DateTime.Now.Minute;
			float hourAngle = 90 - hour*360.0f/12;
			float minuteAngle = 90 - min*360.0f/60;
			
			// Rotates by the change since the last frame around the fixed pivot; the first frame
			// applies the full angle from 0, and later frames rotate by 0 until the time changes.
			_hourHand.transform.RotateAround(new Vector3(695,665,0), _hourHand.transform.forward, hourAngle - _prevHourAngle);
			_minuteHand.transform.RotateAround(new Vector3(695,665,0), _minuteHand.transform.forward, minuteAngle - _prevMinuteAngle);
			
			_prevHourAngle = hourAngle;
			_prevMinuteAngle = minuteAngle;
		}
		
		#region AUSceneListener implementation
		/// <summary>
		/// Starts the text reading and the glow cycle; each call starts another activateOverlay
		/// loop.
		/// </summary>
		public void OnSceneTransitionEnded (AUScene scene){
			PageManager.Instance.SetText(new CoroutineManager(this), 5, _text_go, _textAudioSource, true, (val)=>
			{
				_textAudioIsPlayed = true;
			});
			StartCoroutine(activateOverlay());
		}
		
		/// <summary>
		/// Destroys every audio source on the page, which also stops Update's text audio check, and
		/// pauses the video if it is playing.
		/// </summary>
		public void OnSceneWillChange (AUScene scene){
			DestroyImmediate(_textAudioSource);
			DestroyImmediate(_giggleAudioSource[0]);
			DestroyImmediate(_giggleAudioSource[1]);
			DestroyImmediate(_giggleAudioSource[2]);
			DestroyImmediate(_giggleAudioSource[3]);
			
            if (_videoBackground.IsPlaying) _videoBackground.Pause();
		}
		#endregion
		
		/// <summary>
		/// Drops every stored reference, including the array slots, once the component is
		/// destroyed.
		/// </summary>
		void OnDestroy()
        {
			_videoBackground = null;
			_doorGlow = null;
			_miceGlow = null;
			_legGlow = null;
			_bookGlow = null;
			_miceAnim = null;
			_legAnim = null;
			_smileAnim = null;
			_teddyEyeAnim = null;
			_hourHand = null;
			_minuteHand = null;
			_textAudioSource = null;
			for (int i = 0; i < _giggleAudioSource.Length; i++) {_giggleAudioSource[i]=null;}
			_giggleAudioSource = null;
			for (int i = 0; i < _text_go.Length; i++) {_text_go[i]=null;}
			_text_go = null;
        }

    }

}
