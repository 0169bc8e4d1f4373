/*
 * Runs scene changes with a sliding hand-off between the outgoing and incoming scene. ChangeScene
 * checks that there is exactly one AUScene and a main camera. It then either loads the next level
 * directly or calls PrepareTransition, which renames the scene object and its camera, pushes them
 * far back on z and keeps them alive through the load. In the new scene, Awake finds those objects
 * by name, renders the old camera into a texture on a sprite layer and animates that layer, and
 * for some types the new scene, in and out. When both animations have stopped, StopTransition
 * destroys the leftovers and clears the static flag that blocks further changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
/// <summary>
/// AUSceneの管理クラス。
/// ゲーム設定を保持し、場面切り替えの一元化をする。
/// </summary>
[AddComponentMenu("Calmenia/AU Scene")]
[RequireComponent(typeof(AULayer))]
public class AUScene : AUListenableMonoBehaviour<AUSceneListener>, AUBasicAnimListener
{
    public enum TransitionType
    {
        None,
        MoveLeft,
        MoveRight,
        MoveUp,
        MoveDown,
        BothMoveLeft,
        BothMoveRight,
        BothMoveUp,
        BothMoveDown,
    }

    /// <summary>
    /// Awake in the next scene finds the kept objects by these exact names, so PrepareTransition
    /// and Awake depend on the same strings.
    /// </summary>
    private const string PREVIOUS_SCENE_NAME = "PREVIOUS_SCENE";
    private const string PREVIOUS_SCENE_CAMERA_NAME = "PREVIOUS_SCENE_CAMERA";
    private const string TRANSITION_LAYER_NAME = "TRANSITION_LAYER";

    /// <summary>
    /// Moves the kept scene and camera 100000 units back on z so the old content sits apart from
    /// the new scene's content while both exist.
    /// </summary>
    private const float PREVIOUS_SCENE_Z_OFFSET = -100000f;    // プリシーン用カメラの遠さ
    private const float DEFAULT_TRANSITION_SPEED = 0.8f;

    /// <summary>
    /// Set only in Awake of an incoming scene when both kept objects are found;
    /// CreateTransitionLayer and StopTransition read them.
    /// </summary>
    private AUScene _previousScene;
    private Camera _previousCam;
    private AULayer _transitionLayer;

    [SerializeField]
    private TransitionType _transitionType = TransitionType.None;
    /// <summary>
    /// The _preScene fields are copied from the outgoing scene in Awake, so the outgoing scene's
    /// type, speed and keepAnimating drive the animation, not the incoming one's.
    /// </summary>
    private TransitionType _preSceneTransitionType = TransitionType.None;

    [SerializeField]
    private string _targetScene = string.Empty;             // 次のシーン

    /// <summary>
    /// Animation duration is 1 / speed seconds, so the default 0.8 gives 1.25 s and 2 gives 0.5 s.
    /// </summary>
    [SerializeField]
    private float _transitionSpeed = DEFAULT_TRANSITION_SPEED;  // シーン遷移の速さ。値が大きいほど速い
    private float _preSceneTransitionSpeed = DEFAULT_TRANSITION_SPEED;  // プリシーンのシーン遷移の速さ

    /// <summary>
    /// When true, the old camera keeps rendering into the transition texture and the next level
    /// loads asynchronously; when false, the old scene is frozen to one rendered frame and
    /// destroyed at once.
    /// </summary>
    [SerializeField]
    private bool _keepAnimating = true;             // プリシーンのアニメーションを継続するか

    private bool _preSceneKeepAnimating = true;     // プリシーンのアニメーションを継続するか

    [SerializeField]
    private bool _hasDock = true;                   // doc制御できるかどうか

    [SerializeField]
    private bool _hasOptionMenu = true;             // optionMenu制御できるかどうか

    /// <summary>
    /// Slides the snapshot layer of the outgoing scene; its duration and end points are set in
    /// Awake of the incoming scene.
    /// </summary>
    private AUBasicAnim<Vector3> _transitionLayerAnim = new AUBasicAnim<Vector3>();
    /// <summary>
    /// Moves this scene's AULayer in for the Both* types; both animations report their end to
    /// OnBasicAnimEnded.
    /// </summary>
    private AUBasicAnim<Vector2> _curSceneAnim = new AUBasicAnim<Vector2>();

    private static List<AUScene> _sceneComponents = new List<AUScene>();
    /// <summary>
    /// Shared by all instances: set in PrepareTransition and in Awake when a kept pair is found,
    /// cleared in StopTransition or when Awake finds no pair; ChangeScene refuses to run while it
    /// is set.
    /// </summary>
    private static bool _isPlayingTransition = false;

    public string targetScene
    {
        get
        {
            return _targetScene;
        }
        set
        {
            _targetScene = value;
        }
    }

    public TransitionType transitionType
    {
        get
        {
            return _transitionType;
        }
        set
        {
            _transitionType = value;
        }
    }

    public float transitionSpeed
    {
        get
        {
            return _transitionSpeed;
        }
        set
        {
            _transitionSpeed = value;
        }
    }

    public bool keepAnimating
    {
        get
        {
            return _keepAnimating;
        }
        set
        {
            _keepAnimating = value;
        }
    }

    public bool hasDock
    {
        get
        {
            return _hasDock;
        }
        set
        {
            _hasDock = value;
        }
    }

    public bool hasOptionMenu
    {
        get
        {
            return _hasOptionMenu;
        }
        set
        {
            _hasOptionMenu = value;
        }
    }

    public static bool isPlayingTransition
    {
        get { return _isPlayingTransition; }
    }

    /// <summary>
    /// シーンを切り替える
    /// </summary>
    public static void ChangeScene(
        string sceneName,
        TransitionType type = TransitionType.None
    )
    {
        if (isPlayingTransition)
        {
            Debug.LogWarning("Can not change scene since the scene is currently playing transition.");
            return;
        }

        // Exactly one AUScene must exist, since the hand-off renames and keeps that single object.
        AUScene[] sceneLayers = (AUScene[])FindObjectsOfType(typeof(AUScene));
        if (sceneLayers.Length >= 2)
        {
            Debug.LogError("Can not change scene since there were multiple scene layers.");
            return;
        }
        else if (sceneLayers.Length == 0)
        {
            Debug.LogWarning("Can not change scene since there was no scene layer.");
            return;
        }
        AUScene scene = sceneLayers[0];

        // PrepareTransition keeps Camera.main alive as the snapshot source, so a missing main
        // camera stops the change here.
        Camera cam = Camera.main;
        if(!cam)
        {
            Debug.LogWarning("Unable to do transition since there was no main camera.");
            return;
        }

        // Values already set on the component take priority: the arguments only fill in a type of
        // None or an empty target name.
        if(scene.transitionType == TransitionType.None)
        {
            scene.transitionType = type;
        }

        if(scene.targetScene == string.Empty)
        {
            scene.targetScene = sceneName;
        }

        // With no transition, listeners are told and the level loads without keeping any objects;
        // the incoming scene's Awake then finds no kept pair and reports the transition as ended
        // at once.
        if(scene.transitionType == TransitionType.None)
        {
            foreach(AUSceneListener listener in scene.listeners)
            {
                listener.OnSceneWillChange(scene);
            }
            Resources.UnloadUnusedAssets();
            Application.LoadLevelAsync(scene.targetScene);
        }
        else if (scene.targetScene == string.Empty)
	     {
               Debug.LogError("The name of next scene was not specified.");
               return;
	     }
          else
	     {
               scene.PrepareTransition();
	     }
    }

    /// <summary>
    /// AUBasicAnimListener override.
    /// シーン移行のアニメーションが再生し終わったら
    /// シーン移行の情報を削除する。
    /// </summary>
    public void OnBasicAnimEnded(AUBasicAnim anim)
    {
        // Either animation can end first; teardown waits until neither is playing, because the
        // Both* types run two animations of equal duration.
        if(!_transitionLayerAnim.isPlaying && !_curSceneAnim.isPlaying)
        {
            StopTransition();
        }
    }

    /// <summary>
    /// シーンを切り替え始める前
    /// 切り替えで使う情報を残し
    /// </summary>
    private void PrepareTransition()
    {
        AULayer.CancelAllTouches();

        // The new name is how the next scene's Awake finds this object.
        gameObject.name = PREVIOUS_SCENE_NAME;
        transform.position += new Vector3(0f, 0f, PREVIOUS_SCENE_Z_OFFSET);

        _isPlayingTransition = true;
        GetComponent<AULayer>().manualZ = true;
        // DontDestroyOnLoad keeps this object and the camera below alive through the level load,
        // until StopTransition or CreateTransitionLayer destroys them.
        DontDestroyOnLoad(gameObject);

        Camera backUpCam = Camera.main;
        backUpCam.gameObject.name = PREVIOUS_SCENE_CAMERA_NAME;
        backUpCam.transform.position += new Vector3(0f, 0f, PREVIOUS_SCENE_Z_OFFSET);
        DontDestroyOnLoad(backUpCam.gameObject);

        // Listeners hear OnSceneWillChange after the objects are kept and before assets are
        // unloaded and loading starts.
        foreach(AUSceneListener listener in listeners)
        {
            listener.OnSceneWillChange(this);
        }

        Resources.UnloadUnusedAssets();
        // Async loading lets the kept scene go on updating while the next level loads; the
        // synchronous path blocks instead, matching the case where the old scene is frozen to a
        // single frame.
        if(_keepAnimating)
        {
            Application.LoadLevelAsync(targetScene);
        }
        else
        {
            Application.LoadLevel(targetScene);
        }
    }

    /// <summary>
    /// Runs in the incoming scene: if both kept objects exist, it sets up and starts the slide;
    /// otherwise it removes any single leftover and reports the transition as finished.
    /// </summary>
    private void Awake()
    {
        // 場面切り替えを初期化する
        _sceneComponents.Add(this);

        GameObject previousSceneObject = GameObject.Find(PREVIOUS_SCENE_NAME);
        GameObject previousCameraObject = GameObject.Find(PREVIOUS_SCENE_CAMERA_NAME);
        if(previousSceneObject && previousCameraObject)
        {
            _isPlayingTransition = true;
            _previousScene = previousSceneObject.GetComponent<AUScene>();
            _previousCam = previousCameraObject.GetComponent<Camera>();

            // カメラが二個あるとき、AudioListenerが複数出てエラーになるので除去する。
            AudioListener audioListener = _previousCam.GetComponent<AudioListener>();
            if(audioListener)
            {
                Destroy(audioListener);
            }

            // AUMasterActionEventProxyがmainCameraをからないとき、エラーが出るので除去する。
            _previousCam.tag = "Untagged";

            //アニメーション情報をローカルに保存
            _preSceneTransitionType = _previousScene.transitionType;
            _preSceneTransitionSpeed = _previousScene.transitionSpeed;
            _preSceneKeepAnimating = _previousScene.keepAnimating;

            // 移行用レイヤーを作成する
            CreateTransitionLayer();
            // Both animations get the same 1 / speed duration, for example 1.25 s at speed 0.8, so
            // they end together.
            _transitionLayerAnim.duration = 1f / _preSceneTransitionSpeed;
            _curSceneAnim.duration = 1f / _preSceneTransitionSpeed;

            // These delegates write into the snapshot layer's local position and this scene's
            // AULayer world position each time Update advances the animations.
            _transitionLayerAnim.AddTarget(delegate(Vector3 val)
            {
                _transitionLayer.transform.localPosition = val;
            });
            _curSceneAnim.AddTarget(delegate(Vector2 val)
            {
                GetComponent<AULayer>().worldPosition = val;
            });
            // Registering as a listener routes each animation's end to OnBasicAnimEnded.
            _transitionLayerAnim.AddListener(this);
            _curSceneAnim.AddListener(this);

            _transitionLayerAnim.easingFunc = AUBasicAnim.EaseInOut;
            _curSceneAnim.easingFunc = AUBasicAnim.EaseInOut;

            // Camera.main now resolves to the incoming camera because the kept one was untagged
            // above; an orthographic size of 5 and aspect 1.6 give a worldSize of (16, 10).
            Vector2 worldSize = GetWorldSizeFromCamera(Camera.main);
            // The snapshot slides its own width or height in the named direction; the Both* types
            // also start this scene one screen away on the opposite side and slide it to the
            // origin, so BothMoveLeft with worldSize (16, 10) runs from (16, 0) to (0, 0).
            if(_preSceneTransitionType == TransitionType.MoveLeft ||
                _preSceneTransitionType == TransitionType.BothMoveLeft)
            {
                _transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
                _transitionLayerAnim.toValue = _transitionLayer.transform.localPosition +
                    new Vector3(-_transitionLayer.size.x, 0f, 0f);
                _transitionLayerAnim.Play();

                if(_preSceneTransitionType == TransitionType.BothMoveLeft)
                {
                    GetComponent<AULayer>().worldPosition = new Vector2(worldSize.x, 0f);
                    _curSceneAnim.fromValue = GetComponent<AULayer>().worldPosition;
                    _curSceneAnim.toValue = new Vector2(0f, 0f);
                    _curSceneAnim.Play();
                }
            }
            else if(_preSceneTransitionType == TransitionType.MoveRight ||
                _preSceneTransitionType == TransitionType.BothMoveRight)
            {
                _transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
                _transitionLayerAnim.toValue = _transitionLayer.transform.localPosition +
                    new Vector3(_transitionLayer.size.x, 0f, 0f);
                _transitionLayerAnim.Play();

                if(_preSceneTransitionType == TransitionType.BothMoveRight)
                {
                    GetComponent<AULayer>().worldPosition = new Vector2(-worldSize.x, 0f);
                    _curSceneAnim.fromValue = GetComponent<AULayer>().worldPosition;
                    _curSceneAnim.toValue = new Vector2(0f, 0f);
                    _curSceneAnim.Play();
                }
            }
            else if(_preSceneTransitionType == TransitionType.MoveUp ||
                _preSceneTransitionType == TransitionType.BothMoveUp)
            {
                _transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
                _transitionLayerAnim.toValue = _transitionLayer.transform.localPosition +
                    new Vector3(0f, _transitionLayer.size.y, 0f);
                _transitionLayerAnim.Play();

                if(_preSceneTransitionType == TransitionType.BothMoveUp)
                {
                    GetComponent<AULayer>().worldPosition = new Vector2(0f, -worldSize.y);
                    _curSceneAnim.fromValue = GetComponent<AULayer>().worldPosition;
                    _curSceneAnim.toValue = new Vector2(0f, 0f);
                    _curSceneAnim.Play();
                }
            }
            else if(_preSceneTransitionType == TransitionType.MoveDown ||
                _preSceneTransitionType == TransitionType.BothMoveDown)
            {
                _transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
                _transitionLayerAnim.toValue = _transitionLayer.transform.localPosition +
                    new Vector3(0f, -_transitionLayer.size.y, 0f);
                _transitionLayerAnim.Play();

                if(_preSceneTransitionType == TransitionType.BothMoveDown)
                {
                    GetComponent<AULayer>().worldPosition = new Vector2(0f, worldSize.y);
                    _curSceneAnim.fromValue = GetComponent<AULayer>().worldPosition;
                    _curSceneAnim.toValue = new Vector2(0f, 0f);
                    _curSceneAnim.Play();
                }
            }
        }
        else
        {
            // If only one of the two named objects is found, it is destroyed, so a later Awake
            // cannot pair it with a new one.
            _isPlayingTransition = false;
            if(previousSceneObject)
            {
                  Destroy(previousSceneObject);
            }
            if(previousCameraObject)
            {
                Destroy(previousCameraObject);
            }

            // TransitionType.Noneのとき、アニメーションの開始はないので、
            // 終了後のことをここで処理する。
            foreach(AUSceneListener listener in listeners)
            {
                listener.OnSceneTransitionEnded(this);
            }
        }
    }

    private void Update()
    {
        // AUBasicAnim advances only when its Update is called, so the transition progresses only
        // while this component updates.
        _transitionLayerAnim.Update();
        _curSceneAnim.Update();
    }

    void OnDisable()
    {
        // Re-enables itself whenever it is disabled, which keeps Update driving any running
        // transition.
        enabled = true;
    }

    void OnDestroy()
    {
        _sceneComponents.Remove(this);
    }

    void OnLevelWasLoaded()
    {
        _sceneComponents.Clear();
        // Runs after each level load on every live instance, including a kept outgoing scene, so
        // the newly loaded level's name is what gets saved.
        PlayerPrefs.SetString("BookmarkedPage", Application.loadedLevelName);
    }

    /// <summary>
    /// Builds the sprite layer that shows the outgoing scene: the kept camera renders into a
    /// RenderTexture used as the sprite's texture, and the layer is parented to the incoming main
    /// camera.
    /// </summary>
    private void CreateTransitionLayer()
    {
        _transitionLayer = AUInstantiator.CreateSpriteLayer();
        _transitionLayer.gameObject.name = TRANSITION_LAYER_NAME;
        _transitionLayer.manualZ = true;
        Vector2 worldSize = GetWorldSizeFromCamera(_previousCam);

        // Texture size is the camera's world size truncated to int; world size (16, 10) gives a 16
        // x 10 texture with a 24-bit depth buffer.
        RenderTexture texture = new RenderTexture((int)worldSize.x, (int)worldSize.y, 24);
        _transitionLayer.GetComponent<AUSprite>().texture = texture;
        _transitionLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("ex2D/Alpha Blended");

        // From here on, the kept camera draws into the texture instead of the screen.
        _previousCam.targetTexture = texture;

        _transitionLayer.transform.parent = Camera.main.transform;
        // Offsets the layer by half its size on x and y and puts it a quarter of the way from the
        // near to the far plane; near 0.3 and far 1000 give z 250.225.
        _transitionLayer.transform.localPosition = new Vector3(
            -_transitionLayer.size.x / 2f,
            -_transitionLayer.size.y / 2f,
            Camera.main.near + (Camera.main.far - Camera.main.near) / 4f);

        // Without keepAnimating, one frame is rendered into the texture by hand and the kept
        // objects are destroyed, leaving a still image; disabling the camera first stops it
        // rendering on its own.
        if(!_preSceneKeepAnimating)
        {
            _previousCam.enabled = false;
            _previousCam.Render();
            Destroy(_previousCam.gameObject);
            Destroy(_previousScene.gameObject);
        }
    }

    /// <summary>
    /// 切り替えが終わった
    /// 切り替えの情報を削除する
    /// </summary>
    private void StopTransition()
    {
        // Puts this scene back at the origin, the same end point the Both* animations aim for.
        AULayer layer = GetComponent<AULayer>();
        layer.worldPosition = new Vector2(0f, 0f);

        // 元のレイヤーとカメラを削除する。
        if(_preSceneKeepAnimating)
        {
            // When keepAnimating was off, these objects were already destroyed in
            // CreateTransitionLayer.
            Destroy(_previousScene.gameObject);
            Destroy(_previousCam.gameObject);
        }

        // Destroy takes effect at the end of the frame, so the material and texture can still be
        // read from the layer after this call; they are then destroyed as separate objects.
        Destroy(_transitionLayer.gameObject);
        Material mat = _transitionLayer.GetComponent<MeshRenderer>().sharedMaterial;
        Texture texture = mat.mainTexture;
        Destroy(mat);
        Destroy(texture);

        // Cleared before listeners run, so a listener may call ChangeScene again.
        _isPlayingTransition = false;

        foreach(AUSceneListener listener in listeners)
        {
            listener.OnSceneTransitionEnded(this);
        }
    }

    private static Vector2 GetWorldSizeFromCamera(Camera cam)
    {
        // Assumes an orthographic camera, whose orthographicSize is half the view height: size 5
        // with aspect 1.5 gives (15, 10).
        float height = cam.orthographicSize * 2f;
        float width = cam.aspect * height;
        return new Vector2(width, height);
    }
}

}
