/*
 * Runs an interactive page with a light switch, a mouse and thirteen stars, driven by touch
 * callbacks, scene callbacks and Unity's per-frame Update. Awake finds every object by name and
 * loads the lit background video, and OnSceneTransitionEnded then starts playback, the narrated
 * text and the repeating HandleAnims hint cycle. Touching the switch flips _PageState, which swaps
 * the background video. It also decides whether Update lights stars one by one (dark) or
 * HandleAnims offers the mouse hint (lit). OnSceneWillChange stops the loops and destroys the
 * audio sources.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightPage1 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUVideoSpriteListener, GlowSpriteListener
	{
		private AUVideoSprite		_videoBackground;
		private GlowSprite			_switchGlow;
		private GlowSprite			_miceGlow;
		private GlowSprite			_currentStarGlow;
		private AUAnimations		_miceAnim;
		private AudioSource			_starAudio;
		private AudioSource			_textAudioSource;
		private AudioSource			_switchAudioSource;
		private bool				_textAudioCompleteNotified;
		private bool				_textAudioIsPlayed;
		/// <summary>
		/// Runs 1 to 13 while _starGlow is indexed 0 to 12, so Update subtracts one; the initial 0
		/// makes star1 the first to glow.
		/// </summary>
		private int					_currentGlowingStarIndex;
		private GlowSprite[]		_starGlow 				=	new GlowSprite[13];
		private GameObject[]		_text_go 				=	new GameObject[1];
		/// <summary>
		/// Cleared by glowNextStar for the four seconds a star is lit, so Update starts no second
		/// star meanwhile.
		/// </summary>
		private bool 				_updateEnabled			=	true;
		private	GameObject			_NightParticle;
		private	Vector3				_particlePos;
		private	Vector2				_glowsize;

		private pageState			_PageState;
		enum 	pageState								
		{
			lightON			=	0, 
			lightOFF		=	1, 
		}
		
		void Awake()
		{
			_text_go[0]							=	GameObject.Find("pg1_text");
			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;
			_videoBackground				=	GameObject.Find("1_pg1_video_background").GetComponent<AUVideoSprite>();
			_switchGlow						=	GameObject.Find("2_pg1_switch_glow").GetComponent<GlowSprite>();
			_miceGlow						=	GameObject.Find("3_pg1_mice_glow").GetComponent<GlowSprite>();
			_miceAnim						=	GameObject.Find("4_pg1_mice_anim").GetComponent<AUAnimations>();
			_switchAudioSource				=	GameObject.Find("5_pg1_switchAudio").GetComponent<AudioSource>();
			_NightParticle						=	GameObject.Find("DalviZaTeddyNightParticle_pg1");
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page1_bg_anim_light.m4v" , 1024, 768);
			_starAudio						=	GameObject.Find("starAudio_pg1").GetComponent<AudioSource>();
			_textAudioSource				=	GameObject.Find("pg1_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified		=	false;
			_textAudioIsPlayed				=	false;
			_PageState						=	pageState.lightON;
			for(int i=1; i<=13; i++)
			{
				_starGlow[i-1]					=	GameObject.Find("star" + i + "_pg1").GetComponent<GlowSprite>();
			}
		}

		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			// The flags are reset so the new language's narration gets its own completion check in
			// Update, armed again when the SetText callback fires.
			_textAudioCompleteNotified		=	false;
			_textAudioIsPlayed				=	false;
			PageManager.Instance.SetText(new CoroutineManager(this), 1, _text_go, _textAudioSource, true, 
				delegate(UnityEngine.Object val){ _textAudioIsPlayed = true; });
		}
		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			Debug.Log("GLow sprite touched");
			if(glow == _miceGlow)
			{
				_miceGlow.renderer.enabled = false;
				_miceGlow.StartAnimation();
				if(_PageState == pageState.lightON)
				{
					// The mouse plays once and only with the light on; a tap during its animation
					// does not restart it.
					if (!_miceAnim.isPlayingAnim)	
				{
						_miceAnim.renderer.enabled=true;
						_miceAnim.PlayDefault(AUAnimations.AnimationType.Once);
					}
				}
			}
			else if (glow == _switchGlow)
			{
				_switchAudioSource.Play();
				if(_PageState == pageState.lightON)
				{
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page1_bg_anim_dark.m4v" , 1024, 768);
					_PageState				=	pageState.lightOFF;
					_miceGlow.StopAnimation();
					_miceGlow.renderer.enabled = false;
				}
				else if (_PageState == pageState.lightOFF)
				{
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page1_bg_anim_light.m4v" , 1024, 768);
					_PageState				=	pageState.lightON;
					if(_currentStarGlow != null)
					{
						_currentStarGlow.renderer.enabled = false;
						_currentStarGlow.StopAnimation();
					}
				}
				// Stopping by name ends the running hint chain, so only one cycle runs and it
				// restarts from its 0.5 s step.
				StopCoroutine("HandleAnims");
				StartCoroutine("HandleAnims");
				_videoBackground.Play(true);
			}
			else
			{ 
				// Stars are shown only in the dark state, so a touch on a hidden star does
				// nothing.
				if (glow.renderer.enabled)
				{
					
					_starAudio.Play();
					
					_NightParticle.GetComponent<ParticleSystem>().Stop();
					
					_particlePos				=	glow.transform.position;
					
					_glowsize					=	glow.GetComponent<AULayer>().size;
					
					 // Places the particle half a layer width right and half a height down from
					 // the star's position, e.g. (100, 300) with size (40, 60) gives (120, 270).
					 _NightParticle.transform.position = new Vector3(_particlePos.x + _glowsize.x/2 , _particlePos.y - _glowsize.y/2, _particlePos.z);
					
					_NightParticle.GetComponent<ParticleSystem>().Play();
				}
			}
		}
		
		
		/// <summary>
		/// A 7 s cycle that restarts itself. The switch glow shows after 0.5 s. After 4 s more, and
		/// only with the light on, the mouse glow takes over, staying hidden while the mouse
		/// animates. After another 2.5 s the next copy starts. In the dark the switch glow stays
		/// shown.
		/// </summary>
		IEnumerator HandleAnims()
		{
			yield return new WaitForSeconds(0.5f);
			_switchGlow.renderer.enabled		=	true;
			_miceGlow.renderer.enabled			=	false;
			_switchGlow.StartAnimation();
			yield return new WaitForSeconds(4.0f);
			if(_PageState == pageState.lightON)
			{
				if(!_miceAnim.isPlayingAnim)
				{
					_miceGlow.renderer.enabled	=	true;
				}
				_switchGlow.renderer.enabled	=	false;
				_miceGlow.StartAnimation();
			}
			yield return new WaitForSeconds(2.5f);
			StartCoroutine("HandleAnims");
		}
		

		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
		}

		public void OnAnimationEnded(AUAnimations anim)
		{
			if (anim == _miceAnim) 
			{
				_miceAnim.renderer.enabled = false;	
			}
		}

		private void OnTextAudioComplete()
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 1, _text_go, _textAudioSource, false, null);
		}
		
		void Update()
		{
			// Fires once per narration: the callback flag shows playback began, the source's Unity
			// bool check turns false once it is destroyed, and _textAudioCompleteNotified blocks
			// repeats.
			if(_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified)
			{
				Debug.Log("_textAudioIsPlayed:" + _textAudioIsPlayed + ",  \t_textAudioSource.isPlaying: " + _textAudioSource.isPlaying + ", _textAudioCompleteNotified: " + _textAudioCompleteNotified);
				_textAudioCompleteNotified	=	true;
				OnTextAudioComplete();
			}
			if(_PageState == pageState.lightOFF)
			{
				if(_updateEnabled)
				{
					_currentGlowingStarIndex++;
					// After star13 the counter wraps to 1. StartCoroutine runs glowNextStar up to
					// its first yield at once, so _updateEnabled is false before the next frame.
					if(_currentGlowingStarIndex > 13)	{
					_currentGlowingStarIndex	=	1;						
					}
					_currentStarGlow = _starGlow[_currentGlowingStarIndex - 1];			
					StartCoroutine("glowNextStar");
				}
			}
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
			_videoBackground.Play(true);
			PageManager.Instance.SetText(new CoroutineManager(this), 1, _text_go, _textAudioSource, true, 
					delegate(UnityEngine.Object val){ _textAudioIsPlayed = true; });
			StartCoroutine("HandleAnims");
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
			StopCoroutine("HandleAnims");
			StopCoroutine("glowNextStar");
			_switchGlow.renderer.enabled		=	false;
			_switchGlow.enabled					=	false;
			_miceGlow.renderer.enabled			=	false;
			_miceGlow.enabled					=	false;
			UnityEngine.Object.DestroyImmediate(_textAudioSource);
			UnityEngine.Object.DestroyImmediate(_switchAudioSource);
			UnityEngine.Object.DestroyImmediate(_starAudio);

			if(_videoBackground.IsPlaying)
			{
				_videoBackground.Pause();
			}
		}
		
		/// <summary>
		/// Lights the star picked by Update for four seconds, so all 13 take about 52 s; switching
		/// the light on hides it early, but this coroutine still runs to its end.
		/// </summary>
		IEnumerator glowNextStar()
		{
			_currentStarGlow.renderer.enabled	=	true;
			_currentStarGlow.StartAnimation();
			_updateEnabled						=	false;
			yield return new WaitForSeconds(4.0f);
			_updateEnabled						=	true;
			_currentStarGlow.renderer.enabled	=	false;
			_currentStarGlow.StopAnimation();
		}
	}
}
