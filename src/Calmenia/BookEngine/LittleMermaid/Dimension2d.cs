/*
 * Parses markup such as "object(100,100)" into a coordinate-space name and two integers x and y,
 * removing "%" in the object space and "px" in any other, with the same parenthesis handling as
 * the one-value parser.
 */
using System;

namespace Calmenia.BookEngine.LittleMermaid
{
    public class Dimension2d
    {
        public string coordspase;
        public int x;
        public int y;

        public Dimension2d(string position)
        {
            //position="object(100,100)";
            position = position.Trim();
            coordspase = position.Substring(0, position.IndexOf('('));
            position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
            // Only the first two comma parts are read; a single value throws, and
            // "object(10%,20%)" yields x 10 and y 20.
            var split = position.Split(',');
            if (coordspase == "object")
            {
                x = Int32.Parse(split[0].Replace("%", string.Empty).Trim());
                y = Int32.Parse(split[1].Replace("%", string.Empty).Trim());
            }
            else
            {
                x = Int32.Parse(split[0].Replace("px", string.Empty).Trim());
                y = Int32.Parse(split[1].Replace("px", string.Empty).Trim());
            }
        }
    }
}
