/*
 * Writes text or PNG-encoded textures to files, creating any missing parent folders. Text is
 * written by a coroutine on this component one frame after SaveTextToFile returns, so the caller
 * cannot see when or whether the write succeeded. PNG saves run immediately.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Calmenia.BookEngine.ChalkBox
{
    public class FileIO : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        IEnumerator SaveTextToFile_coroutine(string text, string filename)
        {
            //wait one frame
            yield return null;

            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            string directory = Path.GetDirectoryName(filename);
            // A bare file name has no folder part, so no directory is created.
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);

            File.WriteAllText(filename, text);
        }

        public void SaveTextToFile(string text, string filename)
        {
            // Requires an active GameObject, since the coroutine runs on this MonoBehaviour.
            StartCoroutine(SaveTextToFile_coroutine(text, filename));
        }

        public void SaveTextureAsPng(Texture2D t, string filename)
        {
            byte[] bytes = t.EncodeToPNG();
            string directory = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            File.WriteAllBytes(filename, bytes);
        }
    }
}
