namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// Listener for nav bar event.
	/// </summary>
	public interface AlphabetGameNavBarListener
	{
		/// <summary>
		/// Call when open animation finish.
		/// </summary>
		/// <param name="navbar">Navbar.</param>
		void OnNavBarOpenEnded(AlphabetGameNavBar navbar);

		/// <summary>
		/// Call when close animation finish.
		/// </summary>
		/// <param name="navbar">Navbar.</param>
		void OnNavBarCloseEnded(AlphabetGameNavBar navbar);
	
	}
}
