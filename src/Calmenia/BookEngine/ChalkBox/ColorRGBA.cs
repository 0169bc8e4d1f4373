using System.Globalization;
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox
{
	public class ColorRGBA
	{
		public float[] rgba;
		public Color colorVector;
		
		/// <summary>
		/// Expects "rgba(r, g, b, a)" or plain "r, g, b, a". Fewer than four parts throws
		/// IndexOutOfRangeException. float.Parse uses the invariant culture, so decimals are
		/// written with a dot. Values go straight to Color, which expects 0 to 1.
		/// </summary>
		public ColorRGBA(string color)
		{
            color = color.Replace("rgba", string.Empty);
            color = color.Replace("(", string.Empty);
            color = color.Replace(")", string.Empty);

            rgba = new float[4];

			string[] temp = color.Split(',');
			
			rgba[0] = float.Parse(temp[0].Trim(), CultureInfo.InvariantCulture);
			rgba[1] = float.Parse(temp[1].Trim(), CultureInfo.InvariantCulture);
			rgba[2] = float.Parse(temp[2].Trim(), CultureInfo.InvariantCulture);
			rgba[3] = float.Parse(temp[3].Trim(), CultureInfo.InvariantCulture);
			
			colorVector = new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
		}
	}
}
