/*
 * Loads the book's JSON configuration from the book data directory, stores it on PageManager, sets
 * the screen orientation, and then loads the asset bundles and the first page's level. Awake finds
 * the two splash objects and starts loadJSONToString, which passes the downloaded text to
 * parseJSON. parseJSON waits one second and applies the orientation, then waits in
 * waitScreenOrientationChange until the screen's aspect agrees. It then swaps the first splash for
 * the second, waits another second, and sets language, transition styles and user preferences
 * before it starts loading. The config is assigned on PageManager before any later step reads it.
 */
using UnityEngine;
using System.Collections;
using System;
using LitJson;

namespace Calmenia.BookEngine.TeddyDay
{
	public class DalviZaTeddyDayLoadingPage : MonoBehaviour
	{
		private GameObject _splash_screen1, _splash_screen2;
		private int _start_page_index = 0;
		
		void Awake ()
		{
			_splash_screen1 = GameObject.Find("LoadingPage");
			_splash_screen2 = GameObject.Find("LoadingPage2");
			// The second splash stays hidden until the orientation has settled; parseJSON switches
			// it on and the first one off.
			_splash_screen2.SetActive(false);
			
			Debug.Log("CALMENIA_READER_EMBEDDED_BOOK_ENGINE_MODE mode");
			StartCoroutine(loadJSONToString(PageManager.Instance.bookDataDir + "DalviZaTeddyDay_book_config.json"));
		}
		
		public IEnumerator loadJSONToString(string fileName){
			WWW www = new WWW(fileName);
			// Yielding the WWW suspends the coroutine until the request finishes, so the isDone
			// check below normally passes.
			yield return www;
			
			if(www.isDone){
				Debug.Log("enter loadJSONToString");
				string jsonString = www.text;
				StartCoroutine(parseJSON(jsonString));
			}
			// The text was already copied into jsonString, so disposing here does not affect the
			// parseJSON coroutine started above.
			www.Dispose();
			www = null;
		}
		
		public IEnumerator parseJSON(string jsonString){
			yield return new WaitForSeconds(1.0f);
			
			PageManager.Instance.bookConfig = JsonMapper.ToObject<BookConfig>(jsonString);
			string bookOrientation = PageManager.Instance.bookConfig.book.screen_orientation;
			// Any value other than "landscape" or "portrait" leaves the current orientation
			// unchanged.
			if(bookOrientation == "landscape"){
				Screen.orientation = UnityEngine.ScreenOrientation.LandscapeRight;
			}
			else if(bookOrientation == "portrait"){
				Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
			}
			
			PageManager.Instance.OnCanAttach();
			PageManager.Instance.OnLaunched();
			
			// check if screen orientation changed
			yield return StartCoroutine(waitScreenOrientationChange(bookOrientation));
			
			_splash_screen1.SetActive(false);
			_splash_screen2.SetActive(true);
			
			yield return new WaitForSeconds(1.0f);
			
			// The config's language string is wrapped in Language, and its val is the PageManager
			// language value.
			Language default_language = new Language(PageManager.Instance.bookConfig.book.default_language);
			PageManager.Instance.languageVersion = default_language.val;
			
			PageTransitionStyle prev_style = new PageTransitionStyle(PageManager.Instance.bookConfig.book.prev_page_transition_style);
            PageManager.Instance.prevPageTransitionStyle = prev_style.val;
			PageTransitionStyle next_style = new PageTransitionStyle(PageManager.Instance.bookConfig.book.next_page_transition_style);
            PageManager.Instance.nextPageTransitionStyle = next_style.val;
						
			PageManager.Instance.LoadUserPreference();
			
			// _start_page_index is 0, so the first entry of the configured pages list is loaded;
			// an empty list would throw here.
			AUScene.currentLevelName = PageManager.Instance.bookConfig.book.pages[_start_page_index].id;
			// LoadUserPreference may have changed the language; when the book disables language
			// choice, this forces it back to the configured default.
			if(!PageManager.Instance.bookConfig.book.enable_language_option){
				PageManager.Instance.languageVersion = default_language.val;
			}
			
			Debug.Log("AUScene.currentLevelName: " + AUScene.currentLevelName + ", language:" + PageManager.Instance.languageVersion);
			
			// The first page's level is loaded only in the callback, after all asset bundles have
			// loaded.
			AUAssetLoader.LoadAllAssetBundles(new CoroutineManager(this), PageManager.Instance.LevelAssetBundleURL, PageManager.Instance.ResourceAssetBundleURL, 1, delegate(UnityEngine.Object val) {
				AUAssetLoader.LoadLevel(new CoroutineManager(this), PageManager.Instance.LevelAssetBundleURL, 1, AUScene.currentLevelName);
			});
						
		}
		
		/// <summary>
		/// Finishes once the screen's aspect matches the requested orientation (or at once when no
		/// landscape or portrait orientation was requested), then waits one
		/// more frame so the new size has settled.
		/// </summary>
		public IEnumerator waitScreenOrientationChange(string bookOrientation){
			while(true){
				if((bookOrientation != "landscape" && bookOrientation != "portrait") ||
					(bookOrientation == "landscape" && Screen.width > Screen.height) || 
					(bookOrientation == "portrait" && Screen.width < Screen.height)){
					int initial_frame_count = Time.frameCount;
					while(true){
						if(initial_frame_count != Time.frameCount){
							break;
						}
						yield return null;
					}
					break;
				}
				yield return null;
			}
		}
	}
}
