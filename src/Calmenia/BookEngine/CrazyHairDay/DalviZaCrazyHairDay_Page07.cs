using UnityEngine;
using System.Collections;
namespace Calmenia.BookEngine.CrazyHairDay
{
		/// <summary>
		/// Page07 class for the Calmenia Book Engine Crazy Hair Day.
		/// </summary>
	
		public class DalviZaCrazyHairDay_Page07 : MonoBehaviour, AUAnimationsListener, AUSceneListener, AUSwipeListener, AUTouchListener
		{
			///<summary>
			///All requred variables over here are commented
			///</summary>


		private AUAnimations _stanleyWalkAnim; // animation of Stanley, the cat.
		private AUAnimations _stanleyEyeAnim; // eye blinking animation of Stanley, the cat.
		private AULayer _stanleyLayer; //Stanley's AULayer
		public AudioSource _reader_audio_source; // AudioSource for Reader_Audio_Source.
		private AUTextFxManager _text_fx_manager; // handels all the Text files on the page
		private CoroutineManager _coroutine_manager; // control's coroutines	
		private GameObject _hint1; // Cat's tail 
		private GameObject _hand1;//Reader's hand
		private bool _isEligibleToResetTimer; // Determines if the hints can be enabled or can be disabled
		void Awake()//Awake refrences
		{
			// Created in Awake so it exists before Start or any coroutine runs.
			_coroutine_manager =  new CoroutineManager(this); 
		}
		// Use this for initialization		

		void Start ()
		{
			_text_fx_manager = (AUTextFxManager)GameObject.Find("Pg07_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
			AUTextFxWord txtEffect = GameObject.Find("Pg07_Text_In_Effect").GetComponent<AUTextFxWord>();
			var audioFileName = txtEffect.m_textAudioFilename;
			var success = PersonalizationData.Instance.LoadReaderAudio(7, audioFileName, _reader_audio_source, (val) =>
			{
				// The narration is loaded into effect slot 0 and played only when the reader audio
				// has finished loading.
				_text_fx_manager.LoadAudio(0, false, val);
				_text_fx_manager.PlayEffect(0, 0.5f, 1.0f);

			});

			_stanleyWalkAnim = GameObject.Find ("_2_pg07_stanley").GetComponent<AUAnimations> (); 
			_stanleyEyeAnim = GameObject.Find ("_3_pg07_stanley_eyeb").GetComponent<AUAnimations> ();
			_stanleyLayer = GameObject.Find ("_2_pg07_stanley").GetComponent<AULayer> (); 


			//Stanley's blinking eyes at random
			StartCoroutine("startEyeBlinkAtRandom");

			_hint1 = GameObject.Find ("_5_pg07_hint");//Hints tail 
			_hand1 = GameObject.Find("_6_pg07_hand"); //Hand			
			// Zero opacity keeps the hints invisible until GlowSprite fades them in.
			_hint1.GetComponent<AULayer>().opacity = 0.0f;//makes the hitns invisible initially 
			_hand1.GetComponent<AULayer>().opacity = 0.0f;	//makes the hitns invisible initially 
			StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);	
		}

		/// <summary>
		/// Starts one pass of the hint loop. This calls HaltHintsAnimation, which hides the hints
		/// and calls this again, so the hints repeat for as long as the reader stays idle.
		/// </summary>
		private IEnumerator StartHintsAnimation(float sec)
		{yield return new WaitForSeconds(sec);
			//This method is dealing with the hint animation of page 7
			if(PersonalizationData.Instance.IsHintsEnabled)
			{//We are assigning the values serialized for duration , i.e. fade in and fade out duration. 
				_hint1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hint1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				_hand1.GetComponent<GlowSprite>().fadeinDuration = PageManager.Instance.HintsFadeInTime;
				_hand1.GetComponent<GlowSprite>().fadeoutDuration = PageManager.Instance.HintsFadeOutTime;
				//Now we enable the renderer and start the hints animation components.
				_hint1.renderer.enabled = true; 
			_hint1.GetComponent<GlowSprite>().StartAnimation();//Starts the GlowSprite Animation Component.
				_hand1.renderer.enabled = true;
			_hand1.GetComponent<GlowSprite>().StartAnimation();//Starts the GlowSprite Animation Component.

				// Hides the hints after one fade in and fade out of the tail. For example, 1s in
				// plus 1.5s out hides them after 2.5s.
				StartCoroutine("HaltHintsAnimation",
				                   _hint1.GetComponent<GlowSprite>().fadeinDuration + 
				               		_hint1.GetComponent<GlowSprite>().fadeoutDuration);}}

		private void HideHints()
		{
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;

		}

		private IEnumerator HaltHintsAnimation(float sec)
		{yield return new WaitForSeconds(sec);
			HideHints();
			StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);}

		private void DetermineHintsStatus()
		{//Determines whether the hints can be shown to the reader and if so when.
			// Any held key or touch counts as activity. The first frame of activity stops both
			// hint coroutines and hides the hints, and the flag keeps this from repeating every
			// frame.
			if(Input.anyKey)
			{if(!_isEligibleToResetTimer)
				{//Hides teh hints graphics and resets the timer counter.
					// StopCoroutine by name only stops coroutines that were started by the same
					// string name, so the StartCoroutine calls must keep using strings.
					StopCoroutine("StartHintsAnimation");
					StopCoroutine ("HaltHintsAnimation");
					HideHints();
				}
				_isEligibleToResetTimer = true;
			}
			else
			{if(_isEligibleToResetTimer)
				{//Restarts the timer counter for the hints.
					_isEligibleToResetTimer = false;
					StopCoroutine("StartHintsAnimation");
					StopCoroutine ("HaltHintsAnimation");
					StartCoroutine("StartHintsAnimation",PageManager.Instance.IntervalInHintsDisplay);
				}
			}
		}

		/// <summary>
		/// Update is called once per frame.
		/// </summary>
		void Update ()
		{
				DetermineHintsStatus();}
		

		/// <summary>
		/// Starts the cat's walk with its sound and stops the random eye blinking.
		/// </summary>
	
		private void StanleyWalkStart() 
		{
			GameObject.Find ("_2_pg07_stanley").GetComponent<AudioSource>().Play(); // Plays the cat's walking sound

			// Stops listening for touches on the cat so it can't restart the walk, and for eye
			// events so a blink end can't restart the random blinking.
			_stanleyLayer.RemoveListener (this);
			_stanleyEyeAnim.RemoveListener (this);
			_stanleyEyeAnim.StopAndResetAllAnims();
			// Without this, a blink waiting in the coroutine would play frames 10-19 on the eyes
			// in the middle of the walk.
			StopCoroutine("startEyeBlinkAtRandom");
			// The first part of the walk is frames 0-29. OnAnimationEnded then plays the rest and
			// starts the path movement.
			_stanleyWalkAnim.PlayDefault (AUAnimations.AnimationType.Once,0,29);

			
			//Stanley eyes blink for fun
			_stanleyEyeAnim.PlayDefault();
			}


		/// <summary>
		/// Recieves a notification when touch has been recieved
		/// and starts the cat's walk when the cat is touched.
		/// </summary>

		public bool 	OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
		{//Listens for the cat's click on the layer while the script is running
			// Touches on the cat while it is already walking are ignored.
			if (layer == _stanleyLayer)
			{if (!_stanleyWalkAnim.isPlayingAnim) // If the animation of the cat is not running already.	
				{StanleyWalkStart ();}} 
			return false;
		}
		public bool 	OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{return false;}
		public bool 	OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{return false;}
		public void 	OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{	}

		/// <summary>
		/// Executes when there is an animation end.
		/// Restarts the eye blinking or continues the cat's walk along its path.
		/// </summary> 

		public void OnAnimationEnded(AUAnimations anim)
		{
			if(anim == _stanleyEyeAnim)
			{//Listens for the cat's eye blinking animation and repeats it
			// Each finished blink schedules the next one after a new random delay.
			StartCoroutine("startEyeBlinkAtRandom");//Restarts the eye blinking frames 
				// At a random number of seconds
			}
			else if (anim == _stanleyWalkAnim)
			{_stanleyWalkAnim.RemoveListener (this);
			((AUScalarAnimations)_stanleyWalkAnim.gameObject.GetComponent(typeof(AUScalarAnimations))).play (); //When the cat's running animation ends 
			// Continues the walk from frame 30, so frames 0-29 are not shown again.
			_stanleyWalkAnim.PlayDefault (AUAnimations.AnimationType.Once, 30);//Play from frame number thirty tilll the end Specified in GUI
			}
		}

		/// <summary>
		/// Executes when there is an scalar animation end. The scalar animation is the phase in Calmenia Book Engine which moves the game objects along a specified path
		/// The path and the game object have various flags of attributes which need to be specified using the Gui.
		/// </summary>  
		
		public void OnScalarAnimationStopped (GameObject go)
	{

			// The page turns only when the cat has reached the end of its path. The walking sound
			// is stopped first so it doesn't carry over.
			if(go == (_stanleyWalkAnim.gameObject))
			{	
			
				GameObject.Find ("_2_pg07_stanley").GetComponent<AudioSource>().Stop(); // Stops the cat's walking sound
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
			}

					}

		/// <summary>
		/// IEnumerators for eyeblinking frames.
		/// </summary>

	IEnumerator startEyeBlinkAtRandom()
	{//Making the animation start at a random time
		// With integer arguments Random.Range excludes the upper bound, so the wait between blinks
		// is 1, 2 or 3 whole seconds.
		float time = UnityEngine.Random.Range(1,4);
		yield return new WaitForSeconds(time);
		_stanleyEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 10,19); //Plays the eye blinking frames
	}

	//Implementation of Swipe 		
	  public void OnRightSwipe()
	{Debug.Log("call OnRightSwipe");
		DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
	}
		public void OnLeftSwipe()
	{	Debug.Log("call OnLeftSwipe");
		DalviZaCrazyHairDayPageNavigationHelper.NextPage();}
		public void OnDownSwipe(){Debug.Log("call OnDownSwipe");}
		public void OnUpSwipe(){Debug.Log("call OnUpSwipe");}
		
		/// <summary>
		/// Stops the narration so it doesn't keep playing after the page changes.
		/// </summary>
		public void OnSceneWillChange(AUScene scene)
		{_text_fx_manager.StopVoice();}
		public void OnSceneTransitionEnded(AUScene scene)
		{}
		public void OnSceneReadyForChange(AUScene scene)
		{}

		void OnDestroy()
		{
			_stanleyWalkAnim = null;
			_stanleyEyeAnim = null;
			_stanleyLayer = null;

			_reader_audio_source = null;
			_text_fx_manager = null;
			_coroutine_manager = null; // control's coroutines	

			_hint1 = null; // Cat's tail 
			_hand1= null;//Reader's hand
		}
	}
}
