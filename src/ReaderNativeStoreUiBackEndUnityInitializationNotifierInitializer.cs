/*
 * Makes sure one notifier object exists. It looks for an object with the notifier's name and
 * creates one only when none is found, so the notifier's Awake, and its Android notification, is
 * not repeated while that object is still present.
 */
using UnityEngine;

public class ReaderNativeStoreUiBackEndUnityInitializationNotifierInitializer : MonoBehaviour
{
    void Awake()
    {
        var go = GameObject.Find("ReaderNativeStoreUiBackEndUnityInitializationNotifier");                                   
        if (go == null)                                                       
        {                                                                     
            go = new GameObject();                                                
            // This name must match the one passed to GameObject.Find above, or each Awake here
            // would create another notifier.
            go.name = "ReaderNativeStoreUiBackEndUnityInitializationNotifier";    
            go.AddComponent(typeof(ReaderNativeStoreUiBackEndUnityInitializationNotifier));                                                                  
        }
    }
}
