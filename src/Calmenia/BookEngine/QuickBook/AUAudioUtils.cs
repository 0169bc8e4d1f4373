/*
 * Loads a named clip from a bundle fetched at version 1 and plays it on the given AudioSource once
 * the loader calls back.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
public static class AUAudioUtils {
	public static void PlaySound(MonoBehaviour monoBehaviour, string assetBundleURL, string audioName, AudioSource audioSource) {
		if(!audioSource) return;
		
		AUAssetLoader.LoadResources(new CoroutineManager(monoBehaviour), assetBundleURL, 1, audioName, delegate(Object val) {
			AudioClip clip = (AudioClip)val;
			
			audioSource.clip = clip;
			audioSource.Play();
		});
	}
}
}
