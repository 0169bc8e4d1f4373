/*
 * Builds the render texture the book is drawn into, 768 high and 768 × aspect ratio wide,
 * replacing any texture the sprite already had. It makes the orthographic camera render into that
 * texture and centres both cameras horizontally on it. It sets the perspective camera's field of
 * view so the texture height exactly fills its view at the layer's depth. Last, it shifts
 * "Cameras" by the same formula AbcMovingCam uses for its cover x.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	[ExecuteInEditMode]
	public class AbcOrthoRenderTexture : MonoBehaviour
	{
		private void Awake ()
		{
			float ratio = (Screen.width>Screen.height)?(float)Screen.width/(float)Screen.height:(float)Screen.height/(float)Screen.width;
			float texWidth = 768 * ratio;
			float texHeight = 768;
			
			AULayer layer = GetComponent<AULayer>();
			AUSprite sprite = layer.transform.GetComponent<AUSprite>();

			if(sprite.texture)Destroy(sprite.texture);			
			Debug.Log("create rendertexture");
			
			sprite.texture = new RenderTexture((int)texWidth, (int)texHeight, 24);
			Debug.Log("rendertexture:" + sprite.texture.width + ", " + sprite.texture.height);

			
			Camera orthographic  = GameObject.Find("Orthographic Camera").GetComponent<Camera>();
			orthographic.aspect = texWidth / texHeight;
			// An orthographic size is half the view height, so 384 maps one world unit to one
			// texel of the 768-high texture.
			orthographic.orthographicSize = 384;
			orthographic.targetTexture = sprite.texture as RenderTexture;
			Vector3 pos = orthographic.transform.localPosition;
			pos.x = texWidth/2;
			orthographic.transform.localPosition = pos;
			
			Camera perspective = GameObject.Find("Perspective Camera").GetComponent<Camera>();
			float z = layer.transform.position.z - perspective.transform.position.z;
			// With z as the distance to the layer, FOV = 2·atan(384/z). For example, z = 384 gives
			// 2·45° = 90°.
			perspective.fieldOfView = Mathf.Atan2(texHeight/2, z) * Mathf.Rad2Deg * 2;
			pos = perspective.transform.localPosition;
			pos.x = texWidth/2;
			perspective.transform.localPosition = pos;
			
			Debug.Log(orthographic.aspect +", " +orthographic.rect);
			Debug.Log(perspective.aspect+", "+ perspective.rect);
			
GameObject cameras = GameObject.Find("Cameras");
Vector3 cpos = cameras.transform.position;
cpos.x = 158 - (texWidth/2 - 512);
cameras.transform.position = cpos;
		}
	}
}
