/*
 * Carries the book directory, the user directory, the engine client and a desired page index on a
 * component, so the values outlive a scene change.
 */
using UnityEngine;

public class BookCreatorEngineArgs : MonoBehaviour {
	
	private string mBookDataDir {
		get;
		set;
	}

	private string mUserDataDir {
		get;
		set;
	}

	private IBookEngineClient mBookEngineClient
	{
		get;
		set;
	}

	private int mDesiredPageIndex {
		get;
		set;
	}

	public string BookDataDir {
	  get {return mBookDataDir;}
	  set {mBookDataDir = value;}
	}

	public string UserDataDir {
		get {return mUserDataDir;}
		set {mUserDataDir = value;}
	}

	/// <summary>
	/// LaunchBook never sets this, so it keeps the int default of 0 unless something assigns it.
	/// </summary>
	public int DesiredPageIndex {
		get {return mDesiredPageIndex;}
		set {mDesiredPageIndex = value;}
	}

	public IBookEngineClient BookEngineClient {
		get {return mBookEngineClient;}
		set {mBookEngineClient = value;}
	}

	// Use this for initialization	
	private void Start () {

	}
	
	// Update is called once per frame
	private void Update () {
	
	}
}
