/*
 * Runs a day-night clock page. Each frame a sun/moon sprite orbits a fixed centre by an angle that
 * grows with elapsed time. Crossing the 0–5° window switches the background to the dawn video and
 * fades a screen overlay out; crossing 180–185° switches to the dusk video and fades the overlay
 * in. When the dawn or dusk clip finishes, OnVideoSpriteCompleted loops the day or night clip, and
 * that page state decides which touches play sounds and whether stars light up. Stars glow one at
 * a time in a self-restarting coroutine started when the transition ends, and touching a lit star
 * moves a particle burst onto it.
 */
using Calmenia.BookEngine.TeddyNight;
using System;
using System.Collections;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight {

	public class DalviZaTeddyNightPage12 : MonoBehaviour, AUSceneListener, AUTouchListener,AUVideoSpriteListener,GlowSpriteListener {		
		
		#region Variables
		AUVideoSprite _videoBackground;
		GlowSprite _clockGlow;
		/// <summary>
		/// Filled in Awake from objects star1_pg12 to star18_pg12, so index i holds star i+1;
		/// starGlow walks through all 18 in order.
		/// </summary>
		GlowSprite[] _starGlow = new GlowSprite[18];
		GameObject[] _text_go = new GameObject[2];

		AULayer _clockLayer;
		AULayer _ScreenOverlay;

		GameObject _mice;
		GameObject _doll;
		GameObject _missy;
		GameObject _teddy;
		AudioSource _starAudio;
		AudioSource _textAudioSource;
		bool _textAudioCompleteNotified, _textAudioIsPlayed;

		GameObject _sun_Moon;

		Vector3 pos;
		/// <summary>
		/// Orbit centre in local coordinates; Update places the sun/moon sprite 30 units away from
		/// it.
		/// </summary>
		Vector3 _centre = new Vector3(85f,417f,-41f);
		/// <summary>
		/// Orbit angle in degrees. Starting at -10, the first dawn window is reached after about
		/// one second at speed 10.
		/// </summary>
		float angle = -10 ;

		/// <summary>
		/// Degrees per second of clock rotation: 10 normally, 40 while the clock layer is held.
		/// updateOpacity also divides its step delay by it, so fades speed up with the clock.
		/// </summary>
		int speed = 10;
		int _currentStarIndex = 0;

		/// <summary>
		/// Starts as the clip Awake loads, so the first dawn crossing does not reload or restart
		/// it.
		/// </summary>
		string _currentVideoName = "DalviZaTeddyNight_page12_dawn.m4v";
		enum pageState {dawn,day,dusk,night};
		/// <summary>
		/// Set to day or night when a clip completes and to dawn or dusk by Update's angle windows;
		/// missy's and teddy's sounds and starGlow all read it.
		/// </summary>
		pageState _pageState = pageState.day;
		
		GameObject _NightParticle;
		Vector3 _particlePos;
		Vector2 _glowsize;
		float _PrevTime;
				
		#endregion
		
		#region Monobehaviour Methods
		private void Awake() {
			_text_go[0] = GameObject.Find("pg12_text0");
			_text_go[1] = GameObject.Find("pg12_text1");
			
			// Lets the scene call OnLanguageChanged, which clears the narration flags and restarts
			// text and narration.
			GetComponent<TeddyNightScene>().languageChangeFunc = new TeddyNightScene.LanguageChangeFunc(OnLanguageChanged);
			
			_videoBackground = GameObject.Find ("1_pg12_video_background").GetComponent<AUVideoSprite> ();
			_videoBackground.Load (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page12_dawn.m4v", 1024, 768);
			_clockGlow = GameObject.Find ("2_pg12_clock_overlay").GetComponent<GlowSprite>();
			_clockLayer = GameObject.Find ("4_pg12_clock").GetComponent<AULayer>();
			
			_ScreenOverlay = GameObject.Find ("9_pg12_overlay").GetComponent<AULayer>();
			
			_starAudio = GameObject.Find ("starAudio_pg12").GetComponent<AudioSource>();
			_textAudioSource = GameObject.Find ("pg12_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			
			_sun_Moon = GameObject.Find ("3_pg12_sun_moon");
			_mice = GameObject.Find ("5_mice_snore");
			_missy = GameObject.Find ("6_missy_snore");
			_teddy = GameObject.Find ("7_teddy_snore");
			_doll = GameObject.Find ("8_doll_snore");
			
			for(int i=1; i<19;i++)
				_starGlow[i-1] = GameObject.Find ("star"+i+"_pg12").GetComponent<GlowSprite>();
			
			_NightParticle = GameObject.Find ("DalviZaTeddyNightParticle_pg12");
		}

		#endregion
		
		#region Language
		public void OnLanguageChanged(PageManager.LanguageVersion language) {	
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			PageManager.Instance.SetText(new CoroutineManager(this),12,_text_go,_textAudioSource,true, delegate(UnityEngine.Object val) {
				_textAudioIsPlayed = true;
			});
		}
		#endregion
		
		#region GlowSpriteListener
		public void OnGlowSpriteTouched(GlowSprite glow,float dist) {
			if(glow == _clockGlow) {
				_clockGlow.StartAnimation();
			}
			else
			{	if(glow.renderer.enabled)
				{
					// Only a star that starGlow has currently lit reacts, since starGlow turns its
					// renderer off between glows.
					_NightParticle.GetComponent<ParticleSystem>().Stop();
					_particlePos = glow.transform.position;
					_glowsize = glow.GetComponent<AULayer>().size;
					// Offsets the burst by half the layer size from the star's position; a 40×40
					// star at (100,200) puts the burst at (120,180).
					_NightParticle.transform.position = new Vector3(_particlePos.x + (_glowsize.x/2),_particlePos.y - (_glowsize.y/2),_particlePos.z);
					_NightParticle.GetComponent<ParticleSystem>().Play();
					_starAudio.Play();
				}
			}
		}
		
		#endregion
		
		#region videoComplete
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite,string videoName)
		{
			// Dawn clip finished: the day clip loops until the next dusk window. The name is
			// compared with videoFileDir prefixed, the same full path given to Load.
			if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page12_dawn.m4v") {
				_pageState = pageState.day;
				_videoBackground.Load (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page12_day.m4v", 1024, 768);
				_videoBackground.Play(true);
			}
			// Dusk clip finished: the state becomes night, which is when missy's snore becomes
			// available, and the night clip loops until the next dawn window.
			if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page12_dusk.m4v") {
				_pageState = pageState.night;	
				_videoBackground.Load (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page12_night.m4v", 1024, 768);
				_videoBackground.Play(true);
			}
			
		}
		#endregion
		
		#region text complete
		void OnTextAudioComplete() {	
			PageManager.Instance.SetText(new CoroutineManager(this),12,_text_go,_textAudioSource,false, null);
		}
		#endregion
		
		// Use this for initialization
		private void Start () {
			// Baseline for Update's elapsed-time step, so the first frame does not add all the
			// time since level load.
			_PrevTime = Time.timeSinceLevelLoad;
		}
		
		// Update is called once per frame
		private void Update () {
			// Fires once per narration run: the SetText callback marks the audio as started, and
			// _textAudioCompleteNotified blocks repeats once it stops. The source test also fails
			// after OnSceneWillChange destroys it, because a destroyed Unity object tests as
			// false.
			if (_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying &&
				!_textAudioCompleteNotified) {
				Debug.Log("_textAudioIsPlayed:" + _textAudioIsPlayed + ",  \t_textAudioSource.isPlaying: " + _textAudioSource.isPlaying +
					", _textAudioCompleteNotified: " + _textAudioCompleteNotified);
				
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}

			// At speed 10, a 0.1 s frame adds 1°, so a full cycle takes 36 s, or 9 s while the
			// clock is held.
			angle += (Time.timeSinceLevelLoad - _PrevTime)*speed;
			_PrevTime = Time.timeSinceLevelLoad;

			// C# remainder keeps the sign, so the angle stays negative until it passes 0, then
			// stays within [0, 360).
			angle = angle%360;
			// A 5° window lasts about half a second at speed 10, so it spans several frames. The
			// state and image are set on each of them, but comparing _currentVideoName makes the
			// load, fade and play happen once per crossing.
			if (angle > 0  && angle < 5)
			{
				_pageState = pageState.dawn;
				_sun_Moon.GetComponent<AUSprite>().SetImage("clockArm_Sun");
				if(_currentVideoName != "DalviZaTeddyNight_page12_dawn.m4v") {
					_currentVideoName = "DalviZaTeddyNight_page12_dawn.m4v";
					_videoBackground.Load (PageManager.Instance.videoFileDir + _currentVideoName, 1024, 768);
					StartCoroutine(updateOpacity(false));
					_videoBackground.Play(false);
				}
			}
			else if (angle > 180 && angle < 185) {
				_pageState = pageState.dusk;
				_sun_Moon.GetComponent<AUSprite>().SetImage("clockArm_Moon");
				if(_currentVideoName != "DalviZaTeddyNight_page12_dusk.m4v") {
					_currentVideoName = "DalviZaTeddyNight_page12_dusk.m4v";
					_videoBackground.Load (PageManager.Instance.videoFileDir + _currentVideoName, 1024, 768);
					StartCoroutine(updateOpacity(true));
					_videoBackground.Play(false);
				}
			}

			// Angle 0 places the sprite at (85, 447), directly above the centre; 90° places it at
			// (115, 417), to its right.
			pos.x = _centre.x + 30f * Mathf.Sin(angle * Mathf.Deg2Rad);
			pos.y = _centre.y + 30f * Mathf.Cos(angle * Mathf.Deg2Rad);
			pos.z = _centre.z;
			_sun_Moon.transform.localPosition = pos;
		}

		/// <summary>
		/// In dusk or night, one star glows for 4 s, then stays dark for 4 s, then the index
		/// advances and wraps after 18, so each pass takes 9 s with the closing 1 s wait. In dawn
		/// or day it only rechecks every second. Each pass starts a fresh coroutine instead of
		/// looping.
		/// </summary>
		IEnumerator starGlow() {
			if(_pageState == pageState.dusk || _pageState == pageState.night) {
				_starGlow[_currentStarIndex].renderer.enabled = true;
				_starGlow[_currentStarIndex].enabled = true;

				_starGlow[_currentStarIndex].StartAnimation();
				
				yield return new WaitForSeconds(4);
				
				_starGlow[_currentStarIndex].renderer.enabled = false;
				_starGlow[_currentStarIndex].StopAnimation();
				_starGlow[_currentStarIndex].enabled = false;
				
				yield return new WaitForSeconds(4);
				
				_currentStarIndex++;
				if(_currentStarIndex == 18) {
					_currentStarIndex = 0;
				}
			}
			yield return new WaitForSeconds(1);
			StartCoroutine (starGlow());
		}
		#region AUSceneListener Methods
		public void OnSceneTransitionEnded(AUScene scene) {
			// Narration starts only after the page transition; the dawn clip loaded in Awake plays
			// once so that its completion moves the page to day.
			PageManager.Instance.SetText(new CoroutineManager(this),12,_text_go,_textAudioSource,true, delegate(UnityEngine.Object val) {
				_textAudioIsPlayed = true;
			});

			_videoBackground.Play(false);
			_clockGlow.StartAnimation();
			StartCoroutine(starGlow());
		}

		public void OnSceneWillChange(AUScene scene) {
			// The narration and star audio sources are destroyed rather than stopped; the
			// character snores are stopped and the video is paused.
			DestroyImmediate(_textAudioSource);
			DestroyImmediate(_starAudio);
			_mice.GetComponent<AudioSource>().Stop();
			_doll.GetComponent<AudioSource>().Stop();
			_missy.GetComponent<AudioSource>().Stop();
			_teddy.GetComponent<AudioSource>().Stop();
			if (_videoBackground.IsPlaying) {
				_videoBackground.Pause();
			}
		}
		
		/// <summary>
		/// Changes the overlay opacity by 0.01 and waits 0.2/speed seconds, restarting itself until
		/// opacity reaches 1 when increasing or 0 when decreasing. At speed 10 that is 0.02 s a
		/// step, so a full fade of 100 steps takes about 2 s.
		/// </summary>
		IEnumerator updateOpacity(bool Inc)
		{
			if(Inc)
			{
				_ScreenOverlay.opacity += 0.01f;
			}
			else
			{
				_ScreenOverlay.opacity -= 0.01f;
			}
			
			yield return new WaitForSeconds(0.2f/speed);
			
			if(Inc)
			{
				if( _ScreenOverlay.opacity < 1f)
				{
					StartCoroutine(updateOpacity(true));
				}
			}
			else
			{	
				if( _ScreenOverlay.opacity > 0f )
				{
					StartCoroutine(updateOpacity(false));
				}
			}
			
		}
		
		#endregion
		
		#region AUTouchListener Methods

		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			Debug.Log ("layer touched " + layer);
			// Holding the clock makes the cycle four times faster until OnLayerTouchEnded restores
			// 10.
			if(layer == _clockLayer) {
				speed = 40;
			} else if(layer == _mice.GetComponent<AULayer>()) {
				if(!_mice.GetComponent<AudioSource>().isPlaying) {
					_mice.GetComponent<AudioSource>().Play();
				}
			} else if(layer == _doll.GetComponent<AULayer>()) {
				if(!_doll.GetComponent<AudioSource>().isPlaying) {
					_doll.GetComponent<AudioSource>().Play();
				}
			} else if(layer == _missy.GetComponent<AULayer>()) {
				// Missy snores only at night and teddy only during day; mice and doll respond in
				// any state. Each sound plays only if it is not already playing.
				if(_pageState == pageState.night) {
					if(!_missy.GetComponent<AudioSource>().isPlaying) {
						_missy.GetComponent<AudioSource>().Play();
					}
				}
			} else if(layer == _teddy.GetComponent<AULayer>()) {
				if(_pageState == pageState.day) {
					if(!_teddy.GetComponent<AudioSource>().isPlaying) {
						_teddy.GetComponent<AudioSource>().Play();
					}
				}
			} 
			
			return false;
		}

		public  bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			return false;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			if(layer == _clockLayer) {
				speed = 10;
			}
			return false;
		}

		public  void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			
		}

		#endregion
	}
}
