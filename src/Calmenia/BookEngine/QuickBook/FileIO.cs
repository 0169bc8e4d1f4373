/*
 * Writes a string or a texture's PNG bytes to a file path, creating the parent folder first. Each
 * public method starts a coroutine that waits one frame before writing, so the file exists only
 * after the calling frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

namespace Calmenia.BookEngine.QuickBook {
  public class FileIO : MonoBehaviour {
  	// Use this for initialization
  	void Start ()
  	{
  	}
  	
  	// Update is called once per frame
  	void Update ()
  	{

  	}


  	IEnumerator SaveTextToFile_coroutine(string text, string filename) {
      // Yielding null first puts the disk write off to the next frame, so the caller returns
      // before anything is written.
      yield return null;

      if (System.IO.File.Exists(filename)) {
        System.IO.File.Delete(filename);
      }

      // Create a folder if one doesn't already exist
      string dir = System.IO.Path.GetDirectoryName(filename);
      // An empty directory means a bare file name, so there is no folder to create.
      if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
      System.IO.File.WriteAllText(filename, text);
    }

    public void SaveTextToFile(string text, string filename) {
      StartCoroutine(SaveTextToFile_coroutine(text, filename));
    }

    IEnumerator SaveTextureAsPng_coroutine(Texture2D t, string filename) {
      yield return null;

      // Convert t to bytes:

      byte[] bytes = t.EncodeToPNG();       
      string dir = System.IO.Path.GetDirectoryName(filename);
      if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
      System.IO.File.WriteAllBytes(filename, bytes);
    }

    public void SaveTextureAsPng(Texture2D t, string filename) {
      StartCoroutine(SaveTextureAsPng_coroutine(t, filename));
    }

  }
}
