/*
 * Holds a language name, a text_audio string and a list of TextBlock layouts.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.ChalkBox
{
    public class Text
    {
        public string language;
        public string text_audio;
        public List<TextBlock> text_blocks;
        
        public Text ()
        {
        }
    }
    
}
