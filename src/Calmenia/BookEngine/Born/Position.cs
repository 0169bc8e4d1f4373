/*
 * Parses a position string of the form name(x, y) into its coordinate-space name and two floats.
 */
using System;
using System.Globalization;

// Import/Export classes - Begin
namespace Calmenia.BookEngine.Born
{
	public class Position
	{
		public String coordspase;
		public float x;
		public float y;
		/// <summary>
		/// For example, "object(25%, 40%)" gives coordspase "object", x 25 and y 40. Any other
		/// space strips "px", so "page(10px, 20px)" gives 10 and 20. Numbers are parsed
		/// culture-invariantly.
		/// </summary>
		public Position (String position)
		{
			position = position.Trim();
			coordspase = position.Substring(0, position.IndexOf('('));
			position = position.Substring(position.IndexOf('(') +1 , position.IndexOf(')') - position.IndexOf('(') - 1 );
			String[] ps = position.Split(',');
			if(coordspase=="object")
			{
				x = float.Parse(ps[0].Replace("%", String.Empty).Trim(), CultureInfo.InvariantCulture);
				y = float.Parse(ps[1].Replace("%", String.Empty).Trim(), CultureInfo.InvariantCulture);
			}else{
				x = float.Parse(ps[0].Replace("px", String.Empty).Trim(), CultureInfo.InvariantCulture);
				y = float.Parse(ps[1].Replace("px", String.Empty).Trim(), CultureInfo.InvariantCulture);
			}
			
		}
	}
}
// Import/Export classes - End
