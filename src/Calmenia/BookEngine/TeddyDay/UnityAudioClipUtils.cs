/*
 * Loads an AudioClip from a local path inside a coroutine. The overloads default to a 3D,
 * non-streaming clip, and wrap a MonoBehaviour in a new CoroutineManager. All of them end in the
 * enumerator, which waits on a WWW request, throws on an error and yields the clip as its final
 * value.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public static class UnityAudioClipUtils
	{
		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(CoroutineManager coroutineManager, string audioClipUrl)
		{
			return LoadAudioClipFromUrl(coroutineManager, audioClipUrl, true, false);
		}

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(CoroutineManager coroutineManager, string audioClipUrl, bool loadAs3dAudioClip)
		{
			return LoadAudioClipFromUrl(coroutineManager, audioClipUrl, loadAs3dAudioClip, false);
		}

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(CoroutineManager coroutineManager, string audioClipUrl, bool loadAs3dAudioClip, bool loadAsStreamingAudioClip)
		{
			return coroutineManager.StartImprovedCoroutineWithReturn<AudioClip>(LoadAudioClipFromUrlEnumerator(audioClipUrl, loadAs3dAudioClip, loadAsStreamingAudioClip));
		}

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(MonoBehaviour monoBehaviour, string audioClipUrl)
		{
			return LoadAudioClipFromUrl(new CoroutineManager(monoBehaviour), audioClipUrl);
		}

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(MonoBehaviour monoBehaviour, string audioClipUrl, bool loadAs3dAudioClip)
		{
			return LoadAudioClipFromUrl(new CoroutineManager(monoBehaviour), audioClipUrl, loadAs3dAudioClip);
		}

		public static ImprovedCoroutineWithReturn<AudioClip> LoadAudioClipFromUrl(MonoBehaviour monoBehaviour, string audioClipUrl, bool loadAs3dAudioClip, bool loadAsStreamingAudioClip)
		{
			return LoadAudioClipFromUrl(new CoroutineManager(monoBehaviour), audioClipUrl, loadAs3dAudioClip, loadAsStreamingAudioClip);
		}

		static IEnumerator LoadAudioClipFromUrlEnumerator(string audioClipUrl, bool loadAs3dAudioClip, bool loadAsStreamingAudioClip)
		{
			AudioClip loadedAudioClip = null;

			using (WWW audioClipLoaderWww = UnityWwwUtils.CreateLocalPathWww(audioClipUrl))
			{
				// Yielding the WWW suspends the coroutine until the request finishes.
				yield return audioClipLoaderWww;

				// An error throws inside the coroutine, so no clip is yielded; the message holds
				// the path and the WWW error text.
				if (!UnityWwwUtils.WwwSucceeded(audioClipLoaderWww))
				{
					throw new Exception(String.Format("Failed to load AudioClip from URL \"{0}\": \"{1}\"", audioClipUrl,
																							   audioClipLoaderWww.error));
				}

				loadedAudioClip = audioClipLoaderWww.GetAudioClip(loadAs3dAudioClip, loadAsStreamingAudioClip);
			}

			// It is yielded last, after disposal, so the clip is the final value the coroutine
			// produces.
			yield return loadedAudioClip;
		}
	}

}
