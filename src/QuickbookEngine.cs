/*
 * Lets a host start a quickbook. It reports whether a data format version is within range and
 * checks a book folder for its config file. It passes launch arguments across a scene change.
 * LaunchBook stores the directories and client on a QuickbookEngineArgs component attached to a
 * persistent named object, sets PageFlipScript.isLoadedFromUI, and then loads the "Phase01" scene.
 */
using UnityEngine;

using Calmenia.BookEngine.QuickBook;

/// <summary>
///  Implements IBookEngine for launching quickbook.
/// </summary>
public class QuickbookEngine : IBookEngine {
    private const int MIN_VERSION = 1;
    private const int MAX_VERSION = 4;

    private const string CONFIG_FILE = "book_config.json";

    private const string GO_ARGS_NAME = "QuickBookEngineArgsHolder";

    public string BookEngineId { get { return "QUICK_BOOK_UNITY"; } }

    /// <summary>
    /// Returns 1 when the version is newer than supported, -1 when it is older, and 0 within 1 to
    /// 4. For example, 5 gives 1, 0 gives -1 and 3 gives 0.
    /// </summary>
    public int IsBookDataFormatVersionSupported(int version)
    {
        if(version > MAX_VERSION)
        {
            return 1;
        }
        else if(version < MIN_VERSION)
        {
            return -1;
        }
        else
        {
            return 0;
        }
    }

    public bool CanLaunchBook(string bookDataDir)
    {
        string path = UrlUtils.GetLocalPathFromLocalFileUrl(bookDataDir);

        // The config name is appended with no separator, so the converted path must already end
        // with one for the file to be found.
        if(System.IO.File.Exists(path + CONFIG_FILE))
        {
            return true;
        }

        return false;
    }

    public void LaunchBook(string bookDataDir, string userDataDir, IBookEngineClient bookEngineClient)
    {
        GameObject argsHolder = new GameObject(GO_ARGS_NAME);
        // Keeps the holder alive through LoadLevel, which otherwise destroys the objects of the
        // current scene.
        GameObject.DontDestroyOnLoad(argsHolder);
        // AddComponent by type name returns a Component, so the cast yields the typed arguments
        // holder.
        QuickbookEngineArgs args = argsHolder.AddComponent("QuickbookEngineArgs") as QuickbookEngineArgs;
        args.BookDataDir = bookDataDir;
        args.UserDataDir = userDataDir;
        args.BookEngineClient = bookEngineClient;

        PageFlipScript.isLoadedFromUI = true;

        Application.LoadLevel("Phase01");
    }
}

/// <summary>
/// This class holds the arguments necessary for launching QB
/// </summary>
public class QuickbookEngineArgs : MonoBehaviour {

	/// <summary>
	/// Private backing properties behind the public accessors below.
	/// </summary>
	private string mBookDataDir { get; set; }
	private string mUserDataDir { get; set; }
	private IBookEngineClient mBookEngineClient { get; set; }

	private int mDesiredPageIndex { get; set; }

    public string BookDataDir {
        get { return mBookDataDir; }
        set { mBookDataDir = value; }
    }

    public string UserDataDir {
        get { return mUserDataDir; }
        set { mUserDataDir = value; }
    }

    public int DesiredPageIndex {
        get { return mDesiredPageIndex; }
        set { mDesiredPageIndex = value; }
    }

    public IBookEngineClient BookEngineClient {
        get { return mBookEngineClient; }
        set { mBookEngineClient = value; }
    }
	
    // Use this for initialization
    void Start () {
	
    }
	
    // Update is called once per frame
    void Update () {
	
    }
}
