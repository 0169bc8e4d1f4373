/*
 * Lets the user paint with a crayon brush or an eraser on a canvas whose texture is an offscreen
 * render texture, then saves the result as a PNG under the user data directory. Each frame, Update
 * turns touch movement into prefab stamps spaced 8 units apart. The brush camera renders those
 * stamps into _renderTexture, and OnRenderObject destroys them, so each stamp lives for one frame
 * and the canvas shows only what reached the texture. OnButtonUp changes colour, thickness and
 * mode, or leaves the scene. Awake must run before Start, because Start picks the left or right
 * file name from the flag Awake reads. The Catmull-Rom helpers turn up to four queued points into
 * evenly spaced samples.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Collections;
using System.IO;

namespace Calmenia.BookEngine.TeddyDay
{
    public partial class DalviZaTeddyDayCrayonPainter : MonoBehaviour , AUButtonListener, AUSceneListener
    {
        /// <summary>
        /// Name of the object the puzzle scene leaves behind; Awake reads the left/right choice
        /// from it.
        /// </summary>
        private const string PREVIOUS_SCENE_NAME                = "PREVIOUS_SCENE";
        /// <summary>
        /// Base names for the two saved drawings. Start adds the user data directory and ".png",
        /// giving one file per side.
        /// </summary>
        private const string LEFT_DRAWING_NAME                  = "crayon_drawing_left";
        private const string RIGHT_DRAWING_NAME                 = "crayon_drawing_right";

        private AUSprite _thickness_select_sprite;
        private AUSprite _color_select_sprite;
        private GameObject _mode_select_brush_gameobject;
        private GameObject _mode_select_erase_gameobject;
        /// <summary>
        /// Position in the 3x4 colour grid (0-11), set by the colour buttons; _brush_color holds
        /// the value actually applied to stamps.
        /// </summary>
        private int _brush_color_index = 0;
        /// <summary>
        /// Thickness 0-3, default 1. Update scales each stamp by 1/(4 - index), so the default
        /// gives about 0.33.
        /// </summary>
        private int _brush_thickness_index = 1;
        /// <summary>
        /// Starts as the skyblue swatch, so strokes drawn before any colour tap match the highlight
        /// at grid index 0.
        /// </summary>
        private Color _brush_color = new Color(117.0f / 255.0f, 195.0f / 255.0f, 250.0f / 255.0f);
        /// <summary>
        /// The mode buttons always set these two flags as a pair, so exactly one is true; Update
        /// reads only the brush flag.
        /// </summary>
        private bool _is_brush_selection_mode = true;
        private bool _is_eraser_selection_mode = false;

        private Queue<Vector3> _cv_pts = new Queue<Vector3>();

        /// <summary>
        /// World-space touch points. Update stamps from _prev_pt toward _current_pt, then moves
        /// _prev_pt forward, so each frame draws only new movement.
        /// </summary>
        private Vector3 _current_pt;
        private Vector3 _prev_pt;

        /// <summary>
        /// Target of _brushcamera and the canvas's _MainTex; Start sizes it from the
        /// BrushCameraLayer.
        /// </summary>
        private RenderTexture _renderTexture = null;

        /// <summary>
        /// Stamps created this frame; OnRenderObject destroys them and empties the list.
        /// </summary>
        private List<GameObject> _brushlist = null;

        private float _brush_plane_depth = 0.0f;
        
        

        private Vector2 _design_dim;

        /// <summary>
        /// Full path of the PNG the save button writes; Start chooses it by side.
        /// </summary>
        private string _rendertexture_name;

        public string RenderTextureName {
            get {
                return _rendertexture_name;
            }
            set {
                this._rendertexture_name = value;
            }
        }

        public Texture _canvas_bg_texture;
        /// <summary>
        /// Start points this camera at _renderTexture, so it must be assigned before Start runs.
        /// </summary>
        public Camera _brushcamera;
        private Object _brush_prefab;
        private Object _erase_prefab;

        /// <summary>
        /// Set by the first exit or save tap, so later taps cannot start a second scene change;
        /// only Start resets it.
        /// </summary>
        private bool _isButtonPressed;
        /// <summary>
        /// Defaults to true, so if the previous-scene object is absent the drawing is saved as the
        /// left one.
        /// </summary>
        private bool _isLeftDrawingBeingReplaced = true;

        /// <summary>
        /// Finds the selection highlights and shows brush mode as selected, matching the initial
        /// flags. GameObject.Find returns null when the puzzle scene's object is absent, and the
        /// default side is then kept.
        /// </summary>
        private void Awake()
        {
            _thickness_select_sprite = GameObject.Find("0_Brush_thickness_button_select").GetComponent<AUSprite>();
            _color_select_sprite = GameObject.Find("0_Color_button_select").GetComponent<AUSprite>();
            _mode_select_brush_gameobject = GameObject.Find("0_Mode_select_brush");
            _mode_select_erase_gameobject = GameObject.Find("0_Mode_select_erase");
            _mode_select_brush_gameobject.renderer.enabled = true;
            _mode_select_erase_gameobject.renderer.enabled = false;
            
            GameObject preSceneObj = GameObject.Find(PREVIOUS_SCENE_NAME);
            if(preSceneObj != null)
            {
                // Assumes the previous-scene object has a DalviZaTeddyDayPage4Puzzle component;
                // without it this line throws.
                _isLeftDrawingBeingReplaced = preSceneObj.GetComponent<DalviZaTeddyDayPage4Puzzle>().IsLeftDrawingBeingReplaced;
                Debug.Log("preSceneObj is not null: " + _isLeftDrawingBeingReplaced.ToString()) ;
            }
            
        }

        // Use this for initialization
        void Start()
        {
            // Both prefabs load asynchronously; Update instantiates whichever one the mode needs,
            // so no stamps are made until its callback runs.
            AUAssetLoader.LoadResources(
                new CoroutineManager(this),
                PageManager.Instance.ResourceAssetBundleURL,
                1,
                "DalviZaTeddyDay_brush_Prefab",
                delegate(Object val)
                {
                    _brush_prefab = val;        
                }
            );

            AUAssetLoader.LoadResources(
                new CoroutineManager(this),
                PageManager.Instance.ResourceAssetBundleURL,
                1,
                "DalviZaTeddyDay_erase_Prefab",
                delegate(Object val)
                {
                    _erase_prefab = val;        
                }
            );
            // The layer size sets both the texture's pixels and the camera aspect; e.g. a 1024x768
            // layer gives a 1024x768 texture and aspect 1.333.
            GameObject brushCameraLayer = GameObject.Find("BrushCameraLayer");
            _design_dim = brushCameraLayer.GetComponent<AULayer>().size;

            _renderTexture = new RenderTexture((int)_design_dim.x, (int)_design_dim.y, 24, RenderTextureFormat.ARGB32);
            _renderTexture.Create();
            // DontDestroyOnLoad keeps the texture alive across a scene load, so OnDestroy releases
            // and destroys it explicitly.
            DontDestroyOnLoad(_renderTexture);

            // GL.Clear acts on the active render texture, so this one is swapped in and the
            // previous one restored. Clearing to alpha 0 leaves the canvas transparent wherever
            // nothing is painted.
            RenderTexture cur_rt = RenderTexture.active;
            RenderTexture.active = _renderTexture;
            GL.Clear(true, true, new Color(1.0f, 1.0f, 1.0f, 0.0f));
            RenderTexture.active = cur_rt;


            _brushcamera.targetTexture = _renderTexture;
            _brushcamera.aspect = _design_dim.x / _design_dim.y;

            _brushlist = new List<GameObject>();

            //set temporary texture and partially transparent brush stroke
            GameObject canvas_go = GameObject.Find("canvas");
            // The canvas shows the live render texture, so strokes appear as soon as the brush
            // camera renders them.
            canvas_go.renderer.material.SetTexture("_MainTex", _renderTexture);
            _brushlist = new List<GameObject>();
            
            // Example: with the left drawing chosen in the puzzle scene, the path becomes
            // <userDataDir>/crayon_drawing_left.png.
            if(_isLeftDrawingBeingReplaced)
            {
                _rendertexture_name = PageManager.Instance.userDataDir + "/" + LEFT_DRAWING_NAME + ".png";
            }
            else
            {
                _rendertexture_name = PageManager.Instance.userDataDir + "/" + RIGHT_DRAWING_NAME + ".png";
            }
     
            Debug.Log("_rendertexture_name:" + _rendertexture_name);
            
            this._isButtonPressed = false;

        }

        // Update is called once per frame
        void Update()
        {
            // Every touch writes the same two points, so with several fingers the last touch in
            // the array decides this frame's segment.
            foreach (Touch touch in Input.touches)
            {

                // Began collapses the segment to a point, so a new stroke does not join the spot
                // where the last one stopped.
                if (touch.phase == TouchPhase.Began)
                {
                    _current_pt = Camera.main.ScreenToWorldPoint(touch.position);
                    _prev_pt = _current_pt;
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    _current_pt = Camera.main.ScreenToWorldPoint(touch.position);
                }
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    // Lifting or cancelling also collapses the segment, so the frame in which a
                    // stroke ends draws nothing.
                    _current_pt = Camera.main.ScreenToWorldPoint(touch.position);
                    _prev_pt = _current_pt;
                }
            }

            // With no touches both points are unchanged since the last advance, so mag is 0 and no
            // stamps are made.
            float mag = Vector3.Magnitude(_current_pt - _prev_pt);
            Vector3 normal = Vector3.Normalize(_current_pt - _prev_pt);
            // One stamp per 8 units, rounded up. A 20-unit move gives ceil(2.5) = 3 stamps, 6.67
            // apart, at offsets 0, 6.67 and 13.33. The end point is not stamped here; it becomes
            // next frame's start. Until the needed prefab has loaded, amount is 0.
            int amount = (_is_brush_selection_mode ? _brush_prefab : _erase_prefab) == null ? 0 : (int)Mathf.Ceil(mag / 8.0f);
            // When amount is 0 this division gives NaN or infinity, but the loop below never runs,
            // so the value goes unused.
            float unit = mag / amount;

            for (int a = 0; a < amount; a++)
            {
                GameObject brush_go;
                if (_is_brush_selection_mode)
                {
                    brush_go = (GameObject)Instantiate(_brush_prefab);
                    // Colour is set on each new stamp, so a colour change affects only later
                    // stamps.
                    brush_go.renderer.material.SetColor("_BrushColor", _brush_color);
                }
                else
                {
                    brush_go = (GameObject)Instantiate(_erase_prefab);
                }
                Vector3 newPosition = _prev_pt + unit * a * normal;
                brush_go.transform.position = newPosition;
                // Uniform scale of 1/(4 - thickness): indices 0, 1, 2 and 3 give 0.25, 0.33, 0.5
                // and 1.0.
                brush_go.transform.localScale = new Vector3(1.0f / (4.0f - _brush_thickness_index), 1.0f / (4.0f - _brush_thickness_index), 1.0f / (4.0f - _brush_thickness_index));

                _brushlist.Add(brush_go);
            }

            _prev_pt = _current_pt;

        }

        /// <summary>
        /// Runs after cameras render, so each stamp has been drawn before it is destroyed here and
        /// stamps never pile up in the scene. Destroy takes effect at the end of the frame, so the
        /// list can be cleared at once.
        /// </summary>
        private void OnRenderObject()
        {
            foreach (GameObject go in _brushlist)
            {
                Destroy(go);
            }
            _brushlist.Clear();
        }



        /// <summary>
        /// Compares the released button with each named button in turn, looking each one up by
        /// name, and acts on the first match only.
        /// </summary>
        public void OnButtonUp(AUButton button)
        {
            // Thickness buttons also move and widen the shared highlight sprite under the chosen
            // button.
            if (button == GameObject.Find("Brush_thickness_button_1").GetComponent<AUButton>())
            {
                _brush_thickness_index = 0;

                _thickness_select_sprite.transform.localScale = new Vector3(0.44444445f, 1.0f, 1.0f);
                _thickness_select_sprite.transform.localPosition = new Vector3(714.0f, _thickness_select_sprite.transform.localPosition.y, _thickness_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Brush_thickness_button_2").GetComponent<AUButton>())
            {
                _brush_thickness_index = 1;

                _thickness_select_sprite.transform.localScale = new Vector3(0.6111111f, 1.0f, 1.0f);
                _thickness_select_sprite.transform.localPosition = new Vector3(747.0f, _thickness_select_sprite.transform.localPosition.y, _thickness_select_sprite.transform.localPosition.z);

            }

            else if (button == GameObject.Find("Brush_thickness_button_3").GetComponent<AUButton>())
            {
                _brush_thickness_index = 2;

                _thickness_select_sprite.transform.localScale = new Vector3(0.7777778f, 1.0f, 1.0f);
                _thickness_select_sprite.transform.localPosition = new Vector3(797.0f, _thickness_select_sprite.transform.localPosition.y, _thickness_select_sprite.transform.localPosition.z);

            }
            else if (button == GameObject.Find("Brush_thickness_button_4").GetComponent<AUButton>())
            {
                _brush_thickness_index = 3;

                _thickness_select_sprite.transform.localScale = new Vector3(1.0f , 1.0f, 1.0f );
                _thickness_select_sprite.transform.localPosition = new Vector3(863.0f, _thickness_select_sprite.transform.localPosition.y, _thickness_select_sprite.transform.localPosition.z);

            }

            else if (button == GameObject.Find("Color_button_skyblue").GetComponent<AUButton>())
            {
                // Colours form a grid of 4 columns (x 712, 772, 832, 892) and 3 rows (y 631, 571,
                // 511), with index = row*4 + column. For example, orange is index 10, so row 2,
                // column 2, at (832, 511).
                _brush_color_index = 0;
                // The numerators are floats, so 195.0f / 255 is float division, not integer
                // division.
                _brush_color = new Color((117.0f / 255.0f), (195.0f / 255), (250.0f / 255));
                _color_select_sprite.transform.localPosition = new Vector3(712.0f,  631.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_green").GetComponent<AUButton>())
            {
                _brush_color_index = 1;
                _brush_color = new Color((109.0f / 255.0f), (203.0f / 255), (47.0f / 255));
                _color_select_sprite.transform.localPosition = new Vector3(772.0f, 631.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_ochre").GetComponent<AUButton>())
            {
                _brush_color_index = 2;
                _brush_color = new Color((240.0f / 255.0f), (180.0f / 255), (10.0f / 255));
                _color_select_sprite.transform.localPosition = new Vector3(832.0f, 631.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_grey").GetComponent<AUButton>())
            {
                _brush_color_index = 3;
              _brush_color = new Color((128.0f / 255.0f), (149.0f / 255), (155.0f / 255), (1.0f));
                _color_select_sprite.transform.localPosition = new Vector3(892.0f, 631.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_blue").GetComponent<AUButton>())
            {
                _brush_color_index = 4;
                _brush_color = new Color((44.0f / 255.0f), (114.0f / 255), (196.0f / 255), (1.0f));
                _color_select_sprite.transform.localPosition = new Vector3(712.0f,  571.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_darkgreen").GetComponent<AUButton>())
            {
                _brush_color_index = 5;
                _brush_color = new Color((1.0f / 255.0f), (156.0f / 255), (82.0f / 255));
                _color_select_sprite.transform.localPosition = new Vector3(772.0f, 571.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_brown").GetComponent<AUButton>())
            {
                _brush_color_index = 6;
                _brush_color = new Color((86.0f / 255.0f), (37.0f / 255), (15.0f / 255));
                _color_select_sprite.transform.localPosition = new Vector3(832.0f, 571.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_black").GetComponent<AUButton>())
            {
                _brush_color_index = 7;
                _brush_color = new Color((15.0f / 255.0f), (13.0f / 255), (13.0f / 255));
                _color_select_sprite.transform.localPosition = new Vector3(892.0f, 571.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_red").GetComponent<AUButton>())
            {
                _brush_color_index = 8;
                _brush_color = new Color((230.0f / 255.0f), (3.0f / 255), (3.0f / 255));
                _color_select_sprite.transform.localPosition = new Vector3(712.0f, 511.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_yellow").GetComponent<AUButton>())
            {
                _brush_color_index = 9;
                _brush_color = new Color((255.0f / 255.0f), (230.0f / 255), (0.0f / 255));
                _color_select_sprite.transform.localPosition = new Vector3(772.0f, 511.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_orange").GetComponent<AUButton>())
            {
                _brush_color_index = 10;
                _brush_color = new Color((255.0f / 255.0f), (121.0f / 255), (24.0f / 255)); 
                _color_select_sprite.transform.localPosition = new Vector3(832.0f, 511.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Color_button_white").GetComponent<AUButton>())
            {
                _brush_color_index = 11;
                _brush_color = new Color((248.0f / 255.0f), (240.0f / 255), (225.0f / 255));
                _color_select_sprite.transform.localPosition = new Vector3(892.0f, 511.0f, _color_select_sprite.transform.localPosition.z);
            }
            else if (button == GameObject.Find("Mode_brush_button").GetComponent<AUButton>())
            {
                // The mode buttons swap which highlight renders and set both flags together.
                _mode_select_brush_gameobject.renderer.enabled = true;
                _mode_select_erase_gameobject.renderer.enabled = false;
                _is_eraser_selection_mode = false;
                _is_brush_selection_mode = true;
            }
            else if (button == GameObject.Find("Mode_erase_button").GetComponent<AUButton>())
            {
                _mode_select_brush_gameobject.renderer.enabled = false;
                _mode_select_erase_gameobject.renderer.enabled = true;
                _is_eraser_selection_mode = true;
                _is_brush_selection_mode = false;
            }


            else if (button == GameObject.Find("Button_exit").GetComponent<AUButton>() && !this._isButtonPressed)
            {
                Debug.Log("button exit: " + _isLeftDrawingBeingReplaced.ToString()) ;     
                // The flag is set before the scene change, so a repeat tap during the transition
                // fails the guard.
                this._isButtonPressed = true;
                AUScene.ChangeScene("DalviZaTeddyDayPage4Puzzle", AUSceneTransition.TransitionType.DownOver);
                
            }
            else if(button == GameObject.Find("Button_save").GetComponent<AUButton>() && !this._isButtonPressed)
            {
                this._isButtonPressed = true;
                
                // ReadPixels copies from the active render texture, so _renderTexture is made
                // active for the read and the previous target is restored afterward.
                RenderTexture cur_rt = RenderTexture.active;
                RenderTexture.active = _renderTexture;
                Texture2D tempTexture = new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
                tempTexture.ReadPixels(new Rect(0, 0, _renderTexture.width, _renderTexture.height), 0, 0);
                tempTexture.Apply();
                RenderTexture.active = cur_rt;
                
                // Encodes the readback as PNG and frees the temporary texture. WriteAllBytes
                // replaces any earlier file for this side before the scene changes.
                byte[] data = tempTexture.EncodeToPNG();
                Destroy(tempTexture);

                File.WriteAllBytes(_rendertexture_name, data);
                AUScene.ChangeScene("DalviZaTeddyDayPage4Puzzle", AUSceneTransition.TransitionType.DownOver);
            }
            
        }
        public void OnButtonDown(AUButton button)
        {
        } 

        /// <summary>
        /// Releases and destroys the render texture, destroys the snapshot made in
        /// OnSceneWillChange, and drops references. The bool cast tests whether the Unity object
        /// still exists.
        /// </summary>
        private void OnDestroy()
        {
            if ((bool)_renderTexture)
            {
               _renderTexture.Release();

            }
            DestroyImmediate(_renderTexture);
            Destroy(m_out_texture);
            m_out_texture = null;
            _thickness_select_sprite = null;
            _color_select_sprite = null;
            _mode_select_brush_gameobject = null;
            _mode_select_erase_gameobject = null;
            _brushlist.Clear();
            _brushlist = null;
            _brush_prefab = null;
            _erase_prefab = null;
            _canvas_bg_texture = null;
            _brushcamera = null;
        }

        /// <summary>
        /// Snapshot of the drawing taken in OnSceneWillChange; OnDestroy destroys it.
        /// </summary>
        private Texture2D m_out_texture;

        public void OnSceneTransitionEnded(AUScene scene)
        {
        }

        /// <summary>
        /// Copies the render texture into a new Texture2D and puts it on the canvas, so the canvas
        /// keeps the drawing after OnDestroy frees _renderTexture.
        /// </summary>
        public void OnSceneWillChange(AUScene scene)
        {


            RenderTexture cur_rt = RenderTexture.active;
            RenderTexture.active = _renderTexture;
            m_out_texture = new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
            m_out_texture.ReadPixels(new Rect(0, 0, _renderTexture.width, _renderTexture.height), 0, 0);
            m_out_texture.Apply();
            RenderTexture.active = cur_rt;

            GameObject canvas_go = GameObject.Find("canvas");
            canvas_go.renderer.material.SetTexture("_MainTex", m_out_texture);
        }

        /// <summary>
        /// Uses at most the first four queued points. With 2 points both ends are repeated, so the
        /// curve runs p0 to p1. With 3, the last point is repeated. With 4 or more, only the first
        /// four count. Fewer than 2 points give no samples.
        /// </summary>
        private List<Vector3> DeriveStrokeSamples(Queue<Vector3> cv, float brush_radius)
        {


            Vector3[] pts = cv.ToArray();
            if (pts.Length <= 1)
            {
                return new List<Vector3>();
            }
            else if (pts.Length == 2)
            {
                return DeriveCatmullRomSamples(pts[0], pts[0], pts[1], pts[1], brush_radius);
            }
            else if (pts.Length == 3)
            {
                return DeriveCatmullRomSamples(pts[0], pts[1], pts[2], pts[2], brush_radius);
            }
            else
            {
                return DeriveCatmullRomSamples(pts[0], pts[1], pts[2], pts[3], brush_radius);
            }
        }

        /// <summary>
        /// Evaluate one coordinate of a Catmull-Rom segment through its Bezier control points
        /// </summary>
        private float Evaluate(float p0, float p1, float p2, float p3, float s0, float s1, float s2, float s3, float t)
        {

            // q0..q3 are Bezier control points for the segment p1 to p2, with the lengths s1..s3
            // weighting the tangents. A zero length falls back to the endpoint, which avoids
            // dividing by zero. The result is p1 at t=0 and p2 at t=1.
            float q0 = p1;
            float q1 = s1 == 0 ? p1 : (s1 * s1 * p2 - s2 * s2 * p0 + (2 * s1 * s1 + 3 * s1 * s2 + s2 * s2) * p1) / (3 * s1 * (s1 + s2));
            float q2 = s3 == 0 ? p2 : (s3 * s3 * p1 - s2 * s2 * p3 + (2 * s3 * s3 + 3 * s3 * s2 + s2 * s2) * p2) / (3 * s3 * (s3 + s2));
            float q3 = p2;
            float wt = 1.0f - t;

            float q = wt * wt * wt * q0 + 3 * wt * wt * t * q1 + 3 * wt * t * t * q2 + t * t * t * q3;
            return q;
        }

        private void CubicBezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t, out Vector2 p)
        {
            // t is clamped to [0,1], so t=1.5 returns p3.
            t = Mathf.Clamp01(t);
            float OneMinusT = 1.0f - t;
            p = Mathf.Pow(OneMinusT, 3) * p0 + 3 * Mathf.Pow(OneMinusT, 2) * t * p1 + 3 * OneMinusT * Mathf.Pow(t, 2) * p2 + Mathf.Pow(t, 3) * p3;
        }

        private void UniformCatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t, out Vector2 p)
        {

            // Uniform Catmull-Rom: t=0 gives p1 and t=1 gives p2, while p0 and p3 only shape the
            // tangents.
            p = 0.5f * (2 * p1 + (-p0 + p2) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t * t + (-p0 + 3 * p1 - 3 * p2 + p3) * t * t * t);

        }

        /// <summary>
        /// Derive samples between p1 and p2 of [p0, p1, p2, p3], spaced by half the brush radius.
        /// </summary>
        private List<Vector3> DeriveCatmullRomSamples(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float brush_radius)
        {

            List<Vector3> c_list = new List<Vector3>();

            float half_size = brush_radius / 2.0f;

            float t0;
            float t1;
            float t2;
            float t3;
            Vector2 p0_ = new Vector2(p0.x, p0.y);
            Vector2 p1_ = new Vector2(p1.x, p1.y);
            Vector2 p2_ = new Vector2(p2.x, p2.y);
            Vector2 p3_ = new Vector2(p3.x, p3.y);

            t0 = 0.0f;
            // Knots are square roots of each single segment's length, not running totals; e.g.
            // points 4 apart give 2.
            t1 = Mathf.Sqrt(Vector2.Distance(p0_, p1_));

            float dist_between_p1_p2 = Vector2.Distance(p1_, p2_);

            t2 = Mathf.Sqrt(dist_between_p1_p2);
            t3 = Mathf.Sqrt(Vector2.Distance(p2_, p3_));

            Vector2 p;

            // One sample per half radius along the straight p1-p2 distance. With radius 8 and
            // distance 10, ceil(10/4) = 3 samples at t = 0, 1/3 and 2/3. t=1 is never sampled, so
            // p2 itself is not emitted, and equal p1 and p2 give no samples.
            int nr_samples = Mathf.CeilToInt(dist_between_p1_p2 / half_size);

            for (int i = 0; i < nr_samples; i++)
            {
                float t = ((float)i / nr_samples);

                NonuniformCatmullRom(p0_, p1_, p2_, p3_, t0, t1, t2, t3, t, out p);

                // The curve is computed in 2D, so every sample takes p0's z.
                c_list.Add(new Vector3(p.x, p.y, p0.z));
            }
            return c_list;

        }


    }
}
