/*
 * Shows a pop-up definition bubble for a word, either as wrapped text or as a downloaded picture,
 * under a shared "DictionaryManager" object. The caller sets the mode, the data path and the
 * screen position. setWord then starts a coroutine that downloads from the data path, builds a
 * background prefab under the manager, clamps the position so the bubble stays on screen, places
 * the manager there and asks QBDictionaryManager to start its animation. While the bubble is up, a
 * left click anywhere except on the "DictionaryBG" object asks the manager to free the dictionary
 * objects.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.QuickBook
{
    public class QBDictionary : MonoBehaviour
    {
        private Vector2 mPosition;
        private string mWord;
        private GameObject mBG;
        private GameObject mManager;
        private Texture2D mTexture;
		private string mImageDataPath;
		/// <summary>
		/// Any value other than "dictionary" selects the picture path in setWord.
		/// </summary>
		private string mDictionaryMode = "dictionary";
        // Use this for initialization
        void Start()
        {
            mManager = GameObject.Find("DictionaryManager");
            // ShowPicDefinition runs only after a successful download, which replaces this texture
            // first.
            mTexture = Resources.Load("wordbubble") as Texture2D;
        }
        
        // Update is called once per frame
        void Update()
        {
            if(Input.GetMouseButtonDown(0))
            {
                 Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                 RaycastHit hit;
                 if(Physics.Raycast(ray, out hit))
                 {
                        // Clicks on the text background keep the bubble open. A click on nothing,
                        // or on any other collider, falls through and frees it.
                        if(hit.collider.gameObject.name == "DictionaryBG")
                        {
                            return;
                        }
                 }
						
						mManager.GetComponent<QBDictionaryManager>().freeDictionaryObjects();

            }
        }
        
        public void setDictionaryMode(string mode)
        {
          mDictionaryMode = mode;
        }
        
        public void setImageDataPath(string path)
        {
            mImageDataPath = path; 
        }
        
        public void setPosition(Vector2 pos)
        {
            mPosition = pos;
        }
        
        /// <summary>
        /// Loading starts at once, so setDictionaryMode, setImageDataPath and setPosition must be
        /// called before this.
        /// </summary>
        public void setWord(string word)
        {
            mWord = word;
            if(mDictionaryMode == "dictionary")
            {
                StartCoroutine(showTextDefinition());
            } else {
                StartCoroutine(LoadPicTexture());
            }
        }
		 
	    IEnumerator LoadPicTexture(){
			Texture2D tex = null;
	        string url = mImageDataPath;
	        Debug.Log(url);
			// The 4x4 size is only a placeholder, because LoadImageIntoTexture resizes the texture
			// to the downloaded image.
			tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
	    	WWW www = new WWW(url); 
	         yield return www;
	         if (www.error == null) {
	           www.LoadImageIntoTexture(tex);
				mTexture = tex;
				StartCoroutine(ShowPicDefinition());
	         }
	         else{
	            Debug.Log("URL Error :: "+ www.error);
	         }
			
	     }
        
        IEnumerator ShowPicDefinition()
        {
				mBG = Instantiate(Resources.Load("PictionaryObjectPrefab") as GameObject) as GameObject;
				mBG.transform.parent = mManager.transform;
				mBG.transform.localPosition = new Vector3();
				
				yield return null;
				
				// Divides the screen height by a 768 (landscape) or 1024 (portrait) reference to
				// get pixels per reference unit. For example, a landscape screen 1536 pixels high
				// gives 2.
				float scalefactor = 1;
				if(mManager.GetComponent<QBDictionaryManager>().getOrientation()=="landscape")
	            {
	                scalefactor = Screen.height / 768.0f;
	            }
	            else
	            {
	                scalefactor = Screen.height / 1024.0f;
	            }
				
				float width = mTexture.width * scalefactor;
	            float height = mTexture.height * scalefactor;
	           
	            //if width or height is bigger than 300, resize the texture, maintaining the aspect ratio
	            if(width > 300 * scalefactor && height > 300 * scalefactor)
	            {
	                if(width > height)
	                {
	                    height = height * (300 * scalefactor / width);
	                    width = 300 * scalefactor;
	                } else {
	                    width = width * (300 * scalefactor / height);
	                    height = 300 * scalefactor;
	                }
	            }
	            else if(width > 300 * scalefactor && height < 300 * scalefactor)
	            {
	                height = height * (300 * scalefactor / width);
	                width = 300 * scalefactor;
	            } else if(height > 300 * scalefactor && width < 300 * scalefactor)
	            {
	                width = width * (300 * scalefactor / height);
	                height = 300 * scalefactor;
	            }
	            
	            // Keeps the bubble's centre at least half its size plus the border (Border1
	            // horizontally, Border vertically) from each screen edge, with an extra 10 pixels
	            // added when it has to move.
	            if (mPosition.x < width / 2 + GameObjectExtensions.Border1) {
	                mPosition = new Vector2(width / 2 + GameObjectExtensions.Border1 + 10, mPosition.y);
	            }
	            if (mPosition.x > Screen.width - width / 2 - GameObjectExtensions.Border1) {
	                mPosition = new Vector2(Screen.width - width / 2 - GameObjectExtensions.Border1 - 10, mPosition.y);
	            }
	            if (mPosition.y < height / 2 + GameObjectExtensions.Border) {
	                mPosition = new Vector2(mPosition.x, height / 2 +  10 + GameObjectExtensions.Border);
	            }
	            if (mPosition.y > Screen.height - height / 2 - GameObjectExtensions.Border) {
	                mPosition = new Vector2(mPosition.x, Screen.height - height / 2 -  10 - GameObjectExtensions.Border);
	            }
				mBG.renderer.material.mainTexture = mTexture;
				// Converts back to reference units (300x150 in the example). The localScale then
				// maps these onto the 1024x768 or 768x1024 reference screen, multiplied by
				// HomePage.ScalingUp.
				width = width / scalefactor;
				height = height / scalefactor;
				if(mManager.GetComponent<QBDictionaryManager>().getOrientation()=="landscape")
				{
					mBG.transform.localScale = new Vector3(((HomePage.ScalingUp.x * width) / 1024), ((HomePage.ScalingUp.z * height) / 768), ((HomePage.ScalingUp.z * height) / 768));
				}
				else
				{
					mBG.transform.localScale = new Vector3(((HomePage.ScalingUp.x * width) / 768), ((HomePage.ScalingUp.z * height) / 1024), ((HomePage.ScalingUp.z * height) / 1024));
				}
				
	            // Converts the clamped screen point to a world point, then forces z to -10. The
	            // manager's scale is zeroed before startAnimation is called.
	            mManager.transform.localPosition = Camera.main.ScreenToWorldPoint(new Vector3(mPosition.x, mPosition.y, 0));
				mManager.transform.localPosition = new Vector3(mManager.transform.localPosition.x,mManager.transform.localPosition.y,-10);
	            
	            mManager.transform.localScale = new Vector3(0,0,0);
				mBG.renderer.enabled = true;
				mManager.GetComponent<QBDictionaryManager>().startAnimation();
        }
        
        IEnumerator showTextDefinition()
        {
            mManager = GameObject.Find("DictionaryManager");
            // Restores unit scale, because both show paths leave the manager at zero scale, and
            // the text bounds measured below are taken while the text is the manager's child.
            mManager.transform.localScale = new Vector3(1,1,1);
            mBG = Instantiate(Resources.Load("DictionaryBGPrefab") as GameObject) as GameObject;
			// Update checks this name to keep the bubble open on clicks inside it.
			mBG.name = "DictionaryBG";
            mBG.transform.parent = mManager.transform;
            mBG.transform.localPosition = new Vector3();
            string filepath = null;
            filepath = mImageDataPath;
            
            string text = null;
			// In this mode, mImageDataPath points at the definition text rather than at an image.
			WWW www = new WWW(filepath);
			yield return www;

			if(www.isDone)
			{
				text = www.text;
				
                base.gameObject.transform.parent = mManager.transform;
                // Wraps the definition into lines of at least 30 characters, broken at the next
                // space, before measuring it.
                base.gameObject.GetComponent<TextMesh>().text = Format(text,30);
                base.gameObject.renderer.material.color = Color.white;
                base.gameObject.transform.localScale = new Vector3(0.3f,0.3f,0.3f);
                base.gameObject.transform.localPosition = new Vector3(0,0,-3);
                
                
                // Projects the width and height of the text's world-space bounds through the
                // camera and subtracts the projected origin. This gives the text's size in screen
                // pixels for the clamping below.
                float minx = Camera.main.WorldToScreenPoint(new Vector2(base.gameObject.GetComponent<TextMesh>().renderer.bounds.size.x,0)).x - Camera.main.WorldToScreenPoint(new Vector2(0,0)).x;
                float miny = Camera.main.WorldToScreenPoint(new Vector2(0,base.gameObject.GetComponent<TextMesh>().renderer.bounds.size.y)).y - Camera.main.WorldToScreenPoint(new Vector2(0,0)).y;
                
                
                
                if(mPosition.x < minx / 2 + GameObjectExtensions.Border1)
                {
                    mPosition = new Vector2(minx / 2 + 10 + GameObjectExtensions.Border1,mPosition.y);
                }	
                if(mPosition.x > Screen.width - minx / 2  - GameObjectExtensions.Border1)
                {
                    mPosition = new Vector2(Screen.width - minx / 2 - 10 - GameObjectExtensions.Border1,mPosition.y);
                }
                if(mPosition.y < miny / 2 + GameObjectExtensions.Border)
                {
                    mPosition = new Vector2(mPosition.x, miny / 2 + 10 + GameObjectExtensions.Border);
                }
                if(mPosition.y > Screen.height - miny / 2 - GameObjectExtensions.Border)
                 {
                    mPosition = new Vector2(mPosition.x, Screen.height - miny / 2 -  10 - GameObjectExtensions.Border);
                }
                
                 Debug.Log("size = "+ base.gameObject.renderer.bounds.size);
                // Makes the background 1.7 times as wide and 2.5 times as tall as the scaled text.
                mBG.transform.localScale = new Vector3(base.gameObject.renderer.bounds.size.x * 1.7f,base.gameObject.renderer.bounds.size.y * 2.5f, 1);
            	mManager.transform.localPosition = Camera.main.ScreenToWorldPoint(new Vector3(mPosition.x, mPosition.y, 0));
				mManager.transform.localPosition = new Vector3(mManager.transform.localPosition.x, mManager.transform.localPosition.y,-10);
           
                mManager.transform.localScale = new Vector3(0,0,0);
                base.gameObject.renderer.enabled = true;
                mBG.renderer.enabled = true;
                mManager.GetComponent<QBDictionaryManager>().startAnimation();
                
                // When the text is taller than the screen minus both borders, this turns on the
                // manager's DictionaryScroll and stretches the background five times further in
                // height.
                if(miny > Screen.height - 2*GameObjectExtensions.Border)
                {
                  mManager.GetComponent<DictionaryScroll>().m_to_scroll = true;
                  mBG.transform.localScale = new Vector3(mBG.transform.localScale.x,mBG.transform.localScale.y* 5, 1);
                }
                else
                {
                  mManager.GetComponent<DictionaryScroll>().m_to_scroll = false;
                }
                
                // Converts the text height from screen pixels back to world units for the manager.
                mManager.GetComponent<QBDictionaryManager>().mHeight = Camera.main.ScreenToWorldPoint(new Vector3(0,miny,0)).y - Camera.main.ScreenToWorldPoint(new Vector3(0,0,0)).y;
				
			}
			www.Dispose();
			www = null;
        }
        
        /// <summary>
        /// Returns the length of the next chunk starting at index. When fewer than size characters
        /// remain, that is the rest of the string. Otherwise it is size characters, extended up to
        /// the next space or to the end. For "hello world" with index 0 and size 3, it scans from
        /// position 3 to the space at 5 and returns 5.
        /// </summary>
        int parseSpace(string s, int index, int size)
        {
            if(s.Length - index < size)
                return s.Length - index;
                
            int i = index+size;
            while(i < s.Length && s[i] != ' ')
                i++;
            
            return i-index;
        }
        
        /// <summary>
        /// Breaks source into lines of at least size characters that end at a space, drops that
        /// space and appends a newline after every line, including the last one. With size 3, "aaaa
        /// bb cc" gives "aaaa\nbb cc\n", and an empty source gives an empty string.
        /// </summary>
        string Format(string source, int size)
        {
            string result = string.Empty;
            int i = 0;
            while(i < source.Length)
            {
                int n = parseSpace(source,i,size);
                result += source.Substring(i,n) + "\n";
                i += n+1;
            }
            
            return result;
        }
    }
}
