using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// A point written in the book JSON as "space(Xpx, Ypx)" (for example "page(120px, 40px)"; a
/// size such as "page(1024px, 768px)" reads the same way). Values may be negative or fractional.
/// </summary>
public class Position {

	public float x;
	public float y;

	public Position(string position)
	{
		MatchCollection numbers = Regex.Matches(position, @"-?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?");
		x = float.Parse(numbers[0].Value, CultureInfo.InvariantCulture);
		y = float.Parse(numbers[1].Value, CultureInfo.InvariantCulture);
	}
}
