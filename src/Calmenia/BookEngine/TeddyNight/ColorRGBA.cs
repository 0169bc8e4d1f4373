using System;
using System.Globalization;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// Parses text like "rgba(1, 0.5, 0, 1)" into four floats and a Unity Color.
	/// </summary>
	public class ColorRGBA 
	{
		public float[] rgba;
		public Color colorVector;
		
		public ColorRGBA( string color )
		{
			color = color.Replace( "rgba", String.Empty );
			color = color.Replace( "(", String.Empty );
			color = color.Replace( ")", String.Empty );
			rgba = new float[4];
			
			// Needs at least four comma-separated numbers, or indexing throws; any extras are
			// ignored. Numbers are parsed with the invariant culture.
			string[] rgbaStr = color.Split(',');
			rgba[0] = float.Parse(rgbaStr[0].Trim(), CultureInfo.InvariantCulture);
			rgba[1] = float.Parse(rgbaStr[1].Trim(), CultureInfo.InvariantCulture);
			rgba[2] = float.Parse(rgbaStr[2].Trim(), CultureInfo.InvariantCulture);
			rgba[3] = float.Parse(rgbaStr[3].Trim(), CultureInfo.InvariantCulture);
			
			colorVector = new Color(rgba[0],rgba[1],rgba[2],rgba[3]);
		}	
	}
}
