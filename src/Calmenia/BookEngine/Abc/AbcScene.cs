using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	public class AbcScene : MonoBehaviour
	{
		void Awake(){
			// The book is up: the reader may attach, counts the launch and records reading while the engine is active.
			AbcBookEngineArgs args = GameObject.Find(AbcBookEngine.ARGS_HOLDER_NAME).GetComponent<AbcBookEngineArgs>();
			if (args.BookEngineClient != null) {
				args.BookEngineClient.OnCanAttach();
				args.BookEngineClient.OnLaunched();
				args.BookEngineClient.OnBookEngineActiveChanged(true);
			}
			AULayer layer = GetComponent<AULayer>();
			// Hands the layer its orthographic camera and render-texture object, looked up by
			// name, so both must exist at Awake.
			layer.orthographicCam = GameObject.Find("Orthographic Camera").GetComponent<Camera>();
			layer.orthographicCamRenderTexture = GameObject.Find("Orthographic Render Texture");
		}
	}
}
