/*
 * Plain data holders for a page's text in one language: a narration audio reference and text
 * blocks. Each block keeps its layout and style as raw strings, except line spacing.
 */
using System;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born
{
	public class Text
	{	
		public String language;
		public String text_audio;
		public List<TextBlock> text_blocks;
		
		public Text()
		{
		}
	}
	
	public class TextBlock{
		public String typeface;
		public String position;
		public String anchor_point;
		public String text_alignment;
		public double line_spacing;
		public String fontsize;
		public String color;
		public String highlight_color;
		public String text_lines;
		
		public TextBlock(){
			
		}
	}
}
