/*
 * Runs a postcard screen that spells a name with animal letter sprites over a chosen border, then
 * lets the user switch borders, save the picture to the photo album or mail it. Start finds its
 * scene objects by name and loads the first border asynchronously; the letter sprites, name layer
 * and fade animations are set up only inside that load callback. Thumbnail touches reload a border
 * and refit the name, while button presses are dispatched in OnButtonUp. Buttons are disabled
 * around each slow step and enabled again when a fade ends, a border finishes loading or the mail
 * composer reports back. MailComposer and PhotoAlbumSaver hand the platform work to Java objects
 * on Android.
 */
namespace Calmenia.BookEngine.Abc
{
  using UnityEngine;
  using System.Collections.Generic;
  using System;
  using System.IO;

  public class AlphabetGamePickingFrameOverlay : MonoBehaviour, AUBasicAnimListener, AUButtonListener, AUTouchListener
  {
    /// <summary>
    /// Assigned as GameObject.layer on every border instance created here.
    /// </summary>
    private int HIDE_FROM_PERSPECTIVE_CAM = 9;  // Specific to ABC

    // Constant data
    private float _duration = 0.5f;
    private int _numBorders = 5;
    private int _maxNumLetters = 13;
    /// <summary>
    /// Width available for the name on each border, indexed like _borderThumbs and filled in Start;
    /// PlaceLetters shrinks the name when it is wider.
    /// </summary>
    private float[] _borderLength;
    /// <summary>
    /// _namePosX, _namePosY and _animalLetterSize position a name that fits at full scale.
    /// </summary>
    private float _namePosX = 422.0f;
    private float _namePosY = 294.0f;
    private float _animalLetterSize = 180.0f;
    /// <summary>
    /// Prefix of each letter sprite's image name; SetLetters appends the character, so B gives this
    /// prefix followed by B.
    /// </summary>
    private string _animalLetterInitial = "AlphabetGame_LargeAnimal_";

    /// <summary>
    /// _layer is this overlay's own layer, faded by _overlayFadeAnim; _savedLayer is faded in and
    /// out after a save.
    /// </summary>
    private AULayer _layer;
    private AULayer _savedLayer;

    private AUButton _sendToFriendButton;
    private AUButton _saveToAlbumButton;
    private AUButton _closeButton;
    private AUButton _shareButton;

    /// <summary>
    /// The thumbnail at index i selects the asset named Border followed by i+1 in two digits, so
    /// index 2 gives Border03.
    /// </summary>
    private AULayer[] _borderThumbs;
    private AULayer _bgLayer;
    private AULayer _nameLayer;
    private AULayer[] _animalLetters;

    /// <summary>
    /// The border currently instantiated under _bgLayer; it is destroyed before another is created.
    /// </summary>
    private GameObject _border;

    private string _letters;

    private AULayer _subscribeOverlay;
    private AUButton _subscribeButton;
    private AUButton _gameButton;
    private AUButton _homeButton;

    private MailComposer _mailComposer = new MailComposer();

    // Animations
    private AUBasicAnim<float> _overlayFadeAnim = new AUBasicAnim<float>();
    private AUBasicAnim<float> _savedFadeinAnim = new AUBasicAnim<float>();
    private AUBasicAnim<float> _savedFadeoutAnim = new AUBasicAnim<float>();

    // Will be used when assets are loaded
    // Saved own coroutine manager because AURootBookContentLevel's coroutine manager my be reset over time
    private CoroutineManager _coroutineManager;

    // Use this for initialization
    void Start ()
    {
      _borderLength = new float[_numBorders];
      _borderLength[0] = 800.0f;
      _borderLength[1] = 900.0f;
      _borderLength[2] = 810.0f;
      _borderLength[3] = 800.0f;
      _borderLength[4] = 680.0f;

      _coroutineManager = new CoroutineManager(this);

      _layer = GetComponent<AULayer>();
      _savedLayer = GameObject.Find("Saved Layer").GetComponent<AULayer>();

      _borderThumbs = new AULayer[_numBorders];
      for (int i = 0; i < _numBorders; ++i)
      {
        _borderThumbs[i] = GameObject.Find("BorderThumb" + (i+1).ToString("00")).GetComponent<AULayer>();
      }

      _sendToFriendButton = GameObject.Find("Send To Friend Button").GetComponent<AUButton>();
      _saveToAlbumButton = GameObject.Find("Save To Album Button").GetComponent<AUButton>();
      _gameButton = GameObject.Find("Button Game").GetComponent<AUButton>();
      _gameButton.AddListener(this);
      _homeButton = GameObject.Find("Button Home 1").GetComponent<AUButton>();
      _homeButton.AddListener(this);

      _saveToAlbumButton.GetComponent<AULayer>().opacity = 0.0f;
      _sendToFriendButton.GetComponent<AULayer>().opacity = 0.0f;

      _subscribeOverlay = GameObject.Find("SubscribeOverlay").GetComponent<AULayer>();
      _subscribeButton = GameObject.Find("Subscribe Button").GetComponent<AUButton>();

      _bgLayer = GameObject.Find("Background Frame Layer").GetComponent<AULayer>();

      _closeButton = GameObject.Find("Close Button").GetComponent<AUButton>();
      _shareButton = GameObject.Find("Name Share Button").GetComponent<AUButton>();
      _shareButton.AddListener(this);

      // Loads Border01 through this component's own coroutine manager; everything in the callback
      // runs when the asset arrives, not during Start.
      AUAssetLoader.LoadResources(_coroutineManager, AUAssetLoader.PrefabAssetBundleURL, 1, "Border01", (UnityEngine.Object border) => {
        _border = (GameObject)Instantiate(border);
        _border.layer = HIDE_FROM_PERSPECTIVE_CAM;
        AULayer borderLayer = _border.GetComponent<AULayer>();
        // Index 0 puts the border first among the background's children; rotation and position are
        // reset so it sits at the layer origin.
        _bgLayer.AddChildAt(borderLayer, 0);
        borderLayer.rotation = 0.0f;
        borderLayer.position = new Vector2(0.0f, 0.0f);

        _nameLayer = GameObject.Find("Border Name Layer").GetComponent<AULayer>();
        _animalLetters = new AULayer[_maxNumLetters];
        for (int i = 0; i < _maxNumLetters; ++i)
        {
          _animalLetters[i] = GameObject.Find("AnimalLetter" + (i+1).ToString("00")).GetComponent<AULayer>();
        }

        // A default name is laid out for border 0 so the frame is filled before Show is called.
        SetLetters("CALMENIA");
        PlaceLetters(0);

        _overlayFadeAnim.duration = _duration;
        _overlayFadeAnim.AddTarget((float val) => {
          _layer.opacity = val;
        });
        _overlayFadeAnim.AddListener(this);

        _savedFadeinAnim.duration = _duration;
        _savedFadeinAnim.AddTarget((float val) => {
          _savedLayer.opacity = val;
        });
        _savedFadeinAnim.AddListener(this);
        // The saved-layer fades have fixed ranges, 0 to 1 and then 1 to 0, chained by
        // OnBasicAnimEnded; the overlay fade's range is set on every Show and Hide.
        _savedFadeinAnim.fromValue = 0.0f;
        _savedFadeinAnim.toValue = 1.0f;

        _savedFadeoutAnim.duration = _duration;
        _savedFadeoutAnim.AddTarget((float val) => {
          _savedLayer.opacity = val;
        });
        _savedFadeoutAnim.AddListener(this);
        _savedFadeoutAnim.fromValue = 1.0f;
        _savedFadeoutAnim.toValue = 0.0f;
      });
    }

    // Update is called once per frame
    void Update ()
    {
      // The three fades advance only here, once per frame of this component.
      if (_overlayFadeAnim.isPlaying)
      {
        _overlayFadeAnim.Update();
      }

      if (_savedFadeinAnim.isPlaying)
      {
        _savedFadeinAnim.Update();
      }

      if (_savedFadeoutAnim.isPlaying)
      {
        _savedFadeoutAnim.Update();
      }
    }

    /******************************
     * AulayerTouchListener implmentations
     ******************************/
    public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
    {
      return false;
    }

    public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
    {
      return false;
    }

    /// <summary>
    /// Matches the touched layer against each thumbnail; a match disables input while the new
    /// border loads and re-enables it in the load callback.
    /// </summary>
    public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
    {
      for (int i = 0; i < _numBorders; ++i)
      {
        if (layer == _borderThumbs[i])
        {
          DisableAllButtons();

          // The callback captures the loop variable i; the break right after means the loop never
          // increments it again, so i keeps the matched index when the callback runs.
          AUAssetLoader.LoadResources(_coroutineManager, AUAssetLoader.PrefabAssetBundleURL, 1, "Border" + (i+1).ToString("00"), (UnityEngine.Object border) => {
            // The old border is detached and destroyed, and unused assets are released, before the
            // new prefab is instantiated.
            _bgLayer.RemoveAllChildren();
            DestroyImmediate(_border);
            Resources.UnloadUnusedAssets();
            _border = (GameObject)Instantiate(border);
            _border.layer = HIDE_FROM_PERSPECTIVE_CAM;
            AULayer borderLayer = _border.GetComponent<AULayer>();
            _bgLayer.AddChildAt(borderLayer, 0);
            borderLayer.rotation = 0.0f;
            borderLayer.position = new Vector2(0.0f, 0.0f);

            // Refits the current name to the new border's length.
            PlaceLetters(i);

            EnableAllButtons();
          });

          break;
        }
      }

      return false;
    }

    public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
    {
    }

    /******************************
     * AUButtonListener implmentations
     ******************************/
    public void OnButtonDown(AUButton button)
    {
    }

    /// <summary>
    /// Dispatches on which button was released; several branches only switch input on or off.
    /// </summary>
    public void OnButtonUp(AUButton button)
    {
      if (button == _closeButton)
      {
        // Hide starts the fade-out; input stays off until OnBasicAnimEnded sees the overlay fade
        // finish and calls EnableAllButtons.
        Hide();
        _subscribeOverlay.opacity = 0.0f;

        DisableAllButtons();
      }
      else if (button == _shareButton)
      {
        DisableAllButtons();
      }
      else if (button == _saveToAlbumButton)
      {
        // In sample mode the subscribe overlay is shown instead of saving.
        if (AbcSampleModeHelper.GetInstance().IsSampleMode())
        {
          _subscribeOverlay.opacity = 1.0f;
          return;
        }

        Resources.UnloadUnusedAssets();
        DisableAllButtons();
        // Saving and mailing write the same file, so each capture overwrites the last.
        string path = Application.persistentDataPath + "/mycameratest.png";
        Debug.Log("CamTest:" + path);
        // The capture is written synchronously before the album save; the fade-in then fade-out
        // chain re-enables input when it ends.
        saveImage(path);
        PhotoAlbumSaver.SaveToPhotoAlbum(path);
        _savedFadeinAnim.Play();
      }
      else if (button == _sendToFriendButton)
      {
        if (AbcSampleModeHelper.GetInstance().IsSampleMode())
        {
          _subscribeOverlay.opacity = 1.0f;
          return;
        }

        // Sending is handled only when running on Android.
        if (Application.platform == RuntimePlatform.Android)
        {
          Resources.UnloadUnusedAssets();
          DisableAllButtons();
          string path = Application.persistentDataPath + "/mycameratest.png";
          Debug.Log("CamTest:" + path);
          saveImage(path);

          if (!MailComposer.CanSendMail())
          {
            EnableAllButtons();
          }

          // The string is passed to the Java composer as its listener.
          _mailComposer.CreateMailComposer("_20_Picking Frame Overlay");
          _mailComposer.SetBody("<html> <body> <img src=\"cid:mycameratest.png\" /> <p> This is sent to you using Pat Example's Alphabet Animals app for the iPad. </p> <p>Download <a href=\"http://itunes.apple.com/app/idYOUR_APP_ID?mt=8\">here</a> </p> </body> </html>");
          _mailComposer.SetSubject("A postcard from Alphabet Animals");
          _mailComposer.AttachImage(path);
          _mailComposer.ShowMailComposer();
        }
      }
      else if (button == _subscribeButton)
      {
        // Without a client, only the sample-mode reset takes effect. args is read before the
        // holder is destroyed, and Destroy takes effect at the end of the frame, so the calls
        // below still reach the client.
        AbcSampleModeHelper.Reset();
        AbcBookEngineArgs args = GameObject.Find("AbcBookEngineArgsHolder").GetComponent<AbcBookEngineArgs>();
        if (args.BookEngineClient != null)
        {
          // Close the book engine
          args.BookEngineClient.OnBookEngineActiveChanged(false);
          args.BookEngineClient.AddAnalyticsEvent("bookClose", new Dictionary<string, string>());
          Destroy(GameObject.Find("AbcBookEngineArgsHolder"));
          AUAssetLoader.UnLoadAllAssetBundles(AUAssetLoader.LevelAssetBundleURL, AUAssetLoader.PrefabAssetBundleURL, 1);

          // Go to purchase
          args.BookEngineClient.OnExit("BuyFullBook");
        }
      }
      else if (button == _gameButton)
      {
        // The game button restores input; the home button removes it.
        EnableAllButtons();
      }
      else if (button == _homeButton)
      {
        DisableAllButtons();
      }
    }

    /********************************
     * AUIMailComposerListener methods
     ********************************/
    public void OnMailComposerFinished(string msg)
    {
      // Drops the Java composer and restores input; the message is not used.
      _mailComposer.DeleteMailComposer();
      EnableAllButtons();
    }

    /******************************
     * AUBasicAnimListener implmentations
     ******************************/
    public void OnBasicAnimEnded(AUBasicAnim anim)
    {
      // The overlay fade's end restores input; the saved fade-in's end starts the fade-out, whose
      // end restores input.
      if (anim == _overlayFadeAnim)
      {
        Debug.Log("Overlay Fade Anim End!!!");
        EnableAllButtons();
      }
      else if (anim == _savedFadeinAnim)
      {
        _savedFadeoutAnim.Play();
      }
      else if (anim == _savedFadeoutAnim)
      {
        EnableAllButtons();
      }
    }

    // Callbacks to control animations
    public void Show(string letters)
    {
      // Letters are set before the load so that PlaceLetters in the callback uses the new name
      // length.
      SetLetters(letters);

      _bgLayer.RemoveAllChildren();
      DestroyImmediate(_border);
      AUAssetLoader.LoadResources(_coroutineManager, AUAssetLoader.PrefabAssetBundleURL, 1, "Border01", (UnityEngine.Object border) => {
        _border = (GameObject)Instantiate(border);
        _border.layer = HIDE_FROM_PERSPECTIVE_CAM;
        AULayer borderLayer = _border.GetComponent<AULayer>();
        _bgLayer.AddChildAt(borderLayer, 0);
        borderLayer.rotation = 0.0f;
        borderLayer.position = new Vector2(0.0f, 0.0f);
        PlaceLetters(0);

        _overlayFadeAnim.fromValue = 0.0f;
        _overlayFadeAnim.toValue = 1.0f;
        _overlayFadeAnim.Play();
      });
    }

    public void Hide()
    {
      // Always fades from 1, whatever the overlay's current opacity.
      _overlayFadeAnim.fromValue = 1.0f;
      _overlayFadeAnim.toValue = 0.0f;
      _overlayFadeAnim.Play();
    }

    /// <summary>
    /// Position i shows the sprite for character i, and unused positions are hidden. Example: CAT
    /// shows positions 0 to 2 and hides 3 to 12.
    /// </summary>
    private void SetLetters(string letters)
    {
      _letters = letters;
      for (int i = 0; i < _maxNumLetters; ++i)
      {
        if (i < _letters.Length)
        {
          _animalLetters[i].opacity = 1.0f;
          _animalLetters[i].GetComponent<AUSprite>().SetImage(_animalLetterInitial + _letters[i]);
        }
        else
        {
          _animalLetters[i].opacity = 0.0f;
        }
      }
    }

    // Find the appropriate scale and coordinates
    // and place all animals instantly
    private void PlaceLetters(int borderIdx)
    {
      // Example: "CALMENIA" gives 8 × 180 = 1440, which is more than border 0's 800. The scale
      // becomes 800/1440 ≈ 0.556 and the position becomes ((1024-800)/2, 384-180×0.556/2) = (112,
      // 334). A 3-letter name gives 540, which fits, so the position is (422-90×2, 294) = (242,
      // 294) at scale 1.
      float letterLength = _letters.Length * _animalLetterSize;
      float scale = 1.0f;
      if (_borderLength[borderIdx] < letterLength)
      {
        scale = _borderLength[borderIdx] / letterLength;
        _nameLayer.position = new Vector2((1024.0f - _borderLength[borderIdx])/2.0f, 384.0f - _animalLetterSize*scale/2.0f);
      }
      else
      {
        _nameLayer.position = new Vector2(_namePosX - _animalLetterSize/2.0f * (_letters.Length-1), _namePosY);
      }

      // A uniform scale keeps the letter proportions; it stays 1 when the name fits.
      _nameLayer.scale = new Vector2(scale, scale);
    }

    /// <summary>
    /// Renders one frame off-screen at 1024×768 and writes it as a PNG to path. It uses the camera
    /// named Orthographic Camera when present, otherwise the main camera. Afterwards it restores
    /// the active render texture and the camera's target texture and aspect; with the main camera,
    /// the target is set back to null.
    /// </summary>
    private void saveImage(string path)
    {
      GameObject hideLayerThing = GameObject.Find("Orthographic Camera");
      Camera hideLayerThingCamera = null;
      RenderTexture savedRenderTexture = null;
      if (hideLayerThing)
      {
        hideLayerThingCamera = hideLayerThing.GetComponent<Camera>();
        savedRenderTexture = hideLayerThingCamera.targetTexture;
      }
      else
      {
        hideLayerThingCamera = Camera.main;
      }

      float aspectOrig = hideLayerThingCamera.aspect;
      hideLayerThingCamera.aspect = (1024.0f/768.0f);  // iOS

      RenderTexture renderTexture = new RenderTexture(1024, 768, 24, RenderTextureFormat.ARGB32);
      renderTexture.Create();
      RenderTexture savedActive = RenderTexture.active;
      // ReadPixels reads from RenderTexture.active, so the new texture must be active before
      // reading.
      RenderTexture.active = renderTexture;
      int mask = (4096);
      // Inverting the constant and AND-ing it into the culling mask clears those bits for this one
      // Render; the mask is restored right after.
      mask = ~mask;
      hideLayerThingCamera.targetTexture = renderTexture;
      int saveOrigCullingMask = hideLayerThingCamera.cullingMask;
      hideLayerThingCamera.cullingMask &= mask;  // Remove TryAgainLayer objects
      hideLayerThingCamera.Render();
      hideLayerThingCamera.cullingMask = saveOrigCullingMask;

      Texture2D tex = new Texture2D(1024, 768, TextureFormat.ARGB32, false);
      tex.ReadPixels(new Rect(0, 0, 1024, 768), 0, 0);
      tex.Apply();

      byte[] bytes = tex.EncodeToPNG();
      // The Texture2D is freed once encoded; the render texture is destroyed only after the camera
      // stops targeting it.
      Destroy(tex);
      File.WriteAllBytes(path, bytes);

      RenderTexture.active = savedActive;
      hideLayerThingCamera.targetTexture = savedRenderTexture;
      hideLayerThingCamera.aspect = aspectOrig;
      Destroy(renderTexture);
    }

    /// <summary>
    /// Turns off touches on the thumbnail children and the close, save, send and share buttons; the
    /// game, home and subscribe buttons are left as they are.
    /// </summary>
    private void DisableAllButtons()
    {
      for (int i = 0; i < _numBorders; ++i)
      {
        _borderThumbs[i].childrenTouchDisabled = true;
      }
      _closeButton.enabled = false;
      _saveToAlbumButton.enabled = false;
      _sendToFriendButton.enabled = false;
      _shareButton.enabled = false;
    }

    private void EnableAllButtons()
    {
      for (int i = 0; i < _numBorders; ++i)
      {
        _borderThumbs[i].childrenTouchDisabled = false;
      }
      _closeButton.enabled = true;
      _saveToAlbumButton.enabled = true;
      _sendToFriendButton.enabled = true;
      _shareButton.enabled = true;
    }
  }

  /******************************
   * Mail Composer
   ******************************/
  public class MailComposer
  {
    /// <summary>
    /// Wraps a Java mail composer object. Every setter creates a composer with no listener if none
    /// exists, so the calls work in any order; CreateMailComposer drops any earlier composer first.
    /// </summary>
    private bool _hasComposerObj = false;
    private AndroidJavaObject _mailComposerObject = null;

    public static bool CanSendMail()
    {
      return true;
    }

    public void CreateMailComposer(string listener)
    {
      // Lifecycle
      if (_hasComposerObj)
      {
        DeleteMailComposer();
      }

      _mailComposerObject = new AndroidJavaObject("com.calmenia.bookengine.abc.DalviZaAbcMailComposer");
      AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

      _mailComposerObject.Call("setActivity", jo);
      // A null or empty listener skips setListener.
      if (listener != null && !listener.Equals(String.Empty))
      {
        _mailComposerObject.Call("setListener", listener);
      }

      _hasComposerObj = true;
    }

    public void DeleteMailComposer()
    {
      if (!_hasComposerObj)
      {
        return;
      }

      // Only the C# reference is dropped; no call is made to the Java object.
      _mailComposerObject = null;
      _hasComposerObj = false;
    }

    public void ShowMailComposer()
    {
      if (!_hasComposerObj)
      {
        CreateMailComposer(String.Empty);
      }

      _mailComposerObject.Call("showMailComposer");
    }

    public void SetSubject(string subject)
    {
      if (!_hasComposerObj)
      {
        CreateMailComposer(String.Empty);
      }

      _mailComposerObject.Call("setSubject", subject);
    }

    public void SetBody(string body)
    {
      if (!_hasComposerObj)
      {
        CreateMailComposer(String.Empty);
      }

      _mailComposerObject.Call("setBody", body);
    }

    public void AttachImage(string path)
    {
      if (!_hasComposerObj)
      {
        CreateMailComposer(String.Empty);
      }
      _mailComposerObject.Call("attachImage", path);
    }

    public void SetListener(string listener)
    {
      if (!_hasComposerObj)
      {
        CreateMailComposer(String.Empty);
      }

      _mailComposerObject.Call("setListener", listener);
    }
  }

  /******************************
   * Photo Album Saver
   ******************************/
  public class PhotoAlbumSaver
  {
    /// <summary>
    /// Logs an error and returns when the file is missing; otherwise passes the current activity,
    /// the path and two fixed strings to the Java saver.
    /// </summary>
    public static void SaveToPhotoAlbum(string path)
    {
      if (!File.Exists(path))
      {
        Debug.LogError("Failed saving photo to album - File doesn't exist: " + path);
        return;
      }

      AndroidJavaObject saver = new AndroidJavaObject("com.calmenia.bookengine.abc.DalviZaAbcPhotoAlbumSaver");
      AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

      saver.Call("saveToPhotoAlbum", jo, path, "ABC", "Postcard from ABC");
    }
  }
}
