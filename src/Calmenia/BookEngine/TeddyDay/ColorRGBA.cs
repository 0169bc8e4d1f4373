/*
 * Parses a CSS-style "rgba(r, g, b, a)" string into four floats and a Unity Color built from them.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class ColorRGBA
	{
		public float[] rgba;
		public Color  colorVector;

		public ColorRGBA(string color)
		{
			color = color.Replace("rgba", string.Empty);
			color = color.Replace("(", string.Empty);
			color = color.Replace(")", string.Empty);
			
			rgba = new float[4];
			string[] rgbas = color.Split(',');
			
			// Parsing uses the invariant culture, so '.' is always the decimal point. For example,
			// "rgba(1, 0.5, 0, 1)" becomes "1, 0.5, 0, 1" and then [1, 0.5, 0, 1]. Fewer than four
			// parts throws, and extra parts are ignored.
			rgba[0] = float.Parse(rgbas[0].Trim(), CultureInfo.InvariantCulture);
			rgba[1] = float.Parse(rgbas[1].Trim(), CultureInfo.InvariantCulture);
			rgba[2] = float.Parse(rgbas[2].Trim(), CultureInfo.InvariantCulture);
			rgba[3] = float.Parse(rgbas[3].Trim(), CultureInfo.InvariantCulture);
			
			// The values are passed through unscaled, so a component such as 255 is not mapped
			// into Color's usual 0–1 range.
			colorVector = new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
		}
	}
}
