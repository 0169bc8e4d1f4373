/*
 * Wraps one public, untyped Hashtable that the constructor creates empty.
 */
using System.Collections;

public class CustomFontCharacterData
{
    /// <summary>
    /// Entries come back as object, so callers must cast them.
    /// </summary>
    public Hashtable m_character_infos;
	
	
    public CustomFontCharacterData()
    {
        m_character_infos = new Hashtable();
    }
}
