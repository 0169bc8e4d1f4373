// Stand-in of the phone's image picker (com.calmenia.bookengine.quickbook.ImagePicker): the user takes or picks
// a blank 640x480 photo, written as a PNG into the asked folder; the picker answers its listener's
// ImagePickerDidFinishPicking as the native side does.
using System.IO;
using UnityEngine;

public class ImagePicker
{
    static readonly string[] answers = { "FinishPickingAlbum", "FinishPickingAlbum", "FinishPickingFront", "FinishPickingRear" };
    string listener, path;
    int type;

    public void setActivity(Phone.Activity activity) { }
    public void setListener(string listener) { this.listener = listener; }
    public void SetPickerType(int type) { this.type = type; }
    public string GetImagePath() { return path; }

    public void ShowImagePicker(string userDirPath, string imageFolderName)
    {
        path = Path.Combine(Path.Combine(userDirPath, imageFolderName), "photo.png");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, new Texture2D(640, 480).EncodeToPNG());
        GameObject.Find(listener).SendMessage("ImagePickerDidFinishPicking", answers[type]);
    }
}
