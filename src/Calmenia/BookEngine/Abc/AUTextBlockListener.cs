namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// Interface that receive the update event of statement of textblock's voice over
	/// Call on voiceoverStarted when text block started playing voice over
	/// Call on voiceOverStopped when text block stopped playing voice over
	/// </summary>
	public interface AUTextBlockListener
	{
		/// <summary>
		/// Called when text block has started.
		/// </summary>
		void voiceoverStarted ();

		/// <summary>
		/// Called when text block has stop.
		/// </summary>
		void voiceoverStopped ();
	}
}
