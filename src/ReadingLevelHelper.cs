/*
 * Maps a comma-separated tag string to a reading level from 1 to 6. The tags are checked from left
 * to right, each is trimmed, and the first exact, case-sensitive match is returned.
 */
using System;

public class ReadingLevelHelper {
	public static ReadingLevel? getReadingLevelFromTags(string tags)
	{
		// Null tags, an empty string or no matching tag all give READING_LEVEL_NONE, never null.
		// For "X, READING_LEVEL_4, READING_LEVEL_2" the result is READING_LEVEL_4.
		if (tags == null)
		{
			return ReadingLevel.READING_LEVEL_NONE;
		}
		string[] tagsArr = tags.Split(',');//"READING_LEVEL_5, ANOTHER_TAG_TEST"
		foreach (string s in tagsArr) 
	    {
			if (s.Trim () == "READING_LEVEL_1") {
				return ReadingLevel.READING_LEVEL_1;
			} else if (s.Trim () == "READING_LEVEL_2") {
				return ReadingLevel.READING_LEVEL_2;
			} else if (s.Trim () == "READING_LEVEL_3") {
				return ReadingLevel.READING_LEVEL_3;
			} else if (s.Trim () == "READING_LEVEL_4") {
				return ReadingLevel.READING_LEVEL_4;
			} else if (s.Trim () == "READING_LEVEL_5") {
				return ReadingLevel.READING_LEVEL_5;
			} else if (s.Trim () == "READING_LEVEL_6") {
				return ReadingLevel.READING_LEVEL_6;
			}
	    }
		return ReadingLevel.READING_LEVEL_NONE;
	}
}
