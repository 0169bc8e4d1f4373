/*
 * Runs one interactive picture-book page on which tapping or dragging over characters cycles their
 * hair styles, tapping one character's body plays his animation, and glowing hints show up when
 * the reader is idle. Start finds every scene object by name, starts the narration, and asks the
 * asset loader to fetch one position file per character, which textParser turns into a list of
 * hair entries. Update passes touches to two raycast handlers. These read a colour from a hidden
 * mask texture under the finger to tell which character was hit, then call setImagePattern with
 * that character's next entry. Hint display runs as a pair of string-named coroutines that restart
 * each other, and DetermineHintsStatus stops and restarts them around user input. The optional
 * face overlay and the twenty-second hair set depend on a morphed image file in the user data
 * folder.
 */
using UnityEngine;
using System.Collections;

using System;
using System.Collections.Generic;

using System.IO;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/// <summary>
	/// Besides Unity callbacks, the class implements the book engine's listener interfaces: swipes
	/// turn pages, the plus button opens the face-morphing scene, and ended animations schedule the
	/// next blink; the layer-touch callbacks all return false and do nothing.
	/// </summary>
	public class DalviZaCrazyHairDay_Page23 : MonoBehaviour, AUAnimationsListener, AUButtonListener, AUSceneListener,AUSwipeListener,AUTouchListener
	{
		/// <summary>
		/// Narration source handed to PersonalizationData.LoadReaderAudio in Start; it is assigned
		/// from outside, in the scene or inspector, since nothing here sets it.
		/// </summary>
		public AudioSource _reader_audio_source;
		
		/// <summary>
		/// Text-effect manager that receives the narration clip once it loads and is told to stop
		/// the voice when the scene is about to change.
		/// </summary>
		AUTextFxManager _text_fx_manager;
		
		/// <summary>
		/// Blink animations for the twenty numbered kids. Each one is started by startAnimAtRandom
		/// in Start and restarted from OnAnimationEnded, so each keeps blinking as long as the page
		/// is alive.
		/// </summary>
		AUAnimations _kid1EyeAnim;
		AUAnimations _kid2EyeAnim;
		AUAnimations _kid3EyeAnim;
		AUAnimations _kid4EyeAnim;
		AUAnimations _kid5EyeAnim;
		AUAnimations _kid6EyeAnim;
		AUAnimations _kid7EyeAnim;
		AUAnimations _kid8EyeAnim;
		AUAnimations _kid9EyeAnim;
		AUAnimations _kid10EyeAnim;
		AUAnimations _kid11EyeAnim;
		AUAnimations _kid12EyeAnim;
		AUAnimations _kid13EyeAnim;
		AUAnimations _kid14EyeAnim;
		AUAnimations _kid15EyeAnim;
		AUAnimations _kid16EyeAnim;
		AUAnimations _kid17EyeAnim;
		AUAnimations _kid18EyeAnim;
		AUAnimations _kid19EyeAnim;
		AUAnimations _kid20EyeAnim;
		
		/// <summary>
		/// Stanley's eye animation also has a special case: its random blink plays a fixed frame
		/// range, and StartStanleyAnimation keeps it in step with the body.
		/// </summary>
		AUAnimations _wingerEyeAnim;
		AUAnimations _stanleyEyeAnim;
		
		/// <summary>
		/// Stanley's body animation, the one animation that OnAnimationEnded does not reschedule,
		/// so it plays only when a tap on his body triggers it.
		/// </summary>
		AUAnimations _stanleyAnim;
		
		/// <summary>
		/// Each character has a front and a back hair sprite. setImagePattern always sets the front
		/// one and shows or hides the back one depending on whether the current entry has a back
		/// image.
		/// </summary>
		GameObject wingerFrontHair;
		GameObject wingerBackHair;
		
		GameObject kid1FrontHair;
		GameObject kid1BackHair;
		
		GameObject kid2FrontHair;
		GameObject kid2BackHair;
		
		GameObject kid3FrontHair;
		GameObject kid3BackHair;
		
		GameObject kid4FrontHair;
		GameObject kid4BackHair;
		
		GameObject kid5FrontHair;
		GameObject kid5BackHair;
		
		GameObject kid6FrontHair;
		GameObject kid6BackHair;
		
		GameObject kid7FrontHair;
		GameObject kid7BackHair;
		
		GameObject kid8FrontHair;
		GameObject kid8BackHair;
		
		GameObject kid9FrontHair;
		GameObject kid9BackHair;
		
		GameObject kid10FrontHair;
		GameObject kid10BackHair;
		
		GameObject kid11FrontHair;
		GameObject kid11BackHair;
		
		GameObject kid12FrontHair;
		GameObject kid12BackHair;
		
		GameObject kid13FrontHair;
		GameObject kid13BackHair;
		
		GameObject kid14FrontHair;
		GameObject kid14BackHair;
		
		GameObject kid15FrontHair;
		GameObject kid15BackHair;
		
		GameObject kid16FrontHair;
		GameObject kid16BackHair;
		
		GameObject kid17FrontHair;
		GameObject kid17BackHair;
		
		GameObject kid18FrontHair;
		GameObject kid18BackHair;
		
		GameObject kid19FrontHair;
		GameObject kid19BackHair;
		
		GameObject kid20FrontHair;
		GameObject kid20BackHair;
		
		/// <summary>
		/// The twenty-second set of hair objects is numbered 22, not 21, but it uses slot 21 of
		/// m_lastHairUpdate and starts with index 21; it responds only when _isKidEnabled is true.
		/// </summary>
		GameObject kid22FrontHair;
		GameObject kid22BackHair;
		
		/// <summary>
		/// Object that displays the morphed face image. LoadTexture turns on its renderer only
		/// after the file has loaded successfully.
		/// </summary>
		GameObject FaceOverlay;
		/// <summary>
		/// Hit-test mask: a collider whose main texture is sampled at the hit UV. Each character
		/// owns a distinct colour in it, and a fully transparent pixel means nothing was hit.
		/// </summary>
		GameObject mask;
		
		/// <summary>
		/// Button compared by reference in OnButtonUp to decide whether to play its sound and
		/// switch to the face-morphing scene.
		/// </summary>
		AUButton _plusButton;
		
		/// <summary>
		/// Six glowing hint sprites. Start sets them all invisible, and StartHintsAnimation fades
		/// them all in together.
		/// </summary>
		GameObject _hint1;
		GameObject _hint2;
		GameObject _hint3;
		GameObject _hint4;
		GameObject _hint5;
		GameObject _hint6;
		
		/// <summary>
		/// Six hand sprites matching the hints. Only one, picked at random, is shown per hint
		/// cycle, and only its fade-out duration is configured.
		/// </summary>
		GameObject _hand1;
		GameObject _hand2;
		GameObject _hand3;
		GameObject _hand4;
		GameObject _hand5;
		GameObject _hand6;
		
		/// <summary>
		/// Edge detector for DetermineHintsStatus: true while input was held on the previous frame,
		/// so hints are cancelled once on press and rescheduled once on release, not every frame.
		/// </summary>
		private bool isEligibleToResetTimer;
		
		/// <summary>
		/// One parsed line of a position file: a front hair image with its position, scale and
		/// rotation, and an optional back image with its own. BackImage stays null when the line
		/// has only seven fields, which tells setImagePattern to hide the back sprite.
		/// </summary>
		struct DataType 
		{
			public string FrontImage;
			public Vector3 PosFrontImage;
			public Vector2 ScaleFrontImage;
			public float RotationFrontImage;
			
			public string BackImage;
			public Vector3 PosBackImage;
			public Vector2 ScaleBackImage;
			public float RotationBackImage;
		};
		
		/// <summary>
		/// Set in Start only when the morphed image file exists. MouseButtonPressed ignores taps on
		/// the twenty-second kid's colour while it is false.
		/// </summary>
		bool _isKidEnabled = false;
		/// <summary>
		/// Persists across frames: once a touch reports Canceled, Update skips touches until one
		/// with fingerId 0 clears the flag again.
		/// </summary>
		bool _touchWasCancelled = false;

		/// <summary>
		/// Coroutine helper owned by this behaviour and passed to every AUAssetLoader.LoadResources
		/// call. It is created in Awake so it exists before Start uses it.
		/// </summary>
		CoroutineManager _coroutine_manager;
		/// <summary>
		/// Resource names of the position files, one per character, requested from the resource
		/// asset bundle in Start.
		/// </summary>
		string positionDataWinger = "pg23_PositionDataWinger";
		string positionDataKid1 = "pg23_PositionDataKid1";
		string positionDataKid2 = "pg23_PositionDataKid2";
		string positionDataKid3 = "pg23_PositionDataKid3";
		string positionDataKid4 = "pg23_PositionDataKid4";
		string positionDataKid5 = "pg23_PositionDataKid5";
		string positionDataKid6 = "pg23_PositionDataKid6";
		string positionDataKid7 = "pg23_PositionDataKid7";
		string positionDataKid8 = "pg23_PositionDataKid8";
		string positionDataKid9 = "pg23_PositionDataKid9";
		string positionDataKid10 = "pg23_PositionDataKid10";
		string positionDataKid11 = "pg23_PositionDataKid11";
		string positionDataKid12 = "pg23_PositionDataKid12";
		string positionDataKid13 = "pg23_PositionDataKid13";
		string positionDataKid14 = "pg23_PositionDataKid14";
		string positionDataKid15 = "pg23_PositionDataKid15";
		string positionDataKid16 = "pg23_PositionDataKid16";
		string positionDataKid17 = "pg23_PositionDataKid17";
		string positionDataKid18 = "pg23_PositionDataKid18";
		string positionDataKid19 = "pg23_PositionDataKid19";
		string positionDataKid20 = "pg23_PositionDataKid20";
		string positionDataKid22 = "pg23_PositionDataKid22";
	 	 
		/// <summary>
		/// Parsed hair entries per character. They stay null until the matching asset-loader
		/// callback runs, and the tap handlers read Count on them without a null check, so a hit
		/// must come after loading.
		/// </summary>
		List<DataType> wingerData;
		List<DataType>  Kid1Data;
		List<DataType>  Kid2Data;
		List<DataType>  Kid3Data;
		List<DataType>  Kid4Data;
		List<DataType>  Kid5Data;
		List<DataType>  Kid6Data;
		List<DataType>  Kid7Data;
		List<DataType>  Kid8Data;
		List<DataType>  Kid9Data;
		List<DataType>  Kid10Data;
		List<DataType>  Kid11Data;
		List<DataType>  Kid12Data;
		List<DataType>  Kid13Data;
		List<DataType>  Kid14Data;
		List<DataType>  Kid15Data;
		List<DataType>  Kid16Data;
		List<DataType>  Kid17Data;
		List<DataType>  Kid18Data;
		List<DataType>  Kid19Data;
		List<DataType>  Kid20Data;
		List<DataType>  Kid22Data;
		
		/// <summary>
		/// Current entry index for each character. Each tap increments it before use and wraps it
		/// to 0 once it reaches the list's Count.
		/// </summary>
		int _currentIndexWinger;
		/// <summary>
		/// Texture created by LoadTexture for the face overlay and destroyed in OnDestroy.
		/// </summary>
		Texture2D _overlay_texture;
		/// <summary>
		/// Last hair-change time per character in real seconds: slot 0 is the winger, slots 1 to 20
		/// the numbered kids, slot 21 the twenty-second kid. A change is allowed only when more
		/// than 0.1 s has passed since the slot's last value.
		/// </summary>
		float[] m_lastHairUpdate = new float[22];
		bool _touchEnabled = true;
		
		/// <summary>
		/// The numbered kids start at their own number rather than 0, so the first tap on kid 1
		/// shows entry 2. For example, with five entries kid 1 shows 2, 3, 4, then wraps to 0, then
		/// 1.
		/// </summary>
		int _currentIndexkid1 = 1;
		int _currentIndexkid2 = 2;
		int _currentIndexkid3 = 3;
		int _currentIndexkid4 = 4;
		int _currentIndexkid5 = 5;
		int _currentIndexkid6 = 6;
		int _currentIndexkid7 = 7;
		int _currentIndexkid8 = 8;
		int _currentIndexkid9 = 9;
		int _currentIndexkid10 = 10;
		int _currentIndexkid11 = 11;
		int _currentIndexkid12 = 12;
		int _currentIndexkid13 = 13;
		int _currentIndexkid14 = 14;
		int _currentIndexkid15 = 15;
		int _currentIndexkid16 = 16;
		int _currentIndexkid17 = 17;
		int _currentIndexkid18 = 18;
		int _currentIndexkid19 = 19;
		int _currentIndexkid20 = 20;
		int _currentIndexkid22 = 21;

		/// <summary>
		/// Creates the coroutine manager here and not in Start, so it already exists when Start
		/// hands it to the asset loader.
		/// </summary>
		void Awake()
		{
			_coroutine_manager = new CoroutineManager( this );
		}
	
		// Use this for initialization
		void Start () 
		{
			// Sets every throttle slot to the start time, so no hair can change during the first
			// 0.1 s after the page starts.
			for (int i = 0; i < m_lastHairUpdate.Length; i++) {
				m_lastHairUpdate[i] = Time.realtimeSinceStartup;
			}
			
			FaceOverlay=GameObject.Find("pg23_FaceOverlay");
			
			// The morphed image is looked up in the user data folder. Its presence alone decides
			// whether the overlay is loaded and the twenty-second kid becomes tappable.
			String filename=PageManager.Instance.userDataDir+"/morphed_image.png";
			
			// The kid is enabled as soon as the file exists, before the texture has actually
			// loaded, so taps on that colour work even if loading later fails.
			if (File.Exists(filename))
			{
				_isKidEnabled=true;
				
				// _overlay_texture is passed in while still unassigned; LoadTexture creates the
				// real texture itself and stores it back in the field.
				StartCoroutine(LoadTexture (filename, _overlay_texture, FaceOverlay));
				
			}
			
			// Both lookups expect these exact object names in the scene. GameObject.Find returns
			// null for a missing name, and the following GetComponent call would then throw.
			_text_fx_manager = (AUTextFxManager)GameObject.Find("Pg23_DalviZaCrazyHairDayTextFxWord_Manager").GetComponent(typeof(AUTextFxManager));
			AUTextFxWord words_obj = GameObject.Find("Pg23_Text_In_Effect").GetComponent<AUTextFxWord>();
			string strAudioFilename = words_obj.m_textAudioFilename;
			// LoadReaderAudio receives the page number 23 and the audio file named on the
			// text-effect object. The callback gets the loaded value, hands it to the text-effect
			// manager as clip 0 and plays effect 0. The returned bool is stored but not read.
			bool myBool = PersonalizationData.Instance.LoadReaderAudio( 23, strAudioFilename , _reader_audio_source, val =>
			{
				_text_fx_manager.LoadAudio (0, false, val);
				_text_fx_manager.PlayEffect (0, 0.5f, 1.0f);
			} );
			
			
			//[[**]] Start positiondata

			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataWinger, 
			                                     (val) => {

				TextAsset data = (TextAsset)val;
				// Each loader callback casts the loaded object to TextAsset and replaces the
				// character's list with the parsed lines. The twenty-two requests follow the same
				// pattern and can finish in any order.
				wingerData = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid1, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid1Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid2, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid2Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid3, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid3Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid4, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid4Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid5, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid5Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid6, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid6Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid7, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid7Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid8, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid8Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid9, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid9Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid10, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid10Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid11, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid11Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
			                                     positionDataKid12, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid12Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
		 	                                     positionDataKid13, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid13Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
		 	                                     positionDataKid14, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid14Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
		 	                                     positionDataKid15, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid15Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
		 	                                     positionDataKid16, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid16Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
		 	                                     positionDataKid17, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid17Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
		 	                                     positionDataKid18, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid18Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
		 	                                     positionDataKid19, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid19Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
		 	                                     positionDataKid20, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid20Data = textParser(data.text); 
			});
			AUAssetLoader.LoadResources(_coroutine_manager, 
			                                     PageManager.Instance.ResourceAssetBundleURL, 
			                                     1, 
		 	                                     positionDataKid22, 
			                                     (val) => {
				TextAsset data = (TextAsset)val;
				Kid22Data = textParser(data.text); 
			});
	
			//[[**]] End positiondata
		
			_kid1EyeAnim = GameObject.Find("_3_pg23_kid1_eyeb").GetComponent<AUAnimations>();
			// Each eye animation is found on an object named by its scene number and character.
			// Renaming objects in the scene requires matching edits here.
			_kid2EyeAnim = GameObject.Find("_5_pg23_kid2_eyeb").GetComponent<AUAnimations>();
			_kid3EyeAnim = GameObject.Find("_7_pg23_kid3_eyeb").GetComponent<AUAnimations>();
			_kid4EyeAnim = GameObject.Find("_9_pg23_kid4_eyeb").GetComponent<AUAnimations>();
			_kid5EyeAnim = GameObject.Find("_11_pg23_kid5_eyeb").GetComponent<AUAnimations>();
			_kid6EyeAnim = GameObject.Find("_13_pg23_kid6_eyeb").GetComponent<AUAnimations>();
			_kid7EyeAnim = GameObject.Find("_15_pg23_kid7_eyeb").GetComponent<AUAnimations>();
			_kid8EyeAnim = GameObject.Find("_17_pg23_kid8_eyeb").GetComponent<AUAnimations>();
			_kid9EyeAnim = GameObject.Find("_19_pg23_kid9_eyeb").GetComponent<AUAnimations>();
			_kid10EyeAnim = GameObject.Find("_21_pg23_kid10_eyeb").GetComponent<AUAnimations>();
			_kid11EyeAnim = GameObject.Find("_23_pg23_kid11_eyeb").GetComponent<AUAnimations>();
			_kid12EyeAnim = GameObject.Find("_25_pg23_kid12_eyeb").GetComponent<AUAnimations>();
			_kid13EyeAnim = GameObject.Find("_27_pg23_kid13_eyeb").GetComponent<AUAnimations>();
			_kid14EyeAnim = GameObject.Find("_29_pg23_kid14_eyeb").GetComponent<AUAnimations>();
			_kid15EyeAnim = GameObject.Find("_31_pg23_kid15_eyeb").GetComponent<AUAnimations>();
			_kid16EyeAnim = GameObject.Find("_33_pg23_kid16_eyeb").GetComponent<AUAnimations>();
			_kid17EyeAnim = GameObject.Find("_35_pg23_kid17_eyeb").GetComponent<AUAnimations>();
			_kid18EyeAnim = GameObject.Find("_38_pg23_kid18_eyeb").GetComponent<AUAnimations>();
			_kid19EyeAnim = GameObject.Find("_40_pg23_kid19_eyeb").GetComponent<AUAnimations>();
			_kid20EyeAnim = GameObject.Find("_42_pg23_kid20_eyeb").GetComponent<AUAnimations>();
			
			_wingerEyeAnim = GameObject.Find("_44_pg23_winger_eyeb").GetComponent<AUAnimations>();
			_stanleyEyeAnim = GameObject.Find("_46_pg23_stanely_eyeb").GetComponent<AUAnimations>();
			
			// Body animation started by taps on Stanley's mask colour in MouseDownButtonPressed.
			_stanleyAnim = GameObject.Find("_45_pg23_stanely_body").GetComponent<AUAnimations>();
			
			_plusButton = GameObject.Find("_47_pg23_plus").GetComponent<AUButton>();
			
			// The mask must have a renderer whose main texture is a readable Texture2D, because
			// GetTappedColor reads pixels from it.
			mask = GameObject.Find("_48_pg23_characterMasks");
			
			// Hair objects are found by name in pairs: Hair1 is treated as the front sprite and
			// Hair2 as the back sprite in every setImagePattern call.
			wingerFrontHair= GameObject.Find("_43_pg23_winger_Hair1");
			wingerBackHair = GameObject.Find("_43_pg23_winger_Hair2");
			
			kid1FrontHair = GameObject.Find("_2_pg23_kid1_Hair1");
			kid1BackHair = GameObject.Find("_2_pg23_kid1_Hair2");
			
			kid2FrontHair = GameObject.Find("_4_pg23_kid2_Hair1");
			kid2BackHair = GameObject.Find("_4_pg23_kid2_Hair2");
			
			kid3FrontHair = GameObject.Find("_6_pg23_kid3_Hair1");
			kid3BackHair = GameObject.Find("_6_pg23_kid3_Hair2");
			
			kid4FrontHair = GameObject.Find("_8_pg23_kid4_Hair1");
			kid4BackHair = GameObject.Find("_8_pg23_kid4_Hair2");
			
			kid5FrontHair = GameObject.Find("_10_pg23_kid5_Hair1");
			kid5BackHair = GameObject.Find("_10_pg23_kid5_Hair2");
			
			kid6FrontHair = GameObject.Find("_12_pg23_kid6_Hair1");
			kid6BackHair = GameObject.Find("_12_pg23_kid6_Hair2");
			
			kid7FrontHair = GameObject.Find("_14_pg23_kid7_Hair1");
			kid7BackHair = GameObject.Find("_14_pg23_kid7_Hair2");
			
			kid8FrontHair = GameObject.Find("_16_pg23_kid8_Hair1");
			kid8BackHair = GameObject.Find("_16_pg23_kid8_Hair2");
			
			kid9FrontHair = GameObject.Find("_18_pg23_kid9_Hair1");
			kid9BackHair = GameObject.Find("_18_pg23_kid9_Hair2");
			
			kid10FrontHair = GameObject.Find("_20_pg23_kid10_Hair1");
			kid10BackHair = GameObject.Find("_20_pg23_kid10_Hair2");
			
			kid11FrontHair = GameObject.Find("_22_pg23_kid11_Hair1");
			kid11BackHair = GameObject.Find("_22_pg23_kid11_Hair2");
			
			kid12FrontHair = GameObject.Find("_24_pg23_kid12_Hair1");
			kid12BackHair = GameObject.Find("_24_pg23_kid12_Hair2");
			
			kid13FrontHair = GameObject.Find("_26_pg23_kid13_Hair1");
			kid13BackHair = GameObject.Find("_26_pg23_kid13_Hair2");
			
			kid14FrontHair = GameObject.Find("_28_pg23_kid14_Hair1");
			kid14BackHair = GameObject.Find("_28_pg23_kid14_Hair2");
			
			kid15FrontHair = GameObject.Find("_30_pg23_kid15_Hair1");
			kid15BackHair = GameObject.Find("_30_pg23_kid15_Hair2");
			
			kid16FrontHair = GameObject.Find("_32_pg23_kid16_Hair1");
			kid16BackHair = GameObject.Find("_32_pg23_kid16_Hair2");
			
			kid17FrontHair = GameObject.Find("_34_pg23_kid17_Hair1");
			kid17BackHair = GameObject.Find("_34_pg23_kid17_Hair2");
			
			kid18FrontHair = GameObject.Find("_37_pg23_kid18_Hair1");
			kid18BackHair = GameObject.Find("_37_pg23_kid18_Hair2");
			
			kid19FrontHair = GameObject.Find("_39_pg23_kid19_Hair1");
			kid19BackHair = GameObject.Find("_39_pg23_kid19_Hair2");
			
			kid20FrontHair = GameObject.Find("_41_pg23_kid20_Hair1");
			kid20BackHair = GameObject.Find("_41_pg23_kid20_Hair2");
			
			kid22FrontHair = GameObject.Find("_36_pg23_kid22_Hair1");
			kid22BackHair  = GameObject.Find("_36_pg23_kid22_Hair2");
			
			// Starts one random-delay blink per eye animation. After the first blink,
			// OnAnimationEnded keeps each loop going.
			StartCoroutine(startAnimAtRandom(_kid1EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid2EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid3EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid4EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid5EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid6EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid7EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid8EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid9EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid10EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid11EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid12EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid13EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid14EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid15EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid16EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid17EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid18EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid19EyeAnim));
			StartCoroutine(startAnimAtRandom(_kid20EyeAnim));
			StartCoroutine(startAnimAtRandom(_wingerEyeAnim));
			StartCoroutine(startAnimAtRandom(_stanleyEyeAnim));
			
			//hints
			_hint1 = GameObject.Find("_49_pg23_hint1");
			_hand1 = GameObject.Find("_50_pg23_hand1");
			_hint2 = GameObject.Find("_51_pg23_hint2");
			_hand2 = GameObject.Find("_52_pg23_hand2");
			_hint3 = GameObject.Find("_53_pg23_hint3");
			_hand3 = GameObject.Find("_54_pg23_hand3");
			_hint4 = GameObject.Find("_55_pg23_hint4");
			_hand4 = GameObject.Find("_56_pg23_hand4");
			_hint5 = GameObject.Find("_57_pg23_hint5");
			_hand5 = GameObject.Find("_58_pg23_hand5");
			_hint6 = GameObject.Find("_59_pg23_hint6");
			_hand6 = GameObject.Find("_60_pg23_hand6");
			
			// Hints and hands begin fully transparent through their layer opacity. Visibility is
			// later switched with renderer.enabled by the hint coroutines.
			_hint1.GetComponent<AULayer>().opacity = 0;
			_hint2.GetComponent<AULayer>().opacity = 0;
			_hint3.GetComponent<AULayer>().opacity = 0;
			_hint4.GetComponent<AULayer>().opacity = 0;
			_hint5.GetComponent<AULayer>().opacity = 0;
			_hint6.GetComponent<AULayer>().opacity = 0;
			
			_hand1.GetComponent<AULayer>().opacity = 0;
			_hand2.GetComponent<AULayer>().opacity = 0;
			_hand3.GetComponent<AULayer>().opacity = 0;
			_hand4.GetComponent<AULayer>().opacity = 0;
			_hand5.GetComponent<AULayer>().opacity = 0;
			_hand6.GetComponent<AULayer>().opacity = 0;
			
			// Started by name, not through an IEnumerator, so the
			// StopCoroutine("StartHintsAnimation") calls in DetermineHintsStatus can stop it.
			StartCoroutine("StartHintsAnimation", PersonalizationData.Instance.InitialHintDelay);
		}
		
		/// <summary>
		/// Waits sec seconds. If hints are enabled, it copies the page manager's fade times to
		/// every hint and hand, shows all six hints, shows one random hand, and schedules
		/// HaltHintsAnimation. When hints are disabled it ends without rescheduling, so hints stay
		/// off until input is released again.
		/// </summary>
		IEnumerator StartHintsAnimation(float sec)
		{
			yield return new WaitForSeconds (sec);
			
			if(PersonalizationData.Instance.IsHintsEnabled)
			{
			// Durations are copied again on every cycle, so changes to the page manager's values
			// apply from the next cycle on.
			_hint1.GetComponent<GlowSprite>().fadeinDuration=PageManager.Instance.HintsFadeInTime;
			_hint1.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hand1.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hint2.GetComponent<GlowSprite>().fadeinDuration=PageManager.Instance.HintsFadeInTime;
			_hint2.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hand2.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hint3.GetComponent<GlowSprite>().fadeinDuration=PageManager.Instance.HintsFadeInTime;
			_hint3.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hand3.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hint4.GetComponent<GlowSprite>().fadeinDuration=PageManager.Instance.HintsFadeInTime;
			_hint4.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hand4.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hint5.GetComponent<GlowSprite>().fadeinDuration=PageManager.Instance.HintsFadeInTime;
			_hint5.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hand5.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hint6.GetComponent<GlowSprite>().fadeinDuration=PageManager.Instance.HintsFadeInTime;
			_hint6.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			_hand6.GetComponent<GlowSprite>().fadeoutDuration=PageManager.Instance.HintsFadeOutTime;
			
			// Collects the hands so that one can be picked at random after all hints are running.
			List<GameObject> hands = new List<GameObject>();
			
			_hint1.renderer.enabled=true;
			_hint1.GetComponent<GlowSprite>().StartAnimation();
			hands.Add(_hand1);
			
			_hint2.renderer.enabled=true;
			_hint2.GetComponent<GlowSprite>().StartAnimation();
			hands.Add(_hand2);
			
			_hint3.renderer.enabled=true;
			_hint3.GetComponent<GlowSprite>().StartAnimation();
			hands.Add(_hand3);
			
			_hint4.renderer.enabled=true;
			_hint4.GetComponent<GlowSprite>().StartAnimation();
			hands.Add(_hand4);
			
			_hint5.renderer.enabled=true;
			_hint5.GetComponent<GlowSprite>().StartAnimation();
			hands.Add(_hand5);
			
			_hint6.renderer.enabled=true;
			_hint6.GetComponent<GlowSprite>().StartAnimation();
			hands.Add(_hand6);
			
			// The integer Random.Range excludes its upper bound, so with six hands the index is 0
			// through 5 and any of the six can be chosen.
			int index = UnityEngine.Random.Range(0,hands.Count);
			hands[index].renderer.enabled=true;
			hands[index].GetComponent<GlowSprite>().StartAnimation();
			
			// The halt delay is hint 1's fade-in plus fade-out time, for example 1.0 + 1.5 = 2.5
			// s; all hints share the same values copied above. It is started by name so that input
			// can stop it.
			StartCoroutine("HaltHintsAnimation", _hint1.GetComponent<GlowSprite>().fadeinDuration+_hint1.GetComponent<GlowSprite>().fadeoutDuration);
			// The list only held references for the random pick and is cleared once the chosen
			// hand has started.
			hands.Clear ();
			hands=null;
			}
		}
		
		/// <summary>
		/// Hides every hint and hand by turning off their renderers; their opacity and glow state
		/// are left unchanged.
		/// </summary>
		private void HideHints()
		{
			_hint1.renderer.enabled = false;
			_hand1.renderer.enabled = false;
			_hint2.renderer.enabled = false;
			_hand2.renderer.enabled = false;
			_hint3.renderer.enabled = false;
			_hand3.renderer.enabled = false;
			_hint4.renderer.enabled = false;
			_hand4.renderer.enabled = false;
			_hint5.renderer.enabled = false;
			_hand5.renderer.enabled = false;
			_hint6.renderer.enabled = false;
			_hand6.renderer.enabled = false;
		}
		
		/// <summary>
		/// Second half of the hint loop: after the display time it hides everything and schedules
		/// the next StartHintsAnimation with the page manager's interval, so hints repeat for as
		/// long as no input interrupts them.
		/// </summary>
		IEnumerator HaltHintsAnimation(float sec)
		{
			yield return new WaitForSeconds (sec);
			HideHints();
			StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
		}
		
		/// <summary>
		/// Called every frame from Update. Holding any input cancels and hides hints; releasing it
		/// restarts the idle countdown from the full interval.
		/// </summary>
		private void DetermineHintsStatus()
		{
			if (Input.anyKey == true)
			{
				// Only on the first frame of a press: both hint coroutines are stopped and hints
				// are hidden. Later frames of the same press do nothing.
				if (isEligibleToResetTimer == false)
				{
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					HideHints();
				}
				
				isEligibleToResetTimer = true;
				
			}
			else
			{
				// Only on the first frame after release: both coroutines are stopped again before
				// a fresh countdown starts, so only one hint loop runs at a time.
				if (isEligibleToResetTimer == true)
				{
					isEligibleToResetTimer = false;
					
					StopCoroutine("StartHintsAnimation");
					StopCoroutine("HaltHintsAnimation");
					StartCoroutine("StartHintsAnimation", PageManager.Instance.IntervalInHintsDisplay);
				}
			}
		}
		
		/// <summary>
		/// Plays Stanley's body and eyes once together. A tap during a body animation is ignored,
		/// so repeated taps do not restart it.
		/// </summary>
		void StartStanleyAnimation()
		{
			if(_stanleyAnim.isPlayingAnim){
				return;
			}
			
			// If the eyes are mid-blink, both animations start from the eyes' current frame so
			// body and eyes stay in step.
			if(_stanleyEyeAnim.isPlayingAnim)
			{
				_stanleyAnim.PlayDefault(AUAnimations.AnimationType.Once, _stanleyEyeAnim.currentImageAnimFrameIndex);
				_stanleyEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, _stanleyEyeAnim.currentImageAnimFrameIndex);
			}
			else
			{
				// Otherwise both animations play the same fixed frame range once.
				_stanleyAnim.PlayDefault(AUAnimations.AnimationType.Once, 53, 99);
				_stanleyEyeAnim.PlayDefault(AUAnimations.AnimationType.Once, 53, 99);
			}
		}
		
		/// <summary>
		/// Advances kid 18 to its next hair entry, wrapping to 0 at the end of the list, and
		/// applies it. It is called only after MouseButtonPressed's 0.1 s throttle, and Kid18Data
		/// must already be loaded.
		/// </summary>
		void Kid18Pressed()
		{
			_currentIndexkid18++;
			if(_currentIndexkid18>=Kid18Data.Count)
			{
				_currentIndexkid18=0;
			}
			setImagePattern(kid18FrontHair,kid18BackHair,Kid18Data,_currentIndexkid18);
		}
		
		/// <summary>
		/// Same cycle-and-apply step for kid 11, called from the throttled branch for its mask
		/// colour.
		/// </summary>
		void Kid11Pressed()
		{
			_currentIndexkid11++;
			if(_currentIndexkid11>=Kid11Data.Count)
			{
				_currentIndexkid11=0;
			}
			setImagePattern(kid11FrontHair,kid11BackHair,Kid11Data,_currentIndexkid11);
		}
		
		/// <summary>
		/// Same cycle-and-apply step for kid 20, called from the throttled branch for its mask
		/// colour.
		/// </summary>
		void Kid20Pressed()
		{
			_currentIndexkid20++;
			if(_currentIndexkid20>=Kid20Data.Count)
			{
				_currentIndexkid20=0;
			}
			setImagePattern(kid20FrontHair,kid20BackHair,Kid20Data,_currentIndexkid20);
		}
		
		/// <summary>
		/// Same cycle-and-apply step for kid 15, called from the throttled branch for its mask
		/// colour.
		/// </summary>
		void Kid15Pressed()
		{
			_currentIndexkid15++;
			if(_currentIndexkid15>=Kid15Data.Count)
			{
				_currentIndexkid15=0;
			}
			setImagePattern(kid15FrontHair,kid15BackHair,Kid15Data,_currentIndexkid15);
		}
		
		// Update is called once per frame
		void Update () 
		{
			// Hint handling runs before touch handling on every frame, whether or not there are
			// touches.
			DetermineHintsStatus();
			foreach (Touch touch in Input.touches) 
			{
				// A touch with fingerId 0 clears the cancelled flag, so touch handling starts
				// again once a fresh first finger is reported.
				if(touch.fingerId == 0)
				{
					_touchWasCancelled = false;
				}
				
				// A cancelled touch sets the flag, and the break below then skips it and every
				// remaining touch in this frame, plus later frames until the flag is cleared.
				if(touch.phase == TouchPhase.Canceled) 
				{
					_touchWasCancelled = true;
				}
				
				if(true == _touchWasCancelled) {
					break;
				}	
				
				// The z value of 1 is ignored by ScreenPointToRay; only the screen x and y choose
				// the ray.
				Vector3 pos = new Vector3(touch.position.x, touch.position.y, 1f);
				// Touch start triggers the one-shot Stanley check; Moved and Stationary phases go
				// to the hair handler, so holding a finger on a character keeps cycling its hair
				// about every 0.1 s. Ended does nothing.
				if (touch.phase == TouchPhase.Began)
				{
					MouseDownButtonPressed(pos);
				}
				else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
				}
				else
				{
					MouseButtonPressed(pos);
				}
			}	
		}
		
		
		/// <summary>
		/// Handles touch starts. It raycasts from the main camera and, if the ray hits the mask
		/// collider, reads the mask colour at the hit UV. Only Stanley's body colour has an effect
		/// here.
		/// </summary>
		void MouseDownButtonPressed(Vector3 pos)
		{
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(pos);
			
			// The result of Raycast is ignored; on a miss, hit keeps its default value and its
			// collider is null, which the next check relies on.
			Physics.Raycast(ray,out hit);
			if(hit.collider!=null)
			{
				// Only hits on the mask object count, so other colliders in the scene never
				// trigger character actions.
				if(hit.collider.gameObject.name=="_48_pg23_characterMasks")
				{
					Color _color = GetTappedColor(hit.textureCoord);
					// Transparent mask pixels belong to no character, so the tap is ignored.
					if(_color.a == 0.0f)
					{
						return;
					}
					// Floating points are unreliable and vary across devices, always introducing a +/- epsilon. 
					// since the "~" operator doesn't work with floats, doesn't work without this patch.
					
					// _COLOR FOR STANLEY BODY
					if(0.783f < _color.r && _color.r < 0.785f && 1.000f == _color.g && 0.391f < _color.b && _color.b < 0.393f)
					{
						StartStanleyAnimation();
					}
				}	
			}
		}		
		
		/// <summary>
		/// Handles moving and held touches with the same raycast and colour lookup as
		/// MouseDownButtonPressed. It then picks a character from the colour and advances that
		/// character's hair if its throttle slot allows it.
		/// </summary>
		void MouseButtonPressed(Vector3 pos)
		{
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(pos);
			
			Physics.Raycast(ray,out hit);
			if(hit.collider!=null)
			{
				if(hit.collider.gameObject.name=="_48_pg23_characterMasks")
				{
					
					
					// Branches are tested in order and the first match wins. Channels compared
					// with == must be exactly 0 or 1, and the others must fall inside narrow open
					// ranges.
					Color _color = GetTappedColor(hit.textureCoord);
					if(_color.a == 0.0f)
					{
						return;
					}

					//Winger
					if(_color.g>0.391f&&_color.g<0.393f&&_color.r==1f&&_color.b>0.783f&&_color.b<0.785f)
					{
						// Throttle: a change happens only when more than 0.1 s has passed since
						// this character's last change. For example, a last change at 5.00 s
						// blocks until after 5.10 s. The timestamp is updated only when a change
						// happens.
						if (Time.realtimeSinceStartup - m_lastHairUpdate[0] > .1f) {
							m_lastHairUpdate[0] = Time.realtimeSinceStartup;
							_currentIndexWinger++;
							// Wrap-around: with three winger entries the index goes 1, 2, then 3
							// reaches Count and resets to 0. The winger index starts at 0, so the
							// first tap shows entry 1.
							if(_currentIndexWinger>=wingerData.Count)
							{
								_currentIndexWinger=0;
							}
							setImagePattern(wingerFrontHair,wingerBackHair,wingerData,_currentIndexWinger);
						}
					}//Kid1
					else if(_color.r>0.391f&&_color.r<0.393f&&_color.g==0&&_color.b==0)
					{
						// Each kid branch below uses the same throttle on its own slot and the
						// same increment-and-wrap on its own index and list.
						if (Time.realtimeSinceStartup - m_lastHairUpdate[1] > .1f) {
							m_lastHairUpdate[1] = Time.realtimeSinceStartup;
							_currentIndexkid1++;
							if(_currentIndexkid1>= Kid1Data.Count)
							{
								_currentIndexkid1=0;
							}
							setImagePattern(kid1FrontHair,kid1BackHair, Kid1Data,_currentIndexkid1);
						}
					}//Kid2
					else if(_color.r==0&&_color.g>0.391f&&_color.g<0.393f&&_color.b==0)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[2] > .1f) {
							m_lastHairUpdate[2] = Time.realtimeSinceStartup;
							_currentIndexkid2++;
							if(_currentIndexkid2>= Kid2Data.Count)
							{
								_currentIndexkid2=0;
							}
							setImagePattern(kid2FrontHair,kid2BackHair, Kid2Data,_currentIndexkid2);
						}
					}//Kid3
					else if(_color.r==0&&_color.g==0&&_color.b>0.391f&&_color.b<0.393f)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[3] > .1f) {
							m_lastHairUpdate[3] = Time.realtimeSinceStartup;
							_currentIndexkid3++;
							if(_currentIndexkid3>= Kid3Data.Count)
							{
								_currentIndexkid3=0;
							}
							setImagePattern(kid3FrontHair,kid3BackHair ,Kid3Data,_currentIndexkid3);
						}
					}//Kid4
					else if(_color.r>0.391f&&_color.r<0.393f&&_color.g==0&&_color.b>0.391f&&_color.b<0.393f)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[4] > .1f) {
							m_lastHairUpdate[4] = Time.realtimeSinceStartup;
							_currentIndexkid4++;
							if(_currentIndexkid4>= Kid4Data.Count)
							{
								_currentIndexkid4=0;
							}
							setImagePattern(kid4FrontHair,kid4BackHair ,Kid4Data,_currentIndexkid4);
						}
					}//Kid5
					else if(_color.r==0&&_color.g>0.391f&&_color.g<0.393f&&_color.b>0.391f&&_color.b<0.393f)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[5] > .1f) {
							m_lastHairUpdate[5] = Time.realtimeSinceStartup;
							_currentIndexkid5++;
							if(_currentIndexkid5 >= Kid5Data.Count)
							{
								_currentIndexkid5=0;
							}
							setImagePattern(kid5FrontHair,kid5BackHair ,Kid5Data,_currentIndexkid5);
						}
					}//Kid6
					else if(_color.r>0.391f&&_color.r<0.393f&&_color.g>0.391f&&_color.g<0.393f&&_color.b==0)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[6] > .1f) {
							m_lastHairUpdate[6] = Time.realtimeSinceStartup;
							_currentIndexkid6++;
							if(_currentIndexkid6 >= Kid6Data.Count)
							{
								_currentIndexkid6=0;
							}
							setImagePattern(kid6FrontHair,kid6BackHair ,Kid6Data,_currentIndexkid6);
						}
					}//Kid7
					else if(_color.r>0.783f&&_color.r<0.785f&&_color.g==0&&_color.b==0)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[7] > .1f) {
							m_lastHairUpdate[7] = Time.realtimeSinceStartup;
							_currentIndexkid7++;
							if(_currentIndexkid7>= Kid7Data.Count)
							{
								_currentIndexkid7=0;
							}
							setImagePattern(kid7FrontHair,kid7BackHair, Kid7Data,_currentIndexkid7);
						}
					}//Kid8
					else if(_color.r==0&&_color.g>0.783f&&_color.g<0.785f&&_color.b==0)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[8] > .1f) {
							m_lastHairUpdate[8] = Time.realtimeSinceStartup;
							_currentIndexkid8++;
							if(_currentIndexkid8>= Kid8Data.Count)
							{
								_currentIndexkid8=0;
							}
							setImagePattern(kid8FrontHair,kid8BackHair, Kid8Data,_currentIndexkid8);
						}
					}//Kid9
					else if(_color.r==0&&_color.g==0&&_color.b>0.783f&&_color.b<0.785f)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[9] > .1f) {
							m_lastHairUpdate[9] = Time.realtimeSinceStartup;
							_currentIndexkid9++;
							if(_currentIndexkid9>= Kid9Data.Count)
							{
								_currentIndexkid9=0;
							}
							setImagePattern(kid9FrontHair,kid9BackHair, Kid9Data,_currentIndexkid9);
						}
					}//Kid10
					else if(_color.r>0.783f&&_color.r<0.785f&&_color.g==0&&_color.b>0.783f&&_color.b<0.785f)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[10] > .1f) {
							m_lastHairUpdate[10] = Time.realtimeSinceStartup;
							_currentIndexkid10++;
							if(_currentIndexkid10>= Kid10Data.Count)
							{
								_currentIndexkid10=0;
							}
							setImagePattern(kid10FrontHair, kid10BackHair,Kid10Data,_currentIndexkid10);
						}
					}//Kid11
					else if(_color.r>0.783f&&_color.r<0.785f&&_color.g>0.783f&&_color.g<0.785f&&_color.b==0)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[11] > .1f) {
							m_lastHairUpdate[11] = Time.realtimeSinceStartup;
							// Kids 11, 15, 18 and 20 delegate the increment, wrap and apply steps
							// to their Pressed methods, but still check the throttle here first.
							Kid11Pressed();
						}
					}//Kid12
					else if(_color.r==0&&_color.g>0.783f&&_color.g<0.785f&&_color.b>0.783f&&_color.b<0.785f)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[12] > .1f) {
							m_lastHairUpdate[12] = Time.realtimeSinceStartup;
							_currentIndexkid12++;
							if(_currentIndexkid12>= Kid12Data.Count)
							{
								_currentIndexkid12=0;
							}
							setImagePattern(kid12FrontHair,kid12BackHair ,Kid12Data,_currentIndexkid12);
						}
					}//Kid13
					else if(_color.r==1&&_color.g>0.391f&&_color.g<0.393f&&_color.b==0)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[13] > .1f) {
							m_lastHairUpdate[13] = Time.realtimeSinceStartup;
							_currentIndexkid13++;
							if(_currentIndexkid13>= Kid13Data.Count)
							{
								_currentIndexkid13=0;
							}
							setImagePattern(kid13FrontHair, kid13BackHair,Kid13Data,_currentIndexkid13);
						}
					}//Kid14
					else if(_color.r==0&&_color.g>0.391f&&_color.g<0.393f&&_color.b==1)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[14] > .1f) {
							m_lastHairUpdate[14] = Time.realtimeSinceStartup;
							_currentIndexkid14++;
							if(_currentIndexkid14>= Kid14Data.Count)
							{
								_currentIndexkid14=0;
							}
							setImagePattern(kid14FrontHair, kid14BackHair,Kid14Data, _currentIndexkid14);
						}
					}//Kid15
					else if(_color.r>0.391f&&_color.r<0.393f&&_color.g==0&&_color.b==1)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[15] > .1f) {
							m_lastHairUpdate[15] = Time.realtimeSinceStartup;
							Kid15Pressed();
						}
					}//Kid16
					else if(_color.r==1&&_color.g==0&&_color.b>0.391f&&_color.b<0.393f)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[16] > .1f) {
							m_lastHairUpdate[16] = Time.realtimeSinceStartup;
							_currentIndexkid16++;
							if(_currentIndexkid16>= Kid16Data.Count)
							{
								_currentIndexkid16=0;
							}
							setImagePattern(kid16FrontHair,kid16BackHair ,Kid16Data,_currentIndexkid16);
						}
					}
					//Kid17
					else if(_color.r==0&&_color.g==1&&_color.b>0.391f&&_color.b<0.393f)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[17] > .1f) {
							m_lastHairUpdate[17] = Time.realtimeSinceStartup;
							_currentIndexkid17++;
							if(_currentIndexkid17>= Kid17Data.Count)
							{
								_currentIndexkid17=0;
							}
							setImagePattern(kid17FrontHair,kid17BackHair ,Kid17Data,_currentIndexkid17);
						}
					}
					//Kid18
					else if(_color.r==1&&_color.g>0.783f&&_color.g<0.785f&&_color.b>0.391f&&_color.b<0.393f)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[18] > .1f) {
							m_lastHairUpdate[18] = Time.realtimeSinceStartup;
							Kid18Pressed();
						}
					}
					//Kid19
					else if(_color.r>0.391f&&_color.r<0.393f&&_color.g>0.783f&&_color.g<0.785f&&_color.b==1)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[19] > .1f) {
							m_lastHairUpdate[19] = Time.realtimeSinceStartup;
							_currentIndexkid19++;
							if(_currentIndexkid19>= Kid19Data.Count)
							{
								_currentIndexkid19=0;
							}
							setImagePattern(kid19FrontHair, kid19BackHair,Kid19Data,_currentIndexkid19);
						}
					}
					//Kid20
					else if(_color.r>0.783f&&_color.r<0.785f&&_color.g>0.391f&&_color.g<0.393f&&_color.b==1)
					{
						if (Time.realtimeSinceStartup - m_lastHairUpdate[20] > .1f) {
							m_lastHairUpdate[20] = Time.realtimeSinceStartup;
							Kid20Pressed();
						}
					}
					//Kid22
					else if(_color.r>0.391f&&_color.r<0.393f&&_color.g==1&&_color.b==0)
					{
						// The throttle slot is updated before the enabled check, so while the
						// twenty-second kid is disabled, taps on its colour still refresh slot 21
						// but change nothing.
						if (Time.realtimeSinceStartup - m_lastHairUpdate[21] > .1f) {
							m_lastHairUpdate[21] = Time.realtimeSinceStartup;
							if(!_isKidEnabled)
							{
								return;
							}
							_currentIndexkid22++;
							if(_currentIndexkid22>= Kid22Data.Count)
							{
								_currentIndexkid22=0;
							}
							setImagePattern(kid22FrontHair, kid22BackHair,Kid22Data, _currentIndexkid22);
						}
					}
				}	
			}
		}
		
		/// <summary>
		/// Converts a hit texture coordinate to the mask pixel under it. The UV is scaled by the
		/// texture size and truncated, for example UV (0.5, 0.25) on a 1024×512 mask gives pixel
		/// (512, 128). Texture2D.GetPixel requires the texture to be readable.
		/// </summary>
		private	Color GetTappedColor (Vector2 pixelUV)
		{
			
			// These checks only log which part of the renderer chain is null; they do not return,
			// so the code below still runs.
			if(mask.renderer == null) {
				Debug.Log ("GetTappedColor : mask.renderer is null");
			} else if(mask.renderer.material == null) {
				Debug.Log ("GetTappedColor : mask.renderer.material is null");
			} else if(mask.renderer.material.mainTexture == null) {
				Debug.Log ("GetTappedColor : mask.renderer.material.mainTexture is null");
				
			}
					
			// The main texture must be a Texture2D. The as cast yields null for any other texture
			// type.
			Texture2D _temp_tex = mask.renderer.material.mainTexture as Texture2D;
			pixelUV.x *= _temp_tex.width;
			pixelUV.y *= _temp_tex.height;
			return _temp_tex.GetPixel((int)pixelUV.x, (int)pixelUV.y);
		}		
		
		private IEnumerator disbaleTouchMometarily(){
			_touchEnabled = false;
			yield return new WaitForSeconds(0.2f); //0.1f is too small.
			_touchEnabled = true;
			
		}	
		
	
		
		/// <summary>
		/// This layer-touch callback and the two after it return false and do nothing; characters
		/// are hit-tested through the raycast in Update instead.
		/// </summary>
		public bool OnLayerTouchBegan( AULayer layer, AUTouchEvent evt )
		{
			return false;
		}
		
	
		public bool OnLayerTouchMoved( AULayer layer, AUTouchEvent evt )
		{
			return false;
		}
		
	
		public bool OnLayerTouchEnded( AULayer layer, AUTouchEvent evt )
		{
			return false;
		}
		
	
		public void OnLayerTouchCanceled( AULayer layer, AUTouchEvent evt )
		{
		}
		
		
		public void OnSceneWillChange(AUScene scene)
		{
			// Stops the narration before the scene changes, so the voice does not keep playing
			// into the next scene.
			_text_fx_manager.StopVoice();
		}
		
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
		}
		
		
		public void OnSceneReadyForChange(AUScene scene)
		{
		}
		
		/// <summary>
		/// A right swipe goes to the previous page and a left swipe to the next page; up and down
		/// swipes only log.
		/// </summary>
		public void OnRightSwipe()
		{
		    Debug.Log("call OnRightSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.PreviousPage();
		}
		
		public void OnLeftSwipe()
		{
		    Debug.Log("call OnLeftSwipe");
			DalviZaCrazyHairDayPageNavigationHelper.NextPage();
		}
		
		public void OnDownSwipe()
		{
		    Debug.Log("call OnDownSwipe"); 
		}
			
		public void OnUpSwipe()
		{
		    Debug.Log("call OnUpSwipe"); 
		}
		
		public void OnButtonDown(AUButton button)
		{
		}
		
		/// <summary>
		/// Reacts on release, not press. It plays the AudioSource attached to the plus button's own
		/// object, then changes scene with the BothMoveUp transition.
		/// </summary>
		public void OnButtonUp(AUButton button)
		{
			if(button == _plusButton)
			{
				((button.gameObject as GameObject).GetComponent<AudioSource>()).Play();
				// The scene change starts right after Play, so the sound may play across the
				// transition.
				AUScene.ChangeScene("DalviZaCrazyHairDay_FaceMorphing", AUSceneTransition.TransitionType.BothMoveUp);
			}
		}
		
		/// <summary>
		/// Waits a random whole number of seconds, then plays the blink unless that animation is
		/// already running. If it is running, nothing is played and no new wait is scheduled from
		/// here.
		/// </summary>
		IEnumerator startAnimAtRandom(AUAnimations anim)
		{
			// Random.Range with integer arguments excludes the maximum, so the delay is 1, 2 or 3
			// seconds and never a fraction.
			float time=UnityEngine.Random.Range(1,4);
			yield return new WaitForSeconds(time);
			if(!anim.isPlayingAnim)
			{
				// Stanley's eyes play a fixed frame range once; every other eye plays its default
				// animation.
				if(anim==_stanleyEyeAnim)
				{
					anim.PlayDefault(AUAnimations.AnimationType.Once,28,36);
				}
				else
				{
				anim.PlayDefault();
				}
			}
		}
		
		/// <summary>
		/// Applies entry index of data to a character's front and back hair sprites: image, local
		/// position, scale and rotation. index must be within 0 to Count − 1; the callers make sure
		/// of that by wrapping before the call.
		/// </summary>
		void setImagePattern(GameObject Front,GameObject Back,List<DataType> data,int index)
		{
			// SetImage gets the image name taken directly from the first field of the line.
			Front.GetComponent<AUSprite>().SetImage(data[index].FrontImage);
			Front.transform.localPosition=data[index].PosFrontImage;
			// The stored scale is doubled and z is set to 1; for example a stored scale of (0.5,
			// 0.75) gives a local scale of (1, 1.5, 1).
			Front.transform.localScale = new Vector3(2*data[index].ScaleFrontImage.x,2*data[index].ScaleFrontImage.y,1);
			// Rotate applies an amount relative to the current rotation, about the z axis. The
			// amount is the negated stored rotation minus a value derived from the quaternion's z
			// component.
			Front.transform.Rotate(new Vector3(0, 0, 1), -data[index].RotationFrontImage-Front.transform.localRotation.z*360/3.14f);
			// A null BackImage means the line had only seven fields; the back sprite is then
			// hidden instead of keeping the previous entry's image.
			if(data[index].BackImage!=null)
			{
				Back.renderer.enabled=true;
				Back.GetComponent<AUSprite>().SetImage(data[index].BackImage);
				Back.transform.localPosition=data[index].PosBackImage;;
				Back.transform.localScale = new Vector3(2*data[index].ScaleBackImage.x,2*data[index].ScaleBackImage.y,1);
				Back.transform.Rotate(new Vector3(0, 0, 1), -data[index].RotationBackImage-Back.transform.localRotation.z*360/3.14f);	
			}
			else
			{
				// Only the renderer is turned off; the back sprite's previous image and transform
				// stay in place until a later entry with a back image sets them.
				Back.renderer.enabled=false;
			}
			
		}
		/// <summary>
		/// Every eye animation that ends schedules another random blink, so each eye keeps blinking for
		/// the page's lifetime. The initial calls in Start begin the loop.
		/// </summary>
		public void OnAnimationEnded(AUAnimations anim)
		{
			// Stanley's body animation is left out so it never replays on its own; it plays only
			// from a tap.
			if(anim != _stanleyAnim)
				StartCoroutine(startAnimAtRandom(anim));
		}
		
		/// <summary>
		/// Loads the morphed image from a local path into a new texture and shows it on g. On
		/// success it also turns on the twenty-second kid's body and hair renderers. The tex
		/// argument is replaced immediately, so the caller's value is not used.
		/// </summary>
		IEnumerator LoadTexture(string urlstr, Texture2D tex, GameObject g)
		{
			Debug.Log(urlstr);
			// The 4×4 size is only a start value: LoadImageIntoTexture resizes the texture to the
			// image's dimensions.
			tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
			// The texture is stored in the field before the download finishes, so OnDestroy can
			// destroy it even if the page closes mid-load or the load fails.
			_overlay_texture = tex;
			// The path is turned into an absolute file URI so that WWW can read a local file.
			WWW www = new WWW(new Uri(urlstr).AbsoluteUri);
			yield return www;
			// On error the texture stays unused at 4×4, and the overlay and kid 22 renderers stay
			// as they were; only the error is logged.
			if (www.error == null)
			{
				g.renderer.enabled=true;
				www.LoadImageIntoTexture(tex);
				g.renderer.material.mainTexture = tex;
				// These objects are found by name, including the kid 22 hair objects already
				// stored in kid22FrontHair and kid22BackHair.
				GameObject.Find ("_36_pg23_kid22_body").renderer.enabled = true;
				GameObject.Find ("_36_pg23_kid22_Hair1").renderer.enabled = true;
				GameObject.Find ("_36_pg23_kid22_Hair2").renderer.enabled = true;
			}
			else
			{
				
				Debug.LogError("Error: " + www.error);
			}
			// The WWW object is disposed whether or not loading succeeded, and unused assets are
			// unloaded afterwards.
			www.Dispose ();
			www=null;
			Resources.UnloadUnusedAssets ();
		}
		
		
		
		/// <summary>
		/// Parses a position file into hair entries. Each line holds comma-separated fields. Fields
		/// 0 to 6 are the front image name, x, y, z, scale x, scale y and rotation; fields 7 to 13
		/// are the same for an optional back image. Lines with fewer than seven fields are skipped.
		/// </summary>
		List<DataType> textParser(string text)
		{	
			List<DataType> _positionData = new List<DataType>();
			
			// A null text gives an empty list, so taps on that character then reset the index to 0
			// and index into an empty list.
			if(text == null)
			{
				Debug.LogError("text is null.");
				return _positionData;
			}			
			
			// Splitting on '\n' produces an empty last element when the text ends with a newline;
			// it has one field and is skipped by the length check.
			string [] _lines = text.Split('\n');

			foreach(string line in _lines)
			{	
				string [] _data = line.Split(',');
				// Blank or short lines are skipped, so a header line or trailing whitespace does
				// not add entries.
				if(_data.Length < 7) {
				    continue;
				}
				
				DataType _pos_data = new DataType();
				_pos_data.FrontImage = _data[0];
				// The y value is stored as 768 minus the file value. For example the line
				// "a,100,200,5,0.5,0.5,10" gives position (100, 568, 5), scale (0.5, 0.5) and
				// rotation 10. float.Parse throws on a non-numeric field, which aborts parsing of
				// the whole file.
				_pos_data.PosFrontImage = new Vector3(float.Parse(_data[1]),768-float.Parse(_data[2]),float.Parse(_data[3]));
				_pos_data.ScaleFrontImage = new Vector2(float.Parse(_data[4]),float.Parse(_data[5]));
				_pos_data.RotationFrontImage =float.Parse(_data[6]);
	
				// Any line with more than seven fields is read as having a back image and must
				// have at least fourteen fields, because indices 8 to 13 are read without a check.
				if(_data.Length>7)
				{
					
					_pos_data.BackImage=_data[7];
					_pos_data.PosBackImage = new Vector3(float.Parse(_data[8]),768-float.Parse(_data[9]),float.Parse(_data[10]));
					_pos_data.ScaleBackImage = new Vector2(float.Parse(_data[11]),float.Parse(_data[12]));
					_pos_data.RotationBackImage =float.Parse(_data[13]);
				}
				// A DataType is a struct, so each entry is added as a value; later edits to
				// _pos_data would not affect the list.
				_positionData.Add (_pos_data);
			}
			
			return _positionData;
		}
		
		/// <summary>
		/// Releases references to scene objects, components and parsed lists when the page is
		/// destroyed, then destroys the overlay texture created in LoadTexture.
		/// </summary>
		void OnDestroy()
		{
			_reader_audio_source = null;
			
			_text_fx_manager = null;
			
			_kid1EyeAnim = null;
			_kid2EyeAnim = null;
			_kid3EyeAnim = null;
			_kid4EyeAnim = null;
			_kid5EyeAnim = null;
			_kid6EyeAnim = null;
			_kid7EyeAnim = null;
			_kid8EyeAnim = null;
			_kid9EyeAnim = null;
			_kid10EyeAnim = null;
			_kid11EyeAnim = null;
			_kid12EyeAnim = null;
			_kid13EyeAnim = null;
			_kid14EyeAnim = null;
			_kid15EyeAnim = null;
			_kid16EyeAnim = null;
			_kid17EyeAnim = null;
			_kid18EyeAnim = null;
			_kid19EyeAnim = null;
			_kid20EyeAnim = null;
			
			_wingerEyeAnim = null;
			_stanleyEyeAnim = null;
			
			_stanleyAnim = null;
			
			wingerFrontHair = null;
			wingerBackHair = null;
			
			kid1FrontHair = null;
			kid1BackHair = null;
			
			kid2FrontHair = null;
			kid2BackHair = null;
			
			kid3FrontHair = null;
			kid3BackHair = null;
			
			kid4FrontHair = null;
			kid4BackHair = null;
			
			kid5FrontHair = null;
			kid5BackHair = null;
			
			kid6FrontHair = null;
			kid6BackHair = null;
			
			kid7FrontHair = null;
			kid7BackHair = null;
			
			kid8FrontHair = null;
			kid8BackHair = null;
			
			kid9FrontHair = null;
			kid9BackHair = null;
			
			kid10FrontHair = null;
			kid10BackHair = null;
			
			kid11FrontHair = null;
			kid11BackHair = null;
			
			kid12FrontHair = null;
			kid12BackHair = null;
			
			kid13FrontHair = null;
			kid13BackHair = null;
			
			kid14FrontHair = null;
			kid14BackHair = null;
			
			kid15FrontHair = null;
			kid15BackHair = null;
			
			kid16FrontHair = null;
			kid16BackHair = null;
			
			kid17FrontHair = null;
			kid17BackHair = null;
			
			kid18FrontHair = null;
			kid18BackHair = null;
			
			kid19FrontHair = null;
			kid19BackHair = null;
			
			kid20FrontHair = null;
			kid20BackHair = null;
			
			kid22FrontHair = null;
			kid22BackHair  = null;
			
			FaceOverlay = null;
			mask = null;
			
			_plusButton = null;
			
			_hint1 = null;
			_hint2 = null;
			_hint3 = null;
			_hint4 = null;
			_hint5 = null;
			_hint6 = null;
			
			_hand1 = null;
			_hand2 = null;
			_hand3 = null;
			_hand4 = null;
			_hand5 = null;
			_hand6 = null;
			
			_coroutine_manager = null;
		 	wingerData = null;
			Kid1Data = null;
			Kid2Data = null;
			Kid3Data = null;
			Kid4Data = null;
			Kid5Data = null;
			Kid6Data = null;
			Kid7Data = null;
			Kid8Data = null;
			Kid9Data = null;
			Kid10Data = null;
			Kid11Data = null;
			Kid12Data = null;
			Kid13Data = null;
			Kid14Data = null;
			Kid15Data = null;
			Kid16Data = null;
			Kid17Data = null;
			Kid18Data = null;
			Kid19Data = null;
			Kid20Data = null;
			Kid22Data = null;

			// The overlay texture was created in code and not loaded as an asset, so it is
			// destroyed here explicitly instead of being left to unloading.
			Destroy(_overlay_texture);
		}
	}
}
