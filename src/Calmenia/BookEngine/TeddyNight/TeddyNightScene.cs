using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// A page of the book: it shows the shared navigation bar (loading it once from the resource
	/// bundle), loads the next page's level from the level bundle, hands language changes to the
	/// page's script and reports the app's focus and quit to the reader.
	/// </summary>
	public class TeddyNightScene : AUScene, TeddyNightLanguageChangeListener
	{
		private const string NAVIGATION_BAR_PREFAB_NAME = "DalviZaTeddyNightNavigationBarPrefab";

		public delegate void LanguageChangeFunc(PageManager.LanguageVersion language);

		public LanguageChangeFunc languageChangeFunc;

		/// <summary>
		/// Places and shows or hides the bar.
		/// </summary>
		public override void ResetDock(bool active)
		{
			ShowDock(active, false);
		}

		/// <summary>
		/// Like ResetDock, and also fixes the bar to the main camera and makes this page its only
		/// language listener.
		/// </summary>
		public override void InitDock(bool active)
		{
			ShowDock(active, true);
		}

		private void ShowDock(bool active, bool init)
		{
			if (DalviZaTeddyNightNavigationBar.GetInstance() != null) {
				PlaceDock(DalviZaTeddyNightNavigationBar.GetInstance().gameObject, active, init);
				return;
			}
			AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, NAVIGATION_BAR_PREFAB_NAME,
				(Object val) => PlaceDock((GameObject)Instantiate(val), active, init));
		}

		/// <summary>
		/// The bar sits at the bottom left of the 1024x768 page, a tenth of the camera's depth range
		/// in front of it.
		/// </summary>
		private void PlaceDock(GameObject dock, bool active, bool init)
		{
			_dock = dock;
			Camera camera = Camera.main;
			if (init) dock.transform.parent = camera.transform;
			dock.GetComponent<AULayer>().manualZ = true;
			dock.transform.localPosition = new Vector3(-512f, -384f, (camera.far - camera.near) / 10f);
			dock.SetActive(active);
			DalviZaTeddyNightNavigationBar navigation_bar = dock.GetComponent<DalviZaTeddyNightNavigationBar>();
			navigation_bar.enabled = active;
			if (init) {
				navigation_bar.ClearListener();
				navigation_bar.AddListener(this);
			}
			if (active) navigation_bar.ResetButtons();
		}

		/// <summary>
		/// Kept animating, the current page goes on while the next one loads.
		/// </summary>
		public override void LoadScene(bool keep_animating, CoroutineManager coroutine_manager, string scene_name)
		{
			if (keep_animating) {
				AUAssetLoader.LoadLevelAsync(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
			} else {
				AUAssetLoader.LoadLevel(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
			}
		}

		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			if (languageChangeFunc != null) languageChangeFunc(language);
		}

		void OnApplicationFocus(bool focusStatus)
		{
			PageManager.Instance.OnApplicationFocus(focusStatus);
		}

		void OnApplicationQuit()
		{
			PageManager.Instance.OnBookEngineExit("ExitBook");
		}
	}
}
