/*
 * Pairs a book format version number with the book it describes.
 */
namespace Calmenia.BookEngine.TeddyNight
{
	public class BookConfig 
	{
		public int book_format_version;
		public Book book;
	}
}
