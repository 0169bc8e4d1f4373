/*
 * Holds a language, a text audio value and a list of text blocks.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
	public class Text
	{
		public string language;
		public string text_audio;
		public List<TextBlock> text_blocks;	
	}
}
