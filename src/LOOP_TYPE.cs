/// <summary>
/// Loop modes; LOOP is zero, so an unset field holds LOOP.
/// </summary>
public enum LOOP_TYPE
{
	LOOP,
	LOOP_REVERSE
}
