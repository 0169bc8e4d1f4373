/*
 * Runs an interactive page where a teddy touch plays the next of four background clips (animA to
 * animD) with a wind sound, and a switch toggles a dark foreground with nine stars glowing in
 * turn. OnSceneTransitionEnded plays animA and starts ActivityMonitor. When each clip ends,
 * OnVideoSpriteCompleted queues the next clip name in _nextVideoName, loads the wind clip for it
 * and restarts the monitor. Teddy and switch touches are gated by _switchStateON and by whether a
 * clip is playing, and narration completion is polled in Update.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightPage10 : MonoBehaviour, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener
	{
		private AUVideoSprite		_videoBackground;
		private GlowSprite 			_teddyGlow;
		private GlowSprite 			_switchGlow;
		private GameObject 			_darkFG;
		private AudioSource			_textAudioSource;
		private AudioSource			_switchAudio;
		private AudioSource			_starAudio;
		private AudioSource			_AirAudio;
		private bool				_textAudioCompleteNotified;
		private bool				_textAudioIsPlayed;
		/// <summary>
		/// True while the light is on; teddy touches only act then, and starGlowHandler keeps
		/// looping only while it is false.
		/// </summary>
		private bool				_switchStateON			=	true;

		/// <summary>
		/// File name, without directory, of the clip the next teddy touch plays; it also picks the
		/// dark foreground image.
		/// </summary>
		private string				_nextVideoName;
		private GlowSprite[]		_starGlow				=	new GlowSprite[9];
		/// <summary>
		/// Star index 0 to 8, kept across switch toggles so the sequence resumes where it stopped.
		/// </summary>
		private int					starGlowIndex;
		private GameObject[]		_text_go 				=	new GameObject[1];
		private	GameObject			_NightParticle;
		private	Vector3				_particlePos;
		private	Vector2				_glowsize;

		void Awake() 
		{
			_text_go[0]							=	GameObject.Find("pg10_text_gameobject");
			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;

			_videoBackground					=	GameObject.Find("1_pg10_video_background").GetComponent<AUVideoSprite>();
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page10_animA.m4v" , 1024, 768);
			_teddyGlow							=	GameObject.Find("2_pg10_teddy_glow").GetComponent<GlowSprite>();
			_switchGlow							=	GameObject.Find("3_pg10_switch_glow").GetComponent<GlowSprite>();
			_NightParticle							=	GameObject.Find("DalviZaTeddyNightParticle_pg10");
			_darkFG								=	GameObject.Find("5_pg10_darkFG");
			_starAudio							=	GameObject.Find("starAudio_pg10").GetComponent<AudioSource>();
			_AirAudio							=	GameObject.Find("6_pg10_Air_audio").GetComponent<AudioSource>();
			_textAudioSource					=	GameObject.Find("pg10_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified			=	false;
			_textAudioIsPlayed					=	false;
			for(int i=1; i<=9; i++)
			{
				_starGlow[i-1]					=	GameObject.Find("star" + i + "_pg10").GetComponent<GlowSprite>();
			}
			_switchAudio						=	GameObject.Find("4_pg10_switch_audio").GetComponent<AudioSource>();
		}

		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			_textAudioCompleteNotified		=	false;
			_textAudioIsPlayed				= false;
			PageManager.Instance.SetText(new CoroutineManager(this), 10, _text_go, _textAudioSource, true, 
					delegate(UnityEngine.Object val){ _textAudioIsPlayed = true; });
		}
		/// <summary>
		/// Delays the wind sound half a second after a teddy clip starts; the clip itself was
		/// assigned when the previous video ended.
		/// </summary>
		IEnumerator playAirAudio()
		{
			yield return new WaitForSeconds(0.5f);
			if (_AirAudio != null)
			{
				_AirAudio.Play();
			}
		}
		
		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			Debug.Log("glow sprite touched " + glow);
			if(glow == _teddyGlow && _switchStateON)
			{
				_teddyGlow.renderer.enabled = false;
				_switchGlow.renderer.enabled = false;
				_teddyGlow.StopAnimation();;
				_videoBackground.Stop();
				// Starts the queued clip; its end reaches OnVideoSpriteCompleted, which queues the
				// following one.
				_videoBackground.Load(PageManager.Instance.videoFileDir + _nextVideoName , 1024, 768);
				_videoBackground.Play(false);
				StartCoroutine("playAirAudio");
			}
			else if (glow == _switchGlow)
			{
				// While a clip plays the switch only replays its glow animation and the light
				// state does not change.
				if(_videoBackground.IsPlaying)
				{
					_switchGlow.renderer.enabled = false;
					_switchGlow.StartAnimation();	
					return;
				}	
				if(_switchStateON)
				{	

					// The foreground image matches the queued clip: animB uses pg10_video3, animC
					// pg10_video1, animD pg10_video2; with animA queued the image is left as it
					// was.
					if( _nextVideoName == "DalviZaTeddyNight_page10_animB.m4v") 
					{
						_darkFG.GetComponent<AUSprite>().SetImage("pg10_video3");
					}
					else if (_nextVideoName == "DalviZaTeddyNight_page10_animC.m4v")
					{
						_darkFG.GetComponent<AUSprite>().SetImage("pg10_video1");
					}
					else if (_nextVideoName == "DalviZaTeddyNight_page10_animD.m4v")
					{
						_darkFG.GetComponent<AUSprite>().SetImage("pg10_video2");
					}
					_darkFG.renderer.enabled = true;
					StopCoroutine("starGlowHandler");
					// Restarted before the toggle below sets the state to off; when the coroutine
					// checks the state 4.2 s later it is off, so the star chain continues.
					StartCoroutine("starGlowHandler");
				}
				else 
				{
					// Turning the light on hides the current star at once; a running
					// starGlowHandler finishes its step but then does not restart.
					_starGlow[starGlowIndex].renderer.enabled = false;
					_darkFG.renderer.enabled = false;
				}
				_switchGlow.renderer.enabled = false;
				_switchGlow.StartAnimation();
				_switchAudio.Play();
				_switchStateON = !_switchStateON;
			}
			else
			{
				
				if (glow.renderer.enabled)
				{
					
					_starAudio.Play();
					
					_NightParticle.GetComponent<ParticleSystem>().Stop();
					
					_particlePos		=	glow.transform.position;
					
					_glowsize			=	glow.GetComponent<AULayer>().size;
					
					// Offsets the particle by half the layer size on both axes, e.g. (100, 300)
					// with size (40, 60) gives (120, 330).
					_NightParticle.transform.position = new Vector3(_particlePos.x + _glowsize.x/2 , _particlePos.y + _glowsize.y/2, _particlePos.z);
					
					_NightParticle.GetComponent<ParticleSystem>().Play();
				}
			}
		}

		/// <summary>
		/// Shows one star for 4 s, pauses 0.2 s, advances the index with a wrap from 8 to 0, and
		/// starts a new copy only while the light is off, so each star takes 4.2 s.
		/// </summary>
		private IEnumerator starGlowHandler()
		{
			_starGlow[starGlowIndex].renderer.enabled	=	true;
			_starGlow[starGlowIndex].enabled			=	true;

			_starGlow[starGlowIndex].StartAnimation();
			
			yield return new WaitForSeconds(4.0f);
			
			_starGlow[starGlowIndex].renderer.enabled	=	false;
			_starGlow[starGlowIndex].StopAnimation();
			_starGlow[starGlowIndex].enabled			=	false;
			yield return new WaitForSeconds(0.2f);
			starGlowIndex++;
			if(starGlowIndex == 9)
			{
				starGlowIndex = 0;
			}
			if(!_switchStateON)
			{
				StartCoroutine ("starGlowHandler"); 
			}
		}
		
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
			// videoName carries the videoFileDir prefix, so each branch compares against the full
			// path. The wind clip for the next teddy clip loads asynchronously and is assigned in
			// the callback.
			_AirAudio.Stop();
			if(videoName == (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page10_animA.m4v"))
			{
				AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg10wind_shh_combined",
				                            delegate(UnityEngine.Object val) { _AirAudio.clip = val as AudioClip; });;
				_nextVideoName 				= 	"DalviZaTeddyNight_page10_animB.m4v";
			}
			else if(videoName == (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page10_animB.m4v"))
			{
				AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg10_windanimC",
				                            delegate(UnityEngine.Object val) { _AirAudio.clip = val as AudioClip; });
				_nextVideoName 				=	"DalviZaTeddyNight_page10_animC.m4v";
			}
			else if(videoName == (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page10_animC.m4v"))
			{
				AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg10wind_punch_combined",
				                            delegate(UnityEngine.Object val) { _AirAudio.clip = val as AudioClip; });
				_nextVideoName 				=	"DalviZaTeddyNight_page10_animD.m4v";
			}
			else if (videoName == (PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page10_animD.m4v"))
			{		
				// After animD the page returns to animA and plays it at once, so the cycle A, B,
				// C, D repeats; ActivityMonitor waits while it plays.
				_nextVideoName 				=	"DalviZaTeddyNight_page10_animA.m4v";;
				_videoBackground.Stop();
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page10_animA.m4v" , 1024, 768);
				_videoBackground.Play(false);
			}
			_teddyGlow.renderer.enabled = false;
			_teddyGlow.StartAnimation();
			// ActivityMonitor restarts itself, so the running chain is stopped before a new one
			// is started.
			StopCoroutine("ActivityMonitor");
			StartCoroutine("ActivityMonitor");
		}
		
		private void OnTextAudioComplete()
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 10, _text_go, _textAudioSource, false, null);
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
		/// <summary>
		/// Hint loop that runs about once a second. When no clip plays and the light is on, the
		/// teddy glow shows for 4 s. Then, if still idle, the switch glow shows for 3 s. While a
		/// clip plays, each round is only the 1 s wait.
		/// </summary>
		private IEnumerator ActivityMonitor()
		{
			if(!_videoBackground.IsPlaying)
			{
				if(_switchStateON)
				{
					_teddyGlow.renderer.enabled = true;
					_switchGlow.renderer.enabled = false;
					_teddyGlow.StartAnimation();
					yield return new WaitForSeconds(4.0f);
				}
				if(!_videoBackground.IsPlaying)
				{
					
					_teddyGlow.renderer.enabled = false;
					_switchGlow.renderer.enabled = true;
					_switchGlow.StartAnimation();
				}
				yield return new WaitForSeconds(3.0f);
			}
			yield return new WaitForSeconds(1);
			StartCoroutine("ActivityMonitor");
		}
		public void OnSceneTransitionEnded(AUScene scene)
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 10, _text_go, _textAudioSource, true, 
					delegate(UnityEngine.Object val){ _textAudioIsPlayed = true; });
			_videoBackground.Play(false);
			// Queued here so that a teddy touch before animA ends already has animB to play.
			_nextVideoName 				=	"DalviZaTeddyNight_page10_animB.m4v";;
			StartCoroutine("ActivityMonitor");
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
			StopCoroutine("ActivityMonitor");
			StopCoroutine("playAirAudio");
			// Destroying the narration source makes Update's Unity bool check on it fail, so no
			// completion fires after leaving the page.
			UnityEngine.Object.DestroyImmediate(_textAudioSource);
			_starAudio.Stop();
			_AirAudio.Stop();
			_switchAudio.Stop();
			_teddyGlow.renderer.enabled = false;
			_teddyGlow.enabled = false;
			_switchGlow.renderer.enabled = false;
			_switchGlow.enabled = false;
			if(_videoBackground.IsPlaying)
			{
				_videoBackground.Pause();
			}
		}
	}
}
