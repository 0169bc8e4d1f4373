/// <summary>
/// Letter animation states; an unset field reads PLAYING, the zero value.
/// </summary>
public enum LETTER_ANIMATION_STATE
{
	PLAYING,
	STOPPED,
	WAITING
}
