/*
 * Scene class that sets up the shared navigation bar (the dock), loads page levels from the level
 * asset bundle, and passes app lifecycle events to PageManager. Both dock methods reuse the bar
 * when DalviZaTeddyDayNavigationBar.GetInstance() returns one. Otherwise they load its prefab from
 * the resource bundle and configure it in the load callback, so in that case setup happens later
 * than the call. InitDock parents the bar to the main camera and makes this scene its listener;
 * ResetDock stores the bar in _dock and turns it on or off. Language changes arrive through
 * OnLanguageChanged and are passed to the languageChangeFunc delegate.
 */
using AOT;
using UnityEngine;
using System.Xml.Serialization;
using CookComputing.XmlRpc;
using CalmeniaBookEngine;

namespace Calmenia.BookEngine.TeddyDay {
	public class TeddyDayScene : AUScene, TeddyDayLanguageChangeListener {
	
		/// <summary>
		/// Set through languageChangeFunc and cleared in OnDestroy.
		/// </summary>
		public delegate void LanguageChangeFunc(PageManager.LanguageVersion language);
		
		private LanguageChangeFunc _languageChangeFunc;
		
		public TeddyDayScene() {}
		
		public LanguageChangeFunc languageChangeFunc {
			get {
				return _languageChangeFunc;
			}
			
			set {
				_languageChangeFunc = value;
			}
		}
		
		public override void ResetDock(bool active) {
			Debug.Log("call TeddyDayScene::ResetDock");
			if(DalviZaTeddyDayNavigationBar.GetInstance() == null)
			{
				AUAssetLoader.LoadResources(
					new CoroutineManager(this),
					PageManager.Instance.ResourceAssetBundleURL,
					(int)AUAssetLoader.BuildNumber.UI_ASSET_BUILD,
					"DalviZaTeddyDay_TeddyDayNavigationBarPrefab",
					delegate(UnityEngine.Object val){

						// Runs only after the prefab finishes loading; until then _dock still
						// holds whatever it held before.
						_dock = (GameObject)UnityEngine.Object.Instantiate(val);
						GameObject camera_object = Camera.main.gameObject;
						float near = camera_object.camera.near;
						float far = camera_object.camera.far;
						_dock.GetComponent<AULayer>().manualZ = true;
						// The bar sits at x = -512 and y = -384, and z is a tenth of the camera's
						// depth range: near 0.3 and far 1000 give z = 99.97. This method does not
						// reparent the bar, so the offset is relative to its current parent.
						_dock.transform.localPosition = new Vector3(-468f - 44.0f, -334f - 50.0f, (far - near) / 10f);
						_dock.SetActive(active);
						DalviZaTeddyDayNavigationBar teddy_day_nav = 
							(DalviZaTeddyDayNavigationBar)_dock.GetComponent(typeof(DalviZaTeddyDayNavigationBar));
						teddy_day_nav.enabled = active;
						teddy_day_nav.SetInitPosition();
						if (active) teddy_day_nav.ResetButtons();
					});
			} else {
				// get dock
				_dock = DalviZaTeddyDayNavigationBar.GetInstance().gameObject;
				GameObject camera_object = Camera.main.gameObject;
				// calculate z
				float near = camera_object.camera.near;
				float far = camera_object.camera.far;
				_dock.GetComponent<AULayer>().manualZ = true;
				_dock.transform.localPosition = new Vector3(-468f - 44.0f, -334f - 50.0f, (far - near)/ 10f);
				_dock.SetActive(active);
				DalviZaTeddyDayNavigationBar teddy_day_nav = 
					(DalviZaTeddyDayNavigationBar)_dock.GetComponent(typeof(DalviZaTeddyDayNavigationBar));
				teddy_day_nav.enabled = active;
				teddy_day_nav.SetInitPosition();
				if ( active) teddy_day_nav.ResetButtons();

			}
		}
		
		public override void InitDock(bool active) {
			GameObject dock;
			if(DalviZaTeddyDayNavigationBar.GetInstance() == null)
			{
				AUAssetLoader.LoadResources(
					new CoroutineManager(this),
					PageManager.Instance.ResourceAssetBundleURL,
					(int)AUAssetLoader.BuildNumber.UI_ASSET_BUILD,
					"DalviZaTeddyDay_TeddyDayNavigationBarPrefab",
					delegate(UnityEngine.Object val){
						dock = (GameObject)UnityEngine.Object.Instantiate(val);
						// set parent
						GameObject camera_object = Camera.main.gameObject;
						dock.transform.parent = camera_object.transform;
						// calculate z
						float near = camera_object.camera.near;
						float far = camera_object.camera.far;
						dock.GetComponent<AULayer>().manualZ = true;
						dock.transform.localPosition = new Vector3(-468f - 44.0f, -334f - 50.0f, (far - near) / 10f);
						dock.SetActive(active);
						// for reuse
						DalviZaTeddyDayNavigationBar teddy_day_nav = 
							(DalviZaTeddyDayNavigationBar)dock.GetComponent(typeof(DalviZaTeddyDayNavigationBar));
						// ClearListener runs before AddListener(this), so a bar reused from an
						// earlier scene is tied to this scene.
						teddy_day_nav.ClearListener();
						teddy_day_nav.AddListener(this);
						if(active) teddy_day_nav.ResetButtons();
					});
			}else{
				// get dock
				dock = DalviZaTeddyDayNavigationBar.GetInstance().gameObject;
				// set parent
				GameObject camera_object = Camera.main.gameObject;
				dock.transform.parent = camera_object.transform;
				// calculate z
				float near = camera_object.camera.near;
				float far = camera_object.camera.far;
				dock.GetComponent<AULayer>().manualZ = true;
				dock.transform.localPosition = new Vector3(-468f - 44.0f, -334f - 50.0f, (far - near) / 10f);
				dock.SetActive(active);
				// for reuse
				DalviZaTeddyDayNavigationBar teddy_day_nav = 
					(DalviZaTeddyDayNavigationBar)dock.GetComponent(typeof(DalviZaTeddyDayNavigationBar));
				teddy_day_nav.ClearListener();
				teddy_day_nav.AddListener(this);
				if( active) teddy_day_nav.ResetButtons();
			}

		}
		
		/// <summary>
		/// keep_animating picks LoadLevelAsync over LoadLevel; both use the level bundle URL and
		/// PAGE_ASSET_BUILD.
		/// </summary>
		public override void LoadScene( bool keep_animating, CoroutineManager coroutine_manager, string scene_name) {
			if( keep_animating) {
				AUAssetLoader.LoadLevelAsync( coroutine_manager, PageManager.Instance.LevelAssetBundleURL, (int)AUAssetLoader.BuildNumber.PAGE_ASSET_BUILD, scene_name);
			} else {
				AUAssetLoader.LoadLevel( coroutine_manager, PageManager.Instance.LevelAssetBundleURL, (int)AUAssetLoader.BuildNumber.PAGE_ASSET_BUILD, scene_name);
			}
		}
		
		public void OnLanguageChanged(PageManager.LanguageVersion language) {
			Debug.Log("call OnLanguageChanged: " + language);
			// With no delegate assigned, the change is only logged.
			if (languageChangeFunc != null) {
				languageChangeFunc(language);
			}
		}
		
		void OnDestroy() {
			// Unregisters through _dock, the bar stored by ResetDock; clearing the delegate
			// afterwards stops later language changes from reaching its target.
			if( _dock != null) {
				DalviZaTeddyDayNavigationBar teddy_day_nav = 
						(DalviZaTeddyDayNavigationBar)_dock.GetComponent(typeof(DalviZaTeddyDayNavigationBar));
				teddy_day_nav.RemoveListener(this);
			}
			
			languageChangeFunc = null;
		}

		/// <summary>
		/// These Unity messages are relayed unchanged to the PageManager singleton; quitting
		/// reports the exit with the string "ExitBook".
		/// </summary>
		void OnApplicationFocus(bool focusStatus) {
			PageManager.Instance.OnApplicationFocus(focusStatus);
		}
		
		void OnApplicationQuit()
		{
			PageManager.Instance.OnBookEngineExit("ExitBook");
		}
		
		void OnApplicationPause(bool pause)
		{
			PageManager.Instance.OnApplicationPause(pause);
		}
	}
}
