/*
 * Data holder for one language's text: its audio reference and its list of TextBlock entries.
 */
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyDay
{
	public class Text
	{
		public string language;
		public string text_audio;
		public List<TextBlock> text_blocks;
	}
}
