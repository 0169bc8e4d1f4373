using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// One language's text of a page: the language name (as Language reads it), the narration
	/// asset's name in the resource bundle, and the text blocks, one per text object of the page.
	/// </summary>
	public class Text
	{
		public string language;
		public string text_audio;
		public List<TextBlock> text_blocks;
	}

	public class TextBlock
	{
		public string text_lines;
	}
}
