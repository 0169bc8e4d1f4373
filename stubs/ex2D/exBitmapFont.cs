// Stand-in of the ex2D sprite library: a bitmap font asset, the metrics of each glyph.
using System.Collections.Generic;
using UnityEngine;

public class exBitmapFont : Object
{
	public class CharInfo
	{
		public int id;
		public int width;
		public int height;
		public int xoffset;
		public int yoffset;
		public int xadvance;
	}

	public int lineHeight;
	public List<CharInfo> charInfos = new List<CharInfo>();

	/// <summary>The glyph of a character, or null when the font has none.</summary>
	internal CharInfo GetCharInfo(char c)
	{
		foreach (CharInfo info in charInfos)
			if (info.id == c)
				return info;
		return null;
	}
}
