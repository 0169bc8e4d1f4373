/*
 * Controls the bonus page. Awake loads a black strip prefab and parents it under "Scene"; Start
 * leaves only the home button enabled, registers with EventManager and arms a hint glow that
 * begins after four seconds. The sprite scripts share this object as a lock: they check
 * getSpriteTouched before a drag and call setSpriteTouched to take or release it. The first such
 * call also stops and hides the hint, and the hint does not come back.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaBkEngChalkboxBonusPhase : MonoBehaviour, IEventManager, GlowSpriteListener
	{
		HomeTextNextBonusButton mHTNB;

		bool m_is_sprite_touched;
		GlowSprite	HintGlow;
		EventManager mEventManager;
		bool AnimEventPlayed;


		public CalmeniaBkEngChalkboxBonusPhase ()
		{
		}

		void IEventManager.OnAlertPopUpTriggered ()
		{

		}
		
		void IEventManager.OnNextButtonClicked ()
		{
	
		}
		
		void IEventManager.OnSceneWillChange(string newSceneName)
		{
	
		}
		
		void IEventManager.OnSubSceneChangeTriggered ()
		{
	
		}
		
		void IEventManager.OnLoadingEventIndexFromPlayerPref (int eventNum, string eventName)
		{
	
		}
		
		void IEventManager.OnHomeButtonClicked ()
		{
	
		}

		void Awake()
		{
			Object BlackStripContainer;
			// The load is asynchronous, so the strip appears only when the callback runs, placed
			// at z -200.
			AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "Prefabs/BlackStripContainer", delegate(Object val) 
			{ 	     	
				BlackStripContainer = val;
				GameObject stripContainer = Instantiate(BlackStripContainer, new Vector3(0, 0, -200), Quaternion.identity) as GameObject;
				stripContainer.transform.parent = GameObject.Find("Scene").transform;

			});

		}
		// Use this for initialization
		void Start ()
		{
			mHTNB = GameObject.Find("HomeTextNextBonus").GetComponent<HomeTextNextBonusButton>();
			mHTNB.DisableBonusButton();
			mHTNB.DisableTextButton();
			mHTNB.DisableNextButton();
			mHTNB.EnableHomeButton();
			UpdateEventManager();

			HintGlow = GameObject.Find ("Hint").GetComponent<GlowSprite> ();
			// It is started by name so that the string-based StopCoroutine in setSpriteTouched can
			// cancel it.
			StartCoroutine("startHint");
		}
		
		// Update is called once per frame
		void Update ()
		{
		}

		IEnumerator startHint()
		{
			yield return new WaitForSeconds(4.0f);
			HintGlow.StartAnimation();
		}

		
		/**
		 * Sprites methods
		 * */
		public void setSpriteTouched(bool touched){
			m_is_sprite_touched = touched;
			// This is set on release as well as on take, so once any sprite has been touched
			// OnGlowSpriteTouched no longer restarts the glow.
			AnimEventPlayed = true;
			StopCoroutine ("startHint");
			HintGlow.StopAnimation ();
			HintGlow.renderer.enabled = false;
	}
		public bool getSpriteTouched(){return m_is_sprite_touched;}

		public void OnGlowSpriteTouched(GlowSprite glow, float dist)
		{
			if(!AnimEventPlayed)
			{
				HintGlow.StartAnimation();
			}
		}

		private void UpdateEventManager(){	
			EventManager.SetListener(this);
			mEventManager = GameObject.Find("EventManager").GetComponent<EventManager>();
		}
	}
}
