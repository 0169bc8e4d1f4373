/*
 * Saves and loads objects as XML files under Application.persistentDataPath, with the path given
 * relative to that folder. Serialize creates missing folders and overwrites any existing file.
 * Deserialize returns null when the file is absent, so callers must check for null and cast the
 * result.
 */
using System;
using System.IO;
using System.Resources;
using System.Xml.Serialization;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	public static class AUUserData
	{
		public static void Serialize(string path, Type type, object o)
		{
			string filePath = Application.persistentDataPath + "/" + path;
			string fileName = Path.GetFileName(filePath);
			// Strips the file name to get its folder: "saves/book.xml" gives ".../saves/".
			string directoryPath = filePath.Replace(fileName, string.Empty);
			DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
			
			if (!directoryInfo.Exists)
				directoryInfo.Create();
			
			XmlSerializer serializer = new XmlSerializer(type);
			TextWriter writer = new StreamWriter(filePath);
			
			serializer.Serialize(writer, o);
			writer.Close();
			
			Debug.Log("File " + fileName + " was written to " + directoryPath);
		}
		
		public static object Deserialize(string path, Type type)
		{
			string filePath;
			filePath = Application.persistentDataPath + "/" + path;
			
			// A missing file returns null instead of throwing.
			if (!File.Exists(filePath))
				return null;
			
			//get the XML file and parse it to an object with the given type
			XmlSerializer serializer;
			serializer = new XmlSerializer(type);
			
			TextReader reader;
			reader = new StreamReader(filePath);
			
			object obj;
			obj = serializer.Deserialize(reader);
			
			reader.Close();
			
			return obj;
		}
	}
}
