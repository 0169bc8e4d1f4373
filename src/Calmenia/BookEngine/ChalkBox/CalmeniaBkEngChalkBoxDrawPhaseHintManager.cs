/*
 * Shows a drawing hint after 5 seconds without touches. SetShowingHint(true), called from outside,
 * stamps the current real time. While the hint is armed, Update cancels it on any left-button or
 * touch input. Once the wait passes, Update loads the hint prefab, places it and plays it. The
 * end-of-animation callback then destroys the spawned hint.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public class CalmeniaBkEngChalkBoxDrawPhaseHintManager : MonoBehaviour, AUAnimationsListener {
		
		float mTimeSinceLastTouch;
		/// <summary>
		/// Starts true, so Update returns at once until SetShowingHint(true) arms the hint.
		/// </summary>
		bool mIsStopShowingHint = true;
		GameObject mDrawHintInstance;
		GameObject mDrawHintPrefab;
		
		void AUAnimationsListener.OnAnimationEnded(AUAnimations anim) {
			if (anim.name == "Hint_Draw_Animation") {
				Destroy (anim.transform.parent.gameObject);
				mDrawHintPrefab = null;
				// The prefab reference is cleared before the unload so this object no longer holds
				// the loaded asset.
				Resources.UnloadUnusedAssets ();
			}
		}
		
		// Use this for initialization
		void Start () {
			
		}
		
		// Update is called once per frame
		void Update () {
			if (mIsStopShowingHint) { return; }
			if ((Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButton(0))) {
				// After a touch the timestamp is reset and the flag is set, so the
				// UpdateDrawingHint call below in the same frame sees about 0 seconds elapsed and
				// does nothing.
				SetShowingHint(false);
			}
			
			UpdateDrawingHint();
		}
		
		void UpdateTimeSinceLastTouch () {
			mTimeSinceLastTouch = Time.realtimeSinceStartup;	
		}
		
		public void SetShowingHint (bool flag) {
			UpdateTimeSinceLastTouch();
			mIsStopShowingHint = !flag;	
		}
		
		void UpdateDrawingHint () {
			if (Time.realtimeSinceStartup - mTimeSinceLastTouch > 5.0f) {
				// Disarming first makes the load start once, because Update returns early on every
				// later frame while the bundle loads.
				SetShowingHint(false);
				
				AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "DrawHintAnim", 
					delegate(Object val) {
					mDrawHintPrefab = (GameObject) val;
					mDrawHintInstance = (GameObject) Instantiate (mDrawHintPrefab);
					mDrawHintInstance.transform.parent = GameObject.Find("AnimationContainer").transform;
					mDrawHintInstance.transform.localPosition = new Vector3 (0.0f, 0.0f, -20.0f);
						
					GameObject hintDraw = GameObject.Find("Hint_Draw_Animation");
					hintDraw.GetComponent<AUAnimations>().AddListener(this);
					hintDraw.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Once);
				});
			}	
		}
	}
}
