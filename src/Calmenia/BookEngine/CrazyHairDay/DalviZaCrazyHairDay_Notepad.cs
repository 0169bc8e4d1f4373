/*
 * Runs a notepad page where the child types text onto a paper area that is stored both as text and
 * as an image. Start finds the scene objects, takes the image path from the crayon painter and
 * adds ".txt" for the text path. It then measures the paper's screen rectangle and loads any saved
 * text before opening the keyboard. Each change passes through UpdateEnteredText, which wraps the
 * text and trims input beyond the line limit; finishing input or reset saves it. Exit asks for
 * confirmation, then screenshots the paper, saves it as a PNG and changes scene to page 08.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using Calmenia;
using Calmenia.Util;
namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDay_Notepad : MonoBehaviour, AUButtonListener, AUTouchListener, ICHDCaptureText {

		// input box
		private	DalviZaCrazyHairDay_CaptureText _captureText;
		// area information for saving file
		private Rect _note_text_area;
		// text
		private string _textLoaded;
		// variables
		private readonly bool _is_debug_mode				= false;

		/// <summary>
		/// Set while the exit confirm panel is shown; the paper, reset and exit controls are
		/// ignored while it is set.
		/// </summary>
		private bool _is_exit_requested;

		// game objects
		private GameObject _2_paper;
		private GameObject _7_exit_bg;

		private GameObject _text_note;	
		private TextMesh _text_note_mesh;

		private TextMesh _temp_text_mesh;
		
		// game logic
		private string _notepad_dir_prefix;
		private string _note_image_filename;
		private string _note_text_filename;

		private CoroutineManager _coroutine_manager;

		private GameObject textMesh;
		/// <summary>
		/// Newline count of the last wrapped text, written by WrapText and read by
		/// UpdateEnteredText to enforce the line limit.
		/// </summary>
		private int _numOfEndOfLines;

		/// <summary>
		/// Width counted for each space in WrapText.
		/// </summary>
		private const int _FONT_SIZE				= 28;
		/// <summary>
		/// Line width limit in WrapText, compared against summed renderer bound widths of single
		/// characters.
		/// </summary>
		private const int _PAPER_ACTUAL_WIDTH	= 500;
		/// <summary>
		/// Length of the last accepted text; UpdateEnteredText cuts back to this when a new text
		/// goes past the line limit.
		/// </summary>
		private int _previous_valid_length			= -1;

		#region ICHDCaptureTextListener implementation
		void ICHDCaptureText.OnInputUpdated (string text)
		{
			if (_is_debug_mode) Debug.Log ("OnInputUpdated with text " + text);
			// Each change re-wraps the text; the file is written only when input is done.
			UpdateEnteredText (text);
		}

		void ICHDCaptureText.OnInputDone (string text)
		{
			if (_is_debug_mode) Debug.Log ("OnInputDone with text " + text);
			UpdateEnteredText (text);
			SaveInputToFile ();
		}
		#endregion

		private void Awake ()
		{
			_coroutine_manager = new CoroutineManager (this);
		}

		// Use this for initialization
		private void Start () {
			_2_paper					= GameObject.Find ("_2_paper");
			_7_exit_bg					= GameObject.Find ("_7_exit_bg");
			// The exit confirm panel starts hidden and lets touches through.
			ToggleShowHideMenu (_7_exit_bg, false);

			_text_note					= GameObject.Find ("_text_note");		
			_text_note_mesh				= _text_note.GetComponent<TextMesh>();

			// Helper mesh that WrapText sets to one character at a time to measure its width.
			_temp_text_mesh				= GameObject.Find ("TempTextMesh").GetComponent<TextMesh>();

			// new logic, get the dir prefix
			_notepad_dir_prefix	= PageManager.Instance.userDataDir;

			// get the notepad id
			GetNotepadId ();

			// get the clipped region of the notepad
			GetPaperSize ();

			// load from file
			StartCoroutine (LoadTextFromFile ());

			_numOfEndOfLines = 0;
			textMesh = GameObject.Find ("_text_note");
		}

		/// <summary>
		/// Shows or hides renderers and turns touch swallowing and buttons on or off for root and
		/// its children. depth counts levels including root: 1 covers only root, 2 adds direct
		/// children and 0 does nothing, while -1 keeps decreasing without reaching 0 and so covers
		/// the whole hierarchy.
		/// </summary>
		private void ToggleShowHideMenu (GameObject root, bool showHideFlag, int depth)
		{
			// may be used in recursion
			if (depth == 0) return;

			if (root.GetComponent<Renderer> () != null) {
				root.renderer.enabled = showHideFlag;
			}

			if (root.GetComponent<AULayer> () != null) {
				root.GetComponent<AULayer>().swallowsTouches = showHideFlag;
			}

			if (root.GetComponent<AUButton> () != null) {
				root.GetComponent<AUButton>().enabled = showHideFlag;
			}

			foreach (Transform child in root.transform) {
				ToggleShowHideMenu(child.gameObject, showHideFlag, depth - 1);
			}
		}

		private void ToggleShowHideMenu(GameObject root, bool showHideFlag)
		{
			// Whole-hierarchy form.
			ToggleShowHideMenu (root, showHideFlag, -1);
		}

		// Update is called once per frame
		private void Update () {
		}

		/// <summary>
		/// Treats a file named key + ".txt" in the user data folder as a stored value; these
		/// helpers only check, read or delete it.
		/// </summary>
		private bool HasPlayerPref(string key)
		{
			if (File.Exists(PageManager.Instance.userDataDir + "/" + key + ".txt")) {
				return true;
			} else {
				return false;
			}
		}

		private string GetPlayerPref(string key)
		{
			return File.ReadAllText (PageManager.Instance.userDataDir + "/" + key + ".txt");
		}

		private void DeletePlayerPref(string key)
		{
			if (File.Exists(PageManager.Instance.userDataDir + "/" + key + ".txt")) {
				File.Delete(PageManager.Instance.userDataDir + "/" + key + ".txt");
			}
		}

		private void InitCaptureText (string text)
		{
			// The input component is added to the paper object once and reused on later touches.
			if(_2_paper.GetComponent<DalviZaCrazyHairDay_CaptureText>() == null)
			{
				_2_paper.AddComponent<DalviZaCrazyHairDay_CaptureText>();
				if(_is_debug_mode) Debug.Log ("Adding capture text to notepad bg");
			}
			else
			{
				if(_is_debug_mode) Debug.Log ("Capture text already present");
			}
				
			_captureText						= _2_paper.GetComponent<DalviZaCrazyHairDay_CaptureText> ();
			// The listener is set before the keyboard opens so updates reach OnInputUpdated and
			// OnInputDone.
			_captureText.SetListener			(this);
			_captureText.InitKeyboard			(text);
			// Shows the starting text wrapped right away, before any key is typed.
			UpdateEnteredText (text);
		}

		private void DeInitCaptureText () {
			_captureText.DeInitKeyboard();
		}

		private IEnumerator LoadTextFromFile () {
			// The text path is held as a file URL, so it is turned into a local path for the
			// existence check; a missing file starts the notepad empty.
			if(!File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(_note_text_filename))) {
				// not sure if there are existing text file
				if(_is_debug_mode) Debug.Log ("File " + _note_text_filename + " does not exist");
				// just set empty string as initial value
				InitCaptureText(string.Empty);
			} else {
				// An existing file is read through a WWW request on its absolute URI.
				var www						= new WWW (new System.Uri(_note_text_filename).AbsoluteUri);
				yield return www;

				string text					= string.Empty;
				
				// On a failed read the error is logged and the notepad starts empty.
				if (www.error == null && www.isDone) {
					text				= www.text;
				} else {
					Debug.LogError ("Error: " + www.error + "\nLoading text file name: " + _note_text_filename);
				}

				www.Dispose ();
				www							= null;

				Resources.UnloadUnusedAssets ();

				// init with the old text
				InitCaptureText(text);
			}
		}

		private bool SaveInputToFile () {
			// Writes _textLoaded to _note_text_filename, deleting any old file and creating the
			// folder first.
			string playerPrefKey = _note_text_filename;
			if (File.Exists(playerPrefKey)) {
				File.Delete (playerPrefKey);
			}
			
			if (_is_debug_mode) Debug.Log ("Saving at " + playerPrefKey + " text = " + _textLoaded);
			Directory.CreateDirectory (Path.GetDirectoryName (playerPrefKey));
			File.WriteAllText (playerPrefKey, _textLoaded);
			return false;
		}

		private void SaveTextureAsPng (Texture2D t, string filename)
		{
			byte[] bytes				= t.EncodeToPNG ();
			Directory.CreateDirectory (Path.GetDirectoryName (filename));
			File.WriteAllBytes (filename, bytes);
		}

		// capture the screen and clip the internal rectangle out
		private IEnumerator CaptureRectangle ()
		{
			// Waits until the current frame has finished rendering before drawing the scene again
			// into the temporary texture.
			yield return new WaitForEndOfFrame ();
			// create a temporary render texture
			RenderTexture render_texture	= new RenderTexture (Screen.width, Screen.height, 0, RenderTextureFormat.RGB565);
			
			// setup another camera 
			GameObject tempCamObject		= new GameObject ();
			// The temporary camera copies the main camera's position, size, aspect and clip
			// planes, so the paper falls on the screen rectangle GetPaperSize measured.
			Camera tempCam				= tempCamObject.AddComponent<Camera> ();
			tempCam.name					= "Temporary Camera";
			tempCam.clearFlags			= CameraClearFlags.Color;
			tempCam.backgroundColor		= new Color (0f, 0f, 0f, 1f);
			tempCam.transform.position	= Camera.main.transform.position;
			tempCam.targetTexture			= render_texture;
			tempCam.orthographic			= true;
			
			tempCam.orthographicSize		= Camera.main.orthographicSize;
			tempCam.aspect				= Camera.main.aspect;
			tempCam.near					= Camera.main.near;
			tempCam.far					= Camera.main.far;
			tempCam.enabled				= false;
			tempCam.Render				();
			
			// copy the rendering into a temporary texture2D
			RenderTexture m_oldRT			= RenderTexture.active;
			RenderTexture.active			= render_texture;
			
			Texture2D out_texture			= new Texture2D ((int)_note_text_area.width, (int)_note_text_area.height, TextureFormat.RGB24, false);
			// Copies only the paper rectangle out of the full-screen render.
			out_texture.ReadPixels			(_note_text_area, 0, 0);
			out_texture.Apply				();
			
			RenderTexture.active			= m_oldRT;
			
			// now save the texture
			// scale up the texture by factor of 2
			int factor					= 2;
			if(_note_image_filename.Contains ("page2"))
			{
				AUTextureScaleHelper.Bilinear(out_texture, 58 * factor, 69 * factor);
			}
			else if(_note_image_filename.Contains ("page1"))
			{
				AUTextureScaleHelper.Bilinear(out_texture, 55 * factor, 67 * factor);
			}
			else
			{
				Debug.LogError ("Notepad: Inconsistent file name: " + _note_image_filename);
			}
			SaveTextureAsPng			(out_texture, _note_image_filename);
			
			// release objects
			render_texture.Release		();
			Destroy					(render_texture);
			Destroy					(out_texture);
			GameObject.DestroyImmediate	(tempCamObject);
			
			// The scene changes only after all temporary objects are released.
			AUScene.ChangeScene("DalviZaCrazyHairDay_Page08", AUSceneTransition.TransitionType.None);
		}
		
		private void OnDestroy ()
		{
			_captureText = null;

			_2_paper = null;
			_7_exit_bg = null;
			
			_text_note = null;	
			_text_note_mesh = null;

			_coroutine_manager = null;
		}
		#region AUButtonListener implementation

		public void OnButtonDown (AUButton button)
		{
			// nothing special
		}
		public void OnButtonUp (AUButton button)
		{
			// Confirm-panel buttons are checked first so they work while an exit is pending; every
			// other button is ignored until it ends.
			if (button.name == "_9_yes") {
				ToggleShowHideMenu		(_7_exit_bg, false);
				ExitNotepad				();
			} else if (button.name == "_11_no") {
				ToggleShowHideMenu		(_7_exit_bg, false);
				_is_exit_requested		= false;
			} else if (_is_exit_requested) {
				// exiting don't do anything
			} else {
				if (button.name == "_4_reset") {
					// Reset empties both the input component and the display, then saves the empty
					// text.
					_captureText.SetEnteredText	(string.Empty);
					UpdateEnteredText		(string.Empty);
					SaveInputToFile 			();
				} else if (button.name == "_6_exit") {
					// Exit only asks: the panel is shown, the keyboard is closed and input is
					// blocked until yes or no.
					ToggleShowHideMenu	(_7_exit_bg, true);
					_is_exit_requested	= true;
					DeInitCaptureText		();
				}
			}
		}
		#endregion
		#region AUTouchListener implementation

		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt)
		{
			// don't require any touch det
			return false;
		}

		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt)
		{
			// don't require any touch det
			return false;
		}

		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt)
		{
			if (_is_debug_mode) Debug.Log ("Layer touched  " + layer.name);
			// While the confirm panel is up, touches neither open nor close the keyboard.
			if (_is_exit_requested) return false;
			if (layer.name == "_2_paper") {
				// Touching the paper reopens the keyboard with the current text; touching the
				// notepad background closes it.
				InitCaptureText		(_textLoaded);
			} else if (layer.name == "_1_notepad_bg") {
				DeInitCaptureText			();
			}
			return false;
		}

		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
			// don't react to any cancel (mutlitouch)
		}
		#endregion

		private void GetNotepadId () {
			// Image path from the crayon painter; when it is null an error is logged and the text
			// path stays unset.
			_note_image_filename			= DalviZaCrazyHairDayCrayonPainter.GetSavedLowResFilePath();

			if (_note_image_filename == null) {
				Debug.LogError ("File name not specifed");
				return;
			}

			_note_text_filename	= _note_image_filename + ".txt";

			if(_is_debug_mode) Debug.Log ("Store image result at " + _note_image_filename);
			if(_is_debug_mode) Debug.Log ("Store text result at " + _note_text_filename);
		}

		private void GetPaperSize () {
			// get the top left and bottom right corner position of the rectangle
			Vector3 sizeGlobalVertical	= Camera.main.WorldToScreenPoint (_2_paper.renderer.bounds.max) - Camera.main.WorldToScreenPoint (_2_paper.renderer.bounds.min);

			// instantiate the area
			_note_text_area			= new Rect ((int)Camera.main.WorldToScreenPoint (_2_paper.renderer.bounds.min).x,
									   (int)Camera.main.WorldToScreenPoint (_2_paper.renderer.bounds.min).y,
									   (int)sizeGlobalVertical.x,
									   (int)sizeGlobalVertical.y);
		}

		private void ExitNotepad () {
			StartCoroutine (CaptureRectangle ());
		}

		private void UpdateEnteredText (string text)
		{
			// Stores and displays the wrapped text; if wrapping found more than five newlines, the
			// text is cut back to the last accepted length and that is pushed into the input
			// field.
			_textLoaded = text;
			if(_is_debug_mode) Debug.Log ("Size = " + _textLoaded.Length);

			if(_is_debug_mode) Debug.Log ("Max length reached : " + _textLoaded);
			if(_is_debug_mode) Debug.Log ("Changed to : " + _textLoaded);
		    _text_note_mesh.text = WrapText (_textLoaded);
			if(_numOfEndOfLines > 5) 
			{
				_textLoaded = _textLoaded.Substring (0, _previous_valid_length);
				_captureText.SetEnteredText (_textLoaded);
			}
			
			_previous_valid_length = _textLoaded.Length;
		}

		/**
		 * Here's the logic
		 * Check on the input text string 
		 * Compute the width in pixel of each character
		 * Acculumulate them to find out which character is crossing wall
		 * Insert newline there
		 * 
		 * Repeat this until all input is processes
		 * 
		 **/
		private string WrapText(string s)
		{
			// Builds the display string one character at a time, adding each character's measured
			// width to a running total. When the total passes _PAPER_ACTUAL_WIDTH, or the
			// character is a newline, a newline is inserted. The total then restarts at that
			// character's width, or at 0 for a space, which is dropped.
			string outputText 		= string.Empty;
			bool wrapLengthCalc = false;
			_numOfEndOfLines = 0;
			float rendered		= 0.0f; 
			for(int i=0; i<s.Length; i++) {
				_temp_text_mesh.text = s[i].ToString ();
				if (_temp_text_mesh.text == " ") {
					if(rendered != 0) {
						// if it's a font size 30 then renderer returns string width 'S' but space width is 20 so need to adjust it
						rendered += _FONT_SIZE;
					}
				} else {
					rendered += _temp_text_mesh.GetComponent<Renderer>().bounds.size.x;
				}
								
				if(rendered <= _PAPER_ACTUAL_WIDTH && _temp_text_mesh.text != "\n") {					
					if(!wrapLengthCalc) {
						//Don't add a space in the beginning
						if(_temp_text_mesh.text == " " && rendered == 0)
							continue;
						outputText += _temp_text_mesh.text;
					}
				} else {
					// A space that causes a wrap starts the next line at width 0 and is not
					// carried over.
					if(_temp_text_mesh.text == " ") {
						rendered = 0;
					} else {
						rendered = _temp_text_mesh.GetComponent<Renderer>().bounds.size.x;
					}
					// The newline count is taken before this wrap's newline is added. At five,
					// wrapLengthCalc is set and a sixth newline is added, after which characters
					// are still measured but no longer shown. The next wrap then counts six, which
					// UpdateEnteredText treats as over the limit.
					_numOfEndOfLines = outputText.Split(new char[]{'\n'}).Length-1;
					if(_numOfEndOfLines <= 5)
					{
						if(_numOfEndOfLines == 5) 
						{
							wrapLengthCalc = true;
						} 							
						// A typed newline already ends the line, so no extra one is added; the
						// newline itself is appended below.
						if(_temp_text_mesh.text != "\n") 
						{
							outputText += "\n";
						}
					}
					
					if(!wrapLengthCalc && _temp_text_mesh.text != " ") {
						outputText += _temp_text_mesh.text;
					}
				}
			}
			
			return outputText;
		}
	}
}
