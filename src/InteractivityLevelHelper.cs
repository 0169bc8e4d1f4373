/// <summary>
/// Maps a comma-separated tag string to one of three interactivity levels by returning the first
/// tag that matches a level name; null input or no match gives INTERACTIVITY_LEVEL_NONE, never
/// null.
/// </summary>
public class InteractivityLevelHelper {
	public static InteractivityLevel? getInteractivityLevelFromTags(string tags)
	{
		if (tags == null)
		{
			return InteractivityLevel.INTERACTIVITY_LEVEL_NONE;
		}
		string[] tagsArr = tags.Split(',');//"READING_LEVEL_5, ANOTHER_TAG_TEST"
		foreach (string s in tagsArr) 
	    {
			// Trimming lets a tag written after ", " still match, but the comparison stays exact
			// and case-sensitive.
			if (s.Trim () == "INTERACTIVITY_LEVEL_1") {
				return InteractivityLevel.INTERACTIVITY_LEVEL_1;
			} else if (s.Trim () == "INTERACTIVITY_LEVEL_2") {
				return InteractivityLevel.INTERACTIVITY_LEVEL_2;
			} else if (s.Trim () == "INTERACTIVITY_LEVEL_3") {
				return InteractivityLevel.INTERACTIVITY_LEVEL_3;
			}
	    }
		return InteractivityLevel.INTERACTIVITY_LEVEL_NONE;
	}
}
