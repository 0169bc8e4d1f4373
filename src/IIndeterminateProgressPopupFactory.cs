/// <summary>
/// Creates a progress popup with title and text through a returning coroutine.
/// </summary>
public interface IIndeterminateProgressPopupFactory
{
	ImprovedCoroutineWithReturn<IIndeterminateProgressPopup> CreatePopup (CoroutineManager coroutineManager, string title, string text);
}
