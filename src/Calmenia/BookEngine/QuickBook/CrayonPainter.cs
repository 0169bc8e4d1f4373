/*
 * Lets the user paint with crayon or eraser stamps, which a dedicated brush camera renders into an
 * offscreen texture shown on the canvas object. Start builds and clears that render texture.
 * Update turns touch movement into evenly spaced stamp objects, and OnRenderObject destroys them
 * after they have been drawn. Palette buttons reach OnButtonUp and change the colour, thickness
 * and mode fields that Update reads. A listener set through SetListener is told on the first
 * stroke and again on SaveAndExit, which hands it the pixels read back from the render texture, or
 * null when nothing was painted.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;

namespace Calmenia.BookEngine.QuickBook
{
	/// <summary>
	/// The class handles interations with Canvas layer to apply brush and color palette setting. UI control available via Panel on Canvas.
	/// </summary>
	public class CrayonPainter : MonoBehaviour, AUButtonListener
	{
		
		private const string PREVIOUS_SCENE_NAME = "PREVIOUS_SCENE";
		public Texture _canvas_bg_texture;
		public Camera _brushcamera;
	
		// Controls
		int			_brush_thickness_index = 1, _prev_brush_thickness_index = 1; // 1 is neither too thick nor too thin.
		int			_painting_id = -1;
		Color		_brush_color = new Color(230.0f/255.0f, 3.0f/255.0f, 3.0f/255.0f, 1f); // Default brush color is Red.
		bool  	    _is_brush_selection_mode = true; // If false, means eraser selection mode.
		/// <summary>
		/// ShowColorPalette sets this to true, while HideColorPalette and SetPaintingMode(true)
		/// clear it. While it is true, Update still tracks touches but places no stamps.
		/// </summary>
		bool		_is_painting_disabled = true; // At start, the canvas will be disabled, until user selects any color, Erase Tool or Brush tool.
		// While exiting, if there is no change to the Render Texture, we send null Texture to mListener.
		bool 		_is_painting_modified = false;
			
		AUSprite	_thickness_select_sprite;
		AUSprite _color_select_sprite;
		GameObject	_mode_select_brush_gameobject;
		GameObject	_mode_select_erase_gameobject;
		GameObject	_ui_gameobject;
		GameObject	_ui_palette_paint_button;
		GameObject  _ui_display_fps_text; // Used by debugging only.
		/// <summary>
		/// The mode buttons keep this opposite to _is_brush_selection_mode. Only UpdatePanelGUI
		/// reads it, to choose the eraser icon.
		/// </summary>
		bool		_is_eraser_selection_mode;
		
		/// <summary>
		/// Both points are touch positions in world space. _prev_pt is the start of the segment not
		/// yet stamped, and _current_pt is the latest touch position.
		/// </summary>
		Vector3 _current_pt, _prev_pt;
		Queue<Vector3> _cv_pts = new Queue<Vector3>();
	
		RenderTexture	_renderTexture;
		/// <summary>
		/// Holds the stamps created during the current frame. OnRenderObject destroys and empties
		/// them.
		/// </summary>
		List<GameObject> _brushlist;
		float	_brush_plane_depth;
		/// <summary>
		/// The width and height of BrushCameraLayer, used as the pixel size of the render texture
		/// and of textures loaded into it.
		/// </summary>
		Vector2 _design_dim;
		
		ICrayonPainter mListener; // The Object whose methods will be called by Painter once the painting has been done.
		
		string _rendertexture_name;
		
		UnityEngine.Object	_brush_prefab;
		UnityEngine.Object  _erase_prefab;
		
		string  _crayon_active_image = "crayon_active";
		string _crayon_inactive_image = "crayon";
		string _eraser_active_image = "eraser_active";
		string _eraser_inactive_image = "eraser";
		string _paint_button_image = "col_paintButton";
		string _palette_button_image = "col_palletebutton";
		bool mIsDebugMode = false;
		
		public string RenderTextureName {
			set {_rendertexture_name = value;}
			get {return _rendertexture_name;}
		}
		
	// Use this for initialization
	void Awake () {
		_color_select_sprite = GameObject.Find("0_Color_button_select").GetComponent<AUSprite>();
		// Replaces any camera assigned to the public field in the inspector.
		_brushcamera = GameObject.Find("BrushCamera").camera;
	}
	
	// Use this for initialization
	void Start () {
		_brush_prefab = Resources.Load("brush_Prefab");
		_erase_prefab = Resources.Load("erase_Prefab");
		
		_ui_palette_paint_button = GameObject.Find("ColorSettings");
		_ui_palette_paint_button.GetComponent<AUButton>().defaultImageName = _paint_button_image;
		_ui_display_fps_text = GameObject.Find("DisplayFPSText") as GameObject;
		
		if(mIsDebugMode==false)
		{
			_ui_display_fps_text.SetActive(false);	
		}
		
		GameObject layer = GameObject.Find("BrushCameraLayer");
		
		_ui_gameobject = this.transform.FindChild("UI").gameObject;
		
		// Setting a component's name renames its GameObject. A tap that ends on this object does
		// not match PageGO in Update, so it leaves the palette open.
		_ui_gameobject.collider.name = "UI";

		_design_dim = layer.GetComponent<AULayer>().size;
		
		_renderTexture = new RenderTexture((int)_design_dim.x, (int)_design_dim.y, 24, RenderTextureFormat.ARGB32);
		_renderTexture.Create();

		RenderTexture clearTexture;
		
		// GL.Clear acts on RenderTexture.active, so the new texture is bound for the clear. The
		// previous target is saved and restored so other rendering is not redirected.
		clearTexture = RenderTexture.active;
		RenderTexture.active = _renderTexture;
		// Clears both depth and colour, leaving every pixel at alpha 0.
		GL.Clear(true, true, new Color(1, 1, 1, 0));
        RenderTexture.active = clearTexture;
		_brushcamera.targetTexture = _renderTexture;
		
		// Matching the texture's aspect ratio keeps stamps from stretching. A 1024x768 layer gives
		// an aspect of about 1.33.
		_brushcamera.aspect = _design_dim.x/_design_dim.y;
		
		_brushlist = new List<GameObject>();
		
		GameObject canvas = GameObject.Find("canvas");
		
		// The canvas material samples the render texture, so strokes appear on screen as soon as
		// the brush camera draws them.
		canvas.renderer.material.SetTexture("_MainTex", _renderTexture);
			
		_brushlist = new List<GameObject>();
	}
		
	void MyDebug(string s)
	{
		if(mIsDebugMode)
		{
			Debug.Log(s);
		}
	}
	
	public void SetPaintingMode(bool mode)
	{
		_is_painting_disabled = !mode;
	}
	
	public void ShowColorPalette()
	{
		if(_ui_gameobject==null) return;
		_ui_gameobject.SetActive(true);
		// Painting is disabled while the panel is open, so touches on the palette make no strokes.
		_is_painting_disabled = true;
		_ui_palette_paint_button.GetComponent<AUButton>().defaultImageName = _paint_button_image;
	}
	
	public void HideColorPalette()
	{
		if(_ui_gameobject==null) return;
		_ui_gameobject.SetActive(false);
		_is_painting_disabled = false;
		_ui_palette_paint_button.GetComponent<AUButton>().defaultImageName = _palette_button_image;
	}
	
	public void ToggleColorPalette()
	{
		if(_ui_gameobject.activeInHierarchy==true)
		{
			HideColorPalette();
		}
		else
		{
			ShowColorPalette();
		}
	}


	public void SaveAndExit()
	{
		// Besides hiding the panel, this clears _is_painting_disabled.
		HideColorPalette();
		if(_is_painting_modified==true)
		{
			StartCoroutine(SaveRenderTextureToPNG());
		}
		else
		{
			mListener.OnPaintingDone(null, _painting_id);
		}
	}
	
	IEnumerator SaveRenderTextureToPNG()
		{
		// Defers the readback by one frame, until after the frame in which SaveAndExit ran.
		yield return null;
		
		RenderTexture CurrentRT = RenderTexture.active;
        // ReadPixels copies from the active render target, so the render texture is bound for the
        // read and the previous target is restored afterwards.
        RenderTexture.active = _renderTexture;
        Texture2D out_texture = new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
		out_texture.ReadPixels(new Rect(0.0f, 0.0f, (float)_renderTexture.width, (float)_renderTexture.height), 0, 0);
		out_texture.Apply();
        RenderTexture.active = CurrentRT;
		
		// The listener receives the texture before the PNG is written. Nulling the local below
		// does not destroy the texture.
		mListener.OnPaintingDone(out_texture, _painting_id);
			
			FileIO fileIO = GameObject.Find("Scene").GetComponent<FileIO>();
			fileIO.SaveTextureAsPng(out_texture, _rendertexture_name);
		
		out_texture = null;
		// Frees the canvas texture once its pixels have been copied out.
		_renderTexture.Release();
		Destroy(_renderTexture);
		Resources.UnloadUnusedAssets();
	}
	
	public Texture GetBackGroundAsTexture()
	{
		GameObject canvas= GameObject.Find("canvas");
		return canvas.renderer.material.GetTexture("_Background");
	}
	
	Texture mBackgroundTex;
	
	public void SetBackGroundTexture(Texture2D tex)
	{
		GameObject canvas = GameObject.Find("canvas");
		canvas.renderer.material.SetTexture("_Background", tex);
		mBackgroundTex = tex;
	}
	
	public IEnumerator loadRenderTexture(Texture2D tex, bool updateHandler)
	{
		if(tex==null)
		{
			// Even with no texture, the decrement still happens, so the listener's count of
			// pending loads drops.
			if(updateHandler){
				mListener.decerementHandler(Coroutines.CoroutinesType.renderTexture);			
			}
			
			yield break;
		}
		while(true)
		{
			// Waits frame by frame until Start has created the render texture, because this
			// coroutine can start before then.
			if(_renderTexture==null && tex !=null)
			{
				MyDebug("render tex is null");
				yield return null;
			}
			else
			{
				MyDebug("_render tex is not null, proceeding");
				break;
			}
		}
		
		// Blit scales the source to the render texture's size.
		Graphics.Blit (tex, _renderTexture);
		
		if(updateHandler)
		{	
			mListener.decerementHandler(Coroutines.CoroutinesType.renderTexture);
		}
		
	}
	
	public void loadSavedRenderTexture(string path)
	{
		try
		{
			if(_renderTexture==null)
			{
				Debug.Log("render tex is null");
			}
			byte[] fileData;
		
			fileData = System.IO.File.ReadAllBytes(path);
			// LoadImage replaces this size with the image's own, so the Blit below scales the
			// decoded image to fit the canvas.
			Texture2D savedTex = new Texture2D((int)_design_dim.x, (int)_design_dim.y, TextureFormat.ARGB32, false);
		
			if(savedTex==null)
			{
				Debug.Log("saved tex is null");
			}
			
			savedTex.LoadImage(fileData);
		
			Graphics.Blit (savedTex, _renderTexture);
			// The temporary texture can go because the Blit has already copied its pixels.
			MonoBehaviour.Destroy(savedTex);
		}
		catch(Exception e)
		{
			// Any failure, such as a missing file, is only logged, and the canvas keeps its
			// current content.
			Debug.Log("exception in loading render texture..."+e);
		}
		
	}
	
	void Update ()
	{
		Vector3 touchpoint;
		foreach (Touch touch in Input.touches) 
		{
			if (touch.phase == TouchPhase.Began)
			{
				touchpoint = Camera.main.ScreenToWorldPoint(touch.position);
				// A new touch resets both points, so the stroke does not join onto where the last
				// one ended.
				_prev_pt = _current_pt = touchpoint;
			}
			else if (touch.phase == TouchPhase.Moved)
			{
				touchpoint = Camera.main.ScreenToWorldPoint(touch.position);
				_current_pt = touchpoint;
			}
			else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
			{
				touchpoint = Camera.main.ScreenToWorldPoint(touch.position);
				_prev_pt = _current_pt = touchpoint;
				RaycastHit hit;
				// The ray is cast from Input.mousePosition. Ending a touch over nothing or over
				// PageGO hides the palette.
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				Physics.Raycast(ray,out hit);
				
				if(hit.collider==null || hit.collider.name=="PageGO")
				{
					HideColorPalette();
				}
			}
			
		}
		
		// Points are tracked above even while painting is disabled, so a stroke enabled mid-touch
		// starts from the latest position.
		if(_is_painting_disabled) return;
			
			float	_pt_dist = Vector3.Magnitude(_current_pt-_prev_pt);
			Vector3 _pt_dir = Vector3.Normalize(_current_pt-_prev_pt);
				
			// For a 20-unit move, place_count = ceil(20/8) = 3 and segment_len ≈ 6.67, so stamps
			// land at 0, 6.67 and 13.33 from _prev_pt. The end point is stamped as the start of
			// the next segment. With no movement, place_count is 0 and nothing is placed.
			int place_count = (int)Mathf.Ceil(_pt_dist/8.0f);
			float segment_len = _pt_dist/place_count;
			
			for(int i=0;i<place_count;i++)
			{
				GameObject instantiate_brush;
				
				if(_is_brush_selection_mode)
				{
					instantiate_brush = (GameObject)Instantiate(_brush_prefab);
					instantiate_brush.renderer.material.SetColor("_BrushColor", _brush_color);
				}
				else
				{
					instantiate_brush = (GameObject)Instantiate(_erase_prefab);
					// Eraser stamps sample the texture stored by SetBackGroundTexture.
					instantiate_brush.renderer.material.SetTexture("_BackgroundTex", mBackgroundTex);
				}
				
				Vector3 location = (_prev_pt + (segment_len*i)*_pt_dir);
				instantiate_brush.transform.position = location;
				// Thickness indices 0, 1, 2 and 3 give scales of 0.25, 0.33, 0.5 and 1.
				instantiate_brush.transform.localScale = new Vector3(1.0f/(4-_brush_thickness_index), 1.0f/(4-_brush_thickness_index), 1.0f/(4-_brush_thickness_index));
				
				_brushlist.Add(instantiate_brush);
				
				// The listener is told only once, on the first stamp after start.
				if(_is_painting_modified==false)
				{
					_is_painting_modified = true;
					mListener.OnPaintingModified();
				}
			}
			// The next frame's segment starts where this one ended.
			_prev_pt = _current_pt;
	}

	void OnRenderObject()
	{
				
		// Runs after rendering, so each stamp exists for a single render. The canvas keeps only
		// what the brush camera drew into the texture.
		foreach(GameObject temp in _brushlist)
		{
			Destroy(temp);
		}
		
		_brushlist.Clear();
	}
	
	public void SetListener(ICrayonPainter listener)
	{
		mListener = listener;
	}
	
	public void SetPaintingID(int id)
	{
		_painting_id = id;
	}
	
	public void OnButtonUp(AUButton button)
	{
		// Palette buttons are ignored while the panel is hidden.
		if(_ui_gameobject.activeInHierarchy==false) return;
		
		////////////////// Thickness of the brush /////////////////////

		if(button == GameObject.Find("Brush_thickness_button_1").GetComponent<AUButton>())
		{
			_brush_thickness_index = 0;
			UpdatePanelGUI();
		}
		else if(button == GameObject.Find("Brush_thickness_button_2").GetComponent<AUButton>())
		{
			_brush_thickness_index = 1;
			UpdatePanelGUI();
		}
		else if(button == GameObject.Find("Brush_thickness_button_3").GetComponent<AUButton>())
		{
			_brush_thickness_index = 2;
			UpdatePanelGUI();
		}
		else if(button == GameObject.Find("Brush_thickness_button_4").GetComponent<AUButton>())
		{
			_brush_thickness_index = 3;
			UpdatePanelGUI();
		}

/////////////////////Color of the brush /////////////////////////
		
		else	if(button == GameObject.Find("Color_button_lightblue").GetComponent<AUButton>())
		{
			_brush_color = new Color(28.0f/255.0f, 227.0f/255.0f, 206.0f/255.0f, 1.0f); // LightBlue
			// Only the selection marker moves here; the panel icons do not change for colours.
			UpdateActiveColor(button);
		}
		else	if(button == GameObject.Find("Color_button_green").GetComponent<AUButton>())
		{
			_brush_color = new Color(109.0f/255.0f, 203.0f/255.0f, 47.0f/255.0f, 1.0f); // Green
			UpdateActiveColor(button);
		}
		else	if(button == GameObject.Find("Color_button_purpel").GetComponent<AUButton>())
		{
			_brush_color = new Color(100.0f/255.0f, 25.0f/255.0f, 203.0f/255.0f, 1.0f); // Purple
			UpdateActiveColor(button);
		}
		else	if(button == GameObject.Find("Color_button_grey").GetComponent<AUButton>())
		{
			_brush_color = new Color(128.0f/255.0f, 149.0f/255.0f, 155.0f/255.0f, 1.0f); // grey
			UpdateActiveColor(button);
		}
		else	if(button == GameObject.Find("Color_button_blue").GetComponent<AUButton>())
		{
			_brush_color = new Color(44.0f/255.0f, 114.0f/255.0f, 196.0f/255.0f, 1.0f); // Blue
			UpdateActiveColor(button);
		}
		else	if(button == GameObject.Find("Color_button_pink").GetComponent<AUButton>())
		{
			_brush_color = new Color(226.0f/255.0f, 116.0f/255.0f, 178.0f/255.0f, 1.0f); // Pink
			UpdateActiveColor(button);
		}
		 else	if(button == GameObject.Find("Color_button_brown").GetComponent<AUButton>())
		{
			_brush_color = new Color(86.0f/255.0f, 37.0f/255.0f, 15.0f/255.0f, 1.0f); // Brown
			UpdateActiveColor(button);
		}
		else	if(button == GameObject.Find("Color_button_black").GetComponent<AUButton>())
		{
			_brush_color = new Color(15.0f/255.0f, 13.0f/255.0f, 13.0f/255.0f, 1.0f); // Black
			UpdateActiveColor(button);
		}
		else	if(button == GameObject.Find("Color_button_red").GetComponent<AUButton>())
		{
			_brush_color = new Color(230.0f/255.0f, 3.0f/255.0f, 3.0f/255.0f, 1.0f); // Red
			UpdateActiveColor(button);
		}
		else	if(button == GameObject.Find("Color_button_yellow").GetComponent<AUButton>())
		{
			_brush_color = new Color(255.0f/255.0f, 230.0f/255.0f, 0.0f/255.0f, 1.0f); // yellow
			UpdateActiveColor(button);
		}
		else	if(button == GameObject.Find("Color_button_orange").GetComponent<AUButton>())
		{
			_brush_color = new Color(255.0f/255.0f, 121.0f/255.0f, 24.0f/255.0f, 1.0f); // orange
			UpdateActiveColor(button);
		}
		else	if(button == GameObject.Find("Color_button_white").GetComponent<AUButton>())
		{
			_brush_color = new Color(248.0f/255.0f, 240.0f/255.0f, 225.0f/255.0f, 1.0f); // white
			UpdateActiveColor(button);
		}

		///////// Mode of the painting /////////////
		else if(button == GameObject.Find("Mode_brush_button").GetComponent<AUButton>())
		{
			// Pressing the mode that is already active changes nothing.
			if(_is_brush_selection_mode==false)
			{
				_is_eraser_selection_mode = false;
				_is_brush_selection_mode = true;
			    UpdatePanelGUI();
			}
		}
		else if(button == GameObject.Find("Mode_erase_button").GetComponent<AUButton>())
		{
			if(_is_eraser_selection_mode==false)
			{
				_is_eraser_selection_mode = true;
				_is_brush_selection_mode = false;

			UpdatePanelGUI();
			}
		}
	}
	
	public void OnButtonDown(AUButton button)
	{

	}
	
	void UpdateActiveColor(AUButton button)
	{
		GameObject selected_color_button = button.gameObject;
		// Reparents the selection sprite to the chosen button and centres it there.
		_color_select_sprite.transform.parent = selected_color_button.transform;
		_color_select_sprite.transform.localPosition = new Vector3(0,0,0);
	}
	
	
	void UpdateBrushThinkness(int index, bool active)
	{
		// Button names are 1-based (1 to 4) while the thickness index is 0-based, so callers pass
		// index+1.
		string name = "Brush_thickness_button_"+index.ToString();
		AUButton brushbutton = GameObject.Find(name).GetComponent<AUButton>();

		if(active == true)
		{
			name = "brush_size_"+index.ToString()+"_active"; 
		}
		else
		{
			name = "brush_size_"+index.ToString(); 
			
		}
		brushbutton.defaultImageName = name;
	}
		
	void UpdatePanelGUI()
	{
		// Change the brush painting properties based on the modes.

		if(_is_brush_selection_mode)
		{
			GameObject.Find("Mode_brush_button").GetComponent<AUButton>().defaultImageName = _crayon_active_image;
		}
		else
		{
			GameObject.Find("Mode_brush_button").GetComponent<AUButton>().defaultImageName = _crayon_inactive_image;	
		}

		if(_is_eraser_selection_mode)
		{
			GameObject.Find("Mode_erase_button").GetComponent<AUButton>().defaultImageName = _eraser_active_image;
		}
		else
		{
			GameObject.Find("Mode_erase_button").GetComponent<AUButton>().defaultImageName = _eraser_inactive_image;	
		}

		if(_prev_brush_thickness_index != _brush_thickness_index)
		{
			// For example, switching from index 1 to 3 sets button_2 to brush_size_2 and button_4
			// to brush_size_4_active.
			UpdateBrushThinkness(_prev_brush_thickness_index+1, false);
			
			UpdateBrushThinkness(_brush_thickness_index+1, true);
			
			_prev_brush_thickness_index = _brush_thickness_index;
		}
	}
	}

}
