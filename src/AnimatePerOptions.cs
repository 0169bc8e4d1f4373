/// <summary>
/// Letter, word or line granularity; LETTER is zero and the default.
/// </summary>
public enum AnimatePerOptions
{
	LETTER,
	WORD,
	LINE
}
