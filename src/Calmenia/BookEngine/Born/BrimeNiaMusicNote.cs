/*
 * Renders the music-note camera into an offscreen texture and shows that texture on the
 * perspective layer's material. Awake builds a 1366x768 texture, clears it to transparent white
 * and wires it to both objects found by name, and OnDestroy releases and destroys it.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaMusicNote : MonoBehaviour
	{
		private GameObject _perspectiveCam;
		private GameObject _perspectiveLayer;
		private RenderTexture _perspCamRenderTexture;

		// Use this for initialization
		void
			Awake ()
		{
			_perspCamRenderTexture = new RenderTexture (1366, 768, 0, RenderTextureFormat.ARGB1555);
			_perspCamRenderTexture.Create();
			
			// The previous active target is restored so that the clear does not leave later
			// rendering pointed at this texture.
			RenderTexture prevRenderTexture = RenderTexture.active;
			RenderTexture.active = _perspCamRenderTexture;
			GL.Clear (true, true, new Color(1.0f, 1.0f, 1.0f, 0.0f));
			RenderTexture.active = prevRenderTexture;
			
			_perspectiveCam = GameObject.Find("BrimeNiaMusicNote_prefab");
			_perspectiveCam.camera.targetTexture = _perspCamRenderTexture;
			
			_perspectiveLayer = GameObject.Find ("Perspective_musicnotes_layer");
			_perspectiveLayer.renderer.material.mainTexture = _perspCamRenderTexture;
		}
		
		
		void
			OnDestroy()
		{
			_perspCamRenderTexture.Release ();
			DestroyImmediate (_perspCamRenderTexture);
		}
	}
}
