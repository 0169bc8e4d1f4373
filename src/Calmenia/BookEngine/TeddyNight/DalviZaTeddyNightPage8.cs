/*
 * Runs the night-sky page. Awake looks up the page's scene objects by name, loads the background
 * video and registers OnLanguageChanged with TeddyNightScene. When the scene transition ends, the
 * page starts the narration through PageManager.SetText and starts a coroutine chain that lights
 * the eleven star glows one at a time. Touching the lit star plays the star sound and restarts a
 * particle effect at that star, and touching the book plays the video and toggles the lullaby.
 * Update calls SetText once more when the narration audio stops, and it holds the moon's vertical
 * position between 580 and 699.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightPage8 : MonoBehaviour, AUSceneListener, AUTouchListener, AUVideoSpriteListener, GlowSpriteListener
	{
		private AUVideoSprite _videoBackground;
		
		private AULayer _book;	
		
		private AudioSource _textAudioSource;
		private AudioSource _starAudio;
		private AudioSource _lulabyAudio;
		/// <summary>
		/// The SetText callback sets _textAudioIsPlayed, and _textAudioCompleteNotified keeps
		/// Update from running OnTextAudioComplete more than once. OnLanguageChanged clears both
		/// flags so the new narration is tracked from the start.
		/// </summary>
		private bool _textAudioCompleteNotified;	
		private bool _textAudioIsPlayed;
		
		/// <summary>
		/// There is one slot per star, and ActivateOverlay uses starGlowIndex to pick which star is
		/// currently lit.
		/// </summary>
		private GlowSprite[] _starGlow = new GlowSprite[11];
		private GlowSprite _moonGlow;
		
		private GameObject moon;
		
		private GameObject[] _text_go = new GameObject[1];
		
		private int starGlowIndex;
		private GameObject _NightParticle;
		private Vector3 _particlePos;
		private Vector2 _glowsize;
		
		private void Awake()
		{
			_text_go[0] = GameObject.Find ("pg8_text_gameobject");
			_NightParticle = GameObject.Find ("DalviZaTeddyNightParticle_pg8");
			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;
			
			_videoBackground = GameObject.Find("1_pg8_video_background").GetComponent <AUVideoSprite>();
			// The video is loaded here with a 1024 by 768 size but starts only when the book is
			// touched.
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyNight_page8.m4v", 1024, 768);
			
			_book = GameObject.Find ("9_pg8_book").GetComponent<AULayer>();
			
			_lulabyAudio = GameObject.Find ("9_pg8_book").GetComponent<AudioSource>();
			moon = GameObject.Find ("5_pg8_moon");
			_starAudio = GameObject.Find ("starAudio_pg8").GetComponent < AudioSource > ();
			
			_textAudioSource = GameObject.Find("pg8_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			// i runs from 1 to 11 to match the names star1_pg8 through star11_pg8, while the stars
			// are stored in slots 0 to 10.
			for(int i=1; i < 12; ++i)
			{
				_starGlow[i-1]= GameObject.Find("star" + i + "_pg8").GetComponent<GlowSprite>();
			}
			_moonGlow = GameObject.Find ("6_pg8_moon_overlay").GetComponent< GlowSprite > ();
			GameObject.Find ("4_pg8_mice_shadow").GetComponent< DalviZaTeddyNightStretchSprite > ().setStretchFactor (new Vector3(0.8f, 4.0f, 0.0f), new Vector3(0.4f, 4.0f, 0.0f));
		}
		
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 8, _text_go, _textAudioSource, true, delegate(Object val)	{
				_textAudioIsPlayed = true;
			});
		}
		
		/// <summary>
		/// Each pass shows one star for 4 seconds, hides it, advances starGlowIndex and waits 1
		/// more second. After star index 10 the index wraps to 0, so a full round of all eleven
		/// stars takes 55 seconds.
		/// </summary>
		IEnumerator ActivateOverlay()
		{
			_starGlow[starGlowIndex].renderer.enabled = true;
			_starGlow[starGlowIndex].enabled = true;
			_starGlow[starGlowIndex].StartAnimation();
			
			yield return new WaitForSeconds(4.0F);
			
			_starGlow[starGlowIndex].renderer.enabled = false;
			_starGlow[starGlowIndex].StopAnimation();
			_starGlow[starGlowIndex].enabled = false;			
			starGlowIndex++;
			if(starGlowIndex == 11)
			{
				starGlowIndex = 0;
			}
			yield return new WaitForSeconds(1.0F);
			
			// The next pass is started by name because StopCoroutine("ActivateOverlay") only stops
			// coroutines that were started by name.
			StartCoroutine("ActivateOverlay");
		}
		
		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			if(glow == _moonGlow)
				return;
			
			// Only the star that ActivateOverlay is currently showing has its renderer enabled, so
			// touching any other star does nothing.
			if(glow.renderer.enabled)
			{
				_starAudio.Play ();
				
				// The particle system is stopped before it is moved so that playing it again
				// restarts the effect at the new spot.
				_NightParticle.GetComponent < ParticleSystem > ().Stop ();
				_particlePos = glow.transform.position;
				_glowsize = glow.GetComponent<AULayer>().size;
				// The particle is offset from the star's position by half the layer size, to the
				// right and down. For example, a star at (300, 500) with size (40, 60) puts the
				// particle at (320, 470).
				_NightParticle.transform.position = new Vector3(_particlePos.x + (_glowsize.x / 2.0f), _particlePos.y - (_glowsize.y / 2.0f), _particlePos.z);
				_NightParticle.GetComponent < ParticleSystem > ().Play ();
			}
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if(layer == _book)
			{
				_videoBackground.Play(false);
				if(_lulabyAudio.isPlaying)
				{
					_lulabyAudio.Stop();
				}
				else
				{
					// Each touch on the book flips the lullaby between playing and stopped.
					_lulabyAudio.Play(); 
				}
			}
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
		}
		
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
		}
		
		private void OnTextAudioComplete()
		{
			PageManager.Instance.SetText(new CoroutineManager (this), 8, _text_go, _textAudioSource, false, null);
		}
		
		void Update()
		{
			// The `_textAudioSource &&` test uses Unity's object null check, so after
			// OnSceneWillChange destroys the source this block no longer runs.
			if(_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified)
			{
				Debug.Log("_textAudioIsPlayed:" + _textAudioIsPlayed + ",  \t_textAudioSource.isPlaying: " + _textAudioSource.isPlaying + ", _textAudioCompleteNotified: " + _textAudioCompleteNotified);
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
			// The moon's y position is clamped into the range 580 to 699 on every frame.
			if (moon.transform.localPosition.y > 699) {
				moon.transform.localPosition = new Vector3 (moon.transform.localPosition.x, 699, moon.transform.localPosition.z);
			} else if (moon.transform.localPosition.y < 580) {
				moon.transform.localPosition = new Vector3 (moon.transform.localPosition.x, 580, moon.transform.localPosition.z);
			}
			
		}
		
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
			PageManager.Instance.SetText(new CoroutineManager (this), 8, _text_go, _textAudioSource, true, delegate(Object val)	{
				_textAudioIsPlayed = true;
			});
			StartCoroutine("ActivateOverlay");
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
			StopCoroutine("ActivateOverlay");
			// Destroying the narration source stops that audio and makes Update's check for the
			// end of the narration fail from then on.
			DestroyImmediate(_textAudioSource);
			_lulabyAudio.Stop();
			_starAudio.Stop ();
			if(_videoBackground.IsPlaying)
			{
				_videoBackground.Pause();
			}
		}
	}
}
