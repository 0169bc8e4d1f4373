using UnityEngine;

/// <summary>
/// The root of level "PersonalizationPage": the camera, and the "Background" object whose
/// CustomizationManager builds the page (the blocks find it by that name).
/// </summary>
public class PersonalizationPageScene : MonoBehaviour
{
	void Awake()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		Camera mainCamera = camera.AddComponent<Camera>();
		mainCamera.orthographic = true;
		mainCamera.orthographicSize = Screen.height / 2f;
		camera.transform.position = new Vector3(0f, 0f, -10f);

		GameObject background = new GameObject("Background");
		background.AddComponent<MeshFilter>();
		background.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
		background.AddComponent<CustomizationManager>();
	}
}
