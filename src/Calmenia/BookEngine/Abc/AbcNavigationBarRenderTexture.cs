/*
 * In the editor only, not in play mode, gives the navigation bar sprite a 788×94 render texture
 * when it has none. It then switches the bar's material to the ex2D alpha-blended shader and
 * points the "Navigation Bar Camera" at that texture.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	[ExecuteInEditMode]
	public class AbcNavigationBarRenderTexture : MonoBehaviour
	{
		private const float NAVIGATION_BAR_WIDTH = 788;
		private const float NAVIGATION_BAR_HEIGHT = 94;
		
		private void Awake ()
		{
			if(!Application.isPlaying)
			{
				AULayer layer = GetComponent<AULayer>();
				AUSprite sprite = layer.GetComponent<AUSprite>();
				if(!sprite.texture)
				{
					sprite.texture = new RenderTexture((int)NAVIGATION_BAR_WIDTH, (int)NAVIGATION_BAR_HEIGHT, 24);
					// sharedMaterial changes the material asset itself, so every renderer that
					// uses it gets the new shader.
					GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("ex2D/Alpha Blended");
					
					GameObject cameraObject = GameObject.Find("Navigation Bar Camera");
					Camera cam = cameraObject.camera;
					cam.targetTexture = sprite.texture as RenderTexture;
				}
			}
		}
	}
}
