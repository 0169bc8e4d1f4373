using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid
{
	/// <summary>
	/// One page of the book config: its id (the page's level name) and its texts, one per language.
	/// </summary>
	public class Page
	{
		public string id;
		public List<Text> texts;
	}
}
