/*
 * Plain data for one page: its id and its list of texts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class Page
	{
		public string id;
		public List<Text> texts;
	}
}
