/*
 * Converts the exact name of a TextAnchor member, such as "MiddleCenter", into that Unity
 * TextAnchor value through a chain of case-sensitive comparisons. Names that differ in case or
 * spacing, like "middle center", match nothing, as does null. Unmatched input leaves val at the
 * enum default, UpperLeft.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class TextAnchorValue
	{
		public TextAnchor val;

		public TextAnchorValue (string anchor_string)
		{	
			if (anchor_string == "UpperLeft")
			{
				val = TextAnchor.UpperLeft;
			}
			else if (anchor_string == "UpperCenter")
			{
				val = TextAnchor.UpperCenter;
			}
			else if (anchor_string == "UpperRight")
			{
				val = TextAnchor.UpperRight;
			}
			else if (anchor_string == "MiddleLeft")
			{
				val = TextAnchor.MiddleLeft;
			}
			else if (anchor_string == "MiddleCenter")
			{
				val = TextAnchor.MiddleCenter;
			}
			else if (anchor_string == "MiddleRight")
			{
				val = TextAnchor.MiddleRight;
			}
			else if (anchor_string == "LowerLeft")
			{
				val = TextAnchor.LowerLeft;
			}
			else if (anchor_string == "LowerCenter")
			{
				val = TextAnchor.LowerCenter;
			}
			else if (anchor_string == "LowerRight")
			{
				val = TextAnchor.LowerRight;
			}
		}
	}
}
