/*
 * Runs a fixed script of storybook events (scene loads, text blocks, sprite and scalar animations,
 * glow hints, renderer toggles, delays) by walking the mEventList table one entry per frame.
 * Callers and completion callbacks only raise the static request counter mRequestedEventIndex
 * through NextEvent, and Update executes the next entry whenever mEventIndex lags behind it.
 * Events that should advance when they finish leave a one-shot key in mHashtable, which the
 * animation, scalar-animation and text-block callbacks consume before calling NextEvent. Progress
 * is saved to PlayerPrefs as the highest recorded index, and StartEvents uses it to resume from
 * the start of the matching scene. The Home, Text, Next and Bonus buttons, the cover-page overlay
 * and the IEventManager listener set through SetListener plug into this loop to pause, skip or
 * redirect it.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Calmenia.BookEngine.ChalkBox 
{
	public class EventManager : MonoBehaviour, AUAnimationsListener, CalmeniaBkEngTextBlockListener, GlowSpriteListener,IHomeTextNextBonusButton
	{
		private const string EVENT_MANAGER_PLAYER_PREFS_KEY = "CALMENIA_BOOKENGINE_CHALKBOX_EVENT_MANAGER_PLAYER_PREFS_KEY";
		/// <summary>
		/// Static, so it is shared across scenes and survives this manager being destroyed; every
		/// listener callback here checks it for null except the Draw-phase branch of OnHomeButton.
		/// </summary>
		private static IEventManager mStaticListener;
		public static string mChalkSelectedFromTransitionPhase;

		/// <summary>
		/// Each kind is dispatched in ExecuteEvent; RenderDisable, RenderEnable, MileStone,
		/// ExitingSubScene and DestroyObject advance by themselves, while Empty without
		/// animationReverse and GlowSprite wait for an outside NextEvent.
		/// </summary>
		public enum eType {
			Scene,
			TextBlock,
			GlowSprite,
			Animation,
			ScalarAnimation,
			RenderDisable,
			RenderEnable,
			DestroyObject,
			ExitingSubScene,
			AlertPopUp,
			Empty,
			Delay,
			MileStone
		}

		/// <summary>
		/// Selects the play call in InitAnimation: Loop and Once play the whole clip, and the
		/// Limited forms pass startFrame and endFrame through.
		/// </summary>
		public enum eAnimationType
		{
			Once,
			Loop,
			OnceLimited,
			LoopLimited
		}
	
		/// <summary>
		/// Read by ExecuteEvent: Immediate requests the next event as soon as this one starts,
		/// EndOfEvent registers a completion key so the end callback advances, and
		/// ImmediateAndEndOfEvent does both, so together with a following Empty entry it lets the
		/// script run on and then continue again on completion. WaitForNextEventTrigger is the
		/// default value and adds neither behaviour.
		/// </summary>
		public enum eNextEventType
		{
			WaitForNextEventTrigger,
			Immediate,
			EndOfEvent,
			ImmediateAndEndOfEvent,
		}
		
		private GameObject mObjectToDisable;
		private UnityEngine.Object mCoverScenePrefab;
		private GameObject mCoverSceneInstance;
		public static GameObject mGoCurrentTextBlock;
		public static GameObject mGoCurrentAnimation;
		public static GameObject mGoCurrentScalarAnimation;
		private HomeTextNextBonusButton mHTNB;
		/// <summary>
		/// Mirrors the Text button: when true, InitTextBlock skips text blocks, and Empty events
		/// marked animationReverse stop auto-advancing.
		/// </summary>
		private bool mDisableTextBlock;
		private GlowSprite mCurrentHintGlowSprite;
		/// <summary>
		/// One-shot flag set by the Next button in the Draw phase; the next InitGlowHint call
		/// clears it and shows nothing.
		/// </summary>
		private bool mDontShowGlowHint;
		private string mNextEventString = "_NEXT_EVENT_";
		private string mRenderString = "_RENDERER_";

		/// <summary>
		/// Holds one-shot flags keyed by object name plus mNextEventString (advance when this
		/// object finishes) or mRenderString (hide the renderer when this animation ends); each is
		/// removed when it is read.
		/// </summary>
		private Hashtable mHashtable = new Hashtable();
		public bool mIsCoverPageShown;
		private CalmeniaBkEngChalkboxCoverPage mCoverPage;
		public static string mApplicationLoadedLevelName = "CalmeniaBkEngChalkboxCoverpage";
		public static string mApplicationPreviousLoadedLevelName = null;
		public static bool mIsGameEnded = false;
		public static bool mIsBookEngineInitiated = false;
		private static bool mIsDebugEventEnabled = false;
		public static bool mIsLoadingFromPlayerPref = false; 

		/// <summary>
		/// Assumes a "HomeTextNextBonus" object exists; GameObject.Find returning null makes
		/// GetComponent throw before the null check can log.
		/// </summary>
		private void Init_HTNB_Buttons()
		{
			mHTNB = GameObject.Find("HomeTextNextBonus").GetComponent<HomeTextNextBonusButton>();
			if (mHTNB ==null) {
				Debug.LogError("mHTNB is null");
			}		
			mHTNB.SetListener(this);
		}

		/// <summary>
		/// In Draw phase the listener is told first; after the game has ended (outside the
		/// Transition phase) or in the Bonus phase the manager and button bar are destroyed and the
		/// cover scene is loaded directly.
		/// </summary>
		void IHomeTextNextBonusButton.OnHomeButton() {
			if (mApplicationLoadedLevelName == "CalmeniaBkEngChalkboxDrawPhase") {
				mStaticListener.OnHomeButtonClicked();
			}

			if ((mIsGameEnded && mApplicationLoadedLevelName != "CalmeniaBkEngChalkBoxTransitionPhase") || mApplicationLoadedLevelName=="CalmeniaBkEngChalkboxBonusPhase") {
				Destroy(this.gameObject);
				Destroy(GameObject.Find("HomeTextNextBonus"));
				ChangeScene("CalmeniaBkEngChalkboxCoverpage",AUSceneTransition.TransitionType.None);
				return;
			}
			
			// The cover prefab is loaded only once mCoverPage has been cleared, which
			// OnHidingCoverPage does; the callback instantiates it, shows it and pauses whatever
			// is playing.
			if (!mCoverPage) {
				MyDebugLog("loading cover scene as a prefab");
				AUAssetLoader.LoadResources(new CoroutineManager(this),PageManager.Instance.ResourceAssetBundleURL,1, "ChalkBoxCoverScenePrefab",
			               (UnityEngine.Object val) =>
			               {
								mCoverScenePrefab = val;	
								mCoverSceneInstance = (GameObject)Instantiate(mCoverScenePrefab);
								mCoverPage = mCoverSceneInstance.GetComponent<CalmeniaBkEngChalkboxCoverPage>();
								mCoverPage.ShowCoverPage();
								PausePlayingEvents();
								return;		
							});
				
				return;
			}	
			else{
				Debug.LogError("Wasn't supposed to reach at this point");
			}
		}

		void IHomeTextNextBonusButton.OnTextButton(bool on) {
			MyDebugLog("Text button clicked: callback");
			mDisableTextBlock = !on;
		}

		/// <summary>
		/// Sets mDontShowGlowHint only when a text block is showing in the Draw phase, so skipping
		/// ahead suppresses the glow hint that follows it in the script.
		/// </summary>
		void IHomeTextNextBonusButton.OnNextButton() {
			MyDebugLog("Next button clicked: callback");
			if (mGoCurrentTextBlock != null && mApplicationLoadedLevelName == "CalmeniaBkEngChalkboxDrawPhase") {
				mDontShowGlowHint = true;
			}

			if (mStaticListener	!= null) {
				mStaticListener.OnNextButtonClicked();
			}
			else {
				Debug.LogError("listener not set for "+mApplicationLoadedLevelName);
			}
		}

		/// <summary>
		/// Forwards to the same OnNextButtonClicked callback as the Next button.
		/// </summary>
		void IHomeTextNextBonusButton.OnBonusButton() {
			MyDebugLog("Bonus button clicked: callback");
			if (mStaticListener !=null) {
			 	mStaticListener.OnNextButtonClicked();
			}
		}

		/// <summary>
		/// Static so scene scripts can register before or without holding a reference to this
		/// manager; the last caller wins.
		/// </summary>
		public static void SetListener(IEventManager listener)
		{
			if (mIsDebugEventEnabled && Debug.isDebugBuild) {
				Debug.Log("Updating the listener from "+mStaticListener +" to "+listener);
			}
			mStaticListener = listener;
		}

		private void MyDebugLog(string s)
		{
			if (mIsDebugEventEnabled && Debug.isDebugBuild) {
				Debug.Log(s);
			}
		}

		/// <summary>
		/// One script entry; fields left unset keep their defaults (nt = WaitForNextEventTrigger,
		/// animationType = Once, frames 0, disableObjectName null), and ExecuteEvent reads only the
		/// fields relevant to t.
		/// </summary>
		struct sEvent
		{
			public eType t;
			public string objectName;
			public eNextEventType nt;  
			public bool renderDisable;
			public eAnimationType animationType;
			public bool animationReverse;
			public int startFrame;
			public int endFrame;
			public float delayTime;
			public string disableObjectName;
		}

		/// <summary>
		/// Maps a scene name to the index of its Scene entry in mEventList; eventNumber is -1 until
		/// UpdateSceneEventInfo fills it in Start, and StartEvents searches it in order, so entries
		/// must stay in ascending event order.
		/// </summary>
		struct sSceneEventInfo
		{
			public string sceneName;
			public int eventNumber;
		}

		private sSceneEventInfo[] mSceneEventInfo = {
			new sSceneEventInfo() {
				sceneName = "CalmeniaBkEngChalkboxCoverPage",
				eventNumber=-1
			},
			new sSceneEventInfo() {
				sceneName = "CalmeniaBkEngChalkboxIntroPhase",
				eventNumber = -1
			},
			new sSceneEventInfo() {
				sceneName = "CalmeniaBkEngChalkboxDrawPhase",
				eventNumber = -1
			},
			new sSceneEventInfo() {
				sceneName = "CalmeniaBkEngChalkBoxEndPhase",
				eventNumber = -1
			},
			new sSceneEventInfo() {
				sceneName = "CalmeniaBkEngChalkBoxTransitionPhase",
				eventNumber = -1
			}
		};

		/// <summary>
		/// The whole script in play order. Indices matter: they are saved to PlayerPrefs, compared
		/// with mMaxPlayedEventIndex and looked up by name, so inserting or removing entries shifts
		/// saved progress. For example the Intro scene is index 1 and the Draw-phase scene is index
		/// 17.
		/// </summary>
		private sEvent[] mEventList = {

			new sEvent() {
				t = eType.Scene,
				objectName = "CalmeniaBkEngChalkboxCoverPage", 
			}, 
			new sEvent() {
				t = eType.Scene,
				objectName = "CalmeniaBkEngChalkboxIntroPhase", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockOne", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockTwo", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.MileStone,
				objectName = "", 
			}, 
			new sEvent() {
				t = eType.RenderDisable,
				objectName = "HTNB_Next", 
			}, 
			new sEvent() {
				t = eType.GlowSprite,
				objectName = "HintGlowSprite", 
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "ChalkboxAnimOne", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "ChalkboxAnimTwo", 
				disableObjectName = "ChalkboxAnimOne",
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "ChalkboxAnimThree", 
				disableObjectName = "ChalkboxAnimTwo",
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.MileStone,
				objectName = "", 
			}, 
			new sEvent() {
				t = eType.RenderEnable,
				objectName = "HTNB_Next", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockThree", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockFour", 
			}, 
			new sEvent() {
				t = eType.ScalarAnimation,
				objectName = "ChalkboxAnimFour", 
				disableObjectName = "ChalkboxAnimThree",
				nt = eNextEventType.Immediate,
			}, 
			new sEvent() {
				t = eType.ScalarAnimation,
				objectName = "Shadow", 
				nt = eNextEventType.Immediate,
			}, 
			new sEvent() {
				t = eType.ScalarAnimation,
				objectName = "Canvas", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.Scene,
				objectName = "CalmeniaBkEngChalkboxDrawPhase", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockFive", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.GlowSprite,
				objectName = "GlowHint", 
			}, 
			new sEvent() {
				t = eType.AlertPopUp,
				objectName = "AlertPopUp", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockSix", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.GlowSprite,
				objectName = "GlowHint", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockSeven", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.GlowSprite,
				objectName = "GlowHint", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockEight", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.GlowSprite,
				objectName = "GlowHint", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockNine", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.GlowSprite,
				objectName = "GlowHint", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockTen", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.GlowSprite,
				objectName = "GlowHint", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockEleven", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.GlowSprite,
				objectName = "GlowHint", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockTwelve", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.GlowSprite,
				objectName = "GlowHint", 
			}, 
			new sEvent() {
				t = eType.MileStone,
				objectName = "", 
			}, 
			new sEvent() {
				t = eType.Scene,
				objectName = "CalmeniaBkEngChalkBoxEndPhase", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockThirteen", 
				nt = eNextEventType.ImmediateAndEndOfEvent,
			}, 
			new sEvent() {
				t = eType.ScalarAnimation,
				objectName = "InitialVisibleObjects", 
				nt = eNextEventType.Immediate,
			}, 
			new sEvent() {
				t = eType.Empty,
				objectName = "", 
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "anim_ph10_prt01a_boy", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockFourteen", 
				nt = eNextEventType.ImmediateAndEndOfEvent,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "anim_ph10_prt01b_boy", 
				disableObjectName = "anim_ph10_prt01a_boy",
				animationType = eAnimationType.LoopLimited,
				endFrame = 11,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "anim_ph10_pt01b_turtle", 
				nt = eNextEventType.Immediate,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "anim_ph10_prt01b_boy", 
				nt = eNextEventType.EndOfEvent,
				animationType = eAnimationType.OnceLimited,
				startFrame = 11,
				endFrame = -1,
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockFifteen", 
				nt = eNextEventType.ImmediateAndEndOfEvent,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "anim_ph10_prt01c_boy", 
				disableObjectName = "anim_ph10_prt01b_boy",
				animationType = eAnimationType.LoopLimited,
				endFrame = 18,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "anim_ph10_pt01c_turtle", 
				disableObjectName = "anim_ph10_pt01b_turtle",
				nt = eNextEventType.ImmediateAndEndOfEvent,
			}, 
			new sEvent() {
				t = eType.Delay,
				objectName = "", 
				delayTime = 0.6f,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "anim_ph10_prt01c_boy", 
				animationType = eAnimationType.OnceLimited,
				startFrame = 19,
				endFrame = -1,
			}, 
			new sEvent() {
				t = eType.Delay,
				objectName = "", 
				delayTime = 1f,
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockSixteen", 
				nt = eNextEventType.ImmediateAndEndOfEvent,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "anim_ph10_pt01d_boy", 
				disableObjectName = "anim_ph10_pt01c_turtle",
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.Empty,
				objectName = "", 
				animationReverse = true,
			}, 
			new sEvent() {
				t = eType.DestroyObject,
				objectName = "anim_ph10_pt01d_boy", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockSeventeen", 
				renderDisable = true,
				nt = eNextEventType.ImmediateAndEndOfEvent,
			}, 
			new sEvent() {
				t = eType.ExitingSubScene,
				objectName = "", 
			}, 
			new sEvent() {
				t = eType.Empty,
				objectName = "", 
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "anim_ph10_pt02b_boat", 
				renderDisable = true,
				nt = eNextEventType.ImmediateAndEndOfEvent,
			}, 
			new sEvent() {
				t = eType.DestroyObject,
				objectName = "anim_ph10_pt02a_boat", 
			}, 
			new sEvent() {
				t = eType.Empty,
				objectName = "", 
			}, 
			new sEvent() {
				t = eType.DestroyObject,
				objectName = "anim_ph10_pt02b_boat", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockEighteen", 
				nt = eNextEventType.ImmediateAndEndOfEvent,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "anim_ph10_pt02b_turtle", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.Empty,
				objectName = "", 
				animationReverse = true,
			}, 
			new sEvent() {
				t = eType.Delay,
				objectName = "", 
				delayTime = 1f,
			}, 
			new sEvent() {
				t = eType.Scene,
				objectName = "CalmeniaBkEngChalkBoxTransitionPhase", 
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockNineteen", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.TextBlock,
				objectName = "TextBlockTwenty", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "ph11_trans_chk_down", 
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "ph11_trans_box_close", 
				disableObjectName = "ph11_trans_chk_down",
				nt = eNextEventType.ImmediateAndEndOfEvent,
			}, 
			new sEvent() {
				t = eType.RenderDisable,
				objectName = "ph11_trans_lid_underlay", 
			}, 
			new sEvent() {
				t = eType.RenderDisable,
				objectName = "ph11_trans_box_overlay01", 
			}, 
			new sEvent() {
				t = eType.Empty,
				objectName = "", 
			}, 
			new sEvent() {
				t = eType.Animation,
				objectName = "ph11_trans_box_jump", 
				renderDisable = true,
				disableObjectName = "ph11_trans_box_close",
				nt = eNextEventType.EndOfEvent,
			}, 
			new sEvent() {
				t = eType.MileStone,
				objectName = "", 
			}, 
			new sEvent() {
				t = eType.ExitingSubScene,
				objectName = "", 
			}, 
			new sEvent() {
				t = eType.Empty,
				objectName = "", 
			}, 

		};


		/// <summary>
		/// Static counters: mEventIndex is the last executed entry and mRequestedEventIndex the
		/// last requested one; the gap between them is how many entries Update still has to run,
		/// one per frame.
		/// </summary>
		private static int mEventIndex=0;
		private static int mRequestedEventIndex = mEventIndex;
		/// <summary>
		/// Highest index recorded by UpdatePlayerPrefs, or -1 when nothing is stored;
		/// ExecuteNextEvent and InitTextBlock use it to skip already-played entries.
		/// </summary>
		private static int mMaxPlayedEventIndex = -1;

		/// <summary>
		/// Checks only the upper bound; callers always pass mEventIndex or mEventIndex + 1, which
		/// are not negative.
		/// </summary>
		private bool IsValidIndex(int index)
		{
			if (mEventList.Length - 1 < index) {
				Debug.LogError("Event index out of bound");
				MyDebugLog("In next event: event index = "+index+" total "+mEventList.Length);
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Reports true past the end of the list as well as for any non-TextBlock entry.
		/// </summary>
		private bool IsNextEventNotTextBlock()
		{
			 
			if (!IsValidIndex (mEventIndex+1)) {
				return true;
			}
			
			if (mEventList[mEventIndex+1].t == eType.TextBlock ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the first matching entry, so for repeated names such as "GlowHint" it gives 19;
		/// when nothing matches it logs and returns mEventList.Length.
		/// </summary>
		public int GetIndexFromObjectName(string name)
		{
			int i = -1;
			for (i=0;i<mEventList.Length;i++) {
				if (mEventList[i].objectName == name) {
					MyDebugLog("Found "+name+"at index "+i);
					break;
				}	
			}

			if (i==mEventList.Length) {
				Debug.LogError("Could not find object name "+name+" in event list");
			}

			return i;
		}
		
		/// <summary>
		/// Only records the request; the event itself runs on a later Update, so calls made during
		/// ExecuteEvent or from callbacks never re-enter it. Two calls in one frame run two events
		/// on two successive frames.
		/// </summary>
		public static void NextEvent()
		{
			Resources.UnloadUnusedAssets();
			mRequestedEventIndex++;
			if (mIsDebugEventEnabled && Debug.isDebugBuild) {			
				Debug.Log("Requested "+mRequestedEventIndex+" Current = "+mEventIndex);
			}
		}

		/// <summary>
		/// Sets the pair so the gap is exactly one: NextEvent(5) leaves mEventIndex 4 and requested
		/// 5, and the next Update runs entry 5.
		/// </summary>
		private static void NextEvent(int requestIndex)
		{
			mRequestedEventIndex = requestIndex;
			mEventIndex = mRequestedEventIndex-1;
		}

		/// <summary>
		/// Leaves both counters at 0 with no pending request; the next NextEvent then runs entry 1,
		/// the Intro scene, so entry 0 is only a starting position.
		/// </summary>
		public void ResetEventIndex()
		{
			MyDebugLog("Reseting the index to 0 from "+mEventIndex);
			SetEventIndex(0);
			mMaxPlayedEventIndex = -1;
			mIsGameEnded = false;
			mGoCurrentAnimation = null;
			mGoCurrentScalarAnimation = null;
			mGoCurrentTextBlock = null;

			mIsCoverPageShown = false;
		}

		/// <summary>
		/// Clears any pending requests, because the requested index is made equal to the current
		/// one.
		/// </summary>
		private void SetEventIndex(int index)
		{
			MyDebugLog("Setting event to index "+index+" = "+mEventList[index].objectName);
			mEventIndex = index;
			mRequestedEventIndex = mEventIndex;
		}

		/// <summary>
		/// The listener is notified with the new name before the current and previous level names
		/// are updated, so it can still read the old one.
		/// </summary>
		private static void UpdateChangeSceneVariables(string LevelName)
		{
			if (mStaticListener != null) {
				mStaticListener.OnSceneWillChange(LevelName);
			}
			mApplicationPreviousLoadedLevelName = mApplicationLoadedLevelName;
			mApplicationLoadedLevelName = LevelName;
		}

		/// <summary>
		/// The Next button is disabled before the scene switch; scene scripts are expected to
		/// re-enable it, for example through OnChalkSelectionDone.
		/// </summary>
		public void ChangeScene(string LevelName,AUSceneTransition.TransitionType type)
		{
			mHTNB.DisableNextButton();
			UpdateChangeSceneVariables(LevelName);

			AUScene.ChangeScene(LevelName,type);
		}

		/// <summary>
		/// The completion key is registered before the event starts, so an animation or text block
		/// that ends at once still finds it.
		/// </summary>
		private void ExecuteEvent(sEvent e)
		{	
			if (e.nt == eNextEventType.EndOfEvent || e.nt == eNextEventType.ImmediateAndEndOfEvent) {
				MyDebugLog("Execute at the end of "+e.objectName);
				if (!mHashtable.ContainsKey(e.objectName+mNextEventString)) {
					mHashtable.Add(e.objectName+mNextEventString,eNextEventType.EndOfEvent);
				}
			}

			if (e.t == eType.Scene) {
				MyDebugLog("Loading scene "+e.objectName);
				// Once the game has ended, reaching the End-phase scene jumps straight to the
				// Transition-phase scene entry: SetEventIndex(index - 1) followed by NextEvent
				// makes the next Update run that entry.
				if (e.objectName == "CalmeniaBkEngChalkBoxEndPhase" && mIsGameEnded) {
					int i,index=-1;
					for (i=0;i<mSceneEventInfo.Length;i++) {
						if (mSceneEventInfo[i].sceneName == "CalmeniaBkEngChalkBoxTransitionPhase") {
							break;
						}
					}
					
					index = mSceneEventInfo[i].eventNumber;
					MyDebugLog("Load scene "+mEventList[index].objectName);
					SetEventIndex(index-1);
					NextEvent();
				}
				else {
					ChangeScene(e.objectName,AUSceneTransition.TransitionType.None);
				}
				
			}
			else if (e.t == eType.TextBlock) {
				InitTextBlock(e.objectName);
			}
			else if (e.t == eType.GlowSprite) {
				InitGlowHint(e.objectName);
			}
			else if (e.t == eType.AlertPopUp) {
				if (mStaticListener != null) {
					mStaticListener.OnAlertPopUpTriggered();
				}
				else {
					Debug.LogError("Static listener is not set");
				}
			}
			else if (e.t == eType.Animation) {
				InitAnimation(e.objectName,e.animationType,e.startFrame,e.endFrame,e.disableObjectName);
			} 
			else if (e.t == eType.ScalarAnimation) {
				InitScalarAnimation(e.objectName,e.animationReverse,e.disableObjectName);
			}
			else if (e.t == eType.RenderDisable) {
				// GameObject.Find must succeed here, because a missing object makes the renderer
				// access throw instead of advancing.
				GameObject.Find(e.objectName).renderer.enabled = false;
				NextEvent();
			}
			else if (e.t == eType.MileStone) {
				NextEvent();
			}
			else if (e.t == eType.RenderEnable) {
				GameObject.Find(e.objectName).renderer.enabled = true;
				if (e.objectName == "HTNB_Bonus") {
					mHTNB.EnableBonusButton();
				}
				NextEvent();
			}
			else if (e.t == eType.ExitingSubScene) {
				if (mStaticListener != null) {
					mStaticListener.OnSubSceneChangeTriggered();
				}
				NextEvent();
			}
			else if (e.t == eType.Empty) {
				// An Empty entry normally parks the script until some completion callback calls
				// NextEvent; with animationReverse it advances at once unless text blocks are
				// disabled.
				if (e.animationReverse) {
					if (!mDisableTextBlock) {
						NextEvent();
					}
				}
				else {
					MyDebugLog("Waiting for next event to happen");
				}
			}
			else if(e.t == eType.DestroyObject) {
				GameObject tempObj = GameObject.Find(e.objectName);
				if (tempObj == null) {
					Debug.LogError("Could not find object "+e.objectName);
				}
				Destroy(tempObj);
				NextEvent();
			}
			else if(e.t == eType.Delay) {
				// The coroutine calls NextEvent after the wait, so the entry counts as finished
				// only when the time has passed.
				StartCoroutine(Delay(e.delayTime));
			}
			else {
				Debug.LogError("Invalid event type"+e.t);
				return;
			}

			// Registered after the event starts; DisableRenderingForThisObject consumes it when
			// the animation ends.
			if (e.renderDisable) {
				mHashtable.Add(e.objectName+mRenderString,true);
			}

			// Example: TextBlockThirteen (ImmediateAndEndOfEvent) advances at once to
			// InitialVisibleObjects (Immediate), which advances to an Empty entry that waits; when
			// the text block ends, its completion key advances past the Empty entry to the boy
			// animation.
			if (e.nt == eNextEventType.Immediate || e.nt == eNextEventType.ImmediateAndEndOfEvent) {
				NextEvent();
			}
		}

		IEnumerator Delay(float sec) 
		{
			yield return new WaitForSeconds(sec);
			NextEvent();
		}

		/// <summary>
		/// Hides the named object's renderer after a short wait, giving it at least one frame to
		/// appear first.
		/// </summary>
		IEnumerator DisbaleRenderer(string name) 
		{
			yield return new WaitForSeconds(0.01f);
			GameObject.Find(name).renderer.enabled = false;
		}

		/// <summary>
		/// Static state such as the event counters and the listener stays set after the manager is
		/// destroyed.
		/// </summary>
		public void EndEvents()
		{
			mHTNB.DeInit();
			Destroy(this.gameObject);
		}

		/// <summary>
		/// Resumes at the start of the scene holding the saved progress. Example: saved index 12
		/// lies below the Draw-phase scene (17), so the search stops at i = 2 and picks the Intro
		/// scene (1); SetEventIndex(0) and NextEvent then run entry 1. A saved index past every
		/// scene entry picks the last scene.
		/// </summary>
		public void StartEvents()
		{
			GetPlayerPrefs();
			if (mMaxPlayedEventIndex > 0) {
				int i,index=-1;
				for (i=0;i<mSceneEventInfo.Length;i++) {
					if (mMaxPlayedEventIndex < mSceneEventInfo[i].eventNumber) {
						break;
					}
				}

				index = mSceneEventInfo[i-1].eventNumber;
				MyDebugLog("Load scene "+mEventList[index].objectName);
				SetEventIndex(index-1);
				mIsLoadingFromPlayerPref = true;
			}
			NextEvent();
		}

		/// <summary>
		/// Entries already played are skipped one per frame by requesting the next one instead of
		/// running them; Scene entries always run so the right level loads, and in the Draw phase
		/// nothing is skipped.
		/// </summary>
		public void ExecuteNextEvent()
		{
			mEventIndex++;
			if (!IsValidIndex(mEventIndex)) {
				return;
			}

			sEvent e = mEventList[mEventIndex];
			
			MyDebugLog("In next event: event index = "+mEventIndex+" total "+mEventList.Length+" EventObjectName = "+e.objectName+" event type = "+e.t);

			if (mEventIndex < mMaxPlayedEventIndex && e.t != eType.Scene && mApplicationLoadedLevelName != "CalmeniaBkEngChalkboxDrawPhase") {
				NextEvent();
				return;
			}
			ExecuteEvent(e);
			UpdatePlayerPrefs(e);
		}

		/// <summary>
		/// Only TextBlock, Scene, Animation-free and similar checkpoint entries are saved, and in
		/// the End phase only Scene entries; once the game has ended, only the Transition phase
		/// records progress.
		/// </summary>
		private void UpdatePlayerPrefs(sEvent e) 
		{
			if (e.t == eType.GlowSprite || 
			    e.t == eType.Empty ||
			    e.t == eType.RenderEnable ||
			    e.t == eType.RenderDisable ||		
			    e.t == eType.Animation ||		
			    e.t == eType.ExitingSubScene || 
			    (mApplicationLoadedLevelName == "CalmeniaBkEngChalkBoxEndPhase" && e.t != eType.Scene) ||
			    (mIsGameEnded && mApplicationLoadedLevelName != "CalmeniaBkEngChalkBoxTransitionPhase")			    )			
			{
				return;
			}					
			int eventIndexToUpdate = mEventIndex;

			// A text block saves the index just before it, so on resume the block is not counted
			// as played and shows again. Example: TextBlockThree at 12 saves 11; on resume entry
			// 11 runs and entry 12 plays because 12 > 11.
			if(e.t == eType.TextBlock)
			{
				eventIndexToUpdate --;	
			}			
			
			// Saved progress only grows; replaying earlier entries never lowers it.
			if (mMaxPlayedEventIndex < eventIndexToUpdate) {				
				PlayerPrefs.SetInt(EVENT_MANAGER_PLAYER_PREFS_KEY,eventIndexToUpdate);
				mMaxPlayedEventIndex = eventIndexToUpdate;
				MyDebugLog("Updated the player prefs to event index = "+eventIndexToUpdate);
			}

		}

		/// <summary>
		/// Deletes the saved value and returns the in-memory progress to -1, so nothing is skipped
		/// afterwards.
		/// </summary>
		public void ResetPlayerPrefs()
		{
			MyDebugLog("Deleted player prefs key");
			if (PlayerPrefs.HasKey(EVENT_MANAGER_PLAYER_PREFS_KEY)) {
				PlayerPrefs.DeleteKey(EVENT_MANAGER_PLAYER_PREFS_KEY);
			}
			mMaxPlayedEventIndex = -1;
		}

		/// <summary>
		/// Reads -1 when no key exists, which StartEvents treats as a fresh start.
		/// </summary>
		public void GetPlayerPrefs()
		{
			int eventIndexPlayed = -1;
			if (PlayerPrefs.HasKey(EVENT_MANAGER_PLAYER_PREFS_KEY)) {
				eventIndexPlayed =	PlayerPrefs.GetInt(EVENT_MANAGER_PLAYER_PREFS_KEY);
			}
			
			MyDebugLog("Got the player prefs "+eventIndexPlayed);
			mMaxPlayedEventIndex = eventIndexPlayed;
		}

		/// <summary>
		/// Indexes mEventList with the saved progress, so it needs a stored value of at least 0.
		/// </summary>
		public void GetMaxEventPlayedDetails()
		{
			int eventIndexToLoad = mMaxPlayedEventIndex;
			if (mStaticListener != null) {
				mStaticListener.OnLoadingEventIndexFromPlayerPref(eventIndexToLoad,mEventList[eventIndexToLoad].objectName);
			}
		}

		/// <summary>
		/// Does not call NextEvent; a GlowSprite entry waits until its sprite is touched or another
		/// path advances the script.
		/// </summary>
		private void InitGlowHint(string objectName)
		{
			if (mDontShowGlowHint) {
				mDontShowGlowHint=false;
				return;
			}
			mCurrentHintGlowSprite = GameObject.Find(objectName).GetComponent<GlowSprite>();
			if (mCurrentHintGlowSprite == null) {
				Debug.LogError("Glow sprite not found "+objectName);
				return;
			}
			mCurrentHintGlowSprite.AddListener(this);
			mCurrentHintGlowSprite.renderer.enabled = true;
			mCurrentHintGlowSprite.StartAnimation();
		}
			
		/// <summary>
		/// Touching a visible "GlowHint" restarts the current hint animation, while touching
		/// "HintGlowSprite" is what advances past that entry.
		/// </summary>
		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			String name = "GlowHint";

			if (glow.name == name) {
				GameObject goGlowHint = GameObject.Find(name);
				if (goGlowHint != null && GameObject.Find(name).renderer.enabled == true) {
					InitGlowHint(mCurrentHintGlowSprite.name);
				}	
			}
			else if (glow.name == "HintGlowSprite") {
				NextEvent();
			}
		}

		/// <summary>
		/// Any previous text block is torn down first, which also consumes its pending completion
		/// key.
		/// </summary>
		private void InitTextBlock(string textBlockName)
		{
			if (mGoCurrentTextBlock != null) {
				DestroyTextBlock();
			}
			// Skipped blocks still clear their completion key through
			// SendNextEventForTextBlockEnd, so no stale key can advance the script later;
			// OnLayerTouchedEnded then returns early because no block is current.
			if (mDisableTextBlock || mEventIndex <= mMaxPlayedEventIndex) {
				if (mEventIndex <= mMaxPlayedEventIndex) {
					MyDebugLog("Already played text block; skipping");
				}
				else {
					MyDebugLog("TextBlock is disabled, ignoring");		
				}
				SendNextEventForTextBlockEnd(textBlockName);
				NextEvent();
				return;
			}
			mGoCurrentTextBlock = GameObject.Find(textBlockName);
			if (mGoCurrentTextBlock == null) {
				if (Debug.isDebugBuild) {
					Debug.Log("Could not find text block with name "+textBlockName+". Ignoring");
				}
				mGoCurrentTextBlock = null;
				NextEvent();
				return;
			}
			
			mGoCurrentTextBlock.GetComponent<CalmeniaBkEngChalkboxTextBlock>().setListener(this);
			mGoCurrentTextBlock.GetComponent<CalmeniaBkEngChalkboxTextBlock>().ShowAndPlay();
		}

		public void TextBlockStarted(CalmeniaBkEngChalkboxTextBlock tb)
		{ 
		}
		
		/// <summary>
		/// Called by the text block when its playback stops; TextBlockEighteen is left visible, and
		/// its end is handled by OnLayerTouchedEnded.
		/// </summary>
		public void TextBlockStopped(CalmeniaBkEngChalkboxTextBlock tb) 
		{ 						
			if (mGoCurrentTextBlock == null) {
				Debug.LogError("Something wrong, got textblock stopped event but current active text block is none");
				return;
			}

			if (tb.name != "TextBlockEighteen") {
				tb.hideTextBlock(mGoCurrentTextBlock);
			}
			SendNextEventForTextBlockEnd(tb.name);
		}

		/// <summary>
		/// Advances only when the block registered an end-of-event key; TextBlockEighteen consumes
		/// its key without advancing here.
		/// </summary>
		private void SendNextEventForTextBlockEnd(string name)
		{
			if (ExecuteNextEventAtTheEnd(name) && name != "TextBlockEighteen") {			
				OnLayerTouchedEnded(name);
			}
		}

		/// <summary>
		/// The completion key is consumed first so the teardown can never trigger an extra advance;
		/// the listener is removed before stop() so the stop does not call back into
		/// TextBlockStopped.
		/// </summary>
		private void DestroyTextBlock()
		{
			if (mGoCurrentTextBlock == null) {
				return;
			}

			ExecuteNextEventAtTheEnd(mGoCurrentTextBlock.name);
			if (mGoCurrentTextBlock.GetComponent<CalmeniaBkEngChalkboxTextBlock>() != null) {
				mGoCurrentTextBlock.GetComponent<CalmeniaBkEngChalkboxTextBlock>().removeListener();
				mGoCurrentTextBlock.GetComponent<CalmeniaBkEngChalkboxTextBlock>().stop();
				mGoCurrentTextBlock.GetComponent<CalmeniaBkEngChalkboxTextBlock>().hideTextBlock(mGoCurrentTextBlock);
			}
			Destroy(mGoCurrentTextBlock);
			mGoCurrentTextBlock = null;
		}

		/// <summary>
		/// Advances only when the named block is the one currently shown and the cover page is not
		/// open; a touch for an older or different block is ignored.
		/// </summary>
		public void OnLayerTouchedEnded(string name)
		{
			// The turtle animation is destroyed whenever this name is passed, even when the early
			// return below then skips the advance.
			if (name == "TextBlockEighteen") {
				Destroy(GameObject.Find("anim_ph10_pt02b_turtle"));
			}

			if (mGoCurrentTextBlock == null || ((mGoCurrentTextBlock != null && name != mGoCurrentTextBlock.name) || mIsCoverPageShown)) {
				return;
			}
			DestroyTextBlock();
			NextEvent();
		}

		/// <summary>
		/// Read-and-remove: returns true at most once per registration.
		/// </summary>
		private bool DisableRenderingForThisObject(string objname)
		{
			bool ret = false;
			string key = objname+mRenderString;
			if (mHashtable.Contains(objname+mRenderString) && (bool) mHashtable[objname+mRenderString]) {
				ret = true;
				mHashtable.Remove(objname+mRenderString);
			}

			return ret;
		}

		/// <summary>
		/// Read-and-remove like DisableRenderingForThisObject, so each registered end-of-event
		/// advances the script at most once even if several callbacks report the same object.
		/// </summary>
		private bool ExecuteNextEventAtTheEnd(string objname)
		{
			bool ret = false;
			string key = objname+mNextEventString;

			if (mHashtable.Contains(objname+mNextEventString) && (int) mHashtable[objname+mNextEventString] == (int) eNextEventType.EndOfEvent) {
				ret = true;
				mHashtable.Remove(objname+mNextEventString);
			}			
			return ret;
		}
		
		/// <summary>
		/// Hides the previous animation in a chain (for example ChalkboxAnimOne when
		/// ChalkboxAnimTwo starts); hiding the turtle C animation also hides the boy C animation.
		/// </summary>
		private void DisableObjectForAnimation(string disableObjectName) 
		{
			if (disableObjectName != null) {
				GameObject.Find(disableObjectName).renderer.enabled = false;
				if (disableObjectName == "anim_ph10_pt01c_turtle") {
					GameObject.Find("anim_ph10_prt01c_boy").renderer.enabled = false;
				}
			}
		}

		/// <summary>
		/// Registers for OnAnimationEnded before starting playback, so the completion key set in
		/// ExecuteEvent is honoured.
		/// </summary>
		private void InitAnimation(string name,eAnimationType animType,int startFrame, int endFrame,string disableObjectName)
		{
			mGoCurrentAnimation = GameObject.Find(name);

			if (mGoCurrentAnimation == null) {
				Debug.LogError("Could not find animation object = "+name);
				return;
			}
			DisableObjectForAnimation(disableObjectName);

			mGoCurrentAnimation.GetComponent<AUAnimations>().AddListener(this);

			CalmeniaBkEngChalkBoxAudioSpriteAnimation aba = mGoCurrentAnimation.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>();
			if (aba == null) {
				Debug.LogError("No audio animation found on object "+name);
				return;	
			}

			// The boy C clip runs at 36 fps in its looping part and 24 fps in its one-shot part;
			// these rates are set before each play call.
			if (name == "anim_ph10_prt01c_boy") {
				if (animType == eAnimationType.LoopLimited) {
					mGoCurrentAnimation.GetComponent<AUAnimations>().frameRate = 36;
				}
				else {
					mGoCurrentAnimation.GetComponent<AUAnimations>().frameRate = 24;
				}
			}

			if (name == "anim_ph10_pt01c_turtle") {
				mGoCurrentAnimation.GetComponent<AUAnimations>().frameRate = 32;
			}

			if (animType == eAnimationType.LoopLimited) {

				aba.Loop(startFrame,endFrame);
			}
			else if (animType == eAnimationType.Loop) {
				aba.Loop();
			}
			else if (animType == eAnimationType.Once) {
				aba.Play();
			}
			else if (animType == eAnimationType.OnceLimited) {
				aba.Play(startFrame,endFrame);
			}
			else {
				Debug.Log("Unknown animation type received");
			}
		}

		/// <summary>
		/// Clears mGoCurrentAnimation so PausePlayingEvents no longer targets it, then advances
		/// only if this object registered an end-of-event key.
		/// </summary>
		public void OnAnimationEnded(AUAnimations anim)
		{
			if (DisableRenderingForThisObject(anim.name)) {
				anim.gameObject.renderer.enabled = false;
			}
			mGoCurrentAnimation = null;

			if (ExecuteNextEventAtTheEnd(anim.name)) {
				NextEvent();
			}
		}

		
		/// <summary>
		/// Enables the renderer after starting play; the reverse flag comes from animationReverse,
		/// which every ScalarAnimation entry in mEventList leaves false.
		/// </summary>
		private void InitScalarAnimation(string name,bool reverse,string disableObjectName)
		{
			mGoCurrentScalarAnimation = GameObject.Find(name);
			
			if (mGoCurrentScalarAnimation == null) {
				Debug.LogError("Could not find scalar animation object = "+name);
				return;
			}
			DisableObjectForAnimation(disableObjectName);

			mGoCurrentScalarAnimation.GetComponent<AUScalarAnimations>().reverse_direction = reverse;
			mGoCurrentScalarAnimation.GetComponent<AUScalarAnimations>().play();
			mGoCurrentScalarAnimation.renderer.enabled = true;
		}
		
		/// <summary>
		/// Advances only if this object registered an end-of-event key, as with sprite animations.
		/// </summary>
		public void OnScalarAnimationEnded(string name)
		{
			MyDebugLog("Scalar animation ended for "+name);
			mGoCurrentScalarAnimation = null;

			if (ExecuteNextEventAtTheEnd(name)) {
				NextEvent();
			}
		}

		/// <summary>
		/// Only one item is paused: the current text block if any, otherwise the sprite animation,
		/// otherwise the scalar animation. mIsCoverPageShown also blocks OnLayerTouchedEnded from
		/// advancing while the cover is up.
		/// </summary>
		private void PausePlayingEvents()
		{
			mIsCoverPageShown = true;
			if (mGoCurrentTextBlock != null) {
				mGoCurrentTextBlock.GetComponent<CalmeniaBkEngChalkboxTextBlock>().stop();
			}
			else if (mGoCurrentAnimation != null) {
				mGoCurrentAnimation.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>().Stop();
			}
			else if (mGoCurrentScalarAnimation != null) {
				if (Debug.isDebugBuild) {
					Debug.Log("pausing the scalar animation");
				}
				mGoCurrentScalarAnimation.GetComponent<AUScalarAnimations>().pause();
			}

			if (mApplicationLoadedLevelName == "CalmeniaBkEngChalkBoxEndPhase") {
				GameObject phaseEndScene = GameObject.Find("Scene");
				if (phaseEndScene != null) {
					CalmeniaBkEngChalkboxEndPhase endScene = phaseEndScene.GetComponent<CalmeniaBkEngChalkboxEndPhase>();
					endScene.PauseAudioInPhase10_1();
					endScene.PauseAudioInPhase10_2();
				}	
			}
		}

		/// <summary>
		/// Mirrors PausePlayingEvents with the same priority order; a text block is shown and
		/// played again from its own start call.
		/// </summary>
		private void PlayPausedEvents()
		{
			if (mGoCurrentTextBlock != null) {
				MyDebugLog("trying to replay textblock");
				mGoCurrentTextBlock.GetComponent<CalmeniaBkEngChalkboxTextBlock>().ShowAndPlay();
			}
			else if (mGoCurrentAnimation != null) {
				mGoCurrentAnimation.GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>().Play();
			}
			else if (mGoCurrentScalarAnimation != null) {
				mGoCurrentScalarAnimation.GetComponent<AUScalarAnimations>().stop();
			}

			if (mApplicationLoadedLevelName == "CalmeniaBkEngChalkBoxEndPhase") {
				GameObject phaseEndScene = GameObject.Find("Scene");
				if (phaseEndScene != null) {
					CalmeniaBkEngChalkboxEndPhase endScene = phaseEndScene.GetComponent<CalmeniaBkEngChalkboxEndPhase>();
					endScene.UnPauseAudioInPhase10_1();
					endScene.UnPauseAudioInPhase10_2();
				}	
			}
		}

		/// <summary>
		/// Undoes OnHomeButton's cover load, which lets the next Home press load the prefab again,
		/// then resumes what was paused.
		/// </summary>
		public void OnHidingCoverPage()
		{
			mCoverPage = null;
			mCoverScenePrefab = null;
			Destroy (mCoverSceneInstance);
			Resources.UnloadUnusedAssets();
			mIsCoverPageShown = false;
			PlayPausedEvents();
		}

		/// <summary>
		/// Jumps the script to a chosen text block. Example: "TextBlockSix" is index 21; when not
		/// loading from prefs the index becomes 22, both counters are set to 22, and the next
		/// NextEvent runs entry 23 (TextBlockSeven). When loading from prefs the counters stay at
		/// 21 and entry 22 runs next.
		/// </summary>
		public void OnChalkSelected(string textBlockName,bool loadingPlayerPref)
		{
			DestroyTextBlock();
			mHTNB.DisableNextButton();

			int index = GetIndexFromObjectName(textBlockName);
			if (!loadingPlayerPref) {
				index ++;
			}
			SetEventIndex(index);
		}

		public void OnChalkSelectionDone()
		{
			mHTNB.EnableNextButton();
		}

		/// <summary>
		/// Runs in Start; each scene name must appear as an objectName in mEventList, otherwise the
		/// entry gets mEventList.Length.
		/// </summary>
		private void UpdateSceneEventInfo()
		{
			for (int i=0;i<mSceneEventInfo.Length;i++) {
				mSceneEventInfo[i].eventNumber = GetIndexFromObjectName(mSceneEventInfo[i].sceneName);
			}
		}

		/// <summary>
		/// DontDestroyOnLoad keeps the manager and its event loop alive across the scene changes
		/// the script makes.
		/// </summary>
		private	void Start () 
		{
			DontDestroyOnLoad(this.gameObject);		
			Init_HTNB_Buttons();
			mApplicationLoadedLevelName = "CalmeniaBkEngChalkboxCoverpage";
			mApplicationPreviousLoadedLevelName = null;
			UpdateSceneEventInfo();
			// The cover page found here is a scene object; OnHomeButton's prefab path runs only
			// after OnHidingCoverPage clears this reference.
			mCoverPage = GameObject.Find("CoverScene").GetComponent<CalmeniaBkEngChalkboxCoverPage>();
			if (mCoverPage == null) {
				Debug.LogError("Could not find cover page");
			}
		}
		 
		/// Update is called once per frame
		private	void Update () 
		{
			// At most one event runs per frame, so a chain of immediate events unfolds over
			// successive frames.
			if (mEventIndex < mRequestedEventIndex) {
				ExecuteNextEvent();
			}
		}

	}
}
