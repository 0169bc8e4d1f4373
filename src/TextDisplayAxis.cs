/// <summary>
/// Text axis choice; HORIZONTAL is zero and therefore the default.
/// </summary>
public enum TextDisplayAxis
{
	HORIZONTAL,
	VERTICAL
}
