namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// AnimalLetter Animation event listener.
	/// </summary>
	public interface AlphabetGameAnimalLetterMoveListener
	{
		/// <summary>
		/// Call when the animation ended.
		/// </summary>
		/// <param name="layer">Layer.</param>
		void OnAnimalLetterMoveEnded(AULayer layer);
	}
}
