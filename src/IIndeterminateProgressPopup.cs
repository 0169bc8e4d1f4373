/*
 * Disposable popup; DisplayPopup returns a coroutine wrapper carrying its controller.
 */
using System;

public interface IIndeterminateProgressPopup : IDisposable
{
	ImprovedCoroutineWithReturn<IIndeterminateProgressPopupController> DisplayPopup ();
}
