/*
 * Parses a name(x, y) string, stripping "%" for "object" and "px" otherwise; "object(10%, 20%)"
 * gives x 10 and y 20.
 */
using System;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class Dimension2d
	{
		public string coordspase;
		public int x;
		public int y;
		public Dimension2d (string position)
		{
			position = position.Trim ();
			coordspase = position.Substring (0, position.IndexOf ('('));
			
			position = position.Substring (position.IndexOf ('(') + 1, position.IndexOf (')') - position.IndexOf ('(') - 1);
			// Fewer than two comma parts makes ret[1] throw, and parts after the second are
			// ignored.
			string[] ret = position.Split (new char[] { ',' });
			
			if (coordspase == "object")
			{
				x = int.Parse (ret[0].Replace ("%", string.Empty).Trim ());;
				y = int.Parse (ret[1].Replace ("%", string.Empty).Trim ());;
			}
			else
			{
				x = int.Parse (ret[0].Replace ("px", string.Empty).Trim ());;
				y = int.Parse (ret[1].Replace ("px", string.Empty).Trim ());;
			}
		}
	}
}
