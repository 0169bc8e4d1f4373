/*
 * Holds a page's id and its list of per-language Text entries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.ChalkBox
{
    public class Page
    {
        public string id;
        public List<Text> texts;
        
        public Page ()
        {
        }
    }
}
