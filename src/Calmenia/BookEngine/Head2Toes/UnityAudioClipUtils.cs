/*
 * Loads an AudioClip from a local path as a coroutine that yields a value. The overloads fill in
 * defaults (3D on, streaming off) and wrap a bare MonoBehaviour in a new CoroutineManager, and all
 * of them end at one call that starts the private enumerator. That enumerator waits for a WWW
 * request, throws an exception if the request fails, and yields the clip as its last value.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes {

public static class UnityAudioClipUtils {
    public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(CoroutineManager coroutineManager, string audioClipUrl) {
        return LoadAudioClipFromUrl(coroutineManager, audioClipUrl, true, false);
    }
    
    public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(CoroutineManager coroutineManager, string audioClipUrl, bool loadAs3dAudioClip) {
        return LoadAudioClipFromUrl(coroutineManager, audioClipUrl, loadAs3dAudioClip, false);
    }
    
    public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(CoroutineManager coroutineManager, string audioClipUrl, bool loadAs3dAudioClip, bool loadAsStreamingAudioClip) {
        return coroutineManager.StartImprovedCoroutineWithReturn<AudioClip>(LoadAudioClipFromUrlEnumerator(audioClipUrl, loadAs3dAudioClip, loadAsStreamingAudioClip));
    }
    
    /// <summary>
    /// Each call creates a new CoroutineManager, which runs the load on the given MonoBehaviour.
    /// </summary>
    public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(MonoBehaviour monoBehaviour, string audioClipUrl) {
        return LoadAudioClipFromUrl(new CoroutineManager(monoBehaviour), audioClipUrl);
    }
    
    public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(MonoBehaviour monoBehaviour, string audioClipUrl, bool loadAs3dAudioClip) {
        return LoadAudioClipFromUrl(new CoroutineManager(monoBehaviour), audioClipUrl, loadAs3dAudioClip);
    }
    
    public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(MonoBehaviour monoBehaviour, string audioClipUrl, bool loadAs3dAudioClip, bool loadAsStreamingAudioClip) {
        return LoadAudioClipFromUrl(new CoroutineManager(monoBehaviour), audioClipUrl, loadAs3dAudioClip, loadAsStreamingAudioClip);
    }
    
    /// <summary>
    /// The WWW is yielded first so the coroutine resumes once the download has finished. The clip
    /// is taken inside the using block, before the WWW is disposed, and yielded after it.
    /// </summary>
    private static IEnumerator LoadAudioClipFromUrlEnumerator(string audioClipUrl, bool loadAs3dAudioClip, bool loadAsStreamingAudioClip) {
        AudioClip loadedAudioClip = null;
        using (WWW audioClipLoaderWww = UnityWwwUtils.CreateLocalPathWww(audioClipUrl)) {
            yield return audioClipLoaderWww;
            
            // Throwing here ends the enumerator without yielding any clip. The message carries
            // both the URL and the WWW error text.
            if (!UnityWwwUtils.WwwSucceeded(audioClipLoaderWww)) {
                throw new Exception(string.Format("Failed to load AudioClip from URL \"{0}\": \"{1}\"", audioClipUrl, audioClipLoaderWww.error));
            }
            
            loadedAudioClip = audioClipLoaderWww.GetAudioClip(loadAs3dAudioClip, loadAsStreamingAudioClip);
        }
        
        yield return loadedAudioClip;
    }
}

}
