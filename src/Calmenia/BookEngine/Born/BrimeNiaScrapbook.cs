/*
 * Runs a scrapbook page with one photo frame and six video frames, each video frame paired with a
 * name field that the user can type into. Awake builds the per-slot file paths under the user data
 * folder and finds the scene objects, and Start loads the saved photo, the thumbnails and the
 * child's name letters. A short tap on an empty frame opens the front camera picker. A tap on a
 * filled video frame plays the video full screen, and a three-second hold raises a popup to retake
 * or delete. ImagePickerDidFinishPicking saves the captured photo, or moves the video into place
 * and renders a thumbnail for it. _disableButton blocks frame input from the start of a capture or
 * playback until a load coroutine, the completion handler or a cancel clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
    /// <summary>
    /// Scene component that receives button events and video completion callbacks and draws the
    /// name fields and video controls with immediate-mode GUI.
    /// </summary>
    public class BrimeNiaScrapbook : MonoBehaviour , AUButtonListener, AUVideoSpriteListener
    {
        /// <summary>
        /// Playback state of the full-screen video, read by OnGUI to decide which control buttons
        /// to draw.
        /// </summary>
        enum Video_state
        {
            stop,
            playing,
            pause
        };

        
        private GUISkin _customSkin = null;
        private string[] _thumbnailFileName;
        private string[] _videoFileName;
        private string[] _textFileName;
        /// <summary>
        /// Per-slot names shown in the text fields, each limited to 15 characters by OnGUI and
        /// saved as the first line of the matching text file.
        /// </summary>
        private string[] _text;
        /// <summary>
        /// Per-slot flag, set by loadThumbnail from whether the thumbnail file exists and not from
        /// the video file.
        /// </summary>
        private bool[] _hasVideo;
        private string _photoName;
        private bool _hasPhoto;
        private string _user_data_path;
        private string _image_folder;
        private AUSprite _photoSprite;
        private AUVideoSprite _videoSprite;
        private AULayer _popupLayer;
        private AULayer _popupVideo;
        private AULayer _popupPhoto;
        private float _photoWidth;
        private float _photoHeight;

        private AUButton pictureFrame;
        private AUButton Video0;
        private AUButton Video1;
        private AUButton Video2;
        private AUButton Video3;
        private AUButton Video4;
        private AUButton Video5;
        /// <summary>
        /// Selected frame: -1 means the photo frame and 0 to 5 mean the video slots, matching the
        /// order of the frame buttons.
        /// </summary>
        private int _currentVideo;
        private Video_state _current_video_state;
        private Timer _timer;
        /// <summary>
        /// Written on the timer's thread and read by Update: 0 means no request, 1 the photo popup
        /// and 2 the video popup.
        /// </summary>
        private volatile int _pendingPopup;
        private AUVideoSprite _thumbnailVideoSprite;
        private AUImagePicker _imagePicker= new AUImagePicker();
        private Camera _thumbnailCamera;
        private RenderTexture _thumbnailRenderTexture;
        /// <summary>
        /// Thumbnail sprites in slot order, so index 0 is the thumbnail under the first frame
        /// button.
        /// </summary>
        private GameObject[] _thumbnails_go;
        private AULayer _nameLayer;
        private List<GameObject> _name_go = new List<GameObject>();
        /// <summary>
        /// True while a capture, a playback or a thumbnail build is in progress; OnButtonDown and
        /// most of OnButtonUp return early while it is set.
        /// </summary>
        private bool _disableButton;
        private CoroutineManager _coroutineManager;

        public void Awake()
        {
            // All per-slot arrays hold six entries, one for each video frame; index i of each
            // array refers to the same slot.
            _thumbnailFileName = new string[6];
            _videoFileName = new string[6];
            _textFileName = new string[6];
            _text = new string[6];
            _hasVideo = new bool[6];
            _thumbnails_go = new GameObject[6];
            _coroutineManager = new CoroutineManager(this);

            _thumbnails_go[0] = GameObject.Find("_20_thumbnail1");
            _thumbnails_go[1] = GameObject.Find("_18_thumbnail2");
            _thumbnails_go[2] = GameObject.Find("_16_thumbnail3");
            _thumbnails_go[3] = GameObject.Find("_14_thumbnail4");
            _thumbnails_go[4] = GameObject.Find("_12_thumbnail5");
            _thumbnails_go[5] = GameObject.Find("_10_thumbnail6");
			
            for(int i=0; i<6; i++)
            {
                // Each slot i gets textN.txt, thumbnailN.png and videoN.m4v with N = i, for
                // example slot 2 uses text2.txt, thumbnail2.png and video2.m4v.
                _textFileName[i] = PageManager.Instance.userDataDir+"/Scrapbook/"+"text"+i.ToString()+".txt";
                _thumbnailFileName[i] = PageManager.Instance.userDataDir+"/Scrapbook/"+"thumbnail"+i.ToString()+".png";
                _videoFileName[i] = PageManager.Instance.userDataDir+"/Scrapbook/"+"video"+i.ToString()+".m4v";
                _text[i] = "Type your name";

                // A missing text file keeps the placeholder, and only the first line of an
                // existing file is used as the name.
                if (File.Exists(_textFileName[i]))
                {
                    StreamReader reader = File.OpenText(_textFileName[i]);
                    _text[i] = reader.ReadLine();
                    reader.Close();
                }
            }
            _user_data_path = PageManager.Instance.userDataDir;
            _image_folder = "Scrapbook/";
            _photoName = _user_data_path+"/"+_image_folder+"photo.png";

            // The folder is created before any capture so that the picker, the photo writer and
            // File.Move have a destination.
            if(!Directory.Exists(PageManager.Instance.userDataDir+"/Scrapbook/"))
            {
                Directory.CreateDirectory(PageManager.Instance.userDataDir+"/Scrapbook/");
            }
            _popupLayer = GameObject.Find("_24_popup_layer").GetComponent<AULayer>();
            _popupVideo = GameObject.Find("_28_Record_a_new_video").GetComponent<AULayer>();
            _popupPhoto = GameObject.Find("_29_Take_a_new_photo").GetComponent<AULayer>();
            _photoSprite = GameObject.Find("_3_photo").GetComponent<AUSprite>();
            _photoWidth = GameObject.Find("_3_photo").GetComponent<AULayer>().size.x;
            _photoHeight = GameObject.Find("_3_photo").GetComponent<AULayer>().size.y;
            _thumbnailVideoSprite = GameObject.Find("_25_thumbnail_videoSprite").GetComponent<AUVideoSprite>();
            _thumbnailCamera = GameObject.Find("ThumbnailCamera").camera;
            // The render texture matches the 1366 by 768 size that the thumbnail video sprite is
            // loaded at, so CreateThumbnail can map video pixels onto it. It is cleared to
            // transparent once so that reads before the first render return no stale content.
            _thumbnailRenderTexture = new RenderTexture(1366,768,0,RenderTextureFormat.ARGB1555);
            _thumbnailRenderTexture.Create();
            RenderTexture oldRT = RenderTexture.active;
            RenderTexture.active = _thumbnailRenderTexture;
            GL.Clear(true,true, new Color(0.0f,0.0f,0.0f,0.0f));
            RenderTexture.active = oldRT;
            _thumbnailCamera.aspect = 1366.0f/768.0f;
            _thumbnailCamera.targetTexture = _thumbnailRenderTexture;
            // The thumbnail sprite and camera stay inactive until CreateThumbnail needs them.
            _thumbnailVideoSprite.gameObject.SetActive(false);
            _thumbnailCamera.gameObject.SetActive(false);
            _nameLayer = GameObject.Find("_22_NAME").GetComponent<AULayer>();
            pictureFrame = GameObject.Find("_3_Picture").GetComponent<AUButton>();
            Video0 = GameObject.Find("_21_frame1").GetComponent<AUButton>();
            Video1 = GameObject.Find("_19_frame2").GetComponent<AUButton>();
            Video2 = GameObject.Find("_17_frame3").GetComponent<AUButton>();
            Video3 = GameObject.Find("_15_frame4").GetComponent<AUButton>();
            Video4 = GameObject.Find("_13_frame5").GetComponent<AUButton>();
            Video5 = GameObject.Find("_11_frame6").GetComponent<AUButton>();
        }

        public void Start()
        {
            // The skin arrives asynchronously, so OnGUI checks it for null and uses the default
            // skin until the callback runs.
            AUAssetLoader.LoadResources(_coroutineManager,PageManager.Instance.ResourceAssetBundleURL, 1, "scrapbook_skin", (UnityEngine.Object val) => {
                _customSkin = (GUISkin)val;
            });


            _imagePicker = new AUImagePicker();
            _popupLayer.opacity = 0f;
            // Each slot's thumbnail and the photo load as separate coroutines. Each one sets its
            // own presence flag and clears _disableButton when it finishes.
            for(int i=0; i<6; i++)
            {
                _coroutineManager.StartCoroutine(loadThumbnail(i));
            }
            _coroutineManager.StartCoroutine(loadPhoto());

            loadName();
        }

        public void Update()
        {
            // The field is read once into a local so that the test and the reset act on the same
            // value even if the timer writes again in between.
            int popup = _pendingPopup;
            if (popup == 1)
            {
                _pendingPopup = 0;
                // The popups change scene objects, which must happen on the main thread, so they
                // are shown here and not in the timer handler.
                displayPhotoPopup(null, null);
            }
            else if (popup == 2)
            {
                _pendingPopup = 0;
                displayVideoPopup(null, null);
            }
        }

        private void enableScrapbookButtons()
        {
            pictureFrame.enabled = true;
            Video0.enabled = true;
            Video1.enabled = true;
            Video2.enabled = true;
            Video3.enabled = true;
            Video4.enabled = true;
            Video5.enabled = true;
        }

        private void disbaleScrapbookButtons()
        {
            pictureFrame.enabled = false;
            Video0.enabled = false;
            Video1.enabled = false;
            Video2.enabled = false;
            Video3.enabled = false;
            Video4.enabled = false;
            Video5.enabled = false;
        }
        /// <summary>
        /// Runs several times per frame. It draws the video controls during playback, and it draws
        /// the six name fields only when the full-screen video background is hidden.
        /// </summary>
        public void OnGUI()
        {
            if (_current_video_state!= Video_state.stop)
            {
                if (GUI.Button(new Rect(Screen.width/2+50, Screen.height - 60, 100, 50), "Stop"))
                {
                    Debug.Log("Stopping video");
                    // Stopping goes through the completion handler, so a manual stop and a natural
                    // end both tear down the sprite and unlock the buttons the same way.
                    _videoSprite.Stop();
                    OnVideoSpriteCompleted(_videoSprite,"_26_video_BG");
                    return;
                }
                else if (_current_video_state == Video_state.playing)
                {
                    if (GUI.Button(new Rect(Screen.width/2-150, Screen.height - 60, 100, 50), "Pause"))
                    {
                        Debug.Log("Pause button pressed");
                        _current_video_state = Video_state.pause;
                        _videoSprite.Pause();
                    }
                }
                else if (_current_video_state ==Video_state.pause)
                {
                    if (GUI.Button(new Rect(Screen.width/2-150, Screen.height - 60, 100, 50), "Play"))
                    {
                        Debug.Log("Play button pressed");
                        _current_video_state = Video_state.playing;
                        _videoSprite.Play(false);
                    }
                }
            }
            // While the video background is shown, the name fields are not drawn, so the fields
            // stay out of the way of playback.
            if (GameObject.Find("_26_video_BG").renderer.enabled)
            {
                return;
            }

            // While the popup is visible, the text fields are drawn disabled so that typing cannot
            // happen behind it.
            if(_popupLayer.opacity>0)
            {
                GUI.enabled = false;
            }

            if (_customSkin!= null)
            {
                GUI.skin = _customSkin;
                // The font size follows the screen width, for example 20 pixels on a
                // 1300-pixel-wide screen.
                _customSkin.textField.fontSize = Screen.width/65;
            }

            // Each field's rectangle spans two world points converted to screen coordinates. The
            // left pair uses x from 207 to 374 and the right pair x from 996 to 1163, and each is
            // 30 world units tall.
            Vector3 screenPos = Camera.mainCamera.WorldToScreenPoint(new Vector3(207f, 224f, 0));
            Vector2 upperRight  = Camera.mainCamera.WorldToScreenPoint(new Vector3(374f, 254f, 0));
            GUI.SetNextControlName("Text0");
            _text[0] = GUI.TextField(new Rect(screenPos.x, screenPos.y, (upperRight.x-screenPos.x), (upperRight.y-screenPos.y)), _text[0],15);



            screenPos = Camera.mainCamera.WorldToScreenPoint(new Vector3(207f, 441f, 0));
            upperRight  = Camera.mainCamera.WorldToScreenPoint(new Vector3(374f, 471f, 0));
            GUI.SetNextControlName("Text1");
            _text[1] = GUI.TextField(new Rect(screenPos.x, screenPos.y, (upperRight.x-screenPos.x), (upperRight.y-screenPos.y)), _text[1],15);

            screenPos = Camera.mainCamera.WorldToScreenPoint(new Vector3(207f, 700f, 0));
            upperRight  = Camera.mainCamera.WorldToScreenPoint(new Vector3(374f, 730f, 0));
            GUI.SetNextControlName("Text2");
            _text[2] = GUI.TextField(new Rect(screenPos.x, screenPos.y, (upperRight.x-screenPos.x), (upperRight.y-screenPos.y)), _text[2],15);

            screenPos = Camera.mainCamera.WorldToScreenPoint(new Vector3(996f, 224f, 0));
            upperRight  = Camera.mainCamera.WorldToScreenPoint(new Vector3(1163, 254f, 0));
            GUI.SetNextControlName("Text3");
            _text[3] = GUI.TextField(new Rect(screenPos.x, screenPos.y, (upperRight.x-screenPos.x), (upperRight.y-screenPos.y)), _text[3],15);

            screenPos = Camera.mainCamera.WorldToScreenPoint(new Vector3(996f, 441f, 0));
            upperRight  = Camera.mainCamera.WorldToScreenPoint(new Vector3(1163, 471, 0));
            GUI.SetNextControlName("Text4");
            _text[4] = GUI.TextField(new Rect(screenPos.x, screenPos.y, (upperRight.x-screenPos.x), (upperRight.y-screenPos.y)), _text[4],15);

            screenPos = Camera.mainCamera.WorldToScreenPoint(new Vector3(996f, 700f, 0));
            upperRight  = Camera.mainCamera.WorldToScreenPoint(new Vector3(1163, 730, 0));
            GUI.SetNextControlName("Text5");
            _text[5] = GUI.TextField(new Rect(screenPos.x, screenPos.y, (upperRight.x-screenPos.x), (upperRight.y-screenPos.y)), _text[5],15);
            // GUI.enabled is restored before the keyboard check so the disabled state does not
            // carry over to other GUI code in the frame.
            GUI.enabled = true;
            // While the on-screen keyboard is up, the frame buttons are disabled so that typing
            // taps do not start a capture or playback.
            if (TouchScreenKeyboard.visible)
            {
                disbaleScrapbookButtons();
            }
            else
            {
                enableScrapbookButtons();
            }
        }

        public void OnDestroy()
        {
            Destroy(_thumbnailRenderTexture);
        }
		
        /// <summary>
        /// Starts the long-press detection. It maps the button to a slot and arms a three-second
        /// timer only when that slot already has content and no timer is running.
        /// </summary>
        public void OnButtonDown(AUButton button)
        {
            if (_disableButton)
            {
                return;
            }
            if (button.name == "_3_Picture")
            {
                _currentVideo = -1;
            }
            else if (button.name == "_21_frame1")
            {
                _currentVideo = 0;
            }
            else if (button.name == "_19_frame2")
            {
                _currentVideo = 1;
            }
            else if (button.name == "_17_frame3")
            {
                _currentVideo = 2;
            }
            else if (button.name == "_15_frame4")
            {
                _currentVideo = 3;
            }
            else if (button.name == "_13_frame5")
            {
                _currentVideo = 4;
            }
            else if (button.name == "_11_frame6")
            {
                _currentVideo = 5;
            }
            else
            {
                return;
            }

            // Empty frames arm no timer, so a hold on an empty frame ends in OnButtonUp, which
            // starts a capture.
            if(_currentVideo==-1)
            {
                if(_hasPhoto && _timer==null)
                {
                    // System.Timers raises Elapsed on a thread-pool thread, not on the Unity main
                    // thread, so the handler only records the request and Update shows the popup.
                    _timer = new Timer(3000);
                    _timer.Elapsed += new ElapsedEventHandler((sender, e) => { _pendingPopup = 1; });
                    _timer.Enabled = true;
                }
            }
            else 
            {
                if(_hasVideo[_currentVideo] && _timer==null)
                {
                    _timer = new Timer(3000);
                    _timer.Elapsed += new ElapsedEventHandler((sender, e) => { _pendingPopup = 2; });
                    _timer.Enabled = true;
                }
            }
        }

        public void OnButtonUp(AUButton button)
        {
            // The timer is cancelled on every release, even while input is disabled, so a press
            // released early never raises the popup.
            if(_timer!=null)
            {
                _timer.Enabled = false;
                _timer = null;
            }

            if(_disableButton)
            {
                return;
            }

            // Leaving the page rewrites all six text files with the current field contents before
            // changing scene, so edited names persist.
            if (button.name == "_23_handprint")
            {
                for(int i=0; i<6; i++)
                {
                    StreamWriter writer = File.CreateText(_textFileName[i]);
                    writer.WriteLine(_text[i]);
                    writer.Close();
                }
                BornScene.ChangeScene("BrimeNiaPage17");
            }
            else if (button.name == "_23_home")
            {
                for(int i=0; i<6; i++)
                {
                    StreamWriter writer = File.CreateText(_textFileName[i]);
                    writer.WriteLine(_text[i]);
                    writer.Close();
                }
                BornScene.ChangeScene("BrimeNiaPage00_Cover");
            }
            else if (button.name == "_25_popup_yes_Btn")
            {
                // The popup acts on the slot chosen when the hold began, because _currentVideo
                // still holds that value.
                if (_currentVideo==-1)
                {
                    startEditPhoto();
                }
                else
                {
                    startEditVideo();
                }
                _popupLayer.opacity = 0f;
            }
            else if (button.name == "_26_popup_no_Btn")
            {
                _popupLayer.opacity = 0f;
            }
            else if (button.name == "_27_popup_Trash_Btn")
            {
                // File.Delete does not throw for a missing file. The reload coroutine then finds
                // no file, clears the image, resets the presence flag and unlocks input.
                if(_currentVideo==-1)
                {
                    File.Delete(_photoName);
                    _coroutineManager.StartCoroutine(loadPhoto());
                    _popupLayer.opacity = 0f;
                }
                else
                {
                    File.Delete(_videoFileName[_currentVideo]);
                    File.Delete(_thumbnailFileName[_currentVideo]);
                    _coroutineManager.StartCoroutine(loadThumbnail(_currentVideo));
                    _popupLayer.opacity = 0f;
                }
            }
            else
            {
                // A short tap on a frame: the slot is worked out again here because this branch
                // runs for every button not matched above.
                if (button.name == "_3_Picture")
                {
                    _currentVideo = -1;
                }
                else if (button.name == "_21_frame1")
                {
                    _currentVideo = 0;
                }
                else if (button.name == "_19_frame2")
                {
                    _currentVideo = 1;
                }
                else if (button.name == "_17_frame3")
                {
                    _currentVideo = 2;
                }
                else if (button.name == "_15_frame4")
                {
                    _currentVideo = 3;
                }
                else if (button.name == "_13_frame5")
                {
                    _currentVideo = 4;
                }
                else if (button.name == "_11_frame6")
                {
                    _currentVideo = 5;
                }
                else
                {
                    return;
                }
                // A tap on a filled photo frame does nothing, so the photo can only be replaced or
                // deleted through the long-press popup.
                if(_currentVideo==-1)
                {
                    if(!_hasPhoto)
                    {
                        startEditPhoto();
                    }
                }
                else if(!_hasVideo[_currentVideo])
                {
                    startEditVideo();
                }
                else if(_popupLayer.opacity<=0 && _pendingPopup==0)
                {
                    // Input is locked and the background shown at once, because the video prefab
                    // loads asynchronously and a second tap could otherwise start a second load.
                    _disableButton = true;
                    GameObject.Find("_26_video_BG").renderer.enabled = true;
                    GUI.enabled = false;
                    AUAssetLoader.LoadResources(_coroutineManager,PageManager.Instance.ResourceAssetBundleURL, 1, "scrapbookVideoSpritePrefab", (UnityEngine.Object val) => {
                        GameObject go = (GameObject)Instantiate(val);
                        go.renderer.enabled=true;
                        // The video object is inserted as the first child of the background layer.
                        GameObject.Find("Background").GetComponent<AULayer>().AddChildAt(go.GetComponent<AULayer>(), 0);

                        _videoSprite = go.GetComponent<AUVideoSprite>();

                        _videoSprite.AddListener(this);
                        // _currentVideo is read when the callback runs, which stays correct
                        // because the locked input keeps frame taps from changing it.
                        _videoSprite.Load(_videoFileName[_currentVideo],1366,768,false,true);
                        _videoSprite.Play(false);
                        _current_video_state = Video_state.playing;
                        _videoSprite.gameObject.SetActive(true);
                    });
                }
            }
        }

        /// <summary>
        /// The parameters only fit the timer event signature; Update calls this with nulls. It
        /// shows the shared popup layer with the photo variant visible.
        /// </summary>
        void displayPhotoPopup(object sender, ElapsedEventArgs e) {
            _popupLayer.opacity = 1f;
            _popupPhoto.opacity = 1f;
            _popupVideo.opacity = 0f;
        }

        void displayVideoPopup(object sender, ElapsedEventArgs e) {
            _popupLayer.opacity = 1f;
            _popupPhoto.opacity = 0f;
            _popupVideo.opacity = 1f;
        }

        /// <summary>
        /// Creates the picker again for each capture. Input stays locked from this point until
        /// ImagePickerDidFinishPicking reports a cancel or a load coroutine finishes.
        /// </summary>
        void startEditVideo()
        {
            _imagePicker.DeleteImagePicker();
            _imagePicker.CreateImagePicker("Scene");
            if (_imagePicker.CanUseCamera())
            {
                _disableButton = true;
                _imagePicker.SetMediaType(AUImagePicker.ImagePickerMediaType.MediaTypeVideo);
                _imagePicker.SetPickerType(AUImagePicker.ImagePickerType.ImagePickerTypeCameraFront);
                _imagePicker.ShowImagePicker(_user_data_path,_image_folder);


            }
            else
            {
                // Without a camera, _disableButton is never set, so the page stays usable.
                Debug.LogError("No camera feature found. Please check your device or enable camera feature!");
            }          
        }

        void startEditPhoto()
        {
            _imagePicker.DeleteImagePicker();
            _imagePicker.CreateImagePicker("Scene");
            if (_imagePicker.CanUseCamera())
            {
                _disableButton = true;
                _imagePicker.SetMediaType(AUImagePicker.ImagePickerMediaType.MediaTypeImage);
                _imagePicker.SetPickerType(AUImagePicker.ImagePickerType.ImagePickerTypeCameraFront);
                _imagePicker.ShowImagePicker(_user_data_path,_image_folder);
            }
            else
            {
                Debug.LogError("No camera feature found. Please check your device or enable camera feature!");
            }            
        }
        /// <summary>
        /// Receives the picker's result message. Either finish message means a capture was saved to
        /// the picker's path; any other message is treated as a cancel and only unlocks input.
        /// </summary>
        public IEnumerator ImagePickerDidFinishPicking(string msg) 
        {
            if (msg.Equals("FinishPickingFront")||msg.Equals("FinishPickingRear"))//finished picking
            {
                if(_currentVideo==-1)
                {
                    // WWW needs a URL, so the plain path from the picker is turned into a file
                    // URL.
                    string path = "file://"+_imagePicker.GetImagePath();
                    WWW www = new WWW(path);
                    yield return www;
                    Texture2D scale_tex = (Texture2D)(Instantiate(www.texture));
                    www.Dispose();
                    www = null;
                    Resources.UnloadUnusedAssets();
                    float scale_x = _photoWidth/scale_tex.width;
                    float scale_y = _photoHeight/scale_tex.height;
                    // The smaller ratio fits the whole image inside the frame while keeping its
                    // aspect. For example, a 400 by 300 frame and a 1600 by 900 image give ratios
                    // of 0.25 and 0.333, so the image becomes 400 by 225.
                    float scale = scale_x<scale_y?scale_x:scale_y;  
                    AUTextureScaleHelper.Bilinear(scale_tex,(int)(scale_tex.width*scale),(int)(scale_tex.height*scale));
                    byte[] bytes;
                    bytes = scale_tex.EncodeToPNG();

                    
                    // The scaled copy is destroyed once encoded because only the PNG bytes are
                    // kept; loadPhoto reads the file back.
                    Destroy(scale_tex);
                    
                    File.WriteAllBytes(_photoName,bytes);
                    
                    StartCoroutine(loadPhoto());
                }
                else
                {

                    // An existing video is removed first because File.Move fails when the
                    // destination already exists.
                    if (File.Exists(_videoFileName[_currentVideo]))
                    {
                        File.Delete(_videoFileName[_currentVideo]);
                    }
                    File.Move(_imagePicker.GetImagePath(),_videoFileName[_currentVideo]);
                    _hasVideo[_currentVideo] = true;
                    // The thumbnail is built from the moved file; its final loadThumbnail call
                    // clears _disableButton.
                    StartCoroutine(CreateThumbnail(_videoFileName[_currentVideo],_currentVideo));
                }
            }
            else
            {
                _disableButton = false;
            }
        }

        /// <summary>
        /// Plays the video off screen for one second into the render texture and copies a centred
        /// crop with the frame's aspect. It scales the crop to the frame size, saves it as the
        /// slot's thumbnail PNG and reloads it.
        /// </summary>
        private IEnumerator CreateThumbnail(string video_filename, int frame_index)
        {
            // Waiting one frame lets the picker's return settle before the thumbnail objects are
            // activated.
            yield return null;
            _thumbnailVideoSprite.gameObject.SetActive(true);
            _thumbnailCamera.gameObject.SetActive(true);
            _thumbnailVideoSprite.Load(video_filename,1366,768,true,false);
            _thumbnailVideoSprite.Play(false);

            yield return new WaitForSeconds(1);

            _thumbnailVideoSprite.Stop();
            int tex_w = _thumbnailVideoSprite.VideoWidth;
            int tex_h = _thumbnailVideoSprite.VideoHeight;
            float frame_w = _thumbnails_go[frame_index].GetComponent<AULayer>().size.x;
            float frame_h = _thumbnails_go[frame_index].GetComponent<AULayer>().size.y;

            float scale_x = tex_w/frame_w;
            float scale_y = tex_h/frame_h;
            // The smaller ratio gives the largest region with the frame's aspect that fits in the
            // video. For example, a 1920 by 1080 video and a 200 by 150 frame give 9.6 and 7.2, so
            // the crop is 1440 by 1080.
            float scale = scale_x<scale_y?scale_x:scale_y;
            float crop_w = frame_w*scale;
            float crop_h = frame_h*scale;
            float rendertexture_scale_x = (float)_thumbnailRenderTexture.width/tex_w;
            float rendertexture_scale_y = (float)_thumbnailRenderTexture.height/tex_h;
            // The crop is converted from video pixels to render-texture pixels. In the example
            // above, 1440 times 1366/1920 gives 1024 and 1080 times 768/1080 gives about 768.
            int w = (int)(crop_w*rendertexture_scale_x);
            int h = (int)(crop_h*rendertexture_scale_y);
            RenderTexture oldRT = RenderTexture.active;
            RenderTexture.active = _thumbnailRenderTexture;
            Texture2D scale_tex = new Texture2D(w,h,TextureFormat.ARGB32,false);

            // ReadPixels copies from the active render texture, which is why it was made active
            // just above. The integer-centred origin for a 1024-wide crop is (1366 - 1024) / 2 =
            // 171.
            scale_tex.ReadPixels(new Rect((_thumbnailRenderTexture.width-w)/2, (_thumbnailRenderTexture.height-h)/2, w, h), 0, 0);
            scale_tex.Apply();

            // The previous active render texture is restored before any other rendering uses it.
            RenderTexture.active = oldRT;

            AUTextureScaleHelper.Bilinear(scale_tex,(int)frame_w,(int)frame_h);
            byte[] bytes;
            bytes = scale_tex.EncodeToPNG();
            Destroy(scale_tex);
            _thumbnailVideoSprite.gameObject.SetActive(false);
            _thumbnailCamera.gameObject.SetActive(false);
            File.WriteAllBytes(_thumbnailFileName[frame_index],bytes);
            StartCoroutine(loadThumbnail(frame_index));
        }

        /// <summary>
        /// Shows a slot's saved thumbnail or clears it. The thumbnail file's presence decides
        /// _hasVideo, and both outcomes unlock input.
        /// </summary>
        private IEnumerator loadThumbnail(int frame_index)
        {
            AUSprite thumbnail_sprite = _thumbnails_go[frame_index].GetComponent<AUSprite>();

            if (!File.Exists(_thumbnailFileName[frame_index]))
            {
                thumbnail_sprite.texture = null;
                _hasVideo[frame_index] = false;
                _disableButton = false;
                yield break;
            }
            _hasVideo[frame_index] = true;
            // The Uri turns the absolute path into a file URL that WWW can load.
            WWW www = new WWW(new Uri(_thumbnailFileName[frame_index]).AbsoluteUri);
            yield return www; 

            thumbnail_sprite.texture = www.texture;
            _disableButton = false;
        }

        /// <summary>
        /// Called by the video sprite at the end of playback and by the GUI Stop button. It unlocks
        /// input, hides the background, destroys the playback object and returns the GUI to its
        /// stopped state.
        /// </summary>
        public void OnVideoSpriteCompleted(AUVideoSprite videoSprite, string videoName) 
        {
            _disableButton = false;
            GameObject.Find("_26_video_BG").renderer.enabled = false;
            DestroyImmediate(_videoSprite.gameObject);
            _videoSprite = null;
            _current_video_state = Video_state.stop;
        }

        /// <summary>
        /// Shows the saved photo or clears the frame. Like loadThumbnail, it sets the presence flag
        /// from the file and unlocks input on both paths.
        /// </summary>
        private IEnumerator loadPhoto()
        {
            if (!File.Exists(_photoName))
            {
                _photoSprite.texture = null;
                _hasPhoto = false;
                _disableButton = false;
                yield break;
            }
            _hasPhoto = true;
            WWW www = new WWW(new Uri(_photoName).AbsoluteUri);
            yield return www;
            // The previous photo texture is destroyed before it is replaced so that repeated
            // retakes do not keep old textures alive.
            if (_photoSprite.texture!=null)
            {
                Destroy(_photoSprite.texture);
            }
            _photoSprite.texture = www.texture;
            _disableButton = false;
        }

        /// <summary>
        /// Lays out one letter sprite per non-space character of the upper-cased name, centred on
        /// the name layer at 80 units apart. Each letter gets a small random vertical offset and
        /// tilt.
        /// </summary>
        private void setNameImage()
        {
            string name = PersonalizationData.Instance.ChildName;
            name = name.ToUpper();
            int number_of_spaces = 0;
            for(int i=0; i<name.Length; i++)
            {
                if(name[i]==' ')
                {
                    number_of_spaces++;
                    continue;
                }
                // Spaces take no sprite, so the sprite index is the character index minus the
                // spaces seen so far.
                AUSprite sprite = _name_go[i-number_of_spaces].GetComponent<AUSprite>();
                sprite.SetImage("scrapbookLetter"+name[i]);
                AULayer layer = _name_go[i-number_of_spaces].GetComponent<AULayer>();
                float x =0f;
                // Positions still use the full index, so a space leaves an 80-unit gap. For "ALEX"
                // (even length), x offsets are -120, -40, 40 and 120. For "ANA" (odd length), they
                // are -80, 0 and 80.
                if(name.Length%2==0)
                {
                    x = (i-name.Length/2)*80+40+_nameLayer.center.x;
                }
                else
                {
                    x = (i-name.Length/2)*80+_nameLayer.center.x;
                }

                // Integer Random.Range excludes its upper bound, so the vertical jitter is -10 to
                // 9 units and the tilt is -5 to 4 degrees.
                layer.position = new Vector2(x,_nameLayer.center.y-10+UnityEngine.Random.Range(0,20));
                layer.rotation = UnityEngine.Random.Range(0,10)-5;
                _nameLayer.AddChildAt(layer,0);
            }
            // When the letters are wider than the layer, the whole layer is shrunk. For example, a
            // 600-wide layer and a 10-letter name give a scale of 600 / 800 = 0.75.
            if(_nameLayer.size.x<80*name.Length)
            {
                float scale = _nameLayer.size.x/(80*name.Length);
                _nameLayer.scale = new Vector2(scale,scale);
            }
        }

        /// <summary>
        /// Starts one asynchronous prefab load per non-space character. The callback that brings
        /// the list to the letter count triggers the layout, so an empty or all-space name loads
        /// nothing and no layout runs.
        /// </summary>
        private void loadName()
        {
            string name = PersonalizationData.Instance.ChildName;
            _name_go.Clear();
            int number_of_spaces = 0;
            for(int i=0; i<name.Length; i++)
            {
                if(name[i]==' ')
                {
                    number_of_spaces++;
                    continue;
                }
                AUAssetLoader.LoadResources(_coroutineManager, PageManager.Instance.ResourceAssetBundleURL, 1, "scrapbookPrefab", (UnityEngine.Object val) => {
                    GameObject go = (GameObject)Instantiate(val);
                    _name_go.Add(go);
                    // The callbacks read the same captured space counter, and the layout runs
                    // once, when the last letter object has been added.
                    if(_name_go.Count==name.Length-number_of_spaces)
                    {   

                        setNameImage();
                    }
                });
            }
        }
    }
}
