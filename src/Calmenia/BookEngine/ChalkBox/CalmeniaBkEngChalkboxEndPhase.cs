/*
 * Runs the chalk box end scene. On wake it loads the black strip prefab and starts the
 * ColorNavigation slide animation. On Start it disables the next and text buttons and registers
 * with AUScene and EventManager, and from then on EventManager drives the scene through the
 * IEventManager callbacks. A sub-scene change pauses whatever audio is playing under ph10_1,
 * activates ph10_2 and plays the scalar animations of both parts. ColorNavigation is destroyed
 * once its own animation reports done, and a finished scene transition enables the home button and
 * advances to the next event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox 
{
	public class CalmeniaBkEngChalkboxEndPhase : MonoBehaviour
						, AUButtonListener
						, AUSceneListener
						, ICalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener
						, IEventManager
	{
		private const string END_PHASE_PLAYER_PREFS_KEY = "CALMENIA_BOOKENGINE_CHALKBOX_END_PHASE_PLAYER_PREFS_KEY";

		private HomeTextNextBonusButton mHTNB;
		private GameObject mGoPh10_2;
		private GameObject mGoPh10_1;
		private GameObject mGoColorNavigation;
		private GameObject mGoCanvasBG;

		/// <summary>
		/// These lists hold only the sources that were playing when the matching Pause method ran,
		/// so the UnPause method resumes those and leaves sources that were already silent alone.
		/// </summary>
		private List<AudioSource> audioSourcePhase10_1;
		private List<AudioSource> audioSourcePhase10_2;

		void IEventManager.OnAlertPopUpTriggered()
		{

		}

		void IEventManager.OnNextButtonClicked()
		{
			EventManager.NextEvent();
		}

		void IEventManager.OnSceneWillChange(string newSceneName)
		{
			
		}

		void IEventManager.OnSubSceneChangeTriggered()
		{
			// Phase 10_1 audio is paused before phase 10_2 is switched on, so sound from the two
			// parts does not overlap.
			PauseAudioInPhase10_1();
			// GameObject.Find returns only active objects, so any name searched below that sits
			// under ph10_2 can be found only after this SetActive.
			mGoPh10_2.SetActive(true);
			mGoPh10_1.GetComponent<AUScalarAnimations>().play();
			mGoPh10_2.GetComponent<AUScalarAnimations>().play();

			PlayScalarAnimation("sprite_ph10_pt02_rock_overlay");
			PlayScalarAnimation("sprite_phase10_pt01_ground");
			PlayScalarAnimation("sprite_ph10_pt02_Sky");
			PlayScalarAnimation("sprite_phase10_pt01_Sky");

			UnityEngine.GameObject.Find("anim_ph10_pt02a_boat").GetComponent<CalmeniaBkEngChalkBoxAudioSpriteAnimation>().Loop();
			UnityEngine.GameObject.Find("sprite_phase10_pt01_tree").renderer.enabled = false;

		}

		void IEventManager.OnHomeButtonClicked()
		{
		}

		void IEventManager.OnLoadingEventIndexFromPlayerPref(int eventNum, string eventName)
		{
			
		}


		void ICalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener.OnAnimationDone(string name)
		{
			if (name.Contains("ColorNavigation"))
			{
				// The listener passes its GameObject's name, so any object whose name contains
				// ColorNavigation ends up here. The field is cleared because Destroy only takes
				// effect at the end of the frame.
				Object.Destroy(mGoColorNavigation);
				mGoColorNavigation = null;;
				return;
			}
		}

		void Awake()
		{
			Object blackStripContainer;

			// The prefab is instantiated inside the loader's callback at z -200; nothing in this
			// class keeps a reference to the instance.
			AUAssetLoader.LoadResources(new CoroutineManager(this),
			                            PageManager.Instance.ResourceAssetBundleURL,
			                            1,
			                            "Prefabs/BlackStripContainer",
			                            (Object val) =>
			                            {
				blackStripContainer = val;
				
				Instantiate(blackStripContainer, new Vector3(0, 0, -200), Quaternion.identity);
			});
			PlayChalkBoxSlideAnimation();
		}

		// Use this for initialization
		void Start()
		{
			mHTNB = GameObject.Find("HomeTextNextBonus").GetComponent<HomeTextNextBonusButton>();

			mHTNB.DisableNextButton();
			mHTNB.DisableTextButton();
			mGoPh10_1 = GameObject.Find("ph10_1");
			mGoPh10_2 = GameObject.Find("ph10_2");
			mGoCanvasBG = GameObject.Find("CanvasBG");

			//Scene Listener
			GetComponent<AUScene>().AddListener(this);

			//Event manager listener
			UpdateEventManager();
		}

		// Update is called once per frame
		void Update()
		{
		}

		void UpdateEventManager()
		{
			EventManager.SetListener(this);
			// A scene reached by restoring a saved event index skips the automatic advance, and
			// resetting the flag lets the next normal load advance again.
			if (!EventManager.mIsLoadingFromPlayerPref)
			{
				EventManager.NextEvent();
			}
			else
			{
				EventManager.mIsLoadingFromPlayerPref = false;
			}
		}

		void PlayScalarAnimation(string name)
		{
			GameObject go = GameObject.Find(name);
			AUScalarAnimations anim = go.GetComponent<AUScalarAnimations>();
			
			// Objects without AUScalarAnimations are skipped and are not played.
			if(anim)
			{
				anim.play();
			}
		}

		public void PauseAudioInPhase10_1()
		{
			audioSourcePhase10_1 = null;
			audioSourcePhase10_1 = new List<AudioSource>();
			//pause audio of everything in phase 10_1
			AudioSource[] c = mGoPh10_1.transform.GetComponentsInChildren<AudioSource>();

			foreach (AudioSource a in c) {
				if(a.isPlaying) {
					a.Pause();
					audioSourcePhase10_1.Add(a);
				}
			}
		}

		public void PauseAudioInPhase10_2()
		{
			audioSourcePhase10_2 = null;
			audioSourcePhase10_2 = new List<AudioSource>();
			//pause audio of everything in phase 10_2
			AudioSource[] c = mGoPh10_2.transform.GetComponentsInChildren<AudioSource>();
			
			foreach (AudioSource a in c) {
				if(a.isPlaying) {
					a.Pause();
					audioSourcePhase10_2.Add(a);
				}
			}
		}

		public void UnPauseAudioInPhase10_1()
		{
			// This must follow PauseAudioInPhase10_1, because the list is set to null afterwards
			// and only a Pause call rebuilds it.
			foreach(AudioSource a in audioSourcePhase10_1) {
				a.Play();
			}
			audioSourcePhase10_1.Clear();
			audioSourcePhase10_1 = null;
		}

		public void UnPauseAudioInPhase10_2()
		{
			foreach(AudioSource a in audioSourcePhase10_2) {
				a.Play();
			}
			audioSourcePhase10_2.Clear();
			audioSourcePhase10_2 = null;
		}

        public void OnButtonDown(AUButton button)
        {

        }

        public void OnButtonUp(AUButton button)
        {

            
        }

		private void PlayChalkBoxSlideAnimation()
		{
			mGoColorNavigation = GameObject.Find("ColorNavigation");
            
            // Scenes without a ColorNavigation object skip the slide. A missing listener component
            // only logs an error, and the animation still plays if it is present.
            if (mGoColorNavigation == null)
            {
                return;
            }

			if (mGoColorNavigation.GetComponent<CalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener>() != null)
			{
				mGoColorNavigation.GetComponent<CalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener>().SetListener(this);
			}
			else
			{
				Debug.LogError("Could not set listener for ColorNavigation, EndPhase");
			}

			if (mGoColorNavigation.GetComponent<AUScalarAnimations>() != null)
			{
				mGoColorNavigation.GetComponent<AUScalarAnimations>().play();
			}
		}

        #region AUSceneListener implementation
        public void OnSceneWillChange (AUScene scene)
        {
        }

        public void OnSceneTransitionEnded (AUScene scene)
        {
			
			// Home is enabled only once the transition has ended; Start left the next and text
			// buttons disabled.
			mHTNB.EnableHomeButton();
			EventManager.NextEvent();
			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.Log("On scene transition ended called");
			}
        }

        #endregion
    }
}
