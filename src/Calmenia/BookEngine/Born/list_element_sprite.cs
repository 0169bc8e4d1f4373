using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// A row of the cover's reader and whisperer lists. Its sprite font child, which the cover
	/// names after the row ("reader_spritefont_" + name), shows the row's name.
	/// </summary>
	public class list_element_sprite : MonoBehaviour
	{
		public void CreateWord(string list_name, string word)
		{
			transform.Find(list_name + "_spritefont_" + word).GetComponent<exSpriteFont>().text = word;
		}
	}
}
