/*
 * Runs a book page with one character, Stanley, whose eye, head and mouth animations are looked up
 * once in Awake. Start loads the narration into the text effect manager, starts a randomly timed
 * blink and begins the same hint cycle as the other pages. Tapping the head or mouth layer
 * alternates between two voice clips loaded from the asset bundle, and each clip drives all three
 * animations over its own frame range. Separately, Update raycasts raw touches onto a color mask
 * texture, and a tap on one specific mask color plays an extra sound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Calmenia.BookEngine.CrazyHairDay;
using ex2D.detail;

namespace Calmenia.BookEngine.CrazyHairDay
{

	public class DalviZaCrazyHairDay_Page10 : MonoBehaviour,
		AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
	{
		public AudioSource _reader_audio_source;
		private AUTextFxManager _text_fx_manager;
		private CoroutineManager _coroutine_manager;
		private GameObject _4_pg10_stanley_eyeb;
		private GameObject _2_pg10_stanley_head;
		private GameObject _3_pg10_stanley_mouth;
		private AUAnimations _4_pg10_stanley_eyebAnim;
		private AUAnimations _2_pg10_stanley_headAnim;
		private AUAnimations _3_pg10_stanley_mouthAnim;
		private GameObject _hint1;
		private GameObject _hand1;
		private GameObject mask;
		private bool _isEligibleToResetTimer = false;
		private bool _touchWasCancelled = false;
		
		/// <summary>
		/// Holds 0 or 1 and selects which voice clip the next tap plays. Because an int field
		/// defaults to 0, the first tap plays the first clip.
		/// </summary>
		int stanleyVOIndex;
		
		private void Awake()
		{
			
			// Objects are found by name, so renaming one in the scene leaves these fields null and
			// the GetComponent calls below then throw.
			_4_pg10_stanley_eyeb = GameObject.Find("_4_pg10_stanley_eyeb");
			_2_pg10_stanley_head = GameObject.Find("_2_pg10_stanley_head");
			_3_pg10_stanley_mouth = GameObject.Find("_3_pg10_stanley_mouth");

			_4_pg10_stanley_eyebAnim = _4_pg10_stanley_eyeb.GetComponent<AUAnimations>();
			_2_pg10_stanley_headAnim = _2_pg10_stanley_head.GetComponent<AUAnimations>();
			_3_pg10_stanley_mouthAnim = _3_pg10_stanley_mouth.GetComponent<AUAnimations>();

			_coroutine_manager = new CoroutineManager (this);
			
			// Mask object whose main texture GetTappedColor samples.
			mask = GameObject.Find("_7_pg10_mask");
		}

		void Start ()
		{
			_text_fx_manager = ( AUTextFxManager )GameObject.Find("Pg10_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent( typeof( AUTextFxManager ));			
			AUTextFxWord text_fx_obj = GameObject.Find ("Pg10_Text_In_Effect").GetComponent<AUTextFxWord> ();			

			string audio_mname = text_fx_obj.m_textAudioFilename;
			bool b1 = PersonalizationData.Instance.LoadReaderAudio(10,
				audio_mname, _reader_audio_source, delegate(bool val){
					_text_fx_manager.LoadAudio( 0, false , val);
					_text_fx_manager.PlayEffect( 0, 0.5f, 1.0f );
				});
				
			StartCoroutine( PlayAnimAtRandomTime( _4_pg10_stanley_eyeb.GetComponent<AUAnimations>() ) );
			
			_hint1 = GameObject.Find("_5_pg10_hint1");
			_hand1 = GameObject.Find("_6_pg10_hand1");
			
			
			
			_hint1.GetComponent<AULayer>().opacity = 0.0f;
			_hand1.GetComponent<AULayer>().opacity = 0.0f;
			// Started by name so StopCoroutine(string) in DetermineHintsStatus can stop it.
			StartCoroutine( "StartHintsAnimation" ,
			               PersonalizationData.Instance.InitialHintDelay );
		}
		
		/// <summary>
		/// After sec seconds, if hints are enabled, it shows and animates the hint and hand. It
		/// then schedules HaltHintsAnimation for the hint's fade in plus fade out time.
		/// </summary>
		private IEnumerator StartHintsAnimation( float sec )
		{
			yield return new WaitForSeconds(sec);
			if(PersonalizationData.Instance.IsHintsEnabled)
			{
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				
				_hint1.renderer.enabled= true;
				_hint1.GetComponent<GlowSprite>().StartAnimation();
				_hand1.renderer.enabled = true;
				_hand1.GetComponent<GlowSprite>().StartAnimation();
				
				StartCoroutine( "HaltHintsAnimation" ,
				               ( _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration ));
			}			
		}
		private void HideHints()
		{
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;
		}
		
		/// <summary>
		/// Hides the hints and starts the next cycle after IntervalInHintsDisplay.
		/// </summary>
		private IEnumerator HaltHintsAnimation(float sec)
		{
			yield return new WaitForSeconds(sec);
			HideHints();
			StartCoroutine("StartHintsAnimation" , PageManager.Instance.IntervalInHintsDisplay );
		}
		
		//call it in update
		private void DetermineHintsStatus()
		{
			// The first frame with input held stops and hides the hints. The first frame after
			// release restarts the cycle with the full interval.
			if( Input.anyKey == true)
			{
				if(_isEligibleToResetTimer == false)
				{
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}	
				_isEligibleToResetTimer = true;
			}
			else
			{
				if(_isEligibleToResetTimer == true)
				{
					_isEligibleToResetTimer = false;
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					StartCoroutine("StartHintsAnimation" , PageManager.Instance.IntervalInHintsDisplay );
				}
			}
		}
		
		void Update ()
		{
			DetermineHintsStatus();
			
			// Only touches that begin this frame are raycast. A cancelled touch sets
			// _touchWasCancelled and returns, which skips the rest of this frame's touches. The
			// flag stays set on later frames until a touch with fingerId 0 appears, which clears
			// it before its own phase is checked.
			foreach( Touch touch in Input.touches ) {
            // Handle finger movements based on touch phase.
				if(touch.fingerId == 0){
					_touchWasCancelled = false;
				}
				if( touch.phase == TouchPhase.Canceled ) {
					_touchWasCancelled = true;
				}
				if(_touchWasCancelled){
					return;
				}
				
				if( touch.phase == TouchPhase.Began ) {
					Vector3 touchPos = new Vector3( touch.position.x, touch.position.y, 0);
					updateTouchEvent( touchPos );
				}
			}
		}
		
		/// <summary>
		/// Casts a ray from the screen point and uses the first collider hit. hit.textureCoord is
		/// only meaningful on a MeshCollider, so the mask needs one for the sampled pixel to match
		/// the tapped spot.
		/// </summary>
		private void updateTouchEvent(Vector3 pos)
		{			
			RaycastHit hit;			
			
				Ray ray = Camera.main.ScreenPointToRay(pos);
				Physics.Raycast(ray, out hit);
				if(hit.collider != null)
				{
					if(hit.collider.gameObject.name == "_7_pg10_mask")
					{
						Color pixelColor = GetTappedColor ( hit.textureCoord );
						// Transparent pixels mean no action. This includes the Color.clear that
						// GetTappedColor returns when the mask data is missing.
						if ( pixelColor.a == 0 ) {/*no action*/}
						else
						{
							// The sound plays only for a pixel with full red, zero green and blue
							// strictly between 0.493 and 0.495. Blue is checked as a narrow band
							// rather than for equality because the channel is a float.
							if(pixelColor.b > 0.493 && pixelColor.b < 0.495 && pixelColor.g == 0 && pixelColor.r == 1 )
							{
								// Does not restart the sound while it is still playing.
								if( GameObject.Find( "_8_pg10_AudioSource" ).GetComponent<AudioSource>().isPlaying == false)
								{
									GameObject.Find( "_8_pg10_AudioSource" ).GetComponent<AudioSource>().Play();
								}
							}
						}
					}
				}
		}
		
		/// <summary>
		/// Converts a 0–1 texture coordinate to a pixel; for example, (0.5, 0.25) on a 512×256
		/// texture reads pixel (256, 64), and the casts truncate. Returns Color.clear when the mask
		/// has no renderer, material or main texture. GetPixel needs the texture to be readable.
		/// </summary>
		private Color GetTappedColor( Vector2 pixelUV ) {
		 
			 if(mask.renderer == null)
			 {
				Debug.Log("GetTappedColor : mask.renderer is null");
			 	 return Color.clear;
			 }
			 else if(mask.renderer.material == null)
			 {
				Debug.Log("GetTappedColor : mask.renderer.material is null");
			 	 return Color.clear;
			 }
			 else if(mask.renderer.material.mainTexture == null)
			 {
				Debug.Log("GetTappedColor : mask.renderer.material.mainTexture is null");
			 	 return Color.clear;
			 }
		     Texture2D tex = mask.renderer.material.mainTexture as Texture2D;
		     pixelUV.x *= tex.width;
		     pixelUV.y *= tex.height;
		     return tex.GetPixel ( (int)pixelUV.x, (int)pixelUV.y );
		 }		
		
		/// <summary>
		/// Plays only when neither the head nor the mouth is animating. stanleyVOIndex alternates
		/// the take. At 0, the first clip plays frames 160–203 at 24 fps and the index becomes 1.
		/// At 1, the second clip plays frames 203–257 at 36 fps and the index returns to 0.
		/// </summary>
		private void PlayStanleyMouthAnimation()
		{
			if( IsNotPlayingAnim("_2_pg10_stanley_head") &&
				IsNotPlayingAnim("_3_pg10_stanley_mouth") )				
				{
					int speed;int startIndex;int endIndex;
					
					string resName = "crazy_pg10_Stanley_VO_1";
					if(stanleyVOIndex == 1)
					{
						resName = "crazy_pg10_Stanley_VO_2";
						stanleyVOIndex = 0;
				    	startIndex = 203;endIndex = 257;speed = 36;
					}
					else
					{
						stanleyVOIndex = 1;
				    	startIndex = 160;endIndex = 203;speed = 24;   
					}

					// The clip loads asynchronously. The callback captures the speed and frame
					// range chosen above and starts the animations right after the audio, so sound
					// and frames begin together.
					AUAssetLoader.LoadResources (new CoroutineManager (this), PageManager.Instance.ResourceAssetBundleURL, (int)AUAssetLoader.ResourceType.Audio, resName , delegate(UnityEngine.Object val) {			
						GameObject.Find("_3_pg10_stanley_mouth").GetComponent<AudioSource>().clip = val as AudioClip;
						GameObject.Find("_3_pg10_stanley_mouth").GetComponent<AudioSource>().Play();
						
						//start an animation
						_4_pg10_stanley_eyebAnim.StopAndResetAllAnims();
						_4_pg10_stanley_eyebAnim.frameRate = speed;
						_2_pg10_stanley_headAnim.frameRate = speed;
						_3_pg10_stanley_mouthAnim.frameRate = speed;
						
						_4_pg10_stanley_eyebAnim.PlayDefault( AUAnimations.AnimationType.Once , startIndex, endIndex);
						_2_pg10_stanley_headAnim.PlayDefault( AUAnimations.AnimationType.Once , startIndex, endIndex);
						_3_pg10_stanley_mouthAnim.PlayDefault( AUAnimations.AnimationType.Once , startIndex, endIndex);
					});
				}
		}
		/****** AUTouchListener ******/
		//AUTouchListener
		public bool OnLayerTouchBegan(AULayer layer,  AUTouchEvent evt)
		{
			Debug.Log("OnLayerTouchBegan");
			// Matches layers by name, so a tap on either the head or the mouth starts the talk.
			if(layer.name == "_2_pg10_stanley_head" ||
				layer.name == "_3_pg10_stanley_mouth")
			{
				PlayStanleyMouthAnimation();
			}
			return false;
		}
		
		//AUTouchListener
		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		//AUTouchListener
		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		//AUTouchListener
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
		{
		}
		
		/****** AUSceneListener ******/
		//AUSceneListener
		public void OnSceneWillChange(AUScene scene)
		{
			// Cuts the narration so it does not carry on into the next page.
			_text_fx_manager.StopVoice();
		}
		
		//AUSceneListener
		public void OnSceneTransitionEnded(AUScene scene)
		{
			
		}

		//AUSceneListener
		public void OnSceneReadyForChange(AUScene scene)
		{
			
		}
		
		/****** AUSwipeListener ******/
		//AUSwipeListener
		public void OnRightSwipe()
		{
			Debug.Log("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}
		
		//AUSwipeListener
		public void OnLeftSwipe()
		{
			Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}
		
		//AUSwipeListener
		public void OnDownSwipe()
		{
			Debug.Log("call OnDownSwipe");
		}

		//AUSwipeListener
		public void OnUpSwipe()
		{
			Debug.Log("call OnUpSwipe");
		}
		
		/// <summary>
		/// Looks the object up by name on every call.
		/// </summary>
		private bool IsNotPlayingAnim(string name)
		{
			return !GameObject.Find(name).GetComponent<AUAnimations>().isPlayingAnim;
		}
		
		private void PlayDefaultAnimOnce(string name)
		{
			// Plays the object's default animation once, starting at frame 0.
			GameObject.Find(name).GetComponent<AUAnimations>().PlayDefault( AUAnimations.AnimationType.Once , 0 );
		}
		
		
		//AUAnimationsListener
		public void OnAnimationEnded(AUAnimations anim)
		{
			//play the next anim after some random time	
			StartCoroutine(PlayAnimAtRandomTime(anim));
		}
		private IEnumerator PlayAnimAtRandomTime(AUAnimations anim)
		{
			// Waits a whole 4 to 9 seconds and plays only if the animation is idle, so it does not
			// cut into a talk started in the meantime. The eye object plays only frames 132–139;
			// any other animation plays its default.
			float time = UnityEngine.Random.Range(4,10);
        	yield return new WaitForSeconds(time);
			if(anim.isPlayingAnim == false)
			{
				if(anim.name == "_4_pg10_stanley_eyeb")
				{
					anim.PlayDefault( AUAnimations.AnimationType.Once , 132, 139);//play the blink
				}
				else
				{
					anim.PlayDefault();
				}		
			}
		}
		
		private void OnDestroy()
		{
			//clear all references
			_reader_audio_source = null;
			_text_fx_manager = null;
			_coroutine_manager = null;
			
			_4_pg10_stanley_eyeb = null;
			_2_pg10_stanley_head = null;
			_3_pg10_stanley_mouth = null;	
	
			_4_pg10_stanley_eyebAnim = null;
			_2_pg10_stanley_headAnim = null;
			_3_pg10_stanley_mouthAnim = null;

			_hint1 = null;
			_hand1 = null;
			mask = null;
		}
	}
}
