using System;
using System.Globalization;
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
    /// <summary>
    /// Parses "rgba(r,g,b,a)" markup; fewer than four comma parts throws, and each part goes to
    /// float.Parse with the invariant culture's number format.
    /// </summary>
    public class ColorRGBA
    {
        public float[] rgba;
        public UnityEngine.Color colorVector;
        public ColorRGBA(string color) 
        {
            //rgba(126,0,255,0.1)
            color = color.Replace("rgba", string.Empty);
            color = color.Replace("(", string.Empty);
            color = color.Replace(")", string.Empty);

            rgba = new float[4];

            var split = color.Split(',');

            rgba[0] = float.Parse(split[0].Trim(), CultureInfo.InvariantCulture);
            rgba[1] = float.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
            rgba[2] = float.Parse(split[2].Trim(), CultureInfo.InvariantCulture);
            rgba[3] = float.Parse(split[3].Trim(), CultureInfo.InvariantCulture);

            // Red, green and blue are given on the 0 to 255 scale, alpha on the 0 to 1 scale.
            colorVector = new Color(rgba[0] / 255f, rgba[1] / 255f, rgba[2] / 255f, rgba[3]);
        }
    }
}
