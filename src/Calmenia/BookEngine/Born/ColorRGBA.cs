/*
 * Parses text such as "rgba(1, 0.5, 0, 1)" into four floats and a Unity Color.
 */
namespace Calmenia.BookEngine.Born {
	using UnityEngine;
	using System;
	using System.Globalization;
	
	using Calmenia.BookEngine.Facade;
	using ICSharpCode.SharpZipLib.Zip;

	/// <summary>
	/// book.xml의 rgba에 대한 data class 
	/// </summary>
	public class ColorRGBA {
		public float[] rgba; // rgba 값
		public Color colorVector; // color 벡터
		
		/// <summary>
		/// 생성자
		/// </summary>
		/// <param name="color"></param>
		public ColorRGBA(string color) {
			// Stripping the prefix and the brackets leaves "1, 0.5, 0, 1", which splits on commas
			// into four parts.
			color = color.Replace("rgba", string.Empty);
			color = color.Replace("(", string.Empty);
			color = color.Replace(")", string.Empty);
			
			rgba = new float[4];
			
			string[] colors = color.Split(',');
			
			// The invariant culture keeps the dot as the decimal separator whatever the device
			// locale. The values go into Color unscaled, so 0 to 255 style input is not converted
			// to the 0 to 1 range.
			rgba[0] = float.Parse(colors[0].Trim(), CultureInfo.InvariantCulture);
			rgba[1] = float.Parse(colors[1].Trim(), CultureInfo.InvariantCulture);
			rgba[2] = float.Parse(colors[2].Trim(), CultureInfo.InvariantCulture);
			rgba[3] = float.Parse(colors[3].Trim(), CultureInfo.InvariantCulture);
			
			colorVector = new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
		}
	}
}
