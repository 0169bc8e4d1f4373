/*
 * Lays out a vertically scrolling grid of store products or library books below the area that
 * HorizontalScroll measures, and loads shared menu, button, popup and thumbnail textures into
 * public static fields. Update waits for HorizontalScroll.isHorLoadingDone, then loads the
 * textures once per process, guarded by the static isHorTextLoaded flag. Every frame it then
 * recomputes the column width, the scroll viewport and the content height from the current screen
 * size. While GUITouchScroll.showMainScene is set, it hands touch handling to the GUITouchScroll
 * cached in Start.
 */
using UnityEngine;

public class VerticalScroll : MonoBehaviour
{

		/// <summary>
		/// Cached in Start from this same GameObject; Update calls touchStats on it on every frame
		/// the main scene shows, so that component must be present.
		/// </summary>
		public GUITouchScroll guiTouchScroll_Ver;
		public Rect scroll;
		public Rect scroll2;
		/// <summary>
		/// Content rect whose height covers every row; cal_Row_Number sets it, and its width is
		/// groupBoxWidth.
		/// </summary>
		public Rect list;
		public Rect list2;
		
		/// <summary>
		/// One cell's rect at column start, groupBoxWidth wide and groupBoxHeight tall, rebuilt
		/// every frame.
		/// </summary>
		public Rect groupBoxRect;
		public Rect buttn2;
		public Rect btnChild;

		/// <summary>
		/// Static, so the texture load in Update runs once per process and not once per instance.
		/// </summary>
		public static bool isHorTextLoaded = false;
		float x;
		int hIndex;
		int vIndex;
 
		public int groupBoxHeight;
		/// <summary>
		/// Computed only while the screen is wider than tall; otherwise it keeps its previous
		/// value.
		/// </summary>
		public float groupBoxWidth;

		public float marginRight = 5.0f;
		public int scrollBarWidth = 5;
 
		public static int startX = 10;
		public static int spaceBetObjects = 5;
		/// <summary>
		/// Column count used for the row math; checkForOrientationChange resets it to 3 whenever
		/// the screen is wider than tall.
		/// </summary>
		public static int noOfColumns = 3;
		/// <summary>
		/// Starts from HorizontalScroll.ScreenHeightHor but is overwritten every frame by
		/// loadForOrientationChangeVertical.
		/// </summary>
		public static int StartY = HorizontalScroll.ScreenHeightHor;
		
		public bool debug;
		
		public static int guiBackDepth = 0;
		#region  start
		/// <summary>
		/// Int used as a flag: Update moves it from 0 to 1 once the main scene shows, and nothing
		/// here sets it back.
		/// </summary>
		public static  int isTouchEnabled = 0;
		public static int guiDepth = 1;
		public static bool isPortrait = false;
		public static bool isOrientationChangedToHor = false;
		public static bool isloadOnce = false;

		
	
		/// <summary>
		/// Caches the GUITouchScroll on this GameObject, which Update needs before the main scene
		/// is shown.
		/// </summary>
		void Start ()
		{

				guiTouchScroll_Ver = gameObject.GetComponent<GUITouchScroll> ();
		}
		#endregion
		
		public static int widthOfLabel = 200;
		
		public static int fontWidth = 8;
		public static int fontHeight = 12;
		public Object[] objTextures;
		public Texture2D[] onTopTextureArrayVer;
 
		/// <summary>
		/// Counts the icon textures first, because both the random icon index and the size of
		/// iconTexture depend on noOfIcons. Every load goes by Resources path into a static field;
		/// a missing asset leaves null, and an asset that is not a Texture2D makes its cast throw.
		/// </summary>
		public void loadResourcesForVertical ()
		{
						getNumOfIcons ();
						randIcon = getRandom ();
						
						overlaySubscriptionDetail =  (Texture2D)Resources.Load ("Background/details_popover_large_thumbnail_overlay_subscription");
						grframeDetail =  (Texture2D)Resources.Load ("Background/details_popover_large_thumbnail_overlay_auracle");
						overlaySubscription =  (Texture2D)Resources.Load ("Background/table_cell_small_thumbnail_overlay_subscription");
						grframe =  (Texture2D)Resources.Load ("Background/grframe");
						tempTexBackgrnd =  (Texture2D)Resources.Load ("Background/placeholder");
						
						menuBgTexture =  (Texture2D)Resources.Load ("Background/menu_select_01");
						menuBgSelectedTexture =  (Texture2D)Resources.Load ("Background/menu_select");
						menuBgText =  (Texture2D)Resources.Load ("Background/menu_select_01");
						grBtnTexture =  (Texture2D)Resources.Load ("Background/green_BTN");
						greyBtnTexture =  (Texture2D)Resources.Load ("Background/grey_BTN");
						blBtnTexture =  (Texture2D)Resources.Load ("Background/blue_BTN");
						grBtnTexture_selected =  (Texture2D)Resources.Load ("Background/green_BTN_selected");
						greyBtnTexture_selected =  (Texture2D)Resources.Load ("Background/grey_BTN_selected");
						blBtnTexture_selected =  (Texture2D)Resources.Load ("Background/blue_BTN_selected");
	
						
						redButtonTexture =  (Texture2D)Resources.Load ("Background/red_BTN");
						redButtonTexture_selected =  (Texture2D)Resources.Load ("Background/red_BTN_selected");
						
						button_back_selected =  (Texture2D)Resources.Load ("Background/button_back_selected");
						button_back =  (Texture2D)Resources.Load ("Background/button_back");
				
						loading_Back_texture =  (Texture2D)Resources.Load ("Background/progress bar_bg");
						loading_Back_texture_blue =  (Texture2D)Resources.Load ("Background/progress bar_blue");
						grBtnTexture_popup =  (Texture2D)Resources.Load ("popup_window/button_green");
						greyBtnTexture_popup =  (Texture2D)Resources.Load ("popup_window/button_grey");
						blBtnTexture_popup =  (Texture2D)Resources.Load ("popup_window/button_blue");
				
						grBtnTexture_popup_selected =  (Texture2D)Resources.Load ("popup_window/button_green_selected");
						greyBtnTexture_popup_selected =  (Texture2D)Resources.Load ("popup_window/button_grey_selected");
						blBtnTexture_popup_selected =  (Texture2D)Resources.Load ("popup_window/button_blue_selected");
						button_back_selected_popup =  (Texture2D)Resources.Load ("popup_window/button_back_selected");
						button_back_popup =  (Texture2D)Resources.Load ("popup_window/button_back");
						
						button_gray_popup =  (Texture2D)Resources.Load ("popup_window/button_gray");
						back_button_bg =  (Texture2D)Resources.Load ("popup_window/back_button_bg");
						
				popUpTextureBgrnd =  (Texture2D)Resources.Load ("popup_window/pop_up_backgrnd");
				popUp_ScreenShotBgrnd1 =  (Texture2D)Resources.Load ("popup_window/Screen_Shot_bg1");
				popUp_ScreenShotBgrnd2 =  (Texture2D)Resources.Load ("popup_window/Screen_Shot_bg2");
						
						button_border = (Texture2D)Resources.Load ("Background/red_strock");
						
						sampleSmall =  (Texture2D)Resources.Load ("Sample/table_cell_small_thumbnail_sample_tag_huge");
						sampleLarge =  (Texture2D)Resources.Load ("Sample/details_popover_large_thumbnail_sample_tag");
						sampleCover = (Texture2D)Resources.Load ("Sample/cover_flow_front_sample_tag"); 
						sampleCoverRear = (Texture2D)Resources.Load ("Sample/cover_flow_rear_sample_tag"); 
						
						// The count covers every texture under Icons whatever its name, but slots
						// load by the name details_popover_age_tag_ plus an index: with 4
						// textures, tags 0 to 3 load, and a gap in that numbering leaves a null
						// slot.
						iconTexture = new Texture2D[noOfIcons];
						for (int i = 0; i < noOfIcons; i++) {
								Texture2D tem;
								tem =  (Texture2D)Resources.Load ("Icons/details_popover_age_tag_" + i);
								iconTexture [i] = tem;
						}
		}
		
		public static int totNoOfRows;
		/// <summary>
		/// Kept from the previous call when neither the store nor the library scene is enabled;
		/// starts at 0.
		/// </summary>
		int totalObject;
		public static int noOfIcons;
		public static int randIcon;
		
		/// <summary>
		/// Shared textures filled once by loadResourcesForVertical; they stay null until
		/// HorizontalScroll reports its loading done.
		/// </summary>
		public static Texture2D menuBgTexture;
		public static Texture2D menuBgSelectedTexture;
		public static Texture2D button_back_selected;
		public static Texture2D button_back;
		public static Texture2D button_border;
		public static Texture2D menuBgText;
		public static Texture2D grBtnTexture_popup;
		public static Texture2D greyBtnTexture_popup;
		public static Texture2D blBtnTexture_popup;
	
		public static Texture2D button_back_popup;
		public static Texture2D button_back_selected_popup;
		public static Texture2D button_gray_popup;
		public static Texture2D back_button_bg;
		public static Texture2D popUp_ScreenShotBgrnd1;
		public static Texture2D popUp_ScreenShotBgrnd2;
		
		public static Texture2D grBtnTexture_popup_selected;
		public static Texture2D greyBtnTexture_popup_selected;
		public static Texture2D blBtnTexture_popup_selected;
		
		public static Texture2D loading_Back_texture;
		public static Texture2D loading_Back_texture_blue;

		public static Texture2D popUpTextureBgrnd;
		public static Texture2D tempTexBackgrnd;
		public static Texture2D sampleSmall;
		public static Texture2D sampleCover;
		public static Texture2D sampleLarge;
		public static Texture2D sampleCoverRear;
		public static Texture2D grBtnTexture;
		public static Texture2D greyBtnTexture;
		public static Texture2D blBtnTexture;
		public static Texture2D grframe;
		public static Texture2D grframeDetail;
		public static Texture2D overlaySubscription;
		public static Texture2D overlaySubscriptionDetail;
		
		public static Texture2D redButtonTexture;
		public static Texture2D redButtonTexture_selected;
		
		public static Texture2D grBtnTexture_selected;
		public static Texture2D greyBtnTexture_selected;
		public static Texture2D blBtnTexture_selected;
		
		public static Texture2D[] iconTexture;
		


		#region  update
		/// <summary>
		/// Order matters: the one-time texture load waits for HorizontalScroll, and
		/// checkForOrientationChange runs before loadForOrientationChangeVertical so the rects use
		/// this frame's column width.
		/// </summary>
		void Update ()
		{						
							// The flag is set right after the load, so later frames skip this
							// block even if some loads returned null.
							if(HorizontalScroll.isHorLoadingDone && isHorTextLoaded == false){
							loadResourcesForVertical ();
							isHorTextLoaded = true;
							}
							
								checkForOrientationChange ();
							
								loadForOrientationChangeVertical ();
				
				if (GUITouchScroll.showMainScene == true) {
						
						if (isTouchEnabled == 0)
								isTouchEnabled = 1;
						guiTouchScroll_Ver.touchStats ();
				}
		}
		#endregion
		
		
		#region calculating_row_number
		/// <summary>
		/// Chooses the item count by the active scene, checking store before library, then rounds
		/// the row count up: 7 items in 3 columns give 7 / 3 = 2 plus 1 for the remainder, so 3
		/// rows, while 6 items give exactly 2.
		/// </summary>
		public void cal_Row_Number ()
		{
				if (GlobalVariables.storeSceneEnabled == true)
						totalObject = HorizontalScroll.noOfProducts;
				else if (GlobalVariables.librarySceneEnabled == true) {
						totalObject = HorizontalScroll.noOfBooks;
				}
		
				if (totalObject % noOfColumns == 0)
						totNoOfRows = (totalObject / noOfColumns);
				else
						totNoOfRows = (totalObject / noOfColumns) + 1;
		
				// When not portrait each row gets 2 extra units: 3 rows of height 100 give a
				// content height of 306 instead of 300.
				if (isPortrait == true) {
						list = ScaleRect.scaledRect (0, 0, groupBoxWidth, (totNoOfRows * groupBoxHeight));
				} else {
						list = ScaleRect.scaledRect (0, 0, groupBoxWidth, (totNoOfRows * (groupBoxHeight+2)));
				}
		}
		#endregion
		
		#region checkForOrientationChangeHorizontal
		/// <summary>
		/// Acts only when the screen is wider than tall; otherwise the column count, width and
		/// isPortrait keep their previous values. Screen.width / noOfColumns is integer division
		/// done before the float margins apply: a width of 1024 gives 341 - 5 - 5 - 7 = 324 with
		/// the default margins.
		/// </summary>
		public void checkForOrientationChange ()
		{
				if (Screen.width > Screen.height) {
						noOfColumns = 3;
						groupBoxWidth = (Screen.width / noOfColumns) - this.marginRight - this.scrollBarWidth - 7;
						isPortrait = false;
				}
		}
		#endregion
		
		/// <summary>
		/// Runs every frame. The viewport starts one menu height below StartY and its height is
		/// what remains of the screen, so before scaling its bottom edge equals Screen.height: with
		/// StartY 300, a menu height of 60 and a screen 768 tall, y is 360 and the height is 408.
		/// The cell rect and the row count are then refreshed.
		/// </summary>
		public void loadForOrientationChangeVertical ()
		{
				StartY = HorizontalScroll.startY_Hor + HorizontalScroll.objectsHeight + HorizontalScroll.marginHeight + MenuScript.menuHeight / 4;
				scroll = ScaleRect.scaledRect (startX, StartY + MenuScript.menuHeight, Screen.width - marginRight - 20, Screen.height - StartY - MenuScript.menuHeight);
				groupBoxRect = ScaleRect.scaledRect (startX, 0, groupBoxWidth, groupBoxHeight);
				cal_Row_Number ();
		}
		
		#region getNumOfIcons
		/// <summary>
		/// Counts the Texture assets under the Icons resource folder; that count sizes iconTexture
		/// and bounds getRandom.
		/// </summary>
		void getNumOfIcons ()
		{
				Object[] tem = Resources.LoadAll ("Icons", typeof(Texture));
			
				noOfIcons = tem.Length;
			
		}
		#endregion
		
		#region methodToGetRandomNumber
		/// <summary>
		/// The int overload excludes the maximum, so 5 icons give an index from 0 to 4; with 0
		/// icons Unity returns 0.
		/// </summary>
		public int getRandom ()
		{
						return UnityEngine.Random.Range (0, noOfIcons);
		}
		#endregion


}
