/*
 * Pairs a book-format version number with the Book it describes.
 */
namespace Calmenia.BookEngine.ChalkBox
{
	public class BookConfig
	{
		public int book_format_version;
		
		public Book book;


	}
}
