/*
 * One page of the book: an identifier and its list of texts.
 */
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyNight
{
	public class Page 
	{
		public string id;
		public List<Text> texts;
	}
}
