/*
 * Runs a book page that shows two saved crayon drawings and a glowing target. Awake loads both PNG
 * files from the user data directory onto the drawing planes. After the read-aloud text completes,
 * the glow animates, and a close tap shows and plays a mice animation. When that animation ends, a
 * static flag shared by every instance is flipped and the scene changes to the crayon painter
 * scene.
 */
using UnityEngine;
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using CookComputing.XmlRpc;

namespace Calmenia.BookEngine.TeddyDay
{
    public class DalviZaTeddyDayPage4Puzzle : MonoBehaviour, AUAnimationsListener, AUSceneListener, GlowSpriteListener
    {
        /// <summary>
        /// Static, so the value outlives this page's scene change and every instance reads the same
        /// flag; flipped only in OnAnimationEnded.
        /// </summary>
        private static bool _isLeftDrawingBeingReplaced = false;
		public bool IsLeftDrawingBeingReplaced
		{
			get
			{
				return _isLeftDrawingBeingReplaced;
			}
			set
			{
				_isLeftDrawingBeingReplaced = value;
			}
		}
		
        private const string LEFT_DRAWING_NAME = "crayon_drawing_left";            
        private const string RIGHT_DRAWING_NAME = "crayon_drawing_right";    
		
		private GlowSprite _painterGlow;			
		
		private AUAnimations _miceAnim;
		
		private AudioSource _textAudioSource;
		private bool _textAudioCompleteNotified;
			
		private GameObject _mice_go;	
		private GameObject[] _text_go = new GameObject[2];
		private bool _textAudioIsPlayed;
		
		private TeddyDayScene _scene;
	
        void Awake()
        {
			_scene = GetComponent<TeddyDayScene>();
			
			_text_go[0] = GameObject.Find("pg4_text_gameobject");			
			_text_go[1] = GameObject.Find("pg4_text_gameobject2");
			
			GetComponent<TeddyDayScene>().languageChangeFunc = OnLanguageChanged;
			
			_mice_go = GameObject.Find("5_pg4_Mice");
			_miceAnim = _mice_go.GetComponent<AUAnimations>();
			_mice_go.renderer.enabled = false;

            // Both paths are the constant name plus .png under userDataDir.
            string leftPath = PageManager.Instance.userDataDir + "/" + LEFT_DRAWING_NAME + ".png";
            string rightPath = PageManager.Instance.userDataDir + "/" + RIGHT_DRAWING_NAME + ".png";
            // Any failure is logged and skips the rest of the block, so if the left file fails the
            // right one is not loaded either; the lookups after the catch still run.
            try
            {
                byte[] bytes = System.IO.File.ReadAllBytes(leftPath);
                // LoadImage resizes the texture to the decoded image, so 480 by 640 is only the
                // starting size.
                Texture2D imgLeft = new Texture2D(480, 640, TextureFormat.ARGB32, true);
                imgLeft.LoadImage(bytes);
				GameObject.Find("2_pg4_Left Drawing").renderer.material.mainTexture = imgLeft;
					
				
                byte[] bytes2 = System.IO.File.ReadAllBytes(rightPath);
                Texture2D imgRight = new Texture2D(480, 640, TextureFormat.ARGB32, true);
                imgRight.LoadImage(bytes2);				
				GameObject.Find("3_pg4_Right Drawing").renderer.material.mainTexture = imgRight;
            }
            catch (Exception ex)
            {
                Debug.LogError("Error: " + ex.ToString());
            }

			_painterGlow = GameObject.Find("7_pg4_Drawing Glow").GetComponent<GlowSprite>();
			
			_textAudioSource = GameObject.Find("pg4_text_read").GetComponent<AudioSource>();
			
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
        }

        void Start()
        {
        }
		
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			//reset audio completion flag
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			PageManager.Instance.SetText(new CoroutineManager(this), 4, _text_go, _textAudioSource, true, (val)=>
			{
				_textAudioIsPlayed = true;
			});
		}
		
		/// <summary>
		/// The glow starts animating only once the reading has finished.
		/// </summary>
		void OnTextAudioComplete()
		{
			_painterGlow.StartAnimation();
			
			PageManager.Instance.SetText(new CoroutineManager(this), 4, _text_go, _textAudioSource, false);
		}

		void Update()
		{
			// Fires once per reading; a destroyed audio source tests false, so nothing fires after
			// OnSceneWillChange.
			if(_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified)
			{
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
		}
		
        public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			if(glow == _painterGlow)
			{
				// Taps with dist under 50 start the mice sequence; farther taps only restart the
				// glow animation.
				if(dist < 50)
				{
					_mice_go.renderer.enabled = true;
					 
					Debug.Log("start animation");
					
					_scene.ResetDock(false);
					_miceAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
				}
				else
					glow.StartAnimation();
			}
		}
		
		public void OnAnimationEnded(AUAnimations anim)
		{
			if(anim == _miceAnim)
			{
				_mice_go.renderer.enabled = false;
				// Flipped before the scene change, so its value alternates with each completed
				// mice animation.
				_isLeftDrawingBeingReplaced = !_isLeftDrawingBeingReplaced;
				AUScene.ChangeScene("DalviZaTeddyDayCrayonPainter", AUSceneTransition.TransitionType.UpOver);
			}
		}
		
		#region AUSceneListener implementation
		public void OnSceneTransitionEnded (AUScene scene){
			PageManager.Instance.SetText(new CoroutineManager(this), 4, _text_go, _textAudioSource, true, (val)=>
			{
				_textAudioIsPlayed = true;
			});
		}
		
		/// <summary>
		/// Destroys the text audio source, which stops Update's completion check.
		/// </summary>
		public void OnSceneWillChange (AUScene scene){
			DestroyImmediate(_textAudioSource);
		}
		#endregion
		
		void OnDestroy()
        {
			_painterGlow = null;
			_miceAnim = null;
			_textAudioSource = null;
			_mice_go = null;
			for (int i = 0; i < _text_go.Length; i++) {_text_go[i]=null;}
			_text_go = null;
			_scene = null;
        }
    }
}
