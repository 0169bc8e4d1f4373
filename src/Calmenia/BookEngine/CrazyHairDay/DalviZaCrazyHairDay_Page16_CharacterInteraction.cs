/*
 * Runs one interactive picture-book page. Each frame it finds which of four characters are under a
 * finger by reading a colour-coded mask texture, and loops that character's animation and fades in
 * its music track while the finger stays there. Removing the finger stops the animation and fades
 * the track out. All four tracks share one running count of active characters: the first to start
 * restarts every track together and the last to stop halts them all. Alongside this, a pair of
 * named coroutines cycles glowing hints that user input suspends and resumes, and Stanley plays
 * once when his layer is tapped while his eyebrow replays at random intervals.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.CrazyHairDay
{
  public class DalviZaCrazyHairDay_Page16_CharacterInteraction : MonoBehaviour , AUAnimationsListener , AUTouchListener
	{
		const float FADE_IN_FADE_OUT_TIME = 0.5f;

		/// <summary>
		/// Indexes into _audArray. SetCharacterVolume maps Kid01, Kid02, Kid03 and Winger to slots
		/// 1 to 4 in that order.
		/// </summary>
		enum Music : int
		{
			CHARACTER_1_MUSIC		= 0,
			CHARACTER_2_MUSIC		= 1,			
			CHARACTER_3_MUSIC		= 2,
			CHARACTER_4_MUSIC		= 3,
		};
		
		/// <summary>
		/// Filled in Start by clip name. A slot stays null if no AudioSource on this object has the
		/// matching clip.
		/// </summary>
		AudioSource[] _audArray			= null;
		/// <summary>
		/// Counts characters whose touch-driven animation is running. Update increments it before
		/// starting StartPlayingInstrument and decrements it before StopPlayingInstrument, so both
		/// coroutines read the updated value.
		/// </summary>
		int		_numOfPressedCharacters = 0;
		
		GameObject 	m_maskCharacter_Kid01 		= null;
		GameObject 	m_maskCharacter_Kid02 		= null;
		GameObject 	m_maskCharacter_Kid03 		= null;
		GameObject 	m_maskCharacter_Winger 		= null;

		GameObject	m_kid01						= null;
		GameObject	m_kid02						= null;
		GameObject	m_kid03						= null;
		GameObject	m_winger					= null;
		GameObject _hint2;
		GameObject _hint3;
		GameObject _hint4;
		GameObject _hint5;
		GameObject _hand2;
		GameObject _hand3;
		GameObject _hand4;
		GameObject _hand5;
		
		/// <summary>
		/// True while input is held. This lets DetermineHintsStatus react only on the first frame
		/// of a press and the first frame of a release, not every frame.
		/// </summary>
		bool isEligibleToResetTimer = false;

		GameObject 		_7_pg16_stanley_eyeb_01;
		GameObject 		_6_pg16_stanley_01;
		AUAnimations	m_stanleyAnim;

		int m_kid01_FingerId = -1;
		int m_kid02_FingerId = -1;
		int m_kid03_FingerId = -1;
		int m_winger_FingerId = -1;

		GameObject mask;

		GameObject    _hint1;
		GameObject   _hand1;
		bool		 _isHint1Disabled = false;
		
		/// <summary>
		/// Per-frame results of hit-testing. Update resets them to false before the touch loop sets
		/// them.
		/// </summary>
		bool isWingerTouched = false;
		bool isKid01Touched = false;
		bool isKid02Touched = false;
		bool isKid03Touched = false;
		
		/// <summary>
		/// Every lookup is by scene object name, so a renamed object leaves its field null and
		/// later uses throw.
		/// </summary>
		void Start () 
		{
			_audArray = new AudioSource[4];
			m_maskCharacter_Kid01 		= GameObject.Find("MaskCharacter_Kid01");
			m_maskCharacter_Kid02 		= GameObject.Find("MaskCharacter_Kid02");
			m_maskCharacter_Kid03 		= GameObject.Find("MaskCharacter_Kid03");
			m_maskCharacter_Winger 		= GameObject.Find("MaskCharacter_Winger");			
			
			m_kid01						= GameObject.Find("_5_pg16_kid01_01");
			m_kid02						= GameObject.Find("_4_pg16_kid02_01");
			m_kid03						= GameObject.Find("_3_pg16_kid03_01");
			m_winger					= GameObject.Find("_2_pg16_winger_01");
			mask  						= GameObject.Find("_18_pg16_mask");
			
			_7_pg16_stanley_eyeb_01 	= GameObject.Find("_7_pg16_stanley_eyeb_01");
			_6_pg16_stanley_01 			= GameObject.Find("_6_pg16_stanley_01");
			
			// Starts the eyebrow's random replay cycle, which OnAnimationEnded keeps going
			// afterwards.
			StartCoroutine(PlayAnimAtRandomTime(_7_pg16_stanley_eyeb_01.GetComponent<AUAnimations>()));

			m_stanleyAnim = _6_pg16_stanley_01.GetComponent<AUAnimations>();

			// All tracks begin muted and looping, so StartPlayingInstrument can start them
			// together and raise only one volume.
			AudioSource[] audios = GetComponents<AudioSource>();
			foreach(AudioSource audio in audios) 
			{
				audio.volume = 0.0f;
				audio.loop = true;
				
				if(audio.clip.name == "CHARACTER_1_MUSIC") 
				{
					_audArray[(int)Music.CHARACTER_1_MUSIC] = audio; 
				}
				if(audio.clip.name == "CHARACTER_2_MUSIC") 
				{
					_audArray[(int)Music.CHARACTER_2_MUSIC] = audio; 
				}
				if(audio.clip.name == "CHARACTER_3_MUSIC") 
				{
					_audArray[(int)Music.CHARACTER_3_MUSIC] = audio; 
				}
				if(audio.clip.name == "CHARACTER_4_MUSIC") 
				{
					_audArray[(int)Music.CHARACTER_4_MUSIC] = audio; 
				}
			}

			
			_hint1 							= GameObject.Find("_8_pg16_hint1");
			
			_hand1							= GameObject.Find("_13_pg16_hand1");

			_hint2 							= GameObject.Find("_9_pg16_hint2");
			
			_hint3 							= GameObject.Find("_10_pg16_hint3");

			_hint4 							= GameObject.Find("_11_pg16_hint4");

			_hint5 							= GameObject.Find("_12_pg16_hint5");

			_hand2							= GameObject.Find("_14_pg16_hand2");
			
			_hand3							= GameObject.Find("_15_pg16_hand3");

			_hand4							= GameObject.Find("_16_pg16_hand4");
			
			_hand5							= GameObject.Find("_17_pg16_hand5");

			
			// Hints start fully transparent. StartHintsAnimation later enables their renderers and
			// lets GlowSprite animate them.
			_hint1.GetComponent<AULayer>().opacity						= 0;
			_hand1.GetComponent<AULayer>().opacity						= 0;
			_hint2.GetComponent<AULayer>().opacity						= 0;
			_hint3.GetComponent<AULayer>().opacity						= 0;
			_hint4.GetComponent<AULayer>().opacity						= 0;
			_hint5.GetComponent<AULayer>().opacity						= 0;
			_hand2.GetComponent<AULayer>().opacity						= 0;
			_hand3.GetComponent<AULayer>().opacity						= 0;
			_hand4.GetComponent<AULayer>().opacity						= 0;
			_hand5.GetComponent<AULayer>().opacity						= 0;

			// Started by name so that StopCoroutine("StartHintsAnimation") in DetermineHintsStatus
			// can cancel it.
			StartCoroutine("StartHintsAnimation",PersonalizationData.Instance.InitialHintDelay);
			
		
		}
		
		/// <summary>
		/// Waits, then glows all five hints and one randomly chosen hand. It schedules
		/// HaltHintsAnimation, which calls this coroutine again, giving an endless show/hide cycle.
		/// When hints are disabled the chain ends here until input restarts it.
		/// </summary>
		IEnumerator StartHintsAnimation (float sec) {
			yield return new WaitForSeconds(sec);	
			if(PersonalizationData.Instance.IsHintsEnabled)
			{
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

				_hint2.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand2.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hint3.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint3.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand3.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hint4.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint4.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand4.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hint5.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint5.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand5.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;

				// The list exists only to pick one hand at random.
				System.Collections.Generic.List<GameObject> hands = new System.Collections.Generic.List<GameObject>();
				
				_hint1.renderer.enabled = true;
				_hint1.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand1);
				
				_hint2.renderer.enabled = true;
				_hint2.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand2);
				
				_hint3.renderer.enabled = true;
				_hint3.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand3);
				
				_hint4.renderer.enabled = true;
				_hint4.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand4);

				_hint5.renderer.enabled = true;
				_hint5.GetComponent<GlowSprite>().StartAnimation();
				hands.Add(_hand5);


				// The int overload excludes the upper bound, so index is 0 to 4 and exactly one of
				// the five hands is shown.
				int index = Random.Range(0,hands.Count);
				hands[index].renderer.enabled = true;
				hands[index].GetComponent<GlowSprite>().StartAnimation();
				
				// The hold time equals hint1's fade-in plus fade-out. For example, 1 s plus 1 s
				// hides everything 2 s after the glow starts.
				StartCoroutine("HaltHintsAnimation", _hint1.GetComponent<GlowSprite>().fadeinDuration + _hint1.GetComponent<GlowSprite>().fadeoutDuration);

				hands.Clear();
				hands = null;
			}
		}

		/// <summary>
		/// Hides hints by disabling their renderers. Opacity and GlowSprite state are left as they
		/// are.
		/// </summary>
		void HideHints()
		{
			_hint1.renderer.enabled  					= false;
			_hand1.renderer.enabled  					= false;
			_hint2.renderer.enabled  					= false;
			_hand2.renderer.enabled  					= false;
			_hint3.renderer.enabled  					= false;
			_hand3.renderer.enabled  					= false;
			_hint4.renderer.enabled  					= false;
			_hand4.renderer.enabled  					= false;
			_hint5.renderer.enabled  					= false;
			_hand5.renderer.enabled  					= false;
		}
		
		 IEnumerator HaltHintsAnimation(float sec){
			yield return new WaitForSeconds(sec);
			HideHints();
			// Closes the loop: the next showing begins after the configured interval.
			StartCoroutine("StartHintsAnimation",PageManager.Instance.IntervalInHintsDisplay);
		}
		void RemoveHintsOnObjectClick()
		{
		}
		/// <summary>
		/// On the first frame any key or mouse button is held, it cancels both hint coroutines and
		/// hides the hints. On the first frame after release, it restarts the cycle with the normal
		/// interval.
		/// </summary>
		void DetermineHintsStatus()
		{
			if(Input.anyKey)
	   		{
				if(!isEligibleToResetTimer)
				{
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}
				
				isEligibleToResetTimer = true;
	   		}
	   		else if(isEligibleToResetTimer)
			{
				isEligibleToResetTimer = false;
				StopCoroutine("StartHintsAnimation");
				StopCoroutine("HaltHintsAnimation");
				StartCoroutine("StartHintsAnimation",PageManager.Instance.IntervalInHintsDisplay);
			}
		}

    	/// <summary>
    	/// Hint handling runs first. Touch flags are then rebuilt from scratch, so a character
    	/// counts as held only while some finger is on its region in this frame.
    	/// </summary>
    	void Update()
    	{
			DetermineHintsStatus();

			isWingerTouched = false;
			isKid01Touched = false;
			isKid02Touched = false;
			isKid03Touched = false;
			
			for ( int i = 0; i < Input.touchCount; ++i ) 
			{
        		Touch touch = Input.GetTouch(i);
        			CheckCharactersTouchStatus(touch.position);
    		}

			
			// isPlayingAnim serves as each character's on/off state. A held character starts only
			// once, and a released one stops only once, which keeps _numOfPressedCharacters
			// balanced.
			if(isWingerTouched)
			{
				if(!m_winger.GetComponent<AUAnimations>().isPlayingAnim)
				{
					++_numOfPressedCharacters;
					PlayWingerAnimation();
					StartCoroutine(StartPlayingInstrument("MaskCharacter_Winger"));
				}
			}
			else
			{
				if(m_winger.GetComponent<AUAnimations>().isPlayingAnim)
				{
					--_numOfPressedCharacters;
					StopAnimation(m_winger);
					StartCoroutine(StopPlayingInstrument("MaskCharacter_Winger"));
				}
			}
			
			if(isKid01Touched)
			{
				if(!m_kid01.GetComponent<AUAnimations>().isPlayingAnim)
				{
					++_numOfPressedCharacters; 
					PlayKid01Animation();
					StartCoroutine(StartPlayingInstrument("MaskCharacter_Kid01"));
				}
			}
			else
			{
				if(m_kid01.GetComponent<AUAnimations>().isPlayingAnim)
				{
					--_numOfPressedCharacters; 
					StopAnimation(m_kid01);
					StartCoroutine(StopPlayingInstrument("MaskCharacter_Kid01"));
				}
			}
			
			if(isKid02Touched)
			{
				if(!m_kid02.GetComponent<AUAnimations>().isPlayingAnim)
				{
					++_numOfPressedCharacters;
					PlayKid02Animation();
					StartCoroutine(StartPlayingInstrument("MaskCharacter_Kid02"));
				}
			}
			else
			{
				if(m_kid02.GetComponent<AUAnimations>().isPlayingAnim)
				{
					--_numOfPressedCharacters;
					StopAnimation(m_kid02);
					StartCoroutine(StopPlayingInstrument("MaskCharacter_Kid02"));
				}
			}
			
			if(isKid03Touched)
			{
				if(!m_kid03.GetComponent<AUAnimations>().isPlayingAnim)
				{
					++_numOfPressedCharacters; 
					PlayKid03Animation();
					StartCoroutine(StartPlayingInstrument("MaskCharacter_Kid03"));
				}
			}
			else
			{
				if(m_kid03.GetComponent<AUAnimations>().isPlayingAnim)
				{
					--_numOfPressedCharacters;
					StopAnimation(m_kid03);
					StartCoroutine(StopPlayingInstrument("MaskCharacter_Kid03"));
				}
			}
	}
		
		/// <summary>
		/// The return value of Raycast is ignored. On a miss, hit keeps a null collider and the
		/// name check filters it out. Only hits on the mask object are hit-tested by colour.
		/// </summary>
		void CheckCharactersTouchStatus(Vector2 pos) {
	        Ray ray = Camera.main.ScreenPointToRay(pos);
			RaycastHit hit;
			Physics.Raycast(ray, out hit);
				
	        if (hit.collider != null && hit.collider.gameObject.name == "_18_pg16_mask")
			{
				Color color = GetTappedColor(hit.textureCoord );
				// Transparent mask pixels belong to no character.
				if(color.a == 0.0f)
				{
					return;
				}
				
				// Each character is a flat grey in the mask. All three channels must lie in a band
				// about 0.002 wide, so a colour such as (0.392, 0.392, 0.392, 1) selects Kid03.
				// Blended edge pixels that match no band select nothing.
				if (color.r > 0.489f && color.r < 0.491f
					&& color.g > 0.489f && color.g < 0.491f
					&& color.b > 0.489f && color.b < 0.491f ) {
					isWingerTouched = true;
				}
				else if (color.r > 0.391f && color.r < 0.393f
						 && color.g > 0.391f && color.g < 0.393f
						 && color.b > 0.391f && color.b < 0.393f ) {
					isKid03Touched = true;
				}
				else if (color.r > 0.293f && color.r < 0.295f
						 && color.g > 0.293f && color.g < 0.295f
						 && color.b > 0.293f && color.b < 0.295f ) {
					isKid02Touched = true;
				}
				else if (color.r > 0.195f && color.r < 0.197f
						 && color.g > 0.195f && color.g < 0.197f
						 && color.b > 0.195f && color.b < 0.197f ) {
					isKid01Touched = true;
				}
			}
		}
    	
    	
    	/// <summary>
    	/// hit.textureCoord is filled in by Unity only for MeshCollider hits, and GetPixel needs a
    	/// readable texture. The UV, in the range 0 to 1, is scaled and truncated; for example,
    	/// (0.5, 0.25) on a 1024×512 texture reads pixel (512, 128).
    	/// </summary>
    	Color GetTappedColor(Vector2 pixelUV)
    	{
			if( mask.renderer == null )
			{
				Debug.Log("GetTappedColor : mask.renderer is null");
			}else if( mask.renderer.material == null )
			{
				Debug.Log("GetTappedColor : mask.renderer.material is null");
			}else if( mask.renderer.material.mainTexture == null )
			{
				Debug.Log("GetTappedColor : mask.renderer.material.mainTexture is null");
			}
	        Texture2D tex2d 	= mask.renderer.material.mainTexture as Texture2D;
	        pixelUV.x 			*= tex2d.width;
	        pixelUV.y 			*= tex2d.height;
	        return tex2d.GetPixel((int)pixelUV.x, (int)pixelUV.y);
    	}
    	
   		
		/// <summary>
		/// Starts the default animation looping. A null object is ignored, and a missing
		/// AUAnimations component is logged.
		/// </summary>
		void PlayAnimation(GameObject go)
		{
			if( go )
			{
				AUAnimations animation = go.GetComponent<AUAnimations>();
				if( animation )
				{
					animation.PlayDefault(AUAnimations.AnimationType.Loop, 0, -1);
				}else
				{
					Debug.LogError("AUAnimation component not found");
				}
			}
		}
		
		/// <summary>
		/// Stops and resets every animation on the object. Update relies on this to turn the
		/// character's isPlayingAnim state off.
		/// </summary>
		void StopAnimation(GameObject go)
		{
			if( go )
			{
				AUAnimations animation = go.GetComponent<AUAnimations>();
				if( animation )
				{
					animation.StopAndResetAllAnims();
				}else
				{
					Debug.LogError("AUAnimation component not found");
				}
			}

		}
		
		void PlayKid01Animation()
		{
			RemoveHintsOnObjectClick();
			PlayAnimation(m_kid01);
		}
		
		void PlayKid02Animation()
		{
			RemoveHintsOnObjectClick();
			PlayAnimation(m_kid02);
		}
		
		void PlayKid03Animation()
		{
			RemoveHintsOnObjectClick();
			PlayAnimation(m_kid03);
		}
		
		void PlayWingerAnimation()
		{
			RemoveHintsOnObjectClick();
			PlayAnimation(m_winger);
		}	
		
		/// <summary>
		/// Taps are ignored unless Stanley's frame index is -1. When it is, his body and eyebrow
		/// both play once and his AudioSource sounds.
		/// </summary>
		void StanleyClicked()
		{
			RemoveHintsOnObjectClick();
			if(m_stanleyAnim.currentImageAnimFrameIndex == -1)
			{
				m_stanleyAnim.PlayDefault(AUAnimations.AnimationType.Once, 18);
				_7_pg16_stanley_eyeb_01.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once, 18);
				m_stanleyAnim.gameObject.GetComponent<AudioSource>().Play();
			}
		}
    	
    	/// <summary>
    	/// Reached through AUTouchListener. Only the Stanley layer reacts, and every path returns
    	/// false.
    	/// </summary>
    	public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
    		if( layer.name == "_6_pg16_stanley_01")
			{
				StanleyClicked();
				return false;
			}
			return false;	
		}
    	public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) { return false;  }
    	public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) { return false;	}
    	
		/// <summary>
		/// A cancelled touch is handled the same way as an ended one.
		/// </summary>
		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)	{		OnLayerTouchEnded(layer, evt);	}
		
		/// <summary>
		/// Raises one track from 0.1 to 1.0 in ten steps 0.05 s apart, about half a second in all.
		/// The first step runs at once inside StartCoroutine, so it sees the count Update has just
		/// incremented.
		/// </summary>
		IEnumerator StartPlayingInstrument(string characterName)
		{
			int i = 0;
     		
			for(i=1;i<11;i++)
	     	{
				// When this is the only active character, all four tracks are rewound by Play at
				// zero volume. Tracks added later then stay in step with the first.
				if ( i == 1 && _numOfPressedCharacters == 1 ) {
					_audArray[(int)Music.CHARACTER_1_MUSIC].volume 	= 0.0f;
					_audArray[(int)Music.CHARACTER_2_MUSIC].volume 	= 0.0f;
					_audArray[(int)Music.CHARACTER_3_MUSIC].volume 	= 0.0f;
					_audArray[(int)Music.CHARACTER_4_MUSIC].volume 	= 0.0f;
			     	_audArray[(int)Music.CHARACTER_1_MUSIC].Play();
					_audArray[(int)Music.CHARACTER_2_MUSIC].Play();
					_audArray[(int)Music.CHARACTER_3_MUSIC].Play();
					_audArray[(int)Music.CHARACTER_4_MUSIC].Play();
				}
			
				SetCharacterVolume(characterName, i*0.1f);
				yield return new WaitForSeconds(0.05f);
			}
		}
		
		/// <summary>
		/// Lowers one track from 0.9 to 0 in steps 0.05 s apart. For example, with two characters
		/// held and one released, the count is 1, so only the released character's track goes quiet
		/// while all four keep playing.
		/// </summary>
		IEnumerator StopPlayingInstrument(string characterName)
		{
			int i = 0;
     		
     		
			for(i=9;i>=0;i--)
	     	{
			
				SetCharacterVolume(characterName, i*0.1f);
				yield return new WaitForSeconds(0.05f);
				// A character pressed again during the fade keeps the volume its fade-in sets.
				if(IsCharacterHeld(characterName))
				{
					yield break;
				}
				// After the last step, all tracks stop only when no character remains active.
				if(i == 0)
				{
					if(_numOfPressedCharacters == 0)
					{
						_audArray[(int)Music.CHARACTER_1_MUSIC].Stop(); 
						_audArray[(int)Music.CHARACTER_2_MUSIC].Stop(); 
						_audArray[(int)Music.CHARACTER_3_MUSIC].Stop();
						_audArray[(int)Music.CHARACTER_4_MUSIC].Stop();
					}
					SetCharacterVolume(characterName, 0);
				}
			}
		}
		
		/// <summary>
		/// Maps a character name to its object and reports whether its animation runs. Unknown
		/// names give false.
		/// </summary>
		bool IsCharacterHeld(string characterName)
		{
			GameObject go = null;
			if(characterName == "MaskCharacter_Kid01") go = m_kid01;
			else if(characterName == "MaskCharacter_Kid02") go = m_kid02;
			else if(characterName == "MaskCharacter_Kid03") go = m_kid03;
			else if(characterName == "MaskCharacter_Winger") go = m_winger;
			return go != null && go.GetComponent<AUAnimations>().isPlayingAnim;
		}
		
		/// <summary>
		/// Names outside the four listed leave all volumes unchanged.
		/// </summary>
		void SetCharacterVolume(string characterName, float volume)
		{
			if(characterName == "MaskCharacter_Kid01")
	  		{
	  			_audArray[(int)Music.CHARACTER_1_MUSIC].volume = volume;
	  		}
	  		else if(characterName == "MaskCharacter_Kid02")
	  		{
	  			_audArray[(int)Music.CHARACTER_2_MUSIC].volume = volume;
	  		}
	  		else if(characterName == "MaskCharacter_Kid03")
	  		{
	  			_audArray[(int)Music.CHARACTER_3_MUSIC].volume = volume;
	  		}
	  		else if(characterName == "MaskCharacter_Winger")
	  		{
	  			_audArray[(int)Music.CHARACTER_4_MUSIC].volume = volume;
	  		}
		}
		
		/// <summary>
		/// Reached through AUAnimationsListener. It queues another random replay for whichever
		/// animation reported its end.
		/// </summary>
		public void OnAnimationEnded(AUAnimations anim) {
			
			StartCoroutine(PlayAnimAtRandomTime(anim));
		}
		
		IEnumerator PlayAnimAtRandomTime(AUAnimations anim)
		{
			// With int arguments the upper bound is excluded, so the wait is 2, 3 or 4 seconds.
			float time = Random.Range(2, 5);
			yield return new WaitForSeconds(time);
			// Skips the replay if the animation was started by other means during the wait.
			if(!anim.isPlayingAnim)
			{
				anim.PlayDefault(AUAnimations.AnimationType.Once, 5, 13);
			}
		}
		
		/// <summary>
		/// Drops the references this component held once it is destroyed.
		/// </summary>
		void OnDestroy(){

			for(int i=0; i < _audArray.Length; i++)
			{
				_audArray[i]=null;
			}
			_audArray=null;

			m_maskCharacter_Kid01		= null;
			m_maskCharacter_Kid02 		= null;
			m_maskCharacter_Kid03 		= null;
			m_maskCharacter_Winger 		= null;

			m_kid01						= null;
			m_kid02						= null;
			m_kid03						= null;
			m_winger					= null;
			_hint2						= null;
			_hint3						= null;
			_hint4						= null;
			_hint5						= null;
			_hand2						= null;
			_hand3						= null;
			_hand4 						= null;
			_hand5 						= null;
			
			m_stanleyAnim 				= null;
			_7_pg16_stanley_eyeb_01 	= null;
			_6_pg16_stanley_01 			= null;

			_hint1						= null;
			_hand1						= null;
		}
	}

}
