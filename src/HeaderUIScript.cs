/*
 * Loads the header strip's images from Resources when the scene starts and draws them on every GUI
 * pass across the top of the screen through the GUITouchScroll component on the same object. Start
 * must run before OnGUI, because it fetches that component and fills the texture array; the three
 * header text textures are kept in statics for other scripts.
 */
using System;

using UnityEngine;
using System.Collections;

public class HeaderUIScript : MonoBehaviour {

    public static int noOFHeaderObjects = 8;
    GUITouchScroll objGUITouchScroll;
    public static int headerHeight = 80;
    public Texture2D[] textureArrayHeader;
    public static Texture2D textureArrayHeaderStore, textureArrayHeaderLib, textureArrayHeaderSettings;
    public Rect headerGroupRect;
    public string[] namesList;

	// Use this for initialization
	void Start () {

        objGUITouchScroll = this.gameObject.GetComponent<GUITouchScroll>();

        namesList = new string[noOFHeaderObjects];
        textureArrayHeader = new Texture2D[noOFHeaderObjects];
        headerGroupRect = new Rect(0, 0, UnityEngine.Screen.width, headerHeight);


        loadResourcesForHeader();
		
	}
    public void loadResourcesForHeader()
    {

        UnityEngine.Object[] objArray;
        Hashtable hash = new Hashtable();
        for (int x = 0; x < noOFHeaderObjects; x++)
        {
            // The folder must hold at least noOFHeaderObjects textures, or objArray[x] throws;
            // each name found is then loaded again by its path.
            objArray = Resources.LoadAll("HeaderImages", typeof(Texture));
            namesList[x] = objArray[x].name;
            Texture2D tempTexture = (Texture2D)Resources.Load("HeaderImages/" + namesList[x]);
            textureArrayHeader[x] = tempTexture;
        }
        //---store text
        textureArrayHeaderStore = (Texture2D)Resources.Load("HeaderText/store_header_text");
        textureArrayHeaderLib = (Texture2D)Resources.Load("HeaderText/library_header_text");
        textureArrayHeaderSettings = (Texture2D)Resources.Load("HeaderText/settings_header_text");

    }
	
	// Update is called once per frame
	void Update () {
		
	}
    void OnGUI()
    {
        // Rebuilt on each pass so the header keeps the full screen width after a resize or
        // rotation.
        headerGroupRect = new Rect(0, 0, UnityEngine.Screen.width, headerHeight);


        objGUITouchScroll.drawHeader(headerGroupRect, textureArrayHeader);

      
    }
}
