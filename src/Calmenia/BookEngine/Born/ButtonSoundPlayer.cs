/*
 * Plays a fixed page-turn sound through a single AudioSource, added to the main camera on first
 * use. The clip is loaded from the resource asset bundle on every call and plays when loading
 * finishes.
 */
namespace Calmenia.BookEngine.Born {
	using UnityEngine;

	public static class ButtonSoundPlayer {
		private static AudioSource _buttonAudioSource;

		public static void PlayButtonSound(MonoBehaviour monoBehaviour) {
			string buttonSoundUrl = "BrimeNia_sx_ui_PageTurn";
			
			if (!_buttonAudioSource) {
				_buttonAudioSource = (Camera.main).gameObject.AddComponent<AudioSource>();
			}
			
			AUAssetLoader.LoadResources(new CoroutineManager(monoBehaviour), PageManager.Instance.ResourceAssetBundleURL, 1, buttonSoundUrl, (Object val) => { _buttonAudioSource.clip = (AudioClip)val; _buttonAudioSource.Play(); });
		}
	}
}
