/*
 * Parses a string such as "object(50%, 25%)" into a coordinate space name and two floats:
 * coordspase gets the text before '(', and x and y get the two comma-separated numbers inside the
 * parentheses.
 */
using System;
using System.Globalization;

namespace Calmenia.BookEngine.TeddyDay
{
	public class Position
	{
		public string coordspase;
		public float x;
		public float y;
		
		public Position(string position)
		{
			position = position.Trim();
			coordspase = position.Substring (0, position.IndexOf ('('));
			position = position.Substring (position.IndexOf ('(') + 1, position.IndexOf (')') - position.IndexOf ('(') - 1);
			string[] temp = position.Split (new char[]{','});
			// Only "object" strips "%", and every other space strips "px"; parsing uses the
			// invariant culture, so "." is the decimal mark.
			if( coordspase == "object") {
				x = float.Parse (temp[0].Replace ("%", string.Empty).Trim(), CultureInfo.InvariantCulture);
				y = float.Parse (temp[1].Replace ("%", string.Empty).Trim(), CultureInfo.InvariantCulture);
			} else {
				x = float.Parse (temp[0].Replace ("px", string.Empty).Trim(), CultureInfo.InvariantCulture);
				y = float.Parse (temp[1].Replace ("px", string.Empty).Trim(), CultureInfo.InvariantCulture);
			}
		}
	}
}
