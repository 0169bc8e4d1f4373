using UnityEngine;
using System.IO;
using System.Xml.Serialization;

namespace Calmenia.BookEngine.Head2Toes
{
public static class AUUserData
{
    /// <summary>
    /// Serializes the type of the data.
    /// </summary>
    /// <param name='path'>
    /// Path. The absolute file path for a stature file is 
    ///     "Application.persistentDataPath" + "/" + stature_file_name.
    /// </param>
    /// <param name='type'>
    /// Type.
    /// </param>
    /// <param name='o'>
    /// O.
    /// </param>
    public static void Serialize(string path, System.Type type, object o)
    {
        string abs_file = path;
        string file_name = Path.GetFileName(path);
        // The file name is removed by text replacement. If the name also appears inside the folder
        // part, that occurrence is removed too.
        string abs_path = path.Replace(file_name, string.Empty);
        
        DirectoryInfo di = new DirectoryInfo(abs_path);
        // The folder is created first, because StreamWriter cannot create missing directories.
        if (! di.Exists)
        {
            di.Create();
        }

        XmlSerializer xmlser = new XmlSerializer(type);
        // Any existing file is overwritten. If Serialize throws, the writer is never closed.
        TextWriter textwriter = new StreamWriter(abs_file);
        xmlser.Serialize(textwriter, o);
        textwriter.Close();

        Debug.Log("File " + file_name + " was written to " + abs_path);
    }

    /// <summary>
    /// Deserializes the type of the data.
    /// </summary>
    /// <returns>
    /// The data type. Null If the input file does not exist.
    /// </returns>
    /// <param name='path'>
    /// Path.
    /// </param>
    /// <param name='type'>
    /// Type.
    /// </param>
    public static object Deserialize(string path, System.Type type)
    {
        string abs_file = path;

        // A missing file returns null instead of throwing, so callers must check for null.
        if (! File.Exists(abs_file))
            return null;

        XmlSerializer xmlser = new XmlSerializer(type);
        TextReader textreader = new StreamReader(abs_file);
        // The result has to be cast to the requested type by the caller.
        object tmp_data = xmlser.Deserialize(textreader);
        textreader.Close();
        

        return tmp_data;
    }
}
}
