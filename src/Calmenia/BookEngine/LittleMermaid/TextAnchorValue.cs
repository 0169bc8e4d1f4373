/*
 * Turns one of the nine Unity TextAnchor member names, matched exactly and case-sensitively, into
 * the matching TextAnchor value stored in val.
 */
namespace Calmenia.BookEngine.LittleMermaid
{
    public class TextAnchorValue {
        /// <summary>
        /// Keeps default(TextAnchor) when the constructor gets null or a name outside the nine,
        /// such as "upperleft" or "Upper Left", because no branch assigns it then.
        /// </summary>
        public UnityEngine.TextAnchor val;

        public TextAnchorValue(string anchor_string) {
            if (anchor_string == "UpperLeft") {
                val = UnityEngine.TextAnchor.UpperLeft;
            } else if (anchor_string == "UpperCenter") {
                val = UnityEngine.TextAnchor.UpperCenter;
            } else if (anchor_string == "UpperRight") {
                val = UnityEngine.TextAnchor.UpperRight;
            } else if (anchor_string == "MiddleLeft") {
                val = UnityEngine.TextAnchor.MiddleLeft;
            } else if (anchor_string == "MiddleCenter") {
                val = UnityEngine.TextAnchor.MiddleCenter;
            } else if (anchor_string == "MiddleRight") {
                val = UnityEngine.TextAnchor.MiddleRight;
            } else if (anchor_string == "LowerLeft") {
                val = UnityEngine.TextAnchor.LowerLeft;
            } else if (anchor_string == "LowerCenter") {
                val = UnityEngine.TextAnchor.LowerCenter;
            } else if (anchor_string == "LowerRight") {
                val = UnityEngine.TextAnchor.LowerRight;
            }
        }
    }
}
