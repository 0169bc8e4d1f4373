/*
 * Builds a sliding strip of page thumbnails and animates it. StartFunct must run first: it works
 * out layout values from screen size and orientation, starts one coroutine per page after page 0
 * to load its thumbnail, creates a thumbnail object and a hidden number label for each page under
 * ParentGO, and places ParentGO at min_height. textureApply shows the strip and starts the up
 * animation, which Update advances by a tenth of the travel per frame. When idle, Update polls
 * SwipeScript; a thumbnail tap hides the strip and, once the slide down ends, hands the page
 * number to PageFlipScriptObj.selectpageIndex.
 */
using UnityEngine;
using System.Collections;
using System;
using ICSharpCode.SharpZipLib.Zip;

public class NavigationScript : MonoBehaviour {

	public GameObject NavigationPref, indexPrefab;
	public GameObject ParentGO;
	/// <summary>
	/// PageArray[k] is the thumbnail object for book page k+1; its object name is that page number
	/// as text.
	/// </summary>
	public GameObject[] PageArray;
	/// <summary>
	/// navigationTexture[k] is filled by NavigationTexture_Func for page k+1 and stays null until
	/// that download finishes.
	/// </summary>
	public Texture2D[] navigationTexture;
	SwipeScript objSwipe;
	Touch touch;
	/// <summary>
	/// Static, so it is shared by every instance; it counts all pages including page 0, which gets
	/// no thumbnail, so the arrays hold noPages-1 entries.
	/// </summary>
	static int noPages;
	public GameObject PageFlipScriptGameCode;
	public PageFlipScript PageFlipScriptObj;
	public GameObject ScrollScriptGameCode;
	public NewBehaviourScript scrollObj;
	public GameObject navi_bg_go;	
	public int index;
	/// <summary>
	/// Static so NewBehaviourScript can read it as its scroll limit: the strip's x is pulled back
	/// into the range -navigationLength to 0.
	/// </summary>
	public static float navigationLength;
	public bool isNavVisible = false;	
	public GameObject navi_btn;

	/// <summary>
	/// Update advances goUpAnim and goDownAnim; only in stopAnim does it poll input through
	/// SwipeFunct.
	/// </summary>
	public enum AnimState { goUpAnim, goDownAnim, stopAnim };
	public AnimState m_anim_state = AnimState.stopAnim;
	/// <summary>
	/// World y limits of ParentGO's travel; their difference equals the background's rendered
	/// height.
	/// </summary>
	float min_height, max_height;
	float start_pos_x, start_pos_y, index_pos_y;
	Vector2 scaleRatio;
	float spacing, height;
	float screen_ratio;
	GameObject highlight_go;
	/// <summary>
	/// ParentGO's y at the end of StartFunct (min_height); the slide down and
	/// hideNavigationWithoutAnimation return it here.
	/// </summary>
	float ParentGO_pos_y;
	/// <summary>
	/// Rest y of the navigation button; it is not assigned in this class, and the button moves by
	/// the same steps as ParentGO.
	/// </summary>
	public float navi_btn_pos_y;
	/// <summary>
	/// Set when a thumbnail tap starts the hide, so the page change waits until the strip has
	/// finished sliding down.
	/// </summary>
	bool isThumbHit = false;
	string url11;

	/// <summary>
	/// Passing true turns on Input.multiTouchEnabled. StartFunct needs navi_bg_go to have been
	/// found by name; navi_btn is null-checked at every use.
	/// </summary>
	void Start () {
		objSwipe = new SwipeScript (true);
		navi_bg_go = GameObject.Find ("Navi_BG");
		navi_btn = GameObject.Find ("Navi_Button");
	}

	/// <summary>
	/// Call once, after PageFlipScriptGameCode, NavigationPref, indexPrefab and ParentGO are
	/// assigned. Orientation is read from PageFlipScriptObj.bookConfig but pages from the argument.
	/// The page list needs at least two entries, because PageArray[0] is used below.
	/// </summary>
	public void StartFunct(BookConfig bookConfig) 
	{		
		PageFlipScriptObj = PageFlipScriptGameCode.GetComponent<PageFlipScript>();
		
		// portrait mode
		if(PageFlipScriptObj.bookConfig.book.screen_orientation == "portrait")
		{
			screen_ratio = Screen.width/768.0f;
			start_pos_x =  Camera.main.ScreenToWorldPoint(new Vector2(28.6f*screen_ratio, 0)).x;
			start_pos_y = Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).y;
			scaleRatio = new Vector2 (0.665f, 0.5f);
			spacing =  Camera.main.ScreenToWorldPoint(new Vector2(53.6f*screen_ratio, 0)).x - Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).x;
			height = 0.300f;
			// A 10-pixel reference gap in world units, taken as the difference of two screen
			// points so the camera offset cancels; on a 1536-wide portrait screen screen_ratio is
			// 2, so the gap is 20 pixels.
			index_pos_y = Camera.main.ScreenToWorldPoint(new Vector2(0, 10*screen_ratio)).y - Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).y;
		}
		else // landscape mode
		{
			// Landscape scales by height against 768 and centres a 1024-wide reference area: on a
			// 1366x768 screen the ratio is 1, cWidth 1024 and extra_width 171 pixels on each side.
			float screen_ratio_1 = Screen.height/768.0f;
			float cWidth = screen_ratio_1*1024;
			float extra_width = (Screen.width - cWidth)/2;

			screen_ratio = Screen.height/768.0f;
			start_pos_x =  Camera.main.ScreenToWorldPoint(new Vector2(extra_width+13.3f*screen_ratio, 0)).x;
			start_pos_y = Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).y;
			scaleRatio = new Vector2 (1.0f, 1.33f);
			spacing =  Camera.main.ScreenToWorldPoint(new Vector2(13.3f*screen_ratio, 0)).x - Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).x;
			height = 0.512f;
			index_pos_y = Camera.main.ScreenToWorldPoint(new Vector2(0, 10*screen_ratio)).y - Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).y;
		}
		Debug.Log("Screen_ratio = " + screen_ratio);
		// portrait mode ends

		scrollObj = PageFlipScriptGameCode.GetComponent<NewBehaviourScript>();

		// Page i maps to array slot i-1, because page 0 is skipped.
		noPages = bookConfig.book.pages.Count;
		navigationTexture = new Texture2D[noPages-1];
		PageArray = new GameObject[noPages-1];

		for(int i=1;i<noPages; i++)
		{
			// Each download runs as its own coroutine, so textures arrive after this method has
			// returned.
			StartCoroutine(NavigationTexture_Func(bookConfig.book.pages[i].thumbnail_image, i));
		}
		// instantiate pages' navigation gameobjects		

		for(int i = 1; i < noPages; i++)
		{
			GameObject PageFlipScriptGameCloneObj = Instantiate(NavigationPref) as GameObject;
			
			// SwipeFunct parses this name back with int.Parse, so it must stay a plain integer.
			PageFlipScriptGameCloneObj.name = "" + i;
			
			PageFlipScriptGameCloneObj.transform.parent = ParentGO.transform;
			// Portrait passes x = 26.6 + (i-1)*153.6 with size 100x133, and landscape passes x =
			// 13.3 + (i-1)*146.3 with size 133x100; page 3 in portrait gets x 333.8.
			if(PageFlipScriptObj.bookConfig.book.screen_orientation == "portrait")
				PageFlipScriptGameCloneObj.Posi(new Vector3(26.6f + ((i-1)*153.6f), 10, 0), new Vector2 (100, 133), PageFlipScriptObj.bookConfig.book.screen_orientation);
			else
				PageFlipScriptGameCloneObj.Posi(new Vector3(13.3f + ((i-1)*146.3f), 10, 0), new Vector2 (133, 100), PageFlipScriptObj.bookConfig.book.screen_orientation);
			
			setupFBXObjectPositionAndScale(PageFlipScriptGameCloneObj);

			GameObject index = Instantiate(indexPrefab) as GameObject;
			index.GetComponent<TextMesh>().text = i+"";
			index.transform.parent = ParentGO.transform;
			
			// The label goes under its thumbnail's y by half the thumbnail's rendered height plus
			// the index_pos_y gap, at z -4.
			index.transform.localPosition = new Vector3(PageFlipScriptGameCloneObj.transform.localPosition.x, PageFlipScriptGameCloneObj.transform.localPosition.y - PageFlipScriptGameCloneObj.renderer.bounds.size.y/2 - index_pos_y, -4);

			// Labels and thumbnails start inactive; NavigationActiveTrue reactivates everything
			// under ParentGO.
			index.SetActive(false);
			PageArray[i-1] = PageFlipScriptGameCloneObj;
			PageArray[i-1].SetActive(false);
		}
		navi_bg_go.transform.parent =ParentGO.transform;
					
		if(PageFlipScriptObj.bookConfig.book.screen_orientation == "portrait")
			navi_bg_go.Posi(new Vector3(-2000, 0, 0), new Vector2 (10000, 173), PageFlipScriptObj.bookConfig.book.screen_orientation);
		else
			navi_bg_go.Posi(new Vector3(-2000, 0, 0), new Vector2 (10000, 140), PageFlipScriptObj.bookConfig.book.screen_orientation);		

		navi_bg_go.SetActive(false);

		// A second copy of the thumbnail prefab, tinted yellow, serves as the highlight. It is
		// parented to a thumbnail at 1.1 scale and local z -1, so it follows that thumbnail while
		// the strip scrolls.
		highlight_go = Instantiate(NavigationPref) as GameObject;
	
		highlight_go.transform.parent = PageArray[0].transform;
		highlight_go.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
		highlight_go.transform.localPosition = new Vector3(0, 0, -1);

		highlight_go.renderer.material.color = Color.yellow;
		highlight_go.SetActive(false);

		float navi_bg_height = navi_bg_go.renderer.bounds.size.y;
		if(PageFlipScriptObj.bookConfig.book.screen_orientation == "portrait")
		{
			float screen_ratio_1 = Screen.width/768.0f;
			float cHeight = screen_ratio_1*1024;
			// On a 1536x2304 portrait screen, screen_ratio_1 is 2, cHeight is 2048 and
			// extra_height is 128 pixels, so max_height is measured from the screen point 128
			// pixels up.
			float extra_height = (Screen.height - cHeight) / 2;

			max_height = Camera.main.ScreenToWorldPoint(new Vector2(0, extra_height)).y - navi_bg_go.transform.localPosition.y + navi_bg_height/2;
			Debug.Log("max_height = " + max_height);

			min_height = max_height - navi_bg_height;
		}
		else
		{
			max_height = Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).y - navi_bg_go.transform.localPosition.y + navi_bg_height/2;
			min_height = max_height - navi_bg_height;
		}

		// The strip starts at min_height, one background height below max_height, at z -10.
		ParentGO.transform.localPosition = new Vector3(ParentGO.transform.localPosition.x, min_height, -10);

		// The sum of the last and first thumbnail x, used as the leftmost scroll limit.
		navigationLength = PageArray[noPages - 2].transform.localPosition.x + PageArray[0].transform.localPosition.x;

		ParentGO_pos_y = ParentGO.transform.localPosition.y;
	}
	
	/// <summary>
	/// Shifts obj by half its rendered size, changes its scale, then shifts it back by half the new
	/// size. With a centred pivot this keeps the top-left corner of its bounds in place; z is
	/// forced to -4.
	/// </summary>
	void setupFBXObjectPositionAndScale(GameObject obj)
	{
		float obj_width = -obj.renderer.bounds.min.x + obj.renderer.bounds.max.x;
		float obj_height = -obj.renderer.bounds.min.y + obj.renderer.bounds.max.y;
		obj.transform.localPosition = new Vector3(obj.transform.localPosition.x - obj_width/2, obj.transform.localPosition.y + obj_height/2, -4); 

		// The new scale is (old z, 2 × old x, 1): a (1,1,1) object becomes (1,2,1).
		obj.transform.localScale = new Vector3(obj.transform.localScale.z, obj.transform.localScale.x*2, 1);

		obj_width = -obj.renderer.bounds.min.x + obj.renderer.bounds.max.x;
		obj_height = -obj.renderer.bounds.min.y + obj.renderer.bounds.max.y;
		obj.transform.localPosition = new Vector3(obj.transform.localPosition.x + obj_width/2, obj.transform.localPosition.y - obj_height/2, -4); 
	}

	/// <summary>
	/// index is 1-based; 0 or a value above noPages-1 throws IndexOutOfRangeException.
	/// </summary>
	public void setPageNumber(int index)
	{
		highlight_go.transform.parent = PageArray[index-1].transform;
		highlight_go.transform.localPosition = new Vector3(0, 0, -1);
	}

	/// <summary>
	/// Builds the path from a data directory plus urlstr: template books use UserDataDir for paths
	/// that start with PageEditor.mPageDirPrefix and BookDataDir otherwise, and other books always
	/// use BookDataDir. It then waits for the download and stores the image at slot i-1.
	/// </summary>
	IEnumerator NavigationTexture_Func(string urlstr, int i)
	{		
		Texture2D tempTT = null;
		
		QuickbookEngineArgs args = GameObject.Find(PageFlipScript.GO_ARGS_NAME).GetComponent<QuickbookEngineArgs>();
		if(PageFlipScriptObj.bookConfig.book.type == "template")
		{
			if (urlstr.StartsWith(PageEditor.mPageDirPrefix, StringComparison.Ordinal))
			{
				// url11 is one field shared by all these coroutines, but each passes it to its WWW
				// before its first yield, so later writes do not change an earlier request.
				url11 = args.UserDataDir + urlstr;
			}
			else
			{
				url11 = args.BookDataDir + urlstr;
			}
		}
		else
		{
			url11 = args.BookDataDir + urlstr;
		}			
	
		tempTT = new Texture2D(4, 4, TextureFormat.RGB24, false);					
		WWW www = new WWW(url11);			
		yield return www;			
		// LoadImageIntoTexture replaces the 4x4 texture's size and pixels with the downloaded
		// image.
		www.LoadImageIntoTexture(tempTT);			
		
		navigationTexture[i-1] = tempTT;			
		www.Dispose(); www = null; tempTT = null;			
		// Frees assets that are no longer referenced after each thumbnail arrives.
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// A tap raycasts from the mouse position. Hitting the highlight counts as hitting the
	/// thumbnail it is parented to. A thumbnail tagged "pageIndex" selects its page and starts the
	/// hide with isThumbHit set, and a tap elsewhere hides the strip if isNavVisible. A downward
	/// flick also hides it; other flicks only log.
	/// </summary>
	public void SwipeFunct()
	{
		switch (objSwipe.GetFlick()) {
		case SwipeScript.FlickType.None:
			break;
		case SwipeScript.FlickType.Touchd:
			Debug.Log("*****sss*** touch *********");
			RaycastHit hit;
			if(!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
				return;

			GameObject go = hit.collider.gameObject;
			if(go == highlight_go)
				go = highlight_go.transform.parent.gameObject;

			if(go.tag == "pageIndex")
			{
				print("Thumbnail hit received");
				index = int.Parse(go.name);
				print("PageIndex: " + go.tag);
				
				highlight_go.transform.parent = PageArray[index-1].transform;
				highlight_go.transform.localPosition = new Vector3(0, 0, -1);

				hideNavigation();
				isThumbHit = true;
			}
			else if(isNavVisible)
			{
				hideNavigation();
				isNavVisible = false;
			}
			break;
		case SwipeScript.FlickType.Up:
			Debug.Log("******ss** up *********");
			break;
		case SwipeScript.FlickType.Down:
			Debug.Log("*****ss*** Down *********");
			if(isNavVisible)
			{
				hideNavigation();
			}
			break;
		case SwipeScript.FlickType.Left:
			Debug.Log("******ss** left *********");
			break;
		case SwipeScript.FlickType.Right:
			Debug.Log("******ss** right*********");
			break;
		}
	}
	
	public void NavigationActiveTrue()
	{
		ParentGO.SetActiveRecursively(true);
		for(int i=0; i< noPages-1; i++)
		{
			// A thumbnail whose download has not finished yet still gets a null texture here.
			PageArray[i].renderer.material.mainTexture = navigationTexture[i];
		}
	}	
	
	public void NavigationActiveFalse()
	{		
		ParentGO.SetActiveRecursively(false);			
		isNavVisible = false;
	}
	
	/// <summary>
	/// Entry point for showing the strip: activate it and apply textures, then let Update slide it
	/// up.
	/// </summary>
	public void textureApply()
	{
		NavigationActiveTrue();
		m_anim_state = AnimState.goUpAnim;	
	}
	
	public void hideNavigation()
	{
		// Only starts the slide down; deactivation and any page change happen in Update when it
		// ends.
		m_anim_state = AnimState.goDownAnim;	
	}

	/// <summary>
	/// Snaps the strip and button to their rest heights and deactivates at once, leaving
	/// m_anim_state as it was.
	/// </summary>
	public void hideNavigationWithoutAnimation()
	{
		ParentGO.transform.localPosition = new Vector3(ParentGO.transform.localPosition.x, ParentGO_pos_y, ParentGO.transform.localPosition.z);
		if(navi_btn != null)
			navi_btn.transform.localPosition = new Vector3(navi_btn.transform.localPosition.x, navi_btn_pos_y, -5);
		NavigationActiveFalse();
	}

	void Update () {
		if(navi_btn != null)
		{
			navi_btn.SetActive(true);
		}
		if(m_anim_state == AnimState.stopAnim)
		{
			SwipeFunct();
		}

		if(m_anim_state == AnimState.goUpAnim)
		{	
			
			// Each frame moves a tenth of the travel. The step that would reach max_height is
			// replaced by a snap to ParentGO_pos_y plus the full travel, so a slide from
			// min_height takes about ten frames.
			if(ParentGO.transform.localPosition.y + (max_height - min_height)/10.0f < max_height)
			{
				ParentGO.transform.localPosition = new Vector3(ParentGO.transform.localPosition.x, ParentGO.transform.localPosition.y + (max_height - min_height)/10.0f, ParentGO.transform.localPosition.z);
				if(navi_btn != null)
					navi_btn.transform.localPosition = new Vector3(navi_btn.transform.localPosition.x, navi_btn.transform.localPosition.y + (max_height - min_height)/10.0f, -5);
			}
			else
			{
				ParentGO.transform.localPosition = new Vector3(ParentGO.transform.localPosition.x, ParentGO_pos_y+(max_height - min_height), ParentGO.transform.localPosition.z);

				if(navi_btn != null)
					navi_btn.transform.localPosition = new Vector3(navi_btn.transform.localPosition.x, navi_btn_pos_y + (max_height - min_height), -5);
				m_anim_state = AnimState.stopAnim;
			}
		}
		else if(m_anim_state == AnimState.goDownAnim)
		{
			// Mirrors the climb: steps down until the next step would reach min_height, then snaps
			// to the rest heights.
			if(ParentGO.transform.localPosition.y - (max_height - min_height)/10.0f > min_height)
			{
				ParentGO.transform.localPosition = new Vector3(ParentGO.transform.localPosition.x, ParentGO.transform.localPosition.y - (max_height - min_height)/10.0f, ParentGO.transform.localPosition.z);

				if(navi_btn != null)
					navi_btn.transform.localPosition = new Vector3(navi_btn.transform.localPosition.x, navi_btn.transform.localPosition.y - (max_height - min_height)/10.0f, -5);
			}
			else
			{
				ParentGO.transform.localPosition = new Vector3(ParentGO.transform.localPosition.x, ParentGO_pos_y, ParentGO.transform.localPosition.z);
				
				if(navi_btn != null)
					navi_btn.transform.localPosition = new Vector3(navi_btn.transform.localPosition.x, navi_btn_pos_y, -5);
				m_anim_state = AnimState.stopAnim;
				// The strip is deactivated first; the page switch happens only if a thumbnail tap
				// started this hide.
				NavigationActiveFalse();
				if(isThumbHit)
				{
					isThumbHit = false;
					PageFlipScriptObj.selectpageIndex(index);
				}
			}
		}

	}
}
