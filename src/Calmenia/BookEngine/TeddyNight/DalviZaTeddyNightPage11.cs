/*
 * Runs an interactive page with a looping hold clip, a teddy that plays a cuddle clip when
 * touched, and a switch that darkens the page while nine stars glow in turn. _currentVideoName and
 * _switchON together decide which touches act and which hints ActivityOverlay shows. starGlow runs
 * its own loop that lights stars only while the switch is off. OnVideoSpriteCompleted returns from
 * cuddle to hold, and OnSceneWillChange stops both loops and the audio.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightPage11 : MonoBehaviour, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener
	{
		private AUVideoSprite			_videoBackground;
		private GlowSprite				_teddyGlow;
		private GlowSprite				_switchGlow;
		/// <summary>
		/// File name without directory of the loaded clip; the cuddle name blocks switch touches
		/// and repeated teddy touches until the clip ends.
		/// </summary>
		private string 					_currentVideoName		=	"DalviZaTeddyNight_page11_hold.m4v";
		private bool 					_switchON				=	true;
		private AudioSource				_textAudioSource;
		private AudioSource				_switchAudio;
		private AudioSource				_starAudio;
		private bool					_textAudioCompleteNotified;
		private GameObject				_darkBG;
		private bool					_textAudioIsPlayed;
		private int						_currentStarIndex;
		private GlowSprite[]			_starGlow				=	new GlowSprite[9];
		private GameObject[]			_text_go 				=	new GameObject[1];
		private	GameObject				_NightParticle;
		private	Vector3					_particlePos;
		private	Vector2					_glowsize;

		void Awake() 
		{
			_text_go[0]										=	GameObject.Find("pg11_text_gameobject");
			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;
			_videoBackground								=	GameObject.Find("1_pg11_video_background").GetComponent<AUVideoSprite>();
			_switchGlow										=	GameObject.Find("3_pg11_switch_glow").GetComponent<GlowSprite>();
			_teddyGlow										=	GameObject.Find("2_pg11_teddy_glow").GetComponent<GlowSprite>();
			_darkBG											=	GameObject.Find("4_pg11_darkBG");
			_switchAudio									=	GameObject.Find("5_pg11_switchAudio").GetComponent<AudioSource>();
			_starAudio										=	GameObject.Find("starAudio_pg11").GetComponent<AudioSource>();
			_NightParticle									=	GameObject.Find("DalviZaTeddyNightParticle_pg11");
			_videoBackground.Load( PageManager.Instance.videoFileDir + _currentVideoName, 1024, 768);
			_textAudioSource								=	GameObject.Find("pg11_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified						=	false;
			_textAudioIsPlayed								=	false;
			for(int i=1; i<=9; i++)
			{
				_starGlow[i-1]								=	GameObject.Find("star" + i + "_pg11").GetComponent<GlowSprite>();
			}
		}

		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			_textAudioCompleteNotified		=	false;
			_textAudioIsPlayed				=	false;
			PageManager.Instance.SetText(new CoroutineManager(this), 11, _text_go, _textAudioSource, true, 
					delegate(UnityEngine.Object val){ _textAudioIsPlayed = true; });
		}

		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			if(glow == _teddyGlow)
			{
				_teddyGlow.renderer.enabled = false;
				_teddyGlow.StartAnimation();	
				// Only a touch with dist strictly between 50 and 210 starts the cuddle, e.g. 40 or
				// 210 leave the hold clip running; the glow animation restarts either way.
				if(_switchON && _currentVideoName != "DalviZaTeddyNight_page11_cuddle.m4v" && dist > 50.0f && dist < 210.0f)
				{
					_videoBackground.Stop();
					_currentVideoName = "DalviZaTeddyNight_page11_cuddle.m4v";
					_videoBackground.Load(PageManager.Instance.videoFileDir + _currentVideoName, 1024, 768);
					_videoBackground.Play(false);
				}
			}
			else if (glow == _switchGlow)
			{
				// The switch ignores touches during the cuddle and outside the range 70 to 160,
				// but its glow is still reset below.
				if(_currentVideoName != "DalviZaTeddyNight_page11_cuddle.m4v" && dist > 70.0f && dist < 160.0f)
				{
					_switchAudio.Play();
					_videoBackground.Stop();
					if(_switchON)
					{
						// Turning the light off just stops the hold clip and shows the dark
						// background; starGlow picks up the new state within about a second.
						_switchON = false;
						_darkBG.renderer.enabled = true;
						_teddyGlow.renderer.enabled = false;
					}
					else
					{
						_switchON = true;
						_darkBG.renderer.enabled = false;
						// Hides the current star at once; a starGlow step already running still
						// finishes its waits.
						_starGlow[_currentStarIndex].renderer.enabled = false;
						// Reloads hold only when another clip is loaded, then restarts it with the
						// same Play(true) used on scene entry.
						if(_currentVideoName != "DalviZaTeddyNight_page11_hold.m4v")
						{
							_currentVideoName = "DalviZaTeddyNight_page11_hold.m4v";
							_videoBackground.Load(PageManager.Instance.videoFileDir + _currentVideoName, 1024, 768);
						}
						_videoBackground.Play(true);
					}
				}
				_switchGlow.renderer.enabled = false;
				_switchGlow.StartAnimation();
			}
			else
			{ 
				
				if (glow.renderer.enabled)
				{
					
					_NightParticle.GetComponent<ParticleSystem>().Stop();
					
					_particlePos	=	glow.transform.position;
					
					_glowsize		=	glow.GetComponent<AULayer>().size;
					
					// Offsets the particle by half the layer width and minus half its height, e.g.
					// (100, 300) with size (40, 60) gives (120, 270).
					_NightParticle.transform.position = new Vector3(_particlePos.x + _glowsize.x/2 , _particlePos.y - _glowsize.y/2, _particlePos.z);
					
					_NightParticle.GetComponent<ParticleSystem>().Play();
					
					_starAudio.Play();
				}
			}
		}

		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
			// videoName includes the videoFileDir prefix, hence the full-path comparison; only the
			// cuddle clip's end is handled.
			if (videoName == (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page11_cuddle.m4v")) 
			{
				_teddyGlow.renderer.enabled = false;
				_teddyGlow.StartAnimation();				
				_currentVideoName = "DalviZaTeddyNight_page11_hold.m4v";
				_videoBackground.Load(PageManager.Instance.videoFileDir + _currentVideoName, 1024, 768);
				_videoBackground.Play(true);
			}	
		}
		
		private void OnTextAudioComplete()
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 11, _text_go, _textAudioSource, false, null);
		}
		
		/// <summary>
		/// Repeating hint cycle of about 8.5 s per round. With the light on and no cuddle, the
		/// teddy glow shows for 4 s. Then, while hold is loaded, the switch glow shows for 4 s,
		/// followed by 0.5 s before a new copy starts. Hold stays loaded when the light goes off,
		/// so the switch hint continues in the dark.
		/// </summary>
		IEnumerator ActivityOverlay()
		{
			if(_switchON  && _currentVideoName != "DalviZaTeddyNight_page11_cuddle.m4v")
			{
				_switchGlow.renderer.enabled = false;
				_teddyGlow.renderer.enabled = true;
				_teddyGlow.StartAnimation();
				yield return new WaitForSeconds(4.0f);
			}
			_teddyGlow.renderer.enabled = false;
			if(_currentVideoName == "DalviZaTeddyNight_page11_hold.m4v")
			{
				_switchGlow.renderer.enabled = true;
				_switchGlow.StartAnimation();
				yield return new WaitForSeconds(4.0f);
				_switchGlow.renderer.enabled = false;
			}
			yield return new WaitForSeconds(0.5f);
			StartCoroutine("ActivityOverlay");
		}
		
		/// <summary>
		/// With the light off each star shows 4 s and is followed by a 4 s gap, then the index
		/// advances and wraps from 8 to 0. Every round adds 1 s, so one star takes 9 s and all nine
		/// about 81 s.
		/// </summary>
		IEnumerator starGlow()
		{
			if(!_switchON)
			{
				_starGlow[_currentStarIndex].renderer.enabled = true;
				_starGlow[_currentStarIndex].enabled = true;
				_starGlow[_currentStarIndex].StartAnimation();
				yield return new WaitForSeconds(4.0f);
				_starGlow[_currentStarIndex].renderer.enabled = false;
				_starGlow[_currentStarIndex].StopAnimation();
				_starGlow[_currentStarIndex].enabled = false;
				yield return new WaitForSeconds(4);
				_currentStarIndex++;
				if(_currentStarIndex == 9)
				{
					_currentStarIndex = 0;
				}
			}
			yield return new WaitForSeconds(1);
			StartCoroutine("starGlow");
		}
		
		void Update()
		{
			if(_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified)
			{
				Debug.Log("_textAudioIsPlayed:" + _textAudioIsPlayed + ",  \t_textAudioSource.isPlaying: " + _textAudioSource.isPlaying + ", _textAudioCompleteNotified: " + _textAudioCompleteNotified);
				_textAudioCompleteNotified	=	true;
				OnTextAudioComplete();
			}
		}

		public void OnSceneTransitionEnded(AUScene scene)
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 11, _text_go, _textAudioSource, true, 
					delegate(UnityEngine.Object val){ _textAudioIsPlayed = true; });
			_videoBackground.Play(true);
			StartCoroutine("ActivityOverlay");
			StartCoroutine("starGlow");
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
			StopCoroutine("ActivityOverlay");
			StopCoroutine("starGlow");
			// Destroying the narration source makes Update's check on it fail, so no completion
			// fires after leaving.
			UnityEngine.Object.DestroyImmediate(_textAudioSource);
			_teddyGlow.renderer.enabled = false;
			_teddyGlow.enabled = false;
			_switchGlow.renderer.enabled = false;
			_switchGlow.enabled = false;
			_switchAudio.Stop();
			_starAudio.Stop();
			if(_videoBackground.IsPlaying)
			{
				_videoBackground.Pause();
			}
		}
	}
}
