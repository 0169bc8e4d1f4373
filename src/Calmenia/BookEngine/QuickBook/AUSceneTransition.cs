/*
 * Plays an animated hand-over between an outgoing book scene and the scene now being entered.
 * ConfigTransition takes the old scene and camera and copies the old scene's transition type,
 * speed and keep-animating flag. It redirects the old camera into a render texture shown on a
 * sprite layer parented to the main camera, then starts a coroutine on the scene. That coroutine
 * captures snapshots, parks the live scene far away in z, and wires two Vector3 animations whose
 * values drive position, rotation, scale, opacity or tiles. The owner must call Update every
 * frame, then call StopTransition, which tears down only after both animations have stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Spline;

namespace Calmenia.BookEngine.QuickBook {
	public class AUSceneTransition {
		public enum TransitionType {
			None					= 0,
			MoveLeft				= 1,
			MoveRight				= 2,
			MoveUp					= 3,
			MoveDown				= 4,
			BothMoveLeft			= 5,
			BothMoveRight			= 6,
			BothMoveUp				= 7,
			BothMoveDown			= 8,
			
			LeftOver				= 9,
			RightOver				= 10,
			UpOver					= 11,
			DownOver				= 12,
			
			ZoomInOut				= 13,
			RotoZoomCInCOut			= 14,
			RotoZoomCInCCOut		= 15,
			/// <summary>
			/// The C/CC parts of these names only choose the sign of the spin angles; see the
			/// roto-zoom branch.
			/// </summary>
			RotoZoomCCInCOut		= 16,
			RotoZoomCCInCCOut		= 17,
			JumpZoomLeft			= 18,
			JumpZoomRight			= 19,
			ShrinkGrow				= 20,
			Fade					= 21,
			
			TurnOffTiles			= 22,
			SplitCols				= 23,
			SplitRows				= 24,
			FadeOutTRTiles			= 25,
			FadeOutBLTiles			= 26,
			
			PageCurlForward			= 27, 
			PageCurlBack			= 28, 
			NumOfTransitionTypes	= 29,
		};
		
		
		/// <summary>
		/// Names given to the GameObjects of the outgoing-image layer and the next-scene snapshot
		/// layer, so they can be told apart in the hierarchy.
		/// </summary>
		const string TRANSITION_LAYER_NAME = "TRANSITION_LAYER";
		const string NEXT_TRANSITION_LAYER_NAME = "NEXT_TRANSITION_LAYER";
		/// <summary>
		/// Speed is the inverse of duration, so 0.8 gives animations lasting 1/0.8 = 1.25.
		/// </summary>
		const float DEFAULT_TRANSITION_SPEED = 0.8f;
		/// <summary>
		/// Depth used to park the live scene layer, the next-scene snapshot layer and the temporary
		/// capture camera away from their usual depth.
		/// </summary>
		const float FAR_Z_VALUE = -10000f;
		
		/// <summary>
		/// The scene being entered. It must be set before ConfigTransition, which runs its
		/// coroutine on it and registers it with both animations.
		/// </summary>
		AUScene _scene = null;
		public AUScene Scene { 
			get { return _scene; }
			set { _scene = value; }
		}
		
		AUScene _previousScene = null;
		Camera _previousCam = null;
		AULayer _transitionLayer = null;
	    AULayer _nextLayer = null;
		
		/// <summary>
		/// Exposed through transitionType. ConfigTransition reads the effect to play from the
		/// previous scene instead.
		/// </summary>
		[SerializeField] TransitionType _transitionType = TransitionType.None;
		public TransitionType transitionType { 
			get { return _transitionType; }
			set { _transitionType = value; }
		}
		
		[SerializeField] float _transitionSpeed = DEFAULT_TRANSITION_SPEED;
		public float transitionSpeed { 
			get { return _transitionSpeed; }
			set { _transitionSpeed = value; }
		}
		
		/// <summary>
		/// Copies of the outgoing scene's settings made in ConfigTransition; every branch and
		/// duration below reads these.
		/// </summary>
		TransitionType _preSceneTransitionType = TransitionType.None;
		float _preSceneTransitionSpeed = DEFAULT_TRANSITION_SPEED;
		/// <summary>
		/// Live scene layer position saved before its snapshot is taken; restored after the
		/// capture, in the four move branches and in RestoreScene.
		/// </summary>
		Vector3 _scene_layer_orig_position;
		/// <summary>
		/// _transitionLayerAnim drives the outgoing image (the transition layer or its tiles).
		/// _curSceneAnim drives the incoming image (the next-scene layer, or the live scene layer
		/// in the Both* moves). What each Vector3 component means depends on the branch chosen.
		/// </summary>
		AUBasicAnim<Vector3> _transitionLayerAnim = new AUBasicAnim<Vector3>();
		AUBasicAnim<Vector3> _curSceneAnim = new AUBasicAnim<Vector3>();
		
		/// <summary>
		/// Snapshot textures. In the tile effects the previous-page texture is the image each tile
		/// shows.
		/// </summary>
		RenderTexture _prePageRenderTexture = null;
		RenderTexture _nextPageRenderTexture = null;
		
		/// <summary>
		/// Static, so it is shared by every instance. ConfigTransition sets it and StopTransition
		/// clears it.
		/// </summary>
		static bool _isPlayingTransition = false;
		public static bool isPlayingTransition { 
			get { return _isPlayingTransition; }
			set { _isPlayingTransition = value; }
		}
		
		/// <summary>
		/// When the outgoing scene has this false, its camera renders one last frame and is
		/// destroyed as soon as the animations start. When true, the previous camera keeps
		/// rendering into the transition layer until StopTransition.
		/// </summary>
		[SerializeField] bool _keepAnimating = true;
		public bool keepAnimating { 
			get { return _keepAnimating; }
			set { _keepAnimating = value; }
		}
		
		bool _preSceneKeepAnimating = true;
		
		/// <summary>
		/// Returns without doing anything if either object is null or destroyed, using Unity's
		/// object-to-bool conversion.
		/// </summary>
		public void ConfigTransition(GameObject preSceneObj, GameObject preCamObj) {
			if(!preSceneObj || !preCamObj) {
				return;
			}
			
			_isPlayingTransition = true;
			_previousScene = preSceneObj.GetComponent<AUScene>(); 
			_previousCam = preCamObj.GetComponent<Camera>();
			// Clearing the tag stops Camera.main from finding the old camera, so every later
			// Camera.main here refers to the new scene's camera.
			_previousCam.tag = "Untagged";
			
			_preSceneTransitionType = _previousScene.transitionType;
			_preSceneTransitionSpeed = _previousScene.transitionSpeed;
			_preSceneKeepAnimating = _previousScene.keepAnimating;
			
			// Must come after _previousCam is assigned, because the layer's texture size and the
			// camera redirect both use it.
			CreateTransitionLayer();
			
			// Default duration for both animations; some branches overwrite it. A speed of 0 would
			// give an infinite float duration.
			_transitionLayerAnim.duration = 1f / _preSceneTransitionSpeed;
			_curSceneAnim.duration = 1f / _preSceneTransitionSpeed;
			
			_transitionLayerAnim.AddListener(_scene);
			_curSceneAnim.AddListener(_scene);
			
			_transitionLayerAnim.easingFunc = AUBasicAnim.EaseInOut;
			_curSceneAnim.easingFunc = AUBasicAnim.EaseInOut;
			
			// Setup continues in a coroutine, hosted on the scene component because this class
			// cannot run one itself, so the snapshots are taken at end of frame.
			_scene.StartCoroutine(ConfigScreenShotTranstionTypes());
		}
		
		/// <summary>
		/// Must be called once per frame. Advancing the animations is what invokes the target
		/// callbacks registered in ConfigScreenShotTranstionTypes.
		/// </summary>
		public void Update() {
			_transitionLayerAnim.Update();
			_curSceneAnim.Update();
		}
		
		/// <summary>
		/// The render texture's pixel size equals the previous camera's world size. For example,
		/// orthographicSize 384 with aspect 4/3 gives a 1024x768 texture.
		/// </summary>
		private void CreateTransitionLayer() {
			_transitionLayer = AUInstantiator.CreateSpriteLayer();
			_transitionLayer.gameObject.name = TRANSITION_LAYER_NAME;
			_transitionLayer.manualZ = true;
			
			Vector2 worldSize = GetWorldSizeFromCamera(_previousCam);
			
			RenderTexture rTex = new RenderTexture((int)worldSize.x, (int)worldSize.y, 24);
			_transitionLayer.GetComponent<AUSprite>().texture = rTex;
			
			_transitionLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("ex2D/Alpha Blended");
			
			// change view
			_previousCam.targetTexture = rTex; // draw previous scene shot in texture
			// Parented to the main camera and shifted by half its size so it covers the view. Its
			// z sits a quarter of the way through the clip range: with near 0.1 and far 1000 that
			// is about 250.1.
			_transitionLayer.transform.parent = Camera.main.transform;
			_transitionLayer.transform.localPosition = new Vector3(-_transitionLayer.size.x/2, -_transitionLayer.size.y/2, Camera.main.near + (Camera.main.far-Camera.main.near)/4f);
		}
		
		/// <summary>
		/// Parabolic hop. frac is the fractional part of t*jumps, and 4*frac*(1-frac) peaks at 1
		/// when frac is 0.5. With height 100 and jumps 2: t=0.25 gives frac 0.5 and y 100, while
		/// t=0.5 gives frac 0 and y 0. x and the delta y part move linearly with t. The hop is
		/// subtracted from start y.
		/// </summary>
		Vector2 JumpBy(Vector2 start_pos, Vector2 delta_pos, float height , float jumps, float t) {
			float frac = (t * jumps) % 1f;
			float y = height * 4f * frac * (1f - frac);
			
			y += delta_pos.y * t;
			float x = delta_pos.x * t;
			return new Vector2(start_pos.x + x, start_pos.y - y);
		}
		
		
		IEnumerator ConfigScreenShotTranstionTypes() {
			// Waits until the current frame has finished rendering before capturing.
			yield return new WaitForEndOfFrame();
			
			
			// Previous shot first. CreateNextSceenShot then disables and re-enables the transition
			// layer, which already exists from ConfigTransition.
			CreatePrevSceenShot();
			CreateNextSceenShot();
			
			AULayer layer = _scene.GetComponent<AULayer>();
			
			// After the capture the live scene is pushed to the far depth so only the snapshot
			// layers show. The move branches bring it back.
			layer.transform.position = new Vector3(
				layer.transform.position.x,
				layer.transform.position.y,
				FAR_Z_VALUE
			);
			
			// Uses .material, so each renderer gets its own copy. In the flip branches the two
			// layers stay 180 degrees apart, so one of them faces away from the camera at any
			// moment.
			_transitionLayer.GetComponent<MeshRenderer>().material.shader = Shader.Find("ex2D/Alpha Blended CullBack");
			_nextLayer.GetComponent<MeshRenderer>().material.shader = Shader.Find("ex2D/Alpha Blended CullBack");
			#region transition types
			#region basic moving
			// Size of the new main camera's view, used as the start offset for the Both* moves and
			// the jumps.
			Vector2 curCamWorldSize = GetWorldSizeFromCamera(Camera.main);
			
			// Here the live scene itself is animated instead of its snapshot, so the snapshot
			// layer is parked far away. The outgoing image slides left by its own width.
			if(_preSceneTransitionType == TransitionType.MoveLeft || _preSceneTransitionType == TransitionType.BothMoveLeft) { 	// moves prev scene shot to the left and move new scene shot in from the right
				_nextLayer.transform.position = new Vector3(
					_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					FAR_Z_VALUE
				);
				
				// restore cur scene
				layer.transform.position = _scene_layer_orig_position;
				layer.manualZ = false;
				
				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition 
					+ new Vector3(-_transitionLayer.size.x, 0, 0);
				
				// The live layer starts one view-width to the right and slides to the origin, at
				// the same pace as the outgoing image.
				if(_preSceneTransitionType == TransitionType.BothMoveLeft) {
					layer.worldPosition = new Vector2(curCamWorldSize.x, 0f);
					_curSceneAnim.fromValue = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0f);
					_curSceneAnim.toValue = new Vector3(0, 0, 0);
				}
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					_transitionLayer.transform.localPosition = val;
				});
				_curSceneAnim.AddTarget(delegate(Vector3 val) {
					layer.worldPosition = new Vector2(val.x, val.y);
				});
				
			}
			else if(_preSceneTransitionType == TransitionType.MoveRight || _preSceneTransitionType == TransitionType.BothMoveRight) { // moves prev scene shot to the right and move new scene shot in from the left
				_nextLayer.transform.position = new Vector3(
					_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					FAR_Z_VALUE
				);
				// restore cur scene
				layer.transform.position = _scene_layer_orig_position;
				layer.manualZ = false;
				
				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition 
					+ new Vector3(_transitionLayer.size.x, 0, 0);
				
				if(_preSceneTransitionType == TransitionType.BothMoveRight) {
					layer.worldPosition = new Vector2(-curCamWorldSize.x, 0);
					_curSceneAnim.fromValue = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0f);
					_curSceneAnim.toValue = new Vector3(0, 0, 0);
				}
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					_transitionLayer.transform.localPosition = val;
				});
				_curSceneAnim.AddTarget(delegate(Vector3 val) {
					layer.worldPosition = new Vector2(val.x, val.y);
				});
			} 
			else if(_preSceneTransitionType == TransitionType.MoveUp || _preSceneTransitionType == TransitionType.BothMoveUp) { // moves prev scene shot to the top and move new scene shot in from the bottom
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					FAR_Z_VALUE);
				// restore cur scene
				layer.transform.position = _scene_layer_orig_position;
				layer.manualZ = false;
				
				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition 
					+ new Vector3(0, _transitionLayer.size.y, 0);
				
				if(_preSceneTransitionType == TransitionType.BothMoveUp) {
					layer.worldPosition = new Vector2(0f, -curCamWorldSize.y);
					_curSceneAnim.fromValue = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0f);
					_curSceneAnim.toValue = new Vector3(0, 0, 0);
				}
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					_transitionLayer.transform.localPosition = val;
				});
				_curSceneAnim.AddTarget(delegate(Vector3 val) {
					layer.worldPosition = new Vector2(val.x, val.y);
				});
			} 
			else if(_preSceneTransitionType == TransitionType.MoveDown || _preSceneTransitionType == TransitionType.BothMoveDown) { // moves prev scene shot to the bottom and move new scene shot in from the top
				_nextLayer.transform.position = new Vector3(
					_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					FAR_Z_VALUE
				);
				// restore cur scene
				layer.transform.position = _scene_layer_orig_position;
				layer.manualZ = false;
				
				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition 
					+ new Vector3(0, -_transitionLayer.size.y, 0);
				
				if(_preSceneTransitionType == TransitionType.BothMoveDown) {
					layer.worldPosition = new Vector2(0f, curCamWorldSize.y);
					_curSceneAnim.fromValue = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0f);
					_curSceneAnim.toValue = new Vector3(0, 0, 0);
				}
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					_transitionLayer.transform.localPosition = val;
				});
				_curSceneAnim.AddTarget(delegate(Vector3 val) {
					layer.worldPosition = new Vector2(val.x, val.y);
				});
			}
			#endregion
			
			#region 3d rotating
			else if(_preSceneTransitionType == TransitionType.UpOver || _preSceneTransitionType == TransitionType.DownOver
				||
				_preSceneTransitionType == TransitionType.LeftOver || _preSceneTransitionType == TransitionType.RightOver
				) {
				// Perspective is needed for rotation about x or y to show depth. RestoreScene
				// switches the camera back to orthographic with far clip 1000.
				Camera.main.orthographic = false;
				Camera.main.fieldOfView = 21.63f;
				Camera.main.farClipPlane = 4000;
				
				// Both layers are centre-anchored at mid clip depth, so they rotate about the same
				// point.
				_transitionLayer.anchor = AULayer.Anchor.Center;
				_transitionLayer.transform.position = new Vector3(
					_transitionLayer.transform.position.x,
					_transitionLayer.transform.position.y,
					Camera.main.near + (Camera.main.far-Camera.main.near)/2);
				
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3(
					_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					Camera.main.near + (Camera.main.far-Camera.main.near)/2
				);
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					_transitionLayer.transform.eulerAngles = val;
				});
				_curSceneAnim.AddTarget(delegate(Vector3 val) {
					_nextLayer.transform.eulerAngles = val;
				});
				
				// Both animations run together. The outgoing layer turns 0 to 180 while the
				// incoming layer turns 180 to 360 about the same axis, ending where 0 is. Down,
				// left and right use the same pattern with the sign or axis changed.
				if(_preSceneTransitionType == TransitionType.UpOver) {
					_transitionLayerAnim.fromValue = new Vector3(0f, 0f, 0f);
					_transitionLayerAnim.toValue = new Vector3(180f, 0f, 0f);
					
					_curSceneAnim.fromValue = new Vector3(180f, 0f, 0f);
					_curSceneAnim.toValue = new Vector3(360f, 0f, 0f);
				}
				else if(_preSceneTransitionType == TransitionType.DownOver) {
					_transitionLayerAnim.fromValue = new Vector3(0f, 0f, 0f);
					_transitionLayerAnim.toValue = new Vector3(-180f, 0f, 0f);
					
					_curSceneAnim.fromValue = new Vector3(-180f, 0f, 0f);
					_curSceneAnim.toValue = new Vector3(-360f, 0f, 0f);
				}
				else if(_preSceneTransitionType == TransitionType.LeftOver) {
					_transitionLayerAnim.fromValue = new Vector3(0f, 0f, 0f);
					_transitionLayerAnim.toValue = new Vector3(0f, 180f, 0f);
					
					_curSceneAnim.fromValue = new Vector3(0f, 180f, 0f);
					_curSceneAnim.toValue = new Vector3(0f, 360f, 0f);
				}
				else if(_preSceneTransitionType == TransitionType.RightOver) {
					_transitionLayerAnim.fromValue = new Vector3(0f, 0f, 0f);
					_transitionLayerAnim.toValue = new Vector3(0f, -180f, 0f);
					
					_curSceneAnim.fromValue = new Vector3(0f, -180f, 0f);
					_curSceneAnim.toValue = new Vector3(0f, -360f, 0f);
				}
			}
			#endregion
			
			#region zoom
			else if(_preSceneTransitionType == TransitionType.ZoomInOut) {
				_transitionLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.anchor = AULayer.Anchor.Center;
				
				_transitionLayer.transform.position = new Vector3(
					_transitionLayer.transform.position.x,
					_transitionLayer.transform.position.y,
					Camera.main.near + (Camera.main.far-Camera.main.near)/2 - 100
				);
				
				_nextLayer.manualZ = true;
				_nextLayer.transform.position = new Vector3(
					_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					Camera.main.near + (Camera.main.far-Camera.main.near)/2 + 100
				);
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					_transitionLayer.transform.localScale = new Vector3(val.x, val.y, 1f);
					_transitionLayer.transform.position = new Vector3(
						_transitionLayer.transform.position.x,
						_transitionLayer.transform.position.y,
						val.z
					);
				});
				_curSceneAnim.AddTarget(delegate(Vector3 val) {
					_nextLayer.transform.localScale = new Vector3(val.x, val.y, 1f);
					_nextLayer.transform.position = new Vector3(
						_nextLayer.transform.position.x,
						_nextLayer.transform.position.y,
						val.z
					);
				});
				
				// Read after the positions above are set, so the z values are mid-100 and mid+100.
				_transitionLayerAnim.fromValue = new Vector3(1f, 1f, _transitionLayer.transform.position.z);
				_transitionLayerAnim.toValue = new Vector3(0, 0, _nextLayer.transform.position.z);
				
				_curSceneAnim.fromValue = new Vector3(0f, 0f, _nextLayer.transform.position.z);
				_curSceneAnim.toValue = new Vector3(1, 1, _transitionLayer.transform.position.z);
				
				// Two halves played one after the other: the incoming delay equals the outgoing
				// duration. At speed 0.8 each half takes 0.625, 1.25 in all.
				_transitionLayerAnim.duration = 0.5f / _preSceneTransitionSpeed;
				_curSceneAnim.duration = _transitionLayerAnim.duration;
				_curSceneAnim.delay = _transitionLayerAnim.duration;
			}
			#endregion
			
			#region 2d rotating
			else if(_preSceneTransitionType == TransitionType.RotoZoomCInCOut ||
					_preSceneTransitionType == TransitionType.RotoZoomCInCCOut ||
				    _preSceneTransitionType == TransitionType.RotoZoomCCInCOut ||
				    _preSceneTransitionType == TransitionType.RotoZoomCCInCCOut
					)
			{
				// Sign rules: a type containing COut spins the outgoing image -720, and CCOut
				// spins it +720. CIn or CCIn sets the incoming spin the same way. 720 is two full
				// turns while scaling between 0 and 1.
				int out_rotation_angle = (_preSceneTransitionType == TransitionType.RotoZoomCInCOut || _preSceneTransitionType == TransitionType.RotoZoomCCInCOut)? -720 : 720;
				int in_rotation_angle = (_preSceneTransitionType == TransitionType.RotoZoomCInCOut || _preSceneTransitionType == TransitionType.RotoZoomCInCCOut)? -720 : 720;
				
				_transitionLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.anchor = AULayer.Anchor.Center;
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					_transitionLayer.transform.localScale = new Vector3(val.x, val.y, 1f);
					_transitionLayer.transform.localEulerAngles = new Vector3(0, 0, val.z);
				});
				_curSceneAnim.AddTarget(delegate(Vector3 val) {
					_nextLayer.transform.localScale = new Vector3(val.x, val.y, 1f);
					_nextLayer.transform.localEulerAngles = new Vector3(0, 0, val.z);
				});
				
				_transitionLayerAnim.fromValue = new Vector3(1f, 1f, 0f);
				_transitionLayerAnim.toValue = new Vector3(0, 0, out_rotation_angle);
				
				_curSceneAnim.fromValue = new Vector3(0f, 0f, 0f);
				_curSceneAnim.toValue = new Vector3(1, 1, in_rotation_angle);
				
				// Same sequencing as the zoom: the incoming half starts when the outgoing half
				// ends.
				_transitionLayerAnim.duration = 0.5f / _preSceneTransitionSpeed;
				_curSceneAnim.duration = _transitionLayerAnim.duration;
				_curSceneAnim.delay = _transitionLayerAnim.duration;
			}
			#endregion
			
			#region jump
			else if(_preSceneTransitionType == TransitionType.JumpZoomLeft || _preSceneTransitionType == TransitionType.JumpZoomRight)
			{
				_transitionLayer.anchor = AULayer.Anchor.Center;
				
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				
				Vector2 jump_start_pos = new Vector2(_transitionLayer.worldPosition.x, _transitionLayer.worldPosition.y);
				// JumpZoomLeft gives delta = +width. The incoming image starts one width to the
				// right and both images move by -delta, so the outgoing image exits left and the
				// incoming one lands where it began.
				float delta = (_preSceneTransitionType == TransitionType.JumpZoomLeft)? curCamWorldSize.x : -curCamWorldSize.x;
				Vector2 next_jump_start_pos = new Vector2(_nextLayer.worldPosition.x + delta, _nextLayer.worldPosition.y);
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					// val.x is progress for JumpBy: two hops, each a quarter of the view width
					// high. val.y is the uniform scale: the outgoing image shrinks 1 to 0.5 and
					// the incoming image grows 0.5 to 1.
					Vector2 jump_pos = JumpBy(jump_start_pos, new Vector2(-delta,0), curCamWorldSize.x/4f, 2f, val.x);
					_transitionLayer.worldPosition = jump_pos;
					_transitionLayer.transform.localScale = new Vector3(val.y, val.y, 1f);
				});
				_curSceneAnim.AddTarget(delegate(Vector3 val) {
					Vector2 next_jump_pos = JumpBy(next_jump_start_pos, new Vector2(-delta,0), curCamWorldSize.x/4f, 2f, val.x);
					_nextLayer.worldPosition = next_jump_pos;
					_nextLayer.transform.localScale = new Vector3(val.y, val.y, 1f);
				});
				
				_transitionLayerAnim.fromValue = new Vector3(0f, 1f, 0f);
				_transitionLayerAnim.toValue = new Vector3(1f, 0.5f, 0f);
				
				_curSceneAnim.fromValue = new Vector3(0f, 0.5f, 0f);
				_curSceneAnim.toValue = new Vector3(1, 1, 0);
				
				_transitionLayerAnim.duration = 1f / _preSceneTransitionSpeed;
				_curSceneAnim.duration = _transitionLayerAnim.duration;
				// The incoming jump starts halfway through the outgoing one. At speed 0.8 the
				// duration is 1.25, the delay is 0.625, and the effect ends at 1.875.
				_curSceneAnim.delay = 0.5f * _transitionLayerAnim.duration;
			}
			#endregion
			
			#region shrink & grow
			else if(_preSceneTransitionType == TransitionType.ShrinkGrow) {
				_transitionLayer.anchor = AULayer.Anchor.Center;
				
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				
				// The two layers sit 200 apart in z so they never share a depth while overlapping.
				_transitionLayer.transform.position = new Vector3(
					_transitionLayer.transform.position.x,
					_transitionLayer.transform.position.y,
					Camera.main.near + (Camera.main.far-Camera.main.near)/2 + 100
				);
				
				_nextLayer.transform.position = new Vector3(
					_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					Camera.main.near + (Camera.main.far-Camera.main.near)/2 - 100
				);
				
				// start > center, center > end
				Vector2 out_anchor = new Vector2(_transitionLayer.size.x * 2/3 - _transitionLayer.size.x/2, 0);
				// For width W, out_anchor.x is W/6 and in_anchor.x is -W/6. With W 1024 these are
				// about ±170.7.
				Vector2 in_anchor = new Vector2(_nextLayer.size.x * 1/3 - _nextLayer.size.x/2, 0);
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					_transitionLayer.transform.localScale = new Vector3(val.x, val.x, 1f);
					_transitionLayer.transform.localPosition = new Vector3(val.y, 0f, _transitionLayer.transform.localPosition.z);
				});
				_curSceneAnim.AddTarget(delegate(Vector3 val) {
					_nextLayer.transform.localScale = new Vector3(val.x, val.x, 1f);
					_nextLayer.transform.localPosition = new Vector3(val.y, 0f, _nextLayer.transform.localPosition.z);
				});
				
				_transitionLayerAnim.fromValue = new Vector3(1f, 0, 0f);
				_transitionLayerAnim.toValue = new Vector3(0, out_anchor.x, 0f);
				
				_curSceneAnim.fromValue = new Vector3(0, in_anchor.x, 0f);
				_curSceneAnim.toValue = new Vector3(1, 0, 0);
			}
			#endregion
			
			#region fade
			else if(_preSceneTransitionType == TransitionType.Fade) {
				_transitionLayer.anchor = AULayer.Anchor.Center;
				
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					_transitionLayer.opacity = val.x;
				});
				_curSceneAnim.AddTarget(delegate(Vector3 val) {
					_nextLayer.opacity = val.x;
				});
				
				_transitionLayerAnim.fromValue = new Vector3(1f, 0f, 0f);
				_transitionLayerAnim.toValue = new Vector3(0f, 0f, 0f);
				
				_curSceneAnim.fromValue = new Vector3(0f, 0f, 0f);
				_curSceneAnim.toValue = new Vector3(1f, 0f, 0f);
			}
			#endregion
			
			#region turn off tiles 
			else if(_preSceneTransitionType == TransitionType.TurnOffTiles) {
				Vector2 tile_dim = new Vector2(64, 64);
				// 64-unit cells, with the grid size truncated to whole cells in CreateTiles: a
				// 1024x768 snapshot gives 16x12 = 192 tiles. The real outgoing layer is hidden
				// because the tiles stand in for it.
				CreateTiles(new Vector2(_transitionLayer.size.x / tile_dim.x, _transitionLayer.size.y / tile_dim.y), tile_dim, _prePageRenderTexture);
				_transitionLayer.opacity = 0f;
				
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					Camera.main.near + (Camera.main.far-Camera.main.near)/2);
				
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					// Hides the first floor(progress*count) tiles of the shuffled order. At
					// progress 0.5 with 192 tiles, 96 are hidden. Nothing is ever shown again.
					int tiles_finished = (int)(val.x * (float)_tilesCount);
					
					for(int i=0; i<_tilesCount; i++) {
						int tile_index = _tilesOrder[i];
						
						if(i < tiles_finished) {
							_tiles[tile_index].opacity = 0;
						}
					}
					
				});
				
				_transitionLayerAnim.fromValue = new Vector3(0f, 0f, 0f);
				_transitionLayerAnim.toValue = new Vector3(1f, 0f, 0f);
			}
			#endregion
			
			#region split columns
			else if(_preSceneTransitionType == TransitionType.SplitCols) {
				Vector2 grid_size = new Vector2(7, 1);
				// Seven full-height columns. Because h is 1, a tile's index in _tiles equals its
				// column number.
				Vector2 tile_dim = new Vector2(_transitionLayer.size.x / grid_size.x, _transitionLayer.size.y / grid_size.y);
				CreateTiles(grid_size, tile_dim, _prePageRenderTexture);
				_transitionLayer.opacity = 0f;
				
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					Camera.main.near + (Camera.main.far-Camera.main.near)/2);
				
				float init_pos_y = _transitionLayer.transform.localPosition.y;
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					// Even columns move down and odd columns move up, each by the full layer
					// height times progress.
					for(int i=0; i<(int)grid_size.x; i++) {
						float dir = 1f;
						if(i % 2 == 0) dir = -1f;
						
						_tiles[i].transform.localPosition = new Vector3(_tiles[i].transform.localPosition.x,
							init_pos_y + dir * _transitionLayer.size.y * val.x,
							_tiles[i].transform.localPosition.z
						);
					}
					
				});
				
				_transitionLayerAnim.fromValue = new Vector3(0f, 0f, 0f);
				_transitionLayerAnim.toValue = new Vector3(1f, 0f, 0f);
			}
			#endregion
			
			#region split rows
			else if(_preSceneTransitionType == TransitionType.SplitRows) {
				// Seven full-width rows. Because w is 1, a tile's index in _tiles equals its row
				// number.
				Vector2 grid_size = new Vector2(1, 7);
				Vector2 tile_dim = new Vector2(_transitionLayer.size.x / grid_size.x, _transitionLayer.size.y / grid_size.y);
				CreateTiles(grid_size, tile_dim, _prePageRenderTexture);
				_transitionLayer.opacity = 0f;
				
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					Camera.main.near + (Camera.main.far-Camera.main.near)/2);
				
				float init_pos_x = _transitionLayer.transform.localPosition.x;
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					// Even rows move left and odd rows move right, each by the full layer width
					// times progress.
					for(int i=0; i<(int)grid_size.y; i++) {
						float dir = 1f;
						if(i % 2 == 0) dir = -1f;
						
						_tiles[i].transform.localPosition = new Vector3(
							init_pos_x + dir * _transitionLayer.size.x * val.x,
							_tiles[i].transform.localPosition.y,
							_tiles[i].transform.localPosition.z
						);
					}
					
				});
				
				_transitionLayerAnim.fromValue = new Vector3(0f, 0f, 0f);
				_transitionLayerAnim.toValue = new Vector3(1f, 0f, 0f);
			}
			#endregion
			
			#region fade tiles
			else if(_preSceneTransitionType == TransitionType.FadeOutTRTiles || _preSceneTransitionType == TransitionType.FadeOutBLTiles) {
				Vector2 tile_dim = new Vector2(64, 64);
				Vector2 grid_size = new Vector2(_transitionLayer.size.x / tile_dim.x, _transitionLayer.size.y / tile_dim.y);
				int w = (int)grid_size.x;
				int h = (int)grid_size.y;
				CreateTiles(grid_size, tile_dim, _prePageRenderTexture);
				_transitionLayer.opacity = 0;
				
				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x,
					_nextLayer.transform.position.y,
					Camera.main.near + (Camera.main.far-Camera.main.near)/2);
				
				float init_pos_x = _transitionLayer.transform.localPosition.x;
				
				// add callback
				_transitionLayerAnim.AddTarget(delegate(Vector3 val) {
					for(int i=0; i<w; i++) {
						for(int j=0; j<h; j++) {
							// Every tile's size, UVs, position and opacity are rewritten from i
							// and j, so whichever tile is at index j*w+i takes cell (i,j).
							int tile_index = j*w + i;
							
							float factor = 1f;
							// Tiles near i=0,j=0 shrink first. For a 16x12 grid (sum 28) at
							// progress 0.5 the divisor is 14: cell i+j=7 gets 0.5^6 ≈ 0.016, and
							// i+j≥14 stays full. At progress 0 the divisor is 0, which is caught
							// to mean full size.
							if(_preSceneTransitionType == TransitionType.FadeOutTRTiles) {
								Vector2 adjusted_size = new Vector2(grid_size.x * val.x, grid_size.y * val.x);
								if(adjusted_size.x + adjusted_size.y == 0) {
									factor = 1;
								}
								else {
									factor = Mathf.Pow((i+j) / (adjusted_size.x + adjusted_size.y), 6f);
								}
							}
							else if(_preSceneTransitionType == TransitionType.FadeOutBLTiles) {
								Vector2 adjusted_size = new Vector2(grid_size.x * (1-val.x), grid_size.y * (1-val.x));
								if(i + j == 0) {
									factor = 1;
								}
								else {
									factor = Mathf.Pow((adjusted_size.x + adjusted_size.y) / (i+j), 6f);
								}
							}
							
							
							if(factor == 0) {
								_tiles[tile_index].opacity = 0;
							}
							else if(factor < 1) {
								AUPlane pl = _tiles[tile_index].GetComponent<AUPlane>();
								pl.Size = tile_dim * factor;
								pl.UpdateUVs((i * tile_dim.x + tile_dim.x * (1-factor) / 2) / _transitionLayer.size.x,
									(j * tile_dim.y + tile_dim.y * (1-factor) / 2) / _transitionLayer.size.y,
									(i * tile_dim.x + tile_dim.x * (1+factor) / 2) / _transitionLayer.size.x,
									(j * tile_dim.y + tile_dim.y * (1+factor) / 2) / _transitionLayer.size.y
									);
								_tiles[tile_index].transform.localPosition = new Vector3(
									i * tile_dim.x - curCamWorldSize.x/2 + tile_dim.x * (1-factor) / 2,
									j * tile_dim.y - curCamWorldSize.y/2 + tile_dim.y * (1-factor) / 2,
									Camera.main.near + (Camera.main.far-Camera.main.near)/4 - 10
								);
								_tiles[tile_index].opacity = 1;
							}
							else {
								AUPlane pl = _tiles[tile_index].GetComponent<AUPlane>();
								pl.Size = tile_dim;
								pl.UpdateUVs((i * tile_dim.x) / _transitionLayer.size.x,
									(j * tile_dim.y) / _transitionLayer.size.y,
									((i+1) * tile_dim.x) / _transitionLayer.size.x,
									((j+1) * tile_dim.y) / _transitionLayer.size.y
									);
								_tiles[tile_index].transform.localPosition = new Vector3(
									i * tile_dim.x - curCamWorldSize.x/2,
									j * tile_dim.y - curCamWorldSize.y/2,
									Camera.main.near + (Camera.main.far-Camera.main.near)/4 - 10
								);
								_tiles[tile_index].opacity = 1;
							}
						}
					}
				});
				
				_transitionLayerAnim.fromValue = new Vector3(0f, 0f, 0f);
				_transitionLayerAnim.toValue = new Vector3(1f, 0f, 0f);
			}
			#endregion
			#endregion
			
			
			_transitionLayerAnim.Play(true);
			_curSceneAnim.Play(true);
			
			// When the outgoing scene does not keep animating, one last manual render freezes its
			// image in the transition texture. Its camera and scene are then destroyed right away
			// instead of in StopTransition.
			if(!_preSceneKeepAnimating) {
				Debug.Log("render screen shot");
				_previousCam.enabled = false;
				_previousCam.Render();
				
				GameObject.Destroy(_previousCam.gameObject);
				GameObject.Destroy(_previousScene.gameObject);
			}
		}
		

		
		private void CreateNextLayer() {
			_nextLayer = AUInstantiator.CreateSpriteLayer();
			_nextLayer.gameObject.name = NEXT_TRANSITION_LAYER_NAME;
			_nextLayer.manualZ = true;
		}
		
		/// <summary>
		/// Renders the live new scene once into _nextPageRenderTexture, using a throwaway camera
		/// that copies the main camera's orthographic size and aspect. Any earlier texture is freed
		/// immediately.
		/// </summary>
		private void CreateNextSceenShot() {
			CreateNextLayer();
			Vector2 worldSize = GetWorldSizeFromCamera(Camera.main);
			
			if(_nextPageRenderTexture) GameObject.DestroyImmediate(_nextPageRenderTexture);
			_nextPageRenderTexture = new RenderTexture((int)worldSize.x, (int)worldSize.y, 24);
			
			_nextLayer.GetComponent<AUSprite>().texture = _nextPageRenderTexture;
			_nextLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("ex2D/Alpha Blended");
			
			// prepare texture for next scene
			_transitionLayer.enabled = false;
			
			AULayer curLayer = _scene.GetComponent<AULayer>();
			
			GameObject cam_obj = new GameObject();
			Camera cam = cam_obj.AddComponent<Camera>();
			cam.name = "Temporary Camera";
			cam.clearFlags = CameraClearFlags.SolidColor;
			cam.backgroundColor = new Color(0, 0, 0, 1.0f);
			
			_scene_layer_orig_position = curLayer.transform.position;
			
			// move scene far far away in z direction
			curLayer.manualZ = true;
			cam.transform.position = new Vector3(
				Camera.main.transform.position.x,
				Camera.main.transform.position.y,
				FAR_Z_VALUE);
			// The camera sits at -10000 and the layer at -9900, so the layer is 100 in front of
			// the camera, inside its 0.1 to 1000 range, while objects at their usual depth are out
			// of reach.
			curLayer.transform.position = new Vector3(
				_scene_layer_orig_position.x,
				_scene_layer_orig_position.y,
				-9900);
			
			cam.targetTexture = _nextPageRenderTexture;
			cam.orthographic = true;
			
			cam.orthographicSize = Camera.main.orthographicSize;
			cam.aspect = Camera.main.aspect;
			
			cam.near = 0.1f;
			cam.far = 1000;
			// The camera is disabled so it renders only through the explicit Render call.
			cam.enabled = false;
			cam.Render();
			
			GameObject.Destroy(cam_obj);
			
			// restore
			_scene.transform.position = _scene_layer_orig_position;
			curLayer.manualZ = false;
			_transitionLayer.enabled = true;
			
			_nextLayer.transform.parent = Camera.main.transform;
			_nextLayer.transform.localPosition = new Vector3(-_nextLayer.size.x/2, -_nextLayer.size.y/2, Camera.main.near + (Camera.main.far-Camera.main.near)/4);
		}
		
		/// <summary>
		/// Same one-shot capture from the previous camera's position, size and aspect, into
		/// _prePageRenderTexture.
		/// </summary>
		private void CreatePrevSceenShot() {
			// screen shot
			Vector2 worldSize = GetWorldSizeFromCamera(_previousCam);
			if(_prePageRenderTexture) GameObject.DestroyImmediate(_prePageRenderTexture);
			_prePageRenderTexture = new RenderTexture((int)worldSize.x, (int)worldSize.y, 24);
			GameObject cam_obj = new GameObject();
			Camera cam = cam_obj.AddComponent<Camera>();
			cam.name = "Temporary Camera";
			cam.clearFlags = CameraClearFlags.SolidColor;
			cam.backgroundColor = new Color(0, 0, 0, 1.0f);
			
			cam.transform.position = _previousCam.transform.position;
			
			cam.targetTexture = _prePageRenderTexture;
			cam.orthographic = true;
			
			cam.orthographicSize = _previousCam.orthographicSize;
			cam.aspect = _previousCam.aspect;
			
			cam.near = 0.1f;
			cam.far = 1000;
			
			
			cam.enabled = false;
			cam.Render();
			
			GameObject.Destroy(cam_obj);
		}
		
		/// <summary>
		/// Tiles are appended by CreateTiles and emptied only in StopTransition.
		/// </summary>
		List<AULayer> _tiles = new List<AULayer>();	
		
		int _tilesCount;
		/// <summary>
		/// Random permutation of tile indices, read by the turn-off-tiles effect.
		/// </summary>
		int[] _tilesOrder;
		/// <summary>
		/// Builds w*h plane layers with w and h truncated from the float grid size. Each tile shows
		/// its own cell of tex through UVs normalised by the transition layer's size. The grid's
		/// lower-left corner is at -worldSize/2, 10 units off the quarter clip depth. Tiles are
		/// added column by column, so index = i*h + j.
		/// </summary>
		private void CreateTiles(Vector2 grid_size, Vector2 tile_dim, Texture tex) {
			int w = (int)grid_size.x;
			int h = (int)grid_size.y;
			 
			_tilesCount = w * h;
			_tilesOrder = new int[_tilesCount];
			
			
			
			Vector2 worldSize = GetWorldSizeFromCamera(Camera.main);
			
			for(int i=0; i<w; i++) {
				for(int j=0; j<h; j++) {
					AULayer tile_layer = AUInstantiator.CreatePlaneLayer();
					AUPlane pl = tile_layer.GetComponent<AUPlane>();
					pl.Size = tile_dim;
					pl.texture = tex;
					
					pl.transform.parent = Camera.main.transform;
					pl.UpdateUVs((i * tile_dim.x) / _transitionLayer.size.x,
						(j * tile_dim.y) / _transitionLayer.size.y,
						((i+1) * tile_dim.x) / _transitionLayer.size.x,
						((j+1) * tile_dim.y) / _transitionLayer.size.y
						);
					
					tile_layer.manualZ = true;
					tile_layer.transform.localPosition = new Vector3(
						i * tile_dim.x - worldSize.x/2,
						j * tile_dim.y - worldSize.y/2,
						Camera.main.near + (Camera.main.far-Camera.main.near)/4 - 10
					);
					
					_tiles.Add(tile_layer);
				}
			}
			
			for(int i=0; i<_tilesCount; i++) {
				_tilesOrder[i] = i;
			}
			
			// Fisher-Yates shuffle. The integer Random.Range excludes its upper bound, so idx is
			// in [0, i]. With zero tiles the loop does nothing.
			for(int i=_tilesCount-1; i>=0; i--) {
				int idx = UnityEngine.Random.Range(0, i+1);
				int t = _tilesOrder[i];
				_tilesOrder[i] = _tilesOrder[idx];
				_tilesOrder[idx] = t;
			}
		}
		
		/// <summary>
		/// Runs for every transition type, so the camera is reset to orthographic with far 1000
		/// even when no flip changed it.
		/// </summary>
		private void RestoreScene() {
			// restore scene position
			AULayer layer = _scene.GetComponent<AULayer>();
			layer.transform.position = _scene_layer_orig_position;
			layer.manualZ = false;
			Camera.main.orthographic = true;
			Camera.main.farClipPlane = 1000;
			
			if(_preSceneTransitionType == TransitionType.PageCurlForward ||
				_preSceneTransitionType == TransitionType.PageCurlBack) {
				GameObject.Destroy(GameObject.Find("Scene").GetComponent<PageCurl>());
			}
		}
		
		/// <summary>
		/// Does nothing while either animation is still playing, so it can be called repeatedly
		/// until both finish.
		/// </summary>
		public void StopTransition() {
			if(!_transitionLayerAnim.isPlaying && !_curSceneAnim.isPlaying) {
				
				// restore scene position
				AULayer layer = _scene.GetComponent<AULayer>();
				// Final resting place, matching the origin that the Both* moves animate to.
				layer.worldPosition = new Vector2(0f, 0f);
				
				// When keep-animating is off, these objects were already destroyed at the end of
				// ConfigScreenShotTranstionTypes.
				if( _preSceneKeepAnimating ){
					GameObject.Destroy(_previousScene.gameObject);
					// destroy previous camera
					GameObject.Destroy(_previousCam.gameObject);
				}
				
				// delete layer, material, texture
				GameObject.Destroy(_transitionLayer.gameObject);
				// GameObject.Destroy is deferred to the end of the frame, so the renderer can
				// still be read after the call on the line above.
				Material trans_mat = _transitionLayer.GetComponent<MeshRenderer>().sharedMaterial;
				Texture trans_tex = trans_mat.mainTexture;
				GameObject.Destroy(trans_mat);
				GameObject.Destroy(trans_tex);
				
				if(_prePageRenderTexture)
					GameObject.Destroy(_prePageRenderTexture);
				if(_nextPageRenderTexture)
					GameObject.Destroy(_nextPageRenderTexture);
				
				// destroy tiles
				foreach(AULayer tile in _tiles) {
					GameObject.Destroy(tile.gameObject);
					Material mat = tile.GetComponent<MeshRenderer>().sharedMaterial;
					Texture tex = mat.mainTexture;
					GameObject.Destroy(mat);
					GameObject.Destroy(tex);
				}
				_tiles.Clear();
				
				GameObject.Destroy(_nextLayer.gameObject);
				Material next_mat = _nextLayer.GetComponent<MeshRenderer>().sharedMaterial;
				Texture next_tex = next_mat.mainTexture;
				GameObject.Destroy(next_mat);
				GameObject.Destroy(next_tex);
				
				RestoreScene();
				
				// The flag is cleared before the scene is notified, so the scene's own
				// StopTransition sees no transition playing.
				_isPlayingTransition = false;
				_scene.StopTransition();
			}
		}
		
		/// <summary>
		/// Orthographic view size: height is twice orthographicSize, and width is aspect times
		/// height. Size 384 with aspect 1.333 gives about 1024x768.
		/// </summary>
		private static Vector2 GetWorldSizeFromCamera(Camera cam) {
			float orthoSize = cam.orthographicSize * 2;
			float width = cam.aspect * orthoSize;
			return new Vector2(width, orthoSize);
		}
		
		/// <summary>
		/// Size of the AULayer on the object named "Scene".
		/// </summary>
		private static Vector2 GetDesignSceneSize() {
			return GameObject.Find("Scene").GetComponent<AULayer>().size;
		}
	}
}
