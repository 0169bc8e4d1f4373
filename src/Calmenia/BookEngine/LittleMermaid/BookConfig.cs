/*
 * Pairs a book format version number with the Book it describes.
 */
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;

namespace Calmenia.BookEngine.LittleMermaid {
public class BookConfig {
	public int book_format_version;
	public Book book;

	public BookConfig() {
	}
}

}
