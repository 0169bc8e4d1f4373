/*
 * Runs the launch sequence behind splash screens. It fixes the screen orientation and notifies the
 * page manager, then waits until the screen actually has that shape. Next it swaps the first
 * splash screen for the second, loads user preferences, and loads all asset bundles followed by
 * the main page level. Awake starts the sequence directly with an empty string, so no JSON is read
 * on this path.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.Head2Toes
{
    public class DalviZaHead2ToesLoadingPage : MonoBehaviour
    {
        private int _start_page_index = 0;
        private GameObject _splash_screen1;
        private GameObject _splash_screen2;

        private void Awake()
        {
            Debug.Log("LoadingPage Awake()");

            // Both objects are found by name in the loaded scene. The second stays hidden until
            // the orientation wait is over.
            _splash_screen1 = GameObject.Find("LoadingPage");
            _splash_screen2 = GameObject.Find("LoadingPage2");
            _splash_screen2.SetActive(false);

            StartCoroutine(this.parseJSON(string.Empty));
        }

        /// <summary>
        /// Downloads the given address and, once the request is done, starts parseJSON with its
        /// text as a separate coroutine. The request is disposed in either case.
        /// </summary>
        public IEnumerator loadJSONToString(string fileName)
        {
            WWW www = new WWW(fileName);
            yield return www;
            if (www.isDone)
            {
                Debug.Log("enter loadJSONToString");
                string jsonString = www.text;
                StartCoroutine(this.parseJSON(jsonString));
            }
            www.Dispose();
            www = null;
            yield break;
        }

        /// <summary>
        /// The jsonString argument is not read, and the orientation is fixed to "portrait" below.
        /// </summary>
        public IEnumerator parseJSON(string jsonString)
        {
            yield return new WaitForSeconds(1.0f);

            string bookOrientation = "portrait";
            if (bookOrientation == "landscape")
            {
                Screen.orientation = UnityEngine.ScreenOrientation.LandscapeLeft;
            }
            else if (bookOrientation == "portrait")
            {
                Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
            }

            PageManager.Instance.OnCanAttach();
            PageManager.Instance.OnLaunched();

            // Wait for screen orientation
            Debug.Log("wait for screen to change");
            // Holds the sequence until waitScreenOrientationChange sees width and height in the
            // requested shape.
            yield return StartCoroutine(this.waitScreenOrientationChange(bookOrientation));

            Debug.Log("swap splash screen");
            _splash_screen1.SetActive(false);
            _splash_screen2.SetActive(true);

            // Let main page has sufficient time to prepare
            yield return new WaitForSeconds(1.0f);

            // Load user preference, language, volume etc
            PageManager.Instance.LoadUserPreference();

            Debug.Log("Set to main page");
            // The level name is stored first, so that the callback below loads
            // "DalviZaHead2Toes_MainPage" only after every bundle has loaded.
            AUScene.currentLevelName = "DalviZaHead2Toes_MainPage";
            AUAssetLoader.LoadAllAssetBundles(new CoroutineManager(this), PageManager.Instance.LevelAssetBundleURL,
                                              PageManager.Instance.ResourceAssetBundleURL, 1,
                                              delegate (Object val)
                                              {
                                                  AUAssetLoader.LoadLevel(new CoroutineManager(this), PageManager.Instance.LevelAssetBundleURL, 1,
                                                                          AUScene.currentLevelName);
                                              });

            yield break;
        }

        /// <summary>
        /// Polls once per frame until the screen is wider than tall for "landscape", or not wider
        /// than tall for "portrait". It then waits one more frame before returning.
        /// </summary>
        public IEnumerator waitScreenOrientationChange(string bookOrientation)
        {
            while (true)
            {
                Debug.Log("waitScreenOrientationChange: while loop: " + Screen.width + ", " + Screen.height);
                if ((bookOrientation == "landscape" && Screen.width > Screen.height) ||
                   (bookOrientation == "portrait" && Screen.width <= Screen.height))
                {
                    Debug.Log("waiting");
                    // Captures the frame counter. The inner loop exits on the first frame after
                    // this one.
                    int initial_frame_count = Time.frameCount;

                    // wait till frame finished rendering
                    while (true)
                    {
                        if (initial_frame_count != Time.frameCount)
                        {
                            break;
                        }

                        yield return null;
                    }
                    break;
                }

                yield return null;
            }

            yield break;
        }
    }
}
