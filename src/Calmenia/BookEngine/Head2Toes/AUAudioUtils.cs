/*
 * Plays a sound by loading the named clip from an asset bundle at version 1; once the load calls
 * back, it assigns the clip to the AudioSource and starts playback. A missing AudioSource makes it
 * return at once.
 */
using Calmenia.BookEngine.Head2Toes;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
public static class AUAudioUtils {
    public static void PlaySound(MonoBehaviour monoBehaviour, string assetBundleURL, string audioName, AudioSource audioSource)
    {
        if (!audioSource)
        {
            return;
        }
        
        var coroutineManager = new CoroutineManager(monoBehaviour);
        AUAssetLoader.LoadResources(coroutineManager, assetBundleURL, 1, audioName, val =>
        {
            audioSource.clip = (AudioClip)val;
            audioSource.Play();
        });
    }    
}
}
