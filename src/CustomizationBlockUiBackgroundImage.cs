/// <summary>
/// Plain data classes that LitJson fills from the customization_ui section of the book config.
/// CustomizationUiSettings is the root, holding selector, page, block and preview settings, which
/// in turn nest button, image, text view and scroll view records. Button records carry image
/// variants for normal, pressed and selected states. Positions and sizes are kept as raw strings,
/// and field names follow the JSON keys because the mapper binds by name.
/// </summary>
public class CustomizationBlockUiBackgroundImage {

	public string image;
	public string pressed_image;
	public  string position;
	
	
}

/// <summary>
/// Settings for one customization block: a background, a thumbnail, a text view with edit and reset
/// buttons, a three-image meter, a slider, and audio record and playback buttons.
/// </summary>
public class CustomizationBlockUiSettings {

	public CustomizationBlockUiBackgroundImage background_image;
	
	public  CustomizationBlockUiThumbnailButton thumbnail_button;
	
	public CustomizationUiButton text_view_background;
	
	public  CustomizationBlockUiTextView text_view;
	
	public  CustomizationUiButton text_edit_button;
	public CustomizationUiButton text_reset_button;
	
	public CustomizationUiImage meter_background;
	public CustomizationUiImage meter_meter;
	public CustomizationUiImage meter_cover;
	
	/// <summary>
	/// The slider and audio buttons use the page UI record types rather than CustomizationUiButton,
	/// so they have no highlighted_image.
	/// </summary>
	public CustomizationPageUiImage slider_background;
	public CustomizationPageUiButton slider_button;

	public  CustomizationPageUiButton audio_reset_button;
	public  CustomizationPageUiButton audio_record_button;
	public  CustomizationPageUiButton audio_play_button;
	public  CustomizationPageUiButton audio_stop_button;
	public  CustomizationPageUiButton audio_pause_button;



}

public class CustomizationBlockUiTextView{
	public  string position;
	public  string size;
}

public class CustomizationBlockUiThumbnailButton {
	
	public  string position;
	public string size;
}

public class CustomizationPageUiButton {
	
	public  string image;
	public string pressed_image;
	public string selected_image;
	public  string position;
	
}

public class CustomizationPageUiImage {
	
	public  string image;
	public string position;
	
}

public class CustomizationPageUiScrollView {
	public  string position;
	public  string size;

}

public class CustomizationPageUiSettings {
	

	public string background_image;
	public  CustomizationPageUiScrollView scroll_view; 
	public  CustomizationPageUiButton done_button; 

}

public class CustomizationPreviewUiButton{
	
	public  string image;
	public string pressed_image ;
	public string selected_image; 
	public  string position;
}

public class CustomizationPreviewUiSettings{
	public  string image;
	public  string position;
	public  CustomizationPreviewUiButton  done_button; 
}

public class CustomizationSelector {
	
	public  string image;
	public  string position;

}

/// <summary>
/// Selector content offering a customization button plus default and custom choices for audio and
/// for text.
/// </summary>
public class CustomizationSelectorUiContentCustomizationSelectionSettings {
	public string position;
	public CustomizationUiImage  background_image; 
	public CustomizationUiButton customization_button;
	public CustomizationUiButton audio_default_button;
	public CustomizationUiButton audio_custom_button;
	public CustomizationUiButton text_default_button;
	public CustomizationUiButton text_custom_button;
	
}

/// <summary>
/// Holds only a background and the customization button, fewer fields than the selection settings.
/// </summary>
public class CustomizationSelectorUiContentFirstTimeSettings{
	public CustomizationUiImage background_image; 
	public CustomizationUiButton  customization_button;
}

public class CustomizationSelectorUiContentSettings {
	
	public  string position;
	public  string size;
	public  CustomizationSelectorUiContentFirstTimeSettings first_time;
	public  CustomizationSelectorUiContentCustomizationSelectionSettings customization_selection;
	
}

public class CustomizationSelectorUiSettings {
	
	public  string image;
	public  CustomizationSelector customization_selector;
	public  string position;
	public  CustomizationSelectorUiContentSettings content;
	
}

/// <summary>
/// The only button record here with a highlighted_image variant.
/// </summary>
public class CustomizationUiButton {
	
	public  string image;
	public string pressed_image;
	public string selected_image;
	public  string position;
	public string highlighted_image;
	
}

public class CustomizationUiImage {
	
	public  string image;
	public  string position;
	
}

/// <summary>
/// Root of the customization UI settings, reached through Book.customization_ui.
/// </summary>
public class CustomizationUiSettings{
	

	public CustomizationSelectorUiSettings customization_selector_ui;
	public  CustomizationPageUiSettings customization_page_ui;
	public  CustomizationBlockUiSettings customization_block_ui;
	public  CustomizationPreviewUiSettings customization_preview_ui;
}
