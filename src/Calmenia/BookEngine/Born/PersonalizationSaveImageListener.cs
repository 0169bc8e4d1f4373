namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// A single callback that carries the name of the file saved.
	/// </summary>
	public interface PersonalizationSaveImageListener
	{
		/// <summary>
		/// Occurs when saving finished.
		/// </summary>
		/// <param name="filename">Filename.</param>
		void OnSaveFinished (string filename);
	}
}
