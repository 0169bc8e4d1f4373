/*
 * Converts the text "Left", "Center" or "Right" into a Unity TextAlignment; any other text, or
 * null, leaves val at the enum's default.
 */
using UnityEngine;

// For parsing Text "alignment" property
namespace Calmenia.BookEngine.CrazyHairDay {
	public class TextAlignmentValue 
	{
		public TextAlignment val;

		public TextAlignmentValue(string alignment_string) 
		{
			switch (alignment_string) 
			{
			case "Left":
				val = TextAlignment.Left;
				break;
			case "Center":
				val = TextAlignment.Center;
				break;
			case "Right":
				val = TextAlignment.Right;
				break;
			}
		}
	}
}
