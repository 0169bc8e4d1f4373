namespace Calmenia.BookEngine.Head2Toes
{
	/// <summary>
	/// One language's text for a page in the book config; nothing in this book reads its content.
	/// </summary>
	public class Text
	{
		public Text()
		{
		}
	}
}
