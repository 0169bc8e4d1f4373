namespace Calmenia.BookEngine.Born {
	using System.Collections.Generic;
	using UnityEngine;
	using CookComputing.XmlRpc;

	using Calmenia.BookEngine.Facade;

	/// <summary>
	/// book.xml의 book에 대한 class
	/// </summary>
	public class Book
	{
		/// <summary>
		/// Fields have no initial values, so anything not filled in stays null, zero or false.
		/// </summary>
		public string title;					// title 정보
		public int version_number;				// version number 
		public string version_string;			// version string
		public string screen_orientation;		// screen orientation
		public int[] expected_screen_resolution;// screen resolution
		public string screen_fitting_method;	// screen fit 방법
		public string screen_fitting_bar_tile_image;	// screen fitting bar tile image url
		public string prev_page_transition_style;		// 이전 페이지 transition style
		public string next_page_transition_style;		// 다음 페이지 transition style
		public string[] available_languages;			// 지원 언어
		public bool enable_language_option;				// enable language 옵션
		public string default_language;					// default 언어
		public List<Page> pages;						// 페이지 정보
	}

	/// <summary>
	/// 책 Config 
	/// </summary>
	public class BookConfig
	{
		/// <summary>
		/// Format version of the whole config, kept apart from the book's own version_number and
		/// version_string.
		/// </summary>
		public int book_format_version; // 책 포멧
		public Book book;
	}
}
