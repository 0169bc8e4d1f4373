/*
 * Plain data holders that LitJson fills from the book defaults section: text styles for normal,
 * highlighted, karaoke and popup text, word-to-media mappings and customization flags.
 */
using System.Collections.Generic;
using UnityEngine;
public class  BookDefaultSettings  {
public BookDefaultsTextStyle text_style;
public  BookDefaultsTextStyle  highlight_text_style;
public  BookDefaultsTextStyle  karaoke_text_style;
public BookDefaultsTextStyle popup_text_style;
 public List<string>  karaoke_animation;
public  string text_block_text_alignment;
public Dictionary<string, string> word_to_audio_mapping;
public Dictionary<string, string> word_to_pics_mapping;
public Dictionary<string, string> word_to_defn_mapping;
public  string dictionary_highlight_color;
public  string background_audio ;
public bool can_customize_textblock_text;
public bool can_customize_textblock_audio;
}
public class  BookDefaultsTextStyle  {
public string typeface;
public string size;
public string fill_color;
public string stroke_color;
public string stroke_width;
public string mode;
/// <summary>
/// Both spacing multipliers default to 1.0, so a style that omits them keeps normal spacing; the
/// float literals widen to double.
/// </summary>
public double interword_space_multiplier=1.0f;
public  double  interline_space_multiplier= 1.0f;
}
