/*
 * Looks up assets by bare name in the editor, outside play mode. Atlases are found by scanning
 * every loaded exAtlas, and files by searching the project's data folder recursively for the name
 * with the given extensions. Each lookup logs an error and returns null while the game is playing.
 * When several matches exist, the first one is used.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
/// <summary>
/// Edit mode utility used to simulate loadling resources. Should only be called in edit mode
/// </summary>
public static class EditModeUtility
{
	public static exAtlas GetAtlasOfImage(string imageName)
	{
		if (Application.isPlaying)
		{
			Debug.LogError("Should not call GetAtlasForImage at runtime");
			return null;
		}
			
		// find all atlas assets
		List<exAtlas> atlas_list = new List<exAtlas>();
		// FindObjectsOfTypeAll also returns assets that are loaded but not in a scene, so only
		// atlases already in memory are searched.
		Object[] objs = Resources.FindObjectsOfTypeAll(typeof(exAtlas));
		foreach (Object obj in objs)
		{
			exAtlas atlas = obj as exAtlas;
			// A result of -1 from GetIndexByName marks an atlas that lacks the image.
			if (atlas.GetIndexByName(imageName) != -1)
			{
				atlas_list.Add(atlas);
			}
		}
		
		if (atlas_list.Count >= 2)
		{
			string result = "Image " + imageName + " was found in multiple atlas:";
			foreach (exAtlas atlas in atlas_list)
			{
				result += " " + atlas.name;
			}
		}

		if (atlas_list.Count >= 1)
		{
			return atlas_list[0];
		}

		return null;
	}

	public static Texture2D GetTextureOfImage(string imageName)
	{
		if (Application.isPlaying)
		{
			Debug.LogError("Should not call GetTextureOfImage at runtime");
			return null;
		}
		
		string[] extensions = new string[]{"png", "jpg"};
		string file_path = GetAbsoluteFilePath(imageName, extensions);
		
		if (file_path != string.Empty)
		{
			Object asset = null;
			return asset as Texture2D;
		}
		
		return null;
	}

	public static Material GetMaterialOfImage(string imageName)
	{
		if (Application.isPlaying)
		{
			Debug.LogError("Should not call GetMaterialOfImage at runtime");
			return null;
		}
		
		string[] extensions = new string[]{"mat"};
		string file_path = GetAbsoluteFilePath(imageName, extensions);
		
		if (file_path != string.Empty)
		{
			Object asset = null;
			return asset as Material;
		}
		
		return null;
	}

    public static StreamReader GetReaderOfTextFile(string fileName)
    {
        if (Application.isPlaying)
        {
            Debug.LogError("Should not call GetReaderOfTextFile at runtime");
            return null;
        }
        
        // An empty name returns early, before the recursive file search.
        if (fileName == string.Empty)
            return null;
        
		string[] extensions = new string[]{"txt"};
        string file_path = GetAbsoluteFilePath(fileName, extensions);

        if (file_path == string.Empty)
            return null;

		return new StreamReader(file_path);
    }

    public static string GetAbsoluteFilePath(string fileName, string[] extensions)
    {
        List<string> found_files = new List<string>();
        foreach (string extension in extensions)
        {
            // The pattern is the exact name plus extension, matched in every subfolder of
            // Application.dataPath, and GetFiles returns full paths. Example: "page1" with png and
            // jpg finds any page1.png and page1.jpg.
            string[] files = Directory.GetFiles(Application.dataPath, fileName + "." + extension, SearchOption.AllDirectories);
            foreach (string file in files)
            {
                found_files.Add(file);
            }
        }

        if (found_files.Count == 0)
            return string.Empty;

        // Duplicates are logged, but the first match is still returned; matches are ordered by
        // extension first, then by the order GetFiles gives.
        if (found_files.Count >= 2)
        {
            Debug.LogError("There are multiple files named " + fileName);
            return found_files[0];
        }

        return found_files[0];
    }
}
}
