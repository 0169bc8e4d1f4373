/*
 * Runs the reader-customization screen as a small state machine driven by _page_state. Start loads
 * the GUI skin, finds the buttons, popups and reader view in the scene, and picks the first state
 * from whether any reader sets exist. Update then shows or hides layers every frame by setting
 * their opacity for the current state, and OnGUI draws and filters the name field only while
 * adding a reader. OnButtonUp is where button releases change state, create or delete reader
 * directories under the view's audio path, and save the chosen reader or leave the scene.
 * _current_reader_name is shared by all three: OnGUI types into it, OnButtonUp checks and uses it,
 * and Update refreshes it from the view's current reader.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/** Controller for the layer in Customize Reader Page
	 */
	public class PageCustomReader : MonoBehaviour, AUButtonListener, AUTouchListener
	{
		// _enter_name_popup
		//
		// Prompt the user to enter name after add new readers.
		//
		// Visibility:
		// visible when _page_state = page_state_add_reader
		// invisible at other case.

		// _delete_popup
		//
		// Prompt the user to confirm delete the current reader.

		// _name_exist_popup
		//
		// Prompt the user that the name already exsits when add new readers.
		//
		// Visibility:
		// visible when _page_state = page_state_show_popup
		// invisible at other case.

		private AUClippingLayer _readerViewLayer;
		/// <summary>
		/// Holds the reader sets; this page asks it for emptiness, count, the current reader and
		/// the audio directory path, and tells it to add or delete sets.
		/// </summary>
		private CustomReaderView _readerViewObject;

		private AUSprite _delete_popup;
		private AUSprite _enter_name_popup;
		private AULayer  _name_exist_popup;
		/// <summary>
		/// Screen-space rectangle for the name text field, computed once in Start.
		/// </summary>
		private Rect     _enter_name_rect;

		private AUButton button_first_add;
		private AUButton button_add;
		private AUButton button_delete;
		private AUButton button_done;
		private AUButton button_prev;
		private AUButton button_next;
		/// <summary>
		/// These five buttons are shown together only in the show-readers state and hidden together
		/// in the other states.
		/// </summary>
		private List <AUButton> _show_reader_buttons;

		private string _current_reader_name = String.Empty;

		/// <summary>
		/// Set in Start and OnButtonUp, and read every frame by Update and OnGUI.
		/// </summary>
		private page_state _page_state;
		private enum page_state
		{
			page_state_no_readers,
			page_state_add_reader,
			page_state_delete_reader,
			page_state_show_readers,
			page_state_show_popup
		};

		private CoroutineManager _coroutine_manager;
		private GUISkin    _customSkin;

		/// <summary>
		/// Button_Add refuses to open the add state once ReaderSetsCount reaches this value.
		/// </summary>
		private int        _max_sets_count = 6;

		private static Dictionary <string, int> atr;
		private static Dictionary <string, int> ats;

		void Start ()
		{
			Debug.Log ("-----Starting page custom reader-----");

			_coroutine_manager = new CoroutineManager (this);
			AUAssetLoader.LoadResources (	
				_coroutine_manager,
				PageManager.Instance.ResourceAssetBundleURL,
				1,
				"PersonalizationGUISkin",
				delegate (UnityEngine.Object val) {
					_customSkin = (GUISkin) val;
					// Integer division scales the font with screen width; a 1024-pixel-wide screen
					// gives a font size of 34.
					_customSkin.textField.fontSize = Screen.width/30;
				});
		
			// Find Buttons
			button_first_add = GameObject.Find ("Button_First_Add").GetComponent <AUButton> ();
			button_add       = GameObject.Find ("Button_Add"      ).GetComponent <AUButton> ();
			button_delete    = GameObject.Find ("Button_Delete"   ).GetComponent <AUButton> ();
			button_done      = GameObject.Find ("Button_Done"     ).GetComponent <AUButton> ();
			button_prev      = GameObject.Find ("Button Prev Reader").GetComponent <AUButton> ();
			button_next      = GameObject.Find ("Button Next Reader").GetComponent <AUButton> ();
			_show_reader_buttons = new List <AUButton> ();
			_show_reader_buttons.Add (button_add);
			_show_reader_buttons.Add (button_delete);
			_show_reader_buttons.Add (button_done);
			_show_reader_buttons.Add (button_prev);
			_show_reader_buttons.Add (button_next);

			// Find CustomReaderView
			_readerViewLayer  = GameObject.Find ("Custom Reader View").GetComponent <AUClippingLayer> ();
			// The same scene object carries both the clipping layer and the view component.
			_readerViewObject = (CustomReaderView) GameObject.Find ("Custom Reader View").GetComponent (typeof (CustomReaderView));

			// Set initial page state
			if (_readerViewObject.isReaderSetsEmpty ()) {
				// If the reader list is empty
				_page_state = page_state.page_state_add_reader;
			} else {
				// If the reader list is non-empty
				_page_state = page_state.page_state_show_readers;
			}

			// Customize UI elements
			Vector3 _down_left_point   = Camera.mainCamera.WorldToScreenPoint (new Vector3 (525f, 370f, 0.0f));
			Vector2 _top_right_point   = Camera.mainCamera.WorldToScreenPoint (new Vector3 (815f, 425f, 0.0f));
			_enter_name_rect.x       = _down_left_point.x;
			_enter_name_rect.y       = Screen.height - _top_right_point.y;
			_enter_name_rect.width   = _top_right_point.x - _down_left_point.x;
			_enter_name_rect.height  = _top_right_point.y - _down_left_point.y;
			_name_exist_popup        = GameObject.Find ("Popup Name Exist").GetComponent <AULayer> ();
			_enter_name_popup        = GameObject.Find ("Enter Name").GetComponent <AUSprite> ();
			_delete_popup            = GameObject.Find ("Delete Popup").GetComponent <AUSprite> ();


		}

		/// <summary>
		/// Opacity is set again on every frame, so each case only touches the layers it names and
		/// leaves the others as the last state left them.
		/// </summary>
		void Update ()
		{

			switch (_page_state) {
			case page_state.page_state_no_readers:
				button_first_add.GetComponent <AULayer> ().opacity = 1.0f;
				foreach (AUButton _button in _show_reader_buttons) {
					_button.GetComponent <AULayer> ().opacity = 0.0f;
				}
				_readerViewLayer.opacity = 0f;
				break;
			case page_state.page_state_add_reader:
				_enter_name_popup.GetComponent <AULayer> ().opacity = 1.0f;
				foreach (AUButton _button in _show_reader_buttons) {
					_button.GetComponent <AULayer> ().opacity = 0.0f;
				}
				_readerViewLayer.opacity = 0f;
				break;
			case page_state.page_state_show_readers:
				foreach (AUButton _button in _show_reader_buttons) {
					_button.GetComponent <AULayer> ().opacity = 1.0f;
				}
				_readerViewLayer.opacity = 1f;
				// While readers are listed, the name field mirrors the view's current reader on
				// every frame.
				_current_reader_name = _readerViewObject.CurrentReader.ReaderName;
				break;
			case page_state.page_state_delete_reader:
				_delete_popup.GetComponent <AULayer> ().opacity = 1.0f;
				foreach (AUButton _button in _show_reader_buttons) {
					_button.GetComponent <AULayer> ().opacity = 0.0f;
				}
				_readerViewLayer.opacity = 0f;
				break;
			// Buttons and the reader view are not touched here, so they stay hidden from the add
			// state.
			case page_state.page_state_show_popup:
				_name_exist_popup.opacity = 1.0f;
				_enter_name_popup.GetComponent <AULayer> ().opacity = 0.0f;
				break;
			default:
				break;
			}
		}

		/** Add TextField to get the name input from user
		 */
		void OnGUI ()
		{
			GUI.skin = _customSkin;

			if (_page_state == page_state.page_state_add_reader) {
				// The field is capped at 12 characters before filtering. TrimStart with an empty
				// array strips leading whitespace, the first regex keeps only letters and spaces,
				// and the second turns a trailing run of spaces into one space. For example, "
				// Ann3  " becomes "Ann3  ", then "Ann  ", then "Ann ". The remaining space is
				// trimmed when the name is confirmed.
				_current_reader_name = GUI.TextField (_enter_name_rect, _current_reader_name, 12); 
				_current_reader_name = _current_reader_name.TrimStart (new char[]{});
				_current_reader_name = Regex.Replace (_current_reader_name, "[^a-zA-Z ]", string.Empty);
				_current_reader_name = Regex.Replace (_current_reader_name, @"^\s+|\s+$", " ");
			}
		}

		public void OnButtonDown (AUButton button)
		{
			// Only two button names are handled here, and each only writes a log line.
			switch (button.name) {
			case "Record Button":	// Begin Recording
				Debug.Log ("Begin recording");
				break;
			case "Play Button":		// Begin Playback
				Debug.Log ("Begin playback");
				break;
			default:
				break;
			}
		}

		public void OnButtonUp (AUButton button)
		{
			Debug.Log ("button: " + button.name);
			switch (button.name) {
			case "Button_First_Add":
				// Enter the add reader page
				Debug.Log ("Adding new reader");
				button.GetComponent <AULayer> ().opacity = 0.0f;
				_current_reader_name = string.Empty;
				_page_state = page_state.page_state_add_reader;
				break;
			// An empty name leaves the page in the add state. An existing directory of that name
			// opens the name-exists popup. Otherwise the directory is created and the set is added
			// before returning to the list.
			case "Button Add Done":
				// Save the name as current reader name
				_current_reader_name = _current_reader_name.Trim ();
				if (_current_reader_name == string.Empty) {
					Debug.Log ("Empty reader name");
				} else if (Directory.Exists (_readerViewObject.AudiosDirPath + @"/" + _current_reader_name)) {
					Debug.Log ("Reader name exists .. Rename");
					_page_state = page_state.page_state_show_popup;
				} else {    // Success
					Directory.CreateDirectory (_readerViewObject.AudiosDirPath + @"/" + _current_reader_name);
					Debug.Log ("Creating new reader: " + _current_reader_name);
					_readerViewObject.AddReaderSet (_current_reader_name);
					_enter_name_popup.GetComponent <AULayer> ().opacity = 0.0f;
					_page_state = page_state.page_state_show_readers;
				}
				break;
			// With no current reader there is no list to return to, so the scene changes to the
			// cover.
			case "Close Popup":
				// Back to page no matter if input name exists
				if (_readerViewObject.CurrentReader != null) {  // Back to the reader sets
					_page_state = page_state.page_state_show_readers;
				} else {            // Back to cover page
					BornScene.ChangeScene ("BrimeNiaPage00_Cover");
				}
				_enter_name_popup.GetComponent <AULayer> ().opacity = 0.0f;
				break;
			// The typed name is kept, so the user can edit it rather than start over.
			case "Close Popup 2":
				// Back to add reader page when input name exists
				_name_exist_popup.opacity = 0.0f;
				_page_state = page_state.page_state_add_reader;
				break;
			case "Button_Add":
				// Enter the add reader page
				Debug.Log ("Adding new reader");
				Debug.Log ("Readers count: " + _readerViewObject.ReaderSetsCount ());
				// With six sets already present, 6 >= 6 and the state does not change.
				if (_readerViewObject.ReaderSetsCount () >= _max_sets_count) {
					Debug.Log ("Max sets count reached");
				} else {
					_current_reader_name = string.Empty;
					_page_state = page_state.page_state_add_reader;
				}
				break;
			case "Button_Delete":
				// Enter the delete page
				_page_state = page_state.page_state_delete_reader;
				break;
			case "Delete Button Yes":
				// Delete the current reader confirmly
				Debug.Log ("Deleting current reader");
				// After the set is deleted, any playing audio on objects named "Page Audio Layer
				// 1" up to pages.Count - 1 is stopped. Missing objects are skipped by the null
				// check.
				_readerViewObject.DeleteReaderSet (_readerViewObject.CurrentReader.ReaderName);
				for (int i = 1; i < PageManager.Instance.bookConfig.book.pages.Count; i++) {
					if (GameObject.Find ("Page Audio Layer " + i) != null) {
						if (GameObject.Find ("Page Audio Layer " + i).GetComponent <AudioSource> ().isPlaying) {
							GameObject.Find ("Page Audio Layer " + i).GetComponent <AudioSource> ().Stop ();
						}
					}
				}
				_delete_popup.GetComponent <AULayer> ().opacity = 0.0f;
				// The view's CurrentReader after deletion decides whether to return to the list or
				// to the name prompt.
				if (_readerViewObject.CurrentReader != null) {
					_page_state = page_state.page_state_show_readers;
				} else {
					_page_state = page_state.page_state_add_reader;
				}
				break;
			case "Delete Button No":
				// Close the popup
				_delete_popup.GetComponent <AULayer> ().opacity = 0.0f;
				_page_state = page_state.page_state_show_readers;
				break;
			case "Button_Done":
				// Save the current reader name
				Debug.Log ("Done!");
				// The current reader's name is saved through PersonalizationData before leaving
				// for the cover scene.
				PersonalizationData.Instance.SaveCurrentCustomReader (_readerViewObject.CurrentReader.ReaderName);
				Debug.Log ("Current custom reader: " + PersonalizationData.Instance.CurrentCustomReader);
				BornScene.ChangeScene ("BrimeNiaPage00_Cover");
				break;
			case "Button_Done_Name":
				// Save the name as current reader name
				if (Directory.Exists (_readerViewObject.AudiosDirPath + @"/" + _current_reader_name)) {
					Debug.Log ("Reader name exists .. Rename");
					_page_state = page_state.page_state_show_popup;
				} else {    // Success
					Directory.CreateDirectory (_readerViewObject.AudiosDirPath + @"/" + _current_reader_name);
					Debug.Log ("Creating new reader: " + _current_reader_name);
					_readerViewObject.AddReaderSet (_current_reader_name);
					_enter_name_popup.GetComponent <AULayer> ().opacity = 0.0f;
					_page_state = page_state.page_state_show_readers;
				}
				break;

			default:
				break;
			}

		}

		/// <summary>
		/// The touch callbacks take no action and report false.
		/// </summary>
		public bool OnLayerTouchBegan (AULayer layer, AUTouchEvent touchEvent)
		{
			return false;
		}

		public bool OnLayerTouchMoved (AULayer layer, AUTouchEvent touchEvent)
		{
			return false;
		}

		public bool OnLayerTouchEnded (AULayer layer, AUTouchEvent touchEvent)
		{
			return false;
		}

		public void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt)
		{
		}

	}
}
