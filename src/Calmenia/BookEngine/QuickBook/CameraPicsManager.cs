/*
 * Manages up to five user-added camera pictures on the active page: selecting, gesture-editing,
 * deleting, renumbering, and saving or loading them as a per-page JSON file plus PNGs. Pictures
 * are children of this object named "pics" plus a 0-based index, and mNextPicIndex tracks the
 * highest index in use. Update turns clicks into ActivatePicture, DeactivateActivePicture or
 * DeleteActivePicture, and deleting renumbers the higher pictures. Loading reads the JSON through
 * a coroutine, then starts one texture coroutine per entry, each counted in the shared Coroutines
 * manager. setPageEditor must be called before loading, saving or SetCameraMode, since all three
 * read mPageEditor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.IO;

namespace Calmenia.BookEngine.QuickBook
{
public class CameraPicsManager : MonoBehaviour{

	public class CameraImage{
		public string mFilePath;
		public string mPosition;
		public string mRotation;
		public string mScale;
	};

	/// <summary>
	/// Picture indices run from 0 to 4, and adding a sixth picture first removes "pics0".
	/// </summary>
	private const int MAX_NUM_OF_ALLOWED_PIC = 5;
	/// <summary>
	/// Highest picture index in use; -1 means the page has no pictures, so the next AddPhoto gets
	/// index 0.
	/// </summary>
	int mNextPicIndex = -1;
	private const string PICTURE_NAME_PREFIX = "pics";
	ICameraPicsManager mListener;
	/// <summary>
	/// Set on the first selection and on AddPhoto, and cleared after a save, so unchanged pages are
	/// not rewritten.
	/// </summary>
	bool mIsPictureModified = false;
	bool mIsCameratModeActive = false;
	PageEditor mPageEditor;
	Coroutines mCoroutineManager;
	public GameObject mActivePic = null;
	List<CameraImage> mCameraImageList = new List<CameraImage>();
	RaycastHit hit = new RaycastHit();
	GameObject mDeleteButton = null;
	public string mCurrentDirPath;
	public GameObject mPicsPrefab;
	bool mIsDebugMode = false;
	
	void MyDebugLog(string s)
	{
		if(mIsDebugMode)
		{
			Debug.Log (s);
		}
	}

	// Use this for initialization
	void Start () {
		mDeleteButton = GameObject.Find ("PicsDeleteButton");
		// Scaled once here, so the button ends up at twice its scene size.
		mDeleteButton.transform.localScale *= 2;
		mCoroutineManager =  GameObject.Find ("CoroutineManager").GetComponent<Coroutines> ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!mIsCameratModeActive)
		{
			return;
		}
		// A click on the delete button deletes the active picture, a click on another picture
		// moves the selection to it, and any other click clears the selection.
		if (Input.GetMouseButtonDown(0))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			Physics.Raycast(ray, out hit);
			if (hit.collider != null && hit.collider.gameObject.name == "PicsDeleteButton")
			 {
				//Check for delete button
				 DeleteActivePicture();
			 }
			else if (hit.collider != null && hit.collider.gameObject.name.Contains(PICTURE_NAME_PREFIX)
				&&  hit.collider.gameObject.name != "PicsManager")
			{
				//Check if index is valid and this is a valid image
				if(mActivePic != hit.collider.gameObject)
				{
					DeactivateActivePicture();
					ActivatePicture(hit.collider.gameObject);
				}	
			}
			else
			{
 				DeactivateActivePicture();
				mActivePic = null;
			}
		}
		if(mDeleteButton !=null && mActivePic !=null)
		{
			// Keeps the delete button on the active picture, offset 2 units further along negative
			// z than that picture.
			mDeleteButton.transform.position = mActivePic.transform.position + new Vector3(0, 0 , -2);
		}
	}
	
	public void EnableGestureOnPicture(GameObject g)
	{
		if(g.GetComponent<AUGesture>() == null)
		{
			g.AddComponent<AUGesture>();
		}
		// Assumes the picture already has an AULayer, since only AUGesture is added when missing.
		g.GetComponent<AULayer>().maxTouches = 2;
		g.GetComponent<AULayer>().anchor = AULayer.Anchor.Center;
		AUGesture gesture = g.GetComponent<AUGesture>();
		gesture.enabled = true;
		gesture.minScaleX = gesture.minScaleY = 0.01f;
		// Lets a picture shrink to 0.01 and grow up to four times the screen size on each axis.
		gesture.maxScaleX =  Screen.width * 4;
		gesture.maxScaleY = Screen.height * 4;
	}
	
	void DisableGestureOnPicture(GameObject g)
	{
		if(g.GetComponent<AUGesture>() != null)
		{
			g.GetComponent<AUGesture>().enabled = false;
		}
	}
	
	 void ActivateDeleteButton()
	 {
		if (mDeleteButton == null) return;
		
		mDeleteButton.renderer.enabled = true;
		mDeleteButton.gameObject.GetComponent<BoxCollider>().enabled = true;
	 }
	
	void DeactivateDeleteButton()
	{
		if(mDeleteButton == null) return;
		
		// Puts the button back under this manager, so it is a child here; saveCameraImagesToJson
		// and resetCameraImages skip it by name.
		mDeleteButton.transform.parent = this.transform;
		mDeleteButton.renderer.enabled = false;
		mDeleteButton.gameObject.GetComponent<BoxCollider>().enabled = false;
	}
	
	void ActivatePicture(GameObject g)
	{
		mActivePic = g;
		MyDebugLog("Activating " + mActivePic.name);
		// The listener's OnPictureSelected fires only on the first selection after a load or save,
		// because a save clears the flag again.
		if(!mIsPictureModified)
		{
			mIsPictureModified = true;
			mListener.OnPictureSelected();
		}
		MyDebugLog("Clicked picture = " + mActivePic.name);
		EnableGestureOnPicture(mActivePic);
		ActivateDeleteButton();
	}

	void DeactivateActivePicture()
	{
		// Leaves mActivePic set, so callers clear it themselves when needed.
		if(mActivePic == null) return;
		
		MyDebugLog("Deactivating " + mActivePic.name);
		DeactivateDeleteButton();
		DisableGestureOnPicture(mActivePic);
		mListener.OnPictureDeselected();
	}
	
	void DeleteActivePicture()
	{	
		if(mActivePic == null) return;
		
		// Read before Destroy so the renumbering below knows which slot was freed.
		int tempPicIndex = GetPicIndexFromName(mActivePic.name);
		MyDebugLog("Deleting " +mActivePic.name);
		DeactivateActivePicture();
		Object.Destroy(mActivePic);
		mActivePic = null;
		// Example: with pics0 to pics3, deleting pics1 lowers mNextPicIndex from 3 to 2 and
		// renames pics2 to pics1 and pics3 to pics2.
		if(tempPicIndex >=0 && tempPicIndex < MAX_NUM_OF_ALLOWED_PIC)
		{
			UpdateAllPictureIndex(tempPicIndex);
		}
	}
	
	public void SetListener(ICameraPicsManager listener)
	{
		mListener = listener;
	}
	
	public void SetCameraMode(bool flag)
	{
		MyDebugLog("Setting camera mode to " + flag);
		// Turns the colliders of objects tagged "pics" on or off through the page editor, and
		// every mode change also clears the selection.
		mPageEditor.ToggleObjectColliderWithTag(PICTURE_NAME_PREFIX, flag);
		mIsCameratModeActive = flag;
		DeactivateActivePicture();
		mActivePic = null;
	}
	
	public void setPageEditor(PageEditor pe)
	{
		mPageEditor = pe;
	}
	
	int GetPicIndexFromName(string name)
	{
		string substr = name.Substring(PICTURE_NAME_PREFIX.Length);
		MyDebugLog("Parsing the index from string " + substr);
		MyDebugLog("Prefix  = " + name.Substring(0, PICTURE_NAME_PREFIX.Length));
		// Comparison is case-sensitive, so "PicsDeleteButton" gives -1 and is never renamed; a
		// name that has the prefix but no number after it would make int.Parse throw.
		if(name.Substring(0 ,PICTURE_NAME_PREFIX.Length) != PICTURE_NAME_PREFIX )
		{
			return -1;
		}
		MyDebugLog("Returning number " + int.Parse(substr));
		return int.Parse(substr);
	}
	
	void UpdateAllPictureIndex(int updateFromIndex)
	{
		MyDebugLog("Updating picture index from " + updateFromIndex);
		// One slot has been freed, so the highest index in use drops by one before the higher
		// names shift down.
		mNextPicIndex--;
		foreach(Transform child in this.transform)
		{
			int index = GetPicIndexFromName(child.name);
			MyDebugLog("Found child " + child + " with index "+ index);
			// Destroy takes effect at the end of the frame, so the removed picture can still be
			// visited here; its index is not above updateFromIndex, so it is not renamed.
			if(index > updateFromIndex)
			{
				string prefix = PICTURE_NAME_PREFIX;
				child.name = prefix + (index-1);
				MyDebugLog("Renamed the child to "+ child);
			}
			else
			{
				MyDebugLog("Ignoring the child "+ child);
			}
		}
	}
	
	void DeleteOldestPicture()
	{
		string name = PICTURE_NAME_PREFIX + "0";
		Debug.Log("inside delete oldest picture. Finding pic with name " + name); 
		GameObject picToDelete = GameObject.Find(name);
		if(picToDelete == null)
		{
			Debug.LogError("Could not find picture with name " + name + " to delete it");
			return;
		}
		Object.Destroy(picToDelete);
		// Shifts pics1 to pics4 down to pics0 to pics3.
		UpdateAllPictureIndex(0);
	}
	
	int GetNextPicNumber()
	{
		mNextPicIndex++;
		// Example: with five pictures, mNextPicIndex goes from 4 to 5, deleting the oldest brings
		// it back to 4, and the new photo becomes pics4.
		if(mNextPicIndex >= MAX_NUM_OF_ALLOWED_PIC)
		{
			Debug.Log("Max number of pictures already loaded, deleting the oldest");
			DeleteOldestPicture();
		}
		return mNextPicIndex;
	}

	public void AddPhoto(GameObject go)
	{
		int picIndex = GetNextPicNumber();
		mIsPictureModified = true;
		go.name = PICTURE_NAME_PREFIX + picIndex;
		// Puts each picture at z = -index - 1, so pics0 sits at -1 and pics4 at -5.
		go.transform.localPosition= new Vector3 (go.transform.localPosition.x,go.transform.localPosition.y,-1 * picIndex - 1);
		DisableGestureOnPicture(go);
		go.GetComponent<AULayer>().swallowsTouches =false;
		go.transform.parent =  this.transform;
	}

	public void loadCameraImagesFromJson(string path)
	{
		// Clears the current pictures first, so a page without a JSON file shows none.
		resetCameraImages();
		// Files live in the page's "Camera" folder, and the JSON is named after the page, for
		// example pg2.json for page 2.
		mCurrentDirPath = path + PageEditor.mPageDirPrefix + mPageEditor.mActivePageIndex.ToString() + "/Camera/";
		string filePath = mCurrentDirPath + "pg" + mPageEditor.mActivePageIndex.ToString() + ".json";

		//If json exists, load camera images from it.
		if(File.Exists(UrlUtils.GetLocalPathFromLocalFileUrl(filePath)))
		{
			StartCoroutine (loadJSONToString(filePath));
		}
		//else no camera images are loaded, just return with out doing anything
	}
	
	public void addCameraImageToList(GameObject go, string filepath)
	{
		Texture2D t = go.renderer.material.mainTexture as Texture2D;
		GameObject.Find ("Scene").GetComponent<FileIO> ().SaveTextureAsPng (t, filepath);
		CameraImage mCameraImg = new CameraImage();
		// Stored relative to mCurrentDirPath; the count matches the save loop's index because the
		// list is cleared before that loop, for example the third picture on page 2 becomes
		// "pg2pics2.png".
		mCameraImg.mFilePath = "pg"+  mPageEditor.mActivePageIndex + PICTURE_NAME_PREFIX + mCameraImageList.Count + ".png";
		// Written as "page(x px, y px)" strings, which LoadTexture reads back through Position;
		// only the z rotation is kept.
		mCameraImg.mPosition = "page(" + go.transform.localPosition.x + "px, "+ go.transform.localPosition.y +"px)";
		mCameraImg.mScale = "page(" + go.transform.localScale.x + "px, "+ go.transform.localScale.y +"px)";
		mCameraImg.mRotation = go.transform.localEulerAngles.z.ToString();
		mCameraImageList.Add(mCameraImg);
	}
	public void saveCameraImagesToJson(string path)
	{
		if(!mIsPictureModified)
		{
			MyDebugLog("No camera data changed, not saving camera json.");
			return;
		}
	   
		mCurrentDirPath = path + PageEditor.mPageDirPrefix + mPageEditor.mActivePageIndex.ToString() + "/Camera/";
		mCameraImageList.Clear();
		int index = 0;
		// Files are numbered in child order rather than by picture name.
		foreach(Transform child in GameObject.Find("PicsManager").transform)
		{
			if(child.gameObject.name != "PicsDeleteButton") {
				string picPath = mCurrentDirPath +  "pg" + mPageEditor.mActivePageIndex + PICTURE_NAME_PREFIX + index + ".png";
				addCameraImageToList (child.gameObject, picPath);
				index ++;
			}
		}
		string fileName = mCurrentDirPath + "pg" + mPageEditor.mActivePageIndex.ToString() + ".json";
		string jsonString = JsonMapper.ToJson (mCameraImageList);
		MyDebugLog("REsult for Camera image list= " + jsonString);
		
		GameObject.Find ("Scene").GetComponent<FileIO>().SaveTextToFile(jsonString, fileName);

		mIsPictureModified = false;
	}

	public void resetCameraImages()
	{
		// Delete all gameobject
		foreach(Transform child in GameObject.Find("PicsManager").transform){
			if(child.gameObject.name != "PicsDeleteButton") {
				Destroy (child.gameObject);
			}
		}
		// Swapping in a new list makes pending LoadTexture coroutines see their captured list as
		// stale, so they skip building pictures.
		mCameraImageList = new List<CameraImage>();
		mNextPicIndex = -1;
	}

	IEnumerator loadJSONToString(string fileName) {
		WWW www = new WWW (fileName);
		yield return www;
		 
	    if (www.isDone) {
			string jsonString = www.text;
			parseJSON(jsonString );
		}
		www.Dispose ();
		www = null;
	}

	void parseJSON(string jsonString ){
		mCameraImageList = JsonMapper.ToObject<List<CameraImage>> (jsonString);
		
		for(int index = 0; index < mCameraImageList.Count; index++)
		{
			mCoroutineManager.IncrementCoroutineStatus(Coroutines.CoroutinesType.CameraImages);
			StartCoroutine(LoadTexture(mCurrentDirPath + mCameraImageList[index].mFilePath, index));
			// Leaves mNextPicIndex at Count - 1, so a later AddPhoto continues after the loaded
			// pictures.
			mNextPicIndex = index;
		}
	}
	
	IEnumerator LoadTexture(string urlstr, int index)
    {
		  Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
          WWW www = new WWW(urlstr);
          // Captured before the yield, so the code after the download can tell whether a reset or
          // a new load replaced the list meanwhile.
          List<CameraImage> imageList = mCameraImageList;
          yield return www;
          bool isCurrent = imageList == mCameraImageList && index < imageList.Count;
          if(www.error == null && isCurrent)
          {
			  www.LoadImageIntoTexture(tex);
			  GameObject tempGO = Object.Instantiate(mPicsPrefab) as GameObject;
			  tempGO.name = PICTURE_NAME_PREFIX + index;
			  tempGO.renderer.material.mainTexture = tex;
			  tempGO.GetComponent<AULayer>().swallowsTouches =false;
			  tempGO.transform.parent =  GameObject.Find("PicsManager").transform;
			  Position pos = new Position(mCameraImageList[index].mPosition);
			  tempGO.transform.localPosition = new Vector3(pos.x, pos.y, -1 -index);
			  Position scale = new Position(mCameraImageList[index].mScale);
			  tempGO.transform.localScale = new Vector3(scale.x, scale.y, 1);
			  tempGO.transform.localEulerAngles = new Vector3 (0, 0, float.Parse(mCameraImageList[index].mRotation));
          }
          // The counter is decremented even for failed or stale loads, so the loading count still
          // returns to zero.
          mCoroutineManager.DecrementCoroutineStatus(Coroutines.CoroutinesType.CameraImages);
		  // Camera mode is switched off when the coroutine for the final list entry finishes.
		  if(isCurrent && index == mCameraImageList.Count -1)
		  {
			   SetCameraMode(false);
		  }
     }
}
}
