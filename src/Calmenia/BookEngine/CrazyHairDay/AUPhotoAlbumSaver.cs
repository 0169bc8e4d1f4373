/*
 * Hands an image file path to an Android Java helper object, passing the current Unity activity
 * and a fixed text argument to its saveToPhotoAlbum method; a path with no file behind it only
 * logs an error and returns.
 */
using UnityEngine;
using System.IO;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class AUPhotoAlbumSaver {
		
	    public AUPhotoAlbumSaver () {
	        
	    }
	    
	    public static void SaveToPhotoAlbum( string path )
	    {
	        if(!File.Exists( path ))
	        {
	            Debug.LogError("Failed saving photo to album - File doesn't exist: " + path);
	            return;
	        }
	        
	        AndroidJavaObject photoAlbumClass = new AndroidJavaObject("com.calmenia.bookengine.crazyhairday.DalviZaSantaPhotoAlbumSaver");
	        
	        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
	        AndroidJavaObject playerActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
	        
	        photoAlbumClass.Call( 
	        	"saveToPhotoAlbum",
	        	playerActivity,
	        	path,
	        	"CrazyHairDay???, ???Description"
        	);
	    }

	}
}
