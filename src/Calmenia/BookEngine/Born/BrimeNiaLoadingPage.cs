/*
 * Runs the book's startup sequence. After a short pause it applies the screen orientation from the
 * book config and notifies PageManager that it can attach and has launched. It then waits for the
 * screen to match that orientation, loads user preferences, and loads the asset bundles and the
 * first page's level. Awake starts parseJSON directly, while loadJSONToString fetches a file with
 * WWW and passes its text to parseJSON. All configuration comes from PageManager.Instance.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaLoadingPage : MonoBehaviour
	{
		/// <summary>
		/// Index into the config's pages list of the page loaded first.
		/// </summary>
		private int _start_page_index = 0;
		
		private GameObject _splash_screen1 = null;
		private GameObject _splash_screen2 = null;


		private void Awake ()
		{
			_splash_screen1 = GameObject.Find("LoadingPage");
            StartCoroutine(parseJSON(string.Empty));
		}
		
		public IEnumerator loadJSONToString(string fileName)
		{
			WWW www = new WWW(fileName);
			
			yield return www;
			
			if (www.isDone)
			{
                Debug.Log("enter loadJSONToString");
                string jsonString = www.text;
				
				StartCoroutine(parseJSON(jsonString));
			}
			
			// Dispose runs whether or not the request reported done.
			www.Dispose();
			www = null;
		}
		
		public IEnumerator parseJSON(string jsonString)
		{
			yield return new WaitForSeconds (1.0F);
            
            string bookOrientation = PageManager.Instance.bookConfig.book.screen_orientation;
            // Values other than "landscape" or "portrait" leave the orientation as it is.
            // waitScreenOrientationChange then returns without waiting for a size change.
            if(bookOrientation == "landscape"){
                Screen.orientation = UnityEngine.ScreenOrientation.Landscape;
            }else if (bookOrientation == "portrait"){
                Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
            }
            // These calls run before the orientation wait, so PageManager is notified while the
            // screen may still be rotating.
            PageManager.Instance.OnCanAttach();
            PageManager.Instance.OnLaunched();
            
            yield return StartCoroutine(waitScreenOrientationChange(bookOrientation));
            
            yield return new WaitForSeconds(1.0F);
            PageManager.Instance.LoadUserPreference();
            
			// Must be set before loading, because LoadLevel is passed AUScene.currentLevelName.
			AUScene.currentLevelName = PageManager.Instance.bookConfig.book.pages[_start_page_index].id;
                        
            // The level load sits inside the callback handed to LoadAllAssetBundles, so it runs
            // only when that loader calls back.
            AUAssetLoader.LoadAllAssetBundles(new CoroutineManager(this),PageManager.Instance.LevelAssetBundleURL ,PageManager.Instance.ResourceAssetBundleURL, 1, delegate(Object val)
                                         {
                AUAssetLoader.LoadLevel(new CoroutineManager(this),PageManager.Instance.LevelAssetBundleURL, 1, AUScene.currentLevelName);
            });
            
		}
        
        public IEnumerator waitScreenOrientationChange(string bookOrientation)
        {
            while(true){
                // Equal width and height match either branch, so a square screen does not wait.
                if(bookOrientation == "landscape" && Screen.width >= Screen.height){
                    // Once the size matches, the inner loop yields until Time.frameCount advances,
                    // so the coroutine returns at least one frame later.
                    int initial_frame_count = Time.frameCount;
                    while(true){
                        if(initial_frame_count != Time.frameCount){
                            break;
                        }else{
                            yield return null;
                        }
                    }
                    break;
                }else if(bookOrientation == "portrait" && Screen.width <= Screen.height){
                    int initial_frame_count = Time.frameCount;
                    while(true){
                        if(initial_frame_count != Time.frameCount){
                            break;
                        }else{
                            yield return null;
                        }
                    }
                    break;
                }else if(bookOrientation != "landscape" && bookOrientation != "portrait"){
                    break;
                }else{
                    // Size does not match yet, so it checks again next frame; the wait lasts as
                    // long as the screen has not turned.
                    yield return null;
                }
            }
        }
	}
}
