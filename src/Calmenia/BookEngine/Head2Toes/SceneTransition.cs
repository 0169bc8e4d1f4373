/*
 * Plays a visual transition from the previous page's scene to the current one by animating two
 * layers attached to the main camera. The outgoing layer shows the previous scene, either live
 * through a render texture or as a still image, and the incoming layer shows a one-off render of
 * the current scene. ConfigTransition starts the process: it copies the type, speed and
 * keep-animating flag from the previous scene and builds the outgoing layer. It then runs a
 * coroutine on the scene that captures the incoming image and wires the chosen type into two
 * shared AUBasicAnim<Vector3> animations. The owner must call Update every frame and call
 * StopTransition, which acts only once both animations have stopped, then destroys layers, tiles,
 * textures and the previous scene.
 */
using System.Collections;

using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes {
    
    /// <summary>
    /// Holds the per-scene transition settings and the state of one transition in progress; it has
    /// no base class, so its coroutine and component lookups go through the AUScene held in Scene.
    /// </summary>
    public class AUSceneTransition {
    /// <summary>
    /// Branches in ConfigScreenShotTranstionTypes match every value except Default, None and
    /// NumOfTransitionTypes, so those three get no animation targets or ranges;
    /// NumOfTransitionTypes sits last, so its integer value equals the count of values before it.
    /// </summary>
    public enum TransitionType
    {
        Default,
        None,
        MoveLeft,
        MoveRight,
        MoveUp,
        MoveDown,
        BothMoveLeft,
        BothMoveRight,
        BothMoveUp,
        BothMoveDown,
        LeftOver,
        RightOver,
        UpOver,
        DownOver,
        ZoomInOut,
        RotoZoomCInCOut,
        RotoZoomCInCCOut,
        RotoZoomCCInCOut,
        RotoZoomCCInCCOut,
        JumpZoomLeft,
        JumpZoomRight,
        ShrinkGrow,
        Fade,
        TurnOffTiles,
        SplitCols,
        SplitRows,
        FadeOutTRTiles,
        FadeOutBLTiles,
        PageCurlForward,
        PageCurlBack,
        NumOfTransitionTypes
    }

    /// <summary>
    /// Name given to the outgoing layer in CreateTransitionLayer and used again with
    /// GameObject.Find in ConfigTransition to fetch it.
    /// </summary>
    private const string TRANSITION_LAYER_NAME = "TRANSITION_LAYER";
    /// <summary>
    /// Name given to the incoming layer; nothing in this class looks it up by name.
    /// </summary>
    private const string NEXT_TRANSITION_LAYER_NAME = "NEXT_TRANSITION_LAYER";
    /// <summary>
    /// Speeds are turned into durations by division: at 0.8, the usual 1.0f / speed gives 1.25
    /// seconds per animation.
    /// </summary>
    private const float DEFAULT_TRANSITION_SPEED = 0.8f;
    /// <summary>
    /// Z used to park layers and to place the temporary capture camera; CreateNextSceenShot puts
    /// the scene layer at -9900, 100 units ahead of that camera and inside its 0.1 to 1000 clip
    /// range.
    /// </summary>
    private const float FAR_Z_VALUE = -10000;

    /// <summary>
    /// The scene being entered; it must be set through Scene before ConfigTransition, which
    /// registers it on both animations and runs the setup coroutine on it.
    /// </summary>
    private AUScene _scene = null;
    /// <summary>
    /// The outgoing scene and its camera; both are destroyed at the end of the coroutine when the
    /// previous scene does not keep animating, otherwise in StopTransition.
    /// </summary>
    private AUScene _previousScene = null;
    private Camera _previousCam = null;
    /// <summary>
    /// Outgoing layer showing the previous scene, parented to the main camera at a quarter of its
    /// near-to-far depth.
    /// </summary>
    private AULayer _transitionLayer = null;
    /// <summary>
    /// Incoming layer holding the render of the current scene, placed one unit deeper than the
    /// outgoing layer.
    /// </summary>
    private AULayer _nextLayer = null;

    /// <summary>
    /// These settings are exposed as transitionType, transitionSpeed and keepAnimating; the
    /// transition actually played is driven by the previous AUScene's properties of the same names,
    /// copied into the _preScene fields.
    /// </summary>
    [SerializeField]
    private TransitionType _transitionType = TransitionType.None;
    [SerializeField]
    private float _transitionSpeed = DEFAULT_TRANSITION_SPEED;
    [SerializeField]
    private bool _keepAnimating = true;

    /// <summary>
    /// Copies of the previous scene's settings taken in ConfigTransition; every branch and the
    /// cleanup read these, not the serialized fields.
    /// </summary>
    private TransitionType _preSceneTransitionType = TransitionType.None;
    private float _preSceneTransitionSpeed = DEFAULT_TRANSITION_SPEED;
    private bool _preSceneKeepAnimating = true;

    /// <summary>
    /// World position of the scene layer recorded before the capture moves it; the Move branches
    /// and RestoreScene put it back.
    /// </summary>
    private Vector3 _scene_layer_orig_position;

    /// <summary>
    /// Still image of the previous page: it is the outgoing texture when the previous scene does
    /// not keep animating, the texture for all tiles, and one input to PageCurl. StopTransition
    /// destroys it.
    /// </summary>
    private Texture2D _prePageRenderTexture;
    /// <summary>
    /// Render target for the current scene's capture; it is recreated on each capture and destroyed
    /// in StopTransition.
    /// </summary>
    private RenderTexture _nextPageRenderTexture;

    /// <summary>
    /// Drives the outgoing side; each branch adds a target callback that maps the Vector3 value,
    /// eased with EaseInOut, onto position, rotation, scale, opacity or tiles.
    /// </summary>
    private AUBasicAnim<Vector3> _transitionLayerAnim = new AUBasicAnim<Vector3>();
    /// <summary>
    /// Drives the incoming side: the live scene layer in the BothMove branches, otherwise the next
    /// layer.
    /// </summary>
    private AUBasicAnim<Vector3> _curSceneAnim = new AUBasicAnim<Vector3>();

    /// <summary>
    /// Tile state from CreateTiles: the count, a shuffled permutation of tile indices used by
    /// TurnOffTiles, and the tile layers appended with i in the outer loop (index i * h + j). The
    /// list is emptied only in StopTransition, so branches that index it from 0 rely on it being
    /// empty beforehand.
    /// </summary>
    private int _tilesCount;
    private int[] _tilesOrder;
    private System.Collections.Generic.List<AULayer> _tiles = new System.Collections.Generic.List<AULayer>();

    public TransitionType transitionType { set { _transitionType = value;} get { return _transitionType; } }

    public float transitionSpeed { set { _transitionSpeed = value; } get { return _transitionSpeed; } }
    
    public bool keepAnimating { set { _keepAnimating = value; } get { return _keepAnimating; } }

    /// <summary>
    /// Shared by all instances: set to true when ConfigTransition receives both objects and set to
    /// false at the end of StopTransition.
    /// </summary>
    private static bool _isPlayingTransition = false;
    public static bool isPlayingTransition { set { _isPlayingTransition = value; } get { return _isPlayingTransition; } }

    public AUScene Scene { set { _scene = value; } get { return _scene; } }

    /// <summary>
    /// Does nothing unless both objects are present; Unity's bool conversion also rejects destroyed
    /// objects. Order matters here. The tag is cleared first so Camera.main resolves to the new
    /// camera. The previous settings are copied before CreateTransitionLayer reads
    /// _preSceneKeepAnimating. The durations set here are overwritten by some branches later.
    /// </summary>
    public void ConfigTransition(GameObject preSceneObj, GameObject preCamObj, Texture2D prePageRenderTexture)
    {
        if (preSceneObj && preCamObj)
        {
            _isPlayingTransition = true;

            // configure this new scene parameters
            _previousScene = preSceneObj.GetComponent<AUScene>();
            _previousCam = preCamObj.GetComponent<Camera>();
            // Camera.main returns a camera tagged MainCamera; untagging the old camera keeps every
            // later Camera.main call pointing at the new scene's camera.
            _previousCam.tag = "Untagged";

            // get parameters from previous scene
            _preSceneTransitionType = _previousScene.transitionType;
            _preSceneTransitionSpeed = _previousScene.transitionSpeed;
            _preSceneKeepAnimating = _previousScene.keepAnimating;

            _prePageRenderTexture = prePageRenderTexture;

            CreateTransitionLayer();
            // Looks the layer up again by the name CreateTransitionLayer gave it.
            _transitionLayer = GameObject.Find(TRANSITION_LAYER_NAME).GetComponent<AULayer>();
            _transitionLayer.transform.parent = Camera.main.transform;
            // Shifts the layer by minus half its size on x and y, which CreateTiles mirrors with
            // half the camera size for tile (0, 0). It places the layer at a quarter of the
            // near-to-far range: with near 0 and far 1000 that is z = 250.
            _transitionLayer.transform.localPosition = new Vector3(-_transitionLayer.size.x / 2, -_transitionLayer.size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4);

            // Default length for both animations, 1.25 seconds at speed 0.8; a speed of zero would
            // give an infinite float duration.
            _transitionLayerAnim.duration = 1.0f / _preSceneTransitionSpeed;
            _curSceneAnim.duration = 1.0f / _preSceneTransitionSpeed;

            _transitionLayerAnim.AddListener(_scene);
            _curSceneAnim.AddListener(_scene);

            _transitionLayerAnim.easingFunc = AUBasicAnim.EaseInOut;
            _curSceneAnim.easingFunc = AUBasicAnim.EaseInOut;

            // The class has no base type, so the coroutine runs on the scene's MonoBehaviour;
            // setup finishes over the next frames, so the animations are not yet configured when
            // this method returns.
            _scene.StartCoroutine(ConfigScreenShotTranstionTypes());
        }
    }

    /// <summary>
    /// Must be called every frame while a transition runs; nothing else in this class advances the
    /// two animations.
    /// </summary>
    public void Update() {

        _transitionLayerAnim.Update();
        _curSceneAnim.Update();

    }

    // to init the overlay layer and cache an open image
    public void CreateTransitionLayer()
    {
        // With keep-animating on, the previous camera renders into a new render texture so its
        // scene stays live on the outgoing layer; otherwise the still image passed to
        // ConfigTransition is shown.
        _transitionLayer = AUInstantiator.CreateSpriteLayer();
        _transitionLayer.gameObject.name = TRANSITION_LAYER_NAME;
        _transitionLayer.manualZ = true;

        if (_preSceneKeepAnimating)
        {
            Vector2 cur_camera_world_size = GetWorldSizeFromCamera(_previousCam);

            // Size is the camera's world size in units, e.g. orthographic size 384 at aspect 4:3
            // gives 1024 x 768; the int casts drop any fraction.
            RenderTexture tex = new RenderTexture((int)cur_camera_world_size.x, (int)cur_camera_world_size.y, 24);
            _transitionLayer.GetComponent<AUSprite>().texture = tex; // assign the render texture
            // From here on the previous camera draws into this texture instead of the screen,
            // until StopTransition destroys it.
            _previousCam.targetTexture = tex; // let camera rendering to the texture instead of backbuffer            
        }
        else
        {
            _transitionLayer.GetComponent<AUSprite>().texture = _prePageRenderTexture; // assign the render texture
        }        

        // This changes the shared material, so every renderer using that same material gets this
        // shader.
        _transitionLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("ex2D/Alpha Blended");
    }

    /// <summary>
    /// Returns a point on a hopping path. x and the y drift move linearly with t, while a parabola
    /// of 4 * height * t2 * (1 - t2) repeats jumps times, where t2 is the fractional part of t *
    /// jumps. With jumps 2, t = 0.25 gives t2 0.5 and the full height; at t = 0.5 the arc is back
    /// to 0. The arc is subtracted from the start y.
    /// </summary>
    private Vector2 JumpBy(Vector2 start_pos, Vector2 delta_pos, float height, float jumps, float t)
    {
        float t2 = (t * jumps) % 1.0f;

        float y = height * 4 * t2 * (1 - t2);
        y += delta_pos.y * t;

        float x = delta_pos.x * t;

        return new Vector2(start_pos.x + x, start_pos.y - y);
    }

    /// <summary>
    /// Waits for the end of the frame so the current scene has rendered, captures it, parks the
    /// scene layer, then sets up the two animations for the previous scene's type. Some branches
    /// override the durations or delays. The previous scene is destroyed here if it does not keep
    /// animating, and playback starts one frame later.
    /// </summary>
    private IEnumerator ConfigScreenShotTranstionTypes() {
        yield return new WaitForEndOfFrame();

        CreateNextSceenShot();

        // set scene layer position far away for a while
        AULayer scene_layer = _scene.GetComponent<AULayer>();
        // Parks the live scene layer so the captured image on the next layer stands in for it;
        // only the Move branches bring it back.
        scene_layer.transform.position = new Vector3(scene_layer.transform.position.x, scene_layer.transform.position.y, FAR_Z_VALUE);

        // assign a shader to render the back of the transition layer
        _transitionLayer.GetComponent<MeshRenderer>().material.shader = Shader.Find("AUProjectManager/Alpha Blended CullBack");

        // assign a shader to render the back of the next layer
        _nextLayer.GetComponent<MeshRenderer>().material.shader = Shader.Find("AUProjectManager/Alpha Blended CullBack");

        // for animate next layer
        Vector2 cur_camera_world_size = GetWorldSizeFromCamera(Camera.main);

        // Move types slide the outgoing image off by its full width or height over the live scene,
        // while the capture layer is parked and the real scene layer restored. The Both variants
        // also slide the live scene in from the opposite side, so the two move together.
        if (_preSceneTransitionType == TransitionType.MoveLeft
            || _preSceneTransitionType == TransitionType.BothMoveLeft)
        {
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
            scene_layer.transform.position = _scene_layer_orig_position;
            scene_layer.manualZ = false;

            _transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
            // The target is one layer width to the left, e.g. x from -512 to -1536 for a 1024-wide
            // layer.
            _transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3(-_transitionLayer.size.x, 0, 0);

            if (_preSceneTransitionType == TransitionType.BothMoveLeft)
            {
                // The live scene starts one camera width to the right and animates to world 0,
                // e.g. from 1024 to 0; plain MoveLeft leaves _curSceneAnim's range unset.
                scene_layer.worldPosition = new Vector2(cur_camera_world_size.x, 0);
                _curSceneAnim.fromValue = new Vector3(scene_layer.worldPosition.x, scene_layer.worldPosition.y, 0);
                _curSceneAnim.toValue = new Vector3(0, 0, 0);
            }

            _transitionLayerAnim.AddTarget((val) => {
                _transitionLayer.transform.localPosition = val;
                
            });

            // Plain and Both variants both add this target; only the Both variants give the
            // animation a range.
            _curSceneAnim.AddTarget((val) =>
            {
                scene_layer.worldPosition = new Vector2(val.x, val.y);
            });


        }
        else if (_preSceneTransitionType == TransitionType.MoveRight
            || _preSceneTransitionType == TransitionType.BothMoveRight)
        {
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
            scene_layer.transform.position = _scene_layer_orig_position;
            scene_layer.manualZ = false;

            _transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
            // Mirror of MoveLeft: the image leaves to the right, and BothMoveRight brings the
            // scene in from minus one width.
            _transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3(_transitionLayer.size.x, 0, 0);

            if (_preSceneTransitionType == TransitionType.BothMoveRight)
            {
                scene_layer.worldPosition = new Vector2(-cur_camera_world_size.x, 0);
                _curSceneAnim.fromValue = new Vector3(scene_layer.worldPosition.x, scene_layer.worldPosition.y, 0);
                _curSceneAnim.toValue = new Vector3(0, 0, 0);
            }

            _transitionLayerAnim.AddTarget((val) =>
            {
                _transitionLayer.transform.localPosition = val;

            });

            _curSceneAnim.AddTarget((val) =>
            {
                scene_layer.worldPosition = new Vector2(val.x, val.y);
            });

        }
        else if (_preSceneTransitionType == TransitionType.MoveUp
            || _preSceneTransitionType == TransitionType.BothMoveUp)
        {
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
            scene_layer.transform.position = _scene_layer_orig_position;
            scene_layer.manualZ = false;

            _transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
            // Up adds the layer height to y; BothMoveUp starts the scene at minus one camera
            // height, so it follows from the opposite side.
            _transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3(0, _transitionLayer.size.y, 0);

            if (_preSceneTransitionType == TransitionType.BothMoveUp)
            {
                scene_layer.worldPosition = new Vector2(0, -cur_camera_world_size.y);
                _curSceneAnim.fromValue = new Vector3(scene_layer.worldPosition.x, scene_layer.worldPosition.y, 0);
                _curSceneAnim.toValue = new Vector3(0, 0, 0);
            }

            _transitionLayerAnim.AddTarget((val) =>
            {
                _transitionLayer.transform.localPosition = val;

            });

            _curSceneAnim.AddTarget((val) =>
            {
                scene_layer.worldPosition = new Vector2(val.x, val.y);
            });

        }
        else if (_preSceneTransitionType == TransitionType.MoveDown
            || _preSceneTransitionType == TransitionType.BothMoveDown)
        {
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
            scene_layer.transform.position = _scene_layer_orig_position;
            scene_layer.manualZ = false;

            _transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
            // Down subtracts the height; BothMoveDown starts the scene at plus one camera height.
            _transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3(0, -_transitionLayer.size.y, 0);

            if (_preSceneTransitionType == TransitionType.BothMoveDown)
            {
                scene_layer.worldPosition = new Vector2(0, cur_camera_world_size.y);
                _curSceneAnim.fromValue = new Vector3(scene_layer.worldPosition.x, scene_layer.worldPosition.y, 0);
                _curSceneAnim.toValue = new Vector3(0, 0, 0);
            }

            _transitionLayerAnim.AddTarget((val) =>
            {
                _transitionLayer.transform.localPosition = val;

            });

            _curSceneAnim.AddTarget((val) =>
            {
                scene_layer.worldPosition = new Vector2(val.x, val.y);
            });
        }
        else if (_preSceneTransitionType == TransitionType.UpOver
            || _preSceneTransitionType == TransitionType.DownOver 
            || _preSceneTransitionType == TransitionType.LeftOver 
            || _preSceneTransitionType == TransitionType.RightOver)
        {
            // set camera projection so that we can do 3D rotation with camera view volumne
            Camera.main.orthographic = false;
            // Perspective projection lets rotations about x or y show depth; RestoreScene sets the
            // camera back to orthographic with a far plane of 1000.
            Camera.main.fieldOfView = 21.63f;
            Camera.main.farClipPlane = 4000f;

            // move both transition layer and the next one backward so that it is within the range of camera far and near
            _transitionLayer.anchor = AULayer.Anchor.Center;
            // Both layers are centered and sit at half the near-to-far depth, so they turn about
            // their middles at the same depth.
            _transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

            _nextLayer.manualZ = true;
            _nextLayer.anchor = AULayer.Anchor.Center;
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

            // Both animations run together for 1/speed seconds. The outgoing layer turns from 0 to
            // 180 degrees while the incoming one turns from 180 to 360, so both are edge-on at the
            // midpoint.
            _transitionLayerAnim.AddTarget((val) =>
            {
                _transitionLayer.transform.eulerAngles = val;
            });

            _curSceneAnim.AddTarget((val) =>
            {
                _nextLayer.transform.eulerAngles = val;
            });

            // UpOver and DownOver rotate about x in opposite directions; LeftOver and RightOver
            // rotate about y.
            if (_preSceneTransitionType == TransitionType.UpOver)
            {
                _transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
                _transitionLayerAnim.toValue = new Vector3(180, 0, 0);
                _curSceneAnim.fromValue = new Vector3(180, 0, 0);
                _curSceneAnim.toValue = new Vector3(360, 0, 0);
            }
            else if (_preSceneTransitionType == TransitionType.DownOver)
            {
                _transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
                _transitionLayerAnim.toValue = new Vector3(-180, 0, 0);
                _curSceneAnim.fromValue = new Vector3(-180, 0, 0);
                _curSceneAnim.toValue = new Vector3(-360, 0, 0);
            }
            else if (_preSceneTransitionType == TransitionType.LeftOver)
            {
                _transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
                _transitionLayerAnim.toValue = new Vector3(0, 180, 0);
                _curSceneAnim.fromValue = new Vector3(0, 180, 0);
                _curSceneAnim.toValue = new Vector3(0, 360, 0);
            }
            else if (_preSceneTransitionType == TransitionType.RightOver)
            {
                _transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
                _transitionLayerAnim.toValue = new Vector3(0, -180, 0);
                _curSceneAnim.fromValue = new Vector3(0, -180, 0);
                _curSceneAnim.toValue = new Vector3(0, -360, 0);
            }
        }
        else if (_preSceneTransitionType == TransitionType.ZoomInOut)
        {
            // The outgoing layer is placed 100 units nearer than mid depth and the incoming one
            // 100 units deeper. Each animation swaps the two depths while scaling, the first from
            // 1 to 0 and the second from 0 to 1.
            _transitionLayer.anchor = AULayer.Anchor.Center;
            _nextLayer.anchor = AULayer.Anchor.Center;

            _transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 - 100);

            _nextLayer.manualZ = true;
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 + 100);

            _transitionLayerAnim.AddTarget((val) =>
            {
                _transitionLayer.transform.localScale = new Vector3(val.x, val.y, 1.0f);
                _transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, val.z);
            });

            _curSceneAnim.AddTarget((val) =>
            {
                _nextLayer.transform.localScale = new Vector3(val.x, val.y, 1.0f);
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, val.z);
            });

            _transitionLayerAnim.fromValue = new Vector3(1, 1, _transitionLayer.transform.position.z);
            _transitionLayerAnim.toValue = new Vector3(0, 0, _nextLayer.transform.position.z);

            _curSceneAnim.fromValue = new Vector3(0, 0, _nextLayer.transform.position.z);
            _curSceneAnim.toValue = new Vector3(1, 1, _transitionLayer.transform.position.z);

            // Halved durations, with the incoming delay equal to the outgoing duration, run the
            // two phases back to back: at speed 0.8 each lasts 0.625 seconds, 1.25 in all.
            _transitionLayerAnim.duration = 0.5f / _preSceneTransitionSpeed;
            _curSceneAnim.duration = _transitionLayerAnim.duration;
            _curSceneAnim.delay = _transitionLayerAnim.duration;
        }
        else if (_preSceneTransitionType == TransitionType.RotoZoomCInCOut
            || _preSceneTransitionType == TransitionType.RotoZoomCInCCOut
            || _preSceneTransitionType == TransitionType.RotoZoomCCInCOut
            || _preSceneTransitionType == TransitionType.RotoZoomCCInCCOut)
        {
            // Angles are in degrees, two full turns each. out is -720 for RotoZoomCInCOut and
            // RotoZoomCCInCOut and +720 otherwise; in is -720 for RotoZoomCInCOut and
            // RotoZoomCInCCOut and +720 otherwise.
            float out_rotation_angle = (_preSceneTransitionType == TransitionType.RotoZoomCInCOut || _preSceneTransitionType == TransitionType.RotoZoomCCInCOut) ? -720 : 720;
            float in_rotation_angle = (_preSceneTransitionType == TransitionType.RotoZoomCInCOut || _preSceneTransitionType == TransitionType.RotoZoomCInCCOut) ? -720 : 720;

            _transitionLayer.anchor = AULayer.Anchor.Center;
            _nextLayer.anchor = AULayer.Anchor.Center;          

            // x and y carry the scale and z the angle about z. The outgoing layer spins while
            // shrinking to 0, then the incoming one spins while growing to 1, with the same
            // back-to-back timing as ZoomInOut.
            _transitionLayerAnim.AddTarget((val) =>
            {
                _transitionLayer.transform.localScale = new Vector3(val.x, val.y, 1.0f);
                _transitionLayer.transform.localEulerAngles = new Vector3(0, 0, val.z);
            });

            _curSceneAnim.AddTarget((val) =>
            {
                _nextLayer.transform.localScale = new Vector3(val.x, val.y, 1.0f);
                _nextLayer.transform.localEulerAngles = new Vector3(0, 0, val.z);
            });

            _transitionLayerAnim.fromValue = new Vector3(1, 1, 0);
            _transitionLayerAnim.toValue = new Vector3(0, 0, out_rotation_angle);

            _curSceneAnim.fromValue = new Vector3(0, 0, 0);
            _curSceneAnim.toValue = new Vector3(1, 1, in_rotation_angle);

            _transitionLayerAnim.duration = 0.5f / _preSceneTransitionSpeed;
            _curSceneAnim.duration = _transitionLayerAnim.duration;
            _curSceneAnim.delay = _transitionLayerAnim.duration;
        }
        else if (_preSceneTransitionType == TransitionType.JumpZoomLeft
            || _preSceneTransitionType == TransitionType.JumpZoomRight)
        {
            _transitionLayer.anchor = AULayer.Anchor.Center;
            _nextLayer.manualZ = true;
            _nextLayer.anchor = AULayer.Anchor.Center;

            // calculate start position and end position for pre scene
            Vector2 start_pos = new Vector2(_transitionLayer.worldPosition.x, _transitionLayer.worldPosition.y);           

            // delta is one camera width, positive for JumpZoomLeft and negative for JumpZoomRight.
            // Both layers move by -delta, so for Left the outgoing layer hops one width left and
            // the incoming one hops in from one width to the right.
            float delta = (_preSceneTransitionType == TransitionType.JumpZoomLeft) ? cur_camera_world_size.x : -cur_camera_world_size.x;
            Vector2 next_start_pos = new Vector2(_nextLayer.worldPosition.x + delta, _nextLayer.worldPosition.y);

            _transitionLayerAnim.AddTarget((val) =>
            {
                // val.x is path progress and val.y a uniform scale; each of the two hops rises a
                // quarter of the camera width, e.g. 256 for a 1024-wide view.
                Vector2 pos = JumpBy(start_pos, new Vector2(-delta, 0), cur_camera_world_size.x / 4.0f, 2, val.x);
                _transitionLayer.worldPosition = pos;
                _transitionLayer.transform.localScale = new Vector3(val.y, val.y, 1.0f);
            });

            _curSceneAnim.AddTarget((val) =>
            {
                Vector2 pos = JumpBy(next_start_pos, new Vector2(-delta, 0), cur_camera_world_size.x / 4.0f, 2, val.x);
                _nextLayer.worldPosition = pos;
                _nextLayer.transform.localScale = new Vector3(val.y, val.y, 1.0f);
            });

            // Outgoing scale drops from 1 to 0.5 while incoming scale rises from 0.5 to 1.
            _transitionLayerAnim.fromValue = new Vector3(0, 1, 0);
            _transitionLayerAnim.toValue = new Vector3(1, 0.5f, 0);

            _curSceneAnim.fromValue = new Vector3(0, 0.5f, 0);
            _curSceneAnim.toValue = new Vector3(1, 1, 0);

            _transitionLayerAnim.duration = 1.0f / _preSceneTransitionSpeed;
            _curSceneAnim.duration = _transitionLayerAnim.duration;
            // Each animation lasts 1/speed and the incoming one starts halfway through. At speed
            // 0.8 they overlap from 0.625 to 1.25 seconds, and the whole transition ends at 1.875.
            _curSceneAnim.delay = 0.5f * _transitionLayerAnim.duration;
        }
        else if (_preSceneTransitionType == TransitionType.ShrinkGrow)
        {
            // The outgoing layer goes 100 units deeper than mid depth and the incoming one 100
            // units nearer, the reverse of ZoomInOut.
            _transitionLayer.anchor = AULayer.Anchor.Center;
            _nextLayer.manualZ = true;
            _nextLayer.anchor = AULayer.Anchor.Center;

            // move both transition layer and the next one backward so that it is within the range of camera far and near
            _transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 + 100);
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 - 100);

            // calculate start position and end position for pre scene
            float out_right_anchor = _transitionLayer.size.x * 2.0f / 3.0f;
            // Offset from the center to two thirds across: for width 1024 it is 1024 * 2/3 - 512 ≈
            // 170.7, and the incoming offset at one third is ≈ -170.7.
            Vector2 out_anchor = new Vector2(out_right_anchor - _transitionLayer.size.x / 2, 0);

            float in_right_anchor = _nextLayer.size.x * 1.0f / 3.0f;
            Vector2 in_anchor = new Vector2(in_right_anchor - _nextLayer.size.x / 2, 0);

            // val.x is the scale and val.y the local x, with local y pinned to 0. Both run
            // together: the outgoing image shrinks to 0 while drifting right, and the incoming one
            // grows from 0 while moving from the left offset to 0.
            _transitionLayerAnim.AddTarget((val) =>
            {
                _transitionLayer.transform.localScale = new Vector3(val.x, val.x, 1.0f);
                _transitionLayer.transform.localPosition = new Vector3(val.y, 0, _transitionLayer.transform.localPosition.z);
            });

            _curSceneAnim.AddTarget((val) =>
            {
                _nextLayer.transform.localScale = new Vector3(val.x, val.x, 1.0f);
                _nextLayer.transform.localPosition = new Vector3(val.y, 0, _nextLayer.transform.localPosition.z);
            });

            _transitionLayerAnim.fromValue = new Vector3(1, 0, 0);
            _transitionLayerAnim.toValue = new Vector3(0, out_anchor.x, 0);

            _curSceneAnim.fromValue = new Vector3(0, in_anchor.x, 0);
            _curSceneAnim.toValue = new Vector3(1, 0, 0);
        }
        else if (_preSceneTransitionType == TransitionType.Fade)
        {
            // Cross-fade over 1/speed seconds, both at once: outgoing opacity goes from 1 to 0 and
            // incoming from 0 to 1.
            _transitionLayer.anchor = AULayer.Anchor.Center;
            _nextLayer.manualZ = true;
            _nextLayer.anchor = AULayer.Anchor.Center;

            _transitionLayerAnim.AddTarget((val) =>
            {
                _transitionLayer.opacity = val.x;
            });

            _curSceneAnim.AddTarget((val) =>
            {
                _nextLayer.opacity = val.x;
            });

            _transitionLayerAnim.fromValue = new Vector3(1, 0, 0);
            _transitionLayerAnim.toValue = new Vector3(0, 0, 0);

            _curSceneAnim.fromValue = new Vector3(0, 0, 0);
            _curSceneAnim.toValue = new Vector3(1, 0, 0);
        }
        else if (_preSceneTransitionType == TransitionType.TurnOffTiles)
        {
            // 64-unit tiles; CreateTiles truncates the grid, so a 1024 x 768 layer gives 16 x 12 =
            // 192 tiles.
            Vector2 tile_dim = new Vector2(64, 64);
            // Tiles show the still image even when the previous scene keeps animating.
            CreateTiles(new Vector2(_transitionLayer.size.x / tile_dim.x, _transitionLayer.size.y / tile_dim.y), tile_dim, _prePageRenderTexture);

            // The tiles now carry the previous image, so the whole outgoing layer is hidden.
            _transitionLayer.opacity = 0;

            _nextLayer.manualZ = true;
            _nextLayer.anchor = AULayer.Anchor.Center;
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

            _transitionLayerAnim.AddTarget((val) =>
            {
                // Hides the first n entries of the shuffled order, where n grows with eased
                // progress: with 192 tiles, val.x 0.5 hides 96. Tiles are only hidden here and
                // never shown again.
                int n = (int)(val.x * _tilesCount);
                for (int i = 0; i < _tilesCount; i++)
                {
                    int idx = _tilesOrder[i];
                    if (i < n)
                    {
                        _tiles[idx].opacity = 0;
                    }
                }
            });

            _transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
            _transitionLayerAnim.toValue = new Vector3(1, 0, 0);

        }
        else if (_preSceneTransitionType == TransitionType.SplitCols)
        {
            // Seven full-height columns; with one row, the list is in column order, so _tiles[i]
            // is column i.
            Vector2 grid_size = new Vector2(7, 1);
            CreateTiles(grid_size, new Vector2(_transitionLayer.size.x / grid_size.x, _transitionLayer.size.y / grid_size.y), _prePageRenderTexture);

            _transitionLayer.opacity = 0;

            _nextLayer.manualZ = true;
            _nextLayer.anchor = AULayer.Anchor.Center;
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

            float init_pos_y = _transitionLayer.transform.localPosition.y;

            _transitionLayerAnim.AddTarget((val) =>
            {
                for (int i = 0; i < grid_size.x; i++)
                {
                    float sign = 1;
                    if (i % 2 == 0)
                    {
                        sign = -1;
                    }
                    // Even columns move to the outgoing layer's start y minus the layer height
                    // times progress, and odd ones plus, so neighbours split apart; x and z stay
                    // as CreateTiles set them.
                    _tiles[i].transform.localPosition = new Vector3(_tiles[i].transform.localPosition.x, init_pos_y + sign * _transitionLayer.size.y * val.x, _tiles[i].transform.localPosition.z);
                }
            });

            _transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
            _transitionLayerAnim.toValue = new Vector3(1, 0, 0);
        }
        else if (_preSceneTransitionType == TransitionType.SplitRows)
        {
            // Seven full-width rows; with one column the list is in row order, so _tiles[i] is row
            // i, and even rows move left while odd rows move right.
            Vector2 grid_size = new Vector2(1, 7);
            CreateTiles(grid_size, new Vector2(_transitionLayer.size.x / grid_size.x, _transitionLayer.size.y / grid_size.y), _prePageRenderTexture);

            _transitionLayer.opacity = 0;

            _nextLayer.manualZ = true;
            _nextLayer.anchor = AULayer.Anchor.Center;
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

            float init_pos_x = _transitionLayer.transform.localPosition.x;

            _transitionLayerAnim.AddTarget((val) =>
            {
                for (int i = 0; i < grid_size.y; i++)
                {
                    float sign = 1;
                    if (i % 2 == 0)
                    {
                        sign = -1;
                    }
                    _tiles[i].transform.localPosition = new Vector3(init_pos_x + sign * _transitionLayer.size.x * val.x, _tiles[i].transform.localPosition.y, _tiles[i].transform.localPosition.z);
                }
            });

            _transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
            _transitionLayerAnim.toValue = new Vector3(1, 0, 0);
        }
        else if (_preSceneTransitionType == TransitionType.FadeOutTRTiles
            || _preSceneTransitionType == TransitionType.FadeOutBLTiles)
        {
            // Same 64-unit grid as TurnOffTiles, but tiles shrink about their centers instead of
            // vanishing at once; w and h truncate the grid the same way CreateTiles does.
            Vector2 tile_dim = new Vector2(64, 64);
            Vector2 grid_size = new Vector2(_transitionLayer.size.x / tile_dim.x, _transitionLayer.size.y / tile_dim.y);
            int w = (int)grid_size.x;
            int h = (int)grid_size.y;
            CreateTiles(grid_size, tile_dim, _prePageRenderTexture);

            _transitionLayer.opacity = 0;

            _nextLayer.manualZ = true;
            _nextLayer.anchor = AULayer.Anchor.Center;
            _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

            _transitionLayerAnim.AddTarget((val) =>
            {
                for (int i = 0; i < w; i++)
                {
                    for (int j = 0; j < h; j++)
                    {
                        int n = j * w + i;
                        float scale = 1;
                        Vector2 grid_center;

                        if (_preSceneTransitionType == TransitionType.FadeOutTRTiles)
                        {
                            // The front sits at (gx + gy) * val.x in i + j units, and scale is ((i
                            // + j) / front)^6, under 1 behind the front. On a 16 x 12 grid at
                            // val.x 0.5 the front is 14: tile (7, 7) gets 1 and tile (3, 4) gets
                            // (7/14)^6 ≈ 0.016. At val.x 0 every tile stays full.
                            grid_center = new Vector2(grid_size.x * val.x, grid_size.y * val.x);
                            if (grid_center.x + grid_center.y == 0)
                            {
                                scale = 1;
                            }
                            else
                            {
                                scale = Mathf.Pow((i + j) / (grid_center.x + grid_center.y), 6);
                            }
                        }
                        else if (_preSceneTransitionType == TransitionType.FadeOutBLTiles)
                        {
                            // The front starts at gx + gy and moves to 0, and scale is (front / (i
                            // + j))^6, so tiles beyond the front shrink first; the i + j == 0
                            // guard skips the division and keeps that tile at 1.
                            grid_center = new Vector2(grid_size.x * (1.0f - val.x), grid_size.y * (1.0f - val.x));
                            if ((i + j) == 0)
                            {
                                scale = 1;
                            }
                            else
                            {
                                scale = Mathf.Pow((grid_center.x + grid_center.y) / (i + j), 6);
                            }
                        }

                        // Exactly 0 only hides the tile and leaves its size and UVs as they were;
                        // 1 or more takes the full-tile path below.
                        if (scale == 0)
                        {
                            _tiles[n].opacity = 0;
                        }
                        else if (scale < 1)
                        {
                            // shink while fadding out
                            AUPlane plane = _tiles[n].GetComponent<AUPlane>();
                            // Shrinks the tile about its center. At scale 0.5 a 64-unit tile
                            // becomes 32 units, shifts 16 units in, and samples only the middle
                            // half of its texture cell, e.g. u from (64i + 16) / W to (64i + 48) /
                            // W, with W the layer width.
                            plane.Size = tile_dim * scale;
                            plane.UpdateUVs((i * tile_dim.x + tile_dim.x * (1.0f - scale) / 2) / _transitionLayer.size.x,
                                            (j * tile_dim.y + tile_dim.y * (1.0f - scale) / 2) / _transitionLayer.size.y,
                                            (i * tile_dim.x + tile_dim.x * (1.0f + scale) / 2) / _transitionLayer.size.x,
                                            (j * tile_dim.y + tile_dim.y * (1.0f + scale) / 2) / _transitionLayer.size.y,
                                            false);
                            _tiles[n].transform.localPosition = new Vector3(i * tile_dim.x - cur_camera_world_size.x / 2 + (tile_dim.x * (1.0f - scale)) / 2,
                                                                            j * tile_dim.y - cur_camera_world_size.y / 2 + (tile_dim.y * (1.0f - scale)) / 2,
                                                                            Camera.main.near + (Camera.main.far - Camera.main.near) / 4 - 10);
                            _tiles[n].opacity = 1;
                        }
                        else
                        {
                            // Resets the tile to its full cell, with the same size, UVs and
                            // position CreateTiles gave it.
                            AUPlane plane = _tiles[n].GetComponent<AUPlane>();
                            plane.Size = tile_dim;
                            plane.UpdateUVs(i * tile_dim.x / _transitionLayer.size.x, j * tile_dim.y / _transitionLayer.size.y, (i + 1) * tile_dim.x / _transitionLayer.size.x, (j + 1) * tile_dim.y / _transitionLayer.size.y, false);
                            _tiles[n].transform.localPosition = new Vector3(i * tile_dim.x - cur_camera_world_size.x / 2, j * tile_dim.y - cur_camera_world_size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 - 10);
                            _tiles[n].opacity = 1;
                        }
                    }
                }
            });

            _transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
            _transitionLayerAnim.toValue = new Vector3(1, 0, 0);
        }
        else if (_preSceneTransitionType == TransitionType.PageCurlForward)
        {
            // Page curls hide both layers and hand the two images to a PageCurl component added to
            // the object named Scene; RestoreScene removes that component.
            _transitionLayer.gameObject.SetActive(false);
            _nextLayer.gameObject.SetActive(false);

            GameObject.Find("Scene").AddComponent(typeof(PageCurl));                        
            PageCurl pagecurl_obj = GameObject.Find("Scene").GetComponent<PageCurl>();
            pagecurl_obj.Initialize();
            // Only the outgoing animation and the curl get 1.75 seconds; _curSceneAnim keeps
            // 1/speed, and StopTransition waits for both to stop.
            _transitionLayerAnim.duration = pagecurl_obj.duration = 1.75f;
            pagecurl_obj.setForward(_prePageRenderTexture, _nextPageRenderTexture);
        }
        else if (_preSceneTransitionType == TransitionType.PageCurlBack)
        {
            _transitionLayer.gameObject.SetActive(false);
            _nextLayer.gameObject.SetActive(false);

            GameObject.Find("Scene").AddComponent(typeof(PageCurl));
            PageCurl pagecurl_obj = GameObject.Find("Scene").GetComponent<PageCurl>();
            pagecurl_obj.Initialize();
            _transitionLayerAnim.duration = pagecurl_obj.duration = 1.75f;
            pagecurl_obj.setBack(_prePageRenderTexture, _nextPageRenderTexture);
        }

        // With a still image the previous scene is no longer needed; a live one keeps rendering
        // into the outgoing texture until StopTransition.
        if (!_preSceneKeepAnimating)
        {
            Object.Destroy(_previousCam.gameObject);
            Object.Destroy(_previousScene.gameObject);
        }

        // One more end-of-frame wait before both animations start.
        yield return new WaitForEndOfFrame();
        _transitionLayerAnim.Play(true);
        _curSceneAnim.Play(true);
    }

    /// <summary>
    /// Creates the incoming sprite layer; CreateNextSceenShot gives it its texture and position.
    /// </summary>
    void CreateNextLayer() {
        _nextLayer = AUInstantiator.CreateSpriteLayer();
        _nextLayer.gameObject.name = NEXT_TRANSITION_LAYER_NAME;
        _nextLayer.manualZ = true;
    }

    /// <summary>
    /// Renders the current scene once into _nextPageRenderTexture with a throwaway camera, then
    /// shows that texture on the next layer. The outgoing layer is hidden during the render so it
    /// is not captured.
    /// </summary>
    void CreateNextSceenShot() {
        CreateNextLayer();

        Vector2 cur_camera_world_size = GetWorldSizeFromCamera(Camera.main);

        // Any earlier texture is released immediately before a new one takes its place.
        if (_nextPageRenderTexture) {
            Object.DestroyImmediate(_nextPageRenderTexture);
        }
        
        // Sized like the outgoing texture: the camera's world size with fractions dropped.
        _nextPageRenderTexture = new RenderTexture((int)cur_camera_world_size.x, (int)cur_camera_world_size.y, 24);
        _nextLayer.GetComponent<AUSprite>().texture = _nextPageRenderTexture; // assign the render texture

        _nextLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("ex2D/Alpha Blended");

        // for take a screen shot
        _transitionLayer.gameObject.SetActive(false);

        AULayer scene_layer = _scene.GetComponent<AULayer>();
        GameObject objectCamera = new GameObject();
        // A black solid clear makes areas the scene does not cover come out opaque black.
        Camera cameraComponent = objectCamera.AddComponent<Camera>();
        cameraComponent.name = "Temporary Camera";
        cameraComponent.clearFlags = CameraClearFlags.SolidColor;
        cameraComponent.backgroundColor = new Color(0f, 0f, 0f, 1f);                    
     
        // move scece layer far away 
        _scene_layer_orig_position = scene_layer.transform.position;           
        // manualZ stays on while the scene layer is moved for the capture; it is turned off again
        // after the restore.
        scene_layer.manualZ = true;
        cameraComponent.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, FAR_Z_VALUE);
        scene_layer.transform.position = new Vector3(_scene_layer_orig_position.x, _scene_layer_orig_position.y, -9900);

        cameraComponent.targetTexture = _nextPageRenderTexture;
        cameraComponent.orthographic = true;
        // Copies the main camera's orthographic framing so the capture lines up with the main
        // view.
        cameraComponent.orthographicSize = Camera.main.orthographicSize;
        cameraComponent.aspect = Camera.main.aspect;
        cameraComponent.near = 0.1f;
        cameraComponent.far = 1000;
        // Disabled so it draws only through the explicit Render call.
        cameraComponent.enabled = false;
        cameraComponent.Render();

        // Object.Destroy takes effect at the end of the frame, after the render has already
        // happened.
        Object.Destroy(objectCamera);
       
        // restore scene position and graphics
        _scene.transform.position = _scene_layer_orig_position;
        // Setting _scene's transform also moves scene_layer, which is a component on the same
        // object.
        scene_layer.manualZ = false;
        _transitionLayer.gameObject.SetActive(true);

        // add to a point that is in the range of camera far and near
        _nextLayer.transform.parent = Camera.main.transform;
        // Same offset as the outgoing layer, but one unit deeper.
        _nextLayer.transform.localPosition = new Vector3(-_nextLayer.size.x / 2, -_nextLayer.size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 + 1);
    }

    /// <summary>
    /// Returns a readable Texture2D copy of what preCamObj's camera sees. It renders with a
    /// throwaway camera at the same position, orthographic size and aspect, but with its own 0.1 to
    /// 1000 clip range. The caller owns the result; if it is passed to ConfigTransition,
    /// StopTransition destroys it.
    /// </summary>
    public Texture2D CreatePrevSceenShot(GameObject preCamObj) {

        Camera preCamera = preCamObj.GetComponent<Camera>();

        Vector2 cur_camera_world_size = GetWorldSizeFromCamera(preCamera);

        // Temporary render target, sized like the others and destroyed once its pixels are copied.
        RenderTexture tex = new RenderTexture((int)cur_camera_world_size.x, (int)cur_camera_world_size.y, 24);        
        GameObject objectCamera = new GameObject();
        Camera cameraComponent = objectCamera.AddComponent<Camera>();
        cameraComponent.name = "Temporary Camera";
        cameraComponent.clearFlags = CameraClearFlags.SolidColor;
        cameraComponent.backgroundColor = new Color(0f, 0f, 0f, 1f);

        cameraComponent.transform.position = preCamera.transform.position;           
        cameraComponent.targetTexture = tex;
        cameraComponent.orthographic = true;
        cameraComponent.orthographicSize = preCamera.orthographicSize;
        cameraComponent.aspect = preCamera.aspect;
        cameraComponent.near = 0.1f;
        cameraComponent.far = 1000;
        cameraComponent.enabled = false;
        cameraComponent.Render();

        Object.DestroyImmediate(objectCamera);

        // ReadPixels copies from the active render texture, so the temporary one is swapped in and
        // the previous active one put back afterwards.
        RenderTexture oldRT = RenderTexture.active;
        RenderTexture.active = tex;
        // ARGB32 with no mipmaps; Apply uploads the copied pixels.
        Texture2D preTexture2D = new Texture2D (tex.width, tex.height, TextureFormat.ARGB32, false);
        preTexture2D.ReadPixels (new Rect (0, 0, tex.width, tex.height),0,0);
        preTexture2D.Apply ();
        RenderTexture.active = oldRT;

        Object.Destroy(tex);

        return preTexture2D;
    }

    /// <summary>
    /// Builds a w x h grid of plane layers, each showing its own cell of tex through UVs. The tiles
    /// hang off the main camera at a quarter depth minus 10, nearer than both layers. It then fills
    /// _tilesOrder with a random permutation. Fractional grid sizes are truncated, and tiles are
    /// appended to _tiles without clearing it.
    /// </summary>
    private void CreateTiles(Vector2 grid_size, Vector2 tile_dim, Texture tex) {
        
        int w = (int)grid_size.x;
        int h = (int)grid_size.y;

        _tilesCount = w * h;
        _tilesOrder = new int[_tilesCount];

        Vector2 cur_camera_world_size = GetWorldSizeFromCamera(Camera.main);

        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                AULayer tileLayer = AUInstantiator.CreatePlaneLayer();
                AUPlane plane = tileLayer.GetComponent<AUPlane>();
                plane.Size = tile_dim;
                plane.texture = tex;

                plane.transform.parent = Camera.main.transform;                
                // UVs are fractions of the layer size: for 64-unit tiles on a 1024-wide layer,
                // tile i covers u from i/16 to (i + 1)/16.
                plane.UpdateUVs(i * tile_dim.x / _transitionLayer.size.x, j * tile_dim.y / _transitionLayer.size.y, (i + 1) * tile_dim.x / _transitionLayer.size.x, (j + 1) * tile_dim.y / _transitionLayer.size.y, false);
                tileLayer.manualZ = true;
                // Tile (0, 0) starts at minus half the camera's world size, and each tile steps by
                // one tile size from there.
                tileLayer.transform.localPosition = new Vector3(i * tile_dim.x - cur_camera_world_size.x / 2, j * tile_dim.y - cur_camera_world_size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 - 10);                
                
                _tiles.Add(tileLayer);
            }
        }

        // An identity order followed by a Fisher-Yates shuffle. Random.Range with int bounds
        // excludes the upper bound, so n comes from 0 to i inclusive and every permutation is
        // equally likely.
        for (int i = 0; i < _tilesCount; i++)
        {
            _tilesOrder[i] = i;
        }

        for (int i = _tilesCount - 1; i >= 0; i--)
        {
            int n = UnityEngine.Random.Range(0, i + 1);
            int tmp = _tilesOrder[i];
            _tilesOrder[i] = _tilesOrder[n];
            _tilesOrder[n] = tmp;
        }
    }

    /// <summary>
    /// Undoes the transition's changes to the scene: puts the scene layer back, returns the main
    /// camera to orthographic with a far plane of 1000, and removes the page-curl component if one
    /// was added.
    /// </summary>
    private void RestoreScene() {
        AULayer scene_layer = _scene.GetComponent<AULayer>();
        scene_layer.transform.position = _scene_layer_orig_position;
        scene_layer.manualZ = false;
        Camera.main.orthographic = true;
        Camera.main.farClipPlane = 1000;
        if (_preSceneTransitionType == TransitionType.PageCurlForward || _preSceneTransitionType == TransitionType.PageCurlBack)
        {
            Object.Destroy(GameObject.Find("Scene").GetComponent<PageCurl>());
        }
    }

    /// <summary>
    /// Calls made while either animation still plays do nothing, so this can be polled until the
    /// transition ends. It then destroys the previous scene if it is still alive, along with every
    /// created layer, its material and texture, the captured textures and the tiles. Finally it
    /// restores the scene, clears the static flag and tells the scene.
    /// </summary>
    public void StopTransition() {
                
        if (!_transitionLayerAnim.isPlaying && !_curSceneAnim.isPlaying) {
            if (_preSceneKeepAnimating)
            {
                Object.Destroy(_previousScene.gameObject);
                Object.Destroy(_previousCam.gameObject);
            }

            // Object.Destroy takes effect only after the current frame's update, so the renderer
            // and material can still be read right after it.
            Object.Destroy(_transitionLayer.gameObject);
            Material material = _transitionLayer.GetComponent<MeshRenderer>().sharedMaterial;
            Texture tex = material.mainTexture;
            Object.Destroy(material);
            Object.Destroy(tex);
            if (_prePageRenderTexture)
            {
                Object.Destroy(_prePageRenderTexture);                
            }
            if (_nextPageRenderTexture)
            {
                Object.Destroy(_nextPageRenderTexture);
            }

            // destroy all tiles
            foreach (AULayer tile in _tiles)
            {
                Object.Destroy(tile.gameObject);
                Material tileMaterial = tile.GetComponent<MeshRenderer>().sharedMaterial;
                Texture tileTex = tileMaterial.mainTexture;
                Object.Destroy(tileMaterial);
                Object.Destroy(tileTex);
            }
            // Emptied so the next CreateTiles starts indexing at 0.
            _tiles.Clear();

            Object.Destroy(_nextLayer.gameObject);
            Material nextMaterial = _nextLayer.GetComponent<MeshRenderer>().sharedMaterial;
            Texture nextTex = nextMaterial.mainTexture;
            Object.Destroy(nextMaterial);
            Object.Destroy(nextTex);            

            RestoreScene();

            _isPlayingTransition = false;
            _scene.StopTransition();
        }
    }

    #region helper
    /// <summary>
    /// World-unit size of an orthographic camera's view: twice orthographicSize high and aspect
    /// times that wide, e.g. size 384 at aspect 4:3 gives 1024 x 768.
    /// </summary>
    private static Vector2 GetWorldSizeFromCamera(Camera cam) {
        float verticalSize = cam.orthographicSize * 2;
        float horizontalSize = cam.aspect * verticalSize;

        return new Vector2(horizontalSize, verticalSize);
    }

    /// <summary>
    /// Size of the AULayer on the object named Scene.
    /// </summary>
    private static Vector2 GetDesignSceneSize()
    {
        return GameObject.Find("Scene").GetComponent<AULayer>().size;
    }
   
    #endregion
}
}
