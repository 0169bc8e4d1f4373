using System.Collections.Generic;
using UnityEngine;
using Calmenia.BookEngine.QuickBook;

/// <summary>
/// The root of level "BookCreator", the book creator. It makes what the scene holds: the camera with
/// PageEditor, the objects PageEditor and its helpers find by name, and the templates they copy (the
/// navigation bar, the hotspot mask, the audio panel, the photo plane, the crayon painter and its brush
/// stamps, kept under an inactive holder so they are neither found nor run). The page covers the
/// screen. The buttons, in BUTTONS order, are BUTTON_SIZE squares in rows of ten from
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

	/// <summary>The audio panel's buttons, BUTTON_SIZE squares in a row BUTTON_STEP apart, centred, above the middle.</summary>
	public static readonly string[] AUDIO_BUTTONS = { "record", "playPause", "reset", "x" };
	/// <summary>The crayon painter's palette, PALETTE_SIZE squares in a row PALETTE_STEP apart along the top.</summary>
	public static readonly string[] PALETTE_BUTTONS = {
		"Color_button_red", "Color_button_orange", "Color_button_yellow", "Color_button_green", "Color_button_lightblue",
		"Color_button_blue", "Color_button_purpel", "Color_button_pink", "Color_button_brown", "Color_button_grey",
		"Color_button_black", "Color_button_white", "Brush_thickness_button_1", "Brush_thickness_button_2",
		"Brush_thickness_button_3", "Brush_thickness_button_4", "Mode_brush_button", "Mode_erase_button" };
	public const float PALETTE_SIZE = 60f;
	public const float PALETTE_STEP = 70f;

	private List<GameObject> mObjects = new List<GameObject>();
	private GameObject mTemplates;

	/// <summary>The screen point (origin bottom-left) at the middle of the named button.</summary>
	public static Vector2 ButtonCenter(string name)
	{
		int i = System.Array.IndexOf(BUTTONS, name);
		return new Vector2((i % 10) * BUTTON_STEP + BUTTON_SIZE, (i / 10) * BUTTON_STEP + BUTTON_SIZE);
	}

	/// <summary>The screen point (origin bottom-left) at the middle of the named audio panel button.</summary>
	public static Vector2 AudioButtonCenter(string name)
	{
		int i = System.Array.IndexOf(AUDIO_BUTTONS, name);
		return new Vector2(Screen.width / 2f + (i - (AUDIO_BUTTONS.Length - 1) / 2f) * BUTTON_STEP, Screen.height / 2f + BUTTON_STEP);
	}

	/// <summary>The screen point (origin bottom-left) at the middle of the named palette button.</summary>
	public static Vector2 PaletteButtonCenter(string name)
	{
		int i = System.Array.IndexOf(PALETTE_BUTTONS, name);
		return new Vector2(PALETTE_STEP / 2f + i * PALETTE_STEP, Screen.height - PALETTE_STEP / 2f);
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
		// The page covers the screen, so a swipe turns pages from anywhere.
		page.GetComponent<AULayer>().anchor = AULayer.Anchor.Center;
		page.GetComponent<AULayer>().size = new Vector2(Screen.width, Screen.height);
		page.AddComponent<ScreenCapture>();
		Make("EditBar").AddComponent<AUScalarAnimations>();
		Make("LayoutHolder").AddComponent<AUScalarAnimations>();
		Make("HintManager").AddComponent<HintManager>();
		Make("pageAudio").AddComponent<AudioSource>();
		CameraPicsManager pics = Make("PicsManager").AddComponent<CameraPicsManager>();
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
			Button(Make(BUTTONS[i]), editor, ButtonCenter(BUTTONS[i]), BUTTON_SIZE, 1f);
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
		AudioPanel audioPanel = editor.mGoAudioPanel.AddComponent<AudioPanel>();
		// Copied at twice its size to the middle of the screen: its buttons in a row above the middle.
		for (int i = 0; i < AUDIO_BUTTONS.Length; i++)
		{
			Button(Template(AUDIO_BUTTONS[i], editor.mGoAudioPanel), audioPanel, AudioButtonCenter(AUDIO_BUTTONS[i]), BUTTON_SIZE, 2f);
		}
		Template("needle", editor.mGoAudioPanel);
		Template("slider", editor.mGoAudioPanel).AddComponent<AUScalarAnimations>();

		// The photo the camera or library gives, on a unit plane round its middle that the editor scales to the page.
		pics.mPicsPrefab = Plane(Template("pics", mTemplates));
		pics.mPicsPrefab.tag = "pics";
		pics.mPicsPrefab.AddComponent<BoxCollider>();
		AULayer picsLayer = pics.mPicsPrefab.AddComponent<AULayer>();
		picsLayer.anchor = AULayer.Anchor.Center;
		picsLayer.size = Vector2.one;

		// The crayon painter PageEditor loads from Resources: its canvas, the design-sized layer, and
		// the palette ("UI") of PALETTE_BUTTONS with the selected colour's mark; and the brush stamps.
		GameObject painterPrefab = (GameObject)Resources.Load("CrayonPainterPrefab");
		painterPrefab.transform.parent = mTemplates.transform;
		CrayonPainter painter = painterPrefab.AddComponent<CrayonPainter>();
		painterPrefab.AddComponent<AULayer>();
		Plane(Template("canvas", painterPrefab));
		Template("BrushCameraLayer", painterPrefab).AddComponent<AULayer>().size = new Vector2(1024f, 768f);
		Template("DisplayFPSText", painterPrefab);
		GameObject palette = Template("UI", painterPrefab);
		palette.AddComponent<BoxCollider>();
		palette.AddComponent<AULayer>();
		for (int i = 0; i < PALETTE_BUTTONS.Length; i++)
		{
			Button(Template(PALETTE_BUTTONS[i], palette), painter, PaletteButtonCenter(PALETTE_BUTTONS[i]), PALETTE_SIZE, 1f);
		}
		Template("0_Color_button_select", palette).AddComponent<AUSprite>();
		foreach (string stamp in new[] { "brush_Prefab", "erase_Prefab" })
		{
			Plane((GameObject)Resources.Load(stamp)).transform.parent = mTemplates.transform;
		}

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

	/// <summary>A button of size x size screen pixels centred on the screen point (origin bottom-left), under
	/// a parent of that scale at the middle of the screen, with the listener listening to it.</summary>
	private static void Button(GameObject go, AUButtonListener listener, Vector2 center, float size, float scale)
	{
		go.AddComponent<AUButton>().AddListener(listener);
		go.GetComponent<AULayer>().size = new Vector2(size, size) / scale;
		Vector2 corner = (center - new Vector2(size + Screen.width, size + Screen.height) / 2f) / scale;
		go.transform.localPosition = new Vector3(corner.x, corner.y, 0f);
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
