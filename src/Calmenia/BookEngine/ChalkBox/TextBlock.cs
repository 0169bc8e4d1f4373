/*
 * Raw settings for one text block, kept as strings plus a double line spacing. Position,
 * TextAnchorValue and TextAlignmentValue parse strings of those forms.
 */
namespace Calmenia.BookEngine.ChalkBox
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

        public TextBlock ()
        {
        }
    }
}
