/*
 * Lets the user paint on a canvas by stamping short-lived brush or eraser prefabs along each touch
 * drag. A dedicated camera renders these stamps into a RenderTexture, which the scene's "canvas"
 * object uses as its main texture. Start builds and clears that texture, picks the PNG save path
 * and, if a left drawing file exists, blits it back in through loadRenderTexture. Update turns
 * touch movement into stamps, and OnRenderObject destroys every stamp at its next call. OnButtonUp
 * changes thickness, color and brush or erase mode; its save branch reads the texture back and
 * writes it as PNG before leaving the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Calmenia.BookEngine.TeddyNight {
	public class DalviZaTeddyNightCrayonPainter : MonoBehaviour, AUButtonListener, AUSceneListener {
		/// <summary>
		/// Highlight sprite that is moved and stretched under whichever thickness button was
		/// chosen.
		/// </summary>
		AUSprite					_thickness_select_sprite;
		AUSprite					_color_select_sprite;
		/// <summary>
		/// Touch positions in world space from Camera.main. Update stamps the segment from _prev_pt
		/// to _current_pt and then sets _prev_pt to _current_pt, so each frame draws only the new
		/// movement.
		/// </summary>
		Vector3						_current_pt;
		Vector3						_prev_pt;
		/// <summary>
		/// Drawing surface sized from the BrushCameraLayer layer. It is the brush camera's target
		/// and the canvas material's main texture, and it is what the save branch encodes to PNG.
		/// </summary>
		RenderTexture				_renderTexture;
		/// <summary>
		/// Stamps created since the last OnRenderObject call, which empties the list.
		/// </summary>
		List<GameObject>			_brushlist;
		float						_brush_plane_depth;
		Vector2						_design_dim;
		/// <summary>
		/// Range 0 to 3, set by the four thickness buttons. Update divides by 4 minus this value,
		/// so 0 gives the smallest stamp and 3 the largest.
		/// </summary>
		int							_brush_thickness_index = 1;
		/// <summary>
		/// Starting color, the same one the sky blue button sets.
		/// </summary>
		Color						_brush_color = new Color(117/255.0f, 195/255.0f, 250/255.0f, 1.0f);
		string						_rendertexture_name;
		/// <summary>
		/// Both prefabs arrive asynchronously from the asset bundle in Start and stay null until
		/// then.
		/// </summary>
		Object						_brush_prefab;
		Object						_erase_prefab;
		bool						_is_brush_selection_mode = true;
		GameObject					_mode_select_brush_gameobject;
		GameObject					_mode_select_erase_gameobject;
		/// <summary>
		/// Picks the save path in Start. Nothing in this class sets it to false, so saving goes to
		/// the left drawing file.
		/// </summary>
		bool						_isLeftDrawingBeingReplaced = true;
		const string 				PREVIOUS_SCENE_NAME = "PREVIOUS_SCENE";
		const string				LEFT_DRAWING_NAME = "crayon_drawing_left";
		const string				RIGHT_DRAWING_NAME = "crayon_drawing_right";
		/// <summary>
		/// Set by the exit or save branch so that a second tap on either does nothing while the
		/// scene changes; Start resets it.
		/// </summary>
		bool						_isButtonPressed;

		public Texture 				_canvas_bg_texture;
		public Camera				_brushcamera;
		
		/// <summary>
		/// Full path of the PNG written by the save button. Start overwrites it, so a value set
		/// before Start is lost.
		/// </summary>
		public string RenderTextureName {
			get {
				return _rendertexture_name;
			}
			set {
				_rendertexture_name = value;
			}
		}

		/// <summary>
		/// The scene must contain these named objects, or the GetComponent and renderer calls fail
		/// on null. Brush mode is shown as selected to match the _is_brush_selection_mode default.
		/// </summary>
		void Awake() {
			// find GameObjects and parse required info
			_thickness_select_sprite = GameObject.Find("0_Brush_thickness_button_select").GetComponent<AUSprite>();
			_color_select_sprite = GameObject.Find("0_Color_button_select").GetComponent<AUSprite>();
			_mode_select_brush_gameobject = GameObject.Find("0_Mode_select_brush");
			_mode_select_erase_gameobject = GameObject.Find("0_Mode_select_erase");				
			_mode_select_brush_gameobject.renderer.enabled = true;
			_mode_select_erase_gameobject.renderer.enabled = false;
		}

		// Use this for initialization
		void Start () {
			// The prefab loads finish later through the callbacks; until then Update makes no
			// stamps with the missing prefab.
			AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "DalviZaTeddyDay_brush_Prefab", delegate(Object val) 
			{
				_brush_prefab = val;
			});		

			AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "DalviZaTeddyDay_erase_Prefab", delegate(Object val) 
			{
				_erase_prefab = val;
			});		

			GameObject brush_camera_layer = GameObject.Find("BrushCameraLayer");
			_design_dim = brush_camera_layer.GetComponent<AULayer>().size;
			// The texture matches the layer's design size in pixels and has a 24 bit depth buffer.
			// DontDestroyOnLoad keeps it out of scene unloading, so OnDestroy releases it
			// explicitly.
			_renderTexture = new RenderTexture((int)_design_dim.x, (int)_design_dim.y, 24, RenderTextureFormat.ARGB32);
			_renderTexture.Create();
			Object.DontDestroyOnLoad(_renderTexture);
			
			// GL.Clear works on the active render target, so the texture is made active, cleared
			// to white with zero alpha, and the previous target is restored.
			RenderTexture save_render_texture = RenderTexture.active;
			RenderTexture.active = _renderTexture;
			GL.Clear(true, true, new Color(1.0f, 1.0f, 1.0f, 0.0f));
			RenderTexture.active = save_render_texture;
			
						this._brushcamera.targetTexture = _renderTexture;
			// The camera aspect is set to the texture's width over height so stamps are not
			// stretched when rendered into it.
			this._brushcamera.aspect = _design_dim.x / _design_dim.y;
			GameObject canvas = GameObject.Find("canvas");
			// The canvas shows the live render texture, so strokes appear as soon as the brush
			// camera renders them.
			canvas.renderer.material.SetTexture("_MainTex", _renderTexture);

			_brushlist = new List<GameObject>();
			
			if (this._isLeftDrawingBeingReplaced) {
				_rendertexture_name = PageManager.Instance.userDataDir + "/" + LEFT_DRAWING_NAME + ".png";
			} else {
				_rendertexture_name = PageManager.Instance.userDataDir + "/" + RIGHT_DRAWING_NAME + ".png";
			}
			
			Debug.Log("_rendertexture_name:" + _rendertexture_name);

			_isButtonPressed = false;
			// The existing drawing is read from the left file whatever save path was chosen above.
			// Texture2D(4,4) is only a placeholder, since LoadImage resizes it to the PNG's
			// dimensions.
			string crayon_str = PageManager.Instance.userDataDir + "/" + LEFT_DRAWING_NAME + ".png";
			if (File.Exists(crayon_str))
			{
				byte[] fileData = File.ReadAllBytes(crayon_str);
				Texture2D texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);	
				texture.LoadImage(fileData);				
				StartCoroutine(loadRenderTexture( texture ));
			}	
		}

		// Update is called once per frame
		void Update () {
			int count;
			// Each touch overwrites the points, so with several touches the last one in the array
			// decides them. Began and Ended set both points equal, so nothing is drawn between
			// separate strokes or on lift.
			foreach (Touch touch in Input.touches) {
				if(touch.phase == TouchPhase.Began ) {
					Vector3 wp = Camera.main.ScreenToWorldPoint(touch.position);
					_prev_pt = _current_pt = wp;
				} else if(touch.phase == TouchPhase.Moved ) {
					Vector3 wp = Camera.main.ScreenToWorldPoint(touch.position);
					_current_pt = wp;
				} else if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
					Vector3 wp = Camera.main.ScreenToWorldPoint(touch.position);
					_prev_pt = _current_pt = wp;
				}
			}
			
			// The segment is stamped about every 8 units. For example, mag 20 gives count 3 and
			// delta 6.67, so stamps land at 0, 6.67 and 13.33. When mag is 0, or the prefab in use
			// has not loaded yet, count is 0 and no stamps are made.
			float mag = Vector3.Magnitude(_current_pt - _prev_pt);
			Vector3 dir = Vector3.Normalize(_current_pt - _prev_pt);
			count = (this._is_brush_selection_mode ? _brush_prefab : _erase_prefab) == null ? 0 : (int)Mathf.Ceil(mag/8.0f);
			// When count is 0 this divides 0 by 0 and gives NaN, but the loop below does not run,
			// so the value is never used.
			float delta = mag / count;
			for(int i = 0; i < count; i++) {
				GameObject crayon;
				if (this._is_brush_selection_mode) {
					crayon = (GameObject)Instantiate(_brush_prefab);
					crayon.renderer.material.SetColor("_BrushColor", _brush_color);
					// Brush scale is 0.25/(4 - index): index 0 gives 0.0625, 1 about 0.083, 2
					// gives 0.125 and 3 gives 0.25. The eraser uses 1.0 over the same divisor,
					// four times larger at every thickness.
					crayon.transform.localScale = new Vector3(0.25f/(4-_brush_thickness_index), 0.25f/(4-_brush_thickness_index), 0.25f);
				} else {
					crayon = (GameObject)Instantiate(_erase_prefab);
					crayon.transform.localScale = new Vector3(1.0f/(4-_brush_thickness_index), 1.0f/(4-_brush_thickness_index), 1.0f);
				}
				
				Vector3 p = _prev_pt + delta * i * dir;
				// A fixed scale and offset place the stamp relative to the touch point; for
				// example p = (100, 200) becomes (140, 139).
				crayon.transform.position = new Vector3(p.x * 1.3f + 10.0f, p.y * 1.2f - 101.0f, p.z);
				_brushlist.Add(crayon);
			}
			_prev_pt = _current_pt;
		}
		
		/// <summary>
		/// Destroying every stamp after a render keeps the list and the scene from growing with
		/// each stroke.
		/// </summary>
		void OnRenderObject () {
			foreach(GameObject go in _brushlist) {
				Destroy(go);
			}
			_brushlist.Clear();
		}
		
		/// <summary>
		/// Waits one frame at a time until _renderTexture exists, then copies tex into it with
		/// Graphics.Blit, replacing its contents. A null tex ends the coroutine at once.
		/// </summary>
		IEnumerator loadRenderTexture(Texture2D tex) {
			if(tex==null)
				yield break;
			while(true)
			{
				if (_renderTexture == null && tex != null) {
					Debug.Log("render texture is null");
					yield return null;
				}
				if(_renderTexture != null) {
					Debug.Log("_render tex is not null, proceeding");
					break;
				}									
			}
			
			Graphics.Blit(tex, _renderTexture);
		}
				
		/// <summary>
		/// Fetches an image with WWW and hands it to loadRenderTexture; on failure it only logs.
		/// After disposing the request it asks Unity to unload assets that nothing refers to.
		/// </summary>
		IEnumerator loadPainting(string path) {
			Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
			WWW www = new WWW(path);
			yield return www;
			if(www.error == null )
			{
				www.LoadImageIntoTexture(tex);
				StartCoroutine(loadRenderTexture(tex));
			} else {
				Debug.LogError("Error loading texture");
			}
			www.Dispose();
		   	www = null;
			Resources.UnloadUnusedAssets();
		}
		
		/// <summary>
		/// Each branch looks its button up by name and compares it. The first match wins, so at
		/// most one branch runs per call.
		/// </summary>
		public void OnButtonUp(AUButton button) 
		{
			if(button == GameObject.Find("Brush_thickness_button_4").GetComponent<AUButton>()) {
				_brush_thickness_index = 3;
				_thickness_select_sprite.transform.localScale = new Vector3(1.03f, 1.0f, 1.0f);
				_thickness_select_sprite.transform.localPosition = new Vector3(907.0f + 3.0f, 499.0f, _thickness_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Brush_thickness_button_3").GetComponent<AUButton>()) {
				_brush_thickness_index = 2;
				_thickness_select_sprite.transform.localScale = new Vector3(0.7777778f, 1.0f, 1.0f);
				_thickness_select_sprite.transform.localPosition = new Vector3(851.0f, 496.0f, _thickness_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Brush_thickness_button_2").GetComponent<AUButton>()) {
				_brush_thickness_index = 1;
				_thickness_select_sprite.transform.localScale = new Vector3(0.6111111f, 1.0f, 1.0f);
				_thickness_select_sprite.transform.localPosition = new Vector3(806.0f, 496.0f, _thickness_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Brush_thickness_button_1").GetComponent<AUButton>()) {
				_brush_thickness_index = 0;
				_thickness_select_sprite.transform.localScale = new Vector3(0.44444445f, 1.0f, 1.0f);
				_thickness_select_sprite.transform.localPosition = new Vector3(766.0f, 496.0f, _thickness_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Color_button_skyblue").GetComponent<AUButton>()) {
				_brush_color = new Color(117/255.0f, 195/255.0f, 250/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(865.0f, 667.0f, _color_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Color_button_green").GetComponent<AUButton>()) {
				_brush_color = new Color(109/255.0f, 203/255.0f, 47/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(815.0f, 621.0f, _color_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Color_button_ochre").GetComponent<AUButton>()) {
				_brush_color = new Color(240/255.0f, 180/255.0f, 10/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(865.0f, 620.0f, _color_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Color_button_grey").GetComponent<AUButton>()) {
				_brush_color = new Color(128/255.0f, 149/255.0f, 155/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(816.0f, 666.0f, _color_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Color_button_blue").GetComponent<AUButton>()) {
				_brush_color = new Color(44/255.0f, 114/255.0f, 196/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(913.0f, 669.0f, _color_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Color_button_darkgreen").GetComponent<AUButton>()) {
				_brush_color = new Color(1/255.0f, 156/255.0f, 82/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(766.0f, 624.0f, _color_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Color_button_brown").GetComponent<AUButton>()) {
				_brush_color = new Color(86/255.0f, 37/255.0f, 15/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(917.0f, 578.0f, _color_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Color_button_black").GetComponent<AUButton>()) {
				_brush_color = new Color(15/255.0f, 13/255.0f, 13/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(768.0f, 665.0f, _color_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Color_button_red").GetComponent<AUButton>()) {
				_brush_color = new Color(230/255.0f, 3/255.0f, 3/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(765.0f, 577.0f, _color_select_sprite.transform.localPosition.z);
			}			
			else if(button == GameObject.Find("Color_button_yellow").GetComponent<AUButton>()) {
				_brush_color = new Color(1.0f, 230/255.0f, 0.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(812.0f, 577.0f, _color_select_sprite.transform.localPosition.z);
			}			
			else if(button == GameObject.Find("Color_button_orange").GetComponent<AUButton>()) {
				_brush_color = new Color(1.0f, 121/255.0f, 24/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(916.0f, 621.0f, _color_select_sprite.transform.localPosition.z);
			}			
			else if(button == GameObject.Find("Color_button_white").GetComponent<AUButton>()) {
				_brush_color = new Color(248/255.0f, 240/255.0f, 225/255.0f, 1.0f);
				_color_select_sprite.transform.localPosition = new Vector3(865.0f, 580.0f, _color_select_sprite.transform.localPosition.z);
			}
			else if(button == GameObject.Find("Mode_brush_button").GetComponent<AUButton>()) {
				_mode_select_brush_gameobject.renderer.enabled = true;
				_mode_select_erase_gameobject.renderer.enabled = false;
				_is_brush_selection_mode = true;
			}
			else if(button == GameObject.Find("Mode_erase_button").GetComponent<AUButton>()) {
				_mode_select_brush_gameobject.renderer.enabled = false;
				_mode_select_erase_gameobject.renderer.enabled = true;
				_is_brush_selection_mode = false;
			}
			else if (button == GameObject.Find ("Button_exit").GetComponent<AUButton> () && _isButtonPressed==false) {
				Debug.Log ("button exit: " + _isLeftDrawingBeingReplaced);
				_isButtonPressed = true;
				AUScene.ChangeScene ("DalviZaTeddyNightPage4", AUSceneTransition.TransitionType.DownOver);

			} else if (button == GameObject.Find ("Button_save").GetComponent<AUButton> () && _isButtonPressed==false) {
				_isButtonPressed = true;
				// ReadPixels copies from the active render target, so the render texture is made
				// active for the read and the previous target is restored. The PNG bytes overwrite
				// any file already at _rendertexture_name.
				RenderTexture save_render_texture = RenderTexture.active;
				RenderTexture.active = _renderTexture;
				Texture2D texture = new Texture2D (_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
				texture.ReadPixels (new Rect (0, 0, _renderTexture.width, _renderTexture.height), 0, 0);
				texture.Apply ();				
				RenderTexture.active = save_render_texture;
				byte[] bytes = texture.EncodeToPNG ();
				Destroy (texture);
				File.WriteAllBytes (this._rendertexture_name, bytes);
				AUScene.ChangeScene ("DalviZaTeddyNightPage4", AUSceneTransition.TransitionType.DownOver);
			}
		} // End OnButtonUp

		public void OnButtonDown(AUButton button) {	}

		
		/// <summary>
		/// Releases the render texture, which DontDestroyOnLoad kept out of scene cleanup.
		/// </summary>
		void OnDestroy() {
			DestroyImmediate(_renderTexture);
		}

		public void OnSceneTransitionEnded(AUScene scene) {}

		/// <summary>
		/// Copies the drawing into a plain Texture2D and gives it to the canvas, so the canvas
		/// still shows the picture after OnDestroy releases the render texture.
		/// </summary>
		public void OnSceneWillChange(AUScene scene) {		
			RenderTexture save_render_texture = RenderTexture.active;
			RenderTexture.active = _renderTexture;
			Texture2D texture = new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
			texture.ReadPixels(new Rect(0, 0, _renderTexture.width, _renderTexture.height), 0, 0);
			texture.Apply();
			RenderTexture.active = save_render_texture;
			GameObject canvas = GameObject.Find("canvas");
			canvas.renderer.material.SetTexture("_MainTex", texture);			
			OnDestroy();
		}
	} // End Class
} // End namespace
