namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// Touch listener to be implement for intercepting touch inside the scene
	/// this listener also intercept either a touch starts at this layer or
	/// passes through.
	/// </summary>
	public interface AUTouchListener
	{
		
		/// <summary>
		/// Call on touch begin.
		/// </summary>
		/// <param name="layer">Layer.</param>
		/// <param name="evt">Evt.</param>
		bool OnLayerTouchBegan (AULayer layer, AUTouchEvent evt);

		/// <summary>
		/// Call on tocuh is moved.
		/// </summary>
		/// <param name="layer">Layer.</param>
		/// <param name="evt">Evt.</param>
		bool OnLayerTouchMoved (AULayer layer, AUTouchEvent evt);

		/// <summary>
		/// Call on touch is ended.
		/// </summary>
		/// <param name="layer">Layer.</param>
		/// <param name="evt">Evt.</param>
		bool OnLayerTouchEnded (AULayer layer, AUTouchEvent evt);

		/// <summary>
		/// Call on touch is cancelled.
		/// </summary>
		/// <param name="layer">Layer.</param>
		/// <param name="evt">Evt.</param>
		void OnLayerTouchCanceled (AULayer layer, AUTouchEvent evt);

	}
}
