/*
 * At Start, asks the asset loader for one grey illustration texture and stores the loaded object
 * in a field; Update does nothing.
 */
using UnityEngine;
using System;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CalmeniaPainter : MonoBehaviour {

	    Texture2D mDefaultBGTexture;
		void Start () {
	        AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "sprites/blue/Phase02_illustration_grey.png", delegate(UnityEngine.Object val) {
	            // The cast assumes the loaded object is a Texture2D.
	            mDefaultBGTexture = (Texture2D) val;
	        });
		}
		
		void Update () {
		
		}
	}
}
