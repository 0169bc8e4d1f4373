/*
 * Plays an animated change from one book page scene to the next by showing the old page and the
 * new page as two camera-facing layers and animating them. ConfigTransition takes the outgoing
 * scene, its camera and a captured texture, and builds the old-page layer. It then starts a
 * coroutine on the new scene that waits for the end of the frame, renders the new scene into a
 * texture for a second layer, wires two AUBasicAnim instances to that layer pair according to the
 * outgoing scene's transition type, and plays them. Update must be called each frame to advance
 * both animations. StopTransition does nothing until both have finished; then it destroys the
 * temporary layers, tiles, textures and capture camera and puts the scene and main camera back.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid
{
	/// <summary>
	/// One instance belongs to a scene, which must be set through Scene before ConfigTransition
	/// runs. The transition that gets played is decided by the outgoing scene's settings. This
	/// object's own _transitionType and _transitionSpeed are only returned through the properties,
	/// while its _keepAnimating is read when the incoming scene is captured.
	/// </summary>
	public class AUSceneTransition
	{
		/// <summary>
		/// Names given to the two generated layers. ConfigTransition looks the first one up again
		/// with GameObject.Find, which returns whichever object with that name it finds first.
		/// </summary>
		private const string TRANSITION_LAYER_NAME            = "TRANSITION_LAYER";
		private const string NEXT_TRANSITION_LAYER_NAME       = "NEXT_TRANSITION_LAYER";
		/// <summary>
		/// Speed is a rate and durations are computed as 1 / speed, so 0.8 gives 1.25 seconds. With
		/// float division a speed of 0 gives an infinite duration.
		/// </summary>
		private const float  DEFAULT_TRANSITION_SPEED         = 0.8f;
		/// <summary>
		/// Depth used to park layers and, in CreateNextScreenShot, as the z of the one-shot capture
		/// camera. The scene layer is moved to -9900 there, so it sits 100 units in front of that
		/// camera.
		/// </summary>
		private const float  FAR_Z_VALUE                      = -10000f;

		/// <summary>
		/// Only the members tested in ConfigScreenShotTranstionTypes get a motion. None and
		/// NumOfTransitionTypes, which acts as a count, match no branch, so for them only the
		/// shared setup, the destroy step and the final play run.
		/// </summary>
		public enum TransitionType
		{
			None,
			MoveLeft, MoveRight, MoveUp, MoveDown,
			BothMoveLeft, BothMoveRight, BothMoveUp, BothMoveDown,
			LeftOver, RightOver, UpOver, DownOver, ZoomInOut,
			RotoZoomCInCOut, RotoZoomCInCCOut, RotoZoomCCInCOut, RotoZoomCCInCCOut,
			JumpZoomLeft, JumpZoomRight, ShrinkGrow, Fade, TurnOffTiles,
			SplitCols, SplitRows, FadeOutTRTiles, FadeOutBLTiles,
			PageCurlForward, PageCurlBack, NumOfTransitionTypes

		}

		/// <summary>
		/// _scene is the incoming scene that owns this object. _previousScene and _previousCam are
		/// the outgoing ones, kept only until the coroutine or StopTransition destroys them.
		/// </summary>
		private AUScene         _scene         = null;
		private AUScene         _previousScene = null;
		private Camera          _previousCam   = null;
		/// <summary>
		/// _transitionLayer shows the outgoing page and _nextLayer the incoming capture. Both are
		/// created in this class and destroyed in StopTransition.
		/// </summary>
		private AULayer         _transitionLayer;
		private AULayer         _nextLayer;

        /// <summary>
        /// ConfigTransition copies the outgoing AUScene's transitionType, transitionSpeed and
        /// keepAnimating into the _preScene fields below. It does not read these serialized fields
        /// of this object.
        /// </summary>
        [SerializeField] 
        private TransitionType  _transitionType = TransitionType.None;
		/// <summary>
		/// Chooses, in CreateNextScreenShot, between a single still capture of this scene and a
		/// capture camera left running with the texture as its target.
		/// </summary>
		[SerializeField]
		private bool 			_keepAnimating;

		// Values that are store to keep after previous scene destroyed
		private TransitionType  _preSceneTransitionType   = TransitionType.None;
		/// <summary>
		/// When true, the outgoing camera keeps rendering into the transition layer's texture and
		/// the old scene survives until StopTransition. When false, it is destroyed once the layers
		/// are configured.
		/// </summary>
		private bool			_preSceneKeepAnimating    = false;
		/// <summary>
		/// World position of the incoming scene's layer, saved before CreateNextScreenShot moves it
		/// to z -9900. It is restored after the capture, by the move branches, and again in
		/// RestoreScene.
		/// </summary>
		private Vector3 		_scene_layer_orig_position;
		/// <summary>
		/// _prePageRenderTexture is the still of the outgoing page passed to ConfigTransition.
		/// _nextPageRenderTexture receives the render of the incoming scene. StopTransition
		/// destroys both.
		/// </summary>
		private Texture2D       _prePageRenderTexture     = null;
		private RenderTexture   _nextPageRenderTexture    = null;
		/// <summary>
		/// _tilesCount is the number of tiles made by the last CreateTiles call. _tilesOrder holds
		/// 0.._tilesCount-1 in shuffled order, which TurnOffTiles uses to pick the order in which
		/// tiles vanish.
		/// </summary>
		private int             _tilesCount;
		private int[]           _tilesOrder;

		[SerializeField] 
		private float           _transitionSpeed          = DEFAULT_TRANSITION_SPEED;
		/// <summary>
		/// Copied from the outgoing scene. Every duration in this class except the page curl's 3.75
		/// seconds is derived from it.
		/// </summary>
		private float           _preSceneTransitionSpeed  = DEFAULT_TRANSITION_SPEED;


		// Animations
		AUBasicAnim<Vector3>    _transitionLayerAnim      = new AUBasicAnim<Vector3>();
		/// <summary>
		/// Together with _transitionLayerAnim above, this animation drives the pair of layers. Each
		/// branch of ConfigScreenShotTranstionTypes decides what the animated Vector3 means:
		/// position, Euler angles, scale plus depth, opacity, or a 0..1 progress. _tiles holds the
		/// plane layers made by CreateTiles until StopTransition destroys and clears them.
		/// </summary>
		AUBasicAnim<Vector3>    _curSceneAnim             = new AUBasicAnim<Vector3>();
		List<AULayer>           _tiles                    = new List<AULayer>();

		public AUSceneTransition() {}

		public TransitionType  transitionType 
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

		public float  transitionSpeed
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

		/// <summary>
		/// Static, so every instance shares it. It is set true by a ConfigTransition call that gets
		/// both objects, and false only when StopTransition finishes its cleanup.
		/// </summary>
		private static bool _isPlayingTransition = false;
		public static bool isPlayingTransition 
		{
			get
			{
				return _isPlayingTransition;
			}
			set
			{
				_isPlayingTransition = value;
			}
		}
		/// <summary>
		/// Must be set before ConfigTransition. That scene runs the setup coroutine, is added as
		/// listener on both animations, and has its StopTransition called at the end.
		/// </summary>
		public AUScene Scene 
		{
			get 
			{
				return _scene;
			}
			set
			{
				_scene = value;
			}
		}


		/// <summary>
		/// Does nothing unless both objects convert to true, and Unity's bool conversion also
		/// treats destroyed objects as false. Order matters here: the previous camera and the
		/// texture must be stored before CreateTransitionLayer reads them, and the outgoing
		/// settings must be copied before the coroutine may destroy the scene they live on.
		/// </summary>
		public void ConfigTransition(GameObject preSceneObj, GameObject preCamObj, Texture2D prePageRenderTexture)
		{
			if (preSceneObj && preCamObj)
			{
				_isPlayingTransition            = true;

				_previousScene                  = preSceneObj.GetComponent<AUScene>();
				_previousCam                    = preCamObj.GetComponent<Camera>();
				// Without the MainCamera tag, Camera.main can no longer resolve to the outgoing
				// camera, so the Camera.main uses from here on cannot pick it.
				_previousCam.tag                = "Untagged";


				// Store these values before the previous scene get destroyed
				_preSceneTransitionType         = _previousScene.transitionType;
				_preSceneTransitionSpeed        = _previousScene.transitionSpeed;
				_preSceneKeepAnimating          = _previousScene.keepAnimating;
				_prePageRenderTexture           = prePageRenderTexture;

                // CreateTransitionLayer already assigns _transitionLayer. The lookup by name below
                // reassigns it to the first object found with that name.
                CreateTransitionLayer();

				// Initialize members
				_transitionLayer                = GameObject.Find(TRANSITION_LAYER_NAME).GetComponent<AULayer>();
				// Parenting to the main camera and offsetting by half the layer size in x and y
				// places the layer relative to the view. A 1024x768 layer gets local x -512 and y
				// -384. Its depth is a quarter of the way from near to far: 250 with near 0 and
				// far 1000.
				_transitionLayer.transform.parent = Camera.main.transform;
				_transitionLayer.transform.localPosition = new Vector3(-_transitionLayer.size.x/2, -_transitionLayer.size.y/2, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/4);

				// Default durations for the branches that do not override them: speed 0.8 gives
				// 1.25 seconds each. Both animations start together unless a branch sets a delay.
				_transitionLayerAnim.duration   = 1f / _preSceneTransitionSpeed;  
				_curSceneAnim.duration          = 1f / _preSceneTransitionSpeed;  

				_transitionLayerAnim.AddListener(_scene);
				_curSceneAnim.AddListener(_scene);
				_transitionLayerAnim.easingFunc = AUBasicAnim.EaseInOut;
				_curSceneAnim.easingFunc        = AUBasicAnim.EaseInOut;

				// The remaining setup runs as a coroutine on the incoming scene so it can wait for
				// the end of the frame before capturing. The animations are only started at its
				// very end.
				_scene.StartCoroutine(ConfigScreenShotTranstionTypes());
			}
		}

		/// <summary>
		/// Must be called once per frame while a transition runs. It is the only code in this class
		/// that advances the two animations.
		/// </summary>
		public void Update()
		{
			_transitionLayerAnim.Update();
			_curSceneAnim.Update();
		}

		/// <summary>
		/// Makes the layer that shows the outgoing page. With keep-animating, a render texture
		/// sized to the previous camera's world size (one pixel per world unit) becomes that
		/// camera's target, so the old scene keeps playing inside the layer. Otherwise the still
		/// passed to ConfigTransition is shown. _previousCam and _prePageRenderTexture must be set
		/// first. The shader is set on the shared material; the coroutine later gives the layer its
		/// own material instance.
		/// </summary>
		public void CreateTransitionLayer()
		{
            _transitionLayer                        = AUInstantiator.CreateSpriteLayer();
            _transitionLayer.gameObject.name        = TRANSITION_LAYER_NAME;
            _transitionLayer.manualZ                = true;

			if (_preSceneKeepAnimating)
			{
				Vector2 cachedCameraWorldSize           = GetWorldSizeFromCamera(_previousCam);
				RenderTexture cachedSceneRenderTexture  = new RenderTexture((int)cachedCameraWorldSize.x, (int)cachedCameraWorldSize.y, 0, RenderTextureFormat.ARGB32);
				_transitionLayer.GetComponent<AUSprite>().texture = cachedSceneRenderTexture;
				_previousCam.targetTexture              = cachedSceneRenderTexture;
			} 
			else 
			{
                _transitionLayer.GetComponent<AUSprite>().texture             = _prePageRenderTexture;
			}

			_transitionLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find( "ex2D/Alpha Blended" );
		}
 
        /// <summary>
        /// Returns a point moved linearly by delta_pos as t runs 0..1, plus a series of hops. frac
        /// is the position inside the current hop, so 4 * height * frac * (1 - frac) is 0 at each
        /// hop's ends and equals height at its middle. The hop and delta_pos.y * t are subtracted
        /// from start_pos.y. Example with jumps 2, height 100 and delta (-800, 0): t 0.25 gives
        /// frac 0.5, x offset -200 and y at start minus 100. t 0.5 gives frac 0, x offset -400 and
        /// y back at start.
        /// </summary>
        private Vector2 JumpBy(Vector2 start_pos, Vector2 delta_pos, float height, float jumps, float t)
        {
            float frac = t * jumps % 1;
            float parabolicT = height * 4 * frac * (1 - frac);
            parabolicT += delta_pos.y*t;

            float x = delta_pos.x * t;
            return new Vector2(start_pos.x + x, start_pos.y - parabolicT);
        }
		/// <summary>
		/// Captures the incoming scene into _nextLayer, then configures both animations for the
		/// outgoing scene's transition type. It then destroys the old scene unless that scene is
		/// kept alive, waits one more frame, and plays. Every branch reads _preSceneTransitionType,
		/// so the setup still works after the previous scene is gone.
		/// </summary>
		private IEnumerator ConfigScreenShotTranstionTypes()
		{
			yield return new WaitForEndOfFrame();

			CreateNextScreenShot();

			AULayer layer                                       = _scene.GetComponent<AULayer>();
			// Moves the incoming scene's own layer to z -10000. The move branches put it back
			// because they animate the real scene. The other branches leave it there and animate
			// the captured _nextLayer instead. With keep-animating, this depth is 1000 units in
			// front of the live capture camera at -11000.
			layer.transform.position                            = new Vector3(layer.transform.position.x, layer.transform.position.y, FAR_Z_VALUE);
			// Reading material gives each layer its own material instance. StopTransition later
			// reaches that same instance through sharedMaterial and destroys it.
			_transitionLayer.GetComponent<MeshRenderer>().material.shader = Shader.Find( "AUProjectManager/Alpha Blended CullBack" );
			_nextLayer.GetComponent<MeshRenderer>().material.shader       = Shader.Find( "AUProjectManager/Alpha Blended CullBack" );

			// World size of the incoming camera, used for slide distances, jump distances and tile
			// placement.
			Vector2 curCamWorldSize                             = GetWorldSizeFromCamera(Camera.main);

			// Plain moves slide only the old page off screen in front of the live scene. The Both
			// variants also slide the scene in from the opposite side. The captured _nextLayer is
			// parked at z -10000 because the real scene is shown. Example for MoveLeft with a
			// 1024-wide layer: its local x goes from -512 to -1536.
			if (_preSceneTransitionType == TransitionType.MoveLeft    || _preSceneTransitionType == TransitionType.BothMoveLeft)
			{
				_nextLayer.transform.position                   = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
                layer.transform.position                        = _scene_layer_orig_position;
                layer.manualZ                                   = false;

				_transitionLayerAnim.fromValue                  = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue                    = _transitionLayer.transform.localPosition + new Vector3(-_transitionLayer.size.x, 0, 0);

				if (_preSceneTransitionType == TransitionType.BothMoveLeft)
				{
					// The scene starts one camera width to the right (x 1024 in that example) and
					// slides to 0 while the old page leaves to the left.
					layer.worldPosition                         = new Vector2(curCamWorldSize.x, 0);
					_curSceneAnim.fromValue                     = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0);
					_curSceneAnim.toValue                       = new Vector3(0, 0, 0);
				}
				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val)
					{
						_transitionLayer.transform.localPosition = val;
					}
				);
				_curSceneAnim.AddTarget(
					delegate(Vector3 val)
					{
						layer.worldPosition                     = new Vector2(val.x, val.y);
					}
				);
			}
			else if (_preSceneTransitionType == TransitionType.MoveRight || _preSceneTransitionType == TransitionType.BothMoveRight)
			{
				// Mirror of the left case: the old page moves by plus its width, and BothMoveRight
				// brings the scene in from minus one camera width.
				_nextLayer.transform.position                   = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
				layer.transform.position                        = _scene_layer_orig_position;
				layer.manualZ                                   = false;

				_transitionLayerAnim.fromValue                  = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue                    = _transitionLayer.transform.localPosition + new Vector3(_transitionLayer.size.x, 0, 0);

				if (_preSceneTransitionType == TransitionType.BothMoveRight)
				{
					layer.worldPosition                         = new Vector2(-curCamWorldSize.x, 0);
					_curSceneAnim.fromValue                     = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0);
					_curSceneAnim.toValue                       = new Vector3(0, 0, 0);
				}
				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val)
					{
						_transitionLayer.transform.localPosition = val;
					}
				);
				_curSceneAnim.AddTarget(
					delegate(Vector3 val)
					{
						layer.worldPosition                     = new Vector2(val.x, val.y);
					}
				);
			}
			else if (_preSceneTransitionType == TransitionType.MoveUp    || _preSceneTransitionType == TransitionType.BothMoveUp)
			{
				// The old page moves up by its height, and BothMoveUp starts the scene one camera
				// height below.
				_nextLayer.transform.position                   = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
				layer.transform.position                        = _scene_layer_orig_position;
				layer.manualZ                                   = false;

				_transitionLayerAnim.fromValue                  = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue                    = _transitionLayer.transform.localPosition + new Vector3(0, _transitionLayer.size.y, 0);

				if (_preSceneTransitionType == TransitionType.BothMoveUp)
				{
					layer.worldPosition                         = new Vector2(0, -curCamWorldSize.y);
					_curSceneAnim.fromValue                     = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0);
					_curSceneAnim.toValue                       = new Vector3(0, 0, 0);
				}
				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val)
					{
						_transitionLayer.transform.localPosition = val;
					}
				);
				_curSceneAnim.AddTarget(
					delegate(Vector3 val)
					{
						layer.worldPosition                     = new Vector2(val.x, val.y);
					}
				);
			}
			else if (_preSceneTransitionType == TransitionType.MoveDown  || _preSceneTransitionType == TransitionType.BothMoveDown)
			{
				// The old page moves down by its height, and BothMoveDown starts the scene one
				// camera height above.
				_nextLayer.transform.position                   = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
				layer.transform.position                        = _scene_layer_orig_position;
				layer.manualZ                                   = false;

				_transitionLayerAnim.fromValue                  = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue                    = _transitionLayer.transform.localPosition + new Vector3(0, -_transitionLayer.size.y, 0);

				if (_preSceneTransitionType == TransitionType.BothMoveDown)
				{
					layer.worldPosition                         = new Vector2(0, curCamWorldSize.y);
					_curSceneAnim.fromValue                     = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0);
					_curSceneAnim.toValue                       = new Vector3(0, 0, 0);
				}
				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val)
					{
						_transitionLayer.transform.localPosition = val;
					}
				);
				_curSceneAnim.AddTarget(
					delegate(Vector3 val)
					{
						layer.worldPosition                     = new Vector2(val.x, val.y);
					}
				);
			}
			else if (_preSceneTransitionType == TransitionType.UpOver    || _preSceneTransitionType == TransitionType.DownOver
				||   _preSceneTransitionType == TransitionType.LeftOver  || _preSceneTransitionType == TransitionType.RightOver)
			{
				// The flips need a perspective camera so that rotation about x or y shows depth.
				// RestoreScene switches the camera back to orthographic with a far plane of 1000.
				// Both layers are centre-anchored and placed at half depth, where they turn.
				Camera.main.orthographic                        		= false;
				Camera.main.fieldOfView                 				= 21.63f;
				Camera.main.farClipPlane                				= 4000f;

				_transitionLayer.anchor                         		= AULayer.Anchor.Center;
				_transitionLayer.transform.position             		= new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/2);

				_nextLayer.manualZ                              		= true;
				_nextLayer.anchor                               		= AULayer.Anchor.Center;
				_nextLayer.transform.position                   		= new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/2);

				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						_transitionLayer.transform.eulerAngles  						= val; 
					}
				);
				_curSceneAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						_nextLayer.transform.eulerAngles                   		 	    = val; 
					}
				);

				// Both animations run together over the same duration, and the incoming layer's
				// angle always stays exactly 180 degrees ahead of the outgoing one. For UpOver the
				// old page turns 0 to 180 about x while the new one turns 180 to 360.
				if(_preSceneTransitionType == TransitionType.UpOver)
				{
					_transitionLayerAnim.fromValue                     					= new Vector3(0, 0, 0);
					_transitionLayerAnim.toValue                       					= new Vector3(180, 0, 0);
					_curSceneAnim.fromValue                       						= new Vector3(180, 0, 0);
					_curSceneAnim.toValue                       						= new Vector3(360, 0, 0);
				}
				else if(_preSceneTransitionType == TransitionType.DownOver)
				{
					_transitionLayerAnim.fromValue                     					= new Vector3(0, 0, 0);
					_transitionLayerAnim.toValue                    						= new Vector3(-180, 0, 0);
					_curSceneAnim.fromValue                       						= new Vector3(-180, 0, 0);
					_curSceneAnim.toValue                       						= new Vector3(-360, 0, 0);
				}
				else if(_preSceneTransitionType == TransitionType.LeftOver)
				{
					_transitionLayerAnim.fromValue                     					= new Vector3(0, 0, 0);
					_transitionLayerAnim.toValue                       					= new Vector3(0, 180, 0);
					_curSceneAnim.fromValue                       						= new Vector3(0, 180, 0);
					_curSceneAnim.toValue                       						= new Vector3(0, 360, 0);
				}
				else if(_preSceneTransitionType == TransitionType.RightOver)
				{
					_transitionLayerAnim.fromValue                     					= new Vector3(0, 0, 0);
					_transitionLayerAnim.toValue                       					= new Vector3(0, -180, 0);
					_curSceneAnim.fromValue                       						= new Vector3(0, -180, 0);
					_curSceneAnim.toValue                       						= new Vector3(0, -360, 0);
				}
			}
			else if (_preSceneTransitionType == TransitionType.ZoomInOut)
			{
				// The old page shrinks from scale 1 to 0 while its z moves from mid depth minus
				// 100 to mid depth plus 100. Then the new page grows from 0 to 1 while moving back
				// the other way. Each half lasts 0.5 / speed, and the second half is delayed by
				// the first, so speed 0.8 gives 0.625 + 0.625 = 1.25 seconds.
				_transitionLayer.anchor                         		= AULayer.Anchor.Center;
				_nextLayer.anchor                               		= AULayer.Anchor.Center;

				_transitionLayer.transform.position             		= new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/2 - 100);
				_nextLayer.manualZ                              		= true;
				_nextLayer.transform.position                   		= new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/2 + 100);

				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val)
					{
						_transitionLayer.transform.localScale               = new Vector3(val.x, val.y, 1);
						_transitionLayer.transform.position                 = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, val.z);
					}
				);

				_curSceneAnim.AddTarget(
					delegate(Vector3 val)
					{
						_nextLayer.transform.localScale                 = new Vector3(val.x, val.y, 1);
						_nextLayer.transform.position                   = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, val.z);
					}
				);

				// These read the depths assigned above, so the two layers swap their start and end
				// z.
				_transitionLayerAnim.fromValue                  		= new Vector3(1, 1, _transitionLayer.transform.position.z);
				_transitionLayerAnim.toValue                    		= new Vector3(0, 0, _nextLayer.transform.position.z);
				_curSceneAnim.fromValue                         		= new Vector3(0, 0, _nextLayer.transform.position.z);
				_curSceneAnim.toValue                           		= new Vector3(1, 1, _transitionLayer.transform.position.z);
				_transitionLayerAnim.duration                   		= 0.5f / _preSceneTransitionSpeed;
				_curSceneAnim.duration                          		= _transitionLayerAnim.duration;  
				_curSceneAnim.delay                             		= _transitionLayerAnim.duration;
			}
			else if (_preSceneTransitionType == TransitionType.RotoZoomCInCOut  || _preSceneTransitionType == TransitionType.RotoZoomCInCCOut
				||   _preSceneTransitionType == TransitionType.RotoZoomCCInCOut || _preSceneTransitionType == TransitionType.RotoZoomCCInCCOut)
			{
				// The outgoing angle is -720 for RotoZoomCInCOut and RotoZoomCCInCOut and 720 for
				// the other two. The incoming angle is -720 for RotoZoomCInCOut and
				// RotoZoomCInCCOut. Each layer turns two full turns about z while its scale
				// changes, and the incoming half is delayed until the outgoing half ends. Example
				// RotoZoomCInCCOut: the old page shrinks while turning to 720, then the new page
				// grows while turning to -720.
				float out_rotation_angle                        		= ( _preSceneTransitionType == TransitionType.RotoZoomCInCOut || 
					_preSceneTransitionType == TransitionType.RotoZoomCCInCOut ) ? -720 : 720;
				float in_rotation_angle                         		= ( _preSceneTransitionType == TransitionType.RotoZoomCInCOut || 
					_preSceneTransitionType == TransitionType.RotoZoomCInCCOut ) ? -720 : 720;
				_transitionLayer.anchor                         		= AULayer.Anchor.Center;
				_nextLayer.anchor                               		= AULayer.Anchor.Center;

				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						_transitionLayer.transform.localScale          	 	= new Vector3(val.x, val.y, 1);
						_transitionLayer.transform.localEulerAngles         = new Vector3(0, 0, val.z);
					}
				);
				_curSceneAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						_nextLayer.transform.localScale                 = new Vector3(val.x, val.y, 1);
						_nextLayer.transform.localEulerAngles           = new Vector3(0, 0, val.z);
					}
				);

				_transitionLayerAnim.fromValue                  		= new Vector3(1, 1, 0);
				_transitionLayerAnim.toValue                    		= new Vector3(0, 0, out_rotation_angle);
				_curSceneAnim.fromValue                         		= new Vector3(0, 0, 0);
				_curSceneAnim.toValue                           		= new Vector3(1, 1, in_rotation_angle);
				_transitionLayerAnim.duration                   		= 0.5f / _preSceneTransitionSpeed;
				_curSceneAnim.duration                          		= _transitionLayerAnim.duration;  
				_curSceneAnim.delay                             		= _transitionLayerAnim.duration;
			}
			else if (_preSceneTransitionType == TransitionType.JumpZoomLeft || _preSceneTransitionType == TransitionType.JumpZoomRight)
			{
				// The animated x is hop progress 0..1 fed to JumpBy, and y is scale. The old page
				// makes two hops by -delta, with height a quarter of the camera width, while
				// shrinking from 1 to 0.5. The new page starts delta further along and hops the
				// same distance back to its own position while growing from 0.5 to 1. Example
				// JumpZoomLeft with width 1024: delta 1024, the old page ends 1024 to the left,
				// and hop height is 256.
				_transitionLayer.anchor                         		= AULayer.Anchor.Center;
				_nextLayer.manualZ                              		= true;
				_nextLayer.anchor                               		= AULayer.Anchor.Center;

				Vector2 start_pos                               		= new Vector2(_transitionLayer.worldPosition.x, _transitionLayer.worldPosition.y);
				float   delta                                   		= (_preSceneTransitionType == TransitionType.JumpZoomLeft) ? curCamWorldSize.x : -curCamWorldSize.x;
				Vector2 next_start_pos                          		= new Vector2(_nextLayer.worldPosition.x + delta, _nextLayer.worldPosition.y);

				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						Vector2 pos                                 	= JumpBy(start_pos, new Vector2(-delta, 0), curCamWorldSize.x/4, 2, val.x);
						_transitionLayer.worldPosition          		= new Vector3(pos.x, pos.y);
						_transitionLayer.transform.localScale	    	= new Vector3(val.y, val.y, 1);
					}
				);
				_curSceneAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						Vector2 pos                                 	= JumpBy(next_start_pos, new Vector2(-delta, 0), curCamWorldSize.x/4, 2, val.x);
						_nextLayer.worldPosition                    	= new Vector3(pos.x, pos.y);
						_nextLayer.transform.localScale             	= new Vector3(val.y, val.y, 1);
					}
				);

				_transitionLayerAnim.fromValue                  		= new Vector3(0, 1, 0);
				_transitionLayerAnim.toValue                    		= new Vector3(1, 0.5f, 0);
				_curSceneAnim.fromValue                         		= new Vector3(0, 0.5f, 0);
				_curSceneAnim.toValue                           		= new Vector3(1, 1, 0);
				_transitionLayerAnim.duration                   		= 1f / _preSceneTransitionSpeed;
				_curSceneAnim.duration                          		= _transitionLayerAnim.duration;  
				// The new page starts at half the old page's duration. With speed 0.8 each lasts
				// 1.25 s and the whole jump takes 1.875 s.
				_curSceneAnim.delay                             		= 0.5f * _transitionLayerAnim.duration;
			}
			else if (_preSceneTransitionType == TransitionType.ShrinkGrow) 
			{
				// The old page sits at mid depth plus 100 and the new page at mid depth minus 100,
				// so the two never share a depth.
				_transitionLayer.anchor                         		= AULayer.Anchor.Center;
				_nextLayer.manualZ                              		= true;
				_nextLayer.anchor                               		= AULayer.Anchor.Center;

				_transitionLayer.transform.position             		= new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/2 + 100);
				_nextLayer.transform.position                   		= new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/2 - 100);

				// out_anchor_loc is 2/3 w - w/2 = w/6, and in_anchor_loc is w/3 - w/2 = -w/6; for
				// width 1200 that is +200 and -200. The old page shrinks to nothing while drifting
				// to +w/6. At the same time, with the default durations, the new page grows from
				// nothing at -w/6 to full size at 0.
				float out_anchor_loc                            		= (_transitionLayer.size.x*2/3) - _transitionLayer.size.x / 2;
				Vector2 out_anchor                              		= new Vector2(out_anchor_loc,0);
				float in_anchor_loc                             		= (_nextLayer.size.x*1/3) - _nextLayer.size.x / 2;
				Vector2 in_anchor                               		= new Vector2(in_anchor_loc,0);

				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						_transitionLayer.transform.localScale               = new Vector3(val.x, val.x, 1);
						// Local x is replaced by the animated offset and local y by 0, which
						// discards the half-size offset set when the layer was placed. z is kept.
						_transitionLayer.transform.localPosition            = new Vector3(val.y, 0, _transitionLayer.transform.localPosition.z);
					}
				);
				_curSceneAnim.AddTarget(
					delegate(Vector3 val) 
					{
						_nextLayer.transform.localScale                 	 = new Vector3(val.x, val.x, 1);
						_nextLayer.transform.localPosition              	 = new Vector3(val.y, 0, _nextLayer.transform.localPosition.z);
					}
				);

				_transitionLayerAnim.fromValue                  		 = new Vector3(1, 0, 0);
				_transitionLayerAnim.toValue                    		 = new Vector3(0, out_anchor.x, 0);
				_curSceneAnim.fromValue                         		 = new Vector3(0, in_anchor.x, 0);
				_curSceneAnim.toValue                           		 = new Vector3(1, 0, 0);
 			}
			else if (_preSceneTransitionType == TransitionType.Fade)
			{
				// Cross-fade: both opacities change together over the default duration, the old
				// page from 1 to 0 and the new page from 0 to 1.
				_transitionLayer.anchor                         		= AULayer.Anchor.Center;
				_nextLayer.manualZ                              		= true;
				_nextLayer.anchor                               		= AULayer.Anchor.Center;

				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						_transitionLayer.opacity                    	= val.x; 
					}
				);
				_curSceneAnim.AddTarget(
					delegate(Vector3 val) 
					{
						_nextLayer.opacity                          	= val.x; 
					}
				);

				_transitionLayerAnim.fromValue                  		= new Vector3(1, 0, 0);
				_transitionLayerAnim.toValue                    		= new Vector3(0, 0, 0);
				_curSceneAnim.fromValue                         		= new Vector3(0, 0, 0);
				_curSceneAnim.toValue                           		= new Vector3(1, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.TurnOffTiles)
			{
				// The old page is replaced by 64x64 tiles cut from the same still, and the layer
				// itself is made transparent. Each update hides the first (int)(progress * count)
				// tiles in shuffled order. For example, 16x12 = 192 tiles at progress 0.5 hides
				// 96. Tiles are only hidden here, never shown again. Only _transitionLayerAnim
				// gets a target in this branch.
				Vector2 tile_dim                                		= new Vector2(64, 64);
				CreateTiles(new Vector2(_transitionLayer.size.x/tile_dim.x, _transitionLayer.size.y/tile_dim.y), tile_dim, _prePageRenderTexture);
				_transitionLayer.opacity                        		= 0;

				_nextLayer.manualZ                              		= true;
				_nextLayer.anchor                               		= AULayer.Anchor.Center;
				_nextLayer.transform.position                   		= new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/2);

				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						int turnedOffCount                          = (int)(val.x * _tilesCount);

						for (int i = 0; i < _tilesCount; i++)
						{
							int index                           = _tilesOrder[i];

							if (i < turnedOffCount) {
								_tiles[index].opacity           = 0;
							}
						}
					}
				);

				_transitionLayerAnim.fromValue                  		= new Vector3(0, 0, 0);
				_transitionLayerAnim.toValue                    		= new Vector3(1, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.SplitCols)
			{
				// Seven full-height columns. With a single row, CreateTiles adds the tiles in
				// column order, so _tiles[col] is column col. Even columns slide down and odd ones
				// up, each by the full layer height at progress 1. init_pos_y is the layer's local
				// y, captured once before the animation.
				Vector2 grid_size                               		= new Vector2(7, 1);
				CreateTiles(grid_size, new Vector2(_transitionLayer.size.x/grid_size.x, _transitionLayer.size.y/grid_size.y), _prePageRenderTexture);
				_transitionLayer.opacity                        		= 0;

				_nextLayer.manualZ                              		= true;
				_nextLayer.anchor                               		= AULayer.Anchor.Center;
				_nextLayer.transform.position                   		= new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/2);

				float init_pos_y                                		= _transitionLayer.transform.localPosition.y;

				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						for (int col = 0; col < grid_size.x; col++)
						{
							float up_down                       = 1;
							if (col % 2 == 0)
							{
								up_down                     = -1;
							}
							_tiles[col].transform.localPosition = new Vector3(_tiles[col].transform.localPosition.x, 
								init_pos_y + up_down * _transitionLayer.size.y * val.x , _tiles[col].transform.localPosition.z);
						}
					}
				);

				_transitionLayerAnim.fromValue                  		= new Vector3(0, 0, 0);
				_transitionLayerAnim.toValue                    		= new Vector3(1, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.SplitRows)
			{
				// Seven full-width rows. With a single column, _tiles[row] is row row. Even rows
				// slide left and odd rows right, each by the full layer width at progress 1.
				Vector2 grid_size                               		= new Vector2(1, 7);
				CreateTiles(grid_size, new Vector2(_transitionLayer.size.x / grid_size.x, _transitionLayer.size.y / grid_size.y), _prePageRenderTexture);
				_transitionLayer.opacity                        		= 0;

				_nextLayer.manualZ                              		= true;
				_nextLayer.anchor                               		= AULayer.Anchor.Center;
				_nextLayer.transform.position                   		= new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/2);

				float init_pos_x                                		= _transitionLayer.transform.localPosition.x;

				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						for (int row = 0; row < grid_size.y; row++)
						{
							float left_right                    = 1;
							if (row % 2 == 0)
							{
								left_right                  = -1;
							}
							_tiles[row].transform.localPosition = new Vector3(init_pos_x + left_right * _transitionLayer.size.x * val.x,
								_tiles[row].transform.localPosition.y, _tiles[row].transform.localPosition.z);
						}
					}
				);

				_transitionLayerAnim.fromValue                  		= new Vector3(0, 0, 0);
				_transitionLayerAnim.toValue                    		= new Vector3(1, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.FadeOutTRTiles || _preSceneTransitionType == TransitionType.FadeOutBLTiles)
			{
				// 64x64 tiles. Each update recomputes every tile's scale factor dt from its cell,
				// where y is the column and x the row, and from the progress. Whenever dt is not
				// 0, the tile's size, UVs and position are all rewritten from (y, x). Because of
				// that, the list entry picked by x * w + y, which covers each index 0..w*h-1
				// exactly once, need not be the one CreateTiles made for that cell.
				Vector2 tile_dim                                		= new Vector2(64, 64);
				Vector2 grid_size                               		= new Vector2(_transitionLayer.size.x/tile_dim.x, _transitionLayer.size.y/tile_dim.y);
				int w                                           		= (int)grid_size.x;
				int h                                           		= (int)grid_size.y;
				CreateTiles(grid_size, tile_dim, _prePageRenderTexture);
				_transitionLayer.opacity                        		= 0;

				_nextLayer.manualZ                              		= true;
				_nextLayer.anchor                               		= AULayer.Anchor.Center;
				_nextLayer.transform.position                   		= new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, 
					Camera.main.near + (Camera.main.far - Camera.main.near)/2);

				_transitionLayerAnim.AddTarget(
					delegate(Vector3 val) 
					{ 
						for (int y = 0; y < w; y++) 
						{

							for (int x = 0; x < h; x++) 
							{
								int index                   = x * w + y;
								float dt                    = 1;

								if (_preSceneTransitionType == TransitionType.FadeOutTRTiles)
								{
									// gridPos.x + gridPos.y is (w + h) * progress, a diagonal
									// front moving out from cell (0,0), and dt = ((y + x) /
									// front)^6. Cells well inside the front get small, cells at or
									// beyond it stay full, and cell (0,0) gets 0 and is hidden.
									// Example 16x12 at progress 0.5: the front is 14; a cell sum
									// of 7 gives 0.0156, 13 gives about 0.64, and 14 or more gives
									// full size. At progress 0 the front is 0 and every tile is
									// full.
									Vector2 gridPos         = new Vector2(grid_size.x * val.x, grid_size.y * val.x);

									if (gridPos.x + gridPos.y == 0)
									{
										dt              = 1;
									}
									else 
									{
										dt              = Mathf.Pow((y+x) / (gridPos.x+gridPos.y), 6);    
									}
								}
								else if (_preSceneTransitionType == TransitionType.FadeOutBLTiles)
								{
									// Here the front (w + h) * (1 - progress) shrinks toward (0,0)
									// and dt = (front / (y + x))^6. Cells beyond the front shrink
									// first, and cell (0,0) always stays full. Example 16x12 at
									// progress 0.5: the front is 14; a cell sum of 28 gives
									// 0.0156, and 14 or less gives full size. At progress 1 the
									// front is 0, so every other tile gets dt 0 and is hidden.
									Vector2 gridPos         = new Vector2(grid_size.x * (1-val.x), grid_size.y * (1-val.x));

									if (y+x == 0)
									{
										dt              = 1;
									}
									else 
									{
										dt              = Mathf.Pow((gridPos.x+gridPos.y) / (y+x), 6);    
									}
								}

								if (dt == 0)
								{
									_tiles[index].opacity               = 0;
								}
								else if (dt < 1) 
								{
									// Shrunk tile: its size is tile_dim * dt, its UV rectangle is
									// narrowed to the same central fraction of the cell, and its
									// position moves in by (1 - dt) / 2 of a tile so it stays
									// centred. Example: dt 0.5 with 64-unit tiles gives a 32x32
									// plane offset 16 units into its cell, with UVs covering the
									// middle half.
									AUPlane plane                       = _tiles[index].GetComponent<AUPlane>();
									plane.Size                          = tile_dim * dt;
									plane.UpdateUVs((y*tile_dim.x + tile_dim.x*(1-dt)/2)/_transitionLayer.size.x, (x*tile_dim.y + tile_dim.y*(1-dt)/2)/_transitionLayer.size.y,
										(y*tile_dim.x + tile_dim.x*(1+dt)/2)/_transitionLayer.size.x, (x*tile_dim.y + tile_dim.y*(1+dt)/2)/_transitionLayer.size.y, false);
									_tiles[index].transform.localPosition = new Vector3(y*tile_dim.x - curCamWorldSize.x/2 + tile_dim.x*(1-dt)/2, 
										x*tile_dim.y - curCamWorldSize.y/2 + tile_dim.y*(1-dt)/2, 
										Camera.main.near + (Camera.main.far - Camera.main.near)/4 - 10);
									_tiles[index].opacity   = 1;
								}
								else {
									// dt of 1 or more: the full tile is placed at its cell,
									// undoing any earlier shrink.
									AUPlane plane                       = _tiles[index].GetComponent<AUPlane>();
									plane.Size                          = tile_dim;
									plane.UpdateUVs(y*tile_dim.x/_transitionLayer.size.x, x*tile_dim.y/_transitionLayer.size.y, 
										(y+1)*tile_dim.x/_transitionLayer.size.x, (x+1)*tile_dim.y/_transitionLayer.size.y, false);
									_tiles[index].transform.localPosition = new Vector3(y*tile_dim.x - curCamWorldSize.x/2, x*tile_dim.y - curCamWorldSize.y/2, 
										Camera.main.near + (Camera.main.far - Camera.main.near)/4 - 10);
									_tiles[index].opacity   = 1;
								}
							}
						}
					}
				);

				_transitionLayerAnim.fromValue                  		= new Vector3(0, 0, 0);
				_transitionLayerAnim.toValue                    		= new Vector3(1, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.PageCurlForward)
			{

				// Page curls are drawn by a PageCurl component added to the object named Scene,
				// and that object's first child is hidden meanwhile. The transition layer is
				// hidden too. The transition animation gets the curl's 3.75 seconds, which
				// StopTransition's isPlaying check waits on.
				_transitionLayer.gameObject.SetActive(false);
				GameObject.Find("Scene").AddComponent(typeof(PageCurl));
				(GameObject.Find("Scene").transform.GetChild(0)).gameObject.SetActive(false);
				PageCurl pagecurl_obj                   = GameObject.Find("Scene").GetComponent<PageCurl>(); 
				_transitionLayerAnim.duration           = pagecurl_obj.duration = 3.75f;
				pagecurl_obj.fitScreenHeight = false;
				pagecurl_obj.Initialize();
				pagecurl_obj.setForward(_prePageRenderTexture, _nextPageRenderTexture);
			}
			else if (_preSceneTransitionType == TransitionType.PageCurlBack)
			{

				// Same setup as PageCurlForward, except that setBack receives the two textures.
				_transitionLayer.gameObject.SetActive(false);
				GameObject.Find("Scene").AddComponent(typeof(PageCurl));
				(GameObject.Find("Scene").transform.GetChild(0)).gameObject.SetActive(false);
				PageCurl pagecurl_obj                         = GameObject.Find("Scene").GetComponent<PageCurl>(); 
                _transitionLayerAnim.duration           = pagecurl_obj.duration = 3.75f;
				pagecurl_obj.fitScreenHeight = false;
				pagecurl_obj.Initialize();
				pagecurl_obj.setBack(_prePageRenderTexture, _nextPageRenderTexture);
			}

			// Without keep-animating, the layer shows a still, so the old scene and camera are
			// destroyed now. Otherwise the old camera still renders into the transition layer, and
			// StopTransition destroys them.
			if (!_preSceneKeepAnimating)
			{
				AUScene.Destroy(_previousScene.gameObject);
				Camera.Destroy(_previousCam.gameObject);

                Resources.UnloadUnusedAssets();
			}

			// Waits one more end of frame, then starts both animations.
			yield return new WaitForEndOfFrame();
			_transitionLayerAnim.Play(true);
			_curSceneAnim.Play(true);
		} 

		/// <summary>
		/// Creates the incoming page's sprite layer with manual depth. CreateNextScreenShot then
		/// gives it its texture and position.
		/// </summary>
		private void CreateNextLayer()
		{
			_nextLayer = AUInstantiator.CreateSpriteLayer();
			_nextLayer.gameObject.name = NEXT_TRANSITION_LAYER_NAME;
			_nextLayer.manualZ   = true;
		}
		/// <summary>
		/// Renders the incoming scene into _nextPageRenderTexture for _nextLayer. The transition
		/// layer is hidden during the capture so it is not in the picture. The scene's layer is
		/// moved to z -9900 so the capture camera sees it. Afterwards the position, manualZ and the
		/// transition layer's visibility are restored.
		/// </summary>
		private void CreateNextScreenShot()
		{
			CreateNextLayer();

			// Capturing next screenshot

			// Size of RenderTexture changed by size of Scene

			Vector2 cachedCameraWorldSize                       = GetWorldSizeFromCamera(Camera.main);
			// A texture left from an earlier capture is released and destroyed before the new one
			// is made.
			if (_nextPageRenderTexture)
			{
				_nextPageRenderTexture.Release();
				UnityEngine.Object.DestroyImmediate(_nextPageRenderTexture);
			}

			// Sized from the main camera's world size, one pixel per world unit, e.g. 1024x768.
			_nextPageRenderTexture                              = new RenderTexture((int)cachedCameraWorldSize.x, (int)cachedCameraWorldSize.y, 0, RenderTextureFormat.ARGB32);
			_nextLayer.GetComponent<AUSprite>().texture         = _nextPageRenderTexture;
			_nextLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find( "ex2D/Alpha Blended" );
			_transitionLayer.gameObject.SetActive(false);

			AULayer layer                                       = _scene.GetComponent<AULayer>();

			GameObject orthographicCameraObject                 = new GameObject();
			Camera cam						                    = orthographicCameraObject.AddComponent<Camera>(); 
			cam.name                                            = "Next_Layer_Temporary_Camera";

			_scene_layer_orig_position                          = layer.transform.position;
			layer.manualZ                                       = true;
			layer.transform.position                            = new Vector3(_scene_layer_orig_position.x, _scene_layer_orig_position.y, -9900);

			// Reads this scene's own _keepAnimating. When false, a disabled orthographic camera
			// matching the main camera's size and aspect renders once into the texture and is
			// destroyed. When true, a copy of the main camera is left in place with the texture as
			// its target, so the captured page can keep updating. StopTransition destroys that
			// copy by its name.
			if(!_keepAnimating)
			{
				cam.clearFlags                                      = CameraClearFlags.SolidColor;
				cam.backgroundColor                                 = new Color( 0, 0, 0, 1 );
				// A new GameObject faces +z, so a camera at -10000 with near 0.1 and far 1000
				// covers z from -9999.9 to -9000, which includes the scene layer at -9900.
				cam.transform.position                              = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, FAR_Z_VALUE);
				cam.targetTexture                                   = _nextPageRenderTexture;
				cam.orthographic 				                    = true;
				cam.orthographicSize                                = Camera.main.orthographicSize;
				cam.aspect                                          = Camera.main.aspect;
				cam.near 							                = 0.1f;
				cam.far 							                = 1000f;
				cam.enabled                                         = false;
				cam.Render(); 

				GameObject.Destroy(orthographicCameraObject);
			}
			else
			{
				cam.CopyFrom(Camera.main);
				cam.rect                                            = new Rect(0f, 0f, 1f, 1f);
				cam.aspect                                          = Camera.main.aspect;
				cam.targetTexture                                   = _nextPageRenderTexture;
				cam.transform.position                              = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, -11000f);
			}

			// layer was taken from _scene, so they share this transform, and this restores the
			// saved position.
			_scene.transform.position                           = _scene_layer_orig_position;
			layer.manualZ                                       = false;

			_transitionLayer.gameObject.SetActive(true);

			// End of capturing next screenshot

			_nextLayer.transform.parent                         = Camera.main.transform;
			// The incoming page gets the same half-size offset as the transition layer, one unit
			// farther along the camera's local z.
			_nextLayer.transform.localPosition                  = new Vector3(-_nextLayer.size.x/2, -_nextLayer.size.y/2, Camera.main.near + (Camera.main.far - Camera.main.near)/4 + 1);
		}

		/// <summary>
		/// Captures what a camera sees into a readable Texture2D. A disabled temporary orthographic
		/// camera copies the camera's position, size and aspect and renders once into a render
		/// texture sized from its world size. Near and far are fixed at 0.1 and 1000 rather than
		/// copied. The returned texture is RGB24, so it has no alpha. Destroying it is up to
		/// whoever holds it; StopTransition destroys the one passed to ConfigTransition.
		/// </summary>
		public Texture2D CreatePrevScreenShot(GameObject preCamObj)
		{
			Camera prevCam                              = preCamObj.GetComponent<Camera>();

			Vector2 cachedCameraWorldSize               = GetWorldSizeFromCamera(prevCam);
			RenderTexture _renderTexture                
                = new RenderTexture((int)cachedCameraWorldSize.x, (int)cachedCameraWorldSize.y, 0, RenderTextureFormat.ARGB32);
            GameObject orthographicCameraObject         = new GameObject();
            Camera cam                                  = orthographicCameraObject.AddComponent<Camera>();
            cam.name                                    = "Temporary Camera";
            cam.clearFlags                              = CameraClearFlags.SolidColor;
            cam.backgroundColor                         = new Color(0, 0, 0, 1);
            cam.transform.position                      = prevCam.transform.position;
            cam.targetTexture                           = _renderTexture;
            cam.orthographic                            = true;
            cam.orthographicSize                        = prevCam.orthographicSize;
            cam.aspect                                  = prevCam.aspect; 
            cam.near                                    = 0.1f;
            cam.far                                     = 1000f;
            cam.enabled                                 = false;
            cam.Render();
            GameObject.DestroyImmediate(orthographicCameraObject);

			// ReadPixels copies from the active render texture, so the capture is made active and
			// the previous active texture is put back afterwards. Apply uploads the pixels that
			// were read.
			RenderTexture activeTexture                 = RenderTexture.active;
			RenderTexture.active                        = _renderTexture;
			Texture2D captureTexture                    = new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.RGB24, false);
			captureTexture.ReadPixels(new Rect(0, 0, _renderTexture.width, _renderTexture.height), 0, 0);
			captureTexture.Apply();
			RenderTexture.active                        = activeTexture;
			_renderTexture.Release();
			RenderTexture.Destroy(_renderTexture);
			return captureTexture;
		}

		/// <summary>
		/// Builds a w by h grid of plane layers, each showing its own cell of tex through UVs,
		/// parented to the main camera and placed 10 units nearer than the quarter depth used for
		/// the page layers. Grid sizes are truncated to int, so 1000 / 64 = 15.6 gives 15 columns.
		/// Tiles are added column by column, so column y, row x lands at index y * h + x. They are
		/// appended to _tiles, which only StopTransition clears.
		/// </summary>
		private void CreateTiles(Vector2 grid_size, Vector2 tile_dim, Texture tex) 
		{
			int w = (int)grid_size.x;
			int h = (int)grid_size.y;
			_tilesCount                                 = w * h;
			_tilesOrder                                 = new int[_tilesCount];
			Vector2 cachedCameraWorldSize               = GetWorldSizeFromCamera(Camera.main);

			for (int y = 0; y < w; y++) 
			{
				for (int x = 0; x < h; x++) 
				{
					AULayer newTileLayer            = AUInstantiator.CreatePlaneLayer();
					AUPlane plane                   = newTileLayer.GetComponent<AUPlane>();
					plane.Size                      = tile_dim;
					plane.texture                   = tex;
					plane.transform.parent          = Camera.main.transform;
					plane.UpdateUVs(y*tile_dim.x/_transitionLayer.size.x, x*tile_dim.y/_transitionLayer.size.y, (y+1)*tile_dim.x/_transitionLayer.size.x, 
						(x+1)*tile_dim.y/_transitionLayer.size.y, false);

					newTileLayer.manualZ            = true;
					newTileLayer.transform.localPosition = new Vector3(y*tile_dim.x - cachedCameraWorldSize.x/2, x*tile_dim.y - cachedCameraWorldSize.y/2, 
						Camera.main.near + (Camera.main.far - Camera.main.near)/4 - 10);
					_tiles.Add(newTileLayer);
				}
			} 

			for (int i = 0; i < _tilesCount; i++) 
			{
				_tilesOrder[i]                          = i;
			}

			// Fisher-Yates shuffle: Random.Range with int bounds excludes the upper bound, so
			// swap_ind lies in 0..i and each slot is swapped with a random slot at or below it.
			for (int i = _tilesCount-1; i >= 0; i--) 
			{
				int swap_ind                            = UnityEngine.Random.Range(0, i+1);
				int tmp                                 = _tilesOrder[i];
				_tilesOrder[i]                          = _tilesOrder[swap_ind];
				_tilesOrder[swap_ind]                   = tmp;
			}
		}

		/// <summary>
		/// Undoes the transition's changes. The scene layer goes back to its saved position with
		/// automatic depth, and the main camera is reset to orthographic with far plane 1000 after
		/// the flip branches changed it. For page curls, the PageCurl component is removed and the
		/// first child of the Scene object is shown again.
		/// </summary>
		private void RestoreScene()
		{
			AULayer layer                               = _scene.GetComponent<AULayer>();
			layer.transform.position                    = _scene_layer_orig_position;
			layer.manualZ                               = false;

			Camera.main.orthographic                    = true;
			Camera.main.farClipPlane                    = 1000f;

			if (_preSceneTransitionType == TransitionType.PageCurlForward || _preSceneTransitionType == TransitionType.PageCurlBack) {
				UnityEngine.Object.Destroy(GameObject.Find("Scene").GetComponent<PageCurl>());
				(GameObject.Find("Scene").transform.GetChild(0)).gameObject.SetActive(true);
			}
		}
		/// <summary>
		/// Does nothing while either animation is still playing, so it can be called repeatedly
		/// until the end. Object.Destroy takes effect at the end of the frame, which is why an
		/// object's components and materials are still read after Destroy is called on it. Cleanup
		/// order: the kept-alive old scene and camera, the transition layer with its material and
		/// texture, the page textures, the capture camera, the tiles, the next layer, then
		/// RestoreScene, unloading unused assets, clearing the static flag and notifying the scene.
		/// </summary>
		public void StopTransition()
		{
			if (!_transitionLayerAnim.isPlaying && !_curSceneAnim.isPlaying)
			{
				if (_preSceneKeepAnimating)
				{
					UnityEngine.Object.Destroy(_previousScene.gameObject);
					UnityEngine.Object.Destroy(_previousCam.gameObject);
				}

				// DESTROY TRANSITION LAYER RELATED RESOURCES BECOMING NO LONGER RELEVENT TO THE GAME.
				UnityEngine.Object.Destroy(_transitionLayer.gameObject);
				Material matP                           = _transitionLayer.GetComponent<MeshRenderer>().sharedMaterial;
				Texture texP                            = matP.mainTexture;
				GameObject.Destroy(matP);				
				GameObject.Destroy(texP);

                if (_prePageRenderTexture)
                {
                    UnityEngine.Object.Destroy(_prePageRenderTexture);
                }

				if (_nextPageRenderTexture)
				{
					_nextPageRenderTexture.Release();
					UnityEngine.Object.Destroy(_nextPageRenderTexture);
				}

				// Found by the name set in CreateNextScreenShot. Only the keep-animating capture
				// camera is still alive at this point.
				UnityEngine.Object.Destroy(GameObject.Find("Next_Layer_Temporary_Camera"));

				foreach (AULayer newTileLayer in _tiles)
				{
					UnityEngine.Object.Destroy(newTileLayer.gameObject);

					Material matQ               = newTileLayer.GetComponent<MeshRenderer>().sharedMaterial;
					Texture texQ                = matQ.mainTexture;
					GameObject.Destroy(matQ);               
					GameObject.Destroy(texQ);
				}
				_tiles.Clear();

				UnityEngine.Object.Destroy(_nextLayer.gameObject);

				Material matN                           = _nextLayer.GetComponent<MeshRenderer>().sharedMaterial;
				Texture texN                            = matN.mainTexture;
				GameObject.Destroy(matN); 				
				GameObject.Destroy(texN);

				RestoreScene();

                Resources.UnloadUnusedAssets();

				_isPlayingTransition                        = false;
				_scene.StopTransition();
			}
		}

		/// <summary>
		/// Orthographic view size in world units: height is twice orthographicSize and width is
		/// aspect times height. Size 384 at aspect 4:3 gives 1024x768. Only orthographicSize is
		/// read, so the orthographic view size is returned even while the camera is in perspective
		/// mode.
		/// </summary>
		private static Vector2 GetWorldSizeFromCamera(Camera cam)
		{
			float worldSizeY = cam.orthographicSize * 2;
			float worldSizeX = cam.aspect * worldSizeY;
			return new Vector2(worldSizeX, worldSizeY);
		}

		/// <summary>
		/// Returns the size of the AULayer on the first object found with the name Scene.
		/// </summary>
		private static Vector2 GetDesignSceneSize()
		{
			return GameObject.Find("Scene").GetComponent<AULayer>().size;
		}
	}
}
