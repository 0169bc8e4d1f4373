/*
 * Shows a splash logo that fades in, holds and fades out, then either loads the next scene or
 * removes itself. Update moves alpha by fadeSpeed per second according to the fade status, while
 * OnGUI draws the logo and makes the transitions when alpha passes 1 or drops below 0. In
 * LoadNextLevelThenFadeOut mode the component and the main camera survive the load, so the logo
 * fades out over the new scene before they are destroyed.
 */
using UnityEngine;

using System.Security.Cryptography.X509Certificates;


 public class SplashScript : MonoBehaviour
 {
     public int guiDepth;
     public Texture2D splashLogo;
     public string levelToLoad = "SwipeDemoScene";
		
     public float fadeSpeed = 0.3f;
     public bool waitForInput;
     public float waitTime = 0.5f;
     private float timeFadingInFinished;
 
     public SplashType splashType;
 
     private float alpha;
 
     
     
     Camera oldCam;
     GameObject oldCamGO;
 
     public enum SplashType
     {
         LoadNextLevelThenFadeOut,
         FadeOutThenLoadNextLevel
     }
 
     public enum LogoPositioning
     {
         Centered,
         Stretched
     }
 
     public LogoPositioning logoPositioning;
 
     private enum FadeStatus
     {
         Paused,
         FadeIn,
         FadeWaiting,
         FadeOut
     }
 
     public bool startAutomatically = true;
	
     /// <summary>
     /// Starts in FadeIn; Start may switch it to Paused, in which alpha stays fixed until
     /// StartSplash is called.
     /// </summary>
     private FadeStatus status = FadeStatus.FadeIn;
     Rect splashLogoPos = new Rect(0, 0, 0, 0);
     bool loadingNextLevel;
    
    public static string persistentData=Application.persistentDataPath+"/";
	
     
	
	
     void Start()
     {	
		iPhoneSettings.screenOrientation = iPhoneScreenOrientation.Landscape;
        if (startAutomatically)
        {
            status = FadeStatus.FadeIn;
        }
        else
        {
            status = FadeStatus.Paused;
        }
	
        oldCam = Camera.main;
        oldCamGO = Camera.main.gameObject;
 
        if (logoPositioning == LogoPositioning.Centered)
        {
            splashLogoPos.x = Screen.width * 0.5f - splashLogo.width * 0.5f;
            splashLogoPos.y = Screen.height * 0.5f - splashLogo.height * 0.5f;
            splashLogoPos.width = splashLogo.width;
            splashLogoPos.height = splashLogo.height;
        }
        else 
        {
            splashLogoPos.x = 0;
            splashLogoPos.y = 0;
            splashLogoPos.width = Screen.width;
            splashLogoPos.height = Screen.height;
     }
        if (splashType == SplashType.LoadNextLevelThenFadeOut)
        {
            // Keeps this component and the camera through the scene load so the fade-out can
            // continue on top of the new scene.
            DontDestroyOnLoad(this);
            DontDestroyOnLoad(Camera.main);
        }
		
		
		
	
        if (Application.levelCount <= 1 || levelToLoad == string.Empty)
        {
            Debug.LogWarning("Invalid levelToLoad value.");
        }
     }
 
	
	
    public void StartSplash()
     {
        status = FadeStatus.FadeIn;
     }
	
    
	
     void Update()
     {
		 
	 
        if(Input.GetKeyDown(KeyCode.Escape))
        Application.Quit();
      
		 
        switch (status)
        {
  
            case FadeStatus.FadeIn:
                // At the default 0.3 per second the fade-in takes about 3.3 seconds; OnGUI, not
                // this method, notices when alpha passes 1.
                alpha += fadeSpeed * Time.deltaTime;
                break;
            case FadeStatus.FadeWaiting:
                // Without waitForInput the hold ends waitTime seconds after the fade-in finished;
                // with it, any key press ends the hold.
                if ((!waitForInput && Time.time >= timeFadingInFinished + waitTime) ||
                    (waitForInput && Input.anyKey))
                {
                    status = FadeStatus.FadeOut;
                }
                break;
            case FadeStatus.FadeOut:
                alpha += -fadeSpeed * Time.deltaTime;
                break;
        }
    }
	
	
     void OnGUI()
     {
		 GUI.depth = guiDepth;

        if (!splashLogo)
            return;
     	
        if (splashLogo != null)
        {
            // Alpha is clamped only for drawing; the raw value may overshoot so the checks below
            // can detect the end of each fade.
            GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, Mathf.Clamp01(alpha));
			
            GUI.DrawTexture(splashLogoPos, splashLogo);
           
			if (alpha > 1)
            {
                status = FadeStatus.FadeWaiting;	
                timeFadingInFinished = Time.time;
                alpha = 1;
                if (splashType == SplashType.LoadNextLevelThenFadeOut)
                {
                    // Pushes the splash camera below any camera in the loaded scene; the scene
                    // loaded is build index 1, and levelToLoad only decides whether a load
                    // happens.
                    oldCam.depth = -1000;
                    loadingNextLevel = true;
                    if (Application.levelCount >= 1 && levelToLoad != string.Empty)
                    {
                        
                        Application.LoadLevel(1);
                    }
                   
                }
            }
            if (alpha < 0)
            {
                if (splashType == SplashType.FadeOutThenLoadNextLevel)
                {
                    if (Application.levelCount >= 1 && levelToLoad != string.Empty)
                    {
                       
                        Application.LoadLevel(1);
                    }
                }
                else
                {
                    // Reached only in LoadNextLevelThenFadeOut mode after the fade-out, removing
                    // the kept camera and this component.
                    Destroy(oldCamGO);
                    Destroy(this);
                }
            }
        }
    }
	
    
    
    
    void OnLevelWasLoaded(int lvlIdx)
    {
        if (loadingNextLevel)
        {
            // Removes the kept camera's listener and GUI layer after the load so the new scene
            // does not end up with two audio listeners.
            Destroy(oldCam.GetComponent<AudioListener>());
            Destroy(oldCam.GetComponent<GUILayer>());
        }
    }
 
    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 0, 0, 0.5F);
        Gizmos.DrawCube(transform.position, new Vector3(1, 1, 1));
    }

	
 }
