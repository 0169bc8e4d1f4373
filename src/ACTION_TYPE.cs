/// <summary>
/// Action kind; an unset field holds ANIM_SEQUENCE, value zero.
/// </summary>
public enum ACTION_TYPE
{
	ANIM_SEQUENCE,
	BREAK
}
