/*
 * Converts "Left", "Center" or "Right" into Unity's TextAlignment. Matching is case-sensitive;
 * anything else leaves val at TextAlignment's default.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class TextAlignmentValue
	{
		public TextAlignment val;

		public TextAlignmentValue (string alignment_string)
		{	
			if (alignment_string == "Left")
			{
				val = TextAlignment.Left;
			}
			else if (alignment_string == "Center")
			{
				val = TextAlignment.Center;
			}
			else if (alignment_string == "Right")
			{
				val = TextAlignment.Right;
			}
		}
	}
}
