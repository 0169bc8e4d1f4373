/*
 * Lets the user paint on a canvas by stamping brush prefab instances along each touch drag. A
 * brush camera renders the stamps into a RenderTexture, and the "canvas" object's material shows
 * that texture. Update creates the stamps, and OnRenderObject destroys them after rendering.
 * Toggle buttons set the color, thickness and brush mode. On save, the full texture and a cropped,
 * scaled copy are written as PNGs named from the static _sourceScene and _paintName, and the app
 * then returns to _sourceScene. Start loads the brush prefabs asynchronously and blits any earlier
 * saved image back onto the canvas.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/// <summary>
	/// Receives button, toggle and scene callbacks; the three scene callbacks do nothing.
	/// </summary>
	public class DalviZaCrazyHairDayCrayonPainter : MonoBehaviour, AUButtonListener, AUSceneListener, AUToggleButtonListener {

		/// <summary>
		/// Static, so it keeps its value across scene loads. Together with _sourceScene it names
		/// the saved files, and GetDesiredWidthHeight uses it to choose the crop size.
		/// </summary>
		public static string _paintName;
		/// <summary>
		/// Set once save or exit starts, so touches, buttons and toggles are ignored while the
		/// scene changes.
		/// </summary>
		private bool disableInteractivity = false;
		/// <summary>
		/// Must match the BrushColor member count, because the color arrays are sized by it and the
		/// select loops run to it.
		/// </summary>
		private const int _NUM_COLORS = 12;
		private enum BrushColor {
			BrushColorPink,
			BrushColorRed,
			BrushColorOrange,
			BrushColorBrown,
			BrushColorYellow,
			BrushColorBrightGreen,
			BrushColorGreen,
			BrushColorCyan,
			BrushColorPurple,
			BrushColorBlue,
			BrushColorIvory,
			BrushColorBlack
		};
		
		private const int _NUM_SIZES = 3;
		private enum BrushThickness {
			BrushThicknessSmall,
			BrushThicknessMedium,
			BrushThicknessLarge,
		};
		
		private const int _NUM_BRUSH_MODES = 5;
		private enum BrushMode {
			BrushModePastel,
			BrushModePaint,
			BrushModePencil,
			BrushModeMarker,
			BrushModeEraser,
		};
		
		/// <summary>
		/// Turns on the size logging in GetCropAndScaledTexture.
		/// </summary>
		private bool _is_debug_mode = true;
		/// <summary>
		/// No initializer, so the enum default of 0 applies: pastel mode and small thickness until
		/// a toggle picks another.
		/// </summary>
		private BrushMode _currentBrushMode;
		private BrushThickness _currentBrushThickness;
		/// <summary>
		/// Ends of the stroke segment still to be stamped, in world space; after each Update they
		/// are equal, so a frame with no movement stamps nothing.
		/// </summary>
		private Vector3 _current_pt;
		private Vector3 _prev_pt;
		/// <summary>
		/// Stamp scale, with rows indexed by BrushMode and columns by BrushThickness; for example,
		/// marker at large thickness gives 2.1.
		/// </summary>
		private float[,] _BRUSH_SIZES = {{0.6f, 1.0f, 1.6f},
										{0.7f, 1.2f, 1.9f},
										{0.3f, 0.5f, 0.7f},
										{0.7f, 1.3f, 2.1f},
										{0.7f, 1.5f, 2.7f}};
		/// <summary>
		/// World-space spacing between stamps for each BrushMode, in enum order.
		/// </summary>
		private float[] _BRUSH_GAPS = {8, 8, 3, 5, 6};
		private RenderTexture _renderTexture;
		/// <summary>
		/// Stamps created this frame, waiting to be destroyed in OnRenderObject.
		/// </summary>
		private List<GameObject> _brushlist;
		private GameObject _canvasPlane;
		public Camera _brushcamera;
		private GameObject _brushCameraLayer;
		/// <summary>
		/// One slot per BrushMode; a slot stays null until its asynchronous load in Start calls
		/// back.
		/// </summary>
		private UnityEngine.Object[] _BRUSH_PREFABS = new UnityEngine.Object[_NUM_BRUSH_MODES];
		private Color[] _BRUSH_COLORS = new Color[_NUM_COLORS];
		private BrushColor _currentBrushColor = BrushColor.BrushColorRed;
		private Texture2D _out_texture;
		/// <summary>
		/// Crop size for the low-res save; GetDesiredWidthHeight replaces it for known paint names.
		/// </summary>
		private float _crop_width = 270;
		private float _crop_height = 160;

		private AUToggleButton[] _brushModeToggleButtons = new AUToggleButton[_NUM_BRUSH_MODES];
		private AUToggleButton[] _colorToggleButtons = new AUToggleButton[_NUM_COLORS];
		private AUToggleButton[] _thicknessToggleButtons = new AUToggleButton[_NUM_SIZES];

		/// <summary>
		/// Static scene name that ExitGame returns to; when it is null, no file path is built and
		/// no exit happens.
		/// </summary>
		public static string _sourceScene = null;

		public static string GetSavedFilePath() {
			return GetSavedFilePath(_sourceScene, _paintName);
		}

		/// <summary>
		/// Gives "&lt;userDataDir&gt;/&lt;scene&gt;_&lt;paint&gt;_big.png", or null if either part
		/// is null.
		/// </summary>
		public static string GetSavedFilePath(string sceneName, string paintName) {
			if(sceneName == null || paintName == null) return null;
			return PageManager.Instance.userDataDir + "/" + sceneName + "_" + paintName + "_big.png";
		}

		public static string GetSavedLowResFilePath() {
			return GetSavedLowResFilePath(_sourceScene, _paintName);
		}
		
		/// <summary>
		/// Same as the big-file path but without the "_big" suffix.
		/// </summary>
		public static string GetSavedLowResFilePath(string sceneName, string paintName) {
			if(sceneName == null || paintName == null) return null;
			return PageManager.Instance.userDataDir + "/" + sceneName + "_" + paintName + ".png";
		}
		
		void Awake () {
		}

		// Use this for initialization
		void Start () {
			// Loads run asynchronously, so a slot stays null until its callback fires; drawing
			// with that brush is skipped until then.
			AUAssetLoader.LoadResources(
				new CoroutineManager(this),
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"DalviZaCrazyHairDayPastelBrushPrefab",
				(val) => {
					_BRUSH_PREFABS[(int)BrushMode.BrushModePastel] = val;
				});

			AUAssetLoader.LoadResources(
				new CoroutineManager(this),
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"DalviZaCrazyHairDayPaintBrushPrefab",
				(val) => {
					_BRUSH_PREFABS[(int)BrushMode.BrushModePaint] = val;
				});

			AUAssetLoader.LoadResources(
				new CoroutineManager(this),
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"DalviZaCrazyHairDayPencilBrushPrefab",
				(val) => {
					_BRUSH_PREFABS[(int)BrushMode.BrushModePencil] = val;
				});

			AUAssetLoader.LoadResources(
				new CoroutineManager(this),
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"DalviZaCrazyHairDayMarkerBrushPrefab",
				(val) => {
					_BRUSH_PREFABS[(int)BrushMode.BrushModeMarker] = val;
				});

			AUAssetLoader.LoadResources(
				new CoroutineManager(this),
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"DalviZaCrazyHairDayEraserPrefab",
				(val) => {
					_BRUSH_PREFABS[(int)BrushMode.BrushModeEraser] = val;
				});

			// Channels are given as 0–255 values divided into Unity's 0–1 range, and every color
			// is fully opaque.
			_BRUSH_COLORS[(int)BrushColor.BrushColorPink] = new Color(242/255.0f, 100/255.0f, 175/255.0f, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorRed] = new Color(229/255.0f, 25/255.0f, 55/255.0f, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorOrange] = new Color(1, 127/255.0f, 0/255.0f, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorBrown] = new Color(150/255.0f, 75/255.0f, 0/255.0f, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorYellow] = new Color(1, 234/255.0f, 0/255.0f, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorBrightGreen] = new Color(141/255.0f, 182/255.0f, 0/255.0f, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorGreen] = new Color(0/255.0f, 133/255.0f, 62/255.0f, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorCyan] = new Color(96/255.0f, 214/255.0f, 245/255.0f, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorPurple] = new Color(143/255.0f, 0/255.0f, 1, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorBlue] = new Color(0/255.0f, 0/255.0f, 254/255.0f, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorIvory] = new Color(254/255.0f, 216/255.0f, 167/255.0f, 1);
			_BRUSH_COLORS[(int)BrushColor.BrushColorBlack] = new Color(0/255.0f, 0/255.0f, 0/255.0f, 1);

			// A missing BrushCameraLayer object would throw here; its AULayer size sets the pixel
			// size of the canvas texture.
			_brushCameraLayer = GameObject.Find("BrushCameraLayer");

			Vector2 canvasSize = _brushCameraLayer.GetComponent<AULayer>().size;
			// Sizes are truncated to whole pixels; the texture has a 24-bit depth buffer and an
			// ARGB32 color buffer.
			_renderTexture = new RenderTexture((int) canvasSize.x, (int) canvasSize.y, 24, RenderTextureFormat.ARGB32);
			_renderTexture.Create();
			UnityEngine.Object.DontDestroyOnLoad(_renderTexture);

			// Clears the new texture to transparent black, then restores whichever render texture
			// was active before.
			RenderTexture tmp = RenderTexture.active;
			RenderTexture.active = _renderTexture;
			GL.Clear(true, true, new Color(0,0,0,0));
			RenderTexture.active = tmp;

			_brushcamera.targetTexture = _renderTexture;
			
			// Matches the camera aspect to the texture so stamps are not stretched.
			_brushcamera.aspect = canvasSize.x / canvasSize.y;

			_canvasPlane = GameObject.Find("canvas");
			_canvasPlane.renderer.material.SetTexture("_MainTex", _renderTexture);

			_brushlist = new List<GameObject>();

			string savedFilePath = GetSavedFilePath();
			if(savedFilePath != null && File.Exists(savedFilePath)) {
				byte[] fileData = File.ReadAllBytes(savedFilePath);
				// The 4x4 size is only a starting size; LoadImage replaces it with the PNG's own
				// size.
				Texture2D tex = new Texture2D(4,4, TextureFormat.ARGB32, false);
				tex.LoadImage(fileData);
				// The blit runs in a coroutine; if no saved file exists, the canvas stays cleared.
				StartCoroutine(loadRenderTexture(tex));
			}

			setupInitGameState();
		}

		/// <summary>
		/// Index order in each array must match its enum, because the select methods cast the
		/// matched index to the enum. Every named object must exist, or GetComponent is called on
		/// null. No button state is set here.
		/// </summary>
		void setupInitGameState() {
			_colorToggleButtons[0] = GameObject.Find("ToggleButtonColorPink").GetComponent<AUToggleButton>();
			_colorToggleButtons[1] = GameObject.Find("ToggleButtonColorRed").GetComponent<AUToggleButton>();
			_colorToggleButtons[2] = GameObject.Find("ToggleButtonColorOrange").GetComponent<AUToggleButton>();
			_colorToggleButtons[3] = GameObject.Find("ToggleButtonColorBrown").GetComponent<AUToggleButton>();
			_colorToggleButtons[4] = GameObject.Find("ToggleButtonColorYellow").GetComponent<AUToggleButton>();
			_colorToggleButtons[5] = GameObject.Find("ToggleButtonColorBrightGreen").GetComponent<AUToggleButton>();
			_colorToggleButtons[6] = GameObject.Find("ToggleButtonColorGreen").GetComponent<AUToggleButton>();
			_colorToggleButtons[7] = GameObject.Find("ToggleButtonColorCyan").GetComponent<AUToggleButton>();
			_colorToggleButtons[8] = GameObject.Find("ToggleButtonColorPurple").GetComponent<AUToggleButton>();
			_colorToggleButtons[9] = GameObject.Find("ToggleButtonColorBlue").GetComponent<AUToggleButton>();
			_colorToggleButtons[10] = GameObject.Find("ToggleButtonColorIvory").GetComponent<AUToggleButton>();
			_colorToggleButtons[11] = GameObject.Find("ToggleButtonColorBlack").GetComponent<AUToggleButton>();

			_thicknessToggleButtons[0] = GameObject.Find("ToggleButtonThicknessSmall").GetComponent<AUToggleButton>();
			_thicknessToggleButtons[1] = GameObject.Find("ToggleButtonThicknessMedium").GetComponent<AUToggleButton>();
			_thicknessToggleButtons[2] = GameObject.Find("ToggleButtonThicknessLarge").GetComponent<AUToggleButton>();

			_brushModeToggleButtons[0] = GameObject.Find("ToggleButtonPastel").GetComponent<AUToggleButton>();
			_brushModeToggleButtons[1] = GameObject.Find("ToggleButtonPaint").GetComponent<AUToggleButton>();
			_brushModeToggleButtons[2] = GameObject.Find("ToggleButtonPencil").GetComponent<AUToggleButton>();
			_brushModeToggleButtons[3] = GameObject.Find("ToggleButtonMarker").GetComponent<AUToggleButton>();
			_brushModeToggleButtons[4] = GameObject.Find("ToggleButtonEraser").GetComponent<AUToggleButton>();
		}
		
		// Update is called once per frame
		void Update () {
			if(disableInteractivity) return;
			// When several touches are active, the later ones overwrite the points set by earlier
			// ones.
			foreach (Touch touch in Input.touches) {
				// Began and Ended set both points equal, so they start or end a stroke without
				// drawing a segment.
				if (touch.phase == TouchPhase.Began) {
					Vector3 pt = Camera.main.ScreenToWorldPoint(touch.position);
					_prev_pt = _current_pt = pt;
				} else if(touch.phase == TouchPhase.Moved) {
					Vector3 pt = Camera.main.ScreenToWorldPoint(touch.position);
					_current_pt = pt; 
				} else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
					Vector3 pt = Camera.main.ScreenToWorldPoint(touch.position);
					_prev_pt = _current_pt = pt;
				} else {
					// This covers the Stationary phase. It returns before stamping, so the pending
					// segment and _prev_pt carry over to a later frame.
					return;
				}
			}
			float touchPointChange = Vector3.Magnitude(_current_pt-_prev_pt);
			Vector3 n = Vector3.Normalize(_current_pt - _prev_pt);
			// The brush prefab has not loaded yet, so the movement is dropped rather than drawn
			// later.
			if(_BRUSH_PREFABS[(int)_currentBrushMode] == null) {
				_prev_pt = _current_pt;
				return;
			}
			// Example: pencil gap 3 and a 10-unit move give ceil(3.33) = 4 stamps spaced 2.5
			// apart, at offsets 0, 2.5, 5 and 7.5. A zero move gives 0 stamps.
			int numBrusherNeeded = (int)Mathf.Ceil(touchPointChange/_BRUSH_GAPS[(int)_currentBrushMode]);
			float gap = touchPointChange/numBrusherNeeded;
			for(int i=0;i<numBrusherNeeded;i++) {
				GameObject brushGameObject = (GameObject)UnityEngine.Object.Instantiate(_BRUSH_PREFABS[(int)_currentBrushMode]);
				// The eraser prefab keeps its own material color.
				if(_currentBrushMode != BrushMode.BrushModeEraser) {
					brushGameObject.renderer.material.SetColor("_BrushColor", _BRUSH_COLORS[(int)_currentBrushColor]);
				}
				brushGameObject.transform.localScale = new Vector3(_BRUSH_SIZES[(int)_currentBrushMode, (int)_currentBrushThickness], _BRUSH_SIZES[(int)_currentBrushMode, (int)_currentBrushThickness], 1);
				// Stamps start at _prev_pt and stop short of _current_pt, which becomes the next
				// segment's start.
				Vector3 pt = _prev_pt+gap*i*n;
				brushGameObject.transform.position = new Vector3(pt.x, pt.y, pt.z);
				_brushlist.Add(brushGameObject);
			}
			_prev_pt = _current_pt;
		}

		/// <summary>
		/// Runs after rendering and destroys this frame's stamps, so the drawn marks live on only
		/// in the render texture.
		/// </summary>
		void OnRenderObject() {
			foreach(GameObject go in _brushlist) {
				GameObject.Destroy(go);
			}
			_brushlist.Clear();
		}
		
		/// <summary>
		/// Waits while the render texture is null, then copies the loaded image in, stretched to
		/// the texture size, and destroys the temporary texture.
		/// </summary>
		IEnumerator loadRenderTexture(Texture2D tex) {
			if(tex == null) yield break;
			
			while(true) {
				if (_renderTexture == null && tex != null) {
					Debug.Log("render texture is null");
					yield return null;
				} else {
					Debug.Log("_render tex is not null, proceeding");
					break;
				}
			}
			Graphics.Blit(tex, _renderTexture);
			UnityEngine.Object.Destroy (tex);
		}

		/// <summary>
		/// Works like a radio group: the chosen button is turned on and disabled so it can't be
		/// toggled off, and every other button is turned off and re-enabled.
		/// </summary>
		void selectColor(AUToggleButton toggleButton) {
			for(int i = 0;i < _NUM_COLORS;i++) {
				if(_colorToggleButtons[i] == toggleButton) {
					_colorToggleButtons[i].isOn = true;
					_colorToggleButtons[i].enabled = false;
					_currentBrushColor = (BrushColor)i;
				} else {
					_colorToggleButtons[i].isOn = false;
					_colorToggleButtons[i].enabled = true;
				}
			}
		}

		/// <summary>
		/// Same radio-group rule as selectColor, for thickness.
		/// </summary>
		void selectSize(AUToggleButton toggleButton) {
			for(int i = 0;i < _NUM_SIZES;i++) {
				if(_thicknessToggleButtons[i] == toggleButton) {
					_thicknessToggleButtons[i].isOn = true;
					_thicknessToggleButtons[i].enabled = false;
					_currentBrushThickness = (BrushThickness)i;
				} else {
					_thicknessToggleButtons[i].isOn = false;
					_thicknessToggleButtons[i].enabled = true;
				}
			}
		}

		/// <summary>
		/// Same radio-group rule as selectColor, for brush mode.
		/// </summary>
		void selectBrushMode(AUToggleButton toggleButton) {
			for(int i = 0;i < _NUM_BRUSH_MODES;i++) {
				if(_brushModeToggleButtons[i] == toggleButton) {
					_brushModeToggleButtons[i].isOn = true;
					_brushModeToggleButtons[i].enabled = false;
					_currentBrushMode = (BrushMode)i;
				} else {
					_brushModeToggleButtons[i].isOn = false;
					_brushModeToggleButtons[i].enabled = true;
				}
			}
		}
		
		/// <summary>
		/// Each time it runs, it looks up the three buttons by name and compares against them.
		/// </summary>
		public void OnButtonUp(AUButton button) {
			if(disableInteractivity) return;
			if(button == GameObject.Find("Button_save").GetComponent<AUButton>()) {
				disableInteractivity = true;
				// Saving happens before the scene change starts.
				SaveRenderTexture();
				ExitGame();
			} else if(button == GameObject.Find("Button_Reload").GetComponent<AUButton>()) {
				// Clears only the canvas; the saved files on disk stay as they are.
				ClearRenderTexture();
			} else if(button == GameObject.Find("Button_Exit").GetComponent<AUButton>()) {
				disableInteractivity = true;
				ExitGame();
			}
		}

		public void OnButtonDown(AUButton button) {

		}

		/// <summary>
		/// Checks thickness buttons first, then brush modes, then colors, and acts on the first
		/// match.
		/// </summary>
		public void OnButtonToggled(AUToggleButton button) {
			if(disableInteractivity) return;
			for(int i = 0;i < _NUM_SIZES;i++) {
				if(button == _thicknessToggleButtons[i]) {
					selectSize(button);
					return;
				}
			}
			for(int i = 0;i < _NUM_BRUSH_MODES;i++) {
				if(button == _brushModeToggleButtons[i]) {
					selectBrushMode(button);
					return;
				}
			}
			for(int i = 0;i < _NUM_COLORS;i++) {
				if(button == _colorToggleButtons[i]) {
					selectColor(button);
					return;
				}
			}
		}

		/// <summary>
		/// Changes scene with no transition; if there is no source scene, it only logs and stays on
		/// this scene.
		/// </summary>
		void ExitGame() {
			if(_sourceScene != null) {
				AUScene.ChangeScene(_sourceScene, AUSceneTransition.TransitionType.None);
			} else {
				Debug.LogError("Dont know where to go from here.\n Check if player preferences were correctly set from the scene which launched crayon Painter");
			}
		}

		/// <summary>
		/// Clears to transparent black, the same way Start does.
		/// </summary>
		void ClearRenderTexture() {
			RenderTexture tmp = RenderTexture.active;
			RenderTexture.active = _renderTexture;
			GL.Clear(true, true, new Color(0,0,0,0));
			RenderTexture.active = tmp;
		}

		/// <summary>
		/// Returns false and leaves _crop_width and _crop_height unchanged for any paint name not
		/// listed.
		/// </summary>
		bool GetDesiredWidthHeight() {
			bool wasSuccess = true;
			Debug.Log("paint name = " + _paintName);
			if(_paintName == "_3_hiddenwhite") {
				_crop_width = 77;
				_crop_height = 86;
			} else if (_paintName == "_5_trumpetwhite") {
				_crop_width = 102;
				_crop_height = 86;
			} else if (_paintName == "_7_drumwhite") {
				_crop_width = 84;
				_crop_height = 91;
			} else if (_paintName == "_9_guitar") {
				_crop_width = 83;
				_crop_height = 90;
			} else if (_paintName == "_11_fishdrawingwhite") {
				_crop_width = 71;
				_crop_height = 78;			
			} else if (_paintName == "_13_drawingwhite") {
				_crop_width = 63;
				_crop_height = 90;
			} else if (_paintName == "_15_treepaintingwhite") {
				_crop_width = 115;
				_crop_height = 76;
			} else if (_paintName == "_21_cactuspaintingwhite") {
				_crop_width = 137;
				_crop_height = 90;
			} else if (_paintName == "CrazyHairDayPage13PaintingId01") {
				_crop_width = 87;
				_crop_height = 51;
			} else if (_paintName == "CrazyHairDayPage13PaintingId02") {
				_crop_width = 109;
				_crop_height = 53;
			} else {
				Debug.LogError("Something is wrong : name = " + _paintName + " " + _sourceScene);
				wasSuccess = false;
			}
			return wasSuccess;
		}
		
		/// <summary>
		/// GetPixels reads from the bottom-left corner at x, y. The texture is then resized and
		/// refilled with only that block.
		/// </summary>
		void CropTexture(Texture2D tex, int x, int y, int width, int height) {
			Color[] c = tex.GetPixels(x, y, width, height);
			tex.Resize(width, height);
			tex.SetPixels(c);
			tex.Apply();
		}
		/// <summary>
		/// Scales by the larger of the two ratios so the result covers the target in both
		/// dimensions, then crops the centre along the axis with more excess. If the name lookup
		/// fails, the target is 63x90.
		/// </summary>
		void GetCropAndScaledTexture(Texture2D scale_tex) {
			float width = 63;
			float height = 90;
			
			if(GetDesiredWidthHeight()) {
				width = _crop_width;
				height = _crop_height;
			}
			
			float widthScale = width/scale_tex.width;
			float heightScale = height/scale_tex.height;
			
			float scale = widthScale > heightScale ? widthScale : heightScale;
			if(_is_debug_mode) Debug.Log("Got tex with width is " + scale_tex.width + "," + scale_tex.height);
			if(_is_debug_mode) Debug.Log("Scale  = " + scale);
			if(scale != 1) {
				// The +1 covers truncation. Example: a 1024x768 canvas with a 63x90 target gives
				// scale 90/768 = 0.1171875 and a new size of 121x91.
				AUTextureScaleHelper.Bilinear(scale_tex, (int)(scale_tex.width*scale)+1, (int)(scale_tex.height*scale)+1);
			}
			if(_is_debug_mode) Debug.Log("Scale tex with width is " + scale_tex.width + "," + scale_tex.height);
			
			
			// Continuing the example: the width excess is 58 and the height excess is 1, so the
			// crop starts at x = 29 and keeps 63x90.
			if(scale_tex.width - width > scale_tex.height - height) {
				int start_x = (int) ((scale_tex.width-width)/2);
				CropTexture(scale_tex, start_x, 0, (int)width, (int)height);
			} else if (scale_tex.height != height) {
				int start_y = (int) ((scale_tex.height-height)/2);
				CropTexture(scale_tex, 0, start_y, (int)width, (int)height);
			}
			
			if(_is_debug_mode) Debug.Log("Cropped tex with width is " + scale_tex.width + "," + scale_tex.height);
		}

		/// <summary>
		/// ReadPixels reads from the active render texture, so the canvas is made active for the
		/// read and the previous one is restored afterwards.
		/// </summary>
		void SaveRenderTexture() {
			RenderTexture tmp = RenderTexture.active;
			RenderTexture.active = _renderTexture;
			Texture2D tex = new Texture2D (_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
			tex.ReadPixels (new Rect (0, 0, _renderTexture.width, _renderTexture.height), 0, 0);
			tex.Apply();
			RenderTexture.active = tmp;
			string savedFilePath = GetSavedFilePath();
			string savedLowResFilePath = GetSavedLowResFilePath();
			

			// Encode texture into PNG
			if(savedFilePath != null) {
				// The full-size PNG must be written first, because GetCropAndScaledTexture then
				// resizes the same texture in place.
				byte[] bytes = tex.EncodeToPNG();
				File.WriteAllBytes(savedFilePath, bytes); 
			} 
			
			if(savedLowResFilePath != null) {
				GetCropAndScaledTexture(tex);
				byte[] bytes = tex.EncodeToPNG();
				File.WriteAllBytes(savedLowResFilePath, bytes); 
			}

			UnityEngine.Object.Destroy(tex);
		}

		/// <summary>
		/// Releases and immediately destroys the render texture, then drops the references to
		/// prefabs, stamps, buttons and cameras.
		/// </summary>
		void OnDestroy() {
			UnityEngine.Object.Destroy(_out_texture);
			_renderTexture.Release();
			UnityEngine.Object.DestroyImmediate(_renderTexture);
			for(int i = 0;i < _BRUSH_PREFABS.Length;i++) {
				_BRUSH_PREFABS[i] = null;
			}
			_BRUSH_PREFABS = null;
			for(int i = 0;i < _brushlist.Count;i++) {
				_brushlist[i] = null;
			}
			_brushlist = null;

			_canvasPlane = null;
			
			for(int i = 0;i < _brushModeToggleButtons.Length;i++) {
				_brushModeToggleButtons[i] = null;
			}
			_brushModeToggleButtons = null;
			
			for(int i = 0;i < _colorToggleButtons.Length;i++) {
				_colorToggleButtons[i] = null;
			}
			_colorToggleButtons = null;
			
			for(int i = 0;i < _thicknessToggleButtons.Length;i++) {
				_thicknessToggleButtons[i] = null;
			}
			_thicknessToggleButtons = null;
			_brushcamera = null;
			_brushCameraLayer = null;
		}

		public void OnSceneTransitionEnded (AUScene scene) {
		}
		
		public void OnSceneWillChange (AUScene scene) {
		}
		
		public void OnSceneReadyForChange (AUScene scene) {
		}
	}
}
