/*
 * Disposable factory building message popups from title, text and button label.
 */
using System;

public interface IMessagePopupFactory : IDisposable
{
	IMessagePopup CreatePopup (CoroutineManager coroutineManager, string title, string text, string buttonText);
}
