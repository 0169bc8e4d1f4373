using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
public static class EditModeUtility
{
	public static exAtlas GetAtlasOfImage(string imageName)
	{
		if(Application.isPlaying)
		{
			Debug.LogError("Should not call GetAtlasForImage at runtime");
			return null;
		}
			
		List<exAtlas> targetAtlas = new List<exAtlas>();
			
		UnityEngine.Object[] arr = Resources.FindObjectsOfTypeAll(typeof(exAtlas));

		foreach(UnityEngine.Object obj in arr)
		{
			exAtlas atlas = (obj as exAtlas);

			if(atlas.GetIndexByName(imageName) != -1)
			{
				targetAtlas.Add(atlas);
			}
		}

		if(targetAtlas.Count >= 2)
		{
			string log = "Image " + imageName + " was found in multiple atlas:";

			foreach(exAtlas atlas in targetAtlas)
			{
				log += " " + atlas.name;
			}
#if UNITY_EDITOR
			Debug.LogWarning(log);
#endif
		}

		if(targetAtlas.Count >= 1)
		{
			return targetAtlas[0];
		}

		return null;
	}
		
	public static Texture2D GetTextureOfImage(string imageName)
	{
		if(Application.isPlaying)
		{
			Debug.LogError("Should not call GetTextureOfImage at runtime");
			return null;
		}
			
		string[] extensions = new [] { "png", "jpg" };
		string filePath = GetAbsoluteFilePath(imageName, extensions);
			
		if(filePath != string.Empty)
		{
			UnityEngine.Object asset = null;
#if UNITY_EDITOR
			asset = UnityEditor.AssetDatabase.LoadAssetAtPath("Assets" + filePath.Substring(Application.dataPath.Length).Replace('\\', '/'), typeof(Texture2D));
#endif
			return asset as Texture2D;
		}

		return null;
	}
		
	public static Material GetMaterialOfImage(string imageName)
	{
		if(Application.isPlaying)
		{
			Debug.LogError("Should not call GetMaterialOfImage at runtime");
			return null;
		}
			
		string[] extensions = new [] { "mat" };
		string filePath = GetAbsoluteFilePath(imageName, extensions);
			
		if(filePath != string.Empty)
		{
			UnityEngine.Object asset = null;
#if UNITY_EDITOR
			asset = UnityEditor.AssetDatabase.LoadAssetAtPath("Assets" + filePath.Substring(Application.dataPath.Length).Replace('\\', '/'), typeof(Material));
#endif
			return asset as Material;
		}
			
		return null;
	}
		
	public static StreamReader GetReaderOfTextFile(string fileName)
	{
		if(Application.isPlaying)
		{
			Debug.LogError("Should not call GetReaderOfTextFile at runtime");
			return null;
		}
			
		if(fileName == string.Empty)
		{
			return null;
		}
			
		string[] extensions = new [] { "txt" };
		string filePath = GetAbsoluteFilePath(fileName, extensions);

		if(filePath == string.Empty)
		{
			return null;
		}

		return new StreamReader(filePath);
	}
		
	static string GetAbsoluteFilePath(string fileName, string[] extensions)
	{
		List<string> files = new List<string>();

		foreach(string extension in extensions)
		{
			string[] tmp = Directory.GetFiles(Application.dataPath, fileName + "." + extension, SearchOption.AllDirectories);

			foreach(string t in tmp)
			{
				files.Add(t);
			}
		}
			
		if(files.Count == 0)
		{
			return string.Empty;
		}
		else if(files.Count >= 2)
		{
			Debug.LogError("There are multiple files named " + fileName);

			return files[0];
		}
		else
		{
			return files[0];
		}
	}
}

}
