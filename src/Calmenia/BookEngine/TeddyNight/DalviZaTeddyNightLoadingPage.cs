/*
 * Boot screen for the book. It reads the book's JSON configuration, applies its screen orientation
 * and, once the screen has rotated, swaps the first splash image for the second. It then copies
 * language and page transition settings into PageManager, loads user preferences, and loads all
 * asset bundles before loading the starting page as a level. The work runs as a chain of
 * coroutines started from Awake: loadJSONToString, then parseJSON, which waits on
 * waitScreenOrientationChange.
 */
using UnityEngine;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip;
using Calmenia.BookEngine.TeddyNight;

namespace Calmenia.BookEngine.TeddyNight {
	public class DalviZaTeddyNightLoadingPage : MonoBehaviour {
		/// <summary>
		/// Never assigned in this class, so it stays 0 and the first page in the config is the
		/// start page.
		/// </summary>
		int _start_page_index;
		GameObject _splash_screen1, _splash_screen2;
		
		void Awake()
		{
			_splash_screen1 = GameObject.Find("LoadingPage");
			_splash_screen2 = GameObject.Find("LoadingPage2");
			_splash_screen2.SetActive(false);

			Debug.Log("CALMENIA_READER_EMBEDDED_BOOK_ENGINE_MODE mode");
			// The file name is appended directly, so bookDataDir has to end with a path separator.
			StartCoroutine(loadJSONToString(PageManager.Instance.bookDataDir + "DalviZaTeddyNight_book_config.json"));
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
			yield return new WaitForSeconds(1.0f);
			PageManager.Instance.bookConfig = LitJson.JsonMapper.ToObject<BookConfig>(jsonString);
			
			string bookOrientation = PageManager.Instance.bookConfig.book.screen_orientation;
			// Any value other than "landscape" or "portrait" leaves the orientation as it is.
			if (bookOrientation == "landscape") {	
				Screen.orientation = UnityEngine.ScreenOrientation.Landscape;
			} else if (bookOrientation == "portrait") { 
				Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
			}
			PageManager.Instance.OnCanAttach();
			PageManager.Instance.OnLaunched();			
			
			yield return StartCoroutine(waitScreenOrientationChange(bookOrientation));
			
			_splash_screen1.SetActive(false);
			_splash_screen2.SetActive(true);
			yield return new WaitForSeconds(1.0f);
			
			
			Language default_language = new Language(PageManager.Instance.bookConfig.book.default_language);
			PageManager.Instance.languageVersion = default_language.val;

			PageTransitionStyle prev_style = new PageTransitionStyle(PageManager.Instance.bookConfig.book.prev_page_transition_style);
			PageManager.Instance.prevPageTransitionStyle = prev_style.val;

			PageTransitionStyle next_style = new PageTransitionStyle(PageManager.Instance.bookConfig.book.next_page_transition_style);
			PageManager.Instance.nextPageTransitionStyle = next_style.val;
			
			PageManager.Instance.LoadUserPreference();
			AUScene.currentLevelName = PageManager.Instance.bookConfig.book.pages[_start_page_index].id;
			
			// Runs after LoadUserPreference, so a stored language choice is overridden when the
			// book disables the language option.
			if (!PageManager.Instance.bookConfig.book.enable_language_option) {
				PageManager.Instance.languageVersion = default_language.val ;
			}
			
			Debug.Log("AUScene.currentLevelName: " + AUScene.currentLevelName +  ", language:" + PageManager.Instance.languageVersion );
			AUAssetLoader.LoadAllAssetBundles(new CoroutineManager(this), PageManager.Instance.LevelAssetBundleURL, PageManager.Instance.ResourceAssetBundleURL, 1, delegate(Object val) {
				// The level is loaded only from this callback, after the bundles have loaded.
				AUAssetLoader.LoadLevel(new CoroutineManager(this), PageManager.Instance.LevelAssetBundleURL, 1, AUScene.currentLevelName);
			});
		}
		
		/// <summary>
		/// Polls each frame until the screen's width and height match the requested orientation, or
		/// passes at once for an unknown orientation. It then yields until Time.frameCount changes,
		/// so at least one more frame passes. For example, a 1024 by 768 screen satisfies
		/// "landscape" immediately.
		/// </summary>
		public IEnumerator waitScreenOrientationChange(string bookOrientation) {
			while(true) {
				if ( (bookOrientation == "landscape" && Screen.width > Screen.height) ||
				     (bookOrientation == "portrait" && Screen.width < Screen.height) ||
				     (bookOrientation != "landscape" && bookOrientation != "portrait") ) {
					int initial_frame_count = Time.frameCount;
					while(true) {
						if (initial_frame_count != Time.frameCount)
							break;
						yield return null;
					}
					break;
				}
				yield return null;
			}
		}
		
	} // End Class
} // End namespace
