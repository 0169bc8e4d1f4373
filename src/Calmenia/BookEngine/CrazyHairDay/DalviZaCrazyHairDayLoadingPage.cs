/*
 * Runs the startup sequence for the book. Awake starts parseJSON, which waits a second, reads the
 * book's screen orientation and applies it, and tells PageManager that the app is ready. It then
 * waits for the screen to match the orientation, waits another second and loads user preferences.
 * It picks the page at _start_page_index as the current level, loads all asset bundles, and loads
 * that level in the callback. loadJSONToString fetches a URL and passes its text to parseJSON,
 * which reads its settings from PageManager.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class DalviZaCrazyHairDayLoadingPage : MonoBehaviour 
	{
		private int _start_page_index;
		private GameObject _splash_screen1;
		private GameObject _splash_screen2;

		void Awake ()
		{
			_splash_screen1 = GameObject.Find("LoadingPage");
			// The empty string is passed through; parseJSON does not read its argument.
			StartCoroutine(parseJSON(string.Empty));
		}

		public IEnumerator loadJSONToString(string fileName)
		{			
			WWW www = new WWW(fileName);
			yield return www;
			
			if(www.isDone)
			{
				Debug.Log("enter loadJSONToString");
				string jsonString = www.text;
				StartCoroutine(parseJSON(jsonString));
			}
			
			www.Dispose();
			www = null;
		}
		
		public IEnumerator parseJSON(string jsonString)
		{
			yield return new WaitForSeconds(1f);
			
			string bookOrientation = PageManager.Instance.bookConfig.book.screen_orientation;

			// Version config is loaded before the orientation is applied and before PageManager's
			// launch callbacks run.
			PageManager.Instance.LoadVersionConfig();
			if (bookOrientation == "landscape") {
				Screen.orientation = UnityEngine.ScreenOrientation.Landscape;
			} else if (bookOrientation == "portrait") {
				Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
			}

			PageManager.Instance.OnCanAttach();
			PageManager.Instance.OnLaunched();
			yield return StartCoroutine(waitScreenOrientationChange(bookOrientation));

			yield return new WaitForSeconds(1f);
			
			PageManager.Instance.LoadUserPreference();
			// _start_page_index is never assigned here, so it keeps its default of 0, the first
			// page.
			AUScene.currentLevelName = PageManager.Instance.bookConfig.book.pages[ _start_page_index ].id;
				
			AUAssetLoader.LoadAllAssetBundles(new CoroutineManager(this), PageManager.Instance.LevelAssetBundleURL,
			                                  PageManager.Instance.ResourceAssetBundleURL,
			                                  1,
			                                  (_) => {

				// The level loads only after every asset bundle has finished loading.
				AUAssetLoader.LoadLevel(new CoroutineManager(this), PageManager.Instance.LevelAssetBundleURL,
				                        1, AUScene.currentLevelName);
			});
		}

		/// <summary>
		/// Waits until the width/height relation matches (a square screen matches either; any other
		/// orientation string matches at once), then one more frame.
		/// </summary>
		public IEnumerator waitScreenOrientationChange(string bookOrientation)
		{
			while(true) 
			{
				if ((bookOrientation == "landscape" && Screen.width >= Screen.height) || 
				    (bookOrientation == "portrait" && Screen.width <= Screen.height) ||
				    (bookOrientation != "landscape" && bookOrientation != "portrait")) {
					int initial_frame_count = Time.frameCount;
					while(true) {
						if(initial_frame_count != Time.frameCount) break;
						yield return null;
					}
					break;
				}
				yield return null;
			}
		}
		
		void OnDestroy ()
		{
			_splash_screen1 = null;
			_splash_screen2 = null;
		}
	}
}
