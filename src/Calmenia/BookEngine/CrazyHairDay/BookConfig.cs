/*
 * Pairs a book format version number with one Book.
 */
namespace Calmenia.BookEngine.CrazyHairDay
{
public class BookConfig {
	public int book_format_version;
	public Book book;
}
}
