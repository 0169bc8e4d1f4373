using System.Globalization;

/// <summary>
/// A length written in the book JSON as "24px"; size holds the number.
/// </summary>
public class Size {

	public float size;

	public Size(string length)
	{
		size = float.Parse(length.Replace("px", string.Empty).Trim(), CultureInfo.InvariantCulture);
	}
}
