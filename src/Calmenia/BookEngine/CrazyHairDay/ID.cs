/*
 * Holds a single string identifier in a public field.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
    public class ID{
            public string id;
    }
}
