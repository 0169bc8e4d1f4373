/*
 * Drives an Android Java camera object through Unity's JNI bridge. Each public method forwards to
 * a private wrapper that calls the matching method on the Java instance. The Java object is
 * created on first use and reused after that, so every call goes to the same instance. Methods
 * that request frames or pictures return nothing here, and listener names are passed to Java as
 * plain strings.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
public class AUCameraSpriteHelper
{
    /// <summary>
    /// The enum is sent to Java as its int value, so FRONT is 0 and BACK is 1; reordering the
    /// members changes what Java receives.
    /// </summary>
    public enum CameraType 
    {
        FRONT,
        BACK,
    }
    
    private string mFilename;
    
    /// <summary>
    /// Created by GetJavaObject on first use; it is null until then.
    /// </summary>
    private AndroidJavaObject javaObj;
 
    public AUCameraSpriteHelper() 
    {
    } 

    public bool Init(CameraType type, int width, int height, int textureID)
    {
        return cameraSpriteInit(type, width, height, textureID);
    }
    
    public void Deinit()
    {
        cameraSpriteDeinit();
    }
    
    public int GetWidth()
    {
        return cameraSpriteGetWidth();
    }
    
    public int GetHeight()
    {
        return cameraSpriteGetHeight();
    }        
    
    public void Start() 
    {
        cameraSpriteStart();
    }

    public void Stop() 
    {
        cameraSpriteStop();
    }
    
    public void GetCurrentFrame()
    {
        cameraSpriteGetCurrentFrame();
    }
    
    public bool IsOpen()
    {
        return cameraSpriteIsOpen();
    }
    
    public void SetCameraFrameListener(string listener)
    {
        camerSpriteSetCameraFrameListener(listener);
    }
    
    public void TakePicture()
    {
        camerSpriteTakePicture();
    }
    
    public void SetTakePictureListener(string listener)
    {
        camerSpriteSetTakePictureListener(listener);
    }
		
	private AndroidJavaObject GetJavaObject()
	{
		if (javaObj == null) 
		{		    
			// The class name is passed exactly as written; constructing an AndroidJavaObject
			// resolves it through JNI, which works only in an Android player.
			javaObj = new AndroidJavaObject("com.calmenia.bookengine.head2toes.%__PROJECT_BOOKENGINE_PREFIX__%CameraSprite");
		}
		
		return javaObj;
	}    

    private void cameraSpriteSetActivity()
    {
		// Reads the static currentActivity field of Unity's UnityPlayer class and passes it to the
		// Java object's setActivity.
		AndroidJavaClass tmp = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = tmp.GetStatic<AndroidJavaObject>("currentActivity");
		GetJavaObject().Call("setActivity", activity);
    }

    private bool cameraSpriteInit(CameraType type, int width, int height, int textureID)
    {		
        // Call<bool> expects the Java method to return a boolean; the generic type must match the
        // Java return type, or the JNI method lookup fails.
        return GetJavaObject().Call<bool>("init", (int)type, width, height, textureID);
    }
    
    private void cameraSpriteDeinit()
    {
        GetJavaObject().Call("deinit");
    }
    
    private int cameraSpriteGetWidth()
    {
        return GetJavaObject().Call<int>("getWidth");
    }

    private int cameraSpriteGetHeight()
    {
        return GetJavaObject().Call<int>("getHeight");
    }
    
    private void cameraSpriteStart()
    {
        GetJavaObject().Call("start");
    }

    private void cameraSpriteStop()
    {
        GetJavaObject().Call("stop");
    }
    
    private void cameraSpriteGetCurrentFrame()
    {
        GetJavaObject().Call("getCurrentFrame");
    }
    
    private bool cameraSpriteIsOpen()
    {
        return GetJavaObject().Call<bool>("isOpen");
    }
    
    private void camerSpriteSetCameraFrameListener(string listener)
    {
        GetJavaObject().Call("setCameraFrameListener", listener);
    }
    
    private void camerSpriteTakePicture()
    {
        GetJavaObject().Call("takePicture");
    }
    
    private void camerSpriteSetTakePictureListener(string listener)
    {
        GetJavaObject().Call("setTakePictureListener", listener);
    }
}
}
