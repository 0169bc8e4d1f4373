// The scenes of the player's build, which are not written: each level loaded by index, or by a name
// no class carries, loads as GameObjects holding the root classes named here.
using System.Linq;
using UnityEngine;

public static class Levels
{
    public static void Register(bool store, bool ios = false, bool viewer = false)
    {
        if (store)
        {
            Host.RegisterLevel(0, "Splash", typeof(SplashScene));
            Host.RegisterLevel(1, "Main", typeof(MainScene));
            // A book's exit returns to the back end's level: in the store start, the main screen.
            Host.RegisterLevel(5, "ReaderNativeStoreUiBackEnd", typeof(MainScene));
        }
        else if (ios)
        {
            Host.RegisterLevel(0, "ReaderNativeStoreUiBackEndIos", typeof(IosBookEngineIntializer));
        }
        else if (viewer)
        {
            Host.RegisterLevel(0, "BookViewer", typeof(BookViewerUi));
        }
        else
        {
            Host.RegisterLevel(0, "ReaderNativeStoreUiBackEnd", typeof(ReaderMainInitializer), typeof(ReaderNativeStoreUiBackEndUnityInitializationNotifierInitializer));
        }
        Host.RegisterLevel(2, "Phase01", typeof(Calmenia.BookEngine.QuickBook.QuickBookReaderScene));
        Host.RegisterLevel(3, "BookCreator", typeof(BookCreatorScene));
        Host.RegisterLevel(4, "PersonalizationPage", typeof(PersonalizationPageScene));
    }

    /// <summary>The store start's level 0: the camera the splash fades over, the splash with its logo, ReaderMain.</summary>
    public class SplashScene : MonoBehaviour
    {
        void Awake()
        {
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            camera.AddComponent<GUILayer>();
            new GameObject("SplashScript").AddComponent<SplashScript>().splashLogo = (Texture2D)Resources.Load("splash_logo");
            new GameObject("ReaderMainInitializer").AddComponent<ReaderMainInitializer>();
            new GameObject("StoreUiReaderMainInitializer").AddComponent<StoreUiReaderMainInitializer>();
        }
    }

    /// <summary>The store start's level 1: the main screen's scripts on one object, and the popups' host.</summary>
    public class MainScene : MonoBehaviour
    {
        void Awake()
        {
            new GameObject("ReaderMainInitializer").AddComponent<ReaderMainInitializer>();
            GameObject main = new GameObject("GUITouchScroll");
            main.AddComponent<GlobalVariables>();
            GUITouchScroll screen = main.AddComponent<GUITouchScroll>();
            foreach (var field in typeof(GUITouchScroll).GetFields().Where(f => f.FieldType == typeof(GUIStyle)))
                field.SetValue(screen, new GUIStyle());
            main.AddComponent<HorizontalScroll>();
            main.AddComponent<VerticalScroll>().groupBoxHeight = 160;
            main.AddComponent<MenuScript>();
            main.AddComponent<HeaderUIScript>();
            new GameObject("StoreUiModalPopupManagerComponent").AddComponent<StoreUiModalPopupManagerComponent>();
        }
    }
}
