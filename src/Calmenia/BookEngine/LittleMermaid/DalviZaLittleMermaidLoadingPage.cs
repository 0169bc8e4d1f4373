/*
 * Loads the book's JSON configuration and starts the first page. Awake hides both splash screens
 * and starts loadJSONToString, which fetches the config file and hands its text to parseJSON.
 * parseJSON stores the config in PageManager, applies the screen orientation and waits until the
 * screen matches it. It then plays the two splash screens, sets the language and transition
 * styles, and finally loads the asset bundles and the first level.
 */
using System;
using LitJson;
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.LittleMermaid{
public class DalviZaLittleMermaidLoadingPage : MonoBehaviour {
	int _start_page_index;
	
	GameObject _splash_screen1;
	GameObject _splash_screen2;

	void Awake(){
	
		_splash_screen1 = GameObject.Find("LoadingPage");
		_splash_screen2 = GameObject.Find("LoadingPage2");
		
		_splash_screen1.SetActive(false);
		_splash_screen2.SetActive(false);
		
		Debug.Log("CALMENIA_READER_EMBEDDED_BOOK_ENGINE_MODE mode");
		// The path is bookDataDir concatenated directly with the file name, so bookDataDir must
		// already end with a separator.
		StartCoroutine(loadJSONToString(PageManager.Instance.bookDataDir + "DalviZaLittleMermaid_book_config.json"));
		
	}
	
	public IEnumerator loadJSONToString(string fileName){
      WWW www = new WWW(fileName);
      yield return www;
      

      // Parsing starts only when the request reports done; the request is disposed either way.
      if (www.isDone) {
        Debug.Log("enter loadJSONToString");
        string jsonString = www.text;
        
		StartCoroutine(parseJSON(jsonString));
      }
	  www.Dispose();
      www = null;
    }
	
	public IEnumerator parseJSON(string jsonString){
      PageManager.Instance.bookConfig = JsonMapper.ToObject<BookConfig> (jsonString);
      string bookOrientation = PageManager.Instance.bookConfig.book.screen_orientation;

      	PageManager.Instance.LoadVersionConfig();
      	PageManager.Instance.isSampleVersion();
      	
      	
		// An orientation string other than "landscape" or "portrait" leaves Screen.orientation
		// unchanged.
		if (bookOrientation == "landscape") {
          Screen.orientation = UnityEngine.ScreenOrientation.LandscapeLeft;
        } else if (bookOrientation == "portrait") {
          Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
        }

        PageManager.Instance.OnCanAttach();
        PageManager.Instance.OnLaunched();	
		
		//make sure the device orientation has been changed.
	    yield return StartCoroutine(waitScreenOrientationChange(bookOrientation));
      
	    AUAspectUtility.SetCamera();
	    
		{
		
			// Splash one shows for 2 seconds, then splash two for 1 second, before any page setup
			// continues.
			_splash_screen1.SetActive(true);
			_splash_screen2.SetActive(false);
			yield return new WaitForSeconds(2.0f);
			_splash_screen1.SetActive(false);
			_splash_screen2.SetActive(true);
			yield return new WaitForSeconds(1.0f);
		
		}
	    
	    
	    Language default_language = new Language(PageManager.Instance.bookConfig.book.default_language);
		PageManager.Instance.languageVersion = default_language.val;
		
		
        PageTransitionStyle prev_style = new PageTransitionStyle(PageManager.Instance.bookConfig.book.prev_page_transition_style);
        PageManager.Instance.prevPageTransitionStyle = prev_style.val;
        PageTransitionStyle next_style = new PageTransitionStyle(PageManager.Instance.bookConfig.book.next_page_transition_style);
        PageManager.Instance.nextPageTransitionStyle = next_style.val;
			
        PageManager.Instance.LoadUserPreference();
        
        // With _start_page_index at its default of 0, this names the first entry in pages, and
        // that entry is the level loaded below.
        AUScene.currentLevelName = PageManager.Instance.bookConfig.book.pages[_start_page_index].id;
        
        // The level is loaded only from this callback, so it waits until the asset bundles have
        // loaded.
        AUAssetLoader.LoadAllAssetBundles(new CoroutineManager(this), PageManager.Instance.LevelAssetBundleURL, PageManager.Instance.ResourceAssetBundleURL, 1, (UnityEngine.Object val) => {
          AUAssetLoader.LoadLevel(new CoroutineManager(this), PageManager.Instance.LevelAssetBundleURL, 1, AUScene.currentLevelName); 
        });

        
    }
	
	
	public IEnumerator waitScreenOrientationChange(string bookOrientation)
    {
        while (true)
        {
          // Spins until the width/height ratio matches, then waits one more frame; with an unknown
          // orientation string it only waits the one frame.
          if ((bookOrientation == "landscape" && Screen.width > Screen.height) || (bookOrientation == "portrait" && Screen.width < Screen.height) || (bookOrientation != "landscape" && bookOrientation != "portrait"))
          {
        int initial_frame_count = Time.frameCount;

            while (true)
            {
                if (initial_frame_count != Time.frameCount) break;// wait for 1 frame
                yield return null;
          }
          break;
          }
          yield return null;
      }
    }
}
}
