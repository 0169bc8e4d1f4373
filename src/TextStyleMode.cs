/// <summary>
/// Text style modes; fill is zero, so unset fields hold fill.
/// </summary>
public enum TextStyleMode
{
	fill,
	fill_and_stroke_out
}
