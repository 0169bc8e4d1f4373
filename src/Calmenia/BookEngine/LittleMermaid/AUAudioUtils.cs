/*
 * Plays a named clip from an asset bundle. It returns at once when the AudioSource is missing;
 * otherwise it loads the clip at version 1, and the callback assigns it and starts playback.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid {
    public static class AUAudioUtils {

        public static void PlaySound(MonoBehaviour monoBehaviour, string assetBundleURL, string audioName, AudioSource audioSource) {
            if (!audioSource) return;
            AUAssetLoader.LoadResources(new CoroutineManager(monoBehaviour), assetBundleURL, 
                1, audioName, 
				delegate (Object val) {
                    audioSource.clip = (AudioClip)val;
                    audioSource.Play();
                }
            );
        }
    }
}
