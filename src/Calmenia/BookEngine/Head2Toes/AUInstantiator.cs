/*
 * Builds the book engine's basic scene objects: each method creates a new GameObject, adds
 * components, names it and returns it. Layer sizes and the camera framing share one 768 by 1024
 * design size, so the camera's view and full-size layers cover the same area. Sprite and plane
 * layers have their MeshRenderer shadows turned off. Button, toggle and animation layers are
 * sprite layers with one extra component.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	/// <summary>
	/// Instantiator.
	/// </summary>
public static class AUInstantiator 
{
	/// <summary>
	/// Design size in world units; the camera built below shows exactly 1024 units vertically.
	/// </summary>
	private const float SCREEN_WIDTH = 768.0f;
	private const float SCREEN_HEIGHT = 1024.0f;
    
	/// <summary>
	/// Creates the scene layer(AULayer with AUScene).
	/// </summary>
	/// <returns>
	/// The scene layer.
	/// </returns>
	public static AULayer CreateSceneLayer()
	{		
		GameObject GO = new GameObject();
		GO.AddComponent(typeof(AULayer));
		GO.AddComponent(typeof(AUScene));
		GO.name = "Scene";
		AULayer ret = GO.GetComponent<AULayer>();
		ret.size = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);
		return ret;
	}

	/// <summary>
	/// Creates the sprite layer(AULayer with AUSprite).
	/// </summary>
	/// <returns>
	/// The sprite layer.
	/// </returns>
	public static AULayer CreateSpriteLayer()
	{		
		GameObject GO = new GameObject();
		GO.AddComponent(typeof(AULayer));
		GO.AddComponent(typeof(AUSprite));
        GO.GetComponent<MeshRenderer>().castShadows = false;
        GO.GetComponent<MeshRenderer>().receiveShadows = false;
		GO.name = "Sprite";
		return GO.GetComponent<AULayer>();
	}

	/// <summary>
	/// Creates the plane layer(AULayer with AUPlane).
	/// </summary>
	/// <returns>
	/// The plane layer.
	/// </returns>
	public static AULayer CreatePlaneLayer()
	{		
		GameObject GO = new GameObject();
		GO.AddComponent(typeof(AULayer));
		GO.AddComponent(typeof(AUPlane));
        GO.GetComponent<MeshRenderer>().castShadows = false;
        GO.GetComponent<MeshRenderer>().receiveShadows = false;
		GO.name = "Plane";
		return GO.GetComponent<AULayer>();
	}

	public static AULayer CreateAnimationSpriteLayer()
	{		
		AULayer ret = CreateSpriteLayer();
		ret.gameObject.AddComponent(typeof(AUAnimations));
		// Setting a component's name renames its GameObject, replacing the "Sprite" name set by
		// CreateSpriteLayer.
		ret.name = "Animation Sprite";
		return ret;
	}

	public static AULayer CreateButtonLayer()
	{		
		AULayer ret = CreateSpriteLayer();
		ret.gameObject.AddComponent(typeof(AUButton));
		ret.name = "Button";
		return ret;
	}

	public static AULayer CreateToggleButtonLayer()
	{		
		AULayer ret = CreateSpriteLayer();
		ret.gameObject.AddComponent(typeof(AUToggleButton));
		ret.name = "Toggle Button";
		return ret;
	}

	/// <summary>
	/// Creates the camera.
	/// </summary>
	/// <returns>
	/// The camera.
	/// </returns>
	public static Camera CreateCamera()
	{
		GameObject GO = new GameObject();
		GO.name = "Main Camera";
		GO.AddComponent(typeof(Camera));
		Camera cam = GO.GetComponent<Camera>();
		cam.tag = "MainCamera";
		cam.orthographic = true;
		// Orthographic size is half the view height, so the camera sees 1024 units vertically; the
		// visible width follows the screen aspect.
		cam.orthographicSize = SCREEN_HEIGHT/2;
		cam.near = 0;
		cam.far = 1000;
		cam.backgroundColor = Color.white;
		cam.clearFlags = CameraClearFlags.SolidColor;
		// Placing the camera at the design centre (384, 512) puts world origin at the bottom-left
		// corner of the view.
		cam.transform.position = new Vector3(SCREEN_WIDTH/2, SCREEN_HEIGHT/2, 0);
		
		GameObject camLayer = new GameObject();
		camLayer.name = "Camera Layer";
		camLayer.AddComponent(typeof(AULayer));
		AULayer camLayerComponent = camLayer.GetComponent<AULayer>();
		camLayerComponent.size = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);
		camLayerComponent.swallowsTouches = false;
		camLayerComponent.manualZ = true;
		camLayerComponent.transform.parent = cam.transform;
		// Centres the layer in depth between the clip planes: (1000 - 0) / 2 + 0 = 500. position
		// is world space, so with the camera at z 0 the layer sits 500 units in front of it.
		camLayerComponent.transform.position = new Vector3(0, 0, (cam.far - cam.near) / 2 + cam.near);
				
		GO.AddComponent(typeof(AudioListener));
		
		return cam;
	}

    public static AULayer CreateEmptyLayer()
    {
        GameObject GO = new GameObject();
        GO.AddComponent(typeof(AULayer));
        GO.name = "layer";
        AULayer ret = GO.GetComponent<AULayer>();
        ret.size = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);
        return ret;
    }
}
}
