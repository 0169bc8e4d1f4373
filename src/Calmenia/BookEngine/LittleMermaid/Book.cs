/*
 * Plain data holder for a book's settings (title, version, screen orientation and fitting, page
 * transitions, languages) and its list of pages.
 */
using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid {
public class Book {
	// Book Properties //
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

	public Book() {
	}
}

}
