/*
 * Top-level wrapper that pairs a book format version number with its Book data.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class BookConfig
	{
		public int book_format_version;
		public Book book;
	}
}
