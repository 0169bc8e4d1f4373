/*
 * Drives page transitions with two AUBasicAnim<Vector3> animations: one moves the layer showing
 * the old page, the other moves the new page's live layer or its captured copy on a second layer.
 * ConfigTransition takes the outgoing page's scene and camera, copies its style, speed and
 * keepAnimating, builds the old-page layer, then starts a coroutine that waits for the end of a
 * frame, captures the new page, sets targets and values for the chosen style, waits one more frame
 * and plays both animations. The owner calls Update every frame to advance them. StopTransition
 * tears everything down, but only once both have stopped. The static isPlayingTransition is true
 * from setup until that teardown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// Runs the change from the outgoing page, kept alive through the level load, to the page that
	/// owns this transition, in the style the outgoing page asked for: the old page, drawn on a
	/// layer in front of the camera (live from its camera, or its screenshot), and the new page,
	/// captured on a second layer, slide, turn, zoom, fade or break into tiles over
	/// 1/transitionSpeed seconds. Then the outgoing page and its camera go and the page is told
	/// the transition ended.
	/// </summary>
	public class AUSceneTransition
	{
		/// <summary>
		/// Styles are read from the outgoing page, so the page being left decides how the next one
		/// arrives; any value not handled in ConfigScreenShotTranstionTypes sets no targets, and
		/// the pages change without animation once the timers run out.
		/// </summary>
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
			// The page sets no style of its own: the one ChangeScene is given is used, and none
			// changes the page at once.
			NoTransition = None
		}

		/// <summary>
		/// GameObject names of the old-page and new-page layers; ConfigTransition finds the old one
		/// again by this name right after creating it.
		/// </summary>
		private const string TRANSITION_LAYER_NAME = "TRANSITION_LAYER";
		private const string NEXT_TRANSITION_LAYER_NAME = "NEXT_TRANSITION_LAYER";
		/// <summary>
		/// Default speed in transitions per second: 1 / 0.8 gives a 1.25 s transition.
		/// </summary>
		private const float DEFAULT_TRANSITION_SPEED = 0.8f;
		/// <summary>
		/// Parks a layer far behind the main camera's view, and places the temporary capture camera
		/// well away from the visible scene.
		/// </summary>
		private const float FAR_Z_VALUE = -10000.0f;

		/// <summary>
		/// Shared by every instance: set in ConfigTransition when both old objects exist, cleared
		/// at the end of StopTransition.
		/// </summary>
		public static bool isPlayingTransition;

		/// <summary>
		/// This page's own settings, which are read by the next page's transition when this page
		/// becomes the outgoing one.
		/// </summary>
		public TransitionType transitionType = TransitionType.NoTransition;
		public float transitionSpeed = DEFAULT_TRANSITION_SPEED;
		public bool keepAnimating = true;
		public AUScene Scene;

		/// <summary>
		/// The outgoing page's scene and camera; they stay alive until the old page is no longer
		/// drawn.
		/// </summary>
		private AUScene _previousScene;
		private Camera _previousCam;
		private AULayer _transitionLayer;
		private AULayer _nextLayer;

		/// <summary>
		/// Copies of the outgoing page's settings; with no outgoing page they keep these defaults
		/// and no transition is set up.
		/// </summary>
		private TransitionType _preSceneTransitionType = TransitionType.None;
		private float _preSceneTransitionSpeed = DEFAULT_TRANSITION_SPEED;
		private bool _preSceneKeepAnimating = true;

		/// <summary>
		/// _transitionLayerAnim moves the old page; _curSceneAnim moves the new page, either the
		/// live scene layer (Both* moves) or the captured _nextLayer (other styles).
		/// </summary>
		private AUBasicAnim<Vector3> _transitionLayerAnim = new AUBasicAnim<Vector3>();
		private AUBasicAnim<Vector3> _curSceneAnim = new AUBasicAnim<Vector3>();

		/// <summary>
		/// Saved before the capture moves the scene layer, and used to put it back in
		/// ConfigScreenShotTranstionTypes and RestoreScene.
		/// </summary>
		private Vector3 _scene_layer_orig_position;

		/// <summary>
		/// Both textures are destroyed in StopTransition, and _nextPageRenderTexture is also
		/// replaced if a capture runs again.
		/// </summary>
		private Texture2D _prePageRenderTexture;
		private RenderTexture _nextPageRenderTexture;

		/// <summary>
		/// Tile layers for the tile styles; _tilesOrder is a shuffled list of tile indices used by
		/// TurnOffTiles.
		/// </summary>
		private int _tilesCount;
		private int[] _tilesOrder;
		private List<AULayer> _tiles = new List<AULayer>();

		/// <summary>
		/// Does nothing unless both old objects are given, so a page opened without a predecessor
		/// shows at once with isPlayingTransition left false.
		/// </summary>
		public void ConfigTransition(GameObject preSceneObj, GameObject preCamObj, Texture2D prePageRenderTexture)
		{
			if (preSceneObj && preCamObj) {
				isPlayingTransition = true;
				_previousScene = preSceneObj.GetComponent<AUScene>();
				_previousCam = preCamObj.GetComponent<Camera>();
				// Camera.main returns a camera tagged MainCamera, so untagging the old camera
				// makes every later Camera.main in this class refer to the new page's camera.
				_previousCam.tag = "Untagged";

				_preSceneTransitionType = _previousScene.transitionType;
				_preSceneTransitionSpeed = _previousScene.transitionSpeed;
				_preSceneKeepAnimating = _previousScene.keepAnimating;

				_prePageRenderTexture = prePageRenderTexture;

				// Must come after the settings are copied, because CreateTransitionLayer picks a
				// live texture or the screenshot from _preSceneKeepAnimating.
				CreateTransitionLayer();
				_transitionLayer = GameObject.Find(TRANSITION_LAYER_NAME).GetComponent<AULayer>();
				_transitionLayer.transform.parent = Camera.main.transform;
				// Parented to the main camera and shifted by half its size so it covers the view;
				// its depth is a quarter of the way from near to far, e.g. 250 for near 0 and far
				// 1000, in front of _nextLayer at 251.
				_transitionLayer.transform.localPosition = new Vector3(-_transitionLayer.size.x / 2, -_transitionLayer.size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4);

				// Default length for every style; ZoomInOut, RotoZoom, JumpZoom and PageCurl set
				// their own later. With speed 0.8 both run 1.25 s.
				_transitionLayerAnim.duration = 1.0f / _preSceneTransitionSpeed;
				_curSceneAnim.duration = 1.0f / _preSceneTransitionSpeed;

				// The scene is told when each animation ends, which is how StopTransition ends up
				// being called.
				_transitionLayerAnim.AddListener(Scene);
				_curSceneAnim.AddListener(Scene);

				_transitionLayerAnim.easingFunc = AUBasicAnim.EaseInOut;
				_curSceneAnim.easingFunc = AUBasicAnim.EaseInOut;

				// The rest of the setup needs the new page rendered, so it runs in a coroutine on
				// the scene rather than here.
				Scene.StartCoroutine(ConfigScreenShotTranstionTypes());
			}
		}

		/// <summary>
		/// Must be called each frame while the transition runs; the animations have no clock of
		/// their own.
		/// </summary>
		public void Update()
		{
			_transitionLayerAnim.Update();
			_curSceneAnim.Update();
		}

		/// <summary>
		/// The old page is shown on a sprite layer whose texture depends on keepAnimating.
		/// </summary>
		private void CreateTransitionLayer()
		{
			_transitionLayer = AUInstantiator.CreateSpriteLayer();
			_transitionLayer.gameObject.name = TRANSITION_LAYER_NAME;
			_transitionLayer.manualZ = true;

			// Live mode: the old camera keeps rendering into this texture every frame, so the old
			// page goes on animating while it moves; its size in pixels is the camera's world
			// size, e.g. 1024 by 768 for orthographicSize 384 and aspect 4:3.
			if (_preSceneKeepAnimating) {
				Vector2 cam_world_size = GetWorldSizeFromCamera(_previousCam);

				RenderTexture texture = new RenderTexture((int)cam_world_size.x, (int)cam_world_size.y, 24);

				_transitionLayer.GetComponent<AUSprite>().texture = texture;
				_previousCam.targetTexture = texture;
			}
			else {

				// Still mode: the screenshot taken by CreatePrevSceenShot is shown instead.
				_transitionLayer.GetComponent<AUSprite>().texture = _prePageRenderTexture;
			}
			_transitionLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("ex2D/Alpha Blended");
		}

		/// <summary>
		/// Position at t (0..1) on a path of jumps hops from start_pos by delta_pos, with each hop
		/// an arc of the given height.
		/// </summary>
		private Vector2 JumpBy(Vector2 start_pos, Vector2 delta_pos, float height, float jumps, float t)
		{
			// Progress within the current hop: with 2 jumps, t 0.25 gives 0.5 and t 0.5 gives 0.
			float frac = t * jumps % 1;

			// A parabola that is 0 at both ends of a hop and equals height in the middle: frac 0.5
			// gives height * 4 * 0.25 = height.
			float y = height * 4 * frac * (1 - frac);
			y += delta_pos.y * t;

			float x = delta_pos.x * t;

			// The arc is subtracted from the start's y, so a positive height moves toward negative
			// y.
			return new Vector2(start_pos.x + x, start_pos.y - y);
		}

		// coroutine to wait for finish rendering to CreateNextSceenshot
		private IEnumerator ConfigScreenShotTranstionTypes()
		{
			yield return new WaitForEndOfFrame();
			CreateNextSceenShot();

			// The live scene layer of the new page, which most styles hide and some animate
			// directly.
			AULayer layer = Scene.GetComponent<AULayer>();
			Vector2 cur_cam_world_size = GetWorldSizeFromCamera(Camera.main);

			// Pushed far back so the live page is hidden while its captured copy on _nextLayer
			// animates; the move styles put it back.
			layer.transform.position = new Vector3(layer.transform.position.x, layer.transform.position.y, FAR_Z_VALUE);

			//CCW cull back is back face

			_transitionLayer.GetComponent<MeshRenderer>().material.shader = Shader.Find("ex2D/Alpha Blended CullBack");
			_nextLayer.GetComponent<MeshRenderer>().material.shader = Shader.Find("ex2D/Alpha Blended CullBack");

			// Move styles: the old layer slides off by its own width or height, uncovering the
			// live new page that sits behind it (the captured copy is parked far away).
			if (_preSceneTransitionType == TransitionType.MoveLeft ||
				_preSceneTransitionType == TransitionType.BothMoveLeft)
			{
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);

				layer.transform.position = _scene_layer_orig_position;
				layer.manualZ = false;

				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3(-_transitionLayer.size.x, 0.0f, 0.0f);

				if (_preSceneTransitionType == TransitionType.BothMoveLeft)
				{
					// BothMoveLeft also slides the live new page in from one camera width to the
					// right: for a width of 1024 it starts at x 1024 and ends at 0.
					layer.worldPosition = new Vector2(cur_cam_world_size.x, 0);

					_curSceneAnim.fromValue = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0.0f);
					_curSceneAnim.toValue = new Vector3(0.0f, 0.0f, 0.0f);
				}

				// For plain Move styles _curSceneAnim keeps zero from and to values, so its target
				// holds the page at world position 0,0 while it runs.
				_transitionLayerAnim.AddTarget(val => { _transitionLayer.transform.localPosition = val; });
				_curSceneAnim.AddTarget(val => { layer.worldPosition = new Vector2(val.x, val.y); });
			}
			else if (_preSceneTransitionType == TransitionType.MoveRight ||
					 _preSceneTransitionType == TransitionType.BothMoveRight)
			{
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);

				layer.transform.position = _scene_layer_orig_position;
				layer.manualZ = false;

				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3(_transitionLayer.size.x, 0.0f, 0.0f);

				if (_preSceneTransitionType == TransitionType.BothMoveRight)
				{
					layer.worldPosition = new Vector2(-cur_cam_world_size.x, 0);

					_curSceneAnim.fromValue = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0.0f);
					_curSceneAnim.toValue = new Vector3(0.0f, 0.0f, 0.0f);
				}

				_transitionLayerAnim.AddTarget(val => { _transitionLayer.transform.localPosition = val; });
				_curSceneAnim.AddTarget(val => { layer.worldPosition = new Vector2(val.x, val.y); });
			}
			else if (_preSceneTransitionType == TransitionType.MoveUp ||
					 _preSceneTransitionType == TransitionType.BothMoveUp)
			{
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);

				layer.transform.position = _scene_layer_orig_position;
				layer.manualZ = false;

				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3(0.0f, _transitionLayer.size.y, 0.0f);

				if (_preSceneTransitionType == TransitionType.BothMoveUp)
				{
					layer.worldPosition = new Vector2(0, -cur_cam_world_size.y);

					_curSceneAnim.fromValue = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0.0f);
					_curSceneAnim.toValue = new Vector3(0.0f, 0.0f, 0.0f);
				}

				_transitionLayerAnim.AddTarget(val => { _transitionLayer.transform.localPosition = val; });
				_curSceneAnim.AddTarget(val => { layer.worldPosition = new Vector2(val.x, val.y); });
			}
			else if (_preSceneTransitionType == TransitionType.MoveDown ||
					 _preSceneTransitionType == TransitionType.BothMoveDown)
			{
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);

				layer.transform.position = _scene_layer_orig_position;
				layer.manualZ = false;

				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue = _transitionLayer.transform.localPosition + new Vector3(0.0f, -_transitionLayer.size.y, 0.0f);

				if (_preSceneTransitionType == TransitionType.BothMoveDown)
				{
					layer.worldPosition = new Vector2(0, cur_cam_world_size.y);

					_curSceneAnim.fromValue = new Vector3(layer.worldPosition.x, layer.worldPosition.y, 0.0f);
					_curSceneAnim.toValue = new Vector3(0.0f, 0.0f, 0.0f);
				}

				_transitionLayerAnim.AddTarget(val => { _transitionLayer.transform.localPosition = val; });
				_curSceneAnim.AddTarget(val => { layer.worldPosition = new Vector2(val.x, val.y); });
			}
			else if (_preSceneTransitionType == TransitionType.UpOver ||
				_preSceneTransitionType == TransitionType.DownOver ||
				_preSceneTransitionType == TransitionType.LeftOver ||
				_preSceneTransitionType == TransitionType.RightOver)
			{
				// Over styles turn the pages in 3D, so the main camera becomes perspective for the
				// rest of the transition; RestoreScene makes it orthographic again.
				Camera.main.orthographic = false;
				Camera.main.fieldOfView = 21.63f;
				Camera.main.farClipPlane = 4000.0f;

				// Centre anchors make the layers turn about their middles, at the midpoint between
				// near and far.
				_transitionLayer.anchor = AULayer.Anchor.Center;
				_transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

				// The values are Euler angles: the old page turns from 0 to 180 degrees and the
				// new page from 180 to 360, a half turn each, ending where it began.
				_transitionLayerAnim.AddTarget(val => { _transitionLayer.transform.eulerAngles = val; });
				_curSceneAnim.AddTarget(val => { _nextLayer.transform.eulerAngles = val; });

				if (_preSceneTransitionType == TransitionType.UpOver)
				{
					_transitionLayerAnim.fromValue = new Vector3(0.0f, 0.0f, 0.0f);
					_transitionLayerAnim.toValue = new Vector3(180.0f, 0.0f, 0.0f);

					_curSceneAnim.fromValue = new Vector3(180.0f, 0.0f, 0.0f);
					_curSceneAnim.toValue = new Vector3(360.0f, 0.0f, 0.0f);
				}
				else if (_preSceneTransitionType == TransitionType.DownOver)
				{
					_transitionLayerAnim.fromValue = new Vector3(0.0f, 0.0f, 0.0f);
					_transitionLayerAnim.toValue = new Vector3(-180.0f, 0.0f, 0.0f);

					_curSceneAnim.fromValue = new Vector3(-180.0f, 0.0f, 0.0f);
					_curSceneAnim.toValue = new Vector3(-360.0f, 0.0f, 0.0f);
				}
				else if (_preSceneTransitionType == TransitionType.LeftOver)
				{
					_transitionLayerAnim.fromValue = new Vector3(0.0f, 0.0f, 0.0f);
					_transitionLayerAnim.toValue = new Vector3(0.0f, 180.0f, 0.0f);

					_curSceneAnim.fromValue = new Vector3(0.0f, 180.0f, 0.0f);
					_curSceneAnim.toValue = new Vector3(0.0f, 360.0f, 0.0f);
				}
				else if (_preSceneTransitionType == TransitionType.RightOver)
				{
					_transitionLayerAnim.fromValue = new Vector3(0.0f, 0.0f, 0.0f);
					_transitionLayerAnim.toValue = new Vector3(0.0f, -180.0f, 0.0f);

					_curSceneAnim.fromValue = new Vector3(0.0f, -180.0f, 0.0f);
					_curSceneAnim.toValue = new Vector3(0.0f, -360.0f, 0.0f);
				}
			}
			else if (_preSceneTransitionType == TransitionType.ZoomInOut)
			{
				// Old page shrinks toward the middle depth while the new page grows back; the
				// layers start 100 units on either side of the midpoint and swap depths as they
				// go.
				_transitionLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 - 100);
				_nextLayer.manualZ = true;
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 + 100);

				_transitionLayerAnim.AddTarget(val => {
					_transitionLayer.transform.localScale = new Vector3(val.x, val.y,1.0f);
					_transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, val.z);
				});
				_curSceneAnim.AddTarget(val => {
					_nextLayer.transform.localScale = new Vector3(val.x, val.y, 1.0f);
					_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, val.z);
				});

				// x and y are the scale and z the depth: old goes from scale 1 to 0, new from 0 to
				// 1.
				_transitionLayerAnim.fromValue = new Vector3(1.0f, 1.0f, _transitionLayer.transform.position.z);
				_transitionLayerAnim.toValue = new Vector3(0.0f, 0.0f, _nextLayer.transform.position.z);

				_curSceneAnim.fromValue = new Vector3(0.0f, 0.0f, _nextLayer.transform.position.z);
				_curSceneAnim.toValue = new Vector3(1.0f, 1.0f, _transitionLayer.transform.position.z);

				// The new page waits for the old one to finish: at speed 0.8 each half takes 0.625
				// s and the whole transition 1.25 s.
				_transitionLayerAnim.duration = 0.5f / _preSceneTransitionSpeed;
				_curSceneAnim.duration = _transitionLayerAnim.duration;
				_curSceneAnim.delay = _transitionLayerAnim.duration;
			}
			else if (_preSceneTransitionType == TransitionType.RotoZoomCInCOut ||
					 _preSceneTransitionType == TransitionType.RotoZoomCInCCOut ||
					 _preSceneTransitionType == TransitionType.RotoZoomCCInCOut ||
					 _preSceneTransitionType == TransitionType.RotoZoomCCInCCOut)
			{
				// Styles whose names end in COut turn the old page by -720 degrees and those
				// ending in CCOut by 720; likewise CIn styles turn the new page by -720 and CCIn
				// styles by 720, two full turns each.
				float out_rotation_angle = (_preSceneTransitionType == TransitionType.RotoZoomCInCOut || _preSceneTransitionType == TransitionType.RotoZoomCCInCOut) ? -720 : 720;
				float in_rotation_angle = (_preSceneTransitionType == TransitionType.RotoZoomCInCOut || _preSceneTransitionType == TransitionType.RotoZoomCInCCOut) ? -720 : 720;

				_transitionLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.anchor = AULayer.Anchor.Center;

				_transitionLayerAnim.AddTarget(val => {
					_transitionLayer.transform.localScale = new Vector3(val.x, val.y, 1.0f);
					_transitionLayer.transform.localEulerAngles = new Vector3(0, 0, val.z);
				});
				_curSceneAnim.AddTarget(val => {
					_nextLayer.transform.localScale = new Vector3(val.x, val.y, 1.0f);
					_nextLayer.transform.localEulerAngles = new Vector3(0, 0, val.z);
				});

				_transitionLayerAnim.fromValue = new Vector3(1.0f, 1.0f, 0);
				_transitionLayerAnim.toValue = new Vector3(0.0f, 0.0f, out_rotation_angle);

				_curSceneAnim.fromValue = new Vector3(0.0f, 0.0f, 0);
				_curSceneAnim.toValue = new Vector3(1.0f, 1.0f, in_rotation_angle);

				_transitionLayerAnim.duration = 0.5f / _preSceneTransitionSpeed;
				_curSceneAnim.duration = _transitionLayerAnim.duration;
				_curSceneAnim.delay = _transitionLayerAnim.duration;
			}
			else if (_preSceneTransitionType == TransitionType.JumpZoomLeft ||
					 _preSceneTransitionType == TransitionType.JumpZoomRight)
			{
				// Both pages hop sideways, the old one shrinking to half size and the new one
				// growing from half to full.
				_transitionLayer.anchor = AULayer.Anchor.Center;

				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;

				Vector2 init_pos = _transitionLayer.worldPosition;

				// JumpZoomLeft: the new page starts one camera width to the right, and both move
				// by -delta, so the old page hops off to the left and the new one lands where it
				// began.
				float delta = _preSceneTransitionType == TransitionType.JumpZoomLeft ? cur_cam_world_size.x : -cur_cam_world_size.x;

				Vector2 next_init_pos = new Vector2(_nextLayer.worldPosition.x + delta, _nextLayer.worldPosition.y);

				// x of the value is the progress along the hops and y the scale; the hop height is
				// a quarter of the camera width, with 2 hops.
				_transitionLayerAnim.AddTarget(val => {
					Vector2 pos = JumpBy(init_pos, new Vector2(-delta, 0), cur_cam_world_size.x / 4, 2.0f, val.x);
					_transitionLayer.worldPosition = pos;
					_transitionLayer.transform.localScale = new Vector3(val.y, val.y, 1.0f);
				});
				_curSceneAnim.AddTarget(val => {
					Vector2 pos = JumpBy(next_init_pos, new Vector2(-delta, 0), cur_cam_world_size.x / 4, 2.0f, val.x);
					_nextLayer.worldPosition = pos;
					_nextLayer.transform.localScale = new Vector3(val.y, val.y, 1.0f);
				});

				_transitionLayerAnim.fromValue = new Vector3(0.0f, 1.0f, 0);
				_transitionLayerAnim.toValue = new Vector3(1.0f, 0.5f, 0);

				_curSceneAnim.fromValue = new Vector3(0.0f, 0.5f, 0);
				_curSceneAnim.toValue = new Vector3(1.0f, 1.0f, 0);

				_transitionLayerAnim.duration = 1.0f / _preSceneTransitionSpeed;
				_curSceneAnim.duration = _transitionLayerAnim.duration;
				// The new page starts halfway through the old one's run, so the two overlap and
				// the whole transition takes 1.5 / speed seconds.
				_curSceneAnim.delay = 0.5f * _transitionLayerAnim.duration;
			}
			else if (_preSceneTransitionType == TransitionType.ShrinkGrow)
			{
				_transitionLayer.anchor = AULayer.Anchor.Center;

				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 + 100);
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 - 100);

				// Horizontal end and start offsets from the layer centre: for a width of 1024 the
				// old page drifts to +170.7 while shrinking and the new page starts at -170.7
				// while growing; the two run at the same time.
				Vector2 out_anchor = new Vector2(_transitionLayer.size.x * 2 / 3 - _transitionLayer.size.x / 2, 0);
				Vector2 in_anchor = new Vector2(_nextLayer.size.x * 1 / 3 - _nextLayer.size.x / 2, 0);

				_transitionLayerAnim.AddTarget(val => {
					_transitionLayer.transform.localScale = new Vector3(val.x, val.x, 1.0f);
					_transitionLayer.transform.localPosition = new Vector3(val.y, 0.0f, _transitionLayer.transform.localPosition.z);
				});
				_curSceneAnim.AddTarget(val => {
					_nextLayer.transform.localScale = new Vector3(val.x, val.x, 1.0f);
					_nextLayer.transform.localPosition = new Vector3(val.y, 0.0f, _nextLayer.transform.localPosition.z);
				});

				// x of the value is the scale and y the horizontal offset.
				_transitionLayerAnim.fromValue = new Vector3(1.0f, 0, 0);
				_transitionLayerAnim.toValue = new Vector3(0, out_anchor.x, 0);

				_curSceneAnim.fromValue = new Vector3(0, in_anchor.x, 0);
				_curSceneAnim.toValue = new Vector3(1.0f, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.Fade)
			{
				_transitionLayer.anchor = AULayer.Anchor.Center;

				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;

				// Cross-fade: the old page goes from opacity 1 to 0 while the new goes from 0 to
				// 1, at the same time.
				_transitionLayerAnim.AddTarget(val => {
					_transitionLayer.opacity = val.x;
				});
				_curSceneAnim.AddTarget(val => {
					_nextLayer.opacity = val.x;
				});

				_transitionLayerAnim.fromValue = new Vector3(1.0f, 0, 0);
				_transitionLayerAnim.toValue = new Vector3(0, 0, 0);

				_curSceneAnim.fromValue = new Vector3(0, 0, 0);
				_curSceneAnim.toValue = new Vector3(1.0f, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.TurnOffTiles)
			{
				// Tile styles hide the whole old layer and draw the screenshot again as a grid of
				// planes in front of the captured new page.
				Vector2 tile_dim = new Vector2(64, 64);

				// Grid size is the layer size over 64, cut down to whole tiles: a 1024 by 768
				// layer gives 16 by 12 = 192 tiles.
				CreateTiles(new Vector2(_transitionLayer.size.x / tile_dim.x, _transitionLayer.size.y / tile_dim.y), tile_dim, _prePageRenderTexture);
				_transitionLayer.opacity = 0;

				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

				// Tiles are hidden in the shuffled order: at progress 0.5 of 192 tiles, the first
				// 96 in _tilesOrder have opacity 0; hidden tiles never come back.
				_transitionLayerAnim.AddTarget(val => {
					int show_index = (int)(val.x * _tilesCount);
					for (int i = 0; i < _tilesCount; i++){
						int instInd = _tilesOrder[i];
						if (i < show_index){
							_tiles[instInd].opacity = 0;
						}
					}
				});

				_transitionLayerAnim.fromValue = new Vector3(0.0f, 0.0f, 0.0f);
				_transitionLayerAnim.toValue = new Vector3(1.0f, 0.0f, 0.0f);
			}
			else if (_preSceneTransitionType == TransitionType.SplitCols)
			{
				// Seven full-height columns; each later moves one layer height up or down.
				Vector2 grid_size = new Vector2(7, 1);
				Vector2 tile_dim = grid_size;
				CreateTiles(tile_dim, new Vector2(_transitionLayer.size.x / grid_size.x, _transitionLayer.size.y / grid_size.y), _prePageRenderTexture);
				_transitionLayer.opacity = 0;

				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

				float init_pos_y = _transitionLayer.transform.localPosition.y;

				// Even columns move down and odd ones up, by the layer height times progress, so
				// all of them have left the view at the end.
				_transitionLayerAnim.AddTarget(val => {
					for (int i = 0; i < grid_size.x; i++)
					{
						float direction = 1.0f; //Up
						if (i % 2 == 0)
							direction = -1.0f; //Down

						_tiles[i].transform.localPosition = new Vector3(_tiles[i].transform.localPosition.x, init_pos_y + direction * _transitionLayer.size.y * val.x, _tiles[i].transform.localPosition.z);
					}
				});

				_transitionLayerAnim.fromValue = new Vector3(0.0f, 0.0f, 0.0f);
				_transitionLayerAnim.toValue = new Vector3(1.0f, 0.0f, 0.0f);
			}
			else if (_preSceneTransitionType == TransitionType.SplitRows)
			{
				// Seven full-width rows, with even rows sliding left and odd ones right by the
				// layer width.
				Vector2 grid_size = new Vector2(1, 7);
				Vector2 tile_dim = grid_size;
				CreateTiles(tile_dim, new Vector2(_transitionLayer.size.x / grid_size.x, _transitionLayer.size.y / grid_size.y), _prePageRenderTexture);
				_transitionLayer.opacity = 0;

				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

				float init_pos_x = _transitionLayer.transform.localPosition.x;

				_transitionLayerAnim.AddTarget(val => {
					for (int i = 0; i < grid_size.y; i++)
					{
						float direction = 1.0f; //Right
						if (i % 2 == 0)
							direction = -1.0f; //Left

						_tiles[i].transform.localPosition = new Vector3(init_pos_x + direction * _transitionLayer.size.x * val.x, _tiles[i].transform.localPosition.y, _tiles[i].transform.localPosition.z);
					}
				});

				_transitionLayerAnim.fromValue = new Vector3(0.0f, 0.0f, 0.0f);
				_transitionLayerAnim.toValue = new Vector3(1.0f, 0.0f, 0.0f);
			}
			else if (_preSceneTransitionType == TransitionType.FadeOutTRTiles ||
					_preSceneTransitionType == TransitionType.FadeOutBLTiles)
			{
				// The same 64-unit grid as TurnOffTiles; each frame every tile gets a scale from
				// its x+y diagonal and the progress, and shrinks about its own centre.
				Vector2 tile_dim = new Vector2(64, 64);
				Vector2 grid_size = new Vector2(_transitionLayer.size.x / tile_dim.x, _transitionLayer.size.y / tile_dim.y);
				int width = (int)grid_size.x;
				int height = (int)grid_size.y;
				CreateTiles(grid_size, tile_dim, _prePageRenderTexture);
				_transitionLayer.opacity = 0;

				_nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;
				_nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

				// Every tile is reset each frame, so the size, texture coordinates and position
				// depend only on the current progress.
				_transitionLayerAnim.AddTarget(val => {
					for(int x=0; x<width; x++){
						for (int y = 0; y<height; y++){
							int index = y * width + x;

							float scale = 1.0f;
							if (_preSceneTransitionType == TransitionType.FadeOutTRTiles){
								Vector2 origin = new Vector2(grid_size.x * val.x, grid_size.y * val.x);
								// At progress 0 the origin sum is 0, so the division is skipped
								// and every tile stays whole.
								if (origin.x + origin.y == 0){
									scale = 1.0f;
								}
								else {
									// Tiles below the moving diagonal shrink sharply: for a 16 by
									// 12 grid at progress 0.5 the origin sum is 14, so a tile at
									// x+y 7 gets 0.5^6 = 0.016 and one at 14 gets 1; the tile at
									// x+y 0 gets 0 and is hidden.
									scale = Mathf.Pow((x + y) / (origin.x + origin.y), 6);
								}
							}
							else if (_preSceneTransitionType == TransitionType.FadeOutBLTiles){
								Vector2 origin = new Vector2(grid_size.x * (1.0f - val.x), grid_size.y * (1.0f - val.x));
								// This formula divides by x+y, so the tile with x+y 0 keeps scale
								// 1; the diagonal sum shrinks from the full grid to 0, so the
								// shrinking moves the other way through the grid.
								if (x + y == 0){

									scale = 1.0f;
								}
								else {
									scale = Mathf.Pow((origin.x + origin.y) / (x + y), 6);
								}
							}

							// A scale of 0 hides the tile; a scale of 1 or more draws it whole.
							if (scale == 0){
								_tiles[index].opacity = 0;
							}
							else if (scale < 1.0f){
								AUPlane plane = _tiles[index].GetComponent<AUPlane>();
								plane.Size = tile_dim * scale;
								plane.UpdateUVs(
									(x * tile_dim.x + tile_dim.x * (1 - scale) / 2) / _transitionLayer.size.x,
									(y * tile_dim.y + tile_dim.y * (1 - scale) / 2) / _transitionLayer.size.y,
									(x * tile_dim.x + tile_dim.x * (1 + scale) / 2) / _transitionLayer.size.x,
									(y * tile_dim.y + tile_dim.y * (1 + scale) / 2) / _transitionLayer.size.y, false);
								// The tile, and the part of the texture it shows, are narrowed by
								// the same amount and shifted by half the lost width: tile size 64
								// and scale 0.5 give a 32-unit plane offset by 16.
								_tiles[index].transform.localPosition = new Vector3(x * tile_dim.x - cur_cam_world_size.x / 2 + tile_dim.x * (1 - scale) / 2, y * tile_dim.y - cur_cam_world_size.y / 2 + tile_dim.y * (1 - scale) / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 - 10);
								_tiles[index].opacity = 1;
							}
							else {
								AUPlane plane = _tiles[index].GetComponent<AUPlane>();
								plane.Size = tile_dim;
								plane.UpdateUVs(
									(x * tile_dim.x) / _transitionLayer.size.x,
									(y * tile_dim.y) / _transitionLayer.size.y,
									((x + 1) * tile_dim.x) / _transitionLayer.size.x,
									((y + 1) * tile_dim.y) / _transitionLayer.size.y, false);
								_tiles[index].transform.localPosition = new Vector3(x * tile_dim.x - cur_cam_world_size.x / 2, y * tile_dim.y - cur_cam_world_size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 - 10);
								_tiles[index].opacity = 1;
							}
						}
					}
				});

				_transitionLayerAnim.fromValue = new Vector3(0.0f, 0.0f, 0.0f);
				_transitionLayerAnim.toValue = new Vector3(1.0f, 0.0f, 0.0f);
			}
			else if (_preSceneTransitionType == TransitionType.PageCurlForward){
				_transitionLayer.gameObject.SetActive(false);
				_nextLayer.gameObject.SetActive(false);
				// Page curl styles hide both layers and let a PageCurl component on the object
				// named Scene draw the old and new images.
				GameObject.Find("Scene").AddComponent(typeof(PageCurl));
				PageCurl pagecurl_obj = GameObject.Find("Scene").GetComponent<PageCurl>();
				pagecurl_obj.Initialize();
				// _transitionLayerAnim has no targets here; it only times the 1.75 s curl so the
				// scene learns when it is over.
				_transitionLayerAnim.duration = pagecurl_obj.duration = 1.75f;
				pagecurl_obj.setForward(_prePageRenderTexture, _nextPageRenderTexture);
			}
			else if (_preSceneTransitionType == TransitionType.PageCurlBack){
				_transitionLayer.gameObject.SetActive(false);
				_nextLayer.gameObject.SetActive(false);
				GameObject.Find("Scene").AddComponent(typeof(PageCurl));
				PageCurl pagecurl_obj = GameObject.Find("Scene").GetComponent<PageCurl>();
				pagecurl_obj.Initialize();
				_transitionLayerAnim.duration = pagecurl_obj.duration = 1.75f;
				pagecurl_obj.setBack(_prePageRenderTexture, _nextPageRenderTexture);
			}

			// The screenshot now stands in for the old page, so its scene and camera can go at
			// once; in live mode they are kept until StopTransition.
			if (!_preSceneKeepAnimating) {
				GameObject.Destroy(_previousCam.gameObject);
				GameObject.Destroy(_previousScene.gameObject);
			}

			// A frame passes before playing, so the layers are drawn in their start positions
			// before they move.
			yield return new WaitForEndOfFrame();

			_transitionLayerAnim.Play(true);
			_curSceneAnim.Play(true);
		}

		/// <summary>
		/// The layer that will show the captured new page; its texture is set in
		/// CreateNextSceenShot.
		/// </summary>
		private void CreateNextLayer()
		{
			_nextLayer = AUInstantiator.CreateSpriteLayer();
			_nextLayer.gameObject.name = NEXT_TRANSITION_LAYER_NAME;
			_nextLayer.manualZ = true;
		}
		/// <summary>
		/// Renders the new page once into a texture, using a temporary camera placed away from the
		/// main one, and puts that texture on _nextLayer.
		/// </summary>
		private void CreateNextSceenShot()
		{
			CreateNextLayer();
			Vector2 cam_world_size = GetWorldSizeFromCamera(Camera.main);
			// A texture left from an earlier capture is freed before a new one is made.
			if (_nextPageRenderTexture)
			{
				GameObject.DestroyImmediate(_nextPageRenderTexture);
			}
			_nextPageRenderTexture = new RenderTexture((int)cam_world_size.x, (int)cam_world_size.y, 24);

			_nextLayer.GetComponent<AUSprite>().texture = _nextPageRenderTexture;
			_nextLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("ex2D/Alpha Blended");

			// Kept inactive during the render so the old page's layer cannot appear in the
			// capture.
			_transitionLayer.gameObject.SetActive(false);

			AULayer scene_layer = Scene.GetComponent<AULayer>();

			// Opaque black background, so the parts of the view the page does not cover come out
			// black in the capture.
			GameObject _cam = new GameObject();
			Camera cam = _cam.AddComponent<Camera>();
			cam.name = "Temporary Camera";
			cam.clearFlags = CameraClearFlags.Color;
			cam.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);

			// The scene layer is moved to z -9900, 100 units in front of the capture camera at
			// FAR_Z_VALUE and inside its 0.1 to 1000 range, then put back after the render.
			_scene_layer_orig_position = scene_layer.transform.position;

			scene_layer.manualZ = true;
			cam.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, FAR_Z_VALUE);
			scene_layer.transform.position = new Vector3(_scene_layer_orig_position.x, _scene_layer_orig_position.y, -9900.0f);

			cam.targetTexture = _nextPageRenderTexture;
			cam.orthographic = true;
			cam.orthographicSize = Camera.main.orthographicSize;
			cam.aspect = Camera.main.aspect;
			cam.near = 0.1f;
			cam.far = 1000f;

			// A disabled camera renders only when Render is called, so it captures exactly one
			// frame and adds nothing to later ones.
			cam.enabled = false;
			cam.Render();
			Object.Destroy(_cam);

			Scene.transform.position = _scene_layer_orig_position;
			scene_layer.manualZ = false;

			_transitionLayer.gameObject.SetActive(true);

			// One unit further than the old-page layer, so the old page is drawn in front of the
			// new page's copy.
			_nextLayer.transform.parent = Camera.main.transform;
			_nextLayer.transform.localPosition = new Vector3(-_nextLayer.size.x / 2, -_nextLayer.size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 + 1);
		}

		/// <summary>
		/// Captures what the given camera sees into a readable texture; the caller passes it to
		/// ConfigTransition, and StopTransition destroys it.
		/// </summary>
		public Texture2D CreatePrevSceenShot(GameObject preCamObj)
		{
			Camera preCam = preCamObj.GetComponent<Camera>();

			Vector2 cam_world_size = GetWorldSizeFromCamera(preCam);

			// Same size rule as the live texture: the camera's world size taken as pixels, cut
			// down to whole numbers.
			RenderTexture pre_texture = new RenderTexture((int)cam_world_size.x, (int)cam_world_size.y, 24);

			GameObject _cam = new GameObject();
			Camera cam = _cam.AddComponent<Camera>();
			cam.name = "Temporary Camera";
			cam.clearFlags = CameraClearFlags.Color;
			cam.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);

			cam.transform.position = preCam.transform.position;

			cam.targetTexture = pre_texture;
			cam.orthographic = true;
			cam.orthographicSize = preCam.orthographicSize;
			cam.aspect = preCam.aspect;
			cam.near = 0.1f;
			cam.far = 1000f;

			cam.enabled = false;
			cam.Render();
			GameObject.DestroyImmediate(_cam);

			// ReadPixels reads from the active render texture, so the captured one is made active
			// for the copy and the previous one is restored afterwards.
			RenderTexture currentActiveRT = RenderTexture.active;
			RenderTexture.active = pre_texture;

			Texture2D img = new Texture2D(pre_texture.width, pre_texture.height, TextureFormat.ARGB32, false);
			img.ReadPixels(new Rect(0.0f, 0.0f, (float)pre_texture.width, (float)pre_texture.height), 0, 0);
			img.Apply();

			RenderTexture.active = currentActiveRT;
			// Only the Texture2D copy is kept; the render texture is not needed after ReadPixels.
			GameObject.Destroy(pre_texture);

			return img;
		}

		/// <summary>
		/// Builds one plane per cell, each showing its own part of tex, and shuffles the order used
		/// by TurnOffTiles.
		/// </summary>
		private void CreateTiles(Vector2 grid_size, Vector2 tile_dim, Texture tex)
		{
			// Cells are counted in whole numbers, so any part-cell at the right or top edge gets
			// no tile.
			int width = (int)grid_size.x;
			int height = (int)grid_size.y;

			_tilesCount = width * height;
			_tilesOrder = new int[_tilesCount];

			Vector2 cur_cam_world_size = GetWorldSizeFromCamera(Camera.main);

			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {

					AULayer layer = AUInstantiator.CreatePlaneLayer();
					AUPlane plane = layer.GetComponent<AUPlane>();
					plane.Size = tile_dim;
					plane.texture = tex;
					plane.transform.parent = Camera.main.transform; //I can't set parent to page because the page is no longer page but scene so we need to get back after restoring scene
					plane.UpdateUVs(
						(x * tile_dim.x) / _transitionLayer.size.x,
						(y * tile_dim.y) / _transitionLayer.size.y,
						((x + 1) * tile_dim.x) / _transitionLayer.size.x,
						((y + 1) * tile_dim.y) / _transitionLayer.size.y, false);

					layer.manualZ = true;
					layer.transform.localPosition = new Vector3(x * tile_dim.x - cur_cam_world_size.x / 2, y * tile_dim.y - cur_cam_world_size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 - 10);

					_tiles.Add(layer);
				}
			}

			// Fisher–Yates shuffle: each index i from the end swaps with a random one at or below
			// it, so every order is equally likely.
			for (int i = 0; i < _tilesCount; ++i){
				_tilesOrder[i] = i;
			}
			for (int i = _tilesCount - 1; i >= 0; --i){
				int j = UnityEngine.Random.Range(0, i + 1);
				int temp = _tilesOrder[i];
				_tilesOrder[i] = _tilesOrder[j];
				_tilesOrder[j] = temp;
			}
		}

		/// <summary>
		/// Undoes the setup's changes to the scene layer and main camera; the orthographic camera
		/// and far 1000 match the capture camera's settings.
		/// </summary>
		private void RestoreScene()
		{
			AULayer layer = Scene.GetComponent<AULayer>();
			layer.transform.position = _scene_layer_orig_position;
			layer.manualZ = false;

			Camera.main.orthographic = true;
			Camera.main.farClipPlane = 1000.0f;

			if (_preSceneTransitionType == TransitionType.PageCurlForward ||
				_preSceneTransitionType == TransitionType.PageCurlBack)
			{
				GameObject.Destroy(GameObject.Find("Scene").GetComponent<PageCurl>());
			}
		}

		/// <summary>
		/// Called at each animation end; the first call, while one animation is still running, does
		/// nothing, and teardown runs on the last one.
		/// </summary>
		public void StopTransition()
		{
			if (!_transitionLayerAnim.isPlaying && !_curSceneAnim.isPlaying) {

				// In live mode the old scene and camera were kept until now to feed the moving
				// layer.
				if (_preSceneKeepAnimating) {
					GameObject.Destroy(_previousScene.gameObject);
					GameObject.Destroy(_previousCam.gameObject);
				}

				// Destroy takes effect after this frame, so the renderer, its material and texture
				// can still be read on the following lines and freed too.
				GameObject.Destroy(_transitionLayer.gameObject);
				Material m = _transitionLayer.GetComponent<MeshRenderer>().sharedMaterial;
				Texture tex = m.mainTexture;
				Object.Destroy(m);
				Object.Destroy(tex);

				if (_prePageRenderTexture){
					GameObject.Destroy(_prePageRenderTexture);
				}
				if (_nextPageRenderTexture){
					GameObject.Destroy(_nextPageRenderTexture);
				}

				foreach (var inst in _tiles) {
					GameObject.Destroy(inst.gameObject);
					Material mat = inst.GetComponent<MeshRenderer>().sharedMaterial;
					Texture texture = mat.mainTexture;
					Object.Destroy(mat);
					Object.Destroy(texture);
				}
				_tiles.Clear();
				GameObject.Destroy(_nextLayer.gameObject);
				Material nm = _nextLayer.GetComponent<MeshRenderer>().sharedMaterial;
				Texture ntex = nm.mainTexture;
				Object.Destroy(nm);
				Object.Destroy(ntex);

				// The scene layer and camera are restored before the static flag clears and the
				// scene is told the transition is over.
				RestoreScene();

				isPlayingTransition = false;
				Scene.StopTransition();
			}
		}

		/// <summary>
		/// World size of an orthographic view: height is twice orthographicSize and width is height
		/// times aspect, e.g. 384 and 4:3 give 1024 by 768.
		/// </summary>
		private static Vector2 GetWorldSizeFromCamera(Camera cam)
		{
			float size_y = cam.orthographicSize * 2;
			float size_x = cam.aspect * size_y;

			return new Vector2(size_x, size_y);
		}
	}
}
