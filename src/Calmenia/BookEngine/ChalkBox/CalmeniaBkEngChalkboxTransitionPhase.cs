/*
 * Runs the chalk box transition scene. After the scene transition, or at once when the previous
 * level was the end or draw phase, the zoomed-out box, frozen frame and shadow animate. The frozen
 * frame's completion reveals the box sprites and then shows either the alert pop-up or the
 * ColorNavigation buttons. OK on the pop-up restores navigation, while any other button reaching
 * OnButtonUp stores its name and loads the draw phase. A sub-scene change reverses the frame and
 * shadow animations, and through mPlayNextEventAfterScalarAnim it loads the bonus phase when the
 * frame's next animation ends.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox 
{
	public class CalmeniaBkEngChalkboxTransitionPhase : MonoBehaviour
												, AUButtonListener
												, AUSceneListener
												, ICalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener
												, IEventManager
	{
		HomeTextNextBonusButton mHTNB;
		
		GameObject mGoCanvasBG;
		GameObject mColorNavigation;
		
		AUButton mOkButton;
		EventManager mEventManager;
		
		/// <summary>
		/// Set only by OnSubSceneChangeTriggered. Once it is true, the next OnAnimationDone call of
		/// any name changes the scene to the bonus phase instead of running the frozen-frame setup.
		/// </summary>
		bool mPlayNextEventAfterScalarAnim;

		void ICalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener.OnAnimationDone(string name)
		{
			if (mPlayNextEventAfterScalarAnim)
			{
				mEventManager.ChangeScene("CalmeniaBkEngChalkboxBonusPhase", AUSceneTransition.TransitionType.None);
				return;
			}
			// Only ph11_frozen_frame registers this class as its listener, in PlayScalarAnims, so
			// this branch runs when its forward animation ends.
			if (name == "ph11_frozen_frame")
			{
				mHTNB.EnableBonusButton();
				GameObject.Find("ph11_trans_lid_underlay").renderer.enabled	= true;
				GameObject.Find("ph11_chalkbox_zoomedOut").renderer.enabled	= false;
				GameObject.Find("ph11_trans_chk_down").renderer.enabled		= true;
				GameObject.Find("ph11_trans_box_overlay01").renderer.enabled	= true;

				// In case the player came to play the last event, show the alert pop up
				if (EventManager.mApplicationPreviousLoadedLevelName == "CalmeniaBkEngChalkBoxEndPhase")
				{
					// The pop-up is dismissed through OKButton, whose handler in OnButtonUp
					// re-enables navigation and the home and bonus buttons.
					ShowPopupAlert();
					DisableColorNavigation();
					DisableHomeBonusButton();
				}
				// Otherwise proceed normally
				else if (EventManager.mApplicationPreviousLoadedLevelName != "CalmeniaBkEngChalkBoxEndPhase")
				{
					EnableColorNavigation();
					EnableHomeBonusButton();
				}
			}
		}

		#region IEventManager implementation
		void IEventManager.OnAlertPopUpTriggered ()
		{
			DisableColorNavigation();
		}

		void IEventManager.OnNextButtonClicked()
		{
			DisableColorNavigation();
			EventManager.NextEvent();
		}
		
		void IEventManager.OnSceneWillChange(string newSceneName)
		{
		}

		void IEventManager.OnSubSceneChangeTriggered()
		{
			// The field is not cleared, but Unity's overloaded null check treats a destroyed
			// object as null. DisableColorNavigation therefore returns quietly, and
			// EnableColorNavigation logs its error without touching any children.
			Destroy(mColorNavigation);

			GameObject.Find("ph11_trans_box_overlay01").renderer.enabled	= false;
			GameObject.Find("ph11_chalkbox_zoomedOut").renderer.enabled	= false;
			GameObject.Find("ph11_trans_lid_underlay").renderer.enabled	= false;
			GameObject.Find("ph11_trans_chk_down").renderer.enabled		= false;

			// make the ph11 frozen frame and shadow move off the screen
			GameObject.Find("ph11_frozen_frame").GetComponent<AUScalarAnimations>().reverse_direction = true;
			GameObject.Find("ph11_shadow_zoomedOut").GetComponent<AUScalarAnimations>().reverse_direction = true;

			GameObject.Find("ph11_frozen_frame").GetComponent<AUScalarAnimations>().play();
			GameObject.Find("ph11_shadow_zoomedOut").GetComponent<AUScalarAnimations>().play();

			// The reversed frame animation ends in OnAnimationDone, which sees this flag and loads
			// the bonus phase.
			mPlayNextEventAfterScalarAnim = true;
		}

		void IEventManager.OnLoadingEventIndexFromPlayerPref(int eventNum, string eventName)
		{
			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.Log("Loading event " + eventName + " from event number " + eventNum);
			}
		}
		
		void IEventManager.OnHomeButtonClicked()
		{
			
		}
		#endregion

		void Awake()
		{
			Object blackStripContainer;

			// The black strip prefab is instantiated at z -200 inside the loader's callback.
			AUAssetLoader.LoadResources(new CoroutineManager(this),
			                            PageManager.Instance.ResourceAssetBundleURL,
			                            1,
			                            "Prefabs/BlackStripContainer",
			                            (Object val) =>
			                            {
				blackStripContainer = val;
				
				Instantiate(blackStripContainer, new Vector3(0, 0, -200), Quaternion.identity);
			});
		}

		// Use this for initialization
		void Start()
		{
			GameObject.Find("Scene").GetComponent<AUScene>().AddListener(this);
			mHTNB = GameObject.Find("HomeTextNextBonus").GetComponent<HomeTextNextBonusButton>();
			mGoCanvasBG = GameObject.Find("CanvasBG");

			mColorNavigation = GameObject.Find("ColorNavigation");
			// Find needs OKButton to be active at this point. Afterwards only its renderer and
			// AUButton are toggled, never the object itself.
			mOkButton = GameObject.Find("OKButton").GetComponent<AUButton>();
			UpdateEventManager();

			// If the player came from the end phase or the draw phase, play the scalar anims right away
			if (EventManager.mApplicationPreviousLoadedLevelName == "CalmeniaBkEngChalkBoxEndPhase" ||
			    EventManager.mApplicationPreviousLoadedLevelName == "CalmeniaBkEngChalkboxDrawPhase")
			{
				// When arriving from these levels, the animations start here rather than only from
				// OnSceneTransitionEnded. The bonus button stays disabled until the frozen frame's
				// animation enables it.
				PlayScalarAnims();
				mHTNB.DisableNextButton();
				mHTNB.DisableTextButton();
				mHTNB.DisableBonusButton();
			}
		}
		
		// Update is called once per frame
		void Update()
		{
		}

		public void ShowPopupAlert()
		{
			GameObject l = GameObject.Find("AlertPopUp");
			// AlertPopUp is looked up on every call, so the method does nothing if that object is
			// inactive or absent.
			if (l == null)
			{
				return;
			}
			l.renderer.enabled = true;
			mOkButton.gameObject.renderer.enabled = true;
			mOkButton.enabled = true;
		}

		public void HidePopupAlert()
		{
			GameObject l = GameObject.Find("AlertPopUp");
			if (l == null)
			{
				return;
			}
			
			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.Log("hiding pop up in transition phase");
			}
			
			l.renderer.enabled = false;
			mOkButton.gameObject.renderer.enabled = false;
			mOkButton.enabled = false;
		}

		private void DisableHomeBonusButton()
		{
			// Only the AUButton components are disabled, so the buttons stay visible.
			GameObject go = GameObject.Find("HTNB_Home");
			AUButton b = go.GetComponent<AUButton>();
			b.enabled = false;

			go = GameObject.Find("HTNB_Bonus");
			b = go.GetComponent<AUButton>();
			b.enabled = false;
		}
		private void EnableHomeBonusButton()
		{
			GameObject go = GameObject.Find("HTNB_Home");
			AUButton b = go.GetComponent<AUButton>();
			b.enabled = true;

			go = GameObject.Find("HTNB_Bonus");
			b = go.GetComponent<AUButton>();
			b.enabled = true;
		}

		#region AUSceneListener implementation
		public void OnSceneWillChange(AUScene scene)
		{
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
			//Now, Animate the blackout and the chalk box going down the scene
			mHTNB.DisableNextButton();
			mHTNB.DisableTextButton();
			mHTNB.DisableBonusButton();
			mHTNB.EnableHomeButton();
			
			PlayScalarAnims();
		}

		private void PlayScalarAnims()
		{
			GameObject.Find("ph11_chalkbox_zoomedOut").GetComponent<AUScalarAnimations>().play();
			// The listener is set before play so that the frame's completion reaches
			// OnAnimationDone.
			GameObject.Find("ph11_frozen_frame").GetComponent<CalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener>().SetListener(this);
			GameObject.Find("ph11_frozen_frame").GetComponent<AUScalarAnimations>().play();
			GameObject.Find("ph11_shadow_zoomedOut").GetComponent<AUScalarAnimations>().play();
		}
		#endregion
		
		void UpdateEventManager()
		{
			mEventManager = GameObject.Find("EventManager").GetComponent<EventManager>();
			EventManager.SetListener(this);
			// This marks the game as ended for EventManager, and nothing in this class resets it.
			EventManager.mIsGameEnded = true;
		}

		#region AUButtonListener implementation
		public void OnButtonDown(AUButton button)
		{
		}
		
		public void OnButtonUp(AUButton button)
		{
			// The OK button only closes the pop-up. Every other button reaching here counts as a
			// chalk pick, and its GameObject name is handed to the draw phase through
			// EventManager.
			if (button == mOkButton)
			{
				HidePopupAlert();
				EnableColorNavigation();
				EnableHomeBonusButton();
				return;
			}
			DisableColorNavigation();
			EventManager.mChalkSelectedFromTransitionPhase = button.name;
			mEventManager.ChangeScene("CalmeniaBkEngChalkboxDrawPhase", AUSceneTransition.TransitionType.None);
		}
		#endregion

		private void EnableColorNavigation()
		{
			if (mColorNavigation == null)
			{
				UnityEngine.Debug.LogError("Color navigation is null. check if object was destroyed somewhere");
				return;
			}
			// Every direct child is expected to carry both an AUButton and a renderer.
			foreach (Transform child in mColorNavigation.transform)
			{
				child.GetComponent<AUButton>().enabled = true;
				child.renderer.enabled = true;
			}
		}

		private void DisableColorNavigation()
		{
			if (mColorNavigation == null)
			{
				return;
			}
			foreach (Transform child in mColorNavigation.transform)
			{
				child.GetComponent<AUButton>().enabled = false;
				child.renderer.enabled = false;
			}
		}
	}
}
