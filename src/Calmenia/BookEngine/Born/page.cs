/*
 * Holds a page's string id and its list of Text entries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born {
public class Page
{
		public string id;
		public List<Text> texts;

		public Page ()
		{

		}
	
}
}
