/*
 * Parses strings such as "object(50%, 25%)" into a coordinate-space name plus x and y floats. The
 * "object" space strips % signs; any other space strips "px". The name is not trimmed, so "object
 * (50%, 25%)" yields "object " and takes the px branch.
 */
using System.Globalization;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class Position
	{
		public string coordspase;
		public float x;
		public float y;

		public Position (string position)
		{
			position = position.Trim ();

			// A string with no '(' makes IndexOf return -1, so Substring throws.
			coordspase = position.Substring (0, position.IndexOf ('('));
			position = position.Substring (position.IndexOf ('(') + 1, position.IndexOf (')') - position.IndexOf ('(') - 1);
			string[] pos = position.Split (',');

			if (coordspase == "object")
			{
				x = float.Parse (pos [0].Replace ("%", string.Empty).Trim (), CultureInfo.InvariantCulture);
				y = float.Parse (pos [1].Replace ("%", string.Empty).Trim (), CultureInfo.InvariantCulture);
			}
			else
			{
				// float.Parse uses the invariant culture, so decimals are written with a dot.
				x = float.Parse (pos [0].Replace ("px", string.Empty).Trim (), CultureInfo.InvariantCulture);
				y = float.Parse (pos [1].Replace ("px", string.Empty).Trim (), CultureInfo.InvariantCulture);
			}
		}
	}
}
