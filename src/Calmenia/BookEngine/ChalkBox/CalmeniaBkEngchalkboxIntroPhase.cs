/*
 * Runs the chalk box intro scene. Start registers with AUScene and EventManager, disables the
 * bonus button and asks EventManager for the furthest event played. The finished scene transition
 * enables the home, text and next buttons and then advances to the next event. When a saved event
 * index is restored, the chalk sprites are swapped to match a box whose lids are already open.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaBkEngchalkboxIntroPhase : MonoBehaviour
								, AUSceneListener
								, IEventManager
	{
		EventManager mEventManager;
		HomeTextNextBonusButton mHTNB;

		#region IEventManager implementation
		void IEventManager.OnAlertPopUpTriggered ()
		{
		}

		void IEventManager.OnNextButtonClicked()
		{
		}
		
		void IEventManager.OnSceneWillChange(string newSceneName)
		{
		}

		void IEventManager.OnSubSceneChangeTriggered()
		{
			
		}

		void IEventManager.OnLoadingEventIndexFromPlayerPref(int eventNum, string eventName)
		{
			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.Log("Loading event " + eventName + " from event number " + eventNum);
			}
			// The 4th chalk is rendered once the box lids are opened
			if (mEventManager.GetIndexFromObjectName("ChalkboxAnimThree") < eventNum)
			{
				// Example: if ChalkboxAnimThree sits at index 2, a restored eventNum of 3 shows
				// ChalkboxAnimFour and hides ChalkboxAnimOne, while 2 or less leaves both
				// unchanged. mEventManager is set in Start, so this callback needs Start to have
				// run.
				SetRender("ChalkboxAnimFour", true);
				SetRender("ChalkboxAnimOne", false);
			}
		}
		
		void IEventManager.OnHomeButtonClicked()
		{
			
		}
		#endregion

		void Awake()
		{
			Object blackStripContainer;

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
			mHTNB.DisableBonusButton();

			UpdateEventManager();
		}
		
		// Update is called once per frame
		void Update()
		{
		}

		#region AUSceneListener implementation
		public void OnSceneWillChange(AUScene scene)
		{
		}
		
		public void OnSceneTransitionEnded(AUScene scene)
		{
			// show the home, text and next buttons here
			mHTNB.EnableButton(HomeTextNextBonusButton.HTNBType.Home);
			mHTNB.EnableButton(HomeTextNextBonusButton.HTNBType.Text);
			mHTNB.EnableButton(HomeTextNextBonusButton.HTNBType.Next);
			// Events start only once the scene transition has ended.
			EventManager.NextEvent();

		}
		#endregion

		#region IEventManager implementation
		void UpdateEventManager()
		{
			EventManager.SetListener(this);
			mEventManager = GameObject.Find("EventManager").GetComponent<EventManager>();
			// Only the first time we do this. Will set the index of maxeventplayed if scenemananager has not already done so
			mEventManager.GetMaxEventPlayedDetails();
		}
		#endregion

		private void SetRender(string name, bool flag)
		{
			GameObject chalkboxAnimOne = GameObject.Find(name);

			// A missing object only logs an error, so a renamed sprite leaves the scene unchanged
			// rather than stopping the restore.
			if (chalkboxAnimOne == null)
			{
				Debug.LogError("Could not find game object " + name);
				return;
			}
			chalkboxAnimOne.renderer.enabled = flag;
		}
	}
}
