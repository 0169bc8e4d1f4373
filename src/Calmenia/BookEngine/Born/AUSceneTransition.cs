/*
 * Plays a page-to-page transition between an outgoing scene and the incoming _scene. It captures
 * pages as textures on sprite layers attached to the main camera and animates them with two
 * AUBasicAnim<Vector3> tracks. ConfigTransition copies the outgoing scene's type, speed and
 * keep-animating flag, builds the outgoing layer and starts a coroutine on _scene. That coroutine
 * waits for the end of a frame, renders the incoming scene into a texture, lets one effect branch
 * set values, targets, durations and delays, then plays both tracks. Update must be called every
 * frame to advance them, and StopTransition, once neither track is playing, destroys what was
 * built and restores the camera and scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Not a MonoBehaviour, so Unity calls nothing here by itself: its coroutine runs on _scene and
	/// its Update must be driven by the owner.
	/// </summary>
	public class AUSceneTransition
	{
		/// <summary>
		/// Stored through the serialized _transitionType field, and Unity serializes enums by
		/// integer value, so inserting or reordering members changes which effect saved data refers
		/// to. None and NumOfTransitionTypes match no branch in ConfigScreenShotTranstionTypes, so
		/// no animation target is attached for them.
		/// </summary>
		public enum TransitionType
		{
			None = 0,
			MoveLeft, ///< moveLeft
			MoveRight, ///< moveRight
			MoveUp, ///< moveUp
			MoveDown, ///< moveDown
			BothMoveLeft, ///< both moveLeft
			BothMoveRight, ///< both moveRight
			BothMoveUp, ///< both moveUp
			BothMoveDown, ///< both moveDown
			LeftOver, ///< moveLeftOver
			RightOver, ///< moveRightOver
			UpOver, ///< moveUpOver
			DownOver, ///< moveDownOver
			ZoomInOut, ///< zoomInOut
			RotoZoomCInCOut, ///< rotate and zoom clockwise random order
			RotoZoomCInCCOut, ///< rotate and zoom counter clockwise, random order
			RotoZoomCCInCOut, ///< rotate and zoom clockwise in counter, in clockwise out
			RotoZoomCCInCCOut, ///< rotate and zoom clockwise out counter, in counter clockwise out
			JumpZoomLeft, ///< jump left and zoom
			JumpZoomRight, ///< jump Right and zoom
			ShrinkGrow, ///< shrink grow
			Fade, ///< Fade
			TurnOffTiles, ///< Tiles
			SplitCols, ///< Split cols
			SplitRows, ///< splir rows
			FadeOutTRTiles, ///< Fadet row
			FadeOutBLTiles, ///< Fade BL
			PageCurlForward,
			PageCurlBack,
			NumOfTransitionTypes, ///< Don't touch! Added by the engine. Number of transition effects.
		};

		/// <summary>
		/// ConfigTransition looks the outgoing layer up again by this name with GameObject.Find, so
		/// the name has to stay unique in the hierarchy while a transition runs.
		/// </summary>
		const string TRANSITION_LAYER_NAME = "TRANSITION_LAYER";
		const string NEXT_TRANSITION_LAYER_NAME = "NEXT_TRANSITION_LAYER";
		/// <summary>
		/// Speed becomes a duration as 1 / speed, so the default 0.8 gives 1.25 seconds for most
		/// effects. ZoomInOut and the RotoZoom types use 0.5 / speed for each of their two halves.
		/// </summary>
		const float DEFAULT_TRANSITION_SPEED = 0.8f;
		/// <summary>
		/// Depth used to park things out of the way: the live scene layer and _nextLayer during
		/// some effects, and the temporary capture camera in CreateNextSceenShot.
		/// </summary>
		const float FAR_Z_VALUE = -10000;

		/// <summary>
		/// The incoming scene. It must be set before ConfigTransition, which registers it with both
		/// tracks and runs the coroutine on it.
		/// </summary>
		AUScene _scene;
		/// <summary>
		/// Outgoing scene and its camera, set in ConfigTransition. With keep-animating on they stay
		/// alive rendering into the outgoing layer's texture until StopTransition destroys them.
		/// </summary>
		AUScene _previousScene = null;
		Camera _previousCam = null;
		/// <summary>
		/// _transitionLayer shows the outgoing page and _nextLayer the incoming one; both are
		/// parented to the main camera, so effects move them in camera-local space.
		/// </summary>
		AULayer _transitionLayer;
		AULayer _nextLayer;

		/// <summary>
		/// _transitionLayerAnim drives the outgoing page and _curSceneAnim the incoming page or the
		/// live scene. The meaning of the Vector3 components depends on the branch that adds the
		/// targets: position, Euler angles, scale plus depth, scale plus angle, or progress plus
		/// scale.
		/// </summary>
		AUBasicAnim<Vector3> _transitionLayerAnim = new AUBasicAnim<Vector3>();
		AUBasicAnim<Vector3> _curSceneAnim = new AUBasicAnim<Vector3>();

		/// <summary>
		/// Editable settings of this object. The effect itself is driven by the _preScene* copies
		/// that ConfigTransition reads from the outgoing AUScene, not by these fields.
		/// </summary>
		[SerializeField]
		TransitionType _transitionType;

		/// <summary>
		/// Filled in ConfigTransition before any layer is built, because CreateTransitionLayer and
		/// the coroutine read these copies.
		/// </summary>
		TransitionType _preSceneTransitionType;

		public TransitionType transitionType {
			set {
				_transitionType = value;
			
			}
			get {
				return _transitionType;
			}
		}

		[SerializeField]
		float _transitionSpeed = DEFAULT_TRANSITION_SPEED;
	
		float _preSceneTransitionSpeed = DEFAULT_TRANSITION_SPEED;
	
		public float transitionSpeed {
			set {
				_transitionSpeed = value;
			}
			get {
				return _transitionSpeed;
			}
		}

		[SerializeField]
		bool _keepAnimating = true;

		bool _preSceneKeepAnimating = true;

		public bool keepAnimating {
			set {
				_keepAnimating = value;
			}
			get {
				return _keepAnimating;
			}
		}

		/// <summary>
		/// Scene layer position saved in CreateNextSceenShot before the layer is moved for capture.
		/// The slide effects and RestoreScene put the layer back here, so the capture must run
		/// before either.
		/// </summary>
		Vector3 _scene_layer_orig_position;

		/// <summary>
		/// _prePageRenderTexture is the still of the outgoing page passed to ConfigTransition and
		/// used by the tile and page-curl effects. _nextPageRenderTexture holds the incoming scene
		/// rendered once in CreateNextSceenShot. StopTransition destroys both.
		/// </summary>
		Texture2D _prePageRenderTexture;
		RenderTexture _nextPageRenderTexture;

		//Variables for animations with tiles
		int _tilesCount;

		/// <summary>
		/// Shuffled permutation of 0 to _tilesCount - 1 built in CreateTiles; TurnOffTiles switches
		/// tiles off in this order.
		/// </summary>
		int[] _tilesOrder;

		//Variables to store the tiles of the previous page
		List<AULayer> _tiles = new List<AULayer>();

		/// <summary>
		/// Static, so one flag is shared by all instances: set true when ConfigTransition accepts
		/// both objects and false at the end of StopTransition.
		/// </summary>
		static bool _isPlayingTransition = false;
	
		public static bool isPlayingTransition {
			set {
				_isPlayingTransition = value;
			}
			get {
				return _isPlayingTransition;
			}
		}

		public AUScene Scene {
			get {
				return _scene;
			}
			set {
				_scene = value;
			}
		}
	
		/// <summary>
		/// Takes the outgoing scene object, its camera and a still of the outgoing page, typically
		/// from CreatePrevSceenShot. If either object is null or destroyed, nothing happens and
		/// isPlayingTransition keeps its value.
		/// </summary>
		public void ConfigTransition (GameObject preSceneObj, GameObject preCamObj, Texture2D prePageRenderTexture)
		{
			if (preSceneObj && preCamObj) {
				isPlayingTransition = true;
			
				_previousScene = preSceneObj.GetComponent<AUScene> ();
				_previousCam = preCamObj.GetComponent<Camera> ();
				// Untagging takes the old camera off the MainCamera tag, so Camera.main, used
				// throughout below, resolves to the incoming scene's camera.
				_previousCam.tag = "Untagged";
				_preSceneTransitionType = _previousScene.transitionType;
				_preSceneTransitionSpeed = _previousScene.transitionSpeed;
			
				_preSceneKeepAnimating = _previousScene.keepAnimating;
				_prePageRenderTexture = prePageRenderTexture;
			
				//Transition Layer creation
				CreateTransitionLayer ();
			 
				// CreateTransitionLayer has already stored this layer; here it is fetched again by
				// the name given to it there.
				_transitionLayer = GameObject.Find (TRANSITION_LAYER_NAME).GetComponent<AULayer> ();
		
				
				// Parenting to the main camera and offsetting by half the layer size centres the
				// layer in view. Its local depth is a quarter of the way from near to far, so near
				// 0.1 and far 1000 give about 250.1.
				_transitionLayer.transform.parent = Camera.main.transform;
				_transitionLayer.transform.localPosition = new Vector3 (-_transitionLayer.size.x / 2, -_transitionLayer.size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4);

				// Default duration for both tracks, which several branches overwrite. Speed 2
				// gives 0.5 seconds, and a speed of 0 gives an infinite float duration.
				_transitionLayerAnim.duration = 1 / _preSceneTransitionSpeed;
				_curSceneAnim.duration = 1 / _preSceneTransitionSpeed;
			
				_transitionLayerAnim.AddListener (_scene);
				_curSceneAnim.AddListener (_scene);
			
				_transitionLayerAnim.easingFunc = AUBasicAnim.EaseInOut;
				_curSceneAnim.easingFunc = AUBasicAnim.EaseInOut;

				// The rest of the setup runs as a coroutine hosted by _scene, because it has to
				// wait for the end of a frame before rendering the incoming scene.
				_scene.StartCoroutine (ConfigScreenShotTranstionTypes ());

			}
	
		}


		/// <summary>
		/// Advances both tracks. Nothing moves unless the owner calls this every frame.
		/// </summary>
		public void Update ()
		{
			_transitionLayerAnim.Update ();
			_curSceneAnim.Update ();
		}
	
		/// <summary>
		/// The outgoing layer shows either a live view or a still. With keep-animating on, the
		/// previous camera is redirected into a new render texture sized from its world size
		/// (orthographicSize 384 and aspect 4/3 give 1024 x 768), so the old page keeps updating
		/// under the effect. Otherwise the still passed to ConfigTransition is used. Needs
		/// _preSceneKeepAnimating, _previousCam and _prePageRenderTexture set first.
		/// </summary>
		public void CreateTransitionLayer ()
		{
			_transitionLayer = AUInstantiator.CreateSpriteLayer ();
			_transitionLayer.gameObject.name = TRANSITION_LAYER_NAME;
			//This is internal and do should not be breaking the api
			_transitionLayer.manualZ = true;
			if (_preSceneKeepAnimating) {
				Vector2 worldSize = GetWorldSizeFromCamera (_previousCam);
				RenderTexture prevTexture = new RenderTexture ((int)worldSize.x, (int)worldSize.y, 0, RenderTextureFormat.ARGB32);

				_transitionLayer.GetComponent<AUSprite> ().texture = prevTexture;

				_previousCam.targetTexture = prevTexture;

			} else {
				_transitionLayer.GetComponent<AUSprite> ().texture = _prePageRenderTexture;
			}

			// Sets the shader on the shared material, so every renderer using that material is
			// affected. The coroutine later reads .material, which gives the layer its own
			// instance before switching it to another shader.
			_transitionLayer.GetComponent<MeshRenderer> ().sharedMaterial.shader = Shader.Find ("ex2D/Alpha Blended");
		}


		/// <summary>
		/// Same setup as the outgoing layer but without a texture; CreateNextSceenShot assigns the
		/// render texture and positions the layer.
		/// </summary>
		private void CreateNextLayer ()
		{
			_nextLayer = AUInstantiator.CreateSpriteLayer ();
			_nextLayer.gameObject.name = NEXT_TRANSITION_LAYER_NAME;
			//This is internal and do should not be breaking the api
			_nextLayer.manualZ = true;
		}


		/// <summary>
		/// Hop path for the jump effects. x moves linearly by delta_pos.x * t, and each of the
		/// jumps hops is the parabola 4 * height * f * (1 - f), where f is the fractional part of t
		/// * jumps. With jumps 2, t = 0.25 gives f = 0.5 and the full height, while t = 0.5 gives f
		/// = 0 and no offset. The hop and delta_pos.y * t are both subtracted from start_pos.y.
		/// </summary>
		private Vector2 JumpBy (Vector2 start_pos, Vector2 delta_pos, float height, float jumps, float t)
		{
			float frac = (t * jumps) % 1;
			float y = height * 4 * frac * (1 - frac);
			y += delta_pos.y * t;
			float x = delta_pos.x * t;
			return new Vector2 (start_pos.x + x, start_pos.y - y);
		}

		/// <summary>
		/// Runs on _scene after ConfigTransition. The first wait lets the frame finish rendering
		/// before the incoming scene is captured. The second delays Play until one more frame end,
		/// after all targets and values are set.
		/// </summary>
		IEnumerator ConfigScreenShotTranstionTypes ()
		{


			yield return new WaitForEndOfFrame ();
			
			CreateNextSceenShot ();

		
			// The live incoming scene layer, parked at FAR_Z_VALUE for every effect except the
			// slides, which put it back and animate it directly.
			AULayer layer = _scene.GetComponent<AULayer> ();


			layer.transform.position = new Vector3 (layer.transform.position.x, layer.transform.position.y, FAR_Z_VALUE);
		
			// Reading material rather than sharedMaterial gives each layer its own material
			// instance before the shader is switched.
			_transitionLayer.GetComponent<MeshRenderer> ().material.shader = Shader.Find ("BrimeNia/Alpha Blended CullBack");
			_nextLayer.GetComponent<MeshRenderer> ().material.shader = Shader.Find ("BrimeNia/Alpha Blended CullBack");

			// Camera world width and height, used as the travel distance for slides and jumps and
			// as the grid origin for tiles.
			Vector2 curCamWorldSize = GetWorldSizeFromCamera (Camera.main);
		
			// Slides animate the live scene instead of its capture: _nextLayer is parked far away,
			// and the scene layer returns to its saved position with automatic depth. The outgoing
			// layer slides by its own width. BothMoveLeft also starts the scene one camera width
			// to the right and brings it to the origin, so both pages move together. Only the Both
			// variants give _curSceneAnim from and to values.
			if (_preSceneTransitionType == TransitionType.MoveLeft || _preSceneTransitionType == TransitionType.BothMoveLeft) {
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
			
				layer.transform.position = _scene_layer_orig_position;
				//This is internal and do should not be breaking the api
				layer.manualZ = false;
			
				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3 (-_transitionLayer.size.x, 0, 0);
			
				if (_preSceneTransitionType == TransitionType.BothMoveLeft) {
					layer.worldPosition = new Vector2 (curCamWorldSize.x, 0);
				
					_curSceneAnim.fromValue = new Vector3 (layer.worldPosition.x, layer.worldPosition.y, 0);
					_curSceneAnim.toValue = new Vector3 (0, 0, 0);
				}
			
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					_transitionLayer.transform.localPosition = val;
				});
			
				_curSceneAnim.AddTarget (delegate(Vector3 val) {
					layer.worldPosition = new Vector2 (val.x, val.y);
				});
			
			} else if (_preSceneTransitionType == TransitionType.MoveRight || _preSceneTransitionType == TransitionType.BothMoveRight) {
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);

				layer.transform.position = _scene_layer_orig_position;
				//This is internal and do should not be breaking the api
				layer.manualZ = false;

				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3 (_transitionLayer.size.x, 0, 0);
			
				if (_preSceneTransitionType == TransitionType.BothMoveRight) {
					layer.worldPosition = new Vector2 (-curCamWorldSize.x, 0);
				
					_curSceneAnim.fromValue = new Vector3 (layer.worldPosition.x, layer.worldPosition.y, 0);
					_curSceneAnim.toValue = new Vector3 (0, 0, 0);
				}
			
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					_transitionLayer.transform.localPosition = val;
				});
			
				_curSceneAnim.AddTarget (delegate(Vector3 val) {
					layer.worldPosition = new Vector2 (val.x, val.y);
				});
			
			} else if (_preSceneTransitionType == TransitionType.MoveUp || _preSceneTransitionType == TransitionType.BothMoveUp) {
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
			
				layer.transform.position = _scene_layer_orig_position;
				//This is internal and do should not be breaking the api
				layer.manualZ = false;
			
				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3 (0, _transitionLayer.size.y, 0);
			
				if (_preSceneTransitionType == TransitionType.BothMoveUp) {
					layer.worldPosition = new Vector2 (0, -curCamWorldSize.y);
				
					_curSceneAnim.fromValue = new Vector3 (layer.worldPosition.x, layer.worldPosition.y, 0);
					_curSceneAnim.toValue = new Vector3 (0, 0, 0);
				}
			
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					_transitionLayer.transform.localPosition = val;
				});
			
				_curSceneAnim.AddTarget (delegate(Vector3 val) {
					layer.worldPosition = new Vector2 (val.x, val.y);
				});
			
			} else if (_preSceneTransitionType == TransitionType.MoveDown || _preSceneTransitionType == TransitionType.BothMoveDown) {
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
			
				layer.transform.position = _scene_layer_orig_position;
				//This is internal and do should not be breaking the api
				layer.manualZ = false;
			
				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3 (0, -_transitionLayer.size.y, 0);
			
				if (_preSceneTransitionType == TransitionType.BothMoveDown) {
					layer.worldPosition = new Vector2 (0, curCamWorldSize.y);
				
					_curSceneAnim.fromValue = new Vector3 (layer.worldPosition.x, layer.worldPosition.y, 0);
					_curSceneAnim.toValue = new Vector3 (0, 0, 0);
				}
			
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					_transitionLayer.transform.localPosition = val;
				});
			
				_curSceneAnim.AddTarget (delegate(Vector3 val) {
					layer.worldPosition = new Vector2 (val.x, val.y);
				});
			} else if (_preSceneTransitionType == TransitionType.UpOver || _preSceneTransitionType == TransitionType.DownOver || _preSceneTransitionType == TransitionType.LeftOver || _preSceneTransitionType == TransitionType.RightOver) {
				Camera.main.orthographic = false;
				Camera.main.fieldOfView = 21.63f;
				Camera.main.farClipPlane = 4000;
				
				_transitionLayer.anchor = AULayer.Anchor.Center;
				_transitionLayer.transform.position = new Vector3 (_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);
				
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);
				
				// The outgoing page turns from 0 to 180 degrees about x while the incoming page
				// turns from 180 to 360. The incoming page starts turned away and ends facing the
				// camera as the outgoing one turns away. DownOver runs the same pattern with
				// negative angles.
				if (_preSceneTransitionType == TransitionType.UpOver) {
					_transitionLayerAnim.fromValue = new Vector3 (0, 0, 0);
					_transitionLayerAnim.toValue = new Vector3 (180, 0, 0);

					_curSceneAnim.fromValue = new Vector3 (180, 0, 0);
					_curSceneAnim.toValue = new Vector3 (360, 0, 0);


				} else if (_preSceneTransitionType == TransitionType.DownOver) {
					_transitionLayerAnim.fromValue = new Vector3 (0, 0, 0);
					_transitionLayerAnim.toValue = new Vector3 (-180, 0, 0);

					_curSceneAnim.fromValue = new Vector3 (-180.0f, 0, 0);
					_curSceneAnim.toValue = new Vector3 (-360, 0, 0);

				} else if (_preSceneTransitionType == TransitionType.LeftOver) {
					_transitionLayerAnim.fromValue = new Vector3 (0, 0, 0);
					_transitionLayerAnim.toValue = new Vector3 (0, 180, 0);

					_curSceneAnim.fromValue = new Vector3 (0, 180, 0);
					_curSceneAnim.toValue = new Vector3 (0, 360, 0);


				} else if (_preSceneTransitionType == TransitionType.RightOver) {
					_transitionLayerAnim.fromValue = new Vector3 (0, 0, 0);
					_transitionLayerAnim.toValue = new Vector3 (0, -180, 0);

					_curSceneAnim.fromValue = new Vector3 (0, -180, 0);
					_curSceneAnim.toValue = new Vector3 (0, -360, 0);

				}
				
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					_transitionLayer.transform.eulerAngles = val;
				});
			
				_curSceneAnim.AddTarget (delegate(Vector3 val) {
					_nextLayer.transform.eulerAngles = val;
				});
				
				
				
			} else if (_preSceneTransitionType == TransitionType.ZoomInOut) {
				// x and y of each track are scale and z is depth. The outgoing page starts 100
				// units nearer than mid-depth and the incoming page 100 units farther. The
				// outgoing page shrinks to nothing while moving to the incoming page's depth. The
				// incoming page then grows while moving to the outgoing page's old depth.
				_transitionLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.anchor = AULayer.Anchor.Center;
				
				
				_transitionLayer.transform.position = new Vector3 (_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 - 100);
				
				_nextLayer.manualZ = true;
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 + 100);
				
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					_transitionLayer.transform.localScale = new Vector3 (val.x, val.y, 1); 
					_transitionLayer.transform.position = new Vector3 (_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, val.z);
				});
			
				_curSceneAnim.AddTarget (delegate(Vector3 val) {
					_nextLayer.transform.localScale = new Vector3 (val.x, val.y, 1); 
					_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, val.z);
				});
			 
			
				_transitionLayerAnim.fromValue = new Vector3 (1.0f, 1.0f, _transitionLayer.transform.position.z);
				_transitionLayerAnim.toValue = new Vector3 (0, 0, _nextLayer.transform.position.z);
			
				_curSceneAnim.fromValue = new Vector3 (0, 0, _nextLayer.transform.position.z);
				_curSceneAnim.toValue = new Vector3 (1.0f, 1.0f, _transitionLayer.transform.position.z);
				
				// Each half lasts 0.5 / speed, and the incoming half is delayed by the length of
				// the outgoing half, so they run one after the other in 1 / speed overall. At the
				// default 0.8 each half is 0.625 seconds.
				_transitionLayerAnim.duration = 0.5f / _preSceneTransitionSpeed;
				_curSceneAnim.duration = _transitionLayerAnim.duration;
				_curSceneAnim.delay = _transitionLayerAnim.duration;
				
			} else if (_preSceneTransitionType == TransitionType.RotoZoomCInCOut
	                   || _preSceneTransitionType == TransitionType.RotoZoomCInCCOut
	                   || _preSceneTransitionType == TransitionType.RotoZoomCCInCOut
	                   || _preSceneTransitionType == TransitionType.RotoZoomCCInCCOut) {
			
				// CInCOut and CCInCOut spin the outgoing page to -720 degrees about z, and the
				// other two spin it to +720. CInCOut and CInCCOut spin the incoming page to -720,
				// and the other two to +720, so each page makes two full turns.
				float out_rotation_angle = (_preSceneTransitionType == TransitionType.RotoZoomCInCOut || _preSceneTransitionType == TransitionType.RotoZoomCCInCOut) ? -720 : 720;
				float in_rotation_angle = (_preSceneTransitionType == TransitionType.RotoZoomCInCOut || _preSceneTransitionType == TransitionType.RotoZoomCInCCOut) ? -720 : 720;
			
				_transitionLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.anchor = AULayer.Anchor.Center;
			
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					_transitionLayer.transform.localScale = new Vector3 (val.x, val.y, 1); 
					_transitionLayer.transform.localEulerAngles = new Vector3 (0, 0, val.z);
				});
			
				_curSceneAnim.AddTarget (delegate(Vector3 val) {
					_nextLayer.transform.localScale = new Vector3 (val.x, val.y, 1); 
					_nextLayer.transform.localEulerAngles = new Vector3 (0, 0, val.z);
				});
			
				// x and y are scale and z the angle. The outgoing page shrinks from 1 to 0 while
				// spinning. After a delay equal to its duration, the incoming page grows from 0 to
				// 1 while spinning.
				_transitionLayerAnim.fromValue = new Vector3 (1.0f, 1.0f, 0);
				_transitionLayerAnim.toValue = new Vector3 (0, 0, out_rotation_angle);
			
				_curSceneAnim.fromValue = new Vector3 (0, 0, 0);
				_curSceneAnim.toValue = new Vector3 (1.0f, 1.0f, in_rotation_angle);
				
				
				_transitionLayerAnim.duration = 0.5f / _preSceneTransitionSpeed;
				_curSceneAnim.duration = _transitionLayerAnim.duration;
				_curSceneAnim.delay = _transitionLayerAnim.duration;
				
				
			} else if (_preSceneTransitionType == TransitionType.JumpZoomLeft || _preSceneTransitionType == TransitionType.JumpZoomRight) {
				// val.x of each track is path progress from 0 to 1 fed to JumpBy, and val.y is
				// uniform scale. Both pages make two hops of a quarter camera width in height
				// while moving by -delta. With JumpZoomLeft, delta is the camera width: the
				// outgoing page leaves to the left, and the incoming page starts one width to the
				// right of its position and lands where it was.
				_transitionLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
			
				Vector2 start_pos = new Vector2 (_transitionLayer.worldPosition.x, _transitionLayer.worldPosition.y);
				float delta = _preSceneTransitionType == TransitionType.JumpZoomLeft ? curCamWorldSize.x : -curCamWorldSize.x;
				float next_start_x = _nextLayer.worldPosition.x + delta;
				Vector2 next_start_pos = new Vector2 (next_start_x, _nextLayer.worldPosition.y);


				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					Vector2 newpos_vec = JumpBy (start_pos, new Vector2 (-delta, 0), curCamWorldSize.x / 4, 2, val.x);
					_transitionLayer.worldPosition = new Vector3 (newpos_vec.x, newpos_vec.y);
					_transitionLayer.transform.localScale = new Vector3 (val.y, val.y, 1.0f); 
				});
			
				_curSceneAnim.AddTarget (delegate(Vector3 val) {
					Vector2 newpos_vec = JumpBy (next_start_pos, new Vector2 (-delta, 0), curCamWorldSize.x / 4, 2, val.x);
					_nextLayer.worldPosition = new Vector3 (newpos_vec.x, newpos_vec.y);
					_nextLayer.transform.localScale = new Vector3 (val.y, val.y, 1.0f); 
				});
			
				_transitionLayerAnim.fromValue = new Vector3 (0, 1.0f, 0);
				_transitionLayerAnim.toValue = new Vector3 (1.0f, 0.50f, 0); 
			
				_curSceneAnim.fromValue = new Vector3 (0, 0.50f, 0); 
				_curSceneAnim.toValue = new Vector3 (1.0f, 1.0f, 0);
			
				// The incoming jump starts halfway through the outgoing one, so the two overlap
				// for half a duration; at speed 1 the whole effect takes 1.5 seconds. Scale goes 1
				// to 0.5 for the outgoing page and 0.5 to 1 for the incoming one.
				_transitionLayerAnim.duration = 1 / _preSceneTransitionSpeed;
				_curSceneAnim.duration = _transitionLayerAnim.duration;
				_curSceneAnim.delay = 0.5f * (_transitionLayerAnim.duration);
			
			} else if (_preSceneTransitionType == TransitionType.ShrinkGrow) {
				// Both tracks run together. x is uniform scale and y the local x offset. The
				// outgoing page sits 100 units farther than mid-depth and the incoming page 100
				// units nearer.
				_transitionLayer.anchor = AULayer.Anchor.Center;												  
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
			
				_transitionLayer.transform.position = new Vector3 (_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 + 100);
				
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 - 100);
			
				// The outgoing page drifts toward size.x * 2/3 - size.x / 2 = size.x / 6, and the
				// incoming one starts at size.x / 3 - size.x / 2 = -size.x / 6. For a width of
				// 1024 that is about +170.7 and -170.7, both moving right.
				Vector2 out_anchor = new Vector2 (_transitionLayer.size.x * 2 / 3 - _transitionLayer.size.x / 2, 0);
			
				Vector2 in_anchor = new Vector2 (_nextLayer.size.x * (1.0f / 3) - _nextLayer.size.x / 2, 0);
			
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					_transitionLayer.transform.localScale = new Vector3 (val.x, val.x, 1);
					_transitionLayer.transform.localPosition = new Vector3 (val.y, 0, _transitionLayer.transform.localPosition.z);
				});
			
				_curSceneAnim.AddTarget (delegate(Vector3 val) {
					_nextLayer.transform.localScale = new Vector3 (val.x, val.x, 1);
					_nextLayer.transform.localPosition = new Vector3 (val.y, 0, _nextLayer.transform.localPosition.z);
				});
			
				_transitionLayerAnim.fromValue = new Vector3 (1.0f, 0, 0);
				_transitionLayerAnim.toValue = new Vector3 (0, out_anchor.x, 0); 
			
				_curSceneAnim.fromValue = new Vector3 (0, in_anchor.x, 0); 
				_curSceneAnim.toValue = new Vector3 (1.0f, 0, 0);
			} else if (_preSceneTransitionType == TransitionType.Fade) {
				// Cross-fade over the same duration: outgoing opacity goes from 1 to 0 while
				// incoming goes from 0 to 1. Only x of each value is used.
				_transitionLayer.anchor = AULayer.Anchor.Center;												  
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;

				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					_transitionLayer.opacity = val.x;
				});
			
				_curSceneAnim.AddTarget (delegate(Vector3 val) {
					_nextLayer.opacity = val.x;
				});
			
				_transitionLayerAnim.fromValue = new Vector3 (1.0f, 0, 0);
				_transitionLayerAnim.toValue = new Vector3 (0, 0, 0); 
			
				_curSceneAnim.fromValue = new Vector3 (0, 0, 0); 
				_curSceneAnim.toValue = new Vector3 (1.0f, 0, 0);

			} else if (_preSceneTransitionType == TransitionType.TurnOffTiles) {
				// Tiles are 64 units square, so the grid is the layer size divided by 64; a 1024 x
				// 768 layer gives 16 x 12 = 192 tiles. The outgoing layer is set to zero opacity,
				// and tiles cut from the still image take its place.
				Vector2 tile_dim = new Vector2 (64, 64);
				Vector2 grid_size = new Vector2 (_transitionLayer.size.x / tile_dim.x, _transitionLayer.size.y / tile_dim.y);
			
				CreateTiles (grid_size, tile_dim, _prePageRenderTexture);

				_transitionLayer.opacity = 0.0f;
			
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);
			
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					// Each frame the first val.x * _tilesCount entries of the shuffled order are
					// switched off, so with 192 tiles, progress 0.5 hides 96 random tiles. Tiles
					// are never switched back on, and _curSceneAnim gets no target here, so the
					// incoming layer is not animated.
					int val_int = (int)(val.x * _tilesCount);
					for (int i = 0; i < _tilesCount; i++) {
						int tile_index = _tilesOrder [i];
						if (i < val_int) {
							_tiles [tile_index].opacity = 0;
						}
					}
				});
			
				_transitionLayerAnim.fromValue = new Vector3 (0, 0, 0);
				_transitionLayerAnim.toValue = new Vector3 (1.0f, 0, 0); 
				
			} else if (_preSceneTransitionType == TransitionType.SplitCols) {
				// Seven full-height columns; with one row, a column's list index equals its column
				// number. As val.x goes from 0 to 1, even columns move toward negative local y and
				// odd columns toward positive y, each by the layer height, measured from the
				// outgoing layer's starting local y.
				Vector2 grid_size = new Vector2 (7, 1);
				CreateTiles (grid_size, new Vector2 (_transitionLayer.size.x / grid_size.x, _transitionLayer.size.y / grid_size.y), _prePageRenderTexture);
				_transitionLayer.opacity = 0.0f;

			
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);
			
				float init_pos_y = _transitionLayer.transform.localPosition.y;
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					for (int y = 0; y < (int)grid_size.x; y++) {
						float main_dir = 1.0f;
						if (y % 2 == 0) {
							main_dir = -1.0f;
						}
						_tiles [y].transform.localPosition = new Vector3 (_tiles [y].transform.localPosition.x, init_pos_y + main_dir * _transitionLayer.size.y * val.x, _tiles [y].transform.localPosition.z);
					}
				});
			
				_transitionLayerAnim.fromValue = new Vector3 (0, 0, 0);
				_transitionLayerAnim.toValue = new Vector3 (1.0f, 0, 0); 
			} else if (_preSceneTransitionType == TransitionType.SplitRows) {
				// Seven full-width rows; with one column, a row's list index equals its row
				// number. Even rows move toward negative local x and odd rows toward positive x,
				// each by the layer width at full progress.
				Vector2 grid_size = new Vector2 (1, 7);
			
				CreateTiles (grid_size, new Vector2 (_transitionLayer.size.x / grid_size.x, _transitionLayer.size.y / grid_size.y), _prePageRenderTexture);
				_transitionLayer.opacity = 0.0f;
			
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);
			
				float init_pos_x = _transitionLayer.transform.localPosition.x;
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					for (int x = 0; x < (int)grid_size.y; x++) {
						float main_dir = 1.0f;
						if (x % 2 == 0) {
							main_dir = -1.0f;
						} 
						_tiles [x].transform.localPosition = new Vector3 (init_pos_x + main_dir * _transitionLayer.size.x * val.x, _tiles [x].transform.localPosition.y, _tiles [x].transform.localPosition.z);
					}
				});
			
				_transitionLayerAnim.fromValue = new Vector3 (0, 0, 0);
				_transitionLayerAnim.toValue = new Vector3 (1.0f, 0, 0); 
			} else if (_preSceneTransitionType == TransitionType.FadeOutTRTiles || _preSceneTransitionType == TransitionType.FadeOutBLTiles) {
				// Each frame every tile gets a factor r from its diagonal index x + y.
				// FadeOutTRTiles uses the threshold (grid width + grid height) * progress and r =
				// ((x + y) / threshold)^6, so tiles below the threshold shrink. For a 16 x 12 grid
				// at progress 0.5 the threshold is 14: x + y = 7 gives r of about 0.016, and 13
				// gives about 0.64. FadeOutBLTiles uses (sum) * (1 - progress) with the inverse
				// ratio, so tiles beyond the threshold shrink.
				Vector2 tile_dim = new Vector2 (64, 64);
				Vector2 grid_size = new Vector2 (_transitionLayer.size.x / tile_dim.x, _transitionLayer.size.y / tile_dim.y);
			
				int w = (int)grid_size.x;
				int h = (int)grid_size.y;
			
				CreateTiles (grid_size, tile_dim, _prePageRenderTexture);
				_transitionLayer.opacity = 0.0f;
			
			
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3 (_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);
				_transitionLayerAnim.AddTarget (delegate(Vector3 val) {
					for (int x = 0; x < w; x++) {
						for (int y = 0; y < h; y++) {
							int i = y * w + x;
							float r = 1.0f;
						
							if (_preSceneTransitionType == TransitionType.FadeOutTRTiles) {
								Vector2 dist = new Vector2 (grid_size.x * val.x, grid_size.y * val.x);
								// Guards the division at progress 0, where every tile keeps full
								// size.
								if (dist.x + dist.y == 0) {
									r = 1;
								} else {
									r = Mathf.Pow (((float)(x + y)) / (dist.x + dist.y), 6);
								}
							} else if (_preSceneTransitionType == TransitionType.FadeOutBLTiles) {
								Vector2 dist = new Vector2 (grid_size.x * (1 - val.x), grid_size.y * (1 - val.x));
								// Avoids dividing by zero for the corner tile, which keeps r = 1.
								if (x + y == 0) {
									r = 1;
								} else {
									r = Mathf.Pow ((dist.x + dist.y) / (x + y), 6);
								}
							}
						
							// Three cases: r of exactly 0 hides the tile, r below 1 shrinks it,
							// and r of 1 or more resets full size, UVs and position. The reset
							// undoes any shrinking from earlier frames.
							if (r == 0) {
								_tiles [i].opacity = 0;
							} else if (r < 1) {
								AUPlane plane = _tiles [i].GetComponent<AUPlane> ();
								// The tile shrinks around its center. The UVs are cropped by the
								// same (1 - r)/2 margin on each side, so the visible part of the image
								// stays fixed in place.
								plane.Size = tile_dim * r;
								plane.UpdateUVs ((x * tile_dim.x + tile_dim.x * (1 - r) / 2) / _transitionLayer.size.x, (y * tile_dim.y + tile_dim.y * (1 - r) / 2) / _transitionLayer.size.y, (x * tile_dim.x + tile_dim.x * (1 + r) / 2) / _transitionLayer.size.x, (y * tile_dim.y + tile_dim.y * (1 + r) / 2) / _transitionLayer.size.y);
								// With r = 0.5 and 64-unit tiles, the offset is 16 units on each
								// axis. Depth is 10 units nearer than the outgoing layer's
								// quarter-depth plane, as in CreateTiles.
								_tiles [i].transform.localPosition = new Vector3 (x * tile_dim.x - curCamWorldSize.x / 2 + tile_dim.x * (1.0f - r) / 2, y * tile_dim.y - curCamWorldSize.y / 2 + tile_dim.y * (1.0f - r) / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 - 10);
								_tiles [i].opacity = 1.0f;
							} else {
								AUPlane plane = _tiles [i].GetComponent<AUPlane> ();
								plane.Size = tile_dim;
								plane.UpdateUVs (x * tile_dim.x / _transitionLayer.size.x, y * tile_dim.y / _transitionLayer.size.y, (x + 1) * tile_dim.x / _transitionLayer.size.x, (y + 1) * tile_dim.y / _transitionLayer.size.y);
								_tiles [i].transform.localPosition = new Vector3 (x * tile_dim.x - curCamWorldSize.x / 2, y * tile_dim.y - curCamWorldSize.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 - 10);
								_tiles [i].opacity = 1.0f;
							}
						}
					}
				
				});
			
				_transitionLayerAnim.fromValue = new Vector3 (0, 0, 0);
				_transitionLayerAnim.toValue = new Vector3 (1.0f, 0, 0); 

			} else if (_preSceneTransitionType == TransitionType.PageCurlForward) {
				// Page curl replaces the layer effects. Both layers are hidden, and a PageCurl
				// component added to the object named Scene is handed the two captured textures.
				// Its duration is fixed at 1.75 seconds regardless of speed, and _curSceneAnim
				// gets no values or targets.
				_transitionLayer.gameObject.SetActive (false);
				_nextLayer.gameObject.SetActive (false);
				
				GameObject.Find("Scene").AddComponent(typeof(PageCurl));
				PageCurl pagecurl_obj =  GameObject.Find("Scene").GetComponent<PageCurl>();
			
				
				pagecurl_obj.Initialize();
				
				
				//Must be after pagecurl settings
				_transitionLayerAnim.duration = pagecurl_obj.duration = 1.75f;
				
				
				pagecurl_obj.setForward(_prePageRenderTexture, _nextPageRenderTexture);
			} else if (_preSceneTransitionType == TransitionType.PageCurlBack) {
				// Same as PageCurlForward except that setBack is called; RestoreScene removes the
				// component afterwards.
				_transitionLayer.gameObject.SetActive (false);
				_nextLayer.gameObject.SetActive (false);

				GameObject.Find("Scene").AddComponent(typeof(PageCurl));
				 PageCurl pagecurl_obj =  GameObject.Find("Scene").GetComponent<PageCurl>();
			
				
				
				pagecurl_obj.Initialize();
				
				
				//Must be after pagecurl settings
				_transitionLayerAnim.duration = pagecurl_obj.duration = 1.75f;
				
				pagecurl_obj.setBack(_prePageRenderTexture, _nextPageRenderTexture);
			
			}

			// Without keep-animating, the outgoing page already exists as a still, so its scene
			// and camera are destroyed now. Otherwise they keep rendering into the layer's texture
			// until StopTransition.
			if (!_preSceneKeepAnimating) {
				GameObject.Destroy (_previousCam.gameObject);
				GameObject.Destroy (_previousScene.gameObject);
			}

			
			yield return new WaitForEndOfFrame ();
			
			// Both tracks start together; any delay set above holds back _curSceneAnim.
			_transitionLayerAnim.Play (true);
			_curSceneAnim.Play (true);
		}
	
	
	
	
		/// <summary>
		/// Captures the incoming scene once into a fresh render texture shown on _nextLayer. Any
		/// texture left from an earlier capture is released and destroyed first. The outgoing layer
		/// is deactivated during the render so it is not captured.
		/// </summary>
		private void CreateNextSceenShot ()
		{
			CreateNextLayer ();				

			Vector2 worldSize = GetWorldSizeFromCamera (Camera.main);

			if (_nextPageRenderTexture) {
				_nextPageRenderTexture.Release ();
				GameObject.DestroyImmediate (_nextPageRenderTexture);
			}
		
			_nextPageRenderTexture = new RenderTexture ((int)worldSize.x, (int)worldSize.y, 0, RenderTextureFormat.ARGB32);
			_nextLayer.GetComponent<AUSprite> ().texture = _nextPageRenderTexture;
			_nextLayer.GetComponent<MeshRenderer> ().sharedMaterial.shader = Shader.Find ("ex2D/Alpha Blended");	
			//Deactivate transition layer so it won't be rendered into _next_render_texture
			_transitionLayer.gameObject.SetActive (false);
		
			AULayer layer = _scene.GetComponent<AULayer> ();
		
			//Create a new Camera to render the _next_render_texture. This ensure precision, so there are no 1px lines
			GameObject cam_obj = new GameObject ();
			Camera cam = cam_obj.AddComponent<Camera> ();
			cam.name = "Temporary Camera";
			cam.clearFlags = CameraClearFlags.SolidColor;
			cam.backgroundColor = new Color (0, 0, 0, 1);
			//Move away the scene so it won't disturb when rendering into our next render texture
			_scene_layer_orig_position = layer.transform.position;
			// The scene layer takes manual depth and moves to z -9900, while the capture camera
			// sits at FAR_Z_VALUE. The scene is therefore 100 units ahead of the camera, inside
			// its 0.1 to 1000 clip range.
			layer.manualZ = true;
			cam.transform.position = new Vector3 (Camera.main.transform.position.x, Camera.main.transform.position.y, FAR_Z_VALUE);
			layer.transform.position = new Vector3 (_scene_layer_orig_position.x, _scene_layer_orig_position.y, -9900);


			cam.targetTexture = _nextPageRenderTexture;
			cam.orthographic = true;
			cam.orthographicSize = Camera.main.orthographicSize;
			cam.aspect = Camera.main.aspect;
			cam.near = 0.1f;
			cam.far = 1000;
			// A disabled camera renders only on the explicit Render call, so exactly one frame is
			// drawn into the texture.
			cam.enabled = false;
			cam.Render ();
			GameObject.Destroy (cam_obj);
			//Restore Scene position and settings
			_scene.transform.position = _scene_layer_orig_position;
			// The saved position is written back through _scene's transform, which is the layer's
			// transform since both are components of one object; automatic depth is then restored.
			layer.manualZ = false;

			_transitionLayer.gameObject.SetActive (true);
		
			_nextLayer.transform.parent = Camera.main.transform;
			// Centred in front of the main camera like the outgoing layer, but one unit deeper.
			_nextLayer.transform.localPosition = new Vector3 (-_nextLayer.size.x / 2, -_nextLayer.size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 + 1);
		
		}



		/// <summary>
		/// For an orthographic camera, height is twice orthographicSize and width is aspect times
		/// height, so size 384 and aspect 4/3 give 1024 x 768. Render textures take this, truncated
		/// to int, as their pixel size, so one world unit maps to one texel.
		/// </summary>
		static Vector2 GetWorldSizeFromCamera (Camera cam)
		{
			float height = cam.orthographicSize * 2;
			float width = cam.aspect * height;
			return new Vector2 (width, height);
		}

		static Vector2 GetDesignSceneSize ()
		{
			// Looks up the object named Scene by name on every call.
			return GameObject.Find ("Scene").GetComponent<AULayer> ().size;
		}
	
	
		//Create Previous Page ShoT
		public Texture2D CreatePrevSceenShot (GameObject preCamObj)
		{
			// Takes a still of the outgoing page for ConfigTransition. A temporary camera copying
			// prevCam's position, size and aspect renders into a render texture, whose pixels are
			// read into a new Texture2D. The caller owns the returned texture; once it is passed
			// to ConfigTransition, StopTransition destroys it.
			Camera prevCam = preCamObj.GetComponent<Camera> ();
		
			//Get the visible scene world size using a camera
			Vector2 worldSize = GetWorldSizeFromCamera (prevCam);


			RenderTexture prev_render_texture = new RenderTexture ((int)worldSize.x, (int)worldSize.y, 0, RenderTextureFormat.ARGB32);
			
			//Create a new Camera to render the _next_render_texture. This ensure precision, so there are no 1px lines
			GameObject cam_obj = new GameObject ();
			Camera cam = cam_obj.AddComponent<Camera> ();
			cam.name = "Temporary Camera";
			cam.clearFlags = CameraClearFlags.SolidColor;		
			cam.backgroundColor = new Color (0, 0, 0, 1);
			cam.transform.position = prevCam.transform.position;

			cam.targetTexture = prev_render_texture;
			cam.orthographic = true;
			cam.orthographicSize = prevCam.orthographicSize;
			cam.aspect = prevCam.aspect;
			cam.near = 0.1f;
			cam.far = 1000;
			cam.enabled = false;
			cam.Render ();
			GameObject.DestroyImmediate (cam_obj);
			
			// ReadPixels copies from the active render texture, so the capture is made active for
			// the read. Apply uploads the pixels, and the previously active texture is then
			// restored.
			RenderTexture currentRT = RenderTexture.active;
			RenderTexture.active = prev_render_texture;
			Texture2D image = new Texture2D (prev_render_texture.width, prev_render_texture.height, TextureFormat.ARGB32, false);
			image.ReadPixels (new Rect (0, 0, prev_render_texture.width, prev_render_texture.height), 0, 0);
			image.Apply ();								  
			RenderTexture.active = currentRT;
			
			// The intermediate render texture is released and destroyed; only the Texture2D copy
			// remains.
			prev_render_texture.Release ();
			GameObject.Destroy (prev_render_texture);
			return image;
			
		}

		/// <summary>
		/// Builds a w x h grid of plane layers, each showing its own UV rectangle of tex and
		/// parented to the main camera with manual depth. Grid sizes are truncated to int, so 1000
		/// / 64 = 15.6 gives 15 columns. Tiles are appended with x outer and y inner, so a tile's
		/// list index is x * h + y. The list is only appended to here and is emptied by
		/// StopTransition.
		/// </summary>
		void CreateTiles (Vector2 grid_size, Vector2 tile_dim, Texture tex)
		{
			
			int w = (int)grid_size.x;
			int h = (int)grid_size.y;
		
			_tilesCount = w * h;
			_tilesOrder = new int[_tilesCount];
		
			Vector2 worldSize = GetWorldSizeFromCamera (Camera.main);
		
			for (int x = 0; x < w; x++) {
				for (int y = 0; y < h; y++) {
				
					AULayer layer = AUInstantiator.CreatePlaneLayer ();
					AUPlane plane = layer.GetComponent<AUPlane> ();	
					plane.Size = tile_dim;
					plane.texture = tex;
					plane.transform.parent = Camera.main.transform;
					// UVs are the cell's extent divided by the layer size; for 64-unit tiles on a
					// 1024-wide layer, column 3 spans u = 0.1875 to 0.25.
					plane.UpdateUVs (x * tile_dim.x / _transitionLayer.size.x, y * tile_dim.y / _transitionLayer.size.y, (x + 1) * tile_dim.x / _transitionLayer.size.x, (y + 1) * tile_dim.y / _transitionLayer.size.y);


					layer.manualZ = true;
					// Cells start at minus half the camera world size, so the grid begins at the
					// view's lower-left in camera space. Depth is 10 units nearer than the
					// outgoing layer's quarter-depth plane.
					layer.transform.localPosition = new Vector3 (x * tile_dim.x - worldSize.x / 2, y * tile_dim.y - worldSize.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 - 10);
				
				
					_tiles.Add (layer);
				}
			}
			//Init order
			for (int pos = 0; pos < _tilesCount; pos++) {
				_tilesOrder [pos] = pos;
			}
			
			//Random order
			for (int pos = _tilesCount - 1; pos >= 0; pos--) {
				// Fisher-Yates shuffle. Random.Range with int arguments excludes its upper bound,
				// so other is picked from 0 to pos inclusive and every ordering is equally likely.
				int other = Random.Range (0, pos + 1);
				int temp = _tilesOrder [pos];
				_tilesOrder [pos] = _tilesOrder [other];
				_tilesOrder [other] = temp;
			}
		}
	
		/// <summary>
		/// Undoes the effects' changes. The scene layer returns to its saved position with
		/// automatic depth, and the main camera goes back to orthographic with a far plane of 1000.
		/// For the curl types, the PageCurl component is destroyed.
		/// </summary>
		private void RestoreScene ()
		{
			AULayer layer = _scene.GetComponent<AULayer> ();
			layer.transform.position = _scene_layer_orig_position;
			//This is internal and do should not be breaking the api
			layer.manualZ = false;
		
			Camera.main.orthographic = true;
			Camera.main.farClipPlane = 1000;
		
			//Remove Pagecurl if not null
			if (_preSceneTransitionType == TransitionType.PageCurlForward || _preSceneTransitionType == TransitionType.PageCurlBack) {
				GameObject.Destroy (GameObject.Find ("Scene").GetComponent<PageCurl> ());
			}
				
		}
	
		/// <summary>
		/// Returns without doing anything while either track is playing, so it must be called again
		/// after the last track ends. Unity defers Destroy to the end of the frame, which is why
		/// components are still read after their game object has been passed to Destroy.
		/// </summary>
		public void StopTransition ()
		{
			if (_transitionLayerAnim.isPlaying || _curSceneAnim.isPlaying) {
				return;
			}
			
			// With keep-animating on, the outgoing scene and camera are still alive, and the
			// camera's render texture is released and destroyed here.
			if (_preSceneKeepAnimating) {
				GameObject.Destroy (_previousScene.gameObject);
				_previousCam.targetTexture.Release ();
				GameObject.Destroy (_previousCam.targetTexture);
				GameObject.Destroy (_previousCam.gameObject);
			}
			
			//Destroy the transition layer
			GameObject.Destroy (_transitionLayer.gameObject);
			// Materials and textures are not destroyed along with their game object, so each
			// layer's material and its main texture are destroyed explicitly.
			Material transitionLayerMat = _transitionLayer.GetComponent<MeshRenderer> ().sharedMaterial;
			Texture transitionLayerTex = transitionLayerMat.mainTexture;
			GameObject.Destroy (transitionLayerMat);
			GameObject.Destroy (transitionLayerTex);
			
			//Destroy Pagecurl textures
			if (_prePageRenderTexture) {
				GameObject.Destroy (_prePageRenderTexture);
			}
			if (_nextPageRenderTexture) {
				_nextPageRenderTexture.Release ();
				GameObject.Destroy (_nextPageRenderTexture);
			}
			
			//Destroy the tiles
			foreach (AULayer obj in _tiles) {
				GameObject.Destroy (obj.gameObject);
				Material mat = obj.GetComponent<MeshRenderer> ().sharedMaterial;
				Texture tex = mat.mainTexture;
				GameObject.Destroy (mat);
				GameObject.Destroy (tex);
			}
			// Emptied so the next CreateTiles, which only appends, starts from an empty list.
			_tiles.Clear ();
			
			//Destroy next layer if exists
			GameObject.Destroy (_nextLayer.gameObject);
			Material nextLayerMat = _nextLayer.GetComponent<MeshRenderer> ().sharedMaterial;
			Texture nextLayerTex = nextLayerMat.mainTexture;
			GameObject.Destroy (nextLayerMat);
			GameObject.Destroy (nextLayerTex);
			
			RestoreScene ();
			
			// The static flag is cleared before _scene is told the transition has stopped.
			isPlayingTransition = false;
			_scene.StopTransition ();
		}
	
	}
}
