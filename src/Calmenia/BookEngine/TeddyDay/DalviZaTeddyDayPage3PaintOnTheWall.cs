/*
 * Runs an interactive book page where one background video sprite loops an idle clip and three
 * glowing touch targets wait for taps. The first drum or clarinet tap switches to a one-shot dance
 * clip; later taps play instrument sounds. The paint target plays a painting clip, and when it
 * completes one random reveal is shown under a cover and the eraser component is initialised. Once
 * the cover is inactive, touching the reveal plays its matching poof clip, and that clip's
 * completion restores the idle clip, the targets and the text. OnVideoSpriteCompleted returns
 * every clip to the idle state, and Update polls for the end of the read-aloud audio.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using CookComputing.XmlRpc;

namespace Calmenia.BookEngine.TeddyDay
{
    public class DalviZaTeddyDayPage3PaintOnTheWall : MonoBehaviour, AUSceneListener, AUTouchListener, AUVideoSpriteListener, GlowSpriteListener
    {		
		/// <summary>
		/// Index into _reveals of the reveal picked after the painting clip; Range(0, Count) with
		/// five entries yields 0 to 4.
		/// </summary>
		private int _reveal_index;
		
		/// <summary>
		/// Each clip is loaded into this one sprite in turn, and its completion callback tells the
		/// clips apart only by file path.
		/// </summary>
		private AUVideoSprite _videoBackground;
		
		/// <summary>
		/// The enabled flag on these renderers also serves as the on/off switch that
		/// OnGlowSpriteTouched checks.
		/// </summary>
		private GlowSprite _drumGlow;
		private GlowSprite _clarinetGlow;
		private GlowSprite _paintGlow;
		
		/// <summary>
		/// Five reveals in the order flower, landscape, ducks, toys, butterfly, matching the poof
		/// clip each one plays in OnLayerTouchBegan.
		/// </summary>
		private List<GameObject> _reveals = new List<GameObject>();
		private AUPlane _coverPlane;
		/// <summary>
		/// While this object is active, OnLayerTouchBegan ignores every touch.
		/// </summary>
		private GameObject _cover_go;

		private AudioSource _textAudioSource;
		/// <summary>
		/// Makes OnTextAudioComplete run once per reading; cleared again when the language changes.
		/// </summary>
		private bool _textAudioCompleteNotified;
		
		/// <summary>
		/// Five drum variations; after the dance, each drum tap plays one at random once
		/// StopAllAudio has silenced the rest.
		/// </summary>
		private AudioSource[] _drumAudioSource = new AudioSource[5];
		private AudioSource _clarinetAudioSource;
		private AudioSource _danceAudioSource;
		private AudioSource _paintAudioSource;
		
		private GameObject[] _text_go = new GameObject[1];	
		
		/// <summary>
		/// Set when the dance video starts. It makes the first drum or clarinet tap play the dance
		/// and every later tap play a sound.
		/// </summary>
		bool _isDanceVideoStarted = false;
		/// <summary>
		/// Set by the SetText callback; Update watches for the end of the audio only after this is
		/// true.
		/// </summary>
		private bool _textAudioIsPlayed;
						
        /// <summary>
        /// Finds every scene object by name, loads the idle clip without playing it, and hides the
        /// cover, the reveals and the glows; playback and glows start in OnSceneTransitionEnded.
        /// GameObject.Find returns only active objects, so all of these must be active when the
        /// scene loads.
        /// </summary>
        void Awake()
        {           
            _text_go[0] = GameObject.Find("pg3_text_gameobject");
			
			GetComponent<TeddyDayScene>().languageChangeFunc = OnLanguageChanged;
			
			_videoBackground = GameObject.Find("1_pg3_Video_Background").GetComponent<AUVideoSprite>();
            _videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_micehold_anim.m4v", 1024, 768);
			
            _drumGlow = GameObject.Find("8_pg3_Drum_Glow").GetComponent<GlowSprite>();
			_clarinetGlow = GameObject.Find("9_pg3_Clarinet_Glow").GetComponent<GlowSprite>();
			_paintGlow = GameObject.Find("10_pg3_Paint_Glow").GetComponent<GlowSprite>();
		
			_cover_go = GameObject.Find("7_pg3_Cover");
			_coverPlane = _cover_go.GetComponent<AUPlane>();
			// Deactivated only after its components are fetched, because GameObject.Find can no
			// longer locate it once it is inactive.
			_cover_go.SetActive(false);
			
			_textAudioSource = GameObject.Find("pg3_text_read").GetComponent<AudioSource>();
			_drumAudioSource[0] = GameObject.Find("pg3_Drum_Audio1").GetComponent<AudioSource>();
			_drumAudioSource[1] = GameObject.Find("pg3_Drum_Audio2").GetComponent<AudioSource>();
			_drumAudioSource[2] = GameObject.Find("pg3_Drum_Audio3").GetComponent<AudioSource>();
			_drumAudioSource[3] = GameObject.Find("pg3_Drum_Audio4").GetComponent<AudioSource>();
			_drumAudioSource[4] = GameObject.Find("pg3_Drum_Audio5").GetComponent<AudioSource>();
			_clarinetAudioSource = GameObject.Find("pg3_Clarinet_Audio").GetComponent<AudioSource>();
			_danceAudioSource = GameObject.Find("pg3_Dance_Audio").GetComponent<AudioSource>();
			_paintAudioSource = GameObject.Find("pg3_Paint_Audio").GetComponent<AudioSource>();
			
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			_reveals.Clear();
			_reveals.Add(GameObject.Find("2_pg3_Reveal1"));
			_reveals.Add(GameObject.Find("3_pg3_Reveal2"));
			_reveals.Add(GameObject.Find("4_pg3_Reveal3"));
			_reveals.Add(GameObject.Find("5_pg3_Reveal4"));
			_reveals.Add(GameObject.Find("6_pg3_Reveal5"));
			// The reveals are hidden after lookup for the same reason, and are later shown only
			// through these stored references.
			foreach(GameObject reveal in _reveals) reveal.SetActive(false);
			
			_isDanceVideoStarted = false;
			
			DisableTouchOverlays();
        }
		
		/// <summary>
		/// Clears both flags and starts the text again with true, so completion detection runs once
		/// more for the new language.
		/// </summary>
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			//reset audio completion flag
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			PageManager.Instance.SetText(new CoroutineManager(this), 3, _text_go, _textAudioSource, true, (val)=>
			{
				_textAudioIsPlayed = true;
			});
		}
		
        void Start()
        {			

        }
		
		/// <summary>
		/// Shows or hides only the text object; the read-aloud audio is left as it is.
		/// </summary>
		void ShouldDisplayText(bool display)
		{
			_text_go[0].SetActive(display);
		}
		
		/// <summary>
		/// Called once per reading from Update; re-applies the page 3 text with false instead of
		/// true and with no callback.
		/// </summary>
		void OnTextAudioComplete()
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 3, _text_go, _textAudioSource, false);
		}

		void Update()
		{
			// A Unity object tests false after DestroyImmediate in OnSceneWillChange, so no
			// completion fires during a scene change.
			if(_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified)
			{
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}
		
		/// <summary>
		/// Silences the drums and clarinet so instrument sounds don't overlap; dance and paint
		/// audio keep playing.
		/// </summary>
		void StopAllAudio()
		{
			for(int i = 0; i < 5; i++)
				_drumAudioSource[i].Stop();
			
			_clarinetAudioSource.Stop();
		}

		/// <summary>
		/// Every branch acts only while the drum glow's renderer is enabled; DisableTouchOverlays
		/// clears it whenever a clip starts, so taps during the dance or painting clip are dropped
		/// until EnableTouchOverlays runs.
		/// </summary>
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			if(glow == _drumGlow && _drumGlow.renderer.enabled)
			{
				// This flag is never cleared, so the dance clip plays only on the first instrument
				// tap for this page instance.
				if(!_isDanceVideoStarted)
				{
					DisableTouchOverlays();	
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_dancing_anim.m4v", 1024, 768);
                    _videoBackground.Play(false);
					
					_danceAudioSource.Play();
					
					_isDanceVideoStarted = true;
				}
				else
				{			
					StopAllAudio();
					// The int Range excludes its upper bound, giving 0 to 4, one index per drum
					// source.
					int random_drum = UnityEngine.Random.Range(0, 5);
					_drumAudioSource[random_drum].Play();
					
					_drumGlow.StartAnimation();
				}
			}
			else if(glow == _clarinetGlow && _drumGlow.renderer.enabled)
			{
				// Same dance start as the drum branch, so whichever instrument is tapped first
				// triggers it.
				if(!_isDanceVideoStarted)
				{
					DisableTouchOverlays();	
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_dancing_anim.m4v", 1024, 768);
                    _videoBackground.Play(false);
					
					_danceAudioSource.Play();
					
					_isDanceVideoStarted = true;
				}
				else
				{
					StopAllAudio();
					_clarinetAudioSource.Play();
					
					_clarinetGlow.StartAnimation();
				}
			}
			else if(glow == _paintGlow && _drumGlow.renderer.enabled)
			{
				// Targets stay off and the text stays hidden until a reveal is touched and its
				// poof clip completes.
				DisableTouchOverlays();
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_teddypaints_anim.m4v", 1024, 768);
                _videoBackground.Play(false);
				
				_paintAudioSource.Play();
				
				ShouldDisplayText(false);
			}
		}		
		
		void DisableTouchOverlays()
		{
			_drumGlow.renderer.enabled = false;
			_clarinetGlow.renderer.enabled = false;
			_paintGlow.renderer.enabled = false;
		}
		
		void EnableTouchOverlays()
		{
			_drumGlow.renderer.enabled = true;
			_clarinetGlow.renderer.enabled = true;
			_paintGlow.renderer.enabled = true;
			_drumGlow.StartAnimation();
			_clarinetGlow.StartAnimation();
			_paintGlow.StartAnimation();
		}

		/// <summary>
		/// Compares names against the same directory-plus-file strings used in Load, so both must
		/// stay identical or a completion is missed.
		/// </summary>
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
			if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_dancing_anim.m4v")
			{
				// After the dance, goes back to the idle clip, passing true as for every idle
				// start, and re-enables the targets.
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_micehold_anim.m4v", 1024, 768);
                _videoBackground.Play(true);
			
				EnableTouchOverlays();
			}
			else if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_micehold_anim.m4v")
			{
				
			}
			else if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_teddypaints_anim.m4v")
			{				
				// Disable all overlays
				DisableTouchOverlays();
			
				// Show the random reveal
				_reveal_index = UnityEngine.Random.Range(0, _reveals.Count);
				// Deactivates every reveal before activating one, so only the chosen one is
				// visible.
				foreach(GameObject reveal in _reveals)
					reveal.SetActive(false);
				_reveals[_reveal_index].SetActive(true);
			
				// Show the cover
				_cover_go.SetActive(true);
				((DalviZaTeddyDayErasor)GetComponent(typeof(DalviZaTeddyDayErasor))).Init();
				
				// Targets stay disabled here; they return only through the poof branch below.
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_micehold_anim.m4v", 1024, 768);
                _videoBackground.Play(true);
			}
			else if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_butterfly_poof_anim.m4v" || 
					videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_ducks_poof_anim.m4v" || 
					videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_flower_poof_anim.m4v" || 
					videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_landscape_poof_anim.m4v" || 
					videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_toys_poof_anim.m4v")
			{
				// Poof completion returns to idle and restores both the targets and the text
				// hidden when painting began.
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_micehold_anim.m4v", 1024, 768);
                _videoBackground.Play(true);
				
				EnableTouchOverlays();
				ShouldDisplayText(true);
			}
		}
		
		/// <summary>
		/// Keeps the reveal visible for 0.7 seconds while the poof clip starts, then hides all
		/// five.
		/// </summary>
		IEnumerator HideRevealAfterDelay()
		{
			yield return new WaitForSeconds(0.7f);
			
			foreach(GameObject obj in _reveals)
				obj.SetActive(false);
		}
		
		#region AUTouchListener implementation
		/// <summary>
		/// Drops touches while the cover is active. Otherwise reports user activity and, if the
		/// touched layer belongs to a reveal that is active, plays that reveal's poof clip and
		/// schedules the hide. Always returns false.
		/// </summary>
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt){
			if(_cover_go.activeSelf)
				return false;
			
			PageManager.Instance.OnUserActivity();
			
			if(layer == _reveals[0].GetComponent<AULayer>() && _reveals[0].activeSelf)
			{
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_flower_poof_anim.m4v", 1024, 768);
                _videoBackground.Play(false);
				
				StartCoroutine(HideRevealAfterDelay());
			}
			else if(layer == _reveals[1].GetComponent<AULayer>() && _reveals[1].activeSelf)
			{
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_landscape_poof_anim.m4v", 1024, 768);
                _videoBackground.Play(false);
			
				StartCoroutine(HideRevealAfterDelay());
			}
			else if(layer == _reveals[2].GetComponent<AULayer>() && _reveals[2].activeSelf)
			{
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_ducks_poof_anim.m4v", 1024, 768);
                _videoBackground.Play(false);
			
				StartCoroutine(HideRevealAfterDelay());
			}
			else if(layer == _reveals[3].GetComponent<AULayer>() && _reveals[3].activeSelf)
			{	
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_toys_poof_anim.m4v", 1024, 768);
                _videoBackground.Play(false);
			
				StartCoroutine(HideRevealAfterDelay());
			}
			else if(layer == _reveals[4].GetComponent<AULayer>() && _reveals[4].activeSelf)
			{
				_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page3_butterfly_poof_anim.m4v", 1024, 768);
                _videoBackground.Play(false);
				
				StartCoroutine(HideRevealAfterDelay());
			}

			return false;
		}
		
		/// <summary>
		/// Move, end and cancel events are not used by this page and return false.
		/// </summary>
		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt){
			return false;
		}
		
		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt){
			return false;
		}
		
		public void  OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt){

		}
		#endregion

		#region AUSceneListener implementation
		/// <summary>
		/// Starts the idle clip, begins the text reading with a callback that arms Update's
		/// completion check, and shows the targets.
		/// </summary>
		public void OnSceneTransitionEnded (AUScene scene){
			_videoBackground.Play(true);
			
			PageManager.Instance.SetText(new CoroutineManager(this), 3, _text_go, _textAudioSource, true, (val)=>
			{
				_textAudioIsPlayed = true;
			});
		
			EnableTouchOverlays();
			
		}
		
		/// <summary>
		/// Destroys every audio source on the page at once, which also makes Update's text audio
		/// check fail, and pauses the video if it is playing.
		/// </summary>
		public void OnSceneWillChange (AUScene scene){
			DestroyImmediate(_textAudioSource);
			DestroyImmediate(_drumAudioSource[0]);
			DestroyImmediate(_drumAudioSource[1]);
			DestroyImmediate(_drumAudioSource[2]);
			DestroyImmediate(_drumAudioSource[3]);
			DestroyImmediate(_drumAudioSource[4]);
			DestroyImmediate(_clarinetAudioSource);
			DestroyImmediate(_danceAudioSource);
			DestroyImmediate(_paintAudioSource);
			
			if (_videoBackground.IsPlaying) _videoBackground.Pause();
		}
		#endregion
		
		/// <summary>
		/// Drops every stored reference, including the array slots, once the component is
		/// destroyed.
		/// </summary>
		void OnDestroy()
        {
			for (int i = 0; i < _reveals.Count; i++) {_reveals[i]=null;}
			_reveals.Clear();
			_videoBackground = null;
			_drumGlow = null;
			_clarinetGlow = null;
			_paintGlow = null;
			_coverPlane = null;
			_cover_go = null;
			_textAudioSource = null;
			for (int i = 0; i < _drumAudioSource.Length; i++) {_drumAudioSource[i]=null;}
			_drumAudioSource = null;
			_clarinetAudioSource = null;
			_danceAudioSource = null;
			_paintAudioSource = null;
			for (int i = 0; i < _text_go.Length; i++) {_text_go[i]=null;}
			_text_go = null;
        }
    }
}
