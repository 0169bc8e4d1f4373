using UnityEngine;

////
//// CLASS ReaderMainInitializer
////

public class ReaderMainInitializer : MonoBehaviour
{

    /// <summary>
    /// Creates ReaderMain and UnitySendMessageMethod only when no active object with that exact
    /// name exists, so running this again does not duplicate them. ReaderMain keeps itself alive
    /// across scene loads.
    /// </summary>
    void Awake()
    {
        GameObject readerMain = GameObject.Find( "ReaderMain" );

        if ( !readerMain )
        {
            readerMain = new GameObject();
            readerMain.name = "ReaderMain";

            readerMain.AddComponent( typeof( ReaderMain ) );
        }

        // Ensure that there is always an object that [native code] can use
        // to send us messages from background threads.
        GameObject unitySendMessageObject = GameObject.Find( "UnitySendMessageMethod" );

        if ( !unitySendMessageObject )
        {
            unitySendMessageObject = new GameObject();
            unitySendMessageObject.name = "UnitySendMessageMethod";

            unitySendMessageObject.AddComponent( typeof( UnitySendMessageMethod ) );
        }
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
