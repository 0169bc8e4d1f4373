namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// Tocuh area listener, use to notify when touch area being touched
	/// </summary>
	public interface AUTouchAreasListener
	{
		/// <summary>
		/// Call when the touch area being touched.
		/// </summary>
		/// <param name="areaName">Area name.</param>
		/// <param name="evt">Evt.</param>
		void OnAreaTouchBegan (string areaName, AUTouchEvent evt);

		/// <summary>
		/// Call when the touch area is released.
		/// </summary>
		/// <param name="areaName">Area name.</param>
		/// <param name="evt">Evt.</param>
		void OnAreaTouchEnded (string areaName, AUTouchEvent evt);
	}
}
