/*
 * Converts one of nine Unity TextAnchor member names, given as text, into that TextAnchor value in
 * val.
 */
using UnityEngine;

// For parsing Text "anchor" property
namespace Calmenia.BookEngine.CrazyHairDay {
    public class TextAnchorValue 
    {
        public TextAnchor val;

        public TextAnchorValue(string anchor_string) 
        {
            // Matching is case-sensitive and exact; a string that matches no case, or null, leaves
            // val at the enum's default value.
            switch (anchor_string) 
            {
            case "UpperLeft":
                val = TextAnchor.UpperLeft;
                break;
            case "UpperCenter":
                val = TextAnchor.UpperCenter;
                break;
            case "UpperRight":
                val = TextAnchor.UpperRight;
                break;
            case "MiddleLeft":
                val = TextAnchor.MiddleLeft;
                break;
            case "MiddleCenter":
                val = TextAnchor.MiddleCenter;
                break;
            case "MiddleRight":
                val = TextAnchor.MiddleRight;
                break;
            case "LowerLeft":
                val = TextAnchor.LowerLeft;
                break;
            case "LowerCenter":
                val = TextAnchor.LowerCenter;
                break;
            case "LowerRight":
                val = TextAnchor.LowerRight;
                break;
            }
        }
    }
}
