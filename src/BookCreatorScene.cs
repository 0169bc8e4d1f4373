using System.Collections.Generic;
using UnityEngine;
using Calmenia.BookEngine.QuickBook;

/// <summary>
/// The root of level "BookCreator", the book creator. It makes what the scene holds: the camera with
/// PageEditor, the objects PageEditor and its helpers find by name, and the templates they copy (the
/// navigation bar, the hotspot mask and the audio panel, kept under an inactive holder so they are
/// neither found nor run). The buttons, in BUTTONS order, are BUTTON_SIZE squares in rows of ten from
/// the bottom-left corner of the screen, BUTTON_STEP apart, with PageEditor listening to them. The
/// fields are linked first and everything wakes afterwards; the camera last, since PageEditor looks
/// the other objects up in its Awake.
/// </summary>
public class BookCreatorScene : MonoBehaviour
{
	public static readonly string[] BUTTONS = {
		"EditButton", "TextButton", "AudioButton", "CameraButton", "ColorButton", "HotSpotButton", "Add_Delete_Button",
		"ResetButton", "LibraryButton", "GlobalHintButton", "GlobalHintOnButton", "GlobalHintOffButton", "CapturePic",
		"AcceptPic", "RejectPic", "ExitCamera", "TakeFromCamButton", "TakeFromLibraryButton", "ExitTakeFromMenu",
		"AddPageButton", "DeletePageButton", "ExitButton", "ColorSave", "ColorExit", "ColorSettings", "ResetYesButton",
		"ResetNoButton", "ResetExitButton" };
	public const float BUTTON_SIZE = 80f;
	public const float BUTTON_STEP = 100f;

	private static readonly string[] PLANES = {
		"CameraMenu", "TakeFromMenu", "PagesMenu", "ColorMenu", "ResetMenu", "HomePageMenu", "GlobalHintBG", "PaintGO",
		"outlineGO", "PageCurl", "PageGO", "PicsDeleteButton", "PM_Canvas" };

	private List<GameObject> mObjects = new List<GameObject>();
	private GameObject mTemplates;

	/// <summary>The screen point (origin bottom-left) at the middle of the named button.</summary>
	public static Vector2 ButtonCenter(string name)
	{
		int i = System.Array.IndexOf(BUTTONS, name);
		return new Vector2((i % 10) * BUTTON_STEP + BUTTON_SIZE, (i / 10) * BUTTON_STEP + BUTTON_SIZE);
	}

	void Awake()
	{
		mTemplates = new GameObject("Templates");
		mTemplates.SetActive(false);

		Make("Scene").AddComponent<FileIO>();
		foreach (string name in PLANES)
		{
			Plane(Make(name));
		}
		mObjects.Find(go => go.name == "PageCurl").AddComponent<EditorPageCurl>();
		GameObject page = mObjects.Find(go => go.name == "PageGO");
		page.AddComponent<AUSwipe>();
		page.AddComponent<ScreenCapture>();
		Make("EditBar").AddComponent<AUScalarAnimations>();
		Make("LayoutHolder").AddComponent<AUScalarAnimations>();
		Make("HintManager").AddComponent<HintManager>();
		Make("pageAudio").AddComponent<AudioSource>();
		Make("PicsManager").AddComponent<CameraPicsManager>();
		Make("TextblockManager").AddComponent<TextBlockManager>();
		Make("BrushCamera").AddComponent<Camera>().enabled = false;

		GameObject camera = Make("Main Camera");
		camera.tag = "MainCamera";
		Camera mainCamera = camera.AddComponent<Camera>();
		mainCamera.orthographic = true;
		mainCamera.orthographicSize = Screen.height / 2f;
		camera.transform.position = new Vector3(0f, 0f, -10f);
		PageEditor editor = camera.AddComponent<PageEditor>();

		for (int i = 0; i < BUTTONS.Length; i++)
		{
			GameObject button = Make(BUTTONS[i]);
			button.AddComponent<AUButton>().AddListener(editor);
			button.GetComponent<AULayer>().size = new Vector2(BUTTON_SIZE, BUTTON_SIZE);
			Vector2 corner = ButtonCenter(BUTTONS[i]) - new Vector2(BUTTON_SIZE / 2f, BUTTON_SIZE / 2f);
			button.transform.position = new Vector3(corner.x - Screen.width / 2f, corner.y - Screen.height / 2f, 0f);
		}

		// The navigation bar PageEditor loads from Resources: its page button (with the highlight) and the
		// content layer holding the sample thumbnail.
		GameObject navigationBar = (GameObject)Resources.Load("Prefabs/NavigationBar");
		navigationBar.transform.parent = mTemplates.transform;
		GameObject pageButton = Template("pageButton", navigationBar);
		pageButton.AddComponent<AUButton>();
		Plane(Template("highlight_pg", pageButton));
		GameObject content = Template("Content Layer", navigationBar);
		content.AddComponent<AULayer>();
		Plane(Template("thumbnail_sample", content));
		navigationBar.AddComponent<AUScalarAnimations>();
		navigationBar.AddComponent<NavigationBar>();

		editor.mHotSpotPrefab = Template("PersonalizeMask", mTemplates);
		editor.mHotSpotPrefab.AddComponent<PersonalizeMask>();
		editor.mGoAudioPanel = Template("AudioPanel", mTemplates);
		editor.mGoAudioPanel.AddComponent<AudioPanel>();

		mObjects.Remove(camera);
		foreach (GameObject go in mObjects)
		{
			go.SetActive(true);
		}
		camera.SetActive(true);
		// The load counter reports to the editor from its Start on, so it wakes after the editor.
		new GameObject("CoroutineManager").AddComponent<Coroutines>();
	}

	/// <summary>An inactive scene object.</summary>
	private GameObject Make(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		mObjects.Add(go);
		return go;
	}

	/// <summary>A plane with a renderer of its own material.</summary>
	private static GameObject Plane(GameObject go)
	{
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
		return go;
	}

	private GameObject Template(string name, GameObject parent)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}
}
