using System.Collections.Generic;

/// <summary>
/// One page of book_config.json. Fields use snake_case because LitJson maps JSON keys onto fields
/// by exact name; image and audio paths are relative to the book data folder (or, once the editor
/// has saved the page, to the user data folder).
/// </summary>
public class Page {
	public string id;
	public string background_image;
	public string thumbnail_image;
	public string outline_image;
	public string background_audio;
	public string popup_text_id_map_image;
	/// <summary>Word to its popup colour.</summary>
	public Dictionary<string, string> popup_text_words;
	public List<Phase> phases;
}

/// <summary>
/// One phase of a page: where its text sits ("page(Xpx, Ypx)"), its text blocks, narration and buttons.
/// </summary>
public class Phase {
	public string id;
	public string position;
	public string dimensions;
	public List<TextBlock> text_blocks;
	public string text_audio;
	public List<Button> buttons;
}
