/*
 * Plain data classes for a book configuration. A BookConfig holds a format version and one Book,
 * which holds screen, page-transition and language settings and an ordered list of Pages, each
 * with an id and its texts. Public fields and empty constructors let a serializer fill them field
 * by field.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	public class BookConfig
	{
		public int book_format_version;
		public Book book;	

		public BookConfig()
		{
			
		}
	}

	public class Book
	{
		public string title;
		public int version_number;
		public string version_string;
		public string screen_orientation;
		public int[] expected_screen_resolution;
		public string screen_fitting_method;
		public string screen_fitting_bar_tile_image;
		public string prev_page_transition_style; 
		public string next_page_transition_style;

		public string[] available_languages;

		public bool enable_language_option;
		public string default_language;
		public List<Page> pages;

		public Book()
		{

		}
	}

	public class Page
	{
		public string id;	
		public List<Text> texts;
		public Page()
		{

		}
	}

	public class ID
	{
		public string id;
		public ID() {}
	}

}
