/*
 * Keeps the text between the parentheses of a size string with every "px" removed, so "size(100px,
 * 50px)" gives "100, 50".
 */
namespace Calmenia.BookEngine.LittleMermaid
{
    /// <summary>
    /// Size values in css pixels.
    /// </summary>
    public class Size {
        public string size;

        public Size(string size_string) {
            size = size_string;
            size = size.Trim();
            size = size.Substring(size.IndexOf('(') + 1, size.IndexOf(')') - size.IndexOf('(') - 1);
            size = size.Replace("px", string.Empty);
        }
    }
}
