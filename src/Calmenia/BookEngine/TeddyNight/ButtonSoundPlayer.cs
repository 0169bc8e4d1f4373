/*
 * Plays a fixed UI sound through one shared AudioSource, which is attached to the main camera on
 * first use. Each call loads the clip through the asset loader, and the callback plays it.
 */
using System;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	public static class ButtonSoundPlayer
	{
		public static void PlayButtonSound( MonoBehaviour monoBehaviour )
		{
			String _page_turn_sound = "DalviZaTeddyDay_sx_ui_PageTurn";
			// The stored component is reused across calls and is re-added only if it has been
			// destroyed.
			if( !_buttonAudioSource )
			{
				_buttonAudioSource = Camera.main.gameObject.AddComponent<AudioSource>();
			}
				
			CoroutineManager coroutineManager = new CoroutineManager( monoBehaviour );
			AUAssetLoader.LoadResources
			(
			coroutineManager,
			PageManager.Instance.ResourceAssetBundleURL,
			1,
				_page_turn_sound,
				(UnityEngine.Object val) =>
				{
					// Every call replaces the clip and restarts playback, so a sound still playing
					// from an earlier call is cut off.
					_buttonAudioSource.clip = (AudioClip) val;
					_buttonAudioSource.Play();
				}
			);
		}
	
		private static AudioSource _buttonAudioSource;
	}
}
