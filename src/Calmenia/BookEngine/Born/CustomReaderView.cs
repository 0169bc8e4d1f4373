/*
 * Lists per-reader audio sets found as subfolders of the personalization path and shows a
 * scrollable column of page slots for the selected reader. Start builds the reader list from the
 * .wav files on disk and, once the page-layer prefab has loaded, creates one PageAudioLayer per
 * page inside the clipping view. The current reader is shared state: name-area swipes, the
 * prev/next buttons, AddReaderSet and DeleteReaderSet all change it, and add and both transitions
 * then ask every page layer to refresh through updateState. Update keeps the scrollbar handle in
 * step with the content position on each frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	public class CustomReaderView : MonoBehaviour, AUButtonListener
	{
		/// <summary>
		/// Number of page slots; it sets how many PageAudioLayer objects are created, the content
		/// height, and the page count handed to each CustomReader.
		/// </summary>
		private int _numPages = 16;

		private string _audiosDirPath;
		private float _scrollerRatio;
		/// <summary>
		/// Set when a touch begins inside the reader name rect, and cleared when any touch ends, so
		/// only a swipe that starts on the name can switch readers.
		/// </summary>
		private bool _touchedName = false;

		/// <summary>
		/// Ordered reader list; prev/next navigation wraps around its ends.
		/// </summary>
		private List<CustomReader> _customReaderSets = new List<CustomReader> ();
		/// <summary>
		/// Filled asynchronously once the page-layer prefab loads, so it stays empty until then and
		/// refresh loops over it do nothing.
		/// </summary>
		private List<PageAudioLayer> _audioLayerObjects = new List<PageAudioLayer> ();
		private AUClippingLayer _viewLayer;
		private AULayer _contentLayer;
		private AULayer _scrollBgLayer;
		private AULayer _scrollHandleLayer;
		private Rect _reader_name_rect;
		private CustomReader _currentReader;
		private CoroutineManager _coroutineManager;
		private UnityEngine.Object _page_audio_layer_prefab;
		private GUISkin _customSkin;
		private static Dictionary<string, int> atl;
		private static Dictionary<string, int> atm;

		public string AudiosDirPath{
			get{ return _audiosDirPath; }
		}

		public CustomReader CurrentReader {
			get{ return _currentReader;}
			set{ _currentReader = value;}
		}

		void Awake(){
			_coroutineManager = new CoroutineManager (this);
			AUAssetLoader.LoadResources (_coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, "PersonalizationGUISkin", delegate(UnityEngine.Object val) {
				_customSkin = (GUISkin)val;
				// Font size scales with screen width using integer division, e.g. 1024 / 24 gives
				// 42.
				_customSkin.label.fontSize = Screen.width / 24;
			});
		}

		// Use this for initialization
		void Start () 
		{
			Debug.Log ("Target OS: " + SystemInfo.operatingSystem);
			_audiosDirPath = PersonalizationData.Instance.CustomReaderPath;
			// Two fixed world points become the corners of the name rect, whose width and height
			// are the differences of their screen coordinates.
			var topRightCorner = Camera.mainCamera.WorldToScreenPoint (new Vector3 (300, 190, 0));
			var bottomRightCorner = (Vector2)Camera.mainCamera.WorldToScreenPoint(new Vector3(1100,290,0));
			_reader_name_rect.x = topRightCorner.x;
			_reader_name_rect.y = topRightCorner.y;
			_reader_name_rect.width = bottomRightCorner.x - topRightCorner.x;
			_reader_name_rect.height = bottomRightCorner.y - topRightCorner.y;
			_viewLayer = GameObject.Find ("Custom Reader View").GetComponent<AUClippingLayer> ();
			_contentLayer = GameObject.Find ("Content Layer").GetComponent<AULayer> ();
			float slotSizeY = 200; //each item is 200 pixels in height

			/********************Adjust the Content size and position according to the size of page **********************/
			float contentSizeY = _numPages * slotSizeY;
			_contentLayer.size = new Vector2 (_contentLayer.size.x, contentSizeY);
			// The content is taller than the view, so this start position is normally negative,
			// e.g. a view 800 high with 16 × 200 = 3200 of content gives -2400.
			float viewposY = _viewLayer.size.y - _contentLayer.size.y;
			_contentLayer.position = new Vector2 (0, viewposY);

			_scrollBgLayer = GameObject.Find ("ScrollBG").GetComponent<AULayer>();
			_scrollHandleLayer = GameObject.Find ("ScrollHandle").GetComponent<AULayer>();
			var temp = _scrollBgLayer.size.y - _scrollHandleLayer.size.y;
			// Maps the content's y position onto the handle's travel range, e.g. a background 600
			// high and a handle 100 high give 500 / -2400, so y = -2400 puts the handle at 500 and
			// y = -1200 puts it at 250.
			_scrollerRatio = temp / viewposY;

			// Loads Readers from the media path
			Debug.Log ("Looking for Custom Reader sets in the disk..");
			DirectoryInfo dir = new DirectoryInfo (_audiosDirPath);
			if (dir.Exists) {
				DirectoryInfo[] readerDirectories = dir.GetDirectories ();
				int i = 0;
				foreach (DirectoryInfo reader in readerDirectories) {
					Debug.Log ("--Found Reader name : " + reader.Name);
					string file_name = reader.Name;
					var CR = new CustomReader (_numPages, file_name);
					FileInfo[] audios = reader.GetFiles ();
					foreach (var audio in audios) {
						var input_file_name = audio.Name;
						// Only names containing ".wav" and not ".meta" are used, and the page key
						// is the text before the first dot, so "3.wav" maps to page "3".
						if (input_file_name.Contains (".wav") && !input_file_name.Contains(".meta")) {
							var page_name = input_file_name.Split ('.') [0];
							Debug.Log ("----Setting page audio");
							Debug.Log ("----page_name: " + page_name);
							Debug.Log ("----file path: " + reader.ToString () + "/" + input_file_name);
							CR.setPageAudio (page_name, reader.ToString () + "/" + input_file_name);
						}
					}
					_customReaderSets.Add (CR);
					i++;
				}
			} else {//create folder
				Debug.Log("Audio dir does nt exist");
				Debug.Log("Creating..");
				// With a fresh folder the list stays empty and _currentReader stays null, which
				// OnGUI and the transitions check for.
				Directory.CreateDirectory(_audiosDirPath);
			}
			if (_customReaderSets.Count > 0)
				_currentReader = _customReaderSets [0];
			AUAssetLoader.LoadResources (_coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, "Page Audio Layer", delegate(UnityEngine.Object val) {
				_page_audio_layer_prefab = val;
				// Page indices run from 1 to _numPages, matching the "Page Audio Layer N" names
				// that StopCurrentRecording looks up.
				for (int i=1; i <= _numPages; ++i) {
					GameObject pageAudioLayer = (GameObject)GameObject.Instantiate (_page_audio_layer_prefab);
					pageAudioLayer.name = "Page Audio Layer " + Convert.ToString (i);
					AULayer pageAudioLayerAsset = pageAudioLayer.GetComponent<AULayer> ();

					_viewLayer.AddLayer (pageAudioLayerAsset);

					pageAudioLayerAsset.parent = _contentLayer;
					//room for one thumbnail & one button
					pageAudioLayerAsset.position = new Vector2 (0, _contentLayer.size.y - (i * slotSizeY));
					PageAudioLayer pageAudioLayer_script = (PageAudioLayer)pageAudioLayer.GetComponent (typeof(PageAudioLayer));
					pageAudioLayer_script.PageIndex = i;
					_audioLayerObjects.Add(pageAudioLayer_script);
					Transform layerItemTransform = pageAudioLayer.GetComponentInChildren<Transform>();
					Transform itemSubTransform = layerItemTransform.Find ("Bg Thumbnail");

					if (itemSubTransform != null && i != 0) {
						itemSubTransform.GetComponent<AUSprite>().SetImage ("PageThumbnail_" + i);
					}

					itemSubTransform = layerItemTransform.Find ("Textblock");
					if (itemSubTransform != null) {

						itemSubTransform.GetComponent<AUSprite>().SetImage ("PageTextblock_" + i);
					}
				}
			});	
		}

		// Update is called once per frame
		void Update () 
		{
			if (Input.touchCount > 0) {
				if (Input.GetTouch (0).phase == TouchPhase.Began) {
					Debug.Log ("reader name rect: " +  _reader_name_rect);
					Debug.Log ("touch: " + Input.GetTouch (0).position);
					// Touch y is mirrored as 768 minus y before it is tested against the name
					// rect.
					Vector2 newtouch = new Vector2(Input.GetTouch (0).position.x, 768 - Input.GetTouch(0).position.y);
					Debug.Log ("newtouch: " + newtouch);
					if(_reader_name_rect.Contains(newtouch)){
						Debug.Log("touched name");
						_touchedName = true;
					}
				}
			}
			if(Input.touchCount > 0){
				if (Input.GetTouch (0).phase == TouchPhase.Ended) {
					if (_touchedName) {
						// deltaPosition holds only the movement since the previous frame, so a
						// swipe must still be moving more than 10 pixels horizontally as it ends.
						Vector2 tempdelta = Input.GetTouch (0).deltaPosition;
						Debug.Log ("Touchdelta x: " + tempdelta.x);
						if (tempdelta.x > 10.0f) {
							Debug.Log ("!!!!!!!!!!Swipe detected forward!!!!!!!!!!");
							transition_to_next_reader ();
						} else if (tempdelta.x < -10.0f) {
							Debug.Log ("!!!!!!!!!!Swipe detected backward!!!!!!!!!!");
							transition_to_prev_reader ();
						}
					} 
					_touchedName = false;
				}
			}
			_scrollBgLayer.opacity = _viewLayer.opacity;
			float _contentPos_y = _contentLayer.position.y;
			float _scroll_y;		
			// Scaled by the negative ratio and clamped to the range from 0 to the handle's free
			// travel, so overscrolling the content never pushes the handle out of its track.
			_scroll_y = _contentPos_y * _scrollerRatio;
			float temp = _scrollBgLayer.size.y - _scrollHandleLayer.size.y;
			_scroll_y = _scroll_y < 0 ? 0 : (_scroll_y > temp ? temp : _scroll_y);
			_scrollHandleLayer.position = new Vector2 (0,_scroll_y);
		}

		void OnGUI() 
		{	
			GUI.skin = _customSkin;
			// The name is drawn only while this object's own layer is visible and a reader is
			// selected.
			if (GetComponent<AULayer> ().opacity != 0 && _currentReader != null) {
				GUI.Label (_reader_name_rect, _currentReader.ReaderName);
			}
		}

		/// <summary>
		/// The new reader becomes current and is appended to the end of the list; nothing is
		/// written to disk here.
		/// </summary>
		public void AddReaderSet(string readerName){
			var newReader = new CustomReader (_numPages, readerName);
			if (newReader != null) {
				_customReaderSets.Add (newReader);
				_currentReader = newReader;
				foreach (PageAudioLayer pal in _audioLayerObjects) {
					pal.updateState ();
				}
			} else {
				Debug.LogWarning ("No custom reader created");
			}
		}

		public void DeleteReaderSet(string name){
			CustomReader toBeDeleted = _customReaderSets.Find (delegate(CustomReader reader){
				return reader.ReaderName == name;
			});
			if (toBeDeleted == null) {
				Debug.Log ("custom reader set not found");
				return;
			}
			// When the current reader is deleted, selection moves to the previous one and wraps to
			// the last, e.g. with three readers deleting index 0 selects index 2. Deleting any
			// other reader leaves the selection unchanged, and deleting the only one clears it.
			if (_customReaderSets.Count > 1 && toBeDeleted == _currentReader) {
				int next_index = _customReaderSets.IndexOf (_currentReader) - 1;
				if (next_index < 0)
					next_index = _customReaderSets.Count - 1;
				_currentReader = _customReaderSets [next_index];
			} else if (_customReaderSets.Count == 1) {
				_currentReader = null;
			}

			_customReaderSets.Remove (toBeDeleted);
			// The name is appended directly to _audiosDirPath, so that path string has to end with
			// a separator to reach the reader folder. Only the files directly inside it are
			// deleted before the non-recursive Directory.Delete, which throws if the folder still
			// holds subfolders.
			var dir_name = _audiosDirPath+name;
			if(Directory.Exists(dir_name)){
				var files = Directory.GetFiles(dir_name);
				foreach(var file in files){
					File.SetAttributes(file, FileAttributes.Normal);
		            File.Delete(file);
				}
				Directory.Delete(dir_name);
			} else {
				Debug.Log("Cannot find to delete: " + dir_name);
			}
		}

		public int ReaderSetsCount() {
			return _customReaderSets.Count;
		}

		public void SetName(string name){
			_currentReader.ReaderName = name;
		}

		public void saveCurrentReader () {
		}

		public bool isReaderSetsEmpty () {
			return _customReaderSets.Count == 0;
		}

		//Process player buttons
		public void OnButtonDown (AUButton button) {
			switch (button.name) {
				case "Button Prev Reader":
					break;
				case "Button Next Reader":
					break;
			}
		}

		public void OnButtonUp (AUButton button) {
			switch (button.name) {
				case "Button Prev Reader":
					transition_to_prev_reader();
					break;
				case "Button Next Reader":
					transition_to_next_reader();
					break;
			}
		}

		public void transition_to_prev_reader() {
			if (_customReaderSets.Count == 0)
				return;
			// IndexOf gives -1 when the current reader is null or no longer listed, so this
			// becomes -2 and wraps to the last reader.
			int next_index = _customReaderSets.IndexOf(_currentReader) - 1;
				if (next_index < 0)
					next_index = _customReaderSets.Count - 1;
			_currentReader = _customReaderSets [next_index];
			foreach (PageAudioLayer pal in _audioLayerObjects) {
				pal.updateState ();
			}
		}

		public void transition_to_next_reader() {
			if (_customReaderSets.Count == 0)
				return;
			// A missing current reader gives -1 + 1 = 0 here, so navigation restarts at the first
			// reader.
			int next_index = _customReaderSets.IndexOf (_currentReader) + 1;
			if (next_index >= _customReaderSets.Count)
				next_index = 0;
			_currentReader = _customReaderSets [next_index];
			foreach (PageAudioLayer pal in _audioLayerObjects) {
				pal.updateState ();
			}
		}

		public void StopCurrentRecording() {
			// Finds the page layer by the same name format given to it in Start; the reset to -1
			// afterwards marks that no page is being recorded.
			var currentPageStateManager = GameObject.Find("Page Audio Layer " + Convert.ToString(_currentReader.CurrentPageIndex));
			PageAudioLayer pageAudioLayer_script = (PageAudioLayer)currentPageStateManager.GetComponent (typeof(PageAudioLayer)); 
			if (pageAudioLayer_script != null) {
				pageAudioLayer_script.stopRecording();
				pageAudioLayer_script.LayerState = PageAudioLayer.states.state_none;
				_currentReader.IsRecording = false;
				_currentReader.CurrentPageIndex = -1;
			}
		}
	}
}
