/*
 * Parses a single value such as "object(25%)" into a coordinate-space prefix and an integer size,
 * removing "%" for object space and "px" otherwise.
 */
using System;

namespace Calmenia.BookEngine.Born
{

	public class Dimension
	{
		public string coordspase;
		public int size;

		public Dimension(string position) {
			position = position.Trim();
			this.coordspase = position.Substring(0, position.IndexOf('('));
			position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
			if (this.coordspase == "object")
				this.size = int.Parse(position.Replace("%", string.Empty).Trim());
			else
				this.size = int.Parse(position.Replace("px", string.Empty).Trim());
		}
		}

}
