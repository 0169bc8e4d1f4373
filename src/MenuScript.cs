/*
 * Loads the shared fonts into statics and fills the store and library menu label arrays at start.
 * Then, on each frame once the horizontal strip has finished loading, it places the menu button
 * rectangle just below the cover flow.
 */
using UnityEngine;






public class MenuScript : MonoBehaviour {
	
	
	public static Font fontObj,groupfontobj,groupDes,shortDes,fontObjTitle,fontBold,fontLight,fontNormal,popButton;
	
	//--------------------------//
	
	public Rect menuBtnRect;
	public static int menuHeight=40;
	public string[] menuStripStore,menuStripLibrary;
	GUITouchScroll menuObj;
	int mIndex;
	public int menuStartY;
	
	void Start () {	
		
		menuStripStore=new string[6];
		menuStripLibrary=new string[5];
		
		
		
		fontBold=(Font)Resources.Load("Fonts/final_fonts/helveticaneuebold_20");
		popButton=(Font)Resources.Load("Fonts/final_fonts/helveticaneuebold_14");
		fontLight = (Font)Resources.Load("Fonts/final_fonts/Helvetica_13");
		fontObj=(Font)Resources.Load("Fonts/final_fonts/Helvetica-Light_16");
		fontObjTitle=(Font)Resources.Load("Fonts/fontObjTitle");
                
        groupfontobj = (Font)Resources.Load("Fonts/final_fonts/Helvetica_18");
        groupDes = (Font)Resources.Load("Fonts/final_fonts/Helvetica_13");
         
        shortDes = (Font)Resources.Load("Fonts/final_fonts/helvetica"); 
		

		// The loop runs over the six store slots; the library array has only five, so case 5
		// writes to the store array alone, and the first and last slots of each array stay empty.
		for(int i=0;i<menuStripStore.Length;i++)
		{	
					
					
					switch(i)
				{	
					
					case 0:
					menuStripStore[0]=string.Empty;
					menuStripLibrary[0]=string.Empty;
					break;
					
					case 1:		
					menuStripStore[1]="Featured";
					menuStripLibrary[1]="Alphabetical";
					break;
					
					case 2:
					menuStripStore[2]="Subscriptions";
					menuStripLibrary[2]="Recently Read";
					break;
		
					case 3:
					menuStripStore[3]="All by Name";
					menuStripLibrary[3]="Most Read";
					break;
					
					case 4:	
					menuStripStore[4]="All by Date";
					menuStripLibrary[4]=string.Empty;
					break;
					
					case 5:
					menuStripStore[5]=string.Empty;
					break;
	
			}
			
		}
			
		
		
	}
	
	void Update () {
			
		if(HorizontalScroll.isHorLoadingDone){
		// Waits for isHorLoadingDone so objectsHeight already holds the scaled value; with 240, 5,
		// 80 and 40 this gives 240 + 10 + 80 + 13 = 343, the last term using integer division.
		menuStartY=HorizontalScroll.objectsHeight+(HorizontalScroll.marginRight*2)+ HeaderUIScript.headerHeight +(menuHeight/3);
		 
		menuBtnRect=new Rect(VerticalScroll.startX,menuStartY,(Screen.width/6),menuHeight);
		}			
	
	}
	
	
	
}
