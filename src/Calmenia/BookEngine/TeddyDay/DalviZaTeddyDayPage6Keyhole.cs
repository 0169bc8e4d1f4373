/*
 * Runs an interactive storybook page with a background video, glowing hotspots, random eye blinks,
 * narrated text and a keyhole mode in which the reader drags a room view behind a zooming keyhole.
 * Awake finds the scene objects by name, hides the hotspots and starts the blink coroutine. Each
 * finished background clip reveals the glows again. Touching the keyhole glow sets
 * _isEnterKeyholdMode, shows both views, narrows the camera to 4:3 and plays a zoom.
 * OnBasicAnimEnded reads that flag to either show the exit button or tear keyhole mode down.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.TeddyDay
{
	public class DalviZaTeddyDayPage6Keyhole : MonoBehaviour, AUBasicAnimListener, AUButtonListener, AUSceneListener, AUTouchListener, AUVideoSpriteListener, GlowSpriteListener
	{
		AUVideoSprite _videoBackground;

		GlowSprite _dollGlow;
		GlowSprite _miceGlow;
		GlowSprite _keyholeGlow;
		
		AUAnimations _miceEyeAnim;
		AUAnimations _miceLegAnim;
		AUAnimations _dollEyeAnim;
		AUAnimations _missyEyeAnim;
		
		AUPlane _keyholeView;
		AUPlane _roomView;
		
		/// <summary>
		/// Gates both the zoom animation's per-frame update and the touch panning.
		/// </summary>
		bool _isKeyholeMode = false;
		
		AUButton _keyholeExitButton;
		GameObject _dock;
	
		AUBasicAnim<Vector3> _keyholeZoomAnim = new AUBasicAnim<Vector3>();
		
		/// <summary>
		/// Direction of the current zoom: true while zooming in, false after the exit button starts
		/// the zoom out.
		/// </summary>
		bool _isEnterKeyholdMode = false;
		
		Vector2 _prevTouchPos;
		/// <summary>
		/// Sum of the drag accepted since entering keyhole mode, used to clamp panning on each
		/// axis.
		/// </summary>
		Vector2 _totalDisplacement;

		/// <summary>
		/// The text game objects.
		/// </summary>
		GameObject[] _text_go = new GameObject[2];

		AudioSource _textAudioSource;
		/// <summary>
		/// Makes OnTextAudioComplete run only once per narration.
		/// </summary>
		bool _textAudioCompleteNotified = false;

		/// <summary>
		/// Captured in Awake so the full viewport can be restored after keyhole mode forces 4:3.
		/// </summary>
		Rect _cameraOrigPixelRect;

		TeddyDayScene _scene;

		/// <summary>
		/// Set by the SetText callback, so Update doesn't treat silence before the narration starts
		/// as its end.
		/// </summary>
		bool _textAudioIsPlayed = false;

		/// <summary>
		/// Awake this instance.
		/// </summary>
		void Awake()
		{
			//Set full OrigPixelRect
			_cameraOrigPixelRect = Camera.main.pixelRect;

			_text_go[0] = GameObject.Find("pg6_text_gameobject");
			_text_go[1] = GameObject.Find("pg6_text_gameobject2");
			this.GetComponent<TeddyDayScene>().languageChangeFunc = new TeddyDayScene.LanguageChangeFunc(OnLanguageChanged);
		
			_videoBackground = GameObject.Find("1_pg6_Video Background 1").GetComponent<AUVideoSprite>();
			// First of two background clips; OnVideoSpriteCompleted compares against this exact
			// path to chain the second.
			_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page6_bg_1_anim.m4v", 1024, 768);		
			
			_dollGlow = GameObject.Find("3_pg6_Doll_Glow").GetComponent<GlowSprite>();
			_miceGlow = GameObject.Find("8_pg6_Mice_Glow").GetComponent<GlowSprite>();			
			_keyholeGlow = GameObject.Find("9_pg6_Keyhole_Glow").GetComponent<GlowSprite>();
			
			_miceEyeAnim = GameObject.Find("5_pg6_Mice_Eye_Anim").GetComponent<AUAnimations>();
			_miceLegAnim = GameObject.Find("6_pg6_Mice_Leg_Anim").GetComponent<AUAnimations>();
			_dollEyeAnim = GameObject.Find("7_pg6_Doll_Eye_Anim").GetComponent<AUAnimations>();
			_missyEyeAnim = GameObject.Find("4_pg6_Missy_Eye_Anim").GetComponent<AUAnimations>();
			
			_keyholeView = GameObject.Find("11_pg6_Keyhole_View").GetComponent<AUPlane>();
			_roomView = GameObject.Find("10_pg6_Room_View").GetComponent<AUPlane>();
			
			_keyholeExitButton = GameObject.Find("12_pg6_Keyhole_Exit_Button").GetComponent<AUButton>();

			_scene = GetComponent<TeddyDayScene>();
			
			// The exit button stays hidden until the zoom-in ends.
			_keyholeExitButton.renderer.enabled = false;
			
			_textAudioSource = GameObject.Find("pg6_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;

			_textAudioIsPlayed = false;
			
			// Hides the doll eye and all glows until the background video finishes.
			DollAnimationStarted();
			
			SetIsKeyholeMode(false);
			
			StartCoroutine(RandomEyeBlinks());
		}

		/// <summary>
		/// Raises the language changed event.
		/// </summary>
		/// <param name="language">Language.</param>
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			// Resets both narration flags so the audio in the new language is tracked from
			// scratch.
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 6, _text_go, _textAudioSource, true, (Object val) => { _textAudioIsPlayed = true; });
		}

		void OnTextAudioComplete()
		{
			// Called by Update after the narration stops, with the flag false and no callback.
			PageManager.Instance.SetText (new CoroutineManager (this), 6, _text_go, _textAudioSource, false, null);
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update()
		{
			// Fires once the narration has started, the source still exists, it is no longer
			// playing and completion hasn't yet been handled.
			if (_textAudioIsPlayed && _textAudioSource && 
			    !_textAudioSource.isPlaying && !_textAudioCompleteNotified) {
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}

			if(_isKeyholeMode)
			{
				// The zoom animation advances only from here, so it freezes whenever keyhole mode
				// is off.
				_keyholeZoomAnim.Update();
			}
		}
		
		/// <summary>
		/// Sets the is keyhole mode.
		/// </summary>
		/// <param name='is_keyhole_mode'>
		/// If set to <c>true</c> is keyhole mode.
		/// </param>
		void SetIsKeyholeMode(bool is_keyhole_mode)
		{
			_isKeyholeMode = is_keyhole_mode;
			
			// The page text is hidden while the keyhole is shown and restored when it closes.
			ShouldDisplayText(!_isKeyholeMode);
			
			if(is_keyhole_mode)
			{
				_keyholeView.renderer.enabled = true;
				_roomView.renderer.enabled = true;
				
				_totalDisplacement = new Vector2(0, 0);
				// Recentres the room view at the middle of a 1024x768 layout, keeping its depth;
				// together with the zeroed displacement, the pan limits are measured from this
				// centre.
				_roomView.transform.localPosition = new Vector3(512, 384, _roomView.transform.localPosition.z);
				
				// The listener is detached while the animation is reconfigured and started, then
				// reattached after Play.
				_keyholeZoomAnim.RemoveListener(this);
				
				// Zooms x and y from 1 to 1.5 over one second after a half-second delay; the
				// zoom-out reuses this duration and delay.
				_keyholeZoomAnim.duration = 1.0f;
				_keyholeZoomAnim.fromValue = new Vector3(1, 1, 1);
				_keyholeZoomAnim.toValue = new Vector3(1.5f, 1.5f, 1);
				_keyholeZoomAnim.delay = 0.5f;
				
				_keyholeZoomAnim.AddTarget((Vector3 val)=>{
					_keyholeView.transform.localScale = val;
				});
				
				_keyholeZoomAnim.Play(true);
				
				_keyholeZoomAnim.AddListener(this);
				
			}
			else
			{
				_keyholeView.renderer.enabled = false;
				_roomView.renderer.enabled = false;
			}
		}

		void DollAnimationStarted()
		{
			_dollEyeAnim.renderer.enabled = false;
			_dollGlow.renderer.enabled = false;
			_miceGlow.renderer.enabled = false;
			_keyholeGlow.renderer.enabled = false;
		}

		void DollAnimationFinished()
		{
			_dollEyeAnim.renderer.enabled = true;
			_dollGlow.renderer.enabled = true;
			_miceGlow.renderer.enabled = true;
			_keyholeGlow.renderer.enabled = true;

			_dollGlow.StartAnimation();
			_miceGlow.StartAnimation();
			_keyholeGlow.StartAnimation();
		}
		
		IEnumerator RandomEyeBlinks()
		{
			// Range is 0 to 9 here, so the mice, the bear and the doll each blink on two of ten
			// values (20% a second each), and 1, 2, 6 and 9 blink nothing.
			int toBlink = Random.Range(0, 10);
			
			if(toBlink == 0 || toBlink == 4) //Mice
			{
				if(!_miceEyeAnim.isPlayingAnim)		
			    	_miceEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
			}
			else if(toBlink == 3 || toBlink == 7) // Bear
			{				
				if(!_missyEyeAnim.isPlayingAnim)				
			    	_missyEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
			}
			else if(toBlink == 5 || toBlink == 8) // Doll
			{
				// The doll only blinks while the background video is stopped, matching when its
				// eye sprite is visible.
				if(!_dollEyeAnim.isPlayingAnim && !_videoBackground.IsPlaying)
					_dollEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
			}

			// The coroutine re-launches itself every second instead of looping.
			yield return new WaitForSeconds(1f);
			StartCoroutine(RandomEyeBlinks());
		}
		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			if(glow == _dollGlow)
			{
				DollAnimationStarted();
				// Replaying the background hides the hotspots until OnVideoSpriteCompleted shows
				// them again.
				_videoBackground.Play(false);
			}
			else if(glow == _miceGlow)
			{
				if(!_miceEyeAnim.isPlayingAnim)
					_miceEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
				
				if(!_miceLegAnim.isPlayingAnim)
					_miceLegAnim.PlayDefault(AUAnimations.AnimationType.Once, 0);
				
				
				_miceGlow.StartAnimation();
			}
			else if(glow == _keyholeGlow)
			{
				// Tells OnBasicAnimEnded to reveal the exit button when this zoom-in ends.
				_isEnterKeyholdMode = true;
				
				SetIsKeyholeMode(true);
				
				//Hide Dock
				_scene.ResetDock(false);

				//Set Camera Viewport to 4:3 Aspect Ratio
				Camera.main.pixelRect = AUCameraUtils.ComputePixelRect(1024f/768f);
			}
		}
		
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
			if(videoSprite == _videoBackground)
			{
				// After the first clip the second is loaded; when the second ends the path doesn't
				// match, so only the hotspots reappear.
				if(videoName == PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page6_bg_1_anim.m4v")
				{
					
					_videoBackground.Load(PageManager.Instance.videoFileDir + "DalviZaTeddyDay_page6_bg_2_anim.m4v", 1024, 768);
				}
				DollAnimationFinished();
			}
		}
		
		public void OnButtonDown(AUButton button)
		{
			if(button == _keyholeExitButton)
			{
				// Clearing the flag makes the end of this zoom-out leave keyhole mode.
				_isEnterKeyholdMode = false;

				_keyholeExitButton.renderer.enabled = false;
				
				_keyholeZoomAnim.RemoveListener(this);
				
				// Runs the zoom in reverse, from 1.5 back to 1.
				_keyholeZoomAnim.fromValue = new Vector3(1.5f, 1.5f, 1);
				_keyholeZoomAnim.toValue = new Vector3(1, 1, 1);
				
				_keyholeZoomAnim.Play(true);
				
				_keyholeZoomAnim.AddListener(this);
			}
		}
		
		public void OnButtonUp(AUButton button)
		{
		}
		
		void OnPreRender()
		{
            // Unity calls this only for a script on a camera's GameObject; it clears colour and
            // depth to opaque black before rendering.
            GL.Clear(true, true, new Color(0.0f, 0.0f, 0, 1));	
		}
		
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			if(_isEnterKeyholdMode)
			{
				// Enabling Keyhole Exit Button at the end of zoom in effect
				_keyholeExitButton.renderer.enabled = true;
			}
			else
			{
				// Disabling Keyhole mode
				SetIsKeyholeMode(false);

				//Show Dock
				_scene.ResetDock(true);

				// Restores the full viewport that the keyhole glow narrowed to 4:3.
				Camera.main.pixelRect = _cameraOrigPixelRect;
							
				DollAnimationFinished();
			}
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if(_isKeyholeMode)
			{
				// Stores the drag origin so OnLayerTouchMoved can compute per-move deltas.
				_prevTouchPos = evt.pos; 
			}
			
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			if(_isKeyholeMode)
			{
				Vector2 handlePosition = evt.pos - _prevTouchPos;
				
				// A move is accepted only if the running total stays strictly inside -600 to 700.
				// It is not clipped: with a total of 690, a delta of 20 gives 710, which is
				// dropped, so the view stops short of the limit.
				if(_totalDisplacement.x + handlePosition.x < 700 && _totalDisplacement.x + handlePosition.x > -600)
				{
					_roomView.transform.localPosition += new Vector3(handlePosition.x, 0, 0);
					_totalDisplacement.x = _totalDisplacement.x + handlePosition.x;
				}
				// Vertical panning is held strictly inside -200 to 200 in the same way.
				if(_totalDisplacement.y + handlePosition.y < 200 && _totalDisplacement.y + handlePosition.y > -200)
				{
					_roomView.transform.localPosition += new Vector3(0, handlePosition.y, 0);
					_totalDisplacement.y = _totalDisplacement.y + handlePosition.y;
				}
				
				// Updated even when a move is rejected, so a rejected delta isn't applied on the
				// next event.
				_prevTouchPos = evt.pos;
			}
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
				
		}

		/// <summary>
		/// Raises the scene transition ended event.
		/// </summary>
		/// <param name="scene">Scene.</param>
        public void OnSceneTransitionEnded(AUScene scene)
		{	
			// Video and narration begin only after the page transition ends.
			_videoBackground.Play(false);
			PageManager.Instance.SetText (new CoroutineManager (this), 6, _text_go, _textAudioSource, true, (Object val) => { _textAudioIsPlayed = true; });
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
			// Memory Cleanup for garbage prevention
			DestroyImmediate(_keyholeView);
			DestroyImmediate(_roomView);
			DestroyImmediate(_textAudioSource);

			if(_videoBackground.IsPlaying){
				_videoBackground.Pause ();
			}
		}

		void ShouldDisplayText(bool display)
		{
			// Both text objects are always shown or hidden together.
			_text_go[0].SetActive(display);
			_text_go[1].SetActive(display);
		}

		void OnDestroy()
		{
			_videoBackground = null;
			
			_dollGlow = null;
			_miceGlow = null;
			_keyholeGlow = null;
			
			_miceEyeAnim = null;
			_miceLegAnim = null;
			_dollEyeAnim = null;
			_missyEyeAnim = null;
			
			_keyholeView = null;
			_roomView = null;
			
			_keyholeExitButton = null;
			_dock = null;
			
			_keyholeZoomAnim = null;

			_textAudioSource = null;
			
			_scene = null;

			// Clears each slot and then drops the array.
			for (int i = 0; i < _text_go.Length; i++)
			{
				_text_go[i] = null;
			}
			_text_go = null;
		}
	}
}
