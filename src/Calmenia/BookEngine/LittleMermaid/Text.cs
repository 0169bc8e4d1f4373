namespace Calmenia.BookEngine.LittleMermaid
{
	/// <summary>
	/// One language's narration of a page: the language name (as Language reads it) and the audio
	/// asset's name in the resource bundle.
	/// </summary>
	public class Text
	{
		public string language;
		public string text_audio;
	}
}
