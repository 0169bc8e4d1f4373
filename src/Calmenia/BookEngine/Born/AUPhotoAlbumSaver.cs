/*
 * Android-only bridge that, when the file at path exists, passes it with the current Unity
 * activity and two fixed strings to a Java saver class's saveToPhotoAlbum method. A missing file
 * is logged as an error and no Java call is made.
 */
namespace Calmenia.BookEngine.Born {
  using System.IO;
  using UnityEngine;

  public class AUPhotoAlbumSaver {
    public static void SaveToPhotoAlbum(string path) {
      // Do not save to album if file doesn't exist
      if ( ! File.Exists(path) ) {
        Debug.LogError("Failed saving photo to album - File doesn't exist: " + path);
        return;
      }

      AndroidJavaObject photoSaver = new AndroidJavaObject("com.calmenia.bookengine.santa.DalviZaSantaPhotoAlbumSaver");

      // Read current activity
      AndroidJavaClass jcActivity     = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      AndroidJavaObject joCurActivity = (jcActivity.GetStatic<AndroidJavaObject>("currentActivity"));
      photoSaver.Call("saveToPhotoAlbum", joCurActivity, path, "Born", "Personalizatoin1_image");
    }
  }
}
