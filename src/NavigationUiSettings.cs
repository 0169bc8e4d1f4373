/// <summary>
/// The book JSON "navigation_ui" object: the reader's home and pages buttons.
/// </summary>
public class NavigationUiSettings {
	public NavigationUiButton home_button;
	public NavigationUiButton pages_button;
}

public class NavigationUiButton {
	public string image;
	public string position;
}
