/*
 * Touch-driven chalk painting over eight per-colour canvases. The camera named BrushCamera renders
 * into _renderTexture, which is also the main canvas material's _MainTex and is what gets saved.
 * Update turns touch strokes on the canvas backdrop into brush or eraser prefab instances;
 * OnRenderObject destroys them after a render and marks the image dirty. LoadPainting saves the
 * current colour's painting to a PNG and to its canvas when dirty, restacks the canvases, copies
 * the requested canvas into the render texture and loads that colour's grey and colour
 * illustrations. mCurrentColor, mRequestedColor and _is_image_dirty carry state between these
 * steps.
 */
using Calmenia.Runtime.BookEngine;
using UnityEngine;
using System.Collections;
using System.IO;
using Calmenia.BookEngine.ChalkBox;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.ChalkBox
{
	public class CrayonPainter : MonoBehaviour
	{
	    private ICrayonPainter mListener;
	    /// <summary>
	    /// Gates every MyDebugLog call; with it false, only direct Debug calls print.
	    /// </summary>
	    private Boolean _is_debug_mode = false;
	    private Boolean _is_brush_selection_mode = false;
	    private Boolean _is_eraser_selection_mode = false;
	    /// <summary>
	    /// Set by OnRenderObject once brush instances have been rendered; cleared after a save.
	    /// SaveCurrentPainting writes nothing while it is false.
	    /// </summary>
	    private bool _is_image_dirty = false;
	    /// <summary>
	    /// World-space touch points. Update draws from _prev_pt to _current_pt, then moves _prev_pt
	    /// forward.
	    /// </summary>
	    private Vector3 _current_pt;
	    private Vector3 _prev_pt;
	    /// <summary>
	    /// Sized to the BrushCameraLayer in Start; LoadPaintingToRenderTexture waits until it
	    /// exists.
	    /// </summary>
	    private RenderTexture _renderTexture;

	    private GameObject mCanvasShader;
	    private GameObject mGoCanvasBG;
	    private GameObject mGoPageBG;
	    private GameObject mEraseButton;

	    private GameObject mCanvasBlue;
	    private GameObject mCanvasYellow;
	    private GameObject mCanvasBrown;
	    private GameObject mCanvasGreen;
	    private GameObject mCanvasPurple;
	    private GameObject mCanvasBlack;
	    private GameObject mCanvasWhite;
	    private GameObject mCanvasRed;
	    /// <summary>
	    /// Counts successful PNG loads from loadAllBackground; it is only incremented, and reset if
	    /// it is found non-zero.
	    /// </summary>
	    private int mNumPaintingLoaded = 0;

	    /// <summary>
	    /// Brush instances spawned this frame, destroyed in OnRenderObject.
	    /// </summary>
	    private List<GameObject> _brushlist;
	    private Vector2 _design_dim;
	    private string _rendertexture_name;
	    /// <summary>
	    /// Both prefabs stay null until their asynchronous loads in Start call back.
	    /// </summary>
	    private UnityEngine.Object _brush_prefab;
	    private UnityEngine.Object _erase_prefab;

	    public Camera _brushcamera;
	    public GameObject mCurrentChalkStick;
	    public GameObject mCurrentChalkStickShadow;
	    /// <summary>
	    /// The texture handed to every new brush or eraser instance as _BackgroundTex.
	    /// </summary>
	    public Texture mBackgroundTex;

	    /// <summary>
	    /// Colour whose painting is in the render texture, for example "Green". It is set only when
	    /// LoadPaintingToRenderTexture finishes.
	    /// </summary>
	    private string mCurrentColor = null;
	    /// <summary>
	    /// Colour waiting to be loaded. A later LoadPainting overwrites it before an earlier load
	    /// finishes.
	    /// </summary>
	    private string mRequestedColor = null;
	    private BackGroundType mCollidedBackGroundType = BackGroundType.None;

	    /// <summary>
	    /// Done in Awake so _brushcamera is set before any Start runs, including this one.
	    /// </summary>
	    void Awake()
	    {
	        _brushcamera = GameObject.Find("BrushCamera").camera;
	    }

	    // Use this for initialization
	    void Start()
	    {

	        GameObject go_lyr_brushcamera = GameObject.Find("BrushCameraLayer");
	        mEraseButton = GameObject.Find("EraserButton");

	        // The layer's size gives the render texture's pixel size and the camera aspect; for
	        // example 1024 by 768 gives an aspect of about 1.333.
	        _design_dim = go_lyr_brushcamera.GetComponent<AULayer>().size;
	        _renderTexture = new RenderTexture((int)_design_dim.x, (int)_design_dim.y, 24, RenderTextureFormat.ARGB32);
	        _renderTexture.Create();

	        // GL.Clear acts on the active render texture, so this one is made active briefly and
	        // the previous one is restored. It clears to white with zero alpha.
	        RenderTexture temp = RenderTexture.active;
	        RenderTexture.active = _renderTexture;
	        GL.Clear(true, true, new Color(1.0f, 1.0f, 1.0f, 0f));
	        RenderTexture.active = temp;

	        _brushcamera.targetTexture = _renderTexture;
	        _brushcamera.aspect = _design_dim.x / _design_dim.y;

	        _brushlist = new List<GameObject>();

	        mCanvasShader = GameObject.Find("canvas");
	        mCanvasBlue = GameObject.Find("canvas_blue");
	        mCanvasYellow = GameObject.Find("canvas_yellow");
	        mCanvasBrown = GameObject.Find("canvas_brown");
	        mCanvasGreen = GameObject.Find("canvas_green");
	        mCanvasPurple = GameObject.Find("canvas_purple");
	        mCanvasBlack = GameObject.Find("canvas_black");
	        mCanvasWhite = GameObject.Find("canvas_white");
	        mCanvasRed = GameObject.Find("canvas_red");

	        mGoCanvasBG = GameObject.Find("CanvasBG");
	        mGoPageBG = GameObject.Find("PageBG");

	        loadAllBackground();

	        // The canvas shows the live render texture, so strokes appear as they are rendered.
	        mCanvasShader.renderer.material.SetTexture("_MainTex", _renderTexture);

	        // Coming from the transition level, the canvas stays hidden until
	        // LoadPaintingToRenderTexture enables it again.
	        if (EventManager.mApplicationPreviousLoadedLevelName == "CalmeniaBkEngChalkBoxTransitionPhase")
	            mCanvasShader.renderer.enabled = false;

	        _brushlist = new List<GameObject>();

	        AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "brush_Prefab", delegate(UnityEngine.Object val)
	        {
	            _brush_prefab = val;
	        });
	        AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "erase_Prefab", delegate(UnityEngine.Object val)
	        {
	            _erase_prefab = val;
	        });
	    }

	    private void MyDebugLog(string s)
	    {
	        if (_is_debug_mode && Debug.isDebugBuild)
	        {
	            Debug.Log(s);
	        }
	    }

	    public string GetCurrentColor()
	    {
	        return mCurrentColor;
	    }
	    private void loadAllBackground()
	    {
	        // A non-zero count means an earlier load already ran; the count restarts so it
	        // reflects this round only.
	        if (mNumPaintingLoaded != 0)
	        {
	            UnityEngine.Debug.LogError("something wrong with painting count = " + mNumPaintingLoaded + " which was loaded. Resetting to 0");
	            mNumPaintingLoaded = 0;
	        }

	        // The eight loads run as separate coroutines and may finish in any order. Colours with
	        // no saved file keep their existing texture.
	        StartCoroutine(LoadParticularPainting("Blue", mCanvasBlue));
	        StartCoroutine(LoadParticularPainting("Yellow", mCanvasYellow));
	        StartCoroutine(LoadParticularPainting("Brown", mCanvasBrown));
	        StartCoroutine(LoadParticularPainting("Green", mCanvasGreen));
	        StartCoroutine(LoadParticularPainting("Purple", mCanvasPurple));
	        StartCoroutine(LoadParticularPainting("Black", mCanvasBlack));
	        StartCoroutine(LoadParticularPainting("White", mCanvasWhite));
	        StartCoroutine(LoadParticularPainting("Red", mCanvasRed));
	    }

	    public IEnumerator LoadParticularPainting(string color, GameObject canvas_color)
	    {
	        // Same path that SaveCurrentPainting writes, for example persistentDataPath +
	        // "/chalkbox/Blue.png".
	        string path = Application.persistentDataPath + "/chalkbox/" + color + ".png";
	        if (!File.Exists(path))
	        {
	            MyDebugLog("Load request for path = " + path + " failed, File not found.");
	            yield break;
	        }

	        WWW www = new WWW("file://" + path);
	        yield return www;

	        if (www.error == null)
	        {
	            canvas_color.renderer.material.mainTexture = www.texture;
	            mNumPaintingLoaded++;
	            MyDebugLog("loaded painting for color " + color + " count is " + mNumPaintingLoaded);
	        }
	        else
	        {
	            Debug.LogError("error while loading background files for color " + color);
	        }

	        // The WWW is disposed on both success and error, then unused assets are released.
	        www.Dispose();
	        www = null;
	        Resources.UnloadUnusedAssets();
	    }
	    public void SetCurrentChalkStick(string color)
	    {
	        MyDebugLog("setting sticks for color " + color);
	        // An empty or null colour clears both stick references; UpdateChalkStickPosition in
	        // brush mode then has no stick to move.
	        if (color == null || color == string.Empty)
	        {
	            mCurrentChalkStick = null;
	            mCurrentChalkStickShadow = null;
	            Debug.LogError("Current chalkstick empty");
	            return;
	        }

	        // GameObject.Find returns null when no object of that name exists, for example
	        // "ChalkAnimationStickRed".
	        mCurrentChalkStick = GameObject.Find("ChalkAnimationStick" + color);
	        mCurrentChalkStickShadow = GameObject.Find("ChalkAnimationShadow" + color);
	    }

	    #region Background Load Save operations 


	    public void LoadPainting(string color)
	    {
	        // Asking again for the colour already shown only cancels any pending request; nothing
	        // is saved or reloaded.
	        if (mCurrentColor == color)
	        {
	            MyDebugLog("Canvas for color " + color + " already loaded, ignoring.");
	            mRequestedColor = null;
	            return;
	        }
	        // The actual work starts one frame later in SaveAndLoad.
	        mRequestedColor = color;
	        StartCoroutine(SaveAndLoad());
	    }

	    /// <summary>
	    /// The index order matches loadAllBackground and color2phaseNumber, so index i maps to
	    /// phase i+2; for example, 5 gives "Black", which gives "07". Any index outside 0 to 7
	    /// gives "Blue".
	    /// </summary>
	    public string getColorName(int index)
	    {
	        switch (index)
	        {
	            case 0:
	                return "Blue";
	            case 1:
	                return "Yellow";
	            case 2:
	                return "Brown";
	            case 3:
	                return "Green";
	            case 4:
	                return "Purple";
	            case 5:
	                return "Black";
	            case 6:
	                return "White";
	            case 7:
	                return "Red";
	            default:
	                return "Blue";
	        }
	    }
	    /// <summary>
	    /// The match is case-sensitive. An unknown colour returns the single-character string "0".
	    /// </summary>
	    public string color2phaseNumber(string color)
	    {
	        if (color == "Blue")
	            return "02";
	        if (color == "Yellow")
	            return "03";
	        if (color == "Brown")
	            return "04";
	        if (color == "Green")
	            return "05";
	        if (color == "Purple")
	            return "06";
	        if (color == "Black")
	            return "07";
	        if (color == "White")
	            return "08";
	        if (color == "Red")
	            return "09";
	        if (Debug.isDebugBuild)
	            Debug.Log("Error. No matching color");
	        return "0";
	    }

	    public void SaveCurrentPainting()
	    {
	        // Nothing is written before a colour has finished loading or when no stroke has been
	        // rendered since the last save.
	        if (mCurrentColor == null || !_is_image_dirty)
	        {
	            if (_is_debug_mode)
	                UnityEngine.Debug.Log("Not saving any background for color :" + mCurrentColor);
	            return;
	        }
	        string path = Application.persistentDataPath + "/chalkbox/" + mCurrentColor + ".png";
	        SaveRenderTextureToPngAndPainting(path);
	    }

	    void LoadRequestedPainting()
	    {
	        if (mRequestedColor == null)
	        {
	            if (_is_debug_mode)
	                UnityEngine.Debug.LogError("Request color to load is null, inconsitent behaviour");
	            return;
	        }
	        // Builds the lower-case canvas name used in Start, for example "Yellow" becomes
	        // "canvas_yellow".
	        StartCoroutine(LoadPaintingToRenderTexture("canvas_" + mRequestedColor.ToLower()));
	    }

	    void SaveRenderTextureToPngAndPainting(string filePath)
	    {
	        // ReadPixels reads from the active render texture, so _renderTexture is made active
	        // for the read and the previous one is restored afterwards.
	        RenderTexture currentActiveRT = RenderTexture.active;
	        RenderTexture.active = _renderTexture;

	        Texture2D tex = new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
	        tex.ReadPixels(new Rect(0, 0, _renderTexture.width, _renderTexture.height), 0, 0);
	        tex.Apply();
	        RenderTexture.active = currentActiveRT;

	        // The saved image also replaces the canvas texture in memory, so a later reload of
	        // this colour gets it without reading the file.
	        GameObject paintingObj = GameObject.Find("canvas_" + mCurrentColor.ToLower());

	        paintingObj.renderer.material.mainTexture = tex;

	        // The PNG is written by the FileIO component on the canvas object.
	        mCanvasShader.GetComponent<FileIO>().SaveTextureAsPng(tex, filePath);
	        _is_image_dirty = false;

	        Resources.UnloadUnusedAssets();
	    }

	    private IEnumerator SaveAndLoad()
	    {
	        MyDebugLog("current color is " + mCurrentColor + " new color is " + mRequestedColor);
	        // Waits one frame. The order then matters: the current painting must be read out
	        // before LoadRequestedPainting blits over the render texture.
	        yield return null;
	        SaveCurrentPainting();
	        RepositionCanvases();
	        LoadRequestedPainting();
	        Resources.UnloadUnusedAssets();
	    }

	    /// <summary>
	    /// The idea is simple.
	    /// Layering of the Painting from blue <-> Black <-> White <-> Red always should be the same
	    /// else, it starts to become inconsistent
	    /// </summary>
	    private void RepositionCanvases()
	    {
	        // Canvases before the requested colour in the Blue-to-Red order get z = -1.1, -1.2 and
	        // so on, and the requested and later ones get z = -4000. For Green that is Blue -1.1,
	        // Yellow -1.2, Brown -1.3, and the rest -4000. An unknown colour leaves every position
	        // unchanged.
	        if (mRequestedColor == "Blue")
	        {
	            mCanvasBlue.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasYellow.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasBrown.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasGreen.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasPurple.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasBlack.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasWhite.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasRed.transform.localPosition = new Vector3(0, 0, -4000f);
	        }
	        else if (mRequestedColor == "Yellow")
	        {
	            mCanvasBlue.transform.localPosition = new Vector3(0, 0, -1.1f);
	            mCanvasYellow.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasBrown.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasGreen.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasPurple.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasBlack.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasWhite.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasRed.transform.localPosition = new Vector3(0, 0, -4000f);
	        }
	        else if (mRequestedColor == "Brown")
	        {
	            mCanvasBlue.transform.localPosition = new Vector3(0, 0, -1.1f);
	            mCanvasYellow.transform.localPosition = new Vector3(0, 0, -1.2f);
	            mCanvasBrown.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasGreen.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasPurple.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasBlack.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasWhite.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasRed.transform.localPosition = new Vector3(0, 0, -4000f);
	        }
	        else if (mRequestedColor == "Green")
	        {
	            mCanvasBlue.transform.localPosition = new Vector3(0, 0, -1.1f);
	            mCanvasYellow.transform.localPosition = new Vector3(0, 0, -1.2f);
	            mCanvasBrown.transform.localPosition = new Vector3(0, 0, -1.3f);
	            mCanvasGreen.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasPurple.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasBlack.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasWhite.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasRed.transform.localPosition = new Vector3(0, 0, -4000f);
	        }
	        else if (mRequestedColor == "Purple")
	        {
	            mCanvasBlue.transform.localPosition = new Vector3(0, 0, -1.1f);
	            mCanvasYellow.transform.localPosition = new Vector3(0, 0, -1.2f);
	            mCanvasBrown.transform.localPosition = new Vector3(0, 0, -1.3f);
	            mCanvasGreen.transform.localPosition = new Vector3(0, 0, -1.4f);
	            mCanvasPurple.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasBlack.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasWhite.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasRed.transform.localPosition = new Vector3(0, 0, -4000f);
	        }
	        else if (mRequestedColor == "Black")
	        {
	            mCanvasBlue.transform.localPosition = new Vector3(0, 0, -1.1f);
	            mCanvasYellow.transform.localPosition = new Vector3(0, 0, -1.2f);
	            mCanvasBrown.transform.localPosition = new Vector3(0, 0, -1.3f);
	            mCanvasGreen.transform.localPosition = new Vector3(0, 0, -1.4f);
	            mCanvasPurple.transform.localPosition = new Vector3(0, 0, -1.5f);
	            mCanvasBlack.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasWhite.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasRed.transform.localPosition = new Vector3(0, 0, -4000f);
	        }
	        else if (mRequestedColor == "White")
	        {
	            mCanvasBlue.transform.localPosition = new Vector3(0, 0, -1.1f);
	            mCanvasYellow.transform.localPosition = new Vector3(0, 0, -1.2f);
	            mCanvasBrown.transform.localPosition = new Vector3(0, 0, -1.3f);
	            mCanvasGreen.transform.localPosition = new Vector3(0, 0, -1.4f);
	            mCanvasPurple.transform.localPosition = new Vector3(0, 0, -1.5f);
	            mCanvasBlack.transform.localPosition = new Vector3(0, 0, -1.6f);
	            mCanvasWhite.transform.localPosition = new Vector3(0, 0, -4000f);
	            mCanvasRed.transform.localPosition = new Vector3(0, 0, -4000f);
	        }
	        else if (mRequestedColor == "Red")
	        {
	            mCanvasBlue.transform.localPosition = new Vector3(0, 0, -1.1f);
	            mCanvasYellow.transform.localPosition = new Vector3(0, 0, -1.2f);
	            mCanvasBrown.transform.localPosition = new Vector3(0, 0, -1.3f);
	            mCanvasGreen.transform.localPosition = new Vector3(0, 0, -1.4f);
	            mCanvasPurple.transform.localPosition = new Vector3(0, 0, -1.5f);
	            mCanvasBlack.transform.localPosition = new Vector3(0, 0, -1.6f);
	            mCanvasWhite.transform.localPosition = new Vector3(0, 0, -1.7f);
	            mCanvasRed.transform.localPosition = new Vector3(0, 0, -4000f);
	        }
	    }

	    public IEnumerator LoadPaintingToRenderTexture(string paintingObjectName)
	    {
	        // The canvas stays hidden until both illustrations are in place. On the early exit
	        // below it stays hidden and mCurrentColor is unchanged.
	        mCanvasShader.renderer.enabled = false;
	        // A local copy, because mRequestedColor can change while this coroutine waits.
	        string requestedColor = mRequestedColor;

	        Texture2D tex = (Texture2D)GameObject.Find(paintingObjectName).renderer.material.mainTexture;
	        if (tex == null)
	        {
	            MyDebugLog("texture is null");
	            yield break;
	        }
	        while (true)
	        {
	            // Waits frame by frame until Start has created the render texture.
	            if (this._renderTexture == null)
	            {
	                MyDebugLog("render tex is null");

	                yield return null;
	            }
	            else
	            {
	                MyDebugLog("_render tex is not null, proceeding");
	                break;
	            }
	        }

	        // Clears whatever render target is active, then Blit copies the saved canvas image
	        // into the render texture.
	        GL.Clear(true, true, new Color(1.0f, 1.0f, 1.0f, 0f));
	        Graphics.Blit(tex, this._renderTexture);

	        MyDebugLog("loading render texture. Current color is " + requestedColor);


	        // Both slots are emptied so the wait loop below can tell when both new textures have
	        // arrived.
	        mCanvasShader.renderer.material.SetTexture("_GrayScale", null);
	        mCanvasShader.renderer.material.SetTexture("_ColoredImage", null);
	        MyDebugLog("ColoredImage = " + mCanvasShader.renderer.material.GetTexture("_ColoredImage"));
	        MyDebugLog("GrayScaleImage = " + mCanvasShader.renderer.material.GetTexture("_GrayScale"));
	        String phase_number = color2phaseNumber(requestedColor);

	        // The path is built from the colour and its phase, for example Yellow gives
	        // "sprites/yellow/Phase03_illustration_grey".
	        AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "sprites/" + requestedColor.ToLower() + "/Phase" + phase_number + "_illustration_grey", delegate(UnityEngine.Object val)
	        {
	            mCanvasShader.renderer.material.SetTexture("_GrayScale", (Texture2D)val);
	        });

	        AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, "sprites/" + requestedColor.ToLower() + "/Phase" + phase_number + "_illustration_color", delegate(UnityEngine.Object val)
	        {
	            Texture2D t = (Texture2D)val;
	            mCanvasShader.renderer.material.SetTexture("_ColoredImage", t);
	            // Brushes use the colour illustration until setBrushTexture picks again.
	            mBackgroundTex = t;
	        });

	        // Polls every frame; if either load never calls back, this loop never ends.
	        while (true)
	        {
	            if (mCanvasShader.renderer.material.GetTexture("_ColoredImage") == null ||
	                mCanvasShader.renderer.material.GetTexture("_GrayScale") == null)
	            {
	                MyDebugLog("Resource is not loaded yet. Gray and color image load waiting");
	                yield return null;
	                continue;
	            }
	            break;
	        }
	        mCurrentColor = requestedColor;
	        // The request is cleared only if no newer LoadPainting arrived during the load.
	        if (mRequestedColor == requestedColor)
	            mRequestedColor = null;
	        mCanvasShader.renderer.enabled = true;
	    }
	    #endregion

	    /// <summary>
	    /// The eraser gets the grey illustration and the brush gets the colour one; call this after
	    /// a mode change so new instances get the matching texture.
	    /// </summary>
	    public void setBrushTexture()
	    {
	        if (_is_eraser_selection_mode)
	            mBackgroundTex = mCanvasShader.renderer.material.GetTexture("_GrayScale");
	        else
	            mBackgroundTex = mCanvasShader.renderer.material.GetTexture("_ColoredImage");
	    }
	    public void DisablePaintingMode()
	    {
	        _is_brush_selection_mode = false;
	        _is_eraser_selection_mode = false;
	    }
	    public void DisableBrushMode()
	    {
	        _is_brush_selection_mode = false;
	    }
	    public void DisableEraserMode()
	    {
	        _is_eraser_selection_mode = false;
	    }
	    /// <summary>
	    /// Enabling brush or eraser mode turns the other off; Update ignores touches while both are
	    /// off.
	    /// </summary>
	    public void EnableBrushMode()
	    {
	        _is_brush_selection_mode = true;
	        _is_eraser_selection_mode = false;
	    }
	    public void EnableEraserMode()
	    {

	        _is_brush_selection_mode = false;
	        _is_eraser_selection_mode = true;
	    }

	    /// <summary>
	    /// Which backdrop is under the current touch point; None covers no hit and any other
	    /// object.
	    /// </summary>
	    private enum BackGroundType
	    {
	        CanvasBG, PageBG, None
	    }

	    void GetCollidingBackGroundType()
	    {
	        Ray ray = new Ray();
	        // Converts the world point back to a screen point and casts a ray from the main camera
	        // through it.
	        ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(_current_pt));
	        RaycastHit hit;
	        Physics.Raycast(ray, out hit);
	        // Reset before the test, so a miss leaves None; the hit's collider is null when the
	        // ray hits nothing.
	        mCollidedBackGroundType = BackGroundType.None;
	        if (hit.collider != null)
	        {
	            if (hit.collider.gameObject == mGoCanvasBG)
	            {
	                mCollidedBackGroundType = BackGroundType.CanvasBG;
	            }
	            else if (hit.collider.gameObject == mGoPageBG)
	            {
	                mCollidedBackGroundType = BackGroundType.PageBG;
	            }
	        }
	    }

	    private void UpdateChalkStickPosition()
	    {
	        if (_is_brush_selection_mode)
	        {

	            // The shadow sits 17 units left and 1 unit down from the touch point, at a
	            // different depth from the stick.
	            Vector3 temp_vector = new Vector3(_current_pt.x - 17, _current_pt.y - 1, -3);
	            mCurrentChalkStick.transform.position = new Vector3(_current_pt.x, _current_pt.y, -3.1f);
	            mCurrentChalkStickShadow.transform.position = temp_vector;
	        }
	        else
	        {
	            // In eraser mode, the eraser button follows the touch, offset 50 units left and 40
	            // units up.
	            mEraseButton.transform.position = new Vector3(_current_pt.x - 50, _current_pt.y + 40, -5);
	        }
	    }

	    /// <summary>
	    /// Acts only when the touch is over either backdrop. The stick image name comes from the
	    /// phase, for example Red gives "Phase09_ChalkButtonActive".
	    /// </summary>
	    private void SetPaintingStickUp()
	    {
	        if (mCollidedBackGroundType != BackGroundType.CanvasBG && mCollidedBackGroundType != BackGroundType.PageBG)
	        {
	            return;
	        }
	        mCurrentChalkStick.GetComponent<AUSprite>().SetImage("Phase" + color2phaseNumber(mCurrentColor) + "_ChalkButtonActive");
	        mCurrentChalkStickShadow.GetComponent<AUSprite>().SetImage("Phase" + color2phaseNumber(mCurrentColor) + "_ChalkButtonActiveShadow");
	        UpdateChalkStickPosition();
	    }

	    private void SetPaintingStickDown()
	    {
	        if (mCollidedBackGroundType != BackGroundType.CanvasBG && mCollidedBackGroundType != BackGroundType.PageBG)
	        {
	            return;
	        }
	        mCurrentChalkStick.GetComponent<AUSprite>().SetImage("Phase" + color2phaseNumber(mCurrentColor) + "_ChalkButtonInActive");
	        mCurrentChalkStickShadow.GetComponent<AUSprite>().SetImage("Phase" + color2phaseNumber(mCurrentColor) + "_ChalkButtonInActiveShadow");
	        
	        UpdateChalkStickPosition();
	    }
	    // Update is called once per frame
	    void Update()
	    {
	        // Only an empty string stops input here; a null colour passes this check.
	        if ((!_is_eraser_selection_mode && !_is_brush_selection_mode) || mCurrentColor == string.Empty)
	            return;

	        // All touches write the same two points, so several fingers share one stroke.
	        foreach (Touch t in Input.touches)
	        {
	            Vector3 input_vec;

	            // A new touch sets both points to the same spot, giving a zero-length segment and
	            // a single brush instance below.
	            if (t.phase == TouchPhase.Began)
	            {
	                input_vec = Camera.main.ScreenToWorldPoint(t.position);
	                _prev_pt = _current_pt = input_vec;
	                GetCollidingBackGroundType();
	                SetPaintingStickUp();
	            }
	            else if (t.phase == TouchPhase.Moved)
	            {
	                input_vec = Camera.main.ScreenToWorldPoint(t.position);
	                // An unchanged position returns from Update entirely, so nothing is drawn this
	                // frame.
	                if (_current_pt == input_vec)
	                    return;
	                _current_pt = input_vec;
	                GetCollidingBackGroundType();
	                // Only _current_pt moves; _prev_pt stays at the last drawn point, so the
	                // segment below bridges the gap.
	                continue;
	            }
	            else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
	            {
	                input_vec = Camera.main.ScreenToWorldPoint(t.position);
	                _prev_pt = _current_pt = input_vec;
	                SetPaintingStickDown();
	                // Resetting to None makes the code below return without drawing for the lifted
	                // touch.
	                mCollidedBackGroundType = BackGroundType.None;
	            }
	        }
	        // Drawing happens only over CanvasBG; over PageBG the stick just follows the touch.
	        if (mCollidedBackGroundType != BackGroundType.CanvasBG)
	        {
	            if (mCollidedBackGroundType == BackGroundType.PageBG)
	                UpdateChalkStickPosition();
	            return;
	        }

	        float _current_distance = Vector3.Magnitude(_current_pt - _prev_pt);

	        Vector3 _current_direction = Vector3.Normalize(_current_pt - _prev_pt);
	        // Places one instance per 8 units plus one. For example, a distance of 20 gives
	        // ceil(2.5) + 1 = 4 instances spaced 5 apart, at offsets 0, 5, 10 and 15 from
	        // _prev_pt.
	        int _num_images = (int)Mathf.Ceil(_current_distance / 8f) + 1;
	        float dist_delta = _current_distance / _num_images;

	        int type = 1;

	        for (int i = 0; i < _num_images; ++i)
	        {
	            GameObject go_brush;
	            if (_is_brush_selection_mode)
	            {
	                // Instantiate needs the prefab loaded in Start to have arrived.
	                go_brush = (GameObject)Instantiate(_brush_prefab);
	                go_brush.renderer.material.SetTexture("_BackgroundTex", mBackgroundTex);
	                type = 1;
	            }
	            else
	            {
	                go_brush = (GameObject)Instantiate(_erase_prefab);
	                go_brush.renderer.material.SetTexture("_BackgroundTex", mBackgroundTex);
	                type = 3;
	            }
	            UpdateChalkStickPosition();
	            // The scale is 1/(4 - type): a brush (type 1) gets 1/3, and an eraser (type 3)
	            // gets 1.
	            go_brush.transform.localScale = new Vector3(1.0f / (4f - type), 
	                                                        1.0f / (4f - type), 
	                                                        1.0f / (4f - type));

	            Vector3 temp_point = _prev_pt + dist_delta * i * _current_direction;
	            // The whole position, z included, is scaled by 0.9.
	            go_brush.transform.position = temp_point * 0.9f;
	            _brushlist.Add(go_brush);
	        }
	        // The next frame's segment starts where this one ended.
	        _prev_pt = _current_pt;
	    }

	    /// <summary>
	    /// Runs after a camera renders; the stroke instances live only until then, and their
	    /// removal marks the image as changed for the next save.
	    /// </summary>
	    void OnRenderObject()
	    {
	        if (_brushlist.Count == 0)
	            return;

	        foreach (GameObject go in _brushlist)
	        {
	            Destroy(go);
	        }
	        _is_image_dirty = true;
	        _brushlist.Clear();
	    }


	    public void SetListener(ICrayonPainter listener)
	    {
	        mListener = listener;
	    }
	}
}
