// The scenes of the player's build, which are not written: each level loaded by index, or by a name
// no class carries, loads as GameObjects holding the root classes named here.
using System;
using System.Linq;
using UnityEngine;

public static class Levels
{
    public static void Register(bool store)
    {
        if (store)
        {
            Add(0, "Splash", "SplashScript", "ReaderMainInitializer", "StoreUiModalPopupManagerComponent");
            Add(1, "Main", "GUITouchScroll");
        }
        else
        {
            Add(0, "ReaderNativeStoreUiBackEnd", "ReaderMainInitializer", "ReaderNativeStoreUiBackEndUnityInitializationNotifierInitializer");
        }
        Add(2, "Phase01", "PageFlipScript");
        Add(3, "BookCreator", "PageEditor");
        Add(4, "PersonalizationPage", "HomePage");
    }

    static void Add(int index, string name, params string[] rootClasses)
    {
        Type[] roots = rootClasses.Select(c => typeof(BookEngineManager).Assembly.GetType(c)).Where(t => t != null).ToArray();
        Host.RegisterLevel(index, name, roots);
    }
}
