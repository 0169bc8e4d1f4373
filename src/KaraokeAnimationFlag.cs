/// <summary>
/// Single-member enum; default(KaraokeAnimationFlag) is fill_color, its only value.
/// </summary>
public enum KaraokeAnimationFlag
{
	fill_color
}
