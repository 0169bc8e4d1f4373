/*
 * Plays an animated transition from an outgoing scene to the incoming scene `_scene`.
 * ConfigTransition copies the outgoing scene's transition settings and puts its picture on a
 * sprite layer parented to the main camera. The picture is either a live render of the old camera
 * or a prerendered Texture2D. A coroutine on `_scene` then renders the incoming scene onto a
 * second layer and wires two Vector3 animations to move, rotate, scale, fade, tile or page-curl
 * the two layers. The class is not a MonoBehaviour, so the owner must call Update each frame to
 * advance the animations. The owner calls StopTransition, which only acts once both have finished,
 * destroys the temporary objects and textures, restores the scene and camera and clears the static
 * flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Calmenia.BookEngine.CrazyHairDay;

namespace Calmenia.BookEngine.CrazyHairDay
{	
	///////////////////////////////
	// 	AUSceneTransition
	///////////////////////////////
	public class AUSceneTransition
	{	
		///////////////////////
        // Private Variables
        private const string TRANSITION_LAYER_NAME     	= "TRANSITION_LAYER";
        /// <summary>
        /// Given to the layer that shows the incoming scene.
        /// </summary>
        private const string NEXT_TRANSITION_LAYER_NAME = "NEXT_TRANSITION_LAYER";
        /// <summary>
        /// Durations are 1 / speed, so 0.8 gives 1.25 seconds for the basic effects.
        /// </summary>
        private const float  DEFAULT_TRANSITION_SPEED   = 0.8f;
        /// <summary>
        /// Z coordinate used both to park the scene layer and the next layer out of the way and to
        /// place the one-shot capture camera.
        /// </summary>
        private const float  FAR_Z_VALUE 				= -10000.0f;
		
		/// <summary>
		/// Shared by every instance: set true in ConfigTransition and false at the end of
		/// StopTransition, and also writable from outside through isPlayingTransition.
		/// </summary>
		private static bool 	 _isPlayingTransition	= false;

		/// <summary>
		/// The incoming scene. It must be assigned through Scene before ConfigTransition, because
		/// it hosts the coroutine, listens to both animations and is moved while its picture is
		/// captured.
		/// </summary>
		private AUScene         _scene;
		/// <summary>
		/// Outgoing scene and camera. Both are destroyed either at the end of setup or in
		/// StopTransition, depending on _preSceneKeepAnimating.
		/// </summary>
		private AUScene     	_previousScene;
		private Camera      	_previousCam;
		/// <summary>
		/// Sprite layer showing the outgoing scene.
		/// </summary>
		private AULayer     	_transitionLayer;
		/// <summary>
		/// Sprite layer showing the incoming scene, filled by CreateNextSceenShot.
		/// </summary>
		private AULayer     	_nextLayer;
		
		/// <summary>
		/// These three belong to the incoming scene. Of them, only _keepAnimating is read here, in
		/// CreateNextSceenShot. The animation uses the previous scene's copies below.
		/// </summary>
		[SerializeField]
		private float 			_transitionSpeed	= DEFAULT_TRANSITION_SPEED;
		[SerializeField]
		private bool			_keepAnimating		= true;
		[SerializeField]
		private TransitionType _transitionType;
				
		// Values saved from the transitioning out scene
		private TransitionType 	_preSceneTransitionType	        = TransitionType.None;
		private float			_preSceneTransitionSpeed		= DEFAULT_TRANSITION_SPEED;
		private bool			_preSceneKeepAnimating			= true;
		
		/// <summary>
		/// Saved before the scene layer is pushed to z -9900 for capture. It is used to put the
		/// layer back and as the end point of the Both* slides.
		/// </summary>
		private Vector3		 	_scene_layer_orig_position;
		/// <summary>
		/// Still image of the outgoing page. It is shown when the old scene does not keep animating
		/// and is used as the tile texture. StopTransition destroys it.
		/// </summary>
		private Texture2D   	_prePageRenderTexture;
		/// <summary>
		/// Target of the capture camera and texture of _nextLayer. Any earlier one is released
		/// before a new one is made.
		/// </summary>
		private RenderTexture 	_nextPageRenderTexture;
			
		/// <summary>
		/// _transitionLayerAnim normally drives the outgoing layer and _curSceneAnim the incoming
		/// layer or the scene layer. Each effect branch sets their values, targets and durations.
		/// </summary>
		private AUBasicAnim<Vector3> 	  _transitionLayerAnim		= new AUBasicAnim<Vector3>();
		private AUBasicAnim<Vector3> 	  _curSceneAnim				= new AUBasicAnim<Vector3>();
		
		/////////////////////////
		// Tiles
		private int				 _tilesCount;
		/// <summary>
		/// Shuffled permutation of tile indices, read by TurnOffTiles to switch tiles off in random
		/// order.
		/// </summary>
		private int[]		 	 _tilesOrder;
		/// <summary>
		/// Tiles from CreateTiles, appended with the x loop outermost. The list is only emptied in
		/// StopTransition.
		/// </summary>
		private List<AULayer>	 _tiles	= new List<AULayer>();
		
		/////////////////////////
		// PageCurl
		private static PageCurl.CurlRenderer.PageFlipHalfCallback	_pageCurlFlipHalfCallback;
				public static PageCurl.CurlRenderer.PageFlipHalfCallback 	pageCurlFlipHalfCallback
				{
					set {_pageCurlFlipHalfCallback = value;}
				} 
		/////////////////////////
		/// Transition Types
    	public enum TransitionType
		{
			None = 0,
			
			/// <summary>
			/// Move* slides only the outgoing layer off by its own size; Both* also slides the live
			/// scene layer in from the opposite edge.
			/// </summary>
			MoveLeft,
			MoveRight,
			MoveUp,
			MoveDown,
			BothMoveLeft,
			BothMoveRight,
			BothMoveUp,
			BothMoveDown,
			
			/// <summary>
			/// Flips both layers about the x or y axis under a perspective camera.
			/// </summary>
			LeftOver,
			RightOver,
			UpOver,
			DownOver,
			
			ZoomInOut,
			
			/// <summary>
			/// C and CC choose a -720 or +720 degree spin for the incoming (In) and outgoing (Out)
			/// halves.
			/// </summary>
			RotoZoomCInCOut,
			RotoZoomCInCCOut,
			RotoZoomCCInCOut,
			RotoZoomCCInCCOut,
			
			JumpZoomLeft,
			JumpZoomRight,
			
			ShrinkGrow,
			Fade,
			
			/// <summary>
			/// These split the outgoing picture into plane tiles that are hidden, moved or shrunk.
			/// </summary>
			TurnOffTiles,
			SplitCols,
			SplitRows,
			FadeOutTRTiles,
			FadeOutBLTiles,
			
    		PageCurlForward,
    		PageCurlBack,
			
        	NumOfTransitionTypes
		}
		
		/////////////////////////
		// Property
        public TransitionType transitionType
        {
            get {return _transitionType;}
            set {_transitionType = value;}
        }

        public float transitionSpeed
        {
            get { return _transitionSpeed; }
            set { _transitionSpeed = value; }
        }

        public bool keepAnimating
        {
            get { return _keepAnimating; }
            set { _keepAnimating = value; }
        }
       
        /// <summary>
        /// Static, so it reports a transition from any instance, and its setter lets other code
        /// clear it.
        /// </summary>
        public static bool isPlayingTransition
        {
            get { return _isPlayingTransition; }
            set { _isPlayingTransition = value; }
        }

        /// <summary>
        /// Must be set before ConfigTransition, which relies on it.
        /// </summary>
        public AUScene Scene
        {
            get {return _scene;}
			set {_scene = value;}
        }
		
		
		/////////////////////////
		// Public method		
		public void ConfigTransition(GameObject preSceneObj, GameObject preCamObj, Texture2D prePageRenderTexture)
		{
			// Does nothing unless both objects exist, so the flag and state only change for a real
			// outgoing scene.
			if(preSceneObj && preCamObj)
			{
				_isPlayingTransition = true;
				
				_previousScene					= preSceneObj.GetComponent<AUScene>();
				_previousCam					= preCamObj.GetComponent<Camera>();
                // Untags the old camera so Camera.main, which looks up the MainCamera tag,
                // resolves to the incoming scene's camera from here on.
                _previousCam.tag                = "Untagged";
				_preSceneTransitionType			= _previousScene.transitionType;
				_preSceneTransitionSpeed		= _previousScene.transitionSpeed;
				_preSceneKeepAnimating			= _previousScene.keepAnimating;
				// CreateTransitionLayer reads _preSceneKeepAnimating, _previousCam and this
				// texture, so they have to be assigned before the call.
				_prePageRenderTexture			= prePageRenderTexture;				
				
				CreateTransitionLayer();
				_transitionLayer = GameObject.Find(TRANSITION_LAYER_NAME).GetComponent<AULayer>();
				// Centred on the main camera by offsetting half its size, at a depth one quarter
				// of the way from near to far. The next layer and the tiles are placed relative to
				// this depth.
				_transitionLayer.transform.parent = Camera.main.transform;
				_transitionLayer.transform.localPosition = new Vector3(-_transitionLayer.size.x/2, -_transitionLayer.size.y/2, Camera.main.near + (Camera.main.far - Camera.main.near)/4);

				// Float division, so speed 0.8 gives 1.25 s and speed 0 gives infinity rather than
				// an exception. Several branches later override these durations.
				_transitionLayerAnim.duration = 1.0f / _preSceneTransitionSpeed;
				_curSceneAnim.duration = 1.0f / _preSceneTransitionSpeed;
				_transitionLayerAnim.AddListener(_scene);
				_curSceneAnim.AddListener(_scene);
				_transitionLayerAnim.easingFunc = AUBasicAnim.EaseInOut;			
				_curSceneAnim.easingFunc = AUBasicAnim.EaseInOut;			

				// The coroutine has to run on a MonoBehaviour, so it runs on _scene. It waits for
				// the end of the frame before capturing the incoming scene.
				_scene.StartCoroutine(ConfigScreenShotTranstionTypes());
			}
		}	
		
		/// <summary>
		/// The only thing that advances the animations, so the owner must call it every frame while
		/// a transition plays.
		/// </summary>
		public void Update()
		{
			_transitionLayerAnim.Update();
			_curSceneAnim.Update();	
		}
		
		public void CreateTransitionLayer()
		{
			// The layer is created here and ConfigTransition looks it up again by name, so the
			// name must stay unique.
			_transitionLayer = AUInstantiator.CreateSpriteLayer();
            _transitionLayer.gameObject.name = TRANSITION_LAYER_NAME;
			_transitionLayer.manualZ = true;

            // Live mode: the old camera renders every frame into a RenderTexture sized to its
            // world size. For example, orthographicSize 384 with aspect 4:3 gives 1024×768, so the
            // outgoing scene keeps moving on the layer.
            if (_preSceneKeepAnimating)
            {
                Vector2 world_size = GetWorldSizeFromCamera(_previousCam);
                RenderTexture rt = new RenderTexture((int)world_size.x, (int)world_size.y, 0, RenderTextureFormat.ARGB32);

                _transitionLayer.GetComponent<AUSprite>().texture = rt;

                _previousCam.targetTexture = rt;
            }
            else
            {
                _transitionLayer.GetComponent<AUSprite>().texture      = _prePageRenderTexture;
            }

            // Changes the shader on the shared material, which affects every renderer that shares
            // that material.
            _transitionLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("ex2D/Alpha Blended");
		}
		
		/// <summary>
		/// Position at parameter t in 0..1. X moves linearly by delta_pos.x. i is the fractional
		/// part of t*jumps, and 4*height*i*(1-i) makes one parabolic hop per 1/jumps of t, peaking
		/// at height when i = 0.5. For example, height 256, jumps 2 and t 0.25 give i 0.5 and a 256
		/// offset. Both the hop and delta_pos.y*t are subtracted from start y.
		/// </summary>
		private Vector2 JumpBy( Vector2 start_pos, Vector2 delta_pos, float height, float jumps, float t ) 
		{
			float i = t*jumps % 1.0f;
			float y = height*4.0f*i * (1.0f - i);
			y += delta_pos.y * t;
			float x = delta_pos.x * t;
			
			return new Vector2( start_pos.x + x, start_pos.y - y );
		}
				
		// Seems there is no a more robust way to take scene screen snapshot in Unity 
		private IEnumerator ConfigScreenShotTranstionTypes()
		{
            // Delay a moment to get proper texture
            yield return new WaitForEndOfFrame();

            // Builds _nextLayer and renders the incoming scene into it. This also saves
            // _scene_layer_orig_position, which every branch below depends on.
            CreateNextSceenShot();

            AULayer sceneLayer = _scene.GetComponent<AULayer>();
            // Parks the live scene layer at FAR_Z_VALUE. Only the Move* branches bring it back to
            // its saved position.
            sceneLayer.transform.position = new Vector3(sceneLayer.transform.position.x, sceneLayer.transform.position.y, FAR_Z_VALUE);

            // CullBack is to prevent seeing the next transition layer from the opposite direction 
            _transitionLayer.GetComponent<MeshRenderer>().material.shader = Shader.Find("AUProjectManager/Alpha Blended CullBack");
            // Reading material rather than sharedMaterial gives each of the two layers its own
            // material instance before the shader is swapped.
            _nextLayer.GetComponent<MeshRenderer>().material.shader = Shader.Find("AUProjectManager/Alpha Blended CullBack");

            // Camera view in world units, used for the slide offsets, jump distance and tile
            // placement.
            Vector2 curCamWorldSize = GetWorldSizeFromCamera(Camera.main);

            // The next layer is parked, because here the live scene layer itself shows the
            // incoming scene. The outgoing layer slides by its full width; for example, a width of
            // 1024 moves it from x to x - 1024.
            if      (_preSceneTransitionType == TransitionType.MoveLeft ||
				     _preSceneTransitionType == TransitionType.BothMoveLeft)
			{
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
                sceneLayer.transform.position = _scene_layer_orig_position;  
                sceneLayer.manualZ = false;	
				
				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue   = _transitionLayer.transform.localPosition + new Vector3(-_transitionLayer.size.x, 0, 0);				

				if(_preSceneTransitionType == TransitionType.BothMoveLeft)
				{	
					// BothMoveLeft starts the scene one camera width to the right of its saved x,
					// with y at 0, and animates it back to the saved position.
					sceneLayer.worldPosition  = new Vector2(curCamWorldSize.x + _scene_layer_orig_position.x, 0.0f);
					
					_curSceneAnim.fromValue   = new Vector3(sceneLayer.worldPosition.x, sceneLayer.worldPosition.y, 0.0f);
					_curSceneAnim.toValue     = _scene_layer_orig_position;
				}

				_transitionLayerAnim.AddTarget((val) => {_transitionLayer.transform.localPosition = val;});	
				_curSceneAnim.AddTarget(       (val) => {sceneLayer.worldPosition = new Vector2(val.x, val.y);});	
			}
            else if (_preSceneTransitionType == TransitionType.MoveRight ||
				     _preSceneTransitionType == TransitionType.BothMoveRight)
			{
                // Mirror of the left case: the outgoing layer slides +width and BothMoveRight
                // brings the scene in from one camera width on the left.
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
                sceneLayer.transform.position = _scene_layer_orig_position;
                sceneLayer.manualZ = false;

				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue   = _transitionLayer.transform.localPosition + new Vector3(_transitionLayer.size.x, 0, 0);				

				if(_preSceneTransitionType == TransitionType.BothMoveRight)
				{	
					sceneLayer.worldPosition  = new Vector2(-curCamWorldSize.x + _scene_layer_orig_position.x, 0.0f);


					
					_curSceneAnim.fromValue   = new Vector3(sceneLayer.worldPosition.x, sceneLayer.worldPosition.y, 0.0f);
					_curSceneAnim.toValue     = _scene_layer_orig_position;
				}

				_transitionLayerAnim.AddTarget((val) => {_transitionLayer.transform.localPosition = val;});	
				_curSceneAnim.AddTarget(       (val) => {sceneLayer.worldPosition = new Vector2(val.x, val.y);});		
			}
            else if (_preSceneTransitionType == TransitionType.MoveUp ||
				     _preSceneTransitionType == TransitionType.BothMoveUp)
			{
                // Vertical version: the outgoing layer slides up by its height and BothMoveUp
                // brings the scene in from one camera height below.
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
                sceneLayer.transform.position = _scene_layer_orig_position;
                sceneLayer.manualZ = false;

				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue   = _transitionLayer.transform.localPosition + new Vector3(0, _transitionLayer.size.y, 0);				

				if(_preSceneTransitionType == TransitionType.BothMoveUp)
				{	
					sceneLayer.worldPosition  = new Vector2(0.0f, -curCamWorldSize.y + _scene_layer_orig_position.y);
					
					_curSceneAnim.fromValue   = new Vector3(sceneLayer.worldPosition.x, sceneLayer.worldPosition.y, 0.0f);
					_curSceneAnim.toValue     = _scene_layer_orig_position;
				}

				_transitionLayerAnim.AddTarget((val) => {_transitionLayer.transform.localPosition = val;});	
				_curSceneAnim.AddTarget(       (val) => {sceneLayer.worldPosition = new Vector2(val.x, val.y);});	
			}
            else if (_preSceneTransitionType == TransitionType.MoveDown ||
				     _preSceneTransitionType == TransitionType.BothMoveDown)
			{
                // The outgoing layer slides down by its height and BothMoveDown brings the scene
                // in from one camera height above.
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, FAR_Z_VALUE);
                sceneLayer.transform.position = _scene_layer_orig_position;
                sceneLayer.manualZ = false;

				_transitionLayerAnim.fromValue = _transitionLayer.transform.localPosition;
				_transitionLayerAnim.toValue   = _transitionLayer.transform.localPosition + new Vector3(0, -_transitionLayer.size.y, 0);				

				if(_preSceneTransitionType == TransitionType.BothMoveDown)
				{	
					sceneLayer.worldPosition  = new Vector2(0.0f, curCamWorldSize.y + _scene_layer_orig_position.y);
					
					_curSceneAnim.fromValue   = new Vector3(sceneLayer.worldPosition.x, sceneLayer.worldPosition.y, 0.0f);
					_curSceneAnim.toValue     = _scene_layer_orig_position;
				}

				_transitionLayerAnim.AddTarget((val) => {_transitionLayer.transform.localPosition = val;});	
				_curSceneAnim.AddTarget(       (val) => {sceneLayer.worldPosition = new Vector2(val.x, val.y);});	
			}
			else if (_preSceneTransitionType == TransitionType.LeftOver     ||
					 _preSceneTransitionType == TransitionType.RightOver    ||
				     _preSceneTransitionType == TransitionType.UpOver       ||
				     _preSceneTransitionType == TransitionType.DownOver)
			{
                // Rotating about x or y needs depth, so the main camera switches to perspective
                // with fixed clip planes. RestoreScene switches it back to orthographic with far
                // 1000.
                Camera.main.orthographic = false;
                Camera.main.fieldOfView = 21.63f;
                Camera.main.farClipPlane = 4000.0f;
                Camera.main.nearClipPlane = 0.1f;

				// Both layers are centred and put at the midpoint depth, so they turn about the
				// same point.
				_transitionLayer.anchor = AULayer.Anchor.Center;					
                _transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near)/2);
                _nextLayer.manualZ = true;
                _nextLayer.anchor = AULayer.Anchor.Center;			
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near)/2);

				_transitionLayerAnim.AddTarget((val) => {_transitionLayer.transform.eulerAngles = val;});	
				_curSceneAnim.AddTarget(       (val) => {_nextLayer.transform.eulerAngles = val;});	

				// Both turns run together with no delay. The outgoing layer turns 0→180 and the
				// incoming one 180→360, and the CullBack shader hides whichever face points away,
				// so one page appears to flip into the other.
				if      (_preSceneTransitionType == TransitionType.UpOver)
				{	
					_transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
					_transitionLayerAnim.toValue   = new Vector3(180, 0, 0);				
					
					_curSceneAnim.fromValue        = new Vector3(180, 0, 0);
					_curSceneAnim.toValue          = new Vector3(360, 0, 0);
				}
				else if (_preSceneTransitionType == TransitionType.DownOver)
				{	
					// Same flip about x in the opposite direction.
					_transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
					_transitionLayerAnim.toValue   = new Vector3(-180, 0, 0);				
					
					_curSceneAnim.fromValue        = new Vector3(-180, 0, 0);
					_curSceneAnim.toValue          = new Vector3(-360, 0, 0);
				}
				else if (_preSceneTransitionType == TransitionType.LeftOver)
				{	
					// Flip about y, for a horizontal page turn.
					_transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
					_transitionLayerAnim.toValue   = new Vector3(0, 180, 0);				
					
					_curSceneAnim.fromValue        = new Vector3(0, 180, 0);
					_curSceneAnim.toValue          = new Vector3(0, 360, 0);
				}
				else if (_preSceneTransitionType == TransitionType.RightOver)
				{	
					_transitionLayerAnim.fromValue = new Vector3(0, 0, 0);
					_transitionLayerAnim.toValue   = new Vector3(0, -180, 0);				
					
					_curSceneAnim.fromValue        = new Vector3(0, -180, 0);
					_curSceneAnim.toValue          = new Vector3(0, -360, 0);
				}
			}
			else if (_preSceneTransitionType == TransitionType.ZoomInOut)
			{ 	
				// The outgoing layer sits 100 below and the incoming one 100 above the midpoint
				// depth. Each value packs scale in x,y and world z in z.
				_transitionLayer.anchor = AULayer.Anchor.Center;					
				_nextLayer.anchor       = AULayer.Anchor.Center;			
				
                _transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near)/2-100);
				_nextLayer.manualZ = true;
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near)/2+100);

				_transitionLayerAnim.AddTarget((val) => {_transitionLayer.transform.localScale = new Vector3(val.x, val.y, 1); 
														 _transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, val.z);});	
				_curSceneAnim.AddTarget (      (val) => {_nextLayer.transform.localScale = new Vector3(val.x, val.y, 1); 
														 _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, val.z);});	
				
				// The outgoing layer shrinks 1→0 while moving to the incoming depth, and the
				// incoming layer grows 0→1 while moving to the outgoing depth.
				_transitionLayerAnim.fromValue = new Vector3(1.0f, 1.0f, _transitionLayer.transform.position.z); 
				_transitionLayerAnim.toValue   = new Vector3(0.0f, 0.0f, _nextLayer.transform.position.z);
				
				_curSceneAnim.fromValue        = new Vector3(0.0f, 0.0f, _nextLayer.transform.position.z); 
				_curSceneAnim.toValue          = new Vector3(1.0f, 1.0f, _transitionLayer.transform.position.z);

				// Each half takes 0.5/speed and the incoming half waits for the outgoing one. At
				// speed 0.8 that is 0.625 s + 0.625 s = 1.25 s, the same total as the other
				// effects.
				_transitionLayerAnim.duration  = 0.5f / _preSceneTransitionSpeed;
				_curSceneAnim.duration         = _transitionLayerAnim.duration;
				_curSceneAnim.delay 	       = _transitionLayerAnim.duration;
			}
			else if (_preSceneTransitionType == TransitionType.RotoZoomCInCOut  ||
					 _preSceneTransitionType == TransitionType.RotoZoomCInCCOut ||
					 _preSceneTransitionType == TransitionType.RotoZoomCCInCOut ||
					 _preSceneTransitionType == TransitionType.RotoZoomCCInCCOut)
			{ 	
				// C maps to -720 and CC to +720, two full spins. For example, RotoZoomCInCCOut
				// spins in by -720 and out by +720.
				float out_rotation_angle = (_preSceneTransitionType == TransitionType.RotoZoomCInCOut ||
					                        _preSceneTransitionType == TransitionType.RotoZoomCCInCOut)? -720 : 720;
				float in_rotation_angle  = (_preSceneTransitionType == TransitionType.RotoZoomCInCOut ||
					                        _preSceneTransitionType == TransitionType.RotoZoomCInCCOut)? -720 : 720;
				
				_transitionLayer.anchor = AULayer.Anchor.Center;					
				_nextLayer.anchor       = AULayer.Anchor.Center;			

				// x,y hold scale and z holds the spin about the view axis, so each layer shrinks
				// or grows while spinning.
				_transitionLayerAnim.AddTarget((val) => {_transitionLayer.transform.localScale = new Vector3(val.x, val.y, 1);
														 _transitionLayer.transform.localEulerAngles = new Vector3(0, 0, val.z);});	
				_curSceneAnim.AddTarget (      (val) => {_nextLayer.transform.localScale = new Vector3(val.x, val.y, 1);
														 _nextLayer.transform.localEulerAngles = new Vector3(0, 0, val.z);});
				
				_transitionLayerAnim.fromValue = new Vector3(1.0f, 1.0f, 0.0f); 
				_transitionLayerAnim.toValue   = new Vector3(0.0f, 0.0f, out_rotation_angle);
				
				_curSceneAnim.fromValue        = new Vector3(0.0f, 0.0f,  0.0f); 
				_curSceneAnim.toValue          = new Vector3(1.0f, 1.0f,  in_rotation_angle);

				_transitionLayerAnim.duration  = 0.5f / _preSceneTransitionSpeed;
				_curSceneAnim.duration         = _transitionLayerAnim.duration;
				_curSceneAnim.delay 	       = _transitionLayerAnim.duration;
			}
			else if (_preSceneTransitionType == TransitionType.JumpZoomLeft ||
					 _preSceneTransitionType == TransitionType.JumpZoomRight)
			{
				_transitionLayer.anchor = AULayer.Anchor.Center;	
				_nextLayer.manualZ = true;				
				_nextLayer.anchor = AULayer.Anchor.Center;		
				
				// delta is one camera width, positive for JumpZoomLeft. Both layers move by
				// -delta: the outgoing one away from its start, the incoming one from delta
				// off-screen into place.
				Vector2 start_pos		= new Vector2(_transitionLayer.worldPosition.x, _transitionLayer.worldPosition.y);
				float   delta 			= (_preSceneTransitionType == TransitionType.JumpZoomLeft)? curCamWorldSize.x: -curCamWorldSize.x;
				Vector2 next_start_pos	= new Vector2(_nextLayer.worldPosition.x+delta, _nextLayer.worldPosition.y);

                _transitionLayerAnim.AddTarget((val) => 
				{
					// val.x is the JumpBy parameter and val.y the scale. Each layer makes 2 hops
					// of a quarter camera width. For example, a width of 1024 gives hops of 256.
					Vector2 pos = JumpBy(start_pos, new Vector2(-delta,0), curCamWorldSize.x/4, 2, val.x);
					_transitionLayer.worldPosition = new Vector3(pos.x, pos.y, 0);	

					_transitionLayer.transform.localScale = new Vector3(val.y, val.y, 1);
				});		
				
				_curSceneAnim.AddTarget(       (val) => 
				{
					Vector2 pos = JumpBy(next_start_pos, new Vector2(-delta,0), curCamWorldSize.x/4, 2, val.x);
					_nextLayer.worldPosition = new Vector3(pos.x, pos.y, 0);	
					
					_nextLayer.transform.localScale = new Vector3(val.y, val.y, 1);
				});	
				
				// The outgoing layer shrinks 1→0.5 and the incoming layer grows 0.5→1. The
				// incoming layer starts half-way through the outgoing one, so they overlap in the
				// middle.
				_transitionLayerAnim.fromValue = new Vector3(0.0f, 1.0f, 0.0f); 
				_transitionLayerAnim.toValue   = new Vector3(1.0f, 0.5f, 0.0f);
				
				_curSceneAnim.fromValue        = new Vector3(0.0f, 0.5f, 0.0f); 
				_curSceneAnim.toValue          = new Vector3(1.0f, 1.0f, 0.0f);
				
				_transitionLayerAnim.duration  = 1.0f  / _preSceneTransitionSpeed;
				_curSceneAnim.duration         = _transitionLayerAnim.duration;
				_curSceneAnim.delay 	       = _transitionLayerAnim.duration * 0.5f;
			}
			else if (_preSceneTransitionType == TransitionType.ShrinkGrow)
			{ 	
				_transitionLayer.anchor = AULayer.Anchor.Center;	
				_nextLayer.manualZ = true;				
				_nextLayer.anchor       = AULayer.Anchor.Center;	


                // Here the outgoing layer is 100 above and the incoming one 100 below the midpoint
                // depth.
                _transitionLayer.transform.position = new Vector3(_transitionLayer.transform.position.x, _transitionLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 + 100);
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2 - 100);
				
				// out_anchor.x is size/6 and in_anchor.x is -size/6; for example, a width of 1024
				// gives ±170.67.
				Vector2 out_anchor = new Vector2(_transitionLayer.size.x * 2.0f/3.0f - _transitionLayer.size.x/2, 0);
				Vector2 in_anchor  = new Vector2(_nextLayer.size.x       * 1.0f/3.0f - _nextLayer.size.x/2,       0);
				
				// val.x is the uniform scale and val.y the local x. Setting local position
				// replaces the centring offset with x = val.y and y = 0.
				_transitionLayerAnim.AddTarget((val) => {_transitionLayer.transform.localScale    = new Vector3(val.x, val.x, 1); 
														 _transitionLayer.transform.localPosition = new Vector3(val.y, 0,     _transitionLayer.transform.localPosition.z);});	
				_curSceneAnim.AddTarget (      (val) => {_nextLayer.transform.localScale          = new Vector3(val.x, val.x, 1); 
														 _nextLayer.transform.localPosition       = new Vector3(val.y, 0,     _nextLayer.transform.localPosition.z);});	
				
				// Run together: the outgoing layer shrinks to nothing while drifting to +size/6,
				// and the incoming one grows from -size/6 to full size at 0.
				_transitionLayerAnim.fromValue = new Vector3(1, 0       , 0); 
				_transitionLayerAnim.toValue   = new Vector3(0, out_anchor.x, 0);
				
				_curSceneAnim.fromValue        = new Vector3(0,  in_anchor.x, 0); 
				_curSceneAnim.toValue          = new Vector3(1, 0,            0);
			}
			else if (_preSceneTransitionType == TransitionType.Fade)
			{
				_transitionLayer.anchor = AULayer.Anchor.Center;	
				_nextLayer.manualZ = true;				
				_nextLayer.anchor       = AULayer.Anchor.Center;	

				// Plain crossfade: both opacities change at the same time over the full duration.
				_transitionLayerAnim.AddTarget((val) => {_transitionLayer.opacity = val.x;});	
				_curSceneAnim.AddTarget (      (val) => {_nextLayer.opacity       = val.x;});	
				
				_transitionLayerAnim.fromValue = new Vector3(1.0f, 0, 0); 
				_transitionLayerAnim.toValue   = new Vector3(0.0f, 0, 0);
				
				_curSceneAnim.fromValue        = new Vector3(0.0f, 0, 0); 
				_curSceneAnim.toValue          = new Vector3(1.0f, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.TurnOffTiles)
			{ 
				Vector2 tile_dim = new Vector2(64,64);
				// Grid of 64-unit tiles. For example, a 1024×768 layer gives 16×12 = 192 tiles,
				// and the counts are truncated to whole tiles in CreateTiles.
				CreateTiles(new Vector2(_transitionLayer.size.x/tile_dim.x, _transitionLayer.size.y/tile_dim.y), tile_dim, _prePageRenderTexture);			

				// Hides the whole outgoing layer, because the tiles now show its picture.
				_transitionLayer.opacity = 0;

                _nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;	
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);
				
				// num is the truncated fraction of tiles to hide. With 192 tiles and val.x 0.5,
				// the first 96 entries of the shuffled order are turned off. Tiles are never
				// turned back on.
				_transitionLayerAnim.AddTarget((val) => {
					int num = (int)(val.x*_tilesCount);
					for(int i=0; i<_tilesCount; i++)
					{
						int index = _tilesOrder[i];
						if(i<num) _tiles[index].opacity = 0;
					}
				});	
				
				_transitionLayerAnim.fromValue = new Vector3(0.0f, 0, 0); 
				_transitionLayerAnim.toValue   = new Vector3(1.0f, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.SplitCols)
			{ 
				// Seven full-height columns. Because h is 1, _tiles[i] is column i.
				Vector2 grid_size = new Vector2(7,1);
				CreateTiles(grid_size, new Vector2(_transitionLayer.size.x/grid_size.x, _transitionLayer.size.y/grid_size.y), _prePageRenderTexture);			

				_transitionLayer.opacity = 0;

                _nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;	
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

				float init_pos_y = _transitionLayer.transform.localPosition.y;	
				
				// Even columns move by -1 and odd ones by +1 times layer height × val.x. For
				// example, a height of 768 at val.x 0.5 puts column 0 at init-384 and column 1 at
				// init+384.
				_transitionLayerAnim.AddTarget((val) => {
					for(int i=0; i<grid_size.x; i++)
					{
						float dir = 1;
						if(i%2==0) dir = -1;

						_tiles[i].transform.localPosition = new Vector3(_tiles[i].transform.localPosition.x, init_pos_y + dir*_transitionLayer.size.y*val.x, _tiles[i].transform.localPosition.z);
					}
				});	
				
				_transitionLayerAnim.fromValue = new Vector3(0.0f, 0, 0); 
				_transitionLayerAnim.toValue   = new Vector3(1.0f, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.SplitRows)
			{ 
				// Seven full-width rows that slide alternately left and right by the layer width.
				Vector2 grid_size = new Vector2(1,7);
				CreateTiles(grid_size, new Vector2(_transitionLayer.size.x/grid_size.x, _transitionLayer.size.y/grid_size.y), _prePageRenderTexture);			

				_transitionLayer.opacity = 0;

                _nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;	
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

				float init_pos_x = _transitionLayer.transform.localPosition.x;	
				
				_transitionLayerAnim.AddTarget((val) => {
					for(int i=0; i<grid_size.y; i++)
					{
						float dir = 1;
						if(i%2==0) dir = -1;

						_tiles[i].transform.localPosition = new Vector3(init_pos_x + dir*_transitionLayer.size.x*val.x, _tiles[i].transform.localPosition.y, _tiles[i].transform.localPosition.z);
					}
				});	
				
				_transitionLayerAnim.fromValue = new Vector3(0.0f, 0, 0); 
				_transitionLayerAnim.toValue   = new Vector3(1.0f, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.FadeOutTRTiles ||
					 _preSceneTransitionType == TransitionType.FadeOutBLTiles)
			{ 
				Vector2 tile_dim  = new Vector2(64,64);
				// w and h are the truncated grid counts, the same values CreateTiles uses.
				Vector2 grid_size = new Vector2(_transitionLayer.size.x/tile_dim.x, _transitionLayer.size.y/tile_dim.y);
				int		w         = (int)grid_size.x;
				int		h         = (int)grid_size.y;

				CreateTiles(grid_size, tile_dim, _prePageRenderTexture);

				_transitionLayer.opacity = 0;

                _nextLayer.manualZ = true;
				_nextLayer.anchor = AULayer.Anchor.Center;	
                _nextLayer.transform.position = new Vector3(_nextLayer.transform.position.x, _nextLayer.transform.position.y, Camera.main.near + (Camera.main.far - Camera.main.near) / 2);

				_transitionLayerAnim.AddTarget((val) => 
				{
					for(int i=0; i<w; i++)
						for(int j=0; j<h; j++)
						{
							int index = j*w+i;
							
							float scale = 1.0f;
							Vector2 wh;
							if(_preSceneTransitionType == TransitionType.FadeOutTRTiles)
							{
								// The front grows with val. scale is ((i+j)/front)^6, so tiles
								// behind the front shrink sharply while those on or past it stay
								// full size. The i+j = 0 tile reaches scale 0 as soon as val is
								// above 0. The sum check stops a division by zero at val 0.
								wh = new Vector2(grid_size.x*val.x , grid_size.y*val.x );
								if(wh.x+wh.y==0) scale = 1;
								else 			 scale = Mathf.Pow((i+j)/(wh.x+wh.y), 6);
							}
							else if(_preSceneTransitionType == TransitionType.FadeOutBLTiles)
							{
								// Reverse sweep: the front shrinks from the full grid to 0 and
								// scale is (front/(i+j))^6. Tiles with large i+j shrink first, and
								// the i+j = 0 tile is held at 1 to avoid dividing by zero.
								wh = new Vector2(grid_size.x*(1-val.x) , grid_size.y*(1-val.x) );
								if(i+j==0) scale = 1;
								else 	   scale = Mathf.Pow((wh.x+wh.y)/(i+j), 6);
							}
							

							// An exact 0 hides the tile instead of building a zero-size plane.
							if(scale == 0)
							{	
								_tiles[index].opacity = 0;
							}
							else if(scale < 1)
							{
								// Shrinks the plane to scale × 64 and narrows its UVs to the
								// matching centred part of its cell. For example, scale 0.5 gives
								// a 32-unit plane offset 16 into the cell, so it shrinks toward
								// the cell centre.
								AUPlane plane		 = _tiles[index].GetComponent<AUPlane>();	
								plane.Size			 = tile_dim * scale;
								plane.UpdateUVs((i*tile_dim.x + tile_dim.x*(1-scale)/2)/_transitionLayer.size.x, 
									            (j*tile_dim.y + tile_dim.y*(1-scale)/2)/_transitionLayer.size.y, 
									            (i*tile_dim.x + tile_dim.x*(1+scale)/2)/_transitionLayer.size.x, 
									            (j*tile_dim.y + tile_dim.y*(1+scale)/2)/_transitionLayer.size.y, false);

								// Depth is 10 less than the transition layer's quarter depth, the
								// same as in CreateTiles.
								_tiles[index].transform.localPosition = new Vector3(i*tile_dim.x - curCamWorldSize.x/2 + tile_dim.x*(1-scale)/2, 
									                                                j*tile_dim.y - curCamWorldSize.y/2 + tile_dim.y*(1-scale)/2, 
									                                                Camera.main.near + (Camera.main.far - Camera.main.near)/4 - 10);
								_tiles[index].opacity = 1;
							}
							else if(scale >= 1)
							{
								// Resets the tile to its full cell size and UVs, so tiles ahead of
								// the front are drawn whole.
								AUPlane plane = _tiles[index].GetComponent<AUPlane>();
								plane.Size	  = tile_dim;
								plane.UpdateUVs((i*tile_dim.x)/_transitionLayer.size.x, 
									            (j*tile_dim.y)/_transitionLayer.size.y, 
									            ((i+1)*tile_dim.x)/_transitionLayer.size.x, 
									            ((j+1)*tile_dim.y)/_transitionLayer.size.y, false);

								_tiles[index].transform.localPosition = new Vector3(i*tile_dim.x - curCamWorldSize.x/2, 
									                                                j*tile_dim.y - curCamWorldSize.y/2, 
									                                                Camera.main.near + (Camera.main.far - Camera.main.near)/4 - 10);
								_tiles[index].opacity = 1;
							}
						}
				});	
				
				_transitionLayerAnim.fromValue = new Vector3(0.0f, 0, 0); 
				_transitionLayerAnim.toValue   = new Vector3(1.0f, 0, 0);
			}
			else if (_preSceneTransitionType == TransitionType.PageCurlForward)
			{
				// Both layers are hidden and the PageCurl component on the object named Scene
				// draws the turn, using the two layers' textures.
				_transitionLayer.gameObject.SetActive(false);
				_nextLayer.gameObject.SetActive(false);
				
				GameObject.Find("Scene").AddComponent(typeof(PageCurl));
				PageCurl pagecurl_obj = GameObject.Find("Scene").GetComponent<PageCurl>();
			
				// Nothing targets _transitionLayerAnim here, so its 3 s run only acts as a timer.
				// It keeps StopTransition from cleaning up before 3 s have passed, which covers
				// the 2.75 s curl.
				_transitionLayerAnim.duration = 3.0f;
				pagecurl_obj.duration = 2.75f;

				pagecurl_obj.Initialize();
		
				pagecurl_obj.setForward(_transitionLayer.GetComponent<AUSprite>().texture,
    									_nextLayer.GetComponent<AUSprite>().texture	);

				pagecurl_obj.setPageFlipHalfCallback(_pageCurlFlipHalfCallback);
			}
			else if (_preSceneTransitionType == TransitionType.PageCurlBack)
			{
				// Same setup as the forward curl, but setBack turns the page in the other
				// direction.
				_transitionLayer.gameObject.SetActive(false);
				_nextLayer.gameObject.SetActive(false);
				
				GameObject.Find("Scene").AddComponent(typeof(PageCurl));
				PageCurl pagecurl_obj = GameObject.Find("Scene").GetComponent<PageCurl>();
				
				_transitionLayerAnim.duration = 3.0f;
				pagecurl_obj.duration = 2.75f;
				
				pagecurl_obj.Initialize();
				
				pagecurl_obj.setBack(_transitionLayer.GetComponent<AUSprite>().texture,
									 _nextLayer.GetComponent<AUSprite>().texture	);

				pagecurl_obj.setPageFlipHalfCallback(_pageCurlFlipHalfCallback);
			}
			
			// With a still screenshot, the old camera and scene are no longer needed. In live mode
			// they keep rendering into the layer until StopTransition.
			if(!_preSceneKeepAnimating)
			{
				UnityEngine.Object.Destroy(_previousCam.gameObject);
				UnityEngine.Object.Destroy(_previousScene.gameObject);
			}
			
            // Delay a moment to get proper texture
            yield return new WaitForEndOfFrame();

            // Waiting one more end of frame lets the frame with the new layers render. Only then
            // is the scene told it is ready and are both animations started.
            _scene.ReadForTransition();

			_transitionLayerAnim.Play(true);
            _curSceneAnim.Play(true);
		}

        /// <summary>
        /// Creates only the layer; CreateNextSceenShot gives it its texture and position.
        /// </summary>
        private void CreateNextLayer()
        {
            _nextLayer = AUInstantiator.CreateSpriteLayer();
            _nextLayer.gameObject.name = NEXT_TRANSITION_LAYER_NAME;
            _nextLayer.manualZ = true;
        }

		/// <summary>
		/// The target texture is sized from the main camera's world size. An existing one is
		/// released and destroyed before it is replaced.
		/// </summary>
		private void CreateNextSceenShot()
		{
            CreateNextLayer();

            Vector2 cam_size = GetWorldSizeFromCamera(Camera.main);

            if (_nextPageRenderTexture)
            {
                _nextPageRenderTexture.Release();
                GameObject.DestroyImmediate(_nextPageRenderTexture);
            }

			_nextPageRenderTexture = new RenderTexture((int)cam_size.x, (int)cam_size.y, 0, RenderTextureFormat.ARGB32);

            _nextLayer.GetComponent<AUSprite>().texture = _nextPageRenderTexture;
            _nextLayer.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("ex2D/Alpha Blended");

            // The transition layer is hidden so it does not appear in the capture of the incoming
            // scene.
            _transitionLayer.gameObject.SetActive(false);

            AULayer scene_layer = _scene.GetComponent<AULayer>();

            // shrink current scene to make the test texture
            GameObject camGameObject    = new GameObject();
            Camera     captureCamera    = camGameObject.AddComponent<Camera>();
            captureCamera.name          = "Next_Layer_Temporary_Camera";

            // Saved before the layer is moved; every later restore goes back to this position.
            _scene_layer_orig_position  = scene_layer.transform.position;
			
			scene_layer.manualZ       = true;
            // Moves the scene layer to z -9900 with manual z so the capture camera can frame it.
            scene_layer.transform.position = new Vector3(_scene_layer_orig_position.x, _scene_layer_orig_position.y, -9900);

            Debug.Log("_scene_layer_orig_position:" + _scene_layer_orig_position.ToString());

			// Render used captured scene
            if (!_keepAnimating)
            {
                // Still mode: a disabled orthographic camera matching the main camera's size and
                // aspect renders exactly once through Render() and is then destroyed.
                captureCamera.clearFlags            = CameraClearFlags.SolidColor;
                captureCamera.backgroundColor       = new Color(0,0,0,1);

                captureCamera.transform.position    = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, FAR_Z_VALUE);
                captureCamera.targetTexture         = _nextPageRenderTexture;
                captureCamera.orthographic          = true;
                captureCamera.orthographicSize      = Camera.main.orthographicSize;
                captureCamera.aspect                = Camera.main.aspect; 
                captureCamera.near                  = 0.1f; 
                captureCamera.far                   = 1000.0f; 
                captureCamera.enabled               = false;

                captureCamera.Render();

                GameObject.Destroy(camGameObject);
            }
            else
            {
                // Live mode: the camera copies the main camera and stays active, rendering into
                // the texture every frame. StopTransition finds it by its name to destroy it.
                captureCamera.CopyFrom(Camera.main);
                captureCamera.targetTexture         = _nextPageRenderTexture;
                captureCamera.transform.position    = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, -11000.0f);
            }

			// Restore current scene
			_scene.transform.position 	= _scene_layer_orig_position;
			// Hands z control back to the scene layer after the capture.
			scene_layer.manualZ       = false;

            _transitionLayer.gameObject.SetActive(true);
			
			// put _nextLayer in a  position just like *scene layer* of the live scene is
            _nextLayer.transform.parent     = Camera.main.transform;
            // Placed like the transition layer but one z unit further along, so the two layers
            // never share a plane.
            _nextLayer.transform.localPosition = new Vector3(-_nextLayer.size.x / 2, -_nextLayer.size.y / 2, Camera.main.near + (Camera.main.far - Camera.main.near) / 4 + 1);
		}

        /// <summary>
        /// Captures what a camera sees into a new Texture2D the caller owns. A disabled one-off
        /// orthographic camera copies the camera's position, size and aspect and renders once into
        /// a temporary RenderTexture. For example, orthographicSize 384 with aspect 4:3 gives
        /// 1024×768. The pixels are then read back with ReadPixels. The RGB24 result has no alpha.
        /// When it is passed to ConfigTransition, StopTransition destroys it.
        /// </summary>
        public Texture2D CreatePrevSceenShot(GameObject preCamObj)
        {
            // In case there is transition starting from a existing scene,
            // we can shrink that scene for preparing a render texture of that scene !!!

            // Render scene
            Camera preCam               = preCamObj.GetComponent<Camera>();
            Vector2 world_size          = GetWorldSizeFromCamera(preCam);			
			Debug.Log("CreatePrevSceenShot: " + world_size.ToString());
			
			RenderTexture rt            = new RenderTexture((int)world_size.x, (int)world_size.y, 0, RenderTextureFormat.ARGB32);
            GameObject    camGameObject = new GameObject();
            Camera        tempCam       = camGameObject.AddComponent<Camera>();
            tempCam.name           = "Temporary Camera";
            tempCam.clearFlags     = CameraClearFlags.SolidColor;
            tempCam.backgroundColor = new Color(0, 0, 0, 1);
            tempCam.transform.position = preCam.transform.position;
            tempCam.targetTexture  = rt;
            tempCam.orthographic   = true;
            tempCam.orthographicSize = preCam.orthographicSize;
            tempCam.aspect         = preCam.aspect;
            tempCam.near           = 0.1f;
            tempCam.far            = 1000.0f;
            // Clears the TransparentFX bit so objects on that layer are left out of the
            // screenshot.
            tempCam.cullingMask   &= ~(1 << LayerMask.NameToLayer("TransparentFX"));
            tempCam.enabled        = false;

            tempCam.Render();

            GameObject.DestroyImmediate(camGameObject);
			
            // ReadPixels reads from RenderTexture.active, so rt is made active for the copy and
            // the previous active texture is put back.
            RenderTexture currentRT  = RenderTexture.active;
            RenderTexture.active     = rt;
            Texture2D     cam_shot   = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
            cam_shot.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            cam_shot.Apply();
            RenderTexture.active = currentRT;

            // The temporary RenderTexture is released and destroyed once its pixels are copied;
            // only the Texture2D is returned.
            rt.Release();
            UnityEngine.GameObject.Destroy(rt);

            return cam_shot;
        }
		
		/// <summary>
		/// Fills _tiles with w×h plane layers that each show one cell of tex, then shuffles
		/// _tilesOrder. It sets _tilesCount, which the tile effects read.
		/// </summary>
		private void CreateTiles(Vector2 grid_size, Vector2 tile_dim, Texture tex)
		{
			// Casting truncates. For example, 1000/64 = 15.6 becomes 15 tiles.
			int	w = (int)grid_size.x;
			int h = (int)grid_size.y;
			
			_tilesCount = w*h;
			_tilesOrder = new int[_tilesCount];
			
            Vector2  cam_size = GetWorldSizeFromCamera(Camera.main);

			for(int i=0; i<w; i++)
				for(int j=0; j<h; j++)
				{
					AULayer 	tile  = AUInstantiator.CreatePlaneLayer();
					AUPlane		plane = tile.GetComponent<AUPlane>();
							
					plane.Size		= tile_dim;
					plane.texture	= tex;
				
					plane.transform.parent = Camera.main.transform;
					// UVs are the cell's share of the layer size. For example, with 64-unit tiles
					// on a 1024-wide layer, i = 2 maps to u 0.125–0.1875.
					plane.UpdateUVs((i*tile_dim.x)/_transitionLayer.size.x, (j*tile_dim.y)/_transitionLayer.size.y, (i+1)*tile_dim.x/_transitionLayer.size.x, (j+1)*tile_dim.y/_transitionLayer.size.y, false);
					tile.manualZ = true;
					// Relative to the main camera, starting at the bottom-left of its view, 10
					// units short of the transition layer's quarter depth.
					tile.transform.localPosition = new Vector3(i*tile_dim.x - cam_size.x/2, 
						                                       j*tile_dim.y - cam_size.y/2, Camera.main.near + (Camera.main.far - Camera.main.near)/4 - 10);
					_tiles.Add(tile);
				}
			
			// Build _tilesOrder for sequence_random
			for(int i=0; i<_tilesCount; i++)
			{
				_tilesOrder[i] = i;
			}

            // Fisher–Yates shuffle. Random.Range with int arguments excludes the maximum, so i + 1
            // lets an element stay in place and every order is equally likely.
            for (int i = _tilesCount - 1; i >= 0; i--)
            {
				int randomendIndex 	    = UnityEngine.Random.Range(0, i + 1);
				int orderTmp		    = _tilesOrder[i];
				_tilesOrder[i]   		= _tilesOrder[randomendIndex];
				_tilesOrder[randomendIndex]   		= orderTmp;
              }
		}
		
		/// <summary>
		/// Puts the scene layer back and resets the camera to orthographic with far 1000 after
		/// every effect, not only the perspective ones. It also removes the PageCurl component
		/// added by the curl effects.
		/// </summary>
		private void RestoreScene()
		{	
			AULayer scene_layer			= _scene.GetComponent<AULayer>();
			scene_layer.transform.position 	= _scene_layer_orig_position;

			scene_layer.manualZ		 	= false;

            Camera.main.orthographic = true;
            Camera.main.farClipPlane = 1000.0f;

			if(_preSceneTransitionType == TransitionType.PageCurlForward ||
			   _preSceneTransitionType == TransitionType.PageCurlBack)
			{
				UnityEngine.Object.Destroy(GameObject.Find("Scene").GetComponent<PageCurl>());
			}
		}
		
		public void StopTransition()
		{
			// Does nothing while either animation is still playing, so it can be called every
			// frame.
			if(!_transitionLayerAnim.isPlaying && !_curSceneAnim.isPlaying)
			{
				// In live mode the old scene and camera have been kept alive until now.
				if(_preSceneKeepAnimating) UnityEngine.Object.Destroy(_previousScene.gameObject);
				if(_preSceneKeepAnimating) UnityEngine.Object.Destroy(_previousCam.gameObject);

				UnityEngine.Object.Destroy(_transitionLayer.gameObject);

				// Object.Destroy takes effect at the end of the frame, so the renderer can still
				// be read here. Materials and textures are separate objects and need their own
				// Destroy calls.
				Material mat = _transitionLayer.GetComponent<MeshRenderer>().sharedMaterial;
				Texture  tex = mat.mainTexture;
				
				UnityEngine.Object.Destroy(mat);
				UnityEngine.Object.Destroy(tex);
				
				if(_prePageRenderTexture) UnityEngine.Object.Destroy(_prePageRenderTexture);
				
				if(_nextPageRenderTexture) 
				{
					_nextPageRenderTexture.Release();
					UnityEngine.Object.Destroy(_nextPageRenderTexture);
				}
				
				UnityEngine.Object.Destroy(GameObject.Find("Next_Layer_Temporary_Camera"));
				
				// Each tile's material and texture are destroyed along with the tile, and the list
				// is emptied so the next CreateTiles starts fresh.
				foreach(AULayer tile in _tiles)
				{
					UnityEngine.Object.Destroy(tile.gameObject);
				
					Material tilemat = tile.GetComponent<MeshRenderer>().sharedMaterial;
					Texture  tiletex = tilemat.mainTexture;
				
					UnityEngine.Object.Destroy(tilemat);
					UnityEngine.Object.Destroy(tiletex);
				}
				_tiles.Clear();
				
				UnityEngine.Object.Destroy(_nextLayer.gameObject);
				
				Material nextLayerMat = _nextLayer.GetComponent<MeshRenderer>().sharedMaterial;
				Texture  nextLayerTex = nextLayerMat.mainTexture;
				
				UnityEngine.Object.Destroy(nextLayerMat);
				UnityEngine.Object.Destroy(nextLayerTex);
				
				RestoreScene();
				
				// The flag is cleared before the scene is notified.
				_isPlayingTransition = false;

				_scene.StopTransition();
			}
		}

        /// <summary>
        /// World size of the view: height is 2 × orthographicSize and width is aspect × height. For
        /// example, 384 with 4:3 gives 1024×768. It reads orthographicSize whatever the camera's
        /// projection mode.
        /// </summary>
        static private Vector2 GetWorldSizeFromCamera(Camera cam)
        {
            float worldY = cam.orthographicSize * 2.0f;
            float worldX = cam.aspect * worldY;

            return new Vector2(worldX, worldY);
        }

        /// <summary>
        /// Size of the AULayer on the object named Scene.
        /// </summary>
        static private Vector2 GetDesignSceneSize()
        {
            return GameObject.Find("Scene").GetComponent<AULayer>().size;
        }
    }
}
