using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay {
    public static class EditModeUtility {

        public static exAtlas GetAtlasOfImage(string imageName) {
            if (Application.isPlaying) {
                Debug.LogError("Should not call GetAtlasForImage at runtime");
                return null;
            }
            List<exAtlas> atlas = new List<exAtlas>();
            Object[] objs = Resources.FindObjectsOfTypeAll(typeof(exAtlas));
            foreach (Object obj in objs) {
                exAtlas atlasScript = (exAtlas)obj;
                if (atlasScript.GetIndexByName(imageName) != -1) {
                    atlas.Add(atlasScript);
                }
            }
            if (atlas.Count >= 2) {
                string str = "Image " + imageName + " was found in multiple atlas:";
                foreach (exAtlas atlasScript in atlas) {
                    str = str + " " + atlasScript.name;
                }
            }
            if (atlas.Count >= 1)
                return atlas[0];
            return null;
        }

        // This function might be slow since it will probably search for whole asset folder.
        public static Texture2D GetTextureOfImage(string imageName) {
            if (Application.isPlaying) {
                Debug.LogError("Should not call GetTextureOfImage at runtime");
                return null;
            }
            string[] extensions = new string[] { "png", "jpg" };
            string filePath = GetAbsoluteFilePath(imageName, extensions);
            if (filePath != string.Empty) {
                Object texture = null;
#if UNITY_EDITOR
                texture = UnityEditor.AssetDatabase.LoadAssetAtPath("Assets" + filePath.Substring(Application.dataPath.Length).Replace('\\', '/'), typeof(Texture2D));
#endif
                return (Texture2D)texture;
            }
            return null;
        }

		public static Material GetMaterialOfImage(string imageName) {
			if (Application.isPlaying) {
				Debug.LogError("Should not call GetMaterialOfImage at runtime");
				return null;
			}
			string[] extensions = new string[] { "mat" };
            string filePath = GetAbsoluteFilePath(imageName, extensions);
			if (filePath != string.Empty) {
                Object material = null;
#if UNITY_EDITOR
                material = UnityEditor.AssetDatabase.LoadAssetAtPath("Assets" + filePath.Substring(Application.dataPath.Length).Replace('\\', '/'), typeof(Material));
#endif
                return (Material)material;
            }
			return null;
		}

        // This function might be slow since it will probably search for whole asset folder.
        public static StreamReader GetReaderOfTextFile(string fileName) {
            if (Application.isPlaying) {
                Debug.LogError("Should not call GetReaderOfTextFile at runtime");
                return null;
            }
            if (fileName == string.Empty) {
                return null;
            }
            string[] extensions = new string[] { "txt" };
            string filePath = GetAbsoluteFilePath(fileName, extensions);
            if (filePath == string.Empty) {
                return null;
            }
            return new StreamReader(filePath);
        }


        public static string GetAbsoluteFilePath(string fileName, string[] extensions) {
            List<string> efiles = new List<string>();
            foreach (string ext in extensions) {
                string[] files = Directory.GetFiles(Application.dataPath , fileName + "." + ext, SearchOption.AllDirectories);
                foreach (string s in files) {
                    efiles.Add(s);
                }
            }
            if (efiles.Count == 0) {
                return string.Empty;
            }

            if (efiles.Count >= 2)
            {
                Debug.LogError("There are multiple files named " + fileName);
                return efiles[0];
            }

			return efiles[0];
        }

    }
}
