namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Listener for Toggle button touch event listener. 
	/// Use <code>AddListener(AUToggleButtonListener)</code> for adding listener.
	/// </summary>
	public interface AUToggleButtonListener
	{
		/// <summary>
		/// Call whenthe toggle button being touched.
		/// </summary>
		/// <param name="button">The touched AUToggleButton.</param>
		void OnButtonToggled (AUToggleButton button);
	}
}
