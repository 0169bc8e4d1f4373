/*
 * Loads an AudioClip from a local path inside a coroutine. Every overload funnels into the one
 * that takes a CoroutineManager and starts the enumerator. The shorter overloads default to a 3D,
 * non-streaming clip, and the MonoBehaviour overloads wrap the behaviour in a new
 * CoroutineManager. The enumerator waits for the WWW request, throws if it failed, and otherwise
 * takes the clip before the request is disposed. It then yields the clip as its last value.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox {
	public static class UnityAudioClipUtils {

		#region Public Static Methods

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(CoroutineManager coroutineManager, string audioClipUrl) {
			// Defaults: loaded as 3D, not streaming.
			return UnityAudioClipUtils.LoadAudioClipFromUrl(coroutineManager, audioClipUrl, true, false);
		}

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(CoroutineManager coroutineManager, string audioClipUrl, bool loadAs3dAudioClip) {
			return UnityAudioClipUtils.LoadAudioClipFromUrl(coroutineManager, audioClipUrl, loadAs3dAudioClip, false);
		}

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(CoroutineManager coroutineManager, string audioClipUrl, bool loadAs3dAudioClip, bool loadAsStreamingAudioClip) {
			return coroutineManager.StartImprovedCoroutineWithReturn<AudioClip>(LoadAudioClipFromUrlEnumerator(audioClipUrl, loadAs3dAudioClip, loadAsStreamingAudioClip));
		}

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(MonoBehaviour monoBehaviour, string audioClipUrl) {
			// A fresh CoroutineManager is built for the given behaviour on each call.
			return UnityAudioClipUtils.LoadAudioClipFromUrl(new CoroutineManager(monoBehaviour), audioClipUrl);
		}

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(MonoBehaviour monoBehaviour, string audioClipUrl, bool loadAs3dAudioClip) {
			return UnityAudioClipUtils.LoadAudioClipFromUrl(new CoroutineManager(monoBehaviour), audioClipUrl, loadAs3dAudioClip);
		}

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(MonoBehaviour monoBehaviour, string audioClipUrl, bool loadAs3dAudioClip, bool loadAsStreamingAudioClip) {
			return UnityAudioClipUtils.LoadAudioClipFromUrl(new CoroutineManager(monoBehaviour), audioClipUrl, loadAs3dAudioClip, loadAsStreamingAudioClip);
		}

		#endregion

		private static IEnumerator LoadAudioClipFromUrlEnumerator(string audioClipUrl, bool loadAs3dAudioClip, bool loadAsStreamingAudioClip) {
			AudioClip loadedAudioClip = null;

			// The using block disposes the request once the clip has been taken from it.
			using (WWW audioClipLoaderWww = UnityWwwUtils.CreateLocalPathWww(audioClipUrl)) {
				// Yielding the WWW suspends the coroutine until the download finishes.
				yield return audioClipLoaderWww;

				if (!UnityWwwUtils.WwwSucceeded(audioClipLoaderWww)) {
					// The exception is raised inside the coroutine. It carries both the path and
					// the request's error text.
					throw new System.Exception(string.Format("Failed to load AudioClip from URL \"{0}\": \"{1}\"", audioClipUrl, audioClipLoaderWww.error));
				}

				loadedAudioClip = audioClipLoaderWww.GetAudioClip(loadAs3dAudioClip, loadAsStreamingAudioClip);
			}

			// This is yielded after disposal, so the clip reference is the enumerator's final
			// value.
			yield return loadedAudioClip;
		}
	}
}
