using UnityEngine;

/// <summary>
/// The root of level "PersonalizationPage": the camera, and the "Background" object whose
/// CustomizationManager builds the page (the blocks find it by that name) from copies of the
/// element plane, a plane facing the camera kept under an inactive holder.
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
		GameObject templates = new GameObject("Templates");
		templates.SetActive(false);
		GameObject element = new GameObject("Element");
		element.transform.parent = templates.transform;
		element.transform.eulerAngles = new Vector3(270f, 180f, 0f);
		element.AddComponent<MeshFilter>().sharedMesh = Calmenia.BookEngine.QuickBook.QuickBookReaderScene.PlaneMesh();
		element.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
		element.AddComponent<BoxCollider>();
		background.AddComponent<CustomizationManager>().elementPrefab = element;
	}
}
