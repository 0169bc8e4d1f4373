/*
 * Parses a position string of the form prefix(x, y) into the prefix and two floats. The prefix
 * "object" marks percentage values and any other prefix marks pixel values. The two cases differ
 * only in the unit suffix that gets stripped.
 */
using System.Globalization;

namespace Calmenia.BookEngine.LittleMermaid
{
    /// <summary>
    /// Position values. object space coordinates and css pixel coordinates.
    /// </summary>
    public class Position {
        public string coordspase;
        public float x;
        public float y;

        public Position(string position) {
            position = position.Trim();
            // For example, " object(50%, 25%) " gives coordspase "object", inner text "50%, 25%",
            // x 50 and y 25. Without a '(' the Substring length is -1 and the call throws.
            coordspase = position.Substring(0, position.IndexOf('('));
            position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
            // Parts after the second are ignored. Fewer than two parts make the indexing below
            // throw.
            string[] pos_arr = position.Split(',');

            if (coordspase == "object") {
                // float.Parse uses the invariant culture, so decimals are written with a dot.
                x = float.Parse(pos_arr[0].Replace("%", string.Empty).Trim(), CultureInfo.InvariantCulture);
                y = float.Parse(pos_arr[1].Replace("%", string.Empty).Trim(), CultureInfo.InvariantCulture);
            }
            else
            {
                x = float.Parse(pos_arr[0].Replace("px", string.Empty).Trim(), CultureInfo.InvariantCulture);
                y = float.Parse(pos_arr[1].Replace("px", string.Empty).Trim(), CultureInfo.InvariantCulture);
            }
        }
    }
}
