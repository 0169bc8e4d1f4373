/*
 * Reduces " (1024px, 768px) " to "1024, 768": it keeps only the text inside the parentheses,
 * removes "px", and leaves it unparsed.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class Size
	{
		public string size;

		public Size (string size_string)
		{
			size = size_string.Trim ();
			size = size.Substring (size.IndexOf ('(') + 1, size.IndexOf (')') - size.IndexOf ('(') - 1);

			size = size.Replace ("px", string.Empty);
		}
	}
}
