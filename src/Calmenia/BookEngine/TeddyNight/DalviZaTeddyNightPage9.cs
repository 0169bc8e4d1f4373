/*
 * Runs the bath page, where the tap, duck, boat and teddy share state with
 * DalviZaTeddyNightShampooBottle through its static mIsInteractivtyEnabled and m_bubbleCount and
 * through this class's static stopSignal. Holding the tap plays flowing-water audio, moves the
 * duck and boat away from the middle of the tub, and raises the water, boat and duck one unit per
 * step. Releasing the tap, or touching the bottle, drains them back down through stopTapAnim.
 * Update keeps the boat and duck inside their horizontal ranges, makes the tap stream and ripple
 * follow the water level, and picks the teddy frame from the boat's x position.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.TeddyNight
{
	public class DalviZaTeddyNightPage9 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUTouchListener, AUVideoSpriteListener, GlowSpriteListener
	{
		private GlowSprite _bottleGlow;
		private GlowSprite _duckGlow;
		private GlowSprite _tapGlow;
		
		private AUAnimations _boatAnim;
		private AUAnimations _duckSquishAnim;
		private AUAnimations _duckBobAnim;
		private AUAnimations _tubWaterAnim;
		private AUAnimations _teddyAnim;
		private AUAnimations _tapAnim;
		private AUAnimations _rippleAnim;
		
		private AULayer _tapLayer;
		/// <summary>
		/// This flag is true while the tap is held. updateObjectYCoordinate reads it to decide
		/// whether the water, boat and duck should keep rising or keep falling.
		/// </summary>
		private bool _tapLayerTouched;
		/// <summary>
		/// The counter goes up on every tap press. A pending stopTapAnim compares it with the value
		/// it captured and gives up if the tap was pressed again in the meantime.
		/// </summary>
		private int _tapHoldId;
		/// <summary>
		/// The bottle sets this flag when it is touched. Update then drains the tub and clears the
		/// flag again.
		/// </summary>
		public static bool stopSignal = false;
		 
		private int indexToPlay;
		
		private AudioSource _tapAudio;
		private AudioSource _textAudioSource;
		private bool _textAudioCompleteNotified;	
		private bool _textAudioIsPlayed;
		
		private GameObject[] _text_go = new GameObject[1];
		
		private void Awake()
		{
			_text_go[0] = GameObject.Find ("pg9_text_gameobject");
			GetComponent<TeddyNightScene>().languageChangeFunc = OnLanguageChanged;
			
			_boatAnim = GameObject.Find ("7_boat_Anim").GetComponent<AUAnimations>();
			_duckBobAnim = GameObject.Find ("8_duckbob_Anim").GetComponent<AUAnimations>();
			_duckSquishAnim = GameObject.Find ("9_duckSquish_Anim").GetComponent<AUAnimations>();
			_teddyAnim = GameObject.Find ("6_teddy_Anim").GetComponent<AUAnimations>();
			_tapAnim = GameObject.Find ("3_tapWater_Anim").GetComponent<AUAnimations>();
			_tubWaterAnim = GameObject.Find ("12_tubWater_Anim").GetComponent<AUAnimations>();
			_rippleAnim = GameObject.Find ("3_1_ripple_anim").GetComponent<AUAnimations>();
			
			_tapLayer = GameObject.Find ("14_tap_layer").GetComponent<AULayer>();
			
			_tapGlow = GameObject.Find("13_tap_Glow").GetComponent<GlowSprite>();
			_duckGlow = GameObject.Find("10_duck_Glow").GetComponent<GlowSprite>();
			_bottleGlow = GameObject.Find("11_bottle_Glow").GetComponent<GlowSprite>();
			_tapAudio = GameObject.Find ("2_pg9_tap_audio").GetComponent < AudioSource > ();
			
			_textAudioSource = GameObject.Find("pg9_text_read").GetComponent<AudioSource>();
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			
			// The boat starts at the left edge of its range (x 290) and at the drained height (y
			// 600).
			_boatAnim.transform.localPosition = new Vector3(290.0f, 600.0f, -13.0f);
		}
		
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			_textAudioCompleteNotified = false;
			_textAudioIsPlayed = false;
			PageManager.Instance.SetText(new CoroutineManager(this), 9, _text_go, _textAudioSource, true, delegate(Object val)	{
				_textAudioIsPlayed = true;
			});
		}
		
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			if(glow == _duckGlow)
			{
				// The squish only plays when it is not already running and the tap and bottle have
				// not disabled interaction. The glow is hidden and restarted in either case.
				if(!_duckSquishAnim.isPlayingAnim && DalviZaTeddyNightShampooBottle.mIsInteractivtyEnabled)
				{
					_duckSquishAnim.PlayDefault(AUAnimations.AnimationType.Once);
					_duckGlow.GetComponent < AudioSource > ().Play();
				}
				_duckGlow.renderer.enabled = false;
				_duckGlow.StartAnimation();
			}
		}
		
		public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName)
		{
		}
		
		public void OnAnimationEnded (AUAnimations anim)
		{
			// While the tap is held, each time the tap animation ends it is replayed on frames 3
			// to 5 until the water reaches y 570. After that the water audio stops and the stream
			// and ripple are hidden.
			if(anim == _tapAnim && _tapLayerTouched)
			{
				if(_tubWaterAnim.transform.localPosition.y < 570f)
				{
					_tapAnim.PlayDefault(AUAnimations.AnimationType.Once, 3, 5);
					_rippleAnim.renderer.enabled = true;
				} 
				else
				{
					_tapAudio.Stop ();
					_tapAnim.renderer.enabled = false;
					_rippleAnim.renderer.enabled = false;
				}
			}
		}
		
		private void OnTextAudioComplete()
		{
			PageManager.Instance.SetText(new CoroutineManager (this), 9, _text_go, _textAudioSource, false, null);
		}
		
		void Update()
		{
			if (_tapAudio != null) {
				// The exact test for 500 is met when the draining steps of 1 unit bring the water
				// back down to its resting level from a whole-number height.
				if (_tubWaterAnim.transform.localPosition.y == 500f) {
					_tapAudio.Stop ();
				}
			}
			// The boat's x position is clamped to 290 to 800 and the duck's to 320 to 940, so
			// dragging them cannot take them out of the tub.
			if (_boatAnim.transform.localPosition.x < 290) {
				_boatAnim.transform.localPosition = new Vector3(290,_boatAnim.transform.localPosition.y,_boatAnim.transform.localPosition.z);
			}else if(_boatAnim.transform.localPosition.x > 800){
				_boatAnim.transform.localPosition = new Vector3(800,_boatAnim.transform.localPosition.y,_boatAnim.transform.localPosition.z);
			}
			
			if (_duckBobAnim.transform.localPosition.x < 320) {
				_duckBobAnim.transform.localPosition = new Vector3(320,_duckBobAnim.transform.localPosition.y,_duckBobAnim.transform.localPosition.z);
			}else if(_duckBobAnim.transform.localPosition.x > 940){
				_duckBobAnim.transform.localPosition = new Vector3(940,_duckBobAnim.transform.localPosition.y,_duckBobAnim.transform.localPosition.z);
			}
			
			// The tap stream and ripple move with the water level. For example, with the water at
			// 570 the stream's y is 441 + 70 / 1.1 ≈ 504.6 and the ripple's y is 416 + 70 / 1.5 ≈
			// 462.7.
			_tapAnim.transform.localPosition = new Vector3(539f, 441f + (_tubWaterAnim.transform.localPosition.y - 500f) / 1.1f, -10.0f);
			_rippleAnim.transform.localPosition = new Vector3(490f, 416f + (_tubWaterAnim.transform.localPosition.y - 500f) / 1.5f, -10.0f);
			// The boat's x maps to a frame index in steps of 55. x 290 gives 0 and x 800 gives
			// round(9.27) = 9, so the frame passed to the teddy runs from -1 to 8.
			indexToPlay = (int)Mathf.Round((_boatAnim.transform.localPosition.x - 290) / 55);
				   _teddyAnim.PlayDefault(AUAnimations.AnimationType.Once, indexToPlay-1, indexToPlay-1);
			
			if(_textAudioIsPlayed && _textAudioSource && !_textAudioSource.isPlaying && !_textAudioCompleteNotified)
			{
				Debug.Log("_textAudioIsPlayed:" + _textAudioIsPlayed + ",  \t_textAudioSource.isPlaying: " + _textAudioSource.isPlaying + ", _textAudioCompleteNotified: " + _textAudioCompleteNotified);
				_textAudioCompleteNotified = true;
				OnTextAudioComplete();
			}
			// A touch on the bottle clears mIsInteractivtyEnabled and sets stopSignal. This block
			// reacts to that only once, hiding the tap and duck glows and draining the tub almost
			// at once.
			if (!DalviZaTeddyNightShampooBottle.mIsInteractivtyEnabled && DalviZaTeddyNightPage9.stopSignal) {
				_tapGlow.renderer.enabled = false;
				_duckGlow.renderer.enabled = false;
				StartCoroutine (stopTapAnim (0.001f));
				DalviZaTeddyNightPage9.stopSignal = false;
			}
		}
		
		/// <summary>
		/// The drain waits for the given time, then stops only if the tap has not been pressed
		/// again. It re-enables dragging, swaps the tap audio for the drain clip, clears
		/// _tapLayerTouched and lowers the water and duck to 500 and the boat to 600.
		/// </summary>
		IEnumerator stopTapAnim(float time)
		{	
			int holdId = _tapHoldId;
			yield return new WaitForSeconds(time);
			if (holdId != _tapHoldId)
			{
				yield break;
			}
			StartCoroutine (enableAuMovable());
			_rippleAnim.renderer.enabled = false;
			_tapAudio.Stop ();
			
				AUAssetLoader.LoadResources(new CoroutineManager (this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg9_Waterdrain", delegate(Object val)
				{
					_tapAudio.clip = val as AudioClip;
					_tapAudio.Play ();
				});
			
			// _tapLayerTouched must be false before the Y coroutines start, because their lowering
			// branch only runs while the tap is not held.
			_tapLayerTouched = false;
			_tapAnim.renderer.enabled = false;
			StartCoroutine(updateObjectYCoordinate(_tubWaterAnim, 500f, false));
			StartCoroutine(updateObjectYCoordinate(_boatAnim, 600f, false));
			StartCoroutine(updateObjectYCoordinate(_duckBobAnim, 500f, false));
		}
				
		/// <summary>
		/// Each step moves the object 5 units along x, left when direction is false and right when
		/// it is true, then starts a new coroutine for the next step. It stops once the target is
		/// reached or passed. For example, going from 520 to 475 takes 9 steps, about 0.45 seconds.
		/// </summary>
		IEnumerator updateObjectCoordinate(AUAnimations go, float coordinate, bool direction)
		{
			if(go.transform.localPosition.x > coordinate && !direction) 
			{
				go.transform.localPosition = new Vector3(go.transform.localPosition.x - 5, go.transform.localPosition.y, go.transform.localPosition.z);
				yield return new WaitForSeconds (0.05F);
				StartCoroutine(updateObjectCoordinate(go, coordinate, direction));
			}
			else if(go.transform.localPosition.x < coordinate && direction)
			{
				go.transform.localPosition = new Vector3(go.transform.localPosition.x + 5, go.transform.localPosition.y, go.transform.localPosition.z);
				yield return new WaitForSeconds (0.05F);
				StartCoroutine(updateObjectCoordinate(go, coordinate, direction));
			}
			yield return new WaitForSeconds (0.01F);
		}
		
		/// <summary>
		/// Each step moves the object 1 unit along y, down when direction is false and up when it
		/// is true, every 0.05 seconds. Raising only continues while the tap is held, and lowering
		/// only continues while it is not, so pressing or releasing the tap stops the opposite
		/// motion. Raising the water from 500 to 570 takes 70 steps, about 3.5 seconds.
		/// </summary>
		IEnumerator updateObjectYCoordinate(AUAnimations go, float coordinate, bool direction)
		{
			if(go.transform.localPosition.y > coordinate && !direction && !_tapLayerTouched) 
			{
				go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y - 1, go.transform.localPosition.z);
				yield return new WaitForSeconds (0.05F);
				StartCoroutine(updateObjectYCoordinate(go, coordinate, direction));
			}
			else if(go.transform.localPosition.y < coordinate && direction && _tapLayerTouched)
			{
				go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y + 1, go.transform.localPosition.z);
				yield return new WaitForSeconds (0.05F);
				StartCoroutine(updateObjectYCoordinate(go, coordinate, direction));
			}
			yield return new WaitForSeconds (0.01F);
		}
		
		/// <summary>
		/// The coroutine waits one frame, and waits 0.75 seconds more if the duck or boat is in the
		/// band that the tap press moves objects out of. It then re-enables dragging only if no
		/// bubbles from the bottle remain.
		/// </summary>
		IEnumerator enableAuMovable(){
			yield return null;
			if ((_duckBobAnim.transform.localPosition.x > 475 && _duckBobAnim.transform.localPosition.x < 655) || (_boatAnim.transform.localPosition.x < 655 && _boatAnim.transform.localPosition.x > 300)) {
				yield return new WaitForSeconds (0.75f);
			}
			if (DalviZaTeddyNightShampooBottle.m_bubbleCount == 0) {
				GameObject.Find ("7_boat_Anim").GetComponent < AUMovable > ().enabled = true;
				GameObject.Find ("8_duckbob_Anim").GetComponent < AUMovable > ().enabled = true;
			}
		}
		
		/// <summary>
		/// The duck glow is hidden for 6 seconds, shown again only if interaction is enabled, and
		/// given 4 more seconds, so the cycle repeats every 10 seconds.
		/// </summary>
		IEnumerator ActivityOverlay()
		{
			_duckGlow.StopAnimation();
			_duckGlow.renderer.enabled = false;
			
			yield return new WaitForSeconds(6.0F);
			if (DalviZaTeddyNightShampooBottle.mIsInteractivtyEnabled)
			{
				_duckGlow.renderer.enabled = true;
			}
			_duckGlow.StartAnimation();
			
			yield return new WaitForSeconds(4.0F);
			
			StartCoroutine(ActivityOverlay());
		}
		
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{
			if(!DalviZaTeddyNightShampooBottle.mIsInteractivtyEnabled)
			{
				return false;
			}
			Debug.Log("layer touched "+layer);
			if(layer == _tapLayer)
			{
				// Interaction is switched off at once so that a second tap press, a duck squish or
				// a drag cannot start while the water is running.
				DalviZaTeddyNightShampooBottle.mIsInteractivtyEnabled = false;
				GameObject.Find ("7_boat_Anim").GetComponent < AUMovable > ().enabled = false;
				GameObject.Find ("8_duckbob_Anim").GetComponent < AUMovable > ().enabled = false;
				_tapAudio.Stop ();
				
					AUAssetLoader.LoadResources(new CoroutineManager (this), PageManager.Instance.ResourceAssetBundleURL, 1, "pg9_Waterflow", delegate(Object val)
					{
					_tapAudio.clip = val as AudioClip;
					_tapAudio.Play ();
				});
				
				_tapHoldId++;
				_tapLayerTouched = true;
				_tapAnim.renderer.enabled = true;
				_tapAnim.PlayDefault(AUAnimations.AnimationType.Once, -1, 2);
				// The duck is moved out of x 475 to 655. If it lies in 475 to 555 it goes left to
				// 475, and if it lies in 555 to 655 it goes right to 655. The boat is moved out of
				// x 300 to 655 in the same way, going to 300 or 655.
				if(_duckBobAnim.transform.localPosition.x > 475)
				{
					if(_duckBobAnim.transform.localPosition.x < 555)
					{
						StartCoroutine(updateObjectCoordinate(_duckBobAnim, 475f, false));
					}
					else if(_duckBobAnim.transform.localPosition.x < 655)
					{
						StartCoroutine (updateObjectCoordinate (_duckBobAnim, 655f, true));
					}
				}
				if(_boatAnim.transform.localPosition.x > 300)
				{
					if(_boatAnim.transform.localPosition.x < 475)
					{
						StartCoroutine(updateObjectCoordinate(_boatAnim, 300f, false));
					}
					else if(_boatAnim.transform.localPosition.x < 655)
					{
						StartCoroutine (updateObjectCoordinate (_boatAnim, 655f, true));
					}
				}
				// The water and duck rise toward 570 and the boat toward 670, for as long as the
				// tap stays held.
				StartCoroutine (updateObjectYCoordinate (_tubWaterAnim, 570f, true));
				StartCoroutine (updateObjectYCoordinate (_boatAnim, 670f, true));
				StartCoroutine (updateObjectYCoordinate (_duckBobAnim, 570f, true));
			}
			else if (layer == _boatAnim.GetComponent<AULayer>())
			{
				// The duck cannot be dragged while the boat is being touched, and
				// OnLayerTouchEnded on the boat allows it again.
				_duckBobAnim.GetComponent < AUMovable > ().enabled = false;
			}
			return false;
		}
		
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}
		
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			if(layer == _tapLayer) 
			{
					// Interaction comes back on release only if no bubbles are left. Otherwise
					// popBubble turns it back on when the last bubble pops.
					if (DalviZaTeddyNightShampooBottle.m_bubbleCount == 0) {
						DalviZaTeddyNightShampooBottle.mIsInteractivtyEnabled = true;
					}
				// The 0.3-second delay gives a quick second press the chance to raise _tapHoldId
				// and cancel this drain.
				StartCoroutine (stopTapAnim (0.3f));
			}
			else if (layer == _boatAnim.GetComponent<AULayer>())
			{
				_duckBobAnim.GetComponent < AUMovable > ().enabled = true;
			}
			return false;
		}
		
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
			PageManager.Instance.SetText(new CoroutineManager (this), 9, _text_go, _textAudioSource, true, delegate(Object val)	{
				_textAudioIsPlayed = true;
			});
			_boatAnim.PlayDefault(AUAnimations.AnimationType.Loop);
			_bottleGlow.StartAnimation();
			_tapGlow.StartAnimation();
			StartCoroutine(ActivityOverlay());
		}
		
		public void OnSceneWillChange(AUScene scene)
		{
			_teddyAnim.enabled = false;
			_boatAnim.enabled = false;
			DestroyImmediate(_textAudioSource);
			_tapAudio.Stop ();
			// The static flag outlives the page, so it is reset here so that the next visit starts
			// with interaction enabled.
			DalviZaTeddyNightShampooBottle.mIsInteractivtyEnabled = true;
		}
	}
}
