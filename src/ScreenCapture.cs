using System.IO;
using UnityEngine;

/// <summary>
/// Reads what is on the screen into textures, for the page editor's baked pages.
/// </summary>
public class ScreenCapture : MonoBehaviour
{
	/// <summary>
	/// Captures the page area (the centred 4:3 rectangle at full height for "landscape", the
	/// centred 3:4 one at full width otherwise) and writes it as a PNG file at path.
	/// </summary>
	public Texture2D CapturePage(string path, string orientation)
	{
		Texture2D capture;
		if (orientation == "landscape")
		{
			int width = Screen.height * 4 / 3;
			capture = CaptureRectangle((Screen.width - width) / 2, 0, width, Screen.height);
		}
		else
		{
			int height = Screen.width * 4 / 3;
			capture = CaptureRectangle(0, (Screen.height - height) / 2, Screen.width, height);
		}
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, capture.EncodeToPNG());
		return capture;
	}

	/// <summary>The screen pixels of the rectangle (origin bottom-left) as a new texture.</summary>
	public Texture2D CaptureRectangle(int x, int y, int width, int height)
	{
		Texture2D capture = new Texture2D(width, height, TextureFormat.RGB24, false);
		capture.ReadPixels(new Rect(x, y, width, height), 0, 0);
		capture.Apply();
		return capture;
	}
}
