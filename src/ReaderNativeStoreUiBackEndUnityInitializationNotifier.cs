/*
 * Tells the Android host activity that Unity has started: on Awake, the object is kept across
 * scene loads and onUnityInitialized is called on the current activity. The using blocks release
 * the Java references afterwards.
 */
using UnityEngine;

public class ReaderNativeStoreUiBackEndUnityInitializationNotifier : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        SendUnityInitializationNotificationAndroid();
    }

    private void SendUnityInitializationNotificationAndroid()
    {
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                activity.Call("onUnityInitialized");
            }
        }
    }
}
