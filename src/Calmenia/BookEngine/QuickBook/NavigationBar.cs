using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calmenia.BookEngine.QuickBook{
	public class NavigationBar : MonoBehaviour, AUButtonListener, AUScalarAnimationsListener
	{
		private INavigationBar mListener; // The object whose methods will be called once an event related to Navigation occurs.
		private GameObject mPageButton; // The GameOBject which will make the navigation bar visible. It acts like a handle.
		
		//Each individual thumbnails are generated using this clone and set with its texture-thumbnail.
		private GameObject mSampleThumbnail; // Thumbnail model used to replicate thumbnails in the bookpage.
	
		/// <summary>
		/// Parented under the selected thumbnail so it moves with it. It is hidden and returned to
		/// the page button when no thumbnail is selected.
		/// </summary>
		private GameObject mThumbnailHighlight; // The object which will highlight the that appears under the current page. When a thumbnail is selected, it is the same object is 'attached' to the thumbnail.

		private GameObject mContentLayer; // Contains all the thumbnails.

        private bool mIsNavBarShown; // Used to check whether the navigation bar is shown or not. true if its shown.
	
		private Vector3 mFirstThumbnailLocation; // Assumes that the very first thumbnail should be placed at this location. If mSampleThumbnail is disabled it will be at this location 
		
		private List<GameObject> mThumbnailList = new List<GameObject>(); // All the thumbnails in the book page is stored in this list.

		public int mCurrentHighlightedThumbnailIndex = -1;
		private int mRequestedHighlightedThumbnailIndex = -1;
		bool mIsDebugging = false;

		const int m_xDelta = 30;
		/// <summary>
		/// Horizontal step between thumbnails, recomputed from the sample's width plus the 30 unit
		/// gap.
		/// </summary>
		int mThumbnail_xDelta = 346;

		private Texture2D[] mThumbnailTexArray; // Holds thumbnails in the book.
		private Texture2D mDefaultBGTexture;
		
		private int mInitialCount, mTexturesLoaded; // Counters used for loading textures from the array.

		//Parameters:
		// button - is the AUButton
		void AUButtonListener.OnButtonDown(AUButton button)
		{
			if(mIsDebugging){
				Debug.Log("NavigationBar Button down "+button.name);
			}

		}
		
		
		//Parameters:
		// button - is the AUButton
		void AUButtonListener.OnButtonUp(AUButton button)
		{   
			if(mIsDebugging){
				Debug.Log("NavigationBar Button up "+button.name);
			}
			
			if (button == mPageButton.GetComponent<AUButton>())
			{
				ToggleNavigationBar();
			}
			else {
				UpdateThumbnailHighlight (button.gameObject);
				// Thumbnail objects are named by their list index, so the name parses to the page
				// to open. The page change is reported only once the hide animation stops.
				int.TryParse(button.name, out mRequestedHighlightedThumbnailIndex);
				hideNavigationBar();
			}
		}
	
		void AUScalarAnimationsListener.OnAnimationStarted()
		{
		}
		
		void AUScalarAnimationsListener.OnAnimationStopped()
		{
			Debug.Log("Stopped" );
			
			// The listener is only told when the choice differs from the page already shown, so
			// selecting the current page or merely toggling the bar does nothing.
			if(mCurrentHighlightedThumbnailIndex!=mRequestedHighlightedThumbnailIndex)
			{
				mListener.OnThumbnailSelected(mRequestedHighlightedThumbnailIndex);
			}
		}
		
		
		void AUScalarAnimationsListener.OnAnimationPaused()
		{
		}
		
		void AUScalarAnimationsListener.OnAnimationResumed()
		{
		}
		
		void AUScalarAnimationsListener.OnAnimationUpdated()
		{
		}
		
		// Use this for initialization
		void Awake ()
		{
		
			mContentLayer = GameObject.Find("Content Layer");		
			mPageButton = this.transform.FindChild("pageButton").gameObject;

			mSampleThumbnail = GameObject.Find("thumbnail_sample") as GameObject;
			// Taken before the sample is hidden; every thumbnail is laid out from here.
			mFirstThumbnailLocation = mSampleThumbnail.transform.localPosition;
			
			mThumbnailHighlight = GameObject.Find("highlight_pg") as GameObject;
			UpdateThumbnailHighlight(null);

			UpdateThumbnailSize();

			mSampleThumbnail.gameObject.renderer.enabled = false;
		}
		
		
		// Use this for initialization
		void Start ()
		{
			mDefaultBGTexture = Resources.Load("Images/pageBG") as Texture2D;
		}
		
		
		// Update is called once per frame
		void Update ()
		{
			
		}
		
		public void setInitialCount(int count)
		{
			mInitialCount = count;
			// Must be called before thumbnails are added by path, because the array and the count
			// that triggers AllocateThumbnails come from here.
			mThumbnailTexArray = new Texture2D[count];
		}
		
		private void UpdateThumbnailSize() 
		{

			if (mSampleThumbnail.gameObject.renderer.bounds.size.x != 0.0f)
			{
				// Thumbnails are spaced by the sample's local x scale plus the gap; e.g. a scale
				// of 316 gives 316 + 30 = 346.
				mThumbnail_xDelta = (int) mSampleThumbnail.gameObject.transform.localScale.x + m_xDelta;
			}
			
		}


		public bool isNavBarVisible(){
			return mIsNavBarShown;
		}
	
		public void ToggleNavigationBar ()
		{
			if (mIsNavBarShown)
			{
				hideNavigationBar();
			} else {
				showNavigationBar();
			}
		}
	
		public void showNavigationBar()
		{
			GetComponent<AUScalarAnimations>().reverse_direction = false;
			GetComponent<AUScalarAnimations>().play();
			
			mIsNavBarShown = true;
			HighlightThumbnail(mCurrentHighlightedThumbnailIndex); // To avoid the case, where the highlight may not be placed when the bookpage is being flipped.
		}
	
		public void hideNavigationBar()
		{
			GetComponent<AUScalarAnimations>().reverse_direction = true;
			GetComponent<AUScalarAnimations>().play();
		
			mIsNavBarShown = false;
		}
		
		
		IEnumerator LoadTexture (string urlstr, int atIndex)
		{
			Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
			WWW www = new WWW(urlstr);
			yield return www;
			
			if (www.error == null) {
				www.LoadImageIntoTexture (tex);
				mThumbnailTexArray[atIndex] = tex;
				
				mTexturesLoaded++;
				
				// Thumbnails are built only after every requested texture has arrived. Failed
				// loads are not counted, so one failure stops the set from being built.
				if(mTexturesLoaded==mInitialCount)
				{
					AllocateThumbnails();
				}
			}else{
				Debug.Log("Error loading texture from "+urlstr);
			}
			
			www.Dispose();
			www = null;
			
			Resources.UnloadUnusedAssets();
				
		}
		
		
		private void AllocateThumbnails()
		{
			for(int i=0; i < mInitialCount; i++)
			{
				AddThumbnail(i, mThumbnailTexArray[i]);
			}
			
			mThumbnailTexArray = null;
		}

		private void UpdateThumbnailLocations()
		{
			Vector3 loc = mFirstThumbnailLocation;
			
			int countIncrement = 0;
			foreach(GameObject th in mThumbnailList)
			{

                th.transform.localPosition = loc;
				// Renaming after every insert or delete keeps names equal to list indices, which
				// the button handler parses.
				th.name = countIncrement.ToString();

				countIncrement ++;
               loc = loc + new Vector3(mThumbnail_xDelta, 0f, 0f);
	        }
			
			// Content width covers every thumbnail plus one trailing gap; e.g. 5 thumbnails at 346
			// give 1760.
			mContentLayer.GetComponent<AULayer>().size = new Vector2(countIncrement*mThumbnail_xDelta + m_xDelta, mContentLayer.GetComponent<AULayer>().size.y);
			
		}
		
		private void UpdateThumbnailHighlight(GameObject g)
		{
			
			if(mIsDebugging){
				Debug.Log("Highlighting object : "+g);
			}
			
			if (g == null)
			{
				mThumbnailHighlight.gameObject.renderer.enabled = false; // Might be null at startup.
				
				// Revert back the highlight as it is Page Button.
				mThumbnailHighlight.transform.parent = mPageButton.gameObject.transform;
				
				return;
			}
			
			if(mIsDebugging){
				Debug.Log("Highlighting object name : "+g.name);
			}
			mThumbnailHighlight.transform.parent = g.transform;
			mThumbnailHighlight.transform.localPosition = new Vector3(0f, 0f, 0f);
			mThumbnailHighlight.gameObject.renderer.enabled = true; // Was previously disabled. Turn it on.
		}
		
		public void HighlightThumbnail(int atIndex)
		{
			if (atIndex < 0) {
				Debug.LogError("Negative thumbnail index "+atIndex+" for highlighting.");
				return;
			}
			
			if(mIsDebugging){
				Debug.Log("NavBar: Highlighting index "+atIndex);
			}

			// An index past the end of the list hides the highlight but still becomes the current
			// index.
			GameObject g = null;
			mCurrentHighlightedThumbnailIndex = atIndex;
			mRequestedHighlightedThumbnailIndex = atIndex;
			
			if(atIndex < mThumbnailList.Count)
			{
				g = mThumbnailList[atIndex] as GameObject;
			}
			
			UpdateThumbnailHighlight(g);
		}
		
		public void HighlightThumbnail(string name){
			
			if(mIsDebugging){
				Debug.Log("Highlight with name not supported: "+name);
			}
		
			int val;
			int.TryParse(name, out val);
			HighlightThumbnail(val);
			
		}
		
		public void SetThumbnailTexture(int atIndex, Texture2D tex)
		{

			GameObject th = mThumbnailList[atIndex] as GameObject;
			th.renderer.material.mainTexture = tex;
			th.renderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;
		}

		public void SetListener(INavigationBar listener)
		{
			mListener = listener;
		}
		
		public void DeleteThumbnail(int index)
		{
			if(index < 0 ){
				Debug.LogError("Negative index "+index+"  for Thumbnail. Object not found");
				return;
			}
	
			// Indices past the end throw; only negative ones are checked.
			GameObject th = mThumbnailList[index];
			mThumbnailList.RemoveAt(index);
			
			if(mThumbnailHighlight.transform.parent == th.transform)
			{
				UpdateThumbnailHighlight(null);
			}
			
			Debug.Log("Deleted thumbnail  at index "+index);
			
			UpdateThumbnailLocations ();
			Destroy(th);
		}
		
		public void DeleteThumbnail(string name)
		{
			int index;

			int.TryParse(name, out index);
			
			if(mIsDebugging){
				Debug.Log("Deleting page "+name+" at index "+index);
			}
			
			DeleteThumbnail(index);
		}
		
		public void AddThumbnail(int atIndex)
		{
			AddThumbnail(atIndex, (Texture2D)null);
		}
		
		public void AddThumbnail(int atIndex, string texturePath)
		{
			if(texturePath==null)
			{
				// A null path counts as loaded and leaves the default background for that slot.
				mThumbnailTexArray[atIndex] = null;
				mTexturesLoaded++;
				
				if(mTexturesLoaded==mInitialCount)
				{
					AllocateThumbnails();
				}

			}else{ StartCoroutine(LoadTexture(texturePath,atIndex)); }
		}
		
		public void AddThumbnail(int atIndex, Texture2D tex)
		{
			UpdateThumbnailSize();
			
			GameObject thumb = Instantiate(mSampleThumbnail) as GameObject;
			// Clones are shown at half the sample's scale.
			thumb.transform.localScale *= 0.5f;

			thumb.name = atIndex.ToString();

			if(mIsDebugging){
				Debug.Log("Name not set, assigning as per index "+thumb.name);
			}

			if(tex==null)
			{
				thumb.renderer.material.mainTexture = mDefaultBGTexture;
			}
			else
			{
				thumb.renderer.material.mainTexture = tex;
				thumb.renderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;
			}

			thumb.transform.parent = mSampleThumbnail.transform.parent;
			thumb.gameObject.renderer.enabled = true;
			
			// Negative indices append; indices beyond Count throw from Insert.
			if(atIndex<0){
				Debug.LogError("Negative index for thumbnail. Adding thumbnail at last");
				mThumbnailList.Add(thumb);
			}
			else{
				mThumbnailList.Insert(atIndex, thumb);
			}

			UpdateThumbnailLocations ();
		}
		
		
	}


}
