/// <summary>
/// Reading levels one to six plus none; the default is READING_LEVEL_1.
/// </summary>
public enum ReadingLevel
{
	READING_LEVEL_1,
	READING_LEVEL_2,
	READING_LEVEL_3,
	READING_LEVEL_4,
	READING_LEVEL_5,
	READING_LEVEL_6,
	READING_LEVEL_NONE
}
