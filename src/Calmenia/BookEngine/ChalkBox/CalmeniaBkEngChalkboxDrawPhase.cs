/*
 * Runs the draw phase of the chalkbox book, where chalk colours unlock in a fixed order from Blue
 * to Red. Progress is stored as a single integer in a text file under persistentDataPath and read
 * back in Start, before the matching painting is loaded. Picking a colour button loads that
 * colour's chalk animation asynchronously. When the animation ends, the painter switches to brush
 * mode and the colour navigation returns. Next events from the static EventManager move on to the
 * next colour's painting, and Update fades out the active chalk stick before showing the
 * navigation again. A one-time alert popup blocks the shared buttons until OK is pressed.
 */
using System;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
    /// <summary>
    /// Receives callbacks for animations, buttons, scene changes, touches, text blocks and
    /// event-manager events. The touch and text block callbacks do nothing, and every touch handler
    /// returns false.
    /// </summary>
    public class CalmeniaBkEngChalkboxDrawPhase : MonoBehaviour, AUAnimationsListener, AUButtonListener, AUSceneListener, AUTouchListener, CalmeniaBkEngTextBlockListener, IEventManager
	{
        /// <summary>
        /// Used only as the base name of the progress file written with File.WriteAllText, not as a
        /// PlayerPrefs key. Renaming it makes any saved progress unreachable.
        /// </summary>
        private const string DRAW_PHASE_PLAYER_PREFS_KEY = "CALMENIA_BOOKENGINE_CHALKBOX_DRAW_PHASE_PLAYER_PREFS_KEY";
		/// <summary>
		/// Index into mGlowSpritCoordinates. OnChalkLoadingDone also sets it directly to the
		/// selected colour.
		/// </summary>
		private int mGlowSpriteIndex;
		/// <summary>
		/// Colour whose painting is currently in use. OnNextButtonClickedDrawPhase advances it, and
		/// it never goes past 7 (Red).
		/// </summary>
		private int mCurrentChalkColorIndex;
		/// <summary>
		/// Highest unlocked ChalkColor index; a colour can be selected when its index is at or
		/// below this. The transition phase path sets it to 8, which unlocks every colour.
		/// </summary>
		private int mMaxUnlockedChalks;
		/// <summary>
		/// Assigned by HideChalkObjectTree when keepChalk is true, and faded out by Update while
		/// mHideActiveChalkStick is set.
		/// </summary>
		private GameObject mCurrentActiveChalkStick;
		private GameObject mCurrentActiveChalkShadow;
        private AUButton mColorBlack;
        private AUButton mColorBlue;
        private AUButton mColorBrown;
        private AUButton mColorRed;
        private AUButton mColorYellow;
        private AUButton mColorWhite;
        private AUButton mColorPurple;
        private AUButton mColorGreen; 
        private AUButton mAuCurrentButton;
        private GameObject mGoChalkBlue;
		private GameObject mGoChalkBrown;
		private GameObject mGoChalkWhite;
		private GameObject mGoChalkYellow;
		private GameObject mGoChalkBlack;
		private GameObject mGoChalkGreen;
		private GameObject mGoChalkRed;
		private GameObject mGoChalkPurple;
		private GameObject mGoCurrentChalk;		
        private GameObject mGoColorNavigation;
        private GameObject mEraseButton;
		private GameObject mChalkButton;    
		private GameObject mChalkButtonShadow;
        private GameObject mOKbutton;
        private GameObject CurrentAnimContainerInstance;
        /// <summary>
        /// Incremented on every OnChalkSelected. A load callback acts only if its captured id still
        /// equals this value.
        /// </summary>
        private int mChalkLoadRequestId;
        private CrayonPainter mCrayonPainter;
        //This is used to stop the blank phases from showing until the user has read the alert popup
        //they should only show it once in the class life cycle
        private bool mIsColorHintShown;
		/// <summary>
		/// Instance calls such as OnChalkSelected go through this reference, while NextEvent,
		/// SetListener and the static flags are used on the EventManager type itself.
		/// </summary>
		private EventManager mEventManager;
		private HomeTextNextBonusButton mHTNB;
        private ChalkColor CurrentChalkColor;
        /// <summary>
        /// Polled by Update; it stays true until both the stick and its shadow have faded to zero
        /// opacity.
        /// </summary>
        private bool mHideActiveChalkStick;
        /// <summary>
        /// Set once the Red painting's Next has been handled. After that,
        /// IEventManager.OnNextButtonClicked ignores further Next events.
        /// </summary>
        private bool mNextForRedColorReceived;
		private CalmeniaBkEngChalkBoxDrawPhaseHintManager mDrawPhaseHintManager;
		
		/// <summary>
		/// Declaration order is the unlock order. It must match ChalkColorNames and
		/// mGlowSpritCoordinates, because the code casts between ints and ChalkColor and uses the
		/// int to index both arrays.
		/// </summary>
		public enum ChalkColor
		{
			Blue,
			Yellow,
			Brown,
			Green,
			Purple,
			Black,
			White,
			Red
		}
		

		/// <summary>
		/// Names are joined into asset names, for example "Blue" + "ChalkAnim", and passed to
		/// CrayonPainter as painting and chalk stick names.
		/// </summary>
		private string[] ChalkColorNames = { "Blue", "Yellow", "Brown", "Green", "Purple", "Black",
			"White", "Red"};
		
		//Glow script indices - depends upon the size of the chalk stick and so should change
		// with every chalk selection
		//They are also dependent upon the size of the glow script and its position
		//whiich are statically set in Scene ChalkboxDrawPhase
		private Vector3[] mGlowSpritCoordinates = { new Vector3(24, 150, -18), new Vector3(117, 150, -18),
			new Vector3(-28, 150, -18), new Vector3(-3, 105, -18), new Vector3(48, 105, -18), 
			new Vector3(134, 110, -18), new Vector3(72, 157, -18), new Vector3(90, 105, -18)};
		
		/// <summary>
		/// Raised by the event manager. ShowPopUpAlert only advances the event when the hint has
		/// already been shown.
		/// </summary>
		void IEventManager.OnAlertPopUpTriggered()
		{
			ShowPopUpAlert();	
		}					
		
		void IEventManager.OnNextButtonClicked()
		{
            // Without this guard, a Next after Red would run OnNextButtonClickedDrawPhase again
            // with mCurrentChalkColorIndex already at 7.
            if (mNextForRedColorReceived)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Ignoring the next event, as red is already achived");
                }
                return;
            }
            OnNextButtonClickedDrawPhase();
			EventManager.NextEvent();
		}
		
		/// <summary>
		/// The text blocks, popup and painter are destroyed only when leaving for the end or
		/// transition phase. The navigation box is kept alive only for the end phase.
		/// </summary>
		void IEventManager.OnSceneWillChange(string newSceneName)
		{
			if(newSceneName == "CalmeniaBkEngChalkBoxEndPhase" || newSceneName == "CalmeniaBkEngChalkBoxTransitionPhase")
			{
				Destroy(GameObject.Find("TextBlockTwelve"));
				Destroy(GameObject.Find("TextBlockFive"));
				Destroy(GameObject.Find("TextBlockSix"));
				Destroy(GameObject.Find("TextBlockSeven"));
				Destroy(GameObject.Find("TextBlockEight"));
				Destroy(GameObject.Find("TextBlockNine"));
				Destroy(GameObject.Find("TextBlockTen"));
				Destroy(GameObject.Find("TextBlockEleven"));
				Destroy(GameObject.Find("AlertPopUp"));
				Destroy(GameObject.Find("CrayonPainterPrefab"));
			}
			
			if(newSceneName == "CalmeniaBkEngChalkBoxEndPhase")
			{
				PlayChalkColorNavigationAnimation();
			}
		}
		
		/// <summary>
		/// The strip prefab is loaded asynchronously and instantiated at z = -200 when the load
		/// completes, so it may appear after Start has run.
		/// </summary>
		private void Awake()
		{
            UnityEngine.Object blackStripContainer;
            AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "Prefabs/BlackStripContainer", (UnityEngine.Object val) => {
                blackStripContainer = val;
                Instantiate(blackStripContainer, new Vector3(0.0f, 0.0f, -200.0f), Quaternion.identity);
            });
		}

        private void Start()
        {
			// Registers so that OnSceneTransitionEnded can re-enable the home, text and next
			// buttons.
			GameObject.Find("Scene").GetComponent<AUScene>().AddListener(this);
			
			//update buttons
			mColorBlack = GameObject.Find ("BlackButton").GetComponent<AUButton>();
			mColorBlue = GameObject.Find ("BlueButton").GetComponent<AUButton>();
			mColorBrown = GameObject.Find ("BrownButton").GetComponent<AUButton>();
			mColorRed = GameObject.Find ("RedButton").GetComponent<AUButton>();
			mColorYellow = GameObject.Find ("YellowButton").GetComponent<AUButton>();
			mColorWhite = GameObject.Find ("WhiteButton").GetComponent<AUButton>();
			mColorPurple = GameObject.Find ("PurpleButton").GetComponent<AUButton>();
			mColorGreen = GameObject.Find ("GreenButton").GetComponent<AUButton>();
			mEraseButton = GameObject.Find ("EraserButton");
			mChalkButton = GameObject.Find ("ChalkButton");
			mChalkButtonShadow = GameObject.Find ("ChalkButtonShadow");
			mOKbutton = GameObject.Find("OKButton");
			//Get the chalk objects
			mGoChalkBlue = GameObject.Find("ChalkBlue");
			// With keepChalk false, every direct child renderer of the chalk object is hidden. A
			// chalk object missing from the scene is skipped by the null check, but its field
			// stays null.
			HideChalkObjectTree(mGoChalkBlue, false);
			mGoChalkBrown = GameObject.Find("ChalkBrown");
			HideChalkObjectTree(mGoChalkBrown, false);
			mGoChalkWhite = GameObject.Find("ChalkWhite");
			HideChalkObjectTree(mGoChalkWhite, false);
			mGoChalkYellow = GameObject.Find("ChalkYellow");
			HideChalkObjectTree(mGoChalkYellow, false);
			mGoChalkBlack = GameObject.Find("ChalkBlack");
			HideChalkObjectTree(mGoChalkBlack, false);
			mGoChalkGreen = GameObject.Find("ChalkGreen");
			HideChalkObjectTree(mGoChalkGreen, false);
			mGoChalkRed = GameObject.Find("ChalkRed");
			HideChalkObjectTree(mGoChalkRed, false);
			mGoChalkPurple = GameObject.Find("ChalkPurple");
			HideChalkObjectTree(mGoChalkPurple, false);
			mGoColorNavigation = GameObject.Find("ColorNavigation");
			mCrayonPainter = GameObject.Find("CrayonPainterPrefab").GetComponent<CrayonPainter>();
			mEventManager = GameObject.Find("EventManager").GetComponent<EventManager>();
			mHTNB = GameObject.Find("HomeTextNextBonus").GetComponent<HomeTextNextBonusButton>();
			//Disable the bonus button irrespective
			mHTNB.DisableBonusButton();
			// When coming from the cover page, these buttons are not enabled here and wait for
			// OnSceneTransitionEnded.
			if (EventManager.mApplicationPreviousLoadedLevelName != "CalmeniaBkEngChalkboxCoverpage")
			{
				mHTNB.EnableHomeButton();
				mHTNB.EnableTextButton();
				mHTNB.EnableNextButton();
			}
			
			mDrawPhaseHintManager = GetComponent<CalmeniaBkEngChalkBoxDrawPhaseHintManager>();
			if (mDrawPhaseHintManager == null)
			{
				Debug.LogError("Could not find DrawPhaseHintManager component");
			}
			
			// The listener must be registered before LoadRequiredPainting, which may call
			// EventManager.NextEvent.
			UpdateEventManager();

			LoadRequiredPainting();
		}

		private void Update()
		{
			// Both layers lose 4 opacity per second, so an opacity of 1.0 reaches zero in about
			// 0.25 seconds.
			if (mHideActiveChalkStick)
			{
                if (mCurrentActiveChalkStick != null)
                {
                    mCurrentActiveChalkStick.GetComponent<AULayer>().opacity -= Time.deltaTime * 4.0f; 
                }
				
				if (mCurrentActiveChalkShadow != null)
                {
                    mCurrentActiveChalkShadow.GetComponent<AULayer>().opacity -= Time.deltaTime * 4.0f;
                }
				
				// A missing stick or shadow counts as already faded. If neither was ever assigned,
				// the navigation box appears on the very next frame.
				if((mCurrentActiveChalkStick == null) || 
						((mCurrentActiveChalkStick != null) && 
						(mCurrentActiveChalkStick.GetComponent<AULayer>().opacity <= 0.0f)))
				{
					if((mCurrentActiveChalkShadow == null) ||
						((mCurrentActiveChalkShadow != null) && 
						(mCurrentActiveChalkShadow.GetComponent<AULayer>().opacity <= 0.0f)))
					{
						ShowChalkNavigationBox();
						mHideActiveChalkStick = false;
					}
				}
			}
		}
		
		void IEventManager.OnSubSceneChangeTriggered()
		{
			
		}
		
		void IEventManager.OnLoadingEventIndexFromPlayerPref (int eventNum, string eventName)
		{
			
		}

		/// <summary>
		/// Restores progress first. After a finished game, it jumps to the chalk chosen in the
		/// transition phase. Otherwise it loads the painting for the highest unlocked colour.
		/// </summary>
		private void LoadRequiredPainting()
		{
			//Load the color that the user should have access to
			GetPlayerPrefsDrawPhase();

			if (EventManager.mIsGameEnded)
			{
				LoadChalkRequestedFromTransitionPhase();
			}
			else
			{
				// For example, a saved value of 2 gives "Brown".
				string chalkColor = ChalkColorNames[mMaxUnlockedChalks];
				// When restoring from a saved event index, the NextEvent call is skipped once and
				// the flag is cleared, so later loads advance normally.
				if (EventManager.mIsLoadingFromPlayerPref == false)
				{
					EventManager.NextEvent();
				}
				else
				{
					EventManager.mIsLoadingFromPlayerPref = false;
				}

				mCrayonPainter.LoadPainting(chalkColor);
			}
		}
		
		void IEventManager.OnHomeButtonClicked()
		{
			mCrayonPainter.SaveCurrentPainting();
		}
		
		/// <summary>
		/// Overwrites the file with mMaxUnlockedChalks as decimal text, for example "4"; the
		/// colorName argument is not written. CreateDirectory does nothing if the folder already
		/// exists.
		/// </summary>
		private void UpdatePlayerPrefs(string colorName)
		{
			string filePath = Application.persistentDataPath + "/chalkbox/" +
                DRAW_PHASE_PLAYER_PREFS_KEY + ".txt";
			
			//Only to create the folder
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
			System.IO.File.WriteAllText(filePath, string.Format("{0}", mMaxUnlockedChalks));
		}
		
		/// <summary>
		/// With no file, the fields keep their default of 0 (Blue). Otherwise the first
		/// space-separated token is parsed, and int.Parse throws if it is not a number.
		/// </summary>
		private void GetPlayerPrefsDrawPhase()
		{
			string filePath = Application.persistentDataPath + "/chalkbox/" +
                DRAW_PHASE_PLAYER_PREFS_KEY + ".txt";
			
			if (System.IO.File.Exists(filePath) == false)
			{
				if(Debug.isDebugBuild)
				{
					Debug.Log("No player prefrence stored");
				}
				return;
			}
			
			string[] fileContents = System.IO.File.ReadAllText(filePath).Split(' ');
			mMaxUnlockedChalks = int.Parse(fileContents[0]);
			mCurrentChalkColorIndex = mMaxUnlockedChalks;
			
			//update the glow sprite
			UpdateGlowSprite(mCurrentChalkColorIndex);
			CurrentChalkColor = (ChalkColor)mCurrentChalkColorIndex;
			string textBlockName = GetTextBlockNamefromChalkColor(CurrentChalkColor);
			// Selects the restored colour's text block and marks the selection done, so the
			// restored colour starts ready to paint.
			mEventManager.OnChalkSelected(textBlockName, true);
			mEventManager.OnChalkSelectionDone();
			// Progress beyond Blue means the alert was seen in an earlier session, so it will not
			// be shown again.
			if (mCurrentChalkColorIndex > 0)
			{
				mIsColorHintShown = true;
			}
		}

		private void UpdateEventManager()
		{
			EventManager.SetListener(this);
		}

		/// <summary>
		/// Hides every direct child. With keepChalk true, it re-shows and records children whose
		/// names start with the stick or shadow prefix and are longer than that prefix. For
		/// example, "ChalkAnimationStickBlue" matches, while a child named exactly
		/// "ChalkAnimationStick" does not.
		/// </summary>
		private void HideChalkObjectTree(GameObject g, bool keepChalk)
		{
			if (g == null)
			{
				return;
			}
			
			foreach(Transform child in g.transform)
			{
				child.renderer.enabled = false;
				if (keepChalk)
				{
					String chalkStickName = "ChalkAnimationStick";
					int chalkStickNameLength = chalkStickName.Length;
					if ((child.name.Length > chalkStickNameLength) && 
						(child.name.Substring(0,chalkStickNameLength) == chalkStickName))
					{
						child.renderer.enabled = true;
						mCurrentActiveChalkStick = child.gameObject;
					}
					
					chalkStickName = "ChalkAnimationShadow";
					chalkStickNameLength = chalkStickName.Length;
					if ((child.name.Length > chalkStickNameLength) &&
						(child.name.Substring(0,chalkStickNameLength) == chalkStickName))
					{
						child.renderer.enabled = true;
						mCurrentActiveChalkShadow = child.gameObject;
					}
				}
			}
		}

		private void ShowChalkObjectTree(GameObject g)
		{
			foreach(Transform child in g.transform)
			{
				child.renderer.enabled = true;
			}
		}

		/// <summary>
		/// Hides the glow and then moves it. An index past the array, such as 8 after Red, leaves
		/// the position unchanged.
		/// </summary>
		private void UpdateGlowSprite(int newIndex)
		{
			mGlowSpriteIndex = newIndex;
			HideChalkGlowHint();
			if(mGlowSpriteIndex < mGlowSpritCoordinates.Length)
			{
                GameObject.Find("GlowHint").transform.localPosition = mGlowSpritCoordinates[mGlowSpriteIndex];
			}
		}
		
		private void HideChalkGlowHint()
		{
            GameObject g = GameObject.Find("GlowHint");
            if (g != null)
            {
                g.GetComponent<GlowSprite>().renderer.enabled = false;
            }
		}
		
		private void ShowChalkGlowHint()
		{
            GameObject g= GameObject.Find("GlowHint");
            if (g != null)
            {
                g.GetComponent<GlowSprite>().renderer.enabled = true;
            }
		}
		
		/// <summary>
		/// Hides the eraser and the chalk button with its shadow. The chalk button's AUButton
		/// component is still enabled.
		/// </summary>
		private void DisableEraserButton()
		{
			mEraseButton.GetComponent<AUButton>().enabled = false;
			mEraseButton.renderer.enabled = false;
			
			mChalkButton.GetComponent<AUButton>().enabled = true;
			mChalkButton.renderer.enabled = false;
			
			mChalkButtonShadow.renderer.enabled = false;
		}
		
		private void enableEraser()
		{
			mEraseButton.GetComponent<AUButton>().enabled = true;
			mEraseButton.renderer.enabled = true;
		}
		
		/// <summary>
		/// These names match the text blocks destroyed in IEventManager.OnSceneWillChange.
		/// </summary>
		public string GetTextBlockNamefromChalkColor(ChalkColor chalkColor)
		{
			if (chalkColor == ChalkColor.Blue)
			{
				return "TextBlockFive";
			}
			else if (chalkColor == ChalkColor.Yellow)
			{
				return "TextBlockSix";
			}
			else if (chalkColor == ChalkColor.Brown)
			{
				return "TextBlockSeven";
			}
			else if (chalkColor == ChalkColor.Green)
			{
				return "TextBlockEight";
			}
			else if (chalkColor == ChalkColor.Purple)
			{
				return "TextBlockNine";
			}
			else if (chalkColor == ChalkColor.Black)
			{
				return "TextBlockTen";
			}
			else if (chalkColor == ChalkColor.White)
			{
				return "TextBlockEleven";
			}
			else if (chalkColor == ChalkColor.Red)
			{
				return "TextBlockTwelve";
			}
			else
			{
				Debug.LogError("Error. No matching Chalk Color found");
				// Reached only for a value outside the eight enum members.
				return "0";
			}
		}
		
		/// <summary>
		/// Maps a button name to its colour. An unrecognised name does nothing.
		/// </summary>
		private void LoadRequestedChalk(string chalk)
		{
			if (chalk == "BlueButton")
			{
				OnChalkSelected(mColorBlue, ChalkColor.Blue);
			}
			else if (chalk == "YellowButton")
			{
				OnChalkSelected(mColorYellow, ChalkColor.Yellow);
			}
			else if (chalk == "BrownButton")
			{
				OnChalkSelected(mColorBrown, ChalkColor.Brown);
			}
			else if (chalk == "GreenButton")
			{
				OnChalkSelected(mColorGreen, ChalkColor.Green);
			}
			else if (chalk == "PurpleButton")
			{
				OnChalkSelected(mColorPurple, ChalkColor.Purple);
			}
			else if (chalk == "BlackButton")
			{
				OnChalkSelected(mColorBlack, ChalkColor.Black);
			}
			else if (chalk == "WhiteButton")
			{
				OnChalkSelected(mColorWhite, ChalkColor.White);
			}
			else if (chalk == "RedButton")
			{
				OnChalkSelected(mColorRed, ChalkColor.Red);
			}
		}
		
		private void LoadChalkRequestedFromTransitionPhase()
		{
			string chalkColor = EventManager.mChalkSelectedFromTransitionPhase;
			// Setting this to 8, above Red's index, makes every colour selectable after a finished
			// game.
			mMaxUnlockedChalks = ChalkColorNames.Length;
			LoadRequestedChalk(chalkColor);
		}

		/// <summary>
		/// Places the loaded animation at the origin of AnimationContainer and hides the eraser,
		/// glow and navigation during the animation. Only for an unlocked colour does it load that
		/// painting, listen for the animation's end and disable the painter until OnAnimationEnded.
		/// </summary>
		public void OnChalkLoadingDone(UnityEngine.Object obj)
		{
            string chalkColor = ChalkColorNames[(int)CurrentChalkColor];
            CurrentAnimContainerInstance = (GameObject)Instantiate(obj);
            CurrentAnimContainerInstance.transform.parent = GameObject.Find("AnimationContainer").transform;
            CurrentAnimContainerInstance.transform.localPosition = new Vector3(0, 0, 0);
            mCrayonPainter.SetCurrentChalkStick(chalkColor);
            int temp = (int)CurrentChalkColor;
			DisableEraserButton();
			// Set without calling UpdateGlowSprite, so the glow is hidden here but not moved.
			mGlowSpriteIndex = (int)CurrentChalkColor;
			HideChalkGlowHint();
			HideChalkNavigationBox();

			ShowChalkObjectTree(CurrentAnimContainerInstance);
			
			if(temp <= mMaxUnlockedChalks)
			{
					string textBlockName = GetTextBlockNamefromChalkColor(CurrentChalkColor);
					mEventManager.OnChalkSelected(textBlockName, false);
					mCrayonPainter.LoadPainting(chalkColor);
					mCrayonPainter.mCurrentChalkStick.GetComponent<AUAnimations>().AddListener(this);
					mCurrentChalkColorIndex = temp;
					GameObject.Find("CrayonPainterPrefab").GetComponent<CrayonPainter>().enabled = false;
			}

			// Only direct children of the instance are checked for an audio sprite animation to
			// play.
			foreach (Transform child in CurrentAnimContainerInstance.transform)
			{
				if(child.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>())
				{
					child.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>().Play();
				}
			}

		    //Show the selected chalk button image
			mChalkButton.GetComponent<AUSprite>().SetImage("Phase0"+(temp+2)+"_ChalkButton");
		}
		
		private void OnChalkSelected(AUButton button, ChalkColor chalkColor)
		{
			// The previous animation instance is destroyed before the new load starts, so only one
			// chalk animation exists at a time.
			DestroyAllPrefabInstances();
			mAuCurrentButton = button;
            CurrentChalkColor = chalkColor;
            string chalkColorName = ChalkColorNames[(int)chalkColor];
            int requestId = ++mChalkLoadRequestId;
            AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, chalkColorName + "ChalkAnim", (UnityEngine.Object val) => {
                // Only the most recent selection is shown; earlier loads still in flight are dropped.
                if (requestId == mChalkLoadRequestId)
                {
                    OnChalkLoadingDone(val);
                }
            });
		}

		/// <summary>
		/// Gives control back after the chalk animation: painter on in brush mode, eraser and
		/// navigation shown. Only the stick and shadow under the animation's parent stay visible.
		/// </summary>
		public void OnAnimationEnded(AUAnimations anim)
		{
			GameObject.Find("CrayonPainterPrefab").GetComponent<CrayonPainter>().enabled = true;
            mCrayonPainter.EnableBrushMode();
			resetEraseButtonPosition();
			mEventManager.OnChalkSelectionDone();
			enableEraser();
			ShowChalkNavigationBox();
			HideChalkObjectTree(anim.transform.parent.gameObject, true);
			mDrawPhaseHintManager.SetShowingHint(true);
		}

		/// <summary>
		/// The button for the current colour is hidden and disabled so it cannot be picked again.
		/// Every other child with an AUButton is shown, locked colours included, which OnButtonUp
		/// then filters.
		/// </summary>
		private void ShowChalkNavigationBox()
		{
			mGoColorNavigation.SetActive(true);
			foreach(Transform child in mGoColorNavigation.transform)
			{
				if(mAuCurrentButton != null && child.name == mAuCurrentButton.name)
				{
					child.GetComponent<AUButton>().enabled = false;
					child.renderer.enabled = false;
				}
				else if (child.GetComponent<AUButton>() != null)
				{
					child.GetComponent<AUButton>().enabled = true;
					child.renderer.enabled = true;
				}
			}
		}

		private void HideChalkNavigationBox()
		{
			foreach(Transform child in mGoColorNavigation.transform)
			{
				if (child.GetComponent<AUButton>() != null)
				{
					child.GetComponent<AUButton>().enabled = false;
					child.renderer.enabled = false;
				}
			}
			mGoColorNavigation.SetActive(false);
		}

		#region CalmeniaBkEngTextBlockListener implementation
		public void TextBlockStarted (CalmeniaBkEngChalkboxTextBlock tb)
		{
		}
		
		public void TextBlockStopped (CalmeniaBkEngChalkboxTextBlock tb)
		{
		}
		#endregion

		#region IAUTouchListener implementation

		public void OnLayerTouchedEnded (string name)
		{
		}

		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			return false;
		}

		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
		}
		#endregion

		/// <summary>
		/// Detaching from the parent is required before DontDestroyOnLoad, which only keeps root
		/// objects alive across the scene load.
		/// </summary>
		private void PlayChalkColorNavigationAnimation()
		{
			if (mGoColorNavigation == null)
			{
				return;
			}
			mGoColorNavigation.transform.parent = null;
			DontDestroyOnLoad(mGoColorNavigation);
		}

		public void OnSceneWillChange(AUScene scene)
		{
		}
		
		/// <summary>
		/// Enables the buttons held back in Start and advances the event sequence.
		/// </summary>
		public void OnSceneTransitionEnded (AUScene scene)
		{
			mHTNB.EnableHomeButton();
			mHTNB.EnableTextButton();
			mHTNB.EnableNextButton();
			EventManager.NextEvent();
		}

		private void HideCurrentActiveChalkStick()
		{
			// Only starts the fade; Update performs it over the following frames.
			mHideActiveChalkStick = true;
		}

		public void ShowPopUpAlert()
		{
			// Once the hint has been shown, the alert is skipped and the event sequence simply
			// advances.
			if (mIsColorHintShown == true)
			{
				EventManager.NextEvent();
				return;
			}
			
			//Hide the hint glow
			HideChalkGlowHint();
			
			GameObject.Find("AlertPopUp").renderer.enabled = true;
			
			mOKbutton.renderer.enabled = true;
			mOKbutton.GetComponent<AUButton>().enabled = true;
			//Show the hint
			mIsColorHintShown = true;
			mCrayonPainter.enabled = false;
			mChalkButton.GetComponent<AUButton>().enabled = false;
			
			//Disable buttons
			GameObject.Find("HTNB_Home").GetComponent<AUButton>().enabled = false;
			GameObject.Find("HTNB_Next").GetComponent<AUButton>().enabled = false;
			GameObject.Find("HTNB_Text").GetComponent<AUButton>().enabled = false;
			// BlueButton is the only colour button disabled here, alongside the painter, eraser,
			// chalk and HTNB buttons.
			GameObject.Find("BlueButton").GetComponent<AUButton>().enabled = false;
			mEraseButton.GetComponent<AUButton>().enabled = false;
		}

		public void HidePopUpAlert()
		{
			mOKbutton.renderer.enabled = false;
			mOKbutton.GetComponent<AUButton>().enabled = false;
			GameObject.Find("AlertPopUp").renderer.enabled = false;
			mCrayonPainter.enabled = true;
			mChalkButton.GetComponent<AUButton>().enabled = true;
			
			GameObject.Find("HTNB_Home").GetComponent<AUButton>().enabled = true;
			GameObject.Find("HTNB_Next").GetComponent<AUButton>().enabled = true;
			GameObject.Find("HTNB_Text").GetComponent<AUButton>().enabled = true;
			GameObject.Find("BlueButton").GetComponent<AUButton>().enabled = true;
			mEraseButton.GetComponent<AUButton>().enabled = true;
		
			//This is to force user to click the next button on the alert popup
			//in case he is not aware of OK button
			//However, if the user clicks ok button, we should NOT navigate to scene transition
			OnNextButtonClickedDrawPhase();
			EventManager.NextEvent();
		}

		//Called as a response to either a next button click or the chalk selected response
		private void OnNextButtonClickedDrawPhase()
		{
			//No button will work until the color hints is shown
			if (mIsColorHintShown == false)
			{
				//popup is still alive
				return;
			}

			// Reached only after the alert has been seen. It hides the eraser and chalk buttons
			// and stops painting before switching paintings.
			DisableEraserButton();
			
			mCrayonPainter.DisablePaintingMode();
			
			//Set the Painting to the next painting in the order
			if (mCurrentChalkColorIndex + 1 < ChalkColorNames.Length)
			{
                // For example, at Brown (2) this loads the "Green" painting.
                mCrayonPainter.LoadPainting(ChalkColorNames[mCurrentChalkColorIndex + 1]);
			}
			else
			{
                // At Red (7), index 8 is out of range, so no painting is loaded and later Next
                // events are ignored.
                mCrayonPainter.LoadPainting(null);
                mNextForRedColorReceived = true;
            }
			
			// Clearing the current button makes ShowChalkNavigationBox show every colour button
			// after the fade.
			mAuCurrentButton = null;
	        UpdateGlowSprite(mCurrentChalkColorIndex + 1);
		    HideCurrentActiveChalkStick();
			
			// The cap keeps the index at Red or below. For example, going from 3 to 4 while the
			// maximum is 3 raises it to 4 and writes "4" to the file. Revisiting an earlier colour
			// never lowers the maximum.
			if (mCurrentChalkColorIndex < 7)
			{
				mCurrentChalkColorIndex++;
				//update the player prefs
				if (mMaxUnlockedChalks < mCurrentChalkColorIndex)
				{
					mMaxUnlockedChalks = mCurrentChalkColorIndex;
					UpdatePlayerPrefs(ChalkColorNames[mCurrentChalkColorIndex - 1]);
				}
			}
		}

		/// <summary>
		/// For example, with mMaxUnlockedChalks at 3, Green (3) is enabled and Purple (4) is not.
		/// </summary>
		private bool IsThisColorEnabled(ChalkColor cc)
		{
			int colorINdex = (int)cc;
			if (colorINdex <= mMaxUnlockedChalks)
			{
				return true;
			}
			
			return false;
		}

		public void DestroyAllPrefabInstances()
		{
            // Uses DestroyImmediate so the old instance is gone before UnloadUnusedAssets runs and
            // frees the assets it used.
            DestroyImmediate(CurrentAnimContainerInstance);
			Resources.UnloadUnusedAssets();
		}

		#region AUButtonListener implementation

		public void OnButtonDown (AUButton button)
		{
			// Eraser mode hides the stick and shadow named after the painter's current colour and
			// shows the chalk button so the user can switch back.
			if (button == mEraseButton.GetComponent<AUButton>())
			{
                            mCrayonPainter.EnableEraserMode();
                            mCrayonPainter.setBrushTexture();
				mChalkButton.renderer.enabled = true;
				mChalkButton.GetComponent<AUButton>().enabled = true;
				mChalkButtonShadow.renderer.enabled = true;
				GameObject.Find("ChalkAnimationStick" + mCrayonPainter.GetCurrentColor()).renderer.enabled=false;
				GameObject.Find("ChalkAnimationShadow" + mCrayonPainter.GetCurrentColor()).renderer.enabled=false;
			}
			else if (button == mChalkButton.GetComponent<AUButton>())
			{
                            mCrayonPainter.EnableBrushMode();
                            mCrayonPainter.setBrushTexture();
				// The painter is disabled while the stick and shadow are moved back to their fixed
				// drawing position, then enabled again.
				mCrayonPainter.enabled = false;
				mChalkButton.renderer.enabled = false;
				mChalkButton.GetComponent<AUButton>().enabled = false;
				mChalkButtonShadow.renderer.enabled = false;
				GameObject.Find("ChalkAnimationStick" + mCrayonPainter.GetCurrentColor()).renderer.enabled=true;
				GameObject.Find("ChalkAnimationShadow" + mCrayonPainter.GetCurrentColor()).renderer.enabled=true;
                GameObject.Find("ChalkAnimationStick" + mCrayonPainter.GetCurrentColor()).transform.localPosition = new Vector3(-28, 180 + 286, -995);
                GameObject.Find("ChalkAnimationShadow" + mCrayonPainter.GetCurrentColor()).transform.localPosition = new Vector3(-45, 180 + 286, -995);
                resetEraseButtonPosition();
                mCrayonPainter.enabled = true;
			}
		}
		
		/// <summary>
		/// A colour button acts only when that colour is unlocked. A locked colour falls through to
		/// the OK check and then to the debug log.
		/// </summary>
		public void OnButtonUp (AUButton button)
		{
			if (button == mColorBlue && IsThisColorEnabled(ChalkColor.Blue))
			{
				OnChalkSelected(button, ChalkColor.Blue);
			}
			else if (button == mColorYellow && IsThisColorEnabled(ChalkColor.Yellow))
			{
				OnChalkSelected(button, ChalkColor.Yellow);
			}
			else if (button == mColorBrown && IsThisColorEnabled(ChalkColor.Brown))
			{
				OnChalkSelected(button, ChalkColor.Brown);
			}
			else if (button == mColorGreen && IsThisColorEnabled(ChalkColor.Green))
			{
				OnChalkSelected(button, ChalkColor.Green);
			}
			else if (button == mColorPurple && IsThisColorEnabled(ChalkColor.Purple))
			{
				OnChalkSelected(button, ChalkColor.Purple);
			}
			else if (button == mColorBlack && IsThisColorEnabled(ChalkColor.Black))
			{
				OnChalkSelected(button, ChalkColor.Black);
			}
			else if (button == mColorWhite && IsThisColorEnabled(ChalkColor.White))
			{
				OnChalkSelected(button, ChalkColor.White);
			}
			else if (button == mColorRed && IsThisColorEnabled(ChalkColor.Red))
			{
				OnChalkSelected(button, ChalkColor.Red);
			}
			else if (button == mOKbutton.GetComponent<AUButton>())
			{
				HidePopUpAlert();
			}
			else
			{
				if (Debug.isDebugBuild)
				{
					Debug.Log("No Button found in DrawPhase named " + button);
				}
			}
		}

		public void resetEraseButtonPosition()
		{
			// Fixed position that the eraser returns to after drawing resumes or a chalk animation
			// ends.
			mEraseButton.transform.localPosition = new Vector3(912.0f, 385.0f, -5.0f);
		}
		#endregion
	}
}
