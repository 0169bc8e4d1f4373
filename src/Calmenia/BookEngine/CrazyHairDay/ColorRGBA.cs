using System;
using System.Globalization;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay {
	
	public class ColorRGBA {
		
		public float[] rgba;
		public Color colorVector;
		
		/// <summary>
		/// Parses text like "rgba(1, 0.5, 0, 1)". Values go to Color as given, so they must already
		/// be in the 0–1 range. Fewer than four parts throws IndexOutOfRangeException; non-numbers
		/// throw FormatException. Parsing uses the invariant culture.
		/// </summary>
		public ColorRGBA(string color){
				
				color = color.Replace ("rgba", string.Empty);
				
				color = color.Replace ("(", string.Empty);
				color = color.Replace (")", string.Empty);
				
				rgba = new float[4];
				
				string[] strRGBA = color.Split(',');
				rgba[0] = float.Parse (strRGBA[0].Trim(), CultureInfo.InvariantCulture);
				rgba[1] = float.Parse (strRGBA[1].Trim(), CultureInfo.InvariantCulture);
				rgba[2] = float.Parse (strRGBA[2].Trim(), CultureInfo.InvariantCulture);
				rgba[3] = float.Parse (strRGBA[3].Trim(), CultureInfo.InvariantCulture);
			

				colorVector = new Color(rgba[0],rgba[1],rgba[2],rgba[3]);
		}
		
	}
}
