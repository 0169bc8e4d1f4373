using System.Collections.Generic;

/// <summary>
/// One text block of a phase in book_config.json. Fields use snake_case because LitJson maps JSON
/// keys onto fields by exact name. Multipliers left out stay 0, which readers take as unset.
/// </summary>
public class TextBlock {
	public List<string> text_lines;
	/// <summary>Per word of the block, how many words read as one group (values above 1 merge).</summary>
	public List<int> text_word_groups;
	public string text_audio;
	/// <summary>Seconds from the start of text_audio: even entries light a word, odd ones clear it.</summary>
	public List<double> text_karaoke_timings;
	public string position;
	public string anchor_point;
	/// <summary>Whole degrees, as text.</summary>
	public string rotation;
	public string text_alignment;
	public BookDefaultsTextStyle text_style;
	public BookDefaultsTextStyle highlight_text_style;
	public BookDefaultsTextStyle karaoke_text_style;
	public double interline_space_multiplier;
	public double interword_space_multiplier;
}
