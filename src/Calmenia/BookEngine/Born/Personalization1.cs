/*
 * Lets the user enter a child's name, record the name as audio through a separate audio layer, and
 * pick a photo from the front camera or the photo album, crop it under a mask and save it. Once
 * the name, name audio and user image are all stored, it changes to another scene. Start finds the
 * scene objects by name, loads a GUI skin asynchronously and chooses the first state; Update turns
 * _page_state into layer opacities every frame and advances the panel and hint animations. OnGUI
 * draws and filters the name field, while button, touch and rotate-button callbacks change the
 * state and start the picker or save flows. A picked image comes back through
 * ImagePickerDidFinishPicking, and a saved crop comes back through OnSaveFinished, which reloads
 * the thumbnail.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System.IO;

//  Personalization
namespace Calmenia.BookEngine.Born {
  public class Personalization1 : MonoBehaviour, AUButtonListener, AUTouchListener,
  PersonalizationSaveImageListener, ToggleRotateButtonListener 
{
		const float _play_duration = 0;
		/// <summary>
		/// Seconds each panel slide lasts; Start gives it to both panel animations.
		/// </summary>
		const float _duration = 0.5f;
		/// <summary>
		/// Closed y position of the picture panel; opening subtracts _panelSize, e.g. -88 - 88 =
		/// -176.
		/// </summary>
		const float _pictureOffPos = -88;

		/// <summary>
		/// Start overwrites this with the record panel's scene y, so the closed position follows
		/// the scene layout and not this initial value.
		/// </summary>
		float _recordOffPos = 355;
		const float _panelSize = 88;
		const float _initial_textIndicatorWidth = 410;
		/// <summary>
		/// Holds the live text-field value; OnGUI rewrites it every frame and Done saves it.
		/// </summary>
		string _child_name = string.Empty;
		string _temp_child_name = string.Empty;

		/// <summary>
		/// Page modes. Update maps each one to a set of layer opacities, OnGUI hides the name field
		/// in four of them, and OnButtonUp ignores input during state_transitioning_out.
		/// </summary>
		enum state {
			state_default = 0,
			state_edit_image = 1,
			state_popup = 2,
			state_hint,
			state_share_image,
			state_capture_image,
			state_transitioning_in,
			state_transitioning_out
		}
	
	
		/// <summary>
		/// Remembers which picker was opened last, so the No button reopens the same source.
		/// </summary>
		enum PhotoSource {
			PhotoSourceCamera,
			PhotoSourceAlbum
		}
	
		public string ChildName { get { return _child_name; } set { _child_name = value; } }
		public string UserImage { get { return _user_image_path; } set { _user_image_path = value; } }
		
		state _page_state;
		PhotoSource _currentPhotoSource;
		
		// GameObjects
		AULayer _recordPanel;
		AULayer _picturePanel;
		AUClippingLayer _clippingLayer2;
		AULayer _maskBG;
		AULayer _maskLayer;
		AULayer _photoLayer;
		AULayer _baseLayer;
		AULayer _popupAllFields;
		AULayer _popupAllFieldsHint;
		AULayer _popupOverwriteAudio;

		AUSprite _photoSprite;
		AUSprite _userImageSprite;
		AUSprite _userImageSpriteHolder;
		
		AUButton _photoYesButton;
		AUButton _photoNoButton;
		AUButton _fieldsOkButton;
		
		//	TRIGGER
		Rect _maskBox;
		/// <summary>
		/// Screen-space rectangle for the name text field, built in Start from two world points.
		/// </summary>
		Rect _enter_name_rect;

		//  Audio
		Personalization1_AudioLayer _audio_layer;
		
		//  Path
		string _user_image_path;
		
		//	Toggles
		AUToggleButton button_record;
		AUToggleButton button_play;
		
		//	Buttons
		AUButton button_camera;
		AUButton button_share;
		AUButton button_done;

		ToggleRotateButton _arrow1;
		ToggleRotateButton _arrow2;
		AUBasicAnim<Vector2> _recordPanelAnim = new AUBasicAnim<Vector2>();
		AUBasicAnim<Vector2> _picturePanelAnim = new AUBasicAnim<Vector2>();

		AUImagePicker			_ImagePicker;
		/// <summary>
		/// Set before a picker opens and cleared in ImagePickerDidFinishPicking; while it is set,
		/// the camera, share and No buttons do nothing.
		/// </summary>
		bool					_showingCamera = false;

		string _user_data_path;
		/// <summary>
		/// Subfolder name handed to the picker together with _user_data_path.
		/// </summary>
		string _image_folder = "personalization1";
		
		CoroutineManager _coroutine_manager;
		GUISkin _customSkin;
	
		/// <summary>
		/// Fades the hint popup from opacity 1 to 0 over one second; Update advances it only while
		/// it plays.
		/// </summary>
		AUBasicAnim<float> _hintFadeOutAnim;

		// Use this for initialization
		void Start () {
			// Must be set before OpenCamera or OpenGallery run, because both pass it to the
			// picker.
			_user_data_path = PageManager.Instance.userDataDir;
			
			_coroutine_manager = new CoroutineManager(this);

			// If all three pieces are already stored, the page starts in state_transitioning_in,
			// which hides the name field until the skin callback below moves it to default.
			// Otherwise the hint popup shows first.
			if (PersonalizationData.Instance.IsNameSet () && 
			    PersonalizationData.Instance.IsNameAudioSet () && 
			    PersonalizationData.Instance.IsUserImageSet () == true) {
				// Set to display transition in Update
				_page_state = state.state_transitioning_in;
			} else {
				_page_state = state.state_hint;
			}

			// The skin arrives asynchronously. Its text-field font scales with screen width using
			// integer division, e.g. 2048 / 45 = 45.
			AUAssetLoader.LoadResources (_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "Personalization1GUISkin", ((Object val) => { 
				_customSkin = (GUISkin)val;
					_customSkin.textField.fontSize = Screen.width / 45;
				// Set from transition in Update
				if (_page_state == state.state_transitioning_in) {
					_page_state = state.state_default;
				}
			}));

			_recordPanel = GameObject.Find ("_01_Record Panel").GetComponent<AULayer>();
			_recordOffPos = _recordPanel.position.y;
			_picturePanel = GameObject.Find ("Picture Panel").GetComponent<AULayer>();
			_baseLayer = GameObject.Find ("Base Layer").GetComponent<AULayer>();
			_popupAllFields = GameObject.Find ("popup_all_fields").GetComponent<AULayer>();
			_popupAllFieldsHint = GameObject.Find ("popup_hint_allfields").GetComponent<AULayer>();
			_popupOverwriteAudio = GameObject.Find ("popup_overwrite_audio").GetComponent<AULayer>();

			_arrow1 = GameObject.Find ("Arrow1").GetComponent<ToggleRotateButton>();
			_arrow2 = GameObject.Find ("Arrow2").GetComponent<ToggleRotateButton>();
			
			button_record = GameObject.Find ("Button Record").GetComponent<AUToggleButton>();
			button_play = GameObject.Find ("Button Play").GetComponent<AUToggleButton>();
		
			button_camera = GameObject.Find ("Camera Button").GetComponent<AUButton>();
			button_share = GameObject.Find ("Share Button").GetComponent<AUButton>();
			button_done = GameObject.Find ("Done Button").GetComponent<AUButton>();
			
			_fieldsOkButton = GameObject.Find ("Fields OK Button").GetComponent<AUButton>();
			_photoYesButton = GameObject.Find ("Yes Button").GetComponent<AUButton>();
			_photoNoButton = GameObject.Find ("No Button").GetComponent<AUButton>();
			
			_clippingLayer2 = GameObject.Find ("ClipLayer2").GetComponent<AUClippingLayer>();
			_maskBG = GameObject.Find ("Mask BG").GetComponent<AULayer>();
			_maskLayer = GameObject.Find ("Photo Mask").GetComponent<AULayer>();
			_photoLayer = GameObject.Find ("Photo Layer").GetComponent<AULayer>();
			
			// Fixed crop box: x 500, y 268, 364 wide, 398 high.
			_maskBox = new Rect(500, 268, 364, 398);

			_photoSprite = GameObject.Find ("Photo Layer").GetComponent<AUSprite>();
			
			_userImageSprite = GameObject.Find ("User Image").GetComponent<AUSprite>();
			
			_userImageSpriteHolder = GameObject.Find ("Empty Pic Frame").GetComponent<AUSprite>();
			// The stored thumbnail is loaded only when its file exists on disk.
			if (File.Exists (PersonalizationData.Instance.UserImageFilepath)) {
				StartCoroutine(loadImageToSprite(_userImageSprite, PersonalizationData.Instance.UserImageFilepath));
			}
			
			// Each animation writes its interpolated value straight into the panel position
			// through this target callback.
			_recordPanelAnim.AddTarget (((Vector2 val) => { _recordPanel.position = val;}));
			_recordPanelAnim.duration = _duration;
			_picturePanelAnim.AddTarget (((Vector2 val) => { _picturePanel.position = val;}));
			_picturePanelAnim.duration = _duration;
			
			_audio_layer = (Personalization1_AudioLayer)GameObject.Find("Audio Layer").GetComponent(typeof(Personalization1_AudioLayer));
			
			// The two world corners are converted to screen points, and the field's width and
			// height are their differences.
			Vector3 rect_start_pos = Camera.mainCamera.WorldToScreenPoint(new Vector3(682, 240, 0));
			Vector2 rect_end_pos = Camera.mainCamera.WorldToScreenPoint(new Vector3(925, 295, 0));
			
			_enter_name_rect.x = rect_start_pos.x;
			_enter_name_rect.y = rect_start_pos.y;
			_enter_name_rect.width = rect_end_pos.x - rect_start_pos.x;
			_enter_name_rect.height = rect_end_pos.y - rect_start_pos.y;
			
			// Created once; each open call deletes and recreates the native picker inside it.
			_ImagePicker			 = new AUImagePicker();
			
			_child_name = PersonalizationData.Instance.ChildName;
			
			_temp_child_name = _child_name;
		
			_hintFadeOutAnim = new AUBasicAnim<float>();
			_hintFadeOutAnim.duration = 1.0f;
			_hintFadeOutAnim.fromValue = 1.0f;
			_hintFadeOutAnim.toValue = 0.0f;
			_hintFadeOutAnim.AddTarget ((float val) => { _popupAllFieldsHint.opacity = val;});
		}
		
		// Update is called once per frame
		void Update () {
			// Opacities are reapplied every frame from the state, so setting _page_state is enough
			// to change what shows. The popup and hint cases only touch their popup and the base
			// layer, and leave the others as they were.
			switch (_page_state) {
				case state.state_default: {
					_baseLayer.opacity = 1;
					_maskBG.opacity = 0;
					_photoLayer.opacity = 0;
					_maskLayer.opacity = 0;
					_photoYesButton.GetComponent<AULayer>().opacity = 0;
					_photoNoButton.GetComponent<AULayer>().opacity = 0;
					_popupAllFields.opacity = 0;
					_popupAllFieldsHint.opacity = 0;
					break;
				}
				case state.state_transitioning_in: {
					_baseLayer.opacity = 1;
					_maskBG.opacity = 0;
					_photoLayer.opacity = 0;
					_maskLayer.opacity = 0;
					_photoYesButton.GetComponent<AULayer>().opacity = 0;
					_photoNoButton.GetComponent<AULayer>().opacity = 0;
					_popupAllFields.opacity = 0;
					_popupAllFieldsHint.opacity = 0;
					break;
				}
				case state.state_transitioning_out: {
					_baseLayer.opacity = 1;
					_maskBG.opacity = 0;
					_photoLayer.opacity = 0;
					_maskLayer.opacity = 0;
					_photoYesButton.GetComponent<AULayer>().opacity = 0;
					_photoNoButton.GetComponent<AULayer>().opacity = 0;
					_popupAllFields.opacity = 0;
					_popupAllFieldsHint.opacity = 0;
					break;
				}
				case state.state_share_image: {
					_baseLayer.opacity = 1;
					_maskBG.opacity = 0;
					_photoLayer.opacity = 0;
					_maskLayer.opacity = 0;
					_photoYesButton.GetComponent<AULayer>().opacity = 0;
					_photoNoButton.GetComponent<AULayer>().opacity = 0;
					break;
				}
				case state.state_capture_image: {
					_baseLayer.opacity = 1;
					_maskBG.opacity = 0;
					_photoLayer.opacity = 0;
					_maskLayer.opacity = 0;
					_photoYesButton.GetComponent<AULayer>().opacity = 0;
					_photoNoButton.GetComponent<AULayer>().opacity = 0;
					break;
				}
				case state.state_edit_image: {
					_baseLayer.opacity = 1;
					_photoLayer.opacity = 1;
					_maskLayer.opacity = 1;
					_maskBG.opacity = 1;
					_photoYesButton.GetComponent<AULayer>().opacity = 1;
					_photoNoButton.GetComponent<AULayer>().opacity = 1;
					break;
				}
				case state.state_popup: {
					_popupAllFields.opacity = 1;
					_baseLayer.opacity = 0;
					break;
				}
				case state.state_hint:
				{
					_popupAllFieldsHint.opacity = 1;
					_baseLayer.opacity = 0;
					break;
				}
			}
			
			// The animations are advanced from here every frame while they play.
			if (_recordPanelAnim.isPlaying) {
				_recordPanelAnim.Update();
			}
			
			if (_picturePanelAnim.isPlaying) {
			  _picturePanelAnim.Update();
			}
			
			if (_hintFadeOutAnim.isPlaying) {
				_hintFadeOutAnim.Update ();
			}
		}
		
		void OnGUI() {
			GUI.skin = _customSkin;
			
			// The name field, limited to 15 characters, is drawn only outside the edit, popup,
			// transition-in and hint states.
			if(_page_state != state.state_edit_image && 
			   _page_state != state.state_popup && 
			   _page_state != state.state_transitioning_in && 
			   _page_state != state.state_hint) {
				_child_name = GUI.TextField(_enter_name_rect, _child_name, 15);
				
				// An empty array makes TrimStart remove leading whitespace. Next, every character
				// other than a letter or space is dropped, and a trailing run of spaces collapses
				// to one, e.g. "Ann-3   " becomes "Ann ".
				_child_name = _child_name.TrimStart (new char[]{});
				_child_name = Regex.Replace(_child_name, @"[^a-zA-Z ]", string.Empty);
				_child_name = Regex.Replace(_child_name, @"^\s+|\s+$", " ");
			}
			
			// Opening the on-screen keyboard ends a recording in progress, which is stopped and
			// saved.
			if (TouchScreenKeyboard.visible && (_audio_layer.State == Personalization1_AudioLayer.state.state_recording)) {
				Debug.Log ("In the middle of Audio record, stop/saving");
				_audio_layer.State = Personalization1_AudioLayer.state.state_enabled;
				_audio_layer.stopRecording();
			}
		}
		
		/// <summary>
		/// Keeps at most one panel open: opening one arrow's panel also clears the other arrow and
		/// slides its panel back. Every slide starts from the panel's current position, so
		/// reversing partway through continues smoothly. Example: the record panel opens to
		/// _recordOffPos - 88.
		/// </summary>
		public void OnRotateButtonToggled(ToggleRotateButton button) {
			if (_audio_layer.State == Personalization1_AudioLayer.state.state_recording) {
				Debug.Log ("In the middle of Audio record, stop/saving");
				_audio_layer.State = Personalization1_AudioLayer.state.state_enabled;
				_audio_layer.stopRecording();
			}
			
			if (button == _arrow1) {
				if (_arrow1.isOn) {
					_recordPanelAnim.fromValue = _recordPanel.position;
					_recordPanelAnim.toValue = new Vector2(_recordPanel.position.x, _recordOffPos - _panelSize);
					_recordPanelAnim.Play(true);
					
					if (_arrow2.isOn) {
						_arrow2.isOn = false;
						_picturePanelAnim.fromValue = _picturePanel.position;
						_picturePanelAnim.toValue = new Vector2(_picturePanel.position.x, _pictureOffPos);
						_picturePanelAnim.Play(true);
					}
				} else {
					_recordPanelAnim.fromValue = _recordPanel.position;
					_recordPanelAnim.toValue = new Vector2(_recordPanel.position.x, _recordOffPos);
					_recordPanelAnim.Play(true);
				}
			} else if (button == _arrow2) {
				if (_arrow2.isOn) {
					_picturePanelAnim.fromValue = _picturePanel.position;
					_picturePanelAnim.toValue = new Vector2(_picturePanel.position.x, _pictureOffPos - _panelSize);
					_picturePanelAnim.Play(true);
					
					if (_arrow1.isOn) {
						_arrow1.isOn = false;
						_recordPanelAnim.fromValue = _recordPanel.position;
						_recordPanelAnim.toValue = new Vector2(_recordPanel.position.x, _recordOffPos);
						_recordPanelAnim.Play(true);
					}
				} else {
					_picturePanelAnim.fromValue = _picturePanel.position;
					_picturePanelAnim.toValue = new Vector2(_picturePanel.position.x, _pictureOffPos);
					_picturePanelAnim.Play(true);
				}
			}
		}
		#region AUButtonListener implementation
		
		public void OnButtonDown(AUButton button) {
			Debug.Log("Button Down: " + button.name);
		}

		/// <summary>
		/// All input is ignored while the page transitions out; otherwise an active recording is
		/// stopped first.
		/// </summary>
		public void OnButtonUp(AUButton button) {
			Debug.Log("Button Up: " + button.name);
			if (_page_state == state.state_transitioning_out) {
				Debug.Log ("In the middle of transition, returning..");
				return;
			}
			
			if (_audio_layer.State == Personalization1_AudioLayer.state.state_recording) {
				Debug.Log ("In the middle of Audio record, stop/saving");
				_audio_layer.State = Personalization1_AudioLayer.state.state_enabled;
				_audio_layer.stopRecording();
			}
			
			// The camera button sets the capture state before opening the picker; the share button
			// opens the gallery first and then sets the share state.
			if (button == button_camera)	{
				if(_showingCamera == true)	{
					return;
				}
				
				Debug.Log ("Testing camera: Starting camera");
				Debug.Log ("SystemInfo.operatingSystem: " + SystemInfo.operatingSystem);
				_page_state = state.state_capture_image;
				_showingCamera = true;
				OpenCamera();
			} else if (button == button_share) {
				if(_showingCamera == true)	{
					return;
				}

				_showingCamera = true;
				OpenGallery();
				_page_state = state.state_share_image;
			} else if (button == button_done) {
				// Done is ignored while a picker result is still pending.
				if(_page_state == state.state_share_image || _page_state == state.state_capture_image) {				
					return;
				}
				
				Debug.Log ("Saving Name: " + _child_name);
				// The name is saved and the audio effect applied before the completeness check, so
				// partial data is kept even when the popup appears.
				PersonalizationData.Instance.SaveChildName(_child_name);
				
				_audio_layer.ApplyAudioEffect();
				
				_page_state = state.state_transitioning_out;
				
				// With all three pieces stored, the target scene depends on whether the book was
				// opened to start reading; otherwise the fields popup shows.
				if (PersonalizationData.Instance.IsNameSet () &&
				    PersonalizationData.Instance.IsNameAudioSet () && 
				    PersonalizationData.Instance.IsUserImageSet () == true) {
					if (PageManager.Instance.IsStartBookIntent) {
						BornScene.ChangeScene("BrimeNiaPage01");
					}
					else {
						BornScene.ChangeScene("BrimeNiaPage00_Cover");
					}
				} else {
					_page_state = state.state_popup;
				}
			} else if (button == _photoYesButton) {
				_page_state = state.state_default;
				
				Component[] test = Camera.main.GetComponentsInChildren(typeof(MonoBehaviour));
				foreach (Component c in test) {
					if (c is PersonalizationSaveImage) {
						PersonalizationSaveImage savetest = (PersonalizationSaveImage) c;
						savetest.SaveImageListener = this;
						savetest.OnSave(_maskBox, _maskLayer, _maskLayer.GetComponent<AUSprite>().imageName);
		    		}
				}
			} else if (button == _photoNoButton) {
				if(_showingCamera == true)	{
					return;
				}
				
				_showingCamera = true;
				if(_currentPhotoSource == PhotoSource.PhotoSourceCamera) {
					_page_state = state.state_capture_image;
					OpenCamera();
				} else if(_currentPhotoSource == PhotoSource.PhotoSourceAlbum) {
					_page_state = state.state_share_image;
					OpenGallery();
				}
			} else if (button == _fieldsOkButton) {
				_page_state = state.state_default;
			} else if (button.name == "close hint button") {
				_page_state = state.state_default;
			}
			else if (button.name == "Fields Later Button") {

				BornScene.ChangeScene("BrimeNiaPage00_Cover");
			}
		}
		#endregion
		
		/// <summary>
		/// Recreates the picker for front-camera image capture, storing the result under the user
		/// data folder, and records the camera as the source.
		/// </summary>
		public void OpenCamera() {
			_ImagePicker.DeleteImagePicker();
			_ImagePicker.CreateImagePicker("Scene");
			_ImagePicker.SetMediaType(AUImagePicker.ImagePickerMediaType.MediaTypeImage);
			_ImagePicker.SetPickerType(AUImagePicker.ImagePickerType.ImagePickerTypeCameraFront);
			_ImagePicker.ShowImagePicker(_user_data_path, _image_folder);
			
			_currentPhotoSource = PhotoSource.PhotoSourceCamera;
		}
		
		/// <summary>
		/// Same as OpenCamera, but it opens the camera roll and records the album as the source.
		/// </summary>
		public void OpenGallery() {	
			_ImagePicker.DeleteImagePicker();
			_ImagePicker.CreateImagePicker("Scene");
			_ImagePicker.SetMediaType(AUImagePicker.ImagePickerMediaType.MediaTypeImage);
			_ImagePicker.SetPickerType(AUImagePicker.ImagePickerType.ImagePickerTypeCameraRoll);
			_ImagePicker.ShowImagePicker(_user_data_path, _image_folder);
			
			_currentPhotoSource = PhotoSource.PhotoSourceAlbum;
		}
		
		/// <summary>
		/// A message containing "Cancelled" returns to the default state. Any other message enters
		/// edit mode, and Update is called at once so the edit layers show before the image has
		/// loaded.
		/// </summary>
		public IEnumerator ImagePickerDidFinishPicking (string msg) {
			Debug.Log ("Image picker finished capturing image with msg: \n" + msg);
			
			_showingCamera = false;
			
			if(msg.Contains("Cancelled")) {
				_page_state = state.state_default;
				yield return null;
			} else	{
				_page_state = state.state_edit_image;
				Update ();
				
				_photoSprite.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
				string path = _ImagePicker.GetImagePath();
				
				WWW www = new WWW("file://" + path);

				yield return www;

				// A load error is only logged; the code still goes on to load the data into the
				// texture.
				if(www.error != null)	{
					Debug.LogError ("Found error with loading iamge " + www.error);
				}

				Texture2D scale_tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
				www.LoadImageIntoTexture(scale_tex);

				www.Dispose();
				www = null;
				Resources.UnloadUnusedAssets();

				// Only images larger than 1024 on either side are shrunk to fit 1024 with the
				// aspect ratio kept, e.g. 3000x2000 gives scales 0.341 and 0.512, so the smaller
				// one gives 1024x682.
				float scale_x = 1024.0f / scale_tex.width;
				float scale_y = 1024.0f / scale_tex.height;

				float scale = (scale_x < scale_y) ? scale_x : scale_y;

				if (scale_tex.width > 1024 || scale_tex.height > 1024) {
					AUTextureScaleHelper.Bilinear(scale_tex, (int)(scale_tex.width * scale), (int)(scale_tex.height * scale));
				}

				_photoSprite.texture = scale_tex;

				// Each new photo starts at the same position, unscaled and unrotated, before the
				// user adjusts it under the mask.
				_photoLayer.position = new Vector2(725, 428);
				_photoLayer.scale = new Vector2(1, 1);
				_photoLayer.rotation = 0.0f;
			}
		}
		
		#region Image Save Listener
		
		/// <summary>
		/// Hands the recorded name audio from the audio layer to the caller.
		/// </summary>
		public string GetNameAudio() {
			return _audio_layer.NameAudio;
		}
		
		#endregion
		
		#region PersonalizationSaveImageListener implementation
		
		public IEnumerator loadImageToSprite(AUSprite sprite, string path) {
			WWW w_variable = new WWW(new System.Uri(path).AbsoluteUri);	

			yield return w_variable;
			
			Debug.Log("loading path: " + path);
			
			if (w_variable.error == null) {
				Debug.Log("Loading image succesful for: " + path);
				
				AULayer spriteLayer = sprite.GetComponent<AULayer>();
				if (_clippingLayer2.HasLayer(spriteLayer)) {
					_clippingLayer2.RemoveLayer(spriteLayer);
				}
				
				if(sprite.texture != null) {
					Destroy(sprite.texture);
				}
				
				// Scales the thumbnail to 56 units wide, e.g. a texture 364 wide gives 56 / 364 ≈
				// 0.154.
				float scale = 56 / (float)w_variable.texture.width;
				
				sprite.texture = w_variable.texture;
				sprite.GetComponent<Transform>().transform.localScale = new Vector3(scale, scale, scale);
				
				_clippingLayer2.AddLayer(spriteLayer);
			} else {
				
				Debug.Log ("Error: " + w_variable.error);
			}
		}
		
		/// <summary>
		/// Reloads the thumbnail from the saved file and hides the empty-frame placeholder.
		/// </summary>
		public void OnSaveFinished(string filepath) {
			Debug.Log ("Saving file: " + filepath + " finished");
			
			StartCoroutine(loadImageToSprite(_userImageSprite, filepath));
			
			_userImageSpriteHolder.GetComponent<AULayer>().opacity = 0;
		}
		#endregion
		
		#region AUTouchListener implementation
		/// <summary>
		/// Tapping the name layer or the picture layer flips the matching arrow and runs the same
		/// slide logic as the arrow itself. The touch is always reported as handled.
		/// </summary>
		public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
			if(layer.name == "Name Layer") {
				_arrow1.isOn = !_arrow1.isOn;
				OnRotateButtonToggled(_arrow1);
			} else if (layer.name == "Take Picture") {
				_arrow2.isOn = !_arrow2.isOn;
				OnRotateButtonToggled(_arrow2);
			}
			
			return true;
		}

		public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
			return true;
		}

		public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
			return true;
		}

		public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {
			
		}
		#endregion
		
		public void update_child_name() {
		}
  }
} // namespace
