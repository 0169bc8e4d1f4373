/// <summary>
/// User kinds; an unset field reads ANONYMOUS, value zero.
/// </summary>
public enum UserType
{
	ANONYMOUS,
	NOT_ANONYMOUS
}
