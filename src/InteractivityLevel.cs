/// <summary>
/// Levels one to three plus none; an unset field reads level one.
/// </summary>
public enum InteractivityLevel
{
	INTERACTIVITY_LEVEL_1,
	INTERACTIVITY_LEVEL_2,
	INTERACTIVITY_LEVEL_3,
	INTERACTIVITY_LEVEL_NONE
}
