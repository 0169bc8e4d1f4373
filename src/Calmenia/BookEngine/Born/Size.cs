/*
 * Keeps the text between the parentheses of a size string with "px" removed, so "size(100px,
 * 50px)" becomes "100, 50".
 */
using System;

// Import/Export classes - Begin
namespace Calmenia.BookEngine.Born
{
	public class Size
	{
		public String size;
		public Size (String size_string)
		{
			size = size_string.Trim();
			size = size.Substring(size.IndexOf('(') +1 , size.IndexOf(')') - size.IndexOf('(') - 1 );
			size = size.Replace("px", String.Empty);
		}
	}
}
// Import/Export classes - End
