/*
 * Tells the host whether this Unity-based engine accepts a book-data version and a book folder,
 * then launches a book. Launching stores its arguments on a component that survives the scene
 * load, then switches to the "BookCreator" scene.
 */
using System;
using System.IO;
using UnityEngine;
using Calmenia.BookEngine;

// Base ID string of the book engine
public class BookCreatorEngine : IBookEngine {
	public string BookEngineId{
		get { return "CREATOR_UNITY";}
	}

	/// <summary>
	/// Returns 1 for versions newer than supported, -1 for older ones, and 0 otherwise. MIN and MAX
	/// are both 5, so only version 5 gives 0 (for example, 6 gives 1).
	/// </summary>
	public int IsBookDataFormatVersionSupported(int version) {
		if(version > MAX_VERSION) {
			return 1;
		} else if(version < MIN_VERSION) {
			return -1;
		} else {
			return 0;
		}
	}

	public bool CanLaunchBook(string bookDataDir) {
		//Extract the path from the url
		string path = UrlUtils.GetLocalPathFromLocalFileUrl(bookDataDir);
		
		// The path is joined to the file name with no separator, so the path must already end in
		// one.
		if(File.Exists(path + CONFIG_FILE)) {
			return true;
		}
				
		return false;
	}

	public void LaunchBook(string bookDataDir, string userDataDir, IBookEngineClient bookEngineClient) {
		Debug.Log("Calling launch book from bookcreatorengine");
		GameObject go = new GameObject(GO_ARGS_NAME);
		// The holder must survive the LoadLevel call below, or the arguments would be gone when
		// the new scene starts.
		UnityEngine.Object.DontDestroyOnLoad(go);
		BookCreatorEngineArgs bookCreatorEngineArgs = go.AddComponent("BookCreatorEngineArgs") as BookCreatorEngineArgs;
		bookCreatorEngineArgs.BookDataDir = bookDataDir;
		bookCreatorEngineArgs.UserDataDir = userDataDir;
		bookCreatorEngineArgs.BookEngineClient = bookEngineClient;


		Application.LoadLevel("BookCreator");
	}

	private const int MIN_VERSION = 5;
	private const int MAX_VERSION = 5;
	private const string CONFIG_FILE = "book_config.json";

	private const string GO_ARGS_NAME = "BookCreatorEngineArgsHolder";
}
