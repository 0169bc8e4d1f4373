using System.Collections;
using UnityEngine;
using System.IO;

namespace Calmenia.BookEngine.ChalkBox
{
		/// <summary>
		/// Cover page with start, bonus, info and reset buttons. It sets up the book engine client
		/// once per launch, and can rebuild itself by reloading its own scene.
		/// </summary>
		public class CalmeniaBkEngChalkboxCoverPage : MonoBehaviour , AUButtonListener, ICalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener
		{
				/// <summary>
				/// Prefix added to the old object tree before a reload. The new instance finds the
				/// tree by this name in Awake and destroys it.
				/// </summary>
				private const string _OBJECT_NAME_PREFIX_ = "Delete_";

				private AUButton mStartButton = null;
				private AUButton mBonusButton = null;
				private AUButton mResetButton = null;
				private AUButton mInfoButton = null;

				private GameObject mResetMenu = null;
				private AUButton mResetYesButton = null;
				private AUButton mResetNoButton = null;
				private EventManager mEventManager = null;
				private GameObject mGoHomeTextNextBonus = null;

				private Texture2D borderStrip;
				private float border1;
				private float border2;
				private float width;

				private IBookEngineClient mBookEngineClient = null;

				void ICalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener.OnAnimationDone (string name)
				{
						mEventManager.OnHidingCoverPage ();
				}

				void Awake ()
				{
						DeletePreviousCoverPage ();
						InitBookEngineClient ();
				}

				void Start ()
				{
						UpdateEventManager ();

						mStartButton = GameObject.Find ("StartButton").GetComponent<AUButton> ();
						mBonusButton = GameObject.Find ("BonusButton").GetComponent<AUButton> ();
						mResetButton = GameObject.Find ("ResetButton").GetComponent<AUButton> ();
						mInfoButton = GameObject.Find ("InfoButton").GetComponent<AUButton> ();

						mResetMenu = GameObject.Find ("ResetMenu");
						mResetYesButton = GameObject.Find ("YesButton").GetComponent<AUButton> ();
						mResetNoButton = GameObject.Find ("NoButton").GetComponent<AUButton> ();
						mGoHomeTextNextBonus = GameObject.Find ("HomeTextNextBonus");
				}

				void Update ()
				{
				}

				void OnGUI ()
				{
				}

				private void InitBookEngineClient ()
				{
						// Static flag so the client is set up only on the first cover page in a
						// session. DeInitBookEngineClient clears it.
						if (EventManager.mIsBookEngineInitiated)
								return;

						EventManager.mIsBookEngineInitiated = true;

						mBookEngineClient = PageManager.Instance.bookEngineClient;

						if (mBookEngineClient == null) {
								Debug.LogError ("BookEngine client is null");
								return;
						} else if (Debug.isDebugBuild) {
								Debug.Log ("Found book engine client = " + mBookEngineClient);
						}

						string gameObjectName = PageManager.Instance.bookParameterGameObjectName;

						GameObject GameObject = GameObject.Find (gameObjectName);

						if (GameObject == null)
								Debug.LogError ("Could not find bookParameterGameObjectName " + gameObjectName);
						else if (Debug.isDebugBuild)
								Debug.Log ("Found bookParameterGameObjectName " + GameObject);

						ForceChangeToLandscapeOrientation ();

						PageManager.Instance.OnCanAttach ();
						PageManager.Instance.OnLaunched ();
				}

				private void DeInitBookEngineClient ()
				{
						mEventManager.EndEvents ();
						PageManager.Instance.OnBookEngineExit ("ExitBook");
						EventManager.mIsBookEngineInitiated = false;
				}

				private void ForceChangeToLandscapeOrientation ()
				{
						// Auto-rotation limited to the two landscape orientations keeps the book
						// landscape while still letting it turn over.
						Screen.orientation = UnityEngine.ScreenOrientation.AutoRotation;
						Screen.autorotateToPortrait = false;
						Screen.autorotateToPortraitUpsideDown = false;
						Screen.autorotateToLandscapeLeft = true;
						Screen.autorotateToLandscapeRight = true;
				}

				public IEnumerator waitScreenOrientationChange (string bookOrientation)
				{
						while (true) {
								// Waits until the screen matches the requested orientation, then
								// one more frame so the new size has taken effect. Any other
								// string never matches, so the loop never ends.
								if ((bookOrientation == "landscape" && Screen.width > Screen.height) || (bookOrientation == "portrait" && Screen.width < Screen.height)) {
										int initial_frame_count = Time.frameCount;
										while (true) {
												if (initial_frame_count != Time.frameCount)
														break;
												else
														yield return null;
										}

										break;
								} else
										yield return null;
						}
				}

				private void DeletePreviousCoverPage ()
				{
						// Delete previously loaded game object if any. This can happen if we go
						// back to the phase. In that case the object instantiated in the previous
						// instance, becomes visible and can interfere with the master phase object
						// and can also mess up the rest of the book scene.

						GameObject lPreviousObject = GameObject.Find (_OBJECT_NAME_PREFIX_ + gameObject.name);

						if (lPreviousObject != null) {
								if (Debug.isDebugBuild)
										Debug.Log ("Deleting previous cover page object ");

								GameObject.Destroy (lPreviousObject);
						}
				}

				private void RenameObjectTree (GameObject g)
				{
						// Renames every child too, so GameObject.Find on the old names no longer
						// hits this tree while the new scene loads.
						g.name = _OBJECT_NAME_PREFIX_ + g.name;

						foreach (Transform t in g.transform) {
								RenameObjectTree (t.gameObject);
						}
				}

				private void ReloadCoverPage ()
				{
						// Unfortunately we have to destroy the current cover page object since otherwise
						// it will remain visible and the new cover page will be located just behind it
						// and an error will be raised. This is unfortunate because it means we wont be able to use animations for
						// the reload, only once the new object is destroyed.

						RenameObjectTree (gameObject);
						Destroy (mEventManager.gameObject);
						Destroy (mGoHomeTextNextBonus);

						mEventManager.ChangeScene ("CalmeniaBkEngChalkboxCoverpage", AUSceneTransition.TransitionType.None);
				}

				public void OnButtonDown (AUButton button)
				{
				}

				public void OnButtonUp (AUButton button)
				{
						if (button == mStartButton) {

								HideCoverPage ();

								// Start the intro only on the first time when we
								// are in the cover page scene, or if the game was over and we are
								// coming back from the bonus game scene. We do not want to start if
								// the user exited out of the game at some point.
								//
								if (EventManager.mApplicationLoadedLevelName == "CalmeniaBkEngChalkboxCoverpage" ||
										EventManager.mApplicationLoadedLevelName == "CalmeniaBkEngChalkboxBonusPhase" ||
										(EventManager.mIsGameEnded && (EventManager.mApplicationLoadedLevelName != "CalmeniaBkEngChalkBoxTransitionPhase"))) {

								mEventManager.StartEvents ();//EVENT START
						}
				} else if (button == mBonusButton) {

							if (EventManager.mApplicationLoadedLevelName != "CalmeniaBkEngChalkboxBonusPhase") {

									mEventManager.ChangeScene ("CalmeniaBkEngChalkboxBonusPhase", AUSceneTransition.TransitionType.None);
							}
				} else if (button == mInfoButton) {

							if (GetComponent<AudioSource> ().isPlaying) {
									GetComponent<AudioSource> ().Stop ();
							}

							DeInitBookEngineClient ();

				} else if (button == mResetButton) {

							// Makes the reset menu block touches to the buttons beneath while it
							// is shown. The Yes and No paths turn this off again.
							transform.FindChild ("ResetMenu").GetComponent<AULayer> ().swallowsTouches = true;
							MenuToggleUtil.showMenu (mResetMenu);

							if (GetComponent<AudioSource> ().isPlaying) {
									GetComponent<AudioSource> ().Stop ();
							}

				} else if (button == mResetYesButton) {

							transform.FindChild ("ResetMenu").GetComponent<AULayer> ().swallowsTouches = false;

							// Outside the cover scene, the page is rebuilt by reloading. Inside
							// it, only the music is restarted.
							if (EventManager.mApplicationLoadedLevelName != "CalmeniaBkEngChalkboxCoverpage") {
									ReloadCoverPage ();
							} else {
									GetComponent<AudioSource> ().Play ();
							}

							mEventManager.ResetEventIndex ();
							mEventManager.ResetPlayerPrefs ();
							// Removes saved progress files under persistentDataPath/chalkbox,
							// recursively. The check keeps a first reset from failing when the
							// folder is missing.
							if (Directory.Exists (Application.persistentDataPath + "/chalkbox/")) {
									Directory.Delete (Application.persistentDataPath + "/chalkbox/", true);
							}
							MenuToggleUtil.hideMenu (mResetMenu);

				} else if (button == mResetNoButton) {

							transform.FindChild ("ResetMenu").GetComponent<AULayer> ().swallowsTouches = false;
							MenuToggleUtil.hideMenu (mResetMenu);
							GetComponent<AudioSource> ().Play ();
				}
		}

		public void ShowCoverPage ()
		{
				GetComponent<AUScalarAnimations> ().play ();

				// reinitialize buttons
				mStartButton = GameObject.Find ("StartButton").GetComponent<AUButton> ();
				mBonusButton = GameObject.Find ("BonusButton").GetComponent<AUButton> ();
				mResetButton = GameObject.Find ("ResetButton").GetComponent<AUButton> ();
				mInfoButton = GameObject.Find ("InfoButton").GetComponent<AUButton> ();
				mStartButton.enabled = true;
				mBonusButton.enabled = true;
				mResetButton.enabled = true;
				mInfoButton.enabled = true;

				// reset position
				transform.position = new Vector3 (0, 0, -1000);

				GetComponent<AudioSource> ().Play ();
		}

		public void HideCoverPage ()
		{
				GetComponent<AUScalarAnimations> ().reverse_direction = true;//zoom out start
				// The listener's OnAnimationDone hides the cover only after the reversed zoom
				// finishes.
				GetComponent<CalmeniaBkEngChalkboxIntroPhaseCanvasAnimListener> ().SetListener (this);
				GetComponent<AUScalarAnimations> ().play ();

				GetComponent<AudioSource> ().Stop ();

				mStartButton.enabled = false;
				mBonusButton.enabled = false;
				mResetButton.enabled = false;
				mInfoButton.enabled = false;

				// set far position
				transform.position = new Vector3 (0, 0, 19);
		}

		private void UpdateEventManager ()
		{
				mEventManager = GameObject.Find ("EventManager").GetComponent<EventManager> ();
		}
}
}
