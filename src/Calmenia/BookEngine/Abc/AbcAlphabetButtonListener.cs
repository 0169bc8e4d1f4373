namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// Receives the alphabet button whose animation ended.
	/// </summary>
	public interface AbcAlphabetButtonListener
	{
		/// <summary>
		/// Called when animation play ended.
		/// </summary>
		/// <param name="alphabetButton">Alphabet button.</param>
		void OnAnimEnded(AbcAlphabetButton alphabetButton);
	}
}
