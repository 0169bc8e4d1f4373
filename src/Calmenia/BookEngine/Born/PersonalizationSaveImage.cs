/*
 * Captures the scene into an off-screen texture with a temporary camera, crops a fixed region,
 * scales it and saves it as a PNG at the user image path from PersonalizationData. OnSave does all
 * of this in one synchronous call. When it finishes, it passes the written path to the listener
 * set through SaveImageListener, if there is one.
 */
using UnityEngine;


namespace Calmenia.BookEngine.Born
{
	public class PersonalizationSaveImage : MonoBehaviour{
		
		private bool _is_saving;
		private Vector2 _design_dim;
		private RenderTexture _renderTexture;
		private AULayer _mask;
		private Rect _bbox;
		
		private PersonalizationSaveImageListener _save_listener;
		
		// public properties
		public Rect bbox{
			get{ return _bbox; }
			set{ _bbox = value; }
		}
		
		public PersonalizationSaveImageListener SaveImageListener{
			set{ _save_listener = value; }
		}
		
		// Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {
			
		}
		
		public void OnSave(Rect bbox, AULayer mask, string mask_name)
		{
			Debug.Log ("call OnSave()");
			_is_saving = true;
			
			GameObject RootGameObject = GameObject.Find("Scene");
			AULayer RootLayer = RootGameObject.GetComponent<AULayer>();
			// first, we capture the screenshot
			_design_dim = RootLayer.size;
			// The render target gets its pixel size from the root layer's size, truncated to int,
			// so the fixed crop region below must fit inside it.
			_renderTexture = new RenderTexture((int)_design_dim.x, (int)_design_dim.y, 0, RenderTextureFormat.ARGB1555);
			_renderTexture.Create(); 
			
			// hide the mask
			mask.opacity = 0;
			
			// create new temporary camera
			GameObject new_camera_obj = new GameObject();
			// The settings copied from Camera.main make the capture frame what the main camera
			// sees. The camera is disabled so it draws only on the explicit Render call.
			Camera new_camera = new_camera_obj.AddComponent<Camera>();
			new_camera.name = "Temporary Camera";
			new_camera.clearFlags = CameraClearFlags.SolidColor;
			new_camera.cullingMask = Camera.main.cullingMask;
			new_camera.backgroundColor = new Color(0, 0, 0, 1);
			new_camera.transform.position = Camera.main.transform.position;
			new_camera.targetTexture = _renderTexture;
			new_camera.orthographic = true;
			new_camera.orthographicSize = Camera.main.orthographicSize;
			
			new_camera.aspect = 1366f / 768f;
			
			new_camera.near = 0.1f;
			new_camera.far = 1000f;
			new_camera.enabled = false;
			
			// RENDER!
			new_camera.Render();
			
			// destroy temporary camera
			GameObject.DestroyImmediate (new_camera_obj);
			
			// ReadPixels reads from RenderTexture.active, so the capture is made active here and
			// the previous active texture is restored after the file is written.
			RenderTexture active_render_texture_orig = RenderTexture.active;
			RenderTexture.active = _renderTexture;
			// The crop is 364 by 398 render-texture pixels starting at 500, 270, which the helper
			// then scales to 274 by 300.
			Rect bounding_box = new Rect(500, 270, 364, 398);
			Texture2D texture = new Texture2D((int)bounding_box.width, (int)bounding_box.height, TextureFormat.ARGB32, false);
			texture.ReadPixels(new Rect(bounding_box.x, bounding_box.y, bounding_box.width, bounding_box.height), 0, 0);
			texture.Apply();
			AUTextureScaleHelper.Bilinear(texture, 274, 300);
			byte[] bytes = texture.EncodeToPNG();
			Destroy(texture);
			
			// write to file
			string user_image_filepath = PersonalizationData.Instance.UserImageFilepath;
			Debug.Log ("onExit:" + user_image_filepath);
			System.IO.File.WriteAllBytes(user_image_filepath, bytes);
			RenderTexture.active = active_render_texture_orig;
			
			// cleanup
			_renderTexture.Release();
			DestroyImmediate(_renderTexture);
			
			// The listener is optional; without one the save still completes.
			if (_save_listener != null)
				_save_listener.OnSaveFinished(user_image_filepath);
		}
		
	}
}
