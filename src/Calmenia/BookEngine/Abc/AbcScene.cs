using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	public class AbcScene : MonoBehaviour
	{
		void Awake(){
			AULayer layer = GetComponent<AULayer>();
			// Hands the layer its orthographic camera and render-texture object, looked up by
			// name, so both must exist at Awake.
			layer.orthographicCam = GameObject.Find("Orthographic Camera").GetComponent<Camera>();
			layer.orthographicCamRenderTexture = GameObject.Find("Orthographic Render Texture");
		}
	}
}
