using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Calmenia.BookEngine.LittleMermaid {
	public static class AUUserData {
		
		/// <summary>
		/// Writes o as XML to path, creating the directory first if needed; an existing file is
		/// overwritten.
		/// </summary>
		public static void Serialize( string path, Type type, object o) {
			string filename = path;
			string fileOnly = System.IO.Path.GetFileName(filename);
			// Removes every occurrence of the file name, so a directory containing the same text
			// as the file name would be altered too.
			string pathOnly = filename.Replace(fileOnly,String.Empty);
			DirectoryInfo dirInfo = new DirectoryInfo(pathOnly);
			if(!dirInfo.Exists)
				dirInfo.Create();
			
			XmlSerializer serializer = new XmlSerializer(type); // create a new instance of XmlSerializer
			TextWriter TextWriter = new StreamWriter(filename); // create a new instance of StreamWriter 
			serializer.Serialize(TextWriter, o); // serialize the object to our file
			TextWriter.Close();
			
			Debug.Log("File " + fileOnly + " was written to " + pathOnly);
		}
			
		/// <summary>
		/// Returns null when the file does not exist, so callers must treat null as no saved data.
		/// </summary>
		public static object Deserialize( string path, System.Type type ) {
			string filename = path;
			if(!System.IO.File.Exists(filename)) 
				return null;
			
			// Create an XmlSerializer instance
			XmlSerializer serializer = new XmlSerializer(type);
			
			// Create a StreamReader
			TextReader TextReader = new StreamReader(filename); // create a new instance of StreamReader 
			XmlTextReader xmlReader = new XmlTextReader(TextReader);
			// With no resolver, external entities and DTDs referenced by the file are not fetched.
			xmlReader.XmlResolver = null;
			
			// Deserialize the object from the file and 
			// assign the reference to the local variable.
			object o = serializer.Deserialize(xmlReader);
			TextReader.Close();
			return o;
		}
	}

}
