/*
 * Parses a two-value string such as "screen(10px, 20px)" into its coordinate-space prefix and
 * integer x and y, splitting the text inside the parentheses at commas and removing "%" in object
 * space or "px" otherwise.
 */
using System;

namespace Calmenia.BookEngine.Born
{

public class Dimension2d
{

	public string coordspase;
	public int x;
	public int y;

		public Dimension2d(string position) {
			position = position.Trim();
			this.coordspase = position.Substring(0, position.IndexOf('('));
			position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
			var parts = position.Split(',');
			if (this.coordspase == "object")
			{
				x = int.Parse(parts[0].Replace("%", string.Empty).Trim());
				y = int.Parse(parts[1].Replace("%", string.Empty).Trim());
			}
			else
			{
				x = int.Parse(parts[0].Replace("px", string.Empty).Trim());
				y = int.Parse(parts[1].Replace("px", string.Empty).Trim());
			}
		}

	}

}
