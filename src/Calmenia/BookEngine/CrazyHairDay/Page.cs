using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.CrazyHairDay
{
    public class Page{
        /// <summary>
        /// A page id and its list of text entries.
        /// </summary>
        public string id;
        public List<Text> texts;
    }
}
