/*
 * Parses markup such as "object(100)" into a coordinate-space name and one integer size, removing
 * "%" in the object space and "px" in any other.
 */
using System;

namespace Calmenia.BookEngine.LittleMermaid
{
    public class Dimension
    {
        public string coordspase;
        public int size;

        public Dimension(string position)
        {
            //position="object(100)";
            position = position.Trim();
            coordspase = position.Substring(0, position.IndexOf('('));
            // Keeps the text between the first "(" and the first ")", so "object(25%)" gives "25%"
            // and then size 25.
            position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
            if (coordspase == "object")
            {
                size = Int32.Parse(position.Replace("%", string.Empty).Trim());
            }
            else
            {
                size = Int32.Parse(position.Replace("px", string.Empty).Trim());
            }

        }
    }
}
