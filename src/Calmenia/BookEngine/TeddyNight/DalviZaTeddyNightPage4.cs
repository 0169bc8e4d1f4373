/*
 * Runs a story page that highlights a toy block and a doll in turn, lets the teddy and the doll
 * react to touches, and leads to two other scenes, a blocks game and a crayon painter. Awake puts
 * a saved crayon drawing on the wall painting when the file exists. When the scene transition
 * ends, the page starts the narration, the ActivityMonitor loop and the painting highlight, and
 * registers itself with the navigation bar. A page turn from that bar or a scene change stops the
 * loop, hides the glows and stops the wall-line oscillation. The static _disableAllObjects flag
 * blocks doll and teddy touches once a scene change has started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightPage4 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUVideoSpriteListener, IDalviZaTeddyNightNavigationBar, GlowSpriteListener
	{
		private GlowSprite _block_glow;
        private GlowSprite _dollGlow;
        private GlowSprite _teddyGlow;
		private GlowSprite _paintingGlow;
		private GameObject _painting;
        private AUAnimations _dollLegAnim;
		private AudioSource _textAudioSource;
		private bool _textAudioCompleteNotified = false;
		private bool _textAudioIsPlayed = false;
		private GameObject _teddy;
		private TeddyNightScene _scene;
		/// <summary>
		/// Public and static, so other classes can read it. It is set when the page leaves for
		/// another scene and cleared in Awake.
		/// </summary>
		public static bool _disableAllObjects = false;
		private GameObject pg4_wall_line_1;
		private GameObject pg4_wall_line_2;
		private GameObject pg4_wall_line_3;
		private GameObject pg4_wall_line_4;
		private GameObject pg4_wall_line_5;
		private GameObject pg4_wall_line_6;
		private GameObject pg4_wall_line_7;
		private GameObject pg4_wall_line_8;
		private GameObject pg4_wall_line_9;
		private GameObject[] _text_go = new GameObject[1];

		/// <summary>
		/// Called by the navigation bar for a page turn. It does the same cleanup as
		/// OnSceneWillChange but keeps the text audio, and it unregisters this page from the bar.
		/// </summary>
		void IDalviZaTeddyNightNavigationBar.OnPageTurnRequest()
		{
			Debug.Log("page turn requested recieved via navigation bar");
			StopCoroutine("ActivityMonitor");
			hideAllGlowSprites();
			disableOscillation();
			if(_teddy.GetComponent<AudioSource>().isPlaying)
			{
				_teddy.GetComponent<AudioSource>().Stop();
			}
			GameObject _navBar = GameObject.Find("DalviZaTeddyNightNavigationBarPrefab");
			if(_navBar != null)
			{
				_navBar.GetComponent<DalviZaTeddyNightNavigationBar>().SetListener(null);
			}
			else
			{
				Debug.LogError("gameobject not found page 4a");
			}
		}
		
		void Awake()
		{
			_scene = GetComponent<TeddyNightScene>();
			_text_go[0] = GameObject.Find("pg4_text_gameobject");
			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;
			_block_glow = GameObject.Find("2_pg4_block_glow").GetComponent<GlowSprite>();
			_dollGlow = GameObject.Find("4_pg4_doll_glow").GetComponent<GlowSprite>();
			_paintingGlow = GameObject.Find("9_pg4_painting_glow").GetComponent<GlowSprite>();
			_painting = GameObject.Find("8_pg4_painting");
			_dollLegAnim = GameObject.Find("3_pg4_doll_leg_anim").GetComponent<AUAnimations>();
			_teddy = GameObject.Find("6_pg4_teddy");
			_teddyGlow = GameObject.Find("7_pg4_teddy_glow").GetComponent<GlowSprite>();
			_textAudioSource = GameObject.Find("pg4_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			// The drawing is read synchronously. If the file is missing, the painting keeps its
			// existing texture, scale and position, but it is shown either way.
			string filePath = PageManager.Instance.userDataDir+"/crayon_drawing_left.png";
			if(File.Exists(filePath))
			{ 
				byte[] textureBytes = File.ReadAllBytes(filePath);
				// LoadImage replaces the 4x4 size with the image's own dimensions.
				Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
				tex.LoadImage(textureBytes);
				_painting.renderer.material.mainTexture = tex;
				// loadPainting applies the same scale and position, so both paths place the
				// drawing the same way.
				_painting.transform.localScale = new Vector3(0.735f,0.670f,1.0f);
				_painting.transform.localPosition = new Vector3(451,652,-72);
			}
			_painting.renderer.enabled = true;
			_disableAllObjects = false;
			pg4_wall_line_1 = GameObject.Find("pg4_wall_line_1");
			pg4_wall_line_2 = GameObject.Find("pg4_wall_line_2");
			pg4_wall_line_3 = GameObject.Find("pg4_wall_line_3");
			pg4_wall_line_4 = GameObject.Find("pg4_wall_line_4");
			pg4_wall_line_5 = GameObject.Find("pg4_wall_line_5");
			pg4_wall_line_6 = GameObject.Find("pg4_wall_line_6");
			pg4_wall_line_7 = GameObject.Find("pg4_wall_line_7");
			pg4_wall_line_8 = GameObject.Find("pg4_wall_line_8");
			pg4_wall_line_9 = GameObject.Find("pg4_wall_line_9");
		}
		/// <summary>
		/// Coroutine version of the read in Awake: waits for the WWW request, copies the image into
		/// a texture and shows go at the painting's placement, or only logs on error. In both cases
		/// the request is disposed and unused assets are unloaded.
		/// </summary>
		private IEnumerator loadPainting(GameObject go, string path)
		{
			Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
			WWW www = new WWW(path);
			yield return www;
			if(www.error == null)
			{
				//load the image into the texture
				www.LoadImageIntoTexture(tex);
				go.renderer.material.mainTexture = tex;
				go.renderer.enabled = true;
				go.transform.localScale = new Vector3(0.735f,0.670f,1.0f);
				go.transform.localPosition = new Vector3(451,652,-72);
			}
			else	
			{
				Debug.LogError("Error loading texture. Path is "+path);
			}
			www.Dispose();
			www = null;
			Resources.UnloadUnusedAssets();
		}
		
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 4, _text_go, _textAudioSource, true, delegate(UnityEngine.Object val)
			{
				_textAudioIsPlayed = true;
			});
		}

		public void OnAnimationEnded(AUAnimations anim)
		{
			// At the end of the leg animation the doll glow renderer is hidden while its animation
			// restarts.
			if(anim == _dollLegAnim)
			{
				_dollGlow.renderer.enabled = false;
				_dollGlow.StartAnimation();
			}
		}
		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			Debug.Log ("Glow sprite touched");
			// Doll and teddy touches are ignored once _disableAllObjects is set.
			if(glow == _dollGlow && !_disableAllObjects)
			{
				_dollLegAnim.PlayDefault(AUAnimations.AnimationType.Once);
			}
			else if(glow == _teddyGlow && !_disableAllObjects)
			{
				if(!_teddy.GetComponent<AudioSource>().isPlaying)
				{
					_teddy.GetComponent<AudioSource>().Play();
				}
				_teddyGlow.StartAnimation();
			}
			else if(glow == _block_glow  && _block_glow.enabled)
			{
				_block_glow.StartAnimation();
				if(dist<300.0f)
				{
					// The flag, the oscillation, the glows and the dock are shut down before
					// ChangeScene. Both scene-changing glows are disabled so neither can trigger
					// again during the transition.
					_disableAllObjects = true;
					disableOscillation();
					hideAllGlowSprites();
					_scene.ResetDock(false);
					_paintingGlow.enabled = false;
					_block_glow.enabled = false;
					AUScene.ChangeScene("DalviZaTeddyNightBlocksGameScene", AUSceneTransition.TransitionType.Fade);
				}
			}
			else if(glow == _paintingGlow && _paintingGlow.enabled)
			{
				hideAllGlowSprites();
				disableOscillation();
				_disableAllObjects = true;
				_scene.ResetDock(false);
				_paintingGlow.enabled = false;
				_block_glow.enabled = false;
				AUScene.ChangeScene("DalviZaTeddyDayCrayonPainter",AUSceneTransition.TransitionType.BothMoveLeft);
			}
		}
		private void disableOscillation()
		{
			pg4_wall_line_1.GetComponent<DalviZaTeddyNightOscillatingSprite>().enabled = false;
			pg4_wall_line_2.GetComponent<DalviZaTeddyNightOscillatingSprite>().enabled = false;
			pg4_wall_line_3.GetComponent<DalviZaTeddyNightOscillatingSprite>().enabled = false;
			pg4_wall_line_4.GetComponent<DalviZaTeddyNightOscillatingSprite>().enabled = false;
			pg4_wall_line_5.GetComponent<DalviZaTeddyNightOscillatingSprite>().enabled = false;
			pg4_wall_line_6.GetComponent<DalviZaTeddyNightOscillatingSprite>().enabled = false;
			pg4_wall_line_7.GetComponent<DalviZaTeddyNightOscillatingSprite>().enabled = false;
			pg4_wall_line_8.GetComponent<DalviZaTeddyNightOscillatingSprite>().enabled = false;
			pg4_wall_line_9.GetComponent<DalviZaTeddyNightOscillatingSprite>().enabled = false;
		}
		/// <summary>
		/// Disables the block, doll and painting glows and hides their renderers. The teddy glow
		/// component is disabled, but its renderer is left as it is.
		/// </summary>
		private void hideAllGlowSprites()
		{
			_block_glow.renderer.enabled = false;
			_block_glow.enabled = false;
			_dollGlow.renderer.enabled = false;
			_dollGlow.enabled = false;
			_paintingGlow.renderer.enabled = false;
			_paintingGlow.enabled = false;
			_teddyGlow.enabled = false;
		}
        public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName) 
		{
        }
		private void OnTextAudioComplete()
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 4, _text_go, _textAudioSource, false, null);
		}
		void Update()
		{
			// SetText's callback sets _textAudioIsPlayed, and when the source then stops,
			// OnTextAudioComplete runs one time. The bare source test turns false after
			// OnSceneWillChange destroys it.
			if(_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified) 
			{
				Debug.Log("_textAudioIsPlayed:"+_textAudioIsPlayed+",  \t_textAudioSource.isPlaying: "+_textAudioSource.isPlaying+", _textAudioCompleteNotified: "+_textAudioCompleteNotified);
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}
		/// <summary>
		/// Shows the block glow for 4 s, then the doll glow for 4 s. It restarts itself by name so
		/// that the string-based StopCoroutine calls can end the loop.
		/// </summary>
		IEnumerator ActivityMonitor()
		{
			_block_glow.renderer.enabled = true;
			_dollGlow.renderer.enabled = false;
			_dollGlow.StopAnimation();
			_block_glow.StartAnimation();
			yield return new WaitForSeconds(4.0f);
			_block_glow.renderer.enabled = false;
			_block_glow.StopAnimation();
			_dollGlow.renderer.enabled = true;
			_dollGlow.StartAnimation();
			yield return new WaitForSeconds(4.0f);
			StartCoroutine("ActivityMonitor");
		}

        public void OnSceneTransitionEnded(AUScene scene) 
		{
			PageManager.Instance.SetText(new CoroutineManager(this), 4, _text_go, _textAudioSource, true, delegate(UnityEngine.Object val)
			{
				_textAudioIsPlayed = true;
			});
			// Starting the loop by name is what lets StopCoroutine("ActivityMonitor") find it
			// later.
			StartCoroutine("ActivityMonitor");
			_paintingGlow.StartAnimation();
			UpdateNavigationBarListener();
		}
		
        public void OnSceneWillChange(AUScene scene) 
		{
			// Ends the highlight loop and the teddy sound, destroys the narration source and stops
			// the wall lines before the scene is replaced.
			StopCoroutine("ActivityMonitor");
			hideAllGlowSprites();
			if(_teddy.GetComponent<AudioSource>().isPlaying)
			{
				_teddy.GetComponent<AudioSource>().Stop();
			}
			DestroyImmediate(_textAudioSource);
			disableOscillation();
        }
		/// <summary>
		/// Registers this page as the navigation bar's listener so that OnPageTurnRequest gets
		/// called, and logs an error if the bar object is not found.
		/// </summary>
		private void UpdateNavigationBarListener()
		{
			GameObject _navBar = GameObject.Find("DalviZaTeddyNightNavigationBarPrefab");
			if(_navBar != null)
			{
				_navBar.GetComponent<DalviZaTeddyNightNavigationBar>().SetListener(this);
			}
			else
			{
				Debug.LogError("gameobject not found page 4");
			}
		}
	}
}
