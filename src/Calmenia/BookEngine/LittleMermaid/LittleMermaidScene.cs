using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	/// <summary>
	/// Page scene of the book: loads the next page's level from the level bundle, hooks itself to
	/// the navigation button kept across pages, and hands language, phase and sound changes to the
	/// page that set the delegates.
	/// </summary>
	public class LittleMermaidScene : AUScene, AULanguageChangeListener
	{
		public delegate void LanguageChangeFunc(PageManager.LanguageVersion language, bool set_audio);
		public delegate void PhaseChangeFunc(int phase);
		public delegate void SoundChangeFunc(bool on);

		public LanguageChangeFunc languageChangeFunc;

		/// <summary>
		/// Static slots: the page whose Awake ran last receives phase and sound changes.
		/// </summary>
		public static PhaseChangeFunc phaseChangeFunc;
		public static SoundChangeFunc soundChangeFunc;

		public static void OnPhaseChanged(int phase)
		{
			if (phaseChangeFunc != null) phaseChangeFunc(phase);
		}

		public static void OnSoundChanged(bool on)
		{
			if (soundChangeFunc != null) soundChangeFunc(on);
		}

		/// <summary>
		/// A language picked on the navigation button also loads that language's narration.
		/// </summary>
		public void OnLanguageChanged(PageManager.LanguageVersion language)
		{
			if (languageChangeFunc != null) languageChangeFunc(language, true);
		}

		public override void InitDock(bool active)
		{
			DalviZaLittleMermaid_NavigationButton navigation = DalviZaLittleMermaid_NavigationButton.GetInstance();
			if (navigation == null) return;
			navigation.ClearListener();
			navigation.AddListener(this);
			ResetDock(active);
		}

		public override void ResetDock(bool active)
		{
			DalviZaLittleMermaid_NavigationButton navigation = DalviZaLittleMermaid_NavigationButton.GetInstance();
			if (navigation == null) return;
			navigation.gameObject.SetActive(active);
			if (active) navigation.ResetButtons();
		}

		public override void LoadScene(bool keep_animating, CoroutineManager coroutine_manager, string scene_name, bool is_from_empty)
		{
			currentLevelName = scene_name;
			if (keep_animating) {
				AUAssetLoader.LoadLevelAsync(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
			} else {
				AUAssetLoader.LoadLevel(coroutine_manager, PageManager.Instance.LevelAssetBundleURL, 1, scene_name);
			}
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
