// Stand-in of the ex2D sprite library: an atlas asset, a list of named image rectangles packed into
// one texture.
using UnityEngine;

public class exAtlas : Object
{
	public class Element
	{
		public string name;
		/// <summary>The image's rectangle in the atlas texture, in UV units.</summary>
		public Rect coords;
		/// <summary>The image's rectangle in its source file once transparent borders were cut away.</summary>
		public Rect trimRect;
		/// <summary>True when the packer turned the image a quarter turn to fit it.</summary>
		public bool rotated;
	}

	public Element[] elements = new Element[0];

	/// <summary>The index of the element with that name, or -1.</summary>
	public int GetIndexByName(string name)
	{
		for (int i = 0; i < elements.Length; i++)
			if (elements[i].name == name)
				return i;
		return -1;
	}
}
