/*
 * A Unity IMGUI file browser for picking a book folder and launching it in the book engine. Start
 * restores the last visited directory from PlayerPrefs if it still exists, otherwise "/sdcard",
 * and loads it through a coroutine. LoadDirectoryEnumerator sets curDir and curDirItems, then
 * saves the path back to PlayerPrefs. OnGUI redraws from those two fields every frame, showing
 * loading text and disabling buttons while either is null. Opening a folder turns its path into a
 * file URL and derives a per-book personalization data folder under persistentDataPath.
 */
using System;
using System.Collections;

using UnityEngine;

public class BookViewerUi : MonoBehaviour {
  /// <summary>
  /// Created in Awake and passed to every file system call and ImprovedCoroutine here, so Awake
  /// must run before Start uses it.
  /// </summary>
  private CoroutineManager coroutineManager;

  private FileSystemUtils.Directory rootDir;

  private FileSystemUtils.Directory curDir;
  /// <summary>
  /// Null while a listing is loading; OnGUI uses that to show placeholder text and disable the
  /// navigation buttons.
  /// </summary>
  private FileSystemUtils.IFsItem[] curDirItems;

  private Vector2 curDirItemsScrollViewPosition = new Vector2(0, 0);

  /// <summary>
  /// PlayerPrefs key holding the last directory listed, written after each listing completes and
  /// read on Start.
  /// </summary>
  private static string LAST_DIR_PATH_PLAYER_PREFS_KEY = "dalnetor_reader_book_viewer_last_dir_path";



  public BookViewerUi() {
  }



  public void Awake() {
    this.coroutineManager = new CoroutineManager(this);
  }

  public IEnumerator Start() {
    // Get the last dir path from player prefs
    string lastDirPath = null;
    if (PlayerPrefs.HasKey(BookViewerUi.LAST_DIR_PATH_PLAYER_PREFS_KEY)) {
      lastDirPath = PlayerPrefs.GetString(BookViewerUi.LAST_DIR_PATH_PLAYER_PREFS_KEY);

      // If you removed the external storage card, you don't want to launch into the root path anymore
      if (lastDirPath != null) {
        var lastDirPathExistsCoroutine = FileSystemUtils.Directory.Exists(this.coroutineManager, lastDirPath);
        // Waits for the existence check; a saved path that no longer exists is dropped, so the
        // viewer falls back to "/sdcard".
        yield return lastDirPathExistsCoroutine.UnityCoroutine;
        bool lastDirPathExists = lastDirPathExistsCoroutine.GetReturnValue();
        if (lastDirPathExists == false) {
          lastDirPath = null;
        }
      }
    }

    // Set up some variables for the default setup
    FileSystemUtils.Directory startDir = null;
    // rootDir marks the top of navigation: when curDir.Path equals rootDir.Path, the parent button
    // is disabled and LoadParentDirectoryEnumerator returns at once.
    this.rootDir = new FileSystemUtils.Directory();

    // Load the directory
    if (lastDirPath == null) {
      startDir = new FileSystemUtils.Directory("/sdcard");
    } else {
      startDir = new FileSystemUtils.Directory(lastDirPath);
    }

    if (this.rootDir != null) {
      var loadDirCoroutine = this.LoadDirectory(startDir);
      // Start does not yield on this load, so the first frames show the loading labels until
      // curDirItems is set.
      loadDirCoroutine.Detach();
    }

    yield return null;
  }

  public void OnGUI() {
    GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
    using (new UnityGuiColorSaver(Color.black))  {
      if (this.rootDir == null) {
        GUILayout.Label("BookViewer is not supported on this platform.");

        // EndArea is called before the early return so the BeginArea above stays paired.
        GUILayout.EndArea();

        return;
      }

      if (this.curDir == null) {
        GUILayout.Label("Loading directory...");
      } else {
        GUILayout.Label("Current Directory:  " + this.curDir.Path);
      }

      bool enabled = ((this.curDir != null) && (this.curDirItems != null));
      using (new UnityGuiEnabledSaver(enabled)) {
        if (GUILayout.Button("Refresh", GUILayout.ExpandWidth(true))) {
          ImprovedCoroutine coroutine = this.LoadDirectory(this.curDir);
          coroutine.Detach();
        }
      }

      enabled = ((this.curDir != null) && (this.curDirItems != null) && (this.curDir.Path != this.rootDir.Path));
      using (new UnityGuiEnabledSaver(enabled)) {
        if (GUILayout.Button("Go to parent directory", GUILayout.ExpandWidth(true))) {
          ImprovedCoroutine coroutine = this.LoadParentDirectory();
          coroutine.Detach();
        }
      }

      GUILayout.Space(10);
      // The returned position is stored so the scroll offset persists across frames; the flags
      // force a vertical scrollbar but not a horizontal one.
      this.curDirItemsScrollViewPosition = GUILayout.BeginScrollView(this.curDirItemsScrollViewPosition, false, true, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
      if (this.curDirItems == null) {
        GUILayout.Label("Loading directory contents...");
      } else {
        if (this.curDirItems.Length == 0) {
          GUILayout.Label("(Empty directory)");
        } else {
          foreach (FileSystemUtils.IFsItem fsItem in this.curDirItems) {
            // Only directories are clickable; files and other items are drawn as plain labels.
            switch (fsItem.Type) {
            case FileSystemUtils.FsItemType.FILE:
            case FileSystemUtils.FsItemType.OTHER: {
              GUILayout.Label(fsItem.Name);

              break;
            }
            case FileSystemUtils.FsItemType.DIRECTORY: {
              if (GUILayout.Button(fsItem.Name, GUILayout.ExpandWidth(true))) {
                FileSystemUtils.Directory dir = (FileSystemUtils.Directory) fsItem;
                ImprovedCoroutine coroutine = this.LoadDirectory(dir);
                coroutine.Detach();
              }

              break;
            }
            }
          }
        }
      }
      GUILayout.EndScrollView();
      
      GUILayout.Space(10);
      enabled = ((this.curDir != null) && (this.curDirItems != null));
      using (new UnityGuiEnabledSaver(enabled)) {
        if (GUILayout.Button("Open current directory in book engine", GUILayout.ExpandWidth(true))) {
          string bookUrl = "file://" + this.curDir.Path;
          bookUrl = bookUrl.Replace("\\", "/");
          if (bookUrl.EndsWith("/") == false) {
            bookUrl += "/";
          }

          string personalizationDataLeafDirName = BookViewerUi.GetPersonalizationDataLeafDirName(this.curDir.Path);

          // The personalization folder is persistentDataPath/personalization_data/<leaf name>. It
          // is turned into a slash-terminated file URL in the same way as the book URL.
          string personalizationDataDirPath = System.IO.Path.Combine(
              System.IO.Path.Combine(Application.persistentDataPath, "personalization_data"),
              personalizationDataLeafDirName);
          string personalizationDataUrl = "file://" + personalizationDataDirPath;
          personalizationDataUrl = personalizationDataUrl.Replace("\\", "/");
          if (personalizationDataUrl.EndsWith("/") == false) {
            personalizationDataUrl += "/";
          }

          this.LaunchBookEngine(bookUrl, personalizationDataUrl);
        }
      }
    }
    GUILayout.EndArea();
  }



  private ImprovedCoroutine LoadParentDirectory() {
    return new ImprovedCoroutine(this.coroutineManager, this.LoadParentDirectoryEnumerator());
  }

  private IEnumerator LoadParentDirectoryEnumerator() {
    if (this.curDir.Path == this.rootDir.Path) {
      yield break;
    }

    FileSystemUtils.Directory childDir = this.curDir;
    // Clearing both fields before the parent lookup makes OnGUI show loading text and disable the
    // buttons until LoadDirectory finishes.
    this.curDir = null;
    this.curDirItems = null;

    var getParentDirCoroutine = childDir.GetParentDirectory(this.coroutineManager);
    yield return getParentDirCoroutine.UnityCoroutine;
    FileSystemUtils.Directory parentDir = getParentDirCoroutine.GetReturnValue();

    var loadDirCoroutine = this.LoadDirectory(parentDir);
    yield return loadDirCoroutine.UnityCoroutine;
    loadDirCoroutine.CheckForException();
  }

  private ImprovedCoroutine LoadDirectory(FileSystemUtils.Directory dir) {
    return new ImprovedCoroutine(this.coroutineManager, this.LoadDirectoryEnumerator(dir));
  }

  private IEnumerator LoadDirectoryEnumerator(FileSystemUtils.Directory dir) {
    this.curDir = dir;
    this.curDirItems = null;

    var getItemsCoroutine = this.curDir.GetItems(this.coroutineManager);
    yield return getItemsCoroutine.UnityCoroutine;
    this.curDirItems = getItemsCoroutine.GetReturnValue();

    // The path is saved only after the listing returns, so the next Start resumes at the last
    // directory that was fully loaded.
    PlayerPrefs.SetString(BookViewerUi.LAST_DIR_PATH_PLAYER_PREFS_KEY, this.curDir.Path);
    PlayerPrefs.Save();
  }

  /// <summary>
  /// Builds a folder name from the trailing path components, joined with "__" and ending at the
  /// leaf. Example: for "/sdcard/books/story/", the empty trailing component is dropped first. The
  /// name then grows to "story", then "books__story", then "sdcard__books__story". It stops when
  /// the remaining path's file name is empty. A path with no named component yields "__root__".
  /// </summary>
  private static string GetPersonalizationDataLeafDirName(string bookPath) {
    // Starting at the leaf directory in the path, add path bits together to get more
    // specific

    if (System.IO.Path.GetFileName(bookPath) == string.Empty) {
      bookPath = System.IO.Path.GetDirectoryName(bookPath);
    }

    string personalizationDataLeafDirName = string.Empty;
    const int MAX_PERSONALIZATION_DIR_LENGTH = 96;
    // The length is checked before each append, so the final name can run past 96 characters by
    // one component.
    while (personalizationDataLeafDirName.Length < MAX_PERSONALIZATION_DIR_LENGTH) {
      string dirLeaf = System.IO.Path.GetFileName(bookPath);
      if ((dirLeaf == null) || (dirLeaf == string.Empty)) {
        break;
      }
      if (personalizationDataLeafDirName == string.Empty) {
        personalizationDataLeafDirName = dirLeaf;
      } else {
        personalizationDataLeafDirName = dirLeaf + "__" + personalizationDataLeafDirName;
      }

      bookPath = System.IO.Path.GetDirectoryName(bookPath);
      // GetDirectoryName returns null for a root path, which also ends the loop.
      if ((bookPath == null) || (bookPath == string.Empty)) {
        break;
      }
    }

    // If there is no dirLeaf at all, use "__root__" as the dir name
    if (personalizationDataLeafDirName == string.Empty) {
      personalizationDataLeafDirName = "__root__";
    }

    return personalizationDataLeafDirName;
  }

  /// <summary>
  /// Returns without any feedback when CanLaunchBook is false; otherwise LaunchBook receives the
  /// book and personalization URLs.
  /// </summary>
  private void LaunchBookEngine(string bookUrl, string personalizationDataUrl) {
    QuickbookEngine bookEngine = new QuickbookEngine();

    if (bookEngine.CanLaunchBook(bookUrl) == false) {
      return;
    }

    bookEngine.LaunchBook(bookUrl, personalizationDataUrl, null);
  }
}
