/*
 * Maps the exact, case-sensitive names Left, Center and Right to Unity's TextAlignment. Any other
 * string, null included, leaves val at the enum's default value.
 */
namespace Calmenia.BookEngine.LittleMermaid
{
    /// <summary>
    /// Text Alignment Values
    /// </summary>
    public class TextAlignmentValue {
        public UnityEngine.TextAlignment val;

        public TextAlignmentValue(string alignment_string) {
            if (alignment_string == "Left") {
                val = UnityEngine.TextAlignment.Left;
            } else if (alignment_string == "Center") {
                val = UnityEngine.TextAlignment.Center;
            } else if (alignment_string == "Right") {
                val = UnityEngine.TextAlignment.Right;
            }
        }
    }
}
