/*
 * Adapts the store's Modal* popups to the factory interfaces that ReaderMain.Initialize expects.
 * One ModalPopupFactories object fills every factory role. Each CreatePopup builds a new modal
 * popup and wraps it in a small private adapter that forwards UnityCoroutine and turns the modal
 * result enums into the interface enums. Factories whose interface returns a coroutine hand back
 * the finished popup through Yield. The adapters keep only the wrapped popup, and in the progress
 * adapter also the handle of its display.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Start of the in-Unity store: hands ReaderMain the store's own modal popups, as
/// UnitySendMessageMethod.initializeReaderNativeStoreUiBackEnd hands it the native ones, so that
/// ReaderMain.Start goes on to load and synchronize the reader data. There is no Google Play store
/// manager here.
/// </summary>
public class StoreUiReaderMainInitializer : MonoBehaviour
{
	void Start()
	{
		// GameObject.Find looks the object up by its name, so a scene with no object named
		// ReaderMain fails here with a NullReferenceException.
		ReaderMain readerMain = GameObject.Find("ReaderMain").GetComponent<ReaderMain>();
		ModalPopupFactories factories = new ModalPopupFactories(readerMain);
		// The class implements every factory interface, so the same instance goes into all five
		// factory parameters; the sixth argument is passed as null.
		readerMain.Initialize(factories, factories, factories, factories, factories, null);
	}

	/// <summary>
	/// The popup factories backed by ModalMessagePopup, ModalYesNoConfirmationPopup,
	/// ModalIndeterminateProgressPopup and ModalSubscriptionExpirationPopup.
	/// </summary>
	private class ModalPopupFactories : IMessagePopupFactory, IYesNoConfirmationPopupFactory, IIndeterminateProgressPopupFactory,
		IPurchaseConfirmationPopupFactory, ISubscriptionExpirationPopupFactory
	{
		private ReaderMain readerMain;

		public ModalPopupFactories(ReaderMain readerMain)
		{
			this.readerMain = readerMain;
		}

		public IMessagePopup CreatePopup(CoroutineManager coroutineManager, string title, string text, string buttonText)
		{
			return new MessagePopup(new ModalMessagePopup(readerMain.modalPopupManager, title, text, buttonText));
		}

		/// <summary>
		/// The yes/no factory returns a coroutine, not the popup: Yield gives the popup as the
		/// coroutine's only value, so callers read it from the return value once the coroutine
		/// ends. The title and button texts are fixed.
		/// </summary>
		public ImprovedCoroutineWithReturn<IYesNoConfirmationPopup> CreatePopup(CoroutineManager coroutineManager, string questionString)
		{
			IYesNoConfirmationPopup popup = new YesNoPopup(new ModalYesNoConfirmationPopup(readerMain.modalPopupManager, "Please Confirm", questionString, "Yes", "No"));
			return coroutineManager.StartImprovedCoroutineWithReturn<IYesNoConfirmationPopup>(Yield(popup));
		}

		public ImprovedCoroutineWithReturn<IIndeterminateProgressPopup> CreatePopup(CoroutineManager coroutineManager, string title, string text)
		{
			// The coroutine manager goes to both the modal popup and the adapter; the adapter
			// needs it later to start the coroutine that DisplayPopup returns.
			IIndeterminateProgressPopup popup = new ProgressPopup(coroutineManager, new ModalIndeterminateProgressPopup(coroutineManager, readerMain.modalPopupManager, title, text));
			return coroutineManager.StartImprovedCoroutineWithReturn<IIndeterminateProgressPopup>(Yield(popup));
		}

		/// <summary>
		/// This is an explicit implementation because its parameters (a CoroutineManager and three
		/// strings) match the message popup's CreatePopup, and C# cannot overload on return type
		/// alone. Example: product name Atlas and price string 1.99 give the question Buy "Atlas"
		/// for 1.99?
		/// </summary>
		IPurchaseConfirmationPopup IPurchaseConfirmationPopupFactory.CreatePopup(CoroutineManager coroutineManager, string productName, string productId, string productPriceStr)
		{
			return new PurchaseConfirmationPopup(new ModalYesNoConfirmationPopup(readerMain.modalPopupManager, "Confirm Your Purchase",
				String.Format("Buy \"{0}\" for {1}?", productName, productPriceStr), "Buy", "Cancel"));
		}

		public ISubscriptionExpirationPopup CreatePopup(CoroutineManager coroutineManager, RDProduct expiringSubscriptionProduct)
		{
			// The expiration popup gets readerMain's exception handler, reader data, user manager
			// and purchase manager. The lambda reads GUITouchScroll.appState each time it is
			// called, not once when the popup is built.
			return new SubscriptionExpirationPopup(new ModalSubscriptionExpirationPopup(coroutineManager, readerMain.modalPopupManager,
				readerMain.readerUiExceptionHandler, readerMain.readerData, readerMain.readerUserManager, readerMain.purchaseManager,
				expiringSubscriptionProduct, () => GUITouchScroll.appState));
		}

		/// <summary>
		/// The factories keep no popups, so there is nothing to release.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Wraps a value that is already available as a one-step enumerator, so
		/// StartImprovedCoroutineWithReturn delivers it as the coroutine's result.
		/// </summary>
		private static IEnumerator Yield(object value)
		{
			yield return value;
		}
	}

	private class MessagePopup : IMessagePopup
	{
		private ModalMessagePopup popup;
		public MessagePopup(ModalMessagePopup popup) { this.popup = popup; }
		public Coroutine UnityCoroutine { get { return popup.UnityCoroutine; } }
		public void CheckForException() { popup.CheckForException(); }
		public void Dispose() { }
	}

	private class YesNoPopup : IYesNoConfirmationPopup
	{
		private ModalYesNoConfirmationPopup popup;
		public YesNoPopup(ModalYesNoConfirmationPopup popup) { this.popup = popup; }
		public Coroutine UnityCoroutine { get { return popup.UnityCoroutine; } }
		public YesNoConfirmationPopupConfirmationResult GetConfirmationResult()
		{
			// Only YES maps to YES; every other modal result becomes NO.
			return popup.GetConfirmationResult() == ModalYesNoConfirmationPopup.ConfirmationResult.YES
				? YesNoConfirmationPopupConfirmationResult.YES : YesNoConfirmationPopupConfirmationResult.NO;
		}
		public void Dispose() { }
	}

	private class PurchaseConfirmationPopup : IPurchaseConfirmationPopup
	{
		private ModalYesNoConfirmationPopup popup;
		public PurchaseConfirmationPopup(ModalYesNoConfirmationPopup popup) { this.popup = popup; }
		public Coroutine UnityCoroutine { get { return popup.UnityCoroutine; } }
		public PurchaseConfirmationPopupConfirmationResult GetConfirmationResult()
		{
			// Only YES performs the purchase; every other modal result cancels it.
			return popup.GetConfirmationResult() == ModalYesNoConfirmationPopup.ConfirmationResult.YES
				? PurchaseConfirmationPopupConfirmationResult.PERFORM_PURCHASE : PurchaseConfirmationPopupConfirmationResult.CANCEL_PURCHASE;
		}
	}

	private class ProgressPopup : IIndeterminateProgressPopup, IIndeterminateProgressPopupController
	{
		private CoroutineManager coroutineManager;
		private ModalIndeterminateProgressPopup popup;
		private IDisposable displayed;
		public ProgressPopup(CoroutineManager coroutineManager, ModalIndeterminateProgressPopup popup) { this.coroutineManager = coroutineManager; this.popup = popup; }
		public ImprovedCoroutineWithReturn<IIndeterminateProgressPopupController> DisplayPopup()
		{
			// The modal popup is shown at once and its IDisposable handle is kept, so disposing
			// this adapter later disposes that handle.
			displayed = popup.DisplayPopup();
			return coroutineManager.StartImprovedCoroutineWithReturn<IIndeterminateProgressPopupController>(DisplayedEnumerator());
		}
		/// <summary>
		/// The adapter returns itself as the controller, so the same object both starts the display
		/// and ends it through Dispose.
		/// </summary>
		private IEnumerator DisplayedEnumerator() { yield return this; }
		/// <summary>
		/// Before DisplayPopup runs, displayed is null and Dispose does nothing.
		/// </summary>
		public void Dispose() { if (displayed != null) displayed.Dispose(); }
	}

	private class SubscriptionExpirationPopup : ISubscriptionExpirationPopup
	{
		private ModalSubscriptionExpirationPopup popup;
		public SubscriptionExpirationPopup(ModalSubscriptionExpirationPopup popup) { this.popup = popup; }
		public Coroutine UnityCoroutine { get { return popup.UnityCoroutine; } }
		public SubscriptionExpirationPopupExitMode GetExitMode()
		{
			// Converts between the two exit-mode enums by member name: the modal value's name is
			// parsed as a SubscriptionExpirationPopupExitMode. Both enums therefore need matching
			// member names, and Enum.Parse throws ArgumentException for a name the target enum
			// lacks.
			return (SubscriptionExpirationPopupExitMode)Enum.Parse(typeof(SubscriptionExpirationPopupExitMode), popup.GetExitMode().ToString());
		}
	}
}
