/*
 * Plain container for a book's settings, kept as raw strings, numbers and arrays, together with
 * its ordered list of pages; it has no behaviour of its own.
 */
using System.Collections.Generic;

namespace Calmenia.BookEngine.TeddyNight
{
	public class  Book {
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
	}
}
