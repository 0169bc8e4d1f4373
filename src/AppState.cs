/// <summary>
/// Holds the app's view, selected index, selected tab index and pop-up settings; the copy
/// constructor copies each field, and AppStateUrl converts instances to and from URLs.
/// </summary>
public class AppState
{
    public View view;
    public int selectedIndex;
    public bool isPopUpEnabled;
    public int selectedTabIndex;
    public bool isPopUpForBook;
    public string idForPopUp;

    public AppState()
    {
    }

    public AppState(AppState other)
    {
        view = other.view;
        selectedIndex = other.selectedIndex;
        isPopUpEnabled = other.isPopUpEnabled;
        selectedTabIndex = other.selectedTabIndex;
        isPopUpForBook = other.isPopUpForBook;
        idForPopUp = other.idForPopUp;
    }
}
