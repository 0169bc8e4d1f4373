/*
 * Plays the page-turn UI sound whenever it is called, through one AudioSource that all calls
 * share. The clip is loaded asynchronously from the page manager's resource bundle.
 */
using System;
using UnityEngine;
using Calmenia.BookEngine.TeddyDay;

namespace Calmenia.BookEngine.TeddyDay
{
	public static class ButtonSoundPlayer
	{
		private static AudioSource _buttonAudioSource;
		
		public static void PlayButtonSound(MonoBehaviour monoBehaviour)
		{
			string assetName = "DalviZaTeddyDay_sx_ui_PageTurn";
			
			// Unity's truth test treats a destroyed component as false, so a new source is added
			// to the main camera if the earlier one was destroyed along with its camera.
			if (!_buttonAudioSource) {
				_buttonAudioSource = Camera.main.gameObject.AddComponent<AudioSource>();
			}
			
			AUAssetLoader.LoadResources(new CoroutineManager(monoBehaviour),
			                            PageManager.Instance.ResourceAssetBundleURL,
			                            1, 
			                            assetName,
			                            (UnityEngine.Object val) => {
				_buttonAudioSource.clip = (AudioClip)val;
				_buttonAudioSource.Play();
			}
			);
		}
	}
}
