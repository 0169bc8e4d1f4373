/*
 * Drives an interactive story page whose background video plays a chain of clips while stars, a
 * mouse, a doll and a doorknob respond to touches. When the scene transition ends, three
 * coroutines start and keep restarting themselves: one alternates the doorknob and mouse
 * highlights, one lights the fourteen stars in turn, and one plays the first clip after two
 * seconds. Each clip completion picks the next clip name and schedules it seven seconds later, and
 * touching the mouse or the doorknob changes which clip comes next. The loops check the video's
 * IsPlaying flag, so highlights only show while the video is idle, and Update polls for the end of
 * the narration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightPage3 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener
	{
        private AUVideoSprite _videoBackground;
        /// <summary>
        /// Holds the glows named star1_pg3 to star14_pg3 at indexes 0 to 13, and _currentStarIndex
        /// walks through them.
        /// </summary>
        private GlowSprite[] _starGlow = new GlowSprite[14];
        private GlowSprite _miceGlow;
        private GlowSprite _doorknob_glow;
        private AUAnimations _miceAnim;
        private AudioSource _textAudioSource;
        private AudioSource _teddyRun;
        private AudioSource _doorAudio;
        private AudioSource _starAudio;
        /// <summary>
        /// Set once per narration so Update calls OnTextAudioComplete a single time, and reset
        /// whenever the text is set again.
        /// </summary>
        private bool _textAudioCompleteNotified = false;
        private GameObject _doll;
		private bool _textAudioIsPlayed = false;
		private int _currentStarIndex = 0;
		private GameObject _NightParticle;
		private GameObject[] _text_go = new GameObject[1];
		/// <summary>
		/// Names the clip for the next startNextVideo run. It is compared with _currentVideoName,
		/// so an unchanged clip is replayed without being loaded again.
		/// </summary>
		private string _nextVideoName = "DalviZaTeddyNight_page3_sneakA.m4v";
		private string _currentVideoName = "DalviZaTeddyNight_page3_sneakA.m4v";
		private Vector3 _particlePos;
		private Vector2 _glowsize;

		void Awake()
		{
			_text_go[0] = GameObject.Find("pg3_text_gameobject");
			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;
            _videoBackground = GameObject.Find("1_pg3_video_background").GetComponent<AUVideoSprite>();
			_doorknob_glow = GameObject.Find("2_pg3_doorknob_glow").GetComponent<GlowSprite>();
			_miceGlow = GameObject.Find("3_pg3_mice_glow").GetComponent<GlowSprite>();
			_NightParticle = GameObject.Find("DalviZaTeddyNightParticle_pg3");
			_miceAnim = GameObject.Find("7_pg3_miceanim").GetComponent<AUAnimations>();
            // Loading the first clip here means the opening two-second startNextVideo run finds
            // the current and next names equal and simply plays it.
            _videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page3_sneakA.m4v", 1024, 768);
			_currentVideoName = "DalviZaTeddyNight_page3_sneakA.m4v";
			_starAudio = GameObject.Find("starAudio_pg3").GetComponent<AudioSource>();
			_textAudioSource = GameObject.Find("pg3_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			// i runs from 1 to 14 to match the object names, and each glow is stored at index i-1.
			for(int i = 1;i<15;i++)
			{
				_starGlow[i-1] = GameObject.Find("star"+i.ToString()+"_pg3").GetComponent<GlowSprite>();
			}
			_doll = GameObject.Find("4_pg3_doll");
			_teddyRun = GameObject.Find("5_pg3_teddy_run").GetComponent<AudioSource>(); 
			_doorAudio = GameObject.Find("6_pg3_door_audio").GetComponent<AudioSource>();
			// Doorknob touches are not delivered until startNextVideo(2.0f) adds this listener
			// back, which happens after the opening clip has been started.
			_doorknob_glow.RemoveListener (this);
		}

		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 3, _text_go, _textAudioSource, true, delegate(UnityEngine.Object val)
			{
				_textAudioIsPlayed = true;
			});
		}

		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			Debug.Log ("Glow sprite touched");
			if(glow == _doorknob_glow)
			{
				// The door clip only starts while no clip is playing. It replaces whichever clip
				// was loaded, and when it completes the chain continues with sneakB.
				if(!_videoBackground.IsPlaying)
				{
					_starGlow[_currentStarIndex].renderer.enabled = false;
					_starGlow[_currentStarIndex].enabled = false;
					_videoBackground.Load(PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page3_sneakD.m4v", 1024, 768);
					_currentVideoName = "DalviZaTeddyNight_page3_sneakD.m4v";
					_videoBackground.Play(false);
					_miceAnim.renderer.enabled = false;
					_miceGlow.renderer.enabled = false;
					_NightParticle.GetComponent<ParticleSystem>().Stop();
					// Stopping the particle system, moving it to (-100,-100,100) and restarting it
					// takes the sparkle away from the last touched glow.
					_NightParticle.transform.position = new Vector3(-100f,-100f,100f);
					_NightParticle.GetComponent<ParticleSystem>().Play();
					StartCoroutine("playDoorAudio");
				}
			}
			else if(glow == _miceGlow)
			{
				// Ignored while a clip or the mouse animation is running. Choosing sneakA here
				// makes the next scheduled run restart the chain from its first clip.
				if(!_videoBackground.IsPlaying && !_miceAnim.isPlayingAnim)
				{
					_nextVideoName = "DalviZaTeddyNight_page3_sneakA.m4v";
					_miceAnim.renderer.enabled = true;
					_miceAnim.PlayDefault(AUAnimations.AnimationType.Once);
				}
			}
			else if(glow == _doll.GetComponent<GlowSprite>())
			{
				if(!_doll.GetComponent<AudioSource>().isPlaying)
				{
					_doll.GetComponent<AudioSource>().Play();
				}
				_doll.GetComponent<GlowSprite>().StartAnimation();
			}
			else if(glow.GetComponent<Renderer>().enabled)
			{
				_starAudio.Play();
				_NightParticle.GetComponent<ParticleSystem>().Stop();
				_particlePos = glow.transform.position;
				_glowsize = glow.GetComponent<AULayer>().size;
				// Shifts the sparkle by half the glow's width in x and minus half its height in y:
				// position (100,200,0) with size (40,60) gives (120,170,0).
				_NightParticle.transform.position = new Vector3(_particlePos.x+(_glowsize.x/2),_particlePos.y-(_glowsize.y/2),_particlePos.z);
				_NightParticle.GetComponent<ParticleSystem>().Play();
			}
		}
		IEnumerator playDoorAudio()
		{
			yield return new WaitForSeconds(1.0f);
			if(_doorAudio != null)
			{
				_doorAudio.Play();
			}
		}
		/// <summary>
		/// videoName arrives as a full path, so each comparison prepends videoFileDir. The chain
		/// goes A, then B, then alternates C and B, and the door clip D also returns to B.
		/// Completing A, B or C stops the run sound. Every completion shows the mouse glow again
		/// and schedules the next clip in seven seconds.
		/// </summary>
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName) {
            if(videoName == PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page3_sneakA.m4v")
			{
				_nextVideoName = "DalviZaTeddyNight_page3_sneakB.m4v";
				_teddyRun.Stop();
			}
			else if(videoName == PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page3_sneakB.m4v")
			{
				_nextVideoName = "DalviZaTeddyNight_page3_sneakC.m4v";
				_teddyRun.Stop();
			}
			else if(videoName == PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page3_sneakC.m4v")
			{
				_nextVideoName = "DalviZaTeddyNight_page3_sneakB.m4v";
				_teddyRun.Stop();
			}
			else if(videoName == PageManager.Instance.videoFileDir+"DalviZaTeddyNight_page3_sneakD.m4v")
			{
				_nextVideoName = "DalviZaTeddyNight_page3_sneakB.m4v";
			}
			_miceGlow.renderer.enabled = true;
			_miceGlow.StartAnimation();
			StartCoroutine(startNextVideo(7.0f));
        }

		/// <summary>
		/// Waits time seconds, then plays _nextVideoName only if nothing is playing, first hiding
		/// the current star, the mouse and the doorknob highlights. The run sound starts one second
		/// after playback begins. Only the two-second call adds the doorknob listener, and it does
		/// so even if a clip was already playing.
		/// </summary>
		private IEnumerator startNextVideo(float time)
		{
			yield return new WaitForSeconds(time);
			if(!_videoBackground.IsPlaying)
			{
				_starGlow[_currentStarIndex].renderer.enabled = false;
				_starGlow[_currentStarIndex].enabled = false;
				_miceGlow.renderer.enabled = false;
				_miceGlow.StopAnimation();
				_miceAnim.renderer.enabled = false;
				_doorknob_glow.renderer.enabled = false;
				_doorknob_glow.StopAnimation();
				// When the names are equal, the loaded clip is replayed with Play and no new Load.
				if(_currentVideoName != _nextVideoName)
				{
					_videoBackground.Load(PageManager.Instance.videoFileDir+_nextVideoName, 1024, 768);
					_currentVideoName = _nextVideoName;
				}
				_videoBackground.Play(false);
				_NightParticle.GetComponent<ParticleSystem>().Stop();
				_NightParticle.transform.position = new Vector3(-100f,-100f,100f);
				_NightParticle.GetComponent<ParticleSystem>().Play();
				yield return new WaitForSeconds(1.0f);
				_teddyRun.Play();
			}
			if(time==2.0f)
			{
				_doorknob_glow.AddListener (this);
			}
		}
        public void OnAnimationEnded(AUAnimations anim) 
		{
			// After the mouse animation ends, the animation and the mouse glow renderer are hidden
			// while the glow's animation restarts.
			if(anim == _miceAnim)
			{
				_miceAnim.renderer.enabled = false;
				_miceGlow.renderer.enabled = false;
				_miceGlow.StartAnimation();
			}
		}

		private void OnTextAudioComplete()
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 3, _text_go, _textAudioSource, false, null);
		}
		void Update()
		{
			// The SetText callback sets _textAudioIsPlayed, and once the source then stops,
			// OnTextAudioComplete runs one time. The bare _textAudioSource test turns false after
			// OnSceneWillChange destroys the source.
			if(_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified) 
			{
				Debug.Log("_textAudioIsPlayed:"+_textAudioIsPlayed+",  \t_textAudioSource.isPlaying: "+_textAudioSource.isPlaying+", _textAudioCompleteNotified: "+_textAudioCompleteNotified);
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}
		/// <summary>
		/// Loops by starting a fresh copy of itself: the doorknob is highlighted for 4 s, then the
		/// mouse for 3.5 s, then there is a 0.5 s pause. While a clip plays, only the 0.5 s pause
		/// repeats.
		/// </summary>
		IEnumerator ActivityOverlay()
		{
			if(!_videoBackground.IsPlaying)
			{
				_doorknob_glow.renderer.enabled = true;
				_doorknob_glow.StartAnimation();
				_miceGlow.renderer.enabled = false;
				_miceGlow.StopAnimation();
				yield return new WaitForSeconds(4.0f);
				if(!_videoBackground.IsPlaying)
				{
					_miceGlow.renderer.enabled = true;
					_miceGlow.StartAnimation();
					_doorknob_glow.renderer.enabled = false;
					_doorknob_glow.StopAnimation();
					yield return new WaitForSeconds(3.5f);
				}
			}
			yield return new WaitForSeconds(0.5f);
			StartCoroutine(ActivityOverlay());
		}
		/// <summary>
		/// Lights one star for 4 s, then advances the index and wraps it from 14 back to 0, with a
		/// 1 s gap between stars. While a clip plays, the index does not move.
		/// </summary>
		IEnumerator starGlowHandler()
		{
			if(!_videoBackground.IsPlaying)
			{
				_starGlow[_currentStarIndex].renderer.enabled = true;
				_starGlow[_currentStarIndex].enabled = true;
				_starGlow[_currentStarIndex].StartAnimation();
				yield return new WaitForSeconds(4.0f);
				_starGlow[_currentStarIndex].renderer.enabled = false;
				_starGlow[_currentStarIndex].StopAnimation();
				_starGlow[_currentStarIndex].enabled = false;
				_currentStarIndex++;
				if(_currentStarIndex == 14)
				{
					_currentStarIndex = 0;
				}
			}
			yield return new WaitForSeconds(1.0f);
			StartCoroutine(starGlowHandler());
		}
        public void OnSceneTransitionEnded(AUScene scene) 
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 3, _text_go, _textAudioSource, true, delegate(UnityEngine.Object val)
			{
				_textAudioIsPlayed = true;
			});
			_doll.GetComponent<GlowSprite>().StartAnimation();
			StartCoroutine(ActivityOverlay());
			StartCoroutine(startNextVideo(2.0f));
			StartCoroutine(starGlowHandler());
		}
		
        public void OnSceneWillChange(AUScene scene) 
		{
			// Destroys the narration, door and star audio components and pauses the video before
			// the scene is replaced.
			DestroyImmediate(_textAudioSource);
			StopCoroutine("playDoorAudio");
			_teddyRun.Stop();
			DestroyImmediate(_doorAudio);
			DestroyImmediate(_starAudio);
			if(_videoBackground.IsPlaying)
			{
				_videoBackground.Pause();
			}
		}
	}
}
