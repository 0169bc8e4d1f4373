using UnityEngine;
using System.Runtime.InteropServices;

public class TelrotecBookEngine : IBookEngine
{
	private string mBookEngineId;
	//Constructor for creating the Book Engine for Book Id (Inherit from the same class in diff sets of games.)
	public TelrotecBookEngine(string book_engine_id)
	{
		mBookEngineId = book_engine_id;
	}
	
	/// <summary>
	/// Support is decided by the native "game" library; the result is passed back as the matching
	/// status code.
	/// </summary>
	[DllImport ("game")]
	public static extern bool  IsEngineAndVersionNumberSupportedNative(int eng_ver, string eng_name);
	
	[DllImport ("game")]
	public static extern bool  CanLaunchBookNative();

	public string BookEngineId{
		get{	return mBookEngineId;}
	}
	
	//Checks if the version is supported
	public int IsBookDataFormatVersionSupported(int version) {
		if (IsEngineAndVersionNumberSupportedNative(version, BookEngineId)) {
			Debug.Log("IsBookDataFormatVersionSupported : true");
			
			return (int)BookEngineVersionSupportStatus.BOOK_ENGINE_SUPPORTED;
		}
		Debug.Log("IsBookDataFormatVersionSupported : false");
		return (int)BookEngineVersionSupportStatus.BOOK_ENGINE_VERSION_NOT_SUPPORTED;
	}
	
	public bool CanLaunchBook (string bookDataDir) 
	{
		return true;
	}
	
	//Method to launch the book
	public void LaunchBook(string bookDataDir, string userDataDir, IBookEngineClient bookEngineClient) 
	{
		Debug.Log("TelrotecBookEngine::launchBook: bookDataDir:" + bookDataDir + ", userDataDir:" + userDataDir);
		
		// The client is told it can attach before it is told the book has launched.
		bookEngineClient.OnCanAttach();
					
		bookEngineClient.OnLaunched();
	}

}
