using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	/// <summary>
	/// The root of level "Phase01", the reader. It makes what the scene holds: the camera with the
	/// reader's scripts, the objects those scripts find by name and tag, and the templates they copy
	/// (kept under an inactive holder, so they are neither found nor run). The scripts' fields are
	/// linked first and everything wakes afterwards, as on a level load; the camera wakes last, since
	/// PageFlipScript looks up the other objects in its Awake.
	/// </summary>
	public class QuickBookReaderScene : MonoBehaviour
	{
		private static Mesh sPlaneMesh;
		private List<GameObject> mObjects = new List<GameObject>();
		private GameObject mTemplates;

		void Awake()
		{
			mTemplates = new GameObject("Templates");
			mTemplates.SetActive(false);

			GameObject bg = Make("Cube_BG", "page", true);
			bg.AddComponent<PopupManager>();
			GameObject fg = Make("Cube_FG", "colorcode", true);
			fg.transform.position = new Vector3(0, 0, -0.1f);
			Make("Scalar", "scalar", true);
			Make("Splash", "Untagged", true);
			Make("Home_Page", "Homepageobj", true).transform.position = new Vector3(0, 0, -1);
			Make("RTM_Plane", "readtome", true);
			Make("RMS_Plane", "readmyself", true);
			Make("AP_Plane", "Autoplayobj", true);
			Make("Close_Plane", "closeplane", true);
			foreach (string name in new string[] { "Home_Button", "Navi_Button", "Buy_BUtton", "Sample_text", "Navi_BG",
				"Customization_Selector", "Personalization_button" })
			{
				Make(name, "Untagged", true);
			}
			// Hidden until shown: the personalization selector (by the personalization button), the
			// customization banner and its done button (in customization mode).
			foreach (string name in new string[] { "Customization_Banner", "Customization_Done_Button",
				"Personalization_Selector", "Personalization_Selector_BG", "Personalization_Selector_Button",
				"Personalization_Selector_Audio_Custom", "Personalization_Selector_Audio_Default",
				"Personalization_Selector_Text_Custom", "Personalization_Selector_Text_Default" })
			{
				GameObject hidden = Make(name, "Untagged", true);
				hidden.renderer.enabled = false;
				hidden.collider.enabled = false;
			}
			GameObject pageCurl = Make("PageCurl", "Untagged", true);
			pageCurl.AddComponent<PageCurl>();
			Make("DictionaryManager", "Untagged", false).AddComponent<QBDictionaryManager>();
			GameObject strip = Make("Navigation", "Untagged", false);
			strip.AddComponent<NewBehaviourScript>();
			GameObject audioSource = Make("Audio", "Untagged", false);
			audioSource.AddComponent<AudioSource>();
			GameObject backgroundAudio = Make("Background_Audio", "Untagged", false);
			backgroundAudio.AddComponent<AudioSource>();

			GameObject textPrefab = Template("Text", "text", false);
			textPrefab.AddComponent<TextMesh>();
			textPrefab.AddComponent<MeshRenderer>();
			GameObject indexPrefab = Template("Index", "index", false);
			indexPrefab.AddComponent<TextMesh>();
			GameObject popupText = Template("PopupText", "popup", false);
			popupText.AddComponent<exSpriteFont>();
			popupText.AddComponent<textPopupscript>();

			GameObject camera = Make("Main Camera", "MainCamera", false);
			camera.transform.position = new Vector3(0, 0, -20);
			camera.AddComponent<Camera>().orthographic = true;
			camera.AddComponent<AudioSource>();
			PageFlipScript pageFlip = camera.AddComponent<PageFlipScript>();
			textScript text = camera.AddComponent<textScript>();
			HomePage homePage = camera.AddComponent<HomePage>();
			NavigationScript navigation = camera.AddComponent<NavigationScript>();

			pageFlip.BGgameObj = bg;
			pageFlip.FGgameObj = fg;
			pageFlip.CubeFGG = fg;
			pageFlip.PageCurlGameCode = pageCurl;
			pageFlip.textScriptGameCode = camera;
			pageFlip.homePageGameCode = camera;
			pageFlip.NavigationGameCode = camera;
			pageFlip.audioSource = audioSource;
			pageFlip.popupText = popupText;
			pageFlip.guistyle = new GUIStyle();

			text.PageFlipScriptGameCode = camera;
			text.PageFlpScrptObject = pageFlip;
			text.touchMovementObject = camera.AddComponent<TouchMovement>();
			text.textPrefab = textPrefab;
			text.textBlockPrefab = Template("TextBlock", "Untagged", false);

			homePage.PageFlipScriptGameObject = camera;
			homePage.m_bg_audio = backgroundAudio;

			navigation.PageFlipScriptGameCode = camera;
			navigation.ParentGO = strip;
			navigation.NavigationPref = Template("Thumbnail", "pageIndex", true);
			navigation.indexPrefab = indexPrefab;

			foreach (GameObject go in mObjects)
			{
				go.SetActive(true);
			}
		}

		/// <summary>An inactive scene object; a plane is the 10x10 plane mesh facing the camera, with a
		/// collider and a renderer of its own material.</summary>
		private GameObject Make(string name, string tag, bool plane)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			go.tag = tag;
			if (plane)
			{
				go.transform.eulerAngles = new Vector3(270, 180, 0);
				go.AddComponent<MeshFilter>().sharedMesh = PlaneMesh();
				go.AddComponent<BoxCollider>();
				go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
			}
			mObjects.Add(go);
			return go;
		}

		private GameObject Template(string name, string tag, bool plane)
		{
			GameObject go = Make(name, tag, plane);
			mObjects.Remove(go);
			go.transform.parent = mTemplates.transform;
			go.SetActive(true);
			return go;
		}

		internal static Mesh PlaneMesh()
		{
			if (sPlaneMesh == null)
			{
				sPlaneMesh = new Mesh();
				sPlaneMesh.vertices = new Vector3[] { new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(-5, 0, 5), new Vector3(5, 0, 5) };
				sPlaneMesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
				sPlaneMesh.RecalculateBounds();
			}
			return sPlaneMesh;
		}
	}
}
