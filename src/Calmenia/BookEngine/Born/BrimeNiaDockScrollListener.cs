/*
 * Scroll callback reporting the newly shown page as an integer index.
 */
namespace Calmenia.BookEngine.Born
{
	public interface BrimeNiaDockScrollListener
	{
		void OnPageChanged (int index);
	}
}
