/*
 * Keeps the text between '(' and ')' with every "px" removed, so "size(100px, 50px)" becomes "100,
 * 50".
 */
using System;

namespace Calmenia.BookEngine.TeddyDay
{
	public class Size
	{	
		public string size;
		public Size(string size_string) {
			size = size_string.Trim();
			size = size.Substring (size.IndexOf ('(') + 1, size.IndexOf (')') - size.IndexOf ('(') - 1);
			size = size.Replace ("px", string.Empty);
		}
	}
}
