/*
 * Builds ready-made GameObjects for book scenes. Each Create method adds components to a new
 * object, names it and returns its AULayer. The animation, button and toggle variants start from
 * CreateSpriteLayer and add one more component. CreateCamera sets up an orthographic main camera
 * that covers the 1024×768 design area and has a child layer of the same size.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	public static class AUInstantiator
	{
		/// <summary>
		/// Design resolution in world units; scene layers, the camera view and the camera layer all
		/// use this size.
		/// </summary>
		const float SCREEN_WIDTH = 1024f;
		const float SCREEN_HEIGHT = 768f;
		
		/// <summary>
		/// Create a hierarchy of layers.
		/// </summary>
		public static AULayer CreateSceneLayer()
		{
			GameObject gameObject;
			gameObject = new GameObject(); 
			gameObject.AddComponent(typeof(AULayer));
			gameObject.AddComponent(typeof(AUScene));
			gameObject.name = "Scene";
			
			AULayer layer;
			layer = gameObject.GetComponent<AULayer>();
			layer.size = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);
			
			return layer;
		}
		
		public static AULayer CreateSpriteLayer()
		{
			GameObject gameObject;
			gameObject = new GameObject(); 
			gameObject.AddComponent(typeof(AULayer));
			gameObject.AddComponent(typeof(AUSprite));
			// Relies on a MeshRenderer being present once AUSprite has been added; without one,
			// GetComponent returns null and this line throws.
			gameObject.GetComponent<MeshRenderer>().castShadows = false;
			gameObject.GetComponent<MeshRenderer>().receiveShadows = false;
			gameObject.name = "Sprite";

			AULayer layer;
			layer = gameObject.GetComponent<AULayer>();
			
			return layer;
		}

		public static AULayer CreatePlaneLayer()
		{
			GameObject gameObject;
			gameObject = new GameObject(); 
			gameObject.AddComponent(typeof(AULayer));
			gameObject.AddComponent(typeof(AUPlane));
			gameObject.GetComponent<MeshRenderer>().castShadows = false;
			gameObject.GetComponent<MeshRenderer>().receiveShadows = false;
			gameObject.name = "Plane";

			AULayer layer;
			layer = gameObject.GetComponent<AULayer>();
			
			return layer;
		}
		public static AULayer CreateAnimationSpriteLayer()
		{
			AULayer layer;
			layer = CreateSpriteLayer();
			layer.gameObject.AddComponent(typeof(AUAnimations));
			// Setting a component's name renames its GameObject, replacing the "Sprite" name given
			// by CreateSpriteLayer.
			layer.name = "Animation Sprite";
			
			return layer;
		}
		
		public static AULayer CreateButtonLayer()
		{
			AULayer layer;
			layer = CreateSpriteLayer();
			layer.gameObject.AddComponent(typeof(AUButton));
			layer.name = "Button";
			
			return layer;
		}

		public static AULayer CreateToggleButtonLayer()
		{
			AULayer layer;
			layer = CreateSpriteLayer();
			layer.gameObject.AddComponent(typeof(AUToggleButton));
			layer.name = "Toggle Button";
			
			return layer;
		}
		
		public static Camera CreateCamera()
		{
			GameObject gameObject;
			gameObject = new GameObject(); 
			gameObject.name = "Main Camera";
			gameObject.AddComponent(typeof(Camera));
			
			Camera camera;
			camera = gameObject.GetComponent<Camera>();
			camera.tag = "MainCamera";
			camera.orthographic = true;
			// Half the design height, 384, so the view spans 768 units vertically. Placing the
			// camera at (512, 384) puts world (0, 0) at the view's bottom-left corner.
			camera.orthographicSize = (SCREEN_HEIGHT/2.0f);
			camera.near = 0.0f;
			camera.far = 1000.0f;
			camera.backgroundColor = Color.white;
			camera.clearFlags = CameraClearFlags.SolidColor;
			
			camera.gameObject.transform.position = new Vector3(SCREEN_WIDTH/2.0f, SCREEN_HEIGHT/2.0f, 0.0f);
			
			// Create a layer and attach to main camera
			GameObject cameraLayer = new GameObject();
			cameraLayer.name = "Camera Layer";
			cameraLayer.AddComponent(typeof(AULayer));
			AULayer layer = cameraLayer.GetComponent<AULayer>();
			layer.size = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);
			layer.swallowsTouches = false;
			layer.manualZ = true;
			layer.gameObject.transform.parent = camera.gameObject.transform;
			// Parented first, then placed at z = (1000 − 0)/2 + 0 = 500, midway between the near
			// and far planes, so the layer sits inside the camera's depth range.
			layer.gameObject.transform.position = new Vector3(0, 0, (camera.far - camera.near)/2.0f + camera.near);
			
			// Attach AudioListener to camera, so sound in current screen is audible
			camera.gameObject.AddComponent(typeof(AudioListener));
			
			return camera;
		}
	}
}
