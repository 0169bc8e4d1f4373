/// <summary>
/// Game or real time choice; an unset field holds GAME_TIME, value zero.
/// </summary>
public enum AnimationTime
{
	GAME_TIME,
	REAL_TIME
}
