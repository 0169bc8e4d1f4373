/// <summary>
/// Creates a yes/no popup for a question, returned through a coroutine wrapper.
/// </summary>
public interface IYesNoConfirmationPopupFactory
{
	ImprovedCoroutineWithReturn<IYesNoConfirmationPopup> CreatePopup (CoroutineManager coroutineManager, string questionString);
}
