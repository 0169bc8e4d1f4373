/*
 * Parses a name(value) string. For example, " object( 50% )" gives coordspase "object" and size
 * 50, while other names strip "px", so "screen(120px)" gives 120. Input without parentheses or
 * with a non-integer value throws.
 */
using System;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class Dimension
	{
		public string coordspase;
		public int size;
		
		public Dimension (string position)
		{
			position = position.Trim ();
			coordspase = position.Substring (0, position.IndexOf ('('));
			
			position = position.Substring (position.IndexOf ('(') + 1, position.IndexOf (')') - position.IndexOf ('(') - 1);
			
			if (coordspase == "object")
			{
				size = int.Parse (position.Replace ("%", string.Empty).Trim ());
			}
			else
			{
				size = int.Parse (position.Replace ("px", string.Empty).Trim ());
			}
		}
		
			
	}
}
