/*
 * Shows a scrapbook page with two editable captions and two photo frames, storing both under the
 * Pg17 folder of the user data directory. Awake builds the paths and reads saved captions, OnGUI
 * draws them as rotated text fields, and OnDestroy or the back button writes them out. A tap on an
 * empty frame opens the front camera picker. The result comes back through
 * ImagePickerDidFinishPicking, is shrunk to fit the frame, saved as PNG and reloaded by loadPhoto1
 * or loadPhoto2. Holding a filled frame raises a popup to retake, dismiss or delete its photo, and
 * _photoLayer carries the targeted frame between these steps.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Timers;

namespace Calmenia.BookEngine.Born
{
		public class BrimeNiaPage17: MonoBehaviour , AUButtonListener
		{
				private GUISkin _customSkin;

				private string _fileName1;
				private string _fileName2;
				private string _photoName1;
				private string _photoName2;
				private string _user_data_path;
				private string _image_folder;

				/// <summary>
				/// Default captions, replaced in Awake by the first line of any saved text file.
				/// </summary>
				private string _text1 = "Mine and my father's hands.";
				private string _text2 = "Mine and my mother's hands.";
				private AULayer _photoLayer;
				private AULayer _popupLayer;
				private float _photoWidth;
				private float _photoHeight;
				/// <summary>
				/// Set by the load coroutines to match whether the photo file exists. A frame with
				/// a photo ignores a short tap and needs the hold popup instead.
				/// </summary>
				private bool _hasPhoto1;
				private bool _hasPhoto2;
				/// <summary>
				/// True from the moment the picker is shown until ImagePickerDidFinishPicking runs;
				/// all button handling is skipped in between.
				/// </summary>
				private bool _disableButton;
				private bool _keyboardPresent;
				private CoroutineManager _coroutine_manager;

				AUImagePicker _imagePicker = new AUImagePicker ();


				void Awake(){
						_coroutine_manager = new CoroutineManager (this);
						_fileName1 = PageManager.Instance.userDataDir + "/Pg17/text1.txt";
						_fileName2 = PageManager.Instance.userDataDir + "/Pg17/text2.txt";
						_user_data_path = PageManager.Instance.userDataDir;
						_image_folder = "Pg17/";
						_photoName1 = _user_data_path + "/" + _image_folder + "photo1.png";
						_photoName2 = _user_data_path + "/" + _image_folder + "photo2.png";

						if (!Directory.Exists (PageManager.Instance.userDataDir + "/Pg17/"))
								Directory.CreateDirectory (PageManager.Instance.userDataDir + "/Pg17/");

						// Only the first line is read back, matching the single line each save
						// writes.
						if (File.Exists (_fileName1)) {
								StreamReader sr = File.OpenText (_fileName1);
								_text1 = sr.ReadLine ();
								sr.Close ();
						}

						if (File.Exists (_fileName2)) {
								StreamReader sr = File.OpenText (_fileName2);
								_text2 = sr.ReadLine ();
								sr.Close ();
						}

						_popupLayer = GameObject.Find ("_4_popup_layer").GetComponent<AULayer> ();
						// The first frame's size is used as the fit box for both photos.
						_photoWidth = GameObject.Find ("_2_photo1").GetComponent<AULayer> ().size.x;
						_photoHeight = GameObject.Find ("_2_photo1").GetComponent<AULayer> ().size.y;


				}

				void Start(){
						AUAssetLoader.LoadResources (_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "scrapbook_skin", delegate(UnityEngine.Object val) {
								_customSkin = (UnityEngine.GUISkin)val;
								// Font size scales with screen width by integer division, e.g.
								// 1024 / 55 = 18.
								_customSkin.textField.fontSize = Screen.width / 55;
						});
						
						_imagePicker = new AUImagePicker ();

						// The popup starts hidden. Its opacity is also what OnGUI checks to
						// disable the caption fields.
						_popupLayer.opacity = 0;
                        
						StartCoroutine (loadPhoto1 ());
						StartCoroutine (loadPhoto2 ());
                        _keyboardPresent = false;
				}

				void OnGUI(){
						if (_customSkin != null) {
								GUI.skin = _customSkin;
						}
						// While the popup shows, both text fields are drawn disabled; GUI.enabled
						// is set back to true after them.
						if (_popupLayer.opacity > 0)
								GUI.enabled = false;

						// Each field's world-space corners are converted to screen points, and the
						// field is rotated about the midpoint of that box: 1.3 degrees for the
						// first and -4.8 for the second. Input is capped at 30 characters.
						Vector3 _tmp_pos1 = Camera.mainCamera.WorldToScreenPoint (new Vector3 (210, 500, 0));
						Vector2 _tmp_pos2 = Camera.mainCamera.WorldToScreenPoint (new Vector3 (610, 540, 0));
						GUIUtility.RotateAroundPivot (1.3f, new Vector2 (_tmp_pos1.x + (_tmp_pos2.x - _tmp_pos1.x) / 2, _tmp_pos1.y + (_tmp_pos2.y - _tmp_pos1.y) / 2));
						_text1 = GUI.TextField (new Rect (_tmp_pos1.x, _tmp_pos1.y, _tmp_pos2.x - _tmp_pos1.x, _tmp_pos2.y - _tmp_pos1.y), _text1, 30);

						_tmp_pos1 = Camera.mainCamera.WorldToScreenPoint (new Vector3 (665, 660, 0));
						_tmp_pos2 = Camera.mainCamera.WorldToScreenPoint (new Vector3 (1065, 700, 0));
						GUIUtility.RotateAroundPivot (-4.8f, new Vector2 (_tmp_pos1.x + (_tmp_pos2.x - _tmp_pos1.x) / 2, _tmp_pos1.y + (_tmp_pos2.y - _tmp_pos1.y) / 2));
						_text2 = GUI.TextField (new Rect (_tmp_pos1.x, _tmp_pos1.y, _tmp_pos2.x - _tmp_pos1.x, _tmp_pos2.y - _tmp_pos1.y), _text2, 30);

						GUI.enabled = true;

                        // Recorded on every GUI pass so the button handlers can ignore taps while
                        // the on-screen keyboard is open.
                        if (TouchScreenKeyboard.visible)
                        {
                            _keyboardPresent = true;
                        }
                        else
                        {
                            _keyboardPresent = false;
                        }

				}

				void OnDestroy(){
						// Both caption files are overwritten on every teardown, so edits persist
						// even without the back button.
						StreamWriter sw = File.CreateText (_fileName1);
						sw.WriteLine (_text1);
						sw.Close ();
						sw = File.CreateText (_fileName2);
						sw.WriteLine (_text2);
						sw.Close ();
				}

				public void OnButtonDown (AUButton button){

						if (_disableButton)
								return;

						if (_keyboardPresent)
							return;

						if (button.name == "_3_frame1") {
								_photoLayer = GameObject.Find ("_2_photo1").GetComponent<AULayer> ();
								// Holding a frame that already has a photo for 3 seconds raises
								// the popup. Releasing earlier cancels the invoke in OnButtonUp.
								// Invoke calls back on Unity's main thread, which sets the popup
								// opacity.
								if (_hasPhoto1 && !IsInvoking ("displayPopup")) {
										Invoke ("displayPopup", 3);
								}
						}
						if (button.name == "_3_frame2") {
								_photoLayer = GameObject.Find ("_2_photo2").GetComponent<AULayer> ();
								if (_hasPhoto2 && !IsInvoking ("displayPopup")) {
										Invoke ("displayPopup", 3);
								}
						}
				}

				public void OnButtonUp (AUButton button){

						// Cancelled before the early returns, so a pending hold never outlives the
						// release, even while buttons are disabled.
						CancelInvoke ("displayPopup");

						if (_disableButton)
								return;

						if (_keyboardPresent)
							return;

						// Both captions are saved before leaving for the Scrapbook scene.
						if (button.name == "_2_back_btn") {
								StreamWriter sw = File.CreateText (_fileName1);
								sw.WriteLine (_text1);
								sw.Close ();

								sw = File.CreateText (_fileName2);
								sw.WriteLine (_text2);
								sw.Close ();

								
								BornScene.ChangeScene ("Scrapbook");
						} else if (button.name == "_3_frame1") {
								_photoLayer = GameObject.Find ("_2_photo1").GetComponent<AULayer> ();
								// A short tap opens the picker only on an empty frame; filled
								// frames go through the hold popup.
								if (!_hasPhoto1)
										startEditPhoto ();
						} else if (button.name == "_3_frame2") {
								_photoLayer = GameObject.Find ("_2_photo2").GetComponent<AULayer> ();
								if (!_hasPhoto2)
										startEditPhoto ();
						} else if (button.name == "_9_popup_yes_Btn") {
								// Retakes the photo for the frame chosen when the hold began,
								// since _photoLayer was set in OnButtonDown.
								startEditPhoto ();
								_popupLayer.opacity = 0;
						} else if (button.name == "_10_popup_no_Btn") {
								_photoLayer = null;
								_popupLayer.opacity = 0;
						} else if (button.name == "_11_popup_trash_Btn") {
								// Deleting the file and reloading leaves the frame empty (photo1)
								// or showing the placeholder (photo2), and clears the photo flag,
								// so a later tap opens the picker again.
								if (_photoLayer.name == "_2_photo1") {
										File.Delete (_photoName1);
										StartCoroutine (loadPhoto1 ());
										_popupLayer.opacity = 0;	
								} else if (_photoLayer.name == "_2_photo2") {
										File.Delete (_photoName2);
										StartCoroutine (loadPhoto2 ());
										_popupLayer.opacity = 0;
								}
						}

				}

				void displayPopup(){
						_popupLayer.opacity = 1;
				}

				/// <summary>
				/// Recreates the picker on each use. If a camera is available, buttons are locked
				/// and the front camera picker is shown, saving into the Pg17 folder. Otherwise
				/// only an error is logged and buttons stay enabled.
				/// </summary>
				void startEditPhoto(){
						_imagePicker.DeleteImagePicker ();
						_imagePicker.CreateImagePicker ("Scene");
						bool can_use_cam = _imagePicker.CanUseCamera ();
						if (can_use_cam) {
								_disableButton = true;
								_imagePicker.SetMediaType (AUImagePicker.ImagePickerMediaType.MediaTypeImage);
								_imagePicker.SetPickerType (AUImagePicker.ImagePickerType.ImagePickerTypeCameraFront);
								_imagePicker.ShowImagePicker (_user_data_path, _image_folder);
						} else {
								Debug.LogError ("No camera feature found. Please check your device or enable camera feature!");
						}
				}

				/// <summary>
				/// Unlocks the buttons for any message, but only the two finish messages load and
				/// process an image.
				/// </summary>
				public IEnumerator ImagePickerDidFinishPicking (string msg)
				{
						_disableButton = false;
						if (msg.Equals ("FinishPickingFront") || msg.Equals ("FinishPickingRear")) {
								string path = _imagePicker.GetImagePath ();
								
								// The picked file is read through a file URI and its texture
								// copied, so the loader can be disposed and unused assets released
								// before scaling.
								WWW www = new WWW (new System.Uri (path).AbsoluteUri);
								yield return www;
								Texture2D scale_tex = (Texture2D)Instantiate (www.texture);
								www.Dispose ();
								www = null;
								Resources.UnloadUnusedAssets ();
								
								// The smaller ratio keeps the aspect ratio and fits the frame: for
								// a 400x300 frame and a 1600x900 image, scale_x is 0.25 and
								// scale_y about 0.33, so the image becomes 400x225.
								float scale_x = _photoWidth / scale_tex.width;
								float scale_y = _photoHeight / scale_tex.height;
								float scale = scale_x < scale_y ? scale_x : scale_y;
								AUTextureScaleHelper.Bilinear (scale_tex, (int)(scale_tex.width * scale), (int)(scale_tex.height * scale));
								byte[] bytes = scale_tex.EncodeToPNG ();
								Destroy (scale_tex);

								// _photoLayer must still name the target frame here; the PNG
								// replaces that frame's file and is then reloaded.
								if (_photoLayer.name == "_2_photo1") {
										File.WriteAllBytes (_photoName1, bytes);
										StartCoroutine (loadPhoto1 ());
								} else if (_photoLayer.name == "_2_photo2") {
										File.WriteAllBytes (_photoName2, bytes);
										StartCoroutine (loadPhoto2 ());
								}
						}
				}

				/// <summary>
				/// Clears the target frame, then either empties the sprite or loads the saved PNG.
				/// The flag is set before the load finishes, and the old texture is destroyed
				/// before it is replaced.
				/// </summary>
				IEnumerator loadPhoto1(){
						_photoLayer = null;

						AUSprite photoSprite = GameObject.Find ("_2_photo1").GetComponent<AUSprite> ();
						if (!File.Exists (_photoName1)) {
								photoSprite.texture = null;
								_hasPhoto1 = false;
								yield break;
						}
						_hasPhoto1 = true;
						WWW www = new WWW (new System.Uri (_photoName1).AbsoluteUri);
						yield return www;
						if (photoSprite.texture != null) {
								Destroy (photoSprite.texture);
						}
						photoSprite.texture = www.texture;
				}

				IEnumerator loadPhoto2(){
						_photoLayer = null;

						AUSprite photoSprite = GameObject.Find ("_2_photo2").GetComponent<AUSprite> ();
						// Unlike photo1, a missing second photo shows the pg15_dummy resource,
						// which is loaded asynchronously.
						if (!File.Exists (_photoName2)) {
								AUAssetLoader.LoadResources (_coroutine_manager, PageManager.Instance.ResourceAssetBundleURL, 1, "pg15_dummy", delegate(UnityEngine.Object val) {
										photoSprite.texture = val as Texture2D;
								});
								_hasPhoto2 = false;
								yield break;
						}
						_hasPhoto2 = true;
						WWW www = new WWW (new System.Uri (_photoName2).AbsoluteUri);
						yield return www;
						if (photoSprite.texture != null) {
								Destroy (photoSprite.texture);
						}
						photoSprite.texture = www.texture;
				}
        
		}


}
