/*
 * Wraps a single string identifier in its own object.
 */
namespace Calmenia.BookEngine.TeddyNight
{
	public class ID 
	{
		public string id;
	}
}
