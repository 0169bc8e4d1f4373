/*
 * Plain data holder for one block of page text: layout, typeface, size, colours and the lines
 * themselves, all stored unparsed as strings except line_spacing.
 */
namespace Calmenia.BookEngine.TeddyDay
{
	public class TextBlock
	{
		public string typeface;
		public string position;
		public string anchor_point;
		public string text_alignment;
		public double line_spacing;
		public string fontsize;
		public string color;
		public string highlight_color;
		public string text_lines;
	}
}
