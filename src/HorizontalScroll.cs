 /*
  * Sizes and lays out the horizontal cover-flow strip below the header and passes each frame's
  * touch handling to the shared GUITouchScroll component. Start sets landscape orientation, scales
  * the item size from the placeholder cover texture, and sets isHorLoadingDone, which MenuScript
  * waits for before placing its menu. Every Update recomputes the scroll rectangles from the
  * current screen width, then hands touch input to the store or library variant according to
  * GlobalVariables.storeSceneEnabled.
  */
 using UnityEngine;






/*------class to display object list horizontally----*/
public class HorizontalScroll : MonoBehaviour {
	
	public Rect scroll,scroll2,list,list2,buttn,buttn2;
	float y;
	public static string file_protocol = "file:///";
	public static HorizontalScroll hori_scrollObj;
	public static GUITouchScroll guiTouchScroll_Hor;
    public static string[] sampleText;
	public static int objectWidth=232;
	public static int objectsHeight=240;
	public static int marginRight=5;
	public static int marginHeight=10;
	/// <summary>
	/// Static initializers run once: with an 80-pixel header this is 83, and ScreenHeightHor
	/// becomes 83 + 240 + 10 = 333, using the default objectsHeight before applyDefault rescales
	/// it.
	/// </summary>
	public static int startY_Hor=(HeaderUIScript.headerHeight + 3);
	public static int ScreenHeightHor=startY_Hor+ objectsHeight+marginHeight;
	public static bool isHorLoadingDone=false;
	int hIndex,vIndex;
	
    public static int[] newDateIndexArray = new int[0];
    public static int noOfProducts;
    public static int noOfBooks;
	
	public GUIStyle rowSelectedStyle;
    public GUIStyle rowSelectedStyleBtn;
	public GUIStyle normstyle;
	public GUIStyle[] rowSelectedStyleArry;
	
	public bool debug=false;
	public static int touch_Bound_Hor;
	
	public Texture2D horTextBackgrnd;
	public static Texture2D horTexture_PlaceHolder;
    public static Texture2D verTexture_PlaceHolder;
    public static Texture2D pop_Up_TextPlaceHolder;
    public static int[] newSortedIndexByName;
    public static int[] newSortedIndexByFeatured;
    public static string featured = "Featured";
    public static string subscription = "Subscriptions";
    public static string sample = "sample";
    public static string full = "full";
    public string url1;
    public int coverflow_startX_onScreen;
	
	// Use this for initialization
	void Start () {
	
		hori_scrollObj=this;
		
        GameObject rmObj = GameObject.Find("ReaderMain");
        ReaderMain reader = rmObj.GetComponent<ReaderMain>();

     iPhoneSettings.screenOrientation = iPhoneScreenOrientation.Landscape;           
		
       
       applyDefault();

		guiTouchScroll_Hor=this.gameObject.GetComponent<GUITouchScroll>();
		
	    loadExtras();
		
	}
	
	public void applyDefault()
	{
        verTexture_PlaceHolder = (Texture2D)Resources.Load("local_resources/placeholder_cell_table_small_thumbnail");
        horTexture_PlaceHolder = (Texture2D)Resources.Load("local_resources/placeholder_cover_flow_image");
        pop_Up_TextPlaceHolder = (Texture2D)Resources.Load("local_resources/placeholder_detail_popup_large_thumbnail");
		
		// Item size follows the placeholder cover scaled by GlobalVariables.resize; for example, a
		// 232-pixel width at resize 1.5 gives 348.
		objectWidth=System.Convert.ToInt32( horTexture_PlaceHolder.width*GlobalVariables.resize );
		objectsHeight=System.Convert.ToInt32(  horTexture_PlaceHolder.height*GlobalVariables.resize );	
		
	
	}
	
	public void loadExtras()
	{
		horTextBackgrnd = (Texture2D)Resources.Load("Background/placeholder_hor_bg");
		
		isHorLoadingDone=true;
		
	}
	
	public void loadForOrientationChange()
	{
		// Left inset that centres one item; with a 1024-wide screen and 232-wide items it is (1024
		// - 232) / 2 = 396.
		coverflow_startX_onScreen = (Screen.width - objectWidth) / 2;
		touch_Bound_Hor = objectsHeight + marginHeight + HeaderUIScript.headerHeight;
		
		scroll2=ScaleRect.scaledRect(0,startY_Hor,Screen.width-marginRight,touch_Bound_Hor);
        if (GlobalVariables.storeSceneEnabled)
        {
            // Content width pads both ends by the inset so the first and last items can each reach
            // the centre; 10 items of 232 with a 396 inset give 2320 + 792 = 3112.
            list2 = ScaleRect.scaledRect(0, 0, (noOfProducts * objectWidth) + (coverflow_startX_onScreen * 2), objectsHeight);
        }
        else
        {
            list2 = ScaleRect.scaledRect(0, 0, (noOfBooks * objectWidth) + (coverflow_startX_onScreen * 2), objectsHeight);
        }
		buttn2=ScaleRect.scaledRect(coverflow_startX_onScreen,0,objectWidth,objectsHeight);
	
	}
	
	
	
	// Update is called once per frame
	void Update () {
		
		// Runs every frame so the layout follows screen size changes without a separate
		// orientation event.
		loadForOrientationChange();
        if (GUITouchScroll.showMainScene)
        {
            if (GlobalVariables.storeSceneEnabled)
            {
                guiTouchScroll_Hor.touchStatsCoverFlowScroll();
            }
            else
            {
                guiTouchScroll_Hor.touchStatsCoverFlowScroll_lib();
            }
        }
		
	
	}
	
	
	
}
