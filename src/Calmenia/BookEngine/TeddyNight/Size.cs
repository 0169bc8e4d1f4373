/*
 * Keeps the text inside the parentheses with any "px" removed, as an unparsed string: "x(300px)"
 * gives "300".
 */
using System;

namespace Calmenia.BookEngine.TeddyNight
{
	public class Size 
	{
		public string size;
		
		public Size( string size_string )
		{
			
			size = size_string.Trim();
			size = size.Substring(size.IndexOf('(') + 1, size.IndexOf(')') - size.IndexOf('(') - 1);
			size = size.Replace( "px", String.Empty );
		}	
	}
}
